/*
 * Asserts the exact JSON that Newtonsoft.Json produces for a token request: snake_case names in a
 * fixed order, with the unset client_secret and audience written as empty strings, not null.
 */
using Migration.Authentication.Models;
using Newtonsoft.Json;
using Xunit;

namespace Migration.Authentication.Tests;

public class RetrieveTokenRequestModelTests
{
    [Fact]
    public void SerializesSnakeCaseNamesWithEmptyDefaults()
    {
        var json = JsonConvert.SerializeObject(new RetrieveTokenRequestModel { GrantType = "client_credentials", ClientId = "cli" });

        Assert.Equal("""{"grant_type":"client_credentials","client_id":"cli","client_secret":"","audience":""}""", json);
    }
}
