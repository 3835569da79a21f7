using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Data.OracleClient;
using MIBERA.Workflow.Configuration;
using System.Web.SessionState;

namespace WFLHTMLCONVERTOR
{
    /// <summary>
    /// Static helpers that turn a task's stored start and end date controls into a working-day
    /// count, in two variants with slightly different inputs.
    /// </summary>
    static class Utility
    {
        //get business days between two dates
        public static string calculateBusniessDate(int TaskID)
        {
            // Filled from the stored procedure's output cursor, and read only after the connection
            // has been closed.
            DataSet ds = new DataSet();
            using (OracleConnection con = new OracleConnection(DatabaseConfig.WorkflowDBConnectionString))
            {
                using (OracleCommand cmd = new OracleCommand("DBPKG_USERSIDE.GETTASKDATECONTROLS", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    OracleParameter spParam = new OracleParameter
                    {
                        ParameterName = "P_TaskID",
                        OracleType = OracleType.Number,
                        Value =TaskID
                    };
                    cmd.Parameters.Add(spParam);
                    // The procedure returns its rows through this ref cursor, so the adapter needs
                    // it declared as an output parameter to fill a table.
                    cmd.Parameters.Add("P_REF_CUR", OracleType.Cursor).Direction = ParameterDirection.Output;
                    using (OracleDataAdapter adapter = new OracleDataAdapter(cmd))
                    {
                        adapter.Fill(ds);
                    }
                }
            }

            // If no row matches the configured control id, the value stays at DateTime.MinValue
            // and still goes into the count.
            DateTime startDateControl = new DateTime();
            DateTime endDateControl = new DateTime();

            if (ds.Tables.Count > 0)
            {
                int numberOfRows = ds.Tables[0].Rows.Count;
                if (numberOfRows > 0)
                {
                    DataTable dt = ds.Tables[0];

                    for (int i = 0; i < numberOfRows; i++)
                    {
                        string[] splitDateStringArray;
                        // The control ids to match come from the StartDateControl and
                        // EndDateControl app settings. If either key is absent from config, the
                        // ToString call throws.
                        if (dt.Rows[i]["CONTROL_ID"].ToString() == System.Configuration.ConfigurationManager.AppSettings["StartDateControl"].ToString())
                        {
                            string dateAsString = dt.Rows[i]["CONTROL_VALUE"].ToString();
                            splitDateStringArray = dateAsString.Split('/');
                            // The value is read as day/month/year, so "05/03/2020" becomes 5 March
                            // 2020. Any other layout gives wrong dates or throws.
                            startDateControl = new DateTime(Convert.ToInt32(splitDateStringArray[2]), Convert.ToInt32(splitDateStringArray[1]), Convert.ToInt32(splitDateStringArray[0]));
                        }
                        if (dt.Rows[i]["CONTROL_ID"].ToString() == System.Configuration.ConfigurationManager.AppSettings["EndDateControl"].ToString())
                        {
                            string dateAsString = dt.Rows[i]["CONTROL_VALUE"].ToString();
                            splitDateStringArray = dateAsString.Split('/');
                            endDateControl = new DateTime(Convert.ToInt32(splitDateStringArray[2]), Convert.ToInt32(splitDateStringArray[1]), Convert.ToInt32(splitDateStringArray[0]));
                        }
                    }
                    // The snippet is only built when the cursor returned at least one row.
                    return "<br/><SPAN style=\"font-family:arial; font-size:12px; COLOR: #ff8c00; FONT-WEIGHT: bold\">Business days count  = " + GetNumberOfWorkingDays(startDateControl, endDateControl).ToString()+" </SPAN>";

                }
            }

            // No table or no rows gives an empty string, so callers add nothing to the HTML.
            return string.Empty;
        }

        /// <summary>
        /// Counts Monday to Friday days with both ends included. For example, Monday to the
        /// Wednesday of the next week is 9 days apart: one full week gives 5, then i = 0..2 adds Mon, Tue
        /// and Wed for a total of 8. When stop falls before start, extraDays is negative, the loop
        /// never runs and the weeks term is zero or negative.
        /// </summary>
        private static int GetNumberOfWorkingDays(DateTime start, DateTime stop)
        {
            TimeSpan dif = stop - start;
            int weeks = dif.Days / 7;
            int days = 5 * weeks;
            int extraDays = dif.Days % 7;
            // The inclusive <= bound is what counts the stop day itself.
            for (int i = 0; i <= extraDays; i++)
            {
                DayOfWeek day = (DayOfWeek)(((int)start.DayOfWeek + i) % 7);
                if (day >= DayOfWeek.Monday && day <= DayOfWeek.Friday)
                    days++;
            }
            return days;
        }

        /// <summary>
        /// Counts weekdays with both ends included, ignoring the time of day. For example, Friday
        /// to the following Monday gives span 3, so 4 days, minus a 2-day weekend, giving 2. It
        /// throws when the first day is later than the last.
        /// </summary>
        public static int BusinessDaysUntil(DateTime firstDay, DateTime lastDay)
        {
            firstDay = firstDay.Date;
            lastDay = lastDay.Date;
            if (firstDay > lastDay) /// bad dates 
                throw new ArgumentException("Incorrect last day " + lastDay);

            TimeSpan span = lastDay - firstDay;
            int businessDays = span.Days + 1;
            int fullWeekCount = businessDays / 7;
            // find out if there are weekends during the time exceedng the full weeks
            if (businessDays > fullWeekCount * 7)
            {
                // we are here to find out if there is a 1-day or 2-days weekend 
                // in the time interval remaining after subtracting the complete weeks
                int firstDayOfWeek = firstDay.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)firstDay.DayOfWeek;
                // Sunday is renumbered as 7 so that Monday..Sunday runs 1..7 and Saturday and
                // Sunday sit at the end of the week.
                int lastDayOfWeek = lastDay.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)lastDay.DayOfWeek;
                // When the leftover days wrap past Sunday, the end is shifted into the next week
                // so the comparisons below still order correctly.
                if (lastDayOfWeek < firstDayOfWeek)
                    lastDayOfWeek += 7;
                if (firstDayOfWeek <= 6)
                {
                    if (lastDayOfWeek >= 7)// Both Saturday and Sunday are in the remaining time interval
                        businessDays -= 2;
                    else if (lastDayOfWeek >= 6)// Only Saturday is in the remaining time interval
                        businessDays -= 1;
                }
                else if (firstDayOfWeek <= 7 && lastDayOfWeek >= 7)// Only Sunday is in the remaining time interval
                    businessDays -= 1;
            }

            // subtract the weekends during the full weeks in the interval
            businessDays -= fullWeekCount + fullWeekCount;

            return businessDays;
        }

    }
}
