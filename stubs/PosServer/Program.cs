// Stand-in for the POS server: the program that starts it with seed.json beside the executable.
using System.Runtime.InteropServices;

namespace PosServer
{
    public static class Program
    {
        public static void Main()
        {
            var server = Server.Start(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            Console.WriteLine("POS server listening on ws://127.0.0.1:21021/");
            var done = new ManualResetEventSlim();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); });
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
            // Closing stdin also stops it, unless stdin is /dev/null (a background run).
            if (!Console.IsInputRedirected || new FileInfo("/proc/self/fd/0").LinkTarget != "/dev/null")
                new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.Wait();
            server.Stop();
        }
    }
}
