/*
 * Builds Oracle SQL text for three reports and runs it through helpers inherited from
 * ValidateConnection: off-market buyer registrations from tblcdsloffmktbuyers, and buyer link
 * activations from tblcdslbuyeractivation. Each query joins its source table to tblcdslclmast to
 * get the client name, then adds filters for client BOID, firm number and, when the caller is a
 * branch user, the branch codes that user may see. OffmktBuyersData sends both queries as one
 * batch and returns a DataSet. DPU9Data and OffmktBuyersRegData each run one query and return a
 * DataTable. All three report through lcErrorMessage: "OK" on success, or a stack trace plus SQL
 * on failure, in which case they return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region OffmktBuyersData
        /// <summary>
        /// Returns both datasets together: the buyer registration query as table "TblMain" and the
        /// activation query (with no date range) as "TblDPU9". Passing null for vClientboid or a
        /// value of zero or less for vFirmnumber drops that filter.
        /// </summary>
        public DataSet OffmktBuyersData(long vFirmnumber, string vClientboid, string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Created before the try block so the catch block can still append whatever SQL was
            // built when an exception occurred.
            StringBuilder loSqlBuilder = new StringBuilder();
            StringBuilder loSqlBuilder1;

            string lcCondition = string.Empty;
            try
            {
                loSqlBuilder = new StringBuilder();

                // The match is exact and case-sensitive: only "Y" adds the branch filter, so "y"
                // or null leaves the report unfiltered by branch.
                if (vIsBranch == "Y")
                {
                    // This fragment opens the IN subquery's parenthesis and leaves it unclosed;
                    // the next line's union closes it, so the two parts must always be appended
                    // together. Single quotes in the user and year values are doubled so each
                    // value stays inside its SQL literal.
                    lcCondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear?.Replace("'", "''"), vFirmnumber, vUsername?.Replace("'", "''"));
                    // Allowed branches are the union of the user's branches for the financial year
                    // and the sub-branches flagged Callowdplogin='Y'. vFirmnumber is used here
                    // even when it is 0 or less, so with vFirmnumber 0 the firm filter is skipped
                    // but both subqueries still compare nfirmnumber=0.
                    lcCondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername?.Replace("'", "''"));
                }

                // Uses a plain inner join, so buyer rows without a matching tblcdslclmast row are
                // left out.
                loSqlBuilder.AppendFormat("select tblcdsloffmktbuyers.nfirmnumber, tblcdsloffmktbuyers.cclientboid,tblcdslclmast.cclientname, tblcdsloffmktbuyers.cbuyerboid, tblcdsloffmktbuyers.cbuyerbotype, tblcdsloffmktbuyers.cbuyerpanexmptionflag, tblcdsloffmktbuyers.cbuyerpan,tblcdsloffmktbuyers.CUPLOADSTATUS ");
                loSqlBuilder.AppendFormat("  from tblcdsloffmktbuyers ,tblcdslclmast   ");
                loSqlBuilder.AppendFormat(" where tblcdsloffmktbuyers.nfirmnumber=TBLCDSLCLMAST.nfirmnumber      ");
                loSqlBuilder.AppendFormat(" and tblcdsloffmktbuyers.CCLIENTBOID=TBLCDSLCLMAST.CCLIENTBOID         ");
                if (vClientboid != null)
                {
                    loSqlBuilder.AppendFormat("   and tblcdsloffmktbuyers.cclientboid  = '{0}' ", vClientboid.Replace("'", "''"));
                }
                // A firm number of zero or less returns rows from every firm, apart from the
                // branch restriction above.
                if (vFirmnumber > 0)
                {
                    loSqlBuilder.AppendFormat("   and tblcdsloffmktbuyers.nfirmnumber  = {0} ", vFirmnumber);
                }
                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    loSqlBuilder.AppendFormat("{0}", lcCondition);
                }


                // The second query rebuilds lcCondition from scratch because the first string was
                // already consumed. The text comes out the same as before.
                loSqlBuilder1 = new StringBuilder();
                lcCondition = string.Empty;
                if (vIsBranch == "Y")
                {
                    lcCondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear?.Replace("'", "''"), vFirmnumber, vUsername?.Replace("'", "''"));
                    lcCondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername?.Replace("'", "''"));
                }

                loSqlBuilder1.AppendFormat("select tblcdslbuyeractivation.nfirmnumber, tblcdslbuyeractivation.nsequenceno, tblcdslbuyeractivation.cclientboid,tblcdslclmast.cclientname, tblcdslbuyeractivation.csellerpan, tblcdslbuyeractivation.cbuyerboid, tblcdslbuyeractivation.cbuyerpan,tblcdslbuyeractivation.cactivedelinked, tblcdslbuyeractivation.dsetupdate, tblcdslbuyeractivation.dlinkactivateddate, tblcdslbuyeractivation.dotpdatetime, tblcdslbuyeractivation.cuserid,tblcdslbuyeractivation.csellerpanexemptionflag, tblcdslbuyeractivation.cbuyerpanexemptionflag, tblcdslbuyeractivation.ctransactionsource, tblcdslbuyeractivation.nbatchno ");
                loSqlBuilder1.AppendFormat("  from tblcdslbuyeractivation ,tblcdslclmast   ");
                // The Oracle (+) marks an outer join, so activations with no client master row are
                // kept and their cclientname is null. When the branch filter applies, though, such
                // rows drop out, because a null cbranchcode cannot match the IN list.
                loSqlBuilder1.AppendFormat(" where tblcdslbuyeractivation.nfirmnumber=TBLCDSLCLMAST.nfirmnumber(+)      ");
                loSqlBuilder1.AppendFormat(" and tblcdslbuyeractivation.CCLIENTBOID=TBLCDSLCLMAST.CCLIENTBOID(+)         ");
                if (vClientboid != null)
                {
                    loSqlBuilder1.AppendFormat("   and tblcdslbuyeractivation.cclientboid  = '{0}' ", vClientboid.Replace("'", "''"));
                }
                if (vFirmnumber > 0)
                {
                    loSqlBuilder1.AppendFormat("   and tblcdslbuyeractivation.nfirmnumber  = {0} ", vFirmnumber);
                }
                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    loSqlBuilder1.AppendFormat("{0}", lcCondition);
                }


                List<lcQueryList> loQueryList = new List<lcQueryList>();
                lcQueryList loHoldDetail;
                loHoldDetail = new lcQueryList();
                lcQueryList loHoldSmtDetail;
                loHoldSmtDetail = new lcQueryList();


                // The table names set here become the DataTable names inside the returned DataSet,
                // which callers look up by name.
                loHoldDetail.lcQuery = loSqlBuilder.ToString();
                loHoldDetail.lcTableName = "TblMain";

                loHoldSmtDetail.lcQuery = loSqlBuilder1.ToString();
                loHoldSmtDetail.lcTableName = "TblDPU9";


                loQueryList.Add(loHoldDetail);
                loQueryList.Add(loHoldSmtDetail);


                // Both queries are handed over in one call. The method then returns the loDataSet
                // field rather than a value from this call, so the result depends on what that
                // helper stores there.
                ExecuteQueryUsingThread(loQueryList);

                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // Only the first query's SQL is appended here; the TblDPU9 query text is not
                    // included.
                    lcErrorMessage = "OK" + loSqlBuilder.ToString();
                }
                return loDataSet;
            }
            catch (Exception err)
            {
                // A failure returns null with the stack trace and the SQL text built so far. The
                // exception message itself is not included.
                lcErrorMessage = err.StackTrace.ToString() + " " + loSqlBuilder.ToString();
                return null;
            }
        }
        #endregion OffmktBuyersData
        #region DPU9Data
        /// <summary>
        /// Returns the same buyer activation rows as the TblDPU9 table in OffmktBuyersData, limited
        /// to a dsetupdate range. The filter rules for client BOID, firm number and branch are the
        /// same as in the other two methods.
        /// </summary>
        public DataTable DPU9Data(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vClientboid, string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder loSqlBuilder = new StringBuilder();

            string lcCondition = string.Empty;
            try
            {
                loSqlBuilder = new StringBuilder();

                if (vIsBranch == "Y")
                {
                    lcCondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear?.Replace("'", "''"), vFirmnumber, vUsername?.Replace("'", "''"));
                    lcCondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername?.Replace("'", "''"));
                }

                loSqlBuilder.AppendFormat("select tblcdslbuyeractivation.nfirmnumber, tblcdslbuyeractivation.nsequenceno, tblcdslbuyeractivation.cclientboid,tblcdslclmast.cclientname, tblcdslbuyeractivation.csellerpan, tblcdslbuyeractivation.cbuyerboid, tblcdslbuyeractivation.cbuyerpan,tblcdslbuyeractivation.cactivedelinked, tblcdslbuyeractivation.dsetupdate, tblcdslbuyeractivation.dlinkactivateddate, tblcdslbuyeractivation.dotpdatetime, tblcdslbuyeractivation.cuserid,tblcdslbuyeractivation.csellerpanexemptionflag, tblcdslbuyeractivation.cbuyerpanexemptionflag, tblcdslbuyeractivation.ctransactionsource, tblcdslbuyeractivation.nbatchno ");
                loSqlBuilder.AppendFormat("  from tblcdslbuyeractivation ,tblcdslclmast   ");
                loSqlBuilder.AppendFormat(" where tblcdslbuyeractivation.nfirmnumber=TBLCDSLCLMAST.nfirmnumber(+)      ");
                loSqlBuilder.AppendFormat(" and tblcdslbuyeractivation.CCLIENTBOID=TBLCDSLCLMAST.CCLIENTBOID(+)         ");
                // Each date is sent as a day/month/year string and read back by to_date with a
                // matching mask. The C# "MM" means month, while Oracle's "mm" is also month.
                loSqlBuilder.AppendFormat(" and tblcdslbuyeractivation.dsetupdate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                // to_date with no time part gives midnight at the start of vTodate, so the upper
                // bound is compared against that instant and not the end of the day. Any time part
                // in vFromdate or vTodate is dropped by the format.
                loSqlBuilder.AppendFormat(" and tblcdslbuyeractivation.dsetupdate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                if (vClientboid != null)
                {
                    loSqlBuilder.AppendFormat("   and tblcdslbuyeractivation.cclientboid  = '{0}' ", vClientboid.Replace("'", "''"));
                }
                if (vFirmnumber > 0)
                {
                    loSqlBuilder.AppendFormat("   and tblcdslbuyeractivation.nfirmnumber  = {0} ", vFirmnumber);
                }
                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    loSqlBuilder.AppendFormat("{0}", lcCondition);
                }

                // The error message is set to "OK" before the query runs. If ExecuteDataTable
                // throws, the catch block overwrites it.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + loSqlBuilder.ToString();
                }
                // The SQL text is built a second time here from the same builder, so it matches
                // the text placed in lcErrorMessage when lbReturnError is set.
                return ExecuteDataTable(loSqlBuilder.ToString());
            }
            catch (Exception err)
            {
                lcErrorMessage = err.StackTrace.ToString() + " " + loSqlBuilder.ToString();
                return null;
            }
        }
        #endregion DPU9Data
        #region OffmktBuyersRegData
        /// <summary>
        /// Runs the buyer registration query on its own, the same text as the TblMain query in
        /// OffmktBuyersData, and returns a single DataTable.
        /// </summary>
        public DataTable OffmktBuyersRegData(long vFirmnumber, string vClientboid, string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder loSqlBuilder = new StringBuilder();

            string lcCondition = string.Empty;
            try
            {
                loSqlBuilder = new StringBuilder();

                if (vIsBranch == "Y")
                {
                    lcCondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear?.Replace("'", "''"), vFirmnumber, vUsername?.Replace("'", "''"));
                    lcCondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername?.Replace("'", "''"));
                }

                // Uses an inner join to tblcdslclmast, unlike the outer join in the activation
                // queries. Only buyers whose client exists in the master table are returned.
                loSqlBuilder.AppendFormat("select tblcdsloffmktbuyers.nfirmnumber, tblcdsloffmktbuyers.cclientboid,tblcdslclmast.cclientname, tblcdsloffmktbuyers.cbuyerboid, tblcdsloffmktbuyers.cbuyerbotype, tblcdsloffmktbuyers.cbuyerpanexmptionflag, tblcdsloffmktbuyers.cbuyerpan,tblcdsloffmktbuyers.CUPLOADSTATUS ");
                loSqlBuilder.AppendFormat("  from tblcdsloffmktbuyers ,tblcdslclmast   ");
                loSqlBuilder.AppendFormat(" where tblcdsloffmktbuyers.nfirmnumber=TBLCDSLCLMAST.nfirmnumber      ");
                loSqlBuilder.AppendFormat(" and tblcdsloffmktbuyers.CCLIENTBOID=TBLCDSLCLMAST.CCLIENTBOID         ");
                if (vClientboid != null)
                {
                    loSqlBuilder.AppendFormat("   and tblcdsloffmktbuyers.cclientboid  = '{0}' ", vClientboid.Replace("'", "''"));
                }
                if (vFirmnumber > 0)
                {
                    loSqlBuilder.AppendFormat("   and tblcdsloffmktbuyers.nfirmnumber  = {0} ", vFirmnumber);
                }
                // lcCondition is non-empty only when vIsBranch is "Y". Otherwise only the join,
                // client and firm filters apply.
                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    loSqlBuilder.AppendFormat("{0}", lcCondition);
                }


                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + loSqlBuilder.ToString();
                }
                return ExecuteDataTable(loSqlBuilder.ToString());
            }
            catch (Exception err)
            {
                // Like the other methods, this returns null and sends the trace and partial SQL
                // back through lcErrorMessage.
                lcErrorMessage = err.StackTrace.ToString() + " " + loSqlBuilder.ToString();
                return null;
            }
        }
        #endregion OffmktBuyersRegData
    }
}
