// Stand-in of the portal's authorization server, for local runs and tests: the OAuth 2.0 device
// flow (RFC 8628) that OAuthClient calls, and nothing more.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace AuthServer;

public static class AuthorizationServer
{
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var clientId = app.Configuration["ClientId"] ?? "migration-cli";
        var audience = app.Configuration["Audience"] ?? "https://api.example.test";
        var interval = app.Configuration.GetValue("Interval", 5);
        var deviceCodes = new ConcurrentDictionary<string, string>(); // user code -> device code
        var states = new ConcurrentDictionary<string, string>(); // device code -> pending, approved or denied

        app.MapPost("/oauth/device/code", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["client_id"] != clientId) return Error("invalid_client");
            if (form["audience"] != audience) return Error("invalid_target");

            var deviceCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            var userCode = RandomNumberGenerator.GetString("BCDFGHJKLMNPQRSTVWXZ", 8);
            deviceCodes[userCode] = deviceCode;
            states[deviceCode] = "pending";
            var verificationUri = $"{request.Scheme}://{request.Host}/activate";
            // The response reports expires_in 900, but the stub never expires the code, unlike an
            // RFC 8628 server, which answers expired_token once that time has passed.
            return Results.Json(new
            {
                device_code = deviceCode,
                user_code = userCode,
                verification_uri = verificationUri,
                verification_uri_complete = $"{verificationUri}?user_code={userCode}",
                expires_in = 900,
                interval
            });
        });

        app.MapGet("/activate", (string user_code, bool? deny) =>
        {
            if (!deviceCodes.TryGetValue(user_code, out var deviceCode)) return Results.NotFound();
            states[deviceCode] = deny == true ? "denied" : "approved";
            return Results.Text($"Device {states[deviceCode]}.");
        });

        app.MapPost("/oauth/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            // Unlike an RFC 8628 token endpoint, the stub ignores grant_type and client_id and
            // looks only at device_code.
            return states.GetValueOrDefault(form["device_code"].ToString()) switch
            {
                null => Error("invalid_grant"),
                "pending" => Error("authorization_pending"),
                "denied" => Error("access_denied"),
                _ => Results.Json(new
                {
                    access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                    token_type = "Bearer",
                    expires_in = 3600
                })
            };
        });

        return app;
    }

    // RFC 6749 section 5.2: IdentityModel reads the error code from 400 responses only.
    private static IResult Error(string code) => Results.BadRequest(new { error = code });
}
