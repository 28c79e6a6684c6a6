/*
 * Welcome screen that binds to its own model.
 */
using System.Windows.Controls;
using IxteVan.Installer.ViewModels;

namespace IxteVan.Installer.Views
{
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
            // Each construction rereads the accounts and rescans the browsers.
            DataContext = new WelcomeViewModel();
        }
    }
}
