/*
 * Builds Oracle SQL text for two depository reports and runs it through the base class's query
 * helpers. GetListForTranHoldReport builds a client-master query joined to detail, back-office and
 * status tables. It then adds one filter block chosen by the option string and returns the
 * DataTable from ExecuteDataTable. TransactionTypeData builds a WITH query that prepares the
 * latest corporate-action data per ISIN and a closing rate per ISIN and date. It joins these to
 * transaction history and hands the text to ExecuteQueryUsingThread under the name TblMain. Both
 * methods escape text arguments through SqlText and SqlTextList and report their status through
 * the ref message argument.
 */
using System;
using System.Text;
using System.Data;
using System.Globalization;
using System.Collections.Generic;

namespace TelraVio
{
    public partial class MainReport:ValidateConnection
    {
        #region Get Holding Transaction Report Details

        /// <summary>
        /// This function is used to get data from the database based on the supplied parameter
        /// </summary>
        /// <param name="vnFirmnumber">Firmnumber</param>
        /// <param name="lcErrorMessage">Returns any error during the process in the function</param>
        ///  <param name="lbReturnError">For debugging purpose to get Query String along with Exception Message.By default it is FALSE</param>
        /// <returns>Get Transaction Based On the Option</returns>
        public DataTable GetListForTranHoldReport(long vnFirmnumber,string vcDestination,string vclientstatus, string vOption, DateTime vFromTranDate, DateTime vToTranDate, DateTime vHoldDate, DateTime vAcOpenCloseFromDate, DateTime vAcOpenCloseToDate, string vClient, bool vIsBranch, string vFinancialyear, string vUsername,ref string lcErrorMessage, Boolean lbReturnError = false)
        {
            // Declared outside the try so the catch block can append the partly built query when
            // lbReturnError is set.
            StringBuilder com_string = null;
            string query = string.Empty;

            try
            {
                com_string = new StringBuilder();
                // Fragments carry no separators of their own, so each keeps a leading or trailing
                // space, or ends through AppendLine, to stop keywords and identifiers from running
                // together.
                com_string.AppendLine("select TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.Cclientboid,TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.Cbranchcode, ");
                com_string.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.Cfamilycode, ");
                com_string.AppendLine("initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLMAST.cclientstatus , ");
                com_string.AppendLine("TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY,TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT,TBLCDSLCLBACKOFFDETAILS.cDigitalStatus,  ");
                com_string.AppendLine("TBLCDSLCLBACKOFFDETAILS.cEasiFacility ,TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement,TBLCDSLCLDETAILS.CCLIENTADDRESS1,TBLCDSLCLDETAILS.CPCLIENTADDRESS1,TBLCDSLCLDETAILS.citpannumber  ");
                com_string.AppendLine("from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS,TBLCDSLDPSTATUS ");
                // The firm number is a long, so it is formatted straight into the text.
                // AppendFormat adds no newline, hence the trailing space.
                com_string.AppendFormat("where TBLCDSLCLMAST.nfirmnumber= {0} ", vnFirmnumber);
                // Drops master rows whose BO id equals their own internal reference number.
                com_string.AppendFormat("and TBLCDSLCLMAST.Cclientboid<>TBLCDSLCLMAST.cdpinternalreferenceno ");
                // Oracle (+) makes this an outer join, so a client whose status has no description
                // row still appears, with a null description.
                com_string.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");

                // Detail and back-office tables are outer-joined on firm and BO id, so a client
                // missing either row is kept with null columns. Option filters below that compare
                // TBLCDSLCLDETAILS columns with a value drop such rows.
                com_string.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+)  ");
                com_string.AppendLine("and TBLCDSLCLMAST.cClientBoId = TBLCDSLCLDETAILS.cClientBoId(+)  ");
                com_string.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS .nfirmnumber(+)  ");
                com_string.AppendLine("and TBLCDSLCLMAST.cClientBoId = TBLCDSLCLBACKOFFDETAILS .cClientBoId(+)  ");
                // Branch users are limited to branches linked to their operator name: those in
                // tblCdslInetuser for the financial year and firm, plus sub-branches flagged
                // Callowdplogin = 'Y'. UNION removes duplicate branch codes.
                if (vIsBranch)
                {
                    // The IN list's parenthesis opens here and is closed only by the next
                    // statement, so the two appends must stay together and in this order.
                    com_string.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", SqlText(vFinancialyear),vnFirmnumber,SqlText(vUsername));
                    com_string.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vnFirmnumber,SqlText(vUsername));
                }
                // Option strings are compared exactly and case-sensitively. Since they all differ,
                // at most one block below applies. An unknown option adds no filter and leaves
                // every client of the firm that passes the base joins.
                if (vOption == "AccountClosedTranHolding")
                {
                    // vclientstatus must not be null because Trim is called on it. C or CLS adds
                    // an inclusive closing-date window from vAcOpenCloseFromDate to
                    // vAcOpenCloseToDate. X or TBC filters by status only and ignores the dates.
                    // Any other value adds nothing.
                    if (vclientstatus.Trim() == "C" || vclientstatus.Trim() == "CLS")
                    {
                        com_string.AppendFormat(" and (TBLCDSLCLDETAILS.daccountclosingdate >=  to_date('{0}','dd/mm/yyyy') and TBLCDSLCLDETAILS.daccountclosingdate <= to_date('{1}', 'dd/mm/yyyy'))  and trim(TBLCDSLCLMAST.cclientstatus) in ('C','CLS') ", vAcOpenCloseFromDate.ToString("dd/MM/yyyy"), vAcOpenCloseToDate.ToString("dd/MM/yyyy"));
                    }
                    if (vclientstatus.Trim() == "X" || vclientstatus.Trim() == "TBC")
                    {
                        com_string.AppendFormat(" and trim(TBLCDSLCLMAST.cclientstatus) in ('X','TBC') ");
                    }
                }
                // Keeps clients with at least one TBLCDSLBODATESNEW row for this firm whose
                // dholdingdate lies between vFromTranDate and vToTranDate inclusive.
                if (vOption == "havingTransactionHolding")
                {
                    // The firm number is concatenated into the format string itself, which works
                    // because a formatted long contains no braces.
                    com_string.AppendFormat(" and exists (select 'X' from TBLCDSLBODATESNEW,TBLCDSLCLDETAILS where TBLCDSLBODATESNEW.nfirmnumber= " + vnFirmnumber);
                    com_string.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate >= TO_DATE('{0}', 'dd/MM/yyyy')   ", vFromTranDate.ToString("dd/MM/yyyy"));
                    com_string.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate <= TO_DATE('{0}', 'dd/MM/yyyy')   ", vToTranDate.ToString("dd/MM/yyyy"));
                    com_string.AppendFormat(" and TBLCDSLBODATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                    com_string.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                    com_string.AppendFormat(" and TBLCDSLBODATESNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                    // Appends query and closes the EXISTS subquery opened above.
                    com_string.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber " + query + " ) ");

                }
                // Keeps clients with a TBLCDSLCLHOLDINGDATESNEW row dated exactly vHoldDate.
                if (vOption == "havingSpcPeriodTranHolding")
                {
                    com_string.AppendFormat("  and exists (select 'X' from TBLCDSLCLHOLDINGDATESNEW where TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid and ");
                    com_string.AppendFormat(" TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ) ", vHoldDate.ToString("dd/MM/yyyy"));
                }

                // Keeps clients whose account opened inside the open/close window and has no
                // closing date, and who also have a holding row on vHoldDate. All conditions must
                // hold.
                if (vOption == "ExcHoldWithAcOpen")
                {
                    com_string.AppendFormat(" and (TBLCDSLCLDETAILS.daccountopeningdate >=TO_DATE('{0}','dd/MM/yyyy')  and TBLCDSLCLDETAILS.daccountopeningdate <= TO_DATE('{1}','dd/MM/yyyy') ) and TBLCDSLCLDETAILS.DACCOUNTCLOSINGDATE IS NULL ", vAcOpenCloseFromDate.ToString("dd/MM/yyyy"), vAcOpenCloseToDate.ToString("dd/MM/yyyy"));
                    com_string.AppendFormat("  and exists (select 'x' from TBLCDSLCLHOLDINGDATESNEW where ");
                    com_string.AppendFormat("  TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= TBLCDSLCLMAST.Nfirmnumber ");
                    com_string.AppendFormat("  and TBLCDSLCLHOLDINGDATESNEW.cclientboid= TBLCDSLCLMAST.cclientboid ");
                    // Repeats the firm restriction already implied through the join to
                    // TBLCDSLCLMAST, which is itself restricted to vnFirmnumber.
                    com_string.AppendFormat("  AND TBLCDSLCLHOLDINGDATESNEW.NFIRMNUMBER = {0}   ", vnFirmnumber);
                    com_string.AppendFormat("  and TBLCDSLCLHOLDINGDATESNEW.dholdingdate =  TO_DATE('{0}', 'dd/MM/yyyy')) ", vHoldDate.ToString("dd/MM/yyyy"));
                }

                // Keeps clients with a holding on vHoldDate whose BO id is absent from a set of
                // accounts. That set holds open accounts, opened by vToTranDate with no closing
                // date, that have TBLCDSLBODATESNEW rows in the transaction window.
                if (vOption == "ExcHoldWithNoTran")
                {
                    // NOT IN compares only the BO id and not the firm, so an id that appears in
                    // the set for any firm excludes the client.
                    com_string.AppendFormat(" AND TBLCDSLCLMAST.CCLIENTBOID NOT IN   (SELECT DISTINCT TBLCDSLBODATESNEW.CCLIENTBOID ");
                    com_string.AppendFormat(" From TBLCDSLBODATESNEW, TBLCDSLCLMAST, TBLCDSLCLDETAILS   Where TBLCDSLBODATESNEW.cClientBoId = TBLCDSLCLMAST.cClientBoId ");
                    com_string.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER ");
                    com_string.AppendFormat(" AND TBLCDSLBODATESNEW.CCLIENTBOID = TBLCDSLCLDETAILS.CCLIENTBOID ");
                    com_string.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLDETAILS.NFIRMNUMBER ");
                    com_string.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate >= TO_DATE('{0}','dd/MM/yyyy')  ", vFromTranDate.ToString("dd/MM/yyyy"));
                    com_string.AppendFormat(" AND TBLCDSLBODATESNEW.dholdingdate <= TO_DATE('{0}','dd/MM/yyyy')  ", vToTranDate.ToString("dd/MM/yyyy"));
                    // The last parenthesis closes the NOT IN subquery opened at the start of this
                    // block.
                    com_string.AppendFormat(" AND (TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE <=  TO_DATE('{0}', 'dd/MM/yyyy') AND (TBLCDSLCLDETAILS.DACCOUNTCLOSINGDATE IS NULL)) )", vToTranDate.ToString("dd/MM/yyyy"));
                    // This EXISTS part matches the holding check used by ExcHoldWithAcOpen.
                    com_string.AppendFormat("  and exists (select 'x' from TBLCDSLCLHOLDINGDATESNEW where ");
                    com_string.AppendFormat("  TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= TBLCDSLCLMAST.Nfirmnumber ");
                    com_string.AppendFormat("  and TBLCDSLCLHOLDINGDATESNEW.cclientboid= TBLCDSLCLMAST.cclientboid ");
                    com_string.AppendFormat("  AND TBLCDSLCLHOLDINGDATESNEW.NFIRMNUMBER = {0}   ", vnFirmnumber);
                    com_string.AppendFormat("  and TBLCDSLCLHOLDINGDATESNEW.dholdingdate =  TO_DATE('{0}', 'dd/MM/yyyy')) ", vHoldDate.ToString("dd/MM/yyyy"));
                }
                // Keeps clients with no holding row on vHoldDate while their account was open
                // then, and with no TBLCDSLBODATESNEW row in the transaction window.
                if (vOption == "ExcNoHoldWithNoTran")
                {
                    // AppendLine supplies the line break that separates the firm number from the
                    // next and, which has no leading space.
                    com_string.AppendLine("and not exists(select 'X' from TBLCDSLCLHOLDINGDATESNEW,TBLCDSLCLDETAILS where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= " + vnFirmnumber);
                    com_string.AppendFormat("and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = TO_DATE('{0}','dd/MM/yyyy') ", vHoldDate.ToString("dd/MM/yyyy"));
                    com_string.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                    com_string.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                    com_string.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                    com_string.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber  ");
                    // An account counts as open on vHoldDate when its closing date is null or
                    // falls on or after that date. The final parenthesis closes the NOT EXISTS.
                    com_string.AppendFormat("and (TBLCDSLCLDETAILS.daccountclosingdate is null or TBLCDSLCLDETAILS.daccountclosingdate>=TO_DATE('{0}','dd/MM/yyyy')) ) ", vHoldDate.ToString("dd/MM/yyyy"));
                    // Unlike ExcHoldWithNoTran, this NOT IN set has no opening-date or
                    // closing-date condition.
                    com_string.AppendFormat(" AND TBLCDSLCLMAST.CCLIENTBOID NOT IN   (SELECT DISTINCT TBLCDSLBODATESNEW.CCLIENTBOID ");
                    com_string.AppendFormat(" From TBLCDSLBODATESNEW, TBLCDSLCLMAST, TBLCDSLCLDETAILS   Where TBLCDSLBODATESNEW.cClientBoId = TBLCDSLCLMAST.cClientBoId ");
                    com_string.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER ");
                    com_string.AppendFormat(" AND TBLCDSLBODATESNEW.CCLIENTBOID = TBLCDSLCLDETAILS.CCLIENTBOID ");
                    com_string.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLDETAILS.NFIRMNUMBER ");
                    com_string.AppendFormat(" and  TBLCDSLBODATESNEW.dholdingdate >= TO_DATE('{0}', 'dd/MM/yyyy')  ", vFromTranDate.ToString("dd/MM/yyyy"));
                    com_string.AppendFormat(" AND  TBLCDSLBODATESNEW.dholdingdate <= TO_DATE('{0}', 'dd/MM/yyyy') ) ", vToTranDate.ToString("dd/MM/yyyy"));
                }
                // Set before the query runs. If execution throws, the catch overwrites it.
                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    // With lbReturnError set, the exact SQL text follows the OK marker for
                    // debugging.
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + com_string.ToString();
                }

                return this.ExecuteDataTable(com_string.ToString());

            }
            catch (Exception ex)
            {
                // The stack trace, not the exception message, goes into the message. The ref
                // argument keeps this text for the caller even though the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + com_string.ToString();
                }
                // A bare throw rethrows the original exception with its stack intact.
                throw;
            }

        }

        #endregion

        #region ---------Transaction Report---------

        /// <summary>
        /// Returns transaction history rows for the given types and date range, enriched with
        /// client, ISIN, closing-rate, corporate-action, counter-DP and status details. A vCDRCR of
        /// A means both sides. A blank ISIN, client, branch or group argument skips its filter, and
        /// the family filter needs both ends.
        /// </summary>
        public DataSet TransactionTypeData(long vFirmnumber, string vCTRANSACTIONTYPE, DateTime vFromdate,
            DateTime vTodate, string vCFROMCODE, string vCCLIENTBOID, string vBranchcode, string vFamilyFromcode,
            string vFamilyTocode, string vGroupcode, string vCDRCR, bool vIsBranch, string vFinancialyear,string vUsername, 
            ref string lcErrorMessage, Boolean lbReturnError = false)
        {
            // Created outside the try and aliased as querySql, so the catch can report whatever
            // text was built before a failure.
            StringBuilder com_err = new StringBuilder();
            try
            {
                StringBuilder querySql = com_err;
                string  queryAnd = string.Empty;
                string vTran = vCTRANSACTIONTYPE;
                // Either branch yields the parenthesis that closes the transaction-type group
                // opened with the IN list, in both the CTE and the main query. vCTRANSACTIONTYPE
                // must not be null here.
                if (vCTRANSACTIONTYPE.Contains("10"))
                {
                    queryAnd = "  ) ";
                }
                else
                {
                    queryAnd = " ) ";
                }
                // First CTE: the latest DSETUPDATE per ISIN in TBLCDSLISINCA.
                querySql.AppendLine(" with TBLCDSLISINCA1 as (select (max(TBLCDSLISINCA1.DSETUPDATE)) as DSETUPDATE,TBLCDSLISINCA1.Cisincode  ");
                querySql.AppendLine(" from  TBLCDSLISINCA  TBLCDSLISINCA1   group by TBLCDSLISINCA1.Cisincode ),  ");
                // Reduces the rows at that latest date to one per ISIN by taking the max
                // description and max amount, so the later outer join cannot multiply transaction
                // rows.
                querySql.AppendLine(" TBLCDSLISINCAmain as (   select max(TBLCDSLISINCA.ccatypedesc) as ccatypedesc,max(TBLCDSLISINCA.ndivintamt) as ndivintamt, TBLCDSLISINCA.Cisincode  as Cisincode  from TBLCDSLISINCA,TBLCDSLISINCA1 ");
                querySql.AppendLine("    where TBLCDSLISINCA.DSETUPDATE =  TBLCDSLISINCA1.DSETUPDATE  ");
                querySql.AppendLine("   and  TBLCDSLISINCA.Cisincode= TBLCDSLISINCA1.Cisincode ");
                querySql.AppendLine("   group by TBLCDSLISINCA.Cisincode), ");
                // Distinct ISIN, date and firm combinations of included transactions in the
                // requested types and range, so the closing-rate function runs once per
                // combination rather than once per transaction.
                querySql.AppendLine(" isindetails as                                      ");
                querySql.AppendLine("  (select distinct TBLCDSLTRNHISTORYNEW.cisincode,                   ");
                querySql.AppendLine("                   TBLCDSLTRNHISTORYNEW.Dtransactiondate,            ");
                querySql.AppendLine("                   TBLCDSLTRNHISTORYNEW.nfirmnumber                  ");
                querySql.AppendLine("     from TBLCDSLTRNHISTORYNEW                                       ");
                querySql.AppendLine(string.Format("     where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                querySql.AppendLine("       AND TBLCDSLTRNHISTORYNEW.Cincludetransaction = 'Y'            ");
                // Here the stored type is trimmed before comparison, while the main query compares
                // it untrimmed.
                querySql.AppendLine(string.Format(" and ( trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in  ({0}) ", SqlTextList(vTran.Trim())));
                querySql.AppendLine(string.Format(" {0} ", queryAnd));
                // Dates become quoted invariant-culture literals: day, three-letter English month
                // and four-digit year with no separators. Both bounds are inclusive, and the
                // closing parenthesis on the next line ends the CTE.
                querySql.AppendLine(string.Format("      and TBLCDSLTRNHISTORYNEW.dtransactiondate >= '{0}' ", string.Format(CultureInfo.InvariantCulture, "{0:ddMMMyyyy}", vFromdate)));
                querySql.AppendLine(string.Format("      and TBLCDSLTRNHISTORYNEW.dtransactiondate <= '{0}' ), ", string.Format(CultureInfo.InvariantCulture, "{0:ddMMMyyyy}", vTodate)));
                querySql.AppendLine(" tblclosingrate as                                                 ");
                querySql.AppendLine("  (select isindetails.nfirmnumber,                                 ");
                querySql.AppendLine("          isindetails.cisincode,                                   ");
                querySql.AppendLine("          isindetails.Dtransactiondate,                            ");
                // The rate comes from dpcdsl.newclosingrate(...).getrate(), fed with the ISIN, the
                // date and the firm's cgetfacevalue and cgetlastclrate from tblcdslparameter. A
                // firm without a parameter row gets no rate rows.
                querySql.AppendLine("          dpcdsl.newclosingrate(isindetails.cisincode, isindetails.Dtransactiondate, parameter.cgetfacevalue, parameter.cgetlastclrate)  ");
                querySql.AppendLine("          .getrate() as nclosingrate                              ");
                querySql.AppendLine("     from isindetails, tblcdslparameter parameter                 ");
                querySql.AppendLine("    where isindetails.nfirmnumber = parameter.nfirmnumber)        ");
                querySql.AppendLine("select tblcdsltrantype.ctrantypedescription,  TBLCDSLTRNHISTORYNEW.dtransactiondate, TBLCDSLTRNHISTORYNEW.ncdsltransactionno, ");
                querySql.AppendLine("TBLCDSLTRNHISTORYNEW.cclientboid, TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cgroupcode,TBLCDSLTRNHISTORYNEW.cisincode,TBLCDSLISIN.cisinshortname, ");
                // Any cdrcr other than D, null included, is labelled Credit.
                querySql.AppendLine("case TBLCDSLTRNHISTORYNEW.cdrcr ");
                querySql.AppendLine(" when 'D' then 'Debit' else 'Credit' ");
                // namt is quantity times closing rate. It is null when the outer join to
                // tblclosingrate finds no row.
                querySql.AppendLine(" end as cdrcr, TBLCDSLTRNHISTORYNEW.nquantity,  tblclosingrate.nclosingrate, TBLCDSLTRNHISTORYNEW.nquantity * tblclosingrate.nclosingrate as namt, TBLCDSLTRNHISTORYNEW.csettleno, TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid, ");
                // Shows the error description when it is non-blank, otherwise the trimmed raw
                // status code. nvl to a single space lets null and blank be tested together.
                querySql.AppendLine(" case when nvl(trim(tblcdslerrorcdas.cerrordescription),' ')=' ' then  trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) else tblcdslerrorcdas.cerrordescription end ctranstatus, ");
                querySql.AppendLine(" TBLCDSLISINCAmain.ccatypedesc, TBLCDSLISINCAmain.ndivintamt, (TBLCDSLTRNHISTORYNEW.nquantity * TBLCDSLISINCAmain.ndivintamt) as ndividend, TBLCDSLCLMAST.cldclientcode,TBLCDSLCLDETAILS.Citpannumber,TBLCDSLCUSTSUBSTATUS.ccustomerstatus,o.nconsiderationamt, ");
                // Counter DP name comes first from TBLCDSLDPMAST, then TBLCDSLNSDLDP, and is
                // otherwise a single space.
                querySql.AppendLine(" case when TBLCDSLDPMAST.CDPNAME is null then nvl(TBLCDSLNSDLDP.CDPNAME,' ') else TBLCDSLDPMAST.CDPNAME end as cdpname  ");
                // The customer sub-status subquery collapses to one row per sub-status code, so
                // its outer join adds at most one match per client.
                querySql.AppendLine(" from TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLISINCAmain, TBLCDSLCLDETAILS,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS,tblcdsltrnhistoryothers o ,tblclosingrate,tblcdsltrantype,tblcdslerrorcdas, ");
                // Builds a DP id by concatenating '1', the trimmed DP type, '0' and the numeric DP
                // id, which is then matched against ccounterdp.
                querySql.AppendLine(" (select '1'||trim(TBLCDSLDPMAST.CDPTYPE)||'0'||trim(to_char(TBLCDSLDPMAST.ndpid)) as cdpid,TBLCDSLDPMAST.CDPNAME from  TBLCDSLDPMAST) TBLCDSLDPMAST ,TBLCDSLNSDLDP ");
                // Client master, ISIN, transaction type and client details are inner-joined, so
                // transactions lacking any of them are dropped. The remaining tables are
                // outer-joined.
                querySql.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                querySql.AppendLine(" AND TBLCDSLTRNHISTORYNEW.Cincludetransaction='Y' ");
                querySql.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)= (tblcdsltrantype.ctransactiontype)   ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = tblclosingrate.nfirmnumber(+)            ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode(+)                ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dtransactiondate(+)  ");
                querySql.AppendLine(" and tblcdsltrnhistorynew.ccounterdp= TBLCDSLDPMAST.cdpid(+)                  ");
                querySql.AppendLine(" and tblcdsltrnhistorynew.ccounterdp=TBLCDSLNSDLDP.CDPID(+)                   ");
                // Table o must agree on every listed key column for its row to attach. Otherwise
                // nconsiderationamt is null.
                querySql.AppendLine("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = o.nfirmnumber(+)  ");
                querySql.AppendLine("  and TBLCDSLTRNHISTORYNEW.dtransactiondate = o.dtransactiondate(+)   ");
                querySql.AppendLine("  and TBLCDSLTRNHISTORYNEW.cclientboid = o.cclientboid(+)             ");
                querySql.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype) =  (o.ctransactiontype(+))   ");
                querySql.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = o.cisincode(+)                 ");
                querySql.AppendLine("  and TBLCDSLTRNHISTORYNEW.ncdsltransactionno = o.ncdsltransactionno(+) ");
                // rpad to 13 characters pads shorter settlement ids with spaces and cuts longer
                // ones, so ids differing only in trailing padding still match.
                querySql.AppendLine("  and rpad(TBLCDSLTRNHISTORYNEW.ccountersettlementid, 13, ' ' ) = rpad(o.ccountersettlementid(+), 13,  ' ' ) ");
                querySql.AppendLine("  and TBLCDSLTRNHISTORYNEW.ncdsltradeno = o.ncdsltradeno(+) ");
                querySql.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =  (o.ctransactionstatuscode(+)) ");
                querySql.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactioncode ) =  (o.ctransactioncode(+)) ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISINCAmain.cisincode(+) ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                querySql.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                // AppendFormat adds no line break, so the trailing spaces on the next fragment
                // keep this predicate apart from the following one.
                querySql.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                querySql.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                querySql.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode)= (tblcdslerrorcdas.cerrorcode(+)) ");
                // Same transaction-type filter as the isindetails CTE, closed by queryAnd on the
                // next line.
                querySql.AppendLine(string.Format(" and (  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in  ({0}) ", SqlTextList(vTran.Trim())));
                querySql.AppendLine(string.Format(" {0} ", queryAnd));
                // A means all. Any other value is matched literally against cdrcr.
                if (vCDRCR != "A")
                {
                    querySql.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cdrcr = '{0}' ", SqlText(vCDRCR)));
                }
                querySql.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= '{0}' ", string.Format(CultureInfo.InvariantCulture, "{0:ddMMMyyyy}", vFromdate)));
                querySql.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= '{0}' ", string.Format(CultureInfo.InvariantCulture, "{0:ddMMMyyyy}", vTodate)));
                // vCFROMCODE filters by ISIN code.
                if (!string.IsNullOrWhiteSpace(vCFROMCODE))
                {
                    querySql.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", SqlText(vCFROMCODE)));
                }
                if (!string.IsNullOrWhiteSpace(vCCLIENTBOID))
                {
                    querySql.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cclientboid = '{0}' ", SqlText(vCCLIENTBOID)));
                }
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    querySql.AppendLine(string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", SqlText(vBranchcode)));
                }
                // Family codes are compared as strings, inclusive at both ends. If either bound is
                // blank, the range is ignored entirely.
                if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                {
                    querySql.AppendLine(string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}') ", SqlText(vFamilyFromcode), SqlText(vFamilyTocode)));
                }
                if (!string.IsNullOrWhiteSpace(vGroupcode))
                {
                    querySql.AppendLine(string.Format(" and TBLCDSLCLMAST.cgroupcode = '{0}' ", SqlText(vGroupcode)));
                }
                // Same branch restriction as the holding report. The two appends open and close a
                // single parenthesis.
                if (vIsBranch)
                {
                    querySql.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", SqlText(vFinancialyear),vFirmnumber,SqlText(vUsername));
                    querySql.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber,SqlText(vUsername));
  
                }
                #region Using Thread
                // The finished query goes to ExecuteQueryUsingThread as a one-item list tagged
                // TblMain.
                List<lcQueryList> lcQuery = new List<lcQueryList>();
                lcQueryList MainQuery = new lcQueryList();
                MainQuery.lcQuery = querySql.ToString();
                MainQuery.lcTableName = "TblMain";
                lcQuery.Add(MainQuery);
                this.ExecuteQueryUsingThread(lcQuery);
                #endregion
                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + querySql.ToString() + Environment.NewLine;
                }
                // Returns the instance's loDataSet rather than a local result. Nothing in this
                // method assigns it.
                return loDataSet;
            }
            catch (Exception ex)
            {
                // Same error handling as the holding report: stack trace, optional query text,
                // then rethrow.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + com_err.ToString();
                }
                throw;
            }

        }
        #endregion

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, so a'b
        /// becomes a''b. Null comes back as null, which string.Format renders as an empty literal.
        /// </summary>
        private static string SqlText(string vValue)
        {
            return vValue == null ? null : vValue.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into SQL IN-list items. Whole numbers stay unquoted as
        /// written. Anything else loses one surrounding pair of quotes, is escaped and is
        /// re-quoted. So 10, 'AB',C gives 10,'AB','C'; an empty item becomes ''. A null list throws
        /// at Split.
        /// </summary>
        private static string SqlTextList(string vList)
        {
            List<string> items = new List<string>();
            foreach (string item in vList.Split(','))
            {
                string value = item.Trim();
                decimal number;
                // NumberStyles.Integer with the invariant culture accepts only an optional sign
                // and digits with surrounding whitespace, so 1.5 or 1,000 are quoted as text.
                if (decimal.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    items.Add(value);
                    continue;
                }
                // The length check stops a lone quote from counting as both the opening and the
                // closing quote.
                if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                {
                    value = value.Substring(1, value.Length - 2);
                }
                items.Add("'" + SqlText(value) + "'");
            }
            return string.Join(",", items);
        }
    }
}
