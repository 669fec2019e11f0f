/*
 * Builds Oracle SQL text by string concatenation for four back-office reports and runs each one
 * through the inherited ExecuteDataTable, returning the resulting DataTable. Caller-supplied text
 * goes through EscapeSqlLiteral, and comma lists through ToSqlInList, before being placed inside
 * quoted literals or IN lists. Firm numbers and dates are formatted directly into the text. Every
 * public method reports through the ref lcErrorMessage: "OK" on success, or "Error : " plus the
 * stack trace on failure, with the query text added when lbReturnError is true. On failure
 * GetDataForDPC2, GetDataForDPF and GetDataForDPG1 return null, while GetBoDPC2Single rethrows.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {

        /// <summary>
        /// Turns a comma-separated list, with or without surrounding parentheses and quotes, into a
        /// quoted IN list. For "('A', B ,)", the outer parentheses are removed to leave "'A', B ,".
        /// Splitting gives 'A', B and a blank item. Each item is trimmed and loses its end quotes,
        /// the blank is dropped, and the rest are re-quoted to give ('A','B'). A list with no
        /// non-blank items yields (). The input must not be null because Trim is called on it, and
        /// callers only pass non-blank strings.
        /// </summary>
        private static string ToSqlInList(string values)
        {
            string lcList = values.Trim();
            // Both ends must be parentheses for them to be removed; "(A,B" keeps its bracket,
            // which then becomes part of the first item, giving ('(A','B').
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            // Trim('\'') removes quotes only at the ends of each item, so embedded quotes survive
            // and are doubled by EscapeSqlLiteral.
            var lcItems = lcList.Split(',')
                .Select(s => s.Trim().Trim('\'').Trim())
                .Where(s => s.Length > 0)
                .Select(s => "'" + EscapeSqlLiteral(s) + "'");
            return "(" + string.Join(",", lcItems) + ")";
        }

        /// <summary>
        /// Returns one row per client holding of an ISIN whose corporate action was set up between
        /// vFromdate and vTodate for the given firm, with the computed dividend value and client
        /// contact columns. Client filters are first gathered into lcClientWhereCondition and then
        /// appended to whichever of two query shapes is chosen, and vSORTORDER picks the ORDER BY.
        /// </summary>
        public DataTable GetDataForDPC2(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vFinancialyear,
                    string vBRANCHCODE, string vGROUPCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE,
                    string vFROMCLIENTNAME, string vTOCLIENTNAME, bool vALPHA, string vFROMCLIENTID, string vTOCLIENTID, bool vCODE,
                    string vUDSClients, bool vNONE, string vBoStatus, int vSORTORDER, string vREPORTOUTPUTTYPE,
                    string vBranchLogin, string vLoginName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Collects optional filters on TBLCDSLCLMAST. Each fragment starts with And, so any
            // combination can be chained and appended after the fixed join conditions.
            string lcClientWhereCondition = string.Empty;

            // Branch and group codes match exactly; a blank or null code adds no filter.
            if (!string.IsNullOrWhiteSpace(vBRANCHCODE)) { lcClientWhereCondition = lcClientWhereCondition + string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlLiteral(vBRANCHCODE)); }
            if (!string.IsNullOrWhiteSpace(vGROUPCODE)) { lcClientWhereCondition = lcClientWhereCondition + string.Format(" And TBLCDSLCLMAST.cgroupcode = '{0}' ", EscapeSqlLiteral(vGROUPCODE)); }
            // A range applies only when both bounds are non-blank. It is an inclusive string
            // comparison, so a family range of A to C also takes in a code such as B17. The pair
            // is parenthesised so it acts as one condition. The non-short-circuit & evaluates
            // every operand but gives the same result as && here.
            if ((!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE)))
            {
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSqlLiteral(vFROMFAMILYCODE));
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSqlLiteral(vTOFAMILYCODE));
            }

            // The name range is used only when vALPHA is true, even if both names are supplied.
            if ((!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME) & vALPHA))
            {
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" And (TBLCDSLCLMAST.cClientname >= '{0}' ", EscapeSqlLiteral(vFROMCLIENTNAME));
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" And TBLCDSLCLMAST.cClientname <= '{0}' )", EscapeSqlLiteral(vTOCLIENTNAME));
            }

            // The client-ID range is used only when vCODE is true, and Cclientboid is compared as
            // text rather than as a number.
            if ((!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID) & vCODE))
            {
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSqlLiteral(vFROMCLIENTID));
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSqlLiteral(vTOCLIENTID));
            }

            // A user-defined client list limits the report to exactly those IDs; for example,
            // "1201, 1202" becomes in ('1201','1202'). It is added to any range filters above
            // rather than replacing them.
            if (!string.IsNullOrWhiteSpace(vUDSClients))
            {
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", ToSqlInList(vUDSClients));
            }
            if (vBranchLogin == "Y")
            {
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vLoginName));
                lcClientWhereCondition = lcClientWhereCondition + string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vLoginName));
            }

            System.Text.StringBuilder lcQry = null;
            string lcQry1 = string.Empty;
            string lcErrMsg1 = string.Empty;
            try
            {
                lcQry = new StringBuilder();
                // Only the path where output is exactly "Screen" (case-sensitive) and a client
                // list is given skips the vBoStatus filter. Every other combination takes the else
                // branch, which applies that filter.
                if (!string.IsNullOrWhiteSpace(vUDSClients) && vREPORTOUTPUTTYPE == "Screen")
                {
                    lcQry.AppendFormat(" select TBLCDSLBOHOLDINGNEW.cclientboid, TBLCDSLCLDETAILS.ncustomerstatuscode,' ' as  ccustomerstatus , TBLCDSLBOHOLDINGNEW.cisincode, ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cisinshortname, ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.dsetupdate,     ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.ccatypedesc,    ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cisinsectype,   ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cisinissuername,");
                    lcQry.AppendFormat(" TBLCDSLISINCA.crtaname,       ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.ndivintamt,     ");
                    // ndivvalue is nholdingqty times ndivintamt; for example, 200 shares at 2.5
                    // give 500.
                    lcQry.AppendFormat(" (TBLCDSLBOHOLDINGNEW.nholdingqty * TBLCDSLISINCA.ndivintamt) as ndivvalue,");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cremarks, ");
                    lcQry.AppendFormat(" nvl(TBLCDSLCLMAST.cclientname, ' ') as cclientname, TBLCDSLCLMAST.cbranchcode as cbranchcode,  ");
                    lcQry.AppendLine(" initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,'')) as CCLIENTADDRESS1,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2,'')) as CCLIENTADDRESS2 , initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3,'')) as CCLIENTADDRESS3, ");
                    // cclientcityPin joins city and pincode, so city pune and pin 411001 give
                    // "Pune, Pin : 411001". When the city is null, decode yields nothing and the
                    // text starts at "Pin :".
                    lcQry.AppendLine(" initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY,initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,  decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,'')  AS cclientcityPin, ");
                    lcQry.AppendLine(" nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELEPHONENO, ");
                    lcQry.AppendLine(" nvl(TBLCDSLCLDETAILS.cclientfaxno,' ') as cclientfaxno, TBLCDSLCLDETAILS.cemailaddress,TBLCDSLCLBACKOFFDETAILS.cemailaddresscc,TBLCDSLCLBACKOFFDETAILS.cemailaddressbcc,TBLCDSLCLDETAILS.citpannumber,  ");
                    lcQry.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry ");
                    lcQry.AppendFormat("  from TBLCDSLBOHOLDINGNEW, TBLCDSLISINCA,tblcdslcldetails,tblcdslclbackoffdetails ,tblcdslclmast,tblcdslbrmast  ");
                    // The firm number and dates are formatted into the SQL text rather than bound
                    // as parameters.
                    lcQry.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                    // Only holdings recorded on the corporate action's setup date match, so a
                    // client with no holding row for that exact date does not appear.
                    lcQry.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = TBLCDSLISINCA.dsetupdate  ");
                    // Both date bounds are inclusive. C# writes each date as day/month/year, and
                    // to_date parses it with the matching Oracle mask.
                    lcQry.AppendFormat("  and TBLCDSLISINCA.dsetupdate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                    lcQry.AppendFormat("  and TBLCDSLISINCA.dsetupdate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    lcQry.AppendFormat("  and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISINCA.cisincode ");
                    // These joins are inner, so a holding is dropped if its client lacks a row in
                    // the master, details or back-office details table.
                    lcQry.AppendFormat("  and TBLCDSLBOHOLDINGNEW.cclientboid = tblcdslclmast.cclientboid ");
                    lcQry.AppendFormat("  and TBLCDSLBOHOLDINGNEW.nfirmnumber = tblcdslclmast.nfirmnumber ");
                    lcQry.AppendFormat("  and tblcdslclmast.cclientboid = tblcdslcldetails.cclientboid ");
                    lcQry.AppendFormat("  and tblcdslclmast.nfirmnumber = tblcdslcldetails.nfirmnumber ");
                    lcQry.AppendFormat("  and tblcdslclmast.cclientboid = tblcdslclbackoffdetails.cclientboid ");
                    lcQry.AppendFormat("  and tblcdslclmast.nfirmnumber = tblcdslclbackoffdetails.nfirmnumber ");
                    lcQry.AppendFormat("  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                    lcQry.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                    if (!string.IsNullOrWhiteSpace(lcClientWhereCondition))
                    {
                        lcQry.AppendFormat("{0}", lcClientWhereCondition);
                    }
                }
                else
                {
                    lcQry.AppendFormat(" select TBLCDSLBOHOLDINGNEW.cclientboid, TBLCDSLCLDETAILS.ncustomerstatuscode,' ' as  ccustomerstatus ,TBLCDSLBOHOLDINGNEW.cisincode, ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cisinshortname, ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.dsetupdate,     ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.ccatypedesc,    ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cisinsectype,   ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cisinissuername,");
                    lcQry.AppendFormat(" TBLCDSLISINCA.crtaname,       ");
                    lcQry.AppendFormat(" TBLCDSLISINCA.ndivintamt,     ");
                    lcQry.AppendFormat(" (TBLCDSLBOHOLDINGNEW.nholdingqty * TBLCDSLISINCA.ndivintamt) as ndivvalue,");
                    lcQry.AppendFormat(" TBLCDSLISINCA.cremarks, ");
                    lcQry.AppendFormat(" nvl(TBLCDSLCLMAST.cclientname, ' ') as cclientname, TBLCDSLCLMAST.cbranchcode as cbranchcode,  ");
                    lcQry.AppendLine(" initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,'')) as CCLIENTADDRESS1,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2,'')) as CCLIENTADDRESS2 , initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3,'')) as CCLIENTADDRESS3, ");
                    lcQry.AppendLine(" initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY,initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,  decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,'')  AS cclientcityPin, ");
                    lcQry.AppendLine(" nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELEPHONENO, ");
                    lcQry.AppendLine(" nvl(TBLCDSLCLDETAILS.cclientfaxno,' ') as cclientfaxno, TBLCDSLCLDETAILS.cemailaddress,TBLCDSLCLBACKOFFDETAILS.cemailaddresscc,TBLCDSLCLBACKOFFDETAILS.cemailaddressbcc,TBLCDSLCLDETAILS.citpannumber,  ");
                    lcQry.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry ");
                    lcQry.AppendFormat("  from TBLCDSLBOHOLDINGNEW, TBLCDSLISINCA,TBLCDSLCLMAST,TBLCDSLCLDETAILS,tblcdslclbackoffdetails,tblcdslbrmast ");
                    lcQry.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                    lcQry.AppendFormat("  and TBLCDSLISINCA.dsetupdate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                    lcQry.AppendFormat("  and TBLCDSLISINCA.dsetupdate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    lcQry.AppendFormat("  and TBLCDSLBOHOLDINGNEW.dholdingdate = TBLCDSLISINCA.dsetupdate  ");
                    // vBoStatus accepts the same list formats as ToSqlInList; for example, "1,2"
                    // becomes in ('1','2').
                    if (!string.IsNullOrWhiteSpace(vBoStatus))
                    {
                        lcQry.AppendFormat("  and TBLCDSLCLDETAILS.ncustomerstatuscode in {0}  ", ToSqlInList(vBoStatus));
                    }
                    lcQry.AppendFormat("  and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISINCA.cisincode ");
                    lcQry.AppendFormat("  and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid     ");
                    lcQry.AppendFormat("   and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber   ");
                    lcQry.AppendFormat("   and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid      ");
                    lcQry.AppendFormat("   and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber      ");
                    lcQry.AppendFormat("  and tblcdslclmast.cclientboid = tblcdslclbackoffdetails.cclientboid ");
                    lcQry.AppendFormat("  and tblcdslclmast.nfirmnumber = tblcdslclbackoffdetails.nfirmnumber ");
                    lcQry.AppendFormat("  and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                    lcQry.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                    if (!string.IsNullOrWhiteSpace(lcClientWhereCondition))
                    {
                        lcQry.AppendFormat("{0}", lcClientWhereCondition);
                    }
                }
                #region Sort Order
                // vSORTORDER values 0 to 7 select the ordering, and each one ends with cclientboid
                // as the final tiebreak. Any other value sorts the same way as 0.
                switch (vSORTORDER)
                {
                    case 0:
                        lcQry.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 1:
                        lcQry.AppendFormat(" Order By TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 2:
                        lcQry.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 3:
                        lcQry.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 4:
                        lcQry.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 5:
                        lcQry.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 6:
                        lcQry.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 7:
                        lcQry.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    default:
                        lcQry.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                        break;
                }
                #endregion

                // The message is set to OK before the query runs; if ExecuteDataTable throws, the
                // catch block overwrites it.
                lcErrorMessage = "OK";
                return base.ExecuteDataTable(lcQry.ToString());
            }
            catch (Exception Ex)
            {
                // The error text carries the stack trace, not the exception message. The query is
                // appended only when lbReturnError is true, and null is returned, so callers must
                // check the result for null or read lcErrorMessage.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQry.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// GetBoDPC2Single
        /// </summary>
        public DataTable GetBoDPC2Single(int vFirmnumber, string vFinancialyear, string vBoid, string vBranchLogin, string vLoginName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Lists client accounts with address, status and back-office flag columns. They are
            // filtered by firm, optionally by the branches the login may see, and by vBoid, which
            // is matched as an ID substring or, with the MOBILE# marker, as a name prefix.
            System.Text.StringBuilder lcQry = null;
            try
            {
                lcQry = new StringBuilder();

                // distinct removes duplicate rows the joins could produce. cHolding is always 'N',
                // and the cPTelindicator, cpclienttelephoneno and cPEmailAddress columns are
                // always a single space.
                lcQry.AppendLine(" select distinct TBLCDSLCLMAST.nFirmnumber,");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientBoId,  ");
                lcQry.AppendLine(" TBLCDSLCLMAST.cClientName,  ");
                lcQry.AppendLine(" TBLCDSLCLMAST.cBranchCode,  ");
                lcQry.AppendLine(" TBLCDSLCLMAST.cFamilyCode,  ");
                lcQry.AppendLine(" TBLCDSLCLMAST.cgroupcode, ");
                // cClientPOA comes from the tbltemp subquery; clients without a tbltemp row get
                // 'N' through nvl.
                lcQry.AppendLine(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA , ");
                lcQry.AppendLine(" 'N'  as cHolding, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientAddress1,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientAddress2, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientAddress3, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientCity,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientState,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientCountry,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientPincode,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cClientFaxno,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cITPanNumber, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cEmailAddress,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress1,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress2, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress3,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientcity, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientstate,  ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientCountry, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientPincode,  ");
                lcQry.AppendLine(" ' ' as cPTelindicator, ");
                lcQry.AppendLine(" ' ' as cpclienttelephoneno, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cPClientFaxno, ");
                lcQry.AppendLine(" ' ' as cPEmailAddress, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cCustomerCategorycode, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.nCustomerStatuscode, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, ");
                lcQry.AppendLine(" TBLCDSLCLDETAILS.cCustomereducationcode, ");
                lcQry.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiFacility, ");
                lcQry.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiestFacility, ");
                lcQry.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmittransactionstatement, ");
                lcQry.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement, ");
                lcQry.AppendLine(" nvl(TBLCDSLCLBACKOFFDETAILS.cOmitBill,'N') as cOmitBill , ");
                lcQry.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitTranstmtWhileBillPrn, ");
                lcQry.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cFreezaccount, ");
                lcQry.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cDigitalStatus ");
                lcQry.AppendLine(" from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS,  ");

                // tbltemp gives one row per firm and client. decode maps a null holder ID to 'N'
                // and any other value to 'Y'. max over each group then yields 'Y' if at least one
                // matching holder row exists, because 'Y' sorts after 'N'.
                lcQry.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                lcQry.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                lcQry.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                lcQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                // A firm number of zero or less leaves both this subquery and the outer query
                // unrestricted by firm.
                if (vFirmnumber > 0)
                {
                    lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                // Holder rows count only when cholder is '1' or 'FRH' and Cpoastatus is 'N'.
                lcQry.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                // The join to TBLCDSLCOMPANY keeps only clients whose firm has a company row.
                lcQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                lcQry.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                lcQry.AppendLine(" where TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                lcQry.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                lcQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                lcQry.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid ");
                lcQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                lcQry.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                // Clients whose ID equals their cdpinternalreferenceno are left out of the list.
                lcQry.AppendLine(" and TBLCDSLCLMAST.cclientboid != TBLCDSLCLMAST.cdpinternalreferenceno ");
                if (vFirmnumber > 0)
                {
                    lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                // For a branch login, where the flag is exactly "Y", clients are limited to branch
                // codes from a union of two sources: the operator's own tblCdslInetuser rows for
                // the financial year, and the operator's sub-branches marked Callowdplogin 'Y'.
                // The MOBILE# case adds a third source: users whose cldusers text contains the
                // login name anywhere, found through instr.
                if (vBranchLogin == "Y")
                {
                    // A branch login needs a non-null vBoid, because Contains is called on it here
                    // before the blank check below.
                    if (vBoid.Contains("MOBILE#"))
                    {
                        lcQry.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vLoginName));
                        lcQry.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'   ", vFirmnumber, EscapeSqlLiteral(vLoginName));
                        lcQry.AppendFormat(" union  select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and instr(tblCdslInetuser.cldusers,'{2}')>0  ) ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vLoginName));
                    }
                    else
                    {
                        // The IN subquery's opening parenthesis is closed only by the last
                        // fragment appended, so these fragments must stay together and in this
                        // order.
                        lcQry.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vLoginName));
                        lcQry.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vLoginName));
                    }
                }
                if (!string.IsNullOrWhiteSpace(vBoid))
                {
                    // MOBILE# switches from ID search to name search. Every occurrence of the
                    // marker is removed, so "MOBILE#RAM" gives cclientname like 'RAM%', a prefix
                    // match, and "MOBILE#" alone adds no name filter.
                    if (vBoid.Contains("MOBILE#"))
                    {
                        vBoid = vBoid.Replace("MOBILE#", "");
                        if (!string.IsNullOrWhiteSpace(vBoid))
                        {
                            lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientname like '{0}%' ", EscapeSqlLiteral(vBoid));
                        }
                    }
                    else
                    {
                        // Without the marker, vBoid may match anywhere in the client ID; for
                        // example, "4567" gives like '%4567%'.
                        lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientboid like '%{0}%' ", EscapeSqlLiteral(vBoid));
                    }
                }

                // Clients who share a name are ordered by ID.
                lcQry.AppendLine(" order by TBLCDSLCLMAST.cClientName,tblcdslcldetails.cclientboid");

                // On success the message is OK immediately followed by the full query text, even
                // when lbReturnError is false.
                lcErrorMessage = "OK" + lcQry.ToString();
                return base.ExecuteDataTable(lcQry.ToString());
            }
            catch (Exception Ex)
            {
                // Unlike the other methods, this one rethrows the exception after building the
                // message, so callers get an exception instead of a null result.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQry.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// DPF
        /// </summary>
        public DataTable GetDataForDPF(long vFirmnumber, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder lcQry = null;
            string lcQry1 = string.Empty;
            string lcErrMsg1 = string.Empty;
            try
            {
                lcQry = new StringBuilder();
                // Lists TBLCDSLDPF7 rows for the firm whose transaction date falls in the
                // inclusive range, adding the client name and ISIN short name.
                lcQry.AppendFormat(" select TBLCDSLDPF7.dtransactiondate, TBLCDSLDPF7.cclientboid, TBLCDSLCLMAST.cclientname, ");
                lcQry.AppendFormat(" TBLCDSLDPF7.cisincode, TBLCDSLISIN.cisinshortname, TBLCDSLDPF7.NQUANTITY, TBLCDSLDPF7.CDESCRIPTION ");
                lcQry.AppendFormat("  From TBLCDSLDPF7, TBLCDSLCLMAST, TBLCDSLISIN ");
                lcQry.AppendFormat("  where TBLCDSLDPF7.nfirmnumber = {0} ", vFirmnumber);
                lcQry.AppendFormat("  and TBLCDSLDPF7.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                // The client master join is inner, so a row whose client is missing from
                // TBLCDSLCLMAST is dropped.
                lcQry.AppendFormat(" and TBLCDSLDPF7.cclientboid = TBLCDSLCLMAST.cclientboid ");
                // The ISIN join uses Oracle's (+) outer join, so a row with an unknown ISIN still
                // appears, with a null short name.
                lcQry.AppendFormat("  and TBLCDSLDPF7.cisincode = TBLCDSLISIN.cisincode(+) ");
                lcQry.AppendFormat("  and TBLCDSLDPF7.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQry.AppendFormat("  and TBLCDSLDPF7.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // Rows are ordered by date, then client ID; rows with the same date and client
                // have no fixed order.
                lcQry.AppendFormat("  order by TBLCDSLDPF7.dtransactiondate, TBLCDSLDPF7.cclientboid ");
                lcErrorMessage = "OK";
                return base.ExecuteDataTable(lcQry.ToString());
            }
            catch (Exception Ex)
            {
                // Follows the same error handling as GetDataForDPC2: the stack trace, the query
                // only if requested, and a null result.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQry.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// DPG
        /// </summary>
        public DataTable GetDataForDPG1(long vFirmnumber, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder lcQry = null;
            string lcQry1 = string.Empty;
            string lcErrMsg1 = string.Empty;
            try
            {
                lcQry = new StringBuilder();
                // Lists TBLCDSLHIGHVALUE rows for the firm and inclusive date range, with the
                // counterparty, sequence, instruction reference and value columns, plus the client
                // name and ISIN short name.
                lcQry.AppendFormat(" select TBLCDSLHIGHVALUE.dtransactiondate,TBLCDSLHIGHVALUE.NSUBNUMBER,TBLCDSLHIGHVALUE.CSERIALNO, TBLCDSLHIGHVALUE.cclientboid, TBLCDSLCLMAST.cclientname, ");
                lcQry.AppendFormat(" TBLCDSLHIGHVALUE.cisincode, TBLCDSLISIN.cisinshortname, TBLCDSLHIGHVALUE.CCOUNTERDPID,TBLCDSLHIGHVALUE.CCOUNTERBOID,  TBLCDSLHIGHVALUE.NSEQUENCENO,TBLCDSLHIGHVALUE.CINSTRUCTIONREFERENCENO,TBLCDSLHIGHVALUE.NVALUE");
                lcQry.AppendFormat("  From TBLCDSLHIGHVALUE, TBLCDSLCLMAST, TBLCDSLISIN ");
                lcQry.AppendFormat("  where TBLCDSLHIGHVALUE.nfirmnumber = {0} ", vFirmnumber);
                lcQry.AppendFormat("  and TBLCDSLHIGHVALUE.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                // The client master join is inner, so rows without a matching client are dropped.
                lcQry.AppendFormat(" and TBLCDSLHIGHVALUE.cclientboid = TBLCDSLCLMAST.cclientboid ");
                // The ISIN join is an outer join, so an unknown ISIN leaves cisinshortname null
                // instead of removing the row.
                lcQry.AppendFormat("  and TBLCDSLHIGHVALUE.cisincode = TBLCDSLISIN.cisincode(+) ");
                lcQry.AppendFormat("  and TBLCDSLHIGHVALUE.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQry.AppendFormat("  and TBLCDSLHIGHVALUE.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // Rows are ordered by transaction date, then client ID.
                lcQry.AppendFormat("  order by TBLCDSLHIGHVALUE.dtransactiondate, TBLCDSLHIGHVALUE.cclientboid ");
                lcErrorMessage = "OK";
                return base.ExecuteDataTable(lcQry.ToString());
            }
            catch (Exception Ex)
            {
                // Same error handling as the other report methods: the stack trace, the optional
                // query text, and a null return.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQry.ToString();
                }
                return null;
            }
        }
    }
}
