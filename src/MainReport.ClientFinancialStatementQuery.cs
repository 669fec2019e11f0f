/*
 * Appends to a caller-supplied StringBuilder the text of one Oracle query for a client financial
 * statement. The query is a chain of WITH subqueries: client master details, ledger entries for a
 * date range plus a computed opening balance per account, a join of the two with a running
 * balance, and a final select that adds display columns. Text is only appended, never cleared, so
 * the caller owns the builder and runs the finished statement. Date, year and login values pass
 * through EscapeSqlLiteral before they go inside quoted literals, while vDigital, vCond and
 * vledgertranbr are spliced in as ready-made SQL fragments. Each subquery is written before the
 * one that reads it, so the order of appends matters.
 */
using System.Text;
using System;
using System.Linq;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Appends nothing unless vFormName is one of the two form names tested below. vDigital,
        /// vCond and vledgertranbr are placed directly after existing conditions, so a non-blank
        /// value must start with its own connector, such as " and ", and may only name tables in
        /// each FROM list it lands in. vCond goes into clmain, the ledger rows and the
        /// opening-balance rows. vledgertranbr goes into the last two. vDigital goes into clmain
        /// and inside the account-type parenthesis of both ledger parts. vLoginName must not be
        /// null, because ToUpper is called on it.
        /// </summary>
        public void ClientFinancialStquery(StringBuilder vLedger, string vDigital, string vCond, string vledgertranbr, string vStartBillDate, string vEndBillDate, string vFinancialyear, int vFirmNumber, int vsortno, bool vIsIncludeGeneralAc, double vLedgerbal, string vFormName, string vLoginName, string vReportOutput)
        {
            if(vFormName == "FinancialSTNew" || vFormName == "DebitFinancialSTNew")
            {
                vLedger.AppendFormat(" with ");

                // An aggregate with no GROUP BY returns exactly one row, so Showdetails always has
                // a row. If the login has no entry for the firm, that row's nfirmnumber is null,
                // the firm join in clmain matches nothing, and clmain is empty. The client columns
                // in tbldata then fall back to their nvl defaults, or to null where no nvl is
                // applied.
                vLedger.AppendFormat(" Showdetails as (select min(TBLCDSLMENUDET.nfirmnumber) as nfirmnumber, min(TBLCDSLMENUDET.cisdisablemask) as cisdisablemask from TBLCDSLMENUDET ");
                // The login is upper-cased and trimmed here and compared upper-cased in SQL, so
                // the match ignores case on both sides.
                vLedger.AppendFormat(" where TBLCDSLMENUDET.nfirmnumber= {0} and  (upper(TBLCDSLMENUDET.coperator)) = (upper('{1}'))), ", vFirmNumber, EscapeSqlLiteral(vLoginName.ToUpper().Trim()));

                vLedger.AppendFormat(" clmain as ( select TBLCDSLGENERALACCT.nfirmnumber,TBLCDSLGENERALACCT.caccountcode as cClientBoId, ");
                vLedger.AppendFormat(" initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                vLedger.AppendFormat(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, TBLCDSLFAMILY.cfamilyname AS CFAMILYname, TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,  ");
                vLedger.AppendFormat(" (nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1,  ");
                vLedger.AppendFormat(" (nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2,  ");
                vLedger.AppendFormat(" (nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3,  ");
                // In Oracle an empty string is null, and decode treats null as matching null. A
                // blank or missing city therefore adds nothing, and a present one adds "city, ".
                // Example: city Kochi with pin 682001 gives "Kochi, Pin : 682001"; with no city it
                // gives "Pin : 682001".
                vLedger.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin,  ");
                vLedger.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry,  ");
                // Builds state, country, city and pin in that order. The country is not decoded,
                // so ", " always follows it. Example: Kerala, India, Kochi, 682001 gives "Kerala,
                // India, Kochi, Pin : 682001".
                vLedger.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin,  ");

                // Each label is added only when its number is non-blank. A phone of 12345 and no
                // fax give "Tel No. 12345".
                vLedger.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO ,  ");
                // The name parts are joined with single spaces and only the outer ends are
                // trimmed, so a missing middle part leaves two spaces between first and last name.
                vLedger.AppendFormat(" TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,  ");
                vLedger.AppendFormat(" trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName,   ");

                vLedger.AppendFormat(" ' ' as ccustomerstatus, ");
                vLedger.AppendFormat(" TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                vLedger.AppendFormat(" TBLCDSLDPSTATUS.cdpstatusdescription , ' ' as cguardianname , ");
                vLedger.AppendFormat(" TBLCDSLCUSTCATEGORY.ccustomercategory as ccustomercategory, ");
                // Commas become semicolons, so "a@x,b@y" becomes "a@x;b@y". A null address becomes
                // a single space.
                vLedger.AppendFormat(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS, ");
                vLedger.AppendFormat(" NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC, ");
                vLedger.AppendFormat(" NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                // When cisdisablemask is 'Y', the full value is shown. Otherwise the first two
                // characters are kept, four asterisks are inserted, and everything from character
                // 6 on is kept: "ABCDE1234F" becomes "AB****1234F". The unmasked value is also
                // returned as citpannumberoriginal.
                vLedger.AppendFormat(" case showdetails.cisdisablemask when 'Y' then TBLCDSLCLDETAILS.citpannumber else substr(TBLCDSLCLDETAILS.citpannumber,1,2)||'****'||substr(TBLCDSLCLDETAILS.citpannumber,6) end citpannumber,TBLCDSLCLDETAILS.citpannumber as citpannumberoriginal ");
                vLedger.AppendFormat(" from  TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS,tblcdslbrmast,TBLCDSLFAMILY,TBLCDSLGENERALACCT,TBLCDSLCUSTSTHOLDER, ");
                // Grouping by sub-status code gives one row per code, so the outer join on that
                // code cannot duplicate a client row.
                vLedger.AppendFormat("  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY,Showdetails ");
                vLedger.AppendFormat(" where  ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+)  ");
                vLedger.AppendFormat(" and TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+) ");
                vLedger.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber = Showdetails.nfirmnumber   ");
                vLedger.AppendFormat(" and  TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");

                vLedger.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
                vLedger.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");

                vLedger.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+) ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid(+) ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+) ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid(+) ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
                vLedger.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                vLedger.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                vLedger.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                vLedger.AppendFormat(" and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                // The firm number is an int, so it is written unquoted without escaping.
                vLedger.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber={0} ", vFirmNumber);
                if (!string.IsNullOrWhiteSpace(vDigital))
                {
                    vLedger.AppendFormat("{0}", vDigital);
                }
                if (!string.IsNullOrWhiteSpace(vCond))
                {
                    vLedger.AppendFormat("{0}", vCond);
                }
                // Closes clmain. The trailing comma is needed because the ledger subquery follows
                // in the same WITH list.
                vLedger.AppendFormat(" ), ");

                // Each ledger row is tagged 'E'; the opening-balance row below is tagged 'A'. The
                // date is turned into text prefixed by chr(160), and the real date is kept as
                // ddate for ordering. Entry code 1 rows are left out here and counted only in the
                // opening balance.
                vLedger.AppendFormat(" ledger  as  ( Select chr(160)||TO_CHAR(dledgerdate,'DD/MM/YYYY') as cdledgerdate, ");
                vLedger.AppendFormat(" cledgervouchernumber, CBANKCODE, CBANKCHEQUENO,cledgernarration, ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.caccountcode as cClientBoId,TBLCDSLGENERALACCT.caccountname as cclientname, ");
                vLedger.AppendFormat(" nvl(nledgerdebitamt,0) as nledgerdebitamt  ,nvl(nledgercreditamt,0) as nledgercreditamt , ");
                vLedger.AppendFormat(" 'E' as CDEBITCREDIT,TBLCDSLGENERALACCT.nfirmnumber as nfirmnumber,dledgerdate as ddate, ");
                vLedger.AppendFormat(" nvl(nbankreco, 0) as nbankreco ");
                vLedger.AppendFormat(" From TBLCDSLLEDGER,TBLCDSLGENERALACCT,TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLMAST,tblcdslparameter ");
                // Both bounds are inclusive, and the values must be in dd/mm/yyyy form to match
                // the to_date mask.
                vLedger.AppendFormat(" Where dledgerdate>=to_date('{0}','dd/mm/yyyy') and ", EscapeSqlLiteral(vStartBillDate));
                vLedger.AppendFormat(" dledgerdate<= to_date('{0}','dd/mm/yyyy') and ", EscapeSqlLiteral(vEndBillDate));
                vLedger.AppendFormat(" TBLCDSLLEDGER.caccountcode = TBLCDSLGENERALACCT.caccountcode and ");
                vLedger.AppendFormat(" TBLCDSLLEDGER.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber and ");
                vLedger.AppendFormat(" TBLCDSLLEDGER.nentrycode<>1 and ");
                // Without the flag, only accounts marked 'Y' whose trimmed code is exactly 16
                // characters are kept, further narrowed by vDigital. With the flag, accounts
                // marked 'N', 'R' or 'D' are also kept. vDigital sits inside the first
                // parenthesis, so it never restricts those extra accounts.
                if (vIsIncludeGeneralAc)
                {
                    vLedger.AppendFormat(" ((TBLCDSLGENERALACCT.cdpaccount = 'Y' and length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) or TBLCDSLGENERALACCT.cdpaccount in ('N', 'R','D')) and ", vDigital);
                }
                else
                {
                    vLedger.AppendFormat(" ((TBLCDSLGENERALACCT.cdpaccount = 'Y' and length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) ) and ", vDigital);
                }

                vLedger.AppendFormat(" TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLBACKOFFDETAILS.cclientboid(+) and ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+) and ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+) and ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) and ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.nfirmnumber=  {0} and ", vFirmNumber);
                vLedger.AppendFormat(" TBLCDSLLEDGER.cfinancialyear =  '{0}' ", EscapeSqlLiteral(vFinancialyear));
                vLedger.AppendFormat("   and TBLCDSLGENERALACCT.nfirmnumber=tblcdslparameter.nfirmnumber  ");
                if (!string.IsNullOrWhiteSpace(vCond))
                {
                    vLedger.AppendFormat("{0}", vCond);
                }
                if (!string.IsNullOrWhiteSpace(vledgertranbr))
                {
                    vLedger.AppendFormat("{0}", vledgertranbr);
                }

                // The opening-balance row reuses the ledger's column list, so union all can stack
                // it with the entries. It is dated at the range start and carries the voucher
                // number "-A".
                vLedger.AppendFormat(" union all SELECT chr(160)||(to_char(to_date('{0}','dd/mm/yyyy'),'dd/mm/yyyy')) as cDLEDGERDATE, ", EscapeSqlLiteral(vStartBillDate));
                vLedger.AppendFormat(" '-A'  as cledgervouchernumber, '' as cbankcode,'' as cbankchequeno,'Opening Balance ' as cledgernarration, ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.caccountcode as cClientBoId  ,  TBLCDSLGENERALACCT.caccountname as cclientname, ");
                // The net of debits minus credits goes to exactly one side. For example, debits
                // 500 and credits 800 give -300: sign is -1, so debit is 0 and credit is abs(-300)
                // = 300. A positive net goes to debit, and a net of zero gives 0 on both sides.
                vLedger.AppendFormat(" nvl(DECODE(SIGN(SUM(NLEDGERDEBITAMT-NLEDGERCREDITAMT)),1,SUM(NLEDGERDEBITAMT-NLEDGERCREDITAMT),0),0) as nledgerdebitamt, ");
                vLedger.AppendFormat(" nvl(DECODE(SIGN(SUM(NLEDGERDEBITAMT-NLEDGERCREDITAMT)),-1,abs(SUM(NLEDGERDEBITAMT-NLEDGERCREDITAMT)),0),0) AS nledgercreditamt, ");
                vLedger.AppendFormat(" 'A' as CDEBITCREDIT,TBLCDSLGENERALACCT.nfirmnumber as nfirmnumber,to_date('{0}', 'dd/mm/yyyy') as ddate, ", EscapeSqlLiteral(vStartBillDate));
                vLedger.AppendFormat(" 0 as nbankreco ");
                vLedger.AppendFormat(" FROM TBLCDSLLEDGER,TBLCDSLGENERALACCT,TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLMAST,tblcdslparameter  ");
                // The opening total takes ordinary entries dated before the range start, plus
                // every entry code 1 row of the given financial year whatever its date. All rows
                // must also match the financial-year filter below.
                vLedger.AppendFormat(" WHERE  ((TBLCDSLLEDGER.DLEDGERDATE<to_date('{0}','dd/mm/yyyy')  and nentrycode<>1 ) or ( nentrycode=1 and TBLCDSLLEDGER.cfinancialyear='{1}' )) and ", EscapeSqlLiteral(vStartBillDate), EscapeSqlLiteral(vFinancialyear));
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.nfirmnumber={0} and ((TBLCDSLGENERALACCT.cdpaccount ='Y' and ", vFirmNumber);
                // Uses the same account-type rule as the ledger rows above, so the opening balance
                // covers the same set of accounts.
                if (vIsIncludeGeneralAc)
                {
                    vLedger.AppendFormat(" length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) or TBLCDSLGENERALACCT.cdpaccount in ('N', 'R','D')) and ", vDigital);
                }
                else
                {
                    vLedger.AppendFormat(" length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) ) and ", vDigital);
                }
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLBACKOFFDETAILS.cclientboid(+) and ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+) and ");
                vLedger.AppendFormat(" TBLCDSLLEDGER.caccountcode = TBLCDSLGENERALACCT.caccountcode and ");
                vLedger.AppendFormat(" TBLCDSLLEDGER.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber and ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+) and ");
                vLedger.AppendFormat(" TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+)  and ");
                vLedger.AppendFormat(" TBLCDSLLEDGER.cfinancialyear = '{0}' ", EscapeSqlLiteral(vFinancialyear));
                vLedger.AppendFormat("   and TBLCDSLGENERALACCT.nfirmnumber=tblcdslparameter.nfirmnumber  ");
                if (!string.IsNullOrWhiteSpace(vCond))
                {
                    vLedger.AppendFormat("{0}", vCond);
                }
                if (!string.IsNullOrWhiteSpace(vledgertranbr))
                {
                    vLedger.AppendFormat("{0}", vledgertranbr);
                }
                // Grouping gives one opening row per account. An account with no qualifying
                // earlier rows gets no opening row.
                vLedger.AppendFormat(" group by TBLCDSLGENERALACCT.caccountcode, caccountname, TBLCDSLGENERALACCT.nfirmnumber ");
                vLedger.AppendFormat(" Order by cClientBoId ,ddate,cledgervouchernumber ,CDEBITCREDIT ), ");

                vLedger.AppendFormat(" tbldata as (select  ledger.nfirmnumber,ledger.cclientboid,");
                vLedger.AppendFormat(" ledger.cclientname, clmain.cbranchname,   nvl(clmain.CFAMILYCODE,' ') as CFAMILYCODE,nvl(clmain.CFAMILYNAME,' ') as CFAMILYNAME,  ");
                vLedger.AppendFormat(" nvl(clmain.CBRANCHCODE,' ') as CBRANCHCODE, nvl(clmain.cclientaddress1,' ') as cclientaddress1, ");
                vLedger.AppendFormat(" nvl(clmain.cclientaddress2,' ') as cclientaddress2 , ");
                vLedger.AppendFormat(" nvl(clmain.cclientaddress3,' ') as cclientaddress3, ");
                vLedger.AppendFormat(" nvl(clmain.cclientcityPin,' ') as cclientcityPin, nvl(clmain.cclientstatecountry,' ') as cclientstatecountry, ");
                vLedger.AppendFormat(" nvl(clmain.cclientstatecountrypin,' ') as cclientstatecountrypin, nvl(clmain.CCLIENTPHONEFAXNO,' ') as CCLIENTPHONEFAXNO , ");
                vLedger.AppendFormat(" nvl(clmain.CLDCLIENTCODE,' ') as CLDCLIENTCODE, nvl(clmain.cClientShName,' ') as cClientShName, ");
                vLedger.AppendFormat(" nvl(clmain.cClientThName,' ') as cClientThName, nvl(clmain.ccustomerstatus,' ') as ccustomerstatus, ");
                vLedger.AppendFormat(" nvl(clmain.cCustomerSubStatus,' ') as cCustomerSubStatus, nvl(clmain.cdpstatusdescription,' ') as cdpstatusdescription ,  ");
                vLedger.AppendFormat(" nvl(clmain.cguardianname,' ') as cguardianname , nvl(clmain.ccustomercategory,' ')  as ccustomercategory, ");
                vLedger.AppendFormat(" nvl(clmain.CEMAILADDRESS,' ') as CEMAILADDRESS,nvl(clmain.CEMAILADDRESSCC,' ') as CEMAILADDRESSCC,nvl(clmain.CEMAILADDRESSBCC,' ') as CEMAILADDRESSBCC,nvl(clmain.citpannumber,' ') as citpannumber, clmain.citpannumberoriginal as citpannumberoriginal, ");
                vLedger.AppendFormat(" ledger.cdledgerdate,ledger.cledgervouchernumber, ledger.CBANKCODE, ledger.CBANKCHEQUENO, ");
                vLedger.AppendFormat(" replace(replace(ledger.cledgernarration,chr(10), ''),chr(13),' ') as cledgernarration,  ledger.nledgerdebitamt ,ledger.nledgercreditamt , ");
                // The windowed sum restarts for each account and adds debit minus credit in date
                // and voucher order. For example, an opening debit of 1000 followed by a credit of
                // 1500 gives running balances of 1000 and -500. A null sum becomes 0.
                vLedger.AppendFormat(" ledger.CDEBITCREDIT,ledger.ddate ,ledger.nbankreco,nvl(SUM( ledger.nledgerdebitamt-ledger.nledgercreditamt ) Over(PARTITION BY ledger.cClientBoId  ORDER BY ledger.cclientboid,ledger.ddate,ledger.cledgervouchernumber ),0) AS nBalqty ");
                vLedger.AppendFormat(" from clmain,ledger ");
                // The outer joins keep ledger rows that have no clmain match, such as general
                // accounts or any account when clmain is empty.
                vLedger.AppendFormat(" where ledger.nfirmnumber=clmain.nfirmnumber(+)  and ledger.cClientBoId=clmain.cClientBoId(+)  ");
                // A vsortno of 0 orders clients by name first. Any other value orders them by
                // account code only.
                if (vsortno == 0)
                {
                    vLedger.AppendFormat(" order by  ledger.cclientname,ledger.cclientboid, ddate, cledgervouchernumber, cdebitcredit ");
                }
                else
                {
                    vLedger.AppendFormat(" order by  ledger.cclientboid, ddate, cledgervouchernumber, cdebitcredit ");
                }
                // The final select adds two display columns to every tbldata column. No comma
                // separates tbldata from this main query, because tbldata is the last WITH
                // subquery.
                vLedger.AppendFormat(" )  select tbldata.*,  ");
                // The absolute balance is formatted with two decimals, trimmed, left-padded to 15
                // characters, and then given a suffix: " Cr" when negative, " Dr" when positive,
                // three spaces when zero. For example, -1234.5 gives "1234.50" padded to 15 plus "
                // Cr". A zero balance gives 18 spaces.
                vLedger.AppendFormat("   case when abs(tbldata.nbalqty)=0 then lpad(' ',15,' ') else   lpad(trim(to_char(abs(tbldata.nbalqty), '999999999.99')), 15, ' ') end  ||  case  when tbldata.nbalqty < 0 then  ' Cr'   when tbldata.nbalqty > 0 then  ' Dr'  else '   '     end as cbalance, ");
                // A voucher number shorter than 2 characters is labelled Bill. The opening row's
                // "-A" gets a blank. The prefixes JV, PY, RE and OP map to Jrnl, Pymt, Rcpt and
                // Opng, and any other prefix falls back to Bill.
                vLedger.AppendFormat(" case when length(trim(cledgervouchernumber))<2 then 'Bill' else ( case when trim(cledgervouchernumber)='-A' then ' ' when substr(cledgervouchernumber,1,2)='JV' then 'Jrnl' ");
                vLedger.AppendFormat(" when  substr(cledgervouchernumber,1,2)='PY' then 'Pymt' when substr(cledgervouchernumber,1,2)='RE' then 'Rcpt' when substr(cledgervouchernumber,1,2)='OP' then 'Opng' else 'Bill' end ) end as Cmode ");
                vLedger.AppendFormat(" from tbldata ");
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal: O'Neil becomes
        /// O''Neil. A null input returns null, which AppendFormat writes as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
