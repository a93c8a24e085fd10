using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NLog;

namespace PhotoInsightCore.Servers
{
   /// <summary>
   /// A TCP server on 127.0.0.1 that takes one JSON message a line and may answer each with a line.
   /// </summary>
   public abstract class LineServer
   {
      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Held while a message is handled: one at a time, and none once stopped.
      /// </summary>
      protected readonly object Gate = new object();

      private readonly int port;
      private TcpListener listener;

      protected LineServer(int port)
      {
         this.port = port;
      }

      public void Start()
      {
         listener = new TcpListener(IPAddress.Loopback, port);
         listener.Start();
         Task.Run(() => Accept(listener));
      }

      /// <summary>
      /// Waits for the message being handled; no connection is taken, and no line handled, after
      /// this.
      /// </summary>
      public void Stop()
      {
         lock (Gate)
         {
            listener?.Stop();
            listener = null;
         }
      }

      protected abstract string Handle(string line);

      private async Task Accept(TcpListener current)
      {
         while (true)
         {
            TcpClient client;
            try
            {
               client = await current.AcceptTcpClientAsync();
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
               return;
            }

            _ = Task.Run(() => Serve(client));
         }
      }

      private void Serve(TcpClient client)
      {
         using (client)
         using (var reader = new StreamReader(client.GetStream()))
         using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
         {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
               string reply = null;
               lock (Gate)
               {
                  if (listener == null)
                  {
                     return;
                  }

                  try
                  {
                     reply = Handle(line);
                  }
                  catch (Exception e)
                  {
                     Logger.Error(e, $"Message not handled: {line}");
                  }
               }

               if (reply != null)
               {
                  writer.WriteLine(reply);
               }
            }
         }
      }
   }
}
