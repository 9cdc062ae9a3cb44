/*
 * Plain holder for one file record: handle, decrypted name, base64 key, access flag, the "s"
 * digits and the source key.
 */
using System.Runtime.CompilerServices;

namespace MegaDownloaderAdvanced.MegaApi
{
    internal class MetalinkEntry
    {
        public string Handle;
        public string Name;
        public string Key;
        public string Access;
        public string Info;
        public string SourceKey;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetalinkEntry() { }
    }
}
