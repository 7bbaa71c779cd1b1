/*
 * Builds the empty DataTable layouts that carry user records and attendance movements between the
 * device connectors and the rest of the program. Each method creates a new named table, adds typed
 * columns and returns it without rows, so every call gives an independent table. The column names
 * are the keys callers must use when filling or reading rows, and a value of the wrong type is
 * refused by the column.
 */
using System;
using System.Data;

namespace AccessUtils
{
    /// <summary>
    /// The DataTable layouts the device connectors fill and the program reads.
    /// </summary>
    public static class AccessUtils
    {
        /// <summary>
        /// One row per user: the user's data, with the fingerprints, faces and palms as tables of their own.
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            DataTable table = new DataTable("UserInformation");
            table.Columns.Add("userId", typeof(string));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("password", typeof(string));
            table.Columns.Add("privilege", typeof(int));
            table.Columns.Add("enabled", typeof(bool));
            table.Columns.Add("card", typeof(string));
            // The column is typed DataTable, so each user row carries a whole nested table in this
            // cell rather than a reference to rows elsewhere.
            table.Columns.Add("fingers", typeof(DataTable));
            // Nothing here ties this flag to the contents of the fingers table; whoever fills a
            // row has to keep the two consistent.
            table.Columns.Add("hasFingerprint", typeof(bool));
            table.Columns.Add("group", typeof(int));
            table.Columns.Add("faces", typeof(DataTable));
            table.Columns.Add("palms", typeof(DataTable));
            return table;
        }

        public static DataTable GenerateFingerTable()
        {
            DataTable table = new DataTable("Fingers");
            table.Columns.Add("index", typeof(int));
            table.Columns.Add("pathOfTemplate", typeof(string));
            // The length is stored apart from templateBytes, so it is only as accurate as the code
            // that fills the row.
            table.Columns.Add("templateLen", typeof(int));
            table.Columns.Add("templateBytes", typeof(byte[]));
            return table;
        }

        public static DataTable GenerateFacesTable()
        {
            DataTable table = new DataTable("Faces");
            table.Columns.Add("index", typeof(int));
            table.Columns.Add("pathOfImage", typeof(string));
            table.Columns.Add("imageLen", typeof(int));
            table.Columns.Add("imageData", typeof(byte[]));
            table.Columns.Add("numOfTemplate", typeof(int));
            table.Columns.Add("flag", typeof(int));
            table.Columns.Add("templateBytes", typeof(byte[]));
            return table;
        }

        /// <summary>
        /// One row per attendance movement.
        /// </summary>
        public static DataTable GenerateGeneralLogTable()
        {
            DataTable table = new DataTable("GeneralLog");
            table.Columns.Add("userId", typeof(string));
            table.Columns.Add("eventCode", typeof(int));
            table.Columns.Add("verifyMode", typeof(int));
            table.Columns.Add("cardNumber", typeof(string));
            // The column takes a DateTime, so a device timestamp has to be converted before the
            // row is added.
            table.Columns.Add("dateTime", typeof(DateTime));
            table.Columns.Add("doorNumber", typeof(string));
            table.Columns.Add("tnaKey", typeof(int));
            table.Columns.Add("workCode", typeof(int));
            return table;
        }
    }
}
