/*
 * Sets up a minimal web app that registers no services of its own and answers GET / with the plain
 * text "Hello World!".
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;


namespace GALREVAN.Authentication.JwtAuth.Apis
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                // The detailed exception page is shown only in the Development environment.
                app.UseDeveloperExceptionPage();
            }

            // Routing must be added before UseEndpoints so that requests can be matched to the
            // mapped endpoint.
            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapGet("/", async context =>
                {
                    await context.Response.WriteAsync("Hello World!");
                });
            });
        }
    }
}
