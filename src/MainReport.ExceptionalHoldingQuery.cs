/*
 * Writes Oracle SQL text for the exceptional holding report into two StringBuilders owned by the
 * caller. Unless vOption is "ExcNoHoldWithNoTran", the first builder gets a WITH-prefixed SELECT
 * of clients' positive holdings on the holding date, summed per client, ISIN, settlement and
 * holding type, with optional closing-rate values and ledger balances. When vNohold is true, the
 * second builder gets a SELECT of open clients with no holding on that date and no dated rows in
 * the transaction range, filled with placeholder holding columns. The ORDER BY always goes last
 * into the second builder, so the caller must concatenate first then second. Both SELECTs expose
 * the same aliases in the same order, so one column layout results whichever is produced.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Ionic.Zip;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Data.OleDb;
using static System.Net.Mime.MediaTypeNames;
using System.Xml.Serialization;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Both builders are only ever appended to, so any text already in them stays in front of
        /// the generated SQL. vClosingDate, vHoldingdate, vLedgerDate and the transaction and
        /// account-opening dates must already be dd/MM/yyyy strings, because each is quoted into a
        /// TO_DATE(..., 'dd/MM/yyyy') call. vStringCond is raw SQL that must begin with AND, and
        /// vAddrQuery must be an ORDER BY clause, since three more sort columns follow it.
        /// </summary>
        public void ExceptionalClientholdingquery(StringBuilder vStringHold, StringBuilder vStringNoHold, string vOption, bool vShowValue, string vDigitalBouncemailFile, long vFirmNumber, string vClosingDate, string vHoldingdate, int vExchangeId, string vReportDestination, bool vShowPledgeeHolding, bool vNohold, bool vPermAddr, string vStringCond, string vAddrQuery, string vFormName, string vFinancialyear, bool vIsledger, string vLedgerDate, string vStartTranDate, string vEndTranDate, string vAcOpenFromDate, string vAcOpenToDate,string vGetfaceValue,string vcGetlastclrate)
        {
            var loopTo = DateTime.Now;

            // The holding SELECT is written for every option except "ExcNoHoldWithNoTran"; that
            // option produces only the no-holding SELECT further down.
            if (vOption != "ExcNoHoldWithNoTran")
            {

                // The parameter CTE exposes the firm's two rate flags, which tblclosingrate reads
                // when values are shown. The CTE definitions are chained with commas, so each must
                // end with "), " except the last.
                vStringHold.AppendLine("  with parameter as ");
                vStringHold.AppendLine("   (select CGETLASTCLRATE, CGETFACEVALUE, nfirmnumber ");
                vStringHold.AppendLine("      from TBLCDSLPARAMETER ");
                vStringHold.AppendFormat("     where nfirmnumber = {0}), ", vFirmNumber);

                // With values shown, isindetails reduces the firm's holdings on the holding date
                // to one row per ISIN. tblclosingrate then calls dpcdsl.newclosingrate with that
                // ISIN, the closing date and the two parameter flags, and reads getrate(), so each
                // rate is computed once per ISIN rather than once per holding row.
                if (vShowValue)
                {
                    vStringHold.AppendLine("  isindetails as ");
                    vStringHold.AppendLine("   (select TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber ");
                    vStringHold.AppendLine("      from TBLCDSLBOHOLDINGNEW ");
                    vStringHold.AppendFormat("     where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    vStringHold.AppendFormat("       and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                    vStringHold.AppendLine("     group by TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber), ");

                    vStringHold.AppendLine("  tblclosingrate as  ");
                    vStringHold.AppendLine("   (select isindetails.cisincode,  ");
                    vStringHold.AppendFormat("           dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/mm/yyyy'), parameter.CGETFACEVALUE, parameter.CGETLASTCLRATE) ", vClosingDate);
                    vStringHold.AppendLine("           .getrate() as nclosingrate ");
                    vStringHold.AppendLine("      from isindetails, parameter  ");
                    vStringHold.AppendLine("     where isindetails.nfirmnumber = parameter.nfirmnumber) ");
                }
                else
                {
                    // Without values, tblclosingrate is a single dummy row with a blank ISIN and
                    // rate 0. The outer join on cisincode keeps every holding row, and
                    // tblclosingrate.nclosingrate can stay in the GROUP BY list, so the rest of
                    // the SELECT text is identical in both modes.
                    vStringHold.AppendLine("  tblclosingrate as  ");
                    vStringHold.AppendLine("   (select ' ' as cisincode,  ");
                    vStringHold.AppendFormat("           0 as nclosingrate " );
                    vStringHold.AppendLine("      from dual )  ");
                }

                vStringHold.AppendLine("select TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                vStringHold.AppendLine(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME, TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.citpannumber, ");
                if (vPermAddr)
                {
                    vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                    vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                    vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,'')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,''))) ||', ') || 'Pin : ' ||trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,''))) AS cclientcityPin, ");
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' ||trim( nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,  decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                }
                else
                {
                    // The city is followed by ", " only when it is present. City 'mumbai' with pin
                    // '400001' gives 'Mumbai, Pin : 400001', and a blank city gives 'Pin :
                    // 400001'.
                    vStringHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                    vStringHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                    vStringHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' ||trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                    // Combines state, country, city and pin in that order. For example, state
                    // 'maharashtra', country 'india', city 'mumbai' and pin '400001' give
                    // 'Maharashtra, India, Mumbai, Pin : 400001'.
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                    vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
                }
                vStringHold.AppendLine("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                // cClientShName and cClientThName each join their five name parts with single
                // spaces and trim the ends. Interior double spaces can remain when a middle part
                // is empty.
                vStringHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                vStringHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                // ccustomerstatus, cClientPOA and cguardianname are constant single spaces, kept
                // so both SELECTs share the same columns.
                vStringHold.AppendLine(" ' ' as ccustomerstatus, ");
                vStringHold.AppendLine("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                // nbal comes from the outer-joined tbltempled. nvl turns a missing ledger row into
                // 0.
                vStringHold.AppendLine("TBLCDSLDPSTATUS.cdpstatusdescription ,nvl(tbltempled.nbal,0) as nbal, ");
                vStringHold.AppendLine(" ' ' as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
                // translate swaps commas for semicolons in each address list, and nvl turns a
                // missing list into a single space.
                vStringHold.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE, ");
                vStringHold.AppendLine("TBLCDSLISIN.CISINSHORTNAME AS CISINSHORTNAME, ");
                vStringHold.AppendLine("TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID, ");
                vStringHold.AppendLine("TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION, ");
                // Sums the quantity over all holding rows that share the GROUP BY keys. Because of
                // the NHOLDINGQTY > 0 condition below, only positive rows contribute.
                vStringHold.AppendLine("sum(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY) as NHOLDINGQTY, ");
                if (vShowValue)
                {
                    // The amount is the summed quantity times the ISIN's closing rate, for example
                    // 150 × 20.5 = 3075. dmrkdate carries the closing date here.
                    vStringHold.AppendFormat(" tblclosingrate.nclosingrate as nrate, (sum(TBLCDSLBOHOLDINGNEW.nholdingqty) * tblclosingrate.nclosingrate) as namt, ");
                    vStringHold.AppendFormat(" TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vClosingDate);
                }

                else
                {
                    // Without values, rate and amount are 0 and dmrkdate carries the holding date
                    // instead of the closing date.
                    vStringHold.AppendFormat("0 as nRATE,0 as nAmt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate);
                }

                vStringHold.AppendLine(" TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE , ");
                vStringHold.AppendLine(" TBLCDSLBOHOLDINGNEW.dholdingdate as dholdingdate    ");
                // vDigitalBouncemailFile is spliced in as raw text before TBLCDSLCLBACKOFFDETAILS.
                // Any non-empty value must therefore be a complete FROM item followed by a comma.
                vStringHold.AppendFormat(" From TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,TBLCDSLISIN,TBLCDSLCLMAST,{0} TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS,  ", vDigitalBouncemailFile);
                vStringHold.AppendLine(" tblcdslbrmast,TBLCDSLFAMILY,  ");

                // The ledger derived table gives one balance per account: debits minus credits up
                // to the ledger date within the financial year. Debits of 500 and credits of 200
                // give nbal 300.
                if (vIsledger)
                {
                    vStringHold.AppendLine(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
                    vStringHold.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vFirmNumber);
                    // vLedgerDate is a string, and string formatting ignores the dd/MM/yyyy
                    // specifier, so the caller's text is inserted unchanged.
                    vStringHold.AppendFormat("  And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vLedgerDate);
                    vStringHold.AppendFormat("  And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode ", vFinancialyear);
                    // For any destination other than "Screen", only accounts whose debits exceed
                    // credits are kept. The others then get nbal 0 through the outer join and nvl.
                    if (vReportDestination != "Screen")
                    {
                        vStringHold.AppendFormat(" having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt)>0)  tbltempled, ");
                    }
                    else
                    {
                        vStringHold.AppendFormat(" )   tbltempled, " );
                    }
                }
                else
                {
                    // Without ledger data, tbltempled is one dummy row with a blank account code
                    // and balance 0. A client id other than ' ' finds no match, so nbal becomes 0.
                    vStringHold.AppendFormat(" (Select {0} as nfirmnumber,' ' as cAccountcode,0 as nbal  from dual  )  tbltempled,  ", vFirmNumber);
                }

                // The sub-status derived table keeps one row per sub-status code, taking
                // max(ccustomerstatus), so joining it cannot multiply holding rows. tblclosingrate
                // is listed last so its outer join can be written below.
                vStringHold.AppendLine(" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY ,tblclosingrate ");
                // The joins to the ISIN, holding-type and client-master tables are inner joins. A
                // holding row whose ISIN, type or client is missing from those tables is dropped.
                vStringHold.AppendLine("Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE=TBLCDSLHOLDINGTYPE.NHOLDINGTYPE ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                // (+) is Oracle's outer-join marker. A holding whose ISIN has no tblclosingrate
                // row is still listed, with a null rate.
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cisincode=tblclosingrate.cisincode(+) ");
                
                // These two conditions restrict the holding rows to this firm and exactly the
                // requested holding date.
                vStringHold.AppendFormat("and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                vStringHold.AppendFormat("and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                if (vPermAddr)
                {
                    vStringHold.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                }

                // The branch and family joins are inner joins, with family matched on firm, branch
                // and family code, so a client without both rows is dropped.
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode " );
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber "  );
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode "  );
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber "  );
                vStringHold.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode "); 

                // Quantity is filtered per raw holding row before summing.
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGQTY > 0 ");
                // Back-office details, client details and holder names are outer joined, so a
                // client without those rows still appears, with nulls that the nvl calls above
                // turn into blanks.
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                
                // The two appends form one condition and must stay adjacent; neither adds a line
                // break.
                vStringHold.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = " );
                vStringHold.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  " );
                
                // The DP status join is an inner join, so the client's status code must exist in
                // TBLCDSLDPSTATUS for the client to appear.
                vStringHold.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                vStringHold.AppendLine("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                // Balances are matched on firm, and on the account code equalling the client id.
                vStringHold.AppendLine(" and TBLCDSLBOHOLDINGNEW.nfirmnumber= tbltempled.nfirmnumber(+) ");
                vStringHold.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid=tbltempled.caccountcode(+) ");

                // Holding type 13 rows are excluded unless vShowPledgeeHolding is set.
                if (!vShowPledgeeHolding)
                {
                    vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nholdingtype !=13 ");
                }

                // The caller's filters are added as-is. They refer to TBLCDSLCLMAST and
                // TBLCDSLCLBACKOFFDETAILS, which both SELECTs list in FROM.
                if (!string.IsNullOrWhiteSpace(vStringCond))
                {
                    vStringHold.AppendLine(vStringCond);
                }

                // Keeps only clients whose account was opened within the inclusive date range and
                // has no closing date.
                if (vOption == "ExcHoldWithAcOpen")
                {
                    vStringHold.AppendFormat(" and (TBLCDSLCLDETAILS.daccountopeningdate >=TO_DATE('{0}','dd/MM/yyyy')  and TBLCDSLCLDETAILS.daccountopeningdate <= TO_DATE('{1}','dd/MM/yyyy') ) and TBLCDSLCLDETAILS.DACCOUNTCLOSINGDATE IS NULL ", vAcOpenFromDate, vAcOpenToDate);
                }

                // Keeps clients with holdings but no TBLCDSLBODATESNEW row between the transaction
                // dates. The subquery has its own TBLCDSLCLDETAILS, so a client is dropped only if
                // such a row exists for an account opened by the end date and not closed.
                if (vOption == "ExcHoldWithNoTran")
                {
                    vStringHold.AppendFormat(" AND not exists    (SELECT 'x' ");
                    vStringHold.AppendFormat(" From TBLCDSLBODATESNEW,TBLCDSLCLDETAILS   Where TBLCDSLBODATESNEW.cClientBoId = TBLCDSLCLMAST.cClientBoId " );
                    vStringHold.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER " );
                    vStringHold.AppendFormat(" AND TBLCDSLBODATESNEW.CCLIENTBOID = TBLCDSLCLDETAILS.CCLIENTBOID "  );
                    vStringHold.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLDETAILS.NFIRMNUMBER "  );
                    vStringHold.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate >= TO_DATE('{0}', 'dd/MM/yyyy')  ", vStartTranDate);
                    vStringHold.AppendFormat(" AND TBLCDSLBODATESNEW.dholdingdate <= TO_DATE('{0}', 'dd/MM/yyyy')  ", vEndTranDate);
                    vStringHold.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = {0}   ", vFirmNumber);
                    vStringHold.AppendFormat(" AND (TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE <=  TO_DATE('{0}', 'dd/MM/yyyy') AND (TBLCDSLCLDETAILS.DACCOUNTCLOSINGDATE IS NULL)) )", vEndTranDate);
                }
                // Every non-aggregated column or column used inside a selected expression must
                // appear here, including tbltempled.nbal and tblclosingrate.nclosingrate. Adding a
                // selected column requires adding it here too. Repeated entries do not change the
                // grouping.
                vStringHold.AppendLine("group by TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLBOHOLDINGNEW.cisincode,CISINSHORTNAME,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE, dholdingdate, ");
                vStringHold.AppendLine(" TBLCDSLCLDETAILS.cclientpincode,TBLCDSLCLMAST.cldclientcode,tblcdslbrmast.cbranchname,TBLCDSLFAMILY.cfamilyname ,");
                vStringHold.AppendLine("TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLDETAILS.citpannumber,TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,TBLCDSLCLDETAILS.CEMAILADDRESS,TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,CLDCLIENTCODE,  ");
                vStringHold.AppendLine("TBLCDSLCUSTSTHOLDER.cshsuffix,TBLCDSLCUSTSTHOLDER.cshtitle,TBLCDSLCUSTSTHOLDER.cshfirstname, ");
                vStringHold.AppendLine("TBLCDSLCUSTSTHOLDER.cshmiddlename,TBLCDSLCUSTSTHOLDER.cshlastname, ");
                vStringHold.AppendLine("TBLCDSLCUSTSTHOLDER.cthsuffix, TBLCDSLCUSTSTHOLDER.cthtitle,TBLCDSLCUSTSTHOLDER.cthfirstname, ");
                vStringHold.AppendLine("TBLCDSLCUSTSTHOLDER.cthmiddlename,TBLCDSLCUSTSTHOLDER.cthlastname,TBLCDSLCUSTSUBSTATUS.ccustomerstatus , TBLCDSLDPSTATUS.cdpstatusdescription,TBLCDSLCUSTCATEGORY.ccustomercategory, ");
                vStringHold.AppendLine("cclientaddress1,cclientaddress2,cclientaddress3,TBLCDSLCLDETAILS.cclientcity, TBLCDSLCLDETAILS.cclientpincode , ");
                vStringHold.AppendLine("TBLCDSLCLDETAILS.cclientstate,TBLCDSLCLDETAILS.cclientcountry, TBLCDSLCLDETAILS.cclientcity, TBLCDSLCLDETAILS.cclientpincode, ");
                vStringHold.AppendLine(" TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,   TBLCDSLCLDETAILS.CCLIENTFAXNO,  ");
                vStringHold.AppendLine(" TBLCDSLCLDETAILS.CPCLIENTADDRESS1,TBLCDSLCLDETAILS.CPCLIENTADDRESS1,TBLCDSLCLDETAILS.CPCLIENTADDRESS2 ,TBLCDSLCLDETAILS.CPCLIENTADDRESS3 , ");
                vStringHold.AppendLine("TBLCDSLCLDETAILS.CPclientcity, TBLCDSLCLDETAILS.CPclientpincode , TBLCDSLCLDETAILS.CPclientstate,TBLCDSLCLDETAILS.CPclientstate,TBLCDSLCLDETAILS.CPclientcountry , ");
                vStringHold.AppendLine("TBLCDSLCLDETAILS.CPclientstate , TBLCDSLCLDETAILS.CPclientcountry,   TBLCDSLCLDETAILS.CPclientcity,  TBLCDSLCLDETAILS.CPclientpincode , ");
                vStringHold.AppendLine(" TBLCDSLCLDETAILS.cpCLIENTFAXNO , tbltempled.nbal ,tblclosingrate.nclosingrate ");
            }

            // Built only for "ExcNoHoldWithNoTran", the one option for which the caller sets
            // vNohold.
            if (vNohold)
            {
                vStringNoHold.AppendLine(" select  TBLCDSLCLMAST.nfirmnumber as nfirmnumber,TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                vStringNoHold.AppendLine(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME,  TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.citpannumber, ");
                if (vPermAddr)
                {
                    vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                    vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                    vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,'')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,''))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,''))) AS cclientcityPin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,   decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                }
                else
                {
                    vStringNoHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                    vStringNoHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                    vStringNoHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
                }
                vStringNoHold.AppendLine("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                vStringNoHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                vStringNoHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                vStringNoHold.AppendLine(" ' ' as ccustomerstatus, ");
                vStringNoHold.AppendLine("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                vStringNoHold.AppendLine("TBLCDSLDPSTATUS.cdpstatusdescription , nvl(tbltempled.nbal,0) as nbal ,");
                vStringNoHold.AppendLine(" ' ' as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
                vStringNoHold.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                // Constant placeholders fill the holding columns so the row layout matches the
                // holding SELECT. Quantity, rate, amount and holding type are all 0.
                vStringNoHold.AppendLine("  'XXXXXXXXXXXX' AS CISINCODE, ");
                vStringNoHold.AppendLine("'No Holding ' AS CISINSHORTNAME, ");
                vStringNoHold.AppendLine("' ' as CSETTLEMENTID, ");
                // The two transaction date strings are embedded in the description text, giving
                // "No Holding and No Transaction Between <start> and <end>".
                vStringNoHold.AppendFormat(" 'No Holding and No Transaction Between '||'{0}'||' and '||'{1}'  as CHOLDINGTYPEDESCRIPTION, ", vStartTranDate, vEndTranDate);
                vStringNoHold.AppendLine("0 as NHOLDINGQTY, ");
                // Both dmrkdate and dholdingdate carry the holding date.
                vStringNoHold.AppendFormat("0 AS nRATE, 0 as namt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate);
                vStringNoHold.AppendLine("0 as NHOLDINGTYPE ,");
                vStringNoHold.AppendFormat("   TO_DATE('{0}','dd/MM/yyyy') as dholdingdate   ", vHoldingdate);
                // Only client tables are in FROM, with no holding, ISIN or closing-rate table, so
                // there is one row per matching client.
                vStringNoHold.AppendFormat("From TBLCDSLCLMAST,{0} TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS, ", vDigitalBouncemailFile);
                vStringNoHold.AppendLine("tblcdslbrmast,TBLCDSLFAMILY, ");

                // The ledger balance and its Screen/HAVING rule match the holding SELECT exactly.
                if (vIsledger)
                {
                    vStringNoHold.AppendLine(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
                    vStringNoHold.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vFirmNumber);
                    vStringNoHold.AppendFormat("  And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vLedgerDate);
                    vStringNoHold.AppendFormat("  And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode ", vFinancialyear);
                    if (vReportDestination != "Screen")
                    {
                        vStringNoHold.AppendFormat(" having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt)>0 )  tbltempled, " );
                    }
                    else
                    {
                        vStringNoHold.AppendFormat(" )   tbltempled, ");
                    }
                }
                else
                {
                    vStringNoHold.AppendFormat(" (Select {0} as nfirmnumber,' ' as cAccountcode,0 as nbal  from dual  )  tbltempled, ", vFirmNumber);
                }

                // Uses the same lookup tables as the holding SELECT, without tblclosingrate.
                vStringNoHold.AppendLine(" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY  ");
                vStringNoHold.AppendLine("Where  ");
                // The firm number is concatenated directly, unlike the formatted appends around
                // it.
                vStringNoHold.AppendLine(" TBLCDSLCLMAST.nfirmnumber= " + vFirmNumber);
                // Drops any client with a TBLCDSLCLHOLDINGDATESNEW row on the holding date whose
                // account was open then, meaning opened on or before that date and not closed
                // before it.
                vStringNoHold.AppendLine("and not exists(select 'X' from TBLCDSLCLHOLDINGDATESNEW,TBLCDSLCLDETAILS where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= " + vFirmNumber);
                vStringNoHold.AppendFormat("and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy')   ", vHoldingdate);
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber  ");
                vStringNoHold.AppendFormat("and (TBLCDSLCLDETAILS.daccountclosingdate is null or TBLCDSLCLDETAILS.daccountclosingdate>=TO_DATE('{0}', 'dd/MM/yyyy')) ", vHoldingdate);
                vStringNoHold.AppendFormat("and TBLCDSLCLDETAILS.daccountopeningdate<= to_date('{0}','dd/MM/yyyy') ) ", vHoldingdate);

                // Also drops any client id that has a TBLCDSLBODATESNEW row between the
                // transaction dates for this firm.
                vStringNoHold.AppendFormat(" AND TBLCDSLCLMAST.CCLIENTBOID NOT IN   (SELECT DISTINCT TBLCDSLBODATESNEW.CCLIENTBOID ");
                vStringNoHold.AppendFormat(" From TBLCDSLBODATESNEW, TBLCDSLCLMAST, TBLCDSLCLDETAILS   Where TBLCDSLBODATESNEW.cClientBoId = TBLCDSLCLMAST.cClientBoId " );
                vStringNoHold.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER "  );
                vStringNoHold.AppendFormat(" AND TBLCDSLBODATESNEW.CCLIENTBOID = TBLCDSLCLDETAILS.CCLIENTBOID "  );
                vStringNoHold.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = TBLCDSLCLDETAILS.NFIRMNUMBER "  );
                vStringNoHold.AppendFormat(" and TBLCDSLBODATESNEW.dholdingdate >= TO_DATE('{0}', 'dd/MM/yyyy')  ", vStartTranDate);
                vStringNoHold.AppendFormat(" AND TBLCDSLBODATESNEW.dholdingdate <= TO_DATE('{0}', 'dd/MM/yyyy')  ", vEndTranDate);
                vStringNoHold.AppendFormat(" AND TBLCDSLBODATESNEW.NFIRMNUMBER = {0} ) ", vFirmNumber);
                // Back-office and client details are outer joined, as in the holding SELECT.
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");
                if (vPermAddr)
                {
                    vStringNoHold.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                }
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                vStringNoHold.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                vStringNoHold.AppendLine("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltempled.nfirmnumber(+) ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltempled.caccountcode(+) ");
                // The client's own account must be open on the holding date: opened on or before
                // it and either not closed or closed on or after it.
                vStringNoHold.AppendFormat("and (TBLCDSLCLDETAILS.daccountclosingdate is null or TBLCDSLCLDETAILS.daccountclosingdate>=TO_DATE('{0}', 'dd/MM/yyyy')) ", vHoldingdate);
                vStringNoHold.AppendFormat("and TBLCDSLCLDETAILS.daccountopeningdate<= to_date('{0}','dd/MM/yyyy')  ", vHoldingdate);

                // Applies the same caller filters as the holding SELECT.
                if (!string.IsNullOrWhiteSpace(vStringCond))
                {
                    vStringNoHold.AppendLine(vStringCond);
                }


            }

            // The ORDER BY goes into the second builder even when that builder holds no SELECT, so
            // the caller's concatenation always ends with it. For sort order 1 the tail reads "
            // Order By  cclientname, cclientboid ,NHOLDINGTYPE,CISINSHORTNAME, CISINCODE".
            vStringNoHold.AppendLine("  " + vAddrQuery);
            vStringNoHold.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");

        }
    }
}
