using System.Windows;
using IxteVan.Installer.ViewModels;

namespace IxteVan.Installer
{
    public partial class App : Application
    {
        public App()
        {
            // Burn's host has no entry assembly, so root-relative resource paths such as
            // /Assets/Icons/chrome.png resolve only against this one.
            ResourceAssembly = typeof(App).Assembly;
            InitializeComponent();
        }

        public static MainViewModel? MainViewModel { get; set; }

        public static WhitelistBootstrapper? Bootstrapper { get; set; }
    }
}
