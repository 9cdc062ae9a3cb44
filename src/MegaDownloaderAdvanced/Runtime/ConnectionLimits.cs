using System;
using System.Net;
using MegaDownloaderAdvanced.Config;
using MegaDownloaderAdvanced.Protection;
using Megaget;

namespace MegaDownloaderAdvanced.Runtime
{
    internal static class ConnectionLimits
    {
        // The proxy settings, as the default proxy of every web request; none when UseProxy is off or no address is set.
        internal static void Apply()
        {
            SettingsStore store = SettingsHandler.Instance().Store;
            string address = Convert.ToString(store.GetValue(StringDecryptor.GetString(5296)));
            if (!Convert.ToBoolean(store.GetValue(StringDecryptor.GetString(5276))) || address.Length == 0)
            {
                WebRequest.DefaultWebProxy = null;
                return;
            }
            WebProxy proxy = new WebProxy(address, Convert.ToInt32(store.GetValue(StringDecryptor.GetString(5324))));
            string user = Convert.ToString(store.GetValue(StringDecryptor.GetString(5346)));
            if (user.Length > 0)
                proxy.Credentials = new NetworkCredential(user, Convert.ToString(store.GetValue(StringDecryptor.GetString(5368))));
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
