using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DownloadCommon
{
    public class Logger
    {
        public enum Level
        {
            Debug,
            Info,
            Warning,
            Error
        }

        private static Logger m_instance = new Logger();

        public static Logger GetInstance()
        {
            return m_instance;
        }

        public void Log(Level level, string message)
        {
            Console.Error.WriteLine(level + ": " + message);
        }
    }

    public static class FileSize
    {
        // a number with an optional B, KB, MB, GB or TB unit, to bytes
        public static long ConvertFileSize(string size)
        {
            Match match = Regex.Match(size, @"([\d.]+)\s*([KMGT]?)B?", RegexOptions.IgnoreCase);
            double value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            string unit = match.Groups[2].Value.ToUpperInvariant();
            int power = unit.Length == 0 ? 0 : "KMGT".IndexOf(unit) + 1;
            return (long)(value * Math.Pow(1024, power));
        }
    }
}
