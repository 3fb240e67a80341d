/*
 * Server side of a Google sign-in. GetAccessToken trades an authorization code for an access token
 * at Google's token endpoint. GetUserInfo uses that token to fetch the profile.
 * CreateOrUpdateUserLogin finds or creates the matching local user, and BuildResponse turns that
 * user into the login token response. Any Google call that fails or returns unusable data ends in
 * a CoreExceptionModel with Code.Unauthorized.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GALREVAN.Authentication.Google.Models;
using GALREVAN.Framework.ApiUtils.Results;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Authentication;
using GALREVAN.Identity.Common;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Models.UserModels;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace GALREVAN.Authentication.Google
{
    public class GoogleService : IGoogleService
    {
        private readonly IHttpClientFactory _clientFactory;
        private readonly IUserService _userService;
        private readonly IAuthenticationResponseService _authenticationResponseService;

        public GoogleService(IHttpClientFactory clientFactory, IUserService userService, IAuthenticationResponseService authenticationResponseService)
        {
            _clientFactory = clientFactory;
            _userService = userService;
            _authenticationResponseService = authenticationResponseService;
        }

        /// <summary>
        /// Posts a form-encoded authorization_code grant to exchange the code for tokens; under
        /// OAuth 2.0, redirectUri must match the one used when the code was issued.
        /// </summary>
        public virtual async Task<GoogleAccessTokenResponseModel> GetAccessToken(string code, string redirectUri, string clientId, string clientSecret)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "https://oauth2.googleapis.com/token");
            var formParameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("code", code),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("client_secret", clientSecret),
                new KeyValuePair<string, string>("redirect_uri", redirectUri),
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
            };
            request.Content = new FormUrlEncodedContent(formParameters);
            var client = _clientFactory.CreateClient();
            var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode) throw new CoreExceptionModel("Unauthorized: authority server is unavailable", Code.Unauthorized);
            var jsonString = await response.Content.ReadAsStringAsync();
            var tokenResponse = JsonConvert.DeserializeObject<GoogleAccessTokenResponseModel>(jsonString);
            // A non-success status and a body with no access_token both throw the same
            // Unauthorized exception, so callers cannot tell them apart.
            if (tokenResponse != null && tokenResponse.AccessToken != null) return tokenResponse;
            throw new CoreExceptionModel("Unauthorized: authority server is unavailable", Code.Unauthorized);
        }

        /// <summary>
        /// Fetches the Google profile for an access token and returns it only when it has an email
        /// that Google marks as verified.
        /// </summary>
        public virtual async Task<GoogleUserProfileResponseModel> GetUserInfo(string accessToken)
        {
            // The access token goes in the query string, URL-encoded.
            var request = new HttpRequestMessage(HttpMethod.Get, "https://www.googleapis.com/oauth2/v2/userinfo?alt=json&access_token=" + Uri.EscapeDataString(accessToken));
            var client = _clientFactory.CreateClient();
            var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode) throw new CoreExceptionModel("Unauthorized: authority server is unavailable", Code.Unauthorized);
            var jsonString = await response.Content.ReadAsStringAsync();
            var user = JsonConvert.DeserializeObject<GoogleUserProfileResponseModel>(jsonString);
            // verified_email is read from the raw JSON rather than from the model, and a missing
            // email or an unverified address throws Unauthorized.
            if (user != null && user.Email != null && IsEmailVerified(jsonString)) return user;
            throw new CoreExceptionModel("Unauthorized: authority server is unavailable", Code.Unauthorized);
        }

        private static bool IsEmailVerified(string jsonString)
        {
            var verified = JObject.Parse(jsonString)["verified_email"];
            // Only a JSON boolean true passes; a missing field, a null, or the string "true" all
            // count as unverified.
            return verified != null && verified.Type == JTokenType.Boolean && verified.Value<bool>();
        }

        /// <summary>
        /// Builds the login response for a local user, adding the Google token as an extra x-google
        /// claim only when includeGoogleClaim is set.
        /// </summary>
        public virtual async Task<Response> BuildResponse(IdmUser user, string googleToken, bool includeGoogleClaim)
        {
            Dictionary<string, string> claims = new Dictionary<string, string>();
            if (includeGoogleClaim)
            {
                claims.Add("x-google", googleToken);
            }
            var result = await _authenticationResponseService.BuildTokenModel(user, true, claims);
            // A null token model becomes a Forbidden error response with the NoRight message, not
            // an exception.
            if (result == null) return ResponseUtils.CreateResponseError(Code.Forbidden, "NoRight");
            return new ResponseObject<Identity.Models.LoginResponseModel>(result);
        }

        /// <summary>
        /// Returns the local user for a Google profile, creating one if none is found; an existing
        /// user comes back unchanged, so its name and avatar are not refreshed.
        /// </summary>
        public virtual async Task<IdmUser> CreateOrUpdateUserLogin(Guid applicationId, GoogleUserProfileResponseModel userInfo, bool useLoginProvider = false)
        {
            // Example: profile id 1234 gives user name google_1234.
            var username = $"google_{userInfo.Id}";
            IdmUser user;
            // By default the lookup is by email, so an account made by other means with the same
            // email is returned; with useLoginProvider, only a user linked to this Google id
            // matches.
            if (!useLoginProvider)
            {
                // With no application id, a lookup by the Google login (provider key = profile id) is used
                // to recover the application of an earlier Google sign-in. If none is found, the
                // id stays Guid.Empty.
                if (applicationId == Guid.Empty)
                {
                    var existingUser = await _userService.FindUserByLoginProviderAndKeyAsync(applicationId, "Google", userInfo.Id);
                    if (existingUser != null)
                    {
                        applicationId = existingUser.ApplicationId;
                    }
                }

                user = await _userService.FindUserByEmailAsync(applicationId, userInfo.Email);
            }
            else
            {
                user = await _userService.FindUserByLoginProviderAndKeyAsync(applicationId, "Google", userInfo.Id);
            }

            if (user != null) return user;
            
            var userCreateModel = new UserCreateModel
            {
                ApplicationId = applicationId,
                Email = userInfo.Email,
                Name = userInfo.Name ?? userInfo.FamilyName ?? userInfo.Email,
                UserName = username,
                Password = Guid.NewGuid().ToString(),
                AvatarUrl = userInfo.Picture,
                UserDetail = null,
                PhoneNumber = null,
                UserProfile = null,
                UserProfile2 = null,
                TypeObj = UserTypeEnum.Usuario,
                GroupId = null,
                GroupName = null,
                GroupType = null,
                IsActive = true,
                UserExternalLogin = new AspNetUserLoginRequestModel
                {
                    LoginProvider = "Google",
                    ProviderDisplayName = "Google",
                    ProviderKey = userInfo.Id
                }
            };
            // The user is created on behalf of the administrator id within the target application.
            var requestUser = RequestUserUtils.CreateRequestUser(applicationId, Framework.Constants.Constants.UserConstants.AdministratorId);
            user = await _userService.CreateAsync(applicationId, userCreateModel, requestUser);
            return user;
        }
    }
}
