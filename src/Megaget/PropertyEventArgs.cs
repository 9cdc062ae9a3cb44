/*
 * Event payloads for property notifications: one carries a key with its old and new values, one
 * carries a key plus a Value that a handler fills in, and one carries a version string.
 */
using System;

namespace Megaget
{
	public class PropertyEventArgs : EventArgs
	{
		private string key;

		private object newValue;

		private object oldValue;

		public PropertyEventArgs(string key, object oldValue, object newValue)
		{
			this.key = key;
			this.oldValue = oldValue;
			this.newValue = newValue;
		}

		public string Key
		{
			get
			{
				return key;
			}
		}

		/// <summary>
		/// Unlike Key and OldValue, this has a setter, so a handler can replace the new value after
		/// construction.
		/// </summary>
		public object NewValue
		{
			get
			{
				return newValue;
			}
			set
			{
				newValue = value;
			}
		}

		public object OldValue
		{
			get
			{
				return oldValue;
			}
		}

		internal static bool AlwaysTrue()
		{
			return true;
		}

		internal static bool AlwaysFalse()
		{
			return false;
		}
	}
	public class PropertyDefaultArgs : EventArgs
	{
		private string key;

		private object value;

		public PropertyDefaultArgs(string key)
		{
			this.key = key;
		}

		public string Key
		{
			get
			{
				return key;
			}
		}

		/// <summary>
		/// Starts as null because the constructor sets only the key, and stays null unless a
		/// handler assigns it.
		/// </summary>
		public object Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		internal static bool AlwaysTrue()
		{
			return true;
		}

		internal static bool AlwaysFalse()
		{
			return false;
		}
	}
	public class PropertyLoadedArgs : EventArgs
	{
		private string version;

		public string Version
		{
			get
			{
				return version;
			}
		}

		/// <summary>
		/// The argument is stored unchanged as Version.
		/// </summary>
		public PropertyLoadedArgs(string e)
		{
			version = e;
		}

		internal static bool AlwaysTrue()
		{
			return true;
		}

		internal static bool AlwaysFalse()
		{
			return false;
		}
	}


}
