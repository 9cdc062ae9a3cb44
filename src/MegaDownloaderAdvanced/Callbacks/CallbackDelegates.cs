/*
 * Declares delegate types for callbacks carrying a menu item, a string, an int, nothing, or a
 * downloader with its checked state.
 */
using Android.Views;

namespace MegaDownloaderAdvanced.Callbacks
{
	internal delegate bool MenuItemSelectedHandler(IMenuItem menuItem);
	internal delegate void StringHandler(string str);
	internal delegate void IntHandler(int i);
	internal delegate void SimpleHandler();
	internal delegate void DownloaderCheckedHandler(Megaget.Downloader item, bool isChecked);
}
