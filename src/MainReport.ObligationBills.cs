/*
 * Builds Oracle SQL text for three billing reports and runs it. One path sends two query strings
 * to a stored procedure and loads the returned cursors into a DataSet; the other two paths run a
 * single query through ExecuteDataTable. Values go into the SQL as literals: strings pass through
 * EscapeReportSqlText, and numbers and DateTime values are formatted straight in. Each public
 * method reports through the ref lcErrorMessage. On success it holds "OK" plus the query. On
 * failure it holds the stack trace, plus the query when lbReturnError is set, and the exception is
 * then rethrown.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal. For example,
        /// O'Neil becomes O''Neil. Null is returned unchanged.
        /// </summary>
        private static string EscapeReportSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns two tables for one firm and date window. TblClBill holds the bill rows joined to
        /// the client name. TblClBillSum holds bill totals per year and month. The monthly query
        /// does not join the client master, so its rows come from the bill summary table alone.
        /// </summary>
        public DataSet GetReportDataForClientWiseBillSummary(Int64 vFirmnumber, string vClientid, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string[] vtablenames;
            string lcvadaquery = string.Empty;
            string inc_query_server = string.Empty;
            DbCommand cmd = null;
            DataSet outds = null;
            try
            {
                outds = new DataSet();

                lcvadaquery = "select TBLCDSLBILLSUMMARY.nfirmnumber,TBLCDSLBILLSUMMARY.cclientboid, TBLCDSLCLMAST.cclientname,TBLCDSLBILLSUMMARY.dbilldate, TBLCDSLBILLSUMMARY.cbillnumber, TBLCDSLBILLSUMMARY.dstarttransactiondate, ";
                lcvadaquery += "  TBLCDSLBILLSUMMARY.dendtransactiondate, TBLCDSLBILLSUMMARY.nbillamount ";
                lcvadaquery += " from TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY,TBLCDSLCLMAST ";
                // A bill is kept only if its start date is on or after vFromdate and its end date
                // is on or before vTodate, so a period that crosses either bound is dropped. The
                // .NET mask needs uppercase MM for month, because lowercase mm means minutes; the
                // Oracle mask 'dd/mm/yyyy' reads the same text as day, month and year.
                lcvadaquery += string.Format(" where  TBLCDSLBILLSUMMARY.dstarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcvadaquery += string.Format(" and TBLCDSLBILLSUMMARY.dendtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcvadaquery += string.Format(" and TBLCDSLBILLSUMMARY.nfirmnumber = {0} ", vFirmnumber);
                lcvadaquery += " and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ";
                lcvadaquery += " and TBLCDSLBILLSUMMARY.cclientboid=TBLCDSLCLMAST.cclientboid ";
                // Zero and negative bill amounts are left out of both the detail and the monthly
                // queries.
                lcvadaquery += "  and TBLCDSLBILLSUMMARY.nbillamount > 0 ";
                // A null, empty or whitespace client id adds no client filter, so all clients of
                // the firm are returned.
                if (!(string.IsNullOrWhiteSpace(vClientid)))
                {
                    lcvadaquery += string.Format(" and TBLCDSLBILLSUMMARY.cclientboid = '{0}' ", EscapeReportSqlText(vClientid));
                }
                lcvadaquery += "  order by TBLCDSLBILLSUMMARY.dbilldate ";

                // Oracle pads the 'Month' name to a fixed width, and sorting by name would be
                // alphabetical. For that reason the ORDER BY uses columns 1 and 4, the year and
                // the two-digit month number.
                inc_query_server = " select  to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'yyyy') as cyear,  ";
                inc_query_server += " to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'Month') as cmonthname, sum(TBLCDSLBILLSUMMARY.nbillamount) as namount,  ";
                inc_query_server += " to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'MM') as   cmonth  ";
                inc_query_server += " from TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY  ";
                inc_query_server += " where TBLCDSLBILLSUMMARY.nbillamount > 0  ";
                inc_query_server += string.Format(" and TBLCDSLBILLSUMMARY.nfirmnumber = {0}  ", vFirmnumber);
                inc_query_server += string.Format(" and TBLCDSLBILLSUMMARY.dstarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                inc_query_server += string.Format(" and TBLCDSLBILLSUMMARY.dendtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                if (!(string.IsNullOrWhiteSpace(vClientid)))
                {
                    inc_query_server += string.Format("  and TBLCDSLBILLSUMMARY.cclientboid = '{0}' ", EscapeReportSqlText(vClientid));
                }
                inc_query_server += " group by to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'yyyy'),  ";
                inc_query_server += "        to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'Month'),  ";
                inc_query_server += "        to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'MM')  ";
                inc_query_server += " order by 1, 4 ";

                // The firm filter is already written into both query texts; the numeric firm
                // parameter itself is passed as 0.
                cmd = OraConnection.GetStoredProcCommand("dpcdsl.pk_executequeryutils.sp_getclientbillquery");
                OraConnection.AddInParameter(cmd, "infirmnumber", DbType.Int64, 0);
                OraConnection.AddInParameter(cmd, "icclientaddr", DbType.String, lcvadaquery);
                OraConnection.AddInParameter(cmd, "icclientstatus1", DbType.String, inc_query_server);
                // The third query text is a fixed one-row select from dual.
                OraConnection.AddInParameter(cmd, "icclientstatus2", DbType.String, "select 'a' as cst from dual ");
                DALDatabase.AddCursor(cmd, "cur_out_first_table");
                DALDatabase.AddCursor(cmd, "cur_out_second_table");
                DALDatabase.AddCursor(cmd, "cur_out_third_table");
                // These names are applied to the loaded result sets in order. The first cursor
                // becomes TblClBill and the second becomes TblClBillSum, so reordering the cursors
                // or the names swaps the tables.
                vtablenames = new string[] { "TblClBill", "TblClBillSum" };

                OraConnection.LoadDataSet(cmd, outds, vtablenames);
                // The success text is "OK" followed directly by the detail query, with no
                // separator.
                lcErrorMessage = "OK" + lcvadaquery.ToString();
                return outds;
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // Only the monthly summary query text is appended here; the detail query is
                    // not.
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + inc_query_server.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// Lists the firm's clients with a capitalised status description by matching the client
        /// status code to the status table. The rows are ordered by client id.
        /// </summary>
        public DataTable GetObligationbillClList(int vFirmnumber,string vUsername,string vFinancialyear,string vLogin, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcvadaquery = null;
            try
            {
                lcvadaquery = new StringBuilder();
                // AppendFormat is also used for fixed text. Adding a literal { or } to these
                // strings would throw FormatException unless the brace is doubled.
                lcvadaquery.AppendFormat(" select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid, TBLCDSLCLMAST.cclientname, ");
                lcvadaquery.AppendFormat(" TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription from TBLCDSLCLMAST,TBLCDSLDPSTATUS  ");
                lcvadaquery.AppendFormat(" where TBLCDSLCLMAST.nfirmnumber= {0} ", vFirmnumber);
                lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.cclientstatus=TBLCDSLDPSTATUS.cdpstatus ");
                // Only the exact value "Y" (case-sensitive) limits clients to allowed branches;
                // any other value, null included, returns every client of the firm. The allowed
                // branches are those listed for the operator in tblCdslInetuser for the financial
                // year, joined by UNION with sub-branches where Callowdplogin is 'Y'. UNION drops
                // duplicate branch codes.
                if (vLogin == "Y")
                {
                    // The IN subquery opens its parenthesis here and closes it in the next append,
                    // so both appends must stay together.
                    lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeReportSqlText(vFinancialyear), vFirmnumber, EscapeReportSqlText(vUsername));
                    lcvadaquery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeReportSqlText(vUsername));
                }
                lcvadaquery.AppendFormat(" order by TBLCDSLCLMAST.cclientboid");
                // The message is set before the query runs, so a failure while executing replaces
                // it in the catch block.
                lcErrorMessage = "OKQuery : " + lcvadaquery.ToString();
                return this.ExecuteDataTable(lcvadaquery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcvadaquery.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// Sums unbilled obligation charges for each client in a date range. Each client total is
        /// the rate plus every tax column plus stamp duty, with nvl turning null columns into 0.
        /// Branch names come from tblcdslbrmast, and round-off rules come from the firm's
        /// tblcdslparameter row.
        /// </summary>
        public DataTable GetObligationbillMain(int vFirmnumber,string vFromdate,string vTodate,string vboid,string vUsername,string vFinancialyear,string vLogin, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcvadaquery = null;
            try
            {
                lcvadaquery = new StringBuilder();
                // decode turns round-off option 1 into 0 decimal places and any other value into
                // -1, which means rounding to tens. A total of 1234.56 becomes 1235 with option 1,
                // or 1230 otherwise.
                lcvadaquery.AppendFormat("  with tblparam as (select tblcdslparameter.nfirmnumber,tblcdslparameter.croundoffbillamount, decode(nroundoffoption, 1, 0, -1) as nroundoffoption from tblcdslparameter ");
                lcvadaquery.AppendFormat(" where nfirmnumber =  {0} )  ", vFirmnumber);
                lcvadaquery.AppendFormat(" select TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.Cbranchcode,tblcdslbrmast.cbranchname, ");
                lcvadaquery.AppendFormat(" case  when croundoffbillamount = 'Y' then ");
                lcvadaquery.AppendFormat(" round(sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied,0)+(nvl(TBLCDSLOBLIGETORYBILL.nservicetax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv,0)) "); 
                lcvadaquery.AppendFormat(" +(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv,0))+(nvl(TBLCDSLOBLIGETORYBILL.ncgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nsgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nigststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nugststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala,0))+(nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0))) , nroundoffoption) ");
                lcvadaquery.AppendFormat(" else sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied,0)+(nvl(TBLCDSLOBLIGETORYBILL.nservicetax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv,0)) "); 
                lcvadaquery.AppendFormat(" +(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv,0))+(nvl(TBLCDSLOBLIGETORYBILL.ncgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nsgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nigststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nugststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala,0))+(nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0)))  end as nbillamt, ");
                // nroundoff is the rounded total minus the raw total when croundoffbillamount is
                // 'Y', and 0 otherwise. So nbillamt always equals the raw total plus nroundoff.
                // For example, 1234.56 rounded to tens gives 1230 and a round-off of -4.56.
                lcvadaquery.AppendFormat(" case when croundoffbillamount = 'Y' then ");
                lcvadaquery.AppendFormat(" round(sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied,0)+(nvl(TBLCDSLOBLIGETORYBILL.nservicetax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv,0)) ");
                lcvadaquery.AppendFormat(" +(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv,0))+(nvl(TBLCDSLOBLIGETORYBILL.ncgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nsgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nigststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nugststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala,0))+(nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0))) , nroundoffoption) ");
                lcvadaquery.AppendFormat(" - sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied,0)+(nvl(TBLCDSLOBLIGETORYBILL.nservicetax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv,0)) ");
                lcvadaquery.AppendFormat(" +(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv,0))+(nvl(TBLCDSLOBLIGETORYBILL.ncgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nsgststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nigststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nugststax,0))+(nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala,0))+(nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0))) else 0 end as nroundoff ");
                lcvadaquery.AppendFormat(" from TBLCDSLOBLIGETORYBILL,TBLCDSLCLMAST,tblcdslbrmast,tblparam ");
                lcvadaquery.AppendFormat(" where TBLCDSLCLMAST.nfirmnumber= {0} ", vFirmnumber);
                lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLOBLIGETORYBILL.nfirmnumber ");
                lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblparam.nfirmnumber ");
                lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLOBLIGETORYBILL.cclientboid ");
                lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.Cbranchcode=tblcdslbrmast.Cbranchcode ");
                // Only transactions still marked as not billed ('N') are totalled.
                lcvadaquery.AppendFormat(" and TBLCDSLOBLIGETORYBILL.ctransactionbilled='N' ");
                // vFromdate and vTodate are passed in as text and must already be dd/mm/yyyy. Any
                // other form makes to_date fail when the query runs, and that error reaches the
                // catch block below.
                lcvadaquery.AppendFormat(" and TBLCDSLOBLIGETORYBILL.dtransactiondate>= to_date('{0}', 'dd/mm/yyyy')  ", EscapeReportSqlText(vFromdate));
                lcvadaquery.AppendFormat(" and TBLCDSLOBLIGETORYBILL.dtransactiondate<= to_date('{0}', 'dd/mm/yyyy')  ", EscapeReportSqlText(vTodate));
                if (!(string.IsNullOrWhiteSpace(vboid)))
                {
                    lcvadaquery.AppendFormat(" and TBLCDSLOBLIGETORYBILL.cclientboid = '{0}'   ", EscapeReportSqlText(vboid));
                }
                if (vLogin == "Y")
                {
                    // This is the same branch restriction as in the client list. The subquery's
                    // parenthesis closes in the next append.
                    lcvadaquery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeReportSqlText(vFinancialyear), vFirmnumber, EscapeReportSqlText(vUsername));
                    lcvadaquery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeReportSqlText(vUsername));
                }
                // croundoffbillamount and nroundoffoption are used outside the sums in the CASE
                // expressions, so they must appear in the GROUP BY.
                lcvadaquery.AppendFormat(" group by TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.Cbranchcode,tblcdslbrmast.cbranchname,croundoffbillamount,nroundoffoption ");
                lcvadaquery.AppendFormat(" order by TBLCDSLOBLIGETORYBILL.cclientboid");
                lcErrorMessage = "OKQuery : " + lcvadaquery.ToString();
                return this.ExecuteDataTable(lcvadaquery.ToString());
            }
            catch (Exception ex)
            {
                // lcvadaquery is created before anything else in the try block, so it is set
                // whenever the catch block appends it.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcvadaquery.ToString();
                }
                throw;
            }
        }
    }
}
