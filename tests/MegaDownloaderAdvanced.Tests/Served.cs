using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MegaDownloaderAdvanced.Config;
using MegaServer;
using Megaget;
using Megaget.Downloading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MegaDownloaderAdvanced.Tests
{
    // What the tests download from: the MEGA stand-in, which the settings point at as the proxy,
    // and a small web server on this machine for the plain HTTP links.
    internal static class Served
    {
        public static readonly MegaService Mega;
        /// <summary>
        /// This is 204807 bytes, which ends 7 bytes into a 16-byte block.
        /// </summary>
        public static readonly byte[] Big = Random(200 * 1024 + 7);
        public static readonly byte[] Small = Random(1000);
        public static readonly string BigLink;
        public static readonly string SmallLink;
        public static readonly string Web;

        static Served()
        {
            // the test command points SSL_CERT_FILE at this file
            Mega = new MegaService(0, Path.GetFullPath("megaserver-ca.pem"));
            BigLink = Mega.Add("big.bin", Big);
            SmallLink = Mega.Add("small.txt", Small);
            Mega.Start();

            // Port 0 lets the system pick a free port. It is released for HttpListener, and
            // another process could take it in between.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Web = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Web);
            listener.Start();
            // The accept loop never ends. Each request gets its own task, so slow.bin's pause does
            // not hold up the others.
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        // /file.bin: Big; /page.html: a web page; /short.bin: half of what it announces; /slow.bin: a little, then nothing for 10 s
        private static async Task Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string path = context.Request.Url.AbsolutePath;
            response.ContentType = path.EndsWith(".html") ? "text/html" : "application/octet-stream";
            byte[] body = path == "/page.html" ? System.Text.Encoding.ASCII.GetBytes("<html></html>") : Big;
            // slow.bin announces ten times Big (2048070 bytes) but sends only 102403.
            response.ContentLength64 = path == "/slow.bin" ? 10 * body.Length : body.Length;
            // short.bin and slow.bin send half: 204807 / 2 = 102403.
            await response.OutputStream.WriteAsync(body, 0, path == "/file.bin" || path == "/page.html" ? body.Length : body.Length / 2);
            await response.OutputStream.FlushAsync();
            if (path == "/slow.bin")
                await Task.Delay(10000);
            if (path == "/short.bin" || path == "/slow.bin")
                response.Abort();
            else
                response.Close();
        }

        private static byte[] Random(int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }

        public static void UseProxy()
        {
            // The assembly attribute runs tests one at a time, since these settings and
            // WebRequest.DefaultWebProxy are shared by all.
            SettingsStore store = SettingsHandler.Instance().Store;
            store.SetValue("ProxyAddress", "127.0.0.1");
            store.SetValue("ProxyPort", Mega.Port);
            store.SetValue("UseProxy", true);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mda-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Starts the download into a new folder and waits until it has ended.
        public static Downloader Run(Downloader downloader)
        {
            // Set again each time, because a test may have turned the proxy off.
            UseProxy();
            downloader.m_dataLocation = NewFolder();
            downloader.Start();
            // The wait is at most 600 × 100 ms = 60 s. On timeout it returns still Downloading, so
            // asserts fail rather than hang.
            for (int i = 0; i < 600 && downloader.State == DownloadState.Downloading; i++)
                Thread.Sleep(100);
            return downloader;
        }
    }
}
