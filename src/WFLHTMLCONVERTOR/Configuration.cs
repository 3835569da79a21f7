/*
 * Gives the service's settings as static properties, each read through ConfigurationManager on
 * every get and not kept by these classes. ConfigReader is the common path: sGet returns the raw
 * appSettings text, bGet and SmtpPort convert it, and sGetPath resolves it against the service's
 * base folder, so a folder setting may be relative or absolute. The database connection string
 * comes from the connectionStrings section instead.
 */
using System;
using System.Configuration;
using System.IO;

namespace MIBERA.Workflow.Configuration
{
    #region Settings readers

    /// <summary>
    /// Reads the service's settings from its App.config each time they are asked for. Folders and
    /// files may be given relative to the service's own folder.
    /// </summary>
    static class ConfigReader
    {
        public static string sGet(string sKey)
        {
            return ConfigurationManager.AppSettings[sKey];
        }

        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any case; a missing key gives false, and
        /// other text such as "yes" or "1" throws FormatException.
        /// </summary>
        public static bool bGet(string sKey)
        {
            return Convert.ToBoolean(sGet(sKey));
        }

        /// <summary>
        /// Path.Combine keeps a rooted value as it is: with base folder C:\Svc\, "Forms\" gives
        /// C:\Svc\Forms\ while "D:\Forms\" stays D:\Forms\. A trailing separator survives, which
        /// callers that append file names rely on; a missing key makes Path.Combine throw
        /// ArgumentNullException.
        /// </summary>
        public static string sGetPath(string sKey)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sGet(sKey));
        }
    }

    #endregion

    #region Settings

    public static class DatabaseConfig
    {
        /// <summary>
        /// Needs a WorkflowDB entry under connectionStrings; without one the indexer gives null and
        /// this get throws NullReferenceException.
        /// </summary>
        public static string WorkflowDBConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["WorkflowDB"].ConnectionString; }
        }
    }

    public static class WatcherConfig
    {
        /// <summary>
        /// A folder, ending in a separator: file names are appended to it.
        /// </summary>
        public static string WorkflowFormsLocation
        {
            get { return ConfigReader.sGetPath("WorkflowFormsLocation"); }
        }
    }

    public static class WebsiteConfig
    {
        /// <summary>
        /// A folder, ending in a separator: ErrorLog.xml is appended to it.
        /// </summary>
        public static string ErrorLogPath
        {
            get { return ConfigReader.sGetPath("ErrorLogPath"); }
        }

        public static string WorkflowHtmlFormsPhysicalPath
        {
            get { return ConfigReader.sGetPath("WorkflowHtmlFormsPhysicalPath"); }
        }
    }

    public static class MiberaMailMsg
    {
        public static bool EnableSendMsg { get { return ConfigReader.bGet("EnableSendMsg"); } }
        public static bool SplitMailBody { get { return ConfigReader.bGet("SplitMailBody"); } }
        public static bool EnableSsl { get { return ConfigReader.bGet("EnableSsl"); } }
        public static bool IsExchange { get { return ConfigReader.bGet("IsExchange"); } }
        /// <summary>
        /// A missing key gives port 0, and text that is not a number throws FormatException.
        /// </summary>
        public static int SmtpPort { get { return Convert.ToInt32(ConfigReader.sGet("SmtpPort")); } }
        public static string CompanyName { get { return ConfigReader.sGet("CompanyName"); } }
        public static string ActionBodyTemplate { get { return ConfigReader.sGet("ActionBodyTemplate"); } }
        public static string AssignBodyTemplate { get { return ConfigReader.sGet("AssignBodyTemplate"); } }
        public static string NotifyBodyTemplate { get { return ConfigReader.sGet("NotifyBodyTemplate"); } }
        /// <summary>
        /// Only these two mail settings are resolved against the base folder;
        /// DummyPageVPathExternal and the other texts come back exactly as written.
        /// </summary>
        public static string ApprovePath { get { return ConfigReader.sGetPath("ApprovePath"); } }
        public static string RejectPath { get { return ConfigReader.sGetPath("RejectPath"); } }
        public static string DummyPageVPathExternal { get { return ConfigReader.sGet("DummyPageVPathExternal"); } }
        public static string PanelEmailNotificationcolor { get { return ConfigReader.sGet("PanelEmailNotificationcolor"); } }
        public static string SmtpHost { get { return ConfigReader.sGet("SmtpHost"); } }
        public static string Host { get { return ConfigReader.sGet("Host"); } }
        public static string EmailPassword { get { return ConfigReader.sGet("EmailPassword"); } }
    }

    #endregion
}
