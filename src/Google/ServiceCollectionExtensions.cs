/*
 * Registers the Google sign-in pieces: the user management services, the GoogleConfiguration
 * singleton and GoogleService as the scoped IGoogleService.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Identity.Business;

namespace GALREVAN.Authentication.Google
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterGoogleProviderComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.RegisterUserManagementServices(configuration);

            // A missing section yields an empty GoogleConfiguration with null ClientId and
            // ClientSecret, so startup does not fail here.
            var googleConfiguration = configuration.GetSection("GoogleConfiguration").Get<GoogleConfiguration>() ?? new GoogleConfiguration();
            services.AddSingleton(typeof(GoogleConfiguration), googleConfiguration);
            services.AddScoped<IGoogleService, GoogleService>();

            return services;
        }
    }
}
