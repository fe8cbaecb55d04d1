/*
 * Wraps a DbConnection and sends SQL text through CreateCommand, which formats the statement with
 * String.Format, raises ExecuteStatement with the final text and attaches the stored transaction
 * when there is one. Only one transaction is held at a time: BeginTransaction stores it, and
 * Commit or Rollback clears it, throwing InvalidOperationException when none is stored. Open must
 * be called before any statement runs. GetDatabases, DatabaseExists, Use and GetServerVersion rely
 * on SQL Server system views, the use command and SERVERPROPERTY.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

namespace Syvidex.Data
{
    /// <summary>
    /// Database class
    /// </summary>
    public class Database : IDatabase
    {
        private DbConnection conn;
        private DatabaseExecuteEventHandler onexecutestatement;
        private DatabaseTraceEventHandler ontrace;
        /// <summary>
        /// Trace events are raised only while this is true.
        /// </summary>
        private bool trace = false;

        public bool EnableTracing
        {
            get { return trace; }
            set { trace = value; }
        }

        public event DatabaseExecuteEventHandler ExecuteStatement
        {
            add { onexecutestatement += value; }
            remove { onexecutestatement -= value; }
        }

        public event DatabaseTraceEventHandler Trace
        {
            add { ontrace += value; }
            remove { ontrace -= value; }
        }

        private DbTransaction trans = null;

        public Database(DbConnection conn)
        {
            this.conn = conn;
        }

        public ConnectionState State
        {
            get { return conn.State; }
        }

        public DbConnection Connection
        {
            get { return conn; }
        }

        private void OnExecuteStatement(string statement)
        {
            if (onexecutestatement != null)
                onexecutestatement(this, new DatabaseExecuteEventArgs(conn.DataSource, conn.Database, statement));
        }

        /// <summary>
        /// Needs both EnableTracing and at least one subscriber; ExecuteStatement fires whatever
        /// this flag says.
        /// </summary>
        protected void OnTrace(string message)
        {
            if (EnableTracing)
                if (ontrace != null)
                    ontrace(this, new DatabaseTraceEventArgs(message));
        }

        private DbCommand CreateCommand(string statement, params object[] args)
        {
            // String.Format runs even with no arguments, so a literal brace in the statement must
            // be written doubled; for example ("use [{0}]", "Sales") yields "use [Sales]".
            string query = String.Format(statement, args);
            // Handlers see the formatted text before the command is created or run.
            OnExecuteStatement(query);
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            // Commands created while a transaction is stored join it.
            if (trans!=null)
                cmd.Transaction=trans;
            return cmd;
        }

        #region IDatabase Members

        public void Dispose()
        {
            // Only closes the connection; the DbConnection object remains, and Open can be called
            // again.
            Close();
        }

        public virtual void Open()
        {
            conn.Open();
        }

        public virtual void Close()
        {
            conn.Close();
        }

        public void Execute(string statement, params object[] args)
        {
            CreateCommand(statement, args).ExecuteNonQuery();
        }

        public IQueryReader Query(string statement, params object[] args)
        {
            return new QueryReader(this.QueryReader(statement, args));
        }

        public IDataReader QueryReader(string statement, params object[] args)
        {
            // The caller owns the returned reader and must dispose it.
            return CreateCommand(statement, args).ExecuteReader();
        }

        public object QueryScalar(string statement, params object[] args)
        {
            return CreateCommand(statement, args).ExecuteScalar();
        }

        public void BeginTransaction()
        {
            // Replaces any transaction already stored, without committing or rolling it back.
            trans = conn.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (trans != null)
            {
                trans.Commit();
                // Cleared so that later commands run outside a transaction.
                trans = null;
            }
            else
                throw new InvalidOperationException("There is no active transaction.");
        }

        public void RollbackTransaction()
        {
            if (trans != null)
            {
                trans.Rollback();
                trans = null;
            }
            else
                throw new InvalidOperationException("There is no active transaction.");
        }

        public string[] GetDatabases()
        {
            List<string> databases = new List<string>();
            string query;
            // A major version below 9 uses sysdatabases and later versions use sys.databases; a
            // failed version query gives 0.0 and so takes the first branch.
            if (GetServerVersion().Major < 9)
                query = "select name from sysdatabases";
            else
                query = "select name from sys.databases";
            using (IQueryReader q=this.Query(query))
            {
                while (q.Read())
                    databases.Add(q.GetString("name"));
            }
            return databases.ToArray();
        }
        #endregion

        public bool DatabaseExists(string name)
        {
            foreach (string d in GetDatabases())
            {
                // Ordinal and case-insensitive, so "sales" matches "Sales".
                if (d.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public void Use(string name)
        {
            // Doubling "]" keeps the name inside one bracketed identifier: "a]b" becomes "use
            // [a]]b]".
            this.Execute("use [{0}]", name == null ? null : name.Replace("]", "]]"));
        }

        public Version GetServerVersion()
        {
            try
            {
                // ProductVersion is a dotted "major.minor.build.revision" string; any failure,
                // including a null result or a bad format, returns 0.0 instead of throwing.
                return new Version((string)QueryScalar("select SERVERPROPERTY('ProductVersion')"));
            }
            catch
            {
                return new Version(0, 0);
            }
        }
    }

    public class DatabaseExecuteEventArgs : EventArgs
    {
        public string DataSource { get; private set; }
        public string Database { get; private set; }
        public string Statement { get; private set; }

        public DatabaseExecuteEventArgs(string datasource, string database, string statement)
        {
            this.DataSource = datasource;
            this.Database = database;
            this.Statement = statement;
        }
    }

    public class DatabaseTraceEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public DatabaseTraceEventArgs(string message)
        {
            // Local time at creation of the event args, which is when OnTrace raises the event.
            TimeStamp = DateTime.Now;
            Message = message;
        }
    }
}
