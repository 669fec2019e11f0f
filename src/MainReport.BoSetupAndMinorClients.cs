/*
 * Builds and runs four Oracle report queries over client, nominee and branch master data for one
 * firm, each returning a DataTable. Every report method follows the same path: optional filters
 * are gathered as SQL text from the caller's range, list and branch-restriction arguments, then
 * appended to a fixed SELECT and run through ExecuteDataTable. Text values pass through
 * EscapeSqlLiteral, comma lists through BuildSqlInList and month counts through FormatMonthCount
 * before they reach the query text. Each method writes OK to the ref message on success, or the
 * stack trace and query on failure, and then returns null instead of throwing.
 */
using Ionic.Zip;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Remoting;
using System.Xml.Schema;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region "For BO Flat"
        /// <summary>
        /// Lists clients whose account opening date falls between vFromdate and vTodate, with
        /// branch, status, first holder name, a one-line address, pin, mobile and father or husband
        /// name. Each optional filter applies only when its inputs are non-blank and its flag is
        /// set. A vCISMINOR of exactly "Y" keeps only clients 216 months old or younger. Returns
        /// null on any failure, with the reason in lcErrorMessage.
        /// </summary>
        public System.Data.DataTable GetBoSetup(
            long vFirmnumber,
            DateTime vFromdate,
            DateTime vTodate,
            string vCBRANCHCODE,
            string vCFROMCLIENTNAME,
            string vCTOCLIENTNAME,
            bool vALPHA,
            string vCFROMCLIENTID,
            string vCTOCLIENTID,
            bool vCODE,
            string vUDSClients,
            bool vNONE,
            string vCISMINOR,
            int vNSORTORDER,
            string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false
            )
        {
            System.Data.DataTable dt = null;
            string strSql = string.Empty;
            // strAppend collects the filters and then the sort clause. It is added after every
            // fixed condition, so its ORDER BY ends the statement.
            string strAppend = string.Empty;

            try
            {

                // A blank or null branch code adds no branch filter.
                if (!string.IsNullOrWhiteSpace(vCBRANCHCODE))
                {
                    strAppend += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlLiteral(vCBRANCHCODE));
                }


                // The non-short-circuit & still evaluates without error, because
                // IsNullOrWhiteSpace accepts null. A name range applies only when both bounds are
                // non-blank and vALPHA is true. With one bound blank, no name filter is added at
                // all. Both ends are inclusive string comparisons.
                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vCTOCLIENTNAME)) & vALPHA == true)
                {
                    strAppend += string.Format(" And (TBLCDSLCLMAST.cclientname >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTNAME));
                    strAppend += string.Format(" And TBLCDSLCLMAST.cclientname <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTNAME));

                }

                // The same rule holds for the BO id range under vCODE. For example, bounds A100
                // and A199 keep every cclientboid that sorts between them, both ends included.
                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTID) & !string.IsNullOrWhiteSpace(vCTOCLIENTID)) & vCODE == true)
                {
                    strAppend += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTID));
                    strAppend += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTID));
                }

                // vUDSClients is a comma list, with or without surrounding parentheses or quotes.
                // BuildSqlInList rebuilds it into a quoted IN list.
                if (!string.IsNullOrWhiteSpace(vUDSClients) & vNONE == true)
                {
                    strAppend += string.Format(" And  TBLCDSLCLMAST.cclientboid  in {0} ", BuildSqlInList(vUDSClients));
                }









                // Only the exact text "Y" restricts rows to the operator's branches; "y" or null
                // adds no restriction.
                if (vIsBranch == "Y")
                {


                    // The parenthesis opened here is closed by the next append, so the two
                    // statements must stay together. These branches come from the operator's rows
                    // for the given financial year and firm.
                    strAppend += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));


                    // UNION adds the sub-branches the operator may log in to, where Callowdplogin
                    // = 'Y', and drops codes that both sources return.
                    strAppend += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));


                }




                // Sort order values other than 0 to 3 add no ORDER BY, so the row order is left to
                // Oracle.
                switch (vNSORTORDER)
                {
                    case 0:
                        strAppend += string.Format(" order by TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 1:
                        strAppend += string.Format(" order by TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 2:
                        // Orders 2 and 3 sort by account opening date first, with name or BO id as
                        // the tie breaker.
                        strAppend += string.Format(" order by TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE, TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 3:
                        strAppend += string.Format(" order by TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE, TBLCDSLCLMAST.cclientboid ");
                        break;
                }

                // The column aliases in this SELECT become the DataTable column names that callers
                // read.
                strSql = "select  TBLCDSLCLMAST.cclientboid as CClientBOID, TBLCDSLCLMAST.cclientname as CClientName, TBLCDSLCLDETAILS.CITPANNUMBER as CITPANNUMBER,TBLCDSLCLMAST.CLDCLIENTCODE,TBLCDSLCLMAST.cbranchcode ,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.CGROUPCODE, ";
                // Opening and closing dates come back as dd/MM/yyyy text rather than as date
                // values.
                strSql += " to_char(TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE,'dd/MM/yyyy') as DACCOUNTOPENINGDATE, ";
                strSql += " to_char(TBLCDSLCLDETAILS.DACCOUNTCLOSINGDATE,'dd/MM/yyyy') as DACCOUNTCLOSINGDATE, ";
                strSql += " TBLCDSLCUSTSTHOLDER.cShfirstname as CSHFIRSTNAME, cclientstatus, TBLCDSLBRMAST.cbranchname as CBranchName, ";
                strSql += " TBLCDSLDPSTATUS.cdpstatusdescription as cdpstatusdescription, TBLCDSLDPSTATUS.cdpstatus as cdpstatus, ";
                strSql += " TBLCDSLCLDETAILS.cminorstatus,TBLCDSLCLDETAILS.ddateofbirth, ";

                strSql += " case  when TBLCDSLCLDETAILS.ddateofbirth = null then null ";
                // 216 months is 18 years. A client 200 months old gets the birth date plus 216
                // months as dd/mm/yyyy text, while a client 217 months old gets null.
                strSql += " when MONTHS_BETWEEN(sysdate,TBLCDSLCLDETAILS.ddateofbirth)<=216 then to_char(add_months(TBLCDSLCLDETAILS.ddateofbirth, 18 * 12),'dd/mm/yyyy') ";
                strSql += " else null end as cmajordate,TBLCDSLCLDETAILS.CCLIENTTELEPHONENO , ";
                // In Oracle '' is null, so nvl(...,'') leaves a missing part null, and || treats
                // that null as empty. A missing part therefore leaves two adjacent spaces instead
                // of nulling the whole address.
                strSql += " trim(initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1, '')))||' '|| ";
                strSql += " trim(initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2, '')))||' '|| ";
                strSql += " trim(initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3, '')))||' '|| ";
                strSql += " trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity, '')))||' '|| ";
                strSql += " trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate, ' ')))||' '|| ";
                strSql += " trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry, ' '))) as caddr, ";
                strSql += " trim(nvl(TBLCDSLCLDETAILS.cclientpincode, ' ')) as cpin, ";
                strSql += " TBLCDSLCLBACKOFFDETAILS.cmobilenumber1 as cmob, ";
                strSql += " trim(initcap(nvl(TBLCDSLCLDETAILS.cfatherhusbandname, ' '))) as cfathernm ";
                strSql += " From TBLCDSLCLMAST, TBLCDSLCLDETAILS,TBLCDSLCUSTSTHOLDER,TBLCDSLBRMAST,TBLCDSLDPSTATUS,TBLCDSLCLBACKOFFDETAILS  Where ";
                // Branch master, details and back-office details are inner joins, so a client
                // missing any of them is left out. Holder and status use (+) outer joins, so a
                // missing row gives null columns instead of dropping the client.
                strSql += " TBLCDSLCLMAST.cbranchcode = TBLCDSLBRMAST.cbranchcode And TBLCDSLCLMAST.nfirmnumber = TBLCDSLBRMAST.nfirmnumber and  ";
                strSql += " TBLCDSLCLMAST.cclientboid=TBLCDSLCUSTSTHOLDER.cclientboid(+)  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCUSTSTHOLDER.nfirmnumber(+) and ";
                strSql += " TBLCDSLCLMAST.cclientstatus=TBLCDSLDPSTATUS.cdpstatus(+) And ";
                strSql += " TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and ";
                strSql += " TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and ";
                strSql += string.Format(" TBLCDSLCLMAST.nfirmnumber={0} and ", vFirmnumber);
                // Both bounds carry no time of day, so the upper bound is midnight at the start of
                // vTodate. The range is inclusive at both ends.
                strSql += string.Format(" (TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE>=to_Date('{0}','dd/mm/yyyy') and TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE<=to_Date('{1}','dd/mm/yyyy'))", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy"));

                // The minor filter must be added before strAppend, because the ORDER BY inside
                // strAppend has to come last.
                if (vCISMINOR == "Y")
                {
                    strSql += " and MONTHS_BETWEEN(sysdate,TBLCDSLCLDETAILS.ddateofbirth)<=216 ";
                }
                if (!string.IsNullOrWhiteSpace(strAppend))
                {
                    strSql += string.Format("{0}", strAppend);
                }

                // With lbReturnError set, the query text follows OK directly, with no separator.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + strSql.ToString();
                }

                dt = ExecuteDataTable(strSql.ToString());
            }
            catch (Exception ex)
            {
                {
                    // The exception is not rethrown. The caller receives null and must read
                    // lcErrorMessage, which starts with the stack trace and ends with the query.
                    lcErrorMessage = ex.StackTrace.ToString() + " " + strSql.ToString();
                    return null;
                }
            }
            finally
            {
                // Clearing the locals has no effect on the table that is returned.
                strSql = string.Empty;
                strAppend = string.Empty;
            }
            return dt;
        }
        #endregion

        #region "For Nonminor nominee" 
        /// <summary>
        /// Lists nominees with a recorded minor birth date who turn 18, that is birth date plus 216
        /// months, between vFromdate and vFromdate plus the month count in vEXCHANGEID. Each row
        /// gives the nominee's age at vFromdate split into years, months and days. Filters follow
        /// the same rules as GetBoSetup, but only sort orders 0 and 1 are handled. If vEXCHANGEID
        /// is not a plain number, FormatMonthCount throws and the method returns null.
        /// </summary>
        public System.Data.DataTable GetNomineeMinor(
            long vFirmnumber,
            DateTime vFromdate,
            string vCBRANCHCODE,
            string vCFROMCLIENTNAME,
            string vCTOCLIENTNAME,
            bool vALPHA,
            string vCFROMCLIENTID,
            string vCTOCLIENTID,
            bool vCODE,
            string vUDSClients,
            bool vNONE, string vEXCHANGEID,
            int vNSORTORDER,
            string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false
            )
        {
            System.Data.DataTable dt = null;
            string strSql = string.Empty;
            string strAppend = string.Empty;

            try
            {

                if (!string.IsNullOrWhiteSpace(vCBRANCHCODE))
                {
                    strAppend += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlLiteral(vCBRANCHCODE));
                }


                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vCTOCLIENTNAME)) & vALPHA == true)
                {
                    strAppend += string.Format(" And (TBLCDSLCLMAST.cclientname >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTNAME));
                    strAppend += string.Format(" And TBLCDSLCLMAST.cclientname <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTNAME));

                }

                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTID) & !string.IsNullOrWhiteSpace(vCTOCLIENTID)) & vCODE == true)
                {
                    strAppend += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTID));
                    strAppend += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTID));
                }

                if (!string.IsNullOrWhiteSpace(vUDSClients) & vNONE == true)
                {
                    strAppend += string.Format(" And  TBLCDSLCLMAST.cclientboid  in {0} ", BuildSqlInList(vUDSClients));
                }












                if (vIsBranch == "Y")
                {


                    strAppend += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));


                    strAppend += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));


                }



                // Only 0 and 1 add an ORDER BY; any other value leaves the row order to Oracle.
                switch (vNSORTORDER)
                {
                    case 0:
                        strAppend += string.Format(" order by TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 1:
                        strAppend += string.Format(" order by TBLCDSLCLMAST.cclientboid ");
                        break;

                }

                strSql = "select tblcdslcustnominee.cclientboid,tblcdslclmast.cclientname, ";
                // Nominee numbers other than 1, 2 or 3 fall through the CASE and give a null
                // cnomineestatus.
                strSql += " case when tblcdslcustnominee.nnomineeno = 1 then   '1st Holder' ";
                strSql += "  when tblcdslcustnominee.nnomineeno = 2 then   '2nd Holder' ";
                strSql += "  when tblcdslcustnominee.nnomineeno = 3 then '3rd Holder'  end as cnomineestatus, ";
                strSql += " tblcdslcustnominee.dminordateofbirth, tblcdslcustnominee.cminor, ";
                // The age parts are worked out from MONTHS_BETWEEN at vFromdate. For 100.5 months,
                // years is trunc(100.5 / 12) = 8 and mnths is trunc(mod(100.5, 12)) = 4.
                strSql += string.Format("  trunc(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),  tblcdslcustnominee.dminordateofbirth) / 12) as years, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format(" trunc(mod(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),    tblcdslcustnominee.dminordateofbirth),  12)) as mnths, ", vFromdate.ToString("dd/MM/yyyy"));
                // days is the count of days left after adding the whole months (100 in that
                // example) back onto the birth date.
                strSql += string.Format("  trunc(trunc(to_date('{0}','dd/mm/yyyy') ) - add_months(tblcdslcustnominee.dminordateofbirth, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format(" trunc(months_between(trunc(to_date('{0}','dd/mm/yyyy') ), tblcdslcustnominee.dminordateofbirth)))) as days, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += " add_months(tblcdslcustnominee.dminordateofbirth,  216  ) as majordob, ";
                strSql += "  tblcdslclmast.cbranchcode, tblcdslclmast.cfamilycode, tblcdslclmast.cldclientcode ";
                strSql += " from tblcdslcustnominee, tblcdslclmast ";
                strSql += string.Format(" where tblcdslcustnominee.nfirmnumber = {0} ", vFirmnumber);
                strSql += "   and tblcdslcustnominee.cclientboid = tblcdslclmast.cclientboid ";
                strSql += "   and tblcdslcustnominee.nfirmnumber = tblcdslclmast.nfirmnumber ";
                strSql += "   and tblcdslcustnominee.dminordateofbirth is not null ";
                // Nominees who turned 18 before vFromdate are excluded, because the lower bound is
                // vFromdate itself. For a month count of 6, the window runs from vFromdate to six
                // months later, with both ends included.
                strSql += " and add_months(tblcdslcustnominee.dminordateofbirth, 216  ) between ";
                // FormatMonthCount turns vEXCHANGEID into a bare number, which is written unquoted
                // into add_months.
                strSql += string.Format(" trunc(to_date('{0}','dd/mm/yyyy') ) and add_months(trunc(to_date('{1}','dd/mm/yyyy')), {2} ) ", vFromdate.ToString("dd/MM/yyyy"), vFromdate.ToString("dd/MM/yyyy"), FormatMonthCount(vEXCHANGEID));

                // The ORDER BY in strAppend ends up at the very end of the query, since nothing is
                // appended after it.
                if (!string.IsNullOrWhiteSpace(strAppend))
                {
                    strSql += string.Format("{0}", strAppend);
                }

                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + strSql.ToString();
                }

                dt = ExecuteDataTable(strSql.ToString());
            }
            catch (Exception ex)
            {
                {
                    // Any failure, including a bad month count, returns null here without
                    // rethrowing.
                    lcErrorMessage = ex.StackTrace.ToString() + " " + strSql.ToString();
                    return null;
                }
            }
            finally
            {
                strSql = string.Empty;
                strAppend = string.Empty;
            }
            return dt;
        }
        #endregion

        #region "For minor" 
        /// <summary>
        /// Lists clients with a birth date in two groups. 'Future' covers clients turning 18
        /// between vFromdate and vFromdate plus the vEXCHANGEID month count. 'Pending ' covers
        /// clients whose 18th birthday is on or before vFromdate. The age columns and filters
        /// follow GetNomineeMinor.
        /// </summary>
        public System.Data.DataTable GetMinorclient(
            long vFirmnumber,
            DateTime vFromdate,
            string vCBRANCHCODE,
            string vCFROMCLIENTNAME,
            string vCTOCLIENTNAME,
            bool vALPHA,
            string vCFROMCLIENTID,
            string vCTOCLIENTID,
            bool vCODE,
            string vUDSClients,
            bool vNONE, string vEXCHANGEID,
            int vNSORTORDER, string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false
            )
        {
            System.Data.DataTable dt = null;
            string strSql = string.Empty;
            string strAppend = string.Empty;
            // The sort is kept apart from strAppend because strAppend is repeated in both halves
            // of the UNION, and ORDER BY may only follow the last branch.
            string strSort = string.Empty;

            try
            {

                if (!string.IsNullOrWhiteSpace(vCBRANCHCODE))
                {
                    strAppend += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlLiteral(vCBRANCHCODE));
                }


                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vCTOCLIENTNAME)) & vALPHA == true)
                {
                    strAppend += string.Format(" And (TBLCDSLCLMAST.cclientname >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTNAME));
                    strAppend += string.Format(" And TBLCDSLCLMAST.cclientname <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTNAME));

                }

                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTID) & !string.IsNullOrWhiteSpace(vCTOCLIENTID)) & vCODE == true)
                {
                    strAppend += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeSqlLiteral(vCFROMCLIENTID));
                    strAppend += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeSqlLiteral(vCTOCLIENTID));
                }

                if (!string.IsNullOrWhiteSpace(vUDSClients) & vNONE == true)
                {
                    strAppend += string.Format(" And  TBLCDSLCLMAST.cclientboid  in {0} ", BuildSqlInList(vUDSClients));
                }















                if (vIsBranch == "Y")
                {


                    strAppend += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));


                    strAppend += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));


                }




                switch (vNSORTORDER)
                {
                    case 0:
                        // The sort uses bare output column names, which Oracle resolves against
                        // the columns of the union's result.
                        strSort = string.Format(" order by cclientname, cclientboid ");
                        break;
                    case 1:
                        strSort = string.Format(" order by cclientboid ");
                        break;

                }

                // 'Future' and 'Pending ', with its trailing space, are the cstatus values that
                // callers see.
                strSql = "select tblcdslcldetails.cclientboid, tblcdslclmast.cclientname, tblcdslcldetails.ddateofbirth,tblcdslcldetails.cminorstatus as  cminor, ";
                strSql += " 'Future' as cstatus, ";
                strSql += string.Format("  trunc(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),  tblcdslcldetails.ddateofbirth) / 12) as years, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format(" trunc(mod(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),    tblcdslcldetails.ddateofbirth),  12)) as mnths, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format("  trunc(trunc(to_date('{0}','dd/mm/yyyy') ) - add_months(tblcdslcldetails.ddateofbirth, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format(" trunc(months_between(trunc(to_date('{0}','dd/mm/yyyy') ), tblcdslcldetails.ddateofbirth)))) as days, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += " add_months(tblcdslcldetails.ddateofbirth,  216  ) as majordob, ";
                strSql += "  tblcdslclmast.cbranchcode, tblcdslclmast.cfamilycode, tblcdslclmast.cldclientcode ";
                strSql += " from tblcdslcldetails, tblcdslclmast ";
                strSql += string.Format(" where tblcdslcldetails.nfirmnumber = {0} ", vFirmnumber);
                strSql += "   and tblcdslcldetails.cclientboid = tblcdslclmast.cclientboid ";
                strSql += "   and tblcdslcldetails.nfirmnumber = tblcdslclmast.nfirmnumber ";
                strSql += "   and tblcdslcldetails.ddateofbirth is not null ";
                strSql += " and add_months(tblcdslcldetails.ddateofbirth, 216  ) between ";
                strSql += string.Format(" trunc(to_date('{0}','dd/mm/yyyy') ) and add_months(trunc(to_date('{1}','dd/mm/yyyy')), {2} ) ", vFromdate.ToString("dd/MM/yyyy"), vFromdate.ToString("dd/MM/yyyy"), FormatMonthCount(vEXCHANGEID));

                // The filters are added to each branch separately, so a client filtered out of one
                // half is filtered out of the other as well.
                if (!string.IsNullOrWhiteSpace(strAppend))
                {
                    strSql += string.Format("{0}", strAppend);
                }

                // UNION only merges rows that are identical across both branches, and cstatus
                // differs between them. A client whose 18th birthday equals vFromdate meets both
                // conditions and appears twice, once as Future and once as Pending.
                strSql += "  union ";
                strSql += " select tblcdslcldetails.cclientboid, tblcdslclmast.cclientname, tblcdslcldetails.ddateofbirth,tblcdslcldetails.cminorstatus as  cminor,'Pending ' as cstatus,  ";
                strSql += string.Format("  trunc(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),  tblcdslcldetails.ddateofbirth) / 12) as years, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format(" trunc(mod(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),    tblcdslcldetails.ddateofbirth),  12)) as mnths, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format("  trunc(trunc(to_date('{0}','dd/mm/yyyy') ) - add_months(tblcdslcldetails.ddateofbirth, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += string.Format(" trunc(months_between(trunc(to_date('{0}','dd/mm/yyyy') ), tblcdslcldetails.ddateofbirth)))) as days, ", vFromdate.ToString("dd/MM/yyyy"));
                strSql += " add_months(tblcdslcldetails.ddateofbirth,  216  ) as majordob, ";
                strSql += "  tblcdslclmast.cbranchcode, tblcdslclmast.cfamilycode, tblcdslclmast.cldclientcode ";
                strSql += " from tblcdslcldetails, tblcdslclmast ";
                strSql += string.Format(" where tblcdslcldetails.nfirmnumber = {0} ", vFirmnumber);
                strSql += "   and tblcdslcldetails.cclientboid = tblcdslclmast.cclientboid ";
                strSql += "   and tblcdslcldetails.nfirmnumber = tblcdslclmast.nfirmnumber ";
                strSql += "   and tblcdslcldetails.ddateofbirth is not null ";
                // This condition has no lower limit, so clients of any age past 18 are included.
                strSql += string.Format(" and add_months(tblcdslcldetails.ddateofbirth, 216  )<= trunc(to_date('{0}','dd/mm/yyyy') )  ", vFromdate.ToString("dd/MM/yyyy"), vFromdate.ToString("dd/MM/yyyy"), vEXCHANGEID);
                if (!string.IsNullOrWhiteSpace(strAppend))
                {
                    strSql += string.Format("{0}", strAppend);
                }
                // strSort must come after the second branch's filters so that it orders the whole
                // union.
                strSql += strSort;

                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + strSql.ToString();
                }

                dt = ExecuteDataTable(strSql.ToString());
            }
            catch (Exception ex)
            {
                {
                    // The failure is reported through lcErrorMessage and a null return, not an
                    // exception.
                    lcErrorMessage = ex.StackTrace.ToString() + " " + strSql.ToString();
                    return null;
                }
            }
            finally
            {
                strSql = string.Empty;
                strAppend = string.Empty;
            }
            return dt;
        }
        #endregion

        #region "For Branch Report"


        /// <summary>
        /// Returns the firm's branches with their addresses, filtered by code range, name range, a
        /// listed set or the operator's branches, and sorted by name or code. A vREPORTOUTPUTTYPE
        /// of "Preview" or "PDF" returns one combined address column. Any other value returns the
        /// address parts as separate columns.
        /// </summary>
        public System.Data.DataTable GetBranchData(
            long vFirmnumber,
            string vCFROMBRANCHCODE,
            string vCTOBRANCHCODE,
            string vCFROMBRANCHNAME,
            string vCTOBRANCHNAME,
            bool vBCODE,
            bool vBALPHA,
            string vCudsBranch,
            bool vBNONE,
            string vREPORTOUTPUTTYPE, string vCSORT,string vIsBranch,string vFinancialyear,string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Data.DataTable dt = null;
            string strSql = string.Empty;

            try
            {

                // For Preview and PDF, the per-part query is wrapped as subquery a. Its formatted
                // parts are then joined into a single cbranchaddress1, with each non-empty part
                // followed by chr(13).
                if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "PDF")
                {
                    // decode treats two nulls as equal, and '' is null in Oracle. So
                    // decode(x,'','',...) skips a null part entirely instead of leaving a bare
                    // line break.
                    strSql = "select a.nfirmnumber,a.cbranchcode,a.cbranchname,initcap(decode(a.cbranchaddress1,'','',trim(a.cbranchaddress1)||chr(13))||decode(a.cbranchaddress2,'','',trim(a.cbranchaddress2)||chr(13)) ";
                    strSql += " ||decode(a.cbranchaddress3,'','',trim(a.cbranchaddress3)||chr(13))||decode(a.cbranchcitypin,'','',trim(a.cbranchcitypin)||chr(13))   ";
                    strSql += " ||decode(a.cbranchstatecountry,'','',trim(a.cbranchstatecountry)||chr(13)) ";
                    strSql += " ||decode(a.cbranchphonefaxmail,'','',trim(a.cbranchphonefaxmail)||chr(13))) as cbranchaddress1 ";
                    strSql += " from ";
                    strSql += " (select nfirmnumber, cbranchcode, initcap(cbranchname) as cbranchname, initcap(trim(nvl(cbranchaddress1,''))) as cbranchaddress1,";
                    strSql += "initcap(trim(nvl(cbranchaddress2,''))) as cbranchaddress2,initcap(trim(nvl(cbranchaddress3,''))) as cbranchaddress3,";
                    // trim(nvl(x,' ')) turns a blank or null value into null, so a missing city or
                    // zip drops its label and comma. For example, city north town with zip 12345
                    // gives 'North Town,  Pin - 12345,'.
                    strSql += "initcap(trim(decode(trim(nvl(cbranchcity,' ')),'','',trim(initcap(nvl(cbranchcity,' ')))||', ')||decode(trim(nvl(CBRANCHZIP,' ')),'','',' Pin - '||trim(nvl(CBRANCHZIP,' '))||', '))) as cbranchcitypin,";
                    strSql += "initcap(trim( decode(trim(nvl(cbranchstate,' ')),'','',trim(initcap(nvl(cbranchstate,' ')))||', ')||decode(trim(nvl(cbranchcountry,' ')),'','', trim(nvl(cbranchcountry,' '))||', '))) as cbranchstatecountry  ,";
                    // Phone, fax and mail each appear with their label only when a value is
                    // present.
                    strSql += "trim(decode(trim(nvl(cbranchphone1,' ')),'','',' Phone : '||trim(nvl(cbranchphone1,' ')))||decode(trim(nvl(cbranchfax,' ')),'','',' Fax : '||trim(nvl(cbranchfax,' ')))||decode(trim(nvl(cbranchemail,' ')),'','',' Mail : '||trim(nvl(cbranchemail,' ')))) as cbranchphonefaxmail ";
                    strSql += "  from TBLCDSLBRMAST ) a ";
                    strSql += " where  ";
                    strSql += string.Format(" a.nfirmnumber= {0} ", vFirmnumber);
                }
                else
                {
                    // Here alias a is the base table itself, so later filters on a.cbranchname
                    // compare the stored name. In the Preview and PDF query they compare the
                    // initcap value from the subquery instead.
                    strSql = string.Format("select nfirmnumber, cbranchcode, initcap(cbranchname) as cbranchname, initcap(trim(nvl(cbranchaddress1,''))) as cbranchaddress1,initcap(trim(nvl(cbranchaddress2,''))) as cbranchaddress2,initcap(trim(nvl(cbranchaddress3,''))) as cbranchaddress3,initcap(trim(decode(trim(nvl(cbranchcity,' ')),'','',trim(initcap(nvl(cbranchcity,' ')))||', ')||decode(trim(nvl(CBRANCHZIP,' ')),'','',' Pin - '||trim(nvl(CBRANCHZIP,' '))||', '))) as cbranchcitypin,initcap(trim( decode(trim(nvl(cbranchstate,' ')),'','',trim(initcap(nvl(cbranchstate,' ')))||', ')||decode(trim(nvl(cbranchcountry,' ')),'','', trim(nvl(cbranchcountry,' '))||', '))) as cbranchstatecountry  ,trim(decode(trim(nvl(cbranchphone1,' ')),'','',' Phone : '||trim(nvl(cbranchphone1,' ')))||decode(trim(nvl(cbranchfax,' ')),'','',' Fax : '||trim(nvl(cbranchfax,' ')))||decode(trim(nvl(cbranchemail,' ')),'','',' Mail : '||trim(nvl(cbranchemail,' ')))) as cbranchphonefaxmail   from TBLCDSLBRMAST a where  a.nfirmnumber= {0} ", vFirmnumber);
                }

                // The filters are appended straight after the firm condition, which ends both
                // query shapes.
                if ((!string.IsNullOrWhiteSpace(vCFROMBRANCHCODE) & !string.IsNullOrWhiteSpace(vCTOBRANCHCODE)) & vBCODE == true)
                {
                    strSql += string.Format(" And (a.cbranchcode >= '{0}' ", EscapeSqlLiteral(vCFROMBRANCHCODE));
                    strSql += string.Format(" And a.cbranchcode <= '{0}' )", EscapeSqlLiteral(vCTOBRANCHCODE));
                }

                if ((!string.IsNullOrWhiteSpace(vCFROMBRANCHNAME) & !string.IsNullOrWhiteSpace(vCTOBRANCHNAME)) & vBALPHA == true)
                {
                    // Both bounds are padded with spaces to 40 characters before the inclusive
                    // comparison. rpad also cuts a longer bound down to 40 characters.
                    strSql += string.Format(" And (a.cbranchname >= rpad('{0}',40,' ') ", EscapeSqlLiteral(vCFROMBRANCHNAME));
                    strSql += string.Format(" And a.cbranchname <= rpad('{0}',40,' '))", EscapeSqlLiteral(vCTOBRANCHNAME));
                }

                if (!string.IsNullOrWhiteSpace(vCudsBranch) & vBNONE == true)
                {
                    strSql += string.Format(" And  a.cbranchcode in {0} ", BuildSqlInList(vCudsBranch));
                }

                if (vIsBranch == "Y")
                {


                    strSql += string.Format(" and a.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));


                    strSql += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));


                }

                // Only the exact text "Alphabet" sorts by name; anything else, including null,
                // sorts by code.
                if (!string.IsNullOrWhiteSpace(vCSORT) & vCSORT=="Alphabet")
                {
                    strSql += " order by cbranchname ";
                }
                else
                {
                    strSql += " order by cbranchcode ";
                }

                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + strSql.ToString();
                }

                dt = ExecuteDataTable(strSql.ToString());
            }
            catch (Exception ex)
            {
                {
                    // The failure is reported through lcErrorMessage and a null return, not an
                    // exception.
                    lcErrorMessage = ex.StackTrace.ToString() + " " + strSql.ToString();
                    return null;
                }
            }
            finally
            {
                strSql = string.Empty;
            }
            return dt;
        }

        #endregion

        /// <summary>
        /// Rebuilds a comma list into a parenthesised IN list. One pair of outer parentheses is
        /// removed, items are trimmed and empty items dropped. A single pair of surrounding quotes
        /// is stripped and doubled quotes are collapsed, then each item passes through
        /// EscapeSqlLiteral and is quoted again. For ('A1', B2,,'C3') the items are A1, B2 and C3.
        /// A quoted item containing a comma is split at that comma. A list with no items yields (),
        /// which Oracle rejects as invalid syntax.
        /// </summary>
        private static string BuildSqlInList(string list)
        {
            string inner = list.Trim();
            if (inner.StartsWith("(") && inner.EndsWith(")"))
            {
                inner = inner.Substring(1, inner.Length - 2);
            }
            var items = inner.Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Select(s => s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2).Replace("''", "'") : s)
                .Select(s => "'" + EscapeSqlLiteral(s) + "'");
            return "(" + string.Join(",", items) + ")";
        }

        /// <summary>
        /// Parses a month count with the invariant culture, allowing only a leading sign and a
        /// decimal point around the digits after trimming. The value is written back in invariant
        /// form, so " -3 " becomes -3. Thousands separators, exponents or letters throw
        /// FormatException, and null throws on Trim. The calling methods catch these exceptions and
        /// return null.
        /// </summary>
        private static string FormatMonthCount(string value)
        {
            return decimal.Parse(value.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
