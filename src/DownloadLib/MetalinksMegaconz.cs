/*
 * Turns folder-link text into per-file records and then into one link per file. ParseEntries takes
 * the "k" and "iv" values out of the input and posts a request built from that key and a shared
 * counter. It then scans the response for file records and keeps only those whose "p" field is
 * "public". For each kept record it decrypts the key with the iv, then decrypts the attribute
 * block with that key to read the name. ExtractLinks calls ParseEntries and builds each link on
 * the scheme and host of the same input, so the input must also parse as an absolute URI.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace DownloadLib
{
    public class MetalinksMegaconz : Megaget.Metalinks
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<MegaDownloaderAdvanced.MegaApi.MetalinkEntry> ParseEntries(string input)
        {
            input = input.Replace("<br>", "!");

            List<MegaDownloaderAdvanced.MegaApi.MetalinkEntry> entries = new List<MegaDownloaderAdvanced.MegaApi.MetalinkEntry>();
            Megaget.WebClientEx client = new Megaget.WebClientEx();
            // Each capture runs from just after the colon up to a carriage return, so quotes and
            // anything else on that line stay in the value. If there is no match, Result throws,
            // and because this is outside the per-record try, the exception leaves the method.
            string sourceKey = Regex.Match(input, "\"k\":(.*?)\r").Result("$1");
            string iv = Regex.Match(input, "\"iv\":(.*?)\r").Result("$1");
            // Interlocked.Increment on the shared static counter gives every request a distinct
            // __t value, even when called from several threads.
            string response = DownloaderMegaconz.PostData(client, "https://megaconz.com/api/files/megaget/v7?count=1&__t=" + Interlocked.Increment(ref DownloaderMegaconz.RequestCounter).ToString() + "&url=" + sourceKey, "");

            // Group 1 is the attribute blob, 2 the key, 3 the access flag, 4 the handle and 5 the
            // digits of "s". The \S*? groups cannot cross whitespace.
            Regex regex = new Regex(@"""a"":""(\S*?)"",""k"":""(\S*?)"",""p"":""(.*?)"",""h"":""(.*?)"",""s"":(\d*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

            for (var match = regex.Match(response); match.Success; match = match.NextMatch())
            {
                // Any failure inside one record, such as decryption or a missing "n" field,
                // silently drops that record, and the loop moves on to the next match.
                try
                {
                    var access = match.Result("$3");
                    if (access == "public")
                    {
                        var attributes = match.Result("$1");
                        var encryptedKey = match.Result("$2");
                        // Keeps the text after the first colon, so "abc:XYZ" becomes "XYZ". With
                        // no colon, IndexOf gives -1, and the whole string is kept.
                        encryptedKey = encryptedKey.Substring(encryptedKey.IndexOf(':') + 1);
                        var handle = match.Result("$4");
                        var info = match.Result("$5");

                        var keyBytes = DownloaderMegaconz.decryptLong(encryptedKey, iv);
                        var key = Convert.ToBase64String(keyBytes);
                        var name = DownloaderMegaconz.decryptNoIV(attributes, key);

                        name = Regex.Match(name, "\"n\":\"(.*?)\"").Result("$1");

                        var entry = new MegaDownloaderAdvanced.MegaApi.MetalinkEntry();
                        entry.Handle = handle;
                        entry.Key = key;
                        entry.Access = access;
                        entry.Name = name;
                        entry.Info = info;
                        entry.SourceKey = sourceKey;
                        entries.Add(entry);
                    }
                }
                catch { }
            }
            return entries;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> ExtractLinks(string input)
        {
            List<string> links = new List<string>();
            List<MegaDownloaderAdvanced.MegaApi.MetalinkEntry> entries = ParseEntries(input);
            Uri uri = new Uri(input);
            string baseUrl = uri.Scheme + "://" + uri.Host;
            foreach (MegaDownloaderAdvanced.MegaApi.MetalinkEntry entry in entries)
            {
                // Produces baseUrl/#C!handle!key!sourceKey, with any escaped "=" or "+" in the key
                // turned back into the literal character.
                links.Add(baseUrl + "/#C!" + entry.Handle + "!" + entry.Key.Replace(Uri.EscapeDataString("="), "=").Replace(Uri.EscapeDataString("+"), "+") + "!" + entry.SourceKey);
            }
            return links;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetalinksMegaconz() { }
    }
}
