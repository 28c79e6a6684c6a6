using System.Windows.Controls;

namespace IxteVan.Installer.Views
{
    public partial class SuccessView : UserControl
    {
        public SuccessView()
        {
            InitializeComponent();
        }
    }
}
