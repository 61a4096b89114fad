/*
 * Builds an empty, typed DataTable for user records and holds a shared log4net logger for the
 * class.
 */
using System;
using System.Data;
using log4net;

namespace AccessUtils
{
    public static class AccessUtils
    {
        #region public fields
        /// <summary>
        /// Created once when the class is first used and shared by every caller.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(typeof(AccessUtils));
        #endregion

        #region public methods

        /// <summary>
        /// An empty table with a column for each user field that a device's SetUserInfo takes.
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            // Rows added later must fit the column types: EnrollNumber and Privilege take ints,
            // Enabled and HasAccess take bools, and StartTime and EndTime take plain strings
            // rather than DateTime.
            DataTable table = new DataTable("UserInformation");
            table.Columns.Add("EnrollNumber", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Password", typeof(string));
            table.Columns.Add("Privilege", typeof(int));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("RFIDCardNumber", typeof(string));
            table.Columns.Add("HasAccess", typeof(bool));
            table.Columns.Add("Group", typeof(string));
            table.Columns.Add("StartTime", typeof(string));
            table.Columns.Add("EndTime", typeof(string));
            return table;
        }

        #endregion
    }
}
