namespace PhotoInsightCore.Servers
{
   /// <summary>
   /// The desktop app's word that its licence changed. The service checks and grants nothing.
   /// </summary>
   public class LicenseMessage
   {
      public enum Operation
      {
         Activated,
         Deactivated,
      }

      public Operation Op { get; set; }
   }
}
