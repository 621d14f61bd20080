// Stand-in for the licence server, which can't be had here: a loopback server that the wrapper reaches
// as the proxy that http_proxy names. It always refuses: every request, CONNECT too, gets 403 Forbidden.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LicenceServer
{
    public class Server
    {
        private readonly TcpListener listener;
        private readonly bool print;
        private int refused;

        public Server(int port, bool print)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.print = print;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        public int Refused { get { return refused; } }

        private void Serve()
        {
            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        string method = (reader.ReadLine() ?? "").Split(' ')[0];
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        int n = Interlocked.Increment(ref refused);
                        if (print) Console.WriteLine("licence server stand-in: refused request {0} ({1}) with 403 Forbidden", n, method);
                        stream.Write(answer, 0, answer.Length);
                    }
                    catch (IOException) { }
                }
            }
        }

        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8077, true);
            Console.WriteLine("licence server stand-in: listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
