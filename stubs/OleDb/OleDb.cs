// Stand-in for the Jet OLE DB provider behind System.Data.OleDb: the database named by the
// connection string's Data Source is opened as a SQLite database through Mono.Data.Sqlite, and
// every command, with its "?" parameters in order, runs there.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection Connection;

        public OleDbConnection(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                string[] pair = part.Split(new char[] { '=' }, 2);
                if (pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    Connection = new SqliteConnection("Data Source=" + pair[1].Trim());
            }
        }

        public void Open() { Connection.Open(); }

        public void Close() { Connection.Close(); }
    }

    public class OleDbCommand
    {
        readonly SqliteCommand m_Command;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            m_Command = new SqliteCommand(commandText, connection.Connection);
            Parameters = new OleDbParameterCollection(m_Command);
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery() { return m_Command.ExecuteNonQuery(); }
    }

    public class OleDbParameterCollection
    {
        readonly SqliteCommand m_Command;

        internal OleDbParameterCollection(SqliteCommand command) { m_Command = command; }

        /// <summary>
        /// OLE DB binds parameters by position, as SQLite binds "?"; the name is not used.
        /// </summary>
        public void AddWithValue(string name, object value)
        {
            m_Command.Parameters.Add(new SqliteParameter { Value = value });
        }
    }
}
