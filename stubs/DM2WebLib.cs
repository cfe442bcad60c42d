// Stand-in for the DM2WebLib web library: its debug log wrapper, the DB configuration (dmConf),
// the base classes of the result and query node trees, the search option enums, a text file
// writer and the app type helpers.
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using XmlManagedMsg;

namespace DM2WebLib
{
    /// <summary>
    /// Writes log lines to "Focus/ModuleName.log" when the focus folder exists, else to standard
    /// error. A message without arguments is written as it is.
    /// </summary>
    public class EvDebugDM2Wrapper
    {
        private static readonly object s_writeLock = new object();
        private readonly string m_focus;

        public EvDebugDM2Wrapper()
        {
        }

        public EvDebugDM2Wrapper(string focus, string moduleName)
        {
            m_focus = focus;
            ModuleName = moduleName;
        }

        public string ModuleName { get; set; }

        public void DebugLvl(string methodName, int level, string format, params object[] args)
        {
            Write(methodName, level, 0, format, args);
        }

        public void DebugLvl(string methodName, int level, ulong jobId, string format, params object[] args)
        {
            Write(methodName, level, jobId, format, args);
        }

        public void logException(string methodName, Exception ex)
        {
            Write(methodName, 1, 0, "Exception: {0}", new object[] { ex });
        }

        private void Write(string methodName, int level, ulong jobId, string format, object[] args)
        {
            string message = args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3} {4}", DateTime.Now, jobId, level, methodName, message);
            lock (s_writeLock)
            {
                if (!string.IsNullOrEmpty(m_focus) && Directory.Exists(m_focus))
                {
                    File.AppendAllText(Path.Combine(m_focus, ModuleName + ".log"), line + Environment.NewLine);
                }
                else
                {
                    Console.Error.WriteLine(line);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the DB settings; the DM2 connection string is the path of the database file.
    /// </summary>
    public static class dmConf
    {
        internal static string CSConnectString;
        internal static string DM2ConnectString;
        internal static string StagingPath;
        internal static string WebClientHostName;
        internal static string Focus;

        public static void SetDBInfo(string csConnectString, string dm2ConnectString, string stagingPath, string webClientHostName, string focus)
        {
            CSConnectString = csConnectString;
            DM2ConnectString = dm2ConnectString;
            StagingPath = stagingPath;
            WebClientHostName = webClientHostName;
            Focus = focus;
            DM2WebDB.Database.Load(dm2ConnectString);
        }

        public static string getRestoreFolderPathUsername()
        {
            return Convert.ToString(new DM2WebDB.dmSetting().GetSetting("RestoreFolderPathUsername"));
        }

        public static string getRestoreFolderPathPassword()
        {
            return Convert.ToString(new DM2WebDB.dmSetting().GetSetting("RestoreFolderPathPassword"));
        }
    }

    /// <summary>
    /// A node of a result tree. Child nodes are found by the full name of their class.
    /// </summary>
    public class IdmResultSetBase
    {
        private readonly ArrayList m_nodes = new ArrayList();

        public IdmResultSetBase GetNode(string typeName)
        {
            return GetNodeList(typeName).FirstOrDefault();
        }

        public IdmResultSetBase[] GetNodeList(string typeName)
        {
            return m_nodes.Cast<IdmResultSetBase>().Where(n => n.GetType().ToString() == typeName).ToArray();
        }

        public bool ParseXML(string xml)
        {
            System.Xml.Linq.XElement root = XmlMapper.Parse(xml);
            if (root != null)
            {
                XmlMapper.ReadNode(root, this, n => n.m_nodes);
            }
            return root != null;
        }

        public string BuildXML()
        {
            return XmlMapper.WriteNode(this, n => n.m_nodes).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// A node of a query tree.
    /// </summary>
    public class IdmQueryBase
    {
        private readonly ArrayList m_nodeCollection = new ArrayList();

        public ArrayList NodeCollection
        {
            get { return m_nodeCollection; }
        }

        public void AddQueryStructure(IdmQueryBase node)
        {
            m_nodeCollection.Add(node);
        }
    }

    public enum FastRequestSource
    {
        FromWeb
    }

    public enum SearchDataResidingOn
    {
        None
    }

    public enum QueryType
    {
        AndQuery
    }

    [Flags]
    public enum FastOption : ulong
    {
        ENABLE_LEGACY_DB_SECURITY_FILTERING = 0x1
    }

    public class TextFileWriter
    {
        private readonly string m_path;

        public TextFileWriter(string path)
        {
            m_path = path;
        }

        public bool write(string text, bool append, bool newLine)
        {
            try
            {
                string content = newLine ? text + Environment.NewLine : text;
                if (append)
                {
                    File.AppendAllText(m_path, content);
                }
                else
                {
                    File.WriteAllText(m_path, content);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// App types: 42 file system, 53 Exchange mail, 78 Lotus Notes mail.
    /// </summary>
    public static class Utilities
    {
        private const int FileSystemAppType = 42;
        private const int ExchangeAppType = 53;
        private const int LotusNotesAppType = 78;

        public static bool isEmailTypeIDA(int appType)
        {
            return appType == ExchangeAppType || appType == LotusNotesAppType;
        }

        public static bool isLotusNotesTypeIDA(int appType)
        {
            return appType == LotusNotesAppType;
        }

        public static bool isFileSystemTypeIDA(int appType)
        {
            return appType == FileSystemAppType;
        }

        public static string GetAppTypeDescription(int appType)
        {
            return isLotusNotesTypeIDA(appType) ? "Lotus Notes" : isEmailTypeIDA(appType) ? "Exchange Mailbox" : isFileSystemTypeIDA(appType) ? "File System" : "Unknown";
        }
    }
}

namespace DM2WebLib.Diagnostics
{
    public static class MethodTrace
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFullyQualifiedMethodName()
        {
            MethodBase caller = new StackFrame(1).GetMethod();
            return caller.DeclaringType.FullName + "." + caller.Name;
        }
    }
}

namespace DM2WebLib.Users
{
    public enum UserType
    {
        LOCAL_USER
    }
}
