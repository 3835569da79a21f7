using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using MIBERA.Workflow.Configuration;
using MimeKit;
using netDumbster.smtp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WFLHTMLCONVERTOR.Tests
{
    /// <summary>
    /// What a queue pass needs around it, as App.config places it: the stand-in database file,
    /// the stand-in website with a form LeaveRequest, netDumbster on the SMTP port, and empty
    /// Forms and Logs folders. Settings changed with vSet go back on Dispose.
    /// </summary>
    public sealed class TestHosts : IDisposable
    {
        public readonly SimpleSmtpServer oSmtp;
        public readonly string sSiteFolder = Path.Combine(Path.GetTempPath(), "wfl-site-" + Guid.NewGuid());
        readonly WorkflowWebsite.Program oWebsite;
        readonly Dictionary<string, string> dicSaved = new Dictionary<string, string>();

        static readonly System.Configuration.Configuration oTestConfig;

        static TestHosts()
        {
            // Under Mono, the first use of System.Web (HttpUtility, in NotificationQueue) turns
            // ConfigurationManager over to the web configuration, which finds the settings in the
            // entry program's config only: xunit's AppDomain has none. The turn is made here, once,
            // and the test's own configuration put back; vSet changes that one in memory.
            FieldInfo oConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object oClientConfig = oConfigSystem.GetValue(null);
            System.Web.HttpUtility.HtmlDecode("&amp;");
            oConfigSystem.SetValue(null, oClientConfig);
            ConfigurationManager.GetSection("appSettings");
            oTestConfig = (System.Configuration.Configuration)oClientConfig.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oClientConfig);
        }

        public TestHosts(string sTables)
        {
            File.WriteAllText(sDatabasePath, "<Workflow>" + sTables + "</Workflow>");
            foreach (string sFolder in new[] { WatcherConfig.WorkflowFormsLocation, WebsiteConfig.ErrorLogPath })
            {
                if (Directory.Exists(sFolder))
                {
                    Directory.Delete(sFolder, true);
                }
                Directory.CreateDirectory(sFolder);
            }
            Directory.CreateDirectory(sSiteFolder);
            File.WriteAllText(Path.Combine(sSiteFolder, "LeaveRequest.html"), "<html><body><div id='dvmain'><p>Form of the leave</p></div></body></html>");
            oSmtp = SimpleSmtpServer.Start(MiberaMailMsg.SmtpPort);
            oWebsite = new WorkflowWebsite.Program(new Uri(ConfigurationManager.AppSettings["DummyPageVPath"]).GetLeftPart(UriPartial.Authority) + "/", sSiteFolder);
            oWebsite.Start();
        }

        static string sDatabasePath
        {
            get
            {
                DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder { ConnectionString = DatabaseConfig.WorkflowDBConnectionString };
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)oBuilder["Data Source"]);
            }
        }

        /// <summary>
        /// A NOTIFICATIONS row of the database file; its form is LeaveRequest and its user jsmith.
        /// </summary>
        public static string sNotification(string sID, string sTo, string sWorkflowID, NotificationBodyTemplate eTemplate, string sBody, int nIsSend = 0)
        {
            return "<NOTIFICATIONS><ID>" + sID + "</ID><EMAIL_From>workflow@example.com</EMAIL_From><EMAIL_To>" + sTo + "</EMAIL_To>"
                + "<Subject>Request " + sID + "</Subject><Body>" + System.Security.SecurityElement.Escape(sBody) + "</Body><ImagePath>LeaveRequest#jsmith</ImagePath>"
                + "<WorkflowID>" + sWorkflowID + "</WorkflowID><ActivityName>Review</ActivityName><DocumentID>5</DocumentID><UserName>jsmith</UserName>"
                + "<BodyTemplate>" + (int)eTemplate + "</BodyTemplate><IS_SEND>" + nIsSend + "</IS_SEND><CREATION_DATE>2026-12-01T09:00:00</CREATION_DATE></NOTIFICATIONS>";
        }

        /// <summary>
        /// The stand-in website's answer to GetuUserAction for the workflow's Review by jsmith.
        /// </summary>
        public void vSetUserAction(string sWorkflowID, string sAnswer)
        {
            File.AppendAllText(Path.Combine(sSiteFolder, "UserActions.txt"), sWorkflowID + "|Review|jsmith|" + sAnswer + "\n");
        }

        public void vSet(string sKey, string sValue)
        {
            KeyValueConfigurationElement oSetting = oTestConfig.AppSettings.Settings[sKey];
            if (!dicSaved.ContainsKey(sKey))
            {
                dicSaved[sKey] = oSetting.Value;
            }
            oSetting.Value = sValue;
        }

        /// <summary>
        /// IS_SEND of each notification in the database file, by ID.
        /// </summary>
        public Dictionary<string, string> dicStatuses()
        {
            DataSet dsDatabase = new DataSet();
            dsDatabase.ReadXml(sDatabasePath);
            return dsDatabase.Tables["NOTIFICATIONS"].Rows.Cast<DataRow>().ToDictionary(r => (string)r["ID"], r => (string)r["IS_SEND"]);
        }

        public MimeMessage oMail(string sSubject)
        {
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(oSmtp.ReceivedEmail.Single(m => m.Subject == sSubject).Data)));
        }

        public static bool bWaitFor(Func<bool> fnDone)
        {
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    if (fnDone())
                    {
                        return true;
                    }
                }
                catch (System.Xml.XmlException)
                {
                    // The service was writing the database file.
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, string> oSaved in dicSaved)
            {
                vSet(oSaved.Key, oSaved.Value);
            }
            oWebsite.Stop();
            oSmtp.Stop();
            Directory.Delete(sSiteFolder, true);
        }
    }
}
