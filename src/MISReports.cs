using System;
using System.Data;
using System.Text;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal:
        /// O'Brien becomes O''Brien. A null input returns null, which string.Format then writes as
        /// nothing, giving an empty literal ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rewrites a caller's list such as "( A01, 'B''2' )" as "('A01','B''2')" for use after SQL
        /// IN. Each item is read either as a quoted token, where a doubled quote stands for one
        /// quote, or as a bare run of characters up to a comma or whitespace. Each item is then
        /// quoted again through EscapeSqlText. Text that does not fit this shape throws
        /// ArgumentException instead of being passed through.
        /// </summary>
        private static string ToSqlTextList(string value)
        {
            string text = value.Trim();
            // The outer parentheses are required. The scan runs from index 1 up to, but not
            // including, end, so the closing parenthesis is never read as item text.
            if (text.Length < 2 || text[0] != '(' || text[text.Length - 1] != ')')
            {
                throw new ArgumentException("Invalid code list.", "value");
            }
            StringBuilder list = new StringBuilder("(");
            // Each pass of the outer loop reads exactly one item and at most one comma, skipping
            // whitespace before and after the item.
            int i = 1;
            int end = text.Length - 1;
            while (true)
            {
                while (i < end && char.IsWhiteSpace(text[i])) i++;
                // A bare item stops at the first comma or whitespace. So "(A B)" reads A, then
                // finds B where a comma should be and throws.
                StringBuilder item = new StringBuilder();
                // A quoted item ends at the first lone quote. Reaching end before that quote, as
                // in "('A)", throws.
                if (i < end && text[i] == '\'')
                {
                    i++;
                    while (true)
                    {
                        if (i >= end) throw new ArgumentException("Invalid code list.", "value");
                        if (text[i] == '\'')
                        {
                            // Two quotes in a row inside a quoted item stand for one quote:
                            // "'O''N'" yields the item O'N, and the scan moves past both
                            // characters.
                            if (i + 1 < end && text[i + 1] == '\'') { item.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        item.Append(text[i++]);
                    }
                }
                else
                {
                    while (i < end && text[i] != ',' && !char.IsWhiteSpace(text[i])) item.Append(text[i++]);
                }
                while (i < end && char.IsWhiteSpace(text[i])) i++;
                // Every item, quoted or bare, is written out quoted and escaped again. An empty
                // item is still written as '', so "()" gives "('')" and "(A,)" gives "('A','')".
                list.Append('\'').Append(EscapeSqlText(item.ToString())).Append('\'');
                if (i >= end) break;
                // After an item, only a comma or the closing parenthesis may follow; anything else
                // throws.
                if (text[i] != ',') throw new ArgumentException("Invalid code list.", "value");
                list.Append(',');
                i++;
            }
            return list.Append(')').ToString();
        }

        /// <summary>
        /// Data For Ex Trxn Charges
        /// </summary>
        public DataTable GetDataForExtrachg(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vBranchcode, string vFamilyFrom, string vClientFrom, bool vIsBillno, bool Visholdvalue, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Builds one Oracle query of per-client bill charges within a transaction-date window
            // and runs it through ExecuteDataTable. Optional filters are gathered in lcWhereCond
            // and placed inside the billsummary block. vIsBillno chooses between one row per bill
            // and merged rows, and Visholdvalue adds a holding-value block joined on the period
            // end date. sbSql is declared before the try so the catch can report the text built so
            // far.
            StringBuilder sbSql = new StringBuilder();
            string lcWhereCond = string.Empty;
            try
            {
                // Branch and family codes are trimmed, escaped and compared by equality, and blank
                // values add no filter. The client BO id is escaped but not trimmed, so any spaces
                // around vClientFrom take part in the match.
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    lcWhereCond += string.Format(" And  (TBLCDSLCLMAST.cbranchcode) = '{0}' ", EscapeSqlText(vBranchcode.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(vFamilyFrom))
                {
                    lcWhereCond += string.Format(" And  (TBLCDSLCLMAST.cfamilycode) = '{0}' ", EscapeSqlText(vFamilyFrom.Trim()));
                }

                if (!string.IsNullOrWhiteSpace(vClientFrom))
                {
                    lcWhereCond += string.Format(" And  TBLCDSLCLMAST.cclientboid  = '{0}' ", EscapeSqlText(vClientFrom));
                }
                // For a branch login, the client's branch must be one the operator may see. That
                // means a branch listed for that operator, firm and financial year in
                // tblCdslInetuser, or a sub-branch flagged Callowdplogin = 'Y'.
                if (vIsBranchlogin)
                {
                    // This fragment opens the IN subquery, and the next one closes it with the
                    // UNION branch and the closing parenthesis. The two must stay together and in
                    // this order.
                    lcWhereCond += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vUsername));
                    lcWhereCond += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlText(vUsername));
                }
                // clrateparameters holds the firm's rate settings. It is written every time but
                // read only by the clientholding block when Visholdvalue is true.
                sbSql.AppendLine(" with clrateparameters as ");
                sbSql.AppendLine("(select TBLCDSLPARAMETER.nfirmnumber, TBLCDSLPARAMETER.cgetfacevalue, TBLCDSLPARAMETER.cgetlastclrate ");
                sbSql.AppendLine("   from TBLCDSLPARAMETER ");
                sbSql.AppendLine(string.Format("  where TBLCDSLPARAMETER.nfirmnumber = {0} ), ", vFirmnumber));
                sbSql.AppendLine(" billsummary as ( ");
                sbSql.AppendLine(" Select TBLCDSLBILLSUMMARY.cClientboid, ");
                sbSql.AppendLine("  TBLCDSLCLMAST.cClientname, ");
                sbSql.AppendLine("  TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode, ' ' as ccuststatus,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as ccustsubstastus,");
                // With vIsBillno, each bill number gets its own row and cBillnumber is added to
                // the GROUP BY below. Without it the column is an empty literal, which Oracle
                // treats as null, and bills with the same client and dates are summed together.
                // The select list and the GROUP BY must change together.
                if (vIsBillno)
                {
                    sbSql.AppendLine("  to_number(TBLCDSLBILLSUMMARY.cBillnumber) as nbillnumber, ");
                }
                else
                {
                    sbSql.AppendLine("  '' as nbillnumber, ");
                }
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nBillamount, 0)) as nBillamount, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServiceTax, 0)) as nServiceTax, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServicetaxii, 0)) as nServicetaxii, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxiii, 0)) as nServiceTaxiii, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxiv, 0)) as nServiceTaxiv, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxv, 0)) as nServiceTaxv, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.Ncgststax, 0)) as Ncgststax, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.Nsgststax, 0)) as Nsgststax, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.Nigststax, 0)) as Nigststax, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.Nugststax, 0)) as Nugststax, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.namcchg, 0)) as namcchg, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.NDOCCHG, 0)) as NDOCCHG, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.NCOURIERCHG, 0)) as NCOURIERCHG, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.NCDSLCHG, 0)) as NCDSLCHG, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.npoachg, 0)) as npoachg, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.Nservicetaxkerala, 0)) as Nservicetaxkerala, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.Nstampduty, 0)) as Nstampduty, ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.ndiffchg, 0)) as ndiffchg, ");
                // nTotbillamt is the bill amount less every tax column, the difference charge and
                // stamp duty, with each null counted as 0. Example: a bill of 1180 with CGST 90
                // and SGST 90 and nothing else gives 1000.
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nBillamount, 0)) - ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServiceTax, 0)) - ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServicetaxii, 0)) - ");
                sbSql.AppendLine("  sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxiii, 0)) -sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxiv, 0))-sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxv, 0)) -sum(nvl(TBLCDSLBILLSUMMARY.Ncgststax, 0))-sum(nvl(TBLCDSLBILLSUMMARY.Nsgststax, 0))-sum(nvl(TBLCDSLBILLSUMMARY.Nigststax, 0))-sum(nvl(TBLCDSLBILLSUMMARY.Nugststax, 0))-sum(nvl(TBLCDSLBILLSUMMARY.Nservicetaxkerala, 0))- sum(nvl(TBLCDSLBILLSUMMARY.Ndiffchg,0))  - sum(nvl(TBLCDSLBILLSUMMARY.Nstampduty,0)) as nTotbillamt, ");
                sbSql.AppendLine(" TBLCDSLCLFLAGDETAILS.cbsdaaccount,TBLCDSLCLMAST.Cldclientcode, ");
                sbSql.AppendLine(" tempcustfee.cfeesmaincode, ");
                sbSql.AppendLine(" TBLCDSLBILLSUMMARY.dstarttransactiondate as dstarttransactiondate, ");
                sbSql.AppendLine(" TBLCDSLBILLSUMMARY.dendtransactiondate as dendtransactiondate, ");
                sbSql.AppendLine(" TBLCDSLBILLSUMMARY.dbilldate as dbilldate,TBLCDSLCLDETAILS.cclientgstno,TBLCDSLOBLIGETORYBILL.cclientstate,TBLCDSLOBLIGETORYBILL.cclientservicestate, TBLCDSLBILLSUMMARY.nfirmnumber ");
                // tempcustfee gives one fee code per client: the highest cfeesmaincode among that
                // client's fee rows whose dtodate equals the fixed literal. The substatus view
                // likewise reduces each substatus code to its highest ccustomerstatus, so neither
                // join can multiply bill rows.
                sbSql.AppendLine(string.Format("  from TBLCDSLBILLSUMMARY, TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLFLAGDETAILS, (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS,(select  TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid,max(TBLCDSLCUSTFEE.cfeesmaincode) as cfeesmaincode  from TBLCDSLCUSTFEE where nfirmnumber= {0}  and dtodate='31dec2999' group by TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid ) tempcustfee, ", vFirmnumber));
                // This inline view reduces obligatory-bill rows to one per firm, client and bill
                // number, taking the lowest state and service state. It keeps only bills that have
                // a bill summary row in the same firm and date window.
                sbSql.AppendLine(" (select min(TBLCDSLOBLIGETORYBILL.cclientstate) as cclientstate, ");
                sbSql.AppendLine("min(TBLCDSLOBLIGETORYBILL.cclientservicestate) as cclientservicestate,nfirmnumber, ");
                sbSql.AppendLine("cclientboid,nbillnumber from TBLCDSLOBLIGETORYBILL ");
                sbSql.AppendLine(string.Format("where nfirmnumber={0} ", vFirmnumber));
                sbSql.AppendLine(" And exists (select 'x' from TBLCDSLBILLSUMMARY where  ");
                sbSql.AppendLine("    TBLCDSLBILLSUMMARY.nFirmnumber = TBLCDSLOBLIGETORYBILL.nFirmnumber  ");
                sbSql.AppendLine("    And TBLCDSLBILLSUMMARY.cClientboid = TBLCDSLOBLIGETORYBILL.cClientboid  ");
                sbSql.AppendLine("    And to_number(TBLCDSLBILLSUMMARY.cbillnumber) = TBLCDSLOBLIGETORYBILL.nbillnumber  ");
                sbSql.AppendLine(string.Format(" And  TBLCDSLBILLSUMMARY.dStarttransactiondate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                sbSql.AppendLine(string.Format(" And TBLCDSLBILLSUMMARY.dEndtransactiondate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                sbSql.AppendLine(string.Format(" And TBLCDSLBILLSUMMARY.nFirmnumber = {0} ) ", vFirmnumber));
                sbSql.AppendLine(" group by   TBLCDSLOBLIGETORYBILL.nfirmnumber,TBLCDSLOBLIGETORYBILL.cclientboid,TBLCDSLOBLIGETORYBILL.nbillnumber ) TBLCDSLOBLIGETORYBILL ");
                // Client master, flag details and client details are inner joined, so a bill
                // summary without all three is left out. The fee, obligatory-bill and substatus
                // lookups use Oracle (+) outer joins and yield nulls when absent.
                sbSql.AppendLine(" Where TBLCDSLBILLSUMMARY.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                sbSql.AppendLine("   And TBLCDSLBILLSUMMARY.cClientboid = TBLCDSLCLMAST.cClientboid ");
                sbSql.AppendLine("   and TBLCDSLCLMAST.nFirmnumber = TBLCDSLCLFLAGDETAILS.nFirmnumber ");
                sbSql.AppendLine("   And TBLCDSLCLMAST.cClientboid = TBLCDSLCLFLAGDETAILS.cClientboid ");
                sbSql.AppendLine("   and TBLCDSLCLMAST.nFirmnumber = TBLCDSLCLDETAILS.nFirmnumber ");
                sbSql.AppendLine("   And TBLCDSLCLMAST.cClientboid = TBLCDSLCLDETAILS.cClientboid ");
                sbSql.AppendLine("   and TBLCDSLBILLSUMMARY.nFirmnumber = tempcustfee.nFirmnumber(+) ");
                sbSql.AppendLine("   And TBLCDSLBILLSUMMARY.cClientboid = tempcustfee.cClientboid(+) ");
                sbSql.AppendLine("   And TBLCDSLBILLSUMMARY.nFirmnumber = TBLCDSLOBLIGETORYBILL.nFirmnumber(+)  ");
                sbSql.AppendLine("   And TBLCDSLBILLSUMMARY.cClientboid = TBLCDSLOBLIGETORYBILL.cClientboid(+)  ");
                sbSql.AppendLine("   And to_number(TBLCDSLBILLSUMMARY.cbillnumber) = TBLCDSLOBLIGETORYBILL.nbillnumber(+)  ");
                // These two fragments use AppendFormat with no arguments and no newline, so they
                // run on into the next line. They contain no braces, which AppendFormat would
                // otherwise read as placeholders.
                sbSql.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                sbSql.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                // The window includes both end dates, and the whole bill period must fall inside
                // it. A period starting before vFromdate or ending after vTodate is left out. Both
                // dates are written as day/month/year text to match the to_date mask.
                sbSql.AppendLine(string.Format(" And TBLCDSLBILLSUMMARY.dStarttransactiondate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                sbSql.AppendLine(string.Format(" And TBLCDSLBILLSUMMARY.dEndtransactiondate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                sbSql.AppendLine(string.Format(" And TBLCDSLBILLSUMMARY.nFirmnumber = {0} ", vFirmnumber));
                // The optional filters go after the fixed conditions and before GROUP BY, so they
                // limit which rows are summed.
                if (!string.IsNullOrWhiteSpace(lcWhereCond))
                {
                    sbSql.AppendLine(string.Format("{0}", lcWhereCond));
                }
                sbSql.AppendLine(" Group by TBLCDSLBILLSUMMARY.cClientboid, ");
                sbSql.AppendLine(" TBLCDSLCLMAST.cClientname, ");
                sbSql.AppendLine(" TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode, ");
                if (vIsBillno)
                {
                    sbSql.AppendLine(" TBLCDSLBILLSUMMARY.cBillnumber, ");
                }
                sbSql.AppendLine(" TBLCDSLBILLSUMMARY.dBilldate,TBLCDSLCLFLAGDETAILS.cbsdaaccount,TBLCDSLCLMAST.Cldclientcode,tempcustfee.cfeesmaincode,TBLCDSLBILLSUMMARY.dstarttransactiondate,TBLCDSLBILLSUMMARY.dendtransactiondate, TBLCDSLBILLSUMMARY.nfirmnumber,TBLCDSLCLDETAILS.cclientgstno,TBLCDSLCLDETAILS.cclientservicestate,TBLCDSLOBLIGETORYBILL.cclientservicestate ,TBLCDSLOBLIGETORYBILL.cclientstate ,TBLCDSLCUSTSUBSTATUS.ccustomerstatus  ");
                // HAVING keeps a group only when its taxes plus stamp duty total zero or more. For
                // example, taxes of 18 and stamp duty of 0.5 give 18.5 and stay, while a group
                // whose figures net to -2 is dropped.
                sbSql.AppendLine("Having sum(nvl(TBLCDSLBILLSUMMARY.nServiceTax, 0)) + sum(nvl(TBLCDSLBILLSUMMARY.nServicetaxii, 0)) + sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxiii, 0))  + sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxiv, 0))+ sum(nvl(TBLCDSLBILLSUMMARY.nServiceTaxv, 0))+sum(nvl(TBLCDSLBILLSUMMARY.Ncgststax, 0))+sum(nvl(TBLCDSLBILLSUMMARY.Nsgststax, 0))+sum(nvl(TBLCDSLBILLSUMMARY.Nigststax, 0))+sum(nvl(TBLCDSLBILLSUMMARY.Nugststax, 0))+sum(nvl(TBLCDSLBILLSUMMARY.Nservicetaxkerala, 0))  + sum(nvl(TBLCDSLBILLSUMMARY.Nstampduty,0))  >= 0 ");
                // Order by 2 sorts on the second select column, the client name. The parenthesis
                // ends the billsummary block, so the comma before any following block has to come
                // after it.
                sbSql.AppendLine(" Order by 2 ) ");
                // The clientholding block is written only with Visholdvalue, and the later select
                // list and FROM clause test the same flag. All three must agree, or the query
                // refers to a block that is not there.
                if (Visholdvalue)
                {
                    sbSql.AppendLine(" , ");
                    sbSql.AppendLine(" clientholding as ");
                    sbSql.AppendLine(" (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid, TBLCDSLBOHOLDINGNEW.dholdingdate, ");
                    // Holding value is the sum, over a client's holdings, of quantity times the
                    // rate that dpcdsl.newclosingrate returns for each ISIN on the holding date.
                    // The rate call uses the firm's face-value and last-closing-rate settings.
                    sbSql.AppendLine(" sum(TBLCDSLBOHOLDINGNEW.nholdingqty * dpcdsl.newclosingrate(TBLCDSLBOHOLDINGNEW.cisincode,  TBLCDSLBOHOLDINGNEW.dholdingdate , clrateparameters.cgetfacevalue, clrateparameters.cgetlastclrate).getrate()) As nholdingvalue  ");
                    // billsummary is reduced to distinct firm, client and period end date before
                    // the join. Otherwise several bills for one client and period would repeat
                    // each holding and inflate the summed value.
                    sbSql.AppendLine("    from TBLCDSLBOHOLDINGNEW, (select distinct nfirmnumber, cclientboid, dendtransactiondate from billsummary) billsummary, clrateparameters ");
                    sbSql.AppendLine(string.Format(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber));
                    sbSql.AppendLine("     and TBLCDSLBOHOLDINGNEW.dholdingdate = billsummary.dendtransactiondate ");
                    sbSql.AppendLine("     and TBLCDSLBOHOLDINGNEW.nfirmnumber = billsummary.nfirmnumber ");
                    sbSql.AppendLine("     and TBLCDSLBOHOLDINGNEW.cclientboid = billsummary.cclientboid ");
                    sbSql.AppendLine("     and TBLCDSLBOHOLDINGNEW.nfirmnumber = clrateparameters.nfirmnumber ");
                    sbSql.AppendLine("     and billsummary.nfirmnumber = clrateparameters.nfirmnumber  ");
                    sbSql.AppendLine("   group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid, TBLCDSLBOHOLDINGNEW.dholdingdate) ");
                }
                sbSql.AppendLine("select billsummary.cclientboid, billsummary.cclientname, billsummary.cbranchcode, ");
                sbSql.AppendLine("       billsummary.cfamilycode, billsummary.nbillnumber, billsummary.nbillamount, ");
                sbSql.AppendLine("       billsummary.nservicetax, billsummary.nservicetaxii, billsummary.nservicetaxiii, ");
                sbSql.AppendLine("       billsummary.nservicetaxiv, billsummary.nservicetaxv,billsummary.Ncgststax,billsummary.Nsgststax,billsummary.Nigststax,billsummary.Nugststax,billsummary.Nservicetaxkerala, billsummary.namcchg, billsummary.ndocchg, ");
                sbSql.AppendLine("       billsummary.ncourierchg, billsummary.ncdslchg, billsummary.npoachg,billsummary.ndiffchg,billsummary.Nstampduty,billsummary.ntotbillamt, ");
                sbSql.AppendLine("       billsummary.cbsdaaccount,billsummary.Cldclientcode, billsummary.cfeesmaincode, billsummary.dstarttransactiondate, ");
                sbSql.AppendLine("       billsummary.dendtransactiondate, billsummary.dbilldate,billsummary.cclientgstno,billsummary.cclientstate,billsummary.cclientservicestate, ");
                if (Visholdvalue)
                {
                    sbSql.AppendLine(" clientholding.nholdingvalue, ");
                }
                else
                {
                    sbSql.AppendLine(" 0 as nholdingvalue, ");
                }
                // ccuststatus is a blank literal in billsummary, while ccustsubstastus carries the
                // status found through the substatus lookup.
                sbSql.AppendLine("  billsummary.ccuststatus,billsummary.ccustsubstastus ");
                sbSql.AppendLine("  from billsummary ");
                // Holdings are outer joined on firm, client and period end date, so a bill with no
                // holdings on that date still appears, with a null holding value. Without the
                // flag, the value is the constant 0.
                if (Visholdvalue)
                {
                    sbSql.AppendLine("  , clientholding ");
                    sbSql.AppendLine(" where billsummary.nfirmnumber = clientholding.nfirmnumber(+) ");
                    sbSql.AppendLine("   and billsummary.cclientboid = clientholding.cclientboid(+) ");
                    sbSql.AppendLine("   and billsummary.dendtransactiondate = clientholding.dholdingdate(+) ");
                }
                // The success message carries the full query text after "OK", and the caller
                // receives it through lcErrorMessage even when nothing goes wrong.
                lcErrorMessage = "OK" + sbSql.ToString();
                return this.ExecuteDataTable(sbSql.ToString());
            }
            catch (Exception ex)
            {

                // lcErrorMessage is replaced with the stack trace, plus the query text when
                // lbReturnError is set, and the exception is then rethrown. The caller must handle
                // the exception as well as read the message.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + sbSql.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// For courier.
        /// </summary>
        public DataTable GetDataForCourier(long vFirmnumber, DateTime vFromdate, DateTime vTodate, bool vAlpha, string vCourierFromName, string vCourierToName, bool vCode, string vCourierFromCode, string vCourierToCode, bool vNone, string vCourierUds, string vDrfnoFrom, string vDrfnoTo, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder sbSql = new StringBuilder();
            string lcWhereCond = string.Empty;
            try
            {
                // Each courier filter needs its flag and, for ranges, both bounds; a single bound
                // adds nothing. Codes are compared as text, so C10 falls between C1 and C2. The
                // non-short-circuit & evaluates both sides, which has no side effects here.
                if ((!string.IsNullOrWhiteSpace(vCourierFromCode) && !string.IsNullOrWhiteSpace(vCourierToCode)) & vCode)
                {
                    lcWhereCond += string.Format(" And (TBLCDSLCOURIER.ccouriercode >= '{0}' ", EscapeSqlText(vCourierFromCode));
                    lcWhereCond += string.Format(" And TBLCDSLCOURIER.ccouriercode <= '{0}' )", EscapeSqlText(vCourierToCode));
                }
                // The name range is trimmed and includes both ends. With both vCode and vAlpha
                // set, the code range and the name range apply together.
                if ((!string.IsNullOrWhiteSpace(vCourierFromName) && !string.IsNullOrWhiteSpace(vCourierToName)) & vAlpha)
                {
                    lcWhereCond += string.Format(" And ( (TBLCDSLCOURIER.ccouriername) >= '{0}' ", EscapeSqlText(vCourierFromName.Trim()));
                    lcWhereCond += string.Format(" And  (TBLCDSLCOURIER.ccouriername) <= '{0}' )", EscapeSqlText(vCourierToName.Trim()));
                }
                // With vNone, the courier codes come from an explicit list passed through
                // ToSqlTextList. A malformed list throws ArgumentException inside the try, so the
                // catch sets lcErrorMessage before the exception propagates.
                if (!string.IsNullOrWhiteSpace(vCourierUds) & vNone)
                {
                    lcWhereCond += string.Format(" And  TBLCDSLCOURIER.ccouriercode  in {0} ", ToSqlTextList(vCourierUds));
                }
                // The DRF number range applies whenever both bounds are given, whatever the three
                // flags are. It is trimmed and compared as text.
                if (!string.IsNullOrWhiteSpace(vDrfnoFrom) && !string.IsNullOrWhiteSpace(vDrfnoTo))
                {
                    lcWhereCond += string.Format(" And ( (TBLCDSLPHYSHARE.cdrfnumber)  >= '{0}' ", EscapeSqlText(vDrfnoFrom.Trim()));
                    lcWhereCond += string.Format(" And  (TBLCDSLPHYSHARE.cdrfnumber)  <= '{0}' )", EscapeSqlText(vDrfnoTo.Trim()));
                }
                // Physical share entries are inner joined to their courier and their client, so
                // entries with either one missing are left out. The window is on dispatch date and
                // includes both ends.
                sbSql.AppendLine("  select TBLCDSLPHYSHARE.dentrydate,  ");
                sbSql.AppendLine("  TBLCDSLPHYSHARE.ddispatchdate, ");
                sbSql.AppendLine("  TBLCDSLPHYSHARE.cdrfnumber, ");
                sbSql.AppendLine("  TBLCDSLPHYSHARE.ndrnnumber, ");
                sbSql.AppendLine("  TBLCDSLCOURIER.ccouriercode, ");
                sbSql.AppendLine("  TBLCDSLPHYSHARE.CINTERNALDOCUMENTID, ");
                sbSql.AppendLine("  TBLCDSLCOURIER.ccouriername, ");
                sbSql.AppendLine("  TBLCDSLPHYSHARE.cclientboid, ");
                sbSql.AppendLine("  TBLCDSLCLMAST.cclientname ");
                sbSql.AppendLine("  from TBLCDSLPHYSHARE, TBLCDSLCOURIER, TBLCDSLCLMAST ");
                sbSql.AppendLine("  where TBLCDSLPHYSHARE.ccouriercode = TBLCDSLCOURIER.ccouriercode ");
                sbSql.AppendLine(string.Format("  and TBLCDSLPHYSHARE.nFirmnumber =  {0} ", vFirmnumber));
                sbSql.AppendLine("   and TBLCDSLPHYSHARE.cclientboid = TBLCDSLCLMAST.cclientboid ");
                sbSql.AppendLine("   and TBLCDSLPHYSHARE.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                sbSql.AppendLine(string.Format(" and TBLCDSLPHYSHARE.ddispatchdate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                sbSql.AppendLine(string.Format(" and TBLCDSLPHYSHARE.ddispatchdate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                if (!string.IsNullOrWhiteSpace(lcWhereCond))
                {
                    sbSql.AppendLine(string.Format("{0}", lcWhereCond));
                }
                lcErrorMessage = "OK";
                return this.ExecuteDataTable(sbSql.ToString());
            }
            catch (Exception ex)
            {

                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + sbSql.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// For get drf ddl.
        /// </summary>
        public DataTable GetListForDrf(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vdrfno, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder sbSql = new StringBuilder();
            try
            {
                // Returns each distinct combination of firm, DRF number and courier dispatched in
                // the window, so a DRF sent through two couriers appears twice.
                sbSql.AppendLine("select distinct TBLCDSLPHYSHARE.nfirmnumber as nfirmnumber, ");
                sbSql.AppendLine("  TBLCDSLPHYSHARE.cdrfnumber as cdrfnumber,TBLCDSLCOURIER.ccouriercode as ccouriercode, ");
                sbSql.AppendLine("  TBLCDSLCOURIER.ccouriername as ccouriername ");
                sbSql.AppendLine("  from TBLCDSLCOURIER, TBLCDSLPHYSHARE");
                sbSql.AppendLine("  where TBLCDSLPHYSHARE.ccouriercode = TBLCDSLCOURIER.ccouriercode ");
                sbSql.AppendLine(string.Format("  and TBLCDSLPHYSHARE.nFirmnumber =  {0} ", vFirmnumber));
                sbSql.AppendLine(string.Format(" and TBLCDSLPHYSHARE.ddispatchdate >= to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy")));
                sbSql.AppendLine(string.Format(" and TBLCDSLPHYSHARE.ddispatchdate <= to_date('{0}','dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy")));
                // A non-blank vdrfno narrows the list to that exact DRF number, escaped but not
                // trimmed.
                if (!string.IsNullOrWhiteSpace(vdrfno))
                {
                    sbSql.AppendLine(string.Format("and TBLCDSLPHYSHARE.cdrfnumber = '{0}' ", EscapeSqlText(vdrfno)));
                }
                

                lcErrorMessage = "OK";
                return this.ExecuteDataTable(sbSql.ToString());
            }
            catch (Exception ex)
            {

                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + sbSql.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// For courier documents.
        /// </summary>
        public DataTable GetDataForCourier(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vCourierCode, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Lists courier document rows entered in the window, adding the courier name, document
            // description and POD status description. A non-blank vCourierCode narrows the list to
            // one courier.
            StringBuilder sbSql = new StringBuilder();
            string lcWhereCond = string.Empty;
            try
            {
                if (!string.IsNullOrWhiteSpace(vCourierCode))
                {
                    lcWhereCond += string.Format(" And  TBLCDSLCOURIER.ccouriercode = '{0}' ", EscapeSqlText(vCourierCode));
                }
                // AppendFormat without line breaks builds one long line. Each fragment starts with
                // a space so that keywords stay apart.
                sbSql.AppendFormat("select TBLCDSLCOURIERDOC.NFIRMNUMBER,TBLCDSLCOURIERDOC.NLOTNO,TBLCDSLCOURIERDOC.NSUBTRANSACTION, ");
                sbSql.AppendFormat(" TBLCDSLCOURIERDOC.DENTRYDATE,TBLCDSLCOURIERDOC.CCOURIERCODE,TBLCDSLCOURIER.ccouriername,TBLCDSLCOURIERDOC.CTYPE,TBLCDSLCOURIERDOC.CTYPEID, ");
                sbSql.AppendFormat(" TBLCDSLCOURIERDOC.NDOCUMENTCODE,TBLCDSLDOCUMENT.cdocumentdesc,TBLCDSLCOURIERDOC.CSEARCHKEY,TBLCDSLCOURIERDOC.CREMARK, ");
                sbSql.AppendFormat(" TBLCDSLCOURIERDOC.CPODCODE,TBLCDSLCOURIERDOC.DPODDATE,TBLCDSLCOURIERDOC.NPODSTATUS,TBLCDSLPODSTATUS.Cpodstatusdesc, ");
                sbSql.AppendFormat(" TBLCDSLCOURIERDOC.CPODSTATUSREMARK,TBLCDSLCOURIERDOC.DPODSTATUSDATE,TBLCDSLCOURIERDOC.COPERATOR,TBLCDSLCOURIERDOC.DMODIFYDATE,CINOUTFLAG ");
                sbSql.AppendFormat("  from TBLCDSLCOURIERDOC,TBLCDSLCLMAST,tblcdslbrmast,TBLCDSLFAMILY,TBLCDSLPODSTATUS,TBLCDSLDOCUMENT,TBLCDSLCOURIER   ");
                sbSql.AppendFormat("  where TBLCDSLCOURIERDOC.nfirmnumber=TBLCDSLCLMAST.nfirmnumber(+) ");
                // Ctypeid may name a client, a branch or a family. It is right-padded with spaces
                // to each key's width, 16 for the BO id and 10 for branch and family codes, and
                // outer joined to all three; tables that do not match give nulls.
                sbSql.AppendFormat("  and rpad(TBLCDSLCOURIERDOC.Ctypeid,16,' ')=TBLCDSLCLMAST.cclientboid(+) ");
                sbSql.AppendFormat("  and  TBLCDSLCOURIERDOC.Ccouriercode=TBLCDSLCOURIER.Ccouriercode(+) ");
                sbSql.AppendFormat("  and TBLCDSLCOURIERDOC.nfirmnumber=tblcdslbrmast.nfirmnumber(+) ");
                sbSql.AppendFormat("  and rpad(TBLCDSLCOURIERDOC.Ctypeid,10,' ')=tblcdslbrmast.cbranchcode(+) ");
                sbSql.AppendFormat("  and TBLCDSLCOURIERDOC.nfirmnumber=TBLCDSLFAMILY.nfirmnumber(+) ");
                sbSql.AppendFormat("  and rpad(TBLCDSLCOURIERDOC.Ctypeid,10,' ')=TBLCDSLFAMILY.cfamilycode(+) ");
                sbSql.AppendFormat("  and TBLCDSLCOURIERDOC.NPODSTATUS=TBLCDSLPODSTATUS.NPODSTATUS(+) ");
                // The document join has no (+), so a courier document whose code has no
                // TBLCDSLDOCUMENT row is not returned.
                sbSql.AppendFormat("  and TBLCDSLCOURIERDOC.NDOCUMENTCODE=TBLCDSLDOCUMENT.NDOCUMENTCODE ");
                // Entry dates are bounded on both ends in day/month/year text, matching the
                // to_date mask.
                sbSql.AppendFormat("  and TBLCDSLCOURIERDOC.DENTRYDATE>=to_date('{0}','dd/MM/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                sbSql.AppendFormat("  and TBLCDSLCOURIERDOC.DENTRYDATE<=to_date('{0}','dd/MM/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                sbSql.AppendFormat("  and TBLCDSLCOURIERDOC.nfirmnumber = {0} ", vFirmnumber);
                // The courier filter follows the fixed conditions. It is added with AppendLine
                // while the rest of the text has no newlines, which does not change the query.
                if (!string.IsNullOrWhiteSpace(lcWhereCond))
                {
                    sbSql.AppendLine(string.Format("{0}", lcWhereCond));
                }
                lcErrorMessage = "OK";
                return this.ExecuteDataTable(sbSql.ToString());
            }
            catch (Exception ex)
            {

                // As in the other methods, the message is overwritten, the query is added when
                // lbReturnError is set, and the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + sbSql.ToString();
                }
                throw;
            }
        }

    }

}
