/*
 * Windows service that, while mail sending is enabled, works through a NotificationQueue every
 * five seconds. Each queued Notification is sent, dequeued and given a status through
 * DataSetExtensionMethod.WriteError, and failures go to an XML error log. OnStart arms the timer.
 * timer1_Elapsed disarms it for the pass, runs under a shared static lock, and re-arms it unless
 * OnStop has set bStopped. Progress lines go to a text log in the workflow forms location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using HtmlAgilityPack;
using System.Threading;
using System.IO;
using System.ServiceProcess;
using System.Text;
using WFLHTMLCONVERTOR;
using WFLNotificationService;
using WFLNotificationService.HtmlGeneration;
using MIBERA.Workflow.Configuration;
namespace WFLHTMLCONVERTOR
{
    public class HTMLConvertor : ServiceBase
    {
        //
        // Timers
        //
        private System.Timers.Timer timer1;
        /// <summary>
        /// OnStop writes this on the service control thread and timer1_Elapsed reads it on a timer
        /// thread; volatile makes the timer thread see the latest value when deciding whether to
        /// re-arm.
        /// </summary>
        private volatile bool bStopped;
        /// <summary>
        /// Public and static, so every instance, and any other code that locks it, runs one at a
        /// time with a send pass.
        /// </summary>
        public static object oObjectLock = new object();
        //
        // IContainer
        //
        private System.ComponentModel.IContainer components = null; 

        //
        // Constructor
        //
        public HTMLConvertor()
        {
            InitializeComponent();
        }

        //
        // Events
        //
        protected override void OnStart(string[] args)
        {
            bStopped = false;
            // When sending is disabled the timer is never armed, so the service stays running but
            // sends nothing.
            if (MiberaMailMsg.EnableSendMsg)
            {
                timer1.Enabled = true;
                File.CreateText(WatcherConfig.WorkflowFormsLocation + "jsmith.txt").Dispose();
            }
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
        }

        protected override void OnStop()
        {
            bStopped = true;
            timer1.Enabled = false;
            vLogProgress(" stopped");
        }

        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            // Disarmed before the lock is taken so the 5000 ms interval cannot start an
            // overlapping pass on another thread while this one is still sending.
            timer1.Enabled = false;
            lock (oObjectLock)
            {
                try
                {
                    NotificationQueue queue = new NotificationQueue();
                    foreach (Notification notification in queue)
                    {
                        try
                        {
                            vLogProgress(" get notificatons ");
                            NotificationQueue.Send(notification);
                            queue.Dequeue(notification.ID);
                            // Status 1 is written only after Send and Dequeue both return; if
                            // either throws, the catch below records the failure instead.
                            DataSetExtensionMethod.WriteError(notification.ID, 1);
                        }
                        catch (Exception ex)
                        {
                            DataSetExtensionMethod.WriteError(notification.ID, 7);
                            MIBERA.Workflow.Configuration.ErrorLogHandler error = new MIBERA.Workflow.Configuration.ErrorLogHandler();
                            error.nInsertToLog(WebsiteConfig.ErrorLogPath + "ErrorLog.xml", "Send Notification(" + notification.ID + ")", ex.Message, ex.StackTrace,"");

                            // Status 7 is written first for every failure, then overwritten with 2
                            // unless the exception message contains the "Too many messages" text,
                            // in which case the notification keeps 7.
                            if (!ex.Message.Contains("4.7.0 Too many messages."))
                            {
                                DataSetExtensionMethod.WriteError(notification.ID, 2);
                            }
                        }
                    }
                    try
                    {
                        // Called once after the loop, so it covers every dequeue made in the pass;
                        // its failure is logged without a notification ID.
                        queue.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        MIBERA.Workflow.Configuration.ErrorLogHandler error = new MIBERA.Workflow.Configuration.ErrorLogHandler();
                        error.nInsertToLog(WebsiteConfig.ErrorLogPath + "ErrorLog.xml", "Send Notification", ex.Message, ex.StackTrace,"");
                    }
                }
                catch (Exception ex)
                {
                    MIBERA.Workflow.Configuration.ErrorLogHandler error = new MIBERA.Workflow.Configuration.ErrorLogHandler();
                    error.nInsertToLog(WebsiteConfig.ErrorLogPath + "ErrorLog.xml", "Send Notification", ex.Message, ex.StackTrace,"");
                }
            }
            // Runs after the lock is released, even when the pass failed, because every exception
            // inside is caught; a stop during the pass leaves the timer off.
            timer1.Enabled = !bStopped;
        }

        /// <summary>
        /// Appends the message and a dashed separator line to ServiceLog.txt, creating the file
        /// when absent; all exceptions are swallowed so logging cannot break a send pass or a stop.
        /// </summary>
        public static void vLogProgress(String sMsg)
        {
            try
            {
                if (File.Exists(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"))
                {
                    using (StreamWriter w = File.AppendText(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"))
                    {
                        w.WriteLine(sMsg);
                        w.WriteLine("-----");
                    }
                }
                else
                {
                    using (StreamWriter w = File.CreateText(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"))
                    {
                        w.WriteLine(sMsg);
                        w.WriteLine("-----");
                    }
                }
            }
            catch (System.Exception)
            { }
        }

        //
        // Dispose
        //
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //
        // Initialize components
        //
        private void InitializeComponent()
        {
            this.timer1 = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();

            // Timer
            //
            this.timer1.Interval = 5000;
            this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);

            this.ServiceName = "Service1";

            ((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
        }
    }
}
