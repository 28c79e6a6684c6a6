using System.Windows;

namespace IxteVan.Installer
{
    /// <summary>
    /// Shows the current screen of the MainViewModel that WhitelistBootstrapper sets as DataContext.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
