using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using MegaDownloaderAdvanced.Runtime;
using Megaget;

namespace MegaDownloaderAdvanced.Config
{
    internal class SettingsHandler
    {
        public SettingsStore Store;
        private SettingsStore.PropertyChangedHandler unrestrictSettingChanged;
        private static Dictionary<string, int> defaultKeys;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static SettingsHandler Instance()
        {
            return instance;
        }

        public event SettingsStore.PropertyChangedHandler UnrestrictSettingChanged
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            add
            {
                SettingsStore.PropertyChangedHandler current = unrestrictSettingChanged;
                SettingsStore.PropertyChangedHandler previous;
                do
                {
                    previous = current;
                    SettingsStore.PropertyChangedHandler combined = (SettingsStore.PropertyChangedHandler)Delegate.Combine(previous, value);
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
                    SettingsStore.PropertyChangedHandler reduced = (SettingsStore.PropertyChangedHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref unrestrictSettingChanged, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void OnPropertyChanged(object sender, PropertyEventArgs args)
        {
            if (args.Key == StringTable.Get(5276) || args.Key == StringTable.Get(5296) ||
         args.Key == StringTable.Get(5324) || args.Key == StringTable.Get(5346) ||
         args.Key == StringTable.Get(5368))
                ConnectionLimits.Apply();
            if (args.Key == StringTable.Get(5390) || args.Key == StringTable.Get(5426))
            {
                if (unrestrictSettingChanged != null)
                    unrestrictSettingChanged(this, args);
            }
            if (AppState.Instance().UnrestrictManager !=
                null)
                AppState.Instance().UnrestrictManager
                    .LoadUnrestrictors();
        }

        private static SettingsHandler instance = new SettingsHandler();

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void OnPropertyDefault(object sender, PropertyDefaultArgs args)
        {
            if (args.Key == null)
                return;
            if (defaultKeys == null)
            {
                defaultKeys =
                    new Dictionary<string, int>(43)
                    {
                        { StringTable.Get(5450), 0 },
                        { StringTable.Get(5470), 1 },
                        { StringTable.Get(5514), 2 },
                        { StringTable.Get(130), 3 },
                        { StringTable.Get(5560), 4 },
                        { StringTable.Get(5580), 5 },
                        { StringTable.Get(5616), 6 },
                        { StringTable.Get(5658), 7 },
                        { StringTable.Get(5390), 8 },
                        { StringTable.Get(5426), 9 },
                        { StringTable.Get(5714), 10 },
                        { StringTable.Get(5746), 11 },
                        { StringTable.Get(5788), 12 },
                        { StringTable.Get(5820), 13 },
                        { StringTable.Get(5838), 14 },
                        { StringTable.Get(5860), 15 },
                        { StringTable.Get(5892), 16 },
                        { StringTable.Get(5930), 17 },
                        { StringTable.Get(5960), 18 },
                        { StringTable.Get(5996), 19 },
                        { StringTable.Get(6026), 20 },
                        { StringTable.Get(6056), 21 },
                        { StringTable.Get(6094), 22 },
                        { StringTable.Get(6124), 23 },
                        { StringTable.Get(5276), 24 },
                        { StringTable.Get(5296), 25 },
                        { StringTable.Get(5324), 26 },
                        { StringTable.Get(5346), 27 },
                        { StringTable.Get(5368), 28 },
                        { StringTable.Get(6150), 29 },
                        { StringTable.Get(6178), 30 },
                        { StringTable.Get(6214), 31 },
                        { StringTable.Get(6252), 32 },
                        { StringTable.Get(6270), 33 },
                        { StringTable.Get(4956), 34 },
                        { StringTable.Get(226), 35 },
                        { StringTable.Get(6314), 36 },
                        { StringTable.Get(6350), 37 },
                        { StringTable.Get(6400), 38 },
                        { StringTable.Get(6418), 39 },
                        { StringTable.Get(6458), 40 },
                        { StringTable.Get(6494), 41 },
                        { StringTable.Get(6530), 42 }
                    };
            }
            int index;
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
                        args.Value = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)
                            .AbsolutePath;
                        return;
                    case 4:
                        args.Value = System.Globalization.CultureInfo.CurrentCulture.Name;
                        return;
                    case 5:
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
                        args.Value = new string[] { };
                        return;
                    case 15:
                        args.Value = false;
                        return;
                    case 16:
                        args.Value = true;
                        return;
                    case 17:
                        args.Value = Store.GetValue(StringTable.Get(130));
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
