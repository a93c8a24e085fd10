using LiteDB;

namespace PhotoInsightCore.db
{
   /// <summary>
   /// Version 1: an image's path is unique.
   /// </summary>
   public class PathIndexUpgrader : IDatabaseUpgrader
   {
      public int Version => 1;

      public void Upgrade(LiteDatabase database)
      {
         database.GetCollection<ImageRow>(ImageRow.Collection).EnsureIndex(x => x.Path, true);
      }
   }
}
