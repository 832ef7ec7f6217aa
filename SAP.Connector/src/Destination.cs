using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace SAP.Connector
{
    /// <summary>
    /// A destination given by its logon properties: application server, system number, client,
    /// user, password and language.
    /// </summary>
    [Description("Destination")]
    [ToolboxItem(true)]
    public class Destination : Component, IDestination
    {
        /// <summary>
        /// Orders a destination's properties where they are shown beside others; lower comes first.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class PositionAttribute : Attribute
        {
            private int pos;
            public PositionAttribute(int pos) { this.pos = pos; }
            public int Pos { get { return pos; } }
        }

        /// <summary>
        /// Marks the properties a CombinedDestination shows beside its own.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class ImportantAttribute : Attribute
        {
        }

        /// <summary>
        /// Shows a password as stars and keeps a typed value as it is.
        /// </summary>
        public class PasswordTypeConverter : StringConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string) && value is string)
                    return new string('*', ((string)value).Length);
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        private string appServerHost = "";
        private short systemNumber = 0;
        private short client = 0;
        private string username = "";
        private string password = "";
        private string language = "";
        private bool locked = false;

        [Important, Position(1), Category("Logon"), DefaultValue(""), Description("Host name of the application server.")]
        public string AppServerHost
        {
            get { return appServerHost; }
            set { appServerHost = value; }
        }

        [Important, Position(2), Category("Logon"), DefaultValue((short)0), Description("System number of the application server.")]
        public short SystemNumber
        {
            get { return systemNumber; }
            set { systemNumber = value; }
        }

        [Important, Position(3), Category("Logon"), DefaultValue((short)0), Description("Client to log on to.")]
        public short Client
        {
            get { return client; }
            set { client = value; }
        }

        [Important, Position(4), Category("Logon"), DefaultValue(""), Description("User name.")]
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        [Important, Position(5), Category("Logon"), DefaultValue(""), Description("Password."),
         PasswordPropertyText(true), TypeConverter(typeof(PasswordTypeConverter))]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        [Important, Position(6), Category("Logon"), DefaultValue(""), Description("Logon language, e.g. EN.")]
        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// True while a connection opened through this destination is open.
        /// </summary>
        [Browsable(false), DefaultValue(false)]
        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        /// <summary>
        /// For example "ASHOST=host SYSNR=00 CLIENT=000 USER=u PASSWD=p LANG=EN"; empty values are
        /// left out.
        /// </summary>
        [Browsable(false)]
        public virtual string ConnectionString
        {
            get
            {
                return BuildConnectionString(
                    "ASHOST=" + appServerHost + " SYSNR=" + systemNumber.ToString("00"),
                    client, username, password, language);
            }
        }

        internal static string BuildConnectionString(string server, short client, string username, string password, string language)
        {
            StringBuilder sb = new StringBuilder(server);
            sb.Append(" CLIENT=").Append(client.ToString("000"));
            if (username != null && username.Length > 0)
                sb.Append(" USER=").Append(username);
            if (password != null && password.Length > 0)
                sb.Append(" PASSWD=").Append(password);
            if (language != null && language.Length > 0)
                sb.Append(" LANG=").Append(language);
            return sb.ToString();
        }
    }

    /// <summary>
    /// A destination of the SAP/Connector configuration section, found by its DestinationName.
    /// </summary>
    [DefaultProperty("DestinationName")]
    public class ConfigDestination : Destination
    {
        private string destinationName = "";

        [Position(0), Category("General"), DefaultValue(""), Description("Name of the destination in the configuration.")]
        public string DestinationName
        {
            get { return destinationName; }
            set { destinationName = value; }
        }
    }
}
