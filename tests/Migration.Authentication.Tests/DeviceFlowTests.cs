/*
 * Runs OAuthClient's device flow against the in-process authorization server. The tests check that
 * approval yields a token, and that denial, a missing device code, an unknown client and a wrong
 * audience each raise the expected exception. xUnit creates a new instance for each test, so each
 * test gets its own server, started in InitializeAsync and disposed afterwards.
 */
using AuthServer;
using IdentityModel.Client;
using Microsoft.AspNetCore.Builder;
using Migration.Authentication.OAuth;
using Migration.Core.Exceptions;
using Migration.Core.Settings;
using Xunit;

namespace Migration.Authentication.Tests;

public class DeviceFlowTests : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the OS pick a free port, and Interval 1 makes the server advertise a one-second
    /// polling interval.
    /// </summary>
    private readonly WebApplication server =
        AuthorizationServer.Build(["--urls", "http://127.0.0.1:0", "--ClientId", "cli", "--Audience", "api", "--Interval", "1"]);

    private readonly HttpClient http = new();

    public Task InitializeAsync() => server.StartAsync();

    public async Task DisposeAsync() => await server.DisposeAsync();

    private OAuthClient Client(string clientId = "cli", string audience = "api")
    {
        var settings = new MigrationSettingsSection();
        // Urls reports the actual bound port only after StartAsync, which runs before each test
        // body.
        settings.Users.SitecorePortal.AuthorityUrl = server.Urls.First();
        settings.Users.SitecorePortal.ClientId = clientId;
        settings.Users.SitecorePortal.AudienceUrl = audience;
        return new OAuthClient(settings);
    }

    [Fact]
    public async Task ReturnsTokenOnceApprovedAfterPolling()
    {
        var client = Client();
        var authorization = await client.RequestAuthorizationAsync();
        var token = client.RequestTokenAsync(authorization);
        // With a one-second interval, 1.5 s covers at least one pending poll, so the token task
        // must still be running.
        await Task.Delay(1500);

        Assert.False(token.IsCompleted);
        (await http.GetAsync(authorization.VerificationUriComplete)).EnsureSuccessStatusCode();
        Assert.NotEmpty((await token).AccessToken!);
    }

    [Fact]
    public async Task DeniedThrowsNotAuthenticated()
    {
        var client = Client();
        var authorization = await client.RequestAuthorizationAsync();
        (await http.GetAsync(authorization.VerificationUriComplete + "&deny=true")).EnsureSuccessStatusCode();

        await Assert.ThrowsAsync<NotAuthenticatedException>(() => client.RequestTokenAsync(authorization));
    }

    [Fact]
    public async Task MissingDeviceCodeThrowsInsteadOfSpinning()
    {
        // This is a device-authorization response with no device_code, parsed as if it came from
        // the server.
        var authorization = await ProtocolResponse.FromHttpResponseAsync<DeviceAuthorizationResponse>(
            new HttpResponseMessage { Content = new StringContent("""{"user_code":"ABCD","interval":1}""") });

        // Task.Run and the 10 s WaitAsync turn an endless polling loop into a TimeoutException,
        // which fails the test instead of hanging it.
        await Assert.ThrowsAsync<InvalidConfigurationException>(
            () => Task.Run(() => Client().RequestTokenAsync(authorization)).WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task UnknownClientThrowsInvalidClientNamingIt()
    {
        var error = await Assert.ThrowsAsync<InvalidClientException>(() => Client(clientId: "stranger").RequestAuthorizationAsync());

        Assert.Contains("stranger", error.Message);
    }

    [Fact]
    public async Task WrongAudienceThrowsInvalidConfiguration()
    {
        await Assert.ThrowsAsync<InvalidConfigurationException>(() => Client(audience: "other").RequestAuthorizationAsync());
    }
}
