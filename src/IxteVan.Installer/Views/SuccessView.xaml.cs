/*
 * Final installer screen; its Finish click ends the installation.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxteVan.Installer.Views
{
    public partial class SuccessView : UserControl
    {
        public SuccessView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// App.Bootstrapper must be set before this click.
        /// </summary>
        private void OnFinishClick(object sender, RoutedEventArgs e) => App.Bootstrapper!.Finish();
    }
}
