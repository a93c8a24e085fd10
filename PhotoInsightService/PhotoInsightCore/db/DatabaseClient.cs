using System;
using PhotoInsightCore.Interfaces;

namespace PhotoInsightCore.db
{
   /// <summary>
   /// Hands one operation at a time to the Database: the scheduler's timer and the service's
   /// tasks call it from several threads.
   /// </summary>
   public class DatabaseClient : IDatabase, IDisposable
   {
      private readonly object gate = new object();
      private Database database;

      public DatabaseClient(Database database)
      {
         this.database = database;
      }

      public void Update(DatabaseOperation operation)
      {
         lock (gate)
         {
            database?.Update(operation);
         }
      }

      public void ScheduleFullUpdate()
      {
         lock (gate)
         {
            database?.ScheduleFullUpdate();
         }
      }

      public void Dispose()
      {
         lock (gate)
         {
            database = null;
         }
      }
   }
}
