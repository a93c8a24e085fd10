using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PhotoInsightCore.Interfaces;

namespace PhotoInsightCore.Feedback
{
   /// <summary>
   /// Sends the service's status to the desktop app, one JSON line a connection. A status is
   /// dropped when nothing listens.
   /// </summary>
   public class ServiceClient : IServiceClient
   {
      private readonly int port;

      public ServiceClient(int port)
      {
         this.port = port;
      }

      public void UpdateStatus(ServiceStatus.Operation operation)
      {
         try
         {
            using (var client = new TcpClient())
            {
               client.Connect(IPAddress.Loopback, port);
               using (var writer = new StreamWriter(client.GetStream()))
               {
                  writer.WriteLine(JsonConvert.SerializeObject(new ServiceStatus { Op = operation }, new StringEnumConverter()));
               }
            }
         }
         catch (SocketException)
         {
         }
      }
   }
}
