/*
 * Builds two Oracle SQL texts for one firm and date range, hands them to ExecuteQueryUsingThread
 * under the table names MainData and ReportNote, then returns loDataSet. The main query joins
 * client, branch, family, detail, holder and status tables to each unbilled obligation-bill row in
 * the range. It also attaches four per-client derived tables: balance before the range, 'RE'
 * voucher credits in the range, other ledger movement in the range, and the rounded bill total.
 * Caller strings are embedded as quoted literals after EscapeSqlLiteral doubles their quotes,
 * while the firm number goes in as an integer. A non-blank beneficiary id narrows every part to
 * one client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Dates must be day/month/year text with a four-digit year, because every comparison
        /// parses them with to_date 'dd/mm/yyyy'. A blank or whitespace vboid selects all clients
        /// of the firm. On success lcErrorMessage begins with "OK" followed by the full main query
        /// text. On failure it is set from the stack trace and the exception is still rethrown.
        /// </summary>
        public DataSet GetObligationBillData(int vFirmnumber, string vFromdate, string vTodate, string vboid, string vFINANCIALYEAR, ref string lcErrorMessage, bool lbReturnError = false)
        {
            
            // Declared outside the try so the catch block can append the query text when
            // lbReturnError is set.
            StringBuilder lcQry = null;
            string lcQrytrans = string.Empty;
            try
            {
                lcQry = new StringBuilder();
                lcQry.AppendFormat("  select TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cclientboid, TBLCDSLCLMAST.cclientname, tblcdslbrmast.cbranchname, ");
                lcQry.AppendFormat("   TBLCDSLCLBACKOFFDETAILS.comitbill, TBLCDSLFAMILY.cfamilyname,TBLCDSLCLDETAILS.citpannumber AS cClientItPan, TBLCDSLDPSTATUS.cdpstatusdescription, ");
                lcQry.AppendFormat("   tempprevbal.nprevbal,temppaybal.npaybal, tempotherbal.notherbal,   ");
                lcQry.AppendFormat("TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,  TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE, ");
                lcQry.AppendFormat("nvl(TBLCDSLCLDETAILS.cemailaddress,' ') AS cemailaddress, ");
                lcQry.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress1,'') AS cclientaddress1, ");
                lcQry.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress2,'') AS cclientaddress2, ");
                lcQry.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress3,'') AS cclientaddress3, ");
                // Joins "city, " and "Pin : pincode" into one line, so city Pune with pin 411001
                // yields "Pune, Pin : 411001".
                lcQry.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                lcQry.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' '))  AS cclientstatecountry, ");
                // Same pattern as the two lines above, joined into one line: city, state, country,
                // then pin.
                lcQry.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')) ||',  Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcitystatPin, ");
                lcQry.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,''),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , ");
                lcQry.AppendFormat("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                // Joins suffix, title, first, middle and last name with single spaces and trims
                // only the ends of the whole string, so a missing middle part still leaves two
                // spaces inside.
                lcQry.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,''))||' ' || trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                lcQry.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");  
                lcQry.AppendFormat(" ' ' as ccustomerstatus, ");
                lcQry.AppendFormat("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                lcQry.AppendFormat("TBLCDSLDPSTATUS.cdpstatusdescription , ");
                lcQry.AppendFormat("nvl(TBLCDSLCUSTMINOR.cguardianname, ' ') as cguardianname,  ");
                lcQry.AppendFormat("TBLCDSLCUSTCATEGORY.ccustomercategory as  ccustomercategory ,' ' as cClientPOA,    ");
                // translate swaps every comma for a semicolon, so "a@x,b@y" becomes "a@x;b@y". A
                // null list comes back as a single space.
                lcQry.AppendFormat(" NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                // The service state falls back to the branch's state when the client's own value
                // is null.
                lcQry.AppendFormat(" coalesce(trim(TBLCDSLCLDETAILS.cclientservicestate),trim(tblcdslbrmast.cbranchstate)) as cclientservicestate,TBLCDSLCLDETAILS.cclientgstno,   ");
                lcQry.AppendFormat(" TBLCDSLOBLIGETORYBILL.NCDSLTRANSACTIONNO, \t ");
                lcQry.AppendFormat(" TBLCDSLOBLIGETORYBILL.DTRANSACTIONDATE,TBLCDSLOBLIGETORYBILL.CISINCODE,TBLCDSLISIN.cisinshortname,       ");
                lcQry.AppendFormat(" TBLCDSLOBLIGETORYBILL.CDRCR,TBLCDSLOBLIGETORYBILL.NQUANTITY,TBLCDSLOBLIGETORYBILL.NFEESCODE,TBLCDSLOBLIGETORYBILL.NRATEAPPLIED,\t    ");
                lcQry.AppendFormat(" TBLCDSLOBLIGETORYBILL.nSERVICETAX,TBLCDSLOBLIGETORYBILL.NSERVICETAXIV,TBLCDSLOBLIGETORYBILL.NSERVICETAXV,NCDSLRATEAPPLICABLE,    ");
                lcQry.AppendFormat(" TBLCDSLOBLIGETORYBILL.nBILLNUMBER,TBLCDSLOBLIGETORYBILL.CTRANSACTIONBILLED,TBLCDSLOBLIGETORYBILL.NMANUALRATE,0 as nmrkrate,\t");
                lcQry.AppendFormat(" TBLCDSLOBLIGETORYBILL.cCOUNTERSETTLEMENTID,TBLCDSLOBLIGETORYBILL.NCGSTSTAX,TBLCDSLOBLIGETORYBILL.NSGSTSTAX,TBLCDSLOBLIGETORYBILL.NIGSTSTAX,TBLCDSLOBLIGETORYBILL.NUGSTSTAX ,nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0) as nstampduty, ");
                // Rows whose ISIN code equals this fixed literal are labelled 'Additional Chg.';
                // every other row is labelled 'Transaction Chg.'.
                lcQry.AppendFormat(" case when TBLCDSLOBLIGETORYBILL.cisincode='XXXXXXXXXXXXXXXX' then 'Additional Chg.' else 'Transaction Chg.' end as cflag , ");
                // nbillamt and nroundoff are per-client totals, so the same values repeat on every
                // transaction row of that client.
                lcQry.AppendFormat("  totbill.nbillamt, totbill.nroundoff ");
                lcQry.AppendFormat(" from TBLCDSLCLMAST, tblcdslbrmast, TBLCDSLCLDETAILS, TBLCDSLDPSTATUS, TBLCDSLCLBACKOFFDETAILS, TBLCDSLFAMILY, ");
                lcQry.AppendFormat("   TBLCDSLCUSTSTHOLDER, ");
                // Grouping by sub-status code keeps one row per code, so the outer join below
                // cannot multiply a client's transaction rows.
                lcQry.AppendFormat("   (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS,  TBLCDSLCUSTCATEGORY,  TBLCDSLCUSTMINOR, TBLCDSLOBLIGETORYBILL, TBLCDSLISIN,  ");
                                

                // Opening balance per client is debit minus credit.
                lcQry.AppendFormat(" ( select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid ,");
                lcQry.AppendFormat(" nvl(Sum( TBLCDSLLEDGER.NLEDGERDEBITAMT-TBLCDSLLEDGER.NLEDGERCREDITAMT),0) as nprevbal from ");
                lcQry.AppendFormat(" TBLCDSLCLMAST,TBLCDSLLEDGER, TBLCDSLCLBACKOFFDETAILS where TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLLEDGER.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLLEDGER.caccountcode and TBLCDSLLEDGER.cfinancialyear='{0}' ", EscapeSqlLiteral(vFINANCIALYEAR));
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and  ");
                // A ledger row counts if it is dated before the start date and its entry code is
                // not 1, or if its entry code is 1 at any date in the financial year. For example,
                // a 500 debit and a 200 credit before the start date give nprevbal 300.
                lcQry.AppendFormat(" ((DLEDGERDATE < to_date('{0}','dd/mm/yyyy') and nentrycode!=1 and TBLCDSLLEDGER.cfinancialyear='{1}' ) or ( nentrycode=1 and TBLCDSLLEDGER.cfinancialyear='{2}' )) ", EscapeSqlLiteral(vFromdate), EscapeSqlLiteral(vFINANCIALYEAR), EscapeSqlLiteral(vFINANCIALYEAR));  
                // Filtering inside each derived table as well as in the outer where keeps them
                // from aggregating every client of the firm when only one is wanted.
                if (!string.IsNullOrWhiteSpace(vboid))
                {
                    lcQry.AppendFormat("  And TBLCDSLCLMAST.cclientboid='{0}' ", EscapeSqlLiteral(vboid));
                }
                lcQry.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid )  tempprevbal, ");


                // Sums only credits, and only for rows whose voucher number starts with 'RE',
                // dated within the range inclusive.
                lcQry.AppendFormat(" ( Select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,NVL(Sum(TBLCDSLLEDGER.NLEDGERCREDITAMT), 0) as npaybal ");
                lcQry.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLLEDGER,TBLCDSLCLBACKOFFDETAILS where TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLLEDGER.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLLEDGER.caccountcode and TBLCDSLLEDGER.cfinancialyear='{0}' ", EscapeSqlLiteral(vFINANCIALYEAR));
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and  ");
                lcQry.AppendFormat(" (DLEDGERDATE between  to_date('{0}','dd/mm/yyyy') and to_date('{1}','dd/mm/yyyy'))  ", EscapeSqlLiteral(vFromdate), EscapeSqlLiteral(vTodate));
                lcQry.AppendFormat("  And SUBSTR(TBLCDSLLEDGER.CLEDGERVOUCHERNUMBER, 1, 2) = 'RE' ");
                if (!string.IsNullOrWhiteSpace(vboid))
                {
                    lcQry.AppendFormat("  And TBLCDSLCLMAST.cclientboid='{0}' ", EscapeSqlLiteral(vboid));
                }
                lcQry.AppendFormat("  group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid )  temppaybal, ");


                // Takes in-range debit minus credit for everything not counted by temppaybal, and
                // also drops entry code 1 rows, which tempprevbal already covers.
                lcQry.AppendFormat(" ( Select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid, nvl(sum(TBLCDSLLEDGER.nledgerdebitamt), 0) - nvl(sum(TBLCDSLLEDGER.nledgercreditamt), 0)  as notherbal ");
                lcQry.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLLEDGER,  TBLCDSLCLBACKOFFDETAILS where TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLLEDGER.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLLEDGER.caccountcode and TBLCDSLLEDGER.cfinancialyear='{0}' ", EscapeSqlLiteral(vFINANCIALYEAR));
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and  ");
                lcQry.AppendFormat(" (DLEDGERDATE between  to_date('{0}','dd/mm/yyyy') and to_date('{1}','dd/mm/yyyy'))  ", EscapeSqlLiteral(vFromdate), EscapeSqlLiteral(vTodate));
                lcQry.AppendFormat("  And (substr(TBLCDSLLEDGER.cledgervouchernumber, 1, 2) != 'RE' and TBLCDSLLEDGER.nentrycode != 1) ");
                if (!string.IsNullOrWhiteSpace(vboid))
                {
                    lcQry.AppendFormat("  And TBLCDSLCLMAST.cclientboid='{0}' ", EscapeSqlLiteral(vboid));
                }
                lcQry.AppendFormat("  group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid )  tempotherbal , ");



                // Totals one client's unbilled charges in the range: rate applied plus every tax
                // column plus stamp duty, with nulls counted as 0.
                lcQry.AppendFormat(" (select TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid, case ");
                lcQry.AppendFormat("  when croundoffbillamount = 'Y' then ");
                lcQry.AppendFormat("  round(sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied, 0) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv, 0)) + ");
                lcQry.AppendFormat(" (nvl(TBLCDSLOBLIGETORYBILL.ncgststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nsgststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nigststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nugststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nstampduty, 0))), ");
                // nroundoffoption 1 rounds to whole units, and any other value rounds to the
                // nearest ten. A sum of 123.456 becomes 123 or 120.
                lcQry.AppendFormat(" decode(nroundoffoption, 1, 0, -1)) ");
                lcQry.AppendFormat(" else sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied, 0) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.ncgststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nsgststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nigststax, 0)) + ");
                lcQry.AppendFormat(" (nvl(TBLCDSLOBLIGETORYBILL.nugststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nstampduty, 0)))  end as nbillamt, ");
                // The round-off is the rounded total minus the raw total. For 123.456 it is -0.456
                // under option 1 and -3.456 otherwise. When croundoffbillamount is not 'Y',
                // nbillamt is the raw sum and nroundoff is 0.
                lcQry.AppendFormat(" case when croundoffbillamount = 'Y' then round(sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied, 0) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.ncgststax, 0)) + ");
                lcQry.AppendFormat(" (nvl(TBLCDSLOBLIGETORYBILL.nsgststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nigststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nugststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nstampduty, 0))), decode(nroundoffoption, 1, 0, -1)) - sum(nvl(TBLCDSLOBLIGETORYBILL.nrateapplied, 0) + ");
                lcQry.AppendFormat(" (nvl(TBLCDSLOBLIGETORYBILL.nservicetax, 0)) +  (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxiv, 0)) +  (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxv, 0)) +  (nvl(TBLCDSLOBLIGETORYBILL.ncgststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nsgststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nigststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nugststax, 0)) + (nvl(TBLCDSLOBLIGETORYBILL.nservicetaxkerala, 0)) + ");
                lcQry.AppendFormat(" (nvl(TBLCDSLOBLIGETORYBILL.nstampduty, 0))) else 0  end as nroundoff ");
                // tblcdslparameter is joined by firm number only, so its rounding settings apply
                // to every client of the firm and also appear in the group by.
                lcQry.AppendFormat(" from TBLCDSLOBLIGETORYBILL, tblcdslparameter  where TBLCDSLOBLIGETORYBILL.nfirmnumber = {0} ", vFirmnumber);
                lcQry.AppendFormat(" and TBLCDSLOBLIGETORYBILL.nfirmnumber = tblcdslparameter.nfirmnumber and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'N' ");
                // These bounds match the outer filter further down, so the totals cover exactly
                // the transaction rows listed for each client.
                lcQry.AppendFormat(" and (TBLCDSLOBLIGETORYBILL.dtransactiondate >= to_date('{0}', 'dd/mm/yyyy') and  TBLCDSLOBLIGETORYBILL.dtransactiondate <=  to_date('{1}', 'dd/mm/yyyy'))  ", EscapeSqlLiteral(vFromdate), EscapeSqlLiteral(vTodate));
                lcQry.AppendFormat(" group by TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid, croundoffbillamount, nroundoffoption) totbill ");


                // Rows whose internal reference equals the beneficiary id are excluded.
                lcQry.AppendFormat(" where TBLCDSLCLMAST.cdpinternalreferenceno != TBLCDSLCLMAST.cclientboid ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode    ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber    ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode    ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber    ");
                lcQry.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");   
                // Columns marked (+) are outer-joined. A client with no holder, minor, sub-status,
                // category or ISIN row is still returned, with nulls in those columns.
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber   ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid   ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid   ");
                // Only beneficiary ids that are exactly 16 characters after trimming are billed.
                lcQry.AppendFormat(" and length(trim(TBLCDSLCLMAST.cclientboid))= 16 ");
                lcQry.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                lcQry.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTMINOR.nfirmnumber(+)");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTMINOR.cclientboid(+)");
                lcQry.AppendFormat(" and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                // Branch, family, details, back-office, status, bill and totbill joins are inner
                // joins, so a client missing any of these rows drops out entirely.
                lcQry.AppendFormat(" and TBLCDSLOBLIGETORYBILL.nfirmnumber= {0} ", vFirmnumber);
                lcQry.AppendFormat(" and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'N' ");
                lcQry.AppendFormat(" and (TBLCDSLOBLIGETORYBILL.dtransactiondate >= to_date('{0}', 'dd/mm/yyyy')  ", EscapeSqlLiteral(vFromdate));
                lcQry.AppendFormat(" and TBLCDSLOBLIGETORYBILL.dtransactiondate <= to_date('{0}', 'dd/mm/yyyy')) ", EscapeSqlLiteral(vTodate));
                lcQry.AppendFormat(" and TBLCDSLOBLIGETORYBILL.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                lcQry.AppendFormat(" and TBLCDSLOBLIGETORYBILL.cclientboid=TBLCDSLCLMAST.cclientboid ");
                lcQry.AppendFormat(" and TBLCDSLOBLIGETORYBILL.CISINCODE=TBLCDSLISIN.CISINCODE(+) ");   
                // Inner join to totbill, which always has a row here because it is built from the
                // same unbilled bill rows.
                lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = totbill.nfirmnumber ");
                lcQry.AppendFormat(" and TBLCDSLCLMAST.cclientboid = totbill.cclientboid ");
                if (!string.IsNullOrWhiteSpace(vboid))
                {
                    lcQry.AppendFormat("  And TBLCDSLCLMAST.cclientboid='{0}' ", EscapeSqlLiteral(vboid));
                }
                lcQry.AppendFormat(" and TBLCDSLCLDETAILS.nfirmnumber = {0} ", vFirmnumber);
                lcQry.AppendFormat("  and TBLCDSLCLMAST.cclientboid <> TBLCDSLCLMAST.cdpinternalreferenceno "); 
                // Outer joins to the balance tables mean a client with no matching ledger rows
                // gets null rather than 0 there, because the nvl inside each subquery only applies
                // when a group exists.
                lcQry.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tempprevbal.nfirmnumber(+) ");
                lcQry.AppendFormat("  and TBLCDSLCLMAST.cclientboid = tempprevbal.cclientboid(+) ");
                lcQry.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = temppaybal.nfirmnumber(+) ");
                lcQry.AppendFormat("  and TBLCDSLCLMAST.cclientboid = temppaybal.cclientboid(+) ");
                lcQry.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tempotherbal.nfirmnumber(+) ");
                lcQry.AppendFormat("  and TBLCDSLCLMAST.cclientboid = tempotherbal.cclientboid(+)   ");

                // The notes query takes the firm's tblcdslnotes rows with ncode 3 and is not
                // narrowed by date or client.
                lcQrytrans = string.Format("select * from tblcdslnotes where nfirmnumber={0} and ncode=3 ", vFirmnumber);


                List<lcQueryList> lcQueryList = new List<lcQueryList>();
                lcQueryList lcQueryListData;
                // lcQueryList here is a value type (its default is assigned and its fields are
                // then set), so each entry is a separate copy holding a query and its table name.
                lcQueryListData = default(lcQueryList);
                lcQueryList lcQueryListData1;
                lcQueryListData1 = default(lcQueryList);
                lcQueryListData.lcQuery = lcQry.ToString();
                lcQueryListData.lcTableName = "MainData";
                lcQueryListData1.lcQuery = lcQrytrans.ToString();
                lcQueryListData1.lcTableName = "ReportNote";
                lcQueryList.Add(lcQueryListData);
                lcQueryList.Add(lcQueryListData1);
                // Both queries are passed in one list.
                ExecuteQueryUsingThread(lcQueryList);

                lcErrorMessage = "OK" + lcQry.ToString();
                return loDataSet;
            }
            catch(Exception ex)
            {
                // lcErrorMessage is a ref parameter, so the caller sees this text even though the
                // exception is rethrown below.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                // The query text is appended only when the caller asks for it.
                if(lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQry.ToString();
                }
                throw;
            }
        }
    }
}
