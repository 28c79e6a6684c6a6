// Stand-in for the product's WatchdogService.exe, which is not part of this source. It does only
// what the account manager asks of it: "--apply SID" creates the subkey SID under
// HKLM\SOFTWARE\IxteVan\ProtectedAccounts (64-bit view), "--remove SID" deletes it. Every run
// appends a line to %ProgramData%\IxteVan\Logs\watchdog.log; exit code 0 means success.
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace IxteVan.WatchdogService;

internal static class Program
{
    private const string ProtectedAccountsKey = @"SOFTWARE\IxteVan\ProtectedAccounts";

    private static int Main(string[] args)
    {
        int exitCode;
        string outcome;
        try
        {
            if (args.Length != 2 || (args[0] != "--apply" && args[0] != "--remove"))
            {
                exitCode = 2;
                outcome = "usage: WatchdogService --apply SID | --remove SID";
            }
            else
            {
                // Parsing rejects anything that is not a SID, so no other key can be named.
                var key = ProtectedAccountsKey + @"\" + new SecurityIdentifier(args[1]).Value;
                using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (args[0] == "--apply")
                {
                    localMachine.CreateSubKey(key)?.Dispose();
                }
                else
                {
                    localMachine.DeleteSubKeyTree(key, false);
                }

                exitCode = 0;
                outcome = "done";
            }
        }
        catch (Exception ex)
        {
            exitCode = 1;
            outcome = "failed: " + ex.Message;
        }

        var logDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IxteVan", "Logs");
        Directory.CreateDirectory(logDir);
        File.AppendAllText(
            Path.Combine(logDir, "watchdog.log"),
            $"[{DateTime.Now}] {string.Join(" ", args)}: {outcome}{Environment.NewLine}");
        return exitCode;
    }
}
