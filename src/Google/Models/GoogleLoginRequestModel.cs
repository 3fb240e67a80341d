/*
 * Request body for a Google login, carrying a code, an access token, a return URL and an
 * application code.
 */
namespace GALREVAN.Authentication.Google.Models
{
    public class GoogleLoginRequestModel
    {
        public string Code { get; set; }

        public string AccessToken { get; set; }

        public string ReturnUrl { get; set; }

        public string ApplicationCode { get; set; }
    }
}
