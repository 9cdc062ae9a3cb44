// Stand-in for the Android APIs that the app calls (Xamarin.Android does not run here):
// the Download folder, a context, dialog and menu types, and an interstitial ad that shows nothing real.
using System;

namespace Android.OS
{
	public static class Environment
	{
		public const string DirectoryDownloads = "Download";

		// The public folder of that type under $EXTERNAL_STORAGE, else under $HOME.
		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			string root = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? System.Environment.GetEnvironmentVariable("HOME");
			return new Java.IO.File(System.IO.Path.Combine(root, type));
		}
	}
}

namespace Android.Content
{
	public class Context
	{
	}

	public class DialogClickEventArgs : EventArgs
	{
	}
}

namespace Android.Views
{
	public interface IMenuItem
	{
	}
}

namespace Android.Gms.Ads
{
	public abstract class AdListener
	{
		public virtual void OnAdLoaded()
		{
		}
	}

	// Loads at once and shows nothing but one line on standard output.
	public class InterstitialAd
	{
		public AdListener AdListener;
		public bool IsLoaded;
		public bool IsShown;

		public void LoadAd()
		{
			IsLoaded = true;
			if (AdListener != null)
				AdListener.OnAdLoaded();
		}

		public void Show()
		{
			IsShown = true;
			Console.WriteLine("[ad stand-in] interstitial shown");
		}
	}
}
