using System;
using System.IO;
using System.Xml;

namespace MIBERA.Workflow.Configuration
{
    /// <summary>
    /// Keeps the error log: an XML file of Error entries, each with its time and four texts.
    /// </summary>
    public class ErrorLogHandler
    {
        /// <summary>
        /// Adds one entry to the log at sPath, making the file when it is missing, and returns the
        /// number of entries the log then holds.
        /// </summary>
        public int nInsertToLog(string sPath, string sSource, string sMessage, string sStackTrace, string sExtra)
        {
            XmlDocument oLog = new XmlDocument();
            if (File.Exists(sPath))
            {
                oLog.Load(sPath);
            }
            else
            {
                oLog.AppendChild(oLog.CreateElement("ErrorLog"));
            }

            XmlElement oError = oLog.CreateElement("Error");
            vAddText(oError, "Time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            vAddText(oError, "Source", sSource);
            vAddText(oError, "Message", sMessage);
            vAddText(oError, "StackTrace", sStackTrace);
            vAddText(oError, "Extra", sExtra);
            oLog.DocumentElement.AppendChild(oError);
            oLog.Save(sPath);

            return oLog.DocumentElement.ChildNodes.Count;
        }

        private static void vAddText(XmlElement oParent, string sName, string sText)
        {
            oParent.AppendChild(oParent.OwnerDocument.CreateElement(sName)).InnerText = sText ?? "";
        }
    }
}
