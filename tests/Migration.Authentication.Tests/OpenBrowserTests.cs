/*
 * Checks that OpenBrowser prints the URL to the console when no browser launcher can be found on
 * an empty PATH.
 */
using Migration.Authentication.OAuth;
using Migration.Core.Settings;
using Xunit;

namespace Migration.Authentication.Tests;

public class OpenBrowserTests
{
    [Fact]
    public void LogsUrlWhenNoLauncherIsFound()
    {
        const string url = "http://127.0.0.1:1/activate?user_code=ABCD";
        var path = Environment.GetEnvironmentVariable("PATH");
        var output = new StringWriter();
        var console = Console.Out;
        // PATH and Console.Out are process-wide, so both are restored in finally even if
        // OpenBrowser throws.
        Environment.SetEnvironmentVariable("PATH", "");
        Console.SetOut(output);
        try
        {
            new OAuthClient(new MigrationSettingsSection()).OpenBrowser(url);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Console.SetOut(console);
        }

        Assert.Contains(url, output.ToString());
    }
}
