/*
 * An ad listener that shows its interstitial as soon as loading finishes, so the ad appears
 * without a separate call to Show.
 */
using Android.Gms.Ads;
using System.Runtime.CompilerServices;

namespace MegaDownloaderAdvanced.Ads
{
    internal class InterstitialAdListener : AdListener
    {
        private InterstitialAd interstitialAd;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InterstitialAdListener(InterstitialAd interstitialAd)
        {
            this.interstitialAd = interstitialAd;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            // Show runs only when the ad reports itself loaded.
            if (interstitialAd.IsLoaded)
            {
                interstitialAd.Show();
            }
        }
    }
}
