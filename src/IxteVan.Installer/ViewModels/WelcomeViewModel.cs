using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxteVan.Installer.Models;
using IxteVan.Installer.Utilities;
using IxteVan.ManageAccounts.Models;
using IxteVan.ManageAccounts.Services;

namespace IxteVan.Installer.ViewModels
{
    /// <summary>
    /// The welcome screen: the accounts to protect, the browsers still open, and Install.
    /// </summary>
    public class WelcomeViewModel : ObservableObject
    {
        private List<BrowserInfo> _browsers = new();

        public WelcomeViewModel()
        {
            Accounts = new AccountService().GetAccounts().Select(account => new AccountChoice(account)).ToList();
            InstallCommand = new RelayCommand(Install);
            CloseBrowsersCommand = new RelayCommand(CloseBrowsers);
            ReadBrowsers();
        }

        public List<AccountChoice> Accounts { get; }

        public List<BrowserInfo> Browsers
        {
            get => _browsers;
            private set
            {
                if (SetProperty(ref _browsers, value))
                {
                    OnPropertyChanged(nameof(AreBrowsersRunning));
                }
            }
        }

        /// <summary>
        /// What BrowserDetector.AreBrowsersRunning() answers, read from the list rather than a
        /// second scan, so the list and the flag always agree.
        /// </summary>
        public bool AreBrowsersRunning => Browsers.Count > 0;

        public ICommand InstallCommand { get; }

        public ICommand CloseBrowsersCommand { get; }

        private void Install()
        {
            // With no account chosen the list is empty, which is the per-machine installation.
            var sids = Accounts
                .Where(choice => choice.IsSelected && choice.CanBeChosen)
                .Select(choice => choice.Account.Sid!)
                .ToList();
            App.Bootstrapper!.SetSelectedAccounts(sids);
            App.Bootstrapper.StartInstallation();
        }

        private void CloseBrowsers()
        {
            BrowserDetector.ForceCloseBrowsers();
            ReadBrowsers();
        }

        private void ReadBrowsers()
        {
            Browsers = BrowserDetector.GetRunningBrowsers();
        }
    }

    /// <summary>
    /// An account with its check box; administrators can never be protected, so they can't be chosen.
    /// </summary>
    public class AccountChoice
    {
        public AccountChoice(ProtectedAccount account) => Account = account;

        public ProtectedAccount Account { get; }

        public bool CanBeChosen => !Account.IsAdmin;

        public bool IsSelected { get; set; }
    }
}
