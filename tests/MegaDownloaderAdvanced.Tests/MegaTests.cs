using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DownloadLib;
using Megaget;
using Megaget.Downloading;
using Xunit;

namespace MegaDownloaderAdvanced.Tests
{
    public class MegaTests
    {
        private const string Unknown = "https://mega.co.nz/#!AAAAAAAA!BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB";

        public MegaTests()
        {
            Served.UseProxy();
        }

        // the metalink text with "!<file handle>" added to its first line
        private static string FolderLink(string handle)
        {
            // This relies on Metalink holding "\r\n\"k\""; if it does not, Replace returns the
            // text unchanged.
            return Served.Mega.Metalink.Replace("\r\n\"k\"", "!" + handle + "\r\n\"k\"");
        }

        private static string Handle(string link)
        {
            return link.Split('!')[1];
        }

        [Fact]
        public void CheckLinksGivesNamesSizesAndStatus()
        {
            Dictionary<string, LinkInfo> links = new Dictionary<string, LinkInfo> { { Served.BigLink, null }, { Served.SmallLink, null }, { Unknown, null } };
            List<string> verified = new List<string>();
            LinkEvent onVerified = (link, info) => verified.Add(link);
            // The event is static, so it is removed again before asserting to keep other tests
            // from adding to this list.
            DownloaderMegaconz.OnLinkVerified += onVerified;

            DownloaderMegaconz.CheckLinks(links);

            DownloaderMegaconz.OnLinkVerified -= onVerified;
            Assert.Equal(new[] { "big.bin", "small.txt" }, new[] { links[Served.BigLink].filename, links[Served.SmallLink].filename });
            Assert.Equal(new[] { (ulong)Served.Big.Length, (ulong)Served.Small.Length }, new[] { links[Served.BigLink].Size, links[Served.SmallLink].Size });
            Assert.Equal(new[] { FileStatus.Online, FileStatus.Online, FileStatus.Offline }, links.Values.Select(info => info.Status));
            // Links must be reported in the dictionary's key order.
            Assert.Equal(links.Keys, verified);
        }

        [Fact]
        public void DownloadDecryptsAServedFile()
        {
            Downloader download = Served.Run(new DownloaderMegaconz(new LinkInfo { Link = Served.BigLink }, true));

            Assert.Equal(DownloadState.Completed, download.State);
            Assert.Equal(Served.Big, File.ReadAllBytes(Path.Combine(download.m_dataLocation, "big.bin")));
        }

        [Fact]
        public void FolderFileLinkIsCheckedAndDownloads()
        {
            string link = FolderLink(Handle(Served.BigLink));
            Dictionary<string, LinkInfo> links = new Dictionary<string, LinkInfo> { { link, null }, { FolderLink("AAAAAAAA"), null } };

            DownloaderMegaconz.CheckLinks(links);
            Downloader download = Served.Run(new DownloaderMegaconz(links[link], true));

            Assert.Equal(("big.bin", (ulong)Served.Big.Length, FileStatus.Online), (links[link].filename, links[link].Size, links[link].Status));
            Assert.Equal(FileStatus.Offline, links[FolderLink("AAAAAAAA")].Status);
            Assert.Equal(DownloadState.Completed, download.State);
            Assert.Equal(Served.Big, File.ReadAllBytes(Path.Combine(download.m_dataLocation, "big.bin")));
        }

        [Fact]
        public void ExtractLinksGivesEachFileWithItsKey()
        {
            List<string> links = MetalinksMegaconz.ExtractLinks(Served.Mega.Metalink);

            Assert.Equal(2, links.Count);
            foreach (string served in new[] { Served.BigLink, Served.SmallLink })
            {
                string[] parts = links.Single(link => link.Contains("#C!" + Handle(served) + "!")).Split('!');
                // This turns URL-safe base64 into standard base64. The single '=' fits a length of
                // 4n+3, e.g. 43 characters padded to 44.
                string key = served.Split('!')[2].Replace('-', '+').Replace('_', '/') + "=";
                Assert.Equal(Convert.FromBase64String(key), Convert.FromBase64String(parts[2]));
                // The fourth field must equal the text after "k": up to the end of that line.
                Assert.Equal(Served.Mega.Metalink.Split("\"k\":")[1].Split("\r\n")[0], parts[3]);
            }
        }
    }
}
