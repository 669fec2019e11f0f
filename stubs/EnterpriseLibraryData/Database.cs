// Stand-in for the Enterprise Library data block's Database class (Microsoft.Practices.EnterpriseLibrary.Data),
// which the package registry does not serve. Only the members that TelraVio calls are here; each hands its
// work to ADO.NET through the DbProviderFactory of the configured provider.
using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>A database reached through one connection string and one ADO.NET provider factory.</summary>
    public abstract class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory dbProviderFactory;

        protected Database(string connectionString, DbProviderFactory dbProviderFactory)
        {
            this.connectionString = connectionString;
            this.dbProviderFactory = dbProviderFactory;
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(CommandType.StoredProcedure, storedProcedureName);
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(CommandType.Text, query);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>Runs the command and fills one table of the DataSet per result set, named in order.</summary>
        public void LoadDataSet(DbCommand command, DataSet dataSet, string[] tableNames)
        {
            using (DbDataAdapter adapter = dbProviderFactory.CreateDataAdapter())
            using (OpenConnection(command))
            {
                for (int i = 0; i < tableNames.Length; i++)
                {
                    adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
                }
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
                command.Connection = null;
            }
        }

        /// <summary>Runs the command; the connection closes with the reader.</summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection connection = OpenConnection(command);
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private DbCommand CreateCommand(CommandType commandType, string commandText)
        {
            DbCommand command = dbProviderFactory.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>Opens a connection to the database and gives it to the command.</summary>
        private DbConnection OpenConnection(DbCommand command)
        {
            DbConnection connection = dbProviderFactory.CreateConnection();
            try
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                command.Connection = connection;
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }

    /// <summary>A Database for any ADO.NET provider.</summary>
    public class GenericDatabase : Database
    {
        public GenericDatabase(string connectionString, DbProviderFactory dbProviderFactory)
            : base(connectionString, dbProviderFactory)
        {
        }
    }
}
