namespace PhotoInsightCore.Servers
{
   /// <summary>
   /// A settings change from the desktop app. Value is the share, volume, directory, file type or
   /// person of the list operations; Exclude tells the SetExclude operations to add or remove it.
   /// </summary>
   public class DatabaseSettings
   {
      public enum Operation
      {
         Start,
         Stop,
         SetMaximumCacheSize,
         SetOnlySaveExceedingImages,
         SetMinimumImageSize,
         AddNetworkShare,
         RemoveNetworkShare,
         SetExcludeVolume,
         SetExcludeDirectory,
         AddFileType,
         RemoveFileType,
         AddExcludedPerson,
         RemoveExcludedPerson,
         AddLockedPerson,
         RemoveLockedPerson,
      }

      public Operation Op { get; set; }

      public int MaximumCacheSizeInMb { get; set; }

      public bool OnlySaveExceedingImages { get; set; }

      public long MinimumImageSize { get; set; }

      public string Value { get; set; }

      public bool Exclude { get; set; }
   }
}
