// Stand-in for GALREVAN.Framework, the maker's library that is not to be had here: only the
// members that the Google library calls.
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Results;
using GALREVAN.Framework.Models;
using System;

namespace GALREVAN.Framework.ApiUtils.Responses
{
    public enum Code
    {
        Success,
        Unauthorized,
        Forbidden
    }
}

namespace GALREVAN.Framework.ApiUtils.Results
{
    public class Response
    {
        public Code Code { get; set; }
        public string Message { get; set; }
    }

    public class ResponseObject<T> : Response
    {
        public ResponseObject(T data)
        {
            Code = Code.Success;
            Data = data;
        }

        public T Data { get; }
    }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    public static class ResponseUtils
    {
        public static Response CreateResponseError(Code code, string message)
        {
            return new Response { Code = code, Message = message };
        }
    }

    public static class RequestUserUtils
    {
        public static RequestUser CreateRequestUser(Guid applicationId, Guid userId)
        {
            return new RequestUser { ApplicationId = applicationId, UserId = userId };
        }
    }
}

namespace GALREVAN.Framework.Models
{
    public class CoreExceptionModel : Exception
    {
        public CoreExceptionModel(string message, Code code) : base(message)
        {
            Code = code;
        }

        public Code Code { get; }
    }

    public class RequestUser
    {
        public Guid ApplicationId { get; set; }
        public Guid UserId { get; set; }
    }
}

namespace GALREVAN.Framework.Constants
{
    public static class Constants
    {
        public static class UserConstants
        {
            public static readonly Guid AdministratorId = new Guid("00000000-0000-0000-0000-000000000001");
        }
    }
}
