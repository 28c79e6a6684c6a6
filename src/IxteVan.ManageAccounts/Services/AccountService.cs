/*
 * Builds the account list by combining three local sources: profile SIDs from the 64-bit registry
 * ProfileList, members of the built-in Administrators group read through netapi32, and SIDs stored
 * as subkeys under a protected-accounts key. GetAccounts reads the protected and admin SID sets
 * first, then matches each profile SID against them case-insensitively. Protect and Unprotect do
 * not write the registry here. They run a helper executable beside the app with --apply or
 * --remove and the SID, and report success only from its exit code. Callers must call GetAccounts
 * again to see what the helper changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using IxteVan.ManageAccounts.Models;

namespace IxteVan.ManageAccounts.Services;

public class AccountService
{
    private const string ProtectedAccountsKey = @"SOFTWARE\IxteVan\ProtectedAccounts";
    private const string ProfileListKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";

    [StructLayout(LayoutKind.Sequential)]
    private struct LOCALGROUP_MEMBERS_INFO_0
    {
        public IntPtr lgrmi0_sid;
    }

    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetLocalGroupGetMembers(string serverName, string localGroupName, int level, out IntPtr bufptr, int prefMaxLen, out int entriesRead, out int totalEntries, ref IntPtr resumeHandle);

    [DllImport("netapi32.dll")]
    private static extern int NetApiBufferFree(IntPtr buffer);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool ConvertSidToStringSid(IntPtr pSid, out IntPtr ptrSid);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr hMem);

    public List<ProtectedAccount> GetAccounts()
    {
        var protectedSids = GetProtectedSids();
        var adminSids = GetAdminSids();
        var accounts = new List<ProtectedAccount>();
        // Opens the Registry64 view so that a 32-bit process still reads the real ProfileList
        // rather than a redirected copy; if the key is missing, an empty list is returned.
        using var profileList = OpenLocalMachine64(ProfileListKey);
        if (profileList == null)
        {
            return accounts;
        }

        foreach (var subkeyName in profileList.GetSubKeyNames())
        {
            // Only SIDs with the S-1-5-21- prefix, which are local and domain user accounts, are
            // kept; system profiles such as S-1-5-18 are skipped.
            if (!subkeyName.StartsWith("S-1-5-21-", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Falls back to the raw SID when the profile has no usable path.
            var username = subkeyName;
            using (var key = profileList.OpenSubKey(subkeyName))
            {
                if (key?.GetValue("ProfileImagePath") is string profilePath &&
                    !string.IsNullOrEmpty(profilePath))
                {
                    // The username is the last folder of the profile path. For example,
                    // %SystemDrive%\Users\sample\ expands and trims to C:\Users\sample, which
                    // gives sample.
                    profilePath = Environment.ExpandEnvironmentVariables(profilePath).TrimEnd('\\');
                    var slash = profilePath.LastIndexOf('\\');
                    username = slash >= 0 ? profilePath.Substring(slash + 1) : profilePath;
                }
            }

            var displayName = username;
            try
            {
                // Translate throws for SIDs that no longer resolve, such as deleted accounts; the
                // catch then keeps the name derived from the path.
                var ntAccount = new SecurityIdentifier(subkeyName).Translate(typeof(NTAccount)) as NTAccount;
                if (ntAccount != null)
                {
                    displayName = ntAccount.Value;
                }
            }
            catch
            {
                // Keep the friendlier name derived from the profile path.
            }

            bool isLoggedIn;
            // A user's hive appears under HKEY_USERS only while it is loaded, so its presence is
            // used as the signed-in test.
            using (var userKey = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64).OpenSubKey(subkeyName))
            {
                isLoggedIn = userKey != null;
            }

            accounts.Add(new ProtectedAccount
            {
                Sid = subkeyName,
                Username = username,
                DisplayName = displayName,
                IsAdmin = adminSids.Contains(subkeyName),
                IsLoggedIn = isLoggedIn,
                IsProtected = protectedSids.Contains(subkeyName)
            });
        }

        return accounts;
    }

    /// <summary>
    /// The return value reflects only the helper's exit status; the new protection state shows up
    /// only after reloading through GetAccounts.
    /// </summary>
    public bool Protect(string sid) => RunWatchdog("--apply " + sid);

    public bool Unprotect(string sid) => RunWatchdog("--remove " + sid);

    private static RegistryKey? OpenLocalMachine64(string subkey) =>
        RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(subkey);

    /// <summary>
    /// Each subkey name under the protected-accounts key is a protected SID; a missing key means no
    /// account is protected.
    /// </summary>
    private HashSet<string> GetProtectedSids()
    {
        var protectedSids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var protectedKey = OpenLocalMachine64(ProtectedAccountsKey);
        if (protectedKey != null)
        {
            foreach (var sid in protectedKey.GetSubKeyNames())
            {
                protectedSids.Add(sid);
            }
        }

        return protectedSids;
    }

    /// <summary>
    /// Returns false when the helper is missing, fails to start, throws, is still running after 20
    /// seconds, or exits with a non-zero code.
    /// </summary>
    private bool RunWatchdog(string args)
    {
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WatchdogService.exe");
        if (!File.Exists(exe))
        {
            return false;
        }

        try
        {
            var startInfo = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using var process = Process.Start(startInfo);
            if (process == null)
            {
                return false;
            }

            process.WaitForExit(20000);
            return process.HasExited && process.ExitCode == 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Looks up the localized name of the built-in Administrators group from its well-known SID,
    /// because NetLocalGroupGetMembers takes a group name. For example, BUILTIN\Administrators
    /// becomes Administrators, and on failure it falls back to the English name.
    /// </summary>
    private static string GetAdministratorsGroupName()
    {
        try
        {
            var account = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount)) as NTAccount;
            var value = account?.Value ?? "Administrators";
            var slash = value.IndexOf('\\');
            return slash >= 0 ? value.Substring(slash + 1) : value;
        }
        catch
        {
            return "Administrators";
        }
    }

    private HashSet<string> GetAdminSids()
    {
        var adminSids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var buffer = IntPtr.Zero;
        var resume = IntPtr.Zero;
        // Level 0 returns only member SIDs, and prefMaxLen -1 asks for all entries in one buffer,
        // so the resume handle is never looped on. A return code of 0 means success.
        if (NetLocalGroupGetMembers(null, GetAdministratorsGroupName(), 0, out buffer, -1, out var entriesRead, out _, ref resume) == 0 &&
            buffer != IntPtr.Zero)
        {
            var size = Marshal.SizeOf(typeof(LOCALGROUP_MEMBERS_INFO_0));
            for (var i = 0; i < entriesRead; i++)
            {
                // Steps through the returned array one struct size at a time; each entry holds
                // only a SID pointer.
                var member = Marshal.PtrToStructure<LOCALGROUP_MEMBERS_INFO_0>(new IntPtr(buffer.ToInt64() + (long)i * size));
                if (member.lgrmi0_sid == IntPtr.Zero)
                {
                    continue;
                }

                if (ConvertSidToStringSid(member.lgrmi0_sid, out var sidPtr))
                {
                    adminSids.Add(Marshal.PtrToStringUni(sidPtr)!);
                    // The string SID allocated by ConvertSidToStringSid has to be released with
                    // LocalFree.
                    LocalFree(sidPtr);
                }
            }
        }

        // Frees the buffer whenever one was returned, even if the call reported failure.
        if (buffer != IntPtr.Zero)
        {
            NetApiBufferFree(buffer);
        }

        return adminSids;
    }
}
