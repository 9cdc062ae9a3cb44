using System.Text.RegularExpressions;
using DownloadCommon;
using Megaget;

namespace DownloadHelpers
{
    public static class DownloaderHelper
    {
        // group 1 of the first match, or ""
        public static string MatchFirst(string input, string pattern)
        {
            Match match = Regex.Match(input, pattern);
            return match.Success ? match.Groups[1].Value : "";
        }

        public static void SetStatus(string status, Downloader downloader)
        {
            downloader.Status = status;
        }

        public static void SetProgress(int progress, Downloader downloader)
        {
            downloader.Progress = progress;
        }

        public static void SetError(string error, Downloader downloader)
        {
            downloader.Error = error;
        }

        // Logs the client's last response, at that level, when it was not a success.
        public static void ReportFailure(WebClientEx wc, int level)
        {
            if (wc.m_responseCode < 200 || wc.m_responseCode > 299)
                Logger.GetInstance().Log((Logger.Level)level, "Request failed: HTTP " + wc.m_responseCode);
        }
    }
}
