/*
 * Builds Oracle SQL text and runs it to list one firm's requests. Each method reads a different
 * request table: paper-to-electronic conversion with its detail rows, conversion back to paper,
 * and restatement. Each method starts from a fixed select with outer joins to the client,
 * registrar and ISIN masters. It then appends the firm, cut-off date, optional branch restriction
 * and status conditions, and hands the text to ExecuteDataTable. The first two methods alias their
 * columns to the same names (cdrfnumber, ndrnnumber, cstatus, npenddays, the quantity columns), so
 * one layout can show either list. All three write to the ref lcErrorMessage: the query text
 * prefixed with "OK" on success, or the stack trace before the exception is rethrown.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Lists conversion requests for vFirmnumber entered before vFromdate, ordered by request
        /// reference. vStatus ("Closed", "Pending", "Rejected", "ALL") adds status conditions, and
        /// vIsBranchlogin limits rows to the branches tied to vUsername.
        /// </summary>
        public DataTable GetDataForMainDeStatList(long vFirmnumber, DateTime vFromdate, string vStatus, int vPendingdays, string vExcel, bool vIsBranchlogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // lcQuery is declared outside the try so the catch block can append the partly or
            // fully built query text to the error message.
            StringBuilder lcQuery = new StringBuilder();
            DateTime? pendingdate = default(DateTime?);
            try {
                lcQuery.AppendLine(" select TBLCDSLPHYSICALTODESTAT.cdrfnumber, ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.ndrnnumber as ndrnnumber, ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTAT.cclientboid,  ");
                lcQuery.AppendLine(" TBLCDSLCLMAST.cclientname,  TBLCDSLPHYSICALTODESTAT.dentrydate as ddrnsetupdate,  ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.dclosedate, ");
                // A request counts as rejected when its trimmed rejection code is anything but
                // '0', 'DFT' or blank. A null code becomes ' ' through nvl, so it is treated as
                // not rejected. Example: ' DFT ' trims to 'DFT', so the row is not rejected.
                lcQuery.AppendLine(" case when nvl(trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode),' ')  not in ('0','DFT',' ')  then 'Reject' else ");
                // Rows that are not rejected map status 'S' to Setup and 'C' to Close. Any other
                // status code also shows as Reject.
                lcQuery.AppendLine(" decode(TBLCDSLPHYSICALTODESTATDET.cdrnstatus,'S','Setup','C','Close','Reject') ");
                lcQuery.AppendLine(" end  as cstatus, ");
                // Pending days are filled only for status 'S', as the rounded day difference minus
                // one. Example: entered 2.6 days ago gives round(2.6) = 3, then 3 - 1 = 2. Other
                // statuses get an empty string, which Oracle stores as null.
                lcQuery.AppendLine(" decode(TBLCDSLPHYSICALTODESTATDET.cdrnstatus,'S',ROUND(sysdate - TBLCDSLPHYSICALTODESTAT.dentrydate) - 1,'') as npenddays, ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.cisincode,  TBLCDSLISIN.cisinshortname,   TBLCDSLRTAMAST.nrtaid, ");
                lcQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname ,  TBLCDSLPHYSICALTODESTATDET.cqtymode, ");
                // A null or zero quantity is shown as empty rather than 0. The accepted quantity
                // on the next line follows the same rule.
                lcQuery.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODESTATDET.nquantity, 0),0,'',TBLCDSLPHYSICALTODESTATDET.nquantity) AS ndematreqqty, ");
                lcQuery.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODESTATDET.ndematacceptedqty, 0),0,'',TBLCDSLPHYSICALTODESTATDET.ndematacceptedqty) AS ndematacceptedqty,  ");
                // The rejected quantity uses the same rejection test as cstatus. Rejected rows
                // show their quantity, or empty when it is zero or null. All other rows show the
                // text '0'.
                lcQuery.AppendLine(" case when nvl(trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode),' ') not in ('0','DFT',' ')  then ");
                lcQuery.AppendLine("  DECODE(NVL(TBLCDSLPHYSICALTODESTATDET.ndematrejectedqty, 0),0,'',TBLCDSLPHYSICALTODESTATDET.ndematrejectedqty) ");
                lcQuery.AppendLine("   else '0'  end AS ndematrejectedqty,  ");
                lcQuery.AppendLine(" TBLCDSLPHYTODEMATREJCODE.crejectionreason,  ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.nnoofcertificates,  ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTAT.cmaker, ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTAT.cchecker    ");
                // The tables are comma-joined, so every join condition sits in the where clause.
                // The (+) marker keeps the request row even when the master table has no match;
                // the master's columns then come back null.
                lcQuery.AppendLine(" From TBLCDSLPHYSICALTODESTAT, TBLCDSLCLMAST, TBLCDSLRTAMAST ,TBLCDSLPHYSICALTODESTATDET,TBLCDSLISIN,TBLCDSLPHYTODEMATREJCODE ");
                // vFirmnumber is a long, so it is formatted as plain digits and needs no quoting.
                lcQuery.AppendFormat(" Where TBLCDSLPHYSICALTODESTAT.nfirmnumber = {0} ", vFirmnumber);
                // The client master is matched on both firm and client BO id. Without a client
                // row, cclientname is null.
                lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) ");
                lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid(+) ");
                // TO_DATE with no time part is midnight, so the strict "<" leaves out every entry
                // made on vFromdate itself. Example: a cut-off of 10/03 keeps entries up to 09/03
                // 23:59:59.
                lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTAT.dentrydate <  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                // Branch users see only clients whose branch code is in the operator's branch
                // list. A request with no client master row has a null branch code, which matches
                // no IN list, so it drops out for branch users.
                if (vIsBranchlogin) {
                    // Single quotes are doubled so the values stay inside the SQL literals, and
                    // null becomes an empty string. The opening parenthesis of the IN list starts
                    // here and is closed by the next append, so the two lines must stay together
                    // and in this order.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    // The union adds sub-branches assigned to the same operator within the firm,
                    // but only where Callowdplogin is 'Y'. This part has no financial-year
                    // condition.
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));

                }
                // The status checks compare exact, case-sensitive strings. Any other vStatus
                // value, such as "closed", adds no status condition and returns every status.
                if (vStatus == "Closed") {
                    lcQuery.AppendFormat(" and  TBLCDSLPHYSICALTODESTATDET.cdrnstatus='C' ");
                }
                // Pending keeps only detail rows still in setup status 'S'.
                if (vStatus == "Pending") {
                    if (vPendingdays != 0) {
                        pendingdate = vFromdate.AddDays(-vPendingdays);
                        lcQuery.AppendLine("   And (TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'S' ) ");
                        lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTAT.dentrydate >=  TO_DATE('{0}','DD/MM/YYYY') ", pendingdate.Value.ToString("dd/MM/yyyy"));
                    }
                    else {
                        // With zero pending days the bound is "<=" the cut-off date, but the base
                        // condition still applies, so rows stay strictly before vFromdate.
                        lcQuery.AppendLine("   And (TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'S' ) ");
                        lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTAT.dentrydate <=  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                    }
                }
                // Rejected means closed ('C') with a real rejection code, using the same code test
                // as the cstatus column.
                if (vStatus == "Rejected") {
                    lcQuery.AppendLine("   And  nvl(trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode),' ')  not in ('0','DFT',' ')  ");
                    lcQuery.AppendLine("   And  TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'C' ");
                    lcQuery.AppendFormat("   And TBLCDSLPHYSICALTODESTAT.dentrydate  <=  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                }
                // For ALL the condition is the same as the base cut-off, so only firm, date and
                // branch limit the list.
                if (vStatus == "ALL") {
                    lcQuery.AppendFormat("  And TBLCDSLPHYSICALTODESTAT.dentrydate  <  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                }
                lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber ");
                lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber ");
                lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTATDET.nrtaid = TBLCDSLRTAMAST.nrtaid(+) ");
                lcQuery.AppendFormat(" And TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode(+) ");
                // Both sides are trimmed so padded codes still find their reason. The outer join
                // leaves crejectionreason null for codes that have no entry.
                lcQuery.AppendFormat(" And trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+)) ");
                lcQuery.AppendFormat("  order by TBLCDSLPHYSICALTODESTAT.cdrfnumber ");

                // On success the caller receives "OK" followed by the exact SQL sent, which makes
                // the message usable as a query log.
                lcErrorMessage = "OK" + lcQuery.ToString();
                return this.ExecuteDataTable(lcQuery.ToString());

            }
            catch (Exception ex) {
                // On failure the message is replaced with the stack trace. The query text is added
                // only when lbReturnError is true.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = (lcErrorMessage + (Environment.NewLine + ("Query : " + lcQuery.ToString())));
                }

                // The rethrow keeps the original stack. The ref message has already been written,
                // so the caller gets both the exception and the text.
                throw;
            }

        }
        /// <summary>
        /// Lists conversions back to paper for vFirmnumber entered before vFromdate. It takes the
        /// same parameters as the de-stat list and returns the same column names, so both lists can
        /// share one display.
        /// </summary>
        public DataTable GetDataForMainRematList(long vFirmnumber, DateTime vFromdate, string vStatus, int vPendingdays, string vExcel, bool vIsBranchlogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            DateTime? pendingdate = default(DateTime?);
            try {

                // The remat reference and request numbers are aliased to cdrfnumber and ndrnnumber
                // to match the de-stat column names.
                lcQuery.AppendFormat(" select TBLCDSLREMAT.crrfnumber as cdrfnumber, TBLCDSLREMAT.nrrnnumber as ndrnnumber,  ");
                lcQuery.AppendFormat(" TBLCDSLREMAT.cclientboid, TBLCDSLCLMAST.cclientname,                 ");
                lcQuery.AppendFormat(" TBLCDSLREMAT.dentrydate as ddrnsetupdate, TBLCDSLREMAT.dclosedate,   ");
                lcQuery.AppendFormat(" case                                                         ");
                // Here rejection is judged only by a rejected quantity above zero, since this
                // table has no rejection code.
                lcQuery.AppendFormat(" when TBLCDSLREMAT.ndematrejectedqty > 0 then                     ");
                lcQuery.AppendFormat(" 'Reject'                                                     ");
                lcQuery.AppendFormat(" else                                                         ");
                // A blank status ' ' counts as Setup, like 'S'. A status outside S, blank and C
                // with no rejected quantity yields a null cstatus.
                lcQuery.AppendFormat(" decode(TBLCDSLREMAT.crrnstatus, 'S', 'Setup',' ','Setup', 'C', 'Close')  ");
                lcQuery.AppendFormat(" end as cstatus,       ");
                lcQuery.AppendFormat(" decode(TBLCDSLREMAT.crrnstatus, 'S',  ");
                // Only 'S' rows get pending days, so blank-status rows show Setup with a null
                // npenddays. The formula matches the de-stat list: rounded days minus one.
                lcQuery.AppendFormat("  round(sysdate - TBLCDSLREMAT.dentrydate) - 1, '') as npenddays,   ");
                lcQuery.AppendFormat(" TBLCDSLREMAT.cisincode, TBLCDSLISIN.cisinshortname, TBLCDSLRTAMAST.nrtaid, ");
                // The lock-in status fills the cqtymode column so the shape matches the de-stat
                // list.
                lcQuery.AppendFormat(" TBLCDSLRTAMAST.crtafirstname, TBLCDSLREMAT.clockinstatus as cqtymode,  ");
                lcQuery.AppendFormat(" decode(nvl(TBLCDSLREMAT.nquantity, 0), 0, '', TBLCDSLREMAT.nquantity) as ndematreqqty,  ");
                lcQuery.AppendFormat(" decode(nvl(TBLCDSLREMAT.ndematacceptedqty, 0), 0, '',      ");
                lcQuery.AppendFormat("     TBLCDSLREMAT.ndematacceptedqty) as ndematacceptedqty,  ");
                lcQuery.AppendFormat(" case                                                   ");
                lcQuery.AppendFormat("    when TBLCDSLREMAT.ndematrejectedqty > 0 then            ");
                lcQuery.AppendFormat("    decode(nvl(TBLCDSLREMAT.ndematrejectedqty, 0), 0, '',   ");
                lcQuery.AppendFormat("    TBLCDSLREMAT.ndematrejectedqty)                         ");
                lcQuery.AppendFormat("    else                                                ");
                lcQuery.AppendFormat("     '0'                                                ");
                // crejectionreason is a constant blank because no rejection reason table is joined
                // for remat requests.
                lcQuery.AppendFormat("  end as ndematrejectedqty, ' ' as crejectionreason,    ");
                lcQuery.AppendFormat("  TBLCDSLREMAT.ncertificateno as nnoofcertificates, TBLCDSLREMAT.cmaker, ");
                lcQuery.AppendFormat("  TBLCDSLREMAT.cchecker                                  ");
                lcQuery.AppendFormat("  from TBLCDSLREMAT, TBLCDSLCLMAST, TBLCDSLRTAMAST,  TBLCDSLISIN     ");
                lcQuery.AppendFormat("  where TBLCDSLREMAT.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendFormat("    and TBLCDSLREMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+)  ");
                lcQuery.AppendFormat("    and TBLCDSLREMAT.cclientboid = TBLCDSLCLMAST.cclientboid(+)  ");
                // A strict cut-off, as in the de-stat list: entries on vFromdate itself are left
                // out.
                lcQuery.AppendFormat("    and TBLCDSLREMAT.dentrydate < to_date('{0}', 'DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("    and TBLCDSLREMAT.nrtaid = TBLCDSLRTAMAST.nrtaid(+)      ");
                lcQuery.AppendFormat("    and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode(+)   ");
                // The branch restriction is the same as in the de-stat list, including the paired
                // parenthesis across two appends.
                if (vIsBranchlogin) {
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));

                }
                if (vStatus == "Closed") {
                    lcQuery.AppendFormat("  and TBLCDSLREMAT.crrnstatus = 'C' ");
                }
                if (vStatus == "Pending") {
                    if (vPendingdays != 0) {
                        pendingdate = vFromdate.AddDays(-vPendingdays);
                        // Pending includes both 'S' and blank status, which are the values that
                        // show as Setup above.
                        lcQuery.AppendLine("   And (TBLCDSLREMAT.crrnstatus  in ( 'S',' ') ) ");
                        lcQuery.AppendFormat(" And TBLCDSLREMAT.dentrydate >=  TO_DATE('{0}','DD/MM/YYYY') ", pendingdate.Value.ToString("dd/MM/yyyy"));
                    }
                    else {
                        lcQuery.AppendLine("   And (TBLCDSLREMAT.crrnstatus  in ( 'S',' ') ) ");
                        lcQuery.AppendFormat(" And TBLCDSLREMAT.dentrydate <=  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                    }
                }
                if (vStatus == "Rejected") {
                    // Rejected means closed with a positive rejected quantity.
                    lcQuery.AppendLine("   And  TBLCDSLREMAT.ndematrejectedqty > 0 ");
                    lcQuery.AppendLine("   And  TBLCDSLREMAT.crrnstatus = 'C' ");
                    lcQuery.AppendFormat("   And TBLCDSLREMAT.dentrydate  <=  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                }
                if (vStatus == "ALL") {
                    lcQuery.AppendFormat("  And TBLCDSLREMAT.dentrydate  <  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                }
                // Rows are ordered by remat reference, which callers see as cdrfnumber.
                lcQuery.AppendFormat("  order by TBLCDSLREMAT.crrfnumber  ");

                // This writes the same "OK"-plus-query message as the de-stat list.
                lcErrorMessage = "OK" + lcQuery.ToString();
                return this.ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex) {
                // This follows the same error path: stack trace, the query when lbReturnError is
                // set, then a rethrow.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = (lcErrorMessage + (Environment.NewLine + ("Query : " + lcQuery.ToString())));
                }

                throw;
            }

        }
        /// <summary>
        /// Lists restatement requests for vFirmnumber entered before vFromdate, ordered by
        /// reference. Only the firm, cut-off and branch conditions shape the result; vStatus and
        /// vPendingdays add nothing. The columns differ from the other two lists: there is no
        /// status, pending days, close date or quantity split.
        /// </summary>
        public DataTable GetDataForMainRestatList(long vFirmnumber, DateTime vFromdate, string vStatus, int vPendingdays, string vExcel, bool vIsBranchlogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            try {
                
                // The restatement reference and request number are aliased to cdrfnumber and
                // ndrnnumber, the same names the other lists use.
                lcQuery.AppendFormat("    select TBLCDSLRESTAT.cmfrrfnumber as cdrfnumber, TBLCDSLRESTAT.nrrnnumber as ndrnnumber,  ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.cclientboid, TBLCDSLCLMAST.cclientname,                       ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.dentrydate as ddrnsetupdate,                              ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.cisincode as cisincode,                                   ");
                lcQuery.AppendFormat("   TBLCDSLISIN.cisinshortname, TBLCDSLRTAMAST.nrtaid,                          ");
                lcQuery.AppendFormat("   TBLCDSLRTAMAST.crtafirstname,                                           ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.callqtyflag,                                              ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.nquantity,                                                ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.clockinstatus,                                            ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.clockinid,                                                ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.nlockincode,                                              ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.dlockinreleasedate,                                       ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.cremarks,                                                 ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.cmftype,                                                  ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.nmfamount,                                                ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.cmaker,                                                   ");
                lcQuery.AppendFormat("   TBLCDSLRESTAT.cchecker                                                  ");
                lcQuery.AppendFormat("   from TBLCDSLRESTAT, TBLCDSLCLMAST, TBLCDSLRTAMAST,  TBLCDSLISIN                     ");
                lcQuery.AppendFormat("  where TBLCDSLRESTAT.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendFormat("    and TBLCDSLRESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+)               ");
                lcQuery.AppendFormat("    and TBLCDSLRESTAT.cclientboid = TBLCDSLCLMAST.cclientboid(+)               ");
                // A strict cut-off: rows dated on vFromdate are left out.
                lcQuery.AppendFormat("    and TBLCDSLRESTAT.dentrydate < to_date('{0}', 'DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                // The registrar is reached through the ISIN master's nrtaid rather than a
                // registrar id on the request. If the ISIN is missing, the registrar columns are
                // null.
                lcQuery.AppendFormat("    and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid(+)                          ");
                lcQuery.AppendFormat("    and TBLCDSLRESTAT.cisincode = TBLCDSLISIN.cisincode(+)                     ");
                // The branch restriction is the same as in the other lists and keeps its two-part
                // parenthesis.
                if (vIsBranchlogin) {
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));

                }
                lcQuery.AppendFormat("  order by TBLCDSLRESTAT.cmfrrfnumber                                      ");

                // On success this writes the same "OK"-plus-query message as the other lists.
                lcErrorMessage = "OK" + lcQuery.ToString();
                return this.ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex) {
                // On failure the message holds the stack trace, plus the query when lbReturnError
                // is true, before the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = (lcErrorMessage + (Environment.NewLine + ("Query : " + lcQuery.ToString())));
                }

                throw;
            }

        }
    }
}
