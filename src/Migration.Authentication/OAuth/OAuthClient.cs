/*
 * Runs the OAuth device authorization flow against the authority configured in the portal
 * settings. RequestAuthorizationAsync obtains the device code and verification data, and
 * RequestTokenAsync needs that response, so it must be called first. RequestTokenAsync then polls
 * the token endpoint until the user finishes signing in. OpenBrowser tries to show a URL to the
 * user and falls back to logging it. Error codes from either endpoint are turned into the core
 * exception types. Each request creates its own HttpClient, and the Settings property is the only
 * state the methods share.
 */
using IdentityModel.Client;
using Migration.Core;
using Migration.Core.Exceptions;
using Migration.Core.Settings;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace Migration.Authentication.OAuth;

public class OAuthClient : IOAuthClient
{
    public MigrationSettingsSection Settings { get; set; }

    public OAuthClient(MigrationSettingsSection settings) => Settings = settings;

    public async Task<DeviceAuthorizationResponse> RequestAuthorizationAsync()
    {
        // The endpoint is the configured authority URL with a fixed path appended, and the token
        // endpoint below is built the same way.
        var deviceAuthorizationEndpoint = Settings.Users.SitecorePortal.AuthorityUrl + "/oauth/device/code";

        using var client = new HttpClient();

        var response = await client.RequestDeviceAuthorizationAsync(new DeviceAuthorizationRequest
        {
            Address = deviceAuthorizationEndpoint,
            ClientId = Settings.Users.SitecorePortal.ClientId,
            ClientCredentialStyle = ClientCredentialStyle.PostBody,
            Parameters =
            {
                { "audience", Settings.Users.SitecorePortal.AudienceUrl }
            }
        });

        if (response.IsError)
        {
            // Client-related codes become InvalidClientException. Any other error, including a
            // null Error, becomes InvalidConfigurationException carrying the error text or a
            // generic message.
            throw response.Error switch
            {
                "invalid_client" =>
                    new InvalidClientException(
                        $"ClientId '{Settings.Users.SitecorePortal.ClientId}' is invalid for device authorization."),
                "unauthorized_client" =>
                    new InvalidClientException($"ClientId '{Settings.Users.SitecorePortal.ClientId}' is unauthorized."),
                _ => new InvalidConfigurationException(response.Error ?? "Invalid configuration")
            };
        }

        return response;
    }

    public async Task<TokenResponse> RequestTokenAsync(DeviceAuthorizationResponse authorizeResponse)
    {
        using var client = new HttpClient();

        TokenResponse tokenResponse;

        // The loop ends only on success or on an error other than the pending codes, so its length
        // depends on when the server stops answering pending.
        while (true)
        {
            // With no device code there is nothing to poll for, so this is reported as a
            // configuration problem.
            if (authorizeResponse.DeviceCode == null)
            {
                throw new InvalidConfigurationException("Device authorization response has no device code.");
            }

            var tokenEndpoint = Settings.Users.SitecorePortal.AuthorityUrl + "/oauth/token";

            tokenResponse = await client.RequestDeviceTokenAsync(new DeviceTokenRequest
            {
                Address = tokenEndpoint,
                ClientId = Settings.Users.SitecorePortal.ClientId,
                DeviceCode = authorizeResponse.DeviceCode,
                ClientCredentialStyle = ClientCredentialStyle.PostBody
            });

            if (!tokenResponse.IsError)
            {
                break;
            }

            // The pending code is checked both in the raw JSON and in the parsed Error. slow_down
            // takes the same path and waits the same interval.
            if (tokenResponse.Json?.TryGetString("error") == "authorization_pending"
                || tokenResponse.Error == "authorization_pending"
                || tokenResponse.Error == "slow_down")
            {
                Log.Info("Authorization pending. Waiting.");
                // Interval is in seconds, so an interval of 5 gives a 5000 ms delay before the
                // next poll.
                await Task.Delay(authorizeResponse.Interval * 1000);
            }
            else
            {
                // Any other error, such as access_denied, stops polling and is classified after
                // the loop.
                break;
            }
        }

        // A refusal in the browser is reported as an authentication failure rather than a
        // configuration one.
        if (tokenResponse.Error == "access_denied")
        {
            throw new NotAuthenticatedException(
                @"Access denied. This can happen for several reasons:
                                Permission request was denied in a browser,
                                You don't have an access to some applications or resources");
        }

        // Every other error left after polling is treated as a configuration problem.
        if (tokenResponse.IsError)
        {
            throw new InvalidConfigurationException(tokenResponse.Error ?? "Invalid configuration");
        }

        return tokenResponse;
    }

    public void OpenBrowser(string url)
    {
        try
        {
            // On .NET Core this throws for a URL because UseShellExecute defaults to false, which
            // sends control to the platform fallbacks below.
            Process.Start(url);
        }
        catch
        {
            // hack because of this: https://github.com/dotnet/corefx/issues/10361
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Process.Start(new ProcessStartInfo(url)
                        { UseShellExecute = true });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
                else
                {
                    // On an unrecognised platform the original exception is rethrown, and the
                    // enclosing catch turns it into the log message.
                    throw;
                }
            }
            catch (Exception)
            {
                // If no browser can be started, the URL is logged so the user can finish the login
                // on another device, and no exception leaves this method.
                Log.Info(
                    $"Unable to launch browser to complete login.{Environment.NewLine}Please copy URL and open it on a different device to complete process{Environment.NewLine}{url}");
            }
        }
    }
}
