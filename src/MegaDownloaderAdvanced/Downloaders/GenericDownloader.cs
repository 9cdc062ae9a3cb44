/*
 * Handles links with no host-specific logic: the worker entry point hands straight to the
 * inherited plain download, and the static queries report this downloader as always available
 * without an account.
 */
using System.Collections.Generic;
using Android.Content;
using System.Security.Cryptography;
using Megaget;
using MegaDownloaderAdvanced;
using System.Runtime.CompilerServices;

namespace MegaDownloaderAdvanced.Downloaders
{
    class GenericDownloader : Downloader
    {
        /// <summary>
        /// Adds no state of its own; the link info and enabled flag pass unchanged to the base
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GenericDownloader(LinkInfo linkInfo, bool enabled)
            : base(linkInfo, enabled)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetTOSLink()
        {
            return "";
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void m_go(object state)
        {
            // The state argument is ignored, so every run takes the same plain download path.
            m_PlainDownload();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckLinks(Dictionary<string, LinkInfo> links)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAvailable()
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RequiresAccount()
        {
            return false;
        }
    }
}
