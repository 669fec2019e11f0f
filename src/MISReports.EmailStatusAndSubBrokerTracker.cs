/*
 * Builds Oracle-style SQL text for three report queries over one firm's records and runs each
 * through the inherited ExecuteDataTable, returning the resulting table. The first lists mail-log
 * rows per client, branch or family within a mailer-date window. The second lists the distinct
 * clients who had mail in that window. The third counts qualifying debit and credit transactions
 * per client. Each method builds its query in a StringBuilder from fixed clauses plus optional
 * filter fragments, and passes text inputs through EscapeSqlLiteral before embedding them. The ref
 * error string is set to "OK" just before execution; on failure two methods rethrow, while the
 * client-list method returns null.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {

        /// <summary>
        /// Returns mail-log rows between vFromdate and vTodate, both bounds inclusive.
        /// vCLIENTSTATUS does two jobs. The values "Branch" or "Family" pick a per-branch or
        /// per-family log query. Any other non-blank value becomes a client-status filter on the
        /// per-client query. lcErrorMessage is left as "OK" on success; on failure the exception
        /// propagates after the message is set.
        /// </summary>
        public DataTable GetDataForEMAILSTATUS(long vFirmnumber, string vBranchcode, string vFamilyFromcode, string vFamilyTocode, bool Iscode, string vClientCodeFrom
    , string vClientCodeTo, bool IsAlpha, string vClientNameFrom, string vClientNameTo, bool IsNone, string vClientUds, DateTime vFromdate, DateTime vTodate, string vCLIENTSTATUS, int vSortorder , bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {

            StringBuilder loSB = new StringBuilder();
            string lc_where = string.Empty;
            string lcorder = string.Empty;

            try
            {

                // In Branch or Family mode, only the firm and the date window filter the rows. The
                // branch code, family range, client ranges, UDS list, sort order and branch-login
                // restriction are all ignored here.
                if (!string.IsNullOrWhiteSpace(vCLIENTSTATUS) && (vCLIENTSTATUS == "Branch" || vCLIENTSTATUS == "Family"))
                {
                    if (vCLIENTSTATUS == "Branch")
                    {
                        lcorder = "  order by TBLCDSLMAILERBRANCH.cbranchcode ";
                        // Joins the branch mail log to the branch master on both branch code and
                        // firm number, so a branch code shared by two firms cannot pull in the
                        // wrong firm's name. Rows whose branch has no master entry are dropped by
                        // this inner join.
                        loSB.AppendLine("select TBLCDSLMAILERBRANCH.nfirmnumber,TBLCDSLMAILERBRANCH.dmailerdate,TBLCDSLMAILERBRANCH.dtransactiondate,TBLCDSLMAILERBRANCH.csender,TBLCDSLMAILERBRANCH.cbranchcode,tblcdslbrmast.cbranchname, ");
                        loSB.AppendLine("TBLCDSLMAILERBRANCH.creportname,cfilename, centryid ");
                        loSB.AppendLine("  from TBLCDSLMAILERBRANCH ,tblcdslbrmast  ");
                        loSB.AppendLine(string.Format(" where TBLCDSLMAILERBRANCH.nfirmnumber =   {0} ", vFirmnumber));
                        loSB.AppendLine("   and TBLCDSLMAILERBRANCH.cbranchcode = tblcdslbrmast.cbranchcode  ");
                        loSB.AppendLine("   and TBLCDSLMAILERBRANCH.nfirmnumber = tblcdslbrmast.nfirmnumber  ");
                        // Only the day, month and year of each DateTime reach the SQL. The text is
                        // written as dd/MM/yyyy and read back by to_date with the matching mask,
                        // so the two formats must stay in step.
                        loSB.AppendLine(string.Format(" and TBLCDSLMAILERBRANCH.dmailerdate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        loSB.AppendLine(string.Format(" and TBLCDSLMAILERBRANCH.dmailerdate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        loSB.AppendLine(string.Format("{0}", lcorder));

                    }
                    else
                    {
                        lcorder = "  order by TBLCDSLMAILERfamily.CFAMILYCODE ";
                        // The family variant mirrors the branch query column for column: the
                        // family code and name take the place of the branch code and name.
                        loSB.AppendLine("select TBLCDSLMAILERfamily.nfirmnumber,TBLCDSLMAILERfamily.dmailerdate,TBLCDSLMAILERfamily.dtransactiondate,TBLCDSLMAILERfamily.csender,TBLCDSLMAILERfamily.cfamilycode,TBLCDSLFAMILY.cfamilyname, ");
                        loSB.AppendLine("TBLCDSLMAILERfamily.creportname,cfilename, centryid ");
                        loSB.AppendLine("  from TBLCDSLMAILERfamily ,TBLCDSLFAMILY  ");
                        loSB.AppendLine(string.Format(" where TBLCDSLMAILERfamily.nfirmnumber =   {0} ", vFirmnumber));
                        loSB.AppendLine("   and TBLCDSLMAILERfamily.cfamilycode = TBLCDSLFAMILY.cfamilycode  ");
                        loSB.AppendLine("   and TBLCDSLMAILERfamily.nfirmnumber = TBLCDSLFAMILY.nfirmnumber  ");
                        loSB.AppendLine(string.Format(" and TBLCDSLMAILERfamily.dmailerdate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        loSB.AppendLine(string.Format(" and TBLCDSLMAILERfamily.dmailerdate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        loSB.AppendLine(string.Format("{0}", lcorder));

                    }
                }
                else
                {
                    // The sort order applies only to the per-client query. For example, 2 sorts by
                    // branch name, then client name, then BO id, while any value outside 0–3 (say
                    // 7) falls back to BO id alone, the same as case 1.
                    switch (vSortorder)
                    {
                        case 0:
                            // cclientname and cbranchname are unqualified; they resolve to the
                            // client master and branch master columns in the join built further
                            // down.
                            lcorder = "  order by cclientname,TBLCDSLMAILER.cclientboid ";
                            break;

                        case 1:
                            lcorder = "  order by TBLCDSLMAILER.cclientboid ";
                            break;

                        case 2:
                            lcorder = "order by cbranchname,cclientname,TBLCDSLMAILER.cclientboid ";
                            break;

                        case 3:
                            lcorder = " order by cbranchname,TBLCDSLMAILER.cclientboid ";
                            break;

                        default:
                            lcorder = "  order by TBLCDSLMAILER.cclientboid ";
                            break;
                    }


                    // Each filter fragment begins with " and" so the fragments can be appended
                    // after the fixed WHERE conditions. This first one assigns rather than
                    // appends, which is fine because lc_where is still empty at this point.
                    if (!string.IsNullOrWhiteSpace(vBranchcode))
                    {
                        lc_where = string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSqlLiteral(vBranchcode));
                    }

                    // The family range applies only when both ends are given; a single bound on
                    // its own adds no filter. Codes are compared as strings, so the range is
                    // lexical: "F10" falls between "F1" and "F2".
                    if ((!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode)))
                    {
                        lc_where += string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' )  ", EscapeSqlLiteral(vFamilyFromcode), EscapeSqlLiteral(vFamilyTocode));
                    }

                    // The BO id range needs both bounds and the Iscode flag. The name range below
                    // needs both bounds and IsAlpha, so a caller can supply range values without
                    // their taking effect.
                    if ((!string.IsNullOrWhiteSpace(vClientCodeFrom) && !string.IsNullOrWhiteSpace(vClientCodeTo) && Iscode))
                    {
                        lc_where += string.Format(" and (TBLCDSLCLMAST.cclientboid >= '{0}' and TBLCDSLCLMAST.cclientboid <= '{1}' )", EscapeSqlLiteral(vClientCodeFrom), EscapeSqlLiteral(vClientCodeTo));
                    }

                    if ((!string.IsNullOrWhiteSpace(vClientNameFrom) && !string.IsNullOrWhiteSpace(vClientNameTo) && IsAlpha))
                    {
                        lc_where += string.Format(" and (TBLCDSLCLMAST.cclientname >= '{0}' and TBLCDSLCLMAST.cclientname <= '{1}' )", EscapeSqlLiteral(vClientNameFrom), EscapeSqlLiteral(vClientNameTo));
                    }

                    // The UDS list is formatted by QuoteUdsClientList into the IN clause and is
                    // used only when IsNone is set.
                    if (!string.IsNullOrWhiteSpace(vClientUds) && IsNone)
                    {
                        lc_where += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", QuoteUdsClientList(vClientUds));
                    }


                    if (!string.IsNullOrWhiteSpace(vCLIENTSTATUS))
                    {
                        // The IsNullOrWhiteSpace check above guarantees Trim leaves at least one
                        // character, so Substring(0, 1) cannot fail. " Active" trims to a leading
                        // "A" and matches every status starting with A. "C" must match exactly.
                        // The check is case-sensitive, so "active" takes the exact-match branch.
                        if (vCLIENTSTATUS.Trim().Substring(0, 1) == "A")
                        {

                            lc_where += string.Format(" and substr(TBLCDSLCLMAST.cclientstatus,1,1)='{0}' ", "A");
                        }
                        else
                        { lc_where += string.Format(" and TBLCDSLCLMAST.cclientstatus='{0}' ", EscapeSqlLiteral(vCLIENTSTATUS)); }
                    }

                    if (vIsBranchlogin)
                    {
                        // The branch subquery opens a parenthesis here that is closed only at the
                        // end of the next line. The two fragments must always be appended
                        // together. They limit clients to branches mapped to the operator for the
                        // financial year, together with sub-branches flagged Callowdplogin='Y'.
                        lc_where += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));
                        lc_where += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));
                    }

                    loSB.AppendLine("select TBLCDSLMAILER.NFIRMNUMBER,TBLCDSLMAILER.DMAILERDATE,TBLCDSLMAILER.DTRANSACTIONDATE, ");
                    loSB.AppendLine("       TBLCDSLMAILER.CSENDER,TBLCDSLMAILER.CCLIENTBOID,TBLCDSLMAILER.NREPORTCODE,  ");
                    loSB.AppendLine("       TBLCDSLMAILER.CREPORTNAME,TBLCDSLMAILER.CFILENAME,TBLCDSLMAILER.CENTRYID,  ");
                    loSB.AppendLine("       TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cbranchcode  ");
                    // The mail log is inner-joined to the client master and then to the branch
                    // master, each on firm number plus key. A mail row whose client or branch has
                    // no master entry does not appear.
                    loSB.AppendLine("  from TBLCDSLMAILER TBLCDSLMAILER, TBLCDSLCLMAST TBLCDSLCLMAST, tblcdslbrmast  ");
                    loSB.AppendLine(string.Format(" where TBLCDSLMAILER.nfirmnumber =   {0} ", vFirmnumber));
                    loSB.AppendLine("   and TBLCDSLMAILER.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                    loSB.AppendLine("   and TBLCDSLMAILER.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                    loSB.AppendLine("   and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode  ");
                    loSB.AppendLine("   and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber  ");
                    loSB.AppendLine(string.Format(" and TBLCDSLMAILER.dmailerdate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                    loSB.AppendLine(string.Format(" and TBLCDSLMAILER.dmailerdate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                    // The filter text goes after the date bounds and before ORDER BY, so every
                    // optional condition sits inside the WHERE clause.
                    if (!string.IsNullOrWhiteSpace(lc_where))
                    {
                        loSB.AppendLine(string.Format("{0}", lc_where));
                    }

                    loSB.AppendLine(string.Format("{0}", lcorder));
                }

                // "OK" is written before execution. If ExecuteDataTable throws, the catch block
                // overwrites it with the error text.
                lcErrorMessage = "OK";

                return base.ExecuteDataTable(loSB.ToString());



            }
            catch (Exception ex)
            {
                // With lbReturnError set, the SQL built so far is added to the message. After the
                // message is set, the exception is still rethrown, so the caller sees the message
                // only if it catches.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loSB.ToString();

                throw;
            }
        }


        /// <summary>
        /// Lists each client who has at least one mail-log row in the date window. It can be
        /// narrowed to one BO id, a client status, or the branches visible to a branch-login
        /// operator. Unlike the other two methods, it swallows errors, returning null with the
        /// stack trace in lcErrorMessage.
        /// </summary>
        public DataTable GetClientListForEmailLetter(int lnFirmNumber, DateTime ldFromDate, DateTime ldToDate, string vCLIENTSTATUS, string lcclientboid,bool vIsBranchlogin , string vFinancialyear, string vUsername, ref string lcErrorMessage)
        {
            StringBuilder loSB = null;
            try
            {
                loSB = new StringBuilder();
                // DISTINCT collapses the many mail rows a client can have in the window into one
                // row per client. The mailer table is joined only to test that such rows exist.
                loSB.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                loSB.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLMAST.cclientstatus   ");
                loSB.AppendLine(" from TBLCDSLCLMAST,   TBLCDSLDPSTATUS,TBLCDSLCLDETAILS,TBLCDSLMAILER ");
                loSB.AppendLine(" where ");
                // The (+) outer join keeps clients whose status code has no entry in the DP status
                // table; their description comes back null instead of dropping the row.
                loSB.AppendLine(" TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                loSB.AppendLine(" and TBLCDSLMAILER.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                loSB.AppendLine(" and TBLCDSLMAILER.cClientBoId = TBLCDSLCLMAST.cClientBoId ");
                loSB.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                loSB.AppendLine(" and TBLCDSLCLMAST.cClientBoId = TBLCDSLCLDETAILS.cClientBoId ");
                // AppendFormat adds no line break. Each following fragment begins with a space so
                // the tokens stay apart in the finished SQL.
                loSB.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);
                loSB.AppendLine(string.Format(" and TBLCDSLMAILER.dmailerdate >= to_date('{0}','dd/mm/yyyy') ", ldFromDate.ToString("dd/MM/yyyy")));
                loSB.AppendLine(string.Format(" and TBLCDSLMAILER.dmailerdate <= to_date('{0}','dd/mm/yyyy')  ", ldToDate.ToString("dd/MM/yyyy")));
                // A blank BO id means all clients of the firm. A non-blank one narrows the list to
                // that single client.
                if (!string.IsNullOrWhiteSpace(lcclientboid))
                {
                    loSB.AppendLine(string.Format(" and  TBLCDSLCLMAST.cClientBoId = '{0}' ", EscapeSqlLiteral(lcclientboid)));
                }

                // Same status rule as in GetDataForEMAILSTATUS: a leading "A" matches any status
                // starting with A; any other value must match exactly.
                if (!string.IsNullOrWhiteSpace(vCLIENTSTATUS))
                {
                    if (vCLIENTSTATUS.Trim().Substring(0, 1) == "A")
                    {

                        loSB.AppendLine(string.Format(" and substr(TBLCDSLCLMAST.cclientstatus,1,1)='{0}' ", "A"));
                    }
                    else
                    {
                        loSB.AppendLine(string.Format(" and TBLCDSLCLMAST.cclientstatus='{0}' ", EscapeSqlLiteral(vCLIENTSTATUS)));
                    }
                }

                if (vIsBranchlogin)
                {
                    // As in the first method, the parenthesis opened here is closed by the union
                    // fragment that follows, so the two appends cannot be separated.
                    loSB.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), lnFirmNumber, EscapeSqlLiteral(vUsername));
                    loSB.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlLiteral(vUsername));
                }

                loSB.AppendLine(" order by TBLCDSLCLMAST.cclientboid");
                lcErrorMessage = "OK";
                return base.ExecuteDataTable(loSB.ToString());

            }
            catch (Exception ex)
            {
                // Returns null instead of throwing, so callers must check the return value. The
                // message holds only the stack trace, with no "Error :" prefix.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }

        }

        /// <summary>
        /// Returns one row per client with qualifying transactions in the date window, giving the
        /// client's name and separate debit and credit counts. An optional branch code and family
        /// range narrow the clients.
        /// </summary>
        public DataTable GetDataForSubbrokertracker(long vFirmnumber, string vBranchcode, string vFamilyFromcode, string vFamilyTocode, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {

            StringBuilder loSB = new StringBuilder();
            string lc_where = string.Empty;
            string lcClintmaster = string.Empty;

            try
            {

                // lc_where holds conditions on TBLCDSLCLMAST. The trnmain block can use them
                // directly because it joins that table. The two count blocks cannot, so they need
                // the EXISTS wrapper built below.
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    lc_where = string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSqlLiteral(vBranchcode));
                }

                if ((!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode)))
                {
                    lc_where += string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' )  ", EscapeSqlLiteral(vFamilyFromcode), EscapeSqlLiteral(vFamilyTocode));
                }

                if (!string.IsNullOrWhiteSpace(lc_where))
                {
                    // Correlates each transaction row to its client-master row by firm and BO id.
                    // The count blocks then count only transactions of clients that pass the
                    // branch and family filters.
                    lcClintmaster = " and exists (select 'x' from TBLCDSLCLMAST where TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.cclientboid =TBLCDSLCLMAST.cclientboid  ";
                    lcClintmaster += string.Format("{0} )", lc_where);
                }

                // drrecs counts debit rows (cdrcr 'D') with fee codes 11, 13 or 17. A row
                // qualifies only if it has a counterparty DP or beneficiary id, is marked
                // cincludetransaction 'Y', and has a transaction type other than '-10'.
                loSB.AppendLine("with drrecs as  (select distinct nfirmnumber, cclientboid, count(*) as totdrecs ");
                loSB.AppendLine(" From TBLCDSLTRNHISTORYNEW ");
                loSB.AppendLine(string.Format(" Where nfirmnumber = {0} ", vFirmnumber));
                loSB.AppendLine("          and cdrcr = 'D' ");
                loSB.AppendLine(string.Format(" and dtransactiondate >= to_DATE('{0}','DD/MM/YYYY') and dtransactiondate <= to_DATE('{1}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                loSB.AppendLine("          and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or  TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                loSB.AppendLine("          and (TBLCDSLTRNHISTORYNEW.ccounterdp is not null or TBLCDSLTRNHISTORYNEW.ccounterbenid is not null) ");
                loSB.AppendLine("          and (nfeescode = 11 or nfeescode = 13 or nfeescode = 17)    and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                if (!string.IsNullOrWhiteSpace(lc_where))
                {
                    loSB.AppendLine(string.Format("{0}", lcClintmaster));
                }
                loSB.AppendLine("        group by nfirmnumber, cclientboid)  , ");

                // crrecs applies the same conditions to credit rows (cdrcr 'C') with fee codes 10,
                // 12 or 16.
                loSB.AppendLine(" crrecs as      (select nfirmnumber, cclientboid, count(*) as totcrecs ");
                loSB.AppendLine("         From TBLCDSLTRNHISTORYNEW ");
                loSB.AppendLine(string.Format("  Where nfirmnumber = {0} ", vFirmnumber));
                loSB.AppendLine("          and cdrcr = 'C' ");
                loSB.AppendLine(string.Format(" and dtransactiondate >= to_DATE('{0}','DD/MM/YYYY') and dtransactiondate <= to_DATE('{1}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                loSB.AppendLine("          and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                loSB.AppendLine("          and (TBLCDSLTRNHISTORYNEW.ccounterdp is not null or TBLCDSLTRNHISTORYNEW.ccounterbenid is not null) ");
                loSB.AppendLine("          and (nfeescode = 10 or nfeescode = 12 or nfeescode = 16)    and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                if (!string.IsNullOrWhiteSpace(lc_where))
                {
                    loSB.AppendLine(string.Format("{0}", lcClintmaster));
                }
                loSB.AppendLine("        group by nfirmnumber, cclientboid) , ");

                // trnmain takes every client that has any of the six fee codes in the window,
                // whether debit or credit. Its list therefore covers every client that could
                // appear in either count.
                loSB.AppendLine(" trnmain as (select distinct TBLCDSLTRNHISTORYNEW.nfirmnumber, TBLCDSLTRNHISTORYNEW.cclientboid,TBLCDSLCLMAST.cclientname ");
                loSB.AppendLine(" from TBLCDSLTRNHISTORYNEW,TBLCDSLCLMAST  ");
                loSB.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                loSB.AppendLine(string.Format(" and dtransactiondate >= to_DATE('{0}','DD/MM/YYYY') and dtransactiondate <= to_DATE('{1}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));

                loSB.AppendLine("  and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or  TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                loSB.AppendLine("  and (TBLCDSLTRNHISTORYNEW.ccounterdp is not null or  TBLCDSLTRNHISTORYNEW.ccounterbenid is not null) ");
                loSB.AppendLine("  and (TBLCDSLTRNHISTORYNEW.nfeescode = 11 or TBLCDSLTRNHISTORYNEW.nfeescode = 13 or ");
                loSB.AppendLine("      TBLCDSLTRNHISTORYNEW.nfeescode = 10 or TBLCDSLTRNHISTORYNEW.nfeescode = 12 or ");
                loSB.AppendLine("      TBLCDSLTRNHISTORYNEW.nfeescode = 17 or TBLCDSLTRNHISTORYNEW.nfeescode = 16) and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                // Here the filters are appended unwrapped, because TBLCDSLCLMAST is already in
                // this block's FROM list.
                if (!string.IsNullOrWhiteSpace(lc_where))
                {
                    loSB.AppendLine(string.Format("{0}", lc_where));
                }
                loSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                loSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ) ");

                // The outer joins keep clients that have only debits or only credits, and nvl
                // turns the missing count into 0. For example, a client with three qualifying
                // debits and no credits comes back as ntotdrecs 3, ntotcrecs 0.
                loSB.AppendLine("select trnmain.cclientboid,trnmain.cclientname,nvl(drrecs.totdrecs,0) as ntotdrecs,nvl(crrecs.totcrecs,0) as ntotcrecs ");
                loSB.AppendLine(" From trnmain, drrecs,crrecs ");
                loSB.AppendLine("  where trnmain.nfirmnumber = drrecs.nfirmnumber(+) ");
                loSB.AppendLine("  and trnmain.cclientboid = drrecs.cclientboid(+) ");
                loSB.AppendLine("  and trnmain.nfirmnumber = crrecs.nfirmnumber(+) ");
                loSB.AppendLine("  and trnmain.cclientboid = crrecs.cclientboid(+) ");


                // "OK" is set just before the query runs; a failure in ExecuteDataTable replaces
                // it in the catch block below.
                lcErrorMessage = "OK";
                return base.ExecuteDataTable(loSB.ToString());



            }
            catch (Exception ex)
            {
                // Same handling as the first method: a stack-trace message, the query text added
                // when lbReturnError is set, and then a rethrow.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loSB.ToString();

                throw;
            }
        }
    }
}
