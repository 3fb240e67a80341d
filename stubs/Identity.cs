// Stand-in for GALREVAN.Identity, the maker's library that is not to be had here: the members
// that the Google library calls. Users stay in memory for the life of the process; Guid.Empty
// searches every application; tokens are signed with a key made at start.
using GALREVAN.Framework.Models;
using GALREVAN.Identity.Business.Authentication;
using GALREVAN.Identity.Common;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Models;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.Identity.Entities.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GALREVAN.Identity.DB.Entities
{
    public class IdmUser
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public AspNetUserLoginRequestModel UserExternalLogin { get; set; }
    }
}

namespace GALREVAN.Identity.Entities.Enums
{
    public enum UserTypeEnum
    {
        Usuario
    }
}

namespace GALREVAN.Identity.Models
{
    public class LoginResponseModel
    {
        public string AccessToken { get; set; }
    }
}

namespace GALREVAN.Identity.Models.UserModels
{
    public class AspNetUserLoginRequestModel
    {
        public string LoginProvider { get; set; }
        public string ProviderDisplayName { get; set; }
        public string ProviderKey { get; set; }
    }

    public class UserCreateModel
    {
        public Guid ApplicationId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AvatarUrl { get; set; }
        public string UserDetail { get; set; }
        public string PhoneNumber { get; set; }
        public string UserProfile { get; set; }
        public string UserProfile2 { get; set; }
        public UserTypeEnum TypeObj { get; set; }
        public Guid? GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupType { get; set; }
        public bool IsActive { get; set; }
        public AspNetUserLoginRequestModel UserExternalLogin { get; set; }
    }
}

namespace GALREVAN.Identity.Common
{
    public interface IUserService
    {
        Task<IdmUser> FindUserByEmailAsync(Guid applicationId, string value);
        Task<IdmUser> FindUserByLoginProviderAndKeyAsync(Guid applicationId, string loginProvider, string providerKey);
        Task<IdmUser> CreateAsync(Guid applicationId, UserCreateModel model, RequestUser requestUser);
    }
}

namespace GALREVAN.Identity.Business
{
    public class UserService : IUserService
    {
        private static readonly ConcurrentBag<IdmUser> Users = new ConcurrentBag<IdmUser>();

        public Task<IdmUser> FindUserByEmailAsync(Guid applicationId, string value)
        {
            return Task.FromResult(Users.FirstOrDefault(u => (applicationId == Guid.Empty || u.ApplicationId == applicationId) && u.Email == value));
        }

        public Task<IdmUser> FindUserByLoginProviderAndKeyAsync(Guid applicationId, string loginProvider, string providerKey)
        {
            return Task.FromResult(Users.FirstOrDefault(u => (applicationId == Guid.Empty || u.ApplicationId == applicationId) && u.UserExternalLogin != null
                && u.UserExternalLogin.LoginProvider == loginProvider && u.UserExternalLogin.ProviderKey == providerKey));
        }

        public Task<IdmUser> CreateAsync(Guid applicationId, UserCreateModel model, RequestUser requestUser)
        {
            var user = new IdmUser
            {
                Id = Guid.NewGuid(),
                ApplicationId = applicationId,
                UserName = model.UserName,
                Email = model.Email,
                Name = model.Name,
                IsActive = model.IsActive,
                UserExternalLogin = model.UserExternalLogin
            };
            Users.Add(user);
            return Task.FromResult(user);
        }
    }

    public static class IdentityServiceCollectionExtensions
    {
        public static IServiceCollection RegisterUserManagementServices(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IAuthenticationResponseService, AuthenticationResponseService>();
            return services;
        }
    }
}

namespace GALREVAN.Identity.Business.Authentication
{
    public interface IAuthenticationResponseService
    {
        Task<LoginResponseModel> BuildTokenModel(IdmUser user, bool rememberMe, Dictionary<string, string> claims);
    }

    public class AuthenticationResponseService : IAuthenticationResponseService
    {
        private static readonly SymmetricSecurityKey Key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));

        public Task<LoginResponseModel> BuildTokenModel(IdmUser user, bool rememberMe, Dictionary<string, string> claims)
        {
            if (!user.IsActive) return Task.FromResult<LoginResponseModel>(null);
            var tokenClaims = new List<Claim> { new Claim(JwtRegisteredClaimNames.Sub, user.Id.ToString()) };
            tokenClaims.AddRange(claims.Select(claim => new Claim(claim.Key, claim.Value)));
            var token = new JwtSecurityToken(claims: tokenClaims, expires: DateTime.UtcNow.AddHours(1),
                signingCredentials: new SigningCredentials(Key, SecurityAlgorithms.HmacSha256));
            return Task.FromResult(new LoginResponseModel { AccessToken = new JwtSecurityTokenHandler().WriteToken(token) });
        }
    }
}
