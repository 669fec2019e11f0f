using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Data.Common;

namespace TelraVio
{
    /// <summary>Helpers for the stored procedure commands of the report classes.</summary>
    public static class DALDatabase
    {
        /// <summary>Adds an output parameter of that name which returns a cursor.</summary>
        public static void AddCursor(DbCommand loCommand, string lcCursorName)
        {
            DbParameter loParameter = loCommand.CreateParameter();
            loParameter.ParameterName = lcCursorName;
            loParameter.Direction = ParameterDirection.Output;
            if (loParameter is OracleParameter loOracleParameter)
            {
                loOracleParameter.OracleDbType = OracleDbType.RefCursor;
            }
            loCommand.Parameters.Add(loParameter);
        }
    }
}
