/*
 * Fetches the line items behind one bill number for a client BO id, fee code and date range, and
 * returns them as a DataTable. The SQL is built in one of two shapes. Fee code 910 reads
 * stamp-duty rows from TBLCDSLOBLIGETORYBILL; any other code reads billed rows from
 * TBLCDSLTRNHISTORYNEW, aggregated by GROUP BY. Both shapes return the same twelve column aliases
 * in the same order, so callers can treat the result alike. A shared tbluser clause supplies the
 * operator's cshowcdslchgsinbill flag, and the finished text is run through ExecuteDataTable.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using System.Net.Mime;
using System.Net.Mail;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// vFromDate and vToDate are text in dd/mm/yyyy form and are both inclusive. lcErrorMessage
        /// gets "OK" plus the SQL, or the query and stack trace on failure before the exception is
        /// rethrown.
        /// </summary>
        public System.Data.DataTable BillDetZoom(int vFirmNumber, string vBoid, long vBillno, int vFeescode, string vFromDate, string vToDate, string vuser, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder lcSqlStatement = null;
            try
            {
                // Only the fee code chooses the shape; the 910 branch does not filter on fee code
                // at all.
                if (vFeescode != 910)
                {
                    lcSqlStatement = new System.Text.StringBuilder();
                    // Takes the maximum flag across the operator's menu rows, matched ignoring
                    // case and surrounding spaces, giving one row per firm. If the operator has no
                    // row for the firm, the inner join to tbluser drops every line and an empty
                    // table is returned.
                    lcSqlStatement.AppendFormat(" with tbluser as (select tblcdslmenudet.nfirmnumber,max(tblcdslmenudet.cshowcdslchgsinbill) as cshowcdslchgsinbill from tblcdslmenudet ");
                    // The user CLLVL is looked up as operator DPCDSL; any other name has its
                    // quotes doubled before being spliced in.
                    lcSqlStatement.AppendFormat(" where trim(upper(tblcdslmenudet.coperator))=trim(upper('{0}')) and tblcdslmenudet.nfirmnumber={1} ", vuser == "CLLVL" ? "DPCDSL" : (vuser ?? string.Empty).Replace("'", "''"), vFirmNumber);
                    lcSqlStatement.AppendFormat(" group by tblcdslmenudet.nfirmnumber) ");
                    // When the transaction type is '-10', the row's own description is used in
                    // place of the fee master description.
                    lcSqlStatement.AppendFormat("Select TBLCDSLCOMPANY.ndpid,"
                                                                    + "TBLCDSLTRNHISTORYNEW.dTransactiondate,"
                                                                    + "TBLCDSLTRNHISTORYNEW.cIsincode,"
                                                                    + "TBLCDSLISIN.cIsinshortname,"
                                                                    + "TBLCDSLTRNHISTORYNEW.ncdsltransactionno,"
                                                                    + "case when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)='-10' then trim(TBLCDSLTRNHISTORYNEW.ccdsldescription) else TBLCDSLDPCLFEES.cFeesDescription end as cFeesDescription ,"
                                                                    + "TBLCDSLTRNHISTORYNEW.cDrcr,"
                                                                    + "sum(TBLCDSLTRNHISTORYNEW.nQuantity) as nquantity,"
                                                                    + "(NVL(sum(TBLCDSLTRNHISTORYNEW.nQuantity),0) * " );
                    // nvalue is quantity times ncdslrateapplicable when that rate is nonzero;
                    // otherwise it uses the rate from newclosingrate(...).getrate(). For example,
                    // 100 times 25.5 gives 2550. nRateApplied sums nmanualrate where it is nonzero
                    // and nrateapplied otherwise.
                    lcSqlStatement.AppendFormat(" decode(nvl(TBLCDSLTRNHISTORYNEW.ncdslrateapplicable, 0), 0,    "
                                                                                                    + "dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.dtransactiondate, parameter.cgetfacevalue, parameter.cgetlastclrate)"
                                                                                                    + ".getrate(), "
                                                                                                    + "  nvl(TBLCDSLTRNHISTORYNEW.ncdslrateapplicable, 0))) as nvalue, "
                                                                                                    + " sum(decode(nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0),0,nvl(TBLCDSLTRNHISTORYNEW.nrateapplied,0),nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0))) as nRateApplied,"
                                                                                                    + "sum(nvl(TBLCDSLTRNHISTORYNEW.ncdslcharges,0)) as ncdslcharges,"
                                                                                                    + "tbluser.cshowcdslchgsinbill ");
                    // The parameter subquery supplies each firm's face-value and last-close-rate
                    // settings, which are passed to newclosingrate.
                    lcSqlStatement.AppendFormat("From TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW,TBLCDSLISIN TBLCDSLISIN,TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser,  " 
                                                                                             + " (select TBLCDSLPARAMETER.nfirmnumber, cgetfacevalue, cgetlastclrate " 
                                                                                             + " from TBLCDSLPARAMETER " 
                                                                                             + " TBLCDSLPARAMETER) parameter ");

                    // The (+) outer join keeps rows with no fee master entry. Because any
                    // arithmetic with a null gives null in Oracle, a row where either rate is null
                    // fails the > 0 test.
                    lcSqlStatement.AppendFormat("Where TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfirmnumber=tbluser.nfirmnumber "
                                                                            + " and TBLCDSLTRNHISTORYNEW.nfirmnumber = parameter.nfirmnumber "
                                                                            + "and TBLCDSLTRNHISTORYNEW.nFeescode=TBLCDSLDPCLFEES.nFeescode(+) And (TBLCDSLTRNHISTORYNEW.nRateapplied + TBLCDSLTRNHISTORYNEW.nManualrate) > 0 "
                                                                            + "  And TBLCDSLTRNHISTORYNEW.cIsincode=TBLCDSLISIN.cIsincode ");

                    // A date string that does not fit the 'dd/mm/yyyy' mask makes Oracle raise an
                    // error, which reaches the catch block below.
                    lcSqlStatement.AppendFormat("And TBLCDSLTRNHISTORYNEW.cTransactionbilled='Y' And TBLCDSLTRNHISTORYNEW.dTransactiondate>=to_date('{0}' , 'dd/mm/yyyy') ", (vFromDate ?? string.Empty).Replace("'", "''"));
                    // The bill number is formatted into a quoted literal and converted back with
                    // to_number.
                    lcSqlStatement.AppendFormat("And TBLCDSLTRNHISTORYNEW.dTransactiondate<=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLTRNHISTORYNEW.nBillnumber=to_number('{1}') ", (vToDate ?? string.Empty).Replace("'", "''"), vBillno);
                    lcSqlStatement.AppendFormat("And TBLCDSLTRNHISTORYNEW.cClientboid='{0}' And TBLCDSLTRNHISTORYNEW.nFeescode='{1}' And TBLCDSLTRNHISTORYNEW.nFirmnumber='{2}' ", (vBoid ?? string.Empty).Replace("'", "''"), vFeescode, vFirmNumber);
                    // Every non-aggregated select expression must be listed here, so any column
                    // added to the select list needs a matching entry.
                    lcSqlStatement.AppendFormat("Group by TBLCDSLTRNHISTORYNEW.dTransactiondate,TBLCDSLTRNHISTORYNEW.cIsincode,TBLCDSLISIN.cIsinshortname,TBLCDSLTRNHISTORYNEW.ncdsltransactionno,TBLCDSLDPCLFEES.cFeesDescription,TBLCDSLTRNHISTORYNEW.cDrcr,TBLCDSLTRNHISTORYNEW.nQuantity,TBLCDSLTRNHISTORYNEW.ncdslRateapplicable,TBLCDSLTRNHISTORYNEW.nfirmnumber,TBLCDSLTRNHISTORYNEW.cexchangeid,TBLCDSLCOMPANY.ndpid, TBLCDSLTRNHISTORYNEW.ctransactiontype,TBLCDSLTRNHISTORYNEW.ccdsldescription,parameter.cgetfacevalue, parameter.cgetlastclrate,tbluser.cshowcdslchgsinbill ");
                    lcSqlStatement.AppendFormat("Order by TBLCDSLTRNHISTORYNEW.dTransactiondate,TBLCDSLISIN.cIsinshortname ");
                }
                else
                {
                    // The stamp-duty shape has no grouping and returns one row per record,
                    // filtered on nstampduty > 0 instead of the rate test.
                    lcSqlStatement = new System.Text.StringBuilder();  
                    lcSqlStatement.AppendFormat(" with tbluser as (select tblcdslmenudet.nfirmnumber,max(tblcdslmenudet.cshowcdslchgsinbill) as cshowcdslchgsinbill from tblcdslmenudet ");
                    lcSqlStatement.AppendFormat(" where trim(upper(tblcdslmenudet.coperator))=trim(upper('{0}')) and tblcdslmenudet.nfirmnumber={1} ", vuser == "CLLVL" ? "DPCDSL" : (vuser ?? string.Empty).Replace("'", "''"), vFirmNumber);
                    lcSqlStatement.AppendFormat(" group by tblcdslmenudet.nfirmnumber) ");
                    // Appends the stamp duty percentage to the description, for example "X ( stamp
                    // duty % 0.015 ) ". Oracle treats a null operand of || as empty, so the suffix
                    // appears even when the description is null.
                    lcSqlStatement.AppendFormat(" Select TBLCDSLCOMPANY.ndpid,TBLCDSLOBLIGETORYBILL.dTransactiondate,TBLCDSLOBLIGETORYBILL.cIsincode,TBLCDSLISIN.cIsinshortname,TBLCDSLOBLIGETORYBILL.ncdsltransactionno,"
                                                            + "case when trim(TBLCDSLOBLIGETORYBILL.ctransactiontype) = '-10' then "
                                                            + " trim(TBLCDSLOBLIGETORYBILL.ccdsldescription) else "
                                                            + " TBLCDSLDPCLFEES.cFeesDescription  end"
                                                            + "||' ( stamp duty % '"
                                                            + "||trim(to_char(TBLCDSLOBLIGETORYBILL.nstampdutypercentage))||"
                                                            + "' ) ' as cFeesDescription,   "
                                                            + " TBLCDSLOBLIGETORYBILL.cDrcr,"
                                                            + "TBLCDSLOBLIGETORYBILL.nQuantity "
                                                            + " as nquantity,"
                                                            + "(NVL( "
                                                            + "(TBLCDSLOBLIGETORYBILL.nQuantity)"
                                                            + ", 0) * "
                                                            + "decode("
	                                                        + "nvl(TBLCDSLOBLIGETORYBILL.ncdslrateapplicable, 0),"
                                                            +"0,"
		                                                    + "dpcdsl.newclosingrate("
                                                            +"TBLCDSLOBLIGETORYBILL.cisincode,"
                                                            +" TBLCDSLOBLIGETORYBILL.dtransactiondate,"
                                                            +" parameter.cgetfacevalue,"
                                                            +" parameter.cgetlastclrate) "
                                                     +" .getrate(),"
		                                             +" nvl(TBLCDSLOBLIGETORYBILL.ncdslrateapplicable, 0))) as nvalue,"
                                               +" TBLCDSLOBLIGETORYBILL.nstampduty "
                                               +" as nRateApplied,"
                                               +" TBLCDSLOBLIGETORYBILL.nconsiderationamt "
                                               +" as ncdslcharges,"
	                                           + "tbluser.cshowcdslchgsinbill ");
            // The fee master is outer-joined here too, so description lookups may be null without
            // dropping the row.
            lcSqlStatement.AppendFormat(" From TBLCDSLOBLIGETORYBILL TBLCDSLOBLIGETORYBILL,TBLCDSLISIN TBLCDSLISIN,TBLCDSLDPCLFEES TBLCDSLDPCLFEES, TBLCDSLCOMPANY,tbluser, (select TBLCDSLPARAMETER.nfirmnumber, cgetfacevalue, cgetlastclrate "
                                      +" from TBLCDSLPARAMETER TBLCDSLPARAMETER) parameter "
                                      +"Where TBLCDSLOBLIGETORYBILL.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber and TBLCDSLOBLIGETORYBILL.nfirmnumber = tbluser.nfirmnumber "
                                      +" and TBLCDSLOBLIGETORYBILL.nfirmnumber = parameter.nfirmnumber "
                                      +" and TBLCDSLOBLIGETORYBILL.nFeescode = TBLCDSLDPCLFEES.nFeescode(+) "
                                      +" And (TBLCDSLOBLIGETORYBILL.nstampduty) > 0 "
                                      +" And TBLCDSLOBLIGETORYBILL.cIsincode = TBLCDSLISIN.cIsincode "
                                      +" And TBLCDSLOBLIGETORYBILL.cTransactionbilled = 'Y' "
                                      +" And TBLCDSLOBLIGETORYBILL.dTransactiondate>=to_date('{0}' , 'dd/mm/yyyy') ", (vFromDate ?? string.Empty).Replace("'", "''"));
            lcSqlStatement.AppendFormat(" And TBLCDSLOBLIGETORYBILL.dTransactiondate<=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLOBLIGETORYBILL.nBillnumber=to_number('{1}') ", (vToDate ?? string.Empty).Replace("'", "''"), vBillno);
            // Unlike the other branch, vFeescode is not used as a filter here.
            lcSqlStatement.AppendFormat(" And TBLCDSLOBLIGETORYBILL.cClientboid='{0}' And TBLCDSLOBLIGETORYBILL.nFirmnumber='{1}' ", (vBoid ?? string.Empty).Replace("'", "''"), vFirmNumber);
                    lcSqlStatement.AppendFormat(" Order by TBLCDSLOBLIGETORYBILL.dTransactiondate, TBLCDSLISIN.cIsinshortname ");
                }
                // Set before execution, so it holds "OK    " plus the SQL even while the query
                // runs; the catch block replaces it on failure.
                lcErrorMessage = "OK    " + lcSqlStatement.ToString();
                return ExecuteDataTable(lcSqlStatement.ToString());
            }
            catch (Exception ex)
            {
                // Places the query before the stack trace; lbReturnError appends the query a
                // second time.
                lcErrorMessage = "Error : Query : " + lcSqlStatement.ToString() + " " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSqlStatement.ToString();
                }
                // Rethrows so the caller still receives the exception after lcErrorMessage is set.
                throw;
            }
            finally { lcSqlStatement = null; }
        }
    }
}
