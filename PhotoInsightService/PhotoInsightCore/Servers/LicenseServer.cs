using System;
using Newtonsoft.Json;
using PhotoInsightCore.Interfaces;

namespace PhotoInsightCore.Servers
{
   /// <summary>
   /// Relays the desktop app's licence messages. It checks no licence and grants nothing.
   /// </summary>
   public class LicenseServer : LineServer, ILicenseServer
   {
      public LicenseServer(int port)
         : base(port)
      {
      }

      public event Action<LicenseMessage> LicenseChanged;

      protected override string Handle(string line)
      {
         LicenseChanged?.Invoke(JsonConvert.DeserializeObject<LicenseMessage>(line));
         return null;
      }
   }
}
