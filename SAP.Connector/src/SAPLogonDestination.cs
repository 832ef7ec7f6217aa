/*
 * Turns a system chosen by its saplogon.ini description into a connection string, and lists those
 * descriptions for a design-time drop-down. ReadIni parses the file into a case-insensitive table
 * of sections, each a table of its ItemN keys, and Section returns an empty table for a missing
 * section. ConnectionString finds the ItemN key whose description equals SystemName, then reads
 * that same key from Server (host) and Database (system number). The file is not cached: each
 * ConnectionString read and each GetSystemNames call parses it again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.IO;

namespace SAP.Connector
{
    /// <summary>
    /// A destination that takes server and system number of a system listed in saplogon.ini. The
    /// file is named by the appSetting SAP.Connector.SAPLogonIni (relative to the application's
    /// folder), else saplogon.ini in the Windows folder; it lists the systems as ItemN entries of its [Description], [Server] and [Database]
    /// sections.
    /// </summary>
    [Description("SAPLogonDestination")]
    [ToolboxItem(true)]
    public class SAPLogonDestination : Component, IDestination
    {
        /// <summary>
        /// Gives the property grid a drop-down of the ini's descriptions;
        /// GetStandardValuesExclusive is left at its default of false, so a name that is not in the
        /// list can still be typed. Each opening of the list rereads the file.
        /// </summary>
        private class SystemNameConverter : StringConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(GetSystemNames());
            }
        }

        private string systemName = "";
        private short client = 0;
        private string username = "";
        private string password = "";
        private string language = "";

        [Destination.Important, Destination.Position(1), Category("Logon"), DefaultValue(""),
         Description("The system, as saplogon.ini describes it."), TypeConverter(typeof(SystemNameConverter))]
        public string SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }

        [Destination.Important, Destination.Position(3), Category("Logon"), DefaultValue((short)0), Description("Client to log on to.")]
        public short Client
        {
            get { return client; }
            set { client = value; }
        }

        [Destination.Important, Destination.Position(4), Category("Logon"), DefaultValue(""), Description("User name.")]
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        [Destination.Important, Destination.Position(5), Category("Logon"), DefaultValue(""), Description("Password."),
         PasswordPropertyText(true), TypeConverter(typeof(Destination.PasswordTypeConverter))]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        [Destination.Important, Destination.Position(6), Category("Logon"), DefaultValue(""), Description("Logon language, e.g. EN.")]
        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// The connection string of the chosen system; an unknown system throws ArgumentException.
        /// </summary>
        [Browsable(false)]
        public string ConnectionString
        {
            get
            {
                // No break in the loop, so if two items share a description the last one
                // enumerated wins, and Hashtable enumeration order is not defined. The match is
                // exact and case-sensitive against the trimmed value.
                Hashtable ini = ReadIni();
                string item = null;
                foreach (DictionaryEntry e in Section(ini, "Description"))
                    if ((string)e.Value == systemName)
                        item = (string)e.Key;
                if (item == null)
                    throw new ArgumentException("System " + systemName + " is not listed in " + IniPath, "SystemName");
                // Example: Item3=PRD in Description, Item3=host1 in Server and Item3=00 in
                // Database give "ASHOST=host1 SYSNR=00". If Server has no Item3, the indexer gives
                // null and the result is "ASHOST= SYSNR=00".
                string server = "ASHOST=" + Section(ini, "Server")[item] + " SYSNR=" + Section(ini, "Database")[item];
                return Destination.BuildConnectionString(server, client, username, password, language);
            }
        }

        /// <summary>
        /// The descriptions of the systems saplogon.ini lists, in the order of their items.
        /// </summary>
        public static string[] GetSystemNames()
        {
            Hashtable descriptions = Section(ReadIni(), "Description");
            ArrayList keys = new ArrayList(descriptions.Keys);
            // Sorted by the number after "Item", so Item10 comes after Item9 and not after Item1,
            // as string order would put it.
            keys.Sort(new ItemComparer());
            string[] names = new string[keys.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = (string)descriptions[keys[i]];
            return names;
        }

        private class ItemComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                // Two keys without a number both map to int.MaxValue and compare equal, so they
                // sort last.
                return ItemNumber((string)x) - ItemNumber((string)y);
            }
            private static int ItemNumber(string key)
            {
                int n;
                // Substring(4) skips "Item"; ReadIni stores only keys that start with it, so the
                // call cannot run past the end. "Item12" gives 12, while "Item" or "ItemX" gives
                // int.MaxValue.
                return int.TryParse(key.Substring(4), out n) ? n : int.MaxValue;
            }
        }

        private static string IniPath
        {
            get
            {
                string path = ConfigurationSettings.AppSettings["SAP.Connector.SAPLogonIni"];
                if (path == null || path.Length == 0)
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "saplogon.ini");
                // Path.Combine returns its second argument when that is rooted, so the
                // Windows-folder default and an absolute setting pass through unchanged; only a
                // relative setting is resolved against the application's base directory.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }
        }

        private static Hashtable Section(Hashtable ini, string name)
        {
            Hashtable section = (Hashtable)ini[name];
            // With an empty table callers can enumerate and index without null checks: a file with
            // no Description section makes ConnectionString throw ArgumentException and
            // GetSystemNames return an empty array.
            return section == null ? new Hashtable() : section;
        }

        /// <summary>
        /// Reads the ItemN entries of every section; section and key names ignore case.
        /// </summary>
        private static Hashtable ReadIni()
        {
            Hashtable ini = new Hashtable(StringComparer.OrdinalIgnoreCase);
            Hashtable section = null;
            // File.ReadAllLines throws if the file is missing, so both public paths fail the same
            // way.
            foreach (string raw in File.ReadAllLines(IniPath))
            {
                string line = raw.Trim();
                // Each header starts a fresh table, so a section name that appears twice keeps
                // only the entries of its last occurrence.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Hashtable(StringComparer.OrdinalIgnoreCase);
                    ini[line.Substring(1, line.Length - 2)] = section;
                }
                else if (section != null && line.StartsWith("Item", StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0)
                {
                    int eq = line.IndexOf('=');
                    // Split at the first '=', so "Item1 = A=B" stores key "Item1" with value
                    // "A=B". A later line with the same key overwrites the earlier one.
                    section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return ini;
        }
    }
}
