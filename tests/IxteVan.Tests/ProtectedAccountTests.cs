/*
 * Checks ProtectedAccount's admin rule, its status label wording and its change notifications.
 */
using IxteVan.ManageAccounts.Models;
using Xunit;

namespace IxteVan.Tests;

public class ProtectedAccountTests
{
    [Fact]
    public void AdministratorCanNeverBeProtected()
    {
        // An administrator can't be protected even once flagged protected, yet can still be
        // unprotected.
        var admin = new ProtectedAccount { IsAdmin = true };
        Assert.False(admin.CanProtect);

        admin.IsProtected = true;
        Assert.False(admin.CanProtect);
        Assert.True(admin.CanUnprotect);
    }

    [Fact]
    public void StatusLabelFollowsAdminProtectionAndSignIn()
    {
        // Admin status overrides protection; the other two labels show how protection and sign-in
        // combine.
        Assert.Equal("Administrator account", new ProtectedAccount { IsAdmin = true, IsProtected = true }.StatusLabel);
        Assert.Equal("Protected · Signed in", new ProtectedAccount { IsProtected = true, IsLoggedIn = true }.StatusLabel);
        Assert.Equal("Standard account · Not protected", new ProtectedAccount { IsLoggedIn = true }.StatusLabel);
    }

    [Fact]
    public void ChangingIsProtectedRaisesDependentPropertiesOnlyOnChange()
    {
        var account = new ProtectedAccount();
        var raised = new List<string?>();
        account.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Setting IsProtected raises it and then its three dependent properties, in this order.
        account.IsProtected = true;
        Assert.Equal(new[] { "IsProtected", "CanProtect", "CanUnprotect", "StatusLabel" }, raised);

        raised.Clear();
        // Assigning the same value again raises nothing.
        account.IsProtected = true;
        Assert.Empty(raised);
    }
}
