// Stand-in for the host program's database manager, on a SQLite file: the host is not in this repository.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;

using DralaRex.ScaleManager;

namespace DralaRex.DatabaseManager
{
    public interface IDBConnection
    {
        ConnectionState State { get; set; }

        bool RepeatCheck(string table, string column, string value);

        DbDataAdapter GetDbDataAdapter(string table);

        void ConnectionOpen();

        void ConnectionClose();
    }

    public class DBConnection : IDBConnection
    {
        private readonly SQLiteConnection _connection;

        // Opens the database file and runs the schema script on it.
        public DBConnection(string databaseFile, string schemaScript)
        {
            this._connection = new SQLiteConnection("Data Source=" + databaseFile);
            this.ConnectionOpen();
            using (SQLiteCommand command = new SQLiteCommand(File.ReadAllText(schemaScript), this._connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public ConnectionState State { get; set; }

        public bool RepeatCheck(string table, string column, string value)
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM " + table + " WHERE " + column + " = @value", this._connection))
            {
                command.Parameters.AddWithValue("@value", value);
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        public DbDataAdapter GetDbDataAdapter(string table)
        {
            SQLiteDataAdapter adapter = new SQLiteDataAdapter("SELECT * FROM " + table, this._connection);
            adapter.InsertCommand = new SQLiteCommandBuilder(adapter).GetInsertCommand();
            return adapter;
        }

        public void ConnectionOpen()
        {
            this._connection.Open();
            this.State = this._connection.State;
        }

        public void ConnectionClose()
        {
            this._connection.Close();
            this.State = this._connection.State;
        }
    }

    public abstract class AbstractNewFormatTable
    {
        protected string _tableName;
        protected internal string _scaleType;
        protected IDBConnection _dbConnection;
        protected DbDataAdapter _dbDataAdapter;

        protected AbstractNewFormatTable(IDBConnection dbConnection)
        {
            this._dbConnection = dbConnection;
        }

        public abstract bool InsertData(IStruct recvData, string sequenceNumber, ref string display);

        protected abstract DbDataAdapter GetDbDataAdapter();

        // Appends the command's parameter values as one comma-joined line to name + ".csv".
        protected void WriteCSV(string name, DbCommand command)
        {
            File.AppendAllText(name + ".csv", string.Join(",", command.Parameters.Cast<DbParameter>().Select(parameter => Convert.ToString(parameter.Value))) + Environment.NewLine);
        }
    }

    public interface IDatabase
    {
        bool InsertData(IStruct recvData, string sequenceNumber, string scaleType, ref string display);
    }

    public class NewFormatDatabase : IDatabase
    {
        private readonly AbstractNewFormatTable[] _tables;

        public NewFormatDatabase(params AbstractNewFormatTable[] tables)
        {
            this._tables = tables;
        }

        // Hands the record to the table of its scale type.
        public bool InsertData(IStruct recvData, string sequenceNumber, string scaleType, ref string display)
        {
            foreach (AbstractNewFormatTable table in this._tables)
            {
                if (table._scaleType == scaleType)
                {
                    return table.InsertData(recvData, sequenceNumber, ref display);
                }
            }

            display = "No table for scale type " + scaleType;
            return false;
        }
    }
}
