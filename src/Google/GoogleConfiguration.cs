/*
 * Holds the Google OAuth client id and secret, bound from configuration at startup.
 */
namespace GALREVAN.Authentication.Google
{
    public class GoogleConfiguration
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
