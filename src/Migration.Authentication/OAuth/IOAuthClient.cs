/*
 * Device-code login contract: request authorization, open the verification URL, then exchange the
 * authorization response for a token.
 */
using IdentityModel.Client;

namespace Migration.Authentication.OAuth;

public interface IOAuthClient
{
    Task<DeviceAuthorizationResponse> RequestAuthorizationAsync();
    void OpenBrowser(string url);
    Task<TokenResponse> RequestTokenAsync(DeviceAuthorizationResponse authorizeResponse);
}
