/*
 * Drives the main window: it loads accounts from the service into an observable list and exposes
 * refresh, protect and unprotect commands that take the chosen account as their parameter. Each
 * action runs synchronously: it sets a progress message, calls the service, reloads the whole
 * list, and then writes the outcome to Status.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using IxteVan.ManageAccounts.Models;
using IxteVan.ManageAccounts.Services;
using IxteVan.ManageAccounts.Utilities;

namespace IxteVan.ManageAccounts.ViewModels;

public class MainViewModel : ObservableObject
{
    private readonly AccountService _service = new();
    private string _status = "Choose which standard account(s) to protect.";

    public ObservableCollection<ProtectedAccount> Accounts { get; } = new();

    public ICommand RefreshCommand { get; }

    public ICommand ProtectCommand { get; }

    public ICommand UnprotectCommand { get; }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public MainViewModel()
    {
        RefreshCommand = new RelayCommand(_ => Load(), null);
        ProtectCommand = new RelayCommand(OnProtect, null);
        UnprotectCommand = new RelayCommand(OnUnprotect, null);
        Load();
    }

    private void OnProtect(object? parameter)
    {
        // Admins are rejected here as well as through CanProtect, so a control that invokes the
        // command without checking CanProtect still does nothing for them.
        if (parameter is not ProtectedAccount account || account.IsAdmin)
        {
            return;
        }

        Status = $"Protecting {account.DisplayName}…";
        var result = _service.Protect(account.Sid!)
            ? $"Protected {account.DisplayName}."
            : $"Failed to protect {account.DisplayName}. See watchdog.log.";
        // Reloads from the registry rather than flipping IsProtected, so the list shows what the
        // helper actually wrote; the result replaces the summary that Load writes.
        Load();
        Status = result;
    }

    private void OnUnprotect(object? parameter)
    {
        if (parameter is not ProtectedAccount account)
        {
            return;
        }

        Status = $"Removing protection from {account.DisplayName}…";
        var result = _service.Unprotect(account.Sid!)
            ? $"Removed protection from {account.DisplayName}."
            : $"Failed to remove {account.DisplayName}. See watchdog.log.";
        Load();
        Status = result;
    }

    private void Load()
    {
        // Rebuilds the list from new objects on every load rather than updating items in place.
        Accounts.Clear();
        foreach (var account in _service.GetAccounts())
        {
            Accounts.Add(account);
        }

        // Admins are left out of both counts. For example, one admin plus three standard accounts,
        // one of them protected, gives "1 of 3 standard accounts protected."
        var standardCount = 0;
        var protectedCount = 0;
        foreach (var account in Accounts)
        {
            if (account.IsAdmin)
            {
                continue;
            }

            standardCount++;
            if (account.IsProtected)
            {
                protectedCount++;
            }
        }

        Status = $"{protectedCount} of {standardCount} standard accounts protected.";
    }
}
