/*
 * Keeps a table of outgoing workflow notification emails and sends them as HTML mail with approve
 * and reject links. The constructor loads a DataSet, or builds an empty table with the schema in
 * AddInitialTable. Enqueue appends rows, enumeration turns each row into a Notification, Dequeue
 * records IDs, and AcceptChanges flags those rows and writes the whole DataSet out through
 * WriteDB. Send is static and handles one Notification at a time: it asks a configured page which
 * action the user may take, may fetch form HTML from that page, builds the body with buttons and
 * an attachment list, then sends it over SMTP. Send never touches the table, so a row counts as
 * sent only after Dequeue and then AcceptChanges.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.IO;
using MIBERA.Workflow.Configuration;
using System.Net.Mail;
using System.Net;
using System.Configuration;
using System.Text;
using Mibera.WorkFlow.BLL.UserSide;
using Mibera.Enterprise.Core.Utilities;
namespace WFLHTMLCONVERTOR
{
    /// <summary>
    /// Instances own the notification table and a pending ID list; the static Send and its helpers
    /// use none of this instance state.
    /// </summary>
    public class NotificationQueue:IEnumerable<Notification>
    {
        /// <summary>
        /// Single-table DataSet; Tables[0] is the notification table everywhere in this class,
        /// whether it came from Load or from AddInitialTable.
        /// </summary>
        System.Data.DataSet dsNotification = null;
        /// <summary>
        /// Collects quoted, comma-terminated IDs from Dequeue, such as 'a','b', until AcceptChanges
        /// turns them into a filter and clears it.
        /// </summary>
        StringBuilder sbDeleted;

        public NotificationQueue()
        {
            // Must run before any other member touches dsNotification, because every method
            // indexes Tables[0] without creating it.
            CreateFile();
            sbDeleted = new StringBuilder();
        }

        public void Enqueue(string From, string To, string Subject, string Body, string ImagePath, string WorkflowID,
            string ActivityName, int DocumentID, string UserName, NotificationBodyTemplate BodyTemplate)
        {

            // NewRow gives a row with this table's schema but does not attach it. The row joins
            // the table only at Rows.Add below, so an exception while filling columns leaves the
            // table unchanged.
            DataRow drNotification = dsNotification.Tables[0].NewRow();

            // A fresh Guid is made on each call, so enqueuing the same message twice gives two
            // rows. Dequeue and AcceptChanges identify rows by this value.
            drNotification["ID"] = Guid.NewGuid();
            drNotification["From"] = From;
            drNotification["To"] = To;
            drNotification["Subject"] = Subject;
            drNotification["Body"] = Body;
            drNotification["ImagePath"] = ImagePath;
            drNotification["WorkflowID"] = WorkflowID;
            drNotification["ActivityName"] = ActivityName;
            drNotification["DocumentID"] = DocumentID;
            drNotification["UserName"] = UserName;
            // Stored as its integer value; GetEnumerator casts it back to
            // NotificationBodyTemplate.
            drNotification["BodyTemplate"] = (int)BodyTemplate;
            // 0 marks a row not yet flagged, and AcceptChanges sets it to 1 for dequeued IDs.
            // Enumeration does not read this column, so flagged rows are still yielded.
            drNotification["IS_SEND"] = 0;
            // Local time. Send later puts this value into the CD parameter of every action link.
            drNotification["CREATION_DATE"] = DateTime.Now;

            // Adding changes only the in-memory table; nothing is written until AcceptChanges
            // calls WriteDB.
            dsNotification.Tables[0].Rows.Add(drNotification);
        }

        /// <summary>
        /// Removes nothing and does not check that the ID exists; it only records the ID so the
        /// next AcceptChanges can flag that row. Recording one ID twice puts it in the filter
        /// twice, and the row is still matched once.
        /// </summary>
        public void Dequeue(string ID)
        {
            // Each ID is wrapped in single quotes and followed by a comma. For example,
            // Dequeue("x") then Dequeue("y") leaves 'x','y', in the builder.
            sbDeleted.Append("'");
            sbDeleted.Append(ID);
            sbDeleted.Append("'");
            sbDeleted.Append(",");
        }

        /// <summary>
        /// Flags every recorded ID as sent, writes the whole DataSet, then clears the ID list. Rows
        /// added by Enqueue since the last call are written too, even when nothing was dequeued.
        /// </summary>
        public void AcceptChanges()
        {
            if (sbDeleted.Length > 0)
            {
                // With the example builder contents, the trailing comma is trimmed and the filter
                // becomes ID in ('x','y'). IDs that match no row are simply missing from the
                // result.
                DataRow[] rows = dsNotification.Tables[0].Select("ID in (" + sbDeleted.ToString().TrimEnd(',') + ")");
                foreach (DataRow row in rows)
                {
                    // Marks the row as sent in memory; the row stays in the table.
                    row["IS_SEND"] = 1;
                    // Commits pending changes across the whole DataSet, including rows added by
                    // Enqueue, so their RowState becomes Unchanged before WriteDB runs. This runs
                    // once per matched row.
                    dsNotification.AcceptChanges();
                }
            }

            // Runs on every call, whether or not any ID was recorded; what gets stored is up to
            // WriteDB.
            DataSetExtensionMethod.WriteDB(dsNotification);

            // The list is cleared only after WriteDB returns, so if WriteDB throws, the IDs stay
            // recorded and the next call flags them again.
            sbDeleted.Length = 0;
        }

        #region IEnumerable<Notification> Members

        /// <summary>
        /// Iterator method: nothing runs until the caller starts iterating, and each row is read
        /// only when reached, so rows added by Enqueue during iteration are picked up by the loop.
        /// </summary>
        public IEnumerator<Notification> GetEnumerator()
        {
            // A new Notification is created per row, so yielded objects are independent. Send
            // edits Body on the object it receives, not on the table row.
            Notification _objNotification = null;

            // The bound is re-read on every pass; with no table it is 0 and nothing is yielded.
            for (int iNotification = 0; iNotification < (dsNotification.Tables.Count > 0 ? dsNotification.Tables[0].Rows.Count : 0); iNotification++)
            {
                _objNotification = new Notification();

                // ToString on a DBNull cell gives an empty string, so missing text columns become
                // "" instead of failing.
                _objNotification.ID = dsNotification.Tables[0].Rows[iNotification]["ID"].ToString();
                _objNotification.To = dsNotification.Tables[0].Rows[iNotification]["To"].ToString();
                _objNotification.From = dsNotification.Tables[0].Rows[iNotification]["From"].ToString();
                _objNotification.ImagePath = dsNotification.Tables[0].Rows[iNotification]["ImagePath"].ToString();
                _objNotification.WorkflowID = dsNotification.Tables[0].Rows[iNotification]["WorkflowID"].ToString();
                _objNotification.ActivityName = dsNotification.Tables[0].Rows[iNotification]["ActivityName"].ToString();

                // Only the &apos; entity becomes an apostrophe in the subject; any other entity
                // stays as stored.
                _objNotification.Subject = dsNotification.Tables[0].Rows[iNotification]["Subject"].ToString().Replace("&apos;", "'");
                // The body is fully HTML-decoded, so text stored as &lt;p&gt; is yielded as <p>.
                // Send later splits this decoded text on '^' and formats it.
                _objNotification.Body = HttpUtility.HtmlDecode(dsNotification.Tables[0].Rows[iNotification]["Body"].ToString());

                // Convert.ToInt32 throws on DBNull, so a row missing DocumentID, BodyTemplate or
                // CREATION_DATE stops the enumeration with an exception at that row.
                _objNotification.DocumentID = Convert.ToInt32(dsNotification.Tables[0].Rows[iNotification]["DocumentID"]);
                // Convert.ToString maps DBNull to an empty string, unlike the integer and date
                // conversions around it.
                _objNotification.UserName = Convert.ToString(dsNotification.Tables[0].Rows[iNotification]["UserName"]);

                // Any stored integer is cast without a check. A value with no matching enum member
                // comes through as that bare number and fails the template comparison in Send.
                _objNotification.BodyTemplate = (NotificationBodyTemplate)Convert.ToInt32(dsNotification.Tables[0].Rows[iNotification]["BodyTemplate"]);

                _objNotification.CreationDate = Convert.ToDateTime(dsNotification.Tables[0].Rows[iNotification]["CREATION_DATE"]);

                // Execution resumes here on the caller's next MoveNext.
                yield return _objNotification;

            }

        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Non-generic form required by IEnumerable; it returns the same lazy iterator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Builds and sends one email for a notification. Exceptions from the user-action request,
        /// the addresses, form parsing, image files or SMTP are not caught here and reach the
        /// caller. For the action template, Body on the passed object is overwritten with the
        /// formatted text.
        /// </summary>
        public static void Send(Notification oNotification)
        {
            // Disposing the MailMessage at the end of the using also disposes the attachments
            // added to it, which closes the approve and reject image files.
            using (MailMessage message = new MailMessage())
            {
                // MailAddress throws FormatException if From is not a valid address.
                message.From = new MailAddress(oNotification.From);
                // To.Add parses the string, so a comma-separated list sends to several recipients.
                message.To.Add(oNotification.To);
                message.Subject = oNotification.Subject;
                message.BodyEncoding = Encoding.UTF8;
                // HTML body: the table, link and image markup built below is rendered, not shown
                // as text.
                message.IsBodyHtml = true;
                message.Priority = MailPriority.Normal;
                // These defaults hold when the user-action response does not parse; the action
                // template then falls through to its notify branch.
                bool bIsListen = false;
                bool bIsAssign = false;
                string sActionTitle = string.Empty;

                // DummyPageVPath must contain a {0} placeholder for the query string, and swapping
                // Process.aspx for Process2.aspx targets the second page. The three ref values
                // stay false, false and empty unless the response parses.
                GetUserAction(ConfigurationManager.AppSettings["DummyPageVPath"].ToString().Replace("Process.aspx", "Process2.aspx"),
                    ref bIsListen, ref bIsAssign, ref sActionTitle,
                    oNotification.WorkflowID, oNotification.ActivityName, oNotification.UserName);

                HTMLConvertor.vLogProgress("       jab  user action   \n");
                // formContent stays empty unless the form is fetched below.
                string body = "";
                string formContent = string.Empty;
                HTMLConvertor.vLogProgress("  before  checking the  image  \n");
                HTMLConvertor.vLogProgress("  ####");
                // The image path is the part of ImagePath before the first '#', placed under
                // WorkflowHtmlFormsPhysicalPath with .png added. For example, ImagePath
                // "form1#user1" checks for form1.png in that folder.
                HTMLConvertor.vLogProgress(MIBERA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "\\" + oNotification.ImagePath.Split('#')[0] + ".png");

                // Form content is fetched only when that PNG is missing. If the file exists,
                // formContent stays empty and the body gets only the wrapper, buttons and
                // attachments.
                if (!File.Exists(MIBERA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "\\" + oNotification.ImagePath.Split('#')[0] + ".png"))
                {
                    HTMLConvertor.vLogProgress("       the image does not exist  \n");

                    // The ISRAK key must exist in appSettings and hold text Convert.ToBoolean
                    // accepts, such as true or false; a missing key fails on ToString.
                    bool IsSELRETOR = Convert.ToBoolean(ConfigurationManager.AppSettings["ISRAK"].ToString());

                    if (IsSELRETOR)
                    {
                        // body is still empty here, so it becomes just the text returned by
                        // calculateBusniessDate. formContent stays empty on this branch, so that
                        // text is what appears before the wrapper.
                        body += body + Utility.calculateBusniessDate(oNotification.DocumentID);
                    }
                    else
                    {
                        // ImagePath must contain a '#'. The part before it names the form and the
                        // part after it is sent as the user name, so with "form1#user1" the
                        // request asks for form1 as user1. A path without '#' throws
                        // IndexOutOfRangeException here.
                        string sFormContent = GetFormContent(ConfigurationManager.AppSettings["DummyPageVPath"].ToString().Replace("Process.aspx", "Process2.aspx"),
                        oNotification.ImagePath.Split('#')[0], oNotification.ImagePath.Split('#')[1]);

                        // GetFormContent returns an empty string on failure. getMainDiv then finds
                        // no dvmain element and throws, so a failed fetch ends Send with an
                        // exception.
                        formContent = getMainDiv(sFormContent);
                    }

                    HTMLConvertor.vLogProgress("       finish  generating the image  :)  \n");
                }

                // With SplitMailBody set, the body is laid out as a two-column table. The left
                // cell opened here holds the form content, company name and send time; the right
                // cell opened below holds the buttons and attachments.
                if (MiberaMailMsg.SplitMailBody)
                {
                    body += "<table style='font-family:arial; font-size:12px; color:#000;'  cellspacing=\"0\" cellpadding=\"0\"><tr><td style='vertical-align:top;'>";

                }

                body += formContent;

                if (MiberaMailMsg.SplitMailBody)
                {
                    // hh:mm:ss tt is a 12-hour clock with an AM/PM designator, formatted with the
                    // current culture.
                    body += MiberaMailMsg.CompanyName
                         + "<br/><SPAN style=\"font-family:arial; font-size:12px; COLOR: #ff8c00; FONT-WEIGHT: bold\">Sent at : " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt") + "</SPAN>";
                }

                body = body ?? "";

                if (MiberaMailMsg.SplitMailBody)
                {
                    // Closes the left cell and opens the right one. The table itself is closed
                    // only after the template text, at the end of message.Body.
                    body += @"</td><td>";
                }

                // Only this template gets the action-dependent text. Any other template uses Body
                // as stored, and that Body must contain {0} for the built HTML to appear at all.
                if (oNotification.BodyTemplate == NotificationBodyTemplate.ActionOrNotifiedTemplate)
                {
                    if (bIsListen || bIsAssign)
                    {
                        if (bIsListen)
                        {
                            // Body needs at least three '^'-separated parts. Parts 0 and 1 fill
                            // {0} and {1} of ActionBodyTemplate, the literal "{0}" fills {2} so
                            // the placeholder survives formatting, and part 2 is appended after
                            // the paragraph. For example, "A^B^C" with template "{0} {1} {2}"
                            // gives "<p ...>A B {0}</p>C". Other braces in the template make
                            // Format throw.
                            oNotification.Body = string.Format("<p style='font-family:arial; font-size:12px; ' >" + MiberaMailMsg.ActionBodyTemplate + "</p>",
                                oNotification.Body.Split('^')[0],
                                oNotification.Body.Split('^')[1],
                                "{0}") + oNotification.Body.Split('^')[2];

                            // Both image files are opened from the configured paths; a missing
                            // file throws before any mail is sent.
                            Attachment approve = new System.Net.Mail.Attachment(MiberaMailMsg.ApprovePath);
                            Attachment reject = new System.Net.Mail.Attachment(MiberaMailMsg.RejectPath);

                            approve.ContentDisposition.Inline = true;
                            // The cid: image sources in the buttons below refer to these content
                            // IDs, so each ID must stay unique within the message.
                            approve.ContentId = "2";
                            message.Attachments.Add(approve);

                            reject.ContentDisposition.Inline = true;
                            reject.ContentId = "3";
                            message.Attachments.Add(reject);

                            // The action table opened next is closed by the </table> added after
                            // both branches below.
                            body += @"<br/>";

                            body += @"<table style='font-family:arial; font-size:12px; color:#000;'  cellspacing=""0"" cellpadding=""0"">";

                            // sActionTitle is the third field of the GetUserAction response. When
                            // it is empty, the buttons use the fixed labels Approve and Reject.
                            if (!string.IsNullOrEmpty(sActionTitle))
                            {
                                // The title must contain a '#': sa[0] is the approve label and
                                // sa[1] the reject label, as in "Accept#Decline". Without a '#',
                                // reading sa[1] below throws.
                                string[] sa = sActionTitle.Split('#');

                                body += "<tr><td>";

                                // Without SplitMailBody the approve link is a 30-pixel icon; with
                                // it, the link is a coloured button table holding the icon and the
                                // label.
                                if (!MiberaMailMsg.SplitMailBody)
                                {
                                    // The query string fills the {0} of DummyPageVPathExternal. AT
                                    // carries the URL-encoded label, and CD carries CreationDate
                                    // in its current-culture string form without encoding. WFID,
                                    // ACTIVITY, DOCID and AUTUSER each pass through CRYPTO.Encrypt
                                    // and are then URL-encoded.
                                    body += "<td style=''>" +
                                            "<a href='" +
                                            string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                                              "action=approve&AT=" +
                                                              HttpUtility.UrlEncode(sa[0]) +
                                                           "&CD=" + oNotification.CreationDate +
                                                           "&WFID=" +
                                                           HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                               oNotification.WorkflowID)) +
                                                           "&ACTIVITY=" +
                                                           HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                               oNotification.ActivityName)) +
                                                           "&DOCID=" +
                                                           HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                               oNotification.DocumentID.ToString())) +
                                                           "&AUTUSER=" +
                                                           HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                               oNotification.UserName))) +
                                            "'><img src='cid:" + approve.ContentId +
                                            "' width='30px' height='30px' /></a>";
                                }
                                else
                                {
                                    body += @"<table style=""font-family: arial; font-size: 9pt;"" border=""0"" cellspacing=""3"" cellpadding=""0"">" +
                            " <tbody>" +
                            " <tr> " +
                            "";
                                    // Same query string as the icon link, but the visible label is
                                    // sa[0] HTML-encoded, so any markup in the title is shown as
                                    // text.
                                    body += @" <td style='padding: 7px 8px 5px; border: 1px solid rgb(77, 175, 76); border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(90, 185, 91);'>" +
                            " <a style='color: rgb(255, 255, 255); text-decoration: none;' " +
                            " href='" +
                            string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                              "action=approve&AT=" + HttpUtility.UrlEncode(sa[0]) + "&CD=" + oNotification.CreationDate +
                                          "&WFID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) +
                                          "&ACTIVITY=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) +
                                          "&DOCID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) +
                                          "&AUTUSER=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'>" +
                            "<img style='margin-right: 4px;' src='cid:" + approve.ContentId + "' border='0'>" + HttpUtility.HtmlEncode(sa[0]) +
                            " </a>";
                                    body += " </td>";
                                }
                                // A 10-pixel spacer cell between the approve and reject controls.
                                body += "<td width='10'>";
                                body += "</td>";

                                if (!MiberaMailMsg.SplitMailBody)
                                {
                                    // Mirror of the approve link, with action=Reject and sa[1] as
                                    // AT; the reject image is referenced through its own content
                                    // ID.
                                    body += "<td style=''>" +
                              "<a href='" +
                              string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                                  "action=Reject&AT=" +
                                                  HttpUtility.UrlEncode(sa[1]) +
                                               "&CD=" + oNotification.CreationDate +
                                               "&WFID=" +
                                               HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                   oNotification.WorkflowID)) +
                                               "&ACTIVITY=" +
                                               HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                   oNotification.ActivityName)) +
                                               "&DOCID=" +
                                               HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                   oNotification.DocumentID.ToString())) +
                                               "&AUTUSER=" +
                                               HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(
                                                   oNotification.UserName))) +
                              "'><img src='cid:" + reject.ContentId +
                              "' width='30px' height='30px' /></a>";
                                }
                                else
                                {
                                    body += @"<td style='padding: 7px 8px 5px; border: 1px solid rgb(217, 84, 79);  border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(217, 84, 79);'>" +
                            " <a style='font-family:arial; font-size:12px; color: rgb(255, 255, 255); text-decoration: none;' href='" +
                            string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                              "action=Reject&AT=" + HttpUtility.UrlEncode(sa[1]) + "&CD=" + oNotification.CreationDate +
                                          "&WFID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) +
                                          "&ACTIVITY=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) +
                                          "&DOCID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) +
                                          "&AUTUSER=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'>" +
                            "<img style='margin-right: 4px;' src='cid:" + reject.ContentId + "' border='0'>" + HttpUtility.HtmlEncode(sa[1]) +
                            "</a>";
                                    body += @"</td>";
                                }

                                // Closes the button table and the outer row opened by <tr><td>
                                // above.
                                if (MiberaMailMsg.SplitMailBody)
                                {
                                    body += @"</tr> " +
                            @"</tbody> " +
                            @"</table> " +
                            @"</td></tr>";
                                }

                                // Without SplitMailBody, a second row puts the HTML-encoded labels
                                // under the icons, using the same spacer width so they line up.
                                if (!MiberaMailMsg.SplitMailBody)
                                {
                                    body += @"</td>";
                                    body += @"</tr>";
                                    body += @"<tr>";
                                    body += @"<td>";
                                    body += @"<span id=""lblApprove"" style=""font-size:12px"">" + HttpUtility.HtmlEncode(sa[0]) + @"</span>";
                                    body += @"</td>";
                                    body += @"<td width='10'>";
                                    body += @"</td>";
                                    body += @"<td>";
                                    body += @"<span id=""lblReject"" style=""font-size:12px"">" + HttpUtility.HtmlEncode(sa[1]) + @"</span><br/>";
                                    body += @"</td>";
                                    body += @"</tr>";
                                }
                            }
                            else
                            {
                                // The page returned no title, so the fixed words Approve and
                                // Reject serve both as AT values and as labels.
                                body += @"<tr>";

                                if (!MiberaMailMsg.SplitMailBody)
                                {
                                    body += @"<td style=''>" +
                              @"<a href='" +
                              string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                                  "action=approve&AT=Approve&CD=" + oNotification.CreationDate +
                                              "&WFID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) +
                                              "&ACTIVITY=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) +
                                              "&DOCID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) +
                                              "&AUTUSER=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + @"'>" +
                              @"<img src='cid:" + approve.ContentId + @"' width='30px' height='30px' />" +
                              @"</a>";
                                }
                                else
                                {
                                    body += @"<table style=""font-family: arial; font-size: 9pt;"" border=""0"" cellspacing=""3"" cellpadding=""0"">" +
                            " <tbody><tr>";

                                    body += @" <td style='padding-top: 7px;padding-left:8px;padding-right:8px;padding-bottom: 5px; border: 1px solid rgb(77, 175, 76); border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(90, 185, 91);'>" +
                                            @" <a style='font-family:arial; font-size:12px; color: rgb(255, 255, 255); text-decoration: none;'  href='" +
                                            string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                                              "action=approve&AT=Approve&CD=" + oNotification.CreationDate +
                                                          "&WFID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) +
                                                          "&ACTIVITY=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) +
                                                          "&DOCID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) +
                                                          "&AUTUSER=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'>" +
                                            "<img style='margin-right: 4px;' src='cid:" + approve.ContentId + "' border='0'>Approve</a>";
                                    body += @" </td>";
                                }

                                body += "</td>";
                                body += "<td width='10'>";
                                body += "</td>";

                                body += "<td style=''>";

                                if (!MiberaMailMsg.SplitMailBody)
                                {
                                    body += "<a href='" +
                               string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                                   "action=Reject&AT=Reject&CD=" + oNotification.CreationDate +
                                               "&WFID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) +
                                               "&ACTIVITY=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) +
                                               "&DOCID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) +
                                               "&AUTUSER=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'>" +
                               "<img src='cid:" + reject.ContentId + "' width='30px' height='30px' />" +
                               "</a>";
                                }
                                else
                                {
                                    // Button form of the fixed-label reject link, styled like the
                                    // titled reject button.
                                    body += @"<td style='padding-top: 7px;padding-left:8px;padding-right:8px;padding-bottom: 5px; border: 1px solid rgb(217, 84, 79);  border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(217, 84, 79);'>" +
                                " <a style=' font-family:arial; font-size:12px; color: rgb(255, 255, 255); text-decoration: none;' href='" +
                                string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                                  "action=Reject&AT=Reject&CD=" + oNotification.CreationDate +
                                              "&WFID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) +
                                              "&ACTIVITY=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) +
                                              "&DOCID=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) +
                                              "&AUTUSER=" + HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'>" +
                                "<img style='margin-right: 4px;' src='cid:" + reject.ContentId + "' border='0'>Reject</a>";
                                }

                                if (MiberaMailMsg.SplitMailBody)
                                {
                                    body += @" </td> " +
                                @"</tr> " +
                                @"</tbody> " +
                                @"</table>";
                                }

                                // Label row for the icon layout, using the same fixed words as the
                                // AT values.
                                if (!MiberaMailMsg.SplitMailBody)
                                {
                                    body += "</td>";
                                    body += "</tr>";
                                    body += "<tr>";
                                    body += "<td >";
                                    body += "<span id=\"lblApprove\" style=\"font-size:12px\">Approve</span>";
                                    body += "</td>";
                                    body += "<td width='10'>";
                                    body += "</td>";
                                    body += "<td >";
                                    body += "<span id=\"lblReject\" style=\"font-size:12px\">Reject</span><br/>";
                                    body += "</td>";
                                    body += "</tr>";
                                }
                            }

                            // Closes the action table in both the titled and fixed-label cases.
                            body += @"</table>";
                        }
                        else
                        {
                            // Users who are only assigned get AssignBodyTemplate, with the same
                            // three-part '^' split and {0} placeholder but no buttons or inline
                            // images.
                            oNotification.Body =
                            string.Format("<p style='font-family:arial; font-size:12px; ' >" + MiberaMailMsg.AssignBodyTemplate + "</p>",
                                oNotification.Body.Split('^')[0],
                                oNotification.Body.Split('^')[1],
                                "{0}") + oNotification.Body.Split('^')[2];
                        }
                    }
                    else
                    {
                        // Users who can neither act nor are assigned get NotifyBodyTemplate,
                        // formatted the same way.
                        oNotification.Body =
                        string.Format("<p style='font-family:arial; font-size:12px; ' >" + MiberaMailMsg.NotifyBodyTemplate + "</p>",
                            oNotification.Body.Split('^')[0],
                            oNotification.Body.Split('^')[1],
                            "{0}") + oNotification.Body.Split('^')[2];

                    }

                }
                else
                {
                    oNotification.Body = oNotification.Body;
                }

                // The user name passed here is already encrypted and URL-encoded, so
                // sDrawAttachments puts it into links unchanged.
                body += sDrawAttachments(oNotification.WorkflowID, HttpUtility.UrlEncode(Mibera.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName)));

                // Every {0} left in the formatted body is replaced by the built HTML, including
                // any inside the third '^' part. The &apos; and <br> replacements run afterwards,
                // so they also change the built HTML.
                message.Body = oNotification.Body.Replace("{0}", body).Replace("&apos;", "'").Replace("<br>", "<br/>");

                if (MiberaMailMsg.SplitMailBody)
                {
                    // Closes the right cell and the two-column table opened at the start of the
                    // body.
                    message.Body += "</td></tr></table>";
                }

                SmtpClient smtpClient = new SmtpClient(MiberaMailMsg.SmtpHost);
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                // Network credentials use the sender address as the account name, with the
                // configured password.
                smtpClient.Credentials = new NetworkCredential(oNotification.From, MiberaMailMsg.EmailPassword);
                smtpClient.EnableSsl = MiberaMailMsg.EnableSsl;

                // For non-Exchange setups, UseDefaultCredentials replaces the credentials set
                // above with the process's default network credentials, and Host overrides the
                // SmtpHost given to the constructor.
                if (!MiberaMailMsg.IsExchange)
                {
                    smtpClient.UseDefaultCredentials = true;
                    smtpClient.EnableSsl = MiberaMailMsg.EnableSsl;
                    // This setting is process-wide, so later connections that rely on
                    // ServicePointManager in this process are limited to TLS 1.1 or 1.2.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                    smtpClient.Host = MiberaMailMsg.Host;
                }
                // The port applies in both branches.
                smtpClient.Port = MiberaMailMsg.SmtpPort;
                // Sends synchronously; SmtpException and similar errors propagate out of Send.
                smtpClient.Send(message);
            }

        }




        /// <summary>
        /// Parses the page with HtmlAgilityPack and returns the inner markup of the element with id
        /// dvmain, dropping the rest of the page. If no such element exists, hn is null and reading
        /// InnerHtml throws.
        /// </summary>
        private static string getMainDiv(string formContent)
        {
            HtmlAgilityPack.HtmlDocument HD = new HtmlAgilityPack.HtmlDocument();
            HD.LoadHtml(formContent);
            HtmlAgilityPack.HtmlNode hn = HD.GetElementbyId("dvmain");
            return hn.InnerHtml;


        }

        /// <summary>
        /// Loads the DataSet and, if loading yields no table, adds the empty schema, so Tables[0]
        /// exists afterwards.
        /// </summary>
        private void CreateFile()
        {

            dsNotification = new DataSet("Notifications");
            // Only the table count after Load is checked here; what Load reads comes from that
            // method.
            dsNotification.Load();

            if (dsNotification.Tables.Count == 0)
            {
                AddInitialTable();
            }
        }

        /// <summary>
        /// Column names here must match those used by Enqueue and GetEnumerator exactly, because
        /// rows are read and written by name.
        /// </summary>
        private void AddInitialTable()
        {
            DataTable dtNotifications = new DataTable("Notification");

            dtNotifications.Columns.Add("ID", typeof(string));
            dtNotifications.Columns.Add("From", typeof(string));
            dtNotifications.Columns.Add("To", typeof(string));
            dtNotifications.Columns.Add("Body", typeof(string));
            dtNotifications.Columns.Add("Subject", typeof(string));
            dtNotifications.Columns.Add("ImagePath", typeof(string));
            dtNotifications.Columns.Add("WorkflowID", typeof(string));
            dtNotifications.Columns.Add("ActivityName", typeof(string));
            // DocumentID, BodyTemplate and IS_SEND are integer columns, so values assigned to them
            // must convert to int.
            dtNotifications.Columns.Add("DocumentID", typeof(int));
            dtNotifications.Columns.Add("UserName", typeof(string));
            dtNotifications.Columns.Add("BodyTemplate", typeof(int));
            dtNotifications.Columns.Add("IS_SEND", typeof(int));
            dtNotifications.Columns.Add("CREATION_DATE", typeof(DateTime));

            dsNotification.Tables.Add(dtNotifications);
        }

        /// <summary>
        /// Asks the page what the user may do at this activity. The response is read as three
        /// comma-separated fields, such as "true,false,Approve#Reject", giving bIsListen, bIsAssign
        /// and the action title; any other shape leaves the defaults.
        /// </summary>
        private static void GetUserAction(string PageURL, ref bool bIsListen, ref bool bIsAssign,
            ref string sActionTitle, string WorkflowID, string ActivityName, string UserName)
        {
            // Reset first, so a failed parse never leaves the caller's earlier values in place.
            bIsListen = bIsAssign = false;

            HTMLConvertor.vLogProgress(string.Format(PageURL,
                    "action=" + "GetuUserAction" + "&WorkflowID=" + HttpUtility.UrlEncode(WorkflowID) + "&ActivityName=" + HttpUtility.UrlEncode(ActivityName) + "&UserName=" + HttpUtility.UrlEncode(UserName)));

            // The request URL is the same one logged above, and the action name GetuUserAction is
            // sent exactly as spelled.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(PageURL,
                    "action=" + "GetuUserAction" + "&WorkflowID=" + HttpUtility.UrlEncode(WorkflowID) + "&ActivityName=" + HttpUtility.UrlEncode(ActivityName) + "&UserName=" + HttpUtility.UrlEncode(UserName)));
            request.Method = "POST";
            // An empty POST: the body is a zero-length array, so every parameter travels in the
            // query string.
            request.ContentType = "text/xml; encoding='utf-8';";

            byte[] byte1 = new byte[0];
            request.ContentLength = byte1.Length;
            // Authenticates with the process's default Windows credentials.
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;

            Stream requestStream = request.GetRequestStream();
            requestStream.Write(byte1, 0, byte1.Length);
            requestStream.Close();

            // GetResponse throws WebException for error status codes and network failures. Nothing
            // catches it here, so Send fails as well.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            if (response != null)
            {
                StreamReader sr = new StreamReader(response.GetResponseStream());

                string s = sr.ReadToEnd();
                // Closing the response frees its connection for the next request of the pass.
                response.Close();

                // A title that contains its own comma produces more than three fields, so the
                // response is ignored and the defaults remain. Convert.ToBoolean accepts true or
                // false in any letter case and throws on other text.
                if (!string.IsNullOrEmpty(s) && s.Split(',').Length == 3)
                {
                    bIsListen = Convert.ToBoolean(s.Split(',')[0]);
                    bIsAssign = Convert.ToBoolean(s.Split(',')[1]);
                    sActionTitle = s.Split(',')[2];
                }
            }
        }

        /// <summary>
        /// Fetches form HTML from the page with action RetriveformContent. The form name goes into
        /// the URL without encoding, and the user name is sent as Domain\ followed by UserName. Any
        /// failure is logged and yields an empty string.
        /// </summary>
        private static string GetFormContent(string PageURL, string formName, string UserName )
        {
            HTMLConvertor.vLogProgress("  ### Inside  GetFormContent ### ");
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(PageURL, "action=" +
                    "RetriveformContent" + "&formName=" + formName +"&UserName=Domain\\"+UserName));

                HTMLConvertor.vLogProgress("URL =   " + string.Format(
               PageURL, "action=" + "RetriveformContent" + "&formName=" + formName + "&UserName=Domain\\" + UserName));


                request.Method = "POST";
                request.ContentType = "text/xml; encoding='utf-8';";

                byte[] byte1 = new byte[0];
                request.ContentLength = byte1.Length;
                request.Credentials = System.Net.CredentialCache.DefaultCredentials;

                Stream requestStream = request.GetRequestStream();
                // This logs the stream object's type name, because string concatenation calls its
                // ToString.
                HTMLConvertor.vLogProgress(" RequestStream " + requestStream);
                requestStream.Write(byte1, 0, byte1.Length);
                requestStream.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                if (response != null)
                {

                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    string sContent = sr.ReadToEnd();
                    response.Close();
                    // The response is read to its end and closed before returning.
                    return sContent;
                }
            }
            catch (Exception e)
            {
                HTMLConvertor.vLogProgress("Exception = " + e.Message);
            }
            // Reached after an exception or a null response.
            return string.Empty;
        }

        /// <summary>
        /// Builds the HTML for a workflow's attachments section. Each row's attachments column
        /// holds '|'-separated file paths, and each path becomes a link to the viewattachment
        /// action, followed by who attached it and when. Any exception replaces the whole section
        /// with the fixed 'No attachments found.' paragraph.
        /// </summary>
        static string sDrawAttachments(string sWorkflowID, string sAuthorizedUser)
        {
            try
            {
                WorkflowUserTransactions objWorkflowUserTransactions = new WorkflowUserTransactions();

                DataTable dtWAttachments = objWorkflowUserTransactions.GetWorkflowDocuments(sWorkflowID);

                string sAFilesPath = string.Empty;
                string sAttachedFile = string.Empty;
                // Starts true and turns false once any file path is processed, so the 'No
                // attachments found.' line appears only when no row had a non-empty attachments
                // value.
                bool bFound = true;

                StringBuilder sbAttachment = new StringBuilder();

                // The header depends on layout: a coloured title row without SplitMailBody, or a
                // full-width table header with it.
                if (!MiberaMailMsg.SplitMailBody)
                {

                    sbAttachment.Append(@"</br></br>" +
                        "<table style='font-family:arial; font-size:12px; '>" +
                                    @"<tr style='background: " + MiberaMailMsg.PanelEmailNotificationcolor + "'>" +
                                        @"<td><span style='color: white; font-weight: bold'>Attachments</span></td>" +
                                      @"</tr>" +
                                    @"</table>");
                }
                else
                {
                    sbAttachment.Append(@"<table style='font-family:arial; font-size:12px; width:100%;'>" +
                                @"<th style=""background: " + MiberaMailMsg.PanelEmailNotificationcolor + "; padding: 4px 4px 4px 7px; text-align: left; color: rgb(255, 255, 255); font-weight: bold;\" colspan='3'>" +
                                    @"Attachments" +
                                  @"</th>" +
                                @"</table>");
                }


                for (int i = 0; i < dtWAttachments.Rows.Count; i++)
                {
                    sAFilesPath = dtWAttachments.Rows[i]["attachments"].ToString();

                    if (!string.IsNullOrEmpty(sAFilesPath))
                    {
                        sbAttachment.Append("<p style='font-family:arial; font-size:12px;'>");
                        string[] sa = sAFilesPath.Split('|');
                        for (int iiter = 0; iiter < sa.Length; iiter++)
                        {
                            bFound = false;

                            // Only the file name part of the stored path is shown; the full path
                            // is still sent, URL-encoded, as imageSrc.
                            sAttachedFile = Path.GetFileName(sa[iiter]);
                            // Inserts a colon before the last seven characters, so
                            // report[1234].pdf becomes report[12:34].pdf. A name shorter than
                            // seven characters makes Substring throw, which sends the method to
                            // its catch.
                            sAttachedFile = sAttachedFile.Substring(0, sAttachedFile.Length - 7) + ":" + sAttachedFile.Substring(sAttachedFile.Length - 7, 7);

                            // AUTUSER is used as received, since Send already encoded it; the
                            // displayed name is HTML-encoded.
                            sbAttachment.Append("<a href='" +
                                string.Format(MiberaMailMsg.DummyPageVPathExternal,
                                "action=" + "viewattachment" + "&AUTUSER=" + sAuthorizedUser + "&imageSrc=" + HttpUtility.UrlEncode(sa[iiter]) +
                                "'>" + HttpUtility.HtmlEncode(sGetAttachemntName(sAttachedFile)) + "</a>&nbsp;&nbsp;"));
                        }
                        sbAttachment.Append("&nbsp;&nbsp;");
                        // The uploader and creation date are HTML-encoded in their text form from
                        // the row.
                        sbAttachment.Append("By " + HttpUtility.HtmlEncode(dtWAttachments.Rows[i]["user_name"].ToString()) + " on " + HttpUtility.HtmlEncode(dtWAttachments.Rows[i]["creation_date"].ToString()));
                        sbAttachment.Append("</p>");

                    }

                }

                if (bFound)
                {
                    if (!MiberaMailMsg.SplitMailBody)
                    {
                        sbAttachment.Append("<p>No attachments found.</p>");
                    }
                    else
                    {
                        sbAttachment.Append("<p style=\"background:#f1f1f1;font-family:arial; font-size:9pt;padding:4px 4px 4px 7px;font-family:arial;font-size:9pt\">No attachments found.</p>");
                    }
                }
                sbAttachment.Append(@"");

                if (!string.IsNullOrEmpty(MiberaMailMsg.PanelEmailNotificationcolor))
                {
                    // Any occurrence of #4481ad in the built HTML is replaced by the configured
                    // panel colour.
                    return sbAttachment.ToString().Replace("#4481ad", MiberaMailMsg.PanelEmailNotificationcolor);
                }
                return sbAttachment.ToString();
            }
            catch (Exception)
            {
                return "<p style=\"background:#f1f1f1;font-family:arial; font-size:9pt;padding:4px 4px 4px 7px;font-family:arial;font-size:9pt\">No attachments found.</p>";
            }
        }

        /// <summary>
        /// Keeps the text before the first '[' and the text after the last '.', joined by a dot, so
        /// report[12:34].pdf gives report.pdf. A name with neither '[' nor '.' keeps the whole name
        /// on both sides, so abc becomes abc.abc. Null or empty input gives Not Found.
        /// </summary>
        static string sGetAttachemntName(string attachmentName)
        {
            return

                string.IsNullOrEmpty(attachmentName)
                ? "Not Found" : attachmentName.Split('[')[0] + "." + attachmentName.Split('.')[attachmentName.Split('.').Length - 1];
        }

    }
}
