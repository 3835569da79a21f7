using System.Data;
using System.Data.OracleClient;
using MIBERA.Workflow.Configuration;

namespace Mibera.WorkFlow.BLL.UserSide
{
    /// <summary>
    /// Reads a workflow's data for its users from the workflow database.
    /// </summary>
    public class WorkflowUserTransactions
    {
        /// <summary>
        /// The workflow's documents: attachments ('|'-separated stored file paths), user_name and
        /// creation_date, one row for each upload.
        /// </summary>
        public DataTable GetWorkflowDocuments(string workflowID)
        {
            DataSet ds = new DataSet();
            using (OracleConnection oraConnection = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
            {
                using (OracleCommand oraCommand = new OracleCommand("DBPKG_USERSIDE.DBP_GET_WORKFLOW_DOCUMENTS", oraConnection))
                {
                    oraCommand.CommandType = CommandType.StoredProcedure;
                    OracleParameter oraIParameter = new OracleParameter();
                    oraIParameter.ParameterName = "P_WorkflowID";
                    oraIParameter.OracleType = OracleType.VarChar;
                    oraIParameter.Value = workflowID;
                    oraCommand.Parameters.Add(oraIParameter);
                    oraCommand.Parameters.Add("P_REF_CUR", OracleType.Cursor).Direction = ParameterDirection.Output;
                    using (OracleDataAdapter dataAdapter = new OracleDataAdapter(oraCommand))
                    {
                        dataAdapter.Fill(ds);
                    }
                }
            }
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }
    }
}
