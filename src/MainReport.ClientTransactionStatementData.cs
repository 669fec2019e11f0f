/*
 * Builds the SQL text for a client transaction-and-holding statement and runs it as a batch of
 * named queries, then returns loDataSet. First, one shared filter string is built from the
 * caller's branch, group, family, name, code, client-list, digital, status, address, PAN and
 * branch-login inputs. That string is appended to the client master query and is also passed, with
 * extra exclusions, to ClientTranstquery and Clientholdingquery, which fill the transaction and
 * holding builders. The form name adds form-specific existence tests and changes vIsNoHoldTran and
 * vIsNoHolding before those calls read them, so the order of the steps matters. For the
 * account-closed form, GetClosongACDataForLetter fills three more builders. lcErrorMessage reports
 * "OK", or the stack trace before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace TelraVio
{
    #region Main Class
    public partial class MainReport : ValidateConnection
    {
        #region Get Data For Client Transaction Status
        /// <summary>
        /// Every query is scoped by vnFirmnumber, and each date is formatted as dd/MM/yyyy text
        /// inside to_date calls. vFormName picks the report variant: "havingTransactionHolding",
        /// "havingSpcPeriodTranHolding", "PanWiseTranHolding" or "AccountClosedTranHolding". When
        /// lbReturnError is true, the built SQL text is added to lcErrorMessage.
        /// </summary>
        public DataSet GetDataForClientTranStReport(
            long vnFirmnumber,
            string vcDestination,
            DateTime vFromTranDate,
            DateTime vToTranDate,
            string vcBranchcode,
            string vcGroupcode,
            string vcFamilyFrom,
            string vcFamilyTo,
            bool vIsAlpha,
            string vcClientNameFrom,
            string vcClientNameTo,
            bool vIsCode,
            string vcClientCodeFrom,
            string vcClientCodeTo,
            bool vIsNone,
            string vClientUds,
            DateTime vHoldDate,
            bool vIsShowVal,
            DateTime vMarketdate,
            int vnExchId,
            bool vIsLedger,
            DateTime vLedgerDate,
            int vnSortOrder,
            bool vIsClientList,
            bool IsIncludeEasiest,
            bool vIspermenentaddr,
            bool vIsNoHolding,
            bool vIsNoHoldTran,
            bool vIsExcludeDigital,
            bool vIsDigital,
            string vcFinancialyear,
            DateTime vAcCloseFromDate,
            DateTime vAcCloseToDate,
            string vPanId,
            bool IsPanHold,
            string vclientstatus,
            string vFormName,
            bool vIsbranchlogin,
            string vUsername,
            ref string lcErrorMessage,
            bool lbReturnError = false
            )
        {

            // Collects filter fragments that each start with a space and "And"/"and". The result
            // can be appended after the fixed join conditions of the master query and can also be
            // handed to the transaction and holding builders. When empty, no extra filtering is
            // added.
            string lcWhClause = string.Empty;
            StringBuilder loSB = null;
            StringBuilder loSBTran = null;
            StringBuilder loSBDeliveryTran = null;
            StringBuilder loSBDelMarginTran = null;
            StringBuilder loSBRecieptTran = null;
            StringBuilder loSBJournalTran = null;
            StringBuilder loSBHold = null;
            StringBuilder loSBHoldPurity = null;
            StringBuilder loSBMargin = null;
            StringBuilder loSBMarginAsOn = null;
            StringBuilder loSBSignature = null;
            string lcPanQuery = string.Empty;
            string lcPanqueryHold = string.Empty;
            string lcHoldingQuery = string.Empty;
            StringBuilder loSBClientList = null;
            string lcWherecl = string.Empty;
            string lcHoldWherecl = string.Empty;
            // This text is placed between two entries of the master query's from list, so it must
            // be either empty or a table name followed by a comma.
            string lcTbl = "";

            string lcNote1Query = string.Empty;
            string lcNote2Query = string.Empty;
            // Set only for the account-closed form when vIsNoHoldTran is false. It is appended to
            // the master query alone, never to the transaction or holding queries.
            string lcWhereClDetails = string.Empty;
            // Filled only for havingSpcPeriodTranHolding, and then passed to ClientTranstquery as
            // the client-master version of the holding-date test.
            string lcClientHoldQuery = string.Empty;
            try
            {
                // Every free-text value goes through EscapeSql before it is placed between single
                // quotes in the SQL.
                if (!string.IsNullOrWhiteSpace(vcBranchcode))
                    lcWhClause += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSql(vcBranchcode));

                if (!string.IsNullOrWhiteSpace(vcGroupcode))
                    lcWhClause += string.Format(" And  (TBLCDSLCLMAST.cgroupcode) = '{0}' ", EscapeSql(vcGroupcode.Trim()));

                // The non-short-circuit & still needs both bounds, so a single family bound is
                // ignored. With "A" and "C" the fragment becomes an inclusive range, Cfamilycode
                // >= 'A' and <= 'C', wrapped in its own parentheses.
                if ((!string.IsNullOrWhiteSpace(vcFamilyFrom)) & (!string.IsNullOrWhiteSpace(vcFamilyTo)))
                {
                    lcWhClause += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSql(vcFamilyFrom));
                    lcWhClause += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSql(vcFamilyTo));
                }
                // The name range is applied only when vIsAlpha is set and both ends are given. The
                // comparison is the database's string ordering on cClientname.
                if ((!string.IsNullOrWhiteSpace(vcClientNameFrom)) & (!string.IsNullOrWhiteSpace(vcClientNameTo)) & vIsAlpha == true)
                {
                    lcWhClause += string.Format(" And (TBLCDSLCLMAST.cClientname >= '{0}' ", EscapeSql(vcClientNameFrom));
                    lcWhClause += string.Format(" And TBLCDSLCLMAST.cClientname <= '{0}' )", EscapeSql(vcClientNameTo));
                }
                // The client code range is applied only when vIsCode is set and both bounds are
                // present. Like the other ranges, it is inclusive at both ends.
                if ((!string.IsNullOrWhiteSpace(vcClientCodeFrom)) & (!string.IsNullOrWhiteSpace(vcClientCodeTo)) & vIsCode == true)
                {
                    lcWhClause += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSql(vcClientCodeFrom));
                    lcWhClause += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSql(vcClientCodeTo));
                }
                // BuildSqlTextList turns vClientUds into the parenthesised list used after IN. It
                // is used only when vIsNone is true.
                if ((!string.IsNullOrWhiteSpace(vClientUds)) & vIsNone == true)
                    lcWhClause += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildSqlTextList(vClientUds));

                // The two digital flags act only when exactly one of them is set. When both are
                // true or both are false, no cDigitalStatus filter is added.
                if (vIsExcludeDigital == true && vIsDigital == false)
                {
                    lcWhClause += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'N' ";
                }
                if (vIsDigital == true && vIsExcludeDigital == false)
                {
                    lcWhClause += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                }

                // The generic status filter is skipped for the account-closed form, which adds its
                // own status tests below, and for "L" and for a single space. A null vclientstatus
                // passes these checks and then throws at Trim; the catch block rethrows it.
                if (vFormName != "AccountClosedTranHolding" && vclientstatus != "L" && vclientstatus != " ")
                {
                    // For "A" and "ACT", only the first character of the untrimmed input is
                    // compared with the first character of cclientstatus. So "ACT" becomes
                    // substr(...,1,1) = 'A'.
                    if (vclientstatus.Trim() == "A" || vclientstatus.Trim() == "ACT")
                    {
                        lcWhClause += string.Format(" And  substr(TBLCDSLCLMAST.cclientstatus,1,1)= '{0}' ", vclientstatus.Substring(0, 1));
                    }
                    else if (vclientstatus.Trim() == "C" || vclientstatus.Trim() == "CLS")
                    {
                        // The short and long forms of each status are treated as one pair. Here
                        // the filter matches both 'C' and 'CLS' on the trimmed stored value.
                        lcWhClause += string.Format(" And  trim(TBLCDSLCLMAST.cclientstatus) in ('C','CLS')  ");

                    }
                    else if (vclientstatus.Trim() == "Y" || vclientstatus.Trim() == "PAC")
                    {
                        lcWhClause += string.Format(" And  trim(TBLCDSLCLMAST.cclientstatus) in ('Y','PAC') ");
                    }
                    else if (vclientstatus.Trim() == "X" || vclientstatus.Trim() == "TBC")
                    {
                        lcWhClause += string.Format(" And  trim(TBLCDSLCLMAST.cclientstatus)  in ('X','TBC') ");
                    }
                    else
                    {
                        // Any other status code is matched exactly against the trimmed stored
                        // value.
                        lcWhClause += string.Format(" And  trim(TBLCDSLCLMAST.cclientstatus) ='{0}' ", EscapeSql(vclientstatus.Trim()));
                    }
                }
                if (vIspermenentaddr == true)
                {
                    lcWhClause += " and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))";
                }
                // The PAN filter goes into the shared clause only for the PAN-wise form, and only
                // when a PAN is supplied.
                if (vFormName == "PanWiseTranHolding" && !string.IsNullOrWhiteSpace(vPanId))
                {
                    lcWhClause += string.Format(" and  (TBLCDSLCLDETAILS.citpannumber) = '{0}'  ", EscapeSql(vPanId.Trim()));
                }



                // Limits clients to branches allowed for vUsername. Those branches come from the
                // internet-user table for this year and firm, unioned with sub-branches flagged
                // Callowdplogin='Y'. The IN subquery's opening parenthesis is closed only at the
                // end of the union line, so the two fragments must stay together.
                if (vIsbranchlogin == true)
                {
                    lcWhClause += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(vcFinancialyear), vnFirmnumber, EscapeSql(vUsername));
                    lcWhClause += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vnFirmnumber, EscapeSql(vUsername));
                }
                lcWhereClDetails = "";
                // For the account-closed form with C/CLS, clients are kept when the closing date
                // falls within vAcCloseFromDate..vAcCloseToDate (inclusive) and the status is C or
                // CLS.
                if (vFormName == "AccountClosedTranHolding")
                {
                    if (vclientstatus.Trim() == "C" || vclientstatus.Trim() == "CLS")
                    {
                        lcWhClause += string.Format(" and (TBLCDSLCLDETAILS.daccountclosingdate >=  to_date('{0}','dd/mm/yyyy') and TBLCDSLCLDETAILS.daccountclosingdate <= to_date('{1}', 'dd/mm/yyyy'))  and trim(TBLCDSLCLMAST.cclientstatus) in ('C','CLS') ", vAcCloseFromDate.ToString("dd/MM/yyyy"), vAcCloseToDate.ToString("dd/MM/yyyy"));
                    }
                    // For X/TBC, the client must have that status and then meet either of two
                    // tests: a closure request dated within the window, or an account opening date
                    // within the same window.
                    if (vclientstatus.Trim() == "X" || vclientstatus.Trim() == "TBC")
                    {
                        lcWhClause += string.Format(" and  trim(TBLCDSLCLMAST.cclientstatus) in ('X','TBC') ");
                        lcWhClause += string.Format(" and (exists (select 'x' from tblcdslclboclosure where TBLCDSLCLMAST.nfirmnumber=tblcdslclboclosure.nfirmnumber ");
                        lcWhClause += string.Format(" and TBLCDSLCLMAST.cclientboid=tblcdslclboclosure.cclientboid ");
                        lcWhClause += string.Format(" and (tblcdslclboclosure.drequestedclosuredate >=  to_date('{0}','dd/mm/yyyy') and tblcdslclboclosure.drequestedclosuredate <= to_date('{1}', 'dd/mm/yyyy'))   ", vAcCloseFromDate.ToString("dd/MM/yyyy"), vAcCloseToDate.ToString("dd/MM/yyyy"));
                        lcWhClause += string.Format(" ) ");
                        if (vFormName == "AccountClosedTranHolding")
                        {
                            // This "or" branch and its closing parentheses complete the "and
                            // (exists" group opened above. The closure-request test and the
                            // opening-date test are therefore alternatives rather than both being
                            // required.
                            lcWhClause += string.Format(" or (( TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", vAcCloseFromDate.ToString("dd/MM/yyyy"));
                            lcWhClause += string.Format(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy')))) ", vAcCloseToDate.ToString("dd/MM/yyyy"));
                        }
                    }

                    // Asking for no holding/transaction data also forces vIsNoHolding true, and
                    // that value is later passed to Clientholdingquery.
                    if (vIsNoHoldTran == true)
                    {
                        vIsNoHolding = true;
                    }
                    if (vIsNoHoldTran == false)
                    {
                        // Otherwise a client qualifies only with a holding-date row on vHoldDate,
                        // or a BO dates row within vFromTranDate..vToTranDate. The two exists
                        // tests are joined by "or" inside one parenthesis.
                        lcWhereClDetails = " and (exists (select 'X' from TBLCDSLCLHOLDINGDATESNEW  where TBLCDSLCLHOLDINGDATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ";
                        lcWhereClDetails += string.Format(" and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber =  TBLCDSLCLMAST.nfirmnumber  and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')) ", vHoldDate.ToString("dd/MM/yyyy"));

                        lcWhereClDetails += string.Format(" or exists (select 'X' from TBLCDSLBODATESNEW  where TBLCDSLBODATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        lcWhereClDetails += string.Format(" and TBLCDSLBODATESNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  and ( TBLCDSLBODATESNEW.dholdingdate >= to_date('{0}','dd/mm/yyyy')  and  TBLCDSLBODATESNEW.dholdingdate <= to_date('{1}','dd/mm/yyyy')))) ", vFromTranDate.ToString("dd/MM/yyyy"), vToTranDate.ToString("dd/MM/yyyy"));

                    }
                }

                // Builds the same holding-date exists test three times, each tied to a different
                // outer table. lcPanqueryHold uses transaction history, lcClientHoldQuery uses
                // client master, and lcHoldingQuery uses BO holding. Each copy is fixed at
                // vHoldDate.
                if (vFormName == "havingSpcPeriodTranHolding")
                {
                    lcPanqueryHold = " and exists (select 'X' from TBLCDSLCLHOLDINGDATESNEW  where TBLCDSLCLHOLDINGDATESNEW.cclientboid = TBLCDSLTRNHISTORYNEW.cclientboid ";
                    lcPanqueryHold += string.Format(" and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber =  TBLCDSLTRNHISTORYNEW.nfirmnumber  and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')) ", vHoldDate.ToString("dd/MM/yyyy"));

                    lcClientHoldQuery = " and exists (select 'X' from TBLCDSLCLHOLDINGDATESNEW  where TBLCDSLCLHOLDINGDATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ";
                    lcClientHoldQuery += string.Format(" and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber =  TBLCDSLCLMAST.nfirmnumber  and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')) ", vHoldDate.ToString("dd/MM/yyyy"));

                    lcHoldingQuery = " and exists (select 'X' from TBLCDSLCLHOLDINGDATESNEW  where TBLCDSLCLHOLDINGDATESNEW.cclientboid = TBLCDSLBOHOLDINGNEW.cclientboid ";
                    lcHoldingQuery += string.Format(" and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber =  TBLCDSLBOHOLDINGNEW.nfirmnumber  and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')) ", vHoldDate.ToString("dd/MM/yyyy"));
                    // These flags override the caller's vIsNoHoldTran and vIsNoHolding for this
                    // form, before the transaction and holding builders read them.
                    vIsNoHoldTran = true;
                    vIsNoHolding = false;
                }
                // For this form the caller's vIsNoHoldTran is ignored and forced false.
                if (vFormName == "havingTransactionHolding")
                {
                    vIsNoHoldTran = false;
                }

                //Query for client Master

                loSB = new StringBuilder();

                // Starts the client master query, which runs as TblMain. The column aliases are
                // the names the result columns will carry.
                loSB.AppendFormat("select TBLCDSLCLMAST.NFIRMNUMBER AS NFIRMNUMBER,TBLCDSLCLMAST.cclientboid as cclientboid, tblcdslbrmast.cbranchname AS cbranchname,initcap(TBLCDSLFAMILY.cfamilyname) as cfamilyname,  ");
                loSB.AppendFormat("TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, TBLCDSLCLMAST.cclientname AS CCLIENTNAME,TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE, ");
                loSB.AppendFormat("nvl(TBLCDSLCLDETAILS.cemailaddress,' ') AS cemailaddress,TBLCDSLCUSTCATEGORY.ccustomercategory, ");
                if (vIspermenentaddr == true)
                {
                    loSB.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress1,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ') ) AS cclientaddress1, ");
                    loSB.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress2,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,' ') ) AS cclientaddress2, ");
                    loSB.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress3,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,' ') ) AS cclientaddress3, ");
                    // With a permanent address, city, pin, state and country come from the CP*
                    // columns; otherwise they come from the correspondence columns. The city text
                    // is followed by ", " only when a city exists.
                    loSB.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.CPclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientcityPin, ");
                    loSB.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.CPclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))) AS cclientstatecountry, ");
                    // In the permanent-address case, this column shows only the permanent fax
                    // part. The correspondence case shows both the telephone and fax parts.
                    loSB.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO),''),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTFAXNO),''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,   decode(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");

                }
                else
                {
                    loSB.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress1,'') AS cclientaddress1, ");
                    loSB.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress2,'') AS cclientaddress2, ");
                    loSB.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress3,'') AS cclientaddress3, ");
                    // City plus ", " is followed by "Pin : " and the pincode. For example, city
                    // Pune with pin 411001 gives "Pune, Pin : 411001", and a missing city gives
                    // "Pin : 411001".
                    loSB.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                    loSB.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' '))  AS cclientstatecountry, ");
                    // Each part is omitted when it is blank. A telephone 12345 with no fax gives
                    // "Tel No. 12345", and a fax alone gives " Fax :  " followed by the number.
                    loSB.AppendFormat("decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO),''),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTFAXNO),''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , ");
                }
                loSB.AppendFormat("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                // Suffix, title, first, middle and last name are joined by single spaces, and only
                // the outer ends are trimmed. First "F" and last "L" with the other parts empty
                // give "F  L", with two inner spaces kept.
                loSB.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,''))||' ' || trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                loSB.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,'')) ||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                // These columns hold fixed blank values, not data from any table.
                loSB.AppendFormat(" ' ' as ccustomerstatus, ");
                loSB.AppendFormat("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                loSB.AppendFormat("TBLCDSLDPSTATUS.cdpstatusdescription , ");
                // Commas in the CC and BCC address lists are replaced with semicolons, and a
                // missing list becomes a single space.
                loSB.AppendFormat(" ' ' as  cClientPOA ,' ' as cguardianname , NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC,  ");
                loSB.AppendFormat(" TBLCDSLCLDETAILS.citpannumber,tbltempled.NBAL   ");
                loSB.AppendFormat("from TBLCDSLCLMAST, tblcdslbrmast,TBLCDSLFAMILY, TBLCDSLCLBACKOFFDETAILS,{0}  TBLCDSLCLDETAILS, TBLCDSLCLIENTPOA, TBLCDSLCUSTSTHOLDER, ", lcTbl);
                // The sub-status inline view is grouped by code, so each client joins to at most
                // one sub-status row and rows are not duplicated.
                loSB.AppendFormat(" (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)    TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS,TBLCDSLCUSTCATEGORY, ");


                // Sums debit minus credit per account up to vLedgerDate for the given financial
                // year, and keeps only positive balances. Debits of 500 and credits of 200 give
                // nbal 300. Debits of 200 and credits of 500 give -300, which is dropped, so that
                // client's NBAL comes back null through the outer join.
                if (vIsLedger == true)
                {
                    loSB.AppendFormat(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
                    loSB.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vnFirmnumber);
                    loSB.AppendFormat("  And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vLedgerDate);
                    loSB.AppendFormat("  And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode   ", EscapeSql(vcFinancialyear));
                    loSB.AppendFormat(" having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt)>0)  tbltempled ");


                }
                else
                {
                    // Without the ledger, a one-row dual view stands in for tbltempled, keeping
                    // the from list and the NBAL column the same. Its account code is a single
                    // space, so in practice NBAL is null for the clients.
                    loSB.AppendFormat(" (Select {0} as nfirmnumber,' ' as cAccountcode,0 as nbal  from dual  )  tbltempled ", vnFirmnumber);
                }
                // Rows whose internal reference number equals the client code are excluded.
                loSB.AppendFormat("where TBLCDSLCLMAST.cdpinternalreferenceno != TBLCDSLCLMAST.cclientboid ");
                loSB.AppendFormat("and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode    ");
                loSB.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber    ");
                loSB.AppendFormat("and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode    ");
                loSB.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber    ");
                loSB.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                // The (+) marks Oracle outer joins. Clients are still listed when they have no
                // holder, back-office, details, POA, category, sub-status or ledger row.
                loSB.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                loSB.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                loSB.AppendFormat("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode (+) ");
                loSB.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                loSB.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                loSB.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                loSB.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");
                loSB.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTPOA.nfirmnumber (+) ");
                loSB.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTPOA.cclientboid (+) ");
                loSB.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                loSB.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                // This join to the DP status table has no (+). A client whose status code has no
                // matching description row is left out of the result.
                loSB.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                loSB.AppendFormat("and TBLCDSLCLDETAILS.nfirmnumber = {0} ", vnFirmnumber);
                loSB.AppendFormat(" and  TBLCDSLCLMAST.nfirmnumber = tbltempled.nfirmnumber(+) ");
                loSB.AppendFormat(" and  TBLCDSLCLMAST.cclientboid = tbltempled.cAccountcode(+) ");


                // The client must have a BO dates row within the transaction date range.
                // lcPanqueryHold is added inside this subquery and is only non-empty for the
                // specific-period form.
                if (vFormName == "havingTransactionHolding")
                {
                    loSB.AppendFormat(" and  exists (select 'X' from TBLCDSLBODATESNEW,TBLCDSLCLDETAILS where TBLCDSLBODATESNEW.nfirmnumber= " + vnFirmnumber);
                    loSB.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate >= TO_DATE('{0}', 'dd/MM/yyyy')   ", vFromTranDate.ToString("dd/MM/yyyy"));
                    loSB.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate <= TO_DATE('{0}', 'dd/MM/yyyy')   ", vToTranDate.ToString("dd/MM/yyyy"));
                    loSB.AppendFormat(" and TBLCDSLBODATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                    loSB.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                    loSB.AppendFormat(" and TBLCDSLBODATESNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                    loSB.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber " + lcPanqueryHold + " ) ");
                    // Clients with the easiest facility or an omitted transaction statement are
                    // excluded unless IsIncludeEasiest is set. The same text is saved in lcWherecl
                    // so ClientTranstquery applies it as well.
                    if (IsIncludeEasiest == false)
                    {
                        lcWherecl = " And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY ='N' and TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT='N' )  ";
                        loSB.AppendFormat(" And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY ='N' and TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT='N' )  ");
                    }

                }
                // The client must have a holding snapshot on vHoldDate. The easiest-facility and
                // omitted-holding-statement exclusion is saved in lcHoldWherecl for
                // Clientholdingquery.
                if (vFormName == "havingSpcPeriodTranHolding")
                {

                    loSB.AppendFormat("  and exists (select 'X' from TBLCDSLCLHOLDINGDATESNEW where TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid and ");
                    loSB.AppendFormat(" TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ) ", vHoldDate.ToString("dd/MM/yyyy"));
                    if (IsIncludeEasiest == false)
                    {
                        lcHoldWherecl = " And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY ='N' and TBLCDSLCLBACKOFFDETAILS.comitboholdingstatement='N' )  ";
                        loSB.AppendFormat(" And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY ='N' and TBLCDSLCLBACKOFFDETAILS.comitboholdingstatement='N' )  ");
                    }
                }
                // IsPanHold decides the PAN-wise test. When true, the client needs a holding
                // snapshot on vHoldDate; when false, it needs BO dates within the transaction
                // range. In both cases the PAN must match.
                if (vFormName == "PanWiseTranHolding")
                {
                    if (IsPanHold == true && !string.IsNullOrWhiteSpace(vPanId))
                    {
                        loSB.AppendFormat("  and exists (select 'X' from TBLCDSLCLHOLDINGDATESNEW,TBLCDSLCLDETAILS where TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                        loSB.AppendFormat(" and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')   ", vHoldDate.ToString("dd/MM/yyyy"));
                        loSB.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                        loSB.AppendFormat(" and  (TBLCDSLCLDETAILS.citpannumber) = '{0}' ) ", EscapeSql(vPanId.Trim()));
                    }
                    if (IsPanHold == false && !string.IsNullOrWhiteSpace(vPanId))
                    {
                        loSB.AppendFormat(" and exists (select 'X' from TBLCDSLBODATESNEW,TBLCDSLCLDETAILS where TBLCDSLBODATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                        loSB.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                        loSB.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate >= TO_DATE('{0}', 'dd/MM/yyyy')   ", vFromTranDate.ToString("dd/MM/yyyy"));
                        loSB.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate <= TO_DATE('{0}', 'dd/MM/yyyy')   ", vToTranDate.ToString("dd/MM/yyyy"));
                        loSB.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                        loSB.AppendFormat(" and  (TBLCDSLCLDETAILS.citpannumber) = '{0}' ) ", EscapeSql(vPanId.Trim()));
                    }
                }
                // The shared filter is appended after the form-specific tests, and the
                // account-closed holding/transaction test comes after it. Every fragment starts
                // with "and", so this order gives valid SQL.
                if (!string.IsNullOrWhiteSpace(lcWhClause))
                {
                    loSB.AppendFormat("{0}", lcWhClause);
                }

                if (!string.IsNullOrWhiteSpace(lcWhereClDetails))
                {
                    loSB.AppendFormat("{0}", lcWhereClDetails);
                }
                // Sort codes 0 to 7 choose combinations of pincode, branch name and client name,
                // and each one ends with cclientboid. Any other value sorts by cclientboid, the
                // same as 0.
                switch (vnSortOrder)
                {
                    case 0:
                        loSB.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 1:
                        loSB.AppendFormat(" Order By TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 2:
                        loSB.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 3:
                        loSB.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 4:
                        loSB.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 5:
                        loSB.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 6:
                        loSB.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    case 7:
                        loSB.AppendFormat(" Order By TBLCDSLCLMAST.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;
                    default:
                        loSB.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                        break;
                }


                // ClientTranstquery fills these five builders. Their text is later joined in this
                // order to form the TblTran query.
                loSBTran = new StringBuilder();
                loSBDeliveryTran = new StringBuilder();

                loSBDelMarginTran = new StringBuilder();
                loSBRecieptTran = new StringBuilder();
                loSBJournalTran = new StringBuilder();
                bool lbProduct = false;
                // At this point lcPanQuery is a copy of the shared filter. Both arguments are
                // passed with lcWherecl appended.
                lcPanQuery = lcWhClause;
                // The transaction query is built only for Preview, PDF, Digital and Print. For any
                // other destination the five builders stay empty, and TblTran gets empty query
                // text.
                if (vcDestination == "Preview" || vcDestination == "PDF" || vcDestination == "Digital" || vcDestination == "Print")
                {
                    // For PAN-wise reports with IsPanHold set, the call is the same as the one
                    // below except that -1 is passed instead of vnFirmnumber.
                    if (IsPanHold == true && !string.IsNullOrWhiteSpace(vPanId) && vFormName == "PanWiseTranHolding")
                    {


                        ClientTranstquery(loSBTran,
                          loSBDeliveryTran,
                          loSBDelMarginTran,
                          loSBRecieptTran,
                          loSBJournalTran, 
                          lcPanQuery + lcWherecl, 
                          lcWhClause + lcWherecl, 
                          string.Empty, 
                          -1,
                          vLedgerDate.ToString("dd/MM/yyyy"), 
                          vFromTranDate.ToString("dd/MM/yyyy"),
                          vToTranDate.ToString("dd/MM/yyyy"),
                          lbProduct, 
                          lcPanqueryHold, 
                          lcHoldingQuery, 
                          vIspermenentaddr, 
                          vIsNoHoldTran,
                          lcClientHoldQuery,
                          vcFinancialyear,
                          false,
                          0,
                          " ",
                          " ",
                          vcDestination,"TranNew"
                          );
                    }
                    else
                    {
                        ClientTranstquery(loSBTran,
                            loSBDeliveryTran,
                            loSBDelMarginTran,
                            loSBRecieptTran,
                            loSBJournalTran, 
                            lcPanQuery + lcWherecl, 
                            lcWhClause + lcWherecl, 
                            string.Empty, 
                            vnFirmnumber,
                            vLedgerDate.ToString("dd/MM/yyyy"), 
                            vFromTranDate.ToString("dd/MM/yyyy"),
                            vToTranDate.ToString("dd/MM/yyyy"),
                            lbProduct, 
                            lcPanqueryHold, 
                            lcHoldingQuery, 
                            vIspermenentaddr, 
                            vIsNoHoldTran,
                            lcClientHoldQuery,
                            vcFinancialyear,
                            false,
                            0,
                            " ",
                            " ",
                            vcDestination, "TranNew");
                    }

                }

                loSBHold = new StringBuilder();
                loSBHoldPurity = new StringBuilder();
                // lbProduct is reset before it is reused as the product flag for the holding
                // query.
                lbProduct = false;

                // vIsNoHolding is held at false for the specific-period form immediately before
                // the holding query reads it.
                if (vFormName == "havingSpcPeriodTranHolding")
                {
                    vIsNoHolding = false;
                }
                // Reads this firm's face-value and last-closing-rate settings, which are passed
                // through to Clientholdingquery.
                string lcQueryvalHolding = string.Format("select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cGetlastclrate from TBLCDSLPARAMETER where nfirmnumber= {0} ", vnFirmnumber);

                DataTable ldtvalHolding = new DataTable();
                ldtvalHolding = ExecuteDataTable(lcQueryvalHolding.ToString());

                // Rows[0] is read without checking the row count. If the firm has no
                // TBLCDSLPARAMETER row, this throws, and the catch block rethrows the exception.
                string lcGetfacevalueHolding = ldtvalHolding.Rows[0]["cgetfacevalue"].ToString();
                string lcGetlastclrateHolding = ldtvalHolding.Rows[0]["cGetlastclrate"].ToString();
                // The firm argument is -1 when the PAN-wise form has IsPanHold false, which is the
                // opposite of the condition used for the transaction call. The holding filter is
                // the shared clause plus lcHoldWherecl, ordered by cclientboid.
                if (IsPanHold == false && !string.IsNullOrWhiteSpace(vPanId) && vFormName == "PanWiseTranHolding")
                {
                    Clientholdingquery(
                        loSBHold,
                        loSBHoldPurity,
                        vIsShowVal,
                        string.Empty,
                        -1,
                        vMarketdate.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), 
                        vHoldDate.Date.ToString("dd/MM/yyyy"),
                        vnExchId,
                        vcDestination, 
                        lbProduct, 
                        vIsNoHolding, 
                        vIspermenentaddr, 
                        lcWhClause + lcHoldWherecl,
                        " Order By cclientboid ",
                       "HoldingNew", 
                       vcFinancialyear,
                       vHoldDate.Date.ToString("dd/MM/yyyy"),
                       false,
                       " ",
                       " ",
                       false,
                       0,
                       " ",
                       " ",
                       lcGetfacevalueHolding,
                       lcGetlastclrateHolding
                        );
                }
                else
                {
                    // Same arguments as the PAN-only branch above, except that the firm argument
                    // here is vnFirmnumber.
                    Clientholdingquery(
                        loSBHold,
                        loSBHoldPurity,
                        vIsShowVal,
                        string.Empty,
                        vnFirmnumber,
                        vMarketdate.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), vHoldDate.Date.ToString("dd/MM/yyyy"),
                       vnExchId,
                       vcDestination, 
                       lbProduct, 
                       vIsNoHolding,
                       vIspermenentaddr, 
                       lcWhClause + lcHoldWherecl,
                       " Order By cclientboid ",
                       "HoldingNew",
                       vcFinancialyear,
                       vHoldDate.Date.ToString("dd/MM/yyyy"),
                       false,
                       " ",
                       " ",
                       false,
                       0,
                       " ",
                       " ",
                       lcGetfacevalueHolding,
                       lcGetlastclrateHolding
                       );
                }
                // For the account-closed form, the filter is rebuilt as lcpan from the same
                // inputs. It leaves out the generic status switch, the PAN filter and the
                // branch-login subquery. The login is passed separately as a "Y"/"N" flag together
                // with vUsername.
                if (vFormName == "AccountClosedTranHolding")
                {

                    string lcpan = string.Empty;

                    if (!string.IsNullOrWhiteSpace(vcBranchcode))
                        lcpan += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSql(vcBranchcode));

                    if (!string.IsNullOrWhiteSpace(vcGroupcode))
                        lcpan += string.Format(" And  (TBLCDSLCLMAST.cgroupcode) = '{0}' ", EscapeSql(vcGroupcode.Trim()));

                    if ((!string.IsNullOrWhiteSpace(vcFamilyFrom)) & (!string.IsNullOrWhiteSpace(vcFamilyTo)))
                    {
                        lcpan += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSql(vcFamilyFrom));
                        lcpan += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSql(vcFamilyTo));
                    }
                    if ((!string.IsNullOrWhiteSpace(vcClientNameFrom)) & (!string.IsNullOrWhiteSpace(vcClientNameTo)) & vIsAlpha == true)
                    {
                        lcpan += string.Format(" And (TBLCDSLCLMAST.cClientname >= '{0}' ", EscapeSql(vcClientNameFrom));
                        lcpan += string.Format(" And TBLCDSLCLMAST.cClientname <= '{0}' )", EscapeSql(vcClientNameTo));
                    }
                    if ((!string.IsNullOrWhiteSpace(vcClientCodeFrom)) & (!string.IsNullOrWhiteSpace(vcClientCodeTo)) & vIsCode == true)
                    {
                        lcpan += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSql(vcClientCodeFrom));
                        lcpan += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSql(vcClientCodeTo));
                    }
                    if ((!string.IsNullOrWhiteSpace(vClientUds)) & vIsNone == true)
                        lcpan += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildSqlTextList(vClientUds));
                    if (vIspermenentaddr == true)
                    {
                        lcpan += " and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))";
                    }
                    if (vIsExcludeDigital == true && vIsDigital == false)
                    {
                        lcpan += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'N' ";
                    }
                    if (vIsDigital == true && vIsExcludeDigital == false)
                    {
                        lcpan += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                    }
                    // These are the same closing-date and closure-request or opening-date window
                    // tests as in the shared clause, rebuilt here for the letter data.
                    if (vclientstatus.Trim() == "C" || vclientstatus.Trim() == "CLS")
                    {
                        lcpan += string.Format(" and (TBLCDSLCLDETAILS.daccountclosingdate >=  to_date('{0}','dd/mm/yyyy') and TBLCDSLCLDETAILS.daccountclosingdate <= to_date('{1}', 'dd/mm/yyyy'))  and trim(TBLCDSLCLMAST.cclientstatus) in ('C','CLS') ", vAcCloseFromDate.ToString("dd/MM/yyyy"), vAcCloseToDate.ToString("dd/MM/yyyy"));

                    }
                    if (vclientstatus.Trim() == "X" || vclientstatus.Trim() == "TBC")
                    {
                        lcpan += string.Format(" and trim(TBLCDSLCLMAST.cclientstatus) in ('X','TBC') ");
                        lcpan += string.Format(" and (exists (select 'x' from tblcdslclboclosure where TBLCDSLCLMAST.nfirmnumber=tblcdslclboclosure.nfirmnumber ");
                        lcpan += string.Format(" and TBLCDSLCLMAST.cclientboid=tblcdslclboclosure.cclientboid ");
                        lcpan += string.Format(" and (tblcdslclboclosure.drequestedclosuredate >=  to_date('{0}','dd/mm/yyyy') and tblcdslclboclosure.drequestedclosuredate <= to_date('{1}', 'dd/mm/yyyy'))   ", vAcCloseFromDate.ToString("dd/MM/yyyy"), vAcCloseToDate.ToString("dd/MM/yyyy"));
                        lcpan += string.Format(" ) ");
                        lcpan += string.Format(" or (( TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", vAcCloseFromDate.ToString("dd/MM/yyyy"));
                        lcpan += string.Format(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy')))) ", vAcCloseToDate.ToString("dd/MM/yyyy"));
                    }

                    // GetClosongACDataForLetter fills these three builders. They become
                    // TblClCloseAc, TblClCloseAuthoSign and TBLCDSLREPORTSign.
                    loSBMargin = new StringBuilder();
                    loSBMarginAsOn = new StringBuilder();
                    loSBSignature = new StringBuilder();

                    GetClosongACDataForLetter(loSBMargin, loSBMarginAsOn, loSBSignature, vnFirmnumber, lcpan, vIsbranchlogin ? "Y" : "N", vUsername, vcFinancialyear);




                }
                // Notes with ncode 1 feed the holding notes table, and notes with ncode 2 feed the
                // transaction notes table. Each query is filtered only by firm.
                lcNote1Query = "select tblcdslnotes.nfirmnumber  as nfirmnumber,tblcdslnotes.ncode,tblcdslnotes.cnotes1,tblcdslnotes.cnotes2,tblcdslnotes.cnotes3,tblcdslnotes.cnotes4,tblcdslnotes.cnotes5,tblcdslnotes.cnotes6 from tblcdslnotes where ncode=1 and nfirmnumber=" + vnFirmnumber;
                lcNote2Query = "select tblcdslnotes.nfirmnumber  as nfirmnumber,tblcdslnotes.ncode,tblcdslnotes.cnotes1,tblcdslnotes.cnotes2,tblcdslnotes.cnotes3,tblcdslnotes.cnotes4,tblcdslnotes.cnotes5,tblcdslnotes.cnotes6 from tblcdslnotes where ncode=2 and nfirmnumber=" + vnFirmnumber;
                loSBClientList = new StringBuilder();

                // With vIsClientList set, the client list uses the master builder object itself,
                // so TblClientList runs the same SQL as TblMain. Otherwise it gets one placeholder
                // row of blank columns from dual.
                if (vIsClientList == true)
                {
                    loSBClientList = loSB;
                }
                else
                {
                    loSBClientList.AppendFormat("select 0 as nfirmnumber, ' ' as cclientboid,' ' as cbranchname,' ' as cfamilyname, ");
                    loSBClientList.AppendFormat("' ' as cfamilycode, ' ' as cclientname, ' ' as cbranchcode,");
                    loSBClientList.AppendFormat("' ' as cemailaddress, ' ' as cclientaddress1,");
                    loSBClientList.AppendFormat("' ' as cclientaddress2, ' ' as cclientaddress3,");
                    loSBClientList.AppendFormat("' ' as cldclientcode,' ' as cclientcitypin,' ' as cclientstatecountry,");
                    loSBClientList.AppendFormat("' ' as cclientphonefaxno, ' ' as cclientshname, ' ' as cclientthname,");
                    loSBClientList.AppendFormat("' ' as ccustomerstatus, ' ' as ccustomersubstatus, ' '  AS cdpstatusdescription,'N' as cclientpoa,' ' as cguardianname ,' ' as ccustomercategory  from dual ");
                }
                //Creating Report DataSource

                List<lcQueryList> objReportDS = new List<lcQueryList>();

                // Each entry pairs the SQL text with the table name its result is stored under.
                // The last three entries are filled and used only for the account-closed form.
                lcQueryList obj1 = new lcQueryList();
                lcQueryList obj2 = new lcQueryList();
                lcQueryList obj3 = new lcQueryList();
                lcQueryList obj4 = new lcQueryList();
                lcQueryList obj5 = new lcQueryList();
                lcQueryList obj6 = new lcQueryList();
                lcQueryList obj7 = new lcQueryList();
                lcQueryList obj8 = new lcQueryList();
                lcQueryList obj9 = new lcQueryList();
                obj1.lcQuery = loSB.ToString(); obj1.lcTableName = "TblMain";
                // The transaction text is the five builders joined in a fixed order: transaction,
                // delivery, delivery margin, receipt, journal.
                obj2.lcQuery = loSBTran.ToString() + loSBDeliveryTran.ToString() + loSBDelMarginTran.ToString() + loSBRecieptTran.ToString() + loSBJournalTran.ToString(); obj2.lcTableName = "TblTran";
                obj3.lcQuery = loSBHold.ToString() + loSBHoldPurity.ToString(); obj3.lcTableName = "TblHold";
                obj4.lcQuery = lcNote1Query; obj4.lcTableName = "TBLCDSLREPORTNoteHold";
                obj5.lcQuery = lcNote2Query; obj5.lcTableName = "TBLCDSLREPORTNoteTran";
                obj6.lcQuery = loSBClientList.ToString(); obj6.lcTableName = "TblClientList";
                if (vFormName == "AccountClosedTranHolding")
                {
                    obj7.lcQuery = loSBMargin.ToString(); obj7.lcTableName = "TblClCloseAc";
                    obj8.lcQuery = loSBMarginAsOn.ToString(); obj8.lcTableName = "TblClCloseAuthoSign";

                    obj9.lcQuery = loSBSignature.ToString(); obj9.lcTableName = "TBLCDSLREPORTSign";
                }

                // Entries are added in a fixed order: main, transaction, holding, the two notes
                // tables and the client list. The three account-closed tables follow when they
                // apply.
                objReportDS.Add(obj1);
                objReportDS.Add(obj2);
                objReportDS.Add(obj3);
                objReportDS.Add(obj4);
                objReportDS.Add(obj5);
                objReportDS.Add(obj6);
                if (vFormName == "AccountClosedTranHolding")
                {
                    objReportDS.Add(obj7);
                    objReportDS.Add(obj8);
                    objReportDS.Add(obj9);
                }

                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine +
                                        "Query 1 : " + loSB.ToString() + Environment.NewLine +
                                        "Query 2 : " + loSBTran.ToString() + loSBDeliveryTran.ToString() + loSBDelMarginTran.ToString() + loSBRecieptTran.ToString() + loSBJournalTran.ToString() + Environment.NewLine +
                                        "Query 3 : " + loSBHold.ToString() + loSBHoldPurity.ToString() + Environment.NewLine +
                                        "Query 5 : " + loSBClientList;


                }
                // Runs every query in objReportDS, in the order they were added to the list.
                ExecuteQueryUsingThread(
                    objReportDS
                    );
                // On success the message is "OK". With lbReturnError, it is followed by the
                // master, transaction and holding query text.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine +
                                                "Query : " + loSB.ToString() + Environment.NewLine +
                                                loSBTran.ToString() + loSBDeliveryTran.ToString() + loSBDelMarginTran.ToString() + loSBRecieptTran.ToString() + loSBJournalTran.ToString() + Environment.NewLine +
                                                loSBHold.ToString()  + loSBHoldPurity.ToString();
                }
                // Returns loDataSet after the batch of queries has been executed.
                return loDataSet;
            }
            catch (Exception ex)
            {

                // The message holds the stack trace, not the exception message. With
                // lbReturnError, the master query text is appended and is blank if the failure
                // came before loSB was built. Because lcErrorMessage is a ref parameter, the
                // caller sees it even though the exception is rethrown with its original stack.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine +
                                                    "Query : " + loSB;
                }
                throw;
            }

        }
        #endregion
    }

    #endregion
}
