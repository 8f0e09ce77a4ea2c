/*
 * Portal sign-in settings; each value defaults to an empty string, never null, until it is
 * assigned.
 */
namespace Migration.Core.Settings;

public class SitecorePortalSection
{
    public string AuthorityUrl { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public string AudienceUrl { get; set; } = string.Empty;
}
