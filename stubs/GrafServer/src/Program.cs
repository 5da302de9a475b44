// Стенд-ин Graf API СЭД для тестов и локальных запусков: запуск из командной строки.
//   mono GrafServer.exe [--prefix https://localhost:18443/] [--data <папка данных>] [--trust] [--quiet]
//   --trust: сделать сертификат сервера доверенным для текущего пользователя (см. GrafServer.TrustCertificate)
// Работает до Ctrl+C (или до завершения процесса).
using System;
using System.IO;
using System.Threading;

namespace SelleVex.Stubs.Graf
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string prefix = "https://localhost:18443/";
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GrafData");
            bool quiet = false, trust = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--prefix" when i + 1 < args.Length:
                        prefix = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "--quiet":
                        quiet = true;
                        break;
                    case "--trust":
                        trust = true;
                        break;
                    default:
                        Console.Error.WriteLine("Использование: GrafServer.exe [--prefix https://localhost:18443/] [--data <папка>] [--trust] [--quiet]");
                        return 2;
                }
            }
            using (var server = new GrafServer(prefix, data) { Log = quiet ? null : Console.Out })
            {
                server.Start();
                Console.WriteLine($"GrafServer: {server.Prefix} (настройка сервера СЭД: {server.ServerAddress}), данные: {data}");
                if (server.CertificatePath != null)
                {
                    if (trust)
                        server.TrustCertificate();
                    Console.WriteLine($"GrafServer: сертификат {server.CertificatePath}" + (trust ? " (доверенный)" : " (доверие: --trust или cert-sync --user)"));
                }
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
