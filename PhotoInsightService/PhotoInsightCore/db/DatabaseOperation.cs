namespace PhotoInsightCore.db
{
   public enum DatabaseOperation
   {
      /// <summary>
      /// Index what Everything finds, then MarkAndDeleteUnchecked.
      /// </summary>
      General,

      /// <summary>
      /// Every row unchecked, so the next General pass keeps only what it finds again.
      /// </summary>
      MarkImagesInDbAsUnchecked,

      /// <summary>
      /// Recheck each row against the settings and its file, without a rescan, and delete what
      /// is unchecked or no longer qualifies.
      /// </summary>
      MarkAndDeleteUnchecked,
   }
}
