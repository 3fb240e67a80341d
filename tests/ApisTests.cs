/*
 * Starts the JwtAuth Apis host in memory through WebApplicationFactory and checks its routing: the
 * root path returns the text Hello World!, and the unmapped path /other gives 404.
 */
using GALREVAN.Authentication.JwtAuth.Apis;
using Microsoft.AspNetCore.Mvc.Testing;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class ApisTests
    {
        [Fact]
        public async Task RootAnswersHelloWorldAndOtherPathsAreNotFound()
        {
            using var factory = new WebApplicationFactory<Program>();
            var client = factory.CreateClient();

            Assert.Equal("Hello World!", await client.GetStringAsync("/"));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/other")).StatusCode);
        }
    }
}
