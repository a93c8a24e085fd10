using System;
using NLog;

namespace PhotoInsightCore.db
{
   public static class DatabaseValidator
   {
      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Opens and upgrades the database; false when the file is no readable database.
      /// </summary>
      public static bool IsValid(DatabaseLoader loader)
      {
         try
         {
            using (loader.Open())
            {
               return true;
            }
         }
         catch (Exception e)
         {
            Logger.Error(e, $"Invalid database {loader.GetPath()}");
            return false;
         }
      }
   }
}
