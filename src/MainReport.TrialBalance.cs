/*
 * Builds one Oracle SQL statement as text and runs it to return a trial balance that combines CDSL
 * ledger tables with NSDL tables reached through the dpnsdllink database link, joined by UNION.
 * The choice between the two query shapes rests on whether vFromDate equals vStartDate. In one
 * shape, opening figures are the nEntrycode 1 rows inside the range. In the other, four pre-summed
 * views per depository supply opening and period debits and credits. A branch-login fragment is
 * built first in lcQry1 and copied into every CDSL ledger filter, while the NSDL half gets fixed
 * filters only. Strings pass through EscapeTrialBalanceSqlText, and numbers and dates are written
 * into the text directly.
 */
using Ionic.Zip;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Net.Http;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns columns ndpid, nfirmnumber, caccountcode, caccountname, cbranchcode, cdpstatus,
        /// cldclientcode, cfamilycode, nopdebit, nopcredit, ndramt and ncramt, taken straight from
        /// ExecuteDataTable. A vFirmnumber of 0 drops the firm filter on the CDSL side, and a blank
        /// vBranchcode drops the branch filter. vIsBranchLogin must be exactly "Y" to limit rows to
        /// the login's branches. vSORTORDER 0 sorts by name and any other value by code.
        /// lcErrorMessage is overwritten on every call, whether the call succeeds or fails.
        /// </summary>
        public DataTable GetCombineDataForTrialBalanceReport(Int64 vFirmnumber, DateTime vFromDate, DateTime vToDate, DateTime vStartDate, string vFinancialyear, string vBranchcode, bool vEXCLUDENILBALANCE, int vSORTORDER, string vCLIENTSUMMARY, string vLoginName, string vIsBranchLogin, bool vINCLUDEBRANCHENTRY, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try so the catch block can still report whatever text had been
            // built before a failure.
            StringBuilder lcQry = new StringBuilder();
            // Stays empty unless vIsBranchLogin is "Y"; once built, it is appended unchanged into
            // each CDSL ledger filter below.
            StringBuilder lcQry1 = new StringBuilder();

            try
            {
                //for branch wise trial balance
                if (vIsBranchLogin == "Y")
                {
                    // The C# == test is exact and case-sensitive, so "y" leaves the filter off.
                    // The fragment opens an IN subquery over a UNION of two branch lists: branches
                    // mapped to the operator for the financial year, and sub-branches flagged
                    // Callowdplogin 'Y'. It names TBLCDSLLEDGER.cbranchcode, so it can only be
                    // spliced where that table is in scope, which is never the NSDL half.
                    lcQry1.AppendLine(String.Format(" and TBLCDSLLEDGER.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}'  and tblCdslInetuser.cOperator='{1}'    ", EscapeTrialBalanceSqlText(vFinancialyear), EscapeTrialBalanceSqlText(vLoginName)));
                    if (vFirmnumber != 0)
                    {
                        // This firm limit attaches to the SELECT just opened, so it narrows only
                        // the tblCdslInetuser list and must be appended before the UNION that
                        // follows.
                        lcQry1.AppendLine(String.Format(" and tblCdslInetuser.nfirmnumber={0} ", vFirmnumber));
                    }
                    // The sub-branch list is limited by operator, the login flag and, optionally,
                    // the firm, but not by financial year.
                    lcQry1.AppendLine(String.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.cOperator='{0}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'    ", EscapeTrialBalanceSqlText(vLoginName)));
                    if (vFirmnumber != 0)
                    {
                        lcQry1.AppendLine(String.Format(" and TBLCDSLIESUBBRANCH.nfirmnumber={0}  ", vFirmnumber));
                    }
                    // Closes the IN ( opened by the first fragment; every spliced copy depends on
                    // this bracket to keep the statement balanced.
                    lcQry1.AppendLine(String.Format(" ) "));
                }
                // DateTime equality compares to the tick, so the same day with a different time
                // part takes the else branch. Equal dates put opening figures from nEntrycode 1
                // rows inside the range. Any other from date sums everything before vFromDate as
                // opening.
                if (vStartDate == vFromDate)
                {

                    // trial with out opening

                    lcQry.AppendLine(@"select TBLCDSLCOMPANY.ndpid,TBLCDSLCOMPANY.nfirmnumber,TBLCDSLLEDGER.caccountcode as caccountcode,caccountname,TBLCDSLGENERALACCT.cbranchcode, TBLCDSLDPSTATUS.cdpstatusdescription as cdpstatus,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cfamilycode,
                    sum(decode(TBLCDSLLEDGER.nEntrycode, 1, TBLCDSLLEDGER.nledgerdebitamt, 0)) as nopdebit, 
                    Sum(decode(TBLCDSLLEDGER.nEntrycode, 1, nvl(nledgercreditamt, 0), 0)) as nopcredit, 
                     sum(decode(TBLCDSLLEDGER.nEntrycode, 1, 0, TBLCDSLLEDGER.nledgerdebitamt)) as ndramt,
                    sum(decode(TBLCDSLLEDGER.nEntrycode, 1, 0, TBLCDSLLEDGER.nledgercreditamt)) as ncramt 
                  FROM TBLCDSLLEDGER, TBLCDSLGENERALACCT, TBLCDSLCOMPANY,TBLCDSLDPSTATUS,TBLCDSLCLMAST");
                    // The SELECT above splits each ledger row by nEntrycode: code 1 goes to
                    // nopdebit and nopcredit, and every other code goes to ndramt and ncramt, all
                    // within this one inclusive range. For example, a code 1 debit of 500 and a
                    // code 3 debit of 200 on one account give nopdebit 500 and ndramt 200.
                    lcQry.AppendLine(String.Format(" WHERE dledgerdate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy")));
                    lcQry.AppendLine(String.Format(" AND dledgerdate <= to_date('{0}', 'dd/mm/yyyy') ", vToDate.ToString("dd/MM/yyyy")));
                    // Keeps rows of the one financial year even when the date range would admit
                    // more.
                    lcQry.AppendLine(String.Format("  and TBLCDSLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear)));
                    if (!vINCLUDEBRANCHENTRY)
                    {
                        // Rows with entry code 99 are dropped unless vINCLUDEBRANCHENTRY is true;
                        // the same test is repeated in every CDSL view of the other shape so both
                        // shapes agree.
                        lcQry.AppendLine(" and TBLCDSLLEDGER.nentrycode<>99 ");
                    }
                    // Company and general account are inner joins, so each ledger row needs both.
                    // Client master and status use Oracle (+) outer joins, so accounts without a
                    // client master row still appear, with null client code, family code and
                    // status.
                    lcQry.AppendLine(@" and TBLCDSLLEDGER.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber
                    AND TBLCDSLLEDGER.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber 
                    AND TBLCDSLLEDGER.caccountcode = TBLCDSLGENERALACCT.caccountcode 
                    and TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+)  
                    and TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+)  
                    and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                    if (vFirmnumber != 0)
                    {
                        // With vFirmnumber 0 this filter is skipped and the CDSL half covers all
                        // firms.
                        lcQry.AppendLine(String.Format(@" and TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber));
                    }

                    if (!String.IsNullOrWhiteSpace(vBranchcode))
                    {
                        // Filters on the ledger row's branch, not on the general account's
                        // cbranchcode that the SELECT returns.
                        lcQry.AppendLine(String.Format(@" and TBLCDSLLEDGER.cbranchcode = '{0}' ", EscapeTrialBalanceSqlText(vBranchcode)));
                    }
                    if (vIsBranchLogin == "Y")
                    {
                        // The fragment begins with " and", so it simply extends the conditions
                        // already written.
                        lcQry.AppendLine(String.Format(@"{0}", lcQry1.ToString()));
                    }
                    // Oracle requires every non-aggregated column of the SELECT to be listed here.
                    lcQry.AppendLine(" group by TBLCDSLLEDGER.caccountcode, caccountname, TBLCDSLCOMPANY.ndpid,TBLCDSLCOMPANY.nfirmnumber,TBLCDSLGENERALACCT.cbranchcode,TBLCDSLDPSTATUS.cdpstatusdescription ,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cfamilycode ");
                    if (vEXCLUDENILBALANCE)
                    {
                        // Oracle's HAVING cannot use the SELECT aliases, so the four sums are
                        // repeated. The test keeps a row when (opening debit + debit) minus
                        // (opening credit + credit) is not zero. For example, (500 + 200) − (300 +
                        // 400) = 0, so that row is dropped.
                        lcQry.AppendLine(" Having ((Sum(Decode(TBLCDSLLEDGER.nEntrycode, 1, TBLCDSLLEDGER.nledgerdebitamt, 0)) + Sum(Decode(TBLCDSLLEDGER.nEntrycode, 1, 0, TBLCDSLLEDGER.nledgerdebitamt))) - (Sum(Decode(TBLCDSLLEDGER.nEntrycode, 1, nvl(nledgercreditamt, 0), 0)) + Sum(Decode(TBLCDSLLEDGER.nEntrycode, 1, 0, TBLCDSLLEDGER.nledgercreditamt)))) <> 0 ");
                    }
                    // UNION rather than UNION ALL, so identical rows are merged. This half labels
                    // every row with constant ndpid 1 and nfirmnumber 2, and its column order must
                    // match the CDSL SELECT position by position. None of the branch,
                    // branch-login, entry code 99 or nil-balance filters apply here.
                    lcQry.AppendLine(@"   union      select 1 as ndpid,                                      
       2 as nfirmnumber,
       TBLNSDLLEDGER.caccountcode as caccountcode,
       TBLNSDLCLIENT.cclientname as caccountname,
       TBLNSDLCLIENT.cbranchcode,
       TBLNSDLDPSTATUS.cdpstatusdescription as cdpstatus,
       TBLNSDLCLIENT.cldclientcode,
       TBLNSDLCLIENT.cfamilycode,
       sum(decode(TBLNSDLLEDGER.nEntrycode,
                  1,
                  TBLNSDLLEDGER.nledgerdebitamt,
                   0)) as nopdebit,
        Sum(decode(TBLNSDLLEDGER.nEntrycode,
                   1,
                   nvl(TBLNSDLLEDGER.nledgercreditamt, 0),
                   0)) as nopcredit,
        sum(decode(TBLNSDLLEDGER.nEntrycode,
                   1,
                   0,
                   TBLNSDLLEDGER.nledgerdebitamt)) as ndramt,
        sum(decode(TBLNSDLLEDGER.nEntrycode,
                   1,
                   0,
                   TBLNSDLLEDGER.nledgercreditamt)) as ncramt
   FROM Tblnsledgerentries@dpnsdllink  TBLNSDLLEDGER,
        Tblnsclientmaster@dpnsdllink   TBLNSDLCLIENT,
        TBLNSDPSTATUSLOOKUP@dpnsdllink TBLNSDLDPSTATUS  ,TBLCDSLGENERALACCT,TBLNSCLIENTDETAILS@dpnsdllink TBLNSCLIENTDETAILS ");
                    // Same inclusive range and the same nEntrycode 1 split into opening columns as
                    // the CDSL half.
                    lcQry.AppendLine(String.Format(" WHERE TBLNSDLLEDGER.dledgerdate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy")));
                    lcQry.AppendLine(String.Format("   AND TBLNSDLLEDGER.dledgerdate <= to_date('{0}', 'dd/mm/yyyy') ", vToDate.ToString("dd/MM/yyyy")));
                    lcQry.AppendLine(String.Format("  and TBLNSDLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear)));
                    // Counts only NSDL ledger rows of firm 2 that have both a client master row
                    // and a client details row. The link through CCDSLNSDLCODE keeps only NSDL
                    // clients tied to a CDSL general account.
                    lcQry.AppendLine(@"   AND TBLNSDLLEDGER.nfirmnumber = TBLNSDLCLIENT.nfirmnumber
    AND TBLNSDLLEDGER.caccountcode = TBLNSDLCLIENT.cclientboid
    and TBLNSDLCLIENT.cclientstatus = TBLNSDLDPSTATUS.cdpstatus(+)
    and TBLNSDLLEDGER.nfirmnumber = 2
   and TBLNSDLCLIENT.nfirmnumber = TBLNSCLIENTDETAILS.nfirmnumber 
   and TBLNSDLCLIENT.CCLIENTBOID = TBLNSCLIENTDETAILS.CCLIENTBOID
   and  (TBLNSDLCLIENT.CCLIENTBOID) =  (TBLCDSLGENERALACCT.CCDSLNSDLCODE) ");
                    // Limits that link to general accounts of the requested firm. Unlike the CDSL
                    // firm filters, it is written even when vFirmnumber is 0.
                    lcQry.AppendLine(String.Format("  and TBLCDSLGENERALACCT.nfirmnumber = '{0}' ", vFirmnumber));
                    // No HAVING follows, so NSDL accounts with a zero balance stay in this shape
                    // even when vEXCLUDENILBALANCE is true.
                    lcQry.AppendLine(@"group by TBLNSDLLEDGER.caccountcode,
           TBLNSDLCLIENT.cclientname,
           TBLNSDLCLIENT.cbranchcode,
           TBLNSDLDPSTATUS.cdpstatusdescription,
           TBLNSDLCLIENT.cldclientcode,
           TBLNSDLCLIENT.cfamilycode ");

                    if (vSORTORDER == 0)
                    {
                        // ORDER BY sorts the whole UNION result and uses the first SELECT's column
                        // names. ndpid comes first, so rows group by depository id before name or
                        // code.
                        lcQry.AppendLine(" Order by ndpid, CACCOUNTNAME, cACCOUNTCODE ");
                    }
                    else
                    {
                        lcQry.AppendLine(" Order by ndpid,  cACCOUNTCODE,CACCOUNTNAME ");
                    }
                }
                //trial with opening
                else
                {
                    // Starts from every general account row and outer-joins four pre-summed views,
                    // so an account with no ledger rows still yields a row, with nvl turning its
                    // totals into 0.
                    lcQry.AppendLine(@"select TBLCDSLCOMPANY.ndpid,TBLCDSLCOMPANY.nfirmnumber,TBLCDSLGENERALACCT.caccountcode as caccountcode,caccountname,TBLCDSLGENERALACCT.cbranchcode,TBLCDSLDPSTATUS.cdpstatusdescription as cdpstatus,TBLCDSLCLMAST.cldclientcode, TBLCDSLCLMAST.cfamilycode, ");
                    lcQry.AppendLine(@"nvl(opdr1.totamt, 0) as nopdebit,nvl(opcr1.totamt, 0) as nopcredit, ");
                    lcQry.AppendLine(@"nvl(dr1.totamt, 0) as ndramt,nvl(cr1.totamt, 0) As ncramt ");
                    lcQry.AppendLine(@" FROM TBLCDSLGENERALACCT, ");
                    // opdr1 sums debits dated before vFromDate in the same financial year, across
                    // all entry codes except 99 when that is excluded. For example, debits of 300
                    // and 200 before the from date give nopdebit 500.
                    lcQry.AppendLine(@"(select TBLCDSLLEDGER.caccountcode, sum(nvl(nledgerdebitamt, 0)) as totamt,TBLCDSLLEDGER.nfirmnumber ");
                    lcQry.AppendLine(@" from TBLCDSLLEDGER  ");
                    lcQry.AppendLine(String.Format(@" where TBLCDSLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear)));
                    if (vFirmnumber != 0)
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber));
                    }
                    if (!vINCLUDEBRANCHENTRY)
                    {
                        lcQry.AppendLine(" and TBLCDSLLEDGER.nentrycode<>99 ");
                    }
                    // The strict < keeps entries dated on vFromDate out of the opening and puts
                    // them in dr1 and cr1.
                    lcQry.AppendLine(String.Format(" and dledgerdate < to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy")));
                    if (!string.IsNullOrWhiteSpace(vBranchcode))
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.cbranchcode = '{0}' ", EscapeTrialBalanceSqlText(vBranchcode)));
                    }
                    if (vIsBranchLogin == "Y")
                    {
                        // Each view carries its own copy of every filter because the outer query
                        // has no ledger row to test. The fragment's TBLCDSLLEDGER.cbranchcode
                        // resolves to the ledger inside this view.
                        lcQry.AppendLine(String.Format(@"{0}", lcQry1.ToString()));
                    }
                    // Grouping by account and firm gives at most one row per pair, so the outer
                    // joins below never multiply general account rows.
                    lcQry.AppendLine(" group by TBLCDSLLEDGER.caccountcode, TBLCDSLLEDGER.nfirmnumber ) opdr1, ");
                    // opcr1 mirrors opdr1 for credits. The four views must share the same filters,
                    // or one account's columns would cover different sets of entries.
                    lcQry.AppendLine(@" (select TBLCDSLLEDGER.caccountcode, sum(nvl(nledgercreditamt, 0)) as totamt,TBLCDSLLEDGER.nfirmnumber ");
                    lcQry.AppendLine(@" from TBLCDSLLEDGER  ");
                    lcQry.AppendLine(String.Format(@" where TBLCDSLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear)));
                    if (vFirmnumber != 0)
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber));
                    }
                    lcQry.AppendLine(String.Format(" and dledgerdate < to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy")));
                    if (!vINCLUDEBRANCHENTRY)
                    {
                        lcQry.AppendLine(" and TBLCDSLLEDGER.nentrycode<>99 ");
                    }
                    if (!string.IsNullOrWhiteSpace(vBranchcode))
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.cbranchcode = '{0}' ", EscapeTrialBalanceSqlText(vBranchcode)));
                    }
                    if (vIsBranchLogin == "Y")
                    {
                        lcQry.AppendLine(String.Format(@"{0}", lcQry1.ToString()));
                    }
                    lcQry.AppendLine(" group by TBLCDSLLEDGER.caccountcode, TBLCDSLLEDGER.nfirmnumber ) opcr1, ");
                    // dr1 sums period debits with both ends inclusive, including nEntrycode 1 rows
                    // dated inside the range.
                    lcQry.AppendLine(@" (select TBLCDSLLEDGER.caccountcode, sum(nvl(nledgerdebitamt, 0)) as totamt,TBLCDSLLEDGER.nfirmnumber ");
                    lcQry.AppendLine(@" from TBLCDSLLEDGER  ");
                    lcQry.AppendLine(String.Format(@" where TBLCDSLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear)));
                    if (vFirmnumber != 0)
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber));
                    }
                    lcQry.AppendLine(String.Format(" and (dledgerdate >= to_date('{0}', 'dd/mm/yyyy') and  dledgerdate <= to_date('{1}', 'dd/mm/yyyy')) ", vFromDate.ToString("dd/MM/yyyy"), vToDate.ToString("dd/MM/yyyy")));
                    if (!vINCLUDEBRANCHENTRY)
                    {
                        lcQry.AppendLine(" and TBLCDSLLEDGER.nentrycode<>99 ");
                    }
                    if (!string.IsNullOrWhiteSpace(vBranchcode))
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.cbranchcode = '{0}' ", EscapeTrialBalanceSqlText(vBranchcode)));
                    }
                    if (vIsBranchLogin == "Y")
                    {
                        lcQry.AppendLine(String.Format(@"{0}", lcQry1.ToString()));
                    }
                    lcQry.AppendLine(" group by TBLCDSLLEDGER.caccountcode, TBLCDSLLEDGER.nfirmnumber ) dr1, ");
                    // cr1 is the period-credit counterpart of dr1, under the same filters.
                    lcQry.AppendLine(@" (select TBLCDSLLEDGER.caccountcode, sum(nvl(nledgercreditamt, 0)) as totamt, TBLCDSLLEDGER.nfirmnumber ");
                    lcQry.AppendLine(@" from TBLCDSLLEDGER ");
                    lcQry.AppendLine(String.Format(@" where TBLCDSLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear)));
                    if (vFirmnumber != 0)
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber));
                    }
                    lcQry.AppendLine(String.Format(" and (dledgerdate >= to_date('{0}', 'dd/mm/yyyy') and  dledgerdate <= to_date('{1}', 'dd/mm/yyyy')) ", vFromDate.ToString("dd/MM/yyyy"), vToDate.ToString("dd/MM/yyyy")));
                    if (!vINCLUDEBRANCHENTRY)
                    {
                        lcQry.AppendLine(" and TBLCDSLLEDGER.nentrycode<>99 ");
                    }
                    if (!string.IsNullOrWhiteSpace(vBranchcode))
                    {
                        lcQry.AppendLine(String.Format(" and TBLCDSLLEDGER.cbranchcode = '{0}' ", EscapeTrialBalanceSqlText(vBranchcode)));
                    }
                    if (vIsBranchLogin == "Y")
                    {
                        lcQry.AppendLine(String.Format(@"{0}", lcQry1.ToString()));
                    }
                    lcQry.AppendLine(" group by TBLCDSLLEDGER.caccountcode, TBLCDSLLEDGER.nfirmnumber ) cr1, ");
                    lcQry.AppendLine("  TBLCDSLCOMPANY,TBLCDSLDPSTATUS,TBLCDSLCLMAST ");
                    lcQry.AppendLine(String.Format(@" WHERE "));
                    if (vFirmnumber != 0)
                    {
                        // The optional firm condition ends with "and" so that the fixed company
                        // join on the next line completes it. It must stay between WHERE and that
                        // line.
                        lcQry.AppendLine(String.Format("  TBLCDSLGENERALACCT.nfirmnumber = {0} and ", vFirmnumber));
                    }
                    // An inner join, so general accounts whose firm has no company row are left
                    // out.
                    lcQry.AppendLine("  TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                    // Each view is keyed on account code and firm, so both columns are matched. A
                    // missing view row gives null, which the SELECT's nvl turns into 0.
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.caccountcode = opdr1.caccountcode(+) ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.nfirmnumber = opdr1.nfirmnumber(+) ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.caccountcode = opcr1.caccountcode(+) ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.nfirmnumber = opcr1.nfirmnumber(+) ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.caccountcode = dr1.caccountcode(+) ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.nfirmnumber = dr1.nfirmnumber(+) ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.caccountcode = cr1.caccountcode(+) ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.nfirmnumber = cr1.nfirmnumber(+) ");
                    // Client master and status stay optional here, as in the other shape.
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+)  ");
                    lcQry.AppendLine(@" and TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+)  ");
                    lcQry.AppendLine(@" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+)           ");
                    // Each view already gives one row per account, so this grouping only folds
                    // identical rows together. It is needed because the HAVING below applies sum.
                    lcQry.AppendLine(@" group by TBLCDSLGENERALACCT.caccountcode,caccountname,TBLCDSLGENERALACCT.cbranchcode,TBLCDSLCOMPANY.ndpid,TBLCDSLCOMPANY.nfirmnumber,opdr1.totamt,opcr1.totamt,dr1.totamt,cr1.totamt,TBLCDSLDPSTATUS.cdpstatusdescription ,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cfamilycode  ");
                    if (vEXCLUDENILBALANCE)
                    {
                        // Keeps accounts whose (opening debit + debit) minus (opening credit +
                        // credit) is not zero. For example, 500 + 200 against 300 + 400 gives 0,
                        // so the account is dropped.
                        lcQry.AppendLine(@" having (sum(nvl(opdr1.totamt,0)+nvl(dr1.totamt,0))-(nvl(opcr1.totamt,0)+nvl(cr1.totamt,0))) <> 0  ");
                    }
                    else
                    {
                        // Drops accounts whose four totals are all zero or missing, but keeps a
                        // nil balance that has activity, such as debit 100 against credit 100.
                        // Either HAVING is what removes accounts outside the chosen branch or
                        // login, because those filters only empty the account's totals.
                        lcQry.AppendLine(@" having (nvl(opdr1.totamt, 0)<>0 or nvl(opcr1.totamt, 0) <>0 or nvl(dr1.totamt, 0)<>0 or nvl(cr1.totamt, 0) <>0 )  ");
                    }
                    // The NSDL half of this shape starts from NSDL client masters of firm 2 and
                    // attaches four views with the same before-range and in-range splits. It uses
                    // no branch, login or entry code 99 filters.
                    lcQry.AppendLine(@"   union                                                                                             ");
                    lcQry.AppendLine(@" select 1 as  ndpid,                                                                                 ");
                    lcQry.AppendLine(@"        2 as nfirmnumber,                                                                            ");
                    lcQry.AppendLine(@"        TBLNSDLCLIENT.CCLIENTBOID as caccountcode,                                                   ");
                    lcQry.AppendLine(@"        TBLNSDLCLIENT.cclientname as caccountname,                                                   ");
                    lcQry.AppendLine(@"        TBLNSDLCLIENT.cbranchcode,                                                                   ");
                    lcQry.AppendLine(@"        TBLNSDLDPSTATUS.cdpstatusdescription as cdpstatus,                                           ");
                    lcQry.AppendLine(@"        TBLNSDLCLIENT.cldclientcode,                                                                 ");
                    lcQry.AppendLine(@"        TBLNSDLCLIENT.cfamilycode,                                                                   ");
                    lcQry.AppendLine(@"        nvl(opdr1.totamt, 0) as nopdebit,                                                            ");
                    lcQry.AppendLine(@"        nvl(opcr1.totamt, 0) as nopcredit,                                                           ");
                    lcQry.AppendLine(@"        nvl(dr1.totamt, 0) as ndramt,                                                                ");
                    lcQry.AppendLine(@"        nvl(cr1.totamt, 0) As ncramt                                                                 ");
                    lcQry.AppendLine(@"   FROM                                                                                              ");
                    lcQry.AppendLine(@"        (select TBLNSDLLEDGER.caccountcode,                                                          ");
                    lcQry.AppendLine(@"                sum(nvl(nledgerdebitamt, 0)) as totamt,                                              ");
                    lcQry.AppendLine(@"                TBLNSDLLEDGER.nfirmnumber                                                            ");
                    lcQry.AppendLine(@"           from Tblnsledgerentries@dpnsdllink TBLNSDLLEDGER                                          ");
                    // AppendFormat adds no line break, so the spaces at the ends of these
                    // fragments are what keep SQL tokens apart from the next appended text.
                    lcQry.AppendFormat(@"          where TBLNSDLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear));
                    lcQry.AppendLine(@"            and TBLNSDLLEDGER.nfirmnumber = 2                                                        ");
                    lcQry.AppendFormat(@"            and dledgerdate < to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine(@"          group by TBLNSDLLEDGER.caccountcode, TBLNSDLLEDGER.nfirmnumber) opdr1,                     ");
                    lcQry.AppendLine(@"        (select TBLNSDLLEDGER.caccountcode,                                                          ");
                    lcQry.AppendLine(@"                sum(nvl(nledgercreditamt, 0)) as totamt,                                             ");
                    lcQry.AppendLine(@"                TBLNSDLLEDGER.nfirmnumber                                                            ");
                    lcQry.AppendLine(@"           from Tblnsledgerentries@dpnsdllink TBLNSDLLEDGER                                          ");
                    lcQry.AppendFormat(@"          where TBLNSDLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear));
                    lcQry.AppendLine(@"            and TBLNSDLLEDGER.nfirmnumber = 2                                                        ");
                    lcQry.AppendFormat(@"            and dledgerdate < to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine(@"          group by TBLNSDLLEDGER.caccountcode, TBLNSDLLEDGER.nfirmnumber) opcr1,                     ");
                    lcQry.AppendLine(@"        (select TBLNSDLLEDGER.caccountcode,                                                          ");
                    lcQry.AppendLine(@"                sum(nvl(nledgerdebitamt, 0)) as totamt,                                              ");
                    lcQry.AppendLine(@"                TBLNSDLLEDGER.nfirmnumber                                                            ");
                    lcQry.AppendLine(@"           from Tblnsledgerentries@dpnsdllink TBLNSDLLEDGER                                          ");
                    lcQry.AppendFormat(@"          where TBLNSDLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear));
                    lcQry.AppendLine(@"            and TBLNSDLLEDGER.nfirmnumber = 2                                                        ");
                    lcQry.AppendFormat(@"            and (dledgerdate >= to_date('{0}', 'dd/mm/yyyy') and ", vFromDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendFormat(@"                dledgerdate <= to_date('{0}', 'dd/mm/yyyy')) ", vToDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine(@"          group by TBLNSDLLEDGER.caccountcode, TBLNSDLLEDGER.nfirmnumber) dr1,                       ");
                    lcQry.AppendLine(@"        (select TBLNSDLLEDGER.caccountcode,                                                          ");
                    lcQry.AppendLine(@"                sum(nvl(nledgercreditamt, 0)) as totamt,                                             ");
                    lcQry.AppendLine(@"                TBLNSDLLEDGER.nfirmnumber                                                            ");
                    lcQry.AppendLine(@"           from Tblnsledgerentries@dpnsdllink TBLNSDLLEDGER                                          ");
                    lcQry.AppendFormat(@"          where TBLNSDLLEDGER.cfinancialyear = '{0}' ", EscapeTrialBalanceSqlText(vFinancialyear));
                    lcQry.AppendLine(@"            and TBLNSDLLEDGER.nfirmnumber = 2                                                        ");
                    lcQry.AppendFormat(@"            and (dledgerdate >= to_date('{0}', 'dd/mm/yyyy') and  ", vFromDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendFormat(@"                dledgerdate <= to_date('{0}', 'dd/mm/yyyy'))  ", vToDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine(@"          group by TBLNSDLLEDGER.caccountcode, TBLNSDLLEDGER.nfirmnumber) cr1,                       ");
                    lcQry.AppendLine(@"        TBLNSDPSTATUSLOOKUP@dpnsdllink TBLNSDLDPSTATUS,                                              ");
                    lcQry.AppendLine(@"        Tblnsclientmaster@dpnsdllink TBLNSDLCLIENT,TBLNSCLIENTDETAILS@dpnsdllink TBLNSCLIENTDETAILS  ,tblcdslcldetails ");
                    // Client master rows of firm 2 are outer-joined to each view by BO id and
                    // firm, so clients with no ledger rows get zero totals.
                    lcQry.AppendLine(@"  WHERE TBLNSDLCLIENT.nfirmnumber = 2                                                                 ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.CCLIENTBOID = opdr1.caccountcode(+)                                             ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.nfirmnumber = opdr1.nfirmnumber(+)                                              ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.CCLIENTBOID = opcr1.caccountcode(+)                                             ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.nfirmnumber = opcr1.nfirmnumber(+)                                              ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.CCLIENTBOID = dr1.caccountcode(+)                                               ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.nfirmnumber = dr1.nfirmnumber(+)                                                ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.CCLIENTBOID = cr1.caccountcode(+)                                               ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.nfirmnumber = cr1.nfirmnumber(+)                                                ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.cclientstatus = TBLNSDLDPSTATUS.cdpstatus(+)                                    ");
                    // tblcdslcldetails joins only through a trimmed PAN match, limited to
                    // vFirmnumber as written, even when it is 0. An NSDL client appears only if
                    // some CDSL client of that firm shares its PAN. Several matches give duplicate
                    // rows, which the GROUP BY folds back into one.
                    lcQry.AppendFormat(@"     and tblcdslcldetails.nfirmnumber= {0} ", vFirmnumber);
                    lcQry.AppendLine(@"      and trim(tblcdslcldetails.citpannumber)=trim(TBLNSCLIENTDETAILS.CITPANNUMBER)                   ");
                    lcQry.AppendLine(@"     and TBLNSDLCLIENT.nfirmnumber = TBLNSCLIENTDETAILS.nfirmnumber         ");
                    lcQry.AppendLine(@"    and TBLNSDLCLIENT.CCLIENTBOID = TBLNSCLIENTDETAILS.CCLIENTBOID          ");
                    // Lists every selected column, including the four totals, so rows from
                    // multiple PAN matches collapse.
                    lcQry.AppendLine(@"  group by TBLNSDLCLIENT.CCLIENTBOID,                                       ");
                    lcQry.AppendLine(@"           TBLNSDLCLIENT.cclientname,                                       ");
                    lcQry.AppendLine(@"           TBLNSDLCLIENT.cbranchcode,                                       ");
                    lcQry.AppendLine(@"           opdr1.totamt,                                                    ");
                    lcQry.AppendLine(@"           opcr1.totamt,                                                    ");
                    lcQry.AppendLine(@"           dr1.totamt,                                                      ");
                    lcQry.AppendLine(@"           cr1.totamt,                                                      ");
                    lcQry.AppendLine(@"           TBLNSDLDPSTATUS.cdpstatusdescription,                            ");
                    lcQry.AppendLine(@"           TBLNSDLCLIENT.cldclientcode,                                     ");
                    lcQry.AppendLine(@"           TBLNSDLCLIENT.cfamilycode                                        ");
                    // Fixed regardless of vEXCLUDENILBALANCE: any NSDL client with at least one
                    // nonzero total is kept.
                    lcQry.AppendLine(@"  having(nvl(opdr1.totamt, 0) <> 0 or nvl(opcr1.totamt, 0) <> 0 or nvl(dr1.totamt, 0) <> 0 or nvl(cr1.totamt, 0) <> 0)  ");
                    if (vSORTORDER == 0)
                    {
                        // Same ordering rule as the other shape, applied to the full UNION.
                        lcQry.AppendLine(" Order by ndpid, CACCOUNTNAME, cACCOUNTCODE ");
                    }
                    else
                    {
                        lcQry.AppendLine(" Order by ndpid,  cACCOUNTCODE,CACCOUNTNAME ");
                    }
                }
                // Puts a marker and the full statement into the caller's variable before
                // execution, so the SQL that ran can be logged even on success.
                lcErrorMessage = "OK    " + lcQry.ToString();
                return ExecuteDataTable(lcQry.ToString());
            }
            catch (Exception ex)
            {
                // Replaces the message with the query and the stack trace, not the exception text.
                // Because the parameter is ref, the caller's variable holds this value even though
                // the method then exits by exception.
                lcErrorMessage = "Error : Query : " + lcQry.ToString() + " " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // With lbReturnError, the query text appears a second time after a line break.
                    lcErrorMessage += System.Environment.NewLine + "Query : " + lcQry.ToString();
                }
                // A bare throw rethrows the original exception with its stack intact, so callers
                // receive both the exception and the message.
                throw;
            }

        }

        /// <summary>
        /// Doubles every apostrophe so the value stays inside one quoted literal: A'B becomes A''B,
        /// which Oracle reads back as A'B. A null input returns null, which String.Format writes as
        /// no text.
        /// </summary>
        private static string EscapeTrialBalanceSqlText(string vValue)
        {
            return vValue == null ? null : vValue.Replace("'", "''");
        }
    }
}
