/*
 * Appends Oracle SQL for a client holding report to two caller-supplied StringBuilders and runs
 * nothing itself. For five recognised form names, vStringHold gets a WITH clause that prepares
 * closing rates, then a SELECT that sums positive holding quantities per client, ISIN, settlement
 * and holding type on the holding date. When vNohold is set, vStringNoHold gets a UNION ALL branch
 * with placeholder rows for clients without holdings. vStringNoHold then gets the ORDER BY tail,
 * so the two texts run concatenated in that order. Date strings pass through EscapeLiteral first.
 */
using System.Text;
using System.Globalization;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region "Questions"
        /// <summary>
        /// Only appends: the builders are not cleared, so any text already in them stays in front.
        /// An unrecognised vFormName leaves both builders untouched. Several string parameters are
        /// SQL fragments rather than values: vStringCond is a predicate, vAddrQuery starts the
        /// ORDER BY, and vDigitalBouncemailFile is an extra FROM entry. All three are inserted as
        /// written.
        /// </summary>
        public void Clientholdingquery(StringBuilder vStringHold, StringBuilder vStringNoHold, bool vShowValue, string vDigitalBouncemailFile, long vFirmNumber, string vClosingDate, string vHoldingdate, int vExchangeId, string vReportDestination, 
                                bool vShowPledgeeHolding, bool vNohold, bool vPermAddr, string vStringCond, string vAddrQuery, string vFormName, string vFinancialyear, string vLedgerDate, bool vExcludeAmc, string vStartDate, string vEndDate, bool vIsFilteramt, 
                                double vFilteramt, string vdBillFromdate, string vdBillTodate, string vGetfacevalue, string vcGetlastclrate)
        {
            // Doubles single quotes in every date string that is placed inside a quoted to_date
            // literal below, so a quote in the text cannot end the literal. The strings are
            // expected as dd/mm/yyyy text.
            vClosingDate = EscapeLiteral(vClosingDate);
            vHoldingdate = EscapeLiteral(vHoldingdate);
            vStartDate = EscapeLiteral(vStartDate);
            vEndDate = EscapeLiteral(vEndDate);
            vdBillFromdate = EscapeLiteral(vdBillFromdate);
            vdBillTodate = EscapeLiteral(vdBillTodate);

            // The query is built only for these five form names. Any other name appends nothing to
            // either builder.
            if (vFormName == "HoldingNew" || vFormName == "BILL" || vFormName == "havingTransactionHolding" || vFormName == "havingSpcPeriodTranHolding" || vFormName == "AccountClosedTranHolding")
            {

                {
                    // The parameter CTE reads the firm's CGETLASTCLRATE and CGETFACEVALUE settings
                    // once. Its trailing comma requires a tblclosingrate CTE to follow, and both
                    // branches below supply one.
                    vStringHold.AppendLine("  with parameter as ");
                    vStringHold.AppendLine("   (select CGETLASTCLRATE, CGETFACEVALUE, nfirmnumber ");
                    vStringHold.AppendLine("      from TBLCDSLPARAMETER ");
                    vStringHold.AppendFormat("     where nfirmnumber = {0}), ", vFirmNumber);
                    if (vShowValue)
                    {
                        // With valuation on, isindetails collects the ISINs the firm holds on the
                        // holding date. tblclosingrate then computes one closing rate per ISIN
                        // from that list.
                        vStringHold.AppendLine("  isindetails as ");
                        vStringHold.AppendLine("   (select TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber ");
                        vStringHold.AppendLine("      from TBLCDSLBOHOLDINGNEW ");
                        vStringHold.AppendFormat("     where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                        if (vFormName == "BILL")
                        {
                            // BILL uses the latest date in TBLCDSLCLHOLDINGDATESNEW for the firm
                            // that is on or before vHoldingdate. Through nvl it falls back to
                            // vHoldingdate itself when no such date exists. For example, stored
                            // dates of the 5th and the 20th with vHoldingdate on the 15th pick the
                            // 5th. The subquery opened here is closed by the next line.
                            vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate=(select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy')) from TBLCDSLCLHOLDINGDATESNEW where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= {1}   ", vHoldingdate, vFirmNumber);
                            vStringHold.AppendFormat(" and dholdingdate<= to_date('{0}', 'dd/mm/yyyy')) ", vHoldingdate);
                        }
                        else
                        {
                            // Every other form matches the holding date exactly.
                            vStringHold.AppendFormat("       and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                        }
                        // Grouping gives each ISIN once per firm, so the rate expression is
                        // evaluated once per ISIN and not once per holding row.
                        vStringHold.AppendLine("     group by TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber), ");
                        vStringHold.AppendLine("  tblclosingrate as  ");
                        vStringHold.AppendLine("   (select isindetails.cisincode,  ");
                        // AppendFormat adds no newline, so the next line's .getrate() attaches
                        // directly to the dpcdsl.newclosingrate(...) expression. The rate is taken
                        // as of vClosingDate, which can differ from the holding date.
                        vStringHold.AppendFormat("           dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/mm/yyyy'), parameter.CGETFACEVALUE, parameter.CGETLASTCLRATE) ", vClosingDate);
                        vStringHold.AppendLine("           .getrate() as nclosingrate ");
                        vStringHold.AppendLine("      from isindetails, parameter  ");
                        vStringHold.AppendLine("     where isindetails.nfirmnumber = parameter.nfirmnumber) ");

                    }
                    else
                    {
                        // Without valuation, tblclosingrate is a single row from dual with a blank
                        // ISIN and rate 0. It keeps the FROM list and the outer join below the
                        // same shape in both cases.
                        vStringHold.AppendLine("  tblclosingrate as  ");
                        vStringHold.AppendLine("   (select ' ' as cisincode,  ");
                        vStringHold.AppendFormat("           0 as nclosingrate ");
                        vStringHold.AppendLine("      from dual )  ");
                    }
                    // This condition is true for every form name except havingTransactionHolding,
                    // because a name equal to either of the other two already differs from it.
                    // When it is true, the client descriptive columns are emitted.
                    if (vFormName != "havingTransactionHolding" || vFormName == "havingSpcPeriodTranHolding" || vFormName == "AccountClosedTranHolding")
                    {
                        vStringHold.AppendLine("select TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                        vStringHold.AppendLine(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME, TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.citpannumber, ");
                        // Address, holder-name and status columns are added only for HoldingNew
                        // and BILL. The other forms that pass the check above go straight on to
                        // the POA, category and e-mail columns.
                        if (vFormName == "HoldingNew" || vFormName == "BILL")
                        {
                            if (vPermAddr)
                            {
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                                vStringHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
                                // Builds 'City, Pin : code'. City 'abc' with pin '111' gives 'Abc,
                                // Pin : 111', and with no city the result is just 'Pin : 111'.
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,'')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,''))) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,'')) AS cclientcityPin, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
                                // Joins the state-country text and the city-pin text with ', '.
                                // Each part is taken from the permanent or the correspondence
                                // address by the same CPCLIENTADDRESS1 test.
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
                                // When a permanent address is present, only its fax number is
                                // shown. The telephone number, prefixed 'Tel No. ', appears only
                                // on the correspondence side.
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,   decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                            }
                            else
                            {

                                // Correspondence address only, with the same handling of blank
                                // parts as the permanent branch.
                                vStringHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                                vStringHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                                vStringHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                                vStringHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");

                            }
                            vStringHold.AppendLine("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                            // Name parts are joined with single spaces and then trimmed only at
                            // the ends, so missing middle parts leave double gaps. With suffix,
                            // title and middle name null, first name 'A' and last name 'B' give 'A
                            // B'. A missing outer-joined holder row gives an empty name.
                            vStringHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");

                            vStringHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                            // Constant placeholder columns keep this SELECT aligned, column for
                            // column, with the no-holding branch that is joined to it by UNION
                            // ALL.
                            vStringHold.AppendLine(" ' ' as ccustomerstatus, ");
                            vStringHold.AppendLine("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                            vStringHold.AppendLine("TBLCDSLDPSTATUS.cdpstatusdescription ,0 as nbal, ");
                        }

                        // These columns are emitted for every form that passed the client-column
                        // check above.
                        vStringHold.AppendLine(" ' ' as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
                        // Commas in each e-mail list become semicolons, so 'p,q' turns into 'p;q'.
                        // A null list becomes a single space.
                        vStringHold.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                    }
                    // From here on, the columns are the same for every recognised form name.
                    vStringHold.AppendLine("  TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE, ");
                    vStringHold.AppendLine("TBLCDSLISIN.CISINSHORTNAME AS CISINSHORTNAME, ");
                    vStringHold.AppendLine("TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID, ");
                    vStringHold.AppendLine("TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION, ");
                    // Quantities are summed over the GROUP BY keys, so several rows for the same
                    // client, ISIN, settlement and holding type collapse into one row.
                    vStringHold.AppendLine("sum(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY) as NHOLDINGQTY, ");
                    if (vShowValue)
                    {
                        // Market value is the summed quantity times the ISIN's closing rate, so
                        // 100 units at 12.5 give 1250. An ISIN with no rate row gets a null rate
                        // and a null amount through the outer join.
                        vStringHold.AppendFormat(" tblclosingrate.nclosingrate as nrate, (sum(TBLCDSLBOHOLDINGNEW.nholdingqty) * tblclosingrate.nclosingrate) as namt, ");
                        vStringHold.AppendFormat(" TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vClosingDate);
                    }
                    else
                    {
                        // Without valuation, rate and amount are 0 and dmrkdate carries the
                        // holding date instead of the closing date.
                        vStringHold.AppendFormat("0 as nRATE,0 as nAmt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate);

                    }
                    vStringHold.AppendLine(" TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE , ");
                    vStringHold.AppendLine(" TBLCDSLBOHOLDINGNEW.dholdingdate as dholdingdate    ");
                    // vDigitalBouncemailFile is placed as written between TBLCDSLCLMAST and
                    // TBLCDSLCLBACKOFFDETAILS. It must therefore be empty or a table source ending
                    // with a comma for the FROM list to stay valid.
                    vStringHold.AppendFormat(" From TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,TBLCDSLISIN,TBLCDSLCLMAST,{0} TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS,  ", vDigitalBouncemailFile);
                    vStringHold.AppendLine(" tblcdslbrmast,TBLCDSLFAMILY,tblclosingrate ,  ");
                    // The sub-status lookup is collapsed to one row per code using
                    // max(ccustomerstatus). The outer join below then cannot multiply client rows
                    // when a code has several statuses.
                    vStringHold.AppendLine(" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY  ");

                    vStringHold.AppendLine("Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");

                    vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE=TBLCDSLHOLDINGTYPE.NHOLDINGTYPE ");
                    vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                    vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                    // Outer join, so holdings whose ISIN has no closing-rate row are still listed.
                    vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.cisincode=tblclosingrate.cisincode(+) ");
                    vStringHold.AppendFormat("and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    if (vFormName == "BILL")
                    {
                        vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate=(select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy')) from TBLCDSLCLHOLDINGDATESNEW where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= {1}   ", vHoldingdate, vFirmNumber);
                        vStringHold.AppendFormat(" and dholdingdate<= to_date('{0}', 'dd/mm/yyyy')) ", vHoldingdate);
                    }
                    else
                    {
                        // Non-BILL forms take holdings stored on exactly the given date.
                        vStringHold.AppendFormat("and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate);
                    }
                    if (vPermAddr)
                    {
                        vStringHold.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                    }
                    // The family is matched on code, firm and branch together. A client whose
                    // family code exists only under another branch is dropped.
                    vStringHold.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                    vStringHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                    vStringHold.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode ");
                    vStringHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber ");
                    vStringHold.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");

                    // Zero and negative quantity rows are excluded before summing, so a client
                    // appears in this branch only with at least one positive holding row.
                    vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGQTY > 0 ");

                    // Inner joins: clients without a back-office row or a details row are dropped
                    // here. The no-holding branch outer-joins the same tables instead.
                    vStringHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber  ");
                    vStringHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid   ");
                    vStringHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   ");
                    vStringHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   ");

                    // Holder names are outer-joined, so a client without a TBLCDSLCUSTSTHOLDER row
                    // still appears.
                    vStringHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                    vStringHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                    vStringHold.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                    vStringHold.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ", vDigitalBouncemailFile);
                    // A client whose cclientstatus has no row in TBLCDSLDPSTATUS is dropped,
                    // because this join has no (+).
                    vStringHold.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                    // The category is outer-joined, so a missing category code leaves
                    // ccustomercategory null but keeps the row.
                    vStringHold.AppendLine("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");

                    if (vExcludeAmc)
                    {
                        // Keeps only clients with at least one transaction between vStartDate and
                        // vEndDate that meets one of two tests. Either its fee code is outside the
                        // first list, or its code is in the second list and nrateapplied is above
                        // 0. Fee code 48 is in the first list but not the second, so its rows
                        // never qualify. Code 1 qualifies only with a positive rate.
                        vStringHold.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where ");
                        vStringHold.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                        vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber={0}  ", vFirmNumber);
                        // vStartDate and vEndDate are strings, so they are inserted exactly as
                        // passed and must already read dd/mm/yyyy.
                        vStringHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0:dd/MM/yyyy}','dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1:dd/MM/yyyy}','dd/mm/yyyy')", vStartDate, vEndDate);
                        vStringHold.AppendFormat(" and ((nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) ) or (nfeescode in (1,2,40,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) and nrateapplied>0 ))) ");
                    }
                    if (vFormName == "havingTransactionHolding")
                    {
                        // havingTransactionHolding keeps only clients with a TBLCDSLBODATESNEW row
                        // whose holding date lies between vStartDate and vEndDate, inclusive.
                        vStringHold.AppendFormat(" and   exists ( select 'X' from TBLCDSLBODATESNEW Where TBLCDSLBODATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vStringHold.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vStringHold.AppendFormat(" And TBLCDSLBODATESNEW.dholdingdate>= to_date('{0:dd/MM/yyyy}','dd/mm/yyyy')  ", vStartDate);
                        vStringHold.AppendFormat(" And TBLCDSLBODATESNEW.dholdingdate<= to_date('{0:dd/MM/yyyy}','dd/mm/yyyy') and TBLCDSLBODATESNEW.nfirmnumber={1}  ) ", vEndDate, vFirmNumber);
                    }
                    if (vFormName == "BILL")
                    {
                        if (vIsFilteramt && vFormName == "BILL")
                        {
                            // With the amount filter on, BILL keeps only clients that have a bill
                            // summary dated within the bill date range with nbillamount above
                            // vFilteramt.
                            vStringHold.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid in ");
                            vStringHold.AppendFormat(" (select TBLCDSLBILLSUMMARY.cclientboid ");
                            vStringHold.AppendFormat(" from TBLCDSLBILLSUMMARY  where (TBLCDSLBILLSUMMARY.dbilldate >= to_date('{0}', 'dd/mm/yyyy') and TBLCDSLBILLSUMMARY.dbilldate <= to_date('{1}', 'dd/mm/yyyy') ) ", vdBillFromdate, vdBillTodate);
                            // InvariantCulture fixes the decimal point, so 1500.5 is written as
                            // 1500.5 whatever the machine's culture, and the number stays a valid
                            // SQL literal.
                            vStringHold.AppendFormat(CultureInfo.InvariantCulture, " and TBLCDSLBILLSUMMARY.nfirmnumber = {0} and nbillamount > {1})", vFirmNumber, vFilteramt);
                        }
                    }
                    if (!vShowPledgeeHolding)
                    {
                        // Rows with holding type 13 are dropped unless vShowPledgeeHolding is set.
                        vStringHold.AppendLine("and TBLCDSLBOHOLDINGNEW.nholdingtype !=13 ");
                    }
                    
                    if (!string.IsNullOrWhiteSpace(vStringCond))
                    {
                        // vStringCond is appended as written before the GROUP BY. It must be a
                        // complete predicate that begins with a connector such as 'and'. The
                        // no-holding branch appends the same text.
                        vStringHold.AppendLine(vStringCond);
                    }
                    // Every non-aggregated column the SELECT uses must be listed here, including
                    // each address part inside the DECODE expressions. Adding a selected column
                    // means adding it to this list as well.
                    vStringHold.AppendLine("group by TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLBOHOLDINGNEW.cisincode,CISINSHORTNAME,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE,dholdingdate, ");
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

                    // tblclosingrate.nclosingrate is grouped too, because the rate is selected
                    // next to the summed quantity.
                    vStringHold.AppendLine(" TBLCDSLCLDETAILS.cpCLIENTFAXNO, tblclosingrate.nclosingrate ");
                    // When set, vStringNoHold gets a UNION ALL branch that returns one placeholder
                    // row per client with no holding on the date. Its columns match the holding
                    // SELECT in count and order.
                    if (vNohold)
                    {

                        // Client descriptive columns are repeated only for forms other than the
                        // three transaction forms. For those three, only the UNION ALL keyword is
                        // written before the placeholder columns.
                        if (vFormName != "havingTransactionHolding" && vFormName != "havingSpcPeriodTranHolding" && vFormName != "AccountClosedTranHolding")
                        {

                            // Starts from TBLCDSLCLMAST rather than the holding table, because
                            // these clients have no holding rows to drive the query.
                            vStringNoHold.AppendLine(" union all  select  TBLCDSLCLMAST.nfirmnumber as nfirmnumber,TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                            vStringNoHold.AppendLine(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME, TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.citpannumber, ");

                            if (vPermAddr)
                            {
                                vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                                vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                                vStringNoHold.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,''), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,'')) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,'')) AS cclientcityPin, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,'')) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,''))||', ')||initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))) AS cclientstatecountry, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,'')) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,''))||', ')||initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' '), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,' ')) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,' ')) AS cclientstatecountrypin, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ')) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' ')) ,   decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , ");
                            }
                            else
                            {

                                // Correspondence address only, matching the holding branch's
                                // column list.
                                vStringNoHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                                vStringNoHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                                vStringNoHold.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' '))  AS cclientstatecountry, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' '))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ')  AS cclientstatecountrypin, ");
                                vStringNoHold.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ')) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')) as CCLIENTPHONEFAXNO , ");

                            }
                              vStringNoHold.AppendLine("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                            vStringNoHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||nvl(TBLCDSLCUSTSTHOLDER.cshtitle,'')||' '||nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')||' '|| nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'') ||' '|| nvl(TBLCDSLCUSTSTHOLDER.cshlastname,''))  as cClientShName,");
                            vStringNoHold.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||nvl(TBLCDSLCUSTSTHOLDER.cthtitle,'')||' '||nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,'')||' '||nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,'')||' '||nvl(TBLCDSLCUSTSTHOLDER.cthlastname,'')) as cClientThName, ");

                            vStringNoHold.AppendLine(" ' ' as ccustomerstatus, ");
                            vStringNoHold.AppendLine("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                            vStringNoHold.AppendLine("TBLCDSLDPSTATUS.cdpstatusdescription , 0 as nbal ,");

                            vStringNoHold.AppendLine(" ' ' as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
                            vStringNoHold.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                        }
                        else
                        {
                            vStringNoHold.AppendLine(" union all ");
                        }
                        // Fixed placeholder values mark the row as a no-holding line: a constant
                        // ISIN code and short name, and zero quantity, rate, amount and holding
                        // type.
                        vStringNoHold.AppendLine("  'XXXXXXXXXXXX' AS CISINCODE, ");
                        vStringNoHold.AppendLine("'No Holding ' AS CISINSHORTNAME, ");
                        vStringNoHold.AppendLine("' ' as CSETTLEMENTID, ");
                        // The holding date text is embedded as given, so the description reads 'No
                        // Holding for ' followed by the dd/mm/yyyy string.
                        vStringNoHold.AppendFormat("'No Holding for '||'{0}' as CHOLDINGTYPEDESCRIPTION, ", vHoldingdate);
                        vStringNoHold.AppendLine("0 as NHOLDINGQTY, ");
                        vStringNoHold.AppendFormat("0 AS nRATE, 0 as namt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate);
                        vStringNoHold.AppendLine("0 as NHOLDINGTYPE ,");
                        vStringNoHold.AppendFormat("   TO_DATE('{0}', 'dd/MM/yyyy') as dholdingdate   ", vHoldingdate);

                        // Same FROM-list rule as the holding branch: vDigitalBouncemailFile must
                        // be empty or end with a comma.
                        vStringNoHold.AppendFormat("From TBLCDSLCLMAST,{0} TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS, ", vDigitalBouncemailFile, vDigitalBouncemailFile, vDigitalBouncemailFile);
                        vStringNoHold.AppendLine("tblcdslbrmast,TBLCDSLFAMILY, ");
                        vStringNoHold.AppendLine(" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY  ");
                        vStringNoHold.AppendLine("Where  ");
                        // Built by string concatenation. The firm number is numeric, so it goes in
                        // unquoted.
                        vStringNoHold.AppendLine(" TBLCDSLCLMAST.nfirmnumber= " + vFirmNumber);
                        // Excludes a client when TBLCDSLCLHOLDINGDATESNEW has a row for it on the
                        // holding date and its details show the account still open then, meaning
                        // no closing date or one on or after that date. A client with no
                        // holding-date row that day, or whose account closed earlier, therefore
                        // gets a placeholder row.
                        vStringNoHold.AppendLine("and not exists(select 'X' from TBLCDSLCLHOLDINGDATESNEW,TBLCDSLCLDETAILS where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= " + vFirmNumber);
                        vStringNoHold.AppendFormat("and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy')   ", vHoldingdate);
                        vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                        vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                        vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                        vStringNoHold.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber  ");
                        // This line's final parenthesis closes the NOT EXISTS subquery.
                        vStringNoHold.AppendFormat("and (TBLCDSLCLDETAILS.daccountclosingdate is null or TBLCDSLCLDETAILS.daccountclosingdate>=TO_DATE('{0}', 'dd/MM/yyyy')) ) ", vHoldingdate);

                        // Outer joins keep clients that lack back-office or details rows, unlike
                        // the inner joins of the holding branch.
                        vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                        vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                        vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                        vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");
                        if (vPermAddr)
                        {
                            vStringNoHold.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                        }
                        // Branch and family joins are the same as in the holding branch, so the
                        // two sides filter clients alike.
                        vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                        vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                        vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode ");
                        vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber ");
                        vStringNoHold.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                        // Unlike the holding branch, only transactions whose fee code is outside
                        // the list count here. A listed code never qualifies, even with a positive
                        // rate.
                        if (vExcludeAmc)
                        {
                            vStringNoHold.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where ");
                            vStringNoHold.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                            vStringNoHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                            vStringNoHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber={0}  ", vFirmNumber);
                            vStringNoHold.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0:dd/MM/yyyy}','dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1:dd/MM/yyyy}','dd/mm/yyyy')", vStartDate, vEndDate);
                            vStringNoHold.AppendFormat(" and (nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) )) ");
                        }
                        // Same holding-date window check as the holding branch.
                        if (vFormName == "havingTransactionHolding")
                        {
                            vStringNoHold.AppendFormat(" and   exists ( select 'X' from TBLCDSLBODATESNEW Where TBLCDSLBODATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                            vStringNoHold.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                            vStringNoHold.AppendFormat(" And TBLCDSLBODATESNEW.dholdingdate>= to_date('{0:dd/MM/yyyy}','dd/mm/yyyy')  ", vStartDate);
                            vStringNoHold.AppendFormat(" And TBLCDSLBODATESNEW.dholdingdate<= to_date('{0:dd/MM/yyyy}','dd/mm/yyyy') and TBLCDSLBODATESNEW.nfirmnumber={1}  ) ", vEndDate, vFirmNumber);
                        }
                        // Same bill-amount filter as the holding branch, applied to the client
                        // master BOID.
                        if (vFormName == "BILL")
                        {
                            if (vIsFilteramt && vFormName == "BILL")
                            {
                                vStringNoHold.AppendFormat(" and TBLCDSLCLMAST.cclientboid in ");
                                vStringNoHold.AppendFormat(" (select TBLCDSLBILLSUMMARY.cclientboid ");
                                vStringNoHold.AppendFormat(" from TBLCDSLBILLSUMMARY  where (TBLCDSLBILLSUMMARY.dbilldate >= to_date('{0}', 'dd/mm/yyyy') and TBLCDSLBILLSUMMARY.dbilldate <= to_date('{1}', 'dd/mm/yyyy') ) ", vdBillFromdate, vdBillTodate);
                                vStringNoHold.AppendFormat(CultureInfo.InvariantCulture, " and TBLCDSLBILLSUMMARY.nfirmnumber = {0} and nbillamount > {1} )", vFirmNumber, vFilteramt);
                            }
                        }
                        
                        // Holder and sub-status lookups are outer-joined as in the holding branch.
                        // The DP status join is inner and can drop clients.
                        vStringNoHold.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                        vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                        vStringNoHold.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                        vStringNoHold.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ", vDigitalBouncemailFile);
                        vStringNoHold.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                        vStringNoHold.AppendLine("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                        // The caller's condition is appended here too, so both UNION ALL branches
                        // filter the same clients.
                        if (!string.IsNullOrWhiteSpace(vStringCond))
                        {
                            vStringNoHold.AppendLine(vStringCond);
                        }
                    }
                    // The ORDER BY goes into vStringNoHold even when vNohold is false, so the
                    // final text is vStringHold followed by vStringNoHold. BILL sorts by client,
                    // holding type, short name and ISIN code.
                    if (vFormName == "BILL")
                    {
                        vStringNoHold.AppendLine(" order by cclientboid,NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
                    }
                    else
                    {
                        // Other forms put vAddrQuery in front of the fixed sort keys. It must be
                        // an ORDER BY clause whose last item can be followed by ',NHOLDINGTYPE'.
                        vStringNoHold.AppendLine("  " + vAddrQuery);
                        vStringNoHold.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
                    }
                }

            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// 1'2 becomes 1''2. Null stays null, and AppendFormat then writes it as nothing.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}
