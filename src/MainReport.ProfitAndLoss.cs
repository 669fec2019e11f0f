/*
 * Builds two Oracle queries over ledger rows of profit-and-loss account groups for one financial
 * year and an inclusive date range, optionally limited to one firm and one branch. One query sums
 * income accounts and the other sums expense accounts, each grouped and ordered by account code.
 * Both are labelled with table names and passed together to ExecuteQueryUsingThread. The method
 * then returns loDataSet, and reports the query text through lcErrorMessage.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {

        public DataSet GetDataForProfitAndLoss(long vFirmnumber, string vFinancialyear, DateTime vFromdate, DateTime vTodate, string vBranchCode, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcSql = string.Empty;
            string lcSql1 = string.Empty;

            try
            {
                DataSet loDs = new DataSet();

                // A null year or branch becomes an empty string, and each single quote is doubled
                // so the value stays inside its quoted SQL literal, e.g. O'Neil becomes O''Neil.
                string lcFinancialYear = (vFinancialyear ?? string.Empty).Replace("'", "''");
                string lcBranchCode = (vBranchCode ?? string.Empty).Replace("'", "''");

                // For income the balance is credits minus debits, so credits of 5000 and debits of
                // 1200 give 3800.
                lcSql = "select TBLCDSLLEDGER.caccountcode,TBLCDSLGENERALACCT.caccountname,nvl(sum(nledgercreditamt) - sum(nledgerdebitamt), '') as nbalance ";
                lcSql += "  From TBLCDSLLEDGER, TBLCDSLGENERALACCT, TBLCDSLACCOUNTGROUP ";
                lcSql += string.Format(" where ");
                // A firm number of zero or less adds no firm filter, so every firm is included.
                // The trailing "and" needs the join condition that always follows it.
                if (vFirmnumber > 0)
                    lcSql += string.Format(" TBLCDSLLEDGER.nfirmnumber = {0} and ", vFirmnumber);
                lcSql += string.Format(" TBLCDSLLEDGER.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber ");
                lcSql += string.Format(" and TBLCDSLLEDGER.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                lcSql += string.Format(" and TBLCDSLGENERALACCT.cgroupcode = TBLCDSLACCOUNTGROUP.caccountgroupcode ");
                lcSql += string.Format(" and TBLCDSLACCOUNTGROUP.cprofitloss_or_bsheet = 'P' ");
                lcSql += string.Format(" and TBLCDSLLEDGER.cfinancialyear = '{0}' ", lcFinancialYear);
                lcSql += string.Format(" and TBLCDSLACCOUNTGROUP.caccountgroupcode = 'INCOME' ");
                // The date is formatted as dd/MM/yyyy to match the dd/mm/yyyy mask given to
                // to_date. Both bounds are inclusive.
                lcSql += string.Format(" and TBLCDSLLEDGER.dledgerdate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcSql += string.Format(" and TBLCDSLLEDGER.dledgerdate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // The blank check uses the raw branch code, but the escaped copy is what goes into
                // the SQL.
                if (!string.IsNullOrWhiteSpace(vBranchCode))
                    lcSql += string.Format(" and TBLCDSLLEDGER.cbranchcode = '{0}' ", lcBranchCode);
                lcSql += string.Format(" group by TBLCDSLLEDGER.caccountcode, TBLCDSLGENERALACCT.caccountname ");
                lcSql += string.Format(" order by TBLCDSLLEDGER.caccountcode ");

                // For expenses the sign is reversed to debits minus credits, so a normal expense
                // account also comes out positive.
                lcSql1 = "select TBLCDSLLEDGER.caccountcode as caccountcode,TBLCDSLGENERALACCT.caccountname as caccountname,nvl(sum(nledgerdebitamt) - sum(nledgercreditamt), '') as nbalance ";
                lcSql1 += "From TBLCDSLLEDGER, TBLCDSLGENERALACCT, TBLCDSLACCOUNTGROUP ";
                lcSql1 += string.Format(" where ");
                if (vFirmnumber > 0)
                    lcSql1 += string.Format(" TBLCDSLLEDGER.nfirmnumber = {0} and ", vFirmnumber);
                lcSql1 += string.Format(" TBLCDSLLEDGER.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber ");
                lcSql1 += string.Format(" and TBLCDSLLEDGER.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                lcSql1 += string.Format(" and TBLCDSLGENERALACCT.cgroupcode = TBLCDSLACCOUNTGROUP.caccountgroupcode ");
                lcSql1 += string.Format(" and TBLCDSLACCOUNTGROUP.cprofitloss_or_bsheet = 'P' ");
                lcSql1 += string.Format(" and TBLCDSLLEDGER.cfinancialyear = '{0}' ", lcFinancialYear);
                // Only these three group codes count as expenses. Any other group code is left out
                // of both result sets.
                lcSql1 += string.Format(" and TBLCDSLACCOUNTGROUP.caccountgroupcode in  ('ADMEXPENSE', 'DUTTAX', 'EXPENSES') ");
                lcSql1 += string.Format(" and TBLCDSLLEDGER.dledgerdate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcSql1 += string.Format(" and TBLCDSLLEDGER.dledgerdate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                if (!string.IsNullOrWhiteSpace(vBranchCode))
                    lcSql1 += string.Format(" and TBLCDSLLEDGER.cbranchcode = '{0}' ", lcBranchCode);
                lcSql1 += string.Format(" group by TBLCDSLLEDGER.caccountcode, TBLCDSLGENERALACCT.caccountname ");
                lcSql1 += string.Format(" order by TBLCDSLLEDGER.caccountcode ");

                // Each query is paired with the table name its rows are reported under: TblCredit
                // for income and TblDebit for expenses.
                List<lcQueryList> loQueryList = new List<lcQueryList>();
                lcQueryList lcQueryList1;
                lcQueryList1 = new lcQueryList();
                lcQueryList1.lcQuery = lcSql.ToString();
                lcQueryList1.lcTableName = "TblCredit";

                lcQueryList lcQueryList2;
                lcQueryList2 = new lcQueryList();
                lcQueryList2.lcQuery = lcSql1.ToString();
                lcQueryList2.lcTableName = "TblDebit";

                loQueryList.Add(lcQueryList1);
                loQueryList.Add(lcQueryList2);

                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query 1 : " + lcSql.ToString() + Environment.NewLine + "Query 2 : " + lcSql1.ToString();
                }


                // Both queries are handed over in one list. The income query comes first and the
                // expense query second.
                ExecuteQueryUsingThread(loQueryList);


                // Once execution returns without throwing, the message always becomes OK followed
                // by both queries, replacing anything set earlier.
                lcErrorMessage = "OK" + Environment.NewLine + "Query 1 : " + lcSql.ToString() + Environment.NewLine + "Query 2 : " + lcSql1.ToString();

                if (lbReturnError)
                {
                    // With lbReturnError set, the message keeps both queries but gives them a
                    // single "Query :" label.
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcSql.ToString() + Environment.NewLine + lcSql1.ToString();
                }



                // loDataSet is not a local: it is the instance field, which ExecuteQueryUsingThread
                // took new for this call.
                return loDataSet;
            }
            catch (Exception ex)
            {
                // The caller's message receives the stack trace before the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSql.ToString() + Environment.NewLine + lcSql1.ToString();
                }

                throw;
            }
        }

    }
}
