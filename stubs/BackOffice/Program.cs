// Back-office stand-in: command-line start. Options: --urls https://127.0.0.1:5443 (loopback only),
// --port N, --seed PATH, --cert PATH, --log (one line per request). Settings otherwise come from the
// environment (see BackOfficeSettings). It runs until Ctrl+C or SIGTERM.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BackOffice
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var settings = BackOfficeSettings.FromEnvironment();
            bool log = false;
            for (int i = 0; i < args.Length; i++)
            {
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--urls": settings.UseUrl(Value()); break;
                    case "--port": settings.Port = int.Parse(Value()); settings.ListenOnLocalhostName = false; break;
                    case "--seed": settings.SeedPath = Value(); break;
                    case "--cert": settings.CertificatePath = Value(); break;
                    case "--log": log = true; break;
                    case "-h":
                    case "--help":
                        Console.WriteLine("BackOffice [--urls https://127.0.0.1:5443] [--port N] [--seed seed.json] [--cert backoffice-cert.pem] [--log]");
                        return 0;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }

            var server = await BackOfficeServer.StartAsync(settings, log);
            Console.WriteLine("Back-office stand-in listening on " + server.BaseAddress);
            Console.WriteLine("Certificate: " + server.CertificatePath);
            Console.WriteLine("Seed: " + settings.SeedPath);

            var stop = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.TrySetResult(true); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.TrySetResult(true);
            using (var sigterm = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(true); }))
            {
                await stop.Task;
            }
            await server.StopAsync();
            return 0;
        }
    }
}
