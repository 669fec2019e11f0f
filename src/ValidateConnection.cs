using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;

namespace TelraVio
{
    /// <summary>
    /// The base class of the report classes: it opens the database named by the connectionStrings entry
    /// "OraConnection" of the program's configuration file, through the provider that the entry's
    /// providerName names, and runs the query text that the report classes build.
    /// </summary>
    public class ValidateConnection
    {
        private const string lcConnectionName = "OraConnection";

        private static readonly object loLogLock = new object();
        private Database loOraConnection;

        static ValidateConnection()
        {
            DbProviderFactories.RegisterFactory("Oracle.ManagedDataAccess.Client", OracleClientFactory.Instance);
        }

        /// <summary>The configured database; set to null, it is opened again on the next use.</summary>
        protected Database OraConnection
        {
            get
            {
                if (loOraConnection == null)
                {
                    ConnectionStringSettings loSettings = ConfigurationManager.ConnectionStrings[lcConnectionName];
                    if (loSettings == null)
                    {
                        throw new ConfigurationErrorsException("The configuration file has no connectionStrings entry named " + lcConnectionName + ".");
                    }
                    loOraConnection = new GenericDatabase(loSettings.ConnectionString, DbProviderFactories.GetFactory(loSettings.ProviderName));
                }
                return loOraConnection;
            }
            set
            {
                loOraConnection = value;
            }
        }

        /// <summary>Runs the query text on the database and returns its table.</summary>
        protected DataTable ExecuteDataTable(string lcQuery)
        {
            Database loDatabase = OraConnection;
            DbCommand loCommand = loDatabase.GetSqlStringCommand(lcQuery);
            using (IDataReader loReader = loDatabase.ExecuteReader(loCommand))
            {
                DataTable loTable = new DataTable();
                loTable.Load(loReader);
                return loTable;
            }
        }

        /// <summary>Appends the text to TelraVio.log beside the program.</summary>
        public static void WriteLog(string lcText)
        {
            lock (loLogLock)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "TelraVio.log"), lcText);
            }
        }
    }
}
