/*
 * Plain data holder for one outgoing notification: sender, recipient, subject, body, image path,
 * workflow and activity identifiers, document number, user name, body template and creation date.
 * Each value is a read-write property over a private field, with no validation and no defaults
 * beyond those of the field types.
 */
using System;
using System.Web.Security;
using WFLNotificationService;
using WFLNotificationService.HtmlGeneration;
using HtmlAgilityPack;

namespace WFLHTMLCONVERTOR
{
    public class Notification
    {

        #region Declarations
        String _ID;
        String _from;
        String _to;
        String _subject;
        String _body;
        String _imagePath;
        String _workflowID;
        String _activityName;
        int _documentID;
        String _userName;
        NotificationBodyTemplate _bodyTemplate;
        DateTime _creationDate;
        #endregion
        #region Properities
        /// <summary>
        /// The service passes this key to NotificationQueue.Dequeue and
        /// DataSetExtensionMethod.WriteError and puts it in the error-log label.
        /// </summary>
        public String ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public String From
        {
            get { return _from; }
            set { _from = value; }
        }
        public String To
        {
            get { return _to; }
            set { _to = value; }
        }
        public String Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        public String Body
        {
            get { return _body; }
            set { _body = value; }
        }
        public String ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; }
        }
        public String WorkflowID
        {
            get { return _workflowID; }
            set { _workflowID = value; }
        }
        public String ActivityName
        {
            get { return _activityName; }
            set { _activityName = value; }
        }
        /// <summary>
        /// The only numeric field; it reads 0 when never set, while the string fields read null.
        /// </summary>
        public int DocumentID
        {
            get { return _documentID; }
            set { _documentID = value; }
        }
        public String UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public NotificationBodyTemplate BodyTemplate
        {
            get { return _bodyTemplate; }
            set { _bodyTemplate = value; }
        }
        /// <summary>
        /// Reads DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        #endregion
    }
}
