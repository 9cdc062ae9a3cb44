using Android.Views;
using Android.OS;

namespace MegaDownloaderAdvanced.Events
{
	internal delegate void LogMessageHandler(DownloadCommon.Logger.Level importance, string message);
	internal enum GroupingMode
	{
		Name,
		Hoster,
		TargetFolder,
		None,
		Series,
		Category,
		Interchangeables
	}
	internal delegate void DownloadStringCompletedHandler(object sender, Megaget.MyDownloadStringCompletedEventArgs e);
	internal delegate void NotifyEventHandler(object sender, GOKIDLOMIBFAIBLCMJGOPJABAJLKIJAAFPBL e);
	internal delegate void UpdateEventHandler(object sender, LNBKPPLBPOIIKGHMPNBOFGHGAFIKNBIGLGGF e);
	internal class GOKIDLOMIBFAIBLCMJGOPJABAJLKIJAAFPBL : System.EventArgs
	{
	}
	internal class LNBKPPLBPOIIKGHMPNBOFGHGAFIKNBIGLGGF : System.EventArgs
	{
	}
}
