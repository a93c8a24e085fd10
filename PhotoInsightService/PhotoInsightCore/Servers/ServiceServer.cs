using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PhotoInsightCore.Feedback;
using PhotoInsightCore.Interfaces;

namespace PhotoInsightCore.Servers
{
   /// <summary>
   /// Answers each request of the desktop app with the status Stop: the service has started.
   /// </summary>
   public class ServiceServer : LineServer, IServiceServer
   {
      public ServiceServer(int port)
         : base(port)
      {
      }

      protected override string Handle(string line)
      {
         return JsonConvert.SerializeObject(new ServiceStatus { Op = ServiceStatus.Operation.Stop }, new StringEnumConverter());
      }
   }
}
