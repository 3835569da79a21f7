/*
 * Moves notification rows between a DataSet and stored procedures in the workflow Oracle database,
 * each method opening its own connection from DatabaseConfig. Load fills the DataSet from a ref
 * cursor, then renames the first table to Notification and its EMAIL_From and EMAIL_To columns to
 * From and To. WriteDB reads the ID and IS_SEND columns of that Notification table, so it expects
 * the shape Load produces. WriteDB packs those two values per row into one XML string for a single
 * procedure call. WriteError needs no DataSet and updates one notification by ID.
 */
using System;
using System.ServiceProcess;
using System.Data;
using System.Web;
using System.Data.OracleClient;
using System.Net.Mail;
using MIBERA.Workflow.Configuration;

namespace WFLHTMLCONVERTOR
{
    public static class DataSetExtensionMethod
    {
        public static void WriteDB(this DataSet ds)
        {
            using (OracleConnection oraConnection = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
            {
                using (OracleCommand oraCommand = new OracleCommand("DBPKG_USERSIDE.DBP_WRITE_NOTIFICATION", oraConnection))
                {
                    oraCommand.CommandType = CommandType.StoredProcedure;

                    // P_XML_CONTENT is typed as CLOB because the XML text grows with every row.
                    OracleParameter oraOParameter = new OracleParameter();
                    oraOParameter.ParameterName = "P_XML_CONTENT";
                    oraOParameter.OracleType = OracleType.Clob;
                    oraCommand.Parameters.Add(oraOParameter);

                    OracleParameter oraOParameter1 = new OracleParameter();
                    oraOParameter1.ParameterName = "P_BODY";
                    oraOParameter1.OracleType = OracleType.Clob;
                    oraOParameter1.Value = DBNull.Value;
                    oraCommand.Parameters.Add(oraOParameter1);

                    // Value is an object, so each += below does string concatenation. With rows
                    // (5, 1) and (7, 0) the result is
                    // <Notifications><Notification><ID>5</ID><IS_SEND>1</IS_SEND><Subject>NULL</Subject></Notification>…</Notifications>.
                    // An empty table sends just <Notifications></Notifications>.
                    oraOParameter.Value = "<Notifications>";

                    // Convert.ToString turns a DBNull cell into an empty string, so null IDs or
                    // flags become empty elements.
                    for (int i = 0; i < ds.Tables["Notification"].Rows.Count; i++)
                        oraOParameter.Value += "<Notification><ID>" + Convert.ToString(ds.Tables["Notification"].Rows[i]["ID"]) + "</ID><IS_SEND>" + Convert.ToString(ds.Tables["Notification"].Rows[i]["IS_SEND"]) + "</IS_SEND><Subject>NULL</Subject></Notification>";

                    oraOParameter.Value += "</Notifications>";

                    oraConnection.Open();
                    oraCommand.ExecuteNonQuery();
                    oraConnection.Close();
                }
            }
        }

        public static void Load(this DataSet ds)
        {
            using (OracleConnection oraConnection = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
            {
                using (OracleCommand oraCommand = new OracleCommand("DBPKG_USERSIDE.DBP_GET_NOTIFICATIONS", oraConnection))
                {
                    oraCommand.CommandType = CommandType.StoredProcedure;
                    // The procedure returns its rows through this output cursor, which the adapter
                    // reads when Fill runs.
                    oraCommand.Parameters.Add("P_REF_CUR", OracleType.Cursor).Direction = ParameterDirection.Output;
                    using (OracleDataAdapter dataAdapter = new OracleDataAdapter(oraCommand))
                    {
                        dataAdapter.Fill(ds);
                    }
                }
            }
            // Renaming happens only if Fill created a table. A missing EMAIL_From or EMAIL_To
            // column makes the name indexer return null, and the rename then throws.
            if (ds.Tables.Count > 0)
            {
                ds.Tables[0].Columns["EMAIL_From"].ColumnName = "From";
                ds.Tables[0].Columns["EMAIL_To"].ColumnName = "To";
                ds.Tables[0].TableName = "Notification";
            }
        }

        /// <summary>
        /// This is a plain static method, not an extension. It sends the ID as VarChar and the send
        /// status as Number.
        /// </summary>
        public static void WriteError(string notificationID, int nIs_send)
        {
            using (OracleConnection oraConnection = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
            {
                using (OracleCommand oraCommand = new OracleCommand("DBPKG_USERSIDE.DBP_UPDATE_NOTIFICATIONERROR", oraConnection))
                {
                    oraCommand.CommandType = CommandType.StoredProcedure;
                    OracleParameter oraIParameter = new OracleParameter();
                    oraIParameter.ParameterName = "P_notification_ID";
                    oraIParameter.OracleType = OracleType.VarChar;
                    oraIParameter.Value = notificationID;
                    oraCommand.Parameters.Add(oraIParameter);
                    OracleParameter oraIParameterNotClientId = new OracleParameter();
                    oraIParameterNotClientId.ParameterName = "P_IS_SEND";
                    oraIParameterNotClientId.OracleType = OracleType.Number;
                    oraIParameterNotClientId.Value = nIs_send;
                    oraCommand.Parameters.Add(oraIParameterNotClientId);
                    oraConnection.Open();
                    oraCommand.ExecuteNonQuery();
                    oraConnection.Close();
                }
            }
        }
    }
}
