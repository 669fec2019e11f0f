/*
 * Builds and runs one Oracle query that returns, for each selected client account of a firm, the
 * ledger balance up to an as-on day and twelve amounts cut at caller-supplied day counts,
 * optionally with the value of the client's holdings. The single method works out the cut-off
 * dates in C#. It then picks one of three SQL shapes, testing vIsNewCheck first and then
 * vIsonbalance. Each shape starts with the clparameter and clexposure CTEs, adds a claging CTE and
 * a final select, and passes the text to the inherited ExecuteDataTable. Every value, including
 * dates written as dd/MM/yyyy text, is spliced into the SQL, so the quote doubling and the
 * operator whitelist at the top are what keep the literals well formed. The ref lcErrorMessage
 * reports OK or a stack trace, with the query text appended when lbReturnError is true.
 */
using System;
using System.Data;
using System.Globalization;
using System.Data.Common;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;

using TelraVio;
using Ionic.Zip;
using System.Net.Mail;
using System.Net.Mime;


namespace TelraVio
{
    /// <summary>
    /// Inherits ValidateConnection, whose ExecuteDataTable runs the finished SQL text. The class
    /// declares no fields, so each call builds its query from its own arguments alone and two calls
    /// share no state.
    /// </summary>
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Returns one DataTable row per selected client account. vFromdate is the as-on day,
        /// called D below, and vDatePeriod1 to vDatePeriod12 are day counts back from D; the
        /// buckets read as consecutive age bands only when those counts rise from 1 to 12.
        /// vDebitCreditOption and vSelectionFlag are read by their first character only and must be
        /// non-empty, or Substring throws inside the try. vAmount and vAmountfilter affect only the
        /// branch taken when vIsNewCheck and vIsonbalance are both false. vHolddate and vMrkdate
        /// are read only when vIsHoldValue is true.
        /// </summary>
        public System.Data.DataTable GetDataForDebitCreditAging(long vFirmnumber, DateTime vFromdate, string vFinancialyear, long vDatePeriod1, long vDatePeriod2, long vDatePeriod3, long vDatePeriod4, long vDatePeriod5, long vDatePeriod6, long vDatePeriod7, long vDatePeriod8, long vDatePeriod9, long vDatePeriod10, long vDatePeriod11, long vDatePeriod12, string vBranchcode, string vFamilycode, string vDebitCreditOption, string vSelectionFlag,  string vAmountfilter, double? vAmount, bool vIsonbalance,bool vIsNewCheck, string vPreviewsYear, DateTime vHolddate,DateTime vMrkdate,bool vIsHoldValue,  ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Collects the whole statement. Every branch appends to this one builder, and the
            // catch reads it back, so a failure part-way through building can still be reported
            // with the text produced so far.
            StringBuilder lsSqlSmt = new StringBuilder();
            // Stays empty unless the selection flag starts with N and a branch or family code is
            // given. Each fragment it receives begins with ' and ', so it can be pasted after any
            // existing WHERE condition without further joining words.
            string lsFilterQuery = string.Empty;
            // Doubling single quotes lets a year value that contains a quote sit inside '...'
            // without ending the literal. A null year becomes an empty string here, so the
            // single-year filter still forms valid SQL rather than throwing on Replace.
            string lsFinancialyear = (vFinancialyear ?? string.Empty).Replace("'", "''");
            // Kept null when vPreviewsYear is null because the later checks test vPreviewsYear
            // itself. Only null picks the single-year filter; any non-null value, even a blank
            // one, picks the two-year OR form with that value as the earlier year.
            string lsPreviewsYear = vPreviewsYear == null ? null : vPreviewsYear.Replace("'", "''");
            // The comparison used by the amount filter. Trimming lets ' >= ' pass the check below
            // as '>=', and a null filter becomes an empty string so the check can run without a
            // null test.
            string lsAmountOperator = vAmountfilter == null ? string.Empty : vAmountfilter.Trim();
            // Only the seven listed comparison tokens may reach the SQL text. Anything else,
            // including an empty string, '=>' or 'like', is replaced by '=', so the HAVING clause
            // always receives a valid operator.
            if (Array.IndexOf(new[] { "=", "<", ">", "<=", ">=", "<>", "!=" }, lsAmountOperator) < 0)
            {
                lsAmountOperator = "=";
            }
            // Everything from the date arithmetic to execution sits in this try, so a Substring on
            // an empty option string, an AddDays result outside the DateTime range, or a database
            // error all end in the catch at the bottom.
            try
            {
                // Default cut-offs, used unless vIsNewCheck replaces them. ldRangeFrom is D+1, and
                // every ledger condition compares with '<', so entries dated on D itself are
                // included.
                var ldRangeFrom = vFromdate.AddDays(1);
                // ldRangeToN is D minus periodN. The credit sums compare with '>', so they take
                // credits dated D-periodN+1 through D; with vDatePeriod1 = 30 that is the last 30
                // days, counting D.
                var ldRangeTo1 = vFromdate.AddDays(-vDatePeriod1);
                var ldRangeTo2 = vFromdate.AddDays(-vDatePeriod2);
                var ldRangeTo3 = vFromdate.AddDays(-vDatePeriod3);
                var ldRangeTo4 = vFromdate.AddDays(-vDatePeriod4);
                var ldRangeTo5 = vFromdate.AddDays(-vDatePeriod5);
                var ldRangeTo6 = vFromdate.AddDays(-vDatePeriod6);
                var ldRangeTo7 = vFromdate.AddDays(-vDatePeriod7);
                var ldRangeTo8 = vFromdate.AddDays(-vDatePeriod8);
                var ldRangeTo9 = vFromdate.AddDays(-vDatePeriod9);
                var ldRangeTo10 = vFromdate.AddDays(-vDatePeriod10);
                var ldRangeTo11 = vFromdate.AddDays(-vDatePeriod11);
                // Each of the twelve cut-offs is computed independently from D, so the order of
                // the periods is not checked; a smaller vDatePeriod5 than vDatePeriod4 simply
                // gives an earlier-ending window for bucket 5.
                var ldRangeTo12 = vFromdate.AddDays(-vDatePeriod12);
                // ldRangeFromToN is one day after ldRangeToN, namely D-periodN+1, and the
                // cumulative sums compare with '<'. They therefore take entries dated on or before
                // D-periodN: with vDatePeriod1 = 30, an entry 30 days old counts and one 29 days
                // old falls into the credit window instead.
                var ldRangeFromTo1 = vFromdate.AddDays(-vDatePeriod1+1);
                var ldRangeFromTo2 = vFromdate.AddDays(-vDatePeriod2 + 1);
                var ldRangeFromTo3 = vFromdate.AddDays(-vDatePeriod3 + 1);
                var ldRangeFromTo4 = vFromdate.AddDays(-vDatePeriod4 + 1);
                var ldRangeFromTo5 = vFromdate.AddDays(-vDatePeriod5 + 1);
                var ldRangeFromTo6 = vFromdate.AddDays(-vDatePeriod6 + 1);
                var ldRangeFromTo7 = vFromdate.AddDays(-vDatePeriod7 + 1);
                var ldRangeFromTo8 = vFromdate.AddDays(-vDatePeriod8 + 1);
                var ldRangeFromTo9 = vFromdate.AddDays(-vDatePeriod9 + 1);
                var ldRangeFromTo10 = vFromdate.AddDays(-vDatePeriod10 + 1);
                var ldRangeFromTo11 = vFromdate.AddDays(-vDatePeriod11 + 1);
                // Zero or negative periods are not rejected. vDatePeriod12 = 0 gives
                // ldRangeFromTo12 = D+1, so the twelfth cumulative sum would cover every entry the
                // query reads.
                var ldRangeFromTo12 = vFromdate.AddDays(-vDatePeriod12 + 1);

                //filter branch and family code
                if (vSelectionFlag.Substring(0, 1) == "N")
                {
                    // Reached only when vSelectionFlag starts with N; any other first letter
                    // leaves lsFilterQuery empty and the report spans all branches and families. A
                    // blank or whitespace code adds nothing instead of matching blank branches.
                    if (!string.IsNullOrWhiteSpace(vBranchcode))
                    {
                        // Oracle table names are not case sensitive, so TBLCDSLCLMAST here matches
                        // the tblcdslclmast and TBLCDSLCLMAST references in each branch's FROM
                        // list. The code is quote-doubled like the year values.
                        lsFilterQuery += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranchcode.Replace("'", "''"));
                    }
                    // Tested separately from the branch code: with both codes set the two
                    // fragments combine with AND, so a client must belong to that branch and that
                    // family.
                    if (!string.IsNullOrWhiteSpace(vFamilycode))
                    {
                        lsFilterQuery += string.Format(" and TBLCDSLCLMAST.cfamilycode = '{0}' ", vFamilycode.Replace("'", "''"));
                    }
                }

                // New-check mode is tested before vIsonbalance, so when vIsNewCheck is true both
                // vIsonbalance and the amount arguments are ignored. In this mode the balance side
                // decides how recent credits are applied, and for debits adjacent cumulative
                // figures are subtracted into separate bands.
                if (vIsNewCheck)
                {
                    // ldRangeFrom becomes D instead of D+1, so entries dated on D drop out and D-1
                    // is the last day counted by every sum in this branch.
                    ldRangeFrom = vFromdate;
                    // Every credit cut-off moves one day earlier. With vDatePeriod1 = 30,
                    // ldRangeTo1 is D-31 and the credit sum covers D-30 through D-1, still 30 days
                    // because D itself is now excluded.
                    ldRangeTo1 = vFromdate.AddDays(-vDatePeriod1 - 1);
                    ldRangeTo2 = vFromdate.AddDays(-vDatePeriod2 - 1);
                    ldRangeTo3 = vFromdate.AddDays(-vDatePeriod3 - 1);
                    ldRangeTo4 = vFromdate.AddDays(-vDatePeriod4 - 1);
                    ldRangeTo5 = vFromdate.AddDays(-vDatePeriod5 - 1);
                    ldRangeTo6 = vFromdate.AddDays(-vDatePeriod6 - 1);
                    ldRangeTo7 = vFromdate.AddDays(-vDatePeriod7 - 1);
                    ldRangeTo8 = vFromdate.AddDays(-vDatePeriod8 - 1);
                    ldRangeTo9 = vFromdate.AddDays(-vDatePeriod9 - 1);
                    ldRangeTo10 = vFromdate.AddDays(-vDatePeriod10 - 1);
                    ldRangeTo11 = vFromdate.AddDays(-vDatePeriod11 - 1);
                    ldRangeTo12 = vFromdate.AddDays(-vDatePeriod12 - 1);
                    // ldRangeFromToN becomes D-periodN, so the cumulative sum takes entries dated
                    // on or before D-periodN-1. With vDatePeriod1 = 30, an entry must be at least
                    // 31 days before D, which is 30 days before the last counted day D-1.
                    ldRangeFromTo1 = vFromdate.AddDays(-vDatePeriod1);
                    ldRangeFromTo2 = vFromdate.AddDays(-vDatePeriod2);
                    ldRangeFromTo3 = vFromdate.AddDays(-vDatePeriod3);
                    ldRangeFromTo4 = vFromdate.AddDays(-vDatePeriod4);
                    ldRangeFromTo5 = vFromdate.AddDays(-vDatePeriod5);
                    ldRangeFromTo6 = vFromdate.AddDays(-vDatePeriod6);
                    ldRangeFromTo7 = vFromdate.AddDays(-vDatePeriod7);
                    ldRangeFromTo8 = vFromdate.AddDays(-vDatePeriod8);
                    ldRangeFromTo9 = vFromdate.AddDays(-vDatePeriod9);
                    ldRangeFromTo10 = vFromdate.AddDays(-vDatePeriod10);
                    ldRangeFromTo11 = vFromdate.AddDays(-vDatePeriod11);
                    // After these assignments the two windows are again complementary: for each N,
                    // an entry before D falls either in the cumulative sum or, if it is a credit,
                    // in the credit sum, never both.
                    ldRangeFromTo12 = vFromdate.AddDays(-vDatePeriod12);

                    // clparameter reads the firm's parameter row, replacing a null flag with 'Y'.
                    // When vIsHoldValue is true it feeds the rate lookup; a firm with no parameter
                    // row leaves the rate CTE empty, so nfreebal and namount come back null for
                    // every client.
                    lsSqlSmt.AppendLine(" with clparameter as                                                                ");
                    lsSqlSmt.AppendLine("  (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,                ");
                    lsSqlSmt.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,              ");
                    lsSqlSmt.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate              ");
                    lsSqlSmt.AppendLine("     from TBLCDSLPARAMETER                                                          ");
                    // AppendFormat adds no line break, so the leading spaces of the next fragment
                    // are what keep '),' apart from the next CTE name.
                    lsSqlSmt.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0} ), ", vFirmnumber);

                    if (vIsHoldValue) // if (vIsHoldValue)
                    {
                        // isindetails lists each ISIN held anywhere in the firm on vHolddate
                        // exactly once, so the rate lookup below runs once per ISIN rather than
                        // once per client holding.
                        lsSqlSmt.AppendLine("    isindetails as             ");
                        lsSqlSmt.AppendLine("    (select TBLCDSLBOHOLDINGNEW.cisincode      ");
                        lsSqlSmt.AppendLine("      from TBLCDSLBOHOLDINGNEW                 ");
                        lsSqlSmt.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                        // Dates are written as dd/MM/yyyy text and read back by to_date with the
                        // matching mask; changing one of the two format strings without the other
                        // would swap day and month or fail to parse.
                        lsSqlSmt.AppendFormat("    and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("      group by TBLCDSLBOHOLDINGNEW.cisincode),  ");

                        // tblclosingrate pairs each ISIN with the value that getrate() returns on
                        // the object produced by dpcdsl.newclosingrate, given the ISIN, vMrkdate
                        // and the two clparameter flags. The cross join with clparameter yields
                        // one row per ISIN per parameter row.
                        lsSqlSmt.AppendLine("   tblclosingrate as                ");
                        lsSqlSmt.AppendLine("   (select isindetails.cisincode,  ");
                        lsSqlSmt.AppendFormat("  dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/MM/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate)  ", vMrkdate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("    .getrate() as nclosingrate        ");
                        lsSqlSmt.AppendLine("    from isindetails, clparameter),        ");

                        // holdingvalue multiplies each ISIN's firm-wide quantity on vHolddate by
                        // its rate and sums the products into a single figure with no client
                        // column.
                        lsSqlSmt.AppendLine("  holdingvalue as      ");
                        lsSqlSmt.AppendLine("  (select sum(isinholding.ntotalholdingqty * tblclosingrate.nclosingrate) as totalholdingvalue ");
                        lsSqlSmt.AppendLine("     from tblclosingrate,      ");
                        lsSqlSmt.AppendLine("          (select TBLCDSLBOHOLDINGNEW.cisincode, sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as ntotalholdingqty  ");
                        lsSqlSmt.AppendLine("              from TBLCDSLBOHOLDINGNEW  ");
                        lsSqlSmt.AppendFormat("             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("             group by TBLCDSLBOHOLDINGNEW.cisincode) isinholding  ");
                        lsSqlSmt.AppendLine("    where isinholding.cisincode = tblclosingrate.cisincode),  ");

                        // clexposure gives each client's total quantity and quantity-times-rate
                        // value on vHolddate. An ISIN whose rate is null adds nothing to namount,
                        // because SUM skips null products, yet its quantity still counts in
                        // nfreebal.
                        lsSqlSmt.AppendLine(" clexposure as  ");
                        lsSqlSmt.AppendLine("  (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid, ");
                        lsSqlSmt.AppendLine("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nfreebal, ");
                        lsSqlSmt.AppendLine("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate) as namount ");
                        lsSqlSmt.AppendLine("     from TBLCDSLBOHOLDINGNEW, tblclosingrate ");
                        lsSqlSmt.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("      and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode           ");
                        lsSqlSmt.AppendLine("    group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid),  ");
                    }
                    else // if (vIsHoldValue)
                    {
                        // Without hold values, clexposure is a single row from dual with the same
                        // four columns, so the final select and its outer join stay valid. Its
                        // cclientboid of one space matches no ordinary client code, leaving
                        // nfreebal and namount null on each report row.
                        lsSqlSmt.AppendLine(" clexposure as  ");
                        lsSqlSmt.AppendFormat("  (select {0} as nfirmnumber, ' ' as cclientboid, ", vFirmnumber);
                        lsSqlSmt.AppendLine("          0 as nfreebal, ");
                        lsSqlSmt.AppendLine("          0 as namount ");
                        lsSqlSmt.AppendLine("     from dual ), ");
                    } // if (vIsHoldValue)

                    // tblAgeing computes, per firm and account, the raw sums that claging
                    // reshapes: the overall balance, twelve cumulative net debits up to each
                    // cut-off, and twelve negated sums of recent credits.
                    lsSqlSmt.AppendLine(" tblAgeing as                                                                                          ");
                    lsSqlSmt.AppendLine("  (Select tblledger.nfirmnumber,                                                                                       ");
                    lsSqlSmt.AppendLine("          tblLedger.caccountcode as cClientcode,                                                                       ");
                  
                    // The WHERE clause already keeps only entries before ldRangeFrom, so this CASE
                    // always takes its first arm and nCurrbalance is the net of all rows read. A
                    // positive value means net debit, a negative one net credit.
                    lsSqlSmt.AppendLine("          Sum(case                                                                                                     ");
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') then ", ldRangeFrom.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                  ");
                    lsSqlSmt.AppendLine("                else                                                                                                     ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                    ");
                    lsSqlSmt.AppendLine("              end) as nCurrbalance,                                                                                      ");
                  

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                       ");
                    // Cumulative net for the first cut-off: debits minus credits of entries older
                    // than the cut-off. With vDatePeriod1 = 30 only entries dated D-31 or earlier
                    // count.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate <  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo1.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                   ");
                    lsSqlSmt.AppendLine("                else                                                                                                      ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                     ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr1,                                                                                     ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                        ");
                    // Second cumulative. With vDatePeriod2 = 60 only entries on or before D-61
                    // count, so for ascending periods every entry in this sum is also in the
                    // first.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo2.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                   ");
                    lsSqlSmt.AppendLine("                else                                                                                                      ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                     ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr2,                                                                                     ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                        ");
                    // Third cumulative; with vDatePeriod3 = 90 it covers entries up to D-91. An
                    // entry dated exactly D-91 counts here, while one dated D-90 belongs only to
                    // the shorter-period sums.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo3.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                    ");
                    lsSqlSmt.AppendLine("                else                                                                                                       ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                      ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr3,                                                                                      ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                         ");
                    // Fourth cumulative; with vDatePeriod4 = 120 the last included day is D-121.
                    // Debits and credits are netted together, so an old payment lowers this figure
                    // as much as an old charge raises it.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo4.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                      ");
                    lsSqlSmt.AppendLine("                else                                                                                                         ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                        ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr4,                                                                                        ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                           ");
                    // Fifth cumulative; with vDatePeriod5 = 150 the last included day is D-151. If
                    // no entries are that old the sum is 0.00 rather than null, because every row
                    // contributes the else arm.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate <  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo5.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                      ");
                    lsSqlSmt.AppendLine("                else                                                                                                         ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                        ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr5,                                                                                        ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                           ");
                    // Sixth cumulative; with vDatePeriod6 = 180 the last included day is D-181. A
                    // client with 500 debited 200 days before D and 200 credited 190 days before
                    // gets 300 here.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo6.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                     ");
                    lsSqlSmt.AppendLine("                else                                                                                                        ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                       ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr6,                                                                                       ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                          ");
                    // Seventh cumulative; with vDatePeriod7 = 210 the last included day is D-211.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo7.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                      ");
                    lsSqlSmt.AppendLine("                else                                                                                                         ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                        ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr7,                                                                                        ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                           ");
                    // Eighth cumulative; with vDatePeriod8 = 240 the last included day is D-241.
                    // Equal periods, such as vDatePeriod8 equal to vDatePeriod7, give equal sums
                    // here, and the debit layout then shows 0 for the earlier of the two bands.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo8.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                       ");
                    lsSqlSmt.AppendLine("                else                                                                                                          ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                         ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr8,                                                                                         ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                            ");
                    // Ninth cumulative; with vDatePeriod9 = 270 the last included day is D-271.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo9.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                         ");
                    lsSqlSmt.AppendLine("                else                                                                                                            ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                           ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr9,                                                                                           ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                              ");
                    // Tenth cumulative; with vDatePeriod10 = 300 the last included day is D-301.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo10.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                        ");
                    lsSqlSmt.AppendLine("                else                                                                                                           ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                          ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr10,                                                                                         ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                             ");
                    // Eleventh cumulative; with vDatePeriod11 = 330 the last included day is
                    // D-331.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo11.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                        ");
                    lsSqlSmt.AppendLine("                else                                                                                                           ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                          ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr11,                                                                                         ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                             ");
                    // Twelfth and oldest cumulative; with vDatePeriod12 = 360 the last included
                    // day is D-361. Entries older than this remain in every cumulative, and in the
                    // debit layout they end up in bucket 12.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo12.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 tblLedger.nledgerdebitamt - tblLedger.nledgercreditamt                                                          ");
                    lsSqlSmt.AppendLine("                else                                                                                                             ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                            ");
                    lsSqlSmt.AppendLine("              end) as nNetFinaldrcr12,                                                                                           ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                               ");
                    // Credits only, sign flipped, dated after ldRangeTo1 and, through the WHERE,
                    // before D. With vDatePeriod1 = 30 that is D-30 to D-1. Debits in the same
                    // window are ignored, so a charge and a payment in that window do not cancel
                    // here.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo1.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                                                ");
                    lsSqlSmt.AppendLine("                else                                                                                                              ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                             ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr1,                                                                                              ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                                ");
                    // Credits of the last vDatePeriod2 days, negated. With 60 that is D-60 to D-1,
                    // so for ascending periods this value includes every credit in the first
                    // window.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo2.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                                          ");
                    lsSqlSmt.AppendLine("                else                                                                                                        ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                       ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr2,                                                                                        ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                          ");
                    // Credits of the last vDatePeriod3 days; with 90, a payment of 250 dated D-75
                    // and one of 100 dated D-10 give -350.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo3.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                                   ");
                    lsSqlSmt.AppendLine("                else                                                                                                 ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr3,                                                                                 ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                   ");
                    // Credits of the last vDatePeriod4 days; with 120 the window is D-120 to D-1.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo4.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                                           ");
                    lsSqlSmt.AppendLine("                else                                                                                                         ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                        ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr4,                                                                                         ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                           ");
                    // Credits of the last vDatePeriod5 days; with 150 the window is D-150 to D-1.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo5.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                                            ");
                    lsSqlSmt.AppendLine("                else                                                                                                          ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                         ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr5,                                                                                          ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                            ");
                    // Credits of the last vDatePeriod6 days; with 180 the window is D-180 to D-1.
                    // A credit dated D-181 is not here but is inside the sixth cumulative.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo6.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                                             ");
                    lsSqlSmt.AppendLine("                else                                                                                                           ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                          ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr6,                                                                                           ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                             ");
                    // Credits of the last vDatePeriod7 days; with 210 the window is D-210 to D-1.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo7.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                                             ");
                    lsSqlSmt.AppendLine("                else                                                                                                           ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                                          ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr7,                                                                                           ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                                             ");
                    // Credits of the last vDatePeriod8 days; with 240 the window is D-240 to D-1.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo8.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                        ");
                    lsSqlSmt.AppendLine("                else                                                                                      ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                     ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr8,                                                                      ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                        ");
                    // Credits of the last vDatePeriod9 days; with 270 the window is D-270 to D-1.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo9.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                            ");
                    lsSqlSmt.AppendLine("                else                                                                                          ");
                    lsSqlSmt.AppendLine("                 0.00                                                                                         ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr9,                                                                          ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                                            ");
                    // Credits of the last vDatePeriod10 days; with 300 the window is D-300 to D-1.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo10.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                             ");
                    lsSqlSmt.AppendLine("                else                                                                           ");
                    lsSqlSmt.AppendLine("                 0.00                                                                          ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr10,                                                          ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                             ");
                    // Credits of the last vDatePeriod11 days; with 330 the window is D-330 to D-1.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo11.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                               ");
                    lsSqlSmt.AppendLine("                else                                                                             ");
                    lsSqlSmt.AppendLine("                 0.00                                                                            ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr11,                                                            ");

                    lsSqlSmt.AppendLine("          Sum(case                                                                               ");
                    // Credits of the last vDatePeriod12 days; with 360 the window is D-360 to D-1,
                    // the widest of the twelve when periods ascend.
                    lsSqlSmt.AppendFormat("                When tblLedger.dledgerdate >  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo12.ToString("dd/MM/yyyy"));
                    lsSqlSmt.AppendLine("                 (tblLedger.nledgercreditamt * -1)                                                  ");
                    lsSqlSmt.AppendLine("                else                                                                                ");
                    lsSqlSmt.AppendLine("                 0.00                                                                               ");
                    lsSqlSmt.AppendLine("              end) as nNetOnlydrcr12,                                                               ");
                    lsSqlSmt.AppendLine("          0 as nInactive                                                                            ");
                    // Inner join to the client master, so ledger rows whose account has no master
                    // row under the same firm are dropped. It also brings TBLCDSLCLMAST into scope
                    // for the branch and family fragment.
                    lsSqlSmt.AppendLine("     From tblcdslLedger tblLedger ,tblcdslclmast                                                                  ");
                    lsSqlSmt.AppendLine("    Where  tblledger.nfirmnumber=tblcdslclmast.nfirmnumber and tblledger.caccountcode=tblcdslclmast.cclientboid ");
                    // Entries with NENTRYCODE 99 are left out of every sum in this branch.
                    lsSqlSmt.AppendLine("   and tblLedger.NENTRYCODE <> 99 ");
                    lsSqlSmt.AppendLine(string.Format(" And tblLedger.nfirmnumber = {0} ", vFirmnumber));
                    // Upper date bound for all sums; with ldRangeFrom = D it keeps entries dated D
                    // out of the balance as well as the buckets.
                    lsSqlSmt.AppendLine(string.Format(" And dledgerdate < To_date('{0}', 'DD/MM/YYYY') ", ldRangeFrom.ToString("dd/MM/yyyy")));

                    // With a previous year given, rows of that year count whatever their entry
                    // code, while rows of vFinancialyear count only when Nentrycode is not 1; the
                    // previous year fills the first placeholder. Otherwise only rows of
                    // vFinancialyear count.
                    if (vPreviewsYear != null)
                    {
                        lsSqlSmt.AppendLine(string.Format(" And (Cfinancialyear = '{0}' Or (Cfinancialyear = '{1}' And Nentrycode != 1)) ", lsPreviewsYear, lsFinancialyear));
                    }
                    else
                    {
                        lsSqlSmt.AppendLine(string.Format(" And cfinancialyear = '{0}' ", lsFinancialyear));
                    }

                    // The fragment starts with ' and ', so it extends the WHERE above; it has to
                    // be appended before the GROUP BY that follows.
                    if (!string.IsNullOrWhiteSpace(lsFilterQuery))
                    {
                        lsSqlSmt.AppendFormat("{0}", lsFilterQuery);
                    }

                    // One tblAgeing row per firm and account. The trailing comma means another CTE
                    // must follow, which is why this branch needs vDebitCreditOption to start with
                    // D, C or A: only those letters define claging.
                    lsSqlSmt.AppendLine("   group by tblledger.nfirmnumber, tblLedger.caccountcode),               ");

                    // Debit layout: each bucket is reduced by recent credits and then turned from
                    // a cumulative figure into the amount lying between two adjacent cut-offs.
                    if (vDebitCreditOption.Substring(0, 1) == "D")
                    {
                        lsSqlSmt.AppendLine(" claging as ( select                                                       ");
                        lsSqlSmt.AppendLine("        tblAgeing.nfirmnumber,                                             ");
                        lsSqlSmt.AppendLine("        tblAgeing.cClientcode As Accoutcode,                               ");

                        lsSqlSmt.AppendLine("        tblAgeing.nCurrbalance as nCurrbalance,                            ");
                        // Adjusted cumulative A(n): 0 if the cumulative is negative; cumulative
                        // plus recent credits when those credits are negative, the cumulative
                        // positive and the total still positive; the cumulative itself when recent
                        // credits are zero or more; otherwise 0. Bucket 1 is Greatest(A(1) - A(2),
                        // 0). With periods 30 and 60: 600 debited 70 days ago, 400 debited 40 days
                        // ago and 300 credited 10 days ago give A(1) = 1000 - 300 = 700 and A(2) =
                        // 600 - 300 = 300, so bucket 1 is 400.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                     ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr1 < 0 then                  ");
                        lsSqlSmt.AppendLine("                    0                                                      ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr1 < 0 and tblAgeing.nNetFinaldrcr1 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr1 + tblAgeing.nNetonlydrcr1) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr1 + tblAgeing.nNetonlydrcr1                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr1 > 0 and tblAgeing.nNetOnlydrcr1 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr1                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr2 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr2 < 0 and tblAgeing.nNetFinaldrcr2 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr2 + tblAgeing.nNetonlydrcr2) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr2 + tblAgeing.nNetonlydrcr2                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr2 > 0 and tblAgeing.nNetOnlydrcr2 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr2                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr1,                                                         ");

                        // Bucket 2 is A(2) minus A(3), floored at zero. Continuing the example
                        // with a third period of 90 and nothing older than 90 days, A(3) is 0 and
                        // bucket 2 is 300, so buckets 1 and 2 add back to A(1) = 700.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr2 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr2 < 0 and tblAgeing.nNetFinaldrcr2 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr2 + tblAgeing.nNetonlydrcr2) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr2 + tblAgeing.nNetonlydrcr2                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr2 > 0 and tblAgeing.nNetOnlydrcr2 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr2                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr3 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr3 < 0 and tblAgeing.nNetFinaldrcr3 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr3 + tblAgeing.nNetonlydrcr3) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr3 + tblAgeing.nNetonlydrcr3                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr3 > 0 and tblAgeing.nNetOnlydrcr3 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr3                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr2,                                                         ");

                        // Bucket 3 is A(3) minus A(4). The floor matters when a later adjusted
                        // figure exceeds an earlier one, which can happen when periods do not
                        // ascend: A(3) 100 and A(4) 250 give 0 rather than -150.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr3 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr3 < 0 and tblAgeing.nNetFinaldrcr3 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr3 + tblAgeing.nNetonlydrcr3) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr3 + tblAgeing.nNetonlydrcr3                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr3 > 0 and tblAgeing.nNetOnlydrcr3 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr3                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr4 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr4 < 0 and tblAgeing.nNetFinaldrcr4 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr4 + tblAgeing.nNetonlydrcr4) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr4 + tblAgeing.nNetonlydrcr4                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr4 > 0 and tblAgeing.nNetOnlydrcr4 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr4                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr3,                                                         ");

                        // Bucket 4 from periods 4 and 5. A credit larger than all debits older
                        // than period 4 makes A(4) 0 through the else arm: a cumulative of 200
                        // with recent credits of -500 totals -300, which fails the positive test.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr4 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr4 < 0 and tblAgeing.nNetFinaldrcr4 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr4 + tblAgeing.nNetonlydrcr4) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr4 + tblAgeing.nNetonlydrcr4                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr4 > 0 and tblAgeing.nNetOnlydrcr4 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr4                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr5 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr5 < 0 and tblAgeing.nNetFinaldrcr5 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr5 + tblAgeing.nNetonlydrcr5) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr5 + tblAgeing.nNetonlydrcr5                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr5 > 0 and tblAgeing.nNetOnlydrcr5 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr5                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr4,                                                         ");

                        // Bucket 5 from periods 5 and 6. A cumulative of exactly 0 fails the first
                        // three arms and gives A(5) = 0, so an account with nothing older than
                        // period 5 contributes nothing here regardless of recent credits.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr5 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr5 < 0 and tblAgeing.nNetFinaldrcr5 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr5 + tblAgeing.nNetonlydrcr5) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr5 + tblAgeing.nNetonlydrcr5                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr5 > 0 and tblAgeing.nNetOnlydrcr5 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr5                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr6 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr6 < 0 and tblAgeing.nNetFinaldrcr6 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr6 + tblAgeing.nNetonlydrcr6) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr6 + tblAgeing.nNetonlydrcr6                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr6 > 0 and tblAgeing.nNetOnlydrcr6 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr6                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr5,                                                         ");

                        // Bucket 6 from periods 6 and 7. A negative cumulative, such as -50 left
                        // by an old overpayment, makes A(6) 0, so it is not subtracted from bucket
                        // 5 and does not shrink any younger band.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr6 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr6 < 0 and tblAgeing.nNetFinaldrcr6 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr6 + tblAgeing.nNetonlydrcr6) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr6 + tblAgeing.nNetonlydrcr6                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr6 > 0 and tblAgeing.nNetOnlydrcr6 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr6                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr7 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr7 < 0 and tblAgeing.nNetFinaldrcr7 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr7 + tblAgeing.nNetonlydrcr7) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr7 + tblAgeing.nNetonlydrcr7                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr7 > 0 and tblAgeing.nNetOnlydrcr7 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr7                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr6,                                                         ");

                        // Bucket 7 from periods 7 and 8. With no credits in the last period-7 days
                        // the credit sum is 0 and A(7) is the cumulative unchanged: cumulatives of
                        // 800 and 500 with no recent credits give 300.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr7 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr7 < 0 and tblAgeing.nNetFinaldrcr7 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr7 + tblAgeing.nNetonlydrcr7) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr7 + tblAgeing.nNetonlydrcr7                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr7 > 0 and tblAgeing.nNetOnlydrcr7 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr7                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr8 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr8 < 0 and tblAgeing.nNetFinaldrcr8 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr8 + tblAgeing.nNetonlydrcr8) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr8 + tblAgeing.nNetonlydrcr8                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr8 > 0 and tblAgeing.nNetOnlydrcr8 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr8                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr7,                                                         ");

                        // Bucket 8 from periods 8 and 9. Cumulative 900 with credits -100 gives
                        // A(8) = 800; cumulative 650 with the same -100 gives A(9) = 550; bucket 8
                        // is 250.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr8 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr8 < 0 and tblAgeing.nNetFinaldrcr8 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr8 + tblAgeing.nNetonlydrcr8) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr8 + tblAgeing.nNetonlydrcr8                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr8 > 0 and tblAgeing.nNetOnlydrcr8 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr8                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr9 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr9 < 0 and tblAgeing.nNetFinaldrcr9 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr9 + tblAgeing.nNetonlydrcr9) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr9 + tblAgeing.nNetonlydrcr9                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr9 > 0 and tblAgeing.nNetOnlydrcr9 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr9                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr8,                                                         ");

                        // Bucket 9 from periods 9 and 10. The later terms are written across more
                        // lines, but their four arms are the same as those of the earlier buckets.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr9 < 0 then                                      ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr9 < 0 and tblAgeing.nNetFinaldrcr9 > 0 and       ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr9 + tblAgeing.nNetonlydrcr9) > 0 then          ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr9 + tblAgeing.nNetonlydrcr9                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr9 > 0 and tblAgeing.nNetOnlydrcr9 >= 0 then     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr9                                                   ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr10 < 0 then                                     ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr10 < 0 and tblAgeing.nNetFinaldrcr10 > 0 and     ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr10 + tblAgeing.nNetonlydrcr10) > 0 then        ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr10 + tblAgeing.nNetonlydrcr10                       ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr10 > 0 and                                      ");
                        lsSqlSmt.AppendLine("                        tblAgeing.nNetOnlydrcr10 >= 0 then                                     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr10                                                  ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr9,                                                         ");

                        // Bucket 10 from periods 10 and 11. Because the wider credit window of
                        // period 11 includes the credits of period 10, a single recent payment
                        // reduces both A(10) and A(11), and only the oldest surviving debit ends
                        // up smaller.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr10 < 0 then                                     ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr10 < 0 and tblAgeing.nNetFinaldrcr10 > 0 and     ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr10 + tblAgeing.nNetonlydrcr10) > 0 then        ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr10 + tblAgeing.nNetonlydrcr10                       ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr10 > 0 and                                      ");
                        lsSqlSmt.AppendLine("                        tblAgeing.nNetOnlydrcr10 >= 0 then                                     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr10                                                  ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr11 < 0 then                                     ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr11 < 0 and tblAgeing.nNetFinaldrcr11 > 0 and     ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr11 + tblAgeing.nNetonlydrcr11) > 0 then        ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr11 + tblAgeing.nNetonlydrcr11                       ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr11 > 0 and                                      ");
                        lsSqlSmt.AppendLine("                        tblAgeing.nNetOnlydrcr11 >= 0 then                                     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr11                                                  ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr10,                                                        ");

                        // Bucket 11 is the last differenced band: it subtracts A(12), so whatever
                        // remains in A(12) appears only in bucket 12.
                        lsSqlSmt.AppendLine("        Greatest((Case                                                                         ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr11 < 0 then                                     ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr11 < 0 and tblAgeing.nNetFinaldrcr11 > 0 and     ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr11 + tblAgeing.nNetonlydrcr11) > 0 then        ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr11 + tblAgeing.nNetonlydrcr11                       ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr11 > 0 and                                      ");
                        lsSqlSmt.AppendLine("                        tblAgeing.nNetOnlydrcr11 >= 0 then                                     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr11                                                  ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end - Case                                                                    ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr12 < 0 then                                     ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetOnlydrcr12 < 0 and tblAgeing.nNetFinaldrcr12 > 0 and     ");
                        lsSqlSmt.AppendLine("                        (tblAgeing.nNetFinaldrcr12 + tblAgeing.nNetonlydrcr12) > 0 then        ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr12 + tblAgeing.nNetonlydrcr12                       ");
                        lsSqlSmt.AppendLine("                   When tblAgeing.nNetFinaldrcr12 > 0 and                                      ");
                        lsSqlSmt.AppendLine("                        tblAgeing.nNetOnlydrcr12 >= 0 then                                     ");
                        lsSqlSmt.AppendLine("                    tblAgeing.nNetFinaldrcr12                                                  ");
                        lsSqlSmt.AppendLine("                   else                                                                        ");
                        lsSqlSmt.AppendLine("                    0                                                                          ");
                        lsSqlSmt.AppendLine("                 end),                                                                         ");
                        lsSqlSmt.AppendLine("                 0) as nNetFinaldrcr11,                                                        ");

                        // Bucket 12 is A(12) alone, with no later cut-off to subtract and no
                        // Greatest. None of the four arms can produce a negative value, so it is
                        // never below zero. When no floor is hit, buckets 1 to 12 add up to A(1).
                        lsSqlSmt.AppendLine("        Case                                                                                   ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr12 < 0 then                                              ");
                        lsSqlSmt.AppendLine("           0                                                                                   ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr12 < 0 and tblAgeing.nNetFinaldrcr12 > 0 and              ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr12 + tblAgeing.nNetonlydrcr12) > 0 then                 ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr12 + tblAgeing.nNetonlydrcr12                                ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr12 > 0 and                                               ");
                        lsSqlSmt.AppendLine("               tblAgeing.nNetOnlydrcr12 >= 0 then                                              ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr12                                                           ");
                        lsSqlSmt.AppendLine("          else                                                                                 ");
                        lsSqlSmt.AppendLine("           0                                                                                   ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr12,                                                                ");

                        // The unadjusted cumulatives are also carried under nBefore names, and the
                        // raw credit sums keep their names; the final select lists only the
                        // reshaped buckets and the balance.
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr1 as nBeforeNetFinaldrcr1,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr2 as nBeforeNetFinaldrcr2,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr3 as nBeforeNetFinaldrcr3,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr4 as nBeforeNetFinaldrcr4,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr5 as nBeforeNetFinaldrcr5,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr6 as nBeforeNetFinaldrcr6,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr7 as nBeforeNetFinaldrcr7,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr8 as nBeforeNetFinaldrcr8,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr9 as nBeforeNetFinaldrcr9,                                      ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr10 as nBeforeNetFinaldrcr10,                                    ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr11 as nBeforeNetFinaldrcr11,                                    ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr12 as nBeforeNetFinaldrcr12,                                    ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr1 as nNetOnlydrcr1,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr2 as nNetOnlydrcr2,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr3 as nNetOnlydrcr3,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr4 as nNetOnlydrcr4,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr5 as nNetOnlydrcr5,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr6 as nNetOnlydrcr6,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr7 as nNetOnlydrcr7,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr8 as nNetOnlydrcr8,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr9 as nNetOnlydrcr9,                                              ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr10 as nNetOnlydrcr10,                                            ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr11 as nNetOnlydrcr11,                                            ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr12 as nNetOnlydrcr12                                             ");
                        lsSqlSmt.AppendLine("     From tblAgeing tblAgeing )                                                                ");
                    }

                    // Credit layout, used for both C and A; only one of this block and the debit
                    // block runs, because each tests the same first character. Each bucket uses
                    // only its own cut-off, so the values stay cumulative and are zero or
                    // negative.
                    if (vDebitCreditOption.Substring(0, 1) == "C" || vDebitCreditOption.Substring(0, 1) == "A")
                    {
                        lsSqlSmt.AppendLine(" claging as ( select                                                       ");
                        lsSqlSmt.AppendLine("        tblAgeing.nfirmnumber,                                             ");
                        lsSqlSmt.AppendLine("        tblAgeing.cClientcode As Accoutcode,                               ");

                        lsSqlSmt.AppendLine("        tblAgeing.nCurrbalance as nCurrbalance,                            ");

                        // A cumulative is kept when it is negative and recent credits are zero or
                        // below: -500 with credits of -200 stays -500, so recent credits do not
                        // alter a credit-side figure. A positive cumulative such as 300 gives 0.
                        // The arm that adds the two values needs the credit sum above zero.
                        lsSqlSmt.AppendLine("                          Case                                                                      ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr1 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr1 > 0 and tblAgeing.nNetFinaldrcr1 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr1 + tblAgeing.nNetonlydrcr1) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr1 + tblAgeing.nNetonlydrcr1                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr1 < 0 and tblAgeing.nNetOnlydrcr1 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr1                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr1,                                                                      ");

                        // Bucket 2 on the credit side. A cumulative of exactly 0 fails every arm
                        // and gives 0, the same as a positive one.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr2 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr2 > 0 and tblAgeing.nNetFinaldrcr2 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr2 + tblAgeing.nNetonlydrcr2) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr2 + tblAgeing.nNetonlydrcr2                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr2 < 0 and tblAgeing.nNetOnlydrcr2 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr2                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr2,                                                                      ");

                        // Bucket 3 on the credit side; a cumulative of -1200 with no recent
                        // credits gives -1200.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr3 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr3 > 0 and tblAgeing.nNetFinaldrcr3 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr3 + tblAgeing.nNetonlydrcr3) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr3 + tblAgeing.nNetonlydrcr3                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr3 < 0 and tblAgeing.nNetOnlydrcr3 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr3                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr3,                                                                      ");

                        // Bucket 4 on the credit side. Because no bucket is subtracted from the
                        // next, bucket 4 includes everything in the older buckets 5 to 12 when
                        // periods ascend.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr4 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr4 > 0 and tblAgeing.nNetFinaldrcr4 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr4 + tblAgeing.nNetonlydrcr4) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr4 + tblAgeing.nNetonlydrcr4                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr4 < 0 and tblAgeing.nNetOnlydrcr4 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr4                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr4,                                                                      ");

                        // Bucket 5 on the credit side; a cumulative of -80 with credits of -40 in
                        // the window gives -80.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr5 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr5 > 0 and tblAgeing.nNetFinaldrcr5 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr5 + tblAgeing.nNetonlydrcr5) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr5 + tblAgeing.nNetonlydrcr5                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr5 < 0 and tblAgeing.nNetOnlydrcr5 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr5                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr5,                                                                      ");

                        // Bucket 6 on the credit side. A client whose old entries net to a debit
                        // of 150 gets 0 here even if bucket 1 shows a credit.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr6 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr6 > 0 and tblAgeing.nNetFinaldrcr6 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr6 + tblAgeing.nNetonlydrcr6) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr6 + tblAgeing.nNetonlydrcr6                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr6 < 0 and tblAgeing.nNetOnlydrcr6 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr6                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr6,                                                                      ");

                        // Bucket 7 on the credit side, evaluated from the seventh cumulative and
                        // credit window only.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr7 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr7 > 0 and tblAgeing.nNetFinaldrcr7 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr7 + tblAgeing.nNetonlydrcr7) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr7 + tblAgeing.nNetonlydrcr7                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr7 < 0 and tblAgeing.nNetOnlydrcr7 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr7                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr7,                                                                      ");

                        // Bucket 8 on the credit side; for ascending periods its magnitude can
                        // exceed bucket 7's when later credits offset old debits, since the
                        // figures are nets rather than bands.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr8 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr8 > 0 and tblAgeing.nNetFinaldrcr8 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr8 + tblAgeing.nNetonlydrcr8) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr8 + tblAgeing.nNetonlydrcr8                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr8 < 0 and tblAgeing.nNetOnlydrcr8 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr8                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr8,                                                                      ");

                        // Bucket 9 on the credit side; -300 with a credit sum of 0 gives -300
                        // through the third arm.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr9 > 0 then                                                    ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr9 > 0 and tblAgeing.nNetFinaldrcr9 < 0 and                     ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr9 + tblAgeing.nNetonlydrcr9) < 0 then                        ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr9 + tblAgeing.nNetonlydrcr9                                       ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr9 < 0 and tblAgeing.nNetOnlydrcr9 <= 0 then                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr9                                                                 ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr9,                                                                      ");

                        // Bucket 10 on the credit side; the conditions are split across lines but
                        // follow the same order of arms.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr10 > 0 then                                                   ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr10 > 0 and tblAgeing.nNetFinaldrcr10 < 0 and                   ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr10 + tblAgeing.nNetonlydrcr10) < 0 then                      ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr10 + tblAgeing.nNetonlydrcr10                                     ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr10 < 0 and                                                    ");
                        lsSqlSmt.AppendLine("               tblAgeing.nNetOnlydrcr10 <= 0 then                                                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr10                                                                ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr10,                                                                     ");

                        // Bucket 11 on the credit side, from the eleventh cumulative and credit
                        // window.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr11 > 0 then                                                   ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr11 > 0 and tblAgeing.nNetFinaldrcr11 < 0 and                   ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr11 + tblAgeing.nNetonlydrcr11) < 0 then                      ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr11 + tblAgeing.nNetonlydrcr11                                     ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr11 < 0 and                                                    ");
                        lsSqlSmt.AppendLine("               tblAgeing.nNetOnlydrcr11 <= 0 then                                                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr11                                                                ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr11,                                                                     ");

                        // Bucket 12 on the credit side; like the others it is not differenced, so
                        // it is simply the oldest cumulative when that is negative.
                        lsSqlSmt.AppendLine("        Case                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr12 > 0 then                                                   ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetOnlydrcr12 > 0 and tblAgeing.nNetFinaldrcr12 < 0 and                   ");
                        lsSqlSmt.AppendLine("               (tblAgeing.nNetFinaldrcr12 + tblAgeing.nNetonlydrcr12) < 0 then                      ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr12 + tblAgeing.nNetonlydrcr12                                     ");
                        lsSqlSmt.AppendLine("          When tblAgeing.nNetFinaldrcr12 < 0 and                                                    ");
                        lsSqlSmt.AppendLine("               tblAgeing.nNetOnlydrcr12 <= 0 then                                                   ");
                        lsSqlSmt.AppendLine("           tblAgeing.nNetFinaldrcr12                                                                ");
                        lsSqlSmt.AppendLine("          else                                                                                      ");
                        lsSqlSmt.AppendLine("           0                                                                                        ");
                        lsSqlSmt.AppendLine("        end as nNetFinaldrcr12,                                                                     ");

                        // As in the debit layout, the unadjusted cumulatives and credit sums are
                        // carried along under their own names; the final select reads only the
                        // twelve buckets and the balance.
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr1 as nBeforeNetFinaldrcr1,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr2 as nBeforeNetFinaldrcr2,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr3 as nBeforeNetFinaldrcr3,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr4 as nBeforeNetFinaldrcr4,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr5 as nBeforeNetFinaldrcr5,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr6 as nBeforeNetFinaldrcr6,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr7 as nBeforeNetFinaldrcr7,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr8 as nBeforeNetFinaldrcr8,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr9 as nBeforeNetFinaldrcr9,                                           ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr10 as nBeforeNetFinaldrcr10,                                         ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr11 as nBeforeNetFinaldrcr11,                                         ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetFinaldrcr12 as nBeforeNetFinaldrcr12,                                         ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr1 as nNetOnlydrcr1,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr2 as nNetOnlydrcr2,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr3 as nNetOnlydrcr3,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr4 as nNetOnlydrcr4,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr5 as nNetOnlydrcr5,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr6 as nNetOnlydrcr6,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr7 as nNetOnlydrcr7,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr8 as nNetOnlydrcr8,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr9 as nNetOnlydrcr9,                                                   ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr10 as nNetOnlydrcr10,                                                 ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr11 as nNetOnlydrcr11,                                                 ");
                        lsSqlSmt.AppendLine("        tblAgeing.nNetOnlydrcr12 as nNetOnlydrcr12                                                 ");

                        lsSqlSmt.AppendLine("     From tblAgeing tblAgeing )                                                                ");
                    }
                   

                    // Final select for the new-check branch: it joins claging back to the client
                    // master for name, branch and family, and adds the freeze flag, the firm's
                    // ndpid, the POA flag and the two holding columns.
                    lsSqlSmt.AppendLine("  Select tblcdslcompany.ndpid,                                                                 ");
                    lsSqlSmt.AppendLine("  claging.nfirmnumber,                                                                         ");
                    lsSqlSmt.AppendLine("        claging.Accoutcode,                                                                    ");
                    lsSqlSmt.AppendLine("        tblcdslclmast.cclientname as clientname ,                                              ");
                    lsSqlSmt.AppendLine("        tblcdslclmast.cbranchcode,                                                             ");
                    lsSqlSmt.AppendLine("        tblcdslclmast.cfamilycode,                                                             ");
                    lsSqlSmt.AppendLine("        claging.Ncurrbalance,                                                                  ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr1,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr2,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr3,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr4,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr5,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr6,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr7,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr8,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr9,                                                                ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr10,                                                               ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr11,                                                               ");
                    lsSqlSmt.AppendLine("        claging.Nnetfinaldrcr12,                                                               ");
                    // TBLCDSLCLBACKOFFDETAILS is an inner join below, so a client without a
                    // back-office row for the firm drops out of the report even when it has ledger
                    // entries.
                    lsSqlSmt.AppendLine("           TBLCDSLCLBACKOFFDETAILS.cfreezaccount,                                              ");
                   
                    // cClientPOA comes from tbltemp through an outer join, so it is null rather
                    // than 'N' for a client missing from tbltemp.
                    lsSqlSmt.AppendLine("        tbltemp.cClientPOA,                                                                    ");
                    // Null when vIsHoldValue is false or when the client held nothing on
                    // vHolddate, because clexposure is outer-joined.
                    lsSqlSmt.AppendLine("        clexposure.nfreebal,                                                                   ");
                    lsSqlSmt.AppendLine("        clexposure.namount                                                                     ");
                    // Comma joins; the (+) markers in the WHERE below make clexposure and tbltemp
                    // optional, while the other tables must match.
                    lsSqlSmt.AppendLine("   from claging,tblcdslclmast, clexposure, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCOMPANY,            ");
                    // tbltemp gives every client of the firm a single POA flag, computed once for
                    // all clients before the join to claging.
                    lsSqlSmt.AppendLine("        (select TBLCDSLCLMAST.nfirmnumber,                                                     ");
                    lsSqlSmt.AppendLine("                          TBLCDSLCLMAST.cclientboid,                                           ");
                    // decode returns 'N' for a client whose outer join found no holder row and 'Y'
                    // otherwise; Max then picks 'Y' if any holder row matched, because 'Y' sorts
                    // after 'N'.
                    lsSqlSmt.AppendLine("                          max(decode(TBLCDSLBOPOAHOLDER.cclientboid,                           ");
                    lsSqlSmt.AppendLine("                                     null,                                                     ");
                    lsSqlSmt.AppendLine("                                     'N',                                                      ");
                    lsSqlSmt.AppendLine("                                     'Y')) as cClientPOA                                       ");
                    lsSqlSmt.AppendLine("                     from TBLCDSLCLMAST, TBLCDSLBOPOAHOLDER, TBLCDSLCOMPANY                    ");
                    lsSqlSmt.AppendLine("                    where TBLCDSLCLMAST.cclientboid =                                          ");
                    lsSqlSmt.AppendLine("                          TBLCDSLBOPOAHOLDER.cclientboid(+)                                    ");
                    lsSqlSmt.AppendLine("                      and TBLCDSLCLMAST.nfirmnumber =                                          ");
                    lsSqlSmt.AppendLine("                          TBLCDSLBOPOAHOLDER.nfirmnumber(+)                                    ");
                    // The firm number is spliced in directly; vFirmnumber is a long, so it can
                    // only produce digits and a sign.
                    lsSqlSmt.AppendFormat("                      and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                    // The (+) on cholder puts the holder-type test inside the outer join, so a
                    // client whose holders have only other types keeps its row, with a null holder
                    // code, and gets 'N' instead of being removed.
                    lsSqlSmt.AppendLine("                      and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH')                                    ");
                    lsSqlSmt.AppendLine("                      and TBLCDSLCLMAST.nfirmnumber =                                          ");
                    // Joining TBLCDSLCOMPANY drops clients of a firm with no company row; the
                    // GROUP BY and Max mean extra company rows would not duplicate clients here.
                    lsSqlSmt.AppendLine("                          TBLCDSLCOMPANY.nfirmnumber                                           ");
                    lsSqlSmt.AppendLine("                    group by TBLCDSLCLMAST.nfirmnumber,                                        ");
                    lsSqlSmt.AppendLine("                             TBLCDSLCLMAST.cclientboid) tbltemp                                ");

                    // Each aged client is matched to its clexposure row, if any; without hold
                    // values the dummy row with a blank client code matches none.
                    lsSqlSmt.AppendLine("  where claging.nfirmnumber = clexposure.nfirmnumber(+)                                        ");
                    lsSqlSmt.AppendLine("    and claging.Accoutcode = clexposure.cclientboid(+)                                         ");
                    // Joins to the master by both firm and account, so a client code reused under
                    // another firm is not mixed in.
                    lsSqlSmt.AppendLine("     and claging.Accoutcode = tblcdslclmast.cclientboid                                        ");
                    lsSqlSmt.AppendLine("    and claging.nfirmnumber = tblcdslclmast.nfirmnumber                                        ");
                    // Back-office details are required for every reported client.
                    lsSqlSmt.AppendLine("    and claging.Accoutcode = TBLCDSLCLBACKOFFDETAILS.cclientboid                               ");
                    lsSqlSmt.AppendLine("    and claging.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber                              ");
                    // Optional POA flag, joined by both account and firm.
                    lsSqlSmt.AppendLine("    and claging.Accoutcode = tbltemp.cclientboid(+)                                            ");
                    lsSqlSmt.AppendLine("    and claging.nfirmnumber = tbltemp.nfirmnumber(+)                                           ");
                    // TBLCDSLCOMPANY supplies ndpid; a firm without a company row returns no rows
                    // at all.
                    lsSqlSmt.AppendLine("    and claging.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber                                       ");

                    // D keeps only clients whose overall balance is a net debit; a balance of
                    // exactly 0 is excluded.
                    if (vDebitCreditOption.Substring(0, 1) == "D")
                    {
                        lsSqlSmt.AppendLine(" and claging.Ncurrbalance>0 ");
                    }

                    // C keeps strictly negative balances.
                    if (vDebitCreditOption.Substring(0, 1) == "C")
                    {
                        lsSqlSmt.AppendLine(" and claging.Ncurrbalance<0 ");

                    }

                    // A uses the same credit layout as C but also admits a balance of exactly 0,
                    // such as a client whose debits and credits cancel.
                    if (vDebitCreditOption.Substring(0, 1) == "A")
                    {
                        lsSqlSmt.AppendLine(" and claging.Ncurrbalance<=0 ");
                    }

                    lsSqlSmt.AppendLine("                                                                                               ");
                    // Rows come out by firm, then account code; this branch names its ORDER BY
                    // columns, while the other two order by position.
                    lsSqlSmt.AppendLine("   Order by  nfirmnumber, Accoutcode                                                           ");
                }
                else if (!vIsonbalance)
                {
                    
                    // Default branch, taken when neither vIsNewCheck nor vIsonbalance is true: the
                    // same clparameter and clexposure CTEs as above, then a claging CTE that
                    // aggregates twice, first per client with filters in HAVING and then again to
                    // merge rows and test the adjusted buckets.
                    lsSqlSmt.AppendLine("   with clparameter as                                                  ");
                    lsSqlSmt.AppendLine("   (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,       ");
                    lsSqlSmt.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,     ");
                    lsSqlSmt.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate     ");
                    lsSqlSmt.AppendLine("    from TBLCDSLPARAMETER     ");
                    lsSqlSmt.AppendFormat("  where TBLCDSLPARAMETER.nfirmnumber = {0} ), ", vFirmnumber);

                    // The same hold-value chain as in the new-check branch; vHolddate picks the
                    // holdings and vMrkdate the rate date.
                    if (vIsHoldValue) // if (vIsHoldValue)
                    {
                        lsSqlSmt.AppendLine("    isindetails as             ");
                        lsSqlSmt.AppendLine("    (select TBLCDSLBOHOLDINGNEW.cisincode      ");
                        lsSqlSmt.AppendLine("      from TBLCDSLBOHOLDINGNEW                 ");
                        lsSqlSmt.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("    and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("      group by TBLCDSLBOHOLDINGNEW.cisincode),  ");

                        lsSqlSmt.AppendLine("   tblclosingrate as                ");
                        lsSqlSmt.AppendLine("   (select isindetails.cisincode,  ");
                        lsSqlSmt.AppendFormat("  dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/MM/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate)  ", vMrkdate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("    .getrate() as nclosingrate        ");
                        lsSqlSmt.AppendLine("    from isindetails, clparameter),        ");

                        lsSqlSmt.AppendLine("  holdingvalue as      ");
                        lsSqlSmt.AppendLine("  (select sum(isinholding.ntotalholdingqty * tblclosingrate.nclosingrate) as totalholdingvalue ");
                        lsSqlSmt.AppendLine("     from tblclosingrate,      ");
                        lsSqlSmt.AppendLine("          (select TBLCDSLBOHOLDINGNEW.cisincode, sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as ntotalholdingqty  ");
                        lsSqlSmt.AppendLine("              from TBLCDSLBOHOLDINGNEW  ");
                        lsSqlSmt.AppendFormat("             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("             group by TBLCDSLBOHOLDINGNEW.cisincode) isinholding  ");
                        lsSqlSmt.AppendLine("    where isinholding.cisincode = tblclosingrate.cisincode),  ");

                        lsSqlSmt.AppendLine(" clexposure as  ");
                        lsSqlSmt.AppendLine("  (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid, ");
                        lsSqlSmt.AppendLine("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nfreebal, ");
                        lsSqlSmt.AppendLine("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate) as namount ");
                        lsSqlSmt.AppendLine("     from TBLCDSLBOHOLDINGNEW, tblclosingrate ");
                        lsSqlSmt.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("      and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode           ");
                        lsSqlSmt.AppendLine("    group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid),  ");
                    }
                    else // if (vIsHoldValue)
                    {
                        lsSqlSmt.AppendLine(" clexposure as  ");
                        lsSqlSmt.AppendFormat("  (select {0} as nfirmnumber, ' ' as cclientboid, ", vFirmnumber);
                        lsSqlSmt.AppendLine("          0 as nfreebal, ");
                        lsSqlSmt.AppendLine("          0 as namount ");
                        lsSqlSmt.AppendLine("     from dual ), ");
                    } // if (vIsHoldValue)

                    // Here claging produces finished report columns. Compared with the new-check
                    // layout, the credit adjustment has no floor and no positive-total test, and
                    // buckets stay cumulative for every option.
                    lsSqlSmt.AppendLine(" claging as ");
                        // The column order ndpid, nfirmnumber, Accoutcode makes the 'Order By 3'
                        // at the end of this CTE sort by account code.
                        lsSqlSmt.AppendLine("   (   Select   dpid as ndpid, nfirmnumber,                      ");
                        lsSqlSmt.AppendLine("      Accoutcode As Accoutcode,                                  ");
                        lsSqlSmt.AppendLine("      ClientName  ,                                              ");
                        lsSqlSmt.AppendLine("       branchcode as cbranchcode ,                               ");
                        lsSqlSmt.AppendLine("        familycode as cfamilycode ,                              ");

                        // Adds up inner rows that differ only in cfreezaccount, so the balance of
                        // a client split across such rows is rebuilt whole.
                        lsSqlSmt.AppendLine("   Sum(Ncurrbalance) As Ncurrbalance,                            ");

                        // Bucket 1 adjusted: when recent credits are negative and the cumulative
                        // is positive they are added, otherwise the cumulative is kept. 1000 with
                        // -300 gives 700; 200 with -300 gives -100, not 0; -50 with -300 keeps
                        // -50. The outer Sum then totals these per-row results.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr1 < 0 And Nnetfinaldrcr1 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr1 + Nnetonlydrcr1)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr1                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr1,                                ");


                        // Bucket 2 adjusted the same way; with a cumulative of 600 and credits of
                        // -600 the result is exactly 0.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr2 < 0 And Nnetfinaldrcr2 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr2 + Nnetonlydrcr2)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr2                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr2,                                ");

                        // Bucket 3 adjusted; a cumulative of 0 takes the else arm and stays 0
                        // whatever the credits.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr3 < 0 And Nnetfinaldrcr3 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr3 + Nnetonlydrcr3)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr3                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr3,                                ");


                        // Bucket 4 adjusted; 450 with credits of -50 gives 400.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr4 < 0 And Nnetfinaldrcr4 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr4 + Nnetonlydrcr4)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr4                                     ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr4,                                ");


                        // Bucket 5 adjusted; a credit sum of 0 fails the first test, so the
                        // cumulative passes through unchanged.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr5 < 0 And Nnetfinaldrcr5 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr5 + Nnetonlydrcr5)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr5                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr5,                                ");


                        // Bucket 6 adjusted; -700 with credits of -100 keeps -700, because the
                        // cumulative is not positive.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr6 < 0 And Nnetfinaldrcr6 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr6 + Nnetonlydrcr6)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr6                                     ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr6,                                ");

                        // Bucket 7 adjusted; 100 with credits of -900 gives -800, showing how a
                        // large recent payment can turn an old debit bucket negative in this
                        // branch.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr7 < 0 And Nnetfinaldrcr7 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr7 + Nnetonlydrcr7)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr7                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr7,                                ");


                        // Bucket 8 adjusted from the eighth cumulative and credit window.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr8 < 0 And Nnetfinaldrcr8 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr8 + Nnetonlydrcr8)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr8                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr8,                                ");


                        // Bucket 9 adjusted; 2000 with credits of -250 gives 1750.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr9 < 0 And Nnetfinaldrcr9 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr9 + Nnetonlydrcr9)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr9                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr9,                                ");



                        // Bucket 10 adjusted from the tenth cumulative and credit window.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr10 < 0 And Nnetfinaldrcr10 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr10 + Nnetonlydrcr10)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr10                                      ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr10,                                ");


                        // Bucket 11 adjusted from the eleventh cumulative and credit window.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr11 < 0 And Nnetfinaldrcr11 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr11 + Nnetonlydrcr11)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr11                                     ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr11,                                ");

                        // Bucket 12 adjusted; as with the others, this figure is cumulative, so
                        // for ascending periods it is part of buckets 1 to 11 as well.
                        lsSqlSmt.AppendLine("      Sum(Case                                                   ");
                        lsSqlSmt.AppendLine("            When Nnetonlydrcr12 < 0 And Nnetfinaldrcr12 > 0 Then   ");
                        lsSqlSmt.AppendLine("             (Nnetfinaldrcr12 + Nnetonlydrcr12)                    ");
                        lsSqlSmt.AppendLine("            Else                                                 ");
                        lsSqlSmt.AppendLine("             Nnetfinaldrcr12                                     ");
                        lsSqlSmt.AppendLine("          End) As Nnetfinaldrcr12,                                ");

                        // Max collapses the cfreezaccount values of merged inner rows into one;
                        // when the values differ, the one that sorts last is reported.
                        lsSqlSmt.AppendLine("      Max(cfreezaccount) As cfreezaccount, cClientPOA            ");
                        // The inner query returns raw sums per client, freeze flag and POA value,
                        // and has already applied the balance-side and amount filters.
                        lsSqlSmt.AppendLine(" From (                                                          ");

                        // Inner select: per-client sums read from the ledger with descriptive
                        // columns from the master and company tables.
                        lsSqlSmt.AppendLine(" Select TBLCDSLCOMPANY.ndpid as dpid, ");
                        lsSqlSmt.AppendLine(" cAccountcode As Accoutcode, ");
                        lsSqlSmt.AppendLine(" cclientname as ClientName, ");
                        lsSqlSmt.AppendLine(" TBLCDSLCLMAST.cbranchcode as branchcode, ");
                        lsSqlSmt.AppendLine(" TBLCDSLCLMAST.cfamilycode as familycode, ");
                        // Overall balance; the WHERE bound makes this condition always true, so it
                        // is the net of every row read, up to and including D.
                        lsSqlSmt.AppendLine(" Sum(Case                   ");
                        lsSqlSmt.AppendLine(string.Format(" When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFrom.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt ");
                        lsSqlSmt.AppendLine("   Else                                ");
                        lsSqlSmt.AppendLine("    0.00                               ");
                        lsSqlSmt.AppendLine(" End) As Ncurrbalance,                 ");


                        lsSqlSmt.AppendLine("  Sum(Case                                  ");
                        // Default cut-off: with vDatePeriod1 = 30, ldRangeFromTo1 is D-29 and
                        // entries dated D-30 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo1.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt ");
                        lsSqlSmt.AppendLine("   Else                                ");
                        lsSqlSmt.AppendLine("    0.00                               ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr1,               ");

                      
                        lsSqlSmt.AppendLine("  Sum(Case                                  ");
                        // With vDatePeriod2 = 60, entries dated D-60 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo2.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr2,                ");

                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod3 = 90, entries dated D-90 or earlier count; one dated
                        // D-89 falls in the third credit window if it is a credit.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo3.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr3,                ");

                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod4 = 120, entries dated D-120 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo4.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr4,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod5 = 150, entries dated D-150 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo5.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr5,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod6 = 180, entries dated D-180 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo6.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr6,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod7 = 210, entries dated D-210 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo7.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr7,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod8 = 240, entries dated D-240 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo8.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr8,                ");

                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod9 = 270, entries dated D-270 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo9.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr9,                ");

                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod10 = 300, entries dated D-300 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo10.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr10,                ");

                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod11 = 330, entries dated D-330 or earlier count.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo11.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr11,                ");

                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod12 = 360, entries dated D-360 or earlier count; this is
                        // the oldest cumulative when periods ascend.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo12.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("    nledgerdebitamt - nledgercreditamt  ");
                        lsSqlSmt.AppendLine("   Else                                 ");
                        lsSqlSmt.AppendLine("    0.00                                ");
                        lsSqlSmt.AppendLine(" End) As Nnetfinaldrcr12,                ");

                        lsSqlSmt.AppendLine(" Sum(Case                                   ");
                        // Default credit window: with vDatePeriod1 = 30, ldRangeTo1 is D-30 and
                        // credits from D-29 through D are negated and summed, D included because
                        // ldRangeFrom is D+1.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo1.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("     nledgercreditamt * -1               ");
                        lsSqlSmt.AppendLine("    Else                                 ");
                        lsSqlSmt.AppendLine("     0.00                                ");
                        lsSqlSmt.AppendLine("  End) As Nnetonlydrcr1,                 ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod2 = 60 the credit window runs D-59 through D.
                        lsSqlSmt.AppendLine(string.Format(" When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo2.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1               ");
                        lsSqlSmt.AppendLine("        Else                                 ");
                        lsSqlSmt.AppendLine("         0.00                                ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr2,                 ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod3 = 90 the credit window runs D-89 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo3.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr3,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod4 = 120 the credit window runs D-119 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo4.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr4,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod5 = 150 the credit window runs D-149 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo5.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr5,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod6 = 180 the credit window runs D-179 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo6.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr6,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod7 = 210 the credit window runs D-209 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo7.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr7,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod8 = 240 the credit window runs D-239 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo8.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr8,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod9 = 270 the credit window runs D-269 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo9.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr9,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod10 = 300 the credit window runs D-299 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo10.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr10,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod11 = 330 the credit window runs D-329 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo11.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr11,                ");


                        lsSqlSmt.AppendLine("  Sum(Case                                   ");
                        // With vDatePeriod12 = 360 the credit window runs D-359 through D.
                        lsSqlSmt.AppendLine(string.Format("        When dledgerdate > To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeTo12.ToString("dd/MM/yyyy")));
                        lsSqlSmt.AppendLine("         nledgercreditamt * -1              ");
                        lsSqlSmt.AppendLine("        Else                                ");
                        lsSqlSmt.AppendLine("         0.00                               ");
                        lsSqlSmt.AppendLine("      End) As Nnetonlydrcr12,                ");

                        // cfreezaccount is a grouping column here, so each distinct value for a
                        // client yields its own inner row for the outer query to merge.
                        lsSqlSmt.AppendLine("  TBLCDSLCLBACKOFFDETAILS.cfreezaccount,        ");
                        // nvl turns a client absent from tbltemp into 'N' before Max, so this
                        // branch never reports a null POA flag.
                        lsSqlSmt.AppendLine("  ' ' as cAllfreezaccount,  max(nvl(TBLTEMP.cClientPOA, 'N')) as cClientPOA  ,  ");
                        lsSqlSmt.AppendLine("  TBLCDSLLEDGER.nfirmnumber                     ");
                        // The ledger is joined to master, back-office and company tables as inner
                        // joins, and to tbltemp as an optional one.
                        lsSqlSmt.AppendLine("  From TBLCDSLLEDGER, TBLCDSLCLMAST, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCOMPANY,  ");

                        // The same POA subquery as in the new-check branch: 'Y' when any holder
                        // row of the listed types exists, else 'N'.
                        lsSqlSmt.AppendLine("           (select TBLCDSLCLMAST.nfirmnumber, ");
                        lsSqlSmt.AppendLine("       TBLCDSLCLMAST.cclientboid,             ");
                        lsSqlSmt.AppendLine("       max(decode(TBLCDSLBOPOAHOLDER.cclientboid, null, 'N', 'Y')) as cClientPOA  ");
                        lsSqlSmt.AppendLine("  from TBLCDSLCLMAST, TBLCDSLBOPOAHOLDER, TBLCDSLCOMPANY  ");
                        lsSqlSmt.AppendLine(" where TBLCDSLCLMAST.cclientboid = TBLCDSLBOPOAHOLDER.cclientboid(+)   ");
                        lsSqlSmt.AppendLine("   and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOPOAHOLDER.nfirmnumber(+)   ");
                        lsSqlSmt.AppendLine(string.Format("   and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber));
                        lsSqlSmt.AppendLine("   and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH')                            ");
                        lsSqlSmt.AppendLine("   and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber            ");
                        lsSqlSmt.AppendLine("   group by TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cclientboid) tbltemp  ");

                        // Ledger rows are tied to the master by account and firm, so a code that
                        // exists only in another firm is dropped.
                        lsSqlSmt.AppendLine(" Where caccountcode = TBLCDSLCLMAST.cclientboid                   ");
                        lsSqlSmt.AppendLine("   And TBLCDSLLEDGER.nfirmnumber = TBLCDSLCLMAST.nfirmnumber          ");
                        lsSqlSmt.AppendLine("   and TBLCDSLLEDGER.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber         ");
                        lsSqlSmt.AppendLine("   And caccountcode = TBLCDSLCLBACKOFFDETAILS.cclientboid         ");
                        lsSqlSmt.AppendLine("   And TBLCDSLLEDGER.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber");

                        // Optional POA join; together with nvl above, a missing row gives 'N'.
                        lsSqlSmt.AppendLine("         And caccountcode = tbltemp.cclientboid(+)            ");
                        lsSqlSmt.AppendLine("  And TBLCDSLLEDGER.nfirmnumber = tbltemp.nfirmnumber(+)          ");
                        // Entries with NENTRYCODE 99 are excluded from every sum in this branch as
                        // well.
                        lsSqlSmt.AppendLine("   And TBLCDSLLEDGER.NENTRYCODE <> 99 ");
                        lsSqlSmt.AppendLine(string.Format(" And TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber));
                        // Upper bound D+1, so entries dated D are included in this branch.
                        lsSqlSmt.AppendLine(string.Format(" And dledgerdate < To_date('{0}', 'DD/MM/YYYY') ", ldRangeFrom.ToString("dd/MM/yyyy")));

                        // Same year rule as above: the previous year's rows count in full, and the
                        // current year's rows only when Nentrycode is not 1.
                        if (vPreviewsYear != null)
                        {
                            lsSqlSmt.AppendLine(string.Format(" And (Cfinancialyear = '{0}' Or (Cfinancialyear = '{1}' And Nentrycode != 1)) ", lsPreviewsYear, lsFinancialyear));
                        }
                        else
                        {
                            lsSqlSmt.AppendLine(string.Format(" And cfinancialyear = '{0}' ", lsFinancialyear));
                        }

                        // Branch and family fragment, which relies on TBLCDSLCLMAST already being
                        // in this FROM list.
                        if (!string.IsNullOrWhiteSpace(lsFilterQuery))
                        {
                            lsSqlSmt.AppendFormat("{0}", lsFilterQuery);
                        }

                        // The inner grouping includes the descriptive columns, the freeze flag and
                        // the POA value, so a client can produce more than one inner row.
                        lsSqlSmt.AppendLine(" Group By cAccountcode,                                       ");
                        lsSqlSmt.AppendLine("          cclientname,                                        ");
                        lsSqlSmt.AppendLine("          TBLCDSLCLBACKOFFDETAILS.cfreezaccount,                  ");
                        lsSqlSmt.AppendLine("          ndpid,                                              ");
                        lsSqlSmt.AppendLine("          TBLCDSLLEDGER.nfirmnumber,TBLCDSLCLMAST.cbranchcode ,TBLCDSLCLMAST.cfamilycode ,cClientPOA   ");

                        // D opens HAVING with a positive-balance test and, when an amount is
                        // given, leaves ' and ' for the amount test appended after these blocks.
                        // With D, '>=' and 5000 the text becomes 'having Sum(...) >0 and Sum(...)
                        // >=5000'.
                        if (vDebitCreditOption.Substring(0, 1) == "D")
                        {
                            lsSqlSmt.AppendLine(string.Format(" having Sum(Case When dledgerdate < To_date('{0}','DD/MM/YYYY') Then nledgerdebitamt-nledgercreditamt Else 0.00 End) >0  ", ldRangeFrom.ToString("dd/MM/yyyy")));
                            // In C#, null != 0 is true for a double?, so the null test is what
                            // excludes a missing amount; both null and 0 mean no amount filter.
                            if (vAmount != 0 && vAmount != null)
                            {
                                lsSqlSmt.AppendLine(string.Format(" and "));
                            }
                        }

                        // C mirrors D with a strictly negative test. The amount keeps its sign, so
                        // '<' with -1000 keeps credit balances larger than 1000.
                        if (vDebitCreditOption.Substring(0, 1) == "C")
                        {
                            lsSqlSmt.AppendLine(string.Format(" having Sum(Case When dledgerdate < To_date('{0}','DD/MM/YYYY') Then nledgerdebitamt-nledgercreditamt Else 0.00 End) <0  ", ldRangeFrom.ToString("dd/MM/yyyy")));
                            if (vAmount != 0 && vAmount != null)
                            {
                                lsSqlSmt.AppendLine(string.Format(" and "));
                            }
                        }

                        // A has no sign test, so HAVING is opened only when an amount filter
                        // follows; with option A and no amount the inner query has no HAVING at
                        // all.
                        if (vDebitCreditOption.Substring(0, 1) == "A")
                        {
                            if (vAmount != 0 && vAmount != null)
                            {
                                lsSqlSmt.AppendLine(string.Format(" having "));
                            }
                        }

                        // The amount test repeats the whole balance expression, because the alias
                        // Ncurrbalance cannot be used in this HAVING.
                        if (vAmount != 0 && vAmount != null)
                        {
                            lsSqlSmt.AppendLine(string.Format(CultureInfo.InvariantCulture, "  Sum(Case When dledgerdate < To_date('{0}','DD/MM/YYYY') Then nledgerdebitamt-nledgercreditamt Else 0.00 End) {1}{2}   ", ldRangeFrom.ToString("dd/MM/yyyy"), lsAmountOperator, vAmount));
                        }

                        // Closes the inner query and regroups by client; the outer GROUP BY uses
                        // the inner aliases, not table columns.
                        lsSqlSmt.AppendLine(" ) Group By dpid,nfirmnumber,Accoutcode, ClientName, branchcode  , familycode , cClientPOA ");

                        // For C, after regrouping, a client stays when the merged balance or any
                        // of the twelve adjusted buckets is negative. Each expression is written
                        // out in full because Oracle does not accept select-list aliases in
                        // HAVING.
                        if (vDebitCreditOption.Substring(0, 1) == "C")
                        {
                        lsSqlSmt.AppendLine(" Having (Sum(Ncurrbalance) < 0 Or Sum(Case When Nnetonlydrcr1 < 0 And Nnetfinaldrcr1 > 0 Then(Nnetfinaldrcr1 + Nnetonlydrcr1) Else Nnetfinaldrcr1 End) < 0 Or Sum(Case When Nnetonlydrcr2 < 0 And Nnetfinaldrcr2 > 0 Then(Nnetfinaldrcr2 + Nnetonlydrcr2) Else Nnetfinaldrcr2 End) < 0 Or Sum(Case When Nnetonlydrcr3 < 0 And Nnetfinaldrcr3 > 0 Then(Nnetfinaldrcr3 + Nnetonlydrcr3) Else Nnetfinaldrcr3 End) < 0  ");

                           lsSqlSmt.AppendLine(" Or Sum(Case When Nnetonlydrcr4 < 0 And Nnetfinaldrcr4 > 0 Then(Nnetfinaldrcr4 + Nnetonlydrcr4) Else Nnetfinaldrcr4 End) < 0   Or Sum(Case When Nnetonlydrcr5 < 0 And Nnetfinaldrcr5 > 0 Then(Nnetfinaldrcr5 + Nnetonlydrcr5) Else Nnetfinaldrcr5 End) < 0   Or Sum(Case When Nnetonlydrcr6 < 0 And Nnetfinaldrcr6 > 0 Then(Nnetfinaldrcr6 + Nnetonlydrcr6) Else Nnetfinaldrcr6 End) < 0 ");

                           lsSqlSmt.AppendLine(" Or Sum(Case When Nnetonlydrcr7 < 0 And Nnetfinaldrcr7 > 0 Then(Nnetfinaldrcr7 + Nnetonlydrcr7) Else Nnetfinaldrcr7 End) < 0   Or Sum(Case When Nnetonlydrcr8 < 0 And Nnetfinaldrcr8 > 0 Then(Nnetfinaldrcr8 + Nnetonlydrcr8) Else Nnetfinaldrcr8 End) < 0   Or Sum(Case When Nnetonlydrcr9 < 0 And Nnetfinaldrcr9 > 0 Then(Nnetfinaldrcr9 + Nnetonlydrcr9) Else Nnetfinaldrcr9 End) < 0 ");

                           lsSqlSmt.AppendLine(" Or Sum(Case When Nnetonlydrcr10 < 0 And Nnetfinaldrcr10 > 0 Then(Nnetfinaldrcr10 + Nnetonlydrcr10) Else Nnetfinaldrcr10 End) < 0   Or Sum(Case When Nnetonlydrcr11 < 0 And Nnetfinaldrcr11 > 0 Then(Nnetfinaldrcr11 + Nnetonlydrcr11) Else Nnetfinaldrcr11 End) < 0   Or Sum(Case When Nnetonlydrcr12 < 0 And Nnetfinaldrcr12 > 0 Then(Nnetfinaldrcr12 + Nnetonlydrcr12) Else Nnetfinaldrcr12 End) < 0 ");

                           lsSqlSmt.AppendLine(" ) ");
                    }
                        // For D, a client stays when the merged balance or any of the twelve
                        // adjusted buckets is positive.
                        if (vDebitCreditOption.Substring(0, 1) == "D")
                        {
                            lsSqlSmt.AppendLine("Having (Sum(Ncurrbalance) > 0 Or Sum(Case When Nnetonlydrcr1 < 0 And Nnetfinaldrcr1 > 0 Then(Nnetfinaldrcr1 + Nnetonlydrcr1) Else Nnetfinaldrcr1 End) > 0 Or Sum(Case When Nnetonlydrcr2 < 0 And Nnetfinaldrcr2 > 0 Then(Nnetfinaldrcr2 + Nnetonlydrcr2) Else Nnetfinaldrcr2 End) > 0 Or Sum(Case When Nnetonlydrcr3 < 0 And Nnetfinaldrcr3 > 0 Then(Nnetfinaldrcr3 + Nnetonlydrcr3) Else Nnetfinaldrcr3 End) > 0 ");
                            lsSqlSmt.AppendLine("  Or Sum(Case When Nnetonlydrcr4 < 0 And Nnetfinaldrcr4 > 0 Then(Nnetfinaldrcr4 + Nnetonlydrcr4) Else Nnetfinaldrcr4 End) > 0 or Sum(Case When Nnetonlydrcr5 < 0 And Nnetfinaldrcr5 > 0 Then(Nnetfinaldrcr5 + Nnetonlydrcr5) Else Nnetfinaldrcr5 End) > 0 or Sum(Case When Nnetonlydrcr6 < 0 And Nnetfinaldrcr6 > 0 Then(Nnetfinaldrcr6 + Nnetonlydrcr6) Else Nnetfinaldrcr6 End) > 0  ");

                            lsSqlSmt.AppendLine("  Or Sum(Case When Nnetonlydrcr7 < 0 And Nnetfinaldrcr7 > 0 Then(Nnetfinaldrcr7 + Nnetonlydrcr7) Else Nnetfinaldrcr7 End) > 0 or Sum(Case When Nnetonlydrcr8 < 0 And Nnetfinaldrcr8 > 0 Then(Nnetfinaldrcr8 + Nnetonlydrcr8) Else Nnetfinaldrcr8 End) > 0 or Sum(Case When Nnetonlydrcr9 < 0 And Nnetfinaldrcr9 > 0 Then(Nnetfinaldrcr9 + Nnetonlydrcr9) Else Nnetfinaldrcr9 End) > 0  ");

                            lsSqlSmt.AppendLine("  Or Sum(Case When Nnetonlydrcr10 < 0 And Nnetfinaldrcr10 > 0 Then(Nnetfinaldrcr10 + Nnetonlydrcr10) Else Nnetfinaldrcr10 End) > 0 or Sum(Case When Nnetonlydrcr11 < 0 And Nnetfinaldrcr11 > 0 Then(Nnetfinaldrcr11 + Nnetonlydrcr11) Else Nnetfinaldrcr11 End) > 0 or Sum(Case When Nnetonlydrcr12 < 0 And Nnetfinaldrcr12 > 0 Then(Nnetfinaldrcr12 + Nnetonlydrcr12) Else Nnetfinaldrcr12 End) > 0  ");

                            lsSqlSmt.AppendLine("  ) ");
                        }

                        // For A, the first group keeps a client when the balance or any of the
                        // first three adjusted buckets is negative; the second group, joined by
                        // OR, keeps one when the balance or any of the twelve is positive.
                        if (vDebitCreditOption.Substring(0, 1) == "A")
                        {

                        lsSqlSmt.AppendLine(" Having (Sum(Ncurrbalance) < 0 Or Sum(Case When Nnetonlydrcr1 < 0 And Nnetfinaldrcr1 > 0 Then(Nnetfinaldrcr1 + Nnetonlydrcr1) Else Nnetfinaldrcr1 End) < 0 Or Sum(Case When Nnetonlydrcr2 < 0 And Nnetfinaldrcr2 > 0 Then(Nnetfinaldrcr2 + Nnetonlydrcr2) Else Nnetfinaldrcr2 End) < 0 Or Sum(Case When Nnetonlydrcr3 < 0 And Nnetfinaldrcr3 > 0 Then(Nnetfinaldrcr3 + Nnetonlydrcr3) Else Nnetfinaldrcr3 End) < 0) ");

                        // The positive half for A, covering the balance and buckets 1 to 3 on this
                        // line and buckets 4 to 12 on the lines that follow.
                        lsSqlSmt.AppendLine(" or (Sum(Ncurrbalance) > 0 Or Sum(Case When Nnetonlydrcr1 < 0 And Nnetfinaldrcr1 > 0 Then(Nnetfinaldrcr1 + Nnetonlydrcr1) Else Nnetfinaldrcr1 End) > 0 Or Sum(Case When Nnetonlydrcr2 < 0 And Nnetfinaldrcr2 > 0 Then(Nnetfinaldrcr2 + Nnetonlydrcr2) Else Nnetfinaldrcr2 End) > 0 Or Sum(Case When Nnetonlydrcr3 < 0 And Nnetfinaldrcr3 > 0 Then(Nnetfinaldrcr3 + Nnetonlydrcr3) Else Nnetfinaldrcr3 End) > 0  ");

                        lsSqlSmt.AppendLine(" Or Sum(Case When Nnetonlydrcr4 < 0 And Nnetfinaldrcr4 > 0 Then(Nnetfinaldrcr4 + Nnetonlydrcr4) Else Nnetfinaldrcr4 End) > 0 Or Sum(Case When Nnetonlydrcr5 < 0 And Nnetfinaldrcr5 > 0 Then(Nnetfinaldrcr5 + Nnetonlydrcr5) Else Nnetfinaldrcr5 End) > 0 Or Sum(Case When Nnetonlydrcr6 < 0 And Nnetfinaldrcr6 > 0 Then(Nnetfinaldrcr6 + Nnetonlydrcr6) Else Nnetfinaldrcr6 End) > 0  ");

                        lsSqlSmt.AppendLine(" Or Sum(Case When Nnetonlydrcr7 < 0 And Nnetfinaldrcr7 > 0 Then(Nnetfinaldrcr7 + Nnetonlydrcr7) Else Nnetfinaldrcr7 End) > 0 Or Sum(Case When Nnetonlydrcr8< 0 And Nnetfinaldrcr8 > 0 Then(Nnetfinaldrcr8 + Nnetonlydrcr8) Else Nnetfinaldrcr8 End) > 0 Or Sum(Case When Nnetonlydrcr9 < 0 And Nnetfinaldrcr9 > 0 Then(Nnetfinaldrcr9 + Nnetonlydrcr9) Else Nnetfinaldrcr9 End) > 0  ");

                        lsSqlSmt.AppendLine(" Or Sum(Case When Nnetonlydrcr10 < 0 And Nnetfinaldrcr10 > 0 Then(Nnetfinaldrcr10 + Nnetonlydrcr10) Else Nnetfinaldrcr10 End) > 0 Or Sum(Case When Nnetonlydrcr11 < 0 And Nnetfinaldrcr11 > 0 Then(Nnetfinaldrcr11 + Nnetonlydrcr11) Else Nnetfinaldrcr11 End) > 0 Or Sum(Case When Nnetonlydrcr12 < 0 And Nnetfinaldrcr12 > 0 Then(Nnetfinaldrcr12 + Nnetonlydrcr12) Else Nnetfinaldrcr12 End) > 0  ");

                        lsSqlSmt.AppendLine(" )  ");
                    }

                        // When an amount is given, the merged balance is also compared with the
                        // operator. This AND follows whichever HAVING the option produced; D and C
                        // each have one, so the clause is always well formed for them.
                        if (vAmount != 0 && vAmount != null)
                        {
                            lsSqlSmt.AppendFormat(CultureInfo.InvariantCulture, " and  Sum(Ncurrbalance) {0}{1} ", lsAmountOperator, vAmount);
                        }

                        // Closes claging; its ORDER BY sorts by the third column, Accoutcode, and
                        // the outer select then applies its own order.
                        lsSqlSmt.AppendLine(" Order By 3 ) ");

                    // Final select for this branch: report columns from claging plus the holding
                    // columns. It has no nfirmnumber column, and cfreezaccount and cClientPOA
                    // follow bucket 12.
                    lsSqlSmt.AppendLine("      Select   claging.ndpid,                       ");
                    lsSqlSmt.AppendLine("      claging.Accoutcode,                                  ");
                    lsSqlSmt.AppendLine("      claging.ClientName  ,                                              ");
                    lsSqlSmt.AppendLine("       claging.cbranchcode ,                               ");
                    lsSqlSmt.AppendLine("        claging.cfamilycode ,                              ");

                    lsSqlSmt.AppendLine("   claging.Ncurrbalance,claging.Nnetfinaldrcr1,claging.Nnetfinaldrcr2, claging.Nnetfinaldrcr3,claging.Nnetfinaldrcr4,claging.Nnetfinaldrcr5,claging.Nnetfinaldrcr6,claging.Nnetfinaldrcr7 ,claging.Nnetfinaldrcr8,claging.Nnetfinaldrcr9,claging.Nnetfinaldrcr10,claging.Nnetfinaldrcr11,claging.Nnetfinaldrcr12,claging.cfreezaccount ,claging.cClientPOA,       ");

                    // Null when vIsHoldValue is false or the client held nothing on vHolddate.
                    lsSqlSmt.AppendLine(" clexposure.nfreebal, clexposure.namount ");
                    lsSqlSmt.AppendLine(" from claging, clexposure ");
                    lsSqlSmt.AppendLine(" where claging.nfirmnumber = clexposure.nfirmnumber(+) ");
                    lsSqlSmt.AppendLine(" and claging.Accoutcode = clexposure.cclientboid(+) ");
                    // Position 3 in this select is ClientName, so rows come out by client name
                    // rather than by account code.
                    lsSqlSmt.AppendLine(" order by 3 ");
                }
                else
                {
                    // On-balance branch, taken when vIsonbalance is true and vIsNewCheck false:
                    // buckets are the plain cumulatives with no credit adjustment, and the amount
                    // arguments play no part.
                    lsSqlSmt.AppendLine("   with clparameter as                                                  ");
                    lsSqlSmt.AppendLine("   (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,       ");
                    lsSqlSmt.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,     ");
                    lsSqlSmt.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate     ");
                    lsSqlSmt.AppendLine("    from TBLCDSLPARAMETER     ");
                    lsSqlSmt.AppendFormat("  where TBLCDSLPARAMETER.nfirmnumber = {0} ), ", vFirmnumber);

                    // The same hold-value chain as the other branches.
                    if (vIsHoldValue) // if (vIsHoldValue)
                    {
                        lsSqlSmt.AppendLine("    isindetails as             ");
                        lsSqlSmt.AppendLine("    (select TBLCDSLBOHOLDINGNEW.cisincode      ");
                        lsSqlSmt.AppendLine("      from TBLCDSLBOHOLDINGNEW                 ");
                        lsSqlSmt.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("    and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("      group by TBLCDSLBOHOLDINGNEW.cisincode),  ");

                        lsSqlSmt.AppendLine("   tblclosingrate as                ");
                        lsSqlSmt.AppendLine("   (select isindetails.cisincode,  ");
                        lsSqlSmt.AppendFormat("  dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/MM/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate)  ", vMrkdate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("    .getrate() as nclosingrate        ");
                        lsSqlSmt.AppendLine("    from isindetails, clparameter),        ");

                        lsSqlSmt.AppendLine("  holdingvalue as      ");
                        lsSqlSmt.AppendLine("  (select sum(isinholding.ntotalholdingqty * tblclosingrate.nclosingrate) as totalholdingvalue ");
                        lsSqlSmt.AppendLine("     from tblclosingrate,      ");
                        lsSqlSmt.AppendLine("          (select TBLCDSLBOHOLDINGNEW.cisincode, sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as ntotalholdingqty  ");
                        lsSqlSmt.AppendLine("              from TBLCDSLBOHOLDINGNEW  ");
                        lsSqlSmt.AppendFormat("             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("             group by TBLCDSLBOHOLDINGNEW.cisincode) isinholding  ");
                        lsSqlSmt.AppendLine("    where isinholding.cisincode = tblclosingrate.cisincode),  ");

                        lsSqlSmt.AppendLine(" clexposure as  ");
                        lsSqlSmt.AppendLine("  (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid, ");
                        lsSqlSmt.AppendLine("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nfreebal, ");
                        lsSqlSmt.AppendLine("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate) as namount ");
                        lsSqlSmt.AppendLine("     from TBLCDSLBOHOLDINGNEW, tblclosingrate ");
                        lsSqlSmt.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        lsSqlSmt.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                        lsSqlSmt.AppendLine("      and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode           ");
                        lsSqlSmt.AppendLine("    group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid),  ");
                    }
                    else // if (vIsHoldValue)
                    {
                        lsSqlSmt.AppendLine(" clexposure as  ");
                        lsSqlSmt.AppendFormat("  (select {0} as nfirmnumber, ' ' as cclientboid, ", vFirmnumber);
                        lsSqlSmt.AppendLine("          0 as nfreebal, ");
                        lsSqlSmt.AppendLine("          0 as namount ");
                        lsSqlSmt.AppendLine("     from dual ), ");
                    } // if (vIsHoldValue)

                    // claging here is a single-level select that joins per-client ledger totals to
                    // the master, back-office, company and POA tables.
                    lsSqlSmt.AppendLine(" claging as ");
                    lsSqlSmt.AppendLine(" ( Select TBLCDSLCOMPANY.ndpid, ");
                    // The column order ndpid, Accoutcode, nfirmnumber puts nfirmnumber third, and
                    // that is what this CTE's 'Order By 3' sorts by.
                    lsSqlSmt.AppendLine(" TBLCDSLCLMAST.cclientboid As Accoutcode, TBLCDSLCLMAST.nfirmnumber, ");
                    lsSqlSmt.AppendLine(" cclientname as ClientName, ");
                    lsSqlSmt.AppendLine(" TBLCDSLCLMAST.cbranchcode as cbranchcode, ");
                    lsSqlSmt.AppendLine(" TBLCDSLCLMAST.cfamilycode as cfamilycode, TBLCDSLCLBACKOFFDETAILS.Cfreezaccount As cfreezaccount ,  cClientPOA, ");

                    // Plain cumulatives: bucket 1 is the net of all entries dated D-vDatePeriod1
                    // or earlier, for example D-30, with debits and credits combined into one
                    // signed figure.
                    lsSqlSmt.AppendLine(" Ncurrbalance  As Ncurrbalance,         ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr1 As Nnetfinaldrcr1,     ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr2 as Nnetfinaldrcr2,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr3 as Nnetfinaldrcr3,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr4 as Nnetfinaldrcr4,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr5 as Nnetfinaldrcr5,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr6 as Nnetfinaldrcr6,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr7 as Nnetfinaldrcr7,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr8 as Nnetfinaldrcr8,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr9 as Nnetfinaldrcr9,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr10 as Nnetfinaldrcr10,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr11 as Nnetfinaldrcr11,       ");
                    lsSqlSmt.AppendLine(" Nnetfinaldrcr12 as Nnetfinaldrcr12       ");
                    // tblld sums per firm and account from the ledger alone; the conditions
                    // applied before grouping are firm, the date bound D+1 and the financial year
                    // test.
                    lsSqlSmt.AppendLine("  From (  Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,  Sum(Case  ");
                    lsSqlSmt.AppendLine(string.Format("   When Dledgerdate <  To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFrom.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                 Nledgerdebitamt - Nledgercreditamt  ");
                    lsSqlSmt.AppendLine("                  Else                                 ");
                    lsSqlSmt.AppendLine("                   0.00                                ");
                    lsSqlSmt.AppendLine("              End) As Ncurrbalance,                    ");

                    lsSqlSmt.AppendLine("          Sum(Case                                     ");
                    // With vDatePeriod1 = 30, entries dated D-30 or earlier count, the same
                    // cut-off as the default branch.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo1.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                 Else                                  ");
                    lsSqlSmt.AppendLine("                  0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr1,                   ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod2 = 60, entries dated D-60 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo2.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr2,                   ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod3 = 90, entries dated D-90 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo3.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr3,                  ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod4 = 120, entries dated D-120 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo4.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr4,                  ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod5 = 150, entries dated D-150 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo5.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr5,                  ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod6 = 180, entries dated D-180 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo6.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr6,                  ");

                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod7 = 210, entries dated D-210 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo7.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr7,                  ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod8 = 240, entries dated D-240 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo8.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr8,                  ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod9 = 270, entries dated D-270 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo9.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr9,                  ");


                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod10 = 300, entries dated D-300 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo10.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr10,                  ");

                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    // With vDatePeriod11 = 330, entries dated D-330 or earlier count.
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo11.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr11,                  ");

                    // Last cumulative, with no trailing comma because it ends the select list;
                    // with vDatePeriod12 = 360, entries dated D-360 or earlier count.
                    lsSqlSmt.AppendLine("          Sum(Case                                      ");
                    lsSqlSmt.AppendLine(string.Format("                  When Dledgerdate < To_date('{0}', 'DD/MM/YYYY') Then ", ldRangeFromTo12.ToString("dd/MM/yyyy")));
                    lsSqlSmt.AppendLine("                   Nledgerdebitamt - Nledgercreditamt   ");
                    lsSqlSmt.AppendLine("                  Else                                  ");
                    lsSqlSmt.AppendLine("                   0.00                                 ");
                    lsSqlSmt.AppendLine("              End) As Nnetfinaldrcr12                  ");

                    // No other table is joined inside tblld, so the branch and family fragment
                    // cannot be used here and is added to the outer WHERE instead.
                    lsSqlSmt.AppendLine("     From TBLCDSLLEDGER          ");
                    lsSqlSmt.AppendLine(string.Format(" where TBLCDSLLEDGER.Nfirmnumber ={0} ", vFirmnumber));
                    // Upper bound D+1, so entries dated D are included.
                    lsSqlSmt.AppendLine(string.Format(" And Dledgerdate <  To_date('{0}', 'DD/MM/YYYY')   ", ldRangeFrom.ToString("dd/MM/yyyy")));

                    // Same year rule as the other branches, applied inside tblld before grouping.
                    if (vPreviewsYear != null)
                    {
                        lsSqlSmt.AppendLine(string.Format(" And (Cfinancialyear = '{0}' Or (Cfinancialyear = '{1}' And Nentrycode != 1)) ", lsPreviewsYear, lsFinancialyear));
                    }
                    else
                    {
                        lsSqlSmt.AppendLine(string.Format(" And cfinancialyear = '{0}' ", lsFinancialyear));
                    }

                    // tblld is joined by commas to the master, back-office and company tables, all
                    // as inner joins, and to tbltemp as an optional one.
                    lsSqlSmt.AppendLine("  group by TBLCDSLLEDGER.nfirmnumber, TBLCDSLLEDGER.caccountcode ) tblld,TBLCDSLCLMAST , TBLCDSLCLBACKOFFDETAILS,TBLCDSLCOMPANY,    ");


                    // The POA subquery is built with AppendFormat calls that take no arguments;
                    // each piece begins with a space because nothing adds line breaks between
                    // them.
                    lsSqlSmt.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA " ); 
                    lsSqlSmt.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                    lsSqlSmt.AppendFormat(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                    lsSqlSmt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");                   
                    lsSqlSmt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                    // This variant also requires Cpoastatus 'N' on the holder row, in addition to
                    // the holder-type test.
                    lsSqlSmt.AppendFormat(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                    lsSqlSmt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                    lsSqlSmt.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");

                    // Joins per-client totals to the master by account and firm.
                    lsSqlSmt.AppendLine("    Where tblld.Caccountcode = TBLCDSLCLMAST.Cclientboid                          ");
                    lsSqlSmt.AppendLine("      And tblld.Nfirmnumber = TBLCDSLCLMAST.Nfirmnumber                 ");
                    lsSqlSmt.AppendLine("      And TBLCDSLCLMAST.Nfirmnumber = TBLCDSLCLBACKOFFDETAILS.Nfirmnumber       ");
                    lsSqlSmt.AppendLine("      And TBLCDSLCLMAST.Cclientboid = TBLCDSLCLBACKOFFDETAILS.Cclientboid       ");
                    lsSqlSmt.AppendLine("      And TBLCDSLCLMAST.Nfirmnumber = TBLCDSLCOMPANY.Nfirmnumber       ");
                    // Optional POA join; a client with no qualifying holder row gets a null
                    // cClientPOA here, since this branch does not wrap the flag in nvl.
                    lsSqlSmt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                    lsSqlSmt.AppendFormat(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");

                    // The branch and family fragment extends this WHERE, which already names
                    // TBLCDSLCLMAST.
                    if (!string.IsNullOrWhiteSpace(lsFilterQuery))
                    {
                        lsSqlSmt.AppendFormat("{0}", lsFilterQuery);
                    }

                    // D and C add a sign test on Ncurrbalance, while A adds none, so for A every
                    // client with ledger rows in range is reported regardless of balance.
                    if (vDebitCreditOption.Substring(0, 1) == "D")
                    {                        
                        lsSqlSmt.AppendLine(string.Format(" And  Ncurrbalance  > 0     ", ldRangeFrom.ToString("dd/MM/yyyy")));
                    }

                    // C keeps strictly negative balances; a balance of 0 is excluded for both D
                    // and C.
                    if (vDebitCreditOption.Substring(0, 1) == "C")
                    {
                        lsSqlSmt.AppendLine(string.Format(" And Ncurrbalance  < 0  ", ldRangeFrom.ToString("dd/MM/yyyy")));
                    }

                    // Closes claging, ordered by its third column.
                    lsSqlSmt.AppendLine(" Order By 3        )  ");

                    // Final select. Here cfreezaccount and cClientPOA come before Ncurrbalance,
                    // while the default branch places them after bucket 12, so only lookups by
                    // column name read the same across branches.
                    lsSqlSmt.AppendLine(" Select claging.ndpid, ");
                    lsSqlSmt.AppendLine(" claging.Accoutcode, ");
                    lsSqlSmt.AppendLine(" claging.ClientName, ");
                    lsSqlSmt.AppendLine(" claging.cbranchcode, ");
                    lsSqlSmt.AppendLine(" claging.cfamilycode, claging.cfreezaccount ,claging.cClientPOA,");

                    // Cumulative buckets pass through unchanged from claging.
                    lsSqlSmt.AppendLine(" claging.Ncurrbalance,claging.Nnetfinaldrcr1,claging.Nnetfinaldrcr2,claging.Nnetfinaldrcr3,    ");
                    lsSqlSmt.AppendLine(" claging.Nnetfinaldrcr4,claging.Nnetfinaldrcr5,claging.Nnetfinaldrcr6,claging.Nnetfinaldrcr7,claging.Nnetfinaldrcr8,claging.Nnetfinaldrcr9,claging.Nnetfinaldrcr10,claging.Nnetfinaldrcr11,claging.Nnetfinaldrcr12, ");

                    // Null when vIsHoldValue is false or the client held nothing on vHolddate.
                    lsSqlSmt.AppendLine(" clexposure.nfreebal, clexposure.namount ");
                    lsSqlSmt.AppendLine(" from claging, clexposure ");
                    lsSqlSmt.AppendLine(" where claging.nfirmnumber = clexposure.nfirmnumber(+) ");
                    lsSqlSmt.AppendLine(" and claging.Accoutcode = clexposure.cclientboid(+) ");
                    // Position 3 in this select is ClientName.
                    lsSqlSmt.AppendLine(" order by 3 ");
                }


                // Set before execution; if ExecuteDataTable throws, the catch replaces this value.
                lcErrorMessage = "OK";
                // With lbReturnError, the caller gets the exact SQL text that runs, after the 'OK'
                // line.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lsSqlSmt.ToString();
                }

                // The builder is converted to text again here, so the executed text matches the
                // one reported above; whatever ExecuteDataTable returns is passed back unchanged.
                return ExecuteDataTable(lsSqlSmt.ToString());                

            }
            catch (Exception err)
            {
                // The ref message is assigned before the rethrow, so the caller's variable already
                // holds it while the exception propagates. It carries the stack trace, not the
                // exception message.
                lcErrorMessage = "Error : " + err.StackTrace.ToString();
                if (lbReturnError)
                {
                    // The SQL built so far, complete or partial, is appended so a failure can be
                    // matched to the text that caused it.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lsSqlSmt.ToString();
                }
                // 'throw;' rethrows the original exception with its stack trace intact, so no
                // DataTable is returned on failure.
                throw;
            }
        }
    }
}
