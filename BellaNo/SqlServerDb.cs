/*
 * Wraps one SQL Server connection and one local transaction opened on it, so that every statement,
 * scalar query and select run through an instance joins that same transaction. The constructor
 * connects with the static DbMironex string. Callers then issue Execute, ExecuteScalar or Select
 * and finish with Commit or Rollback. Dispose closes the connection, and SQL Server rolls back any
 * work that was not committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace BellaNo
{
    public class SqlServerDb : IDisposable
    {
        /// <summary>
        /// Shared by every command and reader this class builds; it is replaced whenever Connect
        /// runs.
        /// </summary>
        private SqlConnection _connection;
        /// <summary>
        /// Begun right after the connection opens. Each command must be given it, because SqlClient
        /// refuses to run a command without it while the connection has a pending local
        /// transaction.
        /// </summary>
        private SqlTransaction _transaction;

        /// <summary>
        /// Connection string used by the constructor and the parameterless Connect, so it must be
        /// set before any instance is created.
        /// </summary>
        public static string DbMironex
        {
            get;
            set;
        }

        public static string DbTelemetrix
        {
            get;
            set;
        }

        /// <summary>
        /// Opens the connection at once, so construction throws if DbMironex is unset or the server
        /// cannot be reached.
        /// </summary>
        public SqlServerDb()
        {
            this.Connect();
        }

        public void Connect()
        {
            // Errors from closing an earlier connection are swallowed so that reconnecting can
            // still proceed.
            try
            {
                this.Disconnect();
            }
            catch
            {
            }
            this._connection = new SqlConnection(DbMironex);
            if (this._connection.State != ConnectionState.Open)
            {
                this._connection.Open();
                this._transaction = this._connection.BeginTransaction();
            }
        }

        /// <summary>
        /// Same as Connect, but uses the caller's connection string instead of DbMironex and leaves
        /// DbMironex unchanged.
        /// </summary>
        public void Connect(string stringConnection)
        {
            try
            {
                this.Disconnect();
            }
            catch
            {
            }
            this._connection = new SqlConnection(stringConnection);
            if (this._connection.State != ConnectionState.Open)
            {
                this._connection.Open();
                this._transaction = this._connection.BeginTransaction();
            }
        }

        /// <summary>
        /// Closing the connection discards any uncommitted work. The fields are not cleared
        /// afterwards.
        /// </summary>
        public void Disconnect()
        {
            if (this._connection != null)
            {
                this._connection.Close();
            }
            if (this._transaction != null)
            {
                this._transaction.Dispose();
            }
        }

        /// <summary>
        /// A transaction commits once. Later commands would still carry the finished transaction,
        /// so a new Connect is needed to get a fresh one.
        /// </summary>
        public void Commit()
        {
            this._transaction.Commit();
        }

        public void Rollback()
        {
            if (this._transaction != null)
            {
                this._transaction.Rollback();
            }
        }

        public void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Returns true only when at least one row is affected. An UPDATE matching 0 rows, or a
        /// statement under SET NOCOUNT ON (which reports -1), returns false.
        /// </summary>
        public bool Execute(string sql, CommandType CommandType = CommandType.Text)
        {
            IDbCommand dbCommand = new SqlCommand();
            dbCommand.Connection = this._connection;
            dbCommand.Transaction = this._transaction;
            dbCommand.CommandText = sql;
            dbCommand.CommandType = CommandType;
            Debug.WriteLine(sql);
            return dbCommand.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Runs the statements one after another on a single command, always as text, and ignores
        /// row counts. If one statement throws, the earlier statements stay pending in the
        /// transaction.
        /// </summary>
        public bool Execute(params string[] sqls)
        {
            IDbCommand dbCommand = new SqlCommand();
            dbCommand.Connection = this._connection;
            dbCommand.Transaction = this._transaction;
            foreach (string text in sqls)
            {
                dbCommand.CommandText = text;
                dbCommand.ExecuteNonQuery();
                // This overload logs each statement after it runs, whereas the others log before
                // running.
                Debug.WriteLine(text);
            }
            return true;
        }

        public bool Execute(string sql, Dictionary<string, object> colParams, CommandType CommandType = CommandType.Text)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = this._connection;
            sqlCommand.CommandType = CommandType;
            sqlCommand.CommandText = sql;
            sqlCommand.Transaction = this._transaction;
            foreach (KeyValuePair<string, object> current in colParams)
            {
                // A null value becomes DBNull.Value, because SqlClient treats a parameter whose
                // Value is null as not supplied.
                sqlCommand.Parameters.Add(new SqlParameter(current.Key, current.Value ?? DBNull.Value));
            }
            Debug.WriteLine(sql);
            return sqlCommand.ExecuteNonQuery() > 0;
        }

        public bool Execute(string sql, List<SqlParameter> colParams, CommandType CommandType = CommandType.Text)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = this._connection;
            sqlCommand.CommandType = CommandType;
            sqlCommand.CommandText = sql;
            sqlCommand.Transaction = this._transaction;
            // A SqlParameter can belong to only one command's collection, so passing the same list
            // to a second command throws.
            sqlCommand.Parameters.AddRange(colParams.ToArray());
            Debug.WriteLine(sql);
            return sqlCommand.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Returns the first column of the first row. It gives null when there are no rows and
        /// DBNull.Value when that column is NULL.
        /// </summary>
        public object ExecuteScalar(string sql, CommandType CommandType = CommandType.Text)
        {
            IDbCommand dbCommand = new SqlCommand();
            dbCommand.Connection = this._connection;
            dbCommand.CommandType = CommandType;
            dbCommand.CommandText = sql;
            dbCommand.Transaction = this._transaction;
            Debug.WriteLine(sql);
            return dbCommand.ExecuteScalar();
        }

        public object ExecuteScalar(string sql, Dictionary<string, object> param, CommandType CommandType = CommandType.Text)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = this._connection;
            foreach (KeyValuePair<string, object> current in param)
            {
                SqlParameter sqlParameter = new SqlParameter(current.Key, current.Value);
                // Applies the same null-to-DBNull mapping as the Execute overload, here after the
                // parameter has been constructed.
                if (current.Value == null)
                {
                    sqlParameter.IsNullable = true;
                    sqlParameter.Value = DBNull.Value;
                }
                sqlCommand.Parameters.Add(sqlParameter);
            }
            sqlCommand.CommandType = CommandType;
            sqlCommand.CommandText = sql;
            sqlCommand.Transaction = this._transaction;
            Debug.WriteLine(sql);
            return sqlCommand.ExecuteScalar();
        }

        public object ExecuteScalar(string sql, List<SqlParameter> param, CommandType CommandType = CommandType.Text)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = this._connection;
            sqlCommand.Parameters.AddRange(param.ToArray());
            sqlCommand.CommandType = CommandType;
            sqlCommand.CommandText = sql;
            sqlCommand.Transaction = this._transaction;
            Debug.WriteLine(sql);
            return sqlCommand.ExecuteScalar();
        }

        /// <summary>
        /// Lets callers build their own commands on the shared connection. Such commands must also
        /// be given GetTransaction() to run.
        /// </summary>
        public SqlConnection GetConnection()
        {
            return this._connection;
        }

        public SqlTransaction GetTransaction()
        {
            return this._transaction;
        }

        /// <summary>
        /// Goes through the unparameterised GetReader, so the query runs with day-first date
        /// parsing. The parameterised Select overloads do not get this.
        /// </summary>
        public DataTable Select(string sql)
        {
            DataTable dataTable = new DataTable();
            dataTable.Load(this.GetReader(sql, this.GetConnection()));
            Debug.WriteLine(sql);
            return dataTable;
        }

        public DataTable Select(string sql, Dictionary<string, object> colParams, CommandType cmdType = CommandType.Text)
        {
            DataTable dataTable = new DataTable();
            dataTable.Load(this.GetReader(sql, this.GetConnection(), colParams, cmdType));
            Debug.WriteLine(sql);
            return dataTable;
        }

        public DataTable Select(string sql, List<SqlParameter> colParams, CommandType cmdType = CommandType.Text)
        {
            DataTable dataTable = new DataTable();
            dataTable.Load(this.GetReader(sql, this.GetConnection(), colParams, cmdType));
            Debug.WriteLine(sql);
            return dataTable;
        }

        /// <summary>
        /// Replaces only the connection; _transaction stays the one begun by the last Connect.
        /// </summary>
        public void SetConnection(SqlConnection connection)
        {
            this._connection = connection;
        }

        private IDataReader GetReader(string sql, SqlConnection connection)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = connection;
            // The prefix makes ambiguous date literals in the SQL text parse as day, month, year.
            // For example, '01/02/…' means 1 February. The default text command type lets the two
            // statements run as one batch.
            sqlCommand.CommandText = "set dateformat dmy;  " + sql;
            sqlCommand.Transaction = this._transaction;
            return sqlCommand.ExecuteReader();
        }

        private IDataReader GetReader(string sql, SqlConnection connection, Dictionary<string, object> colParams, CommandType cmdType = CommandType.Text)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = connection;
            sqlCommand.CommandType = cmdType;
            sqlCommand.CommandText = sql;
            sqlCommand.Transaction = this._transaction;
            foreach (KeyValuePair<string, object> current in colParams)
            {
                // A null value is sent as DBNull so it reaches the query as SQL NULL rather than
                // as a missing parameter.
                sqlCommand.Parameters.Add(new SqlParameter(current.Key, current.Value ?? DBNull.Value));
            }
            return sqlCommand.ExecuteReader();
        }

        private IDataReader GetReader(string sql, SqlConnection connection, List<SqlParameter> colParams, CommandType cmdType = CommandType.Text)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = connection;
            sqlCommand.CommandType = cmdType;
            sqlCommand.CommandText = sql;
            sqlCommand.Transaction = this._transaction;
            // Reuses the caller's parameter objects directly, so the same ownership rule applies
            // as in the List overload of Execute.
            sqlCommand.Parameters.AddRange(colParams.ToArray());
            return sqlCommand.ExecuteReader();
        }
    }
}
