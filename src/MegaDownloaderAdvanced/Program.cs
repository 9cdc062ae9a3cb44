using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Gms.Ads;
using DownloadLib;
using MegaDownloaderAdvanced.Ads;
using MegaDownloaderAdvanced.Config;
using MegaDownloaderAdvanced.Downloaders;
using MegaDownloaderAdvanced.Protection;
using Megaget;
using Megaget.Downloading;

namespace MegaDownloaderAdvanced
{
    // The start, doing the host's part: key=value arguments are settings; a file is a metalink to list;
    // a MEGA link is checked and downloaded; any other URL is downloaded as it is.
    internal class Program
    {
        internal static int Main(string[] args)
        {
            SettingsStore store = SettingsHandler.Instance().Store;
            List<string> links = new List<string>();
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (equals > 0 && !arg.Contains("://") && !File.Exists(arg))
                    store.SetValue(arg.Substring(0, equals), arg.Substring(equals + 1));
                else
                    links.Add(arg);
            }

            InterstitialAd interstitialAd = new InterstitialAd();
            interstitialAd.AdListener = new InterstitialAdListener(interstitialAd);
            interstitialAd.LoadAd();

            string folder = Convert.ToString(store.GetValue(StringDecryptor.GetString(130)));
            Directory.CreateDirectory(folder);
            List<Downloader> downloads = new List<Downloader>();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                foreach (Downloader download in downloads)
                    download.Cancel();
            };

            foreach (string link in links)
            {
                if (File.Exists(link))
                {
                    foreach (string entry in MetalinksMegaconz.ExtractLinks(File.ReadAllText(link)))
                        Console.WriteLine(entry);
                    continue;
                }
                LinkInfo info = new LinkInfo { Link = link };
                Downloader downloader;
                if (link.Contains("mega.co.nz/") || link.Contains("mega.nz/"))
                {
                    Dictionary<string, LinkInfo> check = new Dictionary<string, LinkInfo> { { link, info } };
                    DownloaderMegaconz.CheckLinks(check);
                    info = check[link];
                    Console.WriteLine(link + ": " + info.filename + ", " + info.Size + " bytes, " + info.Status);
                    if (info.Status != FileStatus.Online)
                        continue;
                    downloader = new DownloaderMegaconz(info, true);
                }
                else
                {
                    downloader = new GenericDownloader(info, true);
                }
                downloader.m_dataLocation = folder;
                downloader.ListItemUpdated += (sender, e) =>
                {
                    Downloader d = (Downloader)sender;
                    Console.WriteLine(d.FileName + ": " + d.State + " " + d.Status + " " + d.Progress + "%");
                };
                downloads.Add(downloader);
                downloader.Start();
            }

            int failed = 0;
            foreach (Downloader download in downloads)
            {
                while (download.State == DownloadState.Downloading)
                    Thread.Sleep(100);
                Console.WriteLine(Path.Combine(folder, download.FileName) + ": " + download.State + " " + download.Error);
                if (download.State == DownloadState.Failed)
                    failed++;
            }
            return failed == 0 ? 0 : 1;
        }
    }
}
