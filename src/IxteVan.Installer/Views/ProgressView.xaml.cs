/*
 * Shows install progress by binding the XAML controls to a ProgressViewModel, either a fresh one
 * or one the caller passes in.
 */
using System.Windows.Controls;
using IxteVan.Installer.ViewModels;

namespace IxteVan.Installer.Views
{
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
            DataContext = new ProgressViewModel();
        }

        /// <summary>
        /// Passing a shared view model lets other code update what this view shows.
        /// </summary>
        public ProgressView(ProgressViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
