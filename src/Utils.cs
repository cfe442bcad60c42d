using System;
using System.Collections;
using System.IO;
using DM2WebDB;
using DM2WebLib;

namespace SysaVan
{
    /// <summary>
    /// Helpers shared by the search, restore and legal hold code: the result page notification,
    /// time-stamped folders, unix times, and the values kept in the DM2 settings and client tables.
    /// </summary>
    public static class Utils
    {
        public delegate void ResultPageFetchNotification(IdmResultSetBase resultPage, bool isLastPage);

        /// <summary>
        /// Creates a new sub folder of path named by the current time and returns its full path;
        /// "" when path is empty or the folder cannot be made.
        /// </summary>
        internal static string CreateTimeStampedSubDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            try
            {
                return Directory.CreateDirectory(Path.Combine(path, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"))).FullName;
            }
            catch (Exception)
            {
                return "";
            }
        }

        internal static DateTime GetDateTimeFromUnixTime(int unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
        }

        internal static string getFastServer()
        {
            return getSetting("FastServer") ?? "";
        }

        internal static int getDestinationClientID()
        {
            return getIntSetting("DestinationClientID");
        }

        /// <summary>
        /// The archive file ids of the comma separated setting; null when it is not set.
        /// </summary>
        internal static ArrayList getListofArcFilesTobeSkipped()
        {
            string arcFiles = getSetting("ArcFilesToBeSkipped");
            return arcFiles == null ? null : new ArrayList(arcFiles.Split(','));
        }

        internal static int getTruncateLength()
        {
            return getIntSetting("TeaserTruncateLength");
        }

        internal static int getMaxSubjectLineLength()
        {
            return getIntSetting("MaxSubjectLineLength");
        }

        internal static string GetClientName(int clientId)
        {
            string clientName = string.Empty;
            new dmClient().GetClient(ref clientName, ref clientId);
            return clientName;
        }

        private static string getSetting(string name)
        {
            object value = new dmSetting().GetSetting(name);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// 0 when the setting is not set or is not a number.
        /// </summary>
        private static int getIntSetting(string name)
        {
            int value = 0;
            int.TryParse(getSetting(name), out value);
            return value;
        }
    }
}
