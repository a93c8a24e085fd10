/*
 * Serves as the executable's entry point in two modes. When run interactively it acts as a
 * command-line tool that starts, installs, restarts or uninstalls the service by name. When
 * started by the service control manager it runs PhotoInsightService. In both modes unhandled
 * exceptions are logged with a -1 exit code.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using NLog;
using PhotoInsightService.Properties;

namespace PhotoInsightService
{
    static class Program
   {
      private const string EverythingProcessName = "Everything";

      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

      static void Main(string[] args)
      {
         AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
         AppDomain.CurrentDomain.FirstChanceException += CurrentDomainOnFirstChanceException;

         Version version = Assembly.GetExecutingAssembly().GetName().Version;

         if (Environment.UserInteractive)
         {
            // The arguments are joined without separators, so only a single exact flag matches,
            // and anything else does nothing.
            switch (string.Concat(args))
            {
               case "--start":
                  Logger.Info($"Start PhotoInsight service v{version.ToString(3)}");
                  using (var controller = new ServiceController(Settings.Default.ServiceName))
                  {
                     controller.Start();
                  }

                  break;
               case "--install":
                  Logger.Info($"Installing PhotoInsight service v{version.ToString(3)}");
                  // InstallHelper runs the RunInstaller classes in this assembly, then the new
                  // service is started by its configured name.
                  ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });

                  using (var controller = new ServiceController(Settings.Default.ServiceName))
                  {
                     controller.Start();
                  }
                  break;
               case "--restart":
                  Logger.Info($"Restart PhotoInsight service v{version.ToString(3)}");
                  using (var controller = new ServiceController(Settings.Default.ServiceName))
                  {
                     controller.Stop();
                     // The service is started only after Stop has fully completed, because Start
                     // on a service that is still stopping would fail.
                     controller.WaitForStatus(ServiceControllerStatus.Stopped);
                     controller.Start();
                  }
                  break;
               case "--uninstall":
                  // The matching process is killed before uninstalling so it no longer runs from
                  // the install directory.
                  KillEverythingProcess();
                  Logger.Info($"Uninstall PhotoInsight service v{version.ToString(3)}");
                  ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                  break;
               default:
                  break;
            }
         }
         else
         {
            Logger.Debug("Running PhotoInsight service");
            ServiceBase.Run(new ServiceBase[]
            {
               new PhotoInsightService()
            });
         }
      }


      private static void KillEverythingProcess()
      {
         // Only an Everything process whose executable sits in this assembly's directory is
         // killed. SingleOrDefault throws if more than one such process matches.
         Process.GetProcessesByName(EverythingProcessName).SingleOrDefault(x => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) == Path.GetDirectoryName(x.MainModule.FileName))?.Kill();
      }

      private static void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
      {

      }

      private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         // The exit code is set before logging so the failure is still reported if logging itself
         // throws.
         Environment.ExitCode = -1;
         Exception ex = (Exception) e.ExceptionObject;
         Logger.Error(ex, $"PhotoInsight service domain exception\n{ex.StackTrace}");
      }
   }
}
