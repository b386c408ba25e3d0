// Stand-in for Windows' WMI (System.Management), which Linux lacks. It has only the members that
// src/GameSpyLoginHandler.cs calls, and answers its two queries from the Linux files that hold the
// same facts, below the folder that WMI_ROOT names ("/" when unset). A missing file gives a null property.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A connection to the one namespace the stand-in has, root\cimv2.
    /// </summary>
    public class ManagementScope
    {
        /// <summary>
        /// Folder below which the answering files lie
        /// </summary>
        internal static string Root
        {
            get
            {
                string Folder = Environment.GetEnvironmentVariable("WMI_ROOT");
                return string.IsNullOrEmpty(Folder) ? "/" : Folder;
            }
        }

        public ManagementScope(string Path)
        {
        }

        /// <summary>
        /// Throws when there is no folder to answer from.
        /// </summary>
        public void Connect()
        {
            if (!Directory.Exists(Root)) throw new DirectoryNotFoundException(Root);
        }
    }

    /// <summary>
    /// A WQL query.
    /// </summary>
    public class ObjectQuery
    {
        internal string QueryString { get; }

        public ObjectQuery(string Query)
        {
            QueryString = Query;
        }
    }

    /// <summary>
    /// Runs a WQL query, giving one object of the class named after FROM.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Each class's properties and the file below the root that holds each; class and property names are case-insensitive
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Classes = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Win32_BaseBoard", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "SerialNumber", "sys/class/dmi/id/board_serial" } } },
            { "SoftwareLicensingProduct", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "OfflineInstallationId", "etc/machine-id" } } },
        };

        private readonly ObjectQuery Query;

        public ManagementObjectSearcher(string QueryString) : this(null, new ObjectQuery(QueryString))
        {
        }

        public ManagementObjectSearcher(ManagementScope Scope, ObjectQuery Query)
        {
            this.Query = Query;
        }

        public ManagementObjectCollection Get()
        {
            string[] Words = Query.QueryString.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string ClassName = Words[Array.FindIndex(Words, Word => Word.Equals("FROM", StringComparison.OrdinalIgnoreCase)) + 1];

            Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> Property in Classes[ClassName])
            {
                string FilePath = Path.Combine(ManagementScope.Root, Property.Value);
                Properties[Property.Key] = File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : null;
            }

            return new ManagementObjectCollection(new ManagementObject(Properties));
        }

        /// <summary>
        /// Nothing to release: the stand-in reads files and holds no WMI connection.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The objects a query gives.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly ManagementBaseObject[] Objects;

        internal ManagementObjectCollection(params ManagementBaseObject[] Objects)
        {
            this.Objects = Objects;
        }

        public IEnumerator GetEnumerator()
        {
            return Objects.GetEnumerator();
        }

        /// <summary>
        /// Nothing to release: the objects are plain values.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A WMI object, whose properties are read by name.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> Properties;

        internal ManagementBaseObject(Dictionary<string, object> Properties)
        {
            this.Properties = Properties;
        }

        public object this[string PropertyName] { get { return Properties[PropertyName]; } }
    }

    /// <summary>
    /// A WMI object of a class instance.
    /// </summary>
    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> Properties) : base(Properties)
        {
        }
    }
}
