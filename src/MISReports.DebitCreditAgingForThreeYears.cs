/*
 * Builds and runs Oracle SQL for a firm's ledger aging report, which spreads each account's
 * outstanding net balance over six age bands measured back from a chosen date. It also reads the
 * category-25 rows of a general category table. The aging method picks a debit-side or credit-side
 * query from one option string, and both branches use the same chain of CTEs: a one-row minimum
 * financial year, a set of bounced-cheque vouchers to exclude, per-date amounts with running
 * totals, and per-bucket totals whose allocation is pivoted into one row per account. Both methods
 * report status through a ref message string, optionally with the SQL text, and rethrow any
 * exception after setting it.
 */
using System;
using System.Data;
using System.Text;
using TelraVio;
using System.Dynamic;
using System.Linq;


namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        #region ".. GetReportsData .."

        #region ".. GetDataForDebitCreditAgingFOR3year .. "
        /// <summary>
        /// Returns one row per account with CACCOUNTCODE, CCLIENTNAME, NLEDGERAMOUNT (the account's
        /// net balance) and six pivoted bucket columns holding the part of that balance placed in
        /// each age band as of vFromdate. vDebitCreditOption must equal "Debitors" exactly, case
        /// included, to get the debit-side query; any other value, null included, builds the
        /// credit-side query. lcErrorMessage is written before the query runs and again on failure,
        /// so the caller sees it even when the exception propagates.
        /// </summary>
        public DataTable GetDataForDebitCreditAgingFOR3year(long vFirmnumber, DateTime vFromdate, string vDebitCreditOption, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // The whole statement is built in this buffer; the catch block also reads it, so on
            // failure it holds whatever had been appended before the exception.
            StringBuilder lcSQL = new StringBuilder();
            string lcOrderBy = string.Empty;
            string lcWhere = string.Empty;
            try
            {
                // Starts a WITH clause: each CTE below is separated by a comma, and the final
                // Select after the last CTE consumes them. Tblminfayear is a single-row constant
                // from dual holding the earliest financial year the ledger scan will accept.
                lcSQL.AppendLine("  With Tblminfayear As ");
                // The parenthesis opened here is closed by the first line of whichever branch
                // runs, so both branches must begin with that closing text.
                lcSQL.AppendLine("   (Select '2009-2010' As Cminfayear  from dual  ");
                // Exact, case-sensitive comparison that selects the debit branch; everything else
                // falls into the credit branch. The two branches differ only in which amount
                // column is summed and the sign of the net balance.
                if (vDebitCreditOption == "Debitors")
                {
                    // Closes Tblminfayear, which was opened before the branch split, and adds the
                    // comma before the next CTE.
                    lcSQL.AppendLine("                  ), ");
                    // Tblbounce collects the voucher, account and financial year of each cash/bank
                    // voucher line for this firm whose header has Nchequebounce = 1 or whose
                    // cheque number begins with 'R-'. Ledger rows that match one of these triples
                    // are dropped from the aging further down. The MATERIALIZE hint asks Oracle to
                    // evaluate the CTE once into a temporary result instead of merging it into the
                    // outer query.
                    lcSQL.AppendLine(" Tblbounce As                                                                        ");
                    lcSQL.AppendLine("  (Select /*+ MATERIALIZE */                                                         ");
                    lcSQL.AppendLine("    b.Cvouchernumber As Cvouchernumber,                                              ");
                    lcSQL.AppendLine("    c.Caccountcode As Caccountcode,                                                  ");
                    lcSQL.AppendLine("    b.Cfinancialyear As Cfinancialyear                                               ");
                    lcSQL.AppendLine("     From tblcdslcashbankrp b                                                        ");
                    lcSQL.AppendLine("    Inner Join tblcdslcashbankdet c                                                  ");
                    lcSQL.AppendLine("       On b.Nfirmnumber = c.Nfirmnumber                                              ");
                    lcSQL.AppendLine("      And b.Cvouchernumber = c.Cvouchernumber                                        ");
                    lcSQL.AppendLine("      And b.Cfinancialyear = c.Cfinancialyear                                        ");
                    lcSQL.AppendLine("    Where (b.Nchequebounce = 1 Or Substr(b.Cchequenumber, 1, 2) = 'R-')              ");
                    // AppendFormat adds no line break, so each formatted fragment relies on its
                    // trailing spaces and the leading spaces of the next line to keep SQL tokens
                    // apart. This fragment also closes Tblbounce and supplies the comma before the
                    // next CTE. The firm number is a long and is written into the text directly.
                    lcSQL.AppendFormat("      And b.Nfirmnumber =  {0}  ), ", vFirmnumber);
                    // Tblledger reduces the firm's ledger to one row per account and ledger date
                    // up to vFromdate. Each row carries that date's summed debit amount, its age
                    // bucket, a running total and the account's overall net balance.
                    lcSQL.AppendLine(" Tblledger As                                                                        ");
                    lcSQL.AppendLine("  (Select /*+ MATERIALIZE */                                                         ");
                    lcSQL.AppendLine("    a.Caccountcode As Caccountcode,                                                  ");
                    lcSQL.AppendLine("    a.Dledgerdate As Dledgerdate,                                                    ");
                    // Age bucket relative to vFromdate, with each band open at its newer end and
                    // closed at its older end: 1 is within the last three months, 2 is three to
                    // six months, 3 is six to twelve, 4 is twelve to twenty-four, 5 is twenty-four
                    // to thirty-six, and 6 is anything older. A row dated exactly three months
                    // before vFromdate is not greater than Add_Months(..., -3), so it lands in
                    // bucket 2, not 1. The numbers matter downstream: Tblfinledger orders its
                    // running total by bucket, and the pivot maps 1 to 6 onto named columns.
                    lcSQL.AppendLine("    Case                                                                             ");
                    // The date is written as dd/MM/yyyy text and parsed back by To_Date with the
                    // matching mask, so both sides must keep the same pattern. Add_Months with a
                    // negative count steps back whole calendar months.
                    lcSQL.AppendFormat("      When a.Dledgerdate > Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -3) Then  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       1                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -3) And                   ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendFormat("           a.Dledgerdate > Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -6) Then  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       2                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -6) And                   ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("           a.Dledgerdate >                                                           ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -12) Then                 ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       3                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -12) And                  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("           a.Dledgerdate >                                                           ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -24) Then                 ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       4                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -24) And                  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("           a.Dledgerdate >                                                           ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -36) Then                 ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       5                                                                             ");
                    // Catches anything on or before vFromdate minus 36 months, so bucket 6 has no
                    // lower bound.
                    lcSQL.AppendLine("      Else                                                                           ");
                    lcSQL.AppendLine("       6                                                                             ");
                    lcSQL.AppendLine("    End Nbucket,                                                                     ");
                    // Namount is the debit total for this account and date. Because rows are
                    // grouped by account and date, each account has at most one row per date,
                    // which keeps the running total below strictly ordered.
                    lcSQL.AppendLine("                 Sum(a.Nledgerdebitamt) As Namount,                   ");
                    // Nrundrbal is a running sum of the daily debit totals from the newest date
                    // backward, including the current date, so Nrundrbal minus Namount is the
                    // debit posted on later dates. Example: daily debits of 400, 300, 500 and 200
                    // from newest to oldest give Nrundrbal values of 400, 700, 1200 and 1400.
                    lcSQL.AppendLine("    Sum(Sum(a.Nledgerdebitamt)) Over(Partition By a.Caccountcode Order By a.Dledgerdate Desc) As Nrundrbal,   ");
                    // Nsumbal is the account's net debit minus credit over the rows that pass this
                    // CTE's filters, repeated on each of the account's rows because the window has
                    // no ordering. The open debit is then matched against the newest debits first:
                    // a date's debit can still be open only if the debits after it do not already
                    // cover the whole net balance.
                    lcSQL.AppendLine("    Sum(Sum(a.Nledgerdebitamt - a.Nledgercreditamt)) Over(Partition By a.Caccountcode) As Nsumbal             ");
                    lcSQL.AppendLine("     From tblcdslledger a                                                                                     ");
                    // Cross join with the one-row Tblminfayear, used only to make its Cminfayear
                    // value available to the filters below.
                    lcSQL.AppendLine("    Inner Join Tblminfayear                                                                                   ");
                    lcSQL.AppendLine("       On 1 = 1                                                                                               ");
                    // The left join plus the Is Null test below keeps only ledger rows that have
                    // no matching bounced voucher line for the same account and financial year.
                    lcSQL.AppendLine("     Left Outer Join Tblbounce                                                                                ");
                    lcSQL.AppendLine("       On a.Cledgervouchernumber = Tblbounce.Cvouchernumber                                                   ");
                    lcSQL.AppendLine("      And a.Caccountcode = Tblbounce.Caccountcode                                                             ");
                    lcSQL.AppendLine("      And a.Cfinancialyear = Tblbounce.Cfinancialyear                                                         ");
                    // The same firm number restricts the bounced vouchers, the ledger rows and,
                    // later, the client master join.
                    lcSQL.AppendFormat("    Where a.Nfirmnumber ={0}  ", vFirmnumber);
                    // Rows dated after vFromdate are excluded, so the balance and all buckets are
                    // as of that date.
                    lcSQL.AppendFormat("      And a.Dledgerdate <= To_Date('{0}', 'dd/MM/yyyy')       ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("      And Tblbounce.Cvouchernumber Is Null                                                                    ");
                    // Financial years are compared as text against the literal, which matches
                    // chronological order only while every year value keeps the same
                    // start-year-first layout. Rows with Nentrycode = 1 count only when they
                    // belong to exactly that minimum year; other entry codes count for that year
                    // and all later ones.
                    lcSQL.AppendLine("      And a.Cfinancialyear >= Tblminfayear.Cminfayear                                                         ");
                    lcSQL.AppendLine("      And((a.Cfinancialyear = Tblminfayear.Cminfayear And a.Nentrycode = 1) Or                                ");
                    lcSQL.AppendLine("          a.Nentrycode != 1)                                                                                  ");
                    // Grouping on account and date is what the aggregate-inside-window expressions
                    // above run over: the inner Sum totals the date, and the outer Sum accumulates
                    // or nets those totals per account.
                    lcSQL.AppendLine("    Group By a.Caccountcode, a.Dledgerdate),                                                                  ");
                    // Tblfinledger joins the dated rows to the client, branch, region and zone
                    // masters, drops the dates whose debits are already covered, and regroups the
                    // rest by account and bucket with a second running total.
                    lcSQL.AppendLine(" Tblfinledger As                                                                                              ");
                    lcSQL.AppendLine("  (Select a.Caccountcode As Caccountcode,                                                                     ");
                    lcSQL.AppendLine("          Max(Trim(d.Cclientname)) As Cclientname,                                                            ");
                    lcSQL.AppendLine("          Max(d.Cbranchcode) As Cbranchcode,                                                                  ");
                    lcSQL.AppendLine("          Max(d.Cfamilycode) As Cfamily,                                                                      ");
                    lcSQL.AppendLine("          Max(d.Cgroupcode) As Cgroupcode,                                                                    ");
                    lcSQL.AppendLine("          Max(e.Cbranchname) As Cbranchname,                                                                  ");
                    lcSQL.AppendLine("          Max(Tblregionmaster.Crocode) As Crocode,                                                            ");
                    lcSQL.AppendLine("          Max(Tblregionmaster.Croname) As Croname,                                                            ");
                    lcSQL.AppendLine("          Max(Tblzonalmaster.Czocode) As Czocode,                                                             ");
                    lcSQL.AppendLine("          Max(Tblzonalmaster.Czoname) As Czoname,                                                             ");
                    lcSQL.AppendLine("                 Max(Family.Cfamilyname) As Cfamilyname,                                                      ");
                    lcSQL.AppendLine("          a.Nbucket As Nbucket,                                                                               ");
                    lcSQL.AppendLine("          Sum(a.Namount) As Namount,                                                                          ");
                    // Nrunbal adds up bucket totals from bucket 1 upward, that is, newest first.
                    // Continuing the example with Nsumbal of 1000, buckets 1, 2 and 3 holding 400,
                    // 300 and 500 give Nrunbal values of 400, 700 and 1200.
                    lcSQL.AppendLine("          Sum(Sum(a.Namount)) Over(Partition By a.Caccountcode Order By a.Nbucket) As Nrunbal,                ");
                    // Nsumbal is the same on every row of an account, so Max simply carries it
                    // through the grouping.
                    lcSQL.AppendLine("          Max(a.Nsumbal) As Nsumbal                                                                           ");
                    lcSQL.AppendLine("     From Tblledger a                                                                                         ");
                    // The account code is matched to the client master's Cclientboid. This join
                    // and the branch, region and zone joins are inner, so an account missing any
                    // of those master rows drops out of the report. The family join is outer and
                    // leaves Cfamilyname null when there is no match.
                    lcSQL.AppendLine("    Inner Join tblcdslclmast d                                                                                ");
                    lcSQL.AppendFormat("       On d.Nfirmnumber =  {0}  ", vFirmnumber);
                    lcSQL.AppendLine("      And d.Cclientboid = a.Caccountcode                                                                      ");
                    lcSQL.AppendLine("    Inner Join tblcdslbrmast e                                                                                ");
                    lcSQL.AppendLine("       On d.Nfirmnumber = e.Nfirmnumber                                                                       ");
                    lcSQL.AppendLine("      And d.Cbranchcode = e.Cbranchcode                                                                       ");
                    lcSQL.AppendLine("    Inner Join tblcdslromast Tblregionmaster                                                                  ");
                    lcSQL.AppendLine("       On e.Nfirmnumber = Tblregionmaster.Nfirmnumber                                                         ");
                    lcSQL.AppendLine("      And e.Crocode = Tblregionmaster.Crocode                                                                 ");
                    lcSQL.AppendLine("    Inner Join tblcdslzomast Tblzonalmaster                                                                   ");
                    lcSQL.AppendLine("       On Tblregionmaster.Nfirmnumber = Tblzonalmaster.Nfirmnumber                                            ");
                    lcSQL.AppendLine("      And Tblregionmaster.Czocode = Tblzonalmaster.Czocode                                                    ");
                    lcSQL.AppendLine("     Left Outer Join tblcdslfamily Family                                                                     ");
                    lcSQL.AppendLine("       On d.Nfirmnumber = Family.Nfirmnumber                                                                  ");
                    lcSQL.AppendLine("      And d.Cfamilycode = Family.Cfamilycode                                                                  ");
                    // Keeps a date only while the debits after it total no more than the net
                    // balance, meaning part of that date's debit is still open. In the example the
                    // left sides are 0, 400, 700 and 1200 against 1000, so the oldest date (200)
                    // is dropped. When Nsumbal is negative, even the newest date fails, because
                    // its left side is 0.
                    lcSQL.AppendLine("    Where a.Nrundrbal - a.Namount <= a.Nsumbal                                                                ");
                    // Dates with no positive debit total, and accounts whose net balance is
                    // exactly zero, contribute no rows.
                    lcSQL.AppendLine("      And a.Namount > 0                                                                                       ");
                    lcSQL.AppendLine("      And a.Nsumbal != 0                                                                                      ");
                    // The filter above runs on window values already computed in Tblledger, before
                    // this regrouping, so Nrunbal counts only the surviving dates.
                    lcSQL.AppendLine("    Group By a.Caccountcode, a.Nbucket)                                                                       ");
                    // The outer query works out each bucket's allocated share and pivots the
                    // buckets into columns. The branch, family, group, region and zone values from
                    // Tblfinledger are not selected here.
                    lcSQL.AppendLine(" Select*                                                                                                      ");
                    lcSQL.AppendLine("   From(Select Tblfina.Caccountcode As CACCOUNTCODE,                                                              ");
                    lcSQL.AppendLine("                Trim(Tblfina.Cclientname) As CCLIENTNAME,                                                     ");
                    // NLEDGERAMOUNT is the account's net balance, the total that the bucket
                    // columns split among the age bands.
                    lcSQL.AppendLine("                Tblfina.Nsumbal As NLEDGERAMOUNT,                                                             ");
                    lcSQL.AppendLine("                Tblfina.Nbucket As Nbucket,                                                                   ");
                    // Nfinalamount is the bucket's amount, capped by what remains of the balance
                    // after newer buckets, which is Nsumbal minus the buckets before this one. In
                    // the example this gives min(1000, 400) = 400, min(600, 300) = 300 and
                    // min(300, 500) = 300, so the buckets add up to the 1000 balance and the
                    // oldest partial bucket receives only its open remainder.
                    lcSQL.AppendLine("                Least(Tblfina.Nsumbal + Tblfina.Namount - Tblfina.Nrunbal,                                    ");
                    lcSQL.AppendLine("                      Tblfina.Namount) As Nfinalamount                                                        ");
                    lcSQL.AppendLine("           From Tblfinledger Tblfina                                                                          ");
                    // Repeats the coverage test at bucket level, dropping any bucket whose newer
                    // buckets already reach the net balance.
                    lcSQL.AppendLine("          Where Tblfina.Nrunbal - Tblfina.Namount <= Tblfina.Nsumbal)                                         ");
                    // Pivot groups by the remaining columns (account code, client name and net
                    // balance), giving one row per account with one column per bucket; a bucket
                    // with no row comes out null, not zero. Max passes the single value through,
                    // since each account has at most one row per bucket. Oracle returns unquoted
                    // aliases in upper case, and code reading the DataTable uses these names.
                    lcSQL.AppendLine(" Pivot(Max(Nfinalamount) For Nbucket In  (1 as  LessThen3Months ,                   ");
                    lcSQL.AppendLine("                                    2 as  Between3and6Months ,                    ");
                    lcSQL.AppendLine("                                    3 as  Between6monthsand1Year ,               ");
                    lcSQL.AppendLine("                                    4 as Between1and2Year ,                         ");
                    lcSQL.AppendLine("                                    5 as Between2and3Years ,                        ");
                    lcSQL.AppendLine("                                    6 as MoreThen3Years ))                           ");
                }
                else
                {

                    // Credit branch: the same bounce exclusion, bucket bands, joins and pivot as
                    // the debit branch. Only the amount columns and the sign of the net balance
                    // differ, so a change to one branch usually needs the same change in the
                    // other.
                    lcSQL.AppendLine("                  ), ");
                    lcSQL.AppendLine(" Tblbounce As                                                                        ");
                    lcSQL.AppendLine("  (Select /*+ MATERIALIZE */                                                         ");
                    lcSQL.AppendLine("    b.Cvouchernumber As Cvouchernumber,                                              ");
                    lcSQL.AppendLine("    c.Caccountcode As Caccountcode,                                                  ");
                    lcSQL.AppendLine("    b.Cfinancialyear As Cfinancialyear                                               ");
                    lcSQL.AppendLine("     From tblcdslcashbankrp b                                                        ");
                    lcSQL.AppendLine("    Inner Join tblcdslcashbankdet c                                                  ");
                    lcSQL.AppendLine("       On b.Nfirmnumber = c.Nfirmnumber                                              ");
                    lcSQL.AppendLine("      And b.Cvouchernumber = c.Cvouchernumber                                        ");
                    lcSQL.AppendLine("      And b.Cfinancialyear = c.Cfinancialyear                                        ");
                    lcSQL.AppendLine("    Where (b.Nchequebounce = 1 Or Substr(b.Cchequenumber, 1, 2) = 'R-')              ");
                    lcSQL.AppendFormat("      And b.Nfirmnumber =  {0}  ), ", vFirmnumber);
                    // Groups the same dated ledger rows as the debit branch, but measures credits.
                    lcSQL.AppendLine(" Tblledger As                                                                        ");
                    lcSQL.AppendLine("  (Select /*+ MATERIALIZE */                                                         ");
                    lcSQL.AppendLine("    a.Caccountcode As Caccountcode,                                                  ");
                    lcSQL.AppendLine("    a.Dledgerdate As Dledgerdate,                                                    ");
                    lcSQL.AppendLine("    Case                                                                             ");
                    lcSQL.AppendFormat("      When a.Dledgerdate > Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -3) Then  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       1                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -3) And                   ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendFormat("           a.Dledgerdate > Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -6) Then  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       2                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -6) And                   ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("           a.Dledgerdate >                                                           ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -12) Then                 ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       3                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -12) And                  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("           a.Dledgerdate >                                                           ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -24) Then                 ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       4                                                                             ");
                    lcSQL.AppendLine("      When a.Dledgerdate <=                                                          ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -24) And                  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("           a.Dledgerdate >                                                           ");
                    lcSQL.AppendFormat("           Add_Months(To_Date('{0}', 'dd/MM/yyyy'), -36) Then                 ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("       5                                                                             ");
                    lcSQL.AppendLine("      Else                                                                           ");
                    lcSQL.AppendLine("       6                                                                             ");
                    lcSQL.AppendLine("    End Nbucket,                                                                     ");
                    // Here Namount and its running total use credit amounts, so the aging spreads
                    // an account's net credit balance over its most recent credits.
                    lcSQL.AppendLine("                 Sum(a.Nledgercreditamt) As Namount,                   ");
                    lcSQL.AppendLine("    Sum(Sum(a.Nledgercreditamt)) Over(Partition By a.Caccountcode Order By a.Dledgerdate Desc) As Nrundrbal,   ");
                    // The net balance is credit minus debit, so an account whose net is on the
                    // debit side fails the coverage test at its newest date and gives no rows.
                    lcSQL.AppendLine("    Sum(Sum(a.Nledgercreditamt-Nledgerdebitamt )) Over(Partition By a.Caccountcode) As Nsumbal             ");
                    lcSQL.AppendLine("     From tblcdslledger a                                                                                     ");
                    lcSQL.AppendLine("    Inner Join Tblminfayear                                                                                   ");
                    lcSQL.AppendLine("       On 1 = 1                                                                                               ");
                    lcSQL.AppendLine("     Left Outer Join Tblbounce                                                                                ");
                    lcSQL.AppendLine("       On a.Cledgervouchernumber = Tblbounce.Cvouchernumber                                                   ");
                    lcSQL.AppendLine("      And a.Caccountcode = Tblbounce.Caccountcode                                                             ");
                    lcSQL.AppendLine("      And a.Cfinancialyear = Tblbounce.Cfinancialyear                                                         ");
                    lcSQL.AppendFormat("    Where a.Nfirmnumber ={0}  ", vFirmnumber);
                    lcSQL.AppendFormat("      And a.Dledgerdate <= To_Date('{0}', 'dd/MM/yyyy')       ", vFromdate.ToString("dd/MM/yyyy"));
                    lcSQL.AppendLine("      And Tblbounce.Cvouchernumber Is Null                                                                    ");
                    lcSQL.AppendLine("      And a.Cfinancialyear >= Tblminfayear.Cminfayear                                                         ");
                    lcSQL.AppendLine("      And((a.Cfinancialyear = Tblminfayear.Cminfayear And a.Nentrycode = 1) Or                                ");
                    lcSQL.AppendLine("          a.Nentrycode != 1)                                                                                  ");
                    lcSQL.AppendLine("    Group By a.Caccountcode, a.Dledgerdate),                                                                  ");
                    lcSQL.AppendLine(" Tblfinledger As                                                                                              ");
                    lcSQL.AppendLine("  (Select a.Caccountcode As Caccountcode,                                                                     ");
                    lcSQL.AppendLine("          Max(Trim(d.Cclientname)) As Cclientname,                                                            ");
                    lcSQL.AppendLine("          Max(d.Cbranchcode) As Cbranchcode,                                                                  ");
                    lcSQL.AppendLine("          Max(d.Cfamilycode) As Cfamily,                                                                      ");
                    lcSQL.AppendLine("          Max(d.Cgroupcode) As Cgroupcode,                                                                    ");
                    lcSQL.AppendLine("          Max(e.Cbranchname) As Cbranchname,                                                                  ");
                    lcSQL.AppendLine("          Max(Tblregionmaster.Crocode) As Crocode,                                                            ");
                    lcSQL.AppendLine("          Max(Tblregionmaster.Croname) As Croname,                                                            ");
                    lcSQL.AppendLine("          Max(Tblzonalmaster.Czocode) As Czocode,                                                             ");
                    lcSQL.AppendLine("          Max(Tblzonalmaster.Czoname) As Czoname,                                                             ");
                    lcSQL.AppendLine("                 Max(Family.Cfamilyname) As Cfamilyname,                                                      ");
                    lcSQL.AppendLine("          a.Nbucket As Nbucket,                                                                               ");
                    lcSQL.AppendLine("          Sum(a.Namount) As Namount,                                                                          ");
                    lcSQL.AppendLine("          Sum(Sum(a.Namount)) Over(Partition By a.Caccountcode Order By a.Nbucket) As Nrunbal,                ");
                    lcSQL.AppendLine("          Max(a.Nsumbal) As Nsumbal                                                                           ");
                    lcSQL.AppendLine("     From Tblledger a                                                                                         ");
                    lcSQL.AppendLine("    Inner Join tblcdslclmast d                                                                                ");
                    lcSQL.AppendFormat("       On d.Nfirmnumber =  {0}  ", vFirmnumber);
                    lcSQL.AppendLine("      And d.Cclientboid = a.Caccountcode                                                                      ");
                    lcSQL.AppendLine("    Inner Join tblcdslbrmast e                                                                                ");
                    lcSQL.AppendLine("       On d.Nfirmnumber = e.Nfirmnumber                                                                       ");
                    lcSQL.AppendLine("      And d.Cbranchcode = e.Cbranchcode                                                                       ");
                    lcSQL.AppendLine("    Inner Join tblcdslromast Tblregionmaster                                                                  ");
                    lcSQL.AppendLine("       On e.Nfirmnumber = Tblregionmaster.Nfirmnumber                                                         ");
                    lcSQL.AppendLine("      And e.Crocode = Tblregionmaster.Crocode                                                                 ");
                    lcSQL.AppendLine("    Inner Join tblcdslzomast Tblzonalmaster                                                                   ");
                    lcSQL.AppendLine("       On Tblregionmaster.Nfirmnumber = Tblzonalmaster.Nfirmnumber                                            ");
                    lcSQL.AppendLine("      And Tblregionmaster.Czocode = Tblzonalmaster.Czocode                                                    ");
                    lcSQL.AppendLine("     Left Outer Join tblcdslfamily Family                                                                     ");
                    lcSQL.AppendLine("       On d.Nfirmnumber = Family.Nfirmnumber                                                                  ");
                    lcSQL.AppendLine("      And d.Cfamilycode = Family.Cfamilycode                                                                  ");
                    // Same coverage rule as the debit branch, applied to credits: a date stays
                    // only while later credits do not already cover the net credit balance.
                    lcSQL.AppendLine("    Where a.Nrundrbal - a.Namount <= a.Nsumbal                                                                ");
                    lcSQL.AppendLine("      And a.Namount > 0                                                                                       ");
                    lcSQL.AppendLine("      And a.Nsumbal != 0                                                                                      ");
                    lcSQL.AppendLine("    Group By a.Caccountcode, a.Nbucket)                                                                       ");
                    lcSQL.AppendLine(" Select*                                                                                                      ");
                    lcSQL.AppendLine("   From(Select Tblfina.Caccountcode As CACCOUNTCODE,                                                              ");
                    lcSQL.AppendLine("                Trim(Tblfina.Cclientname) As CCLIENTNAME,                                                     ");
                    lcSQL.AppendLine("                Tblfina.Nsumbal As NLEDGERAMOUNT,                                                             ");
                    lcSQL.AppendLine("                Tblfina.Nbucket As Nbucket,                                                                   ");
                    lcSQL.AppendLine("                Least(Tblfina.Nsumbal + Tblfina.Namount - Tblfina.Nrunbal,                                    ");
                    lcSQL.AppendLine("                      Tblfina.Namount) As Nfinalamount                                                        ");
                    lcSQL.AppendLine("           From Tblfinledger Tblfina                                                                          ");
                    lcSQL.AppendLine("          Where Tblfina.Nrunbal - Tblfina.Namount <= Tblfina.Nsumbal)                                         ");
                    // Same bucket-to-column mapping as the debit branch, so both options return
                    // the same column names.
                    lcSQL.AppendLine(" Pivot(Max(Nfinalamount) For Nbucket In  (1 as  LessThen3Months ,                   ");
                    lcSQL.AppendLine("                                    2 as  Between3and6Months ,                    ");
                    lcSQL.AppendLine("                                    3 as  Between6monthsand1Year ,               ");
                    lcSQL.AppendLine("                                    4 as Between1and2Year ,                         ");
                    lcSQL.AppendLine("                                    5 as Between2and3Years ,                        ");
                    lcSQL.AppendLine("                                    6 as MoreThen3Years ))                           ");

                }

                // Set before the query runs; if ExecuteDataTable throws, the catch block
                // overwrites it.
                lcErrorMessage = "OK";
                // With lbReturnError, the full SQL text is added to the status so the caller can
                // log or inspect the exact statement that ran.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcSQL.ToString();
                }
                // The DataTable comes straight from this object's ExecuteDataTable call; an empty
                // table means no account passed the filters.
                return this.ExecuteDataTable(lcSQL.ToString());
            }
            catch (Exception e)
            {
                // The message records the stack trace rather than the exception message. Because
                // lcErrorMessage is a ref parameter, the caller's variable holds it even though
                // the exception is rethrown.
                lcErrorMessage = "Error : " + e.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSQL.ToString();
                }
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers must still handle the failure.
                throw;
            }
        }
        #endregion

        #region ".. GetListForDematRequesttype .. "
        /// <summary>
        /// Returns the CCATDESC and NCATCD columns of general-category rows whose category code is
        /// 25, sorted by description. vFirmnumber does not appear in the query text. Unlike the
        /// aging method, success leaves lcErrorMessage as plain "OK" even when lbReturnError is
        /// true; the SQL text is added only on failure.
        /// </summary>
        public DataTable GetListForDematRequesttype(long vFirmnumber,  ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcSQL = new StringBuilder();
            string lcOrderBy = string.Empty;
            string lcWhere = string.Empty;
            try
            {  
                // Fixed statement with no parameters; the category code 25 is written directly
                // into the text.
                lcSQL.AppendLine("select CCATDESC,NCATCD from TBLCDSLGENCAT where NCATCD  = 25 order by CCATDESC ");

                lcErrorMessage = "OK";
                return this.ExecuteDataTable(lcSQL.ToString());
            }
            catch (Exception e)
            {
                // Same error path as the aging method: the stack trace goes into the ref message,
                // the SQL text is added if requested, and the exception is rethrown.
                lcErrorMessage = "Error : " + e.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSQL.ToString();
                }
                throw;
            }
        }
        #endregion


        #endregion
    }
}
