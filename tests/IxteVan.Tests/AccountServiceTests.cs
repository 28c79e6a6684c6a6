/*
 * Checks that protecting and unprotecting a SID both report failure without WatchdogService.exe.
 */
using IxteVan.ManageAccounts.Services;
using Xunit;

namespace IxteVan.Tests;

public class AccountServiceTests
{
    [Fact]
    public void ProtectAndUnprotectFailWithoutWatchdogBesideTheAssembly()
    {
        // The test only holds while the executable is absent from the output folder.
        Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "WatchdogService.exe")));
        var service = new AccountService();

        Assert.False(service.Protect("S-1-5-21-1-2-3-1001"));
        Assert.False(service.Unprotect("S-1-5-21-1-2-3-1001"));
    }
}
