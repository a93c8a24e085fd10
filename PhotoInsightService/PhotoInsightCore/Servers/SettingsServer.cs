/*
 * Takes one JSON settings change per line, writes it into the shared user Settings, saves them and
 * then raises DatabaseSettingsChanged with the same message. All of this runs under the base
 * class's Gate, so changes apply one at a time and ResetSettings cannot interleave with them.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using Newtonsoft.Json;
using PhotoInsightCore.Interfaces;
using PhotoInsightCore.Properties;
using Op = PhotoInsightCore.Servers.DatabaseSettings.Operation;

namespace PhotoInsightCore.Servers
{
   /// <summary>
   /// Applies each settings change to the Settings and saves them, then raises
   /// DatabaseSettingsChanged.
   /// </summary>
   public class SettingsServer : LineServer, ISettingsServer
   {
      public SettingsServer(int port)
         : base(port)
      {
      }

      public event Action<DatabaseSettings> DatabaseSettingsChanged;

      /// <summary>
      /// Every user setting back to its default, saved.
      /// </summary>
      public void ResetSettings()
      {
         lock (Gate)
         {
            foreach (SettingsProperty property in Settings.Default.Properties)
            {
               // Only user-scoped settings are reset; application-scoped ones such as DatabaseName
               // stay as they are.
               if (property.Attributes[typeof(UserScopedSettingAttribute)] != null)
               {
                  // A fresh SettingsPropertyValue yields the property's declared default, for
                  // example 500 for MaximumCachSizeInMb.
                  Settings.Default[property.Name] = new SettingsPropertyValue(property).PropertyValue;
               }
            }

            Settings.Default.Save();
         }
      }

      protected override string Handle(string line)
      {
         var message = JsonConvert.DeserializeObject<DatabaseSettings>(line);
         var settings = Settings.Default;
         // Operations with no case here, such as Start and Stop, are still saved and still raised
         // to listeners.
         switch (message.Op)
         {
            case Op.SetMaximumCacheSize:
               settings.MaximumCachSizeInMb = message.MaximumCacheSizeInMb;
               break;
            case Op.SetOnlySaveExceedingImages:
               settings.OnlySaveExceedingImages = message.OnlySaveExceedingImages;
               break;
            case Op.SetMinimumImageSize:
               settings.MinimumImageSize = message.MinimumImageSize;
               break;
            case Op.AddNetworkShare:
            case Op.RemoveNetworkShare:
               // The add flag comes from which member of the pair arrived; the volume and
               // directory operations use Exclude instead.
               Edit(nameof(settings.NetworkShares), message.Value, message.Op == Op.AddNetworkShare);
               break;
            case Op.SetExcludeVolume:
               Edit(nameof(settings.ExcludedVolumes), message.Value, message.Exclude);
               break;
            case Op.SetExcludeDirectory:
               Edit(nameof(settings.ExcludedDirectories), message.Value, message.Exclude);
               break;
            case Op.AddFileType:
            case Op.RemoveFileType:
               Edit(nameof(settings.FileTypes), message.Value, message.Op == Op.AddFileType);
               break;
            case Op.AddExcludedPerson:
            case Op.RemoveExcludedPerson:
               Edit(nameof(settings.ExcludedPersons), message.Value, message.Op == Op.AddExcludedPerson);
               break;
            case Op.AddLockedPerson:
            case Op.RemoveLockedPerson:
               Edit(nameof(settings.LockedPersons), message.Value, message.Op == Op.AddLockedPerson);
               break;
         }

         // Settings are changed and saved before listeners run, so a handler such as the share
         // update sees the new list.
         settings.Save();
         DatabaseSettingsChanged?.Invoke(message);
         return null;
      }

      /// <summary>
      /// Replaces the list rather than changing it, as the database may be reading it.
      /// </summary>
      private static void Edit(string name, string value, bool add)
      {
         var list = new StringCollection();
         // Removing the value first keeps it unique: adding an existing entry leaves a single copy
         // at the end, and removing an absent one changes nothing. The comparison is exact and
         // case-sensitive.
         list.AddRange(((StringCollection)Settings.Default[name]).Cast<string>().Where(x => x != value).ToArray());
         if (add)
         {
            list.Add(value);
         }

         Settings.Default[name] = list;
      }
   }
}
