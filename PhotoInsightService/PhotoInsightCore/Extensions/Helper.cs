/*
 * Builds the database path and creates folders and files that other Windows accounts can write to.
 * Each creation step runs first; then, on Win32NT, an allow-Modify rule for the built-in Users
 * group is added to the existing access control list.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PhotoInsightCore.Extensions
{
   public static class Helper
   {
      private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

      /// <summary>
      /// The inheritance flags decide how far the rule reaches: a folder passes it to its
      /// subfolders and files, while a single file takes None.
      /// </summary>
      private static FileSystemAccessRule UsersModify(InheritanceFlags inheritance) =>
         new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, inheritance, PropagationFlags.None, AccessControlType.Allow);

      public static string GetDatabasePath(string name)
      {
         // Puts the name under the machine-wide application data folder, which all accounts share,
         // inside a fixed subfolder.
         return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NorraTia", name);
      }

      /// <summary>
      /// Creates the folder; when shared, on Windows, Users may modify it and what it holds.
      /// </summary>
      public static void CreateSharedFolders(string dir, bool shared)
      {
         var info = Directory.CreateDirectory(dir);
         if (shared && IsWindows)
         {
            var security = info.GetAccessControl();
            security.AddAccessRule(UsersModify(InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit));
            info.SetAccessControl(security);
         }
      }

      /// <summary>
      /// Creates the file if needed; on Windows, Users may modify it.
      /// </summary>
      public static void CreateSharedFile(string path)
      {
         if (!File.Exists(path))
         {
            // Dispose closes the handle that File.Create leaves open.
            File.Create(path).Dispose();
         }

         if (IsWindows)
         {
            var info = new FileInfo(path);
            var security = info.GetAccessControl();
            security.AddAccessRule(UsersModify(InheritanceFlags.None));
            info.SetAccessControl(security);
         }
      }
   }
}
