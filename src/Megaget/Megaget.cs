/*
 * Declares shared delegate and enum types for link status events, list size changes, move
 * directions and file availability.
 */
namespace Megaget
{
	public delegate void LinkEvent(string link, LinkInfo status);
	public enum GlobalState
	{
		Inactive,
		Waiting,
		Downloading,
		Captcha,
		Indeterminate
	}
	public delegate void ListSizeChanged(int newSize);
	public enum MoveDirection
	{
		Up,Down,First,Last
	}
	/// <summary>
	/// A default FileStatus is Unknown (value 0).
	/// </summary>
	public enum FileStatus
	{
		Unknown,
		Online,
		Offline
	}
}
