/*
 * Defines a plain record for one chunk of a download, plus event data for a finished byte-array
 * download. That event data holds the bytes alongside the error, cancellation and user state kept
 * by AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;

namespace Megaget.Net
{
    class DownloadChunk
    {
        public long Offset;
        public long Length;
        public int Index;
        public long Downloaded;
    }

    class MyDownloadDataCompletedEventArgs : AsyncCompletedEventArgs
    {
        private byte[] result;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MyDownloadDataCompletedEventArgs(byte[] result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public byte[] Result
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // This throws instead of returning when Error is set or Cancelled is true, so
                // callers reach the array only after success.
                base.RaiseExceptionIfNecessary();
                return result;
            }
        }
    }
}
