using CommunityToolkit.Mvvm.ComponentModel;

namespace IxteVan.Installer.ViewModels
{
    public class ProgressViewModel : ObservableObject
    {
        private int _activeStep;
        private int _progress;

        /// <summary>
        /// Counted from 1; 0 until a step is activated.
        /// </summary>
        public int ActiveStep
        {
            get => _activeStep;
            private set => SetProperty(ref _activeStep, value);
        }

        /// <summary>
        /// Overall progress in percent.
        /// </summary>
        public int Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        public void ActivateStep(int step) => ActiveStep = step;

        public void UpdateProgress(int percent) => Progress = percent;
    }
}
