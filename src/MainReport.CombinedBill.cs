/*
 * Builds five Oracle SQL texts for a combined client bill and passes them to a stored procedure,
 * which returns result sets that are loaded into a DataSet under fixed table names.
 * GetCombBillReport first builds a sort clause and one shared selection filter. It then splices
 * that filter into every SELECT branch of the client-address, bill-line, ledger and
 * holding-movement queries. Each of those branches joins TBLCDSLCLMAST, so the filter's column
 * references resolve. ToSqlStringList turns a user-supplied client list into the quoted IN list the
 * filter uses. The firm number, dates and quote-doubled strings are written into the SQL as
 * literals, not as bound parameters.
 */
using Ionic.Zip;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region Comb-Bills Reports
        /// <summary>
        /// Returns the DataSet that the procedure fills, or an empty DataSet when vREPORTOUTPUTTYPE
        /// is not one of the listed output types. Each pair of dates bounds a different query.
        /// vDFROMDATE and vDTODATE bound bill summary dates. vDLDSTARTDATE and vDLDENDDATE bound
        /// ledger entries and transactions. The two holding dates pick the opening and closing
        /// positions. vDENDDATE bounds the bill check for clients that have no ledger entries.
        /// lcErrorMessage is overwritten on both success and failure.
        /// </summary>
        public DataSet GetCombBillReport(int vFIRMNUMBER, string vSortOrder,
            string vBRANCHCODE, string vGROUPCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE,
            string vFROMCLIENTNAME, string vTOCLIENTNAME, bool vIsALPHA, string vFROMCLIENTID,
            string vTOCLIENTID, bool vIsCODE, string vUDSClients, bool vIsNONE, string vBranchLogin,
            string vFINANCIALYEAR, string vLoginName, string vREPORTOUTPUTTYPE,
            string vFormnm, DateTime vDLDSTARTDATE, DateTime vDLDENDDATE, DateTime vDFROMDATE,
            DateTime vDTODATE, DateTime vdFromHoldingdate, DateTime vdToHoldingdate, DateTime vDENDDATE, bool vIsGst, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Created up front and returned as is when no procedure call runs, so the caller
            // receives an empty DataSet rather than null in that case.
            DataSet loDataset = null;
            DbCommand loCmd = null;

            // Collects the selection filter. Every fragment starts with " And" and names only
            // TBLCDSLCLMAST columns, so the same text can follow the WHERE conditions of any query
            // branch that lists TBLCDSLCLMAST in its FROM.
            string lcSqlStatement = string.Empty;
            // Holds the report notes query, which is built near the end and takes only the firm
            // number.
            string lcSqlnoteration = string.Empty;

            // Holds the ORDER BY clause. It is appended to the client-address query alone; every
            // other query carries its own fixed ordering.
            string lcSqlstatement1 = string.Empty;
            string[] laTableNames = null;
            // One builder per result set: bill charge lines, client addresses, holding movements
            // and ledger entries. Each is built in several Append steps, because the selection
            // filter has to be inserted between fixed pieces of SQL.
            StringBuilder lsbpending = null;
            StringBuilder lsbClientAddr = null;
            StringBuilder lsbTransAmount = null;
            StringBuilder lsbLedgerAMount = null;
            try
            {
                loDataset = new DataSet();
                lsbpending = new StringBuilder();
                lsbClientAddr = new StringBuilder();
                lsbTransAmount = new StringBuilder();
                lsbLedgerAMount = new StringBuilder();
                #region Sort Order

                // Maps the sort choice shown to the user onto ORDER BY columns. A null or unlisted
                // value falls through to the default, which orders by BO id alone. The client
                // query uses SELECT DISTINCT, so Oracle accepts only ORDER BY columns that appear
                // in its select list. Any new sort option must stick to the columns selected there
                // (name, BO id, branch name, family name, pin code).
                switch (vSortOrder)
                {
                    // The BO id comes last in every multi-column option, so it breaks ties. For
                    // example, two clients with the same name are ordered by their BO ids.
                    case "Bo Name":
                        lcSqlstatement1 += " Order by cclientname,cclientboid";
                        break;
                    case "Bo Id":
                        lcSqlstatement1 += " Order by cclientboid ";
                        break;
                    case "Br. Name+Bo Name":
                        lcSqlstatement1 += " Order by cbranchname,cclientname,cclientboid";
                        break;
                    case "Br. Name+Bo Id":
                        lcSqlstatement1 += " Order by cbranchname,cclientboid";
                        break;
                    case "Br. Name+Family Name+Bo Name":
                        lcSqlstatement1 += " Order by cbranchname,cfamilyname,cclientname,cclientboid";
                        break;
                    case "Br. Name+Family Name+Bo Id":
                        lcSqlstatement1 += " Order by cbranchname,cfamilyname,cclientboid";
                        break;
                    case "Pin+Bo Id":
                        lcSqlstatement1 += " Order by CCLIENTPINCODE,cclientboid";
                        break;
                    case "Pin+Bo Name":
                        lcSqlstatement1 += " Order by CCLIENTPINCODE,cclientname,cclientboid";
                        break;
                    case "Pin+Br. Name+Bo Id":
                        lcSqlstatement1 += " Order by CCLIENTPINCODE,cbranchname,cclientboid";
                        break;
                    case "Pin+Br. Name+Bo Name":
                        lcSqlstatement1 += " Order by CCLIENTPINCODE,cbranchname,cclientname,cclientboid";
                        break;
                    case "Pin+Br. Name+Family Name+Bo Id":
                        lcSqlstatement1 += " Order by CCLIENTPINCODE,cbranchname,cfamilyname,cclientboid";
                        break;
                    case "Pin+Br. Name+Family Name+Bo Name":
                        lcSqlstatement1 += " Order by CCLIENTPINCODE,cbranchname,cfamilyname,cclientname,cclientboid";
                        break;
                    // The fallback names the column with its table prefix, unlike the cases above,
                    // which use the bare column names of the select list.
                    default:
                        lcSqlstatement1 += " Order By TBLCDSLCLMAST.cclientboid ";
                        break;
                }
                #endregion Sort Order end

                #region Selection

                // Branch and group filters are exact matches. Each single quote is doubled so the
                // value stays inside its SQL literal; for example, a code O'B becomes 'O''B'.
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcSqlStatement += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", vBRANCHCODE.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    lcSqlStatement += string.Format(" And TBLCDSLCLMAST.CGROUPCODE = '{0}' ", vGROUPCODE.Replace("'", "''"));
                }
                // The family range is added only when both bounds are non-blank; if either one is
                // blank there is no family filter at all. Both bounds are inclusive and are
                // compared as strings, so from 'F01' to 'F10' also matches 'F05A'.
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    lcSqlStatement += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", vFROMFAMILYCODE.Replace("'", "''"));
                    lcSqlStatement += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", vTOFAMILYCODE.Replace("'", "''"));
                }
                // The name range needs both bounds and vIsALPHA. Bounds are trimmed but compared
                // as plain strings, so with a to-name of 'C' the name 'Cat' sorts after 'C' and
                // falls outside the range.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME) & vIsALPHA)
                {
                    lcSqlStatement += string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", vFROMCLIENTNAME.Trim().Replace("'", "''"));
                    lcSqlStatement += string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", vTOCLIENTNAME.Trim().Replace("'", "''"));

                }
                // The BO id range needs both bounds and vIsCODE. Unlike the name bounds, these
                // values are not trimmed before they are quoted.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID) & vIsCODE)
                {
                    lcSqlStatement += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", vFROMCLIENTID.Replace("'", "''"));
                    lcSqlStatement += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", vTOCLIENTID.Replace("'", "''"));
                }
                // A user-defined list of clients goes through ToSqlStringList, so "A, B" or
                // "('A','B')" both become ('A','B'). This condition is ANDed with any ranges
                // above, so a client must satisfy all of them.
                if (!string.IsNullOrWhiteSpace(vUDSClients))
                {
                    lcSqlStatement += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", ToSqlStringList(vUDSClients));
                }
                if (vBranchLogin == "Y")
                {
                    lcSqlStatement += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(vFINANCIALYEAR), vFIRMNUMBER, EscapeSql(vLoginName));
                    lcSqlStatement += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFIRMNUMBER, EscapeSql(vLoginName));
                }
                #endregion Selection end

                // Client header query: one row per client billed in the range, with address lines,
                // contact text, category, DP status, branch, family, PAN, e-mail addresses,
                // joint-holder names, opening balance, service state and GST number. City, state,
                // country and pin are joined into ready-to-print lines. For example, city C1,
                // state S1, country K1 and pin 100001 give "C1, S1, K1,  Pin : 100001". Holder
                // names join suffix, title, first, middle and last name with spaces, and the
                // result is trimmed. The service state falls back to the branch state when the
                // client's own value is null.
                lsbClientAddr.Append(" Select  distinct TBLCDSLCLMAST.Nfirmnumber,TBLCDSLCLMAST.Cclientboid,CclientName, " +
                " TBLCDSLCLDETAILS.Cclientaddress1,TBLCDSLCLDETAILS.Cclientaddress2,TBLCDSLCLDETAILS.Cclientaddress3,TBLCDSLCLDETAILS.CCLIENTPINCODE,"
+
                "decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')) ||',  Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcitystatPin, "
+

                "decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, "
+
                "decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' '))  AS cclientstatecountry, "
+

                "decode(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,''),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , "
+
                @" TBLCDSLCUSTCATEGORY.Ccustomercategory,TBLCDSLDPSTATUS.Cdpstatusdescription,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cbranchcode, " +

                @" TBLCDSLFAMILY.cfamilyname,citpannumber,' '   as ccustomerstatus,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus,CLDCLIENTCODE,TBLCDSLCLBACKOFFDETAILS.cemailaddresscc,TBLCDSLCLBACKOFFDETAILS.cemailaddressbcc,TBLCDSLCLDETAILS.CEMAILADDRESS, " +

                @" trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,''))||' ' || trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName," +
                @" trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName,  " +
                @" nvl(tbltemp.opening,0) as nopening,coalesce(trim(TBLCDSLCLDETAILS.cclientservicestate),trim(tblcdslbrmast.cbranchstate)) as cclientservicestate,TBLCDSLCLDETAILS.cclientgstno " +

                @" From TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLFAMILY,tblcdslbrmast,TBLCDSLDPSTATUS,TBLCDSLCUSTCATEGORY, " +
                @" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode) TBLCDSLCUSTSUBSTATUS,TBLCDSLCLBACKOFFDETAILS,TBLCDSLBILLSUMMARY, " +
                @"(  select sum(nledgerdebitamt - nledgercreditamt) as opening,TBLCDSLLEDGER.nfirmnumber, TBLCDSLLEDGER.caccountcode " +
                @"  From TBLCDSLLEDGER, TBLCDSLCLMAST  Where TBLCDSLLEDGER.nfirmnumber = " + vFIRMNUMBER +
                @"  and TBLCDSLLEDGER.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                @"  and TBLCDSLLEDGER.caccountcode = TBLCDSLCLMAST.cclientboid " +
                @"  and cfinancialyear = '" + (vFINANCIALYEAR ?? string.Empty).Replace("'", "''") + "' " +
                @"  and (dledgerdate < to_date('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') or (cfinancialyear = '" + (vFINANCIALYEAR ?? string.Empty).Replace("'", "''") + "' and nentrycode = 1)) " +
                @"  and exists (select 'x' from  TBLCDSLBILLSUMMARY,TBLCDSLCLMAST where " +
                @"  TBLCDSLBILLSUMMARY.nfirmnumber=" + vFIRMNUMBER +
                @"  and TBLCDSLBILLSUMMARY.cclientboid=TBLCDSLCLMAST.cclientboid " +
                @"  and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCLMAST.nfirmnumber " +
                @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy'))   ");
                // The filter goes into the EXISTS test inside the opening-balance subquery, whose
                // FROM also lists TBLCDSLCLMAST, so its column names resolve there. The same text
                // is appended again to the outer WHERE further down.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbClientAddr.Append(string.Format("{0}", lcSqlStatement));
                }
                // Closes the EXISTS test and groups the opening balance per firm and account code.
                // The balance is debit minus credit over the given financial year, counting
                // entries dated before the ledger start date plus every entry with code 1 in that
                // year, whatever its date. For example, a 1000 debit with code 1 and a 200 credit
                // dated before the start give an opening of 800.
                lsbClientAddr.Append(@" ) " +
                "  group by TBLCDSLLEDGER.nfirmnumber, TBLCDSLLEDGER.caccountcode) tbltemp    " +
                @" Where TBLCDSLCLMAST.nFirmnumber = " + vFIRMNUMBER +
                @" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber " +
                @" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid " +
                @" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber " +
                @" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                // The family join also matches the branch code, so a family code is looked up only
                // within the client's own branch.
                lsbClientAddr.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                // Only clients whose back-office row has COMITBILL 'N' are kept. The (+) outer
                // joins let a client with no holder, category, sub-status or opening row still
                // appear, with nulls and an opening of 0. The inner join to the bill summary,
                // bounded by bill date, limits the list to clients billed in the range. DISTINCT
                // then merges the repeated rows a client gets when it has several bill rows in
                // that range.
                lsbClientAddr.Append(@" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber " +
                @" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode " +
                @" AND TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus " +
                @" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid " +
                @" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber " +
                @" and TBLCDSLCLBACKOFFDETAILS.COMITBILL = 'N' " +
                @" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) " +
                @" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) " +
                @" and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) " +
                @" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = " +
                "      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  " +
                @" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBILLSUMMARY.nfirmnumber " +
                @" and TBLCDSLCLMAST.cclientboid = TBLCDSLBILLSUMMARY.cclientboid " +
                @" and (TBLCDSLBILLSUMMARY.dbilldate>=to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') and TBLCDSLBILLSUMMARY.dbilldate<=to_date('" + vDTODATE.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')) " +
                @" and TBLCDSLCLMAST.nfirmnumber = tbltemp.nfirmnumber(+) " +
                @" and TBLCDSLCLMAST.cclientboid = tbltemp.caccountcode(+) ");
                // Appended to the outer WHERE after all join conditions, so the filter limits the
                // client rows themselves and not just the opening subquery.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbClientAddr.Append(string.Format("{0}", lcSqlStatement));
                }
                // The ORDER BY goes last, after the filter, because it must close the statement.
                if (!string.IsNullOrWhiteSpace(lcSqlstatement1))
                {
                    lsbClientAddr.Append(string.Format("{0}", lcSqlstatement1));
                }
                // Bill line query: a UNION ALL of one SELECT per charge type, each giving one row
                // per client with a fixed description and a norder that sets print order.
                // Documentation charges are norder 1, and nvl counts a null charge as 0 within the
                // sum.
                lsbpending.AppendFormat(@"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,     " +
                @"  'Documentation charges' As CFEESDESCRIPTION, sum(nvl(ndocchg, 0)) as NBillAmt, 1 as norder,     " +
                @"  tblcdslbrmast.cbranchname, TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE                  " +
                @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast " +
                @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      " +
                @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy'))  ");
                // The filter is inserted before each branch's GROUP BY, because a WHERE applies
                // only to its own SELECT in a union. A new charge branch must follow the same
                // order: SELECT, filter, then GROUP BY with HAVING and "Union All".
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // HAVING > 0 drops a charge line whose total is zero or negative. The next branch,
                // Transaction Charges at norder 2, adds the CDSL and courier amounts; for example,
                // 30 and 5 give 35.
                lsbpending.AppendFormat(@"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid, TBLCDSLCLMAST.cclientname,  tblcdslbrmast.cbranchname, " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE  " +
                @"  having sum(nvl(ndocchg, 0)) > 0  " +
                @"  Union All  " +
                "  Select TBLCDSLBILLSUMMARY.nFirmnumber, TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,               " +
                @"  'Transaction Charges' As CFEESDESCRIPTION,sum(nvl(ncdslchg, 0) + nvl(ncourierchg, 0)) as NBillAmt,2 as norder,  " +
                @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE, TBLCDSLCLMAST.CLDCLIENTCODE                                       " +
                @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast      " +
                @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      " +
                @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // AMC charges at norder 3 sum without nvl. Oracle's SUM skips nulls, and a group
                // whose values are all null sums to null, which fails the > 0 test, so that client
                // gets no AMC line.
                lsbpending.AppendFormat(@"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid, TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,  " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE, TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  having sum(nvl(ncdslchg, 0) + nvl(ncourierchg, 0)) > 0  " +
                @"  Union All  " +
                @"  Select TBLCDSLBILLSUMMARY.nFirmnumber, TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,                     " +
                @"  'AMC Charges' As CFEESDESCRIPTION,sum(namcchg) as NBillAmt, 3 as norder,                                       " +
                "  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE  " +
                @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast                " +
                @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      " +
                @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy'))");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Service tax, norder 4, follows the same pattern: one summed column, shown only
                // when its total is positive.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE " +
                @"  having sum(namcchg) > 0  " +
                @"  Union All   " +
                @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,             " +
                @"  'Service Tax' As CFEESDESCRIPTION,sum(nservicetax) as NBillAmt,4 as norder,  " +
                @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
                @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
                @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
                @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
                @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
                @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
                @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
                @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");

                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Education service tax uses norder 5 and reads nservicetaxII. The date condition
                // here uses the table-qualified bill date, which selects the same rows as the
                // unqualified form in the other branches.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                        "  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                        "  having sum(nservicetax) > 0  " +
                       @"  Union All  " +
                       "  Select TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname As Cclientname,  " +
                       "  'Education Service Tax' As CFEESDESCRIPTION,sum(nservicetaxII) as NBillAmt, 5 as norder," +
                       "  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE " +
                       "  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
                       "  Where TBLCDSLBILLSUMMARY.nFirmnumber =" + vFIRMNUMBER +
                       "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
                       "  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
                       "  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
                       "  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
                       "  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
                       "  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
                       "  And (TBLCDSLBILLSUMMARY.dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') And TBLCDSLBILLSUMMARY.dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy'))  ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Primary education service tax uses norder 6 and sums nservicetaxIII.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname, " +
                       "  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE " +
                       "  having sum(nservicetaxII) > 0 " +
                       "  Union All " +
                       "  Select TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname As Cclientname, " +
                       "  'Primary education service tax' As CFEESDESCRIPTION,sum(nservicetaxIII) as NBillAmt, 6 as norder, " +
                       "  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE " +
                       "  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast " +
                       "  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER +
                       "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                       "  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                       "  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                       "  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                       "  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                       "  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      " +
                       "  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ) ");

                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // The service tax line at norder 7 sums nservicetaxIV.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,                                " +
                        "  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE  " +
                        "  having sum(nservicetaxIII) > 0 " +
                        "  Union All " +
                        "  Select TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname As Cclientname, " +
                        "  'Swachha Barat service tax' As CFEESDESCRIPTION,sum(nservicetaxIV) as NBillAmt, 7 as norder, " +
                        "  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE " +
                        "  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast " +
                        "  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER +
                        "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                        "  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                        "  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                        "  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                        "  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                        "  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      " +
                        "  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ) ");

                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // The tax line at norder 8 sums nservicetaxV and is again shown only when
                // positive.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,                                " +
                        "  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE  " +
                        "  having sum(nservicetaxIV) > 0 " +
                        "  Union All " +
                        "  Select TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname As Cclientname, " +
                        "  'Krushi Kalyan Search tax' As CFEESDESCRIPTION,sum(nservicetaxV) as NBillAmt, 8 as norder, " +
                        "  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE " +
                        "  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast " +
                        "  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER +
                        "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                        "  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                        "  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                        "  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                        "  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                        "  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      " +
                        "  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ) ");

                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Central GST uses norder 9, which keeps the GST lines together after the older
                // service tax lines.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,                                " +
                        "  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE  " +
                        "  having sum(nservicetaxV) > 0 " +
                       @"  Union All   " +
                       @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,             " +
                       @"  'CGST Tax' As CFEESDESCRIPTION,sum(Ncgststax) as NBillAmt,9 as norder,  " +
                       @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                       @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
                       @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
                       @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
                       @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
                       @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
                       @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
                       @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
                       @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // State GST uses norder 10 and sums Nsgststax.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  having sum(Ncgststax) > 0  " +
               @"  Union All   " +
               @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,             " +
               @"  'SGST Tax' As CFEESDESCRIPTION,sum(Nsgststax) as NBillAmt,10 as norder,  " +
               @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
               @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
               @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
               @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
               @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
               @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
               @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
               @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
               @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Integrated GST uses norder 11 and sums Nigststax.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  having sum(Nsgststax) > 0  " +
               @"  Union All   " +
               @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,             " +
               @"  'IGST Tax' As CFEESDESCRIPTION,sum(Nigststax) as NBillAmt,11 as norder,  " +
               @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
               @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
               @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
               @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
               @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
               @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
               @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
               @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
               @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Union territory GST uses norder 12 and sums Nugststax.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  having sum(Nigststax) > 0  " +
               @"  Union All   " +
               @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,             " +
               @"  'UGST Tax' As CFEESDESCRIPTION,sum(Nugststax) as NBillAmt,12 as norder,  " +
               @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
               @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
               @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
               @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
               @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
               @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
               @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
               @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
               @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Kerala Flood Cess uses norder 13 and reads nservicetaxkerala.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  having sum(Nugststax) > 0  " +
               @"  Union All   " +
               @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,             " +
               @"  'Kerala Flood Cess' As CFEESDESCRIPTION,sum(nservicetaxkerala) as NBillAmt,13 as norder,  " +
               @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
               @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
               @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
               @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
               @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
               @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
               @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
               @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
               @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Stamp duty uses norder 14, the last positive-only line.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  having sum(nservicetaxkerala) > 0  " +
               @"  Union All   " +
               @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,             " +
               @"  'Stamp Duty' As CFEESDESCRIPTION,sum(NSTAMPDUTY) as NBillAmt,14 as norder,  " +
               @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
               @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast  " +
               @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  " +
               @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid  " +
               @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber    " +
               @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid    " +
               @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber       " +
               @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode       " +
               @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // The round-off branch is written before the norder 15 branch but carries norder
                // 16, so after the final ORDER BY it prints below it.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,tblcdslbrmast.cbranchname,   " +
                @"  TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE    " +
                @"  having sum(NSTAMPDUTY) > 0  " +
                @"  Union All  " +
                @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid, TBLCDSLCLMAST.cclientname As Cclientname, " +
                " 'Round Off' As CFEESDESCRIPTION, sum(nvl(ndiffchg, 0)) as NBillAmt, 16 as norder,  " +
                "  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLMAST.CLDCLIENTCODE  " +
                @"  From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast " +
                @"  Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                @"  and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                @"  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                @"  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                @"  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                @"  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      " +
                @"  And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') And Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // Round-off uses <> 0 rather than > 0, so a negative adjustment such as -0.40
                // still gets its own line.
                lsbpending.AppendFormat(
                @"  Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname,  " +
                @"  tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE,  TBLCDSLCLMAST.CLDCLIENTCODE " +
                @"  having sum(nvl(NDIFFCHG, 0)) <> 0 ");

                // The norder 15 branch is a second Transaction Charges line whose amount is CDSL +
                // documentation + courier - round-off. For example, 30 + 0 + 5 - 0.5 gives 34.5.
                // It applies only to clients with at least one transaction flagged for inclusion
                // in the ledger date window.
                lsbpending.AppendFormat(
                @"  Union All " +
                @"  Select TBLCDSLBILLSUMMARY.nFirmnumber,TBLCDSLBILLSUMMARY.cClientboid,TBLCDSLCLMAST.cclientname As Cclientname,  " +
                @"  'Transaction Charges' As CFEESDESCRIPTION, " +

                @"   sum(nvl(ncdslchg, 0) + nvl(ndocchg, 0) + nvl(ncourierchg, 0) - nvl(ndiffchg, 0)) as NBillAmt, " +
                @"   15 as norder,tblcdslbrmast.cbranchname, TBLCDSLCLDETAILS.CCLIENTPINCODE, TBLCDSLCLMAST.CLDCLIENTCODE " +
                @"   From TBLCDSLBILLSUMMARY, TBLCDSLCLMAST, TBLCDSLCLDETAILS, tblcdslbrmast " +
                @"   Where TBLCDSLBILLSUMMARY.nFirmnumber = " + vFIRMNUMBER + "  and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                @"   and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +
                @"   and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   " +
                @"   and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   " +
                @"   and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      " +
                @"   and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode  " +
                @"   And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy') and Dbilldate <= to_date('" + vDTODATE.ToString("dd/MM/yyyy") + @"', 'dd/mm/yyyy')) " +
                @"   and exists  " +
                @"   (select 'X' from TBLCDSLTRNHISTORYNEW  " +
                @"   where TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber   " +
                @"   and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid   " +
                @"   and TBLCDSLTRNHISTORYNEW.nfirmnumber = " + vFIRMNUMBER +
                @"   and (TBLCDSLTRNHISTORYNEW.dtransactiondate >=to_date('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') " +
                @"   and TBLCDSLTRNHISTORYNEW.dtransactiondate <=to_date('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy'))" +
                @"   and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION = 'Y') ");
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbpending.AppendFormat("{0}", lcSqlStatement);
                }
                // HAVING keeps this group only when the bill amounts in range total exactly zero.
                // The ORDER BY applies to the whole union, sorting by client and then norder, so
                // each client's lines print in the fixed sequence.
                lsbpending.AppendFormat(
                @"   Group by TBLCDSLBILLSUMMARY.Nfirmnumber,TBLCDSLBILLSUMMARY.Cclientboid,TBLCDSLCLMAST.cclientname, " +
                @"   tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.CCLIENTPINCODE, TBLCDSLCLMAST.CLDCLIENTCODE " +
                @"   having sum(nvl(nbillamount, 0)) = 0  " +
                @"   Order by cclientboid, norder         ");

                // Ledger query, first branch: every code 6 entry in the ledger window is folded
                // into one row per account, with a null date and a fixed narration. The net amount
                // goes in the credit column with its sign reversed. For example, debits of 500 and
                // credits of 200 give (500 - 200) * -1 = -300.
                lsbLedgerAMount.AppendFormat(
                "Select TBLCDSLLEDGER.CACCOUNTCODE as cAccountcode, Null As dledgerdate, 'DP Charges Transfered to Trading' As cledgernarration, " +
                @"'C' as cledgerdebitcredit,  0 as nledgerdebitamt,    sum(TBLCDSLLEDGER.NLEDGERDEBITAMT - TBLCDSLLEDGER.nledgercreditamt) * -1 as nledgercreditamt " +
                @" From TBLCDSLLEDGER, TBLCDSLCLMAST " +
                @" Where TBLCDSLLEDGER.NFIRMNUMBER =" + vFIRMNUMBER +
                @" And DLEDGERDATE >= TO_DATE('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') And DLEDGERDATE <= TO_DATE('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') " +
                @" And TBLCDSLLEDGER.nentrycode = 6 " +
                @" and TBLCDSLLEDGER.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                @" and TBLCDSLLEDGER.caccountcode = TBLCDSLCLMAST.cclientboid ");
                // The filter narrows this branch to the selected clients before its GROUP BY.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbLedgerAMount.AppendFormat("{0}", lcSqlStatement);
                }

                // Second branch: individual entries in the window, excluding codes 1, 5 and 6.
                // Code 6 is already summarised in the branch above. Code 1 entries of the year are
                // counted in the client query's opening balance, so they are also left out here.
                lsbLedgerAMount.AppendFormat(
                " Group By caccountcode " +
                " Union All " +
                " select TBLCDSLLEDGER.caccountcode,TBLCDSLLEDGER.dledgerdate, TBLCDSLLEDGER.cledgernarration, " +
                " TBLCDSLLEDGER.cledgerdebitcredit,TBLCDSLLEDGER.nledgerdebitamt,TBLCDSLLEDGER.nledgercreditamt " +
                " From TBLCDSLLEDGER, TBLCDSLCLMAST " +
                " where TBLCDSLLEDGER.nfirmnumber = " + vFIRMNUMBER +
                " and dledgerdate >= to_date('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') and dledgerdate <= to_date('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') " +
                " and TBLCDSLLEDGER.nentrycode <> 5 And TBLCDSLLEDGER.nentrycode <> 6 and TBLCDSLLEDGER.nentrycode <> 1 " +
                " and TBLCDSLLEDGER.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                " and TBLCDSLLEDGER.caccountcode = TBLCDSLCLMAST.cclientboid ");
                // The filter again goes before the next "union all", since each branch has its own
                // WHERE.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbLedgerAMount.AppendFormat("{0}", lcSqlStatement);
                }
                // Third branch: a zero placeholder row for each firm client that has no ledger
                // entry of any code in the window but has a bill dated between vDFROMDATE and
                // vDENDDATE. Every such client thus has at least one ledger row. Its bill check
                // uses vDENDDATE, not vDTODATE.
                lsbLedgerAMount.AppendFormat(
                "  union all " +
                "select  TBLCDSLCLMAST.cclientboid  as cAccountcode, " +
                "  Null As dledgerdate, ' ' As cledgernarration, 'C' as cledgerdebitcredit, 0 as nledgerdebitamt,  0 as nledgercreditamt " +
                " From   TBLCDSLCLMAST " +
                " Where TBLCDSLCLMAST.NFIRMNUMBER = " + vFIRMNUMBER +
                " and not exists(select 'x' from TBLCDSLLEDGER where (DLEDGERDATE >= TO_DATE('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') " +
                " And DLEDGERDATE <= TO_DATE('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy')) " +
                " and TBLCDSLCLMAST.nfirmnumber = TBLCDSLLEDGER.nfirmnumber " +

                "and TBLCDSLCLMAST.cclientboid = TBLCDSLLEDGER.caccountcode " +
                "  and TBLCDSLCLMAST.NFIRMNUMBER = " + vFIRMNUMBER + ") " +

                "and exists (select 'x' from TBLCDSLBILLSUMMARY where  " +
                "TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                "and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid " +

                "And (Dbilldate >= to_date('" + vDFROMDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') " +
                "and  Dbilldate <= to_date('" + vDENDDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy')) " +
                " and TBLCDSLBILLSUMMARY.NFIRMNUMBER = " + vFIRMNUMBER + ") ");
                // The filter limits the placeholder rows to the same client selection as the other
                // two branches.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbLedgerAMount.AppendFormat("{0}", lcSqlStatement);
                }
                // Oracle sorts nulls last in ascending order, so for each account the summary and
                // placeholder rows, which have null dates, follow the dated entries.
                lsbLedgerAMount.AppendFormat(" order by caccountcode, dledgerdate ");

                // Holding query, opening branch. When the two holding dates differ, quantities
                // held on the from-date are split by holding type: type 1 is free, 6, 10 and 11
                // are demat, 3 is pledge, and all other types are remat. A type with no rows sums
                // to null rather than 0.
                if (vdFromHoldingdate != vdToHoldingdate)
                {
                    lsbTransAmount.AppendFormat(
                    " Select TBLCDSLBOHOLDINGNEW.CCLIENTBOID,Trim(DPcdSL.FNCHKVALUE('Isin',TBLCDSLBOHOLDINGNEW.NFIRMNUMBER,TBLCDSLBOHOLDINGNEW.CISINCODE)) || ' / ' || TBLCDSLBOHOLDINGNEW.CISINCODE as CISIN, " +
                    " 'Opening Balance' As CPARTICULARS,0 As NTRANSNO,TO_DATE('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') As DTRANDATE, " +

                    " sum(case when nholdingtype = 1 then nholdingqty end) As NFREE, " +
                    " sum(case when nholdingtype in (6, 10, 11) then nholdingqty end) as NDEMAT, " +
                    " sum(case when nholdingtype not in (1, 3, 6, 10, 11) then nholdingqty end) AS NREMAT, " +
                    " sum(case when nholdingtype in (3) then nholdingqty end) As NPLEDGE, " +
                    " 0 As NCLRATE, 0 As NCHARGES,TBLCDSLBOHOLDINGNEW.nfirmnumber nfirmnumber,1 as nflag " +
                    " From TBLCDSLBOHOLDINGNEW, TBLCDSLCLMAST " +
                    " Where TBLCDSLBOHOLDINGNEW.NFIRMNUMBER = " + vFIRMNUMBER +
                    " and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid " +
                    " and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                    " And TBLCDSLBOHOLDINGNEW.DHOLDINGDATE = to_date('" + vdFromHoldingdate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ");

                }
                else
                {
                    // When both holding dates are equal, the opening row is written with zero
                    // quantities. It still appears once per client and ISIN held on that date, and
                    // only the closing row carries the real balance, so the same position is not
                    // shown twice.
                    lsbTransAmount.AppendFormat(
                    " Select TBLCDSLBOHOLDINGNEW.CCLIENTBOID,Trim(DPcdSL.FNCHKVALUE('Isin',TBLCDSLBOHOLDINGNEW.NFIRMNUMBER,TBLCDSLBOHOLDINGNEW.CISINCODE)) || ' / ' || TBLCDSLBOHOLDINGNEW.CISINCODE as CISIN, " +
                    " 'Opening Balance' As CPARTICULARS,0 As NTRANSNO,TO_DATE('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') As DTRANDATE, " +

                    " 0 As NFREE, " +
                    " 0 as NDEMAT, " +
                    " 0 AS NREMAT, " +
                    " 0 As NPLEDGE, " +
                    " 0 As NCLRATE, 0 As NCHARGES,TBLCDSLBOHOLDINGNEW.nfirmnumber nfirmnumber,1 as nflag " +
                    " From TBLCDSLBOHOLDINGNEW, TBLCDSLCLMAST " +
                    " Where TBLCDSLBOHOLDINGNEW.NFIRMNUMBER = " + vFIRMNUMBER +
                    " and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid " +
                    " and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                    " And TBLCDSLBOHOLDINGNEW.DHOLDINGDATE = to_date('" + vdFromHoldingdate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ");
                }

                // The filter sits before the GROUP BY in either form of the opening branch.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbTransAmount.AppendFormat("{0}", lcSqlStatement);
                }
                // The opening rows are grouped per client, firm and ISIN, with NFLAG 1. The
                // transaction branch that follows (NFLAG 2) shows credits as positive and debits
                // as negative quantities; for example, a debit of 100 becomes -100. Fee codes 38
                // and 27 get a label plus the DRN number; other codes show the description.
                // NCHARGES uses the manual rate when it is non-zero, otherwise the applied rate.
                lsbTransAmount.AppendFormat(" group by TBLCDSLBOHOLDINGNEW.cclientboid,TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLBOHOLDINGNEW.cisincode " +
                " Union All " +
                " Select TBLCDSLTRNHISTORYNEW.CCLIENTBOID,Trim(dpcdsl.FNCHKVALUE('Isin',TBLCDSLTRNHISTORYNEW.NFIRMNUMBER,TBLCDSLTRNHISTORYNEW.CISINCODE)) || ' / ' || TBLCDSLTRNHISTORYNEW.CISINCODE as CISIN, " +
                " decode(TBLCDSLTRNHISTORYNEW.nfeescode, 38, 'Demat Setup ' || to_char(TBLCDSLTRNHISTORYNEW.NDRNNUMBER), 27, 'Demat Rejection ' || to_char(TBLCDSLTRNHISTORYNEW.NDRNNUMBER),trim(TBLCDSLTRNHISTORYNEW.ccdsldescription)) As cPARTICULARS, " +
                " TBLCDSLTRNHISTORYNEW.ncdsltransactionno As NTRANSNO,TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE As dTRANDATE, DECODE(CDRCR, 'C', NQUANTITY, -1 * NQUANTITY) As NFREE, " +
                " 0 As NDEMAT, 0 AS NREMAT, 0 As NPLEDGE,0 as NCLRATE, " +
                " decode(TBLCDSLTRNHISTORYNEW.nmanualrate,0,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED,TBLCDSLTRNHISTORYNEW.nmanualrate) as NCHARGES, " +
                " TBLCDSLTRNHISTORYNEW.nfirmnumber as NFIRMNUMBER,2 as NFLAG " +
                " From TBLCDSLTRNHISTORYNEW, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCLMAST " +
                " Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = " + vFIRMNUMBER );

                // The transaction window is inclusive at both ends and uses the ledger start and
                // end dates.
                lsbTransAmount.AppendFormat(" And (DTRANSACTIONDATE >= to_date('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ");
                lsbTransAmount.AppendFormat(" And DTRANSACTIONDATE <= to_date('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy')) ");

                // Keeps only transactions whose fee code is outside the listed set and that are
                // flagged for inclusion, for clients whose back-office row has COMITBILL 'N'.
                lsbTransAmount.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid " +
                 " and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber and(TBLCDSLTRNHISTORYNEW.nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) " +

                " and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION = 'Y') " +
                " and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid " +
                " and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber " +
                " and (TBLCDSLCLBACKOFFDETAILS.COMITBILL = 'N') ");
                // The filter is appended after the back-office join conditions of the movement
                // branch.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbTransAmount.AppendFormat("{0}", lcSqlStatement);
                }
                // Charge-only branch for the listed fee codes: quantities are zero and only
                // NCHARGES carries a value. These rows are not tested for the inclusion flag
                // themselves, but the client must have at least one included transaction in the
                // same window.
                lsbTransAmount.AppendFormat(" Union All " +
                " Select TBLCDSLTRNHISTORYNEW.CCLIENTBOID,Trim(DPcdsl.FNCHKVALUE('Isin',TBLCDSLTRNHISTORYNEW.NFIRMNUMBER,TBLCDSLTRNHISTORYNEW.CISINCODE)) || ' / ' ||  TBLCDSLTRNHISTORYNEW.CISINCODE as CISIN, " +
                " TBLCDSLTRNHISTORYNEW.ccdsldescription As CPARTICULARS,TBLCDSLTRNHISTORYNEW.ncdsltransactionno As NTRANSNO, " +
                " TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE As DTRANDATE,0 As NFREE,0 As NDEMAT, 0 As NREMAT, 0 As NPLEDGE,0 As NCLRATE, " +
                " decode(TBLCDSLTRNHISTORYNEW.nmanualrate,0,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED, " +
                " TBLCDSLTRNHISTORYNEW.nmanualrate) As NCHARGES,TBLCDSLTRNHISTORYNEW.nfirmnumber as NFIRMNUMBER,2 as NFLAG " +
                " From TBLCDSLTRNHISTORYNEW, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCLMAST " +
                " Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = " + vFIRMNUMBER + "" +
                " And (DTRANSACTIONDATE >= to_date('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') And DTRANSACTIONDATE <= to_date('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')) " +
                " And TBLCDSLTRNHISTORYNEW.nfeescode  in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) " +
                " and exists (select 'X'  from TBLCDSLTRNHISTORYNEW " +
                " where TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                " and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid " +
                " and TBLCDSLTRNHISTORYNEW.nfirmnumber = " + vFIRMNUMBER + " " +
                " and TBLCDSLTRNHISTORYNEW.dtransactiondate >=to_date('" + vDLDSTARTDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate <=to_date('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') " +
                " and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION = 'Y') " +
                " and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid " +
                " and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber " +
                " and (TBLCDSLCLBACKOFFDETAILS.COMITBILL = 'N') " +
                " and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                " and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                // The filter limits the charge-only rows to the selected clients before the
                // closing branch is added.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbTransAmount.AppendFormat("{0}", lcSqlStatement);
                }
                // Closing branch, with NFLAG 3, splits the holdings on the to-holding date by the
                // same type rules as the opening branch. It is dated with the ledger end date.
                lsbTransAmount.AppendFormat(" union All " +
                " Select TBLCDSLBOHOLDINGNEW.CCLIENTBOID,Trim(DPcdSL.FNCHKVALUE('Isin',TBLCDSLBOHOLDINGNEW.NFIRMNUMBER,TBLCDSLBOHOLDINGNEW.CISINCODE)) || ' / ' || TBLCDSLBOHOLDINGNEW.CISINCODE as CISIN, " +
                 " 'Closing Balance' As CPARTICULARS,  0 As NTRANSNO, TO_DATE('" + vDLDENDDATE.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') As DTRANDATE, " +
                  " sum(case when nholdingtype = 1 then nholdingqty end) As NFREE, " +
                 " sum(case when nholdingtype in (6, 10, 11) then nholdingqty end) as NDEMAT, " +
                  " sum(case when nholdingtype not in (1, 3, 6, 10, 11) then nholdingqty end) AS NREMAT, " +
                  " sum(case when nholdingtype in (3) then nholdingqty end) As NPLEDGE, " +
                  " 0 As NCLRATE,0 As NCHARGES,TBLCDSLBOHOLDINGNEW.nfirmnumber as NFIRMNUMBER,3 as NFLAG " +
                  " From TBLCDSLBOHOLDINGNEW, TBLCDSLCLMAST Where TBLCDSLBOHOLDINGNEW.NFIRMNUMBER = " + vFIRMNUMBER +
                  " and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid " +
                  " And TBLCDSLBOHOLDINGNEW.DHOLDINGDATE = to_date('" + vdToHoldingdate.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy')");

                // The filter goes before the closing branch's GROUP BY, matching the opening
                // branch.
                if (!string.IsNullOrWhiteSpace(lcSqlStatement))
                {
                    lsbTransAmount.AppendFormat("{0}", lcSqlStatement);
                }
                // ORDER BY uses column positions: 1 is BO id, 2 the ISIN text, 5 the date and 13
                // NFLAG. On the same date, opening rows (1) sort before movements (2), and
                // movements before closing rows (3). Adding or moving select columns changes what
                // these positions point at.
                lsbTransAmount.AppendFormat(" group by TBLCDSLBOHOLDINGNEW.cclientboid,TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLBOHOLDINGNEW.cisincode " +
                " Order By 1, 2, 5, 13 ");
                // Notes query: all rows of the firm with ncode 3. The firm number is an int, so it
                // needs no quoting.
                lcSqlnoteration = string.Format("select * from tblcdslnotes where nfirmnumber={0} and ncode=3 ", vFIRMNUMBER);
                // Only these output types run the procedure. For any other type the DataSet stays
                // empty, but lcErrorMessage is still set to "OK" followed by the SQL.
                if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "PDF" || vREPORTOUTPUTTYPE == "Digital" || vREPORTOUTPUTTYPE == "Digital" || vREPORTOUTPUTTYPE == "Print")
                {
                    // The procedure receives the SQL texts as input strings and the firm number as
                    // a number. The results come back through the ref cursors added below.
                    loCmd = OraConnection.GetStoredProcCommand("dpcdsl.pk_executequeryutils.sp_getclientholdingquery");
                    OraConnection.AddInParameter(loCmd, "infirmnumber", DbType.Int64, vFIRMNUMBER);
                    OraConnection.AddInParameter(loCmd, "icclientaddr", DbType.String, lsbClientAddr);
                    OraConnection.AddInParameter(loCmd, "icholdingsql1", DbType.String, lsbpending);
                    // The second holding input is always a single space.
                    OraConnection.AddInParameter(loCmd, "icholdingsql2", DbType.String, " ");
                    OraConnection.AddInParameter(loCmd, "icclientledger", DbType.String, lsbLedgerAMount);
                    OraConnection.AddInParameter(loCmd, "icreportnote", DbType.String, lsbTransAmount);
                    OraConnection.AddInParameter(loCmd, "icclientaddr", DbType.String, lcSqlnoteration);

                    // Five output cursors are added in a fixed order, which the table name list
                    // below follows.
                    DALDatabase.AddCursor(loCmd, "cur_out_first_table");
                    DALDatabase.AddCursor(loCmd, "cur_out_second_table");
                    DALDatabase.AddCursor(loCmd, "cur_out_third_table");
                    DALDatabase.AddCursor(loCmd, "cur_out_fourth_table");
                    DALDatabase.AddCursor(loCmd, "cur_out_fifth_table");
                    // The names are matched to the returned result sets in order, so the first is
                    // TblClient and the fifth TBLCDSLREPORTNote. Reordering either list changes
                    // which table gets which name.
                    laTableNames = new string[] { "TblClient", "TblBillFirst", "TBLCDSLLEDGER", "TblHold", "TBLCDSLREPORTNote" };
                    // Fills loDataset in place through the database helper, so the same object is
                    // returned below.
                    OraConnection.LoadDataSet(loCmd, loDataset, laTableNames);
                }

                // On success, lcErrorMessage holds "OK" followed directly by the four query texts,
                // concatenated with no separator between them.
                lcErrorMessage = "OK" +
                lsbClientAddr.ToString() +
                  lsbpending.ToString() +
                  lsbLedgerAMount +
                lsbTransAmount;

            }
            catch (Exception Ex)
            {
                // Overwrites lcErrorMessage with the exception's stack trace, so any earlier value
                // is lost.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                // With lbReturnError set, only a line break and the label "Query : " are added
                // after the stack trace.
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + lsbClientAddr + lsbpending + lsbLedgerAMount + lsbTransAmount;
                }
                // A bare throw rethrows the same exception with its original stack, so the caller
                // sees both the exception and the message set above.
                throw;
            }
            return loDataset;
        }

        #endregion Comb-Bills Reports

    }
}
