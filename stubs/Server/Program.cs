// Stands in for the game's back end: the console start of the stand-in server.
//
//   dotnet run --project stubs/Server -- [--port N | --url http://127.0.0.1:N] [--state PATH]
//
// The state file (default .run/server-state.json, beside the host's save) is read at the start and
// written after each call.
// Prints the URL it answers on as its first line, then runs until SIGINT (Ctrl+C) or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string state = Path.Combine(Directory.GetCurrentDirectory(), ".run", "server-state.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--url": port = new Uri(args[i + 1]).Port; break;
                    case "--state": state = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            var server = new GameServer(state);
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
