// Signs in with the device flow: Login <authority url> <client id> <audience>
using Migration.Authentication.OAuth;
using Migration.Core.Settings;

var settings = new MigrationSettingsSection();
// The program expects three arguments: authority URL, client id and audience, in that order. With
// fewer than three, indexing args throws IndexOutOfRangeException.
settings.Users.SitecorePortal.AuthorityUrl = args[0];
settings.Users.SitecorePortal.ClientId = args[1];
settings.Users.SitecorePortal.AudienceUrl = args[2];

var client = new OAuthClient(settings);
var authorization = await client.RequestAuthorizationAsync();
Console.WriteLine($"User code: {authorization.UserCode}");
client.OpenBrowser(authorization.VerificationUriComplete!);
// This returns only after the user approves the code in the browser; the tests expect a denial to
// throw NotAuthenticatedException.
var token = await client.RequestTokenAsync(authorization);
Console.WriteLine($"Access token: {token.AccessToken}");
