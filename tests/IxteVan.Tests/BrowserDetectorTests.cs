/*
 * Starts a sleeping process named firefox and checks that BrowserDetector lists it and then closes
 * it.
 */
using System.Diagnostics;
using IxteVan.Installer.Utilities;
using Xunit;

namespace IxteVan.Tests;

public class BrowserDetectorTests
{
    [Fact]
    public void ListsARunningBrowserAndClosesIt()
    {
        // A harmless long-running program under a browser's process name.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var firefox = Path.Combine(folder, "firefox");
        // Needs /bin/sleep; the copy's file name becomes the process name that the detector
        // matches.
        File.Copy("/bin/sleep", firefox);
        using var process = Process.Start(firefox, "60");
        try
        {
            // Assert.Single fails if a real browser is open while the test runs.
            var browser = Assert.Single(BrowserDetector.GetRunningBrowsers());
            Assert.Equal("Firefox", browser.Name);
            Assert.Equal(1, browser.WindowCount);
            Assert.Equal("/Assets/Icons/firefox.png", browser.IconPath);

            Assert.Equal(1, BrowserDetector.ForceCloseBrowsers());
            Assert.True(process.HasExited);
            Assert.False(BrowserDetector.AreBrowsersRunning());
        }
        finally
        {
            // Kills the process when an assertion failed first, before the temp folder is removed.
            if (!process.HasExited)
            {
                process.Kill();
            }

            Directory.Delete(folder, true);
        }
    }
}
