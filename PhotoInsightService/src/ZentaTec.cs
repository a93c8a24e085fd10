/*
 * Registers the service with Windows when the installer tools process this assembly, setting it to
 * run as LocalSystem, start automatically, and take its name and display name from settings.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using PhotoInsightService.Properties;

namespace PhotoInsightService
{
   /// <summary>
   /// RunInstaller(true) is what lets InstallHelper in Program find and run this installer.
   /// </summary>
   [RunInstaller(true)]
   public class ZentaTec : Installer
   {
      public ZentaTec()
      {
         var svcProcessInstaller = new ServiceProcessInstaller {Account = ServiceAccount.LocalSystem};

         var svcInstaller = new ServiceInstaller
         {
            ServiceName = Settings.Default.ServiceName,
            DisplayName = Settings.Default.ServiceDisplayName,
            Description = "PhotoInsight discovery service",
            StartType = ServiceStartMode.Automatic
         };

         Installers.Add(svcProcessInstaller);
         Installers.Add(svcInstaller);
      }

      protected override void OnAfterInstall(IDictionary savedStated)
      {
      }
   }
}
