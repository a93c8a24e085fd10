namespace PhotoInsightCore.Feedback
{
   /// <summary>
   /// The step the service is at, for the desktop app. Stop: the service has started.
   /// </summary>
   public class ServiceStatus
   {
      public enum Operation
      {
         Everything,
         UpgradeSettings,
         Database,
         Events,
         Stop,
      }

      public Operation Op { get; set; }
   }
}
