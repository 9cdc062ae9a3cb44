using System.IO;
using Xunit;

namespace MegaDownloaderAdvanced.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartDownloadsAMegaLinkAndAPlainLink()
        {
            string folder = Served.NewFolder();

            int exit = Program.Main(new[] { "UseProxy=true", "ProxyAddress=127.0.0.1", "ProxyPort=" + Served.Mega.Port, "DownloadFolder=" + folder, Served.SmallLink, Served.Web + "file.bin" });

            Assert.Equal(0, exit);
            Assert.Equal(Served.Small, File.ReadAllBytes(Path.Combine(folder, "small.txt")));
            Assert.Equal(Served.Big, File.ReadAllBytes(Path.Combine(folder, "file.bin")));
        }
    }
}
