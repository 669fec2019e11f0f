 /*
  * Builds Oracle SELECT text in a StringBuilder and runs it through the inherited
  * ExecuteDataTable, returning the rows as a DataTable. GetDataForDpperformenceZoom picks one
  * query shape from an exact vOption string. The firm number, date bounds and optional branch and
  * family filters are written straight into the SQL text. GetDataForDPT1 lists tblcdslclmastinsta
  * rows created in a date range. Both methods report status through the ref lcErrorMessage: "OK"
  * on success, or the exception's stack trace, plus the SQL when lbReturnError is true. After a
  * failure the first method rethrows and the second returns null.
  */
 using System;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.SqlClient;
using System.Data;

namespace TelraVio
{
    /// <summary>
    /// Gets its query execution from ValidateConnection through base.ExecuteDataTable and keeps no
    /// state of its own, so every call builds a fresh statement.
    /// </summary>
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// vOption is matched by exact, case-sensitive string equality. The three account options
        /// each emit a complete query. Any other string, recognised or not, takes the
        /// transaction-history query, and an unrecognised one adds no fee-code filter. Because the
        /// option strings differ, only one block ever writes to lcSQLStatement.
        /// </summary>
        public DataTable GetDataForDpperformenceZoom(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vBranchcode, string vFamilyFromcode, string vFamilyTocode, string vOption, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try so the catch block can still append the partly built query
            // to the error message.
            StringBuilder lcSQLStatement = new StringBuilder();
            string lcSql1 = string.Empty;
            string lcSql2 = string.Empty;
            try
            {
                // Single quotes are doubled so the value stays inside its SQL literal. For
                // example, A'B becomes 'A''B'.
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    lcSql1 = string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranchcode.Replace("'", "''"));
                }
                // The family range is applied only when both ends are non-blank; a single end on
                // its own is ignored. Both bounds are inclusive, and comparison is by string
                // value, so 'F10' sorts before 'F2'.
                if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                {
                    lcSql1 = lcSql1 + string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' )  ", vFamilyFromcode.Replace("'", "''"), vFamilyTocode.Replace("'", "''"));
                }
                // Selects clients whose opening date in TBLCDSLCLDETAILS falls in the range, with
                // branch name, family name and status description taken from lookup tables through
                // inner joins.
                if (vOption == "Accounts Opened")
                {
                    lcSQLStatement.AppendLine(" Select TBLCDSLCLMAST.cClientboid,TBLCDSLCLMAST.cClientname, ");
                    lcSQLStatement.AppendLine(" tblcdslbrmast.cBranchname,TBLCDSLFAMILY.cFamilyname, ");
                    lcSQLStatement.AppendLine(" TBLCDSLCLDETAILS.dAccountopeningdate, TBLCDSLDPSTATUS.cDpstatusDescription ");
                    lcSQLStatement.AppendLine(" From TBLCDSLCLDETAILS TBLCDSLCLDETAILS, ");
                    lcSQLStatement.AppendLine(" TBLCDSLCLMAST    TBLCDSLCLMAST,   ");
                    lcSQLStatement.AppendLine(" tblcdslbrmast    tblcdslbrmast,   ");
                    lcSQLStatement.AppendLine(" TBLCDSLFAMILY    TBLCDSLFAMILY,   ");
                    lcSQLStatement.AppendLine(" TBLCDSLDPSTATUS  TBLCDSLDPSTATUS  ");
                    lcSQLStatement.AppendLine(" Where TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber   ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid   ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.nFirmnumber = tblcdslbrmast.nFirmnumber      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cBranchcode = tblcdslbrmast.cBranchcode      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.nFirmnumber = TBLCDSLFAMILY.nFirmnumber      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cFamilycode = TBLCDSLFAMILY.cFamilycode      ");
                    // Family rows are matched on firm, family code and branch together, so the
                    // same family code under another branch does not join.
                    lcSQLStatement.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cClientstatus = TBLCDSLDPSTATUS.cDpstatus    ");
                    // A long formats as plain digits, so it goes in without quotes.
                    lcSQLStatement.AppendLine(string.Format("  and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber));
                    // ToString keeps only day, month and year, so any time part of vFromdate or
                    // vTodate is dropped. to_date yields midnight of that day, and the bounds
                    // compare against those midnights.
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountopeningdate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountopeningdate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                    // lcSql1 already starts with " and ", so it continues the WHERE clause as-is.
                    if (!string.IsNullOrWhiteSpace(lcSql1))
                    {
                        lcSQLStatement.AppendLine(string.Format("{0}", lcSql1));
                    }
                    lcSQLStatement.AppendLine(" Order by TBLCDSLCLMAST.cClientname ");
                }

                // Same query as "Accounts Opened", plus one condition on the client status.
                if (vOption == "Accounts Opened and Active")
                {
                    lcSQLStatement.AppendLine(" Select TBLCDSLCLMAST.cClientboid,TBLCDSLCLMAST.cClientname, ");
                    lcSQLStatement.AppendLine(" tblcdslbrmast.cBranchname,TBLCDSLFAMILY.cFamilyname, ");
                    lcSQLStatement.AppendLine(" TBLCDSLCLDETAILS.dAccountopeningdate, TBLCDSLDPSTATUS.cDpstatusDescription ");
                    lcSQLStatement.AppendLine(" From TBLCDSLCLDETAILS TBLCDSLCLDETAILS, ");
                    lcSQLStatement.AppendLine(" TBLCDSLCLMAST    TBLCDSLCLMAST,   ");
                    lcSQLStatement.AppendLine(" tblcdslbrmast    tblcdslbrmast,   ");
                    lcSQLStatement.AppendLine(" TBLCDSLFAMILY    TBLCDSLFAMILY,   ");
                    lcSQLStatement.AppendLine(" TBLCDSLDPSTATUS  TBLCDSLDPSTATUS  ");
                    lcSQLStatement.AppendLine(" Where TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber   ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid   ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.nFirmnumber = tblcdslbrmast.nFirmnumber      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cBranchcode = tblcdslbrmast.cBranchcode      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.nFirmnumber = TBLCDSLFAMILY.nFirmnumber      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cFamilycode = TBLCDSLFAMILY.cFamilycode      ");
                    lcSQLStatement.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cClientstatus = TBLCDSLDPSTATUS.cDpstatus    ");
                    // Keeps only statuses whose first character is 'A'. A null status, or one that
                    // starts with any other letter, drops out.
                    lcSQLStatement.AppendLine("  And substr(TBLCDSLCLMAST.cClientstatus,1,1) = 'A'                      ");
                    lcSQLStatement.AppendLine(string.Format("  and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber));
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountopeningdate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountopeningdate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                    if (!string.IsNullOrWhiteSpace(lcSql1))
                    {
                        lcSQLStatement.AppendLine(string.Format("{0}", lcSql1));
                    }
                    lcSQLStatement.AppendLine(" Order by TBLCDSLCLMAST.cClientname ");
                }

                // Lists clients whose closing date falls in the range and adds a cinitby column
                // built from two sources. These are the per-client closure summary, outer joined,
                // and TBLCDSLCLBACKOFFDETAILS, inner joined.
                if (vOption == "Accounts Closed")
                {

                    lcSQLStatement.AppendLine(" Select TBLCDSLCLMAST.cClientboid,  ");
                    lcSQLStatement.AppendLine(" TBLCDSLCLMAST.cClientname,              ");
                    lcSQLStatement.AppendLine(" tblcdslbrmast.cBranchname,              ");
                    lcSQLStatement.AppendLine(" TBLCDSLFAMILY.cFamilyname,              ");
                    lcSQLStatement.AppendLine(" TBLCDSLCLDETAILS.dAccountClosingdate ,  ");
                    lcSQLStatement.AppendLine(" TBLCDSLDPSTATUS.cDpstatusDescription,   ");
                    // If the closure summary gives 1 or 0, it decides cinitby. If it gives null,
                    // either because there is no closure row or because the value is null, the
                    // back-office value is decoded the same way. Any other value yields null.
                    // Appended without a line break, so the leading space of the next fragment
                    // keeps cinitby and From apart.
                    lcSQLStatement.AppendFormat("decode(TBLCDSLCLBOCLOSURE.ninitiatedbydp,1,'BO Init',0,'DP Init.',null,(decode(TBLCDSLCLBACKOFFDETAILS.ninitiatedbydp,1,'BO Init',0,'DP Init.'))) as cinitby ");


                    lcSQLStatement.AppendLine(" From TBLCDSLCLDETAILS   TBLCDSLCLDETAILS, ");
                    lcSQLStatement.AppendLine(" TBLCDSLCLMAST      TBLCDSLCLMAST,         ");
                    lcSQLStatement.AppendLine(" tblcdslbrmast      tblcdslbrmast,         ");
                    lcSQLStatement.AppendLine(" TBLCDSLFAMILY      TBLCDSLFAMILY,         ");
                    lcSQLStatement.AppendLine(" TBLCDSLDPSTATUS    TBLCDSLDPSTATUS,       ");
                    
                    // This table is inner joined below, so a closed account with no row here is
                    // left out of the report.
                    lcSQLStatement.AppendLine("  TBLCDSLCLBACKOFFDETAILS,  ");

                    // Collapses each client's closure rows into one row, so the outer join cannot
                    // repeat a client. With rows 0 and 1, max gives 1 and the client shows 'BO
                    // Init'.
                    lcSQLStatement.AppendLine("(select max(TBLCDSLCLBOCLOSURE.ninitiatedbydp) as ninitiatedbydp,tblcdslclboclosure.cclientboid,tblcdslclboclosure.nfirmnumber ");
                    lcSQLStatement.AppendLine(string.Format("  from tblcdslclboclosure,tblcdslcldetails  where tblcdslclboclosure.nfirmnumber = {0} ", vFirmnumber));
                    lcSQLStatement.AppendLine("and  tblcdslclboclosure.cclientboid=tblcdslcldetails.cclientboid ");
                    lcSQLStatement.AppendLine("and tblcdslclboclosure.nfirmnumber=tblcdslcldetails.nfirmnumber ");
                    // The closure summary uses the same closing-date range as the outer query, so
                    // it only covers clients already in range.
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountClosingdate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountClosingdate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                    lcSQLStatement.AppendLine("group by tblcdslclboclosure.cclientboid,tblcdslclboclosure.nfirmnumber  ");
                    lcSQLStatement.AppendLine(") tblcdslclboclosure ");

                    lcSQLStatement.AppendLine(" Where TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid      ");


                    // Back-office details are matched on both firm and client id.
                    lcSQLStatement.AppendLine(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLBACKOFFDETAILS.nFirmnumber      ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLBACKOFFDETAILS.cClientboid      ");
                    
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.nFirmnumber = tblcdslbrmast.nFirmnumber         ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cBranchcode = tblcdslbrmast.cBranchcode         ");
                    // The (+) marks the closure side as optional: clients with no summary row
                    // still appear, and their closure columns are null.
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.nFirmnumber = TBLCDSLCLBOCLOSURE.nFirmnumber(+) ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cclientboid = TBLCDSLCLBOCLOSURE.cclientboid(+) ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.nFirmnumber = TBLCDSLFAMILY.nFirmnumber         ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cFamilycode = TBLCDSLFAMILY.cFamilycode         ");
                    lcSQLStatement.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                    lcSQLStatement.AppendLine("  And TBLCDSLCLMAST.cClientstatus = TBLCDSLDPSTATUS.cDpstatus       ");
                    lcSQLStatement.AppendLine(string.Format("  and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber));
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountClosingdate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLCLDETAILS.dAccountClosingdate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                    if (!string.IsNullOrWhiteSpace(lcSql1))
                    {
                        lcSQLStatement.AppendLine(string.Format("{0}", lcSql1));
                    }
                    lcSQLStatement.AppendLine(" Order by TBLCDSLCLMAST.cClientname ");
                }

                // Catch-all for every other option string, including the transaction kinds tested
                // below and any value they do not match.
                if (vOption != "Accounts Closed" && vOption != "Accounts Opened" && vOption != "Accounts Opened and Active")
                {
                    // The constant first column gives every option the same leading column.
                    lcSQLStatement.AppendLine(" Select '1' as ctemp,  ");
                    // For the two demat options, ndrnnumber is returned under the name nSerialno,
                    // so the result keeps the same column names whatever option is chosen.
                    if (vOption == "Demat Rejection" || vOption == "Demat Confirm")
                    {
                        lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.ndrnnumber as nSerialno,  ");
                    }
                    else
                    {
                        lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.nSerialno,   ");
                    }
                    lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.dTransactiondate ,  ");
                    lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.cClientboid,        ");
                    lcSQLStatement.AppendLine("  TBLCDSLCLMAST.cClientname,               ");
                    lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.cIsincode,          ");
                    // Runs the schema function dpcdsl.fn_getname once per row, with the firm
                    // number, the row's ISIN and 'Isin', and returns its result as cisinname.
                    lcSQLStatement.AppendLine(string.Format(" dpcdsl.fn_getname({0}, TBLCDSLTRNHISTORYNEW.cIsincode, 'Isin') as cisinname,  ", vFirmnumber));
                    lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.cCdslDescription,  ");
                    lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.cDrcr,             ");
                    lcSQLStatement.AppendLine("  TBLCDSLTRNHISTORYNEW.nQuantity          ");
                    lcSQLStatement.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST   ");
                    lcSQLStatement.AppendLine("  Where TBLCDSLTRNHISTORYNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");

                    lcSQLStatement.AppendLine("  And TBLCDSLTRNHISTORYNEW.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                    // Each of the following options adds its own nFeescode condition, and at most
                    // one of them matches.
                    if (vOption == "Pledge")
                    {
                        lcSQLStatement.AppendLine("  and TBLCDSLTRNHISTORYNEW.nFeescode = 20  ");
                    }
                    if (vOption == "Un-Pledge")
                    {
                        lcSQLStatement.AppendLine("  and TBLCDSLTRNHISTORYNEW.nFeescode = 22 ");
                    }
                    if (vOption == "Inter Depository")
                    {
                        lcSQLStatement.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.nFeescode = 17 or TBLCDSLTRNHISTORYNEW.nFeescode = 16) ");
                    }
                    if (vOption == "On Market")
                    {
                        lcSQLStatement.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.nfeescode in (6, 9)) ");
                    }
                    // A row passes on either branch. It needs fee code 23 with a listed
                    // transaction code, or fee code 0 with a listed transaction code, a listed
                    // transaction type and cincludetransaction 'Y'.
                    if (vOption == "Early Pay-In")
                    {
                        lcSQLStatement.AppendLine("    and ((NFEESCODE = 23 and ");
                        // trim removes surrounding spaces from the stored codes, so padded values
                        // still equal the short literals in the lists.
                        lcSQLStatement.AppendLine("          trim(TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT') ) or  (NFEESCODE = 0 and trim(TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT') and ");
                        lcSQLStatement.AppendLine("          trim(ctransactiontype) in ('4','IDO') and cincludetransaction = 'Y'))      ");
                    }
                    if (vOption == "Off Market")
                    {
                        lcSQLStatement.AppendLine(" and   TBLCDSLTRNHISTORYNEW.nfeescode in (10, 11, 12, 13)  ");
                    }
                    if (vOption == "Demat Confirm")
                    {
                        lcSQLStatement.AppendLine(" and   TBLCDSLTRNHISTORYNEW.nfeescode = 4  ");
                    }
                    if (vOption == "Demat Rejection")
                    {
                        lcSQLStatement.AppendLine(" and   TBLCDSLTRNHISTORYNEW.nfeescode = 27 ");
                    }
                    if (vOption == "Remat Confirm")
                    {
                        lcSQLStatement.AppendLine(" and   TBLCDSLTRNHISTORYNEW.nfeescode = 5 ");
                    }

                    if (vOption == "NSCCL")
                    {
                        lcSQLStatement.AppendLine(" and   TBLCDSLTRNHISTORYNEW.nfeescode in (18, 19) ");
                    }

                    if (vOption == "Restat Confirm")
                    {
                        lcSQLStatement.AppendLine(" and   TBLCDSLTRNHISTORYNEW.nfeescode = 60 ");
                    }

                    if (vOption == "Destat Confirm")
                    {
                        lcSQLStatement.AppendLine(" and   TBLCDSLTRNHISTORYNEW.nfeescode = 57 ");
                    }
                    
                    // Filters by firm on the history table as well as through the join to
                    // TBLCDSLCLMAST.
                    lcSQLStatement.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.nFirmnumber = {0} ", vFirmnumber));
                    // Date bounds work as in the account queries: whole days, at midnight.
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dTransactiondate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                    lcSQLStatement.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dTransactiondate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                    // Applied to every transaction option. Under SQL comparison rules, a row whose
                    // ctransactiontype is null also fails this test and is left out.
                    lcSQLStatement.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                    // Branch and family filters refer to TBLCDSLCLMAST columns, which this query
                    // has through its join on firm and client id.
                    if (!string.IsNullOrWhiteSpace(lcSql1))
                    {
                        lcSQLStatement.AppendLine(string.Format("{0}", lcSql1));
                    }
                    lcSQLStatement.AppendLine("Order by 1  ");
                }

                // Set before execution. If ExecuteDataTable throws, the catch block overwrites it.
                lcErrorMessage = "OK";
                return base.ExecuteDataTable(lcSQLStatement.ToString());
            }
            catch (Exception lc)
            {
                // Only the stack trace is recorded, not the exception message.
                lcErrorMessage = "Error : " + lc.StackTrace.ToString();
                if (lbReturnError)
                {
                    // The query text helps diagnose a failure from the SQL that was actually sent.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSQLStatement.ToString();
                }
                // The ref assignment is already visible to the caller when the exception
                // propagates, so callers can read lcErrorMessage in their own catch block.
                throw;
            }
        }

        /// <summary>
        /// Takes no branch or family filter and no ORDER BY, so the database decides row order.
        /// </summary>
        public DataTable GetDataForDPT1(long vFirmnumber, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcSQLStatement = null;

            string lcbranchcode = string.Empty;
            string lcfamilycode = string.Empty;
            try
            {
                lcSQLStatement = new StringBuilder();
                // AppendFormat with no arguments adds no line break. Each fragment carries its own
                // surrounding spaces, so SQL keywords stay separated.
                lcSQLStatement.AppendFormat("  select tblcdslclmastinsta.nfirmnumber,                                ");
                lcSQLStatement.AppendFormat("  tblcdslclmastinsta.cclientboid,                                                ");
                lcSQLStatement.AppendFormat("  tblcdslclmastinsta.dcreatedon,                                                 ");
                lcSQLStatement.AppendFormat("  tblcdslclmastinsta.cboidused,                                                  ");
                lcSQLStatement.AppendFormat("  tblcdslclmast.cclientname,                                                     ");
                lcSQLStatement.AppendFormat("  tblcdslcldetails.daccountopeningdate                                           ");
                lcSQLStatement.AppendFormat("  from tblcdslclmastinsta, tblcdslclmast, tblcdslcldetails                            ");


                // The range is set on the creation date in tblcdslclmastinsta, not on the account
                // opening date.
                lcSQLStatement.AppendFormat(" where tblcdslclmastinsta.nfirmnumber =  {0} ", vFirmnumber);
                lcSQLStatement.AppendFormat("   and tblcdslclmastinsta.dcreatedon >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcSQLStatement.AppendFormat("   and tblcdslclmastinsta.dcreatedon <  to_date('{0}','dd/mm/yyyy') + 1 ", vTodate.ToString("dd/MM/yyyy"));
                // Master and details are outer joined with (+), so rows with no matching client
                // still appear, with null name and opening date.
                lcSQLStatement.AppendFormat("   and tblcdslclmastinsta.nfirmnumber = tblcdslclmast.nfirmnumber(+)                  ");
                lcSQLStatement.AppendFormat("   and tblcdslclmastinsta.cclientboid = tblcdslclmast.cclientboid(+)                  ");
                lcSQLStatement.AppendFormat("   and tblcdslclmastinsta.nfirmnumber = tblcdslcldetails.nfirmnumber(+)               ");
                lcSQLStatement.AppendFormat("   and tblcdslclmastinsta.cclientboid = tblcdslcldetails.cclientboid(+)               ");


                lcErrorMessage = "OK";
                return base.ExecuteDataTable(lcSQLStatement.ToString());
            }
            catch (Exception lc)
            {
                // As in GetDataForDpperformenceZoom, only the stack trace is kept, and the query
                // is added when lbReturnError is true.
                lcErrorMessage = "Error : " + lc.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSQLStatement.ToString(); ;
                }

                // Unlike GetDataForDpperformenceZoom, this method does not rethrow. Callers must
                // check for null and read lcErrorMessage to learn why.
                return null;
            }

        }


    }
}
