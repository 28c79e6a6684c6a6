using System.Windows.Controls;

namespace IxteVan.Installer.Views
{
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
