// Stands in for the game's back end: the console start of the stand-in server.
//
//   dotnet run --project stubs/Server -- [--port N | --url http://127.0.0.1:N]
//
// Prints the URL it answers on as its first line, then runs until SIGINT (Ctrl+C) or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--url": port = new Uri(args[i + 1]).Port; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            var server = new GameServer();
            Console.WriteLine(server.Start(port));

            var stopped = new ManualResetEventSlim();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stopped.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopped.Set(); }))
            {
                stopped.Wait();
            }
            server.Stop();
            return 0;
        }
    }
}
