/*
 * Runs SQL Server commands for callers that pass either a connection string or an existing
 * SqlConnection. The string-based overloads create a connection, hand it to the matching
 * connection-based overload and dispose it afterwards. The connection-based overloads open the
 * connection when needed and leave it open for the caller to close. Overloads without parameters
 * pass an empty list, and overloads without a command type pick text for ExecuteNonQuery and
 * stored procedure for ExecuteNonProcedure. ExecuteProcedure fills a DataSet, while
 * ExecuteNonQuery returns the command's return value as an int.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Helpers.Database
{
    /// <summary>
    /// Holds no fields, so separate calls share only what the caller passes in, such as a
    /// connection.
    /// </summary>
    public static class HelperDatabase
    {
        public static DataSet ExecuteProcedure(string procedure, string connectionString)
        {
            return HelperDatabase.ExecuteProcedure(procedure, new List<SqlParameter>(), connectionString);
        }

        public static DataSet ExecuteProcedure(string procedure, List<SqlParameter> parameters, string connectionString)
        {
            SqlConnection dbConnection = new SqlConnection(connectionString);
            DataSet dataSource;
            try
            {
                dataSource = HelperDatabase.ExecuteProcedure(procedure, parameters, dbConnection);
            }
            finally
            {
                // Dispose closes the connection that was created and opened for this single call,
                // also when the call throws.
                dbConnection.Dispose();
            }

            return dataSource;
        }

        public static DataSet ExecuteProcedure(string procedure, SqlConnection dbConnection)
        {
            return HelperDatabase.ExecuteProcedure(procedure, new List<SqlParameter>(), dbConnection);
        }

        /// <summary>
        /// The connection is opened when it is not already open but is never closed here, so the
        /// caller keeps ownership of it. Each result set the procedure returns becomes one
        /// DataTable in the DataSet, so a procedure that returns no rows sets gives an empty
        /// DataSet.
        /// </summary>
        public static DataSet ExecuteProcedure(string procedure, List<SqlParameter> parameters, SqlConnection dbConnection)
        {
            DataSet dataSource = new DataSet();

            if (dbConnection.State != ConnectionState.Open)
            {
                //Membuka Koneksi Database
                dbConnection.Open();
            }

            SqlCommand dbCommand = new SqlCommand();
            dbCommand.Connection = dbConnection;
            dbCommand.CommandText = procedure;
            dbCommand.CommandType = CommandType.StoredProcedure;

            // With stored procedures, SqlClient binds parameters by name, so each ParameterName
            // must match a parameter of the procedure.
            foreach (SqlParameter parameter in parameters)
            {
                dbCommand.Parameters.Add(parameter);
            }


            SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
            // The connection is already open, so the adapter uses it as it is and leaves it open
            // after filling.
            dataAdapter.Fill(dataSource);

            dataAdapter.Dispose();
            dbCommand.Dispose();

            return dataSource;
        }

        /// <summary>
        /// Here the query argument is a stored procedure name, because the command type is fixed to
        /// StoredProcedure.
        /// </summary>
        public static int ExecuteNonProcedure(string query, string connectionString)
        {
            return HelperDatabase.ExecuteNonQuery(query, connectionString, System.Data.CommandType.StoredProcedure);
        }

        public static int ExecuteNonProcedure(string query, List<SqlParameter> parameters, string connectionString)
        {
            return HelperDatabase.ExecuteNonQuery(query, parameters, connectionString, System.Data.CommandType.StoredProcedure);
        }

        public static int ExecuteNonProcedure(string query, List<SqlParameter> parameters, SqlConnection dbConnection)
        {
            return HelperDatabase.ExecuteNonQuery(query, parameters, dbConnection, System.Data.CommandType.StoredProcedure);
        }

        public static int ExecuteNonProcedure(string query, SqlConnection dbConnection)
        {
            return HelperDatabase.ExecuteNonQuery(query, dbConnection, System.Data.CommandType.StoredProcedure);
        }

        /// <summary>
        /// Runs the query as plain SQL text with no parameters.
        /// </summary>
        public static int ExecuteNonQuery(string query, string connectionString)
        {
            return HelperDatabase.ExecuteNonQuery(query, connectionString, System.Data.CommandType.Text);
        }
        public static int ExecuteNonQuery(string query, string connectionString, System.Data.CommandType cmdType)
        {
            return HelperDatabase.ExecuteNonQuery(query, new List<SqlParameter>(), connectionString, cmdType);
        }

        public static int ExecuteNonQuery(string query, List<SqlParameter> parameters, string connectionString)
        {
            return HelperDatabase.ExecuteNonQuery(query, parameters, connectionString, System.Data.CommandType.Text);
        }
        public static int ExecuteNonQuery(string query, List<SqlParameter> parameters, string connectionString, System.Data.CommandType cmdType)
        {
            SqlConnection dbConnection = new SqlConnection(connectionString);

            int execution;
            try
            {
                execution = HelperDatabase.ExecuteNonQuery(query, parameters, dbConnection, cmdType);
            }
            finally
            {
                // Dispose closes the connection that was created for this single call, also when
                // the call throws.
                dbConnection.Dispose();
            }

            return execution;
        }

        public static int ExecuteNonQuery(string query, SqlConnection dbConnection)
        {
            return HelperDatabase.ExecuteNonQuery(query, dbConnection, System.Data.CommandType.Text);
        }
        public static int ExecuteNonQuery(string query, SqlConnection dbConnection, System.Data.CommandType cmdType)
        {
            return HelperDatabase.ExecuteNonQuery(query, new List<SqlParameter>(), dbConnection, cmdType);
        }

        public static int ExecuteNonQuery(string query, List<SqlParameter> parameters, SqlConnection dbConnection)
        {
            return HelperDatabase.ExecuteNonQuery(query, parameters, dbConnection, System.Data.CommandType.Text);
        }
        /// <summary>
        /// Every ExecuteNonQuery and ExecuteNonProcedure overload ends up here. As with
        /// ExecuteProcedure, the connection is opened when needed and left open.
        /// </summary>
        public static int ExecuteNonQuery(string query, List<SqlParameter> parameters, SqlConnection dbConnection, System.Data.CommandType cmdType)
        {
            if (dbConnection.State != ConnectionState.Open)
            {
                //Membuka Koneksi Database
                dbConnection.Open();
            }

            SqlCommand dbCommand = new SqlCommand();
            dbCommand.Connection = dbConnection;
            dbCommand.CommandText = query;
            dbCommand.CommandType = cmdType;

            foreach (SqlParameter parameter in parameters)
            {
                dbCommand.Parameters.Add(parameter);
            }

            // This parameter receives the value of a RETURN statement. It is added after the
            // caller's parameters, so it never takes the place of one of them.
            SqlParameter returnValue = new SqlParameter();
            returnValue.Direction = ParameterDirection.ReturnValue;
            dbCommand.Parameters.Add(returnValue);

            // The affected-row count that ExecuteNonQuery returns is discarded. The method's
            // result comes from the return-value parameter instead, so callers must not read it as
            // a row count.
            dbCommand.ExecuteNonQuery();

            dbCommand.Dispose();

            // A null Value gives 0. Otherwise the value is converted, so a procedure ending with
            // RETURN 5 yields 5.
            return (returnValue.Value == null) ? 0 : Convert.ToInt32(returnValue.Value);
        }
    }
}
