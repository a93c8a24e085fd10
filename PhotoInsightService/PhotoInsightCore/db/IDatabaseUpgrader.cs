using LiteDB;

namespace PhotoInsightCore.db
{
   /// <summary>
   /// One schema step; the database's UserVersion is the last step applied.
   /// </summary>
   public interface IDatabaseUpgrader
   {
      int Version { get; }

      void Upgrade(LiteDatabase database);
   }
}
