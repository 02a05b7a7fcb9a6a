// Stand-in for the vendor's activation service at www.vendor.example, reached as an HTTP proxy
// (http_proxy). It is a licence server: it prints each request line and always refuses.
namespace ActivationServer
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;

    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener hListener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8080);
            hListener.Start();
            while (true)
            {
                Console.WriteLine(Program.Refuse(hListener));
            }
        }

        /// <summary>
        /// Takes one connection, answers 403 Forbidden and returns the request line that came.
        /// </summary>
        public static string Refuse(TcpListener hListener)
        {
            using (TcpClient hClient = hListener.AcceptTcpClient())
            using (StreamReader hReader = new StreamReader(hClient.GetStream()))
            {
                string strRequest = hReader.ReadLine();
                while (!string.IsNullOrEmpty(hReader.ReadLine()))
                {
                }

                StreamWriter hWriter = new StreamWriter(hClient.GetStream());
                hWriter.Write("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                hWriter.Flush();
                return strRequest;
            }
        }
    }
}
