/*
 * Holds the access token, read from the access_token field of Google's JSON token reply.
 */
using Newtonsoft.Json;

namespace GALREVAN.Authentication.Google.Models
{
    public class GoogleAccessTokenResponseModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
