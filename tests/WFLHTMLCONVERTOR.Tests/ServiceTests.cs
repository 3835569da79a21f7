/*
 * Runs the service as its host would, through OnStart and OnStop, and checks the status each
 * notification gets after one timer pass: 1 when mailed, 2 when sending fails, with an error log
 * entry, and 7 when the SMTP server refuses for too many messages. dicRunOnePass is the shared
 * driver; the last test puts its own SMTP listener in front of the service by pointing SmtpPort at
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MIBERA.Workflow.Configuration;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Gives the tests direct calls into the service's OnStart and OnStop.
        /// </summary>
        class StartableConvertor : HTMLConvertor
        {
            public void vStart()
            {
                OnStart(new string[0]);
            }

            public void vStop()
            {
                OnStop();
            }
        }

        /// <summary>
        /// Starts the service as its host does, lets its own timer run one pass until the statuses
        /// are written, then stops it.
        /// </summary>
        static Dictionary<string, string> dicRunOnePass(TestHosts oHosts, int nStatuses)
        {
            StartableConvertor oService = new StartableConvertor();
            oService.vStart();
            // Waits until exactly nStatuses rows have left status 0, which happens once the pass
            // writes its statuses.
            Assert.True(TestHosts.bWaitFor(() => oHosts.dicStatuses().Values.Count(s => s != "0") == nStatuses));
            // Taking and at once freeing the lock blocks while a pass still holds oObjectLock, so
            // the service is not stopped in the middle of one.
            lock (HTMLConvertor.oObjectLock)
            {
            }
            System.Threading.Thread.Sleep(500);
            oService.vStop();
            return oHosts.dicStatuses();
        }

        [Fact]
        public void OnStart_TimerMailsQueuedNotification_AndOnStopLogs()
        {
            using (TestHosts oHosts = new TestHosts(TestHosts.sNotification("1", "jsmith@example.com", "WF1", NotificationBodyTemplate.InitiatorTemplate, "<p>Submitted</p>{0}")))
            {
                Dictionary<string, string> dicStatuses = dicRunOnePass(oHosts, 1);

                Assert.Equal("1", dicStatuses["1"]);
                Assert.Equal(1, oHosts.oSmtp.ReceivedEmailCount);
                Assert.Equal("jsmith@example.com", oHosts.oSmtp.ReceivedEmail[0].ToAddresses[0].Address);
                // The file name is appended to WorkflowFormsLocation, so that setting must end in
                // a separator.
                Assert.True(File.Exists(WatcherConfig.WorkflowFormsLocation + "jsmith.txt"));
                Assert.Contains(" stopped", File.ReadAllText(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"));
            }
        }

        [Fact]
        public void FailedSend_GetsStatus2AndLogEntry_AndPassGoesOn()
        {
            // Notification 1 has an empty To address, so its send fails, while 2 is still mailed
            // in the same pass.
            using (TestHosts oHosts = new TestHosts(
                TestHosts.sNotification("1", "", "WF1", NotificationBodyTemplate.InitiatorTemplate, "{0}")
                + TestHosts.sNotification("2", "adoe@example.com", "WF1", NotificationBodyTemplate.InitiatorTemplate, "{0}")))
            {
                Dictionary<string, string> dicStatuses = dicRunOnePass(oHosts, 2);

                Assert.Equal("2", dicStatuses["1"]);
                Assert.Equal("1", dicStatuses["2"]);
                Assert.Equal(1, oHosts.oSmtp.ReceivedEmailCount);
                // The error log names the failed notification as Send Notification(1).
                Assert.Contains("Send Notification(1)", File.ReadAllText(WebsiteConfig.ErrorLogPath + "ErrorLog.xml"));
            }
        }

        /// <summary>
        /// An SMTP server that answers each message with the refusal of a server that is sent too
        /// many.
        /// </summary>
        static void vRefuseTooManyMessages(TcpListener oListener)
        {
            // Serves one connection only: a 220 greeting, 250 to each command, 354 to DATA and,
            // after the lone '.' line, the 452 refusal; it ends at QUIT or when the client closes.
            using (TcpClient oClient = oListener.AcceptTcpClient())
            {
                StreamReader oReader = new StreamReader(oClient.GetStream());
                StreamWriter oWriter = new StreamWriter(oClient.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                oWriter.WriteLine("220 localhost");
                for (string sLine = oReader.ReadLine(); sLine != null && !sLine.StartsWith("QUIT"); sLine = oReader.ReadLine())
                {
                    if (sLine.StartsWith("DATA"))
                    {
                        oWriter.WriteLine("354 go on");
                        while (oReader.ReadLine() != ".")
                        {
                        }
                        oWriter.WriteLine("452 4.7.0 Too many messages.");
                    }
                    else
                    {
                        oWriter.WriteLine("250 ok");
                    }
                }
            }
        }

        [Fact]
        public void TooManyMessagesRefusal_KeepsStatus7()
        {
            using (TestHosts oHosts = new TestHosts(TestHosts.sNotification("1", "jsmith@example.com", "WF1", NotificationBodyTemplate.InitiatorTemplate, "{0}")))
            {
                // Port 0 lets the system choose a free port, which SmtpPort then points the
                // service at.
                TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
                oListener.Start();
                oHosts.vSet("SmtpPort", ((IPEndPoint)oListener.LocalEndpoint).Port.ToString());
                Task.Run(() => vRefuseTooManyMessages(oListener));

                Assert.Equal("7", dicRunOnePass(oHosts, 1)["1"]);
                oListener.Stop();
            }
        }
    }
}
