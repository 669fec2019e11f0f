/*
 * Builds, as text, the Oracle SQL for a client holding report: Clientholdingquery writes the
 * holdings query into vStringHold, and the no-holding rows plus the ORDER BY into vStringNoHold,
 * and runs nothing itself. Text is written only when vFormName is HoldingNew, HoldingNewCLINFO or
 * BILL. With vIsnewrate the holdings part is a WITH query whose client, ISIN and closing-rate
 * subqueries feed one final join, so the rate function runs once per ISIN. Otherwise a single
 * grouped SELECT prices each group inline. The no-holding part begins with UNION ALL and repeats
 * the holdings column list with fixed values in the holding columns, so vStringNoHold is meant to
 * follow vStringHold directly. Every argument, including the caller's condition and the date
 * strings, is spliced into the text as given.
 */
using System;
using System.Globalization;
using System.Data.OleDb;
using System.Text;
using System.Net.Sockets;
using System.Net.Cache;
using Ionic.Zip;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System.Data.Common;
using System.Runtime.ConstrainedExecution;


namespace TelraVio
{
    public partial class MainReport:ValidateConnection
    {
        /// <summary>
        /// Both builders are only appended to, never cleared, so they should arrive empty or
        /// holding text this SQL may follow. Every date string (vClosingDate, vHoldingdate,
        /// vdBillFromdate, vdBillTodate, vLedgerDate, vStartDate, vEndDate) is placed inside
        /// TO_DATE with a day/month/year mask, so each must already be dd/mm/yyyy text. They are
        /// all strings, so any format item such as {0:dd/MM/yyyy} applied to them has no effect and
        /// the text goes in unchanged.
        /// </summary>
        public void Clientholdingquery(StringBuilder vStringHold, StringBuilder vStringNoHold , bool vShowValue,
			string vDigitalBouncemailFile, int vFirmNumber, string vClosingDate, string vHoldingdate,int vExchangeId, string vReportDestination,
			bool vShowPledgeeHolding,bool vNohold, bool vPermAddr,
            string vStringCond, string vAddrQuery, string vFormName, string vFinancialyear,
            string vLedgerDate, bool vExcludeAmc, string vStartDate, string vEndDate, bool vIsFilteramt, double vFilteramt,
            string vdBillFromdate, string vdBillTodate, string vCGETFACEVALUE, string vcgetlastclrate, bool vIsnewrate
            )
        {
            // All of the SQL is built inside this test. For any other form name neither builder is
            // written to, not even the ORDER BY at the end.
            if (vFormName == "HoldingNew" || vFormName == "HoldingNewCLINFO" || vFormName == "BILL")
                {
                // New-rate path: a WITH clause of four named subqueries (parameter, clientdetails,
                // isindetails, tblclosingrate) followed by one SELECT that joins them. vShowValue
                // is not consulted here, so rate and amount columns are always computed on this
                // path.
                if (vIsnewrate)
                {
                    // This repeats the outer form-name test, so within this method it always holds
                    // and the WITH clause is always written on the new-rate path.
                    if (vFormName == "HoldingNew" || vFormName == "HoldingNewCLINFO" || vFormName =="BILL")
                    {

                        vStringHold.AppendLine("   \twith parameter as                                                                         ");
                        // The parameter subquery gives the firm's two settings that the
                        // closing-rate function takes. tblclosingrate inner-joins it on firm
                        // number, so if TBLCDSLPARAMETER has no row for vFirmNumber no ISIN gets a
                        // rate, and nrate and namt come out null through the outer join in the
                        // final SELECT.
                        vStringHold.AppendFormat("   (select CGETLASTCLRATE,CGETFACEVALUE,nfirmnumber from  TBLCDSLPARAMETER where  nfirmnumber = {0} ), ", vFirmNumber);
                        // clientdetails holds one set of client-level columns per client, and the
                        // final SELECT reads every client column from it. Its body depends on the
                        // form: HoldingNewCLINFO reads the client master alone, the other forms
                        // join holdings and client tables under all the filters below.
                        vStringHold.AppendLine("   clientdetails as                                                                           ");
                        if (vFormName != "HoldingNewCLINFO")
                        {

                            // DISTINCT removes the repeats that come from joining each client to
                            // every one of its holding rows, since only client columns are
                            // selected from that join.
                            vStringHold.AppendLine(" ( select distinct TBLCDSLBOHOLDINGNEW.nfirmnumber,                                          ");
                            vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.cclientboid,                                                                   ");
                            vStringHold.AppendLine("  initcap(TBLCDSLCLMAST.cclientname) as cclientname,                                           ");
                            vStringHold.AppendLine("  initcap(tblcdslbrmast.cbranchname) AS cbranchname,                                           ");
                            vStringHold.AppendLine("  TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,                                                    ");
                            vStringHold.AppendLine("  initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME,                                           ");
                            vStringHold.AppendLine("  TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,                                                    ");
                            vStringHold.AppendLine("  TBLCDSLCLDETAILS.citpannumber, TBLCDSLCLDETAILS.cclientpincode,                               ");
                            if (vPermAddr)
                            {
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");

                                // City and pin: a non-empty city gets ', ' appended before 'Pin :
                                // '. For example, city 'X' and pin '100' give 'X, Pin : 100', and
                                // a null city gives 'Pin : 100'.
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,''), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', (nvl(TBLCDSLCLDETAILS.CPclientcity,'')) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,'')) AS cclientcityPin, ");
                                // State and country are joined the same way: the state plus ', '
                                // when a state exists, then the country. A null state leaves only
                                // the country.
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
                                // cclientstatecountrypin joins the state/country expression and
                                // the city/pin expression with ', ' between them. Both halves make
                                // the same permanent-or-correspondence choice, so they never mix
                                // addresses.
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
                                // On the correspondence fallback this column shows 'Tel No. ' and
                                // ' Fax :  ' parts for whichever of phone and fax are non-blank.
                                // When the permanent address is used it carries only the permanent
                                // fax part and no telephone.
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,  decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                            }
                            else
                            {
                                // Without vPermAddr only correspondence columns are used.
                                // nvl(x,'') still yields NULL in Oracle, so missing lines stay
                                // null.
                                vStringHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                                vStringHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                                vStringHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                                // Same city/pin and state/country rules as the permanent branch,
                                // but always from the correspondence columns, with city and state
                                // trimmed before ', ' is added.
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
                            }

                            vStringHold.AppendLine("  TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE,                                                ");
                            // Each holder name joins suffix, title, first, middle and last names,
                            // each trimmed, with single spaces. The outer trim strips only the
                            // ends, so missing inner parts leave doubled spaces. For example, only
                            // first 'A' and last 'B' give 'A  B'. The second holder name below
                            // follows the same rule.
                            vStringHold.AppendLine("  trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '')) || ' ' ||                                  ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '')) || ' ' ||                                   ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '')) || ' ' ||                               ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '')) || ' ' ||                              ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname, ''))) as cClientShName,                       ");
                            vStringHold.AppendLine("  trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '')) || ' ' ||                                  ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '')) || ' ' ||                                   ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '')) || ' ' ||                               ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '')) || ' ' ||                              ");
                            vStringHold.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname, ''))) as cClientThName,                       ");
                            // Constant blank columns such as ccustomerstatus and cguardianname
                            // keep this column list in step with the HoldingNewCLINFO body and the
                            // no-holding union.
                            vStringHold.AppendLine("  ' ' as ccustomerstatus,                                        ");
                            vStringHold.AppendLine("  TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus,                                  ");
                            vStringHold.AppendLine("  TBLCDSLDPSTATUS.cdpstatusdescription,                                                        ");
                            // tbltemp.cClientPOA can be referenced only when the tbltemp subquery
                            // is in the FROM list. So the POA column, the subquery and its join
                            // are all added only when the caller's condition contains that exact,
                            // case-sensitive text. Otherwise a blank POA column is emitted.
                            if (vStringCond.Contains("tbltemp.cClientPOA"))
                            {
                                vStringHold.AppendLine("  nvl(TBLTEMP.cClientPOA, 'N') as cClientPOA,                                              ");
                            }
                            else
                            {
                                vStringHold.AppendLine("  ' ' as cClientPOA,   ");
                            }
                            vStringHold.AppendLine("  ' ' as cguardianname,                                                                    ");
                            vStringHold.AppendLine("  TBLCDSLCUSTCATEGORY.ccustomercategory as ccustomercategory,                                  ");
                            // translate turns every comma in the address lists into a semicolon,
                            // and nvl turns a missing list into a single space.
                            vStringHold.AppendLine("  nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS, ',', ';'), ' ') as CEMAILADDRESS,              ");
                            vStringHold.AppendLine("  NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC, ',', ';'), ' ') as CEMAILADDRESSCC,   ");
                            vStringHold.AppendLine("  NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC, ',', ';'), ' ') as CEMAILADDRESSBCC, ");
                            // The two report dates become constant columns. AppendFormat adds no
                            // line break, so the leading spaces in each fragment keep the SQL
                            // tokens apart.
                            vStringHold.AppendFormat(" TO_DATE('{0}', 'dd/mm/yyyy') as dmrkdate, ",vClosingDate);
                            vStringHold.AppendFormat(" TO_DATE('{0}', 'dd/mm/yyyy') as dholdingdate  ",vHoldingdate);
                            vStringHold.AppendLine(" from TBLCDSLBOHOLDINGNEW,                                                                            ");
                            vStringHold.AppendLine("   TBLCDSLCLMAST,                                                                              ");
                            vStringHold.AppendLine("   TBLCDSLCLBACKOFFDETAILS,                                                                    ");
                            vStringHold.AppendLine("   TBLCDSLCLDETAILS,                                                                           ");
                            vStringHold.AppendLine("   tblcdslbrmast,                                                                              ");
                            vStringHold.AppendLine("   TBLCDSLFAMILY,                                                                              ");
                            vStringHold.AppendLine("   TBLCDSLCUSTSTHOLDER,                                                                        ");
                            // Sub-status is grouped by code, taking the max status, so each code
                            // maps to one row and the outer join cannot multiply client rows.
                            vStringHold.AppendLine("   (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS,    ");
                            vStringHold.AppendLine("   TBLCDSLDPSTATUS,                                                                            ");
                            vStringHold.AppendLine("   TBLCDSLCUSTCATEGORY                                                                        ");

                            if (vStringCond.Contains("tbltemp.cClientPOA"))
                            {
                                // tbltemp gives one row per client of the firm. DECODE maps a
                                // missing POA holder id to 'N' and a present one to 'Y'. Because
                                // 'Y' sorts after 'N', MAX yields 'Y' when any holder row of type
                                // '1' or 'FRH' with Cpoastatus 'N' joined.
                                vStringHold.AppendLine("  , (select TBLCDSLCLMAST.nfirmnumber,                                                          ");
                                vStringHold.AppendLine("           TBLCDSLCLMAST.cclientboid,                                                          ");
                                vStringHold.AppendLine("           max(decode(TBLCDSLBOPOAHOLDER.cclientboid, null, 'N', 'Y')) as cClientPOA           ");
                                vStringHold.AppendLine("      from TBLCDSLCLMAST, TBLCDSLBOPOAHOLDER, TBLCDSLCOMPANY                                           ");
                                vStringHold.AppendLine("      where TBLCDSLCLMAST.cclientboid = TBLCDSLBOPOAHOLDER.cclientboid(+)                           ");
                                vStringHold.AppendLine("      and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOPOAHOLDER.nfirmnumber(+)                           ");

                                // No newline is added here, and the next fragment starts with
                                // spaces, so the firm number and the following 'and' stay
                                // separate.
                                vStringHold.AppendFormat("    and TBLCDSLCLMAST.nfirmnumber =  {0} ", vFirmNumber);

                                vStringHold.AppendLine("      and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH')   and TBLCDSLBOPOAHOLDER.Cpoastatus  ='N'        ");
                                vStringHold.AppendLine("      and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber                                  ");
                                vStringHold.AppendLine("      group by TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cclientboid) tbltemp                        ");
                            }

                            // tblfees gives per client the largest description among fee schemes
                            // with nfeescode 2, but only when the firm's cprintfeescodeinholding
                            // is 'Y'; otherwise it gives a single space. cprintfeescodeinholding
                            // is in the GROUP BY, which lets the CASE test it.
                            vStringHold.AppendLine(" ,(select tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,case when tblcdslparameter.cprintfeescodeinholding='Y' then max(tblcdslclfees.cfeesdescription) else ' ' end as cfeesmaincode ");
                            vStringHold.AppendLine(" from tblcdslcustfee , tblcdslclfees,tblcdslparameter where tblcdslcustfee.nfirmnumber=tblcdslparameter.nfirmnumber ");
                            // The firm filter inside tblfees is added only for a positive firm
                            // number. For 0 or less the subquery covers all firms, and the outer
                            // join on nfirmnumber still matches each client to its own firm's row.
                            if (vFirmNumber > 0)
                            {
                                vStringHold.AppendFormat(" and tblcdslcustfee.nfirmnumber={0} ", vFirmNumber);
                            }
                            // '31dec2999' is a string compared with a date column, so it relies on
                            // Oracle's implicit conversion under the session date format. Only fee
                            // rows with exactly that end date are used, both on the client's fee
                            // assignment and on the fee definition.
                            vStringHold.AppendLine(" and tblcdslcustfee.dtodate ='31dec2999' ");
                            vStringHold.AppendLine(" and tblcdslcustfee.nfirmnumber = tblcdslclfees.nfirmnumber  ");
                            vStringHold.AppendLine(" and tblcdslcustfee.cfeesmaincode = tblcdslclfees.cfeesmaincode ");
                            vStringHold.AppendLine(" and tblcdslclfees.nfeescode = 2  ");
                            vStringHold.AppendLine(" and tblcdslclfees.dtodate = '31dec2999' ");
                            vStringHold.AppendLine(" group by tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,tblcdslparameter.cprintfeescodeinholding) tblfees  ");

                            // vFirmNumber is written twice and ties both the holdings and the
                            // client master to one firm.
                            vStringHold.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} and TBLCDSLCLMAST.nfirmnumber={1} ", vFirmNumber,vFirmNumber);
                            // BILL uses the firm's latest recorded holding date on or before
                            // vHoldingdate; when none exists, MAX is null and nvl falls back to
                            // vHoldingdate itself. For example, recorded days 10 and 20 with
                            // vHoldingdate on day 15 select day 10. Other forms require exactly
                            // vHoldingdate.
                            if (vFormName == "BILL")
                            {
                                vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate=(select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy')) from TBLCDSLCLHOLDINGDATESNEW where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= {1}   ",vHoldingdate, vFirmNumber);
                                vStringHold.AppendFormat(" and dholdingdate<= to_date('{0}', 'dd/mm/yyyy')) ", vHoldingdate);
                            }
                            else
                            {
                                vStringHold.AppendFormat("and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                            }

                            // Branch, family and DP status are inner joins, so a client without a
                            // matching row for its branch, family or status drops out.
                            // Back-office, details and holder rows are outer joins (+) and may be
                            // missing.
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid                                ");
                            vStringHold.AppendLine("    and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode                                ");
                            vStringHold.AppendLine("    and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber                                ");
                            vStringHold.AppendLine("    and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode                                ");
                            vStringHold.AppendLine("    and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber                                ");
                            vStringHold.AppendLine("    and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode                                ");
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+)                   ");
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid(+)                   ");
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+)                          ");
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLDETAILS.cclientboid(+)                          ");
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)                       ");
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)                       ");
                            // Sub-status and category are outer-joined on the lookup side, so an
                            // unknown code leaves those columns null instead of removing the
                            // client. AppendFormat is used with no arguments here, so these
                            // fragments must not contain braces.
                            vStringHold.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                            vStringHold.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                            vStringHold.AppendLine("    and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus                              ");
                            vStringHold.AppendLine("    and TBLCDSLCLDETAILS.ccustomercategorycode =                                         ");
                            vStringHold.AppendLine("        TBLCDSLCUSTCATEGORY.ccustomercategorycode(+)                                     ");
                            if (vStringCond.Contains("tbltemp.cClientPOA"))
                            {
                                vStringHold.AppendLine("    and TBLCDSLCLMAST.nfirmnumber = tbltemp.nfirmnumber(+)                               ");
                                vStringHold.AppendLine("    and TBLCDSLCLMAST.cclientboid = tbltemp.cclientboid(+)                               ");
                            }
                                vStringHold.AppendLine(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = tblfees.nfirmnumber (+) ");
                            vStringHold.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid = tblfees.cclientboid (+) ");

                            if (vPermAddr)
                            {
                                vStringHold.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                            }
                            // Unless vShowPledgeeHolding is set, holding type 13 is left out. The
                            // same filter is written again in the final SELECT, because this one
                            // only decides which clients are chosen.
                            if (!vShowPledgeeHolding)
                            {
                                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nholdingtype !=13 ");
                            }
                            // vExcludeAmc keeps only clients with a transaction between vStartDate
                            // and vEndDate whose fee code is outside the first list, or inside the
                            // second list with nrateapplied above zero. 48 is only in the first
                            // list, so a row with fee code 48 never qualifies.
                            if (vExcludeAmc)
                            {
                                vStringHold.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where ");
                                vStringHold.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                                vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                                vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber={0}  ",vFirmNumber);
                                vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0:dd/MM/yyyy}','dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1:dd/MM/yyyy}','dd/mm/yyyy')", vStartDate,vEndDate);
                                vStringHold.AppendFormat(" and ((nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) ) or (nfeescode in (1,2,40,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) and nrateapplied>0 ))) ");

                            }
                            // The bill-amount filter applies only to BILL with vIsFilteramt set.
                            // The client must have a bill for this firm dated between
                            // vdBillFromdate and vdBillTodate with nbillamount above vFilteramt.
                            // The inner form-name test repeats the outer one, so it always holds
                            // here.
                            if (vFormName == "BILL")
                            {
                                if (vIsFilteramt && vFormName == "BILL")
                                {
                                    vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid in ");
                                    vStringHold.AppendFormat(" (select TBLCDSLBILLSUMMARY.cclientboid ");
                                    vStringHold.AppendFormat(" from TBLCDSLBILLSUMMARY " );
                                    vStringHold.AppendFormat(" where (TBLCDSLBILLSUMMARY.dbilldate >= to_date('{0}', 'dd/mm/yyyy') and TBLCDSLBILLSUMMARY.dbilldate <= to_date('{1}', 'dd/mm/yyyy') ) ",vdBillFromdate, vdBillTodate);
                                    // InvariantCulture writes vFilteramt with a '.' decimal point
                                    // whatever the machine culture, for example 1500.5 rather than
                                    // 1500,5, so Oracle reads it as a number.
                                    vStringHold.AppendFormat(CultureInfo.InvariantCulture, " and TBLCDSLBILLSUMMARY.nfirmnumber = {0} and nbillamount > {1})",vFirmNumber,vFilteramt);
                                }
                            }
                            // For Digital output, except BILL, clients need a non-blank e-mail.
                            // trim turns an all-space address into NULL, whose length is NULL and
                            // fails the > 0 test.
                            if (vReportDestination == "Digital" && vFormName != "BILL")
                            {
                                vStringHold.AppendFormat(" and (TBLCDSLCLDETAILS.CEMAILADDRESS is not null and length(trim(TBLCDSLCLDETAILS.CEMAILADDRESS)) > 0)    ");
                            }
                            // The caller's condition is appended as raw SQL after the built
                            // filters, so when present it must begin with a connector such as
                            // 'and'. It is also written into every other WHERE this method builds,
                            // so it must be valid against each of them.
                            if (!string.IsNullOrWhiteSpace(vStringCond))
                            {
                                vStringHold.AppendLine(vStringCond);
                            }
                            // This closes clientdetails; the trailing comma leads into the next
                            // subquery of the WITH clause.
                            vStringHold.AppendLine(" ), ");
                        }
                        else
                        {

                            // For HoldingNewCLINFO, clientdetails comes straight from the client
                            // master with only the name filled in and blanks elsewhere. Its rows
                            // are limited only by firm and vStringCond, not by holdings. It
                            // carries an nbal column of 0, but the final SELECT takes nbal from
                            // tbltempled instead.
                            vStringHold.AppendLine(" ( select TBLCDSLCLMAST.nfirmnumber,                                          ");
                            vStringHold.AppendLine("  TBLCDSLCLMAST.cclientboid,                                                                   ");
                            vStringHold.AppendLine("  initcap(TBLCDSLCLMAST.cclientname) as cclientname,  ");
                            vStringHold.AppendLine("  ' ' as cbranchname,                                           ");
                            vStringHold.AppendLine("  ' ' as CFAMILYCODE,                                                    ");
                            vStringHold.AppendLine("  ' ' as CFAMILYNAME,                                           ");
                            vStringHold.AppendLine("  ' ' as CBRANCHCODE,                                                    ");
                            vStringHold.AppendLine("  ' ' as citpannumber, ' ' as cclientpincode,                                           ");
                            vStringHold.AppendLine("  ' ' as cclientaddress1,                       ");
                            vStringHold.AppendLine("  ' ' as cclientaddress2,                       ");
                            vStringHold.AppendLine("  ' ' as cclientaddress3,                       ");
                            vStringHold.AppendLine("  ' ' as cclientcityPin,                                          ");
                            vStringHold.AppendLine("  ' ' as cclientstatecountry,                                        ");
                            vStringHold.AppendLine("  ' ' as cclientstatecountrypin,                                        ");
                            vStringHold.AppendLine("  ' ' as CCLIENTPHONEFAXNO ,                                 ");
                            vStringHold.AppendLine("  ' ' as CLDCLIENTCODE,                                                ");
                            vStringHold.AppendLine("  ' ' as cClientShName,                                 ");
                            vStringHold.AppendLine("  ' ' as cClientThName,                                  ");
                            vStringHold.AppendLine("  ' ' as ccustomerstatus,                                        ");
                            vStringHold.AppendLine("  ' ' as cCustomerSubStatus,                                  ");
                            vStringHold.AppendLine("  ' ' as cdpstatusdescription,                                                        ");
                            vStringHold.AppendLine("  0 as nbal,                                                         ");
                            vStringHold.AppendLine("  ' ' as cClientPOA,                                              ");
                            vStringHold.AppendLine("  ' ' as cguardianname,                                                                    ");
                            vStringHold.AppendLine("  ' ' as ccustomercategory,                                  ");
                            vStringHold.AppendLine("  ' ' as CEMAILADDRESS,              ");
                            vStringHold.AppendLine("  ' ' as CEMAILADDRESSCC,   ");
                            // FROM and the firm filter sit on the same line as the last column, so
                            // vStringCond, when given, continues this WHERE.
                            vStringHold.AppendFormat("  ' ' as CEMAILADDRESSBCC from TBLCDSLCLMAST where nfirmnumber = {0} ", vFirmNumber);
                            if (!string.IsNullOrWhiteSpace(vStringCond))
                            {
                                vStringHold.AppendLine(vStringCond);
                            }
                            vStringHold.AppendLine(" ), ");

                        }
                        // isindetails lists the distinct ISINs held for the firm on the snapshot
                        // date. Grouping them means the closing-rate function below is called once
                        // per ISIN rather than once per holding row.
                        vStringHold.AppendLine("   isindetails as                                                                         ");
                        vStringHold.AppendLine("   (select TBLCDSLBOHOLDINGNEW.cisincode,  TBLCDSLBOHOLDINGNEW.nfirmnumber              ");
                        vStringHold.AppendLine("   \tfrom TBLCDSLBOHOLDINGNEW                                                           ");
                        vStringHold.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                        // The same holding-date rule as in clientdetails, so both subqueries read
                        // the same snapshot.
                        if (vFormName == "BILL")
                        {
                            vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate=(select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy')) from tblcdslclholdingdatesnew where tblcdslclholdingdatesnew.nfirmnumber= {1}   ", vHoldingdate, vFirmNumber);
                            vStringHold.AppendFormat(" and dholdingdate<= to_date('{0}', 'dd/mm/yyyy')) ", vHoldingdate);
                        }
                        else
                        {
                            vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                        }
                        if (vFormName == "HoldingNewCLINFO")
                        {
                            // For HoldingNewCLINFO the account id is taken as the 18 characters
                            // starting at index 33 of vStringCond. The condition must therefore be
                            // at least 51 characters long, with the id at that offset, or
                            // Substring throws ArgumentOutOfRangeException. The characters are
                            // inserted as they stand, so any quoting must be part of them.
                            var vAccno = vStringCond.Substring(33, 18);

                            vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid = {0} ", vAccno);

                        }
                        else
                        {
                            // Other forms price only ISINs held by a client present in
                            // clientdetails, so ISINs of clients removed by the filters above are
                            // not priced.
                            vStringHold.AppendFormat(" AND EXISTS (SELECT 'X' FROM clientdetails WHERE TBLCDSLBOHOLDINGNEW.Nfirmnumber=clientdetails.NFIRMNUMBER ");
                            vStringHold.AppendFormat("   AND TBLCDSLBOHOLDINGNEW.CCLIENTBOID=clientdetails.CCLIENTBOID) ");
                        }
                        vStringHold.AppendLine("   group by TBLCDSLBOHOLDINGNEW.cisincode,  TBLCDSLBOHOLDINGNEW.nfirmnumber),                             ");
                        // tblclosingrate gives one rate per ISIN from getrate() on the
                        // dpcdsl.newclosingrate object, built from the ISIN, vClosingDate and the
                        // firm's two parameter settings.
                        vStringHold.AppendLine("   tblclosingrate as                                                                           ");
                        vStringHold.AppendLine("   (select isindetails.cisincode,                                                             ");
                        vStringHold.AppendFormat("         dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/mm/yyyy'),parameter.cgetfacevalue, parameter.cgetlastclrate)  ", vClosingDate);
                        vStringHold.AppendLine("           .getrate() as nclosingrate                                                         ");
                        vStringHold.AppendLine("   from isindetails,parameter where isindetails.nfirmnumber=parameter.nfirmnumber )   ");
                        // The final SELECT gives one row per snapshot holding row, joined to its
                        // client, ISIN, holding type and rate. Its column count, order and types
                        // must match the no-holding SELECT in vStringNoHold, because the two are
                        // joined with UNION ALL.
                        vStringHold.AppendLine(" select clientdetails.nfirmnumber,                                          ");
                        vStringHold.AppendLine("  clientdetails.cclientboid,                                                                   ");
                        vStringHold.AppendLine("  clientdetails.cclientname,                                           ");
                        vStringHold.AppendLine("  clientdetails.cbranchname,                                           ");
                        vStringHold.AppendLine("  clientdetails.CFAMILYCODE,                                                    ");
                        vStringHold.AppendLine("  clientdetails.CFAMILYNAME,                                           ");
                        vStringHold.AppendLine("  clientdetails.CBRANCHCODE,                                                    ");
                        vStringHold.AppendLine("  clientdetails.citpannumber,                                                               ");
                        vStringHold.AppendLine("  clientdetails.cclientaddress1,                       ");
                        vStringHold.AppendLine("  clientdetails.cclientaddress2,                       ");
                        vStringHold.AppendLine("  clientdetails.cclientaddress3,                       ");
                        vStringHold.AppendLine("  clientdetails.cclientcityPin,                                          ");
                        vStringHold.AppendLine("  clientdetails.cclientstatecountry,                                        ");
                        vStringHold.AppendLine("  clientdetails.cclientstatecountrypin,                                        ");
                        vStringHold.AppendLine("  clientdetails.CCLIENTPHONEFAXNO ,                                 ");
                        vStringHold.AppendLine("  clientdetails.CLDCLIENTCODE,                                                ");
                        vStringHold.AppendLine("  clientdetails.cClientShName,                                 ");
                        vStringHold.AppendLine("  clientdetails.cClientThName,                                  ");
                        vStringHold.AppendLine("  clientdetails.ccustomerstatus,                                        ");
                        vStringHold.AppendLine("  clientdetails.cCustomerSubStatus,                                  ");
                        vStringHold.AppendLine("  clientdetails.cdpstatusdescription,                                                        ");
                        // BILL has no ledger subquery, so its balance is a constant 0. Other forms
                        // take the positive ledger balance, with nvl giving 0 when a client has
                        // none.
                        if (vFormName != "BILL")
                        {
                            vStringHold.AppendLine("  nvl(tbltempled.nbal, 0) as nbal,                                                         ");
                        }
                        else
                        {
                            vStringHold.AppendLine("  0 as nbal,                                                         ");
                        }
                        vStringHold.AppendLine("  clientdetails.cClientPOA,                                              ");
                        vStringHold.AppendLine("  ' ' as cguardianname,                                                                    ");
                        vStringHold.AppendLine("  clientdetails.ccustomercategory,                                  ");
                        vStringHold.AppendLine("  clientdetails.CEMAILADDRESS,              ");
                        vStringHold.AppendLine("  clientdetails.CEMAILADDRESSCC,   ");
                        vStringHold.AppendLine("  clientdetails.CEMAILADDRESSBCC, ");
                        vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE,                                                  ");
                        vStringHold.AppendLine("  TBLCDSLISIN.CISINSHORTNAME AS CISINSHORTNAME,                                                ");
                        vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID,                                          ");
                        vStringHold.AppendLine("  TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,                                                  ");
                        vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.NHOLDINGQTY  as NHOLDINGQTY,                                         ");
                        vStringHold.AppendLine("  tblclosingrate.nclosingrate  as nrate,                 ");
                        // namt is quantity times rate for each row; for example, 150 units at
                        // 12.40 give 1860. An ISIN with no row in tblclosingrate gets a null rate
                        // and therefore a null amount.
                        vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate as namt ,                           ");
                        vStringHold.AppendFormat("  TO_DATE('{0}', 'dd/mm/yyyy') as dmrkdate, ", vClosingDate);
                        vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE,                                             ");
                        // For BILL the holding-date column repeats the snapshot lookup as a scalar
                        // subquery, so it shows the date actually used rather than vHoldingdate.
                        if (vFormName == "BILL")
                        {
                            vStringHold.AppendFormat(" (select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy')) from tblcdslclholdingdatesnew where tblcdslclholdingdatesnew.nfirmnumber= {1}   ", vHoldingdate, vFirmNumber);
                            vStringHold.AppendFormat(" and dholdingdate<= to_date('{0}', 'dd/mm/yyyy')) as dholdingdate, ", vHoldingdate);
                        }
                        else
                        {
                            vStringHold.AppendFormat("   TO_DATE('{0}', 'dd/mm/yyyy') as dholdingdate, ", vHoldingdate);
                        }
                        vStringHold.AppendLine("  tblcdslisinliststatus.cisinlisteddescription               ");

                        // tblfees is outer-joined, so nvl turns a missing fee description into a
                        // single space.
                        vStringHold.AppendFormat(" , nvl( tblfees.cfeesmaincode ,' ') as cfeesmaincode, clientdetails.cclientpincode ");
                        vStringHold.AppendLine(" from TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,tblclosingrate,                                                                            ");
                        vStringHold.AppendLine("   TBLCDSLISIN,                                                                                ");
                        vStringHold.AppendLine("   tblcdslisinliststatus  ,         ");
                        vStringHold.AppendLine("   clientdetails                                                                               ");
                        // tbltempled sums debit minus credit per account for vFinancialyear up to
                        // vLedgerDate, and HAVING keeps only positive balances. For example,
                        // debits 500 and credits 200 give 300, while a net credit is dropped and
                        // then shows as 0 through nvl.
                        if (vFormName != "BILL")
                        {
                            vStringHold.AppendLine("   ,(Select TBLCDSLLEDGER.nfirmnumber,                                                          ");
                            vStringHold.AppendLine("           TBLCDSLLEDGER.cAccountcode,                                                         ");
                            vStringHold.AppendLine("           SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal             ");
                            vStringHold.AppendLine("      From TBLCDSLLEDGER                                                                       ");
                            vStringHold.AppendFormat("    where TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmNumber);
                            vStringHold.AppendFormat("       And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vLedgerDate);
                            vStringHold.AppendFormat("       And TBLCDSLLEDGER.Cfinancialyear = '{0}'     ", vFinancialyear);
                            vStringHold.AppendLine("      group by TBLCDSLLEDGER.nfirmnumber, TBLCDSLLEDGER.cAccountcode                                ");
                            vStringHold.AppendLine("      having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) > 0) tbltempled     ");
                        }


                        // The fee subquery is written again here because the one inside
                        // clientdetails is local to that subquery and cannot be referenced from
                        // the final SELECT.
                        vStringHold.AppendLine(" ,(select tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,case when tblcdslparameter.cprintfeescodeinholding='Y' then max(tblcdslclfees.cfeesdescription) else ' ' end as cfeesmaincode ");
                        vStringHold.AppendLine(" from tblcdslcustfee , tblcdslparameter,tblcdslclfees where tblcdslcustfee.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        if (vFirmNumber > 0)
                        {
                            vStringHold.AppendFormat(" and tblcdslcustfee.nfirmnumber={0} ", vFirmNumber);
                        }
                        vStringHold.AppendLine(" and tblcdslcustfee.dtodate ='31dec2999' ");
                        vStringHold.AppendLine(" and tblcdslcustfee.nfirmnumber = tblcdslclfees.nfirmnumber ");
                        vStringHold.AppendLine(" and tblcdslcustfee.cfeesmaincode = tblcdslclfees.cfeesmaincode ");
                        vStringHold.AppendLine(" and tblcdslclfees.nfeescode = 2  ");
                        vStringHold.AppendLine(" and tblcdslclfees.dtodate = '31dec2999'   ");
                        vStringHold.AppendLine(" group by tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,tblcdslparameter.cprintfeescodeinholding) tblfees  ");


                        // ISIN and holding type are inner joins, so a holding whose ISIN or type
                        // has no lookup row drops out. Listed status, closing rate, fees and
                        // ledger balance are outer joins and only add columns.
                        vStringHold.AppendLine("    Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode                                    ");
                        vStringHold.AppendLine("    and TBLCDSLISIN.cisinunlisted = tblcdslisinliststatus.cisinlistedstatus(+)                   ");
                        vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE = TBLCDSLHOLDINGTYPE.NHOLDINGTYPE                         ");
                        // Joining on clientdetails limits holdings to the clients chosen there. In
                        // HoldingNewCLINFO that is every client the condition admits, since that
                        // subquery does not look at holdings.
                        vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.nfirmnumber = clientdetails.nfirmnumber                                ");
                        vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.cclientboid = clientdetails.cclientboid                                ");
                        vStringHold.AppendLine("    and TBLCDSLISIN.cisincode = tblclosingrate.cisincode(+)                   ");
                        vStringHold.AppendLine(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = tblfees.nfirmnumber (+) ");
                        vStringHold.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid = tblfees.cclientboid (+) ");
                        if (vFormName != "BILL")
                        {
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.nfirmnumber = tbltempled.nfirmnumber(+)                            ");
                            vStringHold.AppendLine("    and TBLCDSLBOHOLDINGNEW.cclientboid = tbltempled.caccountcode(+)                           ");
                        }
                        // Needed here as well: clientdetails only picks clients, so without this
                        // filter the type-13 rows of those clients would still be listed.
                        if (!vShowPledgeeHolding)
                        {
                            vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nholdingtype !=13 ");
                        }

                        // The firm and snapshot date are applied again to the outer holdings
                        // table. Without them, the final SELECT would return every recorded date
                        // of the chosen clients.
                        vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                        if (vFormName == "BILL")
                        {
                            vStringHold.AppendFormat(" and tblcdslboholdingnew.dholdingdate=(select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy')) from tblcdslclholdingdatesnew where tblcdslclholdingdatesnew.nfirmnumber= {1}   ", vHoldingdate, vFirmNumber);
                            vStringHold.AppendFormat(" and dholdingdate<= to_date('{0}', 'dd/mm/yyyy')) ", vHoldingdate);
                        }
                        else
                        {
                            vStringHold.AppendFormat(" and tblcdslboholdingnew.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                        }
                    }
                }
                else
                {
                // The SELECT starts directly here, with no WITH clause, and every client column is
                // read straight from the joined tables.
                vStringHold.AppendLine("select TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                vStringHold.AppendLine(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME, TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.citpannumber, ");
                // Inside the outer form-name check this test always holds, so the address, name,
                // status and balance columns are always written on this path.
                if (vFormName == "HoldingNew" || vFormName == "HoldingNewCLINFO" || vFormName == "BILL")
                {
                    if (vPermAddr)
                    {
                        vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                        vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                        vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");

                        vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,''), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', (nvl(TBLCDSLCLDETAILS.CPclientcity,'')) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,'')) AS cclientcityPin, ");
                        vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
                        vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
                        vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) , decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                    }
                    else
                    {
                        vStringHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                        vStringHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                        vStringHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                        vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin, ");
                        vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                        vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                        vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
                    }
                    vStringHold.AppendLine("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                    vStringHold.AppendLine("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                    vStringHold.AppendLine("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                    vStringHold.AppendLine(" ' ' as ccustomerstatus, ");
                    vStringHold.AppendLine("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                    // nbal comes from tbltempled. On this path that is the ledger subquery, or for
                    // BILL a one-row subquery from dual whose nbal is 0.
                    vStringHold.AppendLine("TBLCDSLDPSTATUS.cdpstatusdescription ,nvl(tbltempled.nbal,0) as nbal, ");
                }
                // POA comes from tbltemp, which is always joined on this path; nvl shows 'N' for
                // clients without a tbltemp row.
                vStringHold.AppendLine(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
                vStringHold.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE, ");
                vStringHold.AppendLine("TBLCDSLISIN.CISINSHORTNAME AS CISINSHORTNAME, ");
                vStringHold.AppendLine("TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID, ");
                vStringHold.AppendLine("TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION, ");
                // Quantities are summed over the GROUP BY below, which merges rows that share
                // every grouped column.
                vStringHold.AppendLine("sum(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY) as NHOLDINGQTY, ");
                // vShowValue chooses between priced and zero rate columns. The inner !vIsnewrate
                // test always holds, because this code is the else of the new-rate branch.
                if (vShowValue)
                {
                    if (!vIsnewrate)
                    {
                        // dpcdsl.closingrate receives the ISIN, vClosingDate and the two
                        // caller-supplied settings as quoted strings. The amount is the summed
                        // quantity times that rate; for example, rows of 40 and 60 units at 5.5
                        // give 550.
                        vStringHold.AppendFormat("dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'{0}','{1}','{2}').getrate() as nrate, ", vClosingDate, vCGETFACEVALUE, vcgetlastclrate);
                        vStringHold.AppendFormat("sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY,0))*dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'{0}','{1}','{2}').getrate()  as namt, ", vClosingDate, vCGETFACEVALUE, vcgetlastclrate);
                        vStringHold.AppendFormat(" TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vClosingDate);
                    }
                }
                else {
                    // Without values, rate and amount are constant 0 and the mark date is
                    // vHoldingdate, not vClosingDate.
                    vStringHold.AppendFormat("0 as nRATE,0 as nAmt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate);
                }
                vStringHold.AppendLine(" TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE , ");
                vStringHold.AppendLine(" TBLCDSLBOHOLDINGNEW.dholdingdate as dholdingdate,tblcdslisinliststatus.cisinlisteddescription     ");
                vStringHold.AppendFormat(" , nvl(max(tblfees.cfeesmaincode),' ') as cfeesmaincode, TBLCDSLCLDETAILS.cclientpincode ");

                // Several FROM and join fragments are written with AppendFormat and no newline,
                // and their leading spaces keep the tokens apart.
                vStringHold.AppendFormat(" From TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,TBLCDSLISIN,tblcdslisinliststatus, ");
                vStringHold.AppendFormat("TBLCDSLCLMAST, ");
                // vDigitalBouncemailFile is written verbatim into the FROM list ahead of
                // TBLCDSLCLBACKOFFDETAILS, so it must add nothing or be FROM items ending in a
                // comma. The no-holding part places it the same way.
                vStringHold.AppendFormat(" {0} TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS,  ", vDigitalBouncemailFile);
                vStringHold.AppendLine(" tblcdslbrmast,TBLCDSLFAMILY,  ");
                if (vFormName != "BILL")
                {
                    vStringHold.AppendLine(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
                    vStringHold.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vFirmNumber);
                    vStringHold.AppendFormat("  And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vLedgerDate);
                    vStringHold.AppendFormat("  And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode ", vFinancialyear);
                    // Only non-Screen output keeps the HAVING > 0 filter. On Screen every account
                    // with ledger rows is joined, so a net credit shows as a negative nbal.
                    if (vReportDestination != "Screen")
                    {
                        vStringHold.AppendFormat(" having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt)>0)  tbltempled, ");
                    }
                    else
                    {
                        vStringHold.AppendFormat(" )   tbltempled, ");
                    }
                }
                else
                {
                    // BILL uses a one-row subquery from dual with a single-space account code and
                    // nbal 0, so the FROM list and join conditions stay the same. A client with a
                    // normal id finds no match and gets nbal 0 through nvl.
                    vStringHold.AppendFormat(" (Select {0} as nfirmnumber,' ' as cAccountcode,0 as nbal  from dual  )  tbltempled,  ", vFirmNumber);
                }
                vStringHold.AppendLine(" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY, ");
                vStringHold.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                vStringHold.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                vStringHold.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                vStringHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                // As in tblfees, the firm filter is added to tbltemp only for a positive firm
                // number.
                if (vFirmNumber > 0)
                {
                    vStringHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmNumber);
                }
                vStringHold.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                vStringHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                vStringHold.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                // This is the same fee-description subquery as in the new-rate path, with
                // nfeescode 2 and the open end date on both tables.
                vStringHold.AppendLine(" ,(select tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,case when tblcdslparameter.cprintfeescodeinholding='Y' then max(tblcdslclfees.cfeesdescription) else ' ' end as cfeesmaincode ");
                vStringHold.AppendLine(" from tblcdslcustfee , tblcdslparameter,tblcdslclfees where tblcdslcustfee.nfirmnumber=tblcdslparameter.nfirmnumber ");
                if (vFirmNumber > 0)
                {
                    vStringHold.AppendFormat(" and tblcdslcustfee.nfirmnumber={0} ", vFirmNumber);
                }
                vStringHold.AppendLine(" and tblcdslcustfee.dtodate ='31dec2999' ");
                vStringHold.AppendLine("  and tblcdslcustfee.nfirmnumber = tblcdslclfees.nfirmnumber   ");
                vStringHold.AppendLine("  and tblcdslcustfee.cfeesmaincode = tblcdslclfees.cfeesmaincode   ");
                vStringHold.AppendLine("  and tblcdslclfees.nfeescode = 2    ");
                vStringHold.AppendLine("  and tblcdslclfees.dtodate = '31dec2999'  ");
                vStringHold.AppendLine(" group by tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,tblcdslparameter.cprintfeescodeinholding) tblfees  ");
                // ISIN and holding type are inner joins, and listed status is an outer join, as in
                // the new-rate SELECT.
                vStringHold.AppendLine("Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode and TBLCDSLISIN.cisinunlisted=tblcdslisinliststatus.cisinlistedstatus(+) ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE=TBLCDSLHOLDINGTYPE.NHOLDINGTYPE ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                vStringHold.AppendFormat("and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                // This is the same snapshot-date rule as the new-rate path: for BILL the latest
                // recorded date on or before vHoldingdate, otherwise exactly vHoldingdate.
                if (vFormName == "BILL")
                {
                    vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate=(select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy')) from TBLCDSLCLHOLDINGDATESNEW where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= {1}   ", vHoldingdate, vFirmNumber);
                    vStringHold.AppendFormat(" and dholdingdate<= to_date('{0}', 'dd/mm/yyyy')) ", vHoldingdate);
                }
                else
                {
                    vStringHold.AppendFormat("and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                }
                if (vPermAddr)
                {
                    vStringHold.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                }


                // Branch and family are inner joins on firm, branch and family code, so clients
                // without both lookups are not listed.
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode ");
                vStringHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber ");
                vStringHold.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");


                // Only positive quantities are kept on this path; the new-rate path has no such
                // filter.
                vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGQTY > 0 ");
                // Back-office and detail rows are outer-joined, but the e-mail and
                // permanent-address filters test TBLCDSLCLDETAILS columns, so where they apply
                // they drop clients with no detail row.
                vStringHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                vStringHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                vStringHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                vStringHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");
                if (vReportDestination == "Digital" && vFormName != "BILL")
                {
                    vStringHold.AppendFormat(" and (TBLCDSLCLDETAILS.CEMAILADDRESS is not null and length(trim(TBLCDSLCLDETAILS.CEMAILADDRESS)) > 0) ");
                }
                vStringHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                vStringHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                vStringHold.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                vStringHold.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                vStringHold.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                vStringHold.AppendLine("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                // Ledger balance, POA and fees are all outer joins keyed on firm and client, so a
                // client missing any of them keeps its holding rows.
                vStringHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltempled.nfirmnumber(+) ");
                vStringHold.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltempled.caccountcode(+) ");
                vStringHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                vStringHold.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                vStringHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = tblfees.nfirmnumber (+) ");
                vStringHold.AppendLine("and TBLCDSLCLMAST.cclientboid = tblfees.cclientboid (+) ");
                // This is the same AMC transaction filter as in the new-rate clientdetails, with
                // the same fee-code lists and date range.
                if (vExcludeAmc)
                {
                    vStringHold.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where ");
                    vStringHold.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                    vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber={0}  ", vFirmNumber);
                    vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0:dd/MM/yyyy}','dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1:dd/MM/yyyy}','dd/mm/yyyy')", vStartDate, vEndDate);
                    vStringHold.AppendFormat(" and ((nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) ) or (nfeescode in (1,2,40,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) and nrateapplied>0 ))) ");

                }
                // This is the same bill-amount filter as in the new-rate path, applied only for
                // BILL with vIsFilteramt.
                if (vFormName == "BILL")
                {
                    if (vIsFilteramt && vFormName == "BILL")
                    {
                        vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid in ");
                        vStringHold.AppendFormat(" (select TBLCDSLBILLSUMMARY.cclientboid ");
                        vStringHold.AppendFormat(" from TBLCDSLBILLSUMMARY ");
                        vStringHold.AppendFormat(" where (TBLCDSLBILLSUMMARY.dbilldate >= to_date('{0}', 'dd/mm/yyyy') and TBLCDSLBILLSUMMARY.dbilldate <= to_date('{1}', 'dd/mm/yyyy') ) ", vdBillFromdate, vdBillTodate);
                        vStringHold.AppendFormat(CultureInfo.InvariantCulture, " and TBLCDSLBILLSUMMARY.nfirmnumber = {0} and nbillamount > {1})", vFirmNumber, vFilteramt);
                    }
                }
                if (!vShowPledgeeHolding)
                {
                    vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nholdingtype !=13 ");
                }
                // vStringCond goes before GROUP BY, so it acts as a row filter. It cannot refer to
                // aggregates.
                if (!string.IsNullOrWhiteSpace(vStringCond))
                {
                    vStringHold.AppendLine(vStringCond);
                }
                // Every non-aggregated select expression needs its columns listed here. A column
                // added to the SELECT above must also be added to this list, or Oracle rejects the
                // query. Listing the city, state, country, phone and CP parts lets the DECODE
                // address expressions be computed for each group.
                vStringHold.AppendLine("group by TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLBOHOLDINGNEW.cisincode,CISINSHORTNAME,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE,cClientPOA ,dholdingdate, ");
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
                vStringHold.AppendLine(" TBLCDSLCLDETAILS.cpCLIENTFAXNO , tbltempled.nbal,tblcdslisinliststatus.cisinlisteddescription  ");
                }

            // vNohold adds to vStringNoHold client rows with no holding record on vHoldingdate, so
            // those clients still appear in the report.
            if (vNohold)
            {
                // This part starts with UNION ALL, so it is valid only right after the holdings
                // SELECT. Each column must line up in count, order and type with that SELECT.
                vStringNoHold.AppendLine(" union all  select  TBLCDSLCLMAST.nfirmnumber as nfirmnumber,TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                vStringNoHold.AppendLine(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,    initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME, TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.citpannumber, ");
                if (vPermAddr)
                {
                    vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                    vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                    vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");

                    // This is the same permanent-or-correspondence choice as in the holding rows,
                    // but here city, state and phone parts are not trimmed before ', ' or the
                    // labels are added.
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,''), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', (nvl(TBLCDSLCLDETAILS.CPclientcity,'')) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,'')) AS cclientcityPin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||(nvl(TBLCDSLCLDETAILS.cclientcountry,'')) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',(nvl(TBLCDSLCLDETAILS.CPclientstate,''))||', ')||(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))) AS cclientstatecountry, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||(nvl(TBLCDSLCLDETAILS.cclientcountry,'')) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',(nvl(TBLCDSLCLDETAILS.CPclientstate,''))||', ')||(nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' '), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', (nvl(TBLCDSLCLDETAILS.CPclientcity,' ')) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,' ')) AS cclientstatecountrypin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ')) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' ')) ,  decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , ");
                }
                else
                {
                    vStringNoHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                    vStringNoHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                    vStringNoHold.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                    vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
                }
                vStringNoHold.AppendLine("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                vStringNoHold.AppendLine("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                vStringNoHold.AppendLine("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                vStringNoHold.AppendLine(" ' ' as ccustomerstatus, ");
                vStringNoHold.AppendLine("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                // Ledger balance and POA are taken as in the holding rows, so a client without
                // holdings still shows its balance and POA flag.
                vStringNoHold.AppendLine("TBLCDSLDPSTATUS.cdpstatusdescription , nvl(tbltempled.nbal,0) as nbal ,");
                vStringNoHold.AppendLine(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
                vStringNoHold.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                // The holding columns get fixed values: a fixed ISIN text, 'No Holding ' as the
                // name and type description, zero quantity, rate and amount, and holding type 0.
                vStringNoHold.AppendLine("  'XXXXXXXXXXXX' AS CISINCODE, ");
                vStringNoHold.AppendLine("'No Holding ' AS CISINSHORTNAME, ");
                vStringNoHold.AppendLine("' ' as CSETTLEMENTID, ");
                vStringNoHold.AppendLine("'No Holding ' as CHOLDINGTYPEDESCRIPTION, ");
                vStringNoHold.AppendLine("0 as NHOLDINGQTY, ");
                vStringNoHold.AppendFormat("0 AS nRATE, 0 as namt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate);
                vStringNoHold.AppendLine("0 as NHOLDINGTYPE ,");
                // The holding date here is always vHoldingdate, even for BILL. The listing column
                // is a blank under a different alias, and UNION ALL takes the column names from
                // the first SELECT.
                vStringNoHold.AppendFormat("   TO_DATE('{0}', 'dd/MM/yyyy') as dholdingdate,' ' as cisinlistedstatus   ", vHoldingdate);
                vStringNoHold.AppendFormat(" , nvl( tblfees.cfeesmaincode ,' ') as cfeesmaincode, TBLCDSLCLDETAILS.cclientpincode ");
                vStringNoHold.AppendFormat(" From TBLCDSLCLMAST, ");
                vStringNoHold.AppendFormat(" {0} TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS, ", vDigitalBouncemailFile);
                vStringNoHold.AppendLine("tblcdslbrmast,TBLCDSLFAMILY, ");
                // The ledger balance is built exactly as in the old-rate holding rows, including
                // the Screen exception to the positive-balance filter and the dual subquery for
                // BILL.
                if (vFormName != "BILL")
                {
                    vStringNoHold.AppendLine(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
                    vStringNoHold.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vFirmNumber);
                    vStringNoHold.AppendFormat("  And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vLedgerDate);
                    vStringNoHold.AppendFormat("  And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode ", vFinancialyear);
                    if (vReportDestination != "Screen")
                    {
                        vStringNoHold.AppendFormat(" having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt)>0 )  tbltempled, ");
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
                vStringNoHold.AppendLine(" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY, ");
                vStringNoHold.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                vStringNoHold.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                vStringNoHold.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                if (vFirmNumber > 0)
                {
                    vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmNumber);
                }
                vStringNoHold.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                vStringNoHold.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                // This fee subquery returns the largest fee main code itself from tblcdslcustfee.
                // It does not join the fee definitions or filter on nfeescode 2 the way the
                // holding rows do.
                vStringNoHold.AppendLine(" ,(select tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,case when tblcdslparameter.cprintfeescodeinholding='Y' then max(cfeesmaincode) else ' ' end as cfeesmaincode ");
                vStringNoHold.AppendLine(" from tblcdslcustfee , tblcdslparameter where tblcdslcustfee.nfirmnumber=tblcdslparameter.nfirmnumber ");
                if (vFirmNumber > 0)
                {
                    vStringNoHold.AppendFormat(" and tblcdslcustfee.nfirmnumber={0} ", vFirmNumber);
                }
                vStringNoHold.AppendLine(" and tblcdslcustfee.dtodate ='31dec2999' ");
                vStringNoHold.AppendLine(" group by tblcdslcustfee.nfirmnumber,tblcdslcustfee.cclientboid,tblcdslparameter.cprintfeescodeinholding) tblfees  ");
                vStringNoHold.AppendLine("Where  ");
                // The firm number is concatenated with ToString here rather than formatted; both
                // write the plain integer.
                vStringNoHold.AppendLine(" TBLCDSLCLMAST.nfirmnumber= " + vFirmNumber.ToString());


                // A client counts as having no holdings when no holding-date row exists for it on
                // exactly vHoldingdate whose detail row has a null closing date or one on or after
                // vHoldingdate. The BILL latest-date rule is not used here.
                vStringNoHold.AppendLine("and not exists(select 'X' from TBLCDSLCLHOLDINGDATESNEW,TBLCDSLCLDETAILS where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= " + vFirmNumber.ToString());
                vStringNoHold.AppendFormat("and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy')   ", vHoldingdate);
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber  ");
                vStringNoHold.AppendFormat("and (TBLCDSLCLDETAILS.daccountclosingdate is null or TBLCDSLCLDETAILS.daccountclosingdate>=TO_DATE('{0}', 'dd/MM/yyyy')) )  ", vHoldingdate);

                // Back-office and detail rows are inner joins here, unlike in the holding rows, so
                // a client lacking either is not listed as a no-holding row.
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber   ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid  ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   ");
                if (vReportDestination == "Digital" && vFormName != "BILL")
                {
                    vStringNoHold.AppendFormat(" and (TBLCDSLCLDETAILS.CEMAILADDRESS is not null and length(trim(TBLCDSLCLDETAILS.CEMAILADDRESS)) > 0) ");
                }
                if (vPermAddr)
                {
                    vStringNoHold.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                }
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                // Accounts closed before vHoldingdate are excluded; an account with a null closing
                // date counts as open.
                vStringNoHold.AppendFormat("and (TBLCDSLCLDETAILS.daccountclosingdate is null or TBLCDSLCLDETAILS.daccountclosingdate>=TO_DATE('{0}', 'dd/MM/yyyy'))  ", vHoldingdate);

                // This AMC filter has no positive-rate alternative, so only transactions whose fee
                // codes are outside the list qualify.
                if (vExcludeAmc)
                {
                    vStringNoHold.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where ");
                    vStringNoHold.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    vStringNoHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                    vStringNoHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber={0}  ", vFirmNumber);
                    vStringNoHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0:dd/MM/yyyy}','dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1:dd/MM/yyyy}','dd/mm/yyyy')", vStartDate, vEndDate);
                    vStringNoHold.AppendFormat(" and (nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75))) ");
                }
                // This is the same bill-amount filter, applied to the client master id because
                // there is no holdings table in this SELECT.
                if (vFormName == "BILL")
                {
                    if (vIsFilteramt && vFormName == "BILL")
                    {
                        vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cclientboid in ");
                        vStringNoHold.AppendFormat(" (select TBLCDSLBILLSUMMARY.cclientboid ");
                        vStringNoHold.AppendFormat(" from TBLCDSLBILLSUMMARY " );
                        vStringNoHold.AppendFormat(" where (TBLCDSLBILLSUMMARY.dbilldate >= to_date('{0}', 'dd/mm/yyyy') and TBLCDSLBILLSUMMARY.dbilldate <= to_date('{1}', 'dd/mm/yyyy') ) ", vdBillFromdate, vdBillTodate);
                        vStringNoHold.AppendFormat(CultureInfo.InvariantCulture, " and TBLCDSLBILLSUMMARY.nfirmnumber = {0} and nbillamount > {1} )", vFirmNumber, vFilteramt);
                    }
                }
                // Holder, sub-status, category, ledger, POA and fee rows are outer-joined, so
                // missing rows leave nulls that the nvl calls above turn into defaults.
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                vStringNoHold.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)   ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                vStringNoHold.AppendLine("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltempled.nfirmnumber(+) ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltempled.caccountcode(+) ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                vStringNoHold.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = tblfees.nfirmnumber (+) ");
                vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = tblfees.cclientboid (+) ");
                // vStringCond is appended to this WHERE too, so it must be valid against these
                // tables. It cannot name a table joined only in the holdings query, such as
                // TBLCDSLBOHOLDINGNEW.
                if (!string.IsNullOrWhiteSpace(vStringCond))
                {
                    vStringNoHold.AppendLine(vStringCond);
                }


            }
            // The ORDER BY is written to vStringNoHold whether or not vNohold added rows, so it
            // always ends the combined text. It sorts holding and no-holding rows together by the
            // first SELECT's column names.
            if (vFormName == "BILL")
            {
                vStringNoHold.AppendLine(" order by cclientboid,NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
            }
            else
            {
                // For other forms vAddrQuery is inserted as-is and the three sort keys follow
                // after a comma, so it must open an ORDER BY whose last key can be followed by
                // more keys.
                vStringNoHold.AppendLine("  " + vAddrQuery);
                vStringNoHold.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
            }
            }
        }

}
}
