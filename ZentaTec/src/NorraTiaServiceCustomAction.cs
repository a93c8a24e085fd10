/*
 * Uninstall-time custom action that stops the background service and has its executable in the
 * install folder unregister itself. UnInstallService is the installer entry point; it passes the
 * install folder to UninstallService, which kills running service processes through TryKillProcess
 * and then runs the executable with --uninstall. A second TryKillProcess overload kills only a
 * process started from a given folder, with a bounded number of retries.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using Microsoft.Deployment.WindowsInstaller;
using WixSharp;

namespace ZentaTec
{
    // Workaround for https://github.com/oleg-shilo/wixsharp/issues/1080
    public class NorraTiaServiceCustomAction
    {
        private const string NorraTiaService = "NorraTiaService";

        public const string NorraTiaServiceExe = "NorraTiaService.exe";

        public const string EverythingProcess = "Everything";

        [CustomAction]
        public static ActionResult UnInstallService(Session session)
        {
            return session.HandleErrors(() =>{
                // The trailing backslash is trimmed, e.g. C:\Apps\X\ becomes C:\Apps\X;
                // UninstallService swallows its own exceptions and its bool result is discarded
                // here, so errors during service removal do not fail the uninstall.
                UninstallService(session.CustomActionData["INSTALLDIR"].TrimEnd('\\'));
            });
        }

        static bool UninstallService(string installPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(installPath))
                {
                    TryKillProcess(NorraTiaService);

                    var norraTiaService = System.IO.Path.Combine(installPath, NorraTiaServiceExe);
                    if (System.IO.File.Exists(norraTiaService))
                    {
                        using var proc = new Process();
                        proc.StartInfo = new ProcessStartInfo(norraTiaService, "--uninstall")
                        {
                            Verb = "runas",
                            UseShellExecute = false,
                            RedirectStandardError = true
                        };
                        proc.Start();
                        // Reading stderr to the end before WaitForExit keeps the child from
                        // blocking on a full pipe.
                        proc.StandardError.ReadToEnd();
                        proc.WaitForExit();
                    }
                }

                return true;
            }
            catch { }

            return false;
        }

        public static bool TryKillProcess(string processName)
        {
            try
            {
                foreach (var proc in Process.GetProcessesByName(processName))
                {
                    using var killProcess = new Process();
                    killProcess.StartInfo = new ProcessStartInfo("taskkill", $" /F /PID {proc.Id}")
                    {
                        Verb = "runas"
                    };

                    killProcess.Start();
                    killProcess.WaitForExit();
                }

                // Returns true whenever nothing throws, even when no process matched; taskkill's
                // exit code is not checked.
                return true;
            }
            catch { }

            return false;
        }

        public static bool TryKillProcess(string processName, string processPath, int retries)
        {
            var proc = Process.GetProcessesByName(processName).Where(x =>
            {
                try
                {
                    // This is an exact string comparison, so processPath must have no trailing
                    // backslash. Processes whose module cannot be read count as no match, and two
                    // matches make SingleOrDefault throw.
                    return System.IO.Path.GetDirectoryName(x.MainModule.FileName).TrimEnd('\\') == processPath;
                }
                catch { }
                return false;
            }).SingleOrDefault();

            // With retries 2 and a process that keeps coming back, two kills happen and the third
            // check returns false.
            if (proc == null || retries == 0)
                return proc == null;

            proc.Kill();
            proc.WaitForExit();

            return TryKillProcess(processName, processPath, retries-1);
        }
    }
}
