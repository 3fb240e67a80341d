/*
 * Drives GoogleService through its DI registrations with GoogleSignInServer as the HTTP handler.
 * The tests check account creation and lookup, the issued token's claims, settings binding and
 * refused sign-ins. Each test instance gets its own server and provider. UserService keeps users
 * in a static bag that outlives the instance, so every test makes fresh Guid ids and e-mail
 * addresses and cannot match users left by other tests.
 */
using GALREVAN.Authentication.Google;
using GALREVAN.Authentication.Google.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Results;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Stubs;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class GoogleServiceTests
    {
        private const string RedirectUri = "http://localhost/signin-google";
        /// <summary>
        /// The client id and secret match the settings passed in the constructor, so token
        /// exchanges pass the server's credential check.
        /// </summary>
        private readonly GoogleSignInServer _server = new GoogleSignInServer("client", "secret");
        private readonly ServiceProvider _provider;

        public GoogleServiceTests()
        {
            _provider = Register("--GoogleConfiguration:ClientId=client", "--GoogleConfiguration:ClientSecret=secret");
        }

        /// <summary>
        /// Each call builds a new provider, but the handler factory always returns the shared
        /// _server, so a code from _server.Consent can be redeemed through any of them. Settings
        /// use command-line form; calling Register with no arguments leaves the GoogleConfiguration
        /// section absent.
        /// </summary>
        private ServiceProvider Register(params string[] settings)
        {
            var services = new ServiceCollection();
            services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => _server);
            return services.RegisterGoogleProviderComponents(new ConfigurationBuilder().AddCommandLine(settings).Build()).BuildServiceProvider();
        }

        /// <summary>
        /// Each call opens a new scope, so scoped services such as IUserService are new instances.
        /// Users remain available because their store is static.
        /// </summary>
        private IGoogleService Service()
        {
            return _provider.CreateScope().ServiceProvider.GetRequiredService<IGoogleService>();
        }

        /// <summary>
        /// Consent always records the RedirectUri constant, while the exchange sends redirectUri.
        /// Any other value is therefore refused, which RefusedSignInsEndInErrors relies on.
        /// </summary>
        private Task<GoogleAccessTokenResponseModel> Token(IGoogleService service, object profile, string redirectUri = RedirectUri)
        {
            var configuration = _provider.GetRequiredService<GoogleConfiguration>();
            return service.GetAccessToken(_server.Consent(RedirectUri, profile), redirectUri, configuration.ClientId, configuration.ClientSecret);
        }

        /// <summary>
        /// Runs the whole flow through one service instance and returns the user together with the
        /// Google access token, which BuildResponse needs later.
        /// </summary>
        private async Task<(IdmUser User, string GoogleToken)> SignIn(object profile, Guid applicationId, bool useLoginProvider = false)
        {
            var service = Service();
            var token = await Token(service, profile);
            return (await service.CreateOrUpdateUserLogin(applicationId, await service.GetUserInfo(token.AccessToken), useLoginProvider), token.AccessToken);
        }

        [Fact]
        public async Task SignInCreatesThenFindsTheSameAccountAndIssuesToken()
        {
            // The "N" format gives 32 hex digits with no hyphens. The value serves as both the
            // Google id and the e-mail's local part.
            var id = Guid.NewGuid().ToString("N");
            var applicationId = Guid.NewGuid();
            var profile = new { id, email = id + "@example.com", verified_email = true, name = "Ann" };

            var (user, googleToken) = await SignIn(profile, applicationId);
            Assert.Equal(("google_" + id, applicationId, "Ann"), (user.UserName, user.ApplicationId, user.Name));
            // Assert.Same holds because the store returns the same object each time, so repeated
            // sign-ins, with or without useLoginProvider, find the account instead of creating
            // one.
            Assert.Same(user, (await SignIn(profile, applicationId)).User);
            Assert.Same(user, (await SignIn(profile, applicationId, true)).User);
            // A new e-mail on the same account: Guid.Empty recovers the application by the Google login.
            var recovered = (await SignIn(new { id, email = "new" + id + "@example.com", verified_email = true }, Guid.Empty)).User;
            // This profile has no name, and the test expects the recovered account's Name to be
            // the new e-mail.
            Assert.Equal((applicationId, "new" + id + "@example.com"), (recovered.ApplicationId, recovered.Name));

            // IsType needs the exact type, so a plain Response carrying an error code fails here.
            var response = Assert.IsType<ResponseObject<LoginResponseModel>>(await Service().BuildResponse(user, googleToken, true));
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(response.Data.AccessToken);
            // The subject is the user's id, and because includeGoogleClaim is true, x-google
            // carries the Google access token.
            Assert.Equal((user.Id.ToString(), googleToken), (jwt.Subject, jwt.Payload["x-google"]));
        }

        [Fact]
        public void MissingSectionGivesNullSettings()
        {
            var configuration = Register().GetRequiredService<GoogleConfiguration>();
            Assert.Equal((null, null), (configuration.ClientId, configuration.ClientSecret));
        }

        [Fact]
        public async Task RefusedSignInsEndInErrors()
        {
            var id = Guid.NewGuid().ToString("N");
            var service = Service();

            // The profile holds only an id. The server removes the code before it compares the
            // redirect, so the code is spent even though the exchange fails.
            var wrongRedirect = await Assert.ThrowsAsync<CoreExceptionModel>(() => Token(service, new { id }, "http://localhost/other"));
            Assert.Equal(Code.Unauthorized, wrongRedirect.Code);

            // verified_email is the string "true", not a boolean, so the token exchange succeeds
            // but GetUserInfo must refuse it.
            var token = await Token(service, new { id, email = id + "@example.com", verified_email = "true" });
            var unverified = await Assert.ThrowsAsync<CoreExceptionModel>(() => service.GetUserInfo(token.AccessToken));
            Assert.Equal(Code.Unauthorized, unverified.Code);

            // Both earlier attempts failed before any user was created, so this sign-in under a
            // fresh application id creates a new account.
            var (user, googleToken) = await SignIn(new { id, email = id + "@example.com", verified_email = true }, Guid.NewGuid());
            // The change is made on the very object the store holds, and BuildResponse must then
            // answer Forbidden with the message NoRight instead of issuing a token.
            user.IsActive = false;
            var response = await service.BuildResponse(user, googleToken, true);
            Assert.Equal((Code.Forbidden, "NoRight"), (response.Code, response.Message));
        }
    }
}
