/*
 * Sends single notifications through NotificationQueue.Send against the test hosts and checks the
 * HTML body of the mail that the test SMTP server received. Each test seeds the database with
 * table rows as XML and may change settings or the user's actions first. oNotification builds the
 * notification with the subject "Request " plus the workflow ID, which is how oMail picks the mail
 * out again.
 */
using System.Linq;
using MimeKit;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class MailBodyTests
    {
        static Notification oNotification(string sWorkflowID, NotificationBodyTemplate eTemplate, string sBody)
        {
            return new Notification
            {
                ID = "1", From = "workflow@example.com", To = "jsmith@example.com", Subject = "Request " + sWorkflowID, Body = sBody,
                ImagePath = "LeaveRequest#jsmith", WorkflowID = sWorkflowID, ActivityName = "Review", DocumentID = 5, UserName = "jsmith",
                BodyTemplate = eTemplate
            };
        }

        [Fact]
        public void Send_WithIsrak_HoldsBusinessDaysCountOfTheTask()
        {
            // Friday 4 to Tuesday 8 December 2026: Friday, Monday and Tuesday.
            using (TestHosts oHosts = new TestHosts(
                "<TASK_DATE_CONTROLS><TASK_ID>5</TASK_ID><CONTROL_ID>txtStartDate</CONTROL_ID><CONTROL_VALUE>04/12/2026</CONTROL_VALUE></TASK_DATE_CONTROLS>"
                + "<TASK_DATE_CONTROLS><TASK_ID>5</TASK_ID><CONTROL_ID>txtEndDate</CONTROL_ID><CONTROL_VALUE>08/12/2026</CONTROL_VALUE></TASK_DATE_CONTROLS>"))
            {
                // With ISRAK on, the body carries the count of business days between the task's
                // txtStartDate and txtEndDate, whose values are read as day/month/year, and the
                // form is left out.
                oHosts.vSet("ISRAK", "true");

                NotificationQueue.Send(oNotification("WF1", NotificationBodyTemplate.InitiatorTemplate, "{0}"));

                string sHtml = oHosts.oMail("Request WF1").HtmlBody;
                Assert.Contains("Business days count  = 3", sHtml);
                Assert.DoesNotContain("Form of the leave", sHtml);
            }
        }

        [Fact]
        public void Send_ListsTheWorkflowsAttachments_OrNone()
        {
            // One WORKFLOW_DOCUMENTS row for WF1 holds two '|'-separated paths; WF2 has no row, so
            // its mail must show the empty-list text.
            using (TestHosts oHosts = new TestHosts(
                "<WORKFLOW_DOCUMENTS><WORKFLOW_ID>WF1</WORKFLOW_ID><attachments>Uploads/Leave form[20261201].pdf|Uploads/Ticket[20261201].png</attachments>"
                + "<user_name>adoe</user_name><creation_date>01/12/2026</creation_date></WORKFLOW_DOCUMENTS>"))
            {
                NotificationQueue.Send(oNotification("WF1", NotificationBodyTemplate.InitiatorTemplate, "{0}"));
                NotificationQueue.Send(oNotification("WF2", NotificationBodyTemplate.InitiatorTemplate, "{0}"));

                string sWithAttachments = oHosts.oMail("Request WF1").HtmlBody;
                // The link carries the stored path URL-encoded ('/' as %2f, space as +, brackets
                // as %5b and %5d), while the shown name drops the bracketed part: "Uploads/Leave
                // form[20261201].pdf" shows as "Leave form.pdf".
                Assert.Contains("imageSrc=Uploads%2fLeave+form%5b20261201%5d.pdf'>Leave form.pdf</a>", sWithAttachments);
                Assert.Contains(">Ticket.png</a>", sWithAttachments);
                Assert.Contains("By adoe on 01/12/2026", sWithAttachments);
                Assert.DoesNotContain("No attachments found.", sWithAttachments);
                Assert.Contains("<p>No attachments found.</p>", oHosts.oMail("Request WF2").HtmlBody);
            }
        }

        /// <summary>
        /// sUserAction is the user's action line, IsListen,IsAssign,ActionTitles: with listen on,
        /// the reject label or link takes the second '#'-separated title, or Reject when none is
        /// given; with listen off, assign picks the assigned sentence over the for-information one;
        /// an InitiatorTemplate body is sent as written.
        /// </summary>
        [Theory]
        [InlineData(false, "true,false,Agree#Refuse", NotificationBodyTemplate.ActionOrNotifiedTemplate, "<span id=\"lblReject\" style=\"font-size:12px\">Refuse</span>")]
        [InlineData(false, "true,false,", NotificationBodyTemplate.ActionOrNotifiedTemplate, "<span id=\"lblReject\" style=\"font-size:12px\">Reject</span>")]
        [InlineData(true, "true,false,Agree#Refuse", NotificationBodyTemplate.ActionOrNotifiedTemplate, "border='0'>Refuse</a>")]
        [InlineData(true, "true,false,", NotificationBodyTemplate.ActionOrNotifiedTemplate, "border='0'>Reject</a>")]
        [InlineData(false, "false,true,", NotificationBodyTemplate.ActionOrNotifiedTemplate, "Jane,<br/>Request 7 is assigned to you.")]
        [InlineData(false, "false,false,", NotificationBodyTemplate.ActionOrNotifiedTemplate, "Jane,<br/>Request 7 is for your information.")]
        [InlineData(false, "true,false,", NotificationBodyTemplate.InitiatorTemplate, "<p>As it is</p>")]
        public void Send_PutsEachTemplateBranchIntoTheMail(bool bSplitMailBody, string sUserAction, NotificationBodyTemplate eTemplate, string sExpected)
        {
            using (TestHosts oHosts = new TestHosts(""))
            {
                oHosts.vSet("SplitMailBody", bSplitMailBody.ToString());
                oHosts.vSetUserAction("WF1", sUserAction);
                bool bListen = eTemplate == NotificationBodyTemplate.ActionOrNotifiedTemplate && sUserAction.StartsWith("true");

                // An ActionOrNotifiedTemplate body is three '^'-separated parts, whose first two
                // surface as "Jane,<br/>Request 7 ...".
                NotificationQueue.Send(oNotification("WF1", eTemplate, eTemplate == NotificationBodyTemplate.InitiatorTemplate ? "<p>As it is</p>{0}" : "Jane^Request 7^<p>Regards {HR}</p>"));

                MimeMessage oMail = oHosts.oMail("Request WF1");
                Assert.Contains(sExpected, oMail.HtmlBody);
                Assert.Contains("<p>Form of the leave</p>", oMail.HtmlBody);
                // SplitMailBody puts the form in its own top-aligned table cell; without it that
                // markup is absent.
                Assert.Equal(bSplitMailBody, oMail.HtmlBody.Contains("<tr><td style='vertical-align:top;'><p>Form of the leave</p>"));
                // A listening user's mail has exactly two inline parts and its links carry WFID;
                // other mails have neither.
                Assert.Equal(bListen ? 2 : 0, oMail.BodyParts.Count(p => p.ContentDisposition != null && p.ContentDisposition.Disposition == "inline"));
                Assert.Equal(bListen, oMail.HtmlBody.Contains("&WFID="));
                Assert.Equal(bListen && sUserAction.EndsWith("Refuse"), oMail.HtmlBody.Contains("action=approve&AT=Agree&CD="));
                // The workflow ID must not appear in clear after WFID=.
                Assert.DoesNotContain("&WFID=WF1", oMail.HtmlBody);
            }
        }
    }
}
