/*
 * Hosts the PhotoInsight Windows service, which builds the photo database, keeps it current on a
 * timer and reacts to settings, licence and network-share events. Start runs a fixed startup
 * sequence, and each step relies on the ones before it. It reports progress through a status
 * client, initialises the IoC container, upgrades settings, prepares and validates the database,
 * wires event handlers, starts the servers, and finally opens the database and starts a scheduler
 * that calls OnUpdate. The event handlers and the scheduler share the scheduler, thumbnail cache
 * and database fields. Unhandled and unobserved exceptions are logged with the innermost stack
 * trace, and Windows application recovery writes a minidump.
 */
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Security;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using NLog;
using PhotoInsightCore;
using PhotoInsightCore.db;
using PhotoInsightCore.Disk;
using PhotoInsightCore.Extensions;
using PhotoInsightCore.Feedback;
using PhotoInsightCore.Interfaces;
using PhotoInsightCore.ioc;
using PhotoInsightCore.Properties;
using PhotoInsightCore.Servers;
using Settings = PhotoInsightService.Properties.Settings;

namespace PhotoInsightService
{
   public class PhotoInsightService : ServiceBase
   {
      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// These fields are assigned during Start and then shared with the event handlers and OnStop,
      /// which assume Start has already run.
      /// </summary>
      private Scheduler scheduler;
      private IThumbnailCache thumbnailCache;
      private IDatabase database;
      private IEverythingDiskManagement everythingDiskManagement;
      private ISettingsServer settingsServer;
      private ILicenseServer licenseServer;
      private IServiceClient serviceClient;
      private IContainer components;

      public PhotoInsightService()
      {
         // The name is also set in InitializeComponent, so the final value comes from the same
         // setting either way.
         ServiceName = Settings.Default.ServiceName;
         AutoLog = true;
         

         InitializeComponent();
      }

      protected override void OnStart(string[] args)
      {
         // The update period from settings is passed as the scheduler's interval in seconds, which
         // defaults to 60.
         Start(Settings.Default.UpdatePeriod);
      } 

      private void Start(int timeoutInSeconds)
      {
         Logger.Warn("Startup");

         EventLog.Log = "Application";

         EverythingNet.Core.EverythingState.DateFormatOverride = "yyyyMMddTHH:mm:ss";

         // The status client is created first so that every later startup phase can report which
         // operation is running.
         serviceClient = new ServiceClient(31418);
         serviceClient.UpdateStatus(ServiceStatus.Operation.Everything);

         Logger.Warn("Service client started");

         // The container must be initialised before any GetInstance or GetAllInstances call below.
         IocMapping.Instance.Initialize();

         Logger.Warn("Ioc initialized");

         serviceClient.UpdateStatus(ServiceStatus.Operation.UpgradeSettings);

         UpgradeSettingsIfNeeded();

         Logger.Warn("Settings upgraded");

         CreateDataBaseFolderIfNeeded();

         Logger.Warn("Database folder created");

         serviceClient.UpdateStatus(ServiceStatus.Operation.Database);

         // The loader receives every registered database upgrader, and the same loader later backs
         // the Database instance and supplies the file path.
         DatabaseLoader databaseLoader = new DatabaseLoader(IocMapping.Instance.Container.GetAllInstances<IDatabaseUpgrader>());

         DatabaseValidator.IsValid(databaseLoader);

         Logger.Warn("Database upgraded");

         serviceClient.UpdateStatus(ServiceStatus.Operation.Events);

         RegisterEvents();

         Logger.Warn("Registered events");

         string[] invalidAccesses;

         // Invalid share credentials are only logged, and startup continues without those shares.
         if(!DirectoryHelper.TryInitAccess(out invalidAccesses))
         {
            Logger.Warn($"Credentials for the following network shares are invalid:\n{string.Join("\n\t", invalidAccesses)}");
               
         }

         IRemovableDiskDetector removableDiskDetector = IocMapping.Instance.Container.GetInstance<IRemovableDiskDetector>();

         removableDiskDetector.Start();

         Logger.Warn("Disk detector started");

         everythingDiskManagement = IocMapping.Instance.Container.GetInstance<IEverythingDiskManagement>();
         everythingDiskManagement.NetworkShareReindexed += OnNetworkShareReindexed;

         settingsServer = IocMapping.Instance.Container.GetInstance<ISettingsServer>();
         settingsServer.DatabaseSettingsChanged += OnDatabaseSettingsChanged;
         settingsServer.Start();

         licenseServer = IocMapping.Instance.Container.GetInstance<ILicenseServer>();
         licenseServer.LicenseChanged += OnLicenseChanged;
         licenseServer.Start();

         Logger.Warn("License server started");

         // This must come after settingsServer is assigned, because a first run resets settings
         // through it.
         InitializeDefaultSettings();

         Logger.Warn("Default settings");

         // The cache is built before the database because the Database constructor takes it, and
         // later settings changes resize it through this field.
         thumbnailCache = new ThumbnailCache {MaxCachSizeInMb = PhotoInsightCore.Properties.Settings.Default.MaximumCachSizeInMb};
         database = new DatabaseClient(new Database(databaseLoader, thumbnailCache, removableDiskDetector, PhotoInsightCore.Properties.Settings.Default.MinimumImageSize));

         Logger.Warn("Database opened");

         UpdateDatabasePrivilegeIfNeeded(databaseLoader.GetPath());

         Logger.Warn("Database privilege updated");

         // The scheduler is created only after database exists, because its callback OnUpdate
         // dereferences database.
         scheduler = new Scheduler(OnUpdate, timeoutInSeconds);
         scheduler.Start();

         Logger.Warn("Scheduler started");

         IocMapping.Instance.Container.GetInstance<IServiceServer>().Start();
         // The last status update is sent once the service server is running.
         serviceClient.UpdateStatus(ServiceStatus.Operation.Stop);
      }

      private void UpgradeSettingsIfNeeded()
      {
         // The flag lives in the core settings but controls both settings classes. It is cleared
         // only after both upgrades, so a failure part way through leaves it set and the upgrade
         // runs again on the next start.
         if (PhotoInsightCore.Properties.Settings.Default.UpgradeRequired)
         {
            Settings.Default.Upgrade();
            Settings.Default.Save();
            PhotoInsightCore.Properties.Settings.Default.Upgrade();
            PhotoInsightCore.Properties.Settings.Default.UpgradeRequired = false;
            PhotoInsightCore.Properties.Settings.Default.Save();
         }
      }

      private void OnUpdate()
      {
         database.Update(DatabaseOperation.General);
      }

      private void OnDatabaseSettingsChanged(DatabaseSettings args)
      {
         // Each settings change is mapped to a database operation of the right strength, from a
         // plain General update to marking images unchecked. SetExcludeDirectory also schedules a
         // full update first. Person changes and unknown operations need no database work here.
         switch (args.Op)
         {
            case DatabaseSettings.Operation.Start:
               scheduler.Start();
               break;
            case DatabaseSettings.Operation.Stop:
               scheduler.Stop();
               break;
            case DatabaseSettings.Operation.SetMaximumCacheSize:
               thumbnailCache.MaxCachSizeInMb = args.MaximumCacheSizeInMb;
               break;
            case DatabaseSettings.Operation.SetOnlySaveExceedingImages:
            case DatabaseSettings.Operation.SetMinimumImageSize:
               RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.MarkAndDeleteUnchecked));
               break;
            case DatabaseSettings.Operation.AddNetworkShare:
            case DatabaseSettings.Operation.RemoveNetworkShare:
            case DatabaseSettings.Operation.SetExcludeVolume:
               RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.MarkImagesInDbAsUnchecked));
               break;
            case DatabaseSettings.Operation.SetExcludeDirectory:
               database.ScheduleFullUpdate();
               RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.General));
               break;
            case DatabaseSettings.Operation.AddFileType:
            case DatabaseSettings.Operation.RemoveFileType:
               RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.General));
               break;
            case DatabaseSettings.Operation.AddExcludedPerson:
            case DatabaseSettings.Operation.RemoveExcludedPerson:
            case DatabaseSettings.Operation.AddLockedPerson:
            case DatabaseSettings.Operation.RemoveLockedPerson:
               break;
            default:
               break;
         }
      }

      protected override void OnStop()
      {
         // The settings and licence servers stop first so that no change event starts new database
         // work while the scheduler and database are disposed.
         settingsServer.Stop();
         licenseServer.Stop();
         scheduler.Dispose();
         (database as IDisposable)?.Dispose();
      }

      private void OnLicenseChanged(LicenseMessage message)
      {
         switch (message.Op)
         {
            case LicenseMessage.Operation.Activated:
            case LicenseMessage.Operation.Deactivated:
               // A licence activation or deactivation schedules a full rescan on a worker task.
               RunAsyncStartedIfNeeded(() => database.ScheduleFullUpdate());
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// The action runs on the thread pool without being awaited, so its exceptions surface only
      /// through OnUnobservedTaskException. The scheduler is then restarted if a Stop setting had
      /// halted it, so follow-up updates resume.
      /// </summary>
      private void RunAsyncStartedIfNeeded(Action action)
      {
         Task.Run(action);

         if (!scheduler.IsStarted)
         {
            scheduler.Start();
         }
      }

      private void RegisterEvents()
      {
         AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
         TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

         // Windows calls PerformRecovery after a crash, and it must hear a progress ping within
         // the 5000 ms interval or the recovery is cut off.
         ApplicationRestartRecoveryManager.RegisterForApplicationRecovery(new RecoverySettings(new RecoveryData(PerformRecovery, null), 5000));
      }

      private int PerformRecovery(object parameter)
      {
         System.Timers.Timer timer = null;
         try
         {
            ApplicationRestartRecoveryManager.ApplicationRecoveryInProgress();

            // A 1000 ms auto-reset timer keeps pinging well inside the 5000 ms window while the
            // dump and logging run.
            timer = new System.Timers.Timer(1000) {AutoReset = true};

            timer.Elapsed += (s, e) => ApplicationRestartRecoveryManager.ApplicationRecoveryInProgress();
            timer.Start();

            Logger.Debug($"Recovery parameter: '{parameter}' of type {parameter?.GetType()}");

            MiniDump.CreateMiniDump($"{nameof(PhotoInsightService)}_{DateTime.Now.ToLongDateString()}.dmp");

            // The recovery parameter is registered as null, so this usually logs a placeholder
            // exception.
            HandleException((parameter as Exception) ?? new Exception("Perform Recovery"));

            timer.Stop();
         }
#pragma warning disable RCS1075 // Avoid empty catch clause that catches System.Exception.

         catch (Exception e)
#pragma warning restore RCS1075 // Avoid empty catch clause that catches System.Exception.
         {
            HandleException(e);
         }

         finally
         {
            timer?.Dispose();
            // Recovery is reported as finished and successful in every case, including when the
            // body threw.
            ApplicationRestartRecoveryManager.ApplicationRecoveryFinished(true);
         }

         return 0;
      }

      [HandleProcessCorruptedStateExceptions]
      [SecurityCritical]
      private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         HandleException((Exception)e.ExceptionObject);
      }

      [HandleProcessCorruptedStateExceptions]
      [SecurityCritical]
      private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
      {
         // Marking the exception as observed keeps the runtime's unobserved-task policy from
         // escalating it after it is logged.
         e.SetObserved();
         HandleException(e.Exception);
      }

      private void HandleException(Exception e)
      {
         Logger.Error(e, GetStackTrace(e));
      }

      private string GetStackTrace(Exception e)
      {
         // This walks to the innermost exception. For example, A wrapping B wrapping C yields C's
         // stack trace, which becomes the logged message while the full exception object is also
         // passed to the logger.
         return e.InnerException != null ? GetStackTrace(e.InnerException) : e.StackTrace;
      }

      private void InitializeDefaultSettings()
      {
         // IsFirstTime is a user-scoped setting that defaults to true, so the reset runs once per
         // settings store and is then saved as false.
         if (Settings.Default.IsFirstTime)
         {
            settingsServer.ResetSettings();

            Settings.Default.IsFirstTime = false;
            Settings.Default.Save();
         }
      }

      private void CreateDataBaseFolderIfNeeded()
      {
         string dir = System.IO.Path.GetDirectoryName(Helper.GetDatabasePath(PhotoInsightCore.Properties.Settings.Default.DatabaseName));

         try
         {
            Helper.CreateSharedFolders(dir, true);
         }
#pragma warning disable RCS1075 // Avoid empty catch clause that catches System.Exception.
         catch (Exception e)
#pragma warning restore RCS1075 // Avoid empty catch clause that catches System.Exception.
         {
            // Wrapping the failure with the directory name makes it propagate out of OnStart, so
            // the service fails to start instead of running without a database folder.
            throw new AggregateException("Could not create database folder: " + dir, e);
         }
      }

      private void UpdateDatabasePrivilegeIfNeeded(string path)
      {
         Helper.CreateSharedFile(path);
      }

      private void OnNetworkShareReindexed(string uncPath)
      {
         // Any reindexed share triggers a General update, whichever UNC path it was.
         RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.General));
      }

      protected override void Dispose(bool disposing)
      {
         // Only the designer container is disposed here, while the scheduler and database are
         // released in OnStop.
         if (disposing && components != null)
         {
            components.Dispose();
         }

         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         components = new Container();
         ServiceName = Settings.Default.ServiceName;
      }
   }
}
