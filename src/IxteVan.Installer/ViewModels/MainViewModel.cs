using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using IxteVan.Installer.Views;

namespace IxteVan.Installer.ViewModels
{
    /// <summary>
    /// Holds the screen that MainWindow shows: welcome, then progress, then success.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        private UserControl _currentView = new WelcomeView();

        public ProgressViewModel ProgressViewModel { get; } = new();

        public UserControl CurrentView
        {
            get => _currentView;
            private set => SetProperty(ref _currentView, value);
        }

        /// <summary>
        /// Called again by several engine events; the progress screen is built once, on this
        /// model's ProgressViewModel.
        /// </summary>
        public void NavigateToProgress()
        {
            if (CurrentView is not ProgressView)
            {
                CurrentView = new ProgressView(ProgressViewModel);
            }
        }

        public void NavigateToSuccess() => CurrentView = new SuccessView();
    }
}
