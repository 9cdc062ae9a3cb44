/*
 * Supplies one shared settings object that owns a SettingsStore, handles its change and default
 * events, and reacts to them. When the store asks for a default, OnPropertyDefault looks the key
 * up in a table built on first use, which maps each key string to a switch case, and writes that
 * case's value into the event arguments. When a value changes, OnPropertyChanged reapplies
 * connection limits for one group of keys and raises UnrestrictSettingChanged for another pair.
 * After any change it also reloads the unrestrictors. Subscribers join or leave
 * UnrestrictSettingChanged through lock-free add and remove accessors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using MegaDownloaderAdvanced.Protection;
using MegaDownloaderAdvanced.Runtime;
using Megaget;

namespace MegaDownloaderAdvanced.Config
{
    internal class SettingsHandler
    {
        /// <summary>
        /// Public field holding the store that the constructor wires to this object's handlers; a
        /// store assigned here later would not have those handlers attached.
        /// </summary>
        public SettingsStore Store;
        /// <summary>
        /// Backing delegate for UnrestrictSettingChanged; it is null while nobody is subscribed and
        /// is replaced only through the compare-exchange loops below.
        /// </summary>
        private SettingsStore.PropertyChangedHandler unrestrictSettingChanged;
        /// <summary>
        /// Maps each known key string to its case number in OnPropertyDefault; it stays null until
        /// the first default request.
        /// </summary>
        private static Dictionary<string, int> defaultKeys;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private SettingsHandler()
        {
            Store = new SettingsStore();
            // Both subscriptions are made before the store can be reached through Instance, so
            // changes and default lookups made through it reach this object.
            Store.PropertyChanged += OnPropertyChanged;
            Store.PropertyDefault += OnPropertyDefault;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static SettingsHandler Instance()
        {
            // Returns the object built when the static field was initialized, so every caller
            // shares the same store.
            return instance;
        }

        public event SettingsStore.PropertyChangedHandler UnrestrictSettingChanged
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            add
            {
                SettingsStore.PropertyChangedHandler current = unrestrictSettingChanged;
                SettingsStore.PropertyChangedHandler previous;
                // Lock-free update: read the current list, build a new one, and publish it only if
                // nobody else changed the field in between.
                do
                {
                    previous = current;
                    SettingsStore.PropertyChangedHandler combined = (SettingsStore.PropertyChangedHandler)Delegate.Combine(previous, value);
                    // CompareExchange stores combined only if the field still holds previous, and
                    // returns what the field held; if another thread changed it, the loop retries
                    // from that newer list, so no subscription is lost.
                    current = Interlocked.CompareExchange(ref unrestrictSettingChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            remove
            {
                SettingsStore.PropertyChangedHandler current = unrestrictSettingChanged;
                SettingsStore.PropertyChangedHandler previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last matching entry; removing the only handler
                    // leaves null, and removing a handler that was never added leaves the list
                    // unchanged.
                    SettingsStore.PropertyChangedHandler reduced = (SettingsStore.PropertyChangedHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref unrestrictSettingChanged, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void OnPropertyChanged(object sender, PropertyEventArgs args)
        {
            // These five keys are the ones whose defaults are cases 24 to 28 (false, empty text,
            // 8080, empty text, empty text); a change to any of them reapplies the connection
            // limits.
            if (args.Key == StringDecryptor.GetString(5276) || args.Key == StringDecryptor.GetString(5296) ||
         args.Key == StringDecryptor.GetString(5324) || args.Key == StringDecryptor.GetString(5346) ||
         args.Key == StringDecryptor.GetString(5368))
                ConnectionLimits.Apply();
            // These two keys have defaults from cases 8 and 9 (false and 700); only their changes
            // are forwarded to UnrestrictSettingChanged subscribers.
            if (args.Key == StringDecryptor.GetString(5390) || args.Key == StringDecryptor.GetString(5426))
            {
                // With no subscribers the field is null, so the raise is skipped.
                if (unrestrictSettingChanged != null)
                    unrestrictSettingChanged(this, args);
            }
            // Runs for every changed key, including those handled above; it is skipped while the
            // application state has no unrestrict manager yet.
            if (AppState.Instance().UnrestrictManager !=
                null)
                AppState.Instance().UnrestrictManager
                    .LoadUnrestrictors();
        }

        /// <summary>
        /// Created during type initialization, before the first call to Instance returns.
        /// </summary>
        private static SettingsHandler instance = new SettingsHandler();

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void OnPropertyDefault(object sender, PropertyDefaultArgs args)
        {
            // A null key returns without setting a value, which also keeps TryGetValue from
            // throwing ArgumentNullException.
            if (args.Key == null)
                return;
            if (defaultKeys == null)
            {
                // Built on the first request. The collection initializer calls Add, so two entries
                // yielding the same string would throw ArgumentException. The capacity of 43
                // matches the 43 entries.
                defaultKeys =
                    new Dictionary<string, int>(43)
                    {
                        { StringDecryptor.GetString(5450), 0 },
                        { StringDecryptor.GetString(5470), 1 },
                        { StringDecryptor.GetString(5514), 2 },
                        { StringDecryptor.GetString(130), 3 },
                        { StringDecryptor.GetString(5560), 4 },
                        { StringDecryptor.GetString(5580), 5 },
                        { StringDecryptor.GetString(5616), 6 },
                        { StringDecryptor.GetString(5658), 7 },
                        { StringDecryptor.GetString(5390), 8 },
                        { StringDecryptor.GetString(5426), 9 },
                        { StringDecryptor.GetString(5714), 10 },
                        { StringDecryptor.GetString(5746), 11 },
                        { StringDecryptor.GetString(5788), 12 },
                        { StringDecryptor.GetString(5820), 13 },
                        { StringDecryptor.GetString(5838), 14 },
                        { StringDecryptor.GetString(5860), 15 },
                        { StringDecryptor.GetString(5892), 16 },
                        { StringDecryptor.GetString(5930), 17 },
                        { StringDecryptor.GetString(5960), 18 },
                        { StringDecryptor.GetString(5996), 19 },
                        { StringDecryptor.GetString(6026), 20 },
                        { StringDecryptor.GetString(6056), 21 },
                        { StringDecryptor.GetString(6094), 22 },
                        { StringDecryptor.GetString(6124), 23 },
                        { StringDecryptor.GetString(5276), 24 },
                        { StringDecryptor.GetString(5296), 25 },
                        { StringDecryptor.GetString(5324), 26 },
                        { StringDecryptor.GetString(5346), 27 },
                        { StringDecryptor.GetString(5368), 28 },
                        { StringDecryptor.GetString(6150), 29 },
                        { StringDecryptor.GetString(6178), 30 },
                        { StringDecryptor.GetString(6214), 31 },
                        { StringDecryptor.GetString(6252), 32 },
                        { StringDecryptor.GetString(6270), 33 },
                        { StringDecryptor.GetString(4956), 34 },
                        { StringDecryptor.GetString(226), 35 },
                        { StringDecryptor.GetString(6314), 36 },
                        { StringDecryptor.GetString(6350), 37 },
                        { StringDecryptor.GetString(6400), 38 },
                        { StringDecryptor.GetString(6418), 39 },
                        { StringDecryptor.GetString(6458), 40 },
                        { StringDecryptor.GetString(6494), 41 },
                        { StringDecryptor.GetString(6530), 42 }
                    };
            }
            int index;
            // Keys not in the table leave args.Value as the store passed it in.
            if (defaultKeys.TryGetValue(args.Key, out index)
                )
            {
                switch (index)
                {
                    case 0:
                        args.Value = true;
                        return;
                    case 1:
                        args.Value = true;
                        return;
                    case 2:
                        args.Value = true;
                        return;
                    case 3:
                        // Absolute path of the device's shared public Downloads directory.
                        args.Value = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)
                            .AbsolutePath;
                        return;
                    case 4:
                        // Culture name of the current thread, for example "en-US".
                        args.Value = System.Globalization.CultureInfo.CurrentCulture.Name;
                        return;
                    case 5:
                        // Stored as text in current-culture format, so the exact string differs
                        // between cultures.
                        args.Value = DateTime.MinValue.ToString();
                        return;
                    case 6:
                        args.Value = 9;
                        return;
                    case 7:
                        args.Value = 4;
                        return;
                    case 8:
                        args.Value = false;
                        return;
                    case 9:
                        args.Value = 700;
                        return;
                    case 10:
                        OperatingSystem os = Environment.OSVersion;
                        Version version = os.Version;
                        // For example, a Windows NT 6.1 system gets false, while an earlier
                        // Windows version or any platform other than Win32NT gets true.
                        if ((os.Platform == PlatformID.Win32NT) && (version >= new Version(6, 1, 0)))
                        {
                            args.Value = false;
                        }
                        else
                        {
                            args.Value = true;
                        }
                        return;
                    case 11:
                        args.Value = true;
                        return;
                    case 12:
                        args.Value = true;
                        return;
                    case 13:
                        args.Value = 30;
                        return;
                    case 14:
                        // A new empty array on each request, so callers never share one instance.
                        args.Value = new string[] { };
                        return;
                    case 15:
                        args.Value = false;
                        return;
                    case 16:
                        args.Value = true;
                        return;
                    case 17:
                        // Uses whatever the store returns at this moment for the same key as case
                        // 3, so this default follows that setting rather than a fixed value.
                        args.Value = Store.GetValue(StringDecryptor.GetString(130));
                        return;
                    case 18:
                        args.Value = true;
                        return;
                    case 19:
                        args.Value = false;
                        return;
                    case 20:
                        args.Value = true;
                        return;
                    case 21:
                        args.Value = false;
                        return;
                    case 22:
                        args.Value = true;
                        return;
                    case 23:
                        args.Value = 15;
                        return;
                    case 24:
                        args.Value = false;
                        return;
                    case 25:
                        args.Value = "";
                        return;
                    case 26:
                        args.Value = 8080;
                        return;
                    case 27:
                        args.Value = "";
                        return;
                    case 28:
                        args.Value = "";
                        return;
                    case 29:
                        args.Value = new string[] { };
                        return;
                    case 30:
                        args.Value = true;
                        return;
                    case 31:
                        args.Value = true;
                        return;
                    case 32:
                        // The enum member's name as text, not the enum value itself.
                        args.Value = TransferType.None.ToString();
                        return;
                    case 33:
                        args.Value = false;
                        return;
                    case 34:
                        args.Value = 2;
                        return;
                    case 35:
                        args.Value = 3;
                        return;
                    case 36:
                        args.Value = false;
                        return;
                    case 37:
                        args.Value = 3;
                        return;
                    case 38:
                        args.Value = false;
                        return;
                    case 39:
                        args.Value = false;
                        return;
                    case 40:
                        args.Value = 8181;
                        return;
                    case 41:
                        args.Value = "";
                        return;
                    case 42:
                        args.Value = true;
                        return;
                }
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool GetTrue()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool GetFalse()
        {
            return false;
        }
    }
}
