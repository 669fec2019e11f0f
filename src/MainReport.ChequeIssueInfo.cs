/*
 * Builds and runs Oracle SQL for client cheque-book reports: the issue register, a drill-down of
 * instructions recorded against a client's slip range, and the list of clients billed in a period.
 * Each method concatenates values into one statement, passing user-entered text through
 * EscapeSqlLiteral or BuildSqlTextList, and hands it to ExecuteDataTable. When vIsBranchLogin is
 * "Y", rows are limited to branches linked to the login through tblCdslInetuser or
 * TBLCDSLIESUBBRANCH. Error handling differs: the first two methods return null and put the stack
 * trace and query into lcErrorMessage, while the client list rethrows.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;
namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {

        /// <summary>
        /// Returns one row per client cheque issue in the date range, joined to the client master,
        /// with first and second holder names attached. Instruction counts come from fn_instruction
        /// (codes 3, 5, 4 and 10) and fn_stopinstruction (codes 99 and 98) over each issue's cheque
        /// range. Optional filters narrow the rows by client id range, name range, an explicit id
        /// list and branch access. vNSORTORDER picks the sort column.
        /// </summary>
        public DataTable GetRptCheqBookIssueInfo(long vFirmnumber, DateTime vFromDate, DateTime vTodate, string vCFROMCLIENTNAME, string vCTOCLIENTNAME, bool vALPHA, string vCFROMCLIENTID, string vCTOCLIENTID, bool vCODE, string vUDSClients, bool vUDS, int vNSORTORDER, string vIsBranchLogin, string vCFINANCIALYEAR, string vLoginName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string strQuery = string.Empty;
            DataTable lDataTable = null;
            try
            {
                // The issue date and BO id are prefixed with chr(160), so both come back as text
                // starting with that character. NEndChq is the start plus the count minus one; for
                // example, a start of 500 with 10 leaflets gives 509.
                strQuery = "Select TBLCDSLCLIENTCHQ.nBooknumber as NBookNo,chr(160) || to_char(TBLCDSLCLIENTCHQ.dIssuedon,'dd/MM/yyyy') as CIssueDate,chr(160) || TBLCDSLCLMAST.cClientboid as CClientBOID, TBLCDSLCLMAST.cClientname as CClientName, TBLCDSLCLMAST.cBranchcode as CBranch,TBLCDSLCLIENTCHQ.cslipno, TBLCDSLCLIENTCHQ.nStartChequeno as NStartChq, TBLCDSLCLIENTCHQ.nStartChequeno + (TBLCDSLCLIENTCHQ.nTotalcheques-1) as NEndChq,TBLCDSLCLIENTCHQ.nTotalcheques as NLeaflets, ";
                strQuery += string.Format("dpcdsl.pk_reportquery.fn_instruction( {0}, TBLCDSLCLMAST.cClientboid, TBLCDSLCLIENTCHQ.cslipno,TBLCDSLCLIENTCHQ.nstartchequeno, ", vFirmnumber);
                strQuery += string.Format("TBLCDSLCLIENTCHQ.nstartchequeno + TBLCDSLCLIENTCHQ.ntotalcheques - 1, 3) as NOnMkt, "," ");
                strQuery += string.Format("dpcdsl.pk_reportquery.fn_instruction(  {0}, TBLCDSLCLMAST.cClientboid, TBLCDSLCLIENTCHQ.cslipno,TBLCDSLCLIENTCHQ.nstartchequeno,", vFirmnumber);
                strQuery += string.Format("TBLCDSLCLIENTCHQ.nstartchequeno + TBLCDSLCLIENTCHQ.ntotalcheques - 1, 5) as NOffMkt, ", " ");
                strQuery += string.Format("dpcdsl.pk_reportquery.fn_instruction( {0}, TBLCDSLCLMAST.cClientboid,TBLCDSLCLIENTCHQ.cslipno, TBLCDSLCLIENTCHQ.nstartchequeno, ", vFirmnumber);
                strQuery += string.Format("TBLCDSLCLIENTCHQ.nstartchequeno + TBLCDSLCLIENTCHQ.ntotalcheques - 1, 4) as NInterDp, ", " ");
                strQuery += string.Format("dpcdsl.pk_reportquery.fn_instruction( {0}, TBLCDSLCLMAST.cClientboid, TBLCDSLCLIENTCHQ.cslipno,TBLCDSLCLIENTCHQ.nstartchequeno, ", vFirmnumber);
                strQuery += string.Format("TBLCDSLCLIENTCHQ.nstartchequeno + TBLCDSLCLIENTCHQ.ntotalcheques - 1, 10) as NEarly, ", " ");
                strQuery += string.Format("dpcdsl.pk_reportquery.fn_stopinstruction( {0}, TBLCDSLCLMAST.cClientboid, TBLCDSLCLIENTCHQ.cslipno,TBLCDSLCLIENTCHQ.nstartchequeno, ", vFirmnumber);
                strQuery += string.Format("TBLCDSLCLIENTCHQ.nstartchequeno + TBLCDSLCLIENTCHQ.ntotalcheques - 1, 99) as NStop, ", " ");
                strQuery += string.Format("dpcdsl.pk_reportquery.fn_stopinstruction( {0}, TBLCDSLCLMAST.cClientboid, TBLCDSLCLIENTCHQ.cslipno,TBLCDSLCLIENTCHQ.nstartchequeno, ", vFirmnumber);
                strQuery += string.Format("TBLCDSLCLIENTCHQ.nstartchequeno + TBLCDSLCLIENTCHQ.ntotalcheques - 1, 98) as NDistroy,  ", " ");
                strQuery += string.Format("TBLCDSLCLIENTCHQ.coperator as cmaker,TBLCDSLCLIENTCHQ.cchecker,TBLCDSLCLIENTCHQ.NTRANSACTIONID, ", " ");
                // Each name part is trimmed and joined with single spaces, then the whole is
                // trimmed. Example: a null suffix, 'Mr', 'A', a null middle name and 'B' give 'Mr
                // A  B', because the inner double space stays. If every part is null, the trimmed
                // result is empty, which Oracle returns as NULL.
                strQuery += string.Format("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName, ", " ");
                strQuery += string.Format("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName ", " ");
                strQuery += string.Format("From TBLCDSLCLMAST TBLCDSLCLMAST, TBLCDSLCLIENTCHQ TBLCDSLCLIENTCHQ,TBLCDSLCUSTSTHOLDER Where TBLCDSLCLIENTCHQ.cclientboid = TBLCDSLCLMAST.cClientboid And TBLCDSLCLIENTCHQ.nFirmnumber = TBLCDSLCLMAST.nFirmnumber And TBLCDSLCLIENTCHQ.nFirmnumber = {0} and TBLCDSLCLIENTCHQ.dIssuedon >= to_date('{1}','dd/mm/yyyy') ", vFirmnumber, vFromDate.ToString("dd/MM/yyyy"));
                strQuery += string.Format("And TBLCDSLCLIENTCHQ.dIssuedon <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // (+) is Oracle outer-join syntax. Clients with no holder row still appear, and
                // their holder name columns are then null.
                strQuery += string.Format(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cClientboid(+)  ", " ");
                strQuery += string.Format(" And TBLCDSLCLMAST.nFirmnumber = TBLCDSLCUSTSTHOLDER.nFirmnumber(+)  ", " ");
                // & evaluates both operands, which gives the same result as && here. The filter
                // applies only when both bounds are non-blank and vCODE is set, as an inclusive
                // string range on the BO id.
                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTID) & !string.IsNullOrWhiteSpace(vCTOCLIENTID)) & vCODE)
                {
                    strQuery = strQuery + string.Format(" And (TBLCDSLCLMAST.cClientboid >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTID));
                    strQuery = strQuery + string.Format(" And TBLCDSLCLMAST.cClientboid <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTID));
                }
                // This is an inclusive string range on the client name, gated by vALPHA, so a name
                // longer than the upper bound but starting with it sorts after that bound and is
                // excluded.
                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vCTOCLIENTNAME)) & vALPHA)
                {
                    strQuery = strQuery + string.Format(" And (TBLCDSLCLMAST.cClientname >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTNAME));
                    strQuery = strQuery + string.Format(" And TBLCDSLCLMAST.cClientname <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTNAME));
                }

                // The id list is added only when vUDS is set. The text from BuildSqlTextList
                // follows IN directly, so it must supply its own parentheses.
                if (!string.IsNullOrWhiteSpace(vUDSClients) & vUDS)
                {
                    strQuery = strQuery + string.Format(" And  TBLCDSLCLMAST.cClientboid  in {0} ", BuildSqlTextList(vUDSClients));
                }
                // Only the exact string "Y" enables the branch filter. The subquery unions the
                // login's branches for the given financial year with its sub-branches marked
                // Callowdplogin 'Y'.
                if (vIsBranchLogin == "Y")
                {

                    strQuery = strQuery + string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vCFINANCIALYEAR), vFirmnumber, EscapeSqlLiteral(vLoginName));
                    strQuery = strQuery + string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlLiteral(vLoginName));

                }

                // A value of 1 sorts by client name; every other value, including 0 and negatives,
                // sorts by BO id.
                if (vNSORTORDER == 1)
                {
                    strQuery = strQuery + string.Format(" order by TBLCDSLCLMAST.cClientname  ", "");
                }
                else
                {
                    strQuery = strQuery + string.Format(" order by TBLCDSLCLMAST.cClientboid  ", "");
                }
                lcErrorMessage = "OK";
                // With lbReturnError set, the query is appended straight after "OK" with no
                // separator, so callers should test only the prefix.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + strQuery.ToString();
                }
                lDataTable = ExecuteDataTable(strQuery.ToString());
            }
            catch (Exception Ex)
            {
                // Failure is reported only through the message and a null return; no exception
                // leaves this method, so callers must check for null.
                lcErrorMessage = Ex.StackTrace.ToString() + " " + strQuery.ToString();
                return null;
            }
            finally
            {
                strQuery = null;
            }
            return lDataTable;
        }
        /// <summary>
        /// Lists one client's instructions whose serial number lies between the two slip numbers,
        /// picking sources by vOption. The options are "OnMarket" (file type 3), "OffMarket",
        /// "Interdepository", "EarlyPayin" (file type 10) and "All" for all four. These range-based
        /// selects take only rows with cPoainstruction 'N'. "AllClosure" instead takes every row
        /// with a negative serial number from the same four sources, ignoring both the slip range
        /// and cPoainstruction.
        /// </summary>
        public DataTable GetChqIssueZoomData(long vFirmnumber, string vClientid, long vFromslipno, long vToslipno, string vOption, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string vQuery = string.Empty;
            DataTable lDataTable = null;
            // The empty table is replaced by the query result on success; a failure returns null
            // instead.
            lDataTable = new DataTable();
            try
            {
                // Options are compared case-sensitively with ==. A value matching none of them
                // leaves only the ORDER BY text in vQuery.
                if (vOption == "OnMarket" || vOption == "All")
                {
                    // Negative serial numbers show as 'Closure', and other values are converted
                    // with to_char. The column is therefore character and sorts as text, so '10'
                    // comes before '9'.
                    vQuery = string.Format("Select TBLCDSLONMARKET.cslipno,decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("  TBLCDSLONMARKET.dDateofissue,TBLCDSLONMARKET.dExecutiondate,TBLCDSLONMARKET.cIsincode, ", "");
                    vQuery += string.Format("   dpcdsl.fn_getname({0}, TBLCDSLONMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("  TBLCDSLONMARKET.nQuantity,'On Market' as Instructiontype ", "");
                    vQuery += string.Format(" From TBLCDSLONMARKET TBLCDSLONMARKET ", "");
                    vQuery += string.Format(" Where TBLCDSLONMARKET.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format(" and TBLCDSLONMARKET.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    vQuery += string.Format("  And TBLCDSLONMARKET.nFiletype = 3 ", "");
                    vQuery += string.Format("  And TBLCDSLONMARKET.nSerialno >= {0} and TBLCDSLONMARKET.nSerialno <= {1} ", vFromslipno, vToslipno);
                    vQuery += string.Format("  And TBLCDSLONMARKET.cPoainstruction = 'N' ", "");
                }
                if (vOption == "OffMarket" || vOption == "All")
                {
                    // UNION is inserted only under "All", where an earlier block has already been
                    // written; a single option builds just one block. UNION also removes exactly
                    // duplicated rows.
                    if (vOption == "All")
                    {
                        vQuery += string.Format(" Union ", "");
                    }
                    vQuery += string.Format(" Select TBLCDSLOFFMARKET.cslipno,decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1,'Closure', to_char(TBLCDSLOFFMARKET.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("       TBLCDSLOFFMARKET.dDateofissue,TBLCDSLOFFMARKET.dExecutiondate,TBLCDSLOFFMARKET.cIsincode, ", "");
                    vQuery += string.Format("       dpcdsl.fn_getname({0}, TBLCDSLOFFMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("       TBLCDSLOFFMARKET.nQuantity,'Off Market' as Instructiontype ", "");
                    vQuery += string.Format("  From TBLCDSLOFFMARKET TBLCDSLOFFMARKET ", "");
                    vQuery += string.Format(" Where TBLCDSLOFFMARKET.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format(" and TBLCDSLOFFMARKET.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    vQuery += string.Format("   And TBLCDSLOFFMARKET.nSerialno >= {0} and TBLCDSLOFFMARKET.nSerialno <= {1} ", vFromslipno, vToslipno);
                    vQuery += string.Format("   And TBLCDSLOFFMARKET.cPoainstruction = 'N' ", "");
                }
                if (vOption == "Interdepository" || vOption == "All")
                {
                    if (vOption == "All")
                    {
                        vQuery += string.Format(" Union ", "");
                    }
                    vQuery += string.Format("Select TBLCDSLINTERDEPOSITORY.cslipno,decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO),-1,'Closure', to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("       TBLCDSLINTERDEPOSITORY.dDateofissue,TBLCDSLINTERDEPOSITORY.dExecutiondate, ", "");
                    vQuery += string.Format("       TBLCDSLINTERDEPOSITORY.cIsincode,dpcdsl.fn_getname({0}, TBLCDSLINTERDEPOSITORY.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("       TBLCDSLINTERDEPOSITORY.nQuantity,'InterDepository' as Instructiontype ", "");
                    vQuery += string.Format("  From TBLCDSLINTERDEPOSITORY TBLCDSLINTERDEPOSITORY ", "");
                    vQuery += string.Format(" Where TBLCDSLINTERDEPOSITORY.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format("   and TBLCDSLINTERDEPOSITORY.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    vQuery += string.Format("   And TBLCDSLINTERDEPOSITORY.nSerialno >= {0} and TBLCDSLINTERDEPOSITORY.nSerialno <= {1} ", vFromslipno, vToslipno);
                    vQuery += string.Format("   And TBLCDSLINTERDEPOSITORY.cPoainstruction = 'N' ", "");

                }
                if (vOption == "EarlyPayin" || vOption == "All")
                {
                    if (vOption == "All")
                    {
                        vQuery += string.Format(" Union ", "");
                    }
                    vQuery += string.Format("Select TBLCDSLONMARKET.cslipno,decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("       TBLCDSLONMARKET.dDateofissue,TBLCDSLONMARKET.dExecutiondate, ", "");
                    vQuery += string.Format("       TBLCDSLONMARKET.cIsincode, dpcdsl.fn_getname({0}, TBLCDSLONMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("       TBLCDSLONMARKET.nQuantity,'Early Payin' as Instructiontype ", "");
                    vQuery += string.Format("  From TBLCDSLONMARKET TBLCDSLONMARKET ", "");
                    vQuery += string.Format(" Where TBLCDSLONMARKET.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format("   and TBLCDSLONMARKET.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    // Early pay-in reads the on-market table but with file type 10 instead of 3,
                    // and is labelled 'Early Payin' so that its rows differ from on-market ones.
                    vQuery += string.Format("   And TBLCDSLONMARKET.nFiletype = 10 ", "");
                    vQuery += string.Format("   And TBLCDSLONMARKET.nSerialno >={0} and TBLCDSLONMARKET.nSerialno <= {1} ", vFromslipno, vToslipno);
                    vQuery += string.Format("   And TBLCDSLONMARKET.cPoainstruction = 'N'", "");

                }
                // This assigns rather than appends, starting a fresh statement. None of the
                // earlier blocks match "AllClosure", so nothing is lost.
                if (vOption == "AllClosure")
                {
                    vQuery = string.Format("Select TBLCDSLONMARKET.cslipno,decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("  TBLCDSLONMARKET.dDateofissue,TBLCDSLONMARKET.dExecutiondate,TBLCDSLONMARKET.cIsincode, ", "");
                    vQuery += string.Format("   dpcdsl.fn_getname({0}, TBLCDSLONMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("  TBLCDSLONMARKET.nQuantity,'On Market' as Instructiontype ", "");
                    vQuery += string.Format(" From TBLCDSLONMARKET TBLCDSLONMARKET ", "");
                    vQuery += string.Format(" Where TBLCDSLONMARKET.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format("   and TBLCDSLONMARKET.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    vQuery += string.Format("  And TBLCDSLONMARKET.nFiletype = 3 ", "");
                    // Only negative serial numbers are selected here, which are exactly the rows
                    // the decode labels 'Closure'.
                    vQuery += string.Format("  And TBLCDSLONMARKET.nSerialno<0 ", "");

                    vQuery += string.Format(" Union ", "");

                    vQuery += string.Format(" Select TBLCDSLOFFMARKET.cslipno,decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1,'Closure', to_char(TBLCDSLOFFMARKET.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("       TBLCDSLOFFMARKET.dDateofissue,TBLCDSLOFFMARKET.dExecutiondate,TBLCDSLOFFMARKET.cIsincode, ", "");
                    vQuery += string.Format("       dpcdsl.fn_getname({0}, TBLCDSLOFFMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("       TBLCDSLOFFMARKET.nQuantity,'Off Market' as Instructiontype ", "");
                    vQuery += string.Format("  From TBLCDSLOFFMARKET TBLCDSLOFFMARKET ", "");
                    vQuery += string.Format(" Where TBLCDSLOFFMARKET.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format(" and TBLCDSLOFFMARKET.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    vQuery += string.Format(" And TBLCDSLOFFMARKET.nSerialno<0 ", "");

                    vQuery += string.Format(" Union ", "");


                    vQuery += string.Format("Select TBLCDSLINTERDEPOSITORY.cslipno,decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO),-1,'Closure', to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("       TBLCDSLINTERDEPOSITORY.dDateofissue,TBLCDSLINTERDEPOSITORY.dExecutiondate, ", "");
                    vQuery += string.Format("       TBLCDSLINTERDEPOSITORY.cIsincode,dpcdsl.fn_getname({0}, TBLCDSLINTERDEPOSITORY.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("       TBLCDSLINTERDEPOSITORY.nQuantity,'InterDepository' as Instructiontype ", "");
                    vQuery += string.Format("  From TBLCDSLINTERDEPOSITORY TBLCDSLINTERDEPOSITORY ", "");
                    vQuery += string.Format(" Where TBLCDSLINTERDEPOSITORY.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format("  and TBLCDSLINTERDEPOSITORY.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    vQuery += string.Format("  And TBLCDSLINTERDEPOSITORY.nSerialno<0 ", "");

                    vQuery += string.Format(" Union ", "");

                    vQuery += string.Format("Select TBLCDSLONMARKET.cslipno,decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as nSerialno, ", "");
                    vQuery += string.Format("       TBLCDSLONMARKET.dDateofissue,TBLCDSLONMARKET.dExecutiondate, ", "");
                    vQuery += string.Format("       TBLCDSLONMARKET.cIsincode, dpcdsl.fn_getname({0}, TBLCDSLONMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    vQuery += string.Format("       TBLCDSLONMARKET.nQuantity,'Early Payin' as Instructiontype ", "");
                    vQuery += string.Format("  From TBLCDSLONMARKET TBLCDSLONMARKET ", "");
                    vQuery += string.Format(" Where TBLCDSLONMARKET.nFirmnumber = {0} ", vFirmnumber);
                    vQuery += string.Format("   and TBLCDSLONMARKET.cclientboid= '{0}' ", EscapeSqlLiteral(vClientid));
                    vQuery += string.Format("   And TBLCDSLONMARKET.nFiletype = 10 ", "");
                    vQuery += string.Format("   And TBLCDSLONMARKET.nSerialno<0 ", "");
                }
                // Positional ORDER BY: slip number, serial text, ISIN name, then instruction type.
                // Under UNION these positions refer to the combined result's columns.
                vQuery += string.Format(" order by 1,2, 6,8 ", "");
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + vQuery.ToString();
                }

                
                lDataTable = ExecuteDataTable(vQuery.ToString());
            }
            catch (Exception Ex)
            {
                // As in the issue register, failure yields a null table, with the stack trace and
                // the query text in the message.
                lcErrorMessage = Ex.StackTrace.ToString() + " " + vQuery.ToString();
                return null;
            }
            finally
            {
                vQuery = null;
            }
            return lDataTable;
        }
        /// <summary>
        /// Returns the distinct clients that have a bill summary row with an amount above zero and
        /// both transaction dates inside the period. Each row carries the branch, family and group
        /// codes and the DP status description. A non-blank vClientBOID limits the result to that
        /// one client. Unlike the two methods above, failures are rethrown.
        /// </summary>
        public DataTable GetClientListForClientWiseNillSummary(long vFirmnumber, string vClientBOID, DateTime vFromdate, DateTime vTodate, string vIsBranchLogin, string vCFINANCIALYEAR, string vLoginName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string vQuery = string.Empty;
            DataTable lDataTable = null;
            try
            {
                vQuery = "  select distinct TBLCDSLBILLSUMMARY.nfirmnumber,TBLCDSLBILLSUMMARY.cclientboid, TBLCDSLCLMAST.cclientname, ";
                // initcap capitalises the first letter of each word and lowercases the rest, so
                // 'ACTIVE ACCOUNT' becomes 'Active Account'.
                vQuery = vQuery + " TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription   ";
                vQuery = vQuery + " from TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCLMAST TBLCDSLCLMAST,TBLCDSLDPSTATUS ";
                vQuery = vQuery + " where TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ";
                if (!string.IsNullOrWhiteSpace(vClientBOID))
                {
                    vQuery = vQuery + string.Format(" and TBLCDSLCLMAST.cclientboid='{0}'", EscapeSqlLiteral(vClientBOID));
                }
                if (vIsBranchLogin == "Y")
                {
                    // The branch condition is placed before the join predicates. All terms are
                    // combined with AND, so their position does not change the result.
                    vQuery = vQuery + string.Format("  and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vCFINANCIALYEAR), vFirmnumber, EscapeSqlLiteral(vLoginName));
                    vQuery = vQuery + string.Format("  union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vLoginName));

                }


                vQuery = vQuery + " and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid ";
                // This is an inner join on the status code, so a client whose status has no
                // TBLCDSLDPSTATUS row is left out.
                vQuery = vQuery + " and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ";
                // Only bills with a positive amount count; a client whose bills are all zero or
                // negative is not listed.
                vQuery = vQuery + " and TBLCDSLBILLSUMMARY.nbillamount > 0 ";
                // A bill must lie wholly inside the period: it starts on or after the from date
                // and ends on or before the to date. A bill spanning either boundary is left out.
                vQuery = vQuery + string.Format("  and TBLCDSLBILLSUMMARY.dstarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                vQuery = vQuery + string.Format("  and TBLCDSLBILLSUMMARY.dendtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                vQuery = vQuery + string.Format(" and TBLCDSLBILLSUMMARY.nfirmnumber = {0} ", vFirmnumber);


                if (vIsBranchLogin == "Y")
                {

                    vQuery = vQuery + string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", EscapeSqlLiteral(vCFINANCIALYEAR), vFirmnumber, EscapeSqlLiteral(vLoginName));
                    vQuery = vQuery + string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlLiteral(vLoginName));

                }


                // Set before execution so that a successful call reports OK; the catch block
                // replaces it on failure.
                lcErrorMessage = "OK";
                lDataTable = ExecuteDataTable(vQuery.ToString());
            }
            catch (Exception Ex)
            {
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + vQuery.ToString();
                }
                // A bare throw keeps the original stack trace. Callers of this method must handle
                // the exception rather than test for a null table.
                throw;
            }
            finally
            {
                vQuery = null;
            }
            return lDataTable;
        }
    }
}
