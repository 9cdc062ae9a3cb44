using System.IO;
using System.Threading;
using MegaDownloaderAdvanced.Downloaders;
using Megaget;
using Megaget.Downloading;
using Xunit;

namespace MegaDownloaderAdvanced.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void PlainDownloadWritesTheFileAndCompletes()
        {
            // Run blocks until State leaves Downloading, or for up to 60 s.
            Downloader download = Served.Run(new GenericDownloader(new LinkInfo { Link = Served.Web + "file.bin" }, true));

            Assert.Equal(DownloadState.Completed, download.State);
            Assert.Equal(100, download.Progress);
            Assert.Equal(Served.Big, File.ReadAllBytes(Path.Combine(download.m_dataLocation, "file.bin")));
        }

        [Theory]
        [InlineData("page.html", "Server returned a web page")]
        [InlineData("short.bin", "Connection closed before the end of the segment")]
        public void BadAnswerFailsAfterRetries(string file, string reason)
        {
            Downloader download = Served.Run(new GenericDownloader(new LinkInfo { Link = Served.Web + file }, true));

            Assert.Equal(DownloadState.Failed, download.State);
            Assert.Equal(reason, download.Error);
        }

        [Fact]
        public void CancelEndsARunningDownloadCanceled()
        {
            Served.UseProxy();
            Downloader download = new GenericDownloader(new LinkInfo { Link = Served.Web + "slow.bin" }, true);
            download.m_dataLocation = Served.NewFolder();
            ManualResetEventSlim running = new ManualResetEventSlim();
            // The first update shows bytes are flowing, so Cancel meets a running transfer.
            // slow.bin then stalls for 10 s.
            download.ListItemUpdated += (sender, e) => running.Set();
            download.Start();
            Assert.True(running.Wait(10000));

            download.Cancel();

            // This waits up to 5 s for the state to change.
            for (int i = 0; i < 50 && download.State == DownloadState.Downloading; i++)
                Thread.Sleep(100);
            Assert.Equal(DownloadState.Canceled, download.State);
        }
    }
}
