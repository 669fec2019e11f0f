/*
 * Builds, but does not run, the text of an Oracle query for a client transaction report, appending
 * SQL fragments to the five StringBuilders the caller passes in. vFormName picks the shape.
 * TranNew and TRANSTZoom get an outer select over a derived table 'a' made of transaction
 * branches, optional no-transaction rows and, for TranNew only, opening balances, all joined to
 * client master data and grouped. BILL gets a WITH clause over billed and unbilled transactions,
 * plus charge rows and opening balances. For each of these forms vAllTran1 opens 'a' with 'FROM
 * (', the vAllTran2A, vAllTran2B and vAllTran3 pieces start with 'union all', and vAllTran4 closes
 * 'a', so the statement is complete only when the caller joins vAllTran1, then the union builders,
 * then vAllTran4. Since the method only appends, any text already in a builder stays in front of
 * the new SQL.
 */
using System;
using System.Globalization;
using System.Text;
using Oracle.ManagedDataAccess.Types;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Every string parameter that carries SQL (vAllCond, vCondQuery, vSqlisintrn, vSqlisinbo,
        /// vSqlisintrnfornohold) is pasted verbatim at the end of a WHERE clause, so each must be
        /// empty or a complete condition starting with ' and'. vDigitalBouncemailFile is spliced
        /// into FROM lists right before TBLCDSLCLMAST, so it must be empty or a table name followed
        /// by a comma. Dates are dd/mm/yyyy text handed to to_date, and vfirmnumber is written as a
        /// bare number.
        /// </summary>
        public void ClientTranstquery(StringBuilder vAllTran1, StringBuilder vAllTran2A, StringBuilder vAllTran2B,
            StringBuilder vAllTran3, StringBuilder vAllTran4,
            String vAllCond, String vCondQuery, String vDigitalBouncemailFile, Int64 vfirmnumber,
            string vLedgerdate, string vStartBillDate, string vEndBillDate, bool vAllHold, string vSqlisintrn, string vSqlisinbo, bool vPermenentaddr,
            bool vIsNoHoldTran, string vSqlisintrnfornohold,
            string vFinancialyear, bool vIsFilteramt, double nFilteramt, string vBillFromDate, string vBillToDate
            , string vReportOutput, string vFormName
            )
        {
            // Doubles each single quote because the dates are later pasted between quotes inside
            // to_date('...'); a value such as O'X becomes O''X and stays one literal. A null date
            // stays null, AppendFormat writes a null argument as empty text, and Oracle reads
            // to_date('') as NULL, so every date comparison built from it matches no rows.
            vStartBillDate = vStartBillDate == null ? null : vStartBillDate.Replace("'", "''");
            // Same quoting for the end date, which every branch uses as the inclusive upper bound
            // on dtransactiondate.
            vEndBillDate = vEndBillDate == null ? null : vEndBillDate.Replace("'", "''");

            // Only these three form names produce SQL; any other value leaves all five builders
            // exactly as they were passed in.
            if ((vFormName == "TranNew" || vFormName == "BILL" || vFormName == "TRANSTZoom"))
            {
                // The amount filter is read only in the BILL bill-summary branch, so the flag is
                // cleared for the other two forms before anything reads it.
                if (vFormName != "BILL")
                {
                    vIsFilteramt = false;
                }

                // Under the outer check this block runs for TranNew and TRANSTZoom. BILL skips it
                // and is handled by the block further down. Everything up to the closing of 'a' is
                // written for these two forms.
                if (vFormName == "TranNew" || vFormName == "TRANST" || vFormName == "TRANSTZoom")
                {
                    //Main Transaction Query
                    if (vFormName == "TranNew" || vFormName == "TRANST" || vFormName == "TRANSTZoom")
                    {
                        #region  Main
                        // Outer select list. Client, branch and family names pass through initcap,
                        // so 'ALPHA BETA' is shown as 'Alpha Beta'. These columns come from the
                        // tables joined after ') a' in vAllTran4, so each source column used here
                        // must also be listed in that GROUP BY.
                        vAllTran1.AppendFormat(" select initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                        vAllTran1.AppendFormat(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,  TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,initcap(TBLCDSLFAMILY.cfamilyname) as cfamilyname,TBLCDSLCLDETAILS.CITPANNUMBER, ");
                        // Picks the address source once for the whole query. True builds columns
                        // that prefer the permanent address and fall back to the mailing one;
                        // false uses only the mailing fields. Both branches produce the same seven
                        // aliases, so the rest of the statement does not depend on the choice.
                        if (vPermenentaddr == true) // permenanet addrss
                        {
                            vAllTran1.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                            vAllTran1.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                            vAllTran1.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),initcap(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
                            // City and pin are joined as 'City, Pin : code'. For example, city
                            // 'north town' with pin '12345' gives 'North Town, Pin : 12345'. With
                            // no city, the inner decode yields '' and the text starts directly at
                            // 'Pin : '.
                            vAllTran1.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,''), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,'')) ||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,'')) AS cclientcityPin, ");
                            // State and country follow the same pattern, giving 'State, Country',
                            // or just the country when the state is empty.
                            vAllTran1.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
                            // Joins the state/country text, ', ' and the city/pin text into one
                            // column. For example, state 'east', country 'land', city 'north town'
                            // and pin '12345' give 'East, Land, North Town, Pin : 12345'.
                            vAllTran1.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim(initcap(nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
                            // Telephone and fax become 'Tel No. x Fax :  y', with each part left
                            // out when its field is empty. In the permanent branch of this decode
                            // only the permanent fax part is built.
                            vAllTran1.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,   decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                        }
                        else //mailing addrss
                        {
                            // Mailing branch: the three address lines are taken as stored,
                            // initcapped, with no fallback to other fields.
                            vAllTran1.AppendFormat("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                            vAllTran1.AppendFormat("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                            vAllTran1.AppendFormat("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");


                            // Same 'City, Pin : code' layout as the permanent branch, but from
                            // mailing fields only. A null pin gives trim(' '), which is NULL, so
                            // the column ends at 'Pin : '.
                            vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                            vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                            // State, country, city and pin in one string, built the same way as
                            // the two columns above.
                            vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                            // When both telephone and fax are missing the column is NULL, since
                            // both decodes return '' and Oracle treats '' concatenated with '' as
                            // NULL.
                            vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
                        }


                        vAllTran1.AppendFormat("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");

                        // cClientShName joins the suffix, title, first, middle and last cSH parts
                        // with single spaces, trimming each part and then the whole. A missing
                        // middle name leaves two spaces in the middle: title 'Mr', first 'A' and
                        // last 'B' give 'Mr A  B'. The holder table is outer-joined in vAllTran4,
                        // so a client with no holder row gets a blank name instead of being
                        // dropped.
                        vAllTran1.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '||trim( nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                        // cClientThName is built the same way from the cth columns.
                        vAllTran1.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");

                        // ccustomerstatus is a constant blank. The status text itself is returned
                        // as cCustomerSubStatus from the grouped sub-status table joined in
                        // vAllTran4.
                        vAllTran1.AppendFormat(" ' ' as ccustomerstatus, ");
                        vAllTran1.AppendFormat("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");


                        // TBLCDSLDPSTATUS is inner-joined on cclientstatus = cdpstatus, so a
                        // client whose status code has no row there drops out of the report
                        // entirely.
                        vAllTran1.AppendFormat("TBLCDSLDPSTATUS.cdpstatusdescription , ");
                        // Comma-separated address lists are turned into semicolon-separated ones,
                        // so 'first,second' becomes 'first;second'. A null list becomes a single
                        // blank rather than NULL.
                        vAllTran1.AppendFormat(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
                        #endregion
                    }

                    //Sub Transaction Query
                    vAllTran1.AppendFormat(" a.cclientboid,a.nfirmnumber, ");
                    // Every column read from 'a' here must exist under the same alias in each
                    // union branch written below.
                    vAllTran1.AppendFormat(" a.dtransactiondate,a.CCOUNTERSETTLEMENTID, ");
                    // Splits the quantity into credit and debit columns by cdrcr. A 'C' row of 100
                    // gives nCrqty 100 and nDrqty 0, a 'D' row gives the reverse, and any other
                    // cdrcr value gives 0 in both.
                    vAllTran1.AppendFormat(" a.cdrcr,decode(a.cdrcr,'C',a.nquantity,0) as nCrqty,decode(a.cdrcr,'D',a.nquantity,0) as nDrqty, ");
                    vAllTran1.AppendFormat(" a.nquantity,a.cisincode,  ");
                    vAllTran1.AppendFormat(" a.cisinshortname,a.CCDSLDESCRIPTION, ");
                    vAllTran1.AppendFormat(" a.NCDSLTRANSACTIONNO, ");

                    // nflag marks the row kind inside 'a': 1 for an opening balance, 2 for a
                    // transaction, 3 for a no-transaction row. The final ORDER BY sorts on it
                    // after the date, so on the start date an opening balance is listed before
                    // that day's transactions.
                    vAllTran1.AppendFormat(" a.nflag ,a.ctransactiontypedata,a.ndrnnumber,a.mainflag as nmainflag, ");
                    // cfreeorder prefixes '1' to 'Free' and '2' to every other category, giving
                    // '1Free', '2Demat', '2Lock-In', '2Pledge' and so on. Ordering by it lists
                    // free holdings first and the rest alphabetically by category name. A NULL
                    // category gives just '2'.
                    vAllTran1.AppendFormat(" a.ctransactiontype , decode(a.ctransactiontype,'Free',1,2)||trim(a.ctransactiontype) as cfreeorder, ");
                    // nBalqty is always zero in the SQL; no running balance is computed here. The
                    // 'FROM (' opens the derived table 'a', which vAllTran4 closes.
                    vAllTran1.AppendFormat(" 0  AS nBalqty FROM ( ");


                    #region  a ->tran1                     
                    // First branch of 'a'. Every branch, here and in vAllTran2A, vAllTran2B and
                    // vAllTran4, returns the same 23 columns in the same order, and UNION ALL
                    // pairs them by position. A new column must therefore be added at the same
                    // place in every branch.
                    vAllTran1.AppendFormat(" Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                    // The settlement id is prefixed with chr(160), a non-breaking space, in every
                    // transaction branch, while synthetic rows use a plain ' '. cdtransactiondate
                    // is the date as dd/mm/yyyy text, and dtransactiondate keeps the DATE value
                    // used for sorting.
                    vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
                    vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
                    vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
                    vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");

                    if (vFormName == "TRANST" || vFormName == "TranNew")
                    {
                        // Shows the transaction number only when it is greater than 1. sign(n-1)
                        // is 1 for n = 5, which gives '5'. For n = 1 or 0 it is 0 or -1, and for a
                        // null number it is NULL, and all of these fall through to ' '.
                        vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
                    }
                    if (vFormName == "TRANSTZoom")
                    {
                        vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
                    }

                    // nflag 2 and mainflag 2 tag this as an ordinary transaction row.
                    // cFeesDescription comes from an outer join, so it is NULL when the fee code
                    // has no TBLCDSLDPCLFEES row.
                    vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
                    // Maps the raw transaction type to a display category. The first matching WHEN
                    // wins, and any type not listed becomes 'Free'. Opening balances get the same
                    // category labels, which keeps cfreeorder ordering consistent across branches.
                    vAllTran1.AppendFormat("                    case                                           ");
                    vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('6','DMT') then                ");
                    vAllTran1.AppendFormat("       'Demat'                                                       ");
                    vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('7','RMT') then                ");
                    vAllTran1.AppendFormat("       'Remat'                                                       ");
                    // All eight codes in this list are reported as 'Pledge'.
                    vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
                    vAllTran1.AppendFormat("       'Pledge'                                                      ");
                    vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('12','FFD') then               ");
                    vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                    // For these types the category depends on ctransactioncode: the two listed
                    // code pairs give 'Lock-In' and anything else gives 'Free'.
                    vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype ) in ('21','CAD', 'CAC') then               ");
                    vAllTran1.AppendFormat("       (case                                                         ");
                    vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
                    vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                    vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
                    vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                    vAllTran1.AppendFormat("      else                                                           ");
                    vAllTran1.AppendFormat("       'Free'                                                        ");
                    // For these types the choice is made on ctransactionstatuscode: the listed
                    // codes give 'Lock-In' and anything else gives 'Free'.
                    vAllTran1.AppendFormat("  end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('22','ACD','CAC' ) then (case         ");
                    vAllTran1.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
                    vAllTran1.AppendFormat("      'Lock-In'                                                      ");
                    vAllTran1.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
                    vAllTran1.AppendFormat("      'Lock-In'                                                      ");
                    vAllTran1.AppendFormat("     else                                                            ");
                    vAllTran1.AppendFormat("      'Free'                                                         ");
                    // The alias ctransactiontype carries the category text, while the raw code
                    // stays available as ctransactiontypedata.
                    vAllTran1.AppendFormat(" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype  ");
                    vAllTran1.AppendFormat(" From  TBLCDSLTRNHISTORYNEW, ");
                    // vDigitalBouncemailFile is inserted as an extra FROM item right before
                    // TBLCDSLCLMAST. With an empty value the list reads ',  TBLCDSLCLMAST', which
                    // is still valid. The base WHERE never mentions that extra table, so any join
                    // condition for it has to arrive through an appended condition string.
                    vAllTran1.AppendFormat(" TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS ", vDigitalBouncemailFile);
                    // The (+) makes the fee table an outer join, so transactions with an unknown
                    // fee code are kept.
                    vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
                    // The firm number and start date are written as literal values. The date range
                    // is inclusive at both ends, from to_date(start) to to_date(end).
                    vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
                    vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                    // Only transactions flagged CINCLUDETRANSACTION = 'Y' enter this branch.
                    vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                    vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                    vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");


                    if (vFormName == "TRANST" || vFormName == "TranNew")
                    {
                        // TranNew type filter. It keeps rows whose type gives zero or more through
                        // nvl(dpcdsl.valnum(...),0) and does not begin with '-', plus the two
                        // explicit types '-99' and '-1'. A type such as '-5' is dropped by its
                        // leading '-' whatever valnum returns.
                        vAllTran1.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1' ) ");
                        // nvl turns a null ccatype into ' ', so rows with a null ccatype pass the
                        // <> '-99' test instead of being discarded as unknown.
                        vAllTran1.AppendFormat(" and nvl(trim(TBLCDSLTRNHISTORYNEW.ccatype),' ')<>'-99'   ");
                        // Excludes rows carrying the listed status code or the listed transaction
                        // code. A NULL in either column makes that comparison unknown, which also
                        // drops the row.
                        vAllTran1.AppendFormat(" and (trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONSTATUSCODE)<>'PAPCPO' and trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONCODE)<>'PPOTPA' )  ");

                        // vSqlisintrn is appended as is, so it must be an ' and ...' condition
                        // that uses only tables in this FROM list.
                        vAllTran1.AppendFormat("{0}", vSqlisintrn);  //ISIN STATMENT        

                    }
                    if (vFormName == "TRANSTZoom")
                    {
                        // TRANSTZoom filter. Type '-1' always passes. Otherwise the row needs
                        // either the same non-negative test as TranNew with types '6' and 'DMT'
                        // left out, or type '-99', and in both cases cincludetransaction = 'Y'.
                        vAllTran1.AppendFormat(" and ( (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-1' or ");
                        vAllTran1.AppendFormat("((((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype) not in ('6','DMT')) or ");
                        vAllTran1.AppendFormat(" (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-99') and TBLCDSLTRNHISTORYNEW.cincludetransaction = 'Y')) ");
                        vAllTran1.AppendFormat(" and nvl( (TBLCDSLTRNHISTORYNEW.ccatype),' ')<>'-99'   ");
                        vAllTran1.AppendFormat(" and (trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONSTATUSCODE)<>'PAPCPO' and trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONCODE)<>'PPOTPA' )  ");

                        vAllTran1.AppendFormat("{0}", vSqlisintrn);  //ISIN STATMENT            
                    }

                    // vAllCond is appended in every branch and again in the outer query. It must
                    // therefore use only tables present in all of them, such as TBLCDSLCLMAST,
                    // TBLCDSLCLDETAILS and TBLCDSLCLBACKOFFDETAILS, and must not depend on
                    // TBLCDSLTRNHISTORYNEW.
                    if (!string.IsNullOrWhiteSpace(vAllCond))
                    {
                        vAllTran1.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                    }
                    #endregion


                    #region Main Transaction Query2A if the Client is charged with Freeze amount

                    // Extra rows for fee code 38: the same transaction data, always labelled
                    // 'Demat', with the DRN number added to the description. A transaction that
                    // also passes the first branch yields two rows, which UNION ALL keeps. Their
                    // descriptions differ, so the final GROUP BY keeps both.
                    vAllTran2A.AppendFormat("  union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                    vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
                    vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
                    vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
                    vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname, ");
                    // The description becomes 'text DRN : n'. With a null ndrnnumber, to_char
                    // gives NULL and the text ends at 'DRN : '.
                    vAllTran2A.AppendFormat(" trim(TBLCDSLTRNHISTORYNEW.ccdsldescription) || ' DRN : ' || to_char(TBLCDSLTRNHISTORYNEW.ndrnnumber) as CCDSLDESCRIPTION, ");
                    vAllTran2A.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
                    vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
                    vAllTran2A.AppendFormat(" 'Demat' as ctransactiontype  ");
                    vAllTran2A.AppendFormat(" From TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS ", vDigitalBouncemailFile);
                    vAllTran2A.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
                    vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
                    vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                    vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                    vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                    vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                    // Only fee code 38 rows whose type gives more than zero through valnum are
                    // kept, so a zero or null valnum result excludes the row. Type '-10' is ruled
                    // out explicitly.
                    vAllTran2A.AppendFormat(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) > 0 and (TBLCDSLTRNHISTORYNEW.nfeescode = 38) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )");


                    // Unlike the first branch, vSqlisintrn is appended here for both forms without
                    // any form check.
                    vAllTran2A.AppendFormat("{0}", vSqlisintrn);  //ISIN STATMENT             

                    if (!string.IsNullOrWhiteSpace(vAllCond))
                    {
                        vAllTran2A.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                    }


                    #endregion Main
                    #region Main Transaction Query2B if the Client is charged with UnFreeze amount

                    // Same shape for fee code 27. cdrcr is forced to 'C', so these rows always
                    // land in nCrqty, and the description reads 'text Transfered DRN : n'.
                    vAllTran2B.AppendFormat("  union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                    vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
                    vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,'C' as cdrcr, ");
                    vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
                    vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname, ");
                    vAllTran2B.AppendFormat("  trim(TBLCDSLTRNHISTORYNEW.ccdsldescription) || ' Transfered DRN : ' || to_char(TBLCDSLTRNHISTORYNEW.ndrnnumber) as CCDSLDESCRIPTION, ");
                    vAllTran2B.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
                    vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
                    vAllTran2B.AppendFormat(" 'Demat' as ctransactiontype  ");
                    vAllTran2B.AppendFormat(" From  TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS  ", vDigitalBouncemailFile);
                    vAllTran2B.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
                    vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
                    vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                    vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                    vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                    vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                    // Same type test as the fee 38 branch, applied to fee code 27.
                    vAllTran2B.AppendFormat(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) > 0 and (TBLCDSLTRNHISTORYNEW.nfeescode = 27) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )");


                    vAllTran2B.AppendFormat("{0}", vSqlisintrn);  //ISIN STATMENT             

                    if (!string.IsNullOrWhiteSpace(vAllCond))
                    {
                        vAllTran2B.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                    }


                    #endregion Main
                    // When set, adds one row for each client that has no holding-date record in
                    // the range, so clients without activity in the period still produce a row.
                    if (vIsNoHoldTran == true)
                    {
                        #region Main Transaction Query2B


                        vAllTran2B.AppendFormat("  union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                        // The row is dated at the start date, and cdtransactiondate holds the
                        // start text as given. With quantity 0 and no ISIN it adds 0 to both
                        // nCrqty and nDrqty.
                        vAllTran2B.AppendFormat(" 0 as nbillnumber,to_date('{0}','dd/mm/yyyy') as dtransactiondate,'{0}' as cdtransactiondate ,' ' AS CCOUNTERSETTLEMENTID, ", vStartBillDate);
                        vAllTran2B.AppendFormat(" 'Y' as ctransactionbilled,'C' as cdrcr, ");
                        vAllTran2B.AppendFormat(" 0 as nquantity,' ' as cisincode,0 as nrateapplied, ");
                        vAllTran2B.AppendFormat(" 0 as nmanualrate,0 as NCDSLRATEAPPLICABLE ,' ' as cisinshortname, ");
                        // Concatenating a to_date result with text converts it back to a string in
                        // the session's NLS date format. The wording therefore follows that
                        // format, not necessarily dd/mm/yyyy.
                        vAllTran2B.AppendFormat(" 'No Transaction for '||to_date('{0}','dd/mm/yyyy') ||' To '|| to_date('{1}','dd/mm/yyyy')  as CCDSLDESCRIPTION, ", vStartBillDate, vEndBillDate);
                        vAllTran2B.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
                        // nflag 3 marks the no-transaction row, so on the start date it sorts
                        // after that day's opening balances and transactions. Its category
                        // 'NoTran' gives cfreeorder '2NoTran'.
                        vAllTran2B.AppendFormat(" 0 as nfeescode,' ' as cFeesDescription,3 as nflag ,'0' as ctransactiontypedata,0 as ndrnnumber,2 as mainflag, ");
                        vAllTran2B.AppendFormat(" 'NoTran' as ctransactiontype  ");
                        // This branch reads only client tables and the optional extra FROM item.
                        // It joins no ISIN, fee or transaction table.
                        vAllTran2B.AppendFormat(" From TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS ", vDigitalBouncemailFile);
                        // NOT EXISTS selects clients with no TBLCDSLBODATESNEW row for this firm
                        // whose dholdingdate falls inside the inclusive range. A single such row
                        // anywhere in the range removes the client from this branch.
                        vAllTran2B.AppendFormat(" WHERE not exists (select 'x' from TBLCDSLBODATESNEW where TBLCDSLBODATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLBODATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                        vAllTran2B.AppendFormat(" and TBLCDSLBODATESNEW.nfirmnumber={0} and  TBLCDSLBODATESNEW.dholdingdate>=to_date('{1}', 'dd/mm/yyyy') and TBLCDSLBODATESNEW.dholdingdate<=to_date('{2}', 'dd/mm/yyyy')   )   ", vfirmnumber, vStartBillDate, vEndBillDate);
                        vAllTran2B.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                        vAllTran2B.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                        // vSqlisintrnfornohold is appended here instead of vSqlisintrn, so it may
                        // refer only to the client tables of this branch.
                        vAllTran2B.AppendFormat("{0}", vSqlisintrnfornohold);  //ISIN STATMENT
                        if (!string.IsNullOrWhiteSpace(vAllCond))
                        {
                            vAllTran2B.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                        }
                        #endregion

                    }//end if  ((vIsNoHoldTran == true)

                // Opening balances are added for TranNew only. TRANSTZoom statements start from
                // the transaction rows alone, and vAllTran4 then holds only the closing part.
                if (vFormName != "TRANSTZoom")
                {
                    #region  Opening balance
                    //opening balance
                    vAllTran4.AppendFormat(" union all Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                    // Opening rows are dated at the start date with nflag 1 and cdrcr 'C'. The
                    // holding quantity therefore counts as a credit in nCrqty and sorts before
                    // transactions of the same day.
                    vAllTran4.AppendFormat(" 0 as nbillnumber,to_date('{0}', 'dd/mm/yyyy')  as dtransactiondate ,'{0}' as cdtransactiondate,' ' AS CCOUNTERSETTLEMENTID, ", vStartBillDate);
                    vAllTran4.AppendFormat(" 'N' as ctransactionbilled,'C' as cdrcr, ");
                    vAllTran4.AppendFormat(" TBLCDSLBOHOLDINGNEW.nholdingqty as nquantity,TBLCDSLBOHOLDINGNEW.cisincode as cisincode, ");
                    vAllTran4.AppendFormat(" 0 as nrateapplied,0 as nmanualrate,0 as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,'Opening Balance' as CCDSLDESCRIPTION, ");
                    vAllTran4.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
                    vAllTran4.AppendFormat(" 0 as nfeescode,'Opening Balance' as cFeesDescription,1 as nflag,'0' as ctransactiontypedata ,0  as ndrnnumber,2 as mainflag, ");
                    // Holding types map onto the same category labels as the transaction CASE,
                    // with anything unlisted becoming 'Free', so each opening balance sorts with
                    // the transactions of its category.
                    vAllTran4.AppendFormat(" decode(TBLCDSLBOHOLDINGNEW.nholdingtype,10,'Demat',11,'Demat',6,'Remat',8,'Remat',3,'Pledge',2,'Lock-In','Free') as ctransactiontype  ");
                    vAllTran4.AppendFormat(" From  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS  ", vDigitalBouncemailFile);
                    vAllTran4.AppendFormat(" where TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLBOHOLDINGNEW.nfirmnumber= {0}   ", vfirmnumber);
                    vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid   ");
                    vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                    vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                    // Zero and negative holdings are left out, so an ISIN with nothing held at the
                    // snapshot has no opening line.
                    vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingqty >0   ");

                    // The snapshot date is the latest dholdingdate in TBLCDSLCLHOLDINGDATESNEW for
                    // this firm strictly before the start date; a snapshot on the start date
                    // itself is not used. If no earlier snapshot exists, nvl falls back to the
                    // start date, and only holdings stored under exactly that date qualify.
                    vAllTran4.AppendFormat(" AND TBLCDSLBOHOLDINGNEW.dholdingdate= (select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy'))  from TBLCDSLCLHOLDINGDATESNEW ", vStartBillDate);
                    vAllTran4.AppendFormat(" where dholdingdate<to_date('{0}', 'dd/mm/yyyy') and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=  {1}  ) ", vStartBillDate, vfirmnumber);
                    if (!string.IsNullOrWhiteSpace(vAllCond))
                    {
                        vAllTran4.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                    }
                    // When vAllHold is false, an ISIN gets an opening line only if the same client
                    // has an included transaction in it within the range, using the same type
                    // filter as the TranNew branch. When it is true, every positive holding is
                    // listed.
                    if (vAllHold == false)
                    {
                        vAllTran4.AppendFormat("  and TBLCDSLBOHOLDINGNEW.CISINCODE IN   (select TBLCDSLTRNHISTORYNEW.cisincode from TBLCDSLTRNHISTORYNEW  where TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.CCLIENTBOID  ", vfirmnumber);
                        vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber ");
                        vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLBOHOLDINGNEW.cisincode ");
                        vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        vAllTran4.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1' ) ");
                        vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=  to_date('{0}', 'dd/mm/yyyy') ", vStartBillDate);
                        vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') )   ", vEndBillDate);
                    }
                    // vSqlisinbo is the ISIN condition for this holdings branch and must refer to
                    // TBLCDSLBOHOLDINGNEW or the other tables in its FROM list.
                    vAllTran4.AppendFormat("{0}", vSqlisinbo);  //ISIN STATMENT
                    #endregion
                }

                #region a sub query

                // Closes the derived table 'a' opened at the end of vAllTran1 and joins the client
                // master, branch, family, holder, status and category tables for the outer select.
                vAllTran4.AppendFormat(" ) a  ");
                vAllTran4.AppendFormat(",TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS,  ");
                vAllTran4.AppendFormat(" tblcdslbrmast,TBLCDSLFAMILY,  ");
                // Sub-status rows are reduced to one per ccustomersubstatuscode by taking
                // max(ccustomerstatus), so a code with several status texts cannot multiply report
                // rows.
                vAllTran4.AppendFormat(" TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY ");
                // Branch and family are inner joins, so a client whose branch or family code has
                // no matching master row is left out.
                vAllTran4.AppendFormat(" where TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                vAllTran4.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                vAllTran4.AppendFormat("and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                vAllTran4.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
                vAllTran4.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                vAllTran4.AppendFormat("and a.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran4.AppendFormat("and a.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid ");
                vAllTran4.AppendFormat("and a.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                vAllTran4.AppendFormat("and a.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                // The holder table is outer-joined with (+) on both keys, so clients without a
                // holder row stay in the report.
                vAllTran4.AppendFormat("and a.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                vAllTran4.AppendFormat("and a.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");


                // Sub-status and category are outer joins too, while the DP status table below is
                // an inner join.
                vAllTran4.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                vAllTran4.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                vAllTran4.AppendFormat("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                vAllTran4.AppendFormat("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                vAllTran4.AppendFormat("and a.cclientboid=TBLCDSLCLMAST.cclientboid ");
                vAllTran4.AppendFormat("and a.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");


                // Repeats the client condition at the outer level, where TBLCDSLCLMAST and
                // TBLCDSLCLDETAILS now refer to the tables joined after ') a'.
                if (!string.IsNullOrWhiteSpace(vAllCond))
                {
                    vAllTran4.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                }

                // Grouping on every column of 'a' and on each source column used by the outer
                // select expressions collapses identical rows into one. Oracle rejects the
                // statement if a column used in the outer select list is missing here, so new
                // outer columns must be added to this list as well.
                vAllTran4.AppendFormat(" group by  a.cclientboid,a.nfirmnumber, ");
                vAllTran4.AppendFormat(" a.dtransactiondate,a.CCOUNTERSETTLEMENTID, ");
                vAllTran4.AppendFormat(" a.cdrcr,a.nquantity, ");
                vAllTran4.AppendFormat(" a.cisincode,a.cisinshortname,a.CCDSLDESCRIPTION,   ");
                vAllTran4.AppendFormat(" a.NCDSLTRANSACTIONNO, ");

                vAllTran4.AppendFormat(" a.nflag ,a.ctransactiontypedata,a.ndrnnumber,a.mainflag,a.ctransactiontype ");
                vAllTran4.AppendFormat(" , TBLCDSLCLMAST.cclientname, TBLCDSLCLDETAILS.cclientpincode, TBLCDSLCLMAST.cldclientcode, ");
                vAllTran4.AppendFormat(" tblcdslbrmast.cbranchname, TBLCDSLFAMILY.cfamilyname,TBLCDSLCLDETAILS.CITPANNUMBER, TBLCDSLCLMAST.cfamilycode, TBLCDSLCLMAST.cbranchcode,  ");
                vAllTran4.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cemailaddresscc, TBLCDSLCLDETAILS.cemailaddress, TBLCDSLCLBACKOFFDETAILS.cemailaddressbcc, ");
                vAllTran4.AppendFormat(" cldclientcode, TBLCDSLCUSTSTHOLDER.cshsuffix, TBLCDSLCUSTSTHOLDER.cshtitle, TBLCDSLCUSTSTHOLDER.cshfirstname, ");
                vAllTran4.AppendFormat(" TBLCDSLCUSTSTHOLDER.cshmiddlename, TBLCDSLCUSTSTHOLDER.cshlastname, TBLCDSLCUSTSTHOLDER.cthsuffix, TBLCDSLCUSTSTHOLDER.cthtitle, ");
                vAllTran4.AppendFormat(" TBLCDSLCUSTSTHOLDER.cthfirstname, TBLCDSLCUSTSTHOLDER.cthmiddlename, TBLCDSLCUSTSTHOLDER.cthlastname, ");
                vAllTran4.AppendFormat(" TBLCDSLCUSTSUBSTATUS.ccustomerstatus, TBLCDSLDPSTATUS.cdpstatusdescription, ");
                vAllTran4.AppendFormat(" ccustomercategory, cclientaddress1, cclientaddress2, cclientaddress3, TBLCDSLCLDETAILS.cclientcity, ");
                vAllTran4.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode, TBLCDSLCLDETAILS.cclientstate, TBLCDSLCLDETAILS.cclientcountry, TBLCDSLCLDETAILS.cclientcity, ");
                vAllTran4.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode, TBLCDSLCLDETAILS.cclienttelephoneno, TBLCDSLCLDETAILS.cclientfaxno, ");
                vAllTran4.AppendFormat(" TBLCDSLCLDETAILS.cpclientaddress1, TBLCDSLCLDETAILS.cpclientaddress1, TBLCDSLCLDETAILS.cpclientaddress2, ");
                vAllTran4.AppendFormat(" TBLCDSLCLDETAILS.cpclientaddress3, TBLCDSLCLDETAILS.cpclientcity, TBLCDSLCLDETAILS.cpclientpincode, TBLCDSLCLDETAILS.cpclientstate, ");
                vAllTran4.AppendFormat(" TBLCDSLCLDETAILS.cpclientstate, TBLCDSLCLDETAILS.cpclientcountry, TBLCDSLCLDETAILS.cpclientstate, TBLCDSLCLDETAILS.cpclientcountry, ");
                vAllTran4.AppendFormat(" TBLCDSLCLDETAILS.cpclientcity, TBLCDSLCLDETAILS.cpclientpincode,   ");
                vAllTran4.AppendFormat("   TBLCDSLCLDETAILS.cpclientfaxno");





                // Orders by output aliases: firm, client, mainflag, ISIN name then code,
                // cfreeorder so 'Free' comes first, category, date, then nflag and cdrcr. Each
                // client's ISINs therefore run in name order, with their rows in date order.
                vAllTran4.AppendFormat(" order by nfirmnumber,cclientboid,mainflag,cisinshortname,cisincode,cfreeorder,ctransactiontype,dtransactiondate ,nflag,cdrcr ");



                #endregion a sub query
                }

            // BILL statement: a WITH clause named tranall, a select over the derived table 'a'
            // whose branches read tranall under the alias TBLCDSLTRNHISTORYNEW, charge rows in
            // vAllTran3 and opening balances in vAllTran4. vAllTran2A and vAllTran2B are not
            // touched. There is no client master join or GROUP BY at the outer level.
            if (vFormName == "BILL")
            {
               
                #region tran all
                vAllTran1.AppendFormat(" /* tran all */ ");
                // tranall unions two sets: transactions tied to a bill in TBLCDSLBILLSUMMARY, and
                // transactions not yet billed. Both halves turn a NULL nquantity into 0.
                vAllTran1.AppendFormat(" with tranall as ( select  TBLCDSLTRNHISTORYNEW.cclientboid,TBLCDSLTRNHISTORYNEW.nfirmnumber, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.dtransactiondate,TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.cdrcr,nvl(TBLCDSLTRNHISTORYNEW.nquantity,0) as nquantity, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.cisincode,  ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO,TBLCDSLTRNHISTORYNEW.nfeescode, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,  ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ndrnnumber,TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionstatuscode,TBLCDSLTRNHISTORYNEW.ctransactioncode, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ncdslrateapplicable,TBLCDSLTRNHISTORYNEW.nmanualrate, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.NRATEAPPLIED, TBLCDSLTRNHISTORYNEW.ctransactionbilled, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber ");
                // Billed half: each transaction is matched to its bill summary by client, firm and
                // bill number.
                vAllTran1.AppendFormat("  from TBLCDSLTRNHISTORYNEW,TBLCDSLBILLSUMMARY where TBLCDSLTRNHISTORYNEW.nfirmnumber={0} ", vfirmnumber);
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLBILLSUMMARY.cclientboid ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLBILLSUMMARY.nfirmnumber  ");
                // cbillnumber is text and is converted with to_number for the match. A summary row
                // whose cbillnumber is not numeric makes Oracle raise a conversion error when the
                // row is evaluated.
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nbillnumber = to_number(TBLCDSLBILLSUMMARY.cbillnumber)  ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y'  ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0}', 'dd/mm/yyyy')  ", vStartBillDate);
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                // The amount filter applies only to the billed half of tranall. With nFilteramt
                // 1500.5 it appends '>1500.5', keeping bills strictly above that amount.
                // InvariantCulture keeps the decimal point as '.', where a comma-decimal culture
                // would write '1500,5'. Unbilled rows below are never filtered by amount.
                if (vIsFilteramt && vFormName == "BILL")
                { vAllTran1.AppendFormat(CultureInfo.InvariantCulture, " and TBLCDSLBILLSUMMARY.nbillamount >{0}", nFilteramt); }
                vAllTran1.AppendFormat(" union all select  TBLCDSLTRNHISTORYNEW.cclientboid,TBLCDSLTRNHISTORYNEW.nfirmnumber, ");

                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.dtransactiondate,TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.cdrcr,nvl(TBLCDSLTRNHISTORYNEW.nquantity,0) as nquantity, ");
                vAllTran1.AppendFormat("  TBLCDSLTRNHISTORYNEW.cisincode,  ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO,TBLCDSLTRNHISTORYNEW.nfeescode,  ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ndrnnumber,TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionstatuscode,TBLCDSLTRNHISTORYNEW.ctransactioncode, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ncdslrateapplicable,TBLCDSLTRNHISTORYNEW.nmanualrate, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.NRATEAPPLIED, TBLCDSLTRNHISTORYNEW.ctransactionbilled, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber ");
                vAllTran1.AppendFormat(" from TBLCDSLTRNHISTORYNEW  where TBLCDSLTRNHISTORYNEW.nfirmnumber={0} ", vfirmnumber);
                // Unbilled transactions carry bill number 0 and need no bill summary row.
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nbillnumber=0 ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y'  ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0}', 'dd/mm/yyyy')  ", vStartBillDate);
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                // Closes the WITH clause; the main select follows directly in the same builder.
                vAllTran1.AppendFormat(" )  ");


                #endregion
                #region Main
                // The outer BILL select reads only from 'a' and adds cfreeorder, computed the same
                // way as for the other forms.
                vAllTran1.AppendFormat(" Select a.cclientboid,a.nfirmnumber, ");
                vAllTran1.AppendFormat(" a.nbillnumber as nbillnumber,a.dtransactiondate,a.cdtransactiondate ,a.CCOUNTERSETTLEMENTID, ");
                vAllTran1.AppendFormat(" a.ctransactionbilled,a.cdrcr, ");
                vAllTran1.AppendFormat(" a.nquantity,a.cisincode,a.nrateapplied, ");
                vAllTran1.AppendFormat(" a.nmanualrate,a.NCDSLRATEAPPLICABLE ,a.cisinshortname,a.CCDSLDESCRIPTION, ");
                vAllTran1.AppendFormat(" a.NCDSLTRANSACTIONNO, ");
                vAllTran1.AppendFormat(" a.nfeescode,a.cFeesDescription,a.nflag ,a.ctransactiontypedata,a.ndrnnumber,a.mainflag, ");
                // Opens the derived table 'a', which is closed by ') a order by' at the end of
                // vAllTran4.
                vAllTran1.AppendFormat(" a.ctransactiontype,decode(a.ctransactiontype,'Free',1,2)||trim(a.ctransactiontype) as cfreeorder from ( ");


                #region  a ->tran1 Others & other fees QueryRegion 1                     
                // Region 1 takes tranall rows whose ISIN is the literal 'XXXXXXXXXXXX' and whose
                // fee code is outside the listed set. The ISIN join is an inner join, so these
                // rows appear only when TBLCDSLISIN holds a row with that code.
                vAllTran1.AppendFormat(" Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
                // Same transaction-number rule as the other forms: numbers of 1 or less show as '
                // '.
                vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
                vAllTran1.AppendFormat("                    case                                           ");
                vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('6','DMT') then                ");
                vAllTran1.AppendFormat("       'Demat'                                                       ");
                vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('7','RMT') then                ");
                vAllTran1.AppendFormat("       'Remat'                                                       ");
                vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
                vAllTran1.AppendFormat("       'Pledge'                                                      ");
                vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('12','FFD') then               ");
                vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype ) in ('21','CAD', 'CAC') then               ");
                vAllTran1.AppendFormat("       (case                                                         ");
                vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
                vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
                vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                vAllTran1.AppendFormat("      else                                                           ");
                vAllTran1.AppendFormat("       'Free'                                                        ");
                vAllTran1.AppendFormat("  end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('22','ACD','CAC' ) then (case         ");
                vAllTran1.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
                vAllTran1.AppendFormat("      'Lock-In'                                                      ");
                vAllTran1.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
                vAllTran1.AppendFormat("      'Lock-In'                                                      ");
                vAllTran1.AppendFormat("     else                                                            ");
                vAllTran1.AppendFormat("      'Free'                                                         ");
                vAllTran1.AppendFormat(" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype  ");
                // Giving tranall the alias TBLCDSLTRNHISTORYNEW lets the column references written
                // for the base table be reused unchanged. Inside this branch the name means the
                // WITH result, not the table.
                vAllTran1.AppendFormat(" From  tranall TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS  ", vDigitalBouncemailFile);
                vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                // The listed fee codes are excluded here and picked up by the first vAllTran3
                // branch instead.
                vAllTran1.AppendFormat(" and (TBLCDSLTRNHISTORYNEW.nfeescode not in(1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75 ))    ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode = 'XXXXXXXXXXXX' ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");

                if (!string.IsNullOrWhiteSpace(vAllCond))
                {
                    vAllTran1.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                }

                #endregion

                vAllTran1.AppendFormat(" union all ");
                #region a-> tran3 QRY Region3 DEMAT REMAT

                // Region 3 is the same select for every ISIN other than the literal. Because of
                // the = and != tests, a tranall row with an unlisted fee code lands in at most one
                // of regions 1 and 3.
                vAllTran1.AppendFormat(" Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
                vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
                vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
                vAllTran1.AppendFormat("                    case                                           ");
                // Here each code is trimmed before comparison, so a code stored with surrounding
                // blanks still maps to its category.
                vAllTran1.AppendFormat("      when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('6','DMT') then                ");
                vAllTran1.AppendFormat("       'Demat'                                                       ");
                vAllTran1.AppendFormat("      when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('7','RMT') then                ");
                vAllTran1.AppendFormat("       'Remat'                                                       ");
                vAllTran1.AppendFormat("      when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
                vAllTran1.AppendFormat("       'Pledge'                                                      ");
                vAllTran1.AppendFormat("      when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('12','FFD') then               ");
                vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                vAllTran1.AppendFormat("      when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype ) in ('21','CAD', 'CAC') then               ");
                vAllTran1.AppendFormat("       (case                                                         ");
                vAllTran1.AppendFormat("      when trim(TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
                vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                vAllTran1.AppendFormat("      when trim(TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
                vAllTran1.AppendFormat("       'Lock-In'                                                     ");
                vAllTran1.AppendFormat("      else                                                           ");
                vAllTran1.AppendFormat("       'Free'                                                        ");
                vAllTran1.AppendFormat("  end) when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('22','ACD','CAC' ) then (case         ");
                vAllTran1.AppendFormat("     when trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
                vAllTran1.AppendFormat("      'Lock-In'                                                      ");
                vAllTran1.AppendFormat("     when trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
                vAllTran1.AppendFormat("      'Lock-In'                                                      ");
                vAllTran1.AppendFormat("     else                                                            ");
                vAllTran1.AppendFormat("      'Free'                                                         ");
                vAllTran1.AppendFormat(" end) when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype  ");
                vAllTran1.AppendFormat(" From ");
                vAllTran1.AppendFormat(" tranall TBLCDSLTRNHISTORYNEW, ");
                vAllTran1.AppendFormat(" TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS ", vDigitalBouncemailFile);
                vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                vAllTran1.AppendFormat(" and (TBLCDSLTRNHISTORYNEW.nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75))    ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode != 'XXXXXXXXXXXX' ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");

                if (!string.IsNullOrWhiteSpace(vAllCond))
                {
                    vAllTran1.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                }

                #endregion
                #endregion


                #region Query t3
                // First charge branch: rows with one of the listed fee codes and a positive rate,
                // labelled 'Free' with mainflag 1. In the final order they come before the
                // client's mainflag 2 transaction and opening rows.
                vAllTran3.AppendFormat(" union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied,TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
                // Charge rows never show a transaction number.
                vAllTran3.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,1 as mainflag, ");
                vAllTran3.AppendFormat(" 'Free' as ctransactiontype  ");
                // TBLCDSLBILLSUMMARY is inner-joined, so only tranall rows that belong to an
                // existing bill qualify. Unbilled rows with bill number 0 drop out unless a
                // summary row with cbillnumber 0 exists.
                vAllTran3.AppendFormat(" FROM tranall TBLCDSLTRNHISTORYNEW, TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLBILLSUMMARY,TBLCDSLCLDETAILS ", vDigitalBouncemailFile);
                vAllTran3.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)   ");
                vAllTran3.AppendFormat(" and TBLCDSLBILLSUMMARY.cclientboid=TBLCDSLTRNHISTORYNEW.cclientboid and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLTRNHISTORYNEW.nfirmnumber and to_number(TBLCDSLBILLSUMMARY.cbillnumber)=TBLCDSLTRNHISTORYNEW.nbillnumber   ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber= {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=   to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfeescode in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) ");

                // NULL rates count as 0. A row with NRATEAPPLIED NULL and nmanualrate 0 sums to 0
                // and is excluded; 0 and 2.5 sum to 2.5 and the row is kept.
                vAllTran3.AppendFormat(" and (nvl(TBLCDSLTRNHISTORYNEW.NRATEAPPLIED,0)+nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0))>0 ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                vAllTran3.AppendFormat(" and (ccdsldescription != 'CDSL AMC FOR CORPORATE CLIENT' or ccdsldescription = 'CDSL AMC FOR CORPORATE CLIENT') ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                // The correlated EXISTS needs at least one row in TBLCDSLTRNHISTORYNEW for the
                // same client and firm in the range with a fee code outside the list. A client
                // whose only rows carry listed fee codes therefore gets no charge lines. Inside
                // the subquery the name refers to the table itself, not to tranall, so
                // cincludetransaction is not checked there.
                vAllTran3.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where ");
                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} ", vfirmnumber);
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0}', 'dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1}', 'dd/mm/yyyy') ", vStartBillDate, vEndBillDate);
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) ");

                // vCondQuery goes inside the EXISTS subquery, before its closing parenthesis. It
                // therefore restricts the other-fee transaction being looked for, and may use only
                // the subquery table or outer-level tables.
                if (!string.IsNullOrWhiteSpace(vCondQuery))
                {
                    vAllTran3.AppendFormat("{0}", vCondQuery);   //CLIENT CODE COND.
                }
                // Closes the EXISTS; vAllCond then applies to the outer branch.
                vAllTran3.AppendFormat(" ) ");
              

                if (!string.IsNullOrWhiteSpace(vAllCond))
                {
                    vAllTran3.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                }


                // Second charge branch: fee codes 32, 41, 58 and 61 with a positive rate and an
                // ISIN other than the literal, mainflag 1, each labelled by its fee code.
                vAllTran3.AppendFormat(" union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");

                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied,TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
                vAllTran3.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");

                vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,1 as mainflag, ");
                // The decode has no default, but the fee filter below admits only these four
                // codes, so the label is never NULL.
                vAllTran3.AppendFormat(" decode(TBLCDSLTRNHISTORYNEW.nfeescode, 32, 'Demat', 41, 'Remat', 58, 'Destat', 61, 'Restat') as ctransactiontype  ");

                vAllTran3.AppendFormat(" FROM tranall TBLCDSLTRNHISTORYNEW, TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLBILLSUMMARY,TBLCDSLCLDETAILS ", vDigitalBouncemailFile);
                vAllTran3.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)   ");
                vAllTran3.AppendFormat(" and TBLCDSLBILLSUMMARY.cclientboid=TBLCDSLTRNHISTORYNEW.cclientboid and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLTRNHISTORYNEW.nfirmnumber and to_number(TBLCDSLBILLSUMMARY.cbillnumber)=TBLCDSLTRNHISTORYNEW.nbillnumber   ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber= {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=   to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
                vAllTran3.AppendFormat(" and (TBLCDSLTRNHISTORYNEW.nfeescode in (32, 41, 58, 61)) ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode != 'XXXXXXXXXXXX' ");
                vAllTran3.AppendFormat(" and (nvl(TBLCDSLTRNHISTORYNEW.NRATEAPPLIED,0)+nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0))>0 ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");

                // Here vCondQuery is appended to the branch's own WHERE rather than inside a
                // subquery, so the same condition text must also compile against this FROM list.
                if (!string.IsNullOrWhiteSpace(vCondQuery))
                {
                    vAllTran3.AppendFormat("{0}", vCondQuery);   //CLIENT CODE COND.
                }

                if (!string.IsNullOrWhiteSpace(vAllCond))
                {
                    vAllTran3.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                }


                #endregion

                #region  Opening balance
                //opening balance
                vAllTran4.AppendFormat(" union all Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                // BILL opening balances follow the same snapshot and quantity rules as the TranNew
                // block, dated at the start date with nflag 1 and mainflag 2.
                vAllTran4.AppendFormat(" 0 as nbillnumber,to_date('{0}', 'dd/mm/yyyy')  as dtransactiondate ,'{0}' as cdtransactiondate,' ' AS CCOUNTERSETTLEMENTID, ", vStartBillDate);
                vAllTran4.AppendFormat(" 'N' as ctransactionbilled,'C' as cdrcr, ");
                vAllTran4.AppendFormat(" TBLCDSLBOHOLDINGNEW.nholdingqty as nquantity,TBLCDSLBOHOLDINGNEW.cisincode as cisincode, ");
                vAllTran4.AppendFormat(" 0 as nrateapplied,0 as nmanualrate,0 as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,'Opening Balance' as CCDSLDESCRIPTION, ");
                vAllTran4.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
                vAllTran4.AppendFormat(" 0 as nfeescode,'Opening Balance' as cFeesDescription,1 as nflag,'0' as ctransactiontypedata ,0  as ndrnnumber,2 as mainflag, ");
                vAllTran4.AppendFormat(" decode(TBLCDSLBOHOLDINGNEW.nholdingtype,10,'Demat',11,'Demat',6,'Remat',8,'Remat',3,'Pledge',2,'Lock-In','Free') as ctransactiontype  ");
                vAllTran4.AppendFormat(" From  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLCLDETAILS  ", vDigitalBouncemailFile);
                vAllTran4.AppendFormat(" where TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLBOHOLDINGNEW.nfirmnumber= {0}   ", vfirmnumber);                
                vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid   ");
                vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingqty >0   ");

                // Uses the latest snapshot strictly before the start date, falling back to the
                // start date itself when none exists.
                vAllTran4.AppendFormat(" AND TBLCDSLBOHOLDINGNEW.dholdingdate= (select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy'))  from TBLCDSLCLHOLDINGDATESNEW ", vStartBillDate);
                vAllTran4.AppendFormat(" where dholdingdate<to_date('{0}', 'dd/mm/yyyy') and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=  {1}  ) ", vStartBillDate, vfirmnumber);
                if (!string.IsNullOrWhiteSpace(vAllCond))
                {
                    vAllTran4.AppendFormat("{0}", vAllCond);   //CLIENT CODE COND.
                }
                // With vAllHold false, only ISINs with an included transaction by the same client
                // in the range get an opening line. Unlike the TranNew version, there is no
                // transaction type filter.
                if (vAllHold == false)
                {
                    vAllTran4.AppendFormat("  and TBLCDSLBOHOLDINGNEW.CISINCODE IN   (select TBLCDSLTRNHISTORYNEW.cisincode from TBLCDSLTRNHISTORYNEW  where TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.CCLIENTBOID  ", vfirmnumber);
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber ");
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLBOHOLDINGNEW.cisincode ");
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=  to_date('{0}', 'dd/mm/yyyy') ", vStartBillDate);
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') )   ", vEndBillDate);
                }
             
                // vSqlisinbo restricts this holdings branch, as in the TranNew block.
                vAllTran4.AppendFormat("{0}", vSqlisinbo);  //ISIN STATMENT
                // Closes 'a' and sorts by client, mainflag (charge rows first), ISIN name and
                // code, free-first cfreeorder, category, date, nflag and cdrcr.
                vAllTran4.AppendFormat(" ) a order by cclientboid,mainflag,cisinshortname,cisincode,cfreeorder,ctransactiontype,dtransactiondate ,nflag,cdrcr ");
                #endregion
            }
            }
        }
    }
}
