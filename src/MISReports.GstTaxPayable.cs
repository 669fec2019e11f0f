/*
 * Builds three Oracle SELECT statements as plain text for one firm and date range. Each is paired
 * with a result table name, and the three go to ExecuteQueryUsingThread in a single list. The
 * first sums billed charges per client bill with tax splits and a B2B/B2CL/B2CS flag. The second
 * regroups similar bill data with client and company address fields, and switches several
 * aggregates and filters when vDpid is 33300. The third nets GST lines out of journal vouchers.
 * Dates and the firm number are written straight into the SQL, text values have single quotes
 * doubled, and nothing reaches the database until all three strings are complete.
 */
using Ionic.Zip;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Returns loDataSet, a member not declared in this method, after the three queries have
        /// been handed over together. vFirmnumber and the date range filter all three queries.
        /// vDpid shapes only the e-invoice query, and vFinancialyear supplies invoice-number digits
        /// and the branch-filter year. vUsername matters only when vIsbranchlogin is true.
        /// lcErrorMessage is a ref parameter, so text written to it reaches the caller's variable
        /// even when the method ends by rethrowing. lbReturnError adds the first query's SQL to
        /// that message on failure.
        /// </summary>
        public DataSet GstTaxpayable(long vFirmnumber, long vDpid, DateTime vFromdate, DateTime vTodate, string vFinancialyear, bool vIsZerobill, bool vIsbranchlogin, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Each builder holds one statement. Every fragment goes through AppendFormat, even
            // those with no arguments, so a literal brace added to the fixed SQL text must be
            // doubled or the call throws FormatException. Fragments are joined with no separator,
            // so each must keep its own leading or trailing space; the TO_DATE fragments end in a
            // closing parenthesis and rely on the next fragment starting with spaces.
            StringBuilder lsSqlBilldetails = new StringBuilder();
            // Holds the e-invoice statement, whose shape depends on vDpid and whose full text is
            // also copied into lcErrorMessage after a successful run.
            StringBuilder lsSqlBilldetailsEINV = new StringBuilder();
            // Holds the journal-voucher income statement, which is built the same way whatever
            // vIsZerobill, vIsbranchlogin and vDpid are.
            StringBuilder lsSql = new StringBuilder();
            // Everything up to the return sits in one try, so a bad vFinancialyear, a formatting
            // error or a failure while the queries run all reach the same catch.
            try
            {
                // Bill-detail query: one row per client bill from TBLCDSLBILLSUMMARY (alias b) and
                // client master c. Per-bill rate sums and tax percentages come from three inline
                // views over TBLCDSLOBLIGETORYBILL, outer-joined on firm, client BO id and bill
                // number.
                lsSqlBilldetails.AppendFormat(" Select b.Cclientboid, ");
                lsSqlBilldetails.AppendFormat("        Trim(c.Cclientname) As Cclientname, TBLCDSLCLDETAILS.citpannumber,c.cldclientcode,    ");
                // The firm's GST number and the two state names come from tempobligatebill, so
                // they are null for a bill with no billed lines in range.
                lsSqlBilldetails.AppendFormat("  tempobligatebill.cgstnumber as Cgstnumber,  ");
                lsSqlBilldetails.AppendFormat("       tempobligatebill.cclientservicestate as Cclbrservicestate, tempobligatebill.cclientstate as cclientstate,TBLCDSLCLDETAILS.cclientgstno, ");
                // The GST invoice number is built only when b.ninvoicenumber is above zero;
                // otherwise it is a single space. It joins the trimmed prefix, the smallest GST
                // state code in the group, characters 2-3 and 7-8 of vFinancialyear, then the
                // invoice number. With prefix P, year string ab12-cd34, state code 27 and invoice
                // 57 it reads P27123457. Substring(7, 2) throws ArgumentOutOfRangeException when
                // vFinancialyear is shorter than nine characters, and a null value throws before
                // any SQL runs.
                lsSqlBilldetails.AppendFormat("       case when b.ninvoicenumber>0 then trim(TBLCDSLPARAMETER.cinvoiceprefix)||min(tempobligatebill.cgststatecode) || '{0}'||'{1}' || b.ninvoicenumber else ' ' end  As Ngstinvoicenumber,  ", vFinancialyear.Substring(2, 2).Replace("'", "''"), vFinancialyear.Substring(7, 2).Replace("'", "''"));
                lsSqlBilldetails.AppendFormat("        tempobligatebill.nbillnumber, ");
                // Start and end dates are the earliest and latest across the grouped summary rows,
                // so a group holding several summary rows reports the full span they cover.
                lsSqlBilldetails.AppendFormat("        Min(b.dstarttransactiondate) As Dstarttransactiondate, ");
                lsSqlBilldetails.AppendFormat("        Max(b.dendtransactiondate) As Dendtransactiondate, ");
                // nvl turns a missing bill amount into zero before summing, so Nbillvalue is a
                // number even when nbillamount is null on every row. The same expression drives
                // the B2CL and B2CS thresholds below.
                lsSqlBilldetails.AppendFormat("         Round(Sum(nvl(b.nbillamount,0)), 2) As Nbillvalue, ");
                // Taxable and non-taxable sums come from outer-joined views. A bill with no
                // matching lines on one side therefore yields null here rather than zero, because
                // Oracle SUM over only nulls is null.
                lsSqlBilldetails.AppendFormat("        round(sum(temptaxableamt.ntaxableamt),2) as ntaxableamt,     ");
                lsSqlBilldetails.AppendFormat("        round(sum(tempnontaxableamt.nnontaxableamt),2) as nnontaxableamt,  ");
                // ndiffchg is summed without rounding, unlike the other money columns.
                lsSqlBilldetails.AppendFormat("        sum(b.ndiffchg) as ndiffchg,  ");
                lsSqlBilldetails.AppendFormat("        Round(Sum(b.ncgststax), 2) As Ncgstvalue, ");
                // tempobligatebill already holds one percentage per bill, so Max only lets the
                // column sit beside the grouped sums without joining the GROUP BY.
                lsSqlBilldetails.AppendFormat("        Round(Max(tempobligatebill.Ncgstpercent), 2) As Ncgstpercent, ");
                lsSqlBilldetails.AppendFormat("        Round(Sum(b.nsgststax), 2) As Nsgstvalue,                      ");
                lsSqlBilldetails.AppendFormat("        Round(Max(tempobligatebill.Nsgstpercent), 2) As Nsgstpercent,  ");
                lsSqlBilldetails.AppendFormat("        Round(Sum(b.nigststax), 2) As Nigstvalue,                      ");
                lsSqlBilldetails.AppendFormat("        Round(Max(tempobligatebill.Nigstpercent), 2) As Nigstpercent,  ");
                lsSqlBilldetails.AppendFormat("        Round(Sum(b.nugststax), 2) As Nugstvalue,                      ");
                lsSqlBilldetails.AppendFormat("        Round(Max(tempobligatebill.Nugstpercent), 2) As Nugstpercent,   ");
                // The Kerala service tax value and percent follow the same Sum and Max pattern as
                // the four GST splits.
                lsSqlBilldetails.AppendFormat("        Round(Sum(b.nservicetaxkerala), 2) As nservicetaxkeralavalue,   ");
                lsSqlBilldetails.AppendFormat("        Round(Max(tempobligatebill.nservicetaxkeralapercent), 2) As nservicetaxkeralapercent,  ");
                // Stamp duty is summed from the summary row. Inside the views the same kind of
                // column also decides whether a line counts as taxable.
                lsSqlBilldetails.AppendFormat("        Round(Sum(b.nstampduty), 2) As nstampduty ,  ");
                // Exactly one of B2B, B2CL and B2CS is '1' per row, and the other two are a single
                // space. A GST number that is null or all blanks trims to null, nvl replaces it
                // with a space, and the row counts as having none. B2B needs a GST number. Without
                // one, the rounded bill total decides: 249999.995 rounds to 250000.00 and is B2CL,
                // while 249999.99 is B2CS.
                lsSqlBilldetails.AppendFormat("       case when nvl(trim(TBLCDSLCLDETAILS.cclientgstno),' ')!=' ' then '1' else ' ' end as B2B, ");
                lsSqlBilldetails.AppendFormat("       case when nvl(trim(TBLCDSLCLDETAILS.cclientgstno),' ') =' ' and  Round(Sum(nvl(b.nbillamount, 0)), 2) >=250000 then '1' else ' ' end as B2CL, ");
                lsSqlBilldetails.AppendFormat("       case when nvl(trim(TBLCDSLCLDETAILS.cclientgstno),' ') =' ' and  Round(Sum(nvl(b.nbillamount, 0)), 2) <250000 then '1' else ' ' end as B2CS,   ");
                // Takes the largest acknowledgement number among the e-invoice rows matched to the
                // group. With no matching e-invoice row it is null.
                lsSqlBilldetails.AppendFormat("  max(TBLCDSLEINVOICE.CACKNOWLEDGEMENTNUMBER ) as CACKNOWLEDGEMENTNUMBER ");

                lsSqlBilldetails.AppendFormat("   From TBLCDSLCLMAST c,                                                   ");
                // Tables are joined with comma syntax and WHERE conditions. TBLCDSLPARAMETER is
                // matched on firm number alone, so if it held more than one row for the firm,
                // every bill row would be repeated and the sums multiplied.
                lsSqlBilldetails.AppendFormat("        TBLCDSLBILLSUMMARY b, TBLCDSLCLDETAILS,  TBLCDSLPARAMETER,TBLCDSLEINVOICE,   ");
                // tempobligatebill gives one row per firm, client BO id and bill number for billed
                // lines inside the date range. Each row carries the highest tax percentages, one
                // upper-cased service state and client state, and the firm's GST number and state
                // code for the service state.
                lsSqlBilldetails.AppendFormat("        (select max(TBLCDSLOBLIGETORYBILL.Ncgstpercent) as Ncgstpercent,    ");
                lsSqlBilldetails.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.Nsgstpercent) as Nsgstpercent,    ");
                lsSqlBilldetails.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.Nigstpercent) as Nigstpercent,    ");
                lsSqlBilldetails.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.Nugstpercent) as Nugstpercent,  ");
                lsSqlBilldetails.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.nservicetaxkeralapercent) as nservicetaxkeralapercent,  ");
                // Service state uses Max and client state uses Min. If lines of one bill disagree,
                // the row shows the alphabetically last service state and the first client state,
                // upper-cased.
                lsSqlBilldetails.AppendFormat("                upper(max(TBLCDSLOBLIGETORYBILL.cclientservicestate)) as cclientservicestate,upper(min(TBLCDSLOBLIGETORYBILL.cclientstate)) as  cclientstate, ");
                lsSqlBilldetails.AppendFormat("                TBLCDSLOBLIGETORYBILL.nfirmnumber,                         ");
                lsSqlBilldetails.AppendFormat("                TBLCDSLOBLIGETORYBILL.cclientboid,                         ");
                // When the firm has several GST numbers or state codes for one service state, Min
                // picks one so the view stays at one row per bill.
                lsSqlBilldetails.AppendFormat("                TBLCDSLOBLIGETORYBILL.nbillnumber,min(TBLCDSLDPSTATES.cgstnumber) as cgstnumber,min(TBLCDSLBACKOFFSTATES.cgststatecode) as cgststatecode    ");
                lsSqlBilldetails.AppendFormat("           from TBLCDSLOBLIGETORYBILL  ,TBLCDSLDPSTATES,TBLCDSLBACKOFFSTATES              ");
                // TO_DATE with no time part gives midnight. The lower bound therefore takes all of
                // vFromdate, while the upper bound takes values on vTodate only when their time is
                // midnight. The C# format dd/MM/yyyy is written to match the Oracle mask
                // dd/mm/yyyy.
                lsSqlBilldetails.AppendFormat("          where TBLCDSLOBLIGETORYBILL.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetails.AppendFormat("            And TBLCDSLOBLIGETORYBILL.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                // Only lines flagged ctransactionbilled = 'Y' count.
                lsSqlBilldetails.AppendFormat("            and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'Y'             ");
                // The service state is matched to a back-office state name after trimming and
                // upper-casing, then through its GST state code to the firm's row in
                // TBLCDSLDPSTATES. These are inner joins inside the view, so a line whose service
                // state has no match in both tables is left out of tempobligatebill.
                lsSqlBilldetails.AppendFormat("            and upper(trim(TBLCDSLOBLIGETORYBILL.cclientservicestate)) = upper(trim(TBLCDSLBACKOFFSTATES.cstatename))     ");
                lsSqlBilldetails.AppendFormat("             and  TBLCDSLBACKOFFSTATES.cgststatecode =TBLCDSLDPSTATES.cgststatecode    ");
                // The firm number is written into the text as a number, and both the state table
                // and the bill lines are limited to it.
                lsSqlBilldetails.AppendFormat("            and TBLCDSLDPSTATES.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetails.AppendFormat("            and TBLCDSLOBLIGETORYBILL.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetails.AppendFormat("          group by TBLCDSLOBLIGETORYBILL.nfirmnumber,                      ");
                lsSqlBilldetails.AppendFormat("                   TBLCDSLOBLIGETORYBILL.cclientboid,                      ");
                lsSqlBilldetails.AppendFormat("                   TBLCDSLOBLIGETORYBILL.nbillnumber) tempobligatebill,      ");
                // temptaxableamt sums nrateapplied per firm, client and bill over billed lines in
                // range whose combined tax and stamp duty is not zero.
                lsSqlBilldetails.AppendFormat("    (select   TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber, ");
                lsSqlBilldetails.AppendFormat("               sum( case when nvl(TBLCDSLOBLIGETORYBILL.nmanualrate,0)=0 then  TBLCDSLOBLIGETORYBILL.nrateapplied  else TBLCDSLOBLIGETORYBILL.nrateapplied end ) as ntaxableamt ");
                lsSqlBilldetails.AppendFormat("        from  TBLCDSLOBLIGETORYBILL     ");
                lsSqlBilldetails.AppendFormat("        where TBLCDSLOBLIGETORYBILL.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetails.AppendFormat("        and TBLCDSLOBLIGETORYBILL.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetails.AppendFormat("        And TBLCDSLOBLIGETORYBILL.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                lsSqlBilldetails.AppendFormat("        and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'Y'   ");
                // The total adds five tax columns without nvl and stamp duty with nvl. A null in
                // any of the five makes the total null. Such a line is neither <>0 nor =0, so it
                // lands in neither temptaxableamt nor tempnontaxableamt.
                lsSqlBilldetails.AppendFormat("        and  (TBLCDSLOBLIGETORYBILL.ncgststax+TBLCDSLOBLIGETORYBILL.nsgststax+TBLCDSLOBLIGETORYBILL.nigststax+TBLCDSLOBLIGETORYBILL.nugststax+TBLCDSLOBLIGETORYBILL.nservicetaxkerala+nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0)) <>0  ");
                lsSqlBilldetails.AppendFormat("        group by TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber) temptaxableamt, ");
                // tempnontaxableamt is the mirror view: the same rate sum, for lines whose
                // combined tax and stamp duty is exactly zero. A line with 40 CGST and 40 SGST
                // goes to the taxable side; one with every tax at zero goes here.
                lsSqlBilldetails.AppendFormat("     (select  TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber, ");
                lsSqlBilldetails.AppendFormat("        sum(case when nvl(TBLCDSLOBLIGETORYBILL.nmanualrate,0)=0 then TBLCDSLOBLIGETORYBILL.nrateapplied else TBLCDSLOBLIGETORYBILL.nrateapplied end ) as nnontaxableamt ");
                lsSqlBilldetails.AppendFormat("                from  TBLCDSLOBLIGETORYBILL   ");
                lsSqlBilldetails.AppendFormat("        where  TBLCDSLOBLIGETORYBILL.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetails.AppendFormat("        and TBLCDSLOBLIGETORYBILL.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetails.AppendFormat("        And TBLCDSLOBLIGETORYBILL.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                lsSqlBilldetails.AppendFormat("        and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'Y' ");
                lsSqlBilldetails.AppendFormat("        and  (TBLCDSLOBLIGETORYBILL.ncgststax+TBLCDSLOBLIGETORYBILL.nsgststax+TBLCDSLOBLIGETORYBILL.nigststax+TBLCDSLOBLIGETORYBILL.nugststax+TBLCDSLOBLIGETORYBILL.nservicetaxkerala+nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0)) =0 ");
                lsSqlBilldetails.AppendFormat("        group by TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber ) tempnontaxableamt ");
                // b joins c as an inner join on firm and client, so a summary row whose client is
                // absent from the master is dropped.
                lsSqlBilldetails.AppendFormat("  Where b.Nfirmnumber = c.Nfirmnumber                                  ");
                lsSqlBilldetails.AppendFormat("    And b.Cclientboid = c.Cclientboid                                  ");
                lsSqlBilldetails.AppendFormat("    And b.Nfirmnumber =  {0}", vFirmnumber);
                lsSqlBilldetails.AppendFormat("    and c.nfirmnumber= TBLCDSLPARAMETER.nfirmnumber ");
                // The (+) marks make the three views outer joins: every qualifying summary row
                // stays even if no bill lines match, and the view columns are then null.
                // cbillnumber is text and goes through to_number to meet the numeric nbillnumber.
                // A non-numeric value there can make Oracle raise an invalid-number error for the
                // whole query.
                lsSqlBilldetails.AppendFormat("    And b.Nfirmnumber = tempobligatebill.Nfirmnumber(+)                ");
                lsSqlBilldetails.AppendFormat("    And b.Cclientboid = tempobligatebill.Cclientboid(+)                ");
                lsSqlBilldetails.AppendFormat("    And to_number(b.cbillnumber) = tempobligatebill.nbillnumber(+)     ");
                lsSqlBilldetails.AppendFormat("    And b.Nfirmnumber = tempnontaxableamt.Nfirmnumber(+)           ");
                lsSqlBilldetails.AppendFormat("    And b.Cclientboid = tempnontaxableamt.Cclientboid(+)           ");
                lsSqlBilldetails.AppendFormat("    And to_number(b.cbillnumber) = tempnontaxableamt.nbillnumber(+) ");
                lsSqlBilldetails.AppendFormat("    And b.Nfirmnumber = temptaxableamt.Nfirmnumber(+)              ");
                lsSqlBilldetails.AppendFormat("    And b.Cclientboid = temptaxableamt.Cclientboid(+)              ");
                lsSqlBilldetails.AppendFormat("    And to_number(b.cbillnumber) = temptaxableamt.nbillnumber(+)   ");
                // Client details are outer-joined, so a client with no details row still appears,
                // with PAN and GST number null and the flags treating it as having no GST number.
                lsSqlBilldetails.AppendFormat("    And b.Nfirmnumber = TBLCDSLCLDETAILS.Nfirmnumber(+)                ");
                lsSqlBilldetails.AppendFormat("    And b.Cclientboid = TBLCDSLCLDETAILS.Cclientboid(+)                ");

                // The e-invoice table only feeds CACKNOWLEDGEMENTNUMBER and is outer-joined, so
                // bills with no e-invoice still appear.
                lsSqlBilldetails.AppendFormat("  and b.nfirmnumber = TBLCDSLEINVOICE.Nfirmnumber(+)      ");
                lsSqlBilldetails.AppendFormat("  and b.cclientboid = TBLCDSLEINVOICE.cclientboid(+)      ");
                // The match key is chosen per row. When characters 4 to 8 of the BO id are 11300,
                // the bill number is compared; otherwise the invoice number is. The e-invoice side
                // passes through dpcdsl.valnum before to_number. More than one matching e-invoice
                // row would repeat the bill row and raise the summed amounts.
                lsSqlBilldetails.AppendFormat(" and case when substr(b.cclientboid,4,5)='11300' then to_number(b.cbillnumber) else b.ninvoicenumber  end  = to_number(dpcdsl.valnum(TBLCDSLEINVOICE.CINVOICENUMBER(+)))      ");

                // A summary row is kept only when its whole period lies inside the range: it must
                // start on or after vFromdate and end on or before vTodate. A bill starting before
                // vFromdate is excluded even if it ends inside the range.
                lsSqlBilldetails.AppendFormat("    And b.dstarttransactiondate >= TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetails.AppendFormat("    And b.dendtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));

                // Unless zero bills are requested, only summary rows with nbillamount above zero
                // are kept. Zero, negative and null amounts all fail the test.
                if (vIsZerobill == false)
                {
                    lsSqlBilldetails.AppendFormat("    And b.nbillamount>0 ");
                }
                // For a branch login, clients are limited to branch codes linked to vUsername.
                // These are the codes listed for it in tblCdslInetuser for vFinancialyear and the
                // firm, plus sub-branches in TBLCDSLIESUBBRANCH with Callowdplogin = 'Y', merged
                // by UNION. A null vUsername becomes an empty string before quotes are doubled, so
                // Replace is never called on null. A user with no linked branches gets no rows.
                if (vIsbranchlogin == true)
                {
                    lsSqlBilldetails.AppendFormat(" and c.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear.Replace("'", "''"), vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lsSqlBilldetails.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                }
                // The GROUP BY must list every non-aggregated column in the SELECT, including the
                // raw b.ninvoicenumber and cinvoiceprefix used in the invoice-number expression.
                // Adding a plain column above without adding it here makes Oracle reject the
                // query.
                lsSqlBilldetails.AppendFormat("  Group By b.Cclientboid,                                              ");
                lsSqlBilldetails.AppendFormat("           Trim(c.Cclientname),                                        ");
                lsSqlBilldetails.AppendFormat("              tempobligatebill.cgstnumber ,             ");
                lsSqlBilldetails.AppendFormat("       tempobligatebill.cclientservicestate,tempobligatebill.cclientstate,TBLCDSLCLDETAILS.cclientgstno,c.cldclientcode,   ");
                lsSqlBilldetails.AppendFormat("           b.ninvoicenumber ,TBLCDSLPARAMETER.cinvoiceprefix , tempobligatebill.nbillnumber, TBLCDSLCLDETAILS.citpannumber  ");
                // Rows come ordered by service state, then by invoice number.
                lsSqlBilldetails.AppendFormat("   Order By   tempobligatebill.cclientservicestate,b.ninvoicenumber      ");


                // E-invoice query: an inner query a groups summary rows per client and bill with
                // address, company and tax fields. This outer level regroups them, merging bills
                // that share an invoice number when tblcdslparameter.ccombineinvoice is 'Y'.
                // Descriptive fields use Min so one value survives each group.
                lsSqlBilldetailsEINV.AppendFormat("     Select  a.Cclientboid  as Cclientboid, a.ninvoicenumber,   ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.Cclientname) as Cclientname,                                 ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.cclientaddress1) as cclientaddress1,                         ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.cclientaddress2) as cclientaddress2,                         ");
                lsSqlBilldetailsEINV.AppendFormat("     min( a.cclientaddress3) as cclientaddress3,                         ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.CCLIENTCITY) as CCLIENTCITY,                                 ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.CCLIENTSTATE) as CCLIENTSTATE,                               ");
                // Service state, bill state, GST number and the invoice fields are grouped as they
                // stand, while the other descriptive fields use Min.
                lsSqlBilldetailsEINV.AppendFormat("     a.Cclbrservicestate  as Cclbrservicestate,                         ");
                lsSqlBilldetailsEINV.AppendFormat("     a.cclientbillstate  as cclientbillstate,                           ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.CCLIENTPINCODE) as CCLIENTPINCODE,                           ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.cemailaddress) as cemailaddress,                             ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.Citpannumber) as Citpannumber,                               ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.cclienttelephoneno) as cclienttelephoneno,                   ");
                lsSqlBilldetailsEINV.AppendFormat("      a.cclientgstno as cclientgstno,                                   ");
                // With ccombineinvoice = 'Y' the invoice number takes the place of the bill
                // number. Bills 101 and 102 under invoice 57 both become 57, and their amounts add
                // into one row; otherwise each bill keeps its own row. The same expression is
                // repeated in the GROUP BY, and the two must stay identical.
                lsSqlBilldetailsEINV.AppendFormat("     case when  tblcdslparameter.ccombineinvoice='Y' then a.ninvoicenumber  else a.nbillnumber end  as nbillnumber, ");
                lsSqlBilldetailsEINV.AppendFormat("     a.cgstinvoicenumber  as cgstinvoicenumber,                        ");
                lsSqlBilldetailsEINV.AppendFormat("     a.Ngstinvoicenumber  as Ngstinvoicenumber,                       ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.csacdesc) as csacdesc,                                      ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.nserviceaccode) as nserviceaccode,                          ");
                lsSqlBilldetailsEINV.AppendFormat("     a.cstatgstnumber  as cstatgstnumber,                              ");
                lsSqlBilldetailsEINV.AppendFormat("     max( a.Dendtransactiondate)  as Dendtransactiondate,                    ");
                lsSqlBilldetailsEINV.AppendFormat("     round(sum(a.ntaxableamt), 2) as ntaxableamt,                       ");
                lsSqlBilldetailsEINV.AppendFormat("     round(sum(a.nnontaxableamt), 2) as nnontaxableamt,                       ");
                // nvl turns a missing percentage into 0, which happens when the bill found no
                // tempobligatebill row.
                lsSqlBilldetailsEINV.AppendFormat("     nvl(min(a.Ncgstpercent),0) as Ncgstpercent,                              ");
                lsSqlBilldetailsEINV.AppendFormat("     nvl(min(a.Nsgstpercent),0) as Nsgstpercent,                              ");
                lsSqlBilldetailsEINV.AppendFormat("     nvl(min(a.Nigstpercent),0) as Nigstpercent,                                ");
                lsSqlBilldetailsEINV.AppendFormat("    nvl(min( a.Nugstpercent),0) as Nugstpercent,                              ");
                lsSqlBilldetailsEINV.AppendFormat("    Round(Sum(a.Ncgstvalue), 2) As Ncgstvalue,                         ");
                lsSqlBilldetailsEINV.AppendFormat("    Round(Sum(a.Nsgstvalue), 2) As Nsgstvalue,                         ");
                lsSqlBilldetailsEINV.AppendFormat("    Round(Sum(a.Nigstvalue), 2) As Nigstvalue,                         ");
                lsSqlBilldetailsEINV.AppendFormat("    Round(Sum(a.Nugstvalue), 2) As Nugstvalue,                         ");
                lsSqlBilldetailsEINV.AppendFormat("     a.cclientbillgststate  as cclientbillgststate,                    ");
                // For ccompanydpid 33300 the receiver GST state code is chosen in order. A client
                // country other than INDIA gives the literal '97'; otherwise a client GST number
                // gives its first two characters. Every other case, including any other DP id,
                // keeps cclientgststatecode from the inner query. A null country makes the !=
                // 'INDIA' test not true, so the next branch is tried.
                lsSqlBilldetailsEINV.AppendFormat("  case when  min(upper(a.cclientcountry))!='INDIA' and    min(a.ccompanydpid)=33300 then '97' ");
                lsSqlBilldetailsEINV.AppendFormat(" when trim(a.CCLIENTGSTNO) is not null and  min(a.ccompanydpid) = 33300 then substr(trim(a.CCLIENTGSTNO),1,2) else a.cclientgststatecode end as cclientgststatecode, ");
                // RECEIVERSTATE is set only when ccompanydpid is 33300. It is the state looked up
                // from the client GST number if one was found, otherwise the client's own state.
                // For any other DP id the CASE has no ELSE, so the column is null.
                lsSqlBilldetailsEINV.AppendFormat(" (case when min(a.ccompanydpid) = 33300 and min(trim(clientgstnostate.cclientgstnostate)) is not null then min(clientgstnostate.cclientgstnostate ) ");
                lsSqlBilldetailsEINV.AppendFormat("  when min(a.ccompanydpid) = 33300 and min(trim(clientgstnostate.cclientgstnostate)) is null then min(a.CCLIENTSTATE) end) as RECEIVERSTATE, ");
                // These flags hold the inner query's words 'B2B', 'B2CL', 'B2CS' or a space, not
                // the '1' used by the bill-detail query, and they are part of the outer GROUP BY.
                lsSqlBilldetailsEINV.AppendFormat("      a.B2B  as B2B,                                                   ");
                lsSqlBilldetailsEINV.AppendFormat("     a.B2CL  as B2CL,                                                  ");
                lsSqlBilldetailsEINV.AppendFormat("     a.B2CS  as B2CS,                                                  ");
                lsSqlBilldetailsEINV.AppendFormat("      min(a.ccompanyname) as ccompanyname,                             ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanyaddress1) as ccompanyaddress1,                      ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanyaddress2) as ccompanyaddress2,                      ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanyaddress3 ) as ccompanyaddress3,                     ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanystate) as ccompanystate,                            ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanycity) as ccompanycity,                              ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanypin) as ccompanypin,                                ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanytelephone) as ccompanytelephone,                    ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanyitpannumber) as ccompanyitpannumber,                ");
                lsSqlBilldetailsEINV.AppendFormat("     min(a.ccompanydpid) as ccompanydpid ,min(a.dpostdate) as dpostdate ,min(a.dbilldate) as dbilldate  ");
                lsSqlBilldetailsEINV.AppendFormat(" from (                                                                 ");
                // Inner query a gives one row per client, bill and invoice. It repeats the
                // bill-detail joins, adds tblcdslcompany for the provider's own address, and
                // derives two invoice-number forms.
                lsSqlBilldetailsEINV.AppendFormat(" Select b.Cclientboid,b.ninvoicenumber ,b.nfirmnumber, ");
                lsSqlBilldetailsEINV.AppendFormat("        Trim(c.Cclientname) As Cclientname,TBLCDSLCLDETAILS.cclientaddress1,TBLCDSLCLDETAILS.cclientaddress2,TBLCDSLCLDETAILS.cclientaddress3,TBLCDSLCLDETAILS.CCLIENTCITY,TBLCDSLCLDETAILS.CCLIENTSTATE, ");
                lsSqlBilldetailsEINV.AppendFormat("       tempobligatebill.cclientservicestate as Cclbrservicestate, tempobligatebill.cclientstate as cclientbillstate,");
                lsSqlBilldetailsEINV.AppendFormat("       TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLDETAILS.cemailaddress,trim(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry,TBLCDSLCLDETAILS.Citpannumber, TBLCDSLCLDETAILS.cclienttelephoneno, TBLCDSLCLDETAILS.cclientgstno, ");
                lsSqlBilldetailsEINV.AppendFormat("       tempobligatebill.nbillnumber, ");
                // cgstinvoicenumber is built the same way as Ngstinvoicenumber in the bill-detail
                // query: prefix first, and a single space when the invoice number is not positive.
                lsSqlBilldetailsEINV.AppendFormat("      case when b.ninvoicenumber>0 then trim(TBLCDSLPARAMETER.cinvoiceprefix)||min(tempobligatebill.cgststatecode) || '{0}'||'{1}' || b.ninvoicenumber else ' ' end  As cgstinvoicenumber,  ", vFinancialyear.Substring(2, 2).Replace("'", "''"), vFinancialyear.Substring(7, 2).Replace("'", "''"));
                // Ngstinvoicenumber here has no prefix and no positive test. State code 27, year
                // digits 12 and 34 and invoice number 0 give 2712340.
                lsSqlBilldetailsEINV.AppendFormat("       min(tempobligatebill.cgststatecode) || '{0}'||'{1}' || b.ninvoicenumber As Ngstinvoicenumber,  ", vFinancialyear.Substring(2, 2).Replace("'", "''"), vFinancialyear.Substring(7, 2).Replace("'", "''"));
                lsSqlBilldetailsEINV.AppendFormat("       tblcdslparameter.csacdesc,tblcdslparameter.nserviceaccode, min(tempobligatebill.cgstnumber) as cstatgstnumber, ");
                lsSqlBilldetailsEINV.AppendFormat("        Max(b.dendtransactiondate) As Dendtransactiondate, ");
                // When vDpid is 33300 the taxable and non-taxable amounts use Max, otherwise Sum.
                // For 33300, tempnontaxableamt can return two rows for one bill through the union
                // below, which repeats every joined row. Max gives one value per group, where Sum
                // would add the repeated copies.
                if (vDpid == 33300)
                {
                    lsSqlBilldetailsEINV.AppendFormat("        round(Max(temptaxableamt.ntaxableamt),2) as ntaxableamt,     ");
                    lsSqlBilldetailsEINV.AppendFormat("        round(Max(tempnontaxableamt.nnontaxableamt),2) as nnontaxableamt,     ");
                }
                else
                {
                    lsSqlBilldetailsEINV.AppendFormat("        round(sum(temptaxableamt.ntaxableamt),2) as ntaxableamt,     ");
                    lsSqlBilldetailsEINV.AppendFormat("        round(sum(tempnontaxableamt.nnontaxableamt),2) as nnontaxableamt,     ");
                }

                // Percentages use Max in both cases, since tempobligatebill already holds one
                // value per bill.
                lsSqlBilldetailsEINV.AppendFormat("        Round(Max(tempobligatebill.Ncgstpercent), 2) As Ncgstpercent, ");
                lsSqlBilldetailsEINV.AppendFormat("        Round(Max(tempobligatebill.Nsgstpercent), 2) As Nsgstpercent,  ");
                lsSqlBilldetailsEINV.AppendFormat("        Round(Max(tempobligatebill.Nigstpercent), 2) As Nigstpercent,  ");
                lsSqlBilldetailsEINV.AppendFormat("        Round(Max(tempobligatebill.Nugstpercent), 2) As Nugstpercent,   ");
                // Tax values follow the same rule as the amounts above: Max for vDpid 33300, where
                // joined rows can repeat, and Sum otherwise. A CGST of 90 seen twice gives 90
                // under Max and 180 under Sum.
                if (vDpid == 33300)
                {
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Max(b.ncgststax), 2) As Ncgstvalue, ");
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Max(b.nsgststax), 2) As Nsgstvalue,                      ");
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Max(b.nigststax), 2) As Nigstvalue,                      ");
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Max(b.nugststax), 2) As Nugstvalue,                       ");
                }
                else
                {
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Sum(b.ncgststax), 2) As Ncgstvalue, ");
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Sum(b.nsgststax), 2) As Nsgstvalue,                      ");
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Sum(b.nigststax), 2) As Nigstvalue,                      ");
                    lsSqlBilldetailsEINV.AppendFormat("        Round(Sum(b.nugststax), 2) As Nugstvalue,                       ");
                }

                // cclientbillgststate is the GST state code of the service state.
                // cclientgststatecode is the code of the client's own state, from the second
                // states alias, and is null when the client state matched no name.
                lsSqlBilldetailsEINV.AppendFormat("     min(tempobligatebill.cgststatecode) as cclientbillgststate,      ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tempobligatebill.cclientgststatecode) as cclientgststatecode,      ");
                lsSqlBilldetailsEINV.AppendFormat("     case                                                                   ");
                lsSqlBilldetailsEINV.AppendFormat("       when nvl(trim(TBLCDSLCLDETAILS.cclientgstno), ' ') != ' ' then       ");
                lsSqlBilldetailsEINV.AppendFormat("        'B2B'                                                               ");
                lsSqlBilldetailsEINV.AppendFormat("       else                                                                 ");
                lsSqlBilldetailsEINV.AppendFormat("        ' '                                                                 ");
                lsSqlBilldetailsEINV.AppendFormat("     end as B2B,                                                            ");
                lsSqlBilldetailsEINV.AppendFormat("     case                                                                   ");
                lsSqlBilldetailsEINV.AppendFormat("       when nvl(trim(TBLCDSLCLDETAILS.cclientgstno), ' ') = ' ' and         ");
                // B2CL and B2CS use the same 250000 cut on the rounded sum of bill amounts as the
                // bill-detail query, applied here to each inner group.
                lsSqlBilldetailsEINV.AppendFormat("            Round(Sum(nvl(b.nbillamount, 0)), 2) >= 250000 then             ");
                lsSqlBilldetailsEINV.AppendFormat("        'B2CL'                                                              ");
                lsSqlBilldetailsEINV.AppendFormat("       else                                                                 ");
                lsSqlBilldetailsEINV.AppendFormat("        ' '                                                                 ");
                lsSqlBilldetailsEINV.AppendFormat("     end as B2CL,                                                           ");
                lsSqlBilldetailsEINV.AppendFormat("     case                                                                   ");
                lsSqlBilldetailsEINV.AppendFormat("       when nvl(trim(TBLCDSLCLDETAILS.cclientgstno), ' ') = ' ' and         ");
                lsSqlBilldetailsEINV.AppendFormat("            Round(Sum(nvl(b.nbillamount, 0)), 2) < 250000 then              ");
                lsSqlBilldetailsEINV.AppendFormat("        'B2CS'                                                              ");
                lsSqlBilldetailsEINV.AppendFormat("       else                                                                 ");
                lsSqlBilldetailsEINV.AppendFormat("        ' '                                                                 ");
                lsSqlBilldetailsEINV.AppendFormat("     end as B2CS,                                                           ");
                // Company fields use Min over tblcdslcompany, which is matched to the client on
                // firm number alone.
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.ccompanyname) as ccompanyname,                      ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.caddress1) as ccompanyaddress1,                     ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.caddress2) as ccompanyaddress2,                     ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.caddress3) as ccompanyaddress3,                     ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.cstate) as ccompanystate,                           ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.ccity) as  ccompanycity,                            ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.cpin) as ccompanypin,                               ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.ctelephone) as ccompanytelephone,                   ");
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.citpannumber) as ccompanyitpannumber,               ");
                // ccompanydpid comes from tblcdslcompany.ndpid, not from vDpid. vDpid decides how
                // the SQL text is built; ccompanydpid decides the per-row CASE results and the
                // 11300 filter further down. dpostdate and dbilldate take the latest value in the
                // group.
                lsSqlBilldetailsEINV.AppendFormat("     min(tblcdslcompany.ndpid) as ccompanydpid ,max(b.dpostdate) as dpostdate ,max(b.dbilldate) as dbilldate    ");

                lsSqlBilldetailsEINV.AppendFormat("   From TBLCDSLCLMAST c,   tblcdslcompany,                                  ");
                lsSqlBilldetailsEINV.AppendFormat("        TBLCDSLBILLSUMMARY b, TBLCDSLCLDETAILS,  TBLCDSLPARAMETER,          ");
                // This tempobligatebill matches the bill-detail view, with one more column: the
                // GST state code of the client's own state.
                lsSqlBilldetailsEINV.AppendFormat("        (select max(TBLCDSLOBLIGETORYBILL.Ncgstpercent) as Ncgstpercent,    ");
                lsSqlBilldetailsEINV.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.Nsgstpercent) as Nsgstpercent,    ");
                lsSqlBilldetailsEINV.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.Nigstpercent) as Nigstpercent,    ");
                lsSqlBilldetailsEINV.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.Nugstpercent) as Nugstpercent,  ");
                lsSqlBilldetailsEINV.AppendFormat("                max(TBLCDSLOBLIGETORYBILL.nservicetaxkeralapercent) as nservicetaxkeralapercent,  ");
                lsSqlBilldetailsEINV.AppendFormat("                upper(max(TBLCDSLOBLIGETORYBILL.cclientservicestate)) as cclientservicestate,upper(min(TBLCDSLOBLIGETORYBILL.cclientstate)) as  cclientstate, ");
                lsSqlBilldetailsEINV.AppendFormat("                TBLCDSLOBLIGETORYBILL.nfirmnumber,                         ");
                lsSqlBilldetailsEINV.AppendFormat("                TBLCDSLOBLIGETORYBILL.cclientboid,                         ");
                lsSqlBilldetailsEINV.AppendFormat("                TBLCDSLOBLIGETORYBILL.nbillnumber,min(TBLCDSLDPSTATES.cgstnumber) as cgstnumber,min(TBLCDSLBACKOFFSTATES.cgststatecode) as cgststatecode,    ");
                lsSqlBilldetailsEINV.AppendFormat("                min(TBLCDSLBACKOFFSTATESCLIENT.cgststatecode) as   cclientgststatecode      ");
                // TBLCDSLBACKOFFSTATES appears twice: inner-joined for the service state, and
                // under the alias TBLCDSLBACKOFFSTATESCLIENT for the client state.
                lsSqlBilldetailsEINV.AppendFormat("           from TBLCDSLOBLIGETORYBILL  ,TBLCDSLDPSTATES,TBLCDSLBACKOFFSTATES ,TBLCDSLBACKOFFSTATES   TBLCDSLBACKOFFSTATESCLIENT              ");
                lsSqlBilldetailsEINV.AppendFormat("          where TBLCDSLOBLIGETORYBILL.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetailsEINV.AppendFormat("            And TBLCDSLOBLIGETORYBILL.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                lsSqlBilldetailsEINV.AppendFormat("            and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'Y'             ");
                lsSqlBilldetailsEINV.AppendFormat("            and upper(trim(TBLCDSLOBLIGETORYBILL.cclientservicestate)) = upper(trim(TBLCDSLBACKOFFSTATES.cstatename))     ");
                lsSqlBilldetailsEINV.AppendFormat("             and  TBLCDSLBACKOFFSTATES.cgststatecode =TBLCDSLDPSTATES.cgststatecode    ");
                // The (+) makes the client-state lookup an outer join, so an unmatched client
                // state leaves cclientgststatecode null without dropping the line.
                lsSqlBilldetailsEINV.AppendFormat("             and upper(trim(TBLCDSLOBLIGETORYBILL.cclientstate)) = upper(trim(TBLCDSLBACKOFFSTATESCLIENT.cstatename(+))) ");
                lsSqlBilldetailsEINV.AppendFormat("            and TBLCDSLDPSTATES.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetailsEINV.AppendFormat("            and TBLCDSLOBLIGETORYBILL.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetailsEINV.AppendFormat("          group by TBLCDSLOBLIGETORYBILL.nfirmnumber,                      ");
                lsSqlBilldetailsEINV.AppendFormat("                   TBLCDSLOBLIGETORYBILL.cclientboid,                      ");
                lsSqlBilldetailsEINV.AppendFormat("                   TBLCDSLOBLIGETORYBILL.nbillnumber) tempobligatebill,      ");
                lsSqlBilldetailsEINV.AppendFormat("    (select   TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber, ");
                lsSqlBilldetailsEINV.AppendFormat("               sum( case when nvl(TBLCDSLOBLIGETORYBILL.nmanualrate,0)=0 then  TBLCDSLOBLIGETORYBILL.nrateapplied  else TBLCDSLOBLIGETORYBILL.nrateapplied end ) as ntaxableamt ");
                lsSqlBilldetailsEINV.AppendFormat("        from  TBLCDSLOBLIGETORYBILL     ");
                lsSqlBilldetailsEINV.AppendFormat("        where TBLCDSLOBLIGETORYBILL.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetailsEINV.AppendFormat("        and TBLCDSLOBLIGETORYBILL.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetailsEINV.AppendFormat("        And TBLCDSLOBLIGETORYBILL.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                lsSqlBilldetailsEINV.AppendFormat("        and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'Y'   ");
                lsSqlBilldetailsEINV.AppendFormat("        and  (TBLCDSLOBLIGETORYBILL.ncgststax+TBLCDSLOBLIGETORYBILL.nsgststax+TBLCDSLOBLIGETORYBILL.nigststax+TBLCDSLOBLIGETORYBILL.nugststax+TBLCDSLOBLIGETORYBILL.nservicetaxkerala+nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0)) <>0  ");
                lsSqlBilldetailsEINV.AppendFormat("        group by TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber) temptaxableamt, ");
                lsSqlBilldetailsEINV.AppendFormat("     (select  TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber, ");
                lsSqlBilldetailsEINV.AppendFormat("        sum(case when nvl(TBLCDSLOBLIGETORYBILL.nmanualrate,0)=0 then TBLCDSLOBLIGETORYBILL.nrateapplied else TBLCDSLOBLIGETORYBILL.nrateapplied end ) as nnontaxableamt ");
                lsSqlBilldetailsEINV.AppendFormat("                from  TBLCDSLOBLIGETORYBILL   ");
                lsSqlBilldetailsEINV.AppendFormat("        where  TBLCDSLOBLIGETORYBILL.nfirmnumber = {0}", vFirmnumber);
                lsSqlBilldetailsEINV.AppendFormat("        and TBLCDSLOBLIGETORYBILL.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetailsEINV.AppendFormat("        And TBLCDSLOBLIGETORYBILL.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                lsSqlBilldetailsEINV.AppendFormat("        and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'Y' ");
                // In both vDpid branches, tempnontaxableamt takes lines whose combined tax and
                // stamp duty is exactly zero.
                if (vDpid == 33300)
                {
                    lsSqlBilldetailsEINV.AppendFormat("        and   (TBLCDSLOBLIGETORYBILL.ncgststax+TBLCDSLOBLIGETORYBILL.nsgststax+TBLCDSLOBLIGETORYBILL.nigststax+TBLCDSLOBLIGETORYBILL.nugststax+TBLCDSLOBLIGETORYBILL.nservicetaxkerala+nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0)) =0 ");
                }
                else
                {
                    lsSqlBilldetailsEINV.AppendFormat("  and   (TBLCDSLOBLIGETORYBILL.ncgststax+TBLCDSLOBLIGETORYBILL.nsgststax+TBLCDSLOBLIGETORYBILL.nigststax+TBLCDSLOBLIGETORYBILL.nugststax+TBLCDSLOBLIGETORYBILL.nservicetaxkerala+nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0)) =0 ");
                }
                lsSqlBilldetailsEINV.AppendFormat("        group by TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber ");

                // For vDpid 33300 a UNION adds, per bill, the total stamp duty of lines with stamp
                // duty above zero as a further nnontaxableamt row. A line with stamp duty 10 and
                // no other tax has a total of 10, so its rate goes into temptaxableamt while its
                // 10 of stamp duty appears here. UNION removes exact duplicates, so two equal rows
                // for one bill collapse into one.
                if (vDpid == 33300)
                {
                    lsSqlBilldetailsEINV.AppendFormat("    union select  TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber, ");
                    lsSqlBilldetailsEINV.AppendFormat("        sum(nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0))  as nnontaxableamt ");
                    lsSqlBilldetailsEINV.AppendFormat("                from  TBLCDSLOBLIGETORYBILL   ");
                    lsSqlBilldetailsEINV.AppendFormat("        where  TBLCDSLOBLIGETORYBILL.nfirmnumber = {0}", vFirmnumber);
                    lsSqlBilldetailsEINV.AppendFormat("        and TBLCDSLOBLIGETORYBILL.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                    lsSqlBilldetailsEINV.AppendFormat("        And TBLCDSLOBLIGETORYBILL.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                    lsSqlBilldetailsEINV.AppendFormat("        and TBLCDSLOBLIGETORYBILL.ctransactionbilled = 'Y' ");
                    lsSqlBilldetailsEINV.AppendFormat("        and  (nvl(TBLCDSLOBLIGETORYBILL.nstampduty,0)>0)  ");
                    lsSqlBilldetailsEINV.AppendFormat("        group by TBLCDSLOBLIGETORYBILL.nfirmnumber, TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber ");
                }
                // Closes tempnontaxableamt, which for vDpid 33300 wraps both halves of the union.
                lsSqlBilldetailsEINV.AppendFormat("     ) tempnontaxableamt ");
                lsSqlBilldetailsEINV.AppendFormat("  Where b.Nfirmnumber = c.Nfirmnumber                                  ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Cclientboid = c.Cclientboid                                  ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Nfirmnumber =  {0}", vFirmnumber);
                // tblcdslcompany and TBLCDSLPARAMETER are inner joins on firm number, so a firm
                // missing from either gives no rows at all.
                lsSqlBilldetailsEINV.AppendFormat("    and c.nfirmnumber=tblcdslcompany.nfirmnumber  ");
                lsSqlBilldetailsEINV.AppendFormat("    and c.nfirmnumber= TBLCDSLPARAMETER.nfirmnumber ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Nfirmnumber = tempobligatebill.Nfirmnumber(+)                ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Cclientboid = tempobligatebill.Cclientboid(+)                ");
                lsSqlBilldetailsEINV.AppendFormat("    And to_number(b.cbillnumber) = tempobligatebill.nbillnumber(+)     ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Nfirmnumber = tempnontaxableamt.Nfirmnumber(+)           ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Cclientboid = tempnontaxableamt.Cclientboid(+)           ");
                lsSqlBilldetailsEINV.AppendFormat("    And to_number(b.cbillnumber) = tempnontaxableamt.nbillnumber(+) ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Nfirmnumber = temptaxableamt.Nfirmnumber(+)              ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Cclientboid = temptaxableamt.Cclientboid(+)              ");
                lsSqlBilldetailsEINV.AppendFormat("    And to_number(b.cbillnumber) = temptaxableamt.nbillnumber(+)   ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Nfirmnumber = TBLCDSLCLDETAILS.Nfirmnumber(+)                ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.Cclientboid = TBLCDSLCLDETAILS.Cclientboid(+)                ");
                lsSqlBilldetailsEINV.AppendFormat("    And b.dstarttransactiondate >= TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSqlBilldetailsEINV.AppendFormat("    And b.dendtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                // Zero-bill filtering differs by vDpid. With vIsZerobill false, other DP ids keep
                // only bills above zero, while 33300 also keeps bills with stamp duty above zero.
                // An amount of 0 with stamp duty 10 passes for 33300 and is dropped otherwise.
                // With vIsZerobill true, neither filter is added.
                if (vIsZerobill == false && vDpid != 33300)
                {
                    lsSqlBilldetailsEINV.AppendFormat("    And b.nbillamount>0 ");
                }
                if (vDpid == 33300 && vIsZerobill == false)
                {
                    lsSqlBilldetailsEINV.AppendFormat("    And (b.nbillamount>0 or b.nstampduty>0) ");
                }
                // The same branch restriction as in the bill-detail query, using the same quoted
                // username and year.
                if (vIsbranchlogin == true)
                {
                    lsSqlBilldetailsEINV.AppendFormat(" and c.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear.Replace("'", "''"), vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lsSqlBilldetailsEINV.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                }
                // This GROUP BY includes address, country and contact columns, so two detail rows
                // for one client with different values would yield separate inner rows.
                lsSqlBilldetailsEINV.AppendFormat("  Group By b.Cclientboid,                                              ");
                lsSqlBilldetailsEINV.AppendFormat("           Trim(c.Cclientname),                                        ");
                lsSqlBilldetailsEINV.AppendFormat("                  TBLCDSLCLDETAILS.cclientaddress1,TBLCDSLCLDETAILS.cclientaddress2,TBLCDSLCLDETAILS.cclientaddress3,TBLCDSLCLDETAILS.CCLIENTCITY,  ");
                lsSqlBilldetailsEINV.AppendFormat("            TBLCDSLCLDETAILS. cclientstate, TBLCDSLCLDETAILS.CCLIENTPINCODE,TBLCDSLCLDETAILS.cclientcountry, TBLCDSLCLDETAILS.cemailaddress, TBLCDSLCLDETAILS.Citpannumber, TBLCDSLCLDETAILS.cclienttelephoneno,  ");

                lsSqlBilldetailsEINV.AppendFormat("              tempobligatebill.cgstnumber ,             ");
                lsSqlBilldetailsEINV.AppendFormat("       tempobligatebill.cclientservicestate,tempobligatebill.cclientstate,TBLCDSLCLDETAILS.cclientgstno,tempobligatebill.nbillnumber,   ");
                lsSqlBilldetailsEINV.AppendFormat("           b.ninvoicenumber ,TBLCDSLPARAMETER.cinvoiceprefix,tblcdslparameter.csacdesc,tblcdslparameter.nserviceaccode,b.nfirmnumber   ");
                // The inner query closes as a. It is joined again to tblcdslparameter, this time
                // to read ccombineinvoice, and to clientgstnostate.
                lsSqlBilldetailsEINV.AppendFormat("              ) a,tblcdslparameter ,                               ");
                // For vDpid 33300, clientgstnostate maps each client GST number to a state name.
                // Its first two characters must equal a GST state code present in both
                // TBLCDSLBACKOFFSTATES and the firm's TBLCDSLDPSTATES, and that state name must
                // also exist in the second states alias. The EXISTS clause limits it to clients
                // with a bill summary in the date range.
                if (vDpid == 33300)
                {
                    lsSqlBilldetailsEINV.AppendFormat("  (select TBLCDSLCLDETAILS.cclientgstno, TBLCDSLCLDETAILS.cclientboid, TBLCDSLCLDETAILS.nfirmnumber, upper(trim(TBLCDSLBACKOFFSTATES.CSTATENAME)) as cclientgstnostate ");
                    lsSqlBilldetailsEINV.AppendFormat(" from tblcdslcldetails,TBLCDSLDPSTATES,TBLCDSLBACKOFFSTATES, TBLCDSLBACKOFFSTATES TBLCDSLBACKOFFSTATESCLIENT ");
                    lsSqlBilldetailsEINV.AppendFormat(" where trim(tblcdslcldetails.cclientgstno) is not null");
                    lsSqlBilldetailsEINV.AppendFormat("  and TBLCDSLBACKOFFSTATES.cgststatecode =  substr(trim(tblcdslcldetails.cclientgstno), 1, 2) ");
                    lsSqlBilldetailsEINV.AppendFormat("  and TBLCDSLDPSTATES.cgststatecode =  substr(trim(tblcdslcldetails.cclientgstno), 1, 2) ");
                    lsSqlBilldetailsEINV.AppendFormat("   and TBLCDSLBACKOFFSTATES.cgststatecode = TBLCDSLDPSTATES.cgststatecode ");
                    lsSqlBilldetailsEINV.AppendFormat("   and upper(trim(TBLCDSLBACKOFFSTATES.CSTATENAME)) = upper(trim(TBLCDSLBACKOFFSTATESCLIENT.cstatename)) ");
                    lsSqlBilldetailsEINV.AppendFormat("  and TBLCDSLDPSTATES.nfirmnumber = {0}", vFirmnumber);

                    lsSqlBilldetailsEINV.AppendFormat("  and exists (select 'x' from tblcdslbillsummary where ");
                    lsSqlBilldetailsEINV.AppendFormat("    tblcdslbillsummary.dstarttransactiondate >= TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                    lsSqlBilldetailsEINV.AppendFormat("    And tblcdslbillsummary.dendtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                    lsSqlBilldetailsEINV.AppendFormat(" and tblcdslbillsummary.nfirmnumber={0} ", vFirmnumber);
                    lsSqlBilldetailsEINV.AppendFormat(" and tblcdslcldetails.cclientboid=tblcdslbillsummary.cclientboid ");
                    lsSqlBilldetailsEINV.AppendFormat(" and tblcdslcldetails.nfirmnumber=tblcdslbillsummary.nfirmnumber)  ) clientgstnostate  ");
                }
                else
                {
                    // For other DP ids a single constant row from dual gives the later references
                    // to clientgstnostate a source. Its columns are read only by the RECEIVERSTATE
                    // case, which yields a value only when ccompanydpid is 33300.
                    lsSqlBilldetailsEINV.AppendFormat(" ( select ' ' as  cclientgstno, ' ' as  cclientboid, 0 as  nfirmnumber, ' ' as cclientgstnostate from dual   ) clientgstnostate  ");
                }

                lsSqlBilldetailsEINV.AppendFormat("        where a.nfirmnumber=tblcdslparameter.nfirmnumber           ");
                // clientgstnostate is outer-joined on firm and client, so clients without a
                // resolved GST state stay in the result with a null state.
                lsSqlBilldetailsEINV.AppendFormat(" and a.nfirmnumber=clientgstnostate.nfirmnumber(+)   ");
                lsSqlBilldetailsEINV.AppendFormat(" and a.cclientboid=clientgstnostate.cclientboid(+)   ");
                // Rows are filtered by company DP id. For 11300 only rows with a non-blank client
                // GST number pass; for any other id every row passes. A null ccompanydpid matches
                // neither WHEN, so the CASE gives null and the row is dropped.
                lsSqlBilldetailsEINV.AppendFormat(" and 1 = (case  ");
                lsSqlBilldetailsEINV.AppendFormat("       when nvl(trim(a.cclientgstno ),' ')!=' ' and  ");
                lsSqlBilldetailsEINV.AppendFormat("            ccompanydpid=11300   then 1 ");
                lsSqlBilldetailsEINV.AppendFormat("      when ccompanydpid<>11300  then    1   end) ");
                // The first grouping term repeats the ccombineinvoice expression from the SELECT
                // list. Changing one without the other makes Oracle reject the query.
                lsSqlBilldetailsEINV.AppendFormat("        group by  case when  tblcdslparameter.ccombineinvoice='Y' then a.ninvoicenumber  else a.nbillnumber end, a.cclientboid,  a.ninvoicenumber ,  ");
                lsSqlBilldetailsEINV.AppendFormat("        a.cgstinvoicenumber, a.Cclbrservicestate,a.cclientbillstate , a.cclientgstno, a.cgstinvoicenumber ,  ");
                lsSqlBilldetailsEINV.AppendFormat("  a.Ngstinvoicenumber,a.cstatgstnumber,  a.cclientbillgststate, a.cclientgststatecode,a.B2B ,a.B2CL,a.B2CS  ");
                // Ordered by service state, then invoice number, like the bill-detail query.
                lsSqlBilldetailsEINV.AppendFormat("  Order By Cclbrservicestate,  ninvoicenumber ");

                // Journal-voucher income query. The CTE tbljvincome gives one row per voucher and
                // per account code of that voucher's first line. Each row carries the client-side
                // amount net of GST and the four GST amounts summed from the tax lines.
                lsSql.AppendFormat(" with tbljvincome as                                                                                            ");
                lsSql.AppendFormat("  (select a.nfirmnumber,                                                                                         ");
                lsSql.AppendFormat("          a.cfinancialyear,                                                                                      ");
                lsSql.AppendFormat("          a.cjournalvoucher,                                                                                     ");
                lsSql.AppendFormat("          a.ninvoicenumber,                                                                                      ");
                lsSql.AppendFormat("          a.cclientservicestate,                                                                                 ");
                lsSql.AppendFormat("          a.djournaldate,                                                                                        ");
                lsSql.AppendFormat("          tblcdsljournaldet.caccountcode,                                                                        ");
                lsSql.AppendFormat("          case                                                                                                   ");
                // The net client debit is the voucher's first-line debit minus all four taxes, but
                // a zero debit stays zero rather than going negative. A first-line debit of 1180
                // with a CGST line of 90 and an SGST line of 90 gives 1180 - 180 = 1000; the
                // credit side sums to 0 and stays 0.
                lsSql.AppendFormat("            when sum(a.njvclientdebit) = 0 then                                                                  ");
                lsSql.AppendFormat("             0                                                                                                   ");
                lsSql.AppendFormat("            else                                                                                                 ");
                lsSql.AppendFormat("             sum(a.njvclientdebit) -                                                                             ");
                lsSql.AppendFormat("             (sum(a.njvcgst) + sum(a.njvsgst) + sum(a.njvugst) +                                                 ");
                lsSql.AppendFormat("              sum(a.njvigst))                                                                                    ");
                lsSql.AppendFormat("          end as njvclientdebit,                                                                                 ");
                lsSql.AppendFormat("          case                                                                                                   ");
                // The credit side works the same way. A client credit of 1180 with the same taxes
                // gives njvclientcredit 1000 and njvclientdebit 0.
                lsSql.AppendFormat("            when sum(a.njvclientcredit) = 0 then                                                                 ");
                lsSql.AppendFormat("             0                                                                                                   ");
                lsSql.AppendFormat("            else                                                                                                 ");
                lsSql.AppendFormat("             sum(a.njvclientcredit) -                                                                            ");
                lsSql.AppendFormat("             (sum(a.njvcgst) + sum(a.njvsgst) + sum(a.njvugst) +                                                 ");
                lsSql.AppendFormat("              sum(a.njvigst))                                                                                    ");
                lsSql.AppendFormat("          end as njvclientcredit,                                                                                ");
                lsSql.AppendFormat("          sum(a.njvcgst) as njvcgst,                                                                             ");
                lsSql.AppendFormat("          sum(a.njvsgst) as njvsgst,                                                                             ");
                lsSql.AppendFormat("          sum(a.njvugst) as njvugst,                                                                             ");
                lsSql.AppendFormat("          sum(a.njvigst) as njvigst                                                                              ");
                // Inner a lists every line of each voucher in range. The client amount is kept
                // only on the line whose njournalorder is 1, and each tax only on its own account
                // code.
                lsSql.AppendFormat("     from (select tblcdsljournaldet.nfirmnumber,                                                                 ");
                lsSql.AppendFormat("                  tblcdsljournaldet.cfinancialyear,                                                              ");
                lsSql.AppendFormat("                  tblcdsljournaldet.cjournalvoucher,                                                             ");
                lsSql.AppendFormat("                  tblcdsljournal.ninvoicenumber,                                                                 ");
                lsSql.AppendFormat("                  tblcdsljournal.cclientservicestate,                                                            ");
                lsSql.AppendFormat("                  tblcdsljournal.djournaldate,                                                                   ");
                lsSql.AppendFormat("                  tblcdsljournaldet.caccountcode,                                                                ");
                lsSql.AppendFormat("                  tblcdsljournaldet.njournaldebit,                                                               ");
                lsSql.AppendFormat("                  tblcdsljournaldet.njournalcredit,                                                              ");
                lsSql.AppendFormat("                  (case                                                                                          ");
                // Lines other than the first get zero client debit and credit, so summing across
                // the voucher yields just the first line's amount.
                lsSql.AppendFormat("                    when tblcdsljournaldet.njournalorder = 1 then                                                ");
                lsSql.AppendFormat("                     (case                                                                                       ");
                lsSql.AppendFormat("                       when tblcdsljournaldet.njournaldebit = 0 then                                             ");
                lsSql.AppendFormat("                        0                                                                                        ");
                lsSql.AppendFormat("                       else                                                                                      ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournaldebit                                                          ");
                lsSql.AppendFormat("                     end)                                                                                        ");
                lsSql.AppendFormat("                    else                                                                                         ");
                lsSql.AppendFormat("                     0                                                                                           ");
                lsSql.AppendFormat("                  end) as njvclientdebit,                                                                        ");
                lsSql.AppendFormat("                  case                                                                                           ");
                lsSql.AppendFormat("                    when tblcdsljournaldet.njournalorder = 1 then                                                ");
                lsSql.AppendFormat("                     (case                                                                                       ");
                lsSql.AppendFormat("                       when tblcdsljournaldet.njournalcredit = 0 then                                            ");
                lsSql.AppendFormat("                        0                                                                                        ");
                lsSql.AppendFormat("                       else                                                                                      ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournalcredit                                                         ");
                lsSql.AppendFormat("                     end)                                                                                        ");
                lsSql.AppendFormat("                    else                                                                                         ");
                lsSql.AppendFormat("                     0                                                                                           ");
                lsSql.AppendFormat("                  end as njvclientcredit,                                                                        ");
                lsSql.AppendFormat("                  case                                                                                           ");
                // SYS81 lines fill njvcgst, SYS82 njvsgst, SYS83 njvigst and SYS84 njvugst. A tax
                // line takes its credit unless the credit is zero or null, in which case it takes
                // its debit, so the amount is found on whichever side it was booked.
                lsSql.AppendFormat("                    when tblcdsljournaldet.caccountcode = 'SYS81' then                                           ");
                lsSql.AppendFormat("                     (case                                                                                       ");
                lsSql.AppendFormat("                       when nvl(tblcdsljournaldet.njournalcredit, 0) = 0 then                                    ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournaldebit                                                          ");
                lsSql.AppendFormat("                       else                                                                                      ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournalcredit                                                         ");
                lsSql.AppendFormat("                     end)                                                                                        ");
                lsSql.AppendFormat("                    else                                                                                         ");
                lsSql.AppendFormat("                     0                                                                                           ");
                lsSql.AppendFormat("                  end as njvcgst,                                                                                ");
                lsSql.AppendFormat("                  case                                                                                           ");
                lsSql.AppendFormat("                    when tblcdsljournaldet.caccountcode = 'SYS82' then                                           ");
                lsSql.AppendFormat("                     (case                                                                                       ");
                lsSql.AppendFormat("                       when nvl(tblcdsljournaldet.njournalcredit, 0) = 0 then                                    ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournaldebit                                                          ");
                lsSql.AppendFormat("                       else                                                                                      ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournalcredit                                                         ");
                lsSql.AppendFormat("                     end)                                                                                        ");
                lsSql.AppendFormat("                    else                                                                                         ");
                lsSql.AppendFormat("                     0                                                                                           ");
                lsSql.AppendFormat("                  end as njvsgst,                                                                                ");
                lsSql.AppendFormat("                  case                                                                                           ");
                lsSql.AppendFormat("                    when tblcdsljournaldet.caccountcode = 'SYS83' then                                           ");
                lsSql.AppendFormat("                     (case                                                                                       ");
                lsSql.AppendFormat("                       when nvl(tblcdsljournaldet.njournalcredit, 0) = 0 then                                    ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournaldebit                                                          ");
                lsSql.AppendFormat("                       else                                                                                      ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournalcredit                                                         ");
                lsSql.AppendFormat("                     end)                                                                                        ");
                lsSql.AppendFormat("                    else                                                                                         ");
                lsSql.AppendFormat("                     0                                                                                           ");
                lsSql.AppendFormat("                  end as njvigst,                                                                                ");
                lsSql.AppendFormat("                  case                                                                                           ");
                lsSql.AppendFormat("                    when tblcdsljournaldet.caccountcode = 'SYS84' then                                           ");
                lsSql.AppendFormat("                     (case                                                                                       ");
                lsSql.AppendFormat("                       when nvl(tblcdsljournaldet.njournalcredit, 0) = 0 then                                    ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournaldebit                                                          ");
                lsSql.AppendFormat("                       else                                                                                      ");
                lsSql.AppendFormat("                        tblcdsljournaldet.njournalcredit                                                         ");
                lsSql.AppendFormat("                     end)                                                                                        ");
                lsSql.AppendFormat("                    else                                                                                         ");
                lsSql.AppendFormat("                     0                                                                                           ");
                lsSql.AppendFormat("                  end as njvugst                                                                                 ");
                // Journal header and lines are joined on firm, financial year and voucher. Only
                // headers for vFirmnumber, dated within the range and with callowinvno = 'Y', are
                // taken.
                lsSql.AppendFormat("             from tblcdsljournal, tblcdsljournaldet                                                              ");
                lsSql.AppendFormat("            where tblcdsljournal.nfirmnumber =  {0}", vFirmnumber);
                lsSql.AppendFormat("              and tblcdsljournal.nfirmnumber = tblcdsljournaldet.nfirmnumber                                     ");
                lsSql.AppendFormat("              and tblcdsljournal.cfinancialyear =                                                                ");
                lsSql.AppendFormat("                  tblcdsljournaldet.cfinancialyear                                                               ");
                lsSql.AppendFormat("              and tblcdsljournal.cjournalvoucher =                                                               ");
                lsSql.AppendFormat("                  tblcdsljournaldet.cjournalvoucher                                                              ");
                lsSql.AppendFormat("              and tblcdsljournal.djournaldate >=  TO_DATE('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lsSql.AppendFormat("              and tblcdsljournal.djournaldate <= TO_DATE('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                lsSql.AppendFormat("              and tblcdsljournal.callowinvno = 'Y') a,                                                           ");
                // a is joined back to tblcdsljournaldet limited to njournalorder = 1, which
                // attaches that line's account code to every line of the voucher. Grouping then
                // collapses the voucher to one row per first-line account code.
                lsSql.AppendFormat("          tblcdsljournaldet                                                                                      ");
                lsSql.AppendFormat("    where a.nfirmnumber = tblcdsljournaldet.nfirmnumber                                                          ");
                lsSql.AppendFormat("      and a.cfinancialyear = tblcdsljournaldet.cfinancialyear                                                    ");
                lsSql.AppendFormat("      and a.cjournalvoucher = tblcdsljournaldet.cjournalvoucher                                                  ");
                lsSql.AppendFormat("      and tblcdsljournaldet.njournalorder = 1                                                                    ");
                lsSql.AppendFormat("    group by a.nfirmnumber,                                                                                      ");
                lsSql.AppendFormat("             a.cfinancialyear,                                                                                   ");
                lsSql.AppendFormat("             a.cjournalvoucher,                                                                                  ");
                lsSql.AppendFormat("             tblcdsljournaldet.caccountcode,                                                                     ");
                lsSql.AppendFormat("             a.ninvoicenumber,                                                                                   ");
                lsSql.AppendFormat("             a.ninvoicenumber,                                                                                   ");
                lsSql.AppendFormat("             a.cclientservicestate,                                                                              ");
                lsSql.AppendFormat("             a.djournaldate)                                                                                     ");
                // DISTINCT is needed because subquery a is itself built from tbljvincome and so
                // repeats a client once per voucher. Joining it back by account code multiplies
                // rows: a client with three vouchers yields nine joined rows, and DISTINCT brings
                // them back to three.
                lsSql.AppendFormat(" select distinct tbljvincome.nfirmnumber,                                                                        ");
                lsSql.AppendFormat("                 tbljvincome.cfinancialyear,                                                                     ");
                lsSql.AppendFormat("                 tbljvincome.cjournalvoucher,                                                                    ");
                lsSql.AppendFormat("                 tbljvincome.ninvoicenumber,                                                                     ");
                lsSql.AppendFormat("                 tbljvincome.cclientservicestate,                                                                ");
                lsSql.AppendFormat("                 tbljvincome.caccountcode,                                                                       ");
                lsSql.AppendFormat("                 case                                                                                            ");
                // njvamt shows the net debit when it is positive, otherwise the net credit. A net
                // debit of 0 and a net credit of 1000 give 1000.
                lsSql.AppendFormat("                   when tbljvincome.njvclientdebit > 0 then                                                      ");
                lsSql.AppendFormat("                    tbljvincome.njvclientdebit                                                                   ");
                lsSql.AppendFormat("                   else                                                                                          ");
                lsSql.AppendFormat("                    tbljvincome.njvclientcredit                                                                  ");
                lsSql.AppendFormat("                 end as njvamt,                                                                                  ");
                lsSql.AppendFormat("                 tbljvincome.djournaldate,                                                                       ");
                lsSql.AppendFormat("                 tbljvincome.njvcgst,                                                                            ");
                lsSql.AppendFormat("                 tbljvincome.njvsgst,                                                                            ");
                lsSql.AppendFormat("                 tbljvincome.njvugst,                                                                            ");
                lsSql.AppendFormat("                 tbljvincome. njvigst,                                                                           ");
                lsSql.AppendFormat("                 a.cclientname,                                                                                  ");
                lsSql.AppendFormat("                 a.cbranchcode, a.cclientgstno,                                                                 ");
                // cclientstate here is the trimmed client state from the details table, not a
                // service state.
                lsSql.AppendFormat("                 a.cservicesti as cclientstate                                                                   ");
                // Subquery a maps account codes to clients. Only vouchers whose first-line account
                // code equals a client BO id in the client master survive, and that client's
                // branch must exist in tblcdslbrmast for the same firm. Client details are
                // outer-joined, so a missing details row leaves the state and GST number null.
                lsSql.AppendFormat("  from (select tblcdslclmast.cclientboid as caccountcode,                                                        ");
                lsSql.AppendFormat("                tblcdslclmast.cclientname as cclientname,                                                        ");
                lsSql.AppendFormat("                tblcdslclmast.cbranchcode,                                                                       ");
                lsSql.AppendFormat("                trim(tblcdslcldetails.cclientstate) as cservicesti,                                              ");
                lsSql.AppendFormat("                 tblcdslcldetails.cclientgstno                                                                   ");
                lsSql.AppendFormat("           from tblcdslcldetails, tblcdslbrmast, tblcdslclmast, tbljvincome                                      ");
                lsSql.AppendFormat("          where tbljvincome.nfirmnumber = tblcdslclmast.nfirmnumber                                              ");
                lsSql.AppendFormat("            and tbljvincome.caccountcode = tblcdslclmast.cclientboid                                             ");
                lsSql.AppendFormat("            and tblcdslclmast.nfirmnumber = tblcdslcldetails.nfirmnumber(+)                                      ");
                lsSql.AppendFormat("            and tblcdslclmast.cclientboid = tblcdslcldetails.cclientboid(+)                                      ");
                lsSql.AppendFormat("            and tblcdslclmast.nfirmnumber = tblcdslbrmast.nfirmnumber                                            ");
                lsSql.AppendFormat("            and tblcdslclmast.cbranchcode = tblcdslbrmast.cbranchcode                                            ");
                lsSql.AppendFormat("          ) a,                                                                                                   ");
                lsSql.AppendFormat("        tbljvincome                                                                                              ");
                // The final join by account code is inner, so vouchers whose first-line account is
                // not a client are left out.
                lsSql.AppendFormat("  where tbljvincome.caccountcode = a.caccountcode                                                    ");

                // The three statements are paired with the names TblGST, TblEINVGST and
                // TblJVINCOME and handed to ExecuteQueryUsingThread in that order. Up to this
                // point no query has touched the database.
                List<lcQueryList> lcGstList = new List<lcQueryList>();
                lcQueryList lcSet1;
                lcSet1 = new lcQueryList();
                lcQueryList lcSet2;
                lcSet2 = new lcQueryList();
                lcQueryList lcSet3;
                lcSet3 = new lcQueryList();

                lcSet1.lcQuery = lsSqlBilldetails.ToString();
                lcSet1.lcTableName = "TblGST";
                lcSet2.lcQuery = lsSqlBilldetailsEINV.ToString();
                lcSet2.lcTableName = "TblEINVGST";
                lcSet3.lcQuery = lsSql.ToString();
                lcSet3.lcTableName = "TblJVINCOME";
                lcGstList.Add(lcSet1);
                lcGstList.Add(lcSet2);
                lcGstList.Add(lcSet3);
                // The queries run here, after all three strings are complete, and loDataSet is
                // returned right after.
                ExecuteQueryUsingThread(lcGstList);
                // On success lcErrorMessage begins with OK, followed directly by the full
                // e-invoice SQL text.
                lcErrorMessage = "OK" + lsSqlBilldetailsEINV.ToString();

                return loDataSet;
            }
            catch (Exception lcEr)
            {
                // On failure the message holds the stack trace, not the exception message. Because
                // lcErrorMessage is passed by ref, the caller's variable already holds it when the
                // rethrow reaches the caller.
                lcErrorMessage = "Error : " + lcEr.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    // With lbReturnError the bill-detail SQL built so far is appended. If the
                    // failure happened partway through building, that text is incomplete.
                    lcErrorMessage += Environment.NewLine + "Query : " + lsSqlBilldetails.ToString();
                }
                // throw; rethrows the same exception with its original stack trace, so the caller
                // still has to catch it.
                throw;
            }
        }
    }
}
