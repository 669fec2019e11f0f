/*
 * Builds Oracle SQL text for register reports and runs it through ExecuteDataTable: clients
 * holding a POA, clients with UCC entries, clients with pledges, and an account-opening listing.
 * Each public method adds optional filters for a client-name range, a client-ID range, an explicit
 * client list and branch-login scoping, then picks a sort order and runs the query. They share one
 * result contract: lcErrorMessage is set to "OK" (plus the SQL when lbReturnError is true) on
 * success, or to the stack trace plus the SQL on any exception, in which case the method returns
 * null. QuoteInList turns a caller-supplied parenthesized list into an IN list where every item is
 * a quoted, escaped literal.
 */
using System;
using System.Data;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region Pledge
        /// <summary>
        /// Returns clients whose POA holder rows have status 'N' and an effective-from date within
        /// vFromdate..vTodate, inclusive at both ends. Each row carries the second and third holder
        /// names, POA assignment address, branch, family and DP status description. vALPHA, vCODE
        /// and vNONE each enable one client filter, and vNSORTORDER picks the ordering.
        /// </summary>
        public DataTable ReportPOARegData(Int64 vFirmnumber, DateTime vFromdate, DateTime vTodate, string vCFROMCLIENTNAME, string vCTOCLIENTNAME, bool vALPHA, string vCFROMCLIENTID,
             string vCTOCLIENTID, bool vCODE, string vUDSClients, bool vNONE, int vNSORTORDER, string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQueryStatement = new StringBuilder();
            StringBuilder lsSqlFormat = new StringBuilder();
            // Collects the optional filters. Each fragment begins with And, so the whole string
            // can follow the fixed where conditions unchanged.
            string lcWhere = string.Empty;

            try
            {
                lsSqlFormat = new StringBuilder();


                // The non-short-circuit & evaluates every operand, but the name range is applied
                // only when both bounds are non-blank and vALPHA is true. Both bounds are trimmed
                // and inclusive, and the database compares them as strings.
                if (!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vCTOCLIENTNAME) & vALPHA)
                {
                    lcWhere += string.Format(" And ( (TBLCDSLCLMAST.cclientname) >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTNAME.Trim()));
                    lcWhere += string.Format(" And  (TBLCDSLCLMAST.cclientname) <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTNAME.Trim()));
                }
                // Unlike the name bounds, the client-ID bounds are not trimmed before escaping, so
                // surrounding spaces reach the comparison.
                if (!string.IsNullOrWhiteSpace(vCFROMCLIENTID) & !string.IsNullOrWhiteSpace(vCTOCLIENTID) & vCODE)
                {
                    lcWhere += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTID));
                    lcWhere += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTID));
                }
                // vUDSClients must be a parenthesized list such as "(a,b)". QuoteInList throws
                // ArgumentException otherwise, and the catch below turns that into a null result.
                if (!string.IsNullOrWhiteSpace(vUDSClients) & vNONE)
                {
                    lcWhere += string.Format(" And TBLCDSLCLMAST.cclientboid  in {0} ", QuoteInList(vUDSClients));
                }

                if (vFirmnumber > 0)
                {
                    lcWhere += string.Format(" And TBLCDSLCLMAST.nfirmnumber  = {0} ", vFirmnumber);
                }

                if (vIsBranch == "Y")
                {
                    // These two fragments open and close one parenthesized subquery, so they must
                    // stay together. It limits clients to branches listed for this operator, firm
                    // and financial year, plus sub-branches marked Callowdplogin='Y'.
                    lcWhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));
                    lcWhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlLiteral(vUsername));
                }

                // AppendFormat parses its text as a format string even with no arguments, so a
                // literal { or } added to any of these SQL fragments would throw FormatException.
                lsSqlFormat.AppendFormat(" select TBLCDSLCLMAST.cclientboid, initcap(TBLCDSLCLMAST.cclientname) as cfirstholder, ");
                // The second-holder name is filled only when the POA holder code is '2' or 'SRH',
                // and the third-holder name only for '3' or 'TRH'. nvl swaps missing name parts
                // for a space, so the concatenation never yields null.
                lsSqlFormat.AppendFormat("  case when tbltemp.cholder in ('2','SRH') then initcap(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,' ') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,' ') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cshlastname,' ')) else ' ' end as csecondholder, ");
                lsSqlFormat.AppendFormat("  case when tbltemp.cholder in ('3','TRH') then initcap(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,' ') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,' ') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cthlastname,' ')) else ' ' end  as cthirdholder, ");
                lsSqlFormat.AppendFormat("  tbltemp.dsetupdate as dpoasetupdate,tbltemp.deffectivefromdate,tbltemp.deffectiveenddate, tbltemp.cpoaid as cpoaid, ");
                lsSqlFormat.AppendFormat("  TBLCDSLDPSTATUS.cdpstatusdescription, chr(160) || tbltemp.cmasterpoaid as cmasterpoaid, initcap(TBLCDSLPOAASSIGNMENT.caccountname) as caccountname, ");
                lsSqlFormat.AppendFormat("  tbltemp.cpoatooperateaccount, tbltemp.cgpabpaflag, TBLCDSLCLMAST.cbranchcode,TBLCDSLBRMAST.cbranchname,TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cfamilyname, initcap(nvl(TBLCDSLPOAASSIGNMENT.caddress1,' ')) as cpoaaddress1, ");
                lsSqlFormat.AppendFormat("  initcap(nvl(TBLCDSLPOAASSIGNMENT.caddress2,' ')) as cpoaaddress2, initcap(nvl(TBLCDSLPOAASSIGNMENT.caddress3,' ')) as cpoaaddress3, ");
                lsSqlFormat.AppendFormat("  initcap(nvl(TBLCDSLPOAASSIGNMENT.ccity,' ')) as cpoacity, initcap(nvl(TBLCDSLPOAASSIGNMENT.cstate,' ')) as cpoastate, initcap(nvl(TBLCDSLPOAASSIGNMENT.ccountry,' ')) as cpoacountry, ");
                lsSqlFormat.AppendFormat("  TBLCDSLPOAASSIGNMENT.cpin as cpoapin,  case when nvl(tbltemp.cremarks, ' ') = ' ' then  ' ' else  tbltemp.cremarks end as cremarks, ");
                lsSqlFormat.AppendFormat("  TBLCDSLCLMAST.cmaker, TBLCDSLCLMAST.cchecker,TBLCDSLCLMAST.cldclientcode ");
                lsSqlFormat.AppendFormat("  from TBLCDSLCLMAST TBLCDSLCLMAST, ");
                // tbltemp is the POA holder set in the date window. The status and date filters
                // sit inside the subquery, before any join.
                lsSqlFormat.AppendFormat("  ( select nfirmnumber, cclientboid, cpoaid, cholder, cmasterpoaid, dsetupdate, deffectivefromdate, deffectiveenddate, ");
                lsSqlFormat.AppendFormat("  cpoastatus, cpoatooperateaccount, cgpabpaflag, initcap(nvl(cremarks,' ')) as cremarks ");
                lsSqlFormat.AppendFormat(" from TBLCDSLBOPOAHOLDER where ");
                lsSqlFormat.AppendFormat("  TBLCDSLBOPOAHOLDER.cpoastatus = 'N' ");
                // The date is written as day/month/year to line up with the to_date mask, and the
                // DateTime's time of day is dropped.
                lsSqlFormat.AppendFormat(" and (TBLCDSLBOPOAHOLDER.deffectivefromdate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlFormat.AppendFormat("  and TBLCDSLBOPOAHOLDER.deffectivefromdate <= to_date('{0}', 'dd/mm/yyyy'))) tbltemp, ", vTodate.ToString("dd/MM/yyyy"));
                lsSqlFormat.AppendFormat("  TBLCDSLPOAASSIGNMENT TBLCDSLPOAASSIGNMENT, TBLCDSLCUSTSTHOLDER TBLCDSLCUSTSTHOLDER, TBLCDSLDPSTATUS TBLCDSLDPSTATUS,TBLCDSLFAMILY,TBLCDSLBRMAST");
                lsSqlFormat.AppendFormat("  where TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                // (+) is Oracle's outer-join marker: a client with no joint-holder row is still
                // returned, with blank second and third holder names.
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
                // Family and branch master are inner joins, so a client with no family row for the
                // same firm, family code and branch, or no branch master row, is left out.
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber ");
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode ");
                lsSqlFormat.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBRMAST.nfirmnumber ");
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=TBLCDSLBRMAST.cbranchcode ");
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cclientboid = tbltemp.cclientboid(+) ");
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = tbltemp.nfirmnumber(+) ");
                lsSqlFormat.AppendFormat(" and tbltemp.cmasterpoaid = TBLCDSLPOAASSIGNMENT.cmasterpoaid(+) ");
                lsSqlFormat.AppendFormat(" and tbltemp.nfirmnumber = TBLCDSLPOAASSIGNMENT.nfirmnumber(+) ");
                // This condition on tbltemp carries no (+), so client rows that found no POA
                // holder in the window are filtered out here. Only clients with such a POA remain.
                lsSqlFormat.AppendFormat(" and tbltemp.cpoastatus = 'N' ");
                lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                if (!string.IsNullOrWhiteSpace(lcWhere))
                {
                    lsSqlFormat.AppendFormat("{0}", lcWhere);
                }
                // Sort codes: 0 by name, 1 by client ID, 2 and 3 by setup date and then name or
                // ID. Any other value leaves the result unordered.
                switch (vNSORTORDER)
                {
                    case 0:
                        lsSqlFormat.AppendFormat(" order by cClientname ");
                        break;
                    case 1:
                        lsSqlFormat.AppendFormat(" order by cclientboid ");
                        break;
                    case 2:
                        lsSqlFormat.AppendFormat(" order by to_date(tbltemp.dsetupdate,'dd/mm/yyyy'),cClientname ");
                        break;
                    case 3:
                        lsSqlFormat.AppendFormat(" order by to_date(tbltemp.dsetupdate,'dd/mm/yyyy'),cclientboid ");
                        break;
                }

                // Callers treat a message starting with "OK" as success. With lbReturnError the
                // generated SQL is appended for inspection.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + lsSqlFormat.ToString();
                }
                return ExecuteDataTable(lsSqlFormat.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, including a bad client list, is reported through lcErrorMessage as
                // the stack trace plus the partial SQL, and null is returned, so callers must
                // check for null.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lsSqlFormat.ToString();
                return null;
            }
        }

        /// <summary>
        /// Lists clients with at least one UCC row whose account-opening date falls within
        /// vFromDate..vToDate inclusive. It can be narrowed to one firm, a client-ID prefix, or the
        /// operator's branches.
        /// </summary>
        public DataTable GetBoSingle(Int64 vFirmnumber, DateTime vFromDate, DateTime vToDate, string vCode, string vIsBranchLogin, string vCFINANCIALYEAR, string vLoginName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            DataTable lDataTable = null;
            StringBuilder lcQuery = null;

            try
            {
                lcQuery = new StringBuilder();
                lcQuery.AppendLine("select TBLCDSLCLMAST.nfirmnumber as nFirmnumber, TBLCDSLCLMAST.cclientboid as cClientBoId,  ");
                lcQuery.AppendLine(" TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription  ");
                // The UCC table is inner-joined without distinct, so a client with several UCC
                // rows appears once per row.
                lcQuery.AppendLine(" from TBLCDSLCLMAST, tblcdslclucc, TBLCDSLCLDETAILS,TBLCDSLDPSTATUS ");
                lcQuery.AppendLine(" where  ");
                lcQuery.AppendLine(" tblcdslclucc.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendLine(" and tblcdslclucc.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                // DP status is outer-joined, so a client whose status code has no description row
                // is kept, with a null description.
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                lcQuery.AppendLine(" and tblcdslclucc.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                lcQuery.AppendLine(" and tblcdslclucc.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lcQuery.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", vToDate.ToString("dd/MM/yyyy"));
                // A firm number of 0 or less adds no firm filter, so clients from every firm are
                // returned.
                if (vFirmnumber > 0)
                {
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }

                if (!string.IsNullOrWhiteSpace(vCode))
                {
                    // Prefix match: a vCode of "1201" keeps every client ID that starts with 1201.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cclientboid  like '{0}%' ", EscapeSqlLiteral(vCode));
                }

                if (vIsBranchLogin == "Y")
                {
                    // Same two-part branch subquery as in the POA register: the opening
                    // parenthesis here is closed by the next fragment.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vCFINANCIALYEAR), vFirmnumber, EscapeSqlLiteral(vLoginName));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlLiteral(vLoginName));
                }
                lcQuery.AppendLine(" order by TBLCDSLCLDETAILS.cclientboid");
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + lcQuery.ToString();
                }
                lDataTable = ExecuteDataTable(lcQuery.ToString());

                return lDataTable;
            }
            catch (Exception ex)
            {
                // The catch runs before the finally block, so lcQuery still holds the SQL built so
                // far when it is appended to the message.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lcQuery.ToString();
                return null;
            }
            finally
            {
                lcQuery = null;
            }
        }
        /// <summary>
        /// In "first" mode (vISFirst "Y") it returns clearing-member IDs for the firm and ignores
        /// every other filter. Otherwise it returns active clients' UCC rows with their exchange,
        /// segment and consent descriptions. When vCINCLUDENONOMINEE is "Y" it also returns active
        /// clients that lack a matching UCC row, marked 'No UCC'.
        /// </summary>
        public DataTable ReportUCCRegData(Int64 vFirmnumber, DateTime vFromdate, DateTime vTodate, string vISFirst, string vCFROMCLIENTNAME, string vCTOCLIENTNAME, bool vALPHA, string vCFROMCLIENTID,
                    string vCTOCLIENTID, bool vCODE, string vUDSClients, bool vNONE, string vCMID, bool vIsACOpenDate, string vCINCLUDENONOMINEE, int vNSORTORDER,
                    string vIsBranch,string vFinancialyear,string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQueryStatement = new StringBuilder();
            StringBuilder lsSqlFormat = new StringBuilder();
            string lcWhere = string.Empty;
            try
            {
                lsSqlFormat = new StringBuilder();

                if (vISFirst == "Y")
                {
                    // Grouping by ccmid with min(ccmname) gives one row per clearing-member ID,
                    // even when several DP entries share it. No sort order is applied.
                    lsSqlFormat.AppendFormat(" select   tblcdslcmmast.ccmid,min(tblcdslcmmast.ccmname) as ccmname from tblcdslcmmast,tblcdslcompany where tblcdslcmmast.ndpid=tblcdslcompany.ndpid ");
                    lsSqlFormat.AppendFormat(" and tblcdslcompany.nfirmnumber = {0} ", vFirmnumber);
                    lsSqlFormat.AppendFormat(" group by tblcdslcmmast.ccmid");
                }
                else
                {
                    // lcWhere is built once and appended to both halves of the union below, so the
                    // two halves filter clients the same way.
                    if (!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vCTOCLIENTNAME) & vALPHA)
                    {
                        lcWhere += string.Format(" And ( (TBLCDSLCLMAST.cclientname) >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTNAME.Trim()));
                        lcWhere += string.Format(" And  (TBLCDSLCLMAST.cclientname) <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTNAME.Trim()));
                    }
                    if (!string.IsNullOrWhiteSpace(vCFROMCLIENTID) & !string.IsNullOrWhiteSpace(vCTOCLIENTID) & vCODE)
                    {
                        lcWhere += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTID));
                        lcWhere += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTID));
                    }
                    if (!string.IsNullOrWhiteSpace(vUDSClients) & vNONE)
                    {
                        lcWhere += string.Format(" And TBLCDSLCLMAST.cclientboid  in {0} ", QuoteInList(vUDSClients));
                    }

                    if (vFirmnumber > 0)
                    {
                        lcWhere += string.Format(" And TBLCDSLCLMAST.nfirmnumber  = {0} ", vFirmnumber);
                    }
                    if (vIsBranch == "Y")
                    {
                        lcWhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));
                        lcWhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));
                    }
                    lsSqlFormat.AppendFormat("select tblcdslclucc.NFIRMNUMBER, ");
                    lsSqlFormat.AppendFormat("tblcdslclucc.CCLIENTBOID,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLMAST.cldclientcode ,TBLCDSLCLMAST.CCLIENTNAME,TBLCDSLCLMAST.cbranchcode,TBLCDSLBRMAST.cbranchname,TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cfamilyname, ");
                    lsSqlFormat.AppendFormat("tblcdslclucc.CUCC,tblcdslclucc.cEXCHANGEID,TBLCDSLEXCH1.cexchshortcode ,tblcdslclucc.CSEGMENTCODE  , ");
                    lsSqlFormat.AppendFormat("tblcdslsegment.csegmentdesc,tblcdslclucc.CCMID  ,tblcdslclucc.CTMID  ,tblcdslclucc.NCONSENTFLAG  , ");
                    lsSqlFormat.AppendFormat("tblcdslconsentflag.cconsentdesc,tblcdslclucc.CLINKSTATUS from tblcdslclucc,TBLCDSLCLMAST,TBLCDSLCLDETAILS,tblcdslsegment,tblcdslconsentflag,TBLCDSLBRMAST,TBLCDSLFAMILY, ");
                    // This inline view reduces the exchange table to one row per exchange ID,
                    // taking the smallest short code, so the join cannot duplicate UCC rows.
                    lsSqlFormat.AppendFormat(" (select TBLCDSLEXCH.cexchangeid,min(TBLCDSLEXCH.cexchshortcode) as cexchshortcode from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid ) TBLCDSLEXCH1  ");
                    lsSqlFormat.AppendFormat(" where tblcdslclucc.nfirmnumber=TBLCDSLCLMAST.nfirmnumber      ");
                    lsSqlFormat.AppendFormat(" and tblcdslclucc.CCLIENTBOID=TBLCDSLCLMAST.CCLIENTBOID         ");
                    // Only clients whose status code starts with 'A' are included, here and in the
                    // no-UCC half.
                    lsSqlFormat.AppendFormat(" and substr(TBLCDSLCLMAST.cclientstatus,1,1)='A' ");
                    lsSqlFormat.AppendFormat(" and tblcdslclucc.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber      ");
                    lsSqlFormat.AppendFormat(" and tblcdslclucc.CCLIENTBOID=TBLCDSLCLDETAILS.CCLIENTBOID      ");
                    lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBRMAST.nfirmnumber      ");
                    lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=TBLCDSLBRMAST.cbranchcode      ");
                    lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber      ");
                    lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode      ");
                    lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=TBLCDSLFAMILY.cbranchcode      ");
                    lsSqlFormat.AppendFormat(" and tblcdslclucc.csegmentcode=tblcdslsegment.csegmentcode  ");
                    lsSqlFormat.AppendFormat(" and  (tblcdslclucc.cexchangeid)= (TBLCDSLEXCH1.cexchangeid)          ");
                    lsSqlFormat.AppendFormat(" and tblcdslclucc.NCONSENTFLAG= tblcdslconsentflag.NCONSENTFLAG    ");
                    if (vFirmnumber > 0)
                    {
                        lsSqlFormat.AppendFormat("   and tblcdslclucc.nfirmnumber  = {0} ", vFirmnumber);
                    }
                    // In the UCC half the opening-date range is always applied. vIsACOpenDate
                    // affects only the no-UCC half further down.
                    lsSqlFormat.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                    lsSqlFormat.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    if (!string.IsNullOrWhiteSpace(lcWhere))
                    {
                        lsSqlFormat.AppendFormat("{0}", lcWhere);
                    }
                    if (!string.IsNullOrWhiteSpace(vCMID))
                    {
                        // Keeps only UCC rows whose clearing-member ID is in the caller's
                        // parenthesized list.
                        lsSqlFormat.AppendFormat("  And  (tblcdslclucc.CCMID) in {0}  ", QuoteInList(vCMID));
                    }

                    if (vCINCLUDENONOMINEE == "Y")
                    {
                        // union all appends the second result set without removing duplicates. Its
                        // select list must keep the same 19 columns in the same order and
                        // compatible types as the select above.
                        lsSqlFormat.AppendFormat(" union all ");
                        lsSqlFormat.AppendFormat(" select TBLCDSLCLMAST.NFIRMNUMBER  ,TBLCDSLCLMAST.CCLIENTBOID  ,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLMAST.cldclientcode , ");
                        // Placeholder values stand in for the UCC columns: 'No UCC' for CUCC, '0'
                        // for the exchange ID, 0 for the consent flag and a single space
                        // elsewhere.
                        lsSqlFormat.AppendFormat(" TBLCDSLCLMAST.CCLIENTNAME,  TBLCDSLCLMAST.cbranchcode,TBLCDSLBRMAST.cbranchname,TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cfamilyname,'No UCC' as  CUCC  ,'0' as cEXCHANGEID,' ' as cexchshortcode , ");
                        lsSqlFormat.AppendFormat(" ' ' as CSEGMENTCODE  ,' ' as csegmentdesc,' ' as CCMID  ,' ' as CTMID  ,0 as  NCONSENTFLAG  , ");
                        lsSqlFormat.AppendFormat(" ' ' as cconsentdesc,' ' as CLINKSTATUS from  TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLBRMAST,TBLCDSLFAMILY ");
                        lsSqlFormat.AppendFormat(" where  TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                        lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.CCLIENTBOID=TBLCDSLCLDETAILS.CCLIENTBOID ");
                        lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBRMAST.nfirmnumber      ");
                        lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=TBLCDSLBRMAST.cbranchcode      ");
                        lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber      ");
                        lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode      ");
                        lsSqlFormat.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=TBLCDSLFAMILY.cbranchcode      ");
                        lsSqlFormat.AppendFormat(" and substr(TBLCDSLCLMAST.cclientstatus,1,1)='A' ");
                        // The not exists test carries the CM-ID and firm filters. A client whose
                        // only UCC rows belong to other clearing members therefore still appears
                        // here as 'No UCC'.
                        lsSqlFormat.AppendFormat("and not exists (select 'x' from tblcdslclucc where   ");
                        lsSqlFormat.AppendFormat("tblcdslclucc.nfirmnumber=TBLCDSLCLMAST.nfirmnumber       ");
                        lsSqlFormat.AppendFormat("and tblcdslclucc.CCLIENTBOID=TBLCDSLCLMAST.CCLIENTBOID   ");
                        if (!string.IsNullOrWhiteSpace(vCMID))
                        {
                            lsSqlFormat.AppendFormat("  And  (tblcdslclucc.CCMID) in {0}  ", QuoteInList(vCMID));
                        }
                        if (vFirmnumber > 0)
                        {
                            lsSqlFormat.AppendFormat("   and tblcdslclucc.nfirmnumber  = {0} ", vFirmnumber);
                        }
                        lsSqlFormat.AppendFormat(" ) ");

                        // Without vIsACOpenDate the no-UCC half ignores the date range and lists
                        // all qualifying active clients without a matching UCC row.
                        if (vIsACOpenDate)
                        {
                            lsSqlFormat.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                            lsSqlFormat.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));

                        }
                        if (vFirmnumber > 0)
                        {
                            lsSqlFormat.AppendFormat("   AND  TBLCDSLCLMAST.nfirmnumber  = {0} ", vFirmnumber);
                        }
                        if (!string.IsNullOrWhiteSpace(lcWhere))
                        {
                            lsSqlFormat.AppendFormat("{0}", lcWhere);
                        }
                    }
                    // The order by follows the last select and sorts the combined union result.
                    // Only codes 0 (name) and 1 (client ID) sort; any other value leaves rows
                    // unordered.
                    switch (vNSORTORDER)
                    {
                        case 0:
                            lsSqlFormat.AppendFormat(" order by cClientname");
                            break;
                        case 1:
                            lsSqlFormat.AppendFormat(" order by cclientboid ");
                            break;
                    }

                }
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + lsSqlFormat.ToString();
                }
                // In first mode the SQL is just the clearing-member query built at the top.
                return ExecuteDataTable(lsSqlFormat.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString() + " " + lsSqlFormat.ToString();
                return null;
            }
        }

        /// <summary>
        /// Returns distinct clients that appear as pledgor on pledge rows with a positive sequence
        /// number and a pledge date in vFromdate..vTodate inclusive. It can be narrowed to one
        /// client ID or to the operator's branches.
        /// </summary>
        public DataTable GetSingleClientListForClPledge(Int64 vFirmnumber, string vClientBOID, DateTime vFromdate, DateTime vTodate, string vIsBranch, string vFinancialyear, string vuser, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcSqlFormat = string.Empty;
            DataTable lDataTable = null;

            try
            {
                // distinct collapses the many pledge rows of one pledgor to a single client row.
                lcSqlFormat = "select distinct TBLCDSLPLEDGEDTL.nfirmnumber,TBLCDSLPLEDGEDTL.cpledgorboid as cclientboid, TBLCDSLCLMAST.cclientname,  ";
                lcSqlFormat += " TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription   ";
                lcSqlFormat += " from TBLCDSLPLEDGEDTL TBLCDSLPLEDGEDTL, TBLCDSLCLMAST TBLCDSLCLMAST,TBLCDSLDPSTATUS ";
                lcSqlFormat += " where TBLCDSLCLMAST.nfirmnumber = TBLCDSLPLEDGEDTL.nfirmnumber ";

                if (!string.IsNullOrWhiteSpace(vClientBOID))
                {
                    lcSqlFormat += string.Format(" and TBLCDSLCLMAST.cclientboid='{0}'", EscapeSqlLiteral(vClientBOID));
                }

                if (vIsBranch == "Y")
                {
                    // The branch subquery sits in the middle of the where clause. This works
                    // because every condition is joined with and, so clause order does not change
                    // the result.
                    lcSqlFormat += string.Format("  and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vuser));
                    lcSqlFormat += string.Format("  union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vuser));
                }

                lcSqlFormat += " and TBLCDSLCLMAST.cclientboid = TBLCDSLPLEDGEDTL.cpledgorboid ";
                // DP status is an inner join here, unlike the other methods, so a client whose
                // status has no description row is excluded.
                lcSqlFormat += " and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ";
                // Unlike the other methods, the firm filter has no > 0 guard, so a firm number of
                // 0 matches only pledge rows stored with firm 0.
                lcSqlFormat += string.Format(" and TBLCDSLPLEDGEDTL.nfirmnumber = {0} ", vFirmnumber);
                lcSqlFormat += string.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcSqlFormat += string.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // Only pledge rows with a sequence number above zero count.
                lcSqlFormat += " and TBLCDSLPLEDGEDTL.npledgesequenceno > 0 ";

                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + lcSqlFormat.ToString();
                }
                lDataTable = ExecuteDataTable(lcSqlFormat.ToString());
                return lDataTable;
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString() + " " + lcSqlFormat.ToString();
                return null;
            }
            finally
            {
                lcSqlFormat = null;
            }
        }

        /// <summary>
        /// Parses a list such as "(1201, 'O''Neil')" into "('1201','…')": every item comes out
        /// single-quoted and passed through EscapeSqlLiteral, so bare numbers become string
        /// literals too. An item in quotes may contain commas, and a doubled quote inside it stands
        /// for one quote, so the second item's parsed value is O'Neil. Malformed input throws
        /// ArgumentException.
        /// </summary>
        private static string QuoteInList(string value)
        {
            // A null value throws here. The callers only pass strings already checked with
            // IsNullOrWhiteSpace.
            string lcList = value.Trim();
            // Input shorter than two characters, or not starting with ( and ending with ), is
            // rejected before parsing.
            if (lcList.Length < 2 || lcList[0] != '(' || lcList[lcList.Length - 1] != ')')
            {
                throw new ArgumentException("Invalid list.", "value");
            }
            StringBuilder lcResult = new StringBuilder("(");
            // i is the read cursor and end is the index of the closing parenthesis. Parsing never
            // reads that character as part of an item.
            int i = 1;
            int end = lcList.Length - 1;
            while (true)
            {
                while (i < end && char.IsWhiteSpace(lcList[i])) i++;
                StringBuilder lcItem = new StringBuilder();
                // An item that starts with a quote is read up to its matching closing quote. Any
                // other item is read as-is up to the next comma or the closing parenthesis.
                if (i < end && lcList[i] == '\'')
                {
                    i++;
                    while (true)
                    {
                        // Reaching the closing parenthesis inside a quoted item means the quote
                        // was never closed.
                        if (i >= end)
                        {
                            throw new ArgumentException("Invalid list.", "value");
                        }
                        if (lcList[i] == '\'')
                        {
                            // Two quotes in a row inside a quoted item add one literal quote and
                            // keep reading. A single quote ends the item.
                            if (i + 1 < end && lcList[i + 1] == '\'')
                            {
                                lcItem.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        lcItem.Append(lcList[i++]);
                    }
                }
                else
                {
                    while (i < end && lcList[i] != ',') lcItem.Append(lcList[i++]);
                }
                while (i < end && char.IsWhiteSpace(lcList[i])) i++;
                string lcValue = lcItem.ToString();
                // The value is trimmed unless the character just before the cursor is a quote. A
                // quoted item that ends right at the comma or parenthesis keeps its inner spaces:
                // in "('a ','b')" the first value stays "a ".
                if (lcList[i - 1] != '\'' || i == 1)
                {
                    lcValue = lcValue.Trim();
                }
                // An empty item still produces '' here: "()" yields "('')", and a trailing comma
                // as in "(a,)" yields "('a','')".
                lcResult.Append('\'').Append(EscapeSqlLiteral(lcValue)).Append('\'');
                if (i >= end)
                {
                    break;
                }
                // After an item only a comma may follow, so "('a' 'b')" or "('a'x)" is rejected.
                if (lcList[i] != ',')
                {
                    throw new ArgumentException("Invalid list.", "value");
                }
                lcResult.Append(',');
                i++;
            }
            lcResult.Append(')');
            return lcResult.ToString();
        }
        #endregion
    }
}
