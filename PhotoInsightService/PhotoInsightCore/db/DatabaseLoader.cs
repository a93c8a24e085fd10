/*
 * Opens the LiteDB file named by the DatabaseName setting in shared mode and runs the upgraders on
 * it, sorted by Version; if a step fails, the file is closed and the exception is thrown again.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using PhotoInsightCore.Extensions;
using PhotoInsightCore.Properties;

namespace PhotoInsightCore.db
{
   public class DatabaseLoader
   {
      private readonly IDatabaseUpgrader[] upgraders;

      public DatabaseLoader(IEnumerable<IDatabaseUpgrader> upgraders)
      {
         this.upgraders = upgraders.OrderBy(x => x.Version).ToArray();
      }

      public string GetPath()
      {
         return Helper.GetDatabasePath(Settings.Default.DatabaseName);
      }

      /// <summary>
      /// Opens the database, shared with the desktop app, and applies the steps above its
      /// UserVersion, in order.
      /// </summary>
      public LiteDatabase Open()
      {
         var database = new LiteDatabase(new ConnectionString { Filename = GetPath(), Connection = ConnectionType.Shared });
         try
         {
            // Where is lazy, so UserVersion is read again after each step. With versions 1, 1, 2
            // and a UserVersion of 0, the first 1 runs, the second 1 is skipped because
            // UserVersion is now 1, and then 2 runs.
            foreach (var upgrader in upgraders.Where(x => x.Version > database.UserVersion))
            {
               upgrader.Upgrade(database);
               database.UserVersion = upgrader.Version;
            }

            return database;
         }
         catch
         {
            database.Dispose();
            throw;
         }
      }
   }
}
