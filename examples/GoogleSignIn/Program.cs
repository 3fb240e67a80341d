/*
 * Runs the whole Google sign-in flow for each address in the Emails setting against
 * GoogleSignInServer, all inside one process. For each address, Consent gives a one-time code.
 * GetAccessToken redeems that code, GetUserInfo reads the profile, CreateOrUpdateUserLogin finds
 * or creates the user under one application id made for the run, and BuildResponse issues the
 * app's token. The server and the registered GoogleConfiguration both read their client id and
 * secret from the same command-line settings, so the exchange depends on those agreeing. A
 * CoreExceptionModel or a response that is not a success is printed for that address, and the loop
 * moves on to the next one.
 */
using GALREVAN.Authentication.Google;
using GALREVAN.Framework.ApiUtils.Results;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Stubs;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;

namespace GoogleSignIn
{
    /// <summary>
    /// Does a web host's part: signs in each address of "Emails" (comma-separated), a scope each.
    /// </summary>
    public class Program
    {
        public static async Task Main(string[] args)
        {
            const string redirectUri = "http://localhost/signin-google";
            // Settings come only from the command line, for example
            // --GoogleConfiguration:ClientId=x --GoogleConfiguration:ClientSecret=y
            // --Emails=a@x,b@y.
            var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
            var server = new GoogleSignInServer(configuration["GoogleConfiguration:ClientId"], configuration["GoogleConfiguration:ClientSecret"]);
            var services = new ServiceCollection();
            // HTTP clients created under the default name get GoogleSignInServer as their primary
            // handler, so their requests are answered in memory.
            services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => server);
            using var provider = services.RegisterGoogleProviderComponents(configuration).BuildServiceProvider();
            var settings = provider.GetRequiredService<GoogleConfiguration>();
            var applicationId = Guid.NewGuid();
            // Without an Emails setting, Split returns one empty string, so one sign-in runs with
            // an empty address. Entries are not trimmed.
            var emails = (configuration["Emails"] ?? "").Split(',');
            foreach (var email in emails)
            {
                using var scope = provider.CreateScope();
                var google = scope.ServiceProvider.GetRequiredService<IGoogleService>();
                // Array.IndexOf returns the first match, so a repeated address reuses its id: for
                // a@x,b@x,a@x the ids are 100001, 100002 and 100001.
                var profile = new { id = (100001 + Array.IndexOf(emails, email)).ToString(), email, verified_email = true };
                try
                {
                    var token = (await google.GetAccessToken(server.Consent(redirectUri, profile), redirectUri, settings.ClientId, settings.ClientSecret)).AccessToken;
                    var user = await google.CreateOrUpdateUserLogin(applicationId, await google.GetUserInfo(token));
                    var response = await google.BuildResponse(user, token, true);
                    if (response is ResponseObject<LoginResponseModel> login)
                    {
                        // ReadJwtToken only decodes the token and does not check its signature.
                        var jwt = new JwtSecurityTokenHandler().ReadJwtToken(login.Data.AccessToken);
                        var googleClaim = jwt.Payload["x-google"];
                        Console.WriteLine($"{email}: user {user.Id} {user.UserName}; token sub {jwt.Subject}, x-google {googleClaim}" + (token.Equals(googleClaim) ? " (the Google token)" : ""));
                    }
                    else
                    {
                        Console.WriteLine($"{email}: {response.Code} {response.Message}");
                    }
                }
                catch (CoreExceptionModel exception)
                {
                    // Any other exception type is not caught here and ends the loop.
                    Console.WriteLine($"{email}: {exception.Code} {exception.Message}");
                }
            }
        }
    }
}
