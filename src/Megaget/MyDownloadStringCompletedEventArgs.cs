/*
 * Event data for a finished asynchronous string download. It pairs the downloaded text with the
 * error, cancellation flag and user state that the AsyncCompletedEventArgs base class keeps.
 */
using System;
using System.ComponentModel;

namespace Megaget
{
    public class MyDownloadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        private string result;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MyDownloadStringCompletedEventArgs(string result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public string Result
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // This throws when the base class recorded an error or a cancellation, so the text
                // is returned only after a successful operation.
                base.RaiseExceptionIfNecessary();
                
                return result;
            }
        }
    }
}
