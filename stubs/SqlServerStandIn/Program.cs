// Stand-in for SQL Server: listens on 127.0.0.1, speaks just enough of SQL Server's TDS protocol (7.4)
// for System.Data.SqlClient as Helpers.Database uses it, and hands all the SQL work to PostgreSQL.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    class Program
    {
        /// <summary>
        /// Arguments: the port to listen on, then the PostgreSQL connection string, which may be
        /// given instead in the environment variable POSTGRES_CONNECTION.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <port> [<PostgreSQL connection string>]");
                Environment.Exit(2);
            }
            string postgresConnection = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("POSTGRES_CONNECTION");
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on " + listener.LocalEndpoint);
            while (true)
            {
                var session = new Session(listener.AcceptTcpClient().GetStream(), postgresConnection);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
