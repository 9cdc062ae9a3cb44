using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Android.Gms.Ads;
using MegaDownloaderAdvanced.Ads;
using MegaDownloaderAdvanced.Config;
using MegaDownloaderAdvanced.MegaApi;
using MegaDownloaderAdvanced.Protection;
using MegaDownloaderAdvanced.Runtime;
using Megaget;
using Xunit;

namespace MegaDownloaderAdvanced.Tests
{
    public class PartsTests
    {
        /// <summary>
        /// There are 43 offsets, each giving one settings key through StringDecryptor.GetString. A
        /// new key needs its offset here and the count below raised.
        /// </summary>
        private static readonly int[] KeyOffsets = { 5450, 5470, 5514, 130, 5560, 5580, 5616, 5658, 5390, 5426, 5714, 5746, 5788, 5820, 5838, 5860, 5892, 5930, 5960, 5996, 6026, 6056, 6094, 6124, 5276, 5296, 5324, 5346, 5368, 6150, 6178, 6214, 6252, 6270, 4956, 226, 6314, 6350, 6400, 6418, 6458, 6494, 6530 };

        private class CountingSites : UnrestrictSites
        {
            public int Loads;

            public override void LoadUnrestrictors()
            {
                Loads++;
                base.LoadUnrestrictors();
            }
        }

        /// <summary>
        /// Only these members are overridden, so the calls in the next test reach the base class's
        /// own methods.
        /// </summary>
        private class PlainSites : IDownloadSites
        {
            public override event LinkEvent OnLinkDetected { add { } remove { } }
            public override event LinkEvent OnLinkVerified { add { } remove { } }
            public override void CheckLinks(string link, bool verify) { }
            public override bool PredetectLinks(string link) { return false; }
            public override Downloader GetDownloaderFor(LinkInfo info, bool secure) { return null; }
            public override List<string> DecodeContainer(string name, ref string error) { return null; }
            public override System.Xml.XmlDocument LoadSites() { return null; }
        }

        [Fact]
        public void SiteWithoutItsOwnSearchMethodsAnswersNothing()
        {
            PlainSites sites = new PlainSites();

            // Cancelling with no search running must not throw.
            sites.CancelSearch();

            Assert.Null(sites.SyncCheckLinks("http://example.com/file.bin"));
            Assert.Null(sites.GetDownloaderStatic("http://example.com/file.bin"));
        }

        [Fact]
        public void EveryKeyHasItsDefault()
        {
            // a handler of its own, as at the program's start: the other tests change the settings of the shared one
            SettingsStore store = ((SettingsHandler)Activator.CreateInstance(typeof(SettingsHandler), true)).Store;
            List<string> keys = new List<string>();
            foreach (int offset in KeyOffsets)
                keys.Add(StringDecryptor.GetString(offset));

            Assert.Equal(43, new HashSet<string>(keys).Count);
            Assert.All(keys, key => Assert.NotNull(store.GetValue(key)));
            // The default folder is Download under EXTERNAL_STORAGE, or under HOME when that is
            // unset.
            string storage = Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? Environment.GetEnvironmentVariable("HOME");
            Assert.Equal(Path.Combine(storage, "Download"), store.GetValue("DownloadFolder"));
        }

        [Fact]
        public void ProxySettingsSetTheProxyOfEveryRequest()
        {
            Served.UseProxy();
            Assert.Equal(new Uri("http://127.0.0.1:" + Served.Mega.Port + "/"), WebRequest.DefaultWebProxy.GetProxy(new Uri("http://mega.co.nz/")));

            // Turning the proxy off must clear WebRequest.DefaultWebProxy at once.
            SettingsHandler.Instance().Store.SetValue("UseProxy", false);

            Assert.Null(WebRequest.DefaultWebProxy);
            Served.UseProxy();
        }

        [Fact]
        public void UnrestrictorSettingIsAnnouncedAndEveryChangeReloads()
        {
            SettingsHandler settings = SettingsHandler.Instance();
            CountingSites sites = new CountingSites();
            IUnrestrictSites previous = AppState.Instance().UnrestrictManager;
            AppState.Instance().UnrestrictManager = sites;
            List<string> announced = new List<string>();
            SettingsStore.PropertyChangedHandler onChanged = (sender, args) => announced.Add(args.Key + "=" + args.NewValue);
            settings.UnrestrictSettingChanged += onChanged;

            settings.Store.SetValue("UseUnrestrictors", true);
            settings.Store.SetValue("Language", "fr");

            // The manager is restored before the asserts, so a failed assert does not leave
            // CountingSites installed.
            settings.UnrestrictSettingChanged -= onChanged;
            AppState.Instance().UnrestrictManager = previous;
            // The Language change must not be announced; the bool arrives as "True". Loads of 2
            // means each change reloaded.
            Assert.Equal(new[] { "UseUnrestrictors=True" }, announced);
            Assert.Equal(2, sites.Loads);
        }

        [Fact]
        public void AdListenerShowsTheInterstitialOnceLoaded()
        {
            InterstitialAd ad = new InterstitialAd();
            ad.AdListener = new InterstitialAdListener(ad);

            ad.LoadAd();

            Assert.True(ad.IsShown);
        }

        [Fact]
        public void AesCtrCipherRunsItsCounterOnAcrossPieces()
        {
            byte[] key = new byte[16], nonce = new byte[16], data = new byte[100];
            new Random(1).NextBytes(key);
            new Random(2).NextBytes(data);
            Array.Copy(key, nonce, 8);

            byte[] whole = new AesCtrCipher(key, nonce).Transform(data);
            AesCtrCipher cipher = new AesCtrCipher(key, nonce);
            List<byte> pieces = new List<byte>();
            // The cuts at 32 and 80 fall on 16-byte block boundaries, giving pieces of 32, 48 and
            // 20 bytes. Matching the whole shows the counter carries on across calls.
            pieces.AddRange(cipher.Transform(data[..32]));
            pieces.AddRange(cipher.Transform(data[32..80]));
            pieces.AddRange(cipher.Transform(data[80..]));

            Assert.Equal(whole, pieces.ToArray());
            // CTR undoes itself: the same key and nonce applied again restore the data.
            Assert.Equal(data, new AesCtrCipher(key, nonce).Transform(whole));
        }
    }
}
