/*
 * Holds one local account's identity and flags for display, and derives from them which actions
 * apply and what status text to show. Only IsProtected raises change notifications. When it
 * changes, it also notifies the three derived properties so that bound controls refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxteVan.ManageAccounts.Models;

public class ProtectedAccount : ObservableObject
{
    private bool _isProtected;

    public string? Sid { get; set; }

    public string Username { get; set; }

    public string DisplayName { get; set; }

    public bool IsAdmin { get; set; }

    public bool IsLoggedIn { get; set; }

    public bool IsProtected
    {
        get => _isProtected;
        set
        {
            if (SetProperty(ref _isProtected, value))
            {
                OnPropertyChanged(nameof(CanProtect));
                OnPropertyChanged(nameof(CanUnprotect));
                OnPropertyChanged(nameof(StatusLabel));
            }
        }
    }

    /// <summary>
    /// Administrator accounts are never offered protection, whatever IsProtected holds.
    /// </summary>
    public bool CanProtect => !IsAdmin && !IsProtected;

    public bool CanUnprotect => IsProtected;

    /// <summary>
    /// Admin status takes priority over protection, so an admin account that is also protected
    /// still shows "Administrator account".
    /// </summary>
    public string StatusLabel => IsAdmin
        ? "Administrator account"
        : IsProtected
            ? "Protected" + (IsLoggedIn ? " · Signed in" : "")
            : "Standard account · Not protected";
}
