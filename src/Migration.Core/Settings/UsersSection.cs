/*
 * Holds the portal section, created up front so its fields can be assigned directly.
 */
namespace Migration.Core.Settings;

public class UsersSection
{
    public SitecorePortalSection SitecorePortal { get; set; } = new();
}
