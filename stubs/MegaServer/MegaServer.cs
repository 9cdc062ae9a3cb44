// Stand-in for the MEGA service (mega.co.nz and its metalink API at megaconz.com), which can't be reached here.
// It holds the files it is given, each with a random handle and 32-byte key, encrypted as MEGA clients decrypt them,
// and is reached as the HTTP proxy that the app's settings point at: plain requests come with their absolute URL,
// https ones by CONNECT and get TLS under a CA that it makes and writes out. Requests for other hosts are passed on.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MegaServer
{
    public class MegaService
    {
        private class StoredFile
        {
            public string Handle;
            public byte[] Key;
            public string Attributes;
            public byte[] Data; // encrypted
        }

        private class Request
        {
            public string Method;
            public string Target;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Body = "";
        }

        private readonly Dictionary<string, StoredFile> m_files = new Dictionary<string, StoredFile>();
        private readonly Dictionary<string, X509Certificate2> m_certificates = new Dictionary<string, X509Certificate2>();
        private readonly TcpListener m_listener;
        private readonly X509Certificate2 m_ca;
        private readonly HttpClient m_forward = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false });
        private readonly byte[] m_masterKey = RandomNumberGenerator.GetBytes(16);
        private readonly string m_folder = Base64Url(RandomNumberGenerator.GetBytes(6));
        private readonly string m_folderKey = Base64Url(RandomNumberGenerator.GetBytes(16));
        private readonly string m_sourceKey = Base64Url(RandomNumberGenerator.GetBytes(16));

        // Makes the CA and writes it, as PEM, to caPath; port 0 takes a free one.
        public MegaService(int port, string caPath)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            CertificateRequest request = new CertificateRequest("CN=MegaServer stand-in CA", ECDsa.Create(ECCurve.NamedCurves.nistP256), HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            m_ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            File.WriteAllText(caPath, m_ca.ExportCertificatePem());
        }

        public int Port
        {
            get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; }
        }

        // The metalink of all the files held: the folder link, the source key and the master key, CRLF after each line.
        public string Metalink
        {
            get { return "https://mega.co.nz/#F!" + m_folder + "!" + m_folderKey + "\r\n\"k\":" + m_sourceKey + "\r\n\"iv\":" + Base64Url(m_masterKey) + "\r\n"; }
        }

        // Holds the file and gives its link.
        public string Add(string name, byte[] data)
        {
            StoredFile file = new StoredFile { Handle = Base64Url(RandomNumberGenerator.GetBytes(6)), Key = RandomNumberGenerator.GetBytes(32) };
            using (Aes aes = Aes.Create())
            {
                aes.Key = AesKey(file.Key);
                byte[] attributes = Encoding.UTF8.GetBytes("{\"n\":\"" + name + "\"}");
                Array.Resize(ref attributes, (attributes.Length + 15) / 16 * 16);
                file.Attributes = Base64Url(aes.EncryptCbc(attributes, new byte[16], PaddingMode.None));
                // AES-CTR: the counter block is bytes 16-23 of the key and a big-endian block counter from 0
                file.Data = new byte[data.Length];
                byte[] counter = new byte[16];
                Array.Copy(file.Key, 16, counter, 0, 8);
                for (int block = 0; block * 16 < data.Length; block++)
                {
                    BinaryPrimitives.WriteInt64BigEndian(counter.AsSpan(8), block);
                    byte[] keyStream = aes.EncryptEcb(counter, PaddingMode.None);
                    for (int i = block * 16; i < data.Length && i < block * 16 + 16; i++)
                        file.Data[i] = (byte)(data[i] ^ keyStream[i - block * 16]);
                }
            }
            lock (m_files)
                m_files[file.Handle] = file;
            return "https://mega.co.nz/#!" + file.Handle + "!" + Base64Url(file.Key);
        }

        public void Start()
        {
            m_listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await m_listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    Request request = await ReadRequest(stream);
                    Uri url;
                    if (request.Method == "CONNECT")
                    {
                        string host = request.Target.Split(':')[0];
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                        SslStream tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(Certificate(host));
                        stream = tls;
                        request = await ReadRequest(stream);
                        url = new Uri("https://" + host + request.Target);
                    }
                    else
                    {
                        url = new Uri(request.Target);
                    }
                    await Answer(stream, url, request);
                    await stream.FlushAsync();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("MegaServer: " + e.Message);
                }
            }
        }

        private static async Task<Request> ReadRequest(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            byte[] one = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one) == 0)
                    throw new IOException("closed before a whole request");
                head.Append((char)one[0]);
            }
            string[] lines = head.ToString().Split("\r\n");
            Request request = new Request { Method = lines[0].Split(' ')[0], Target = lines[0].Split(' ')[1] };
            foreach (string line in lines.Skip(1).Where(l => l.Contains(':')))
                request.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
            if (request.Headers.GetValueOrDefault("Expect") == "100-continue")
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            if (request.Headers.ContainsKey("Content-Length"))
            {
                byte[] body = new byte[int.Parse(request.Headers["Content-Length"])];
                await stream.ReadExactlyAsync(body);
                request.Body = Encoding.UTF8.GetString(body);
            }
            return request;
        }

        private async Task Answer(Stream stream, Uri url, Request request)
        {
            StoredFile file;
            if (url.Host == "mega.co.nz" && url.AbsolutePath == "/d.cgi")
            {
                // [{"a":"g",…,"p"|"n":"<handle>"}]: the file's size, attributes and download URL
                file = Find(Regex.Match(request.Body, "\"[pn]\":\"([\\w-]+)\"").Groups[1].Value);
                string json = file == null ? "[-9]" : "[{\"s\":" + file.Data.Length + ",\"at\":\"" + file.Attributes + "\",\"g\":\"http://mega.co.nz/dl/" + file.Handle + "\"}]";
                await Respond(stream, "200 OK", "application/json", "", Encoding.UTF8.GetBytes(json));
            }
            else if (url.Host == "mega.co.nz" && url.AbsolutePath.StartsWith("/dl/") && (file = Find(url.AbsolutePath.Substring(4))) != null)
            {
                Match range = Regex.Match(request.Headers.GetValueOrDefault("Range", ""), @"bytes=(\d+)-(\d*)");
                if (!range.Success)
                {
                    await Respond(stream, "200 OK", "application/octet-stream", "", file.Data);
                    return;
                }
                int from = int.Parse(range.Groups[1].Value);
                int to = range.Groups[2].Value.Length > 0 ? Math.Min(int.Parse(range.Groups[2].Value), file.Data.Length - 1) : file.Data.Length - 1;
                await Respond(stream, "206 Partial Content", "application/octet-stream", "Content-Range: bytes " + from + "-" + to + "/" + file.Data.Length + "\r\n", file.Data[from..(to + 1)]);
            }
            else if (url.Host == "megaconz.com" && url.AbsolutePath == "/api/files/megaget/v7")
            {
                // the files of the metalink whose source key is asked for, each key encrypted with the master key
                List<string> entries = new List<string>();
                if (Regex.Match(url.Query, "[?&]url=([^&]*)").Groups[1].Value == m_sourceKey)
                {
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = m_masterKey;
                        lock (m_files)
                        {
                            foreach (StoredFile f in m_files.Values)
                                entries.Add("{\"a\":\"" + f.Attributes + "\",\"k\":\"" + f.Handle + ":" + Base64Url(aes.EncryptEcb(f.Key, PaddingMode.None)) + "\",\"p\":\"public\",\"h\":\"" + f.Handle + "\",\"s\":" + f.Data.Length + "}");
                        }
                    }
                }
                await Respond(stream, "200 OK", "application/json", "", Encoding.UTF8.GetBytes("{\"f\":[" + string.Join(",", entries) + "]}"));
            }
            else
            {
                await Forward(stream, url, request);
            }
        }

        // As a proxy does: the request to its host, the answer streamed back.
        private async Task Forward(Stream stream, Uri url, Request request)
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.Method), url);
            foreach (KeyValuePair<string, string> header in request.Headers)
            {
                if (!header.Key.StartsWith("Proxy-") && header.Key != "Host" && header.Key != "Connection")
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            using (HttpResponseMessage response = await m_forward.SendAsync(message, HttpCompletionOption.ResponseHeadersRead))
            {
                StringBuilder head = new StringBuilder("HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase + "\r\n");
                foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                {
                    if (header.Key != "Transfer-Encoding" && header.Key != "Connection")
                        head.Append(header.Key + ": " + string.Join(", ", header.Value) + "\r\n");
                }
                await stream.WriteAsync(Encoding.ASCII.GetBytes(head + "Connection: close\r\n\r\n"));
                await (await response.Content.ReadAsStreamAsync()).CopyToAsync(stream);
            }
        }

        private static async Task Respond(Stream stream, string status, string contentType, string headers, byte[] body)
        {
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\n" + headers + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
            await stream.WriteAsync(body);
        }

        private StoredFile Find(string handle)
        {
            lock (m_files)
                return m_files.GetValueOrDefault(handle);
        }

        // A certificate for the host, issued by the CA.
        private X509Certificate2 Certificate(string host)
        {
            lock (m_certificates)
            {
                if (!m_certificates.TryGetValue(host, out X509Certificate2 certificate))
                {
                    ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                    CertificateRequest request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                    SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                    names.AddDnsName(host);
                    request.CertificateExtensions.Add(names.Build());
                    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                    certificate = request.Create(m_ca, m_ca.NotBefore, m_ca.NotAfter, RandomNumberGenerator.GetBytes(8)).CopyWithPrivateKey(key);
                    m_certificates[host] = certificate;
                }
                return certificate;
            }
        }

        private static byte[] AesKey(byte[] key)
        {
            byte[] aesKey = new byte[16];
            for (int i = 0; i < 16; i++)
                aesKey[i] = (byte)(key[i] ^ key[i + 16]);
            return aesKey;
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        // MegaServer [--port N] FILE…: holds the files, prints their links, writes megaserver-ca.pem and
        // megaserver.metalink into the current folder and serves as the proxy on 127.0.0.1 (port 8080 unless given).
        public static void Main(string[] args)
        {
            List<string> paths = args.ToList();
            int port = 8080;
            if (paths.Count > 1 && paths[0] == "--port")
            {
                port = int.Parse(paths[1]);
                paths.RemoveRange(0, 2);
            }
            MegaService service = new MegaService(port, Path.GetFullPath("megaserver-ca.pem"));
            foreach (string path in paths)
                Console.WriteLine(service.Add(Path.GetFileName(path), File.ReadAllBytes(path)));
            File.WriteAllText("megaserver.metalink", service.Metalink);
            service.Start();
            Console.WriteLine("MEGA stand-in: proxy on 127.0.0.1:" + service.Port + ", CA in megaserver-ca.pem, metalink in megaserver.metalink");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
