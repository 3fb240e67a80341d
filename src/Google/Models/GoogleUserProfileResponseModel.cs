/*
 * Keeps the userinfo profile fields from Google's JSON. FamilyName binds to family_name, and
 * Newtonsoft matches the others by name, ignoring case.
 */
using Newtonsoft.Json;

namespace GALREVAN.Authentication.Google.Models
{
    public class GoogleUserProfileResponseModel
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        [JsonProperty("family_name")]
        public string FamilyName { get; set; }

        public string Picture { get; set; }
    }
}
