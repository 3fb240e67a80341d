/*
 * Declares the Google sign-in steps, which a caller runs in order: redeem an authorization code
 * for an access token, fetch the profile with that token, find or create the user, then build the
 * login response.
 */
using GALREVAN.Authentication.Google.Models;
using GALREVAN.Framework.ApiUtils.Results;
using GALREVAN.Identity.DB.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.Authentication.Google
{
    public interface IGoogleService
    {
        Task<GoogleAccessTokenResponseModel> GetAccessToken(string code, string redirectUri, string clientId, string clientSecret);

        Task<GoogleUserProfileResponseModel> GetUserInfo(string accessToken);

        Task<Response> BuildResponse(IdmUser user, string googleToken, bool includeGoogleClaim);

        Task<IdmUser> CreateOrUpdateUserLogin(Guid applicationId, GoogleUserProfileResponseModel userInfo, bool useLoginProvider = false);
    }
}
