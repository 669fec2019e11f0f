/*
 * Looks up ISIN codes with their short names: GetISIN builds one select, pairs it with its table
 * name in a query list, runs it through ExecuteQueryUsingThread and returns the shared loDataSet
 * field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using Ionic.Zip;
using System.Linq;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        public DataSet GetISIN(string visin, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQuery = null;
            try
            {

                #region "Query Generation : Shares"

                lcQuery = " select CISINCODE,cisinshortname from TBLCDSLISIN";
                // A null, empty or whitespace code adds no filter, so every row comes back.
                if (!string.IsNullOrWhiteSpace(visin))
                {
                    // Single quotes are doubled so the value stays inside the SQL literal; AB'C
                    // becomes 'AB''C'.
                    lcQuery += string.Format(" where cisincode = '{0}' ", visin.Replace("'", "''"));
                }
                #endregion
                lcErrorMessage = "OK";
                #region "all table list for query execution"


                List<lcQueryList> lcQueryCommandList = new List<lcQueryList>();
                lcQueryList lcSingleQuery = new lcQueryList();
                lcSingleQuery.lcQuery = lcQuery.ToString();

                lcSingleQuery.lcTableName = "TBLCDSLISIN";

                lcQueryCommandList.Add(lcSingleQuery);

                #endregion
                lcErrorMessage = "OK";
                // With lbReturnError set, the message also carries the query text.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query 1 : " + lcQuery.ToString();
                }
                ExecuteQueryUsingThread(lcQueryCommandList);
                return loDataSet;

            } catch (Exception ex) {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                // After recording the stack trace in the message, the original exception is
                // rethrown unchanged.
                throw;
            }
        }
    }
}
