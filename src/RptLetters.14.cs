using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        DataSet loDataSet = new DataSet();

        struct lcQueryList
        {
            public string lcQuery;
            public string lcTableName;
        }

        private void ExecuteQueryUsingThread(List<lcQueryList> lcList)
        {
            int liStepsleft = lcList.Count;
            foreach (lcQueryList lcItemList in lcList)
            {
                string lcNewQuery = lcItemList.lcQuery;
                string lcTableName = lcItemList.lcTableName;
                Thread Process = new Thread(() => { ExecuteQuery(lcNewQuery, false, lcTableName); });
                Process.Start();
            }
            while (loDataSet.Tables.Count != liStepsleft)
            {
            }
        }

        private void ExecuteQuery(string lcQuery, bool lbReturnError, string lcTableName = null)
        {
            string lcErrorMessage = "";
            try
            {
                DataTable loTe = ExecuteDataTable(lcQuery.ToString());
                loTe.TableName = lcTableName;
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
