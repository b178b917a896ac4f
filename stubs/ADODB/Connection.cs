// Replaces the ADODB COM library (Microsoft ActiveX Data Objects): Connection, handing on to System.Data.OleDb
// with the same connection strings (Provider=Microsoft.ACE.OLEDB.12.0 / SQLNCLI11). OLE DB runs on Windows only.
using System;
using System.Data.OleDb;

[assembly: System.Runtime.Versioning.SupportedOSPlatform("windows")]
// DbUpdates reads the database schema through the OleDb connection underneath.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DbUpdates")]

namespace ADODB
{
    public class Connection
    {
        internal OleDbConnection Db;
        internal OleDbTransaction Tx;

        public string ConnectionString { get; private set; } = "";

        public int State => Db != null && Db.State != System.Data.ConnectionState.Closed ? (int)ObjectStateEnum.adStateOpen : (int)ObjectStateEnum.adStateClosed;

        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            if (!string.IsNullOrEmpty(ConnectionString))
                this.ConnectionString = ConnectionString;
            string cs = this.ConnectionString;
            if (!string.IsNullOrEmpty(UserID))
                cs += ";User ID=" + UserID + ";Password=" + Password;
            Db = new OleDbConnection(cs);
            Db.Open();
        }

        public void Close()
        {
            Tx?.Dispose();
            Tx = null;
            Db?.Close();
            Db = null;
        }

        public void Execute(string CommandText, out object RecordsAffected, int Options = -1)
        {
            using OleDbCommand cmd = NewCommand(CommandText);
            RecordsAffected = cmd.ExecuteNonQuery();
        }

        public void BeginTrans()
        {
            Tx = Db.BeginTransaction();
        }

        public void CommitTrans()
        {
            Tx.Commit();
            Tx = null;
        }

        public void RollbackTrans()
        {
            Tx.Rollback();
            Tx = null;
        }

        // A command on this connection, inside its open transaction if there is one.
        internal OleDbCommand NewCommand(string sql)
        {
            if (Db == null)
                throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            return new OleDbCommand(sql, Db, Tx);
        }
    }

    public class ConnectionClass : Connection
    {
    }
}
