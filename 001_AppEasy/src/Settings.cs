/*
 * Holds one project's deployment settings for iOS, Android and the desktop display, and writes
 * them to and reads them from a single "Deployment" XML element. Every property setter stores its
 * value and then goes through OnPropertyChanged, which raises the Changed flag and notifies any
 * bound listeners. Save writes each setting as a string attribute through Utility.SaveAttribute.
 * Load reads the same attribute names back through Utility.LoadAttribute and assigns them through
 * the setters, so a load also fires notifications and leaves Changed set to true.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Controls;
using System.ComponentModel;

namespace AppEasy
{
    /// <summary>
    /// Bindable settings object; the only logic beyond storage is the dirty flag, the path trimming
    /// in Location, and the XML round trip in Save and Load.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Dirty flag: set to true by every notifying setter. It is never cleared in this class,
        /// only through the Changed property.
        /// </summary>
        private bool _Changed;
        /// <summary>
        /// Kept without a trailing slash or backslash; see the Location setter.
        /// </summary>
        private string _Location;
        private string _SaveFileName;
        private string _AppName;
        private string _ExeName;
        private string _DeveloperName;
        private string _Version;
        /// <summary>
        /// Numeric-looking settings such as this one are kept as strings, so no range or format is
        /// enforced here. The initial "20" matches the fallback Load uses when the attribute is
        /// absent.
        /// </summary>
        private string _MemSize = "20";
        private bool _Distribution;
        private int _DeviceOrientation;

        /// <summary>
        /// iOS settings: app id, icon and splash image entries, all plain strings.
        /// </summary>
        private string _AppID_iOS;
        private string _Icon57x57;
        private string _Icon72x72;
        private string _Icon114x114;
        private string _Icon144x144;
        private string _Icon29x29;
        private string _Icon58x58;
        private string _Icon50x50;
        private string _Icon100x100;
        private string _SplashiPhone;
        private string _SplashiPhoneRetina;
        private string _SplashiPad;
        private string _SplashiPadRetina;

        /// <summary>
        /// Signing profile and plist entries, stored as given and not checked here.
        /// </summary>
        private string _DeveloperProfile;
        private string _DistroProfile;
        private string _InfoPList;

        /// <summary>
        /// Android settings: package name, icons, splash image and its size, manifest and keystore
        /// details.
        /// </summary>
        private string _PackageName;
        private string _AndIcon36x36;
        private string _AndIcon48x48;
        private string _AndIcon72x72;
        private string _AndSplash;
        /// <summary>
        /// Initial splash size 320 by 147, the same numbers Load falls back to when the attributes
        /// are missing.
        /// </summary>
        private int _AndSplashWidth = 320;
        private int _AndSplashHeight = 147;
        private string _AndManifest;
        private string _AndKeystore;
        private string _AndKeystorePassword;
        private string _AndKeystoreAlias;

        /// <summary>
        /// Display settings. The size pairs are single strings with two comma-separated numbers and
        /// are never split or validated in this class.
        /// </summary>
        private string _ScreenSize = "768,1024";
        private string _WindowSize = "1024,768";
        private bool _FullScreen;
        private int _DebugInfo = 2;
        private string _Rasterisation = "HW";
        private string _DataCacheSize = "300";
        private string _VertCacheSize = "20";
        private string _CacheTextureMaxSize = "512";

        /// <summary>
        /// Raised after any notifying setter runs, with the property name matching the C# property
        /// so WPF bindings can refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Sets Changed before raising the event, so handlers already see Changed as true. The null
        /// check skips raising when nobody has subscribed.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            Changed = true;
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Unlike the other setters, this one raises no notification, so clearing the flag does not
        /// set it again.
        /// </summary>
        public bool Changed
        {
            get { return _Changed; }
            set { _Changed = value; }
        }

        /// <summary>
        /// Value must not be null, because TrimEnd is called on it. All trailing separators are
        /// removed before notifying: "C:\\out\\" becomes "C:\\out", "/a//" becomes "/a", and "/"
        /// becomes an empty string.
        /// </summary>
        public string Location
        {
            get { return _Location; }
            set { _Location = value; char[] c = new char[] { '\\', '/' }; _Location = _Location.TrimEnd(c); OnPropertyChanged(new PropertyChangedEventArgs("Location")); }
        }

        /// <summary>
        /// Notifies like the others, but Save does not write it and Load does not read it, so it
        /// survives only in memory.
        /// </summary>
        public string SaveFileName
        {
            get { return _SaveFileName; }
            set { _SaveFileName = value; OnPropertyChanged(new PropertyChangedEventArgs("SaveFileName")); }
        }

        public string AppName
        {
            get { return _AppName; }
            set { _AppName = value; OnPropertyChanged(new PropertyChangedEventArgs("AppName")); }
        }

        public string ExeName
        {
            get { return _ExeName; }
            set { _ExeName = value; OnPropertyChanged(new PropertyChangedEventArgs("ExeName")); }
        }

        public string DeveloperName
        {
            get { return _DeveloperName; }
            set { _DeveloperName = value; OnPropertyChanged(new PropertyChangedEventArgs("DeveloperName")); }
        }

        public string Version
        {
            get { return _Version; }
            set { _Version = value; OnPropertyChanged(new PropertyChangedEventArgs("Version")); }
        }

        /// <summary>
        /// String-typed like DataCacheSize, VertCacheSize and CacheTextureMaxSize; any text is
        /// accepted and written unchanged.
        /// </summary>
        public string MemSize
        {
            get { return _MemSize; }
            set { _MemSize = value; OnPropertyChanged(new PropertyChangedEventArgs("MemSize")); }
        }

        public bool Distribution
        {
            get { return _Distribution; }
            set { _Distribution = value; OnPropertyChanged(new PropertyChangedEventArgs("Distribution")); }
        }

        /// <summary>
        /// Stored as an int, written with ToString and read back with int.Parse.
        /// </summary>
        public int DeviceOrientation
        {
            get { return _DeviceOrientation; }
            set { _DeviceOrientation = value; OnPropertyChanged(new PropertyChangedEventArgs("DeviceOrientation")); }
        }

        public string AppID_iOS
        {
            get { return _AppID_iOS; }
            set { _AppID_iOS = value; OnPropertyChanged(new PropertyChangedEventArgs("AppID_iOS")); }
        }

        public string Icon57x57
        {
            get { return _Icon57x57; }
            set { _Icon57x57 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon57x57")); }
        }

        public string Icon72x72
        {
            get { return _Icon72x72; }
            set { _Icon72x72 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon72x72")); }
        }

        public string Icon114x114
        {
            get { return _Icon114x114; }
            set { _Icon114x114 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon114x114")); }
        }

        public string Icon144x144
        {
            get { return _Icon144x144; }
            set { _Icon144x144 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon144x144")); }
        }

        public string Icon29x29
        {
            get { return _Icon29x29; }
            set { _Icon29x29 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon29x29")); }
        }

        public string Icon58x58
        {
            get { return _Icon58x58; }
            set { _Icon58x58 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon58x58")); }
        }

        public string Icon50x50
        {
            get { return _Icon50x50; }
            set { _Icon50x50 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon50x50")); }
        }

        public string Icon100x100
        {
            get { return _Icon100x100; }
            set { _Icon100x100 = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon100x100")); }
        }

        public string SplashiPhone
        {
            get { return _SplashiPhone; }
            set { _SplashiPhone = value; OnPropertyChanged(new PropertyChangedEventArgs("SplashiPhone")); }
        }

        public string SplashiPhoneRetina
        {
            get { return _SplashiPhoneRetina; }
            set { _SplashiPhoneRetina = value; OnPropertyChanged(new PropertyChangedEventArgs("SplashiPhoneRetina")); }
        }

        public string SplashiPad
        {
            get { return _SplashiPad; }
            set { _SplashiPad = value; OnPropertyChanged(new PropertyChangedEventArgs("SplashiPad")); }
        }

        public string SplashiPadRetina
        {
            get { return _SplashiPadRetina; }
            set { _SplashiPadRetina = value; OnPropertyChanged(new PropertyChangedEventArgs("SplashiPadRetina")); }
        }

        public string DeveloperProfile
        {
            get { return _DeveloperProfile; }
            set { _DeveloperProfile = value; OnPropertyChanged(new PropertyChangedEventArgs("DeveloperProfile")); }
        }

        public string DistroProfile
        {
            get { return _DistroProfile; }
            set { _DistroProfile = value; OnPropertyChanged(new PropertyChangedEventArgs("DistroProfile")); }
        }

        public string InfoPList
        {
            get { return _InfoPList; }
            set { _InfoPList = value; OnPropertyChanged(new PropertyChangedEventArgs("InfoPList")); }
        }

        public string PackageName
        {
            get { return _PackageName; }
            set { _PackageName = value; OnPropertyChanged(new PropertyChangedEventArgs("PackageName")); }
        }

        public string AndIcon36x36
        {
            get { return _AndIcon36x36; }
            set { _AndIcon36x36 = value; OnPropertyChanged(new PropertyChangedEventArgs("AndIcon36x36")); }
        }

        public string AndIcon48x48
        {
            get { return _AndIcon48x48; }
            set { _AndIcon48x48 = value; OnPropertyChanged(new PropertyChangedEventArgs("AndIcon48x48")); }
        }

        public string AndIcon72x72
        {
            get { return _AndIcon72x72; }
            set { _AndIcon72x72 = value; OnPropertyChanged(new PropertyChangedEventArgs("AndIcon72x72")); }
        }

        public string AndSplash
        {
            get { return _AndSplash; }
            set { _AndSplash = value; OnPropertyChanged(new PropertyChangedEventArgs("AndSplash")); }
        }

        /// <summary>
        /// Together with AndSplashHeight these are the only int settings besides DeviceOrientation
        /// and DebugInfo; Load parses them with int.Parse.
        /// </summary>
        public int AndSplashWidth
        {
            get { return _AndSplashWidth; }
            set { _AndSplashWidth = value; OnPropertyChanged(new PropertyChangedEventArgs("AndSplashWidth")); }
        }

        public int AndSplashHeight
        {
            get { return _AndSplashHeight; }
            set { _AndSplashHeight = value; OnPropertyChanged(new PropertyChangedEventArgs("AndSplashHeight")); }
        }

        public string AndManifest
        {
            get { return _AndManifest; }
            set { _AndManifest = value; OnPropertyChanged(new PropertyChangedEventArgs("AndManifest")); }
        }

        public string AndKeystore
        {
            get { return _AndKeystore; }
            set { _AndKeystore = value; OnPropertyChanged(new PropertyChangedEventArgs("AndKeystore")); }
        }

        public string AndKeystorePassword
        {
            get { return _AndKeystorePassword; }
            set { _AndKeystorePassword = value; OnPropertyChanged(new PropertyChangedEventArgs("AndKeystorePassword")); }
        }

        public string AndKeystoreAlias
        {
            get { return _AndKeystoreAlias; }
            set { _AndKeystoreAlias = value; OnPropertyChanged(new PropertyChangedEventArgs("AndKeystoreAlias")); }
        }

        /// <summary>
        /// Opens as "768,1024" while WindowSize opens as "1024,768"; Load uses the same two strings
        /// as fallbacks.
        /// </summary>
        public string ScreenSize
        {
            get { return _ScreenSize; }
            set { _ScreenSize = value; OnPropertyChanged(new PropertyChangedEventArgs("ScreenSize")); }
        }

        public string WindowSize
        {
            get { return _WindowSize; }
            set { _WindowSize = value; OnPropertyChanged(new PropertyChangedEventArgs("WindowSize")); }
        }

        /// <summary>
        /// Saved as the bool's text form, "True" or "False"; bool.Parse reads either case back.
        /// </summary>
        public bool FullScreen
        {
            get { return _FullScreen; }
            set { _FullScreen = value; OnPropertyChanged(new PropertyChangedEventArgs("FullScreen")); }
        }

        /// <summary>
        /// Starts at 2, the same value Load falls back to.
        /// </summary>
        public int DebugInfo
        {
            get { return _DebugInfo; }
            set { _DebugInfo = value; OnPropertyChanged(new PropertyChangedEventArgs("DebugInfo")); }
        }

        public string Rasterisation
        {
            get { return _Rasterisation; }
            set { _Rasterisation = value; OnPropertyChanged(new PropertyChangedEventArgs("Rasterisation")); }
        }

        public string DataCacheSize
        {
            get { return _DataCacheSize; }
            set { _DataCacheSize = value; OnPropertyChanged(new PropertyChangedEventArgs("DataCacheSize")); }
        }

        public string VertCacheSize
        {
            get { return _VertCacheSize; }
            set { _VertCacheSize = value; OnPropertyChanged(new PropertyChangedEventArgs("VertCacheSize")); }
        }

        public string CacheTextureMaxSize
        {
            get { return _CacheTextureMaxSize; }
            set { _CacheTextureMaxSize = value; OnPropertyChanged(new PropertyChangedEventArgs("CacheTextureMaxSize")); }
        }

        /// <summary>
        /// Writes one complete element, so the writer must be at a point where a new element may
        /// start. Attribute names are the property names, and Load uses the same keys; renaming a
        /// key on one side only would drop that value on the next load.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            // Start and end calls pair up here, so all attributes sit on this one element and
            // nothing is left open for the caller.
            writer.WriteStartElement("Deployment");
            Utility.SaveAttribute(writer, "Location", Location);
            Utility.SaveAttribute(writer, "AppName", AppName);
            Utility.SaveAttribute(writer, "DeveloperName", DeveloperName);
            Utility.SaveAttribute(writer, "Version", Version);
            Utility.SaveAttribute(writer, "MemSize", MemSize);
            // Booleans and ints go through ToString because Utility.SaveAttribute is given
            // strings; Load turns them back with bool.Parse and int.Parse.
            Utility.SaveAttribute(writer, "Distribution", Distribution.ToString());
            Utility.SaveAttribute(writer, "DeviceOrientation", DeviceOrientation.ToString());

            // Attribute order follows the groups of fields: general, iOS, signing profiles,
            // Android, display. The order in Load mirrors it, apart from ExeName, which comes last
            // in both.
            Utility.SaveAttribute(writer, "AppID_iOS", AppID_iOS);
            Utility.SaveAttribute(writer, "Icon57x57", Icon57x57);
            Utility.SaveAttribute(writer, "Icon72x72", Icon72x72);
            Utility.SaveAttribute(writer, "Icon114x114", Icon114x114);
            Utility.SaveAttribute(writer, "Icon144x144", Icon144x144);
            Utility.SaveAttribute(writer, "Icon29x29", Icon29x29);
            Utility.SaveAttribute(writer, "Icon58x58", Icon58x58);
            Utility.SaveAttribute(writer, "Icon50x50", Icon50x50);
            Utility.SaveAttribute(writer, "Icon100x100", Icon100x100);
            Utility.SaveAttribute(writer, "SplashiPhone", SplashiPhone);
            Utility.SaveAttribute(writer, "SplashiPhoneRetina", SplashiPhoneRetina);
            Utility.SaveAttribute(writer, "SplashiPad", SplashiPad);
            Utility.SaveAttribute(writer, "SplashiPadRetina", SplashiPadRetina);

            Utility.SaveAttribute(writer, "DeveloperProfile", DeveloperProfile);
            Utility.SaveAttribute(writer, "DistroProfile", DistroProfile);
            Utility.SaveAttribute(writer, "InfoPList", InfoPList);

            Utility.SaveAttribute(writer, "PackageName", PackageName);
            Utility.SaveAttribute(writer, "AndIcon36x36", AndIcon36x36);
            Utility.SaveAttribute(writer, "AndIcon48x48", AndIcon48x48);
            Utility.SaveAttribute(writer, "AndIcon72x72", AndIcon72x72);
            Utility.SaveAttribute(writer, "AndSplash", AndSplash);
            Utility.SaveAttribute(writer, "AndSplashWidth", AndSplashWidth.ToString());
            Utility.SaveAttribute(writer, "AndSplashHeight", AndSplashHeight.ToString());
            Utility.SaveAttribute(writer, "AndManifest", AndManifest);
            Utility.SaveAttribute(writer, "AndKeystore", AndKeystore);
            // Written as a plain attribute alongside the other Android keystore entries.
            Utility.SaveAttribute(writer, "AndKeystorePassword", AndKeystorePassword);
            Utility.SaveAttribute(writer, "AndKeystoreAlias", AndKeystoreAlias);

            Utility.SaveAttribute(writer, "ScreenSize", ScreenSize);
            Utility.SaveAttribute(writer, "WindowSize", WindowSize);
            Utility.SaveAttribute(writer, "FullScreen", FullScreen.ToString());
            Utility.SaveAttribute(writer, "DebugInfo", DebugInfo.ToString());
            Utility.SaveAttribute(writer, "Rasterisation", Rasterisation);
            Utility.SaveAttribute(writer, "DataCacheSize", DataCacheSize);
            Utility.SaveAttribute(writer, "VertCacheSize", VertCacheSize);
            Utility.SaveAttribute(writer, "CacheTextureMaxSize", CacheTextureMaxSize);

            // ExeName is written after the display group instead of with the general settings, and
            // Load reads it last as well.
            Utility.SaveAttribute(writer, "ExeName", ExeName);
            // Closes the "Deployment" element opened at the top of Save.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Assigns every setting through its property, so each assignment sets Changed to true and
        /// raises PropertyChanged; after a load Changed is true. The third argument to each
        /// Utility.LoadAttribute call is the fallback text handed over for that key.
        /// </summary>
        public void Load(XElement element)
        {
            // Goes through the Location setter, so a saved path with a trailing separator is
            // trimmed again here.
            Location = Utility.LoadAttribute(element, "Location", "");
            AppName = Utility.LoadAttribute(element, "AppName", "");
            DeveloperName = Utility.LoadAttribute(element, "DeveloperName", "");
            // The fallback is "1.0", although the field itself starts as null before any load.
            Version = Utility.LoadAttribute(element, "Version", "1.0");
            MemSize = Utility.LoadAttribute(element, "MemSize", "20");
            // bool.Parse and int.Parse throw FormatException on text they cannot read. Because
            // assignments run in order, a bad value leaves the properties before it already
            // updated and those after it unchanged.
            Distribution = bool.Parse(Utility.LoadAttribute(element, "Distribution", "false"));
            // int.Parse on "0" gives 0, the same as the field's initial value.
            DeviceOrientation = int.Parse(Utility.LoadAttribute(element, "DeviceOrientation", "0"));

            AppID_iOS = Utility.LoadAttribute(element, "AppID_iOS", "");
            Icon57x57 = Utility.LoadAttribute(element, "Icon57x57", "");
            Icon72x72 = Utility.LoadAttribute(element, "Icon72x72", "");
            Icon114x114 = Utility.LoadAttribute(element, "Icon114x114", "");
            Icon144x144 = Utility.LoadAttribute(element, "Icon144x144", "");
            Icon29x29 = Utility.LoadAttribute(element, "Icon29x29", "");
            Icon58x58 = Utility.LoadAttribute(element, "Icon58x58", "");
            Icon50x50 = Utility.LoadAttribute(element, "Icon50x50", "");
            Icon100x100 = Utility.LoadAttribute(element, "Icon100x100", "");
            SplashiPhone = Utility.LoadAttribute(element, "SplashiPhone", "");
            SplashiPhoneRetina = Utility.LoadAttribute(element, "SplashiPhoneRetina", "");
            SplashiPad = Utility.LoadAttribute(element, "SplashiPad", "");
            SplashiPadRetina = Utility.LoadAttribute(element, "SplashiPadRetina", "");

            // Signing profile entries fall back to empty strings.
            DeveloperProfile = Utility.LoadAttribute(element, "DeveloperProfile", "");
            DistroProfile = Utility.LoadAttribute(element, "DistroProfile", "");
            InfoPList = Utility.LoadAttribute(element, "InfoPList", "");
            
            PackageName = Utility.LoadAttribute(element, "PackageName", "");
            AndIcon36x36 = Utility.LoadAttribute(element, "AndIcon36x36", "");
            AndIcon48x48 = Utility.LoadAttribute(element, "AndIcon48x48", "");
            AndIcon72x72 = Utility.LoadAttribute(element, "AndIcon72x72", "");
            AndSplash = Utility.LoadAttribute(element, "AndSplash", "");
            // A missing attribute parses "320" and "147", matching the field initializers, so an
            // old file without these keys keeps the initial splash size.
            AndSplashWidth = int.Parse(Utility.LoadAttribute(element, "AndSplashWidth", "320"));
            AndSplashHeight = int.Parse(Utility.LoadAttribute(element, "AndSplashHeight", "147"));
            AndManifest = Utility.LoadAttribute(element, "AndManifest", "");
            AndKeystore = Utility.LoadAttribute(element, "AndKeystore", "");
            AndKeystorePassword = Utility.LoadAttribute(element, "AndKeystorePassword", "");
            AndKeystoreAlias = Utility.LoadAttribute(element, "AndKeystoreAlias", "");

            // The size strings are copied as read; nothing here checks that they hold two
            // comma-separated numbers.
            ScreenSize = Utility.LoadAttribute(element, "ScreenSize", "768,1024");
            WindowSize = Utility.LoadAttribute(element, "WindowSize", "1024,768");
            // FullScreen accepts the "True" or "False" written by Save, since bool.Parse ignores
            // case.
            FullScreen = bool.Parse(Utility.LoadAttribute(element, "FullScreen", "false"));
            // Parsed like the other ints; a missing attribute gives 2.
            DebugInfo = int.Parse(Utility.LoadAttribute(element, "DebugInfo", "2"));
            Rasterisation = Utility.LoadAttribute(element, "Rasterisation", "HW");
            DataCacheSize = Utility.LoadAttribute(element, "DataCacheSize", "300");
            VertCacheSize = Utility.LoadAttribute(element, "VertCacheSize", "20");
            CacheTextureMaxSize = Utility.LoadAttribute(element, "CacheTextureMaxSize", "512");

            // Read last, matching its place at the end of Save; any other attribute on the element
            // is ignored.
            ExeName = Utility.LoadAttribute(element, "ExeName", "");
        }
    }
}
