/*
 * Keeps a working copy of the Reports.mdb Access database in the Results folder. It runs SQL
 * against that copy through the Jet OLE DB provider, opening and closing a new connection for each
 * statement. SetUpDatabase must run after FileManager.SetupFolders and before any command, because
 * ConnectionString reads ReportsDatabase.
 */
using System;
using System.IO;
using System.Data.OleDb;

namespace NEvolutionMetrics
{
    class DatabaseManager
    {
        static FileInfo m_ReportsDatabase;

        internal static void SetUpDatabase()
        {
            string filename = "Reports.mdb";
            string newDatabasePath = FileManager.Directories.Results.FullName + "\\" + filename;
            // An existing database is kept, so results from earlier runs survive; the Clear
            // methods empty only the tables that a stage is about to refill.
            if (!File.Exists(newDatabasePath))
            {
                File.Copy(FileManager.Directories.Templates.FullName + "\\" + filename, newDatabasePath, true);
            }

            m_ReportsDatabase = new FileInfo(newDatabasePath);
        }

        internal static FileInfo ReportsDatabase
        {
            get { return m_ReportsDatabase; }
        }

        internal static void ClearNDependData()
        {
            ExecuteDatabaseCommand("DELETE FROM AssemblyMetric");
            ExecuteDatabaseCommand("DELETE FROM MethodMetric");
            ExecuteDatabaseCommand("DELETE FROM TypeMetric");
        }

        internal static void ClearSvnData()
        {
            ExecuteDatabaseCommand("DELETE FROM Revision");
            ExecuteDatabaseCommand("DELETE FROM Change");
        }

        internal static string ConnectionString
        {
            get { return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ReportsDatabase.FullName; }        
        }

        internal static void ExecuteDatabaseCommand(String CommandString)
        {
            OleDbConnection dbConn = new OleDbConnection(ConnectionString);
            OleDbCommand dbCommand = new OleDbCommand(CommandString, dbConn);
            dbConn.Open();
            try
            {
                dbCommand.ExecuteNonQuery();
            }
            finally
            {
                dbConn.Close();
            }
        }

        /// <summary>
        /// OLE DB binds parameters by position, not by name, so Values must follow the order of the
        /// ? marks; a null value is sent as an empty string.
        /// </summary>
        internal static void ExecuteDatabaseCommand(String CommandString, params object[] Values)
        {
            OleDbConnection dbConn = new OleDbConnection(ConnectionString);
            OleDbCommand dbCommand = new OleDbCommand(CommandString, dbConn);
            foreach (object value in Values)
                dbCommand.Parameters.AddWithValue("?", value ?? "");
            dbConn.Open();
            try
            {
                dbCommand.ExecuteNonQuery();
            }
            finally
            {
                dbConn.Close();
            }
        }
    }
}
