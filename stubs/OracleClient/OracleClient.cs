// Stand-in for System.Data.OracleClient and the workflow database: these machines have neither
// Oracle's client library nor an Oracle server. The connection string names a DataSet XML file
// ("Data Source=Workflow.xml", relative to the program's folder), and the DBPKG_USERSIDE
// procedures that the service calls are carried out on its tables. Only the members that the
// service calls are here. On a host with Oracle, reference the framework's System.Data.OracleClient
// in place of this project.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;

namespace System.Data.OracleClient
{
    /// <summary>
    /// Holds only four members, unlike System.Data.OracleClient's OracleType, which has many more.
    /// </summary>
    public enum OracleType
    {
        Clob,
        Cursor,
        Number,
        VarChar
    }

    public sealed class OracleParameter
    {
        public string ParameterName { get; set; }
        public OracleType OracleType { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }

    public sealed class OracleParameterCollection
    {
        readonly List<OracleParameter> lstParameters = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter oParameter)
        {
            lstParameters.Add(oParameter);
            return oParameter;
        }

        public OracleParameter Add(string sParameterName, OracleType eType)
        {
            return Add(new OracleParameter { ParameterName = sParameterName, OracleType = eType });
        }

        internal string this[string sParameterName]
        {
            get { return Convert.ToString(lstParameters.First(p => string.Equals(p.ParameterName, sParameterName, StringComparison.OrdinalIgnoreCase)).Value); }
        }
    }

    public sealed class OracleConnection : IDisposable
    {
        readonly string sFilePath;

        public OracleConnection(string sConnectionString)
        {
            DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder { ConnectionString = sConnectionString };
            sFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Convert.ToString(oBuilder["Data Source"]));
        }

        /// <summary>
        /// Opens nothing, unlike the real OracleConnection, which connects to the server; here each
        /// command call reads the XML file anew and a non-query writes it back.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        internal DataSet dsRead()
        {
            DataSet dsDatabase = new DataSet();
            dsDatabase.ReadXml(sFilePath);
            return dsDatabase;
        }

        internal void vWrite(DataSet dsDatabase)
        {
            dsDatabase.WriteXml(sFilePath);
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        readonly string sProcedure;
        readonly OracleConnection oConnection;

        public OracleCommand(string sCommandText, OracleConnection oConnection)
        {
            sProcedure = sCommandText;
            this.oConnection = oConnection;
        }

        /// <summary>
        /// Stored but never read: this stub always takes the command text as a procedure name,
        /// while the real OracleCommand runs it as SQL text unless CommandType is StoredProcedure.
        /// </summary>
        public CommandType CommandType { get; set; }

        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public void Dispose()
        {
        }

        #region Procedures

        /// <summary>
        /// Any procedure name other than the two listed throws InvalidOperationException here,
        /// where the real command would send it to the server.
        /// </summary>
        public int ExecuteNonQuery()
        {
            DataSet dsDatabase = oConnection.dsRead();
            int nRows = 0;
            switch (sProcedure)
            {
                case "DBPKG_USERSIDE.DBP_UPDATE_NOTIFICATIONERROR":
                    foreach (DataRow row in Rows(dsDatabase, "NOTIFICATIONS", "ID", Parameters["P_notification_ID"]))
                    {
                        row["IS_SEND"] = Parameters["P_IS_SEND"];
                        nRows++;
                    }
                    break;
                case "DBPKG_USERSIDE.DBP_WRITE_NOTIFICATION":
                    // A row that already has a status keeps it: only unsent rows take the batch's.
                    XmlDocument oContent = new XmlDocument();
                    oContent.LoadXml(Parameters["P_XML_CONTENT"]);
                    foreach (XmlElement oNotification in oContent.SelectNodes("/Notifications/Notification"))
                    {
                        foreach (DataRow row in Rows(dsDatabase, "NOTIFICATIONS", "ID", oNotification["ID"].InnerText).Where(r => Convert.ToString(r["IS_SEND"]) == "0"))
                        {
                            row["IS_SEND"] = oNotification["IS_SEND"].InnerText;
                            nRows++;
                        }
                    }
                    break;
                default:
                    throw NoSuchProcedure();
            }
            oConnection.vWrite(dsDatabase);
            return nRows;
        }

        /// <summary>
        /// The rows of the procedure's output cursor, or null when the file has no such table.
        /// </summary>
        internal DataTable ExecuteCursor()
        {
            DataSet dsDatabase = oConnection.dsRead();
            switch (sProcedure)
            {
                case "DBPKG_USERSIDE.DBP_GET_NOTIFICATIONS":
                    return Cursor(dsDatabase, "NOTIFICATIONS", "IS_SEND", "0", "ID", "EMAIL_From", "EMAIL_To", "Subject", "Body", "ImagePath",
                        "WorkflowID", "ActivityName", "DocumentID", "UserName", "BodyTemplate", "IS_SEND", "CREATION_DATE");
                case "DBPKG_USERSIDE.GETTASKDATECONTROLS":
                    return Cursor(dsDatabase, "TASK_DATE_CONTROLS", "TASK_ID", Parameters["P_TaskID"], "CONTROL_ID", "CONTROL_VALUE");
                case "DBPKG_USERSIDE.DBP_GET_WORKFLOW_DOCUMENTS":
                    return Cursor(dsDatabase, "WORKFLOW_DOCUMENTS", "WORKFLOW_ID", Parameters["P_WorkflowID"], "attachments", "user_name", "creation_date");
                default:
                    throw NoSuchProcedure();
            }
        }

        #endregion

        Exception NoSuchProcedure()
        {
            return new InvalidOperationException("The stand-in database holds no procedure " + sProcedure + ".");
        }

        static IEnumerable<DataRow> Rows(DataSet dsDatabase, string sTable, string sKeyColumn, string sKey)
        {
            if (!dsDatabase.Tables.Contains(sTable))
            {
                return Enumerable.Empty<DataRow>();
            }
            return dsDatabase.Tables[sTable].Rows.Cast<DataRow>().Where(r => Convert.ToString(r[sKeyColumn]) == sKey).ToList();
        }

        static DataTable Cursor(DataSet dsDatabase, string sTable, string sKeyColumn, string sKey, params string[] saColumns)
        {
            if (!dsDatabase.Tables.Contains(sTable))
            {
                return null;
            }
            DataTable dtTable = dsDatabase.Tables[sTable];
            DataTable dtCursor = new DataTable("Table");
            foreach (string sColumn in saColumns)
            {
                dtCursor.Columns.Add(sColumn, dtTable.Columns.Contains(sColumn) ? dtTable.Columns[sColumn].DataType : typeof(string));
            }
            foreach (DataRow row in Rows(dsDatabase, sTable, sKeyColumn, sKey))
            {
                dtCursor.Rows.Add(saColumns.Select(c => dtTable.Columns.Contains(c) ? row[c] : DBNull.Value).ToArray());
            }
            return dtCursor;
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        readonly OracleCommand oCommand;

        public OracleDataAdapter(OracleCommand oCommand)
        {
            this.oCommand = oCommand;
        }

        /// <summary>
        /// Adds the cursor's table, with its columns even when no row matches, and none when the
        /// database has no such table.
        /// </summary>
        public int Fill(DataSet ds)
        {
            DataTable dtCursor = oCommand.ExecuteCursor();
            if (dtCursor == null)
            {
                return 0;
            }
            ds.Tables.Add(dtCursor);
            return dtCursor.Rows.Count;
        }

        public void Dispose()
        {
        }
    }
}
