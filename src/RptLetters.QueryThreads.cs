/*
 * Runs several report queries at once, one thread each, and collects the results as named tables
 * in the shared loDataSet field. ExecuteQueryUsingThread resets the field, starts the threads and
 * spins until every table has arrived or one thread has failed. It then rethrows that failure on
 * the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Shared across calls on this instance: it is replaced at the start of each
        /// ExecuteQueryUsingThread run, and the report methods return this object itself.
        /// </summary>
        DataSet loDataSet = new DataSet();

        struct lcQueryList
        {
            public string lcQuery;
            public string lcTableName;
        }

        private void ExecuteQueryUsingThread(List<lcQueryList> lcList)
        {
            int liStepsleft = lcList.Count;
            Exception loThreadError = null;
            loDataSet = new DataSet();
            foreach (lcQueryList lcItemList in lcList)
            {
                string lcNewQuery = lcItemList.lcQuery;
                string lcTableName = lcItemList.lcTableName;
                Thread Process = new Thread(() =>
                {
                    try { ExecuteQuery(lcNewQuery, false, lcTableName); }
                    catch (Exception ex) { Interlocked.CompareExchange(ref loThreadError, ex, null); }
                });
                Process.Start();
            }
            // Spins without sleeping. The loop ends once the table count matches the query count,
            // or as soon as any thread records an exception.
            while (loDataSet.Tables.Count != liStepsleft && Volatile.Read(ref loThreadError) == null)
            {
            }
            // Capture keeps the worker's stack trace when the exception is rethrown here, and
            // callers copy that trace into their error message.
            if (loThreadError != null) ExceptionDispatchInfo.Capture(loThreadError).Throw();
        }

        private void ExecuteQuery(string lcQuery, bool lbReturnError, string lcTableName = null)
        {
            string lcErrorMessage = "";
            try
            {
                DataTable loTe = ExecuteDataTable(lcQuery.ToString());
                loTe.TableName = lcTableName;
                // The lock keeps Tables.Add calls from different threads from running at the same
                // time.
                lock (loDataSet)
                {
                    loDataSet.Tables.Add(loTe);
                }
            }
            catch (System.Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }
    }
}
