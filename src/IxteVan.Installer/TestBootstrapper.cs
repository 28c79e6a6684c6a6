using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace IxteVan.Installer
{
    /// <summary>
    /// SIMPLIFIED TEST Bootstrapper to verify UI can be shown
    /// This tests if the custom bootstrapper is being used correctly
    /// </summary>
    public class TestBootstrapper : BootstrapperApplication
    {
        /// <summary>
        /// This only checks that the managed host loads this class; it shows a message and exits
        /// with code 0 without running Detect.
        /// </summary>
        protected override void Run()
        {
            // SIMPLE TEST: Just show a message box to confirm Run() was called
            MessageBox.Show(
                "TestBootstrapper.Run() was called!\n\n" +
                "This means ManagedBootstrapperApplicationHost is working!",
                "TEST BOOTSTRAPPER SUCCESS",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            // Quit immediately to test if bootstrapper loads correctly
            Engine.Quit(0);
        }
    }
}
