namespace PhotoInsightCore.db
{
   /// <summary>
   /// One indexed image of the images collection.
   /// </summary>
   public class ImageRow
   {
      public const string Collection = "images";

      public int Id { get; set; }

      public string Path { get; set; }

      public long Size { get; set; }

      /// <summary>
      /// The file's last write time, UTC ticks.
      /// </summary>
      public long Modified { get; set; }

      public bool Checked { get; set; }
   }
}
