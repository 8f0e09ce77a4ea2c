/*
 * Settings root whose Users section exists from construction, so nested assignments need no null
 * checks.
 */
namespace Migration.Core.Settings;

public class MigrationSettingsSection
{
    public UsersSection Users { get; set; } = new();
}
