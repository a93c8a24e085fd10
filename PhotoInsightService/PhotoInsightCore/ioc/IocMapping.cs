/*
 * Builds the SimpleInjector container that holds the service's singletons. Container stays null
 * until Initialize runs, and each call replaces it with a new container.
 */
using PhotoInsightCore.db;
using PhotoInsightCore.Disk;
using PhotoInsightCore.Interfaces;
using PhotoInsightCore.Servers;
using SimpleInjector;

namespace PhotoInsightCore.ioc
{
   /// <summary>
   /// The process-wide container of the service's singletons. The servers listen beside the
   /// desktop app's status port, 31418.
   /// </summary>
   public class IocMapping
   {
      public const int SettingsPort = 31419;
      public const int LicensePort = 31420;
      public const int ServicePort = 31421;

      public static IocMapping Instance { get; } = new IocMapping();

      public Container Container { get; private set; }

      public void Initialize()
      {
         var container = new Container();
         // Each factory registration builds its server with a fixed port once, on first resolve,
         // and every later resolve gets that same instance.
         container.RegisterSingleton<ISettingsServer>(() => new SettingsServer(SettingsPort));
         container.RegisterSingleton<ILicenseServer>(() => new LicenseServer(LicensePort));
         container.RegisterSingleton<IServiceServer>(() => new ServiceServer(ServicePort));
         container.RegisterSingleton<IRemovableDiskDetector, RemovableDiskDetector>();
         container.RegisterSingleton<IEverythingDiskManagement, EverythingDiskManagement>();
         // Any constructor that takes IEnumerable<IDatabaseUpgrader>, as DatabaseLoader's does,
         // receives these types, so a new schema step runs only once its type is listed here.
         container.Collection.Register<IDatabaseUpgrader>(typeof(PathIndexUpgrader));
         Container = container;
      }
   }
}
