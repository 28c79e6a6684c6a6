using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using IxteVan.Installer.ViewModels;

// Burn's managed host creates the class that this attribute names.
[assembly: BootstrapperApplication(typeof(IxteVan.Installer.WhitelistBootstrapper))]

namespace IxteVan.Installer
{
    /// <summary>
    /// Custom bootstrapper for IxteVan WiX Burn installation
    ///
    /// Clean two-phase installation with user consent flow:
    /// Phase 1: Show UI window, detect installation state, display welcome screen
    /// Phase 2: User clicks Install → Plan → Apply silent installation
    /// </summary>
    public class WhitelistBootstrapper : BootstrapperApplication
    {
        /// <summary>
        /// Set only on the UI thread, once in Run; every engine event handler marshals through it,
        /// so an event raised before Run assigns it would throw.
        /// </summary>
        private Dispatcher? _dispatcher;
        private MainWindow? _mainWindow;
        private MainViewModel? _mainViewModel;
        /// <summary>
        /// Gates the progress navigation in OnPlanBegin and OnExecuteBegin; set by
        /// StartInstallation, or up front in uninstall mode.
        /// </summary>
        private bool _installationStartedByUser;

        /// <summary>
        /// Main bootstrapper entry point - called by Burn when engine initializes
        /// </summary>
        protected override void Run()
        {
            // DEBUG: Write to file FIRST before any code that might fail
            string debugLog = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "IxteVan", "Logs", "BootstrapperDebug.log");

            // The catch below writes to the same log; a failure creating the directory or
            // appending here fails again there, so those writes are guarded.
            try
            {
                // Ensure directory exists
                Directory.CreateDirectory(Path.GetDirectoryName(debugLog)!);

                // Write immediate debug info
                File.AppendAllText(debugLog, $"\n[{DateTime.Now}] Bootstrapper Run() started\n");
                File.AppendAllText(debugLog, $"[{DateTime.Now}] Launch Action: {Command.Action}\n");

                // Create App instance
                File.AppendAllText(debugLog, $"[{DateTime.Now}] Creating App instance...\n");
                // The App instance must exist before MainWindow is built so that XAML resources
                // and the static App properties below resolve.
                new App();
                File.AppendAllText(debugLog, $"[{DateTime.Now}] App instance created successfully\n");

                // Get current dispatcher (WPF creates one automatically)
                _dispatcher = Dispatcher.CurrentDispatcher;
                File.AppendAllText(debugLog, $"[{DateTime.Now}] Dispatcher acquired\n");

                // Initialize ViewModel and set as static Application property
                _mainViewModel = new MainViewModel();
                // Both statics must be assigned before any window is created, because XAML
                // bindings and the welcome screen read them.
                App.MainViewModel = _mainViewModel;  // Store in App for XAML access
                App.Bootstrapper = this;  // Store bootstrapper for account selection

                // Subscribe to bootstrapper events
                File.AppendAllText(debugLog, $"[{DateTime.Now}] Attaching engine events...\n");
                // Handlers are attached before Engine.Detect so that DetectBegin and
                // DetectComplete are not missed.
                AttachEngineEvents();

                // Check if this is uninstall mode - skip UI entirely
                if (Command.Action == LaunchAction.Uninstall)
                {
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] UNINSTALL mode detected - skipping UI, proceeding directly to uninstall\n");

                    // Mark as user-initiated and go straight to Detect → Plan
                    _installationStartedByUser = true;

                    // Create a minimal window (hidden) for Dispatcher.Run()
                    _mainWindow = new MainWindow();
                    // The hidden window still matters: OnPlanComplete takes its handle as the
                    // Apply parent, and closing it quits the engine. The user can't close it, so
                    // each path that quits the uninstall also shuts down the dispatcher.
                    _mainWindow.DataContext = _mainViewModel;
                    _mainWindow.Closed += OnMainWindowClosed;
                    _mainWindow.Visibility = Visibility.Hidden;  // Keep hidden

                    // Navigate to progress screen
                    _mainViewModel.NavigateToProgress();

                    // In uninstall mode, OnDetectComplete moves straight on to Plan, then Apply,
                    // with no user input.
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Starting Engine.Detect() for uninstall...\n");
                    // Start detection
                    Engine.Detect();

                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Starting Dispatcher.Run()...\n");
                    // Run message loop (will exit when Quit is called)
                    Dispatcher.Run();
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Dispatcher.Run() completed\n");
                }
                else
                {
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] INSTALL mode detected - showing UI\n");

                    // Create main window FIRST (before any message loop starts)
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Creating MainWindow...\n");
                    // The window is built before Detect, because DetectBegin immediately touches
                    // the progress view model through the dispatcher.
                    _mainWindow = new MainWindow();
                    _mainWindow.DataContext = _mainViewModel;
                    _mainWindow.Closed += OnMainWindowClosed;

                    // Show window before detection starts
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Showing MainWindow...\n");
                    _mainWindow.Show();
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] MainWindow shown successfully\n");

                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Starting Engine.Detect()...\n");
                    // Start detection
                    Engine.Detect();

                    // Detect runs asynchronously; its callbacks queue onto this dispatcher and
                    // only run once this loop is pumping.
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Starting Dispatcher.Run()...\n");
                    // Run message loop LAST - this blocks until Dispatcher.Quit() is called
                    Dispatcher.Run();
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] Dispatcher.Run() completed\n");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    File.AppendAllText(debugLog, $"[{DateTime.Now}] EXCEPTION: {ex.GetType().Name}\n");
                    File.AppendAllText(debugLog, $"Message: {ex.Message}\n");
                    File.AppendAllText(debugLog, $"StackTrace:\n{ex.StackTrace}\n");

                    // Try to get inner exception
                    if (ex.InnerException != null)
                    {
                        File.AppendAllText(debugLog, $"InnerException: {ex.InnerException.Message}\n");
                        File.AppendAllText(debugLog, $"InnerStackTrace:\n{ex.InnerException.StackTrace}\n");
                    }
                }
                catch (Exception)
                {
                    // The log may be what failed; the error is still shown and the engine still quits.
                }

                // Show error
                MessageBox.Show(
                    $"Installer initialization failed: {ex.Message}\n\nSee log at: {debugLog}",
                    "IxteVan Setup Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                // Engine.Quit is called even though no message loop may be running; Run then
                // returns.
                Engine.Quit(1);
            }
        }

        /// <summary>
        /// Attaches event handlers for Burn bootstrapper engine events
        /// </summary>
        private void AttachEngineEvents()
        {
            DetectBegin += OnDetectBegin;
            DetectComplete += OnDetectComplete;
            PlanBegin += OnPlanBegin;
            PlanComplete += OnPlanComplete;
            ExecuteBegin += OnExecuteBegin;
            ExecuteProgress += OnExecuteProgress;
            ExecuteComplete += OnExecuteComplete;
            Error += OnError;
        }

        #region Detection Phase

        private void OnDetectBegin(object? sender, DetectBeginEventArgs e)
        {
            // Update UI on dispatcher thread
            _dispatcher!.Invoke(() =>
            {
                // Step numbering starts at 1; detection and execution both light up the same first
                // step.
                _mainViewModel!.ProgressViewModel.ActivateStep(1);
            });
        }

        private void OnDetectComplete(object? sender, DetectCompleteEventArgs e)
        {
            _dispatcher!.Invoke(() =>
            {
                // Burn reports an HRESULT, so a negative value means failure and zero or above
                // means success.
                if (e.Status >= 0)
                {
                    // If this is an uninstall operation, proceed to plan immediately
                    if (Command.Action == LaunchAction.Uninstall)
                    {
                        // In install mode nothing happens here; planning waits for
                        // StartInstallation from the UI.
                        Engine.Plan(LaunchAction.Uninstall);
                    }
                }
                else
                {
                    // Error handling
                    ShowError("Detection failed. Please try again.");
                    Engine.Quit(1);
                    if (Command.Action == LaunchAction.Uninstall)
                    {
                        _dispatcher!.InvokeShutdown();
                    }
                }
            });
        }
        #endregion

        #region Installation Phase

        /// <summary>
        /// Sets the selected account SIDs for installation/uninstallation
        /// Called from WelcomeViewModel before installation begins
        /// </summary>
        /// <param name="sids">Selected account SIDs (empty for per-machine installation)</param>
        public void SetSelectedAccounts(IEnumerable<string> sids)
        {
            // Accounts are joined with a pipe, for example two accounts become "A|B"; an empty
            // sequence stores an empty string.
            string sidsString = string.Join("|", sids);

            // This must be set before Plan so the engine sees the value when the packages are
            // planned.
            Engine.StringVariables["SELECTED_ACCOUNT_SIDS"] = sidsString;
        }

        /// <summary>
        /// Public method to start installation (called when user clicks Install button)
        /// Navigates to progress, then invokes Plan
        /// </summary>
        public void StartInstallation()
        {
            // The method can be called from any thread; the flag and navigation must change on the
            // UI thread.
            _dispatcher!.Invoke(() =>
            {
                _installationStartedByUser = true;

                // Navigate to progress before planning
                _mainViewModel!.NavigateToProgress();

                // Invoke Plan (with the selected account SIDs if any)
                Engine.Plan(Command.Action);
            });
        }

        /// <summary>
        /// Receives notification when Plan phase begins
        /// </summary>
        private void OnPlanBegin(object? sender, PlanBeginEventArgs e)
        {
            _dispatcher!.Invoke(() =>
            {
                // Always navigate to progress if installation was started by user
                if (_installationStartedByUser)
                {
                    _mainViewModel!.NavigateToProgress();
                }
            });
        }

        private void OnPlanComplete(object? sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                // Planning succeeded - now ready for Apply
                _dispatcher!.Invoke(() =>
                {
                    // Get main window handle for Apply parent
                    nint mainWindowHandle = new WindowInteropHelper(_mainWindow!).Handle;

                    // Call Apply to start execution
                    Engine.Apply(mainWindowHandle);
                });
            }
            else
            {
                // ShowError blocks until the user dismisses it, so Quit runs only after the
                // message is acknowledged.
                _dispatcher!.Invoke(() =>
                {
                    ShowError("Installation planning failed. Please try again.");
                    Engine.Quit(1);
                    if (Command.Action == LaunchAction.Uninstall)
                    {
                        _dispatcher!.InvokeShutdown();
                    }
                });
            }
        }

        #endregion

        #region Execution Phase

        private void OnExecuteBegin(object? sender, ExecuteBeginEventArgs e)
        {
            _dispatcher!.Invoke(() =>
            {
                // Always navigate to progress if installation was started by user
                if (_installationStartedByUser)
                {
                    _mainViewModel!.NavigateToProgress();

                    // Activate first step
                    _mainViewModel!.ProgressViewModel.ActivateStep(1);
                }
            });
        }

        private void OnExecuteProgress(object? sender, ExecuteProgressEventArgs e)
        {
            _dispatcher!.Invoke(() =>
            {
                // Update overall progress
                _mainViewModel!.ProgressViewModel.UpdateProgress(e.OverallPercentage);
            });
        }

        private void OnExecuteComplete(object? sender, ExecuteCompleteEventArgs e)
        {
            _dispatcher!.Invoke(() =>
            {
                // A negative HRESULT means failure; zero or above means success.
                if (e.Status >= 0)
                {
                    // Installation or uninstallation succeeded
                    _mainViewModel!.ProgressViewModel.UpdateProgress(100);

                    // Uninstall has no success screen, so it confirms with a message box and exits
                    // with code 0.
                    if (Command.Action == LaunchAction.Uninstall)
                    {
                        MessageBox.Show(
                            "IxteVan has been successfully uninstalled!",
                            "Setup Complete",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        Engine.Quit(0);
                        _dispatcher!.InvokeShutdown();
                        return;
                    }

                    // Navigate to success
                    _mainViewModel!.NavigateToSuccess();
                }
                else
                {
                    string operation = Command.Action == LaunchAction.Uninstall ? "Uninstallation" : "Installation";
                    ShowError($"{operation} failed. Please try again or contact support.");
                    Engine.Quit(1);
                    if (Command.Action == LaunchAction.Uninstall)
                    {
                        _dispatcher!.InvokeShutdown();
                    }
                }
            });
        }

        /// <summary>
        /// Called from ViewModels when user wants to close the installer
        /// </summary>
        public void Finish()
        {
            _dispatcher!.Invoke(() =>
            {
                Engine.Quit(0);
                _dispatcher!.InvokeShutdown();
            });
        }

        #endregion

        #region Error Handling

        private void OnError(object? sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            _dispatcher!.Invoke(() =>
            {
                if (e.ErrorMessage != null)
                {
                    // The comparisons are case-sensitive substring checks on the English text; a
                    // message that matches none of them is always shown.
                    if (e.ErrorMessage.Contains("cancelled") ||
                        e.ErrorMessage.Contains("canceled") ||
                        e.ErrorMessage.Contains("User cancelled"))
                    {
                        // User cancelled - no need to show error
                        return;
                    }
                }

                ShowError($"An error occurred: {e.ErrorMessage}");
            });

            // Result.Ok is set after the blocking Invoke returns, so the engine gets its answer
            // only once the user has dismissed the error.
            e.Result = Result.Ok;
        }

        #endregion

        #region Helper Methods

        private void OnMainWindowClosed(object? sender, EventArgs e)
        {
            // The dispatcher is shut down after Quit so that Dispatcher.Run in Run returns and the
            // method can exit.
            Engine.Quit(0);
            _dispatcher!.InvokeShutdown();
        }

        private void ShowError(string message)
        {
            MessageBox.Show(
                message,
                "IxteVan Setup",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        #endregion
    }
}
