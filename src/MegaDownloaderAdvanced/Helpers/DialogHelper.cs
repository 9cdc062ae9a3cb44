/*
 * Keeps dialog state in static fields, so one shown flag and one click handler are shared by every
 * caller.
 */
using Android.Content;
using System;

namespace MegaDownloaderAdvanced.Helpers
{
	class DialogHelper
	{
		private static bool isShown = false;
		private static EventHandler<Android.Content.DialogClickEventArgs> dialogClickHandler;

		internal static void Show(Context context)
		{
		}

		private static void OnDialogClick(object e, DialogClickEventArgs i)
		{
			return;
		}
	}
}
