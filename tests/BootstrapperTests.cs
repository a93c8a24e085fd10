/*
 * Drives the managed bootstrapper application through a fake Burn engine. Start builds the
 * application with the factory, creates the main view model under a chosen UI culture, and waits
 * until the engine's Detect has run. BurnEngine answers Detect, Plan and Apply at once by calling
 * the application's callbacks with the package id, state and status codes that each test sets. It
 * also records Plan, Apply and Quit in order. The tests then check either the tab selected after
 * detection, or, after Install, the recorded calls, the variables the bootstrapper set and the
 * sequence of CompleteMessage values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Xunit;
using ZentaTec;

namespace Tests
{
    public class BootstrapperTests
    {
        /// <summary>
        /// Stands in for the Burn engine: keeps variables, records Plan, Apply and Quit, and calls
        /// the bootstrapper back as Burn would for one package.
        /// </summary>
        private class BurnEngine : IBootstrapperEngine
        {
            /// <summary>
            /// Filled only by SetVariableString. The install test reads Destination and
            /// DesktopShortcut from it to see what the bootstrapper handed to the engine.
            /// </summary>
            public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
            /// <summary>
            /// Ordered log of entries such as "Plan Install", "Apply" or "Quit 0". Tests compare it
            /// whole, so any extra or missing call fails them.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Set only at the end of Detect, after both detect callbacks have returned. A waiter
            /// therefore knows that detection results were fully delivered.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            /// <summary>
            /// Every callback goes through this field. Start assigns it from the factory's result.
            /// </summary>
            public IBootstrapperApplication Application;
            public string PackageId;
            /// <summary>
            /// Present is used to test tab selection and Absent to test installing.
            /// </summary>
            public PackageState PackageState;
            /// <summary>
            /// Passed back as the status of plan and apply. 0 is success and a negative value such
            /// as -1 is failure.
            /// </summary>
            public int PlanStatus;
            public int ApplyStatus;

            public void Detect(IntPtr hwndParent)
            {
                // One package result comes first, then detect completion with status 0, the order
                // in which Burn reports them.
                Application.OnDetectPackageComplete(PackageId, 0, PackageState);
                Application.OnDetectComplete(0);
                Done.Set();
            }

            public void Plan(LaunchAction action)
            {
                Calls.Add("Plan " + action);
                // The plan completes inside this call, so the bootstrapper's plan-complete handler
                // runs on the caller's thread before Plan returns.
                Application.OnPlanComplete(PlanStatus);
            }

            public void Apply(IntPtr hwndParent)
            {
                Calls.Add("Apply");
                // One execute-begin for the package precedes apply completion. The install test
                // expects the package's name and version as a CompleteMessage before the final
                // message.
                Application.OnExecutePackageBegin(PackageId, true);
                Application.OnApplyComplete(ApplyStatus, ApplyRestart.None);
            }

            public void Quit(int dwExitCode) => Calls.Add("Quit " + dwExitCode);

            /// <summary>
            /// Copies the unmanaged UTF-16 string, which must stay valid for the duration of the
            /// call.
            /// </summary>
            public void SetVariableString(string wzVariable, IntPtr wzValue) => Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);

            public void Log(LogLevel level, string wzMessage)
            {
            }

            /// <summary>
            /// A call to any of these members fails the test with NotSupportedException.
            /// </summary>
            public void CloseSplashScreen() => throw new NotSupportedException();
            public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
            public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
            public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
            public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
            public void GetPackageCount(out int pcPackages) => throw new NotSupportedException();
            public int GetVariableNumeric(string wzVariable, out long pllValue) => throw new NotSupportedException();
            public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue) => throw new NotSupportedException();
            public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotSupportedException();
            public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
            public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
            public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
            public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
            public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
            public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
            public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotSupportedException();
            public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the bootstrapper as Burn does, through the factory and the host named in the
        /// config, then the window's view model, and waits for detection.
        /// </summary>
        private static ManagedBA.MainViewModel Start(BurnEngine engine, string culture)
        {
            // A default Command is enough for the factory, which takes it by ref.
            var command = new Command();
            engine.Application = new BootstrapperApplicationFactory().Create(engine, ref command);
            // Fails if the host config yields any application type other than ManagedBA.
            Assert.IsType<ManagedBA>(engine.Application);

            // The thread's culture is saved and restored in finally so that later tests on this
            // thread see the original.
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            // The view model is built under this culture. The fr-FR case expects French completion
            // text even though the culture is restored before Install runs.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            // Points the 64-bit Program Files variable at /opt, in line with the destination the
            // install test uses.
            Environment.SetEnvironmentVariable("ProgramW6432", "/opt");
            try
            {
                var viewModel = new ManagedBA.MainViewModel((BootstrapperApplication)engine.Application);
                // Fails after 10 seconds if Detect never ran, so the caller only gets a view model
                // after detection.
                Assert.True(engine.Done.Wait(10000));
                return viewModel;
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>
        /// The package id carries a version in underscores. With the package present, ids at 1.0,
        /// 0.9 and 2.0 are expected to select tab 1, 0 and 2.
        /// </summary>
        [Theory]
        [InlineData("NorraTiaSetup_1_0_0_0", 1)]
        [InlineData("NorraTiaSetup_0_9_0_0", 0)]
        [InlineData("NorraTiaSetup_2_0_0_0", 2)]
        public void DetectedBundlePackageSelectsTheTab(string packageId, int tab)
        {
            var viewModel = Start(new BurnEngine { PackageId = packageId, PackageState = PackageState.Present }, "en-US");

            Assert.Equal(tab, viewModel.SelectedAction);
        }

        [Theory]
        [InlineData(0, 0, "en-US", "Installation completed")]
        [InlineData(0, -1, "fr-FR", "L'installation a échoué")]
        [InlineData(-1, 0, "en-US", "Installation failed")]
        public void InstallPlansAppliesAndReportsCompletion(int planStatus, int applyStatus, string culture, string completeMessage)
        {
            // Absent, so detection reports the package as not installed before Install runs.
            var engine = new BurnEngine { PackageId = "NorraTiaSetup_1_0_0_0", PackageState = PackageState.Absent, PlanStatus = planStatus, ApplyStatus = applyStatus };
            var viewModel = Start(engine, culture);
            var messages = new List<string>();
            var completed = new ManualResetEventSlim();
            // Collects every CompleteMessage change in order. IsCompleted releases the wait below,
            // since completion may arrive on another thread.
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CompleteMessage")
                {
                    messages.Add(viewModel.CompleteMessage);
                }

                if (e.PropertyName == "IsCompleted")
                {
                    completed.Set();
                }
            };
            // These values must reach the engine as the Destination and DesktopShortcut="yes"
            // variables.
            viewModel.DestinationPath = "/opt/NorraTia";
            viewModel.CreateDesktopShortcut = true;

            // With the VC++ runtime installed, Install downloads nothing.
            var uninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            // Writing under HKLM's 64-bit view needs write access to that hive.
            using (var runtime = uninstall.CreateSubKey("NorraTiaTestsVCRedist"))
            {
                runtime.SetValue("DisplayName", "Microsoft Visual C++ 2019 X64 Additional Runtime - 14.29.30133");
                runtime.SetValue("DisplayVersion", "14.29.30133");
            }

            try
            {
                viewModel.InstallExecute();
            }
            finally
            {
                // The entry is removed as soon as InstallExecute returns, even if it throws. The
                // runtime check therefore has to happen before that call returns.
                uninstall.DeleteSubKey("NorraTiaTestsVCRedist");
            }

            // A failed plan is not applied, and completes as a failed apply.
            Assert.True(completed.Wait(60000));
            Assert.False(viewModel.IsBusy);
            // With plan status -1 only "Plan Install" is recorded. With plan status 0 Apply
            // follows, even when the apply status is -1, and no Quit is expected either way.
            Assert.Equal(planStatus < 0 ? new[] { "Plan Install" } : new[] { "Plan Install", "Apply" }, engine.Calls);
            Assert.Equal("/opt/NorraTia", engine.Variables["Destination"]);
            Assert.Equal("yes", engine.Variables["DesktopShortcut"]);
            // Success or a failed apply yields the package text and then the final message; a
            // failed plan yields only the final message.
            Assert.Equal(planStatus < 0 ? new[] { completeMessage } : new[] { "NorraTia 1.0.0.0", completeMessage }, messages);
        }
    }
}
