/*
 * Downloads files from MEGA public links and decrypts them in place once the transfer completes.
 * Regular expressions split a link into a handle and a base64url key. The handle is posted to the
 * d.cgi API through PostData, which retries some error codes, and the reply's "g" field gives the
 * raw address of the encrypted content. m_go stores the key in m_key for m_OnDownloadFinished,
 * which the completion handler runs only after a successful, uncancelled download. CheckLinkFast
 * and CheckFolderLink get the name and size without downloading; for non-folder links the name
 * comes from attributes decrypted with the folded link key.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Net;
using System.ComponentModel;

using Megaget;
using DownloadCommon;
using DownloadHelpers;
using MegaDownloaderAdvanced.MegaApi;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using System.Threading;


namespace DownloadLib
{
    /// <summary>
    /// Built from one LinkInfo. The instance path runs through m_go and then the completion
    /// handler, while the static methods check links and decrypt key material without an instance.
    /// </summary>
    public class DownloaderMegaconz : Downloader
    {
        /// <summary>
        /// Incremented with Interlocked.Increment before each API call and appended after '?', so
        /// concurrent downloaders never build the same request URL. Being static, it is shared by
        /// every instance.
        /// </summary>
        public static long RequestCounter = 0;

        /// <summary>
        /// Base64url key set by m_go and decoded by m_OnDownloadFinished, so m_go must set it
        /// before the download completes. For folder links it is the matching entry's Key rather
        /// than text from the link.
        /// </summary>
        private string m_key;

        /// <summary>
        /// Raised by CheckLinks once per link, after that link's LinkInfo has been stored, with the
        /// link string and its result.
        /// </summary>
        public static event LinkEvent OnLinkVerified;

        public DownloaderMegaconz(LinkInfo linkInfo, bool enabled)
            : base(linkInfo, enabled)
        {
        }
        
        public override string GetTOSLink()
        {
            return "https://mega.co.nz/#terms";
        }

        private static string GetLinkHandle(string url)
        {
            // Captures exactly eight handle characters between '#!' and the next '!'; for example
            // '#!Ab12Cd34!xyz' gives 'Ab12Cd34'. Callers detect a failed match by testing Length.
            return DownloaderHelper.MatchFirst(url, @"#!([a-zA-Z0-9_-]{8})!");
        }

        private static string GetLinkKey(string url)
        {
            // Captures the key segment after the eight-character handle; the character class stops
            // at the first character outside base64url, such as another '!'.
            return DownloaderHelper.MatchFirst(url, @"#![a-zA-Z0-9_-]{8}!([a-zA-Z0-9_-]+)");
        }

        private static string GetFilesLinkHandle(string url)
        {
            // Handle of the 'files/#!' form, which, unlike the '#!' form, allows a handle of any
            // length.
            return DownloaderHelper.MatchFirst(url, @"files/#!([a-zA-Z0-9_-]+)!");
        }

        private static string GetFilesLinkKey(string url)
        {
            return DownloaderHelper.MatchFirst(url, @"files/#![a-zA-Z0-9_-]+!([a-zA-Z0-9_-]+)");
        }

        /// <summary>
        /// Posts data and treats a bracketed integer in the reply, such as '[-3]', as an API error
        /// code. Codes -3, -18 and -6 are retried, and any other code is returned as its digits, so
        /// '[-9]' gives '-9'. A reply with no such match is returned unchanged. One counter covers
        /// both HTTP 500 retries and error-code retries.
        /// </summary>
        internal static string PostData(WebClientEx wc, string url, string data)
        {
            try
            {
                int internalServerErrorRetry = 0;
                string r;
                int iError;

                for (; ; )
                {
                    if (internalServerErrorRetry > 0)
                    {
                        // Pauses only before a retry, never before the first attempt.
                        Thread.Sleep((2 ^ internalServerErrorRetry) * 100);
                    }

                    r = "";

                    try
                    {
                        r = wc.UploadStringEx(url, data);
                    }
                    catch (WebException e)
                    {
                        // Only HTTP 500 is retried, and only while the shared counter is under 20.
                        // Other WebExceptions, and the twentieth 500, fall through with r still
                        // empty; the regex below cannot match an empty string, so an empty string
                        // is returned.
                        if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.InternalServerError)
                        {
                            internalServerErrorRetry++;
                            if (internalServerErrorRetry < 20)
                                continue;
                        }
                    }

                    var m = Regex.Match(r, @"\[([-]?\d+)\]", RegexOptions.Singleline);

                    if (m == null || !m.Success)
                    {
                        return r;
                    }

                    // The captured group holds the digits with an optional minus sign.
                    iError = int.Parse(m.Result("$1"));
                        
                    if (iError != -3 && iError != -18 && iError != -6)
                    {
                        break;
                    }

                    internalServerErrorRetry++;
                    // After ten counted retries the last raw reply is returned instead of the code
                    // alone, so callers get the bracketed text.
                    if (internalServerErrorRetry >= 10)
                    {
                        return r;
                    }
                }

                return iError.ToString();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves the link to a direct address and starts the transfer. An exception from link
        /// parsing, the API call or the transfer start sends the item to m_Retry.
        /// </summary>
        protected override void m_go(object url)
        {
            try
            {
                LinkInfo li;
                // Name and size are fetched first only when no file name is known yet, because the
                // target path below is built from m_fileName.
                if (m_fileName.Length == 0)
                {
                    li = CheckLinkFast(m_url);
                    FileName = li.filename;
                    DownloadLength = li.Size;
                    m_UpdateListItem();
                }

                // These parameters stay on the instance's client, so they accompany both the API
                // post and the later download request.
                this.m_wc.QueryString.Add("proto", "1");
                this.m_wc.QueryString.Add("link", "true");
                this.m_wc.QueryString.Add("site", "mega.co.nz");
                this.m_wc.QueryString.Add("js", "js/download.js");
                this.m_wc.QueryString.Add("js_url", "js/");
                this.m_wc.QueryString.Add("js_base", "js/");

                string response = "";

                // A folder link has the shape '#F!<a>!<b>!<c>', and the third segment is the
                // file's node handle. When this does not match, the public and files/ forms are
                // tried instead.
                string folderHandle = DownloaderHelper.MatchFirst(m_url, @"#F![a-zA-Z0-9_-]+![a-zA-Z0-9_-]+!([a-zA-Z0-9_-]+)");
                if (folderHandle.Length > 0)
                {
                    // The node's key comes from the folder listing, not from the link, and the API
                    // call sends the node handle as 'n'.
                    var liks = MetalinksMegaconz.ParseEntries(m_url);

                    foreach (MetalinkEntry li2 in liks)
                    {
                        if (li2.Handle == folderHandle)
                        {
                            m_key = li2.Key;
                            response = PostData(this.m_wc, "http://mega.co.nz/d.cgi?" + Interlocked.Increment(ref RequestCounter).ToString(), "[{\"a\":\"g\",\"g\":1,\"ssl\":0,\"n\":\"" + folderHandle + "\"}]");
                            break;
                        }
                    }
                }
                else
                {
                    var hash = GetLinkHandle(m_url);

                    if (hash.Length > 0)
                    {
                        // Public links send the handle as 'p'; the files/ form below sends it as
                        // 'n'.
                        m_key = GetLinkKey(m_url);

                        if (hash.Length == 0 || m_key.Length == 0)
                            throw new Exception("Wrong link");

                        response = PostData(this.m_wc, "http://mega.co.nz/d.cgi?" + Interlocked.Increment(ref RequestCounter).ToString(), "[{\"a\":\"g\",\"g\":1,\"ssl\":0,\"p\":\"" + hash + "\"}]");
                    }
                    else
                    {
                        hash = GetFilesLinkHandle(m_url);
                        m_key = GetFilesLinkKey(m_url);
                        string tm = DownloaderHelper.MatchFirst(m_url, "files/#!");

                        if (hash.Length == 0 || m_key.Length == 0)
                            throw new Exception("Wrong link");

                        response = PostData(this.m_wc, "http://mega.co.nz/d.cgi?" + Interlocked.Increment(ref RequestCounter).ToString() + "&" + tm, "[{\"a\":\"g\",\"g\":1,\"ssl\":0,\"n\":\"" + hash + "\"}]");
                    }
                }

                // The reply's 'g' field holds the raw address of the encrypted content; the
                // non-greedy match stops at the first closing quote.
                string downloadUrl = DownloaderHelper.MatchFirst(response, @"""g"":""(.+?)""");

                m_method = DownloadMethod.Local;

                // The base completion handler is detached and the local one attached. Decryption
                // therefore runs first, and the base handler then runs from inside
                // m_wc_LocalDownloadFileCompleted.
                this.m_wc.DownloadFileCompleted -= new AsyncCompletedEventHandler(m_wc_DownloadFileCompleted);
                this.m_wc.DownloadFileCompleted += new AsyncCompletedEventHandler(m_wc_LocalDownloadFileCompleted);

                // The target path is m_dataLocation combined with m_fileName, the same path
                // m_OnDownloadFinished later opens.
                this.m_wc.DownloadFileAsyncEx(new Uri(downloadUrl), 0L, Path.Combine(m_dataLocation, m_fileName));
                // When the Content-Type header contains 'Werkzeug', this attempt is dropped and
                // handed to m_Retry.
                if (this.m_wc.GetResponseHeaders()[HttpResponseHeader.ContentType].Contains("Werkzeug"))
                {
                    response = this.m_wc.GetLocation();
                    m_Retry();
                    return;
                }
                DownloaderHelper.ReportFailure(this.m_wc, 3);
            }
            catch
            {
                m_Retry();
            }
        }

        /// <summary>
        /// Decrypts only after a successful, uncancelled download. In every case the base handler
        /// runs afterwards, so on success the file is already plaintext when it runs.
        /// </summary>
        protected void m_wc_LocalDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                m_wc_DownloadFileCompleted(sender, e);
                return;
            }

            m_OnDownloadFinished();
            m_wc_DownloadFileCompleted(sender, e);
        }

        [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
        protected void m_OnDownloadFinished()
        {
            try
            {
                DownloaderHelper.SetStatus("Decrypting", this);

                try
                {
                    // Priority is lowered for the decryption work; any failure to change it is
                    // ignored.
                    Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                }
                catch
                {
                }

                var p = Path.Combine(m_dataLocation, m_fileName);

                // A 43-character key gains one '=' in base64UrlDecode, giving 32 bytes, which
                // become eight ints in machine byte order. The AES key is ints 0–3 XORed with ints
                // 4–7, and ints 4 and 5 become the first eight bytes of the counter block.
                var tmp = BytesToIntArray(base64UrlDecode(m_key));

                int[] key2 = {
                                tmp[0] ^ tmp[4],
                                tmp[1] ^ tmp[5],
                                tmp[2] ^ tmp[6],
                                tmp[3] ^ tmp[7],
                                tmp[4],
                                tmp[5]
                            };

                var aesKey = IntArrayToBytes(new int[]
                {
                    key2[0],
                    key2[1],
                    key2[2],
                    key2[3]
                });

                // Ints 2 and 3 stay zero, so the 16-byte initial counter is the link's eight nonce
                // bytes followed by eight zero bytes.
                var i = new int[4];
                i[0] = key2[4];
                i[1] = key2[5];

                var iv = IntArrayToBytes(i);

                int prevpercentageProgress = -1;

                // Opened read-write and unshared because each chunk is decrypted in place and
                // written back over its own bytes.
                FileStream fs = new FileStream(p, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                try
                {
                    AesCtrCipher aes = new AesCtrCipher(aesKey, iv);

                    int c;
                    // Chunks are 128 KiB. pos2 and pos3 record where each chunk starts and ends,
                    // so the write-back lands on the same bytes and reading resumes after them.
                    var buf = new byte[1024 * 128];
                    do
                    {
                        var pos2 = fs.Position;
                        c = fs.Read(buf, 0, buf.Length);
                        var pos3 = fs.Position;

                        if (c > 0)
                        {
                            // A short read, normally the last one, shrinks buf to the bytes
                            // actually read, so Transform does not process leftover bytes from the
                            // previous chunk. The smaller buffer is kept for any later reads.
                            if (c < buf.Length)
                            {
                                var temp = new byte[c];
                                Buffer.BlockCopy(buf, 0, temp, 0, c);
                                buf = temp;
                            }

                            // All chunks pass through this one cipher instance in file order.
                            var outBuf = aes.Transform(buf);
                            fs.Seek(pos2, SeekOrigin.Begin);
                            fs.Write(outBuf, 0, outBuf.Length);
                            fs.Seek(pos3, SeekOrigin.Begin);

                            // Percent processed so far: after the first 128 KiB of a 1 MiB file,
                            // 131072*100/1048576 = 12. Updates fire only when this integer
                            // changes. For an empty file Read returns 0 at once, so this division
                            // is never reached with a zero length.
                            var percentageProgress = (int)((pos3 * 100) / fs.Length);

                            if (percentageProgress != prevpercentageProgress)
                            {
                                DownloaderHelper.SetProgress(percentageProgress, this);
                                prevpercentageProgress = percentageProgress;

                                m_UpdateListItem();
                            }
                        }
                    } while (c > 0);

                    // Close runs before the finally's Dispose, and disposing a closed FileStream
                    // has no further effect.
                    fs.Close();
                }
                finally
                {
                    if (fs != null)
                        fs.Dispose();
                }

                DownloaderHelper.SetStatus("", this);

                try
                {
                    Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
                }
                catch
                {
                }
            }
            catch (Exception e)
            {
                // Any decryption failure is logged with the file name and the item is marked as an
                // error; no retry follows.
                Logger.GetInstance().Log(Logger.Level.Error, "Decryption failed: " + m_fileName + " <=> " + e.ToString());
                DownloaderHelper.SetError("Error", this);
            }
        }

        /// <summary>
        /// Looks up one file of a folder link in the folder listing. It returns the file as Online
        /// with its name and size, or as Offline when no entry has the link's node handle.
        /// </summary>
        private static LinkInfo CheckFolderLink(string url)
        {
            LinkInfo li = new LinkInfo();
            li.Hoster = "MEGA";
            li.Status = FileStatus.Offline;
            li.Link = url;

            string handle = DownloaderHelper.MatchFirst(url, @"#F![a-zA-Z0-9_-]+![a-zA-Z0-9_-]+!([a-zA-Z0-9_-]+)");

            List<MetalinkEntry> files;
            // Makes up to four attempts, waiting 300, 600 and 900 ms between them. An exception
            // from the fourth attempt propagates to the caller.
            try
            {
                files = MetalinksMegaconz.ParseEntries(url);
            }
            catch
            {
                try
                {
                    Thread.Sleep(300);
                    files = MetalinksMegaconz.ParseEntries(url);
                }
                catch
                {
                    try
                    {
                        Thread.Sleep(600);
                        files = MetalinksMegaconz.ParseEntries(url);
                    }
                    catch
                    {
                        Thread.Sleep(900);
                        files = MetalinksMegaconz.ParseEntries(url);
                    }
                }
            }

            foreach (MetalinkEntry file in files)
            {
                if (file.Handle == handle)
                {
                    li.filename = file.Name;
                    // The entry's Info holds the size as a decimal string; ulong.Parse throws if
                    // it is anything else.
                    li.Size = ulong.Parse(file.Info);
                    li.Status = FileStatus.Online;
                    li.Link = url;
                    li.Hoster = "MEGA";
                    return li;
                }
            }

            return li;
        }

        /// <summary>
        /// Gets the name, size and status of a link without downloading it. Folder links go to
        /// CheckFolderLink; other links query the API and decrypt the attribute block with the link
        /// key.
        /// </summary>
        private static LinkInfo CheckLinkFast(string url)
        {
            // mega.nz links are rewritten to mega.co.nz so one set of patterns handles both.
            url = url.Replace("mega.nz/", "mega.co.nz/");

            string folderHandle = DownloaderHelper.MatchFirst(url, @"#F![a-zA-Z0-9_-]+![a-zA-Z0-9_-]+!([a-zA-Z0-9_-]+)");
            if (folderHandle.Length > 0)
            {
                return CheckFolderLink(url);
            }

            var wc = new WebClientEx();
            wc.QueryString.Add("proto", "2");
            wc.QueryString.Add("link", "true");
            wc.QueryString.Add("site", "mega.co.nz");
            wc.QueryString.Add("js", "js/check.js");
            wc.QueryString.Add("js_url", "js/");
            wc.QueryString.Add("js_base", "js/");

            string response;
            string key;
            var hash = GetLinkHandle(url);

            if (hash.Length > 0)
            {
                key = GetLinkKey(url);

                if (hash.Length == 0 || key.Length == 0)
                    throw new Exception("Wrong link");

                response = PostData(wc, "http://mega.co.nz/d.cgi?" + Interlocked.Increment(ref RequestCounter).ToString(), "[{\"a\":\"g\",\"g\":1,\"ssl\":0,\"p\":\"" + hash + "\"}]");
            }
            else
            {
                hash = GetFilesLinkHandle(url);
                key = GetFilesLinkKey(url);
                string tm = DownloaderHelper.MatchFirst(url, "files/#!");

                if (hash.Length == 0 || key.Length == 0)
                    throw new Exception("Wrong link");

                response = PostData(wc, "http://mega.co.nz/d.cgi?" + Interlocked.Increment(ref RequestCounter).ToString() + "&" + tm, "[{\"a\":\"g\",\"g\":1,\"ssl\":0,\"n\":\"" + hash + "\"}]");
            }

            LinkInfo li = new LinkInfo();
            // 's' is the size and 'at' is the base64url attribute block, which decrypts to JSON
            // whose 'n' field is the file name.
            string size = DownloaderHelper.MatchFirst(response, @"""s"":([\d]+)");
            string attributes = DownloaderHelper.MatchFirst(response, @"""at"":""(.+?)""");
            string decrypted = DecryptAttributes(attributes, key);
            string name = DownloaderHelper.MatchFirst(decrypted, @"""n"":""(.+?)""");

            // An empty name means the attributes yielded nothing usable, so the link is reported
            // Offline instead of raising an error.
            if (name.Length == 0)
            {
                li.Hoster = "MEGA";
                li.Status = FileStatus.Offline;
                li.Link = url;
                return li;
            }

            li.filename = name.Trim();
            // Commas become dots before FileSize.ConvertFileSize reads the digits.
            li.Size = (ulong)FileSize.ConvertFileSize(size.Replace(",", "."));
            li.Status = FileStatus.Online;
            li.Link = url;
            li.Hoster = "MEGA";
            return li;
        }

        /// <summary>
        /// Decrypts a base64url attribute block with AES, using the folded link key, an all-zero IV
        /// and no padding. The plaintext must begin with '{' or an exception is thrown. A null from
        /// decryptAESToString, which signals a failed decryption, is returned as is.
        /// </summary>
        private static string DecryptAttributes(string enc3, string key)
        {
            var tmp = BytesToIntArray(base64UrlDecode(key));

            int[] k =
            {
                    tmp[0] ^ tmp[4],
                    tmp[1] ^ tmp[5],
                    tmp[2] ^ tmp[6],
                    tmp[3] ^ tmp[7],
            };

            var key2 = IntArrayToBytes(k);

            var iv = new byte[16];

            var r = base64UrlDecode(enc3);
            var resp = decryptAESToString(r, key2, iv);

            if (resp == null || resp.StartsWith("{"))
            {
                return resp;
            }

            throw new Exception("");
        }

        private static byte[] base64UrlDecode(string s)
        {
            // Restores '=' padding, where (2 - len*3) & 3 is an index into '=='. For 43 characters
            // (2-129)&3 = 1, which appends one '=' and gives 44 characters and 32 bytes. For 22
            // characters the index is 0, which appends '==' and gives 16 bytes. A length of 1 mod
            // 4 gives index 3, and Substring throws.
            s += "==".Substring((2 - s.Length * 3) & 3);
            // Maps the base64url characters '-' and '_' back to '+' and '/', and drops commas.
            s = s.Replace("-", "+").Replace("_", "/").Replace(",", "");
            return System.Convert.FromBase64String(s);
        }

        private static byte[] IntArrayToBytes(int[] n) 
        {
            // Copies raw bytes, four per int, so each int is laid out in the machine's byte order.
            byte[] buf = new byte[n.Length*4];
            System.Buffer.BlockCopy(n, 0, buf, 0, buf.Length);
            return buf;
        }

        private static int[] BytesToIntArray(byte[] n)
        {
            // Integer division drops any one to three trailing bytes that do not fill a whole int.
            int[] buf = new int[n.Length/4];
            System.Buffer.BlockCopy(n, 0, buf, 0, buf.Length*4);
            return buf;
        }

        /// <summary>
        /// Decrypts the first 32 bytes of a base64url string, using the first four key ints,
        /// unfolded, as the AES key. Each 16-byte half goes through decryptAES separately with a
        /// zero IV, so neither block is chained to the other. Bytes past 32 are ignored, and fewer
        /// than 32 make BlockCopy throw.
        /// </summary>
        public static byte[] decryptLong(string part1Str2, string keytxt)
        {
            var tmp = BytesToIntArray(base64UrlDecode(keytxt));

            var key = new int[]
            {
                    tmp[0],
                    tmp[1],
                    tmp[2],
                    tmp[3]
            };

            var aesKey = IntArrayToBytes(key);

            var iv = new byte[16];

            var actdata = base64UrlDecode(part1Str2);

            var part1 = new byte[16];
            System.Buffer.BlockCopy(actdata, 0, part1, 0, 16);
            var fPart1 = decryptAES(part1, aesKey, iv);

            var part2 = new byte[16];
            System.Buffer.BlockCopy(actdata, 16, part2, 0, 16);
            var fPart2 = decryptAES(part2, aesKey, iv);

            var ret = new byte[part1.Length + part2.Length];
            System.Buffer.BlockCopy(fPart1, 0, ret, 0, fPart1.Length);
            System.Buffer.BlockCopy(fPart2, 0, ret, fPart1.Length, fPart2.Length);

            return ret;
        }

        /// <summary>
        /// Same steps as DecryptAttributes, exposed publicly: a folded key, a zero IV and a '{'
        /// check on the plaintext.
        /// </summary>
        public static string decryptNoIV(string enc3, string key)
        {
            var tmp = BytesToIntArray(base64UrlDecode(key));

            int[] k =
            {
                    tmp[0] ^ tmp[4],
                    tmp[1] ^ tmp[5],
                    tmp[2] ^ tmp[6],
                    tmp[3] ^ tmp[7],
            };

            var key2 = IntArrayToBytes(k);

            var iv = new byte[16];

            var r = base64UrlDecode(enc3);
            var resp = decryptAESToString(r, key2, iv);

            if (resp == null || resp.StartsWith("{"))
            {
                return resp;
            }

            throw new Exception("");
        }

        /// <summary>
        /// RijndaelManaged defaults to CBC with 16-byte blocks, so with PaddingMode.None the input
        /// length must be a multiple of 16 or TransformFinalBlock throws. A single block decrypted
        /// with a zero IV comes out the same as under ECB.
        /// </summary>
        public static byte[] decryptAES(byte[] InBuf, byte[] key, byte[] iv)
        {
            RijndaelManaged algo = new RijndaelManaged();
            algo.Key = key;
            algo.IV = iv;
            algo.Padding = PaddingMode.None;
            algo.CreateDecryptor(algo.Key, algo.IV);
            using (var a = algo.CreateDecryptor())
            {
                var d = a.TransformFinalBlock(InBuf, 0, InBuf.Length);
                return d;
            }
        }

        /// <summary>
        /// Decrypts to text read through StreamReader's default UTF-8 decoding. Empty arguments
        /// throw ArgumentNullException, but any error during decryption or reading is swallowed and
        /// null is returned. Because no padding is removed, zero fill at the end of the plaintext
        /// stays in the string as NUL characters.
        /// </summary>
        private static String decryptAESToString(byte[] cipherText, byte[] key, byte[] IV)
        {
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }

            if (key == null || key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("Key");

            // Declare the streams used 
            // to decrypt to an in memory 
            // array of bytes.
            MemoryStream msDecrypt = null;
            CryptoStream csDecrypt = null;
            StreamReader srDecrypt = null;

            // Declare the RijndaelManaged object 
            // used to decrypt the data.
            RijndaelManaged aesAlg = null;

            // Declare the string used to hold 
            // the decrypted text.
            string plaintext = null;

            try
            {
                try
                {
                    // Create a RijndaelManaged object 
                    // with the specified key and IV.
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = key;
                    aesAlg.IV = IV;
                    aesAlg.Padding = PaddingMode.None;
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for decryption.
                    msDecrypt = new MemoryStream(cipherText);

                    csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

                    srDecrypt = new StreamReader(csDecrypt);

                    // Read the decrypted bytes from the decrypting stream
                    // and place them in a string.
                    plaintext = srDecrypt.ReadToEnd();
                }
                catch
                {
                }
            }
            finally
            {
                // Close the streams.
                if (srDecrypt != null)
                    srDecrypt.Close();
                if (csDecrypt != null)
                    csDecrypt.Close();
                if (msDecrypt != null)
                    msDecrypt.Close();

                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }

        /// <summary>
        /// Replaces each value in the dictionary with a fresh LinkInfo. The keys are copied to a
        /// list first because assigning links[e] while enumerating links.Keys would invalidate the
        /// enumerator. Any exception, including a failed attribute check, yields an Offline entry,
        /// so every key has a value before OnLinkVerified fires for it.
        /// </summary>
        public static void CheckLinks(Dictionary<string, Megaget.LinkInfo> links)
        {
            foreach (string e in new List<string>(links.Keys))
            {
                try
                {
                    Megaget.LinkInfo i = CheckLinkFast(e);
                    links[e] = i;
                }
                catch
                {
                    Megaget.LinkInfo li = new Megaget.LinkInfo();
                    li.Hoster = "MEGA";
                    li.Status = FileStatus.Offline;
                    li.Link = e;

                    links[e] = li;
                }

                if (OnLinkVerified != null)
                {
                    OnLinkVerified(e, links[e]);
                }
            }
        }

        public override int GetMaxDownloads()
        {
            return 10;
        }

        /// <summary>
        /// Fixed answers: the host is reported available, and RequiresLogin reports that no account
        /// login is needed.
        /// </summary>
        internal static bool IsAvailable()
        {
            return true;
        }

        internal static bool RequiresLogin()
        {
            return false;
        }
    }
}
