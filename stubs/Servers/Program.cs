// Stand-in for the Internet, as a program: starts the server stand-ins and their proxy, prints
//   proxy http://127.0.0.1:PORT
//   pem /path/to/stand-in-servers-PORT.pem
// on stdout when ready, and runs until killed (SIGTERM / Ctrl+C), or, with --stdin, until its
// standard input closes.
// Usage: Servers [DATA_DIR] [--port N] [--pem PATH] [--stdin] [--log]
using Servers;

string? dataDir = null, pem = null;
int port = 0;
bool untilStdinCloses = false, log = false;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port" when i + 1 < args.Length && int.TryParse(args[i + 1], out port): i++; break;
        case "--pem" when i + 1 < args.Length: pem = args[++i]; break;
        case "--stdin": untilStdinCloses = true; break;
        case "--log": log = true; break;
        case "-h" or "--help":
            Console.WriteLine("usage: Servers [DATA_DIR] [--port N] [--pem PATH] [--stdin] [--log]");
            return 0;
        default:
            if (args[i].StartsWith("--") || dataDir != null) { Console.Error.WriteLine($"Servers: unknown argument {args[i]}"); return 2; }
            dataDir = args[i];
            break;
    }
}

var running = StandInServers.Start(dataDir, port, pem, log ? Console.Error : null);
Console.WriteLine($"proxy {running.ProxyUri.GetLeftPart(UriPartial.Authority)}");
Console.WriteLine($"pem {running.PemPath}");
Console.Out.Flush();

var done = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
using var term = System.Runtime.InteropServices.PosixSignalRegistration.Create(
    System.Runtime.InteropServices.PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
if (untilStdinCloses)
    new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
done.Wait();
running.Stop();
return 0;
