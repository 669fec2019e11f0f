/*
 * Builds and runs one Oracle query that lists, for one firm and financial year, depository client
 * accounts with their contact, category, status and back-office flag columns, followed by other
 * ledger accounts padded with blank columns so both halves line up. GetClientFinancialStSingle
 * assembles the SQL text in a StringBuilder. Every caller string goes through EscapeSql before it
 * is placed inside a quoted literal. The finished text goes to the inherited ExecuteDataTable. An
 * error message is handed back through a ref parameter, while any exception still reaches the
 * caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;

namespace TelraVio
{
    /// <summary>
    /// Gets ExecuteDataTable from ValidateConnection, which runs the text that this class builds.
    /// </summary>
    public partial class MainReport : ValidateConnection
    {

        /// <summary>
        /// Returns the rows of both query halves sorted by name, then by code. vBoid and
        /// vIsBranchLogin narrow only the client half, and vBoidlike narrows only the ledger half.
        /// vFirmnumber and vFinancialyear apply to both halves. lcErrorMessage ends as "OK" on
        /// success. On failure it holds the stack trace, plus the query text when lbReturnError is
        /// true.
        /// </summary>
        public DataTable GetClientFinancialStSingle(int vFirmnumber, string vFinancialyear, string vBoid, string vBoidlike
           , string vOnlyBo, string vIsBranchLogin, string vLogInName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A "*" in vOnlyBo overrides whatever client code the caller passed, so the substring
            // filter below is skipped and every client is listed.
            if (vOnlyBo == "*") { vBoid = ""; }
            try
            {
                // First half. DISTINCT removes duplicates only within this half, and the UNION ALL
                // below keeps every row of both halves. The column names set here name the
                // combined result, and the final ORDER BY relies on them.
                sb.AppendFormat(" select distinct TBLCDSLGENERALACCT.nFirmnumber,");
                sb.AppendFormat(" TBLCDSLGENERALACCT.caccountcode as cClientBoId,  ");
                sb.AppendFormat(" TBLCDSLGENERALACCT.caccountname as cClientName,  ");

                sb.AppendFormat(" TBLCDSLCLMAST.cBranchCode,  ");
                sb.AppendFormat(" TBLCDSLCLMAST.cFamilyCode,  ");
                sb.AppendFormat(" TBLCDSLCLMAST.cgroupcode,  ");
                // The POA and holding columns are constant blanks, kept so that both halves have
                // the same column list.
                sb.AppendFormat(" ' ' as  cClientPOA , ");
                sb.AppendFormat(" ' ' as cNoHolding, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientAddress1,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientAddress2, ");

                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientAddress3, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientCity,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientState,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientCountry,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientPincode,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cClientFaxno,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cITPanNumber, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cEmailAddress,  ");

                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientAddress1,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientAddress2, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientAddress3,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientcity, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientstate,  ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientCountry, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientPincode,  ");
                sb.AppendFormat(" ' ' as cPTelindicator, ");
                sb.AppendFormat(" ' ' as cpclienttelephoneno, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cPClientFaxno, ");
                sb.AppendFormat(" ' ' as cPEmailAddress, ");

                sb.AppendFormat(" TBLCDSLCLDETAILS.cCustomerCategorycode, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.nCustomerStatuscode, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, ");
                sb.AppendFormat(" TBLCDSLCLDETAILS.cCustomereducationcode, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cEasiFacility, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cEasiestFacility, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmittransactionstatement, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmitBill, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmitTranstmtWhileBillPrn, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cFreezaccount, ");
                sb.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cDigitalStatus, ");

                sb.AppendFormat(" TBLCDSLGENERALACCT.cdpaccount,tblcdslclmast.CLDCLIENTCODE   ");

                sb.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLGENERALACCT, tblcdslbrmast, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCLDETAILS,   TBLCDSLCUSTSTHOLDER, ");
                // The inline view collapses tblcdslcustsubstatus to one row per sub-status code by
                // taking the max status. The outer join on sub-status code can therefore match at
                // most one row and cannot multiply client rows.
                sb.AppendFormat("  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, tblfintable  ");
                sb.AppendFormat(" where   ");
                // Joining tblfintable by code and firm number drops any account that has no entry
                // for the chosen year.
                sb.AppendFormat(" tblfintable.cfinancialyear = '{0}' ", EscapeSql(vFinancialyear));
                sb.AppendFormat(" and tblfintable.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                sb.AppendFormat(" and tblfintable.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber ");
                sb.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber   ");
                sb.AppendFormat(" and TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid  ");

                // Only accounts flagged 'Y' whose trimmed code is exactly 16 characters enter this
                // half. A 'Y' account with a 12-character code matches neither half, because the
                // second half takes only 'N', 'R' and 'D'.
                sb.AppendFormat(" and ((TBLCDSLGENERALACCT.cdpaccount = 'Y' and length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 )  )");

                // This is an inner join, so a client whose branch code has no branch master row
                // for the firm is dropped here. The second half outer-joins instead.
                sb.AppendFormat(" and TBLCDSLGENERALACCT.cbranchcode = tblcdslbrmast.cbranchcode    ");
                sb.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber = tblcdslbrmast.nfirmnumber    ");

                // The (+) marks an Oracle outer join, so clients with no holder row still appear.
                // The back-office and detail joins below are inner joins, so a client missing
                // either row is dropped.
                sb.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                sb.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");

                sb.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber   ");
                sb.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid   ");

                sb.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   ");
                sb.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   ");

                sb.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                sb.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");



                // Branch users see only clients whose branch is in one of two sets: the branches
                // assigned to their login for the year, or the sub-branches marked for DP login.
                // Any value other than "Y" skips this restriction. The subquery's parenthesis
                // closes at the end of the next line.
                if (vIsBranchLogin == "Y")
                {
                    sb.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(vFinancialyear), vFirmnumber, EscapeSql(vLogInName));
                    sb.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSql(vLogInName));
                }

                if (!string.IsNullOrWhiteSpace(vBoid))
                {
                    // This is a substring match: a vBoid of "5678" matches any code that contains
                    // 5678 anywhere.
                    sb.AppendFormat(" and TBLCDSLCLMAST.cclientboid like '%{0}%' ", EscapeSql(vBoid));
                }

                sb.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                // The formatted text is parsed again as a format string by AppendFormat. This
                // works because it holds no braces, since the firm number is an int.
                sb.AppendFormat(string.Format("and TBLCDSLGENERALACCT.nfirmnumber = {0} ", vFirmnumber));
                // Second half: ledger accounts not flagged 'Y'. Client-only columns are filled
                // with blanks or zeros of matching type, so the union stays valid.
                sb.AppendFormat(" union all select distinct TBLCDSLGENERALACCT.nFirmnumber,");
                sb.AppendFormat(" TBLCDSLGENERALACCT.caccountcode as cClientBoId,  ");
                sb.AppendFormat(" TBLCDSLGENERALACCT.caccountname as cClientName,  ");
                sb.AppendFormat(" TBLCDSLGENERALACCT.cBranchCode,  ");
                sb.AppendFormat(" ' '  as cFamilyCode,  ");
                sb.AppendFormat(" ' '  as cgroupcode,  ");
                sb.AppendFormat(" ' ' as  cClientPOA , ");
                sb.AppendFormat(" ' ' as cNoHolding, ");
                sb.AppendFormat(" ' ' as cClientAddress1,  ");
                sb.AppendFormat(" ' ' as cClientAddress2, ");
                sb.AppendFormat(" ' ' as cClientAddress3, ");
                sb.AppendFormat(" ' ' as cClientCity,  ");
                sb.AppendFormat(" ' ' as cClientState,  ");
                sb.AppendFormat(" ' ' as cClientCountry,  ");
                sb.AppendFormat(" ' ' as cClientPincode,  ");
                sb.AppendFormat(" ' ' as cclienttelephoneno,  ");
                sb.AppendFormat(" ' ' as cClientFaxno,  ");
                sb.AppendFormat(" ' ' as cITPanNumber, ");
                sb.AppendFormat(" ' ' as cEmailAddress,  ");
                sb.AppendFormat(" ' ' as cPClientAddress1,  ");
                sb.AppendFormat(" ' ' as cPClientAddress2, ");
                sb.AppendFormat(" ' ' as cPClientAddress3,  ");
                sb.AppendFormat(" ' ' as cPClientcity, ");
                sb.AppendFormat(" ' ' as cPClientstate,  ");
                sb.AppendFormat(" ' ' as cPClientCountry, ");
                sb.AppendFormat(" ' ' as cPClientPincode,  ");
                sb.AppendFormat(" ' ' as cPTelindicator, ");
                sb.AppendFormat(" ' ' as cpclienttelephoneno, ");
                sb.AppendFormat(" ' ' as cPClientFaxno, ");
                sb.AppendFormat(" ' ' as cPEmailAddress, ");
                // The alias differs from the first half's cCustomerCategorycode, but the union
                // takes its column names from the first half, so the result column keeps that
                // name.
                sb.AppendFormat(" '0' as  CustomerCategorycode, ");
                sb.AppendFormat(" 0 as nCustomerStatuscode, ");
                sb.AppendFormat(" '0' as CCUSTOMERSUBSTATUSCODE, ");
                sb.AppendFormat(" ' ' as cCustomereducationcode, ");
                sb.AppendFormat(" ' ' as cEasiFacility, ");
                sb.AppendFormat(" ' ' as cEasiestFacility, ");
                sb.AppendFormat(" ' ' as cOmittransactionstatement, ");
                sb.AppendFormat(" ' ' as cOmitBoHoldingStatement, ");
                sb.AppendFormat(" ' ' as cOmitBill, ");
                sb.AppendFormat(" ' ' as cOmitTranstmtWhileBillPrn, ");
                sb.AppendFormat(" ' ' as cFreezaccount, ");
                sb.AppendFormat(" ' ' as cDigitalStatus, ");

                sb.AppendFormat(" TBLCDSLGENERALACCT.cdpaccount ,' ' as CLDCLIENTCODE  ");
                sb.AppendFormat("from  TBLCDSLGENERALACCT, tblcdslbrmast,tblfintable ");
                sb.AppendFormat("where   ");
                sb.AppendFormat("  ( TBLCDSLGENERALACCT.cdpaccount in ('N', 'R','D'))");
                // The outer join keeps ledger accounts whose branch has no branch master row.
                sb.AppendFormat(" and TBLCDSLGENERALACCT.cbranchcode = tblcdslbrmast.cbranchcode  (+) ");
                sb.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber = tblcdslbrmast.nfirmnumber  (+) ");
                sb.AppendFormat(" and tblfintable.cfinancialyear = '{0}' ", EscapeSql(vFinancialyear));
                sb.AppendFormat(" and tblfintable.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                sb.AppendFormat(" and tblfintable.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber ");

                sb.AppendFormat(string.Format("and TBLCDSLGENERALACCT.nfirmnumber = {0} ", vFirmnumber));
                // Only vBoidlike narrows this half; vBoid has no effect on it.
                if (!string.IsNullOrWhiteSpace(vBoidlike))
                {
                    sb.AppendFormat(" and TBLCDSLGENERALACCT.caccountcode like '%{0}%' ", EscapeSql(vBoidlike));
                }
                // Placed after the last half, this ORDER BY sorts the whole combined result by the
                // first half's aliases.
                sb.AppendFormat(" Order By cClientName,cClientBoId");

                // This is set before the query runs, so a failing query has it overwritten in the
                // catch block.
                lcErrorMessage = "OK";
                return this.ExecuteDataTable(sb.ToString());
            }
            catch (Exception ex)
            {
                // The report carries the stack trace rather than the exception message. The query
                // text is appended only when lbReturnError asks for it.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + sb.ToString();
                }

                // The rethrow keeps the original stack. A caller that catches the exception can
                // still read the ref message set above.
                throw;
            }


        }

    }
}
