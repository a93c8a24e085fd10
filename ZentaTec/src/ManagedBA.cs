[assembly: Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication(typeof(ZentaTec.ManagedBA))]

namespace ZentaTec
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using Microsoft.Win32;

    /// <summary>
    /// A C# implementation of a .NET based WiX BootstrapperApplication.
    /// </summary>
    public class ManagedBA : BootstrapperApplication
    {
        private const string PreviousProductId = "{7BFB54EE-3737-4768-B002-E66FF5125C24}";

        /// <summary>
        /// Stub main equivalent for CLR based bootstrapper applications.
        /// This function intercepts the calls from the engine during
        /// install and uninstall and posts messages back to the UI
        /// </summary>
        protected override void Run()
        {
            // The view model starts detection, so its end is awaited from here on
            var detected = new System.Threading.ManualResetEventSlim();
            this.DetectComplete += (s, e) => detected.Set();

            // Create the view model
            MainViewModel vm = new MainViewModel(this);

            //Handle modification before UI displayed - fix for the Uninstall Icon
            if ((this.Command.Action == LaunchAction.Uninstall) &&
                (RelationType.Upgrade == this.Command.Relation))
            {
                // The engine plans on what it detected and drops what is queued after Quit,
                // so the uninstall waits for detection, and Quit for its completion
                var completed = new System.Threading.ManualResetEventSlim();
                vm.PropertyChanged += (s, e) => { if (e.PropertyName == "IsCompleted") completed.Set(); };
                detected.Wait();
                vm.UninstallExecute();
                completed.Wait();
                this.Engine.Quit(0);
                return;
            }

            // Create and populate UI 
            MainView mainView = new MainView() { DataContext = vm };
            mainView.ShowDialog();

            this.Engine.Quit(0);

            // if the user launch the installed application
            if (vm.LaunchPhotoInsight == true)
            {
                var path = Path.Combine(vm.DestinationPath, Program.ProductName);
                var exePath = Path.ChangeExtension(path, "exe");

                Process.Start(exePath);
            }
        }

        #region MainViewModel

        /// <summary>
        /// View model that handles the install and uninstall actions
        /// and the state presented by the UI
        /// </summary>
        internal class MainViewModel : ViewModelBase
        {
            private const string VCRedistProductName = "Microsoft Visual C++ 2019 X64 Additional Runtime";

            private readonly Version currentVersion;

            private ActionType initialActionType;

            private bool isBusy;

            private string destinationPath;

            private string errorMessage;

            private bool createDesktopShortcut;

            public MainViewModel(BootstrapperApplication bootstrapper)
            {
                // Set version
                this.currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                // Initialize the default Command for the input
                this.Bootstrapper = bootstrapper;

                // Attach Events
                this.Bootstrapper.Error += this.OnError;
                this.Bootstrapper.ApplyComplete += this.OnApplyComplete;
                this.Bootstrapper.DetectPackageComplete += this.OnDetectPackageComplete;
                this.Bootstrapper.PlanComplete += this.OnPlanComplete;
                this.Bootstrapper.DetectComplete += this.OnDetectCompleted;
                this.Bootstrapper.ExecutePackageBegin += this.OnPackageBegin;

                this.Bootstrapper.Progress += this.OnProgress;

                this.InstallCommand = new RelayCommand(this.InstallExecute, () => this.IsAvailable);
                this.UninstallCommand = new RelayCommand(this.UninstallExecute, () => this.IsAvailable);
                this.BrowseCommand = new RelayCommand(this.BrowseExecute);

                var destination = System.Environment.GetEnvironmentVariable("ProgramW6432");
                this.DestinationPath = Path.Combine(destination, "PhotoInsight");

                this.SelectedLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower().StartsWith("fr") ? new Localization_fr() : new Localization_en();

                // Detect
                System.Threading.Tasks.Task.Run(() => { this.Bootstrapper.Engine.Detect(); });
            }

            /// <summary>
            /// Gets the command to perform an install.
            /// </summary>
            public System.Windows.Input.ICommand InstallCommand
            {
                get; private set;
            }

            /// <summary>
            /// Gets the command to perform an uninstall.
            /// </summary>
            public System.Windows.Input.ICommand UninstallCommand
            {
                get; private set;
            }

            /// <summary>
            /// Gets the command to select the applicaiton directory
            /// </summary>
            public System.Windows.Input.ICommand BrowseCommand
            {
                get; private set;
            }

            /// <summary>
            /// Gets the selected UI Language.
            /// </summary>
            public ILocalization SelectedLanguage
            {
                get; private set;
            }

            /// <summary>
            /// Get or set the destination path for the installation
            /// </summary>
            public string DestinationPath
            {
                get
                {
                    return this.destinationPath;
                }

                set
                {
                    this.destinationPath = value;
                    OnPropertyChanged("DestinationPath");
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the desktop short is created
            /// </summary>
            public bool CreateDesktopShortcut
            {
                get
                {
                    return this.createDesktopShortcut;
                }

                set
                {
                    this.createDesktopShortcut = value;
                    OnPropertyChanged("CreateDesktopShortcut");
                }
            }

            /// <summary>
            /// Keep Track if we do run PhotoInsight after the install is completed
            /// </summary>
            public bool LaunchPhotoInsight { get; set; }


            /// <summary>
            /// Gets the selected action
            /// </summary>
            public int SelectedAction { get; private set; }

            /// <summary>
            /// Gets a value indicating whether an error occured
            /// </summary>
            public bool HasError { get; private set; }

            /// <summary>
            /// The application has already been installed
            /// </summary>
            public bool HasInstalled
            {
                get
                {
                    return this.initialActionType == ActionType.Install;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the installation process is complete
            /// </summary>
            public bool IsCompleted { get; private set; }

            /// <summary>
            /// Gets the progress message
            /// </summary>
            public string CompleteMessage { get; private set; }

            /// <summary>
            /// Gets the progress
            /// </summary>
            public double Progress { get; private set; }

            /// <summary>
            /// Gets a value indicating whether the parent window should be
            /// enabled. This is used to disable the UI when the thread is busy.
            /// </summary>
            public bool IsAvailable
            {
                get { return !this.IsBusy;  }
            }

            /// <summary>
            /// Gets a value indicating whether the thread is busy.
            /// </summary>
            public bool IsBusy
            {
                get
                {
                    return this.isBusy;
                }

                private set
                {
                    this.isBusy = value;
                    OnPropertyChanged("IsBusy");
                    OnPropertyChanged("IsAvailable");
                }
            }

            /// <summary>
            /// Gets the bootstrapper for the application.
            /// </summary>
            /// <value>The BA for the application.</value>
            public BootstrapperApplication Bootstrapper { get; }

            /// <summary>
            /// Starts the install.
            /// </summary>
            public void InstallExecute()
            {
                this.IsBusy = true;
                this.SelectedAction = (int)ActionType.Exit;
                this.OnPropertyChanged("SelectedAction");

                // Download and Install VC++ 2019 Redist if need be
                InstallVCRedist();
                UnInstallPreviousVersion();

                this.Bootstrapper.Engine.StringVariables["Destination"] = this.DestinationPath;
                this.Bootstrapper.Engine.StringVariables["DesktopShortcut"] = this.CreateDesktopShortcut ? "yes" : "no";
                this.Bootstrapper.Engine.Plan(LaunchAction.Install);
            }

            /// <summary>
            /// Start the uninstall
            /// </summary>
            public void UninstallExecute()
            {
                this.IsBusy = true;
                this.SelectedAction = (int)ActionType.Exit;
                this.OnPropertyChanged("SelectedAction");
                this.Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            }

            /// <summary>
            /// Browse to select the application directory
            /// </summary>
            private void BrowseExecute()
            {
                var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderDialog.SelectedPath = this.DestinationPath;
                folderDialog.Description = "Where to install PhotoInsight?";

                var dialogResult = folderDialog.ShowDialog();
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    this.DestinationPath = folderDialog.SelectedPath;
                    this.OnPropertyChanged("DestinationPath");
                }
            }

            /// <summary>
            /// Display error handler
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="ErrorEventArgs"/> instance containing the event data.</param>
            private void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
            {
                this.errorMessage = e.ErrorMessage;
                this.HasError = true;

                this.OnPropertyChanged("HasError");
                this.OnPropertyChanged("HasInstalled");
            }

            /// <summary>
            /// Determine how the installation process finished
            /// </summary>
            /// <param name="sender">Sender component</param>
            /// <param name="e">Argument containing Installation results</param>
            private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
            {
                this.IsCompleted = true;

                if (string.IsNullOrEmpty(this.errorMessage))
                {
                    switch (this.initialActionType)
                    {
                        case ActionType.DoNothing:
                            break;
                        case ActionType.Install:
                            this.CompleteMessage = e.Status == 0 ? SelectedLanguage.InstallationCompleted : SelectedLanguage.InstallationFailed;
                            break;
                        case ActionType.Uninstall:
                            this.CompleteMessage = e.Status == 0 ? SelectedLanguage.UninstallationCompleted : SelectedLanguage.UninstallationFailed;
                            break;
                    }
                }
                else
                {
                    this.CompleteMessage = this.errorMessage;
                }

                this.IsBusy = false;

                this.OnPropertyChanged("CompleteMessage");
                this.OnPropertyChanged("IsCompleted");
                this.OnPropertyChanged("HasInstalled");
                this.OnPropertyChanged("SelectedAction");
            }

            /// <summary>
            /// Discover whether or not the application is already installed
            /// and which version is installed.
            /// </summary>
            /// <param name="sender">Sender component</param>
            /// <param name="e">Detected package</param>
            private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
            {
                if (e.State == PackageState.Absent)
                {
                    // Reset the prevoius action type
                    this.SelectedAction = (int)ActionType.Install;
                }
                else if (e.PackageId.Contains(Program.InstallerBaseName))
                {
                    if (e.State == PackageState.Present)
                    {
                        // Detect the installed version of the product
                        var detectedVersion = this.ExtractVersionFromPackageId(e.PackageId);

                        this.initialActionType = detectedVersion < this.currentVersion ? ActionType.Install :
                                                 detectedVersion == this.currentVersion ? ActionType.Uninstall :
                                                 ActionType.DoNothing;
                    }
                }

                this.SelectedAction = (int)this.initialActionType;
                this.OnPropertyChanged("SelectedAction");
            }

            /// <summary>
            /// Change the status of the UI to show that detection has completed
            /// </summary>
            /// <param name="sender">Sender component</param>
            /// <param name="e">Arguments</param>
            private void OnDetectCompleted(object sender, DetectCompleteEventArgs e)
            {
                this.OnPropertyChanged("IsBusy");
            }

            /// <summary>
            /// Apply the plan once planning has succeeded, else complete as a failed apply
            /// </summary>
            /// <param name="sender">Sender component</param>
            /// <param name="e">Argument containing the planning status</param>
            private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
            {
                if (e.Status >= 0)
                {
                    this.Bootstrapper.Engine.Apply(IntPtr.Zero);
                }
                else
                {
                    this.OnApplyComplete(sender, new ApplyCompleteEventArgs(e.Status, ApplyRestart.None));
                }
            }

            /// <summary>
            /// Show the package being executed
            /// </summary>
            /// <param name="sender">The sender</param>
            /// <param name="e">The execute package argument</param>
            private void OnPackageBegin(object sender, ExecutePackageBeginEventArgs e)
            {
                var packageId = e.PackageId;

                if (packageId?.Contains(Program.InstallerBaseName) == true)
                {
                    var version = packageId
                        .Replace(Program.InstallerBaseName + "_", string.Empty)
                        .Replace("_", ".")
                        .Trim('.');

                    packageId = $"{Program.ProductName} {version}";
                }

                this.CompleteMessage = packageId;
                this.OnPropertyChanged("CompleteMessage");
            }

            /// <summary>
            /// Update the progress bar when installing
            /// </summary>
            /// <param name="sender">The sender</param>
            /// <param name="e">Argument containing the progression percentage</param>
            private void OnProgress(object sender, ProgressEventArgs e)
            {
                this.Progress = Convert.ToDouble(e.ProgressPercentage);
                this.OnPropertyChanged("Progress");
            }

            /// <summary>
            /// Install the VC++ 2019 Redist
            /// </summary>
            private void InstallVCRedist()
            {
                try
                {
                    var minVersionRequired = new Version(14, 25, 0, 0);

                    if (!this.IsInstalled(VCRedistProductName, x => x >= minVersionRequired, out var _))
                    {                        
                        var downloadLink = "https://aka.ms/vs/16/release/vc_redist.x64.exe";
                        var tempDirectoryPath = Path.Combine(Path.GetTempPath(), "ZentaTec_" + Path.GetRandomFileName());

                        if (Directory.Exists(tempDirectoryPath))
                            Directory.Delete(tempDirectoryPath, true);

                        Directory.CreateDirectory(tempDirectoryPath);

                        var vcredistExePath = Path.Combine(tempDirectoryPath, "vc_redist.x64.exe");
                        using (var client = new WebClient())
                        {
                            client.DownloadFile(downloadLink, vcredistExePath);
                        }

                        // Run forcing users to launch as Administrator
                        // Application manifest cannot be used because WiX caches the downloaded exec
                        var startInfo = new ProcessStartInfo($"\"{vcredistExePath}\"", "/install /quiet /norestart")
                        {
                            Verb = "runas",
                        };

                        Process.Start(startInfo).WaitForExit();

                        if (Directory.Exists(tempDirectoryPath))
                            Directory.Delete(tempDirectoryPath, true);
                    }
                }
                catch (Exception ex)
                {
                    this.Bootstrapper.Engine.Log(LogLevel.Error, "Could not download and install VC++ Redist 2019\n" + ex.Message);
                }
            }

            /// <summary>
            /// Uninstall the previous PhotoInsight version
            /// </summary>
            private void UnInstallPreviousVersion()
            {
                try
                {
                    // Handle previous PhotoInsight version
                    if (this.IsInstalled("PhotoInsight", x => true, out var installedVersion))
                    {
                        var previousPackageVersion = new Version(1, 0, 2, 0);
                        if (installedVersion <= previousPackageVersion)
                        {
                            var startInfo = new ProcessStartInfo("msiexec", $"/x {PreviousProductId} /log log.txt /qn")
                            {
                                Verb = "runas",
                            };

                            var process = Process.Start(startInfo);
                            process.WaitForExit();
                            this.Bootstrapper.Engine.Log(LogLevel.Standard, $"Uninstall previous version: {process.ExitCode}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.Bootstrapper.Engine.Log(LogLevel.Error, ex.Message);
                }
            }

            /// <summary>
            /// Verify if the program or prerequisites has already been installed
            /// </summary>
            /// <param name="productName">The name of the product to find</param>
            /// <param name="versionValidator">The function to validate the current version</param>
            /// <param name="version">The current version</param>
            /// <returns></returns>
            private bool IsInstalled(string productName, Func<Version, bool> versionValidator, out Version version)
            {
                using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

                if (key != null)
                {
                    var installedPrograms = key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName));

                    foreach (var installedProgram in installedPrograms)
                    {
                        var displayName = installedProgram.GetValue("DisplayName") as string;
                        var displayVersion = installedProgram.GetValue("DisplayVersion") as string;
                        installedProgram.Close();

                        if (displayName?.Contains(productName) == true)
                        {
                            if (Version.TryParse(displayVersion, out version) && versionValidator(version))
                                return true;
                        }
                    }

                    key.Close();
                }

                version = null;
                return false;
            }

            /// <summary>
            /// Extract version
            /// </summary>
            /// <param name="packageId">The identifier for the product to extract</param>
            /// <returns>Returns the product's version</returns>
            private Version ExtractVersionFromPackageId(string packageId)
            {
                if (Version.TryParse(packageId.Substring(Program.InstallerBaseName.Length + 1).Replace("_", "."), out var version))
                    return version;

                return new Version(99, 9, 9);
            }

            private enum ActionType
            {
                Install = 0,
                Uninstall = 1,
                DoNothing = 2,
                Exit = 3,
            }
        }
        #endregion
    }
}
