/*
 * Declares event delegates, a logging callback and the grouping modes, with argument classes that
 * carry no data beyond System.EventArgs.
 */
using Android.Views;
using Android.OS;

namespace MegaDownloaderAdvanced.Events
{
	internal delegate void LogMessageHandler(DownloadCommon.Logger.Level importance, string message);
	/// <summary>
	/// Unset fields default to Name (value 0); None sits fourth (value 3), not last.
	/// </summary>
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
	internal delegate void NotifyEventHandler(object sender, NotifyEventArgs e);
	internal delegate void UpdateEventHandler(object sender, UpdateEventArgs e);
	/// <summary>
	/// The event itself is the whole message; handlers get no payload.
	/// </summary>
	internal class NotifyEventArgs : System.EventArgs
	{
	}
	internal class UpdateEventArgs : System.EventArgs
	{
	}
}
