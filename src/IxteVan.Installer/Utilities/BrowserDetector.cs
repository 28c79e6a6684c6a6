using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxteVan.Installer.Models;

namespace IxteVan.Installer.Utilities
{
    /// <summary>
    /// Utility class to detect running browser processes
    /// </summary>
    public static class BrowserDetector
    {
        /// <summary>
        /// Supported browser process names
        /// </summary>
        private static readonly Dictionary<string, string> BrowserProcessNames = new()
        {
            { "chrome", "Chrome" },
            { "msedge", "Edge" },
            { "firefox", "Firefox" }
        };

        /// <summary>
        /// Get list of currently running browsers
        /// </summary>
        public static List<BrowserInfo> GetRunningBrowsers()
        {
            // Each browser yields at most one entry; WindowCount is the process count, and
            // multi-process browsers report many processes per window.
            List<BrowserInfo> browsers = new();

            try
            {
                foreach (var kvp in BrowserProcessNames)
                {
                    string processName = kvp.Key;
                    string displayName = kvp.Value;

                    // The per-name catch lets one failing lookup skip only that browser, not the
                    // others.
                    try
                    {
                        // Get all processes matching this name
                        Process[] processes = Process.GetProcessesByName(processName);

                        if (processes.Length > 0)
                        {
                            // Create browser info entry
                            browsers.Add(new BrowserInfo
                            {
                                Name = displayName,
                                WindowCount = processes.Length,
                                IconPath = $"/Assets/Icons/{processName}.png"
                            });
                        }
                    }
                    catch
                    {
                        // Process might have exited, continue
                    }
                }
            }
            catch
            {
                // Silently fail - return empty list
            }

            return browsers;
        }

        /// <summary>
        /// Check if any browsers are running
        /// </summary>
        public static bool AreBrowsersRunning()
        {
            return GetRunningBrowsers().Any();
        }

        /// <summary>
        /// Force close all browsers (for Reset functionality)
        /// </summary>
        public static int ForceCloseBrowsers()
        {
            // This counts killed processes, not browsers; a single Chrome session can add many.
            int closedCount = 0;

            foreach (var kvp in BrowserProcessNames)
            {
                string processName = kvp.Key;

                try
                {
                    Process[] processes = Process.GetProcessesByName(processName);

                    foreach (Process process in processes)
                    {
                        try
                        {
                            process.Kill();
                            // The count increases even if the 3-second wait times out, because the
                            // return value of WaitForExit is ignored.
                            process.WaitForExit(3000); // Wait up to 3 seconds
                            closedCount++;
                        }
                        catch
                        {
                            // Failed to kill this instance
                        }
                        finally
                        {
                            // The process is disposed in every case, including failures, to
                            // release the handle returned by GetProcessesByName.
                            process.Dispose();
                        }
                    }
                }
                catch
                {
                    // Process might not exist
                }
            }

            return closedCount;
        }
    }
}
