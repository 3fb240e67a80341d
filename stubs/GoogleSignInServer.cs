// Stand-in for Google's sign-in service, which can't be reached here: an HttpMessageHandler that
// answers the token and userinfo endpoints that GoogleService calls, for one client.
using Microsoft.AspNetCore.WebUtilities;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public class GoogleSignInServer : HttpMessageHandler
    {
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly ConcurrentDictionary<string, (string RedirectUri, string Profile)> _codes = new ConcurrentDictionary<string, (string, string)>();
        private readonly ConcurrentDictionary<string, string> _profiles = new ConcurrentDictionary<string, string>();

        public GoogleSignInServer(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// The user's consent: a new one-time code for the profile (userinfo's fields, as an object).
        /// </summary>
        public string Consent(string redirectUri, object profile)
        {
            var code = NewSecret();
            _codes[code] = (redirectUri, JsonSerializer.Serialize(profile));
            return code;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri.GetLeftPart(UriPartial.Path);
            // Google requires grant_type=authorization_code and answers bad client credentials
            // with invalid_client. This stub ignores grant_type and answers every refusal with 400
            // invalid_grant.
            if (request.Method == HttpMethod.Post && path == "https://oauth2.googleapis.com/token")
            {
                var form = QueryHelpers.ParseQuery(await request.Content.ReadAsStringAsync(cancellationToken));
                if (form["client_id"] == _clientId && form["client_secret"] == _clientSecret
                    && _codes.TryRemove(form["code"].ToString(), out var grant) && grant.RedirectUri == form["redirect_uri"])
                {
                    var accessToken = NewSecret();
                    _profiles[accessToken] = grant.Profile;
                    return Json(HttpStatusCode.OK, JsonSerializer.Serialize(new { access_token = accessToken }));
                }
                return Json(HttpStatusCode.BadRequest, "{\"error\":\"invalid_grant\"}");
            }
            if (request.Method == HttpMethod.Get && path == "https://www.googleapis.com/oauth2/v2/userinfo")
            {
                // Only the access_token query parameter is read. Google also accepts a Bearer
                // header, which here gets 401.
                var query = QueryHelpers.ParseQuery(request.RequestUri.Query);
                if (_profiles.TryGetValue(query["access_token"].ToString(), out var profile)) return Json(HttpStatusCode.OK, profile);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        private static string NewSecret()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(128));
        }

        private static HttpResponseMessage Json(HttpStatusCode status, string json)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }
    }
}
