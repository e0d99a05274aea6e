// Stand-in for Microsoft.ApplicationBlocks.Data (not served by any registry). SqlHelper runs stored
// procedures with positional values; it hands on to MySqlConnector, as MariaDB stands in for SQL Server.
using System;
using System.Data;
using MySqlConnector;

namespace Microsoft.ApplicationBlocks.Data
{
    public static class SqlHelper
    {
        /// <summary>Runs the procedure and returns its reader; the connection closes with the reader.</summary>
        public static IDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            try
            {
                connection.Open();
                return CreateCommand(connection, spName, parameterValues).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                return CreateCommand(connection, spName, parameterValues).ExecuteNonQuery();
            }
        }

        /// <summary>Gives the values to the procedure's parameters in their declared order.</summary>
        static MySqlCommand CreateCommand(MySqlConnection connection, string spName, object[] parameterValues)
        {
            MySqlCommand command = new MySqlCommand(spName, connection) { CommandType = CommandType.StoredProcedure };
            MySqlCommandBuilder.DeriveParameters(command);
            for (int i = 0; i < parameterValues.Length; i++)
            {
                command.Parameters[i].Value = parameterValues[i] ?? DBNull.Value;
            }
            return command;
        }
    }
}
