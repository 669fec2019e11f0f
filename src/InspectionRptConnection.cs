/*
 * Builds Oracle SQL report queries for one firm as text, runs each through ExecuteDataTable and
 * returns the resulting DataTable. GetFIUAlertData picks one of several fixed alert queries by an
 * exact option string and rethrows on failure. The other four report methods add optional branch,
 * group, family-range and operator-branch filters and return null on failure. Every report method
 * reports through a ref message that is set to "OK" before execution and, when lbReturnError is
 * set, also carries the SQL text. A private pair of methods runs a list of queries on parallel
 * threads into the shared loDataSet field and waits until every query has added its table or one
 * has failed.
 */
using Ionic.Zip;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading;

namespace TelraVio
{
    /// <summary>
    /// Each public method here assembles one complete SQL statement in a StringBuilder and hands
    /// the finished text to ExecuteDataTable; nothing is sent to the database until that final
    /// call, so the order of the Append calls is the order of the SQL clauses. Numbers and dates
    /// are written straight into the text, and free text goes through EscapeSqlText before it is
    /// placed between single quotes.
    /// </summary>
    public class InspectionRptConnection : ValidateConnection
    {
        /// <summary>
        /// Shared result container for the threaded query runner. ExecuteQueryUsingThread replaces
        /// it with a new DataSet at the start of each run, and ExecuteQuery adds one table per
        /// query to it under a lock. The report methods never read or write it. Its table count is
        /// the only completion signal the waiting loop checks, so any other code adding tables
        /// during a run would end that wait early.
        /// </summary>
        DataSet loDataSet = new DataSet();

        #region FIUReports
        /// <summary>
        /// Returns the rows for one alert type chosen by lcTranoption, which is matched exactly and
        /// case-sensitively against each literal in turn; the values are all distinct, so at most
        /// one branch appends SQL. An unmatched option leaves the builder empty, and that empty
        /// text is still passed to ExecuteDataTable. lnperiod means different things per option: a
        /// maximum day count for FIU_2374 and a percentage for FIU_2373 and FIU_2324. On failure
        /// the ref message gets the stack trace and the exception is rethrown rather than
        /// swallowed.
        /// </summary>
        public System.Data.DataTable GetFIUAlertData(long lnFirmnumber, DateTime ldFromdate, DateTime ldTodate, string lcTranoption, decimal lnperiod, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try block so the catch block can still read the partly or fully
            // built SQL when lbReturnError asks for the query text.
            System.Text.StringBuilder loSb = null;
            try
            {
                loSb = new System.Text.StringBuilder();
                // Returns only the firm's two alert parameter columns. This is the one option that
                // ignores the date range and lnperiod.
                if (lcTranoption == "Alertparametrs")
                {
                    loSb.AppendFormat(" select NACCOUNTCLOSEDINDAYS,NSUBSTANTIALPERCENT from tblcdslparameter  where nfirmnumber = {0} ", lnFirmnumber);
                }
                // FIU_2374 lists accounts whose opening and closing dates both fall inside the
                // requested range, whose open life in whole days is at most lnperiod, and which
                // had at least one qualifying transaction while open. For example, with lnperiod
                // 30, an account opened on 1 March and closed on 20 March gives ndays 19, so it is
                // listed if it also had a transaction in that window. Results are sorted by client
                // name and then by BOID.
                if (lcTranoption == "FIU_2374")
                {
                    loSb.AppendLine("  select tblcdslcldetails.cclientboid, tblcdslclmast.cclientname, tblcdslcldetails.daccountopeningdate,  ");
                    loSb.AppendLine("        tblcdslcldetails.daccountclosingdate,                                                            ");
                    // The inner trunc removes the time from the closing date only, so a
                    // time-stamped opening date leaves a fraction that the outer trunc drops. For
                    // example, closing at 20 March 00:00 and opening at 1 March 10:00 gives 18.58,
                    // which becomes 18.
                    loSb.AppendLine("        trunc(trunc(tblcdslcldetails.daccountclosingdate) -                                              ");
                    loSb.AppendLine("               tblcdslcldetails.daccountopeningdate) as ndays,                                           ");
                    loSb.AppendLine("        tblcdslclmast.cbranchcode, tblcdslclmast.cfamilycode, tblcdslclmast.cldclientcode                ");
                    loSb.AppendLine("   from tblcdslcldetails, tblcdslclmast                                                                  ");
                    loSb.AppendLine("  where                                                                ");
                    // AppendFormat adds no line break, unlike AppendLine. The padding spaces at
                    // the end of each formatted fragment are what keep its last token apart from
                    // the keyword on the next appended line.
                    loSb.AppendFormat("  TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendLine("    and tblcdslcldetails.cclientboid = tblcdslclmast.cclientboid                                         ");
                    loSb.AppendLine("    and tblcdslcldetails.nfirmnumber = tblcdslclmast.nfirmnumber                                         ");
                    // The correlated EXISTS requires at least one transaction for the same firm
                    // and BOID dated between opening and closing. The transaction's type must give
                    // a non-negative value from dpcdsl.valnum, with null counted as 0, and must
                    // not start with '-'. Accounts with no such transaction are not reported.
                    loSb.AppendLine("    and  exists (select 'x' from tblcdsltrnhistorynew where tblcdslclmast.nfirmnumber=tblcdsltrnhistorynew.nfirmnumber  ");
                    loSb.AppendLine("    and  tblcdslclmast.cclientboid=tblcdsltrnhistorynew.cclientboid                                      ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.dtransactiondate between tblcdslcldetails.daccountopeningdate and tblcdslcldetails.daccountclosingdate ");
                    loSb.AppendLine("    and nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' )          ");
                    // ndays and the range tests below all depend on the closing date. Keeping only
                    // closed accounts means still-open accounts never reach the day arithmetic.
                    loSb.AppendLine("    and tblcdslcldetails.daccountclosingdate is not null                                                 ");
                    loSb.AppendLine("    and trunc(trunc(tblcdslcldetails.daccountclosingdate) -                                              ");
                    // lnperiod is written with the invariant culture so that a value such as 30.5
                    // appears as 30.5 and not 30,5; a comma would split the SQL number. Here it is
                    // compared against the whole-day count.
                    loSb.AppendFormat(CultureInfo.InvariantCulture, "              tblcdslcldetails.daccountopeningdate) <= {0}  ", lnperiod);
                    // Dates are written as day/month/year to match the 'dd/mm/yyyy' mask of
                    // to_date, which yields midnight of that day. If the columns hold a time of
                    // day, a row dated on ldTodate after midnight falls outside the upper bound.
                    // The four bounds require both the opening and the closing date to lie in the
                    // range.
                    loSb.AppendFormat("  And tblcdslcldetails.daccountopeningdate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("  And tblcdslcldetails.daccountopeningdate <= to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("  And tblcdslcldetails.daccountclosingdate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("  And tblcdslcldetails.daccountclosingdate <= to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("  order by cclientname, cclientboid                                                                      ");
                }
                // FIU_2373 compares each transaction's consideration amount with its market value.
                // Three WITH blocks feed the final select: clparameter supplies the rate flags,
                // tblclosingrate supplies a rate per ISIN and date, and cldetails supplies client
                // names per date. Only transactions with cincludetransaction 'Y' and type '2', '3'
                // or 'DFP' inside the date range are considered.
                if (lcTranoption == "FIU_2373")
                {
                    // The parameter row is taken from the smallest nfirmnumber present in
                    // tblcdslparameter, not from lnFirmnumber. Null rate flags default to 'Y'. If
                    // the parameter table is empty, this block has no row, tblclosingrate below is
                    // empty, and the whole report returns no rows.
                    loSb.AppendLine(" with clparameter as                                                                                                                                                        ");
                    loSb.AppendLine(" (select tblcdslparameter.nfirmnumber, nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue,                                                                                    ");
                    loSb.AppendLine("         nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate,                                                                                                            ");
                    loSb.AppendLine("         trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate, tblcdslparameter.nhighvalue                                                                                   ");
                    loSb.AppendLine("    from tblcdslparameter                                                                                                                                                        ");
                    loSb.AppendLine("   where tblcdslparameter.nfirmnumber in (select min(nfirmnumber)                                                                                                                ");
                    loSb.AppendLine("                                        from tblcdslparameter)),                                                                                                                 ");
                    // tblclosingrate is joined to clparameter with no join condition, so each
                    // transaction row is paired with the single parameter row. The rate comes from
                    // dpcdsl.newclosingrate with that row's flags. DISTINCT leaves one row per
                    // firm, ISIN, name, date and rate, so the later join on ISIN and date does not
                    // multiply transactions.
                    loSb.AppendLine(" tblclosingrate as                                                                                                                                                            ");
                    loSb.AppendLine(" (select distinct tblcdsltrnhistorynew.nfirmnumber, tblcdsltrnhistorynew.cisincode,                                                                                          ");
                    loSb.AppendLine("                  tblcdslisin.cisinshortname, tblcdsltrnhistorynew.dtransactiondate,                                                                                         ");
                    loSb.AppendLine("                  dpcdsl.newclosingrate(tblcdsltrnhistorynew.cisincode, tblcdsltrnhistorynew.dtransactiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate)        ");
                    loSb.AppendLine("                  .getrate() as nclosingrate                                                                                                                                 ");
                    loSb.AppendLine("    from tblcdsltrnhistorynew, clparameter, tblcdslisin                                                                                                                      ");
                    loSb.AppendFormat("   where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate <= to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("     and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                                                                                                      ");
                    loSb.AppendLine("     and  (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                                                                                                     ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.cisincode = tblcdslisin.cisincode                                                                                                              ");
                    loSb.AppendLine("   order by tblcdsltrnhistorynew.cisincode),                                                                                                                                 ");
                    // cldetails gives one row per firm, client, name and date that has a
                    // qualifying transaction. It is joined back on all three keys so each reported
                    // transaction carries its client's name.
                    loSb.AppendLine(" cldetails as                                                                                                                                                                 ");
                    loSb.AppendLine(" (select distinct tblcdsltrnhistorynew.nfirmnumber, tblcdsltrnhistorynew.cclientboid,                                                                                        ");
                    loSb.AppendLine("                  tblcdslclmast.cclientname, tblcdsltrnhistorynew.dtransactiondate                                                                                           ");
                    loSb.AppendLine("    from tblcdsltrnhistorynew, tblcdslclmast                                                                                                                                 ");
                    loSb.AppendFormat("   where tblcdsltrnhistorynew.nfirmnumber =  {0} ", lnFirmnumber);
                    loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate <= to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("     and tblcdsltrnhistorynew.nfirmnumber = tblcdslclmast.nfirmnumber                                                                                                        ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.cclientboid = tblcdslclmast.cclientboid                                                                                                        ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                                                                                                      ");
                    loSb.AppendLine("     and  (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                                                                                                     ");
                    loSb.AppendLine("   order by tblcdsltrnhistorynew.cclientboid)                                                                                                                                ");
                    // ntranvalue is quantity times the closing rate for that ISIN on that date.
                    // For example, 10 units at 100 gives 1000. The payment details come from the
                    // optional tblcdsltrnhistoryothers row.
                    loSb.AppendLine(" select tblcdsltrnhistorynew.cclientboid, cldetails.cclientname, tblcdsltrnhistorynew.cisincode,                                                                             ");
                    loSb.AppendLine("       tblclosingrate.cisinshortname, tblcdsltrnhistorynew.nquantity,                                                                                                        ");
                    loSb.AppendLine("       tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate as ntranvalue,                                                                                           ");
                    loSb.AppendLine("       cldetails.dtransactiondate, tblcdsltrnhistoryothers.nconsiderationamt, tblcdsltrnhistoryothers.dinstpaymentdate,                                                      ");
                    loSb.AppendLine("       tblcdsltrnhistoryothers.cinstpaymentmode, tblcdsltrnhistoryothers.cinstpaymentbankac,                                                                                 ");
                    loSb.AppendLine("       tblcdsltrnhistoryothers.cinstpaymentbankbranch, tblcdsltrnhistoryothers.cinstpaymentchequenumber,                                                                     ");
                    loSb.AppendLine("       tblcdslinstpaymentmode.cinstpaymentdesc                                                                                                                               ");
                    loSb.AppendLine("  from tblcdsltrnhistorynew, cldetails, tblclosingrate, tblcdsltrnhistoryothers, tblcdslinstpaymentmode, clparameter                                                         ");
                    loSb.AppendFormat(" where tblcdsltrnhistorynew.nfirmnumber =  {0} ", lnFirmnumber);
                    loSb.AppendFormat("   and tblcdsltrnhistorynew.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("   and tblcdsltrnhistorynew.dtransactiondate <= to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("   and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                                                              ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.cisincode = tblclosingrate.cisincode                                                                   ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.dtransactiondate = tblclosingrate.dtransactiondate                                                     ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.nfirmnumber = cldetails.nfirmnumber                                                                    ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.cclientboid = cldetails.cclientboid                                                                    ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.dtransactiondate = cldetails.dtransactiondate                                                          ");
                    // These six keys form an Oracle (+) outer join, so a transaction without a
                    // tblcdsltrnhistoryothers row is kept with null payment columns. However, the
                    // final amount test needs nconsiderationamt, and a null there makes both
                    // comparisons unknown, so such rows are dropped.
                    loSb.AppendLine("   and tblcdsltrnhistorynew.nfirmnumber = tblcdsltrnhistoryothers.nfirmnumber (+)                                                  ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.cclientboid = tblcdsltrnhistoryothers.cclientboid (+)                                                  ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.cisincode = tblcdsltrnhistoryothers.cisincode (+)                                                      ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.dtransactiondate = tblcdsltrnhistoryothers.dtransactiondate (+)                                        ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.ncdsltransactionno = tblcdsltrnhistoryothers.ncdsltransactionno (+)                                    ");
                    loSb.AppendLine("   and tblcdsltrnhistorynew.ncdsltradeno = tblcdsltrnhistoryothers.ncdsltradeno (+)                                                ");
                    // Outer join to the payment mode table: the description is filled when the
                    // stored mode exists there and is null otherwise.
                    loSb.AppendLine("   and  (tblcdsltrnhistoryothers.cinstpaymentmode) =  (tblcdslinstpaymentmode.cinstpaymentmode (+) )                                     ");
                    // Outer join on the firm number. Because clparameter holds only the lowest
                    // firm's row, transactions of any other firm keep their rows rather than
                    // vanishing; no clparameter column is selected here.
                    loSb.AppendLine("   and tblcdsltrnhistorynew.nfirmnumber = clparameter.nfirmnumber(+)                                                               ");
                    // lnperiod is a percentage here, and Oracle divides it as a decimal, so 90
                    // becomes 0.9. The two conditions together keep every row whose scaled
                    // consideration differs from ntranvalue in either direction. For example, with
                    // lnperiod 90, consideration 1000 and value 1000, 900 is less than 1000 and
                    // the row is kept. With lnperiod 100 and the same amounts the values are equal
                    // and the row is dropped.
                    loSb.AppendFormat(CultureInfo.InvariantCulture, "   and (tblcdsltrnhistoryothers.nconsiderationamt * ({0}/100) < tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate ", lnperiod);
                    loSb.AppendFormat(CultureInfo.InvariantCulture, "   or tblcdsltrnhistoryothers.nconsiderationamt * ({0}/100) > tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate) ", lnperiod);

                }
                // FIU_2368 totals quantity per client, date and ISIN for ISINs whose cisinunlisted
                // is '2', and reports each combination whose total exceeds 100000. The dates,
                // transaction types and the include flag are filtered exactly as in the other
                // alerts.
                if (lcTranoption == "FIU_2368")
                {
                    // cldetails limits clients to lnFirmnumber. Its join in cltransactions also
                    // drops transactions whose BOID has no client master row.
                    loSb.AppendLine(" with cldetails as                                                        ");
                    loSb.AppendLine("  (select tblcdslclmast.nfirmnumber,                                                          ");
                    loSb.AppendLine("          tblcdslclmast.cclientboid,                                                          ");
                    loSb.AppendLine("          tblcdslclmast.cclientname                                                           ");
                    loSb.AppendLine("     from tblcdslclmast                                                                       ");
                    // This AppendFormat both closes the first WITH block and adds the comma before
                    // cltransactions. The comma has to stay inside the format string so that the
                    // two blocks form one WITH clause.
                    loSb.AppendFormat("    where tblcdslclmast.nfirmnumber = {0}),                                                     ", lnFirmnumber);
                    loSb.AppendLine(" cltransactions as                                                                            ");
                    loSb.AppendLine("  (select tblcdsltrnhistorynew.nfirmnumber,                                                   ");
                    loSb.AppendLine("          tblcdsltrnhistorynew.cclientboid,                                                   ");
                    loSb.AppendLine("          tblcdsltrnhistorynew.dtransactiondate,                                              ");
                    loSb.AppendLine("          tblcdsltrnhistorynew.cisincode,                                                     ");
                    // Quantities of all matching transactions for the same firm, client, date and
                    // ISIN are added into ntotalquantity before the threshold test. For example,
                    // two transactions of 60000 on one day in one ISIN give 120000, which is
                    // reported, while either one alone would not be.
                    loSb.AppendLine("          sum(tblcdsltrnhistorynew.nquantity) as ntotalquantity                               ");
                    loSb.AppendLine("     from tblcdsltrnhistorynew, tblcdslisin, cldetails                                        ");
                    loSb.AppendFormat("    where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate >=  to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate <=  to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("      and tblcdsltrnhistorynew.nfirmnumber = cldetails.nfirmnumber                            ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cclientboid = cldetails.cclientboid                            ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cisincode = tblcdslisin.cisincode                              ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                      ");
                    loSb.AppendLine("      and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                      ");
                    // Only ISIN master rows with this cisinunlisted value count. Transactions in
                    // other ISINs never reach the sum.
                    loSb.AppendLine("      and tblcdslisin.cisinunlisted = '2'                                                     ");
                    loSb.AppendLine("    group by tblcdsltrnhistorynew.nfirmnumber,                                                ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.cclientboid,                                                ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.dtransactiondate,                                           ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.cisincode                                                   ");
                    loSb.AppendLine("    order by tblcdsltrnhistorynew.nfirmnumber,                                                ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.cclientboid,                                                ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.dtransactiondate,                                           ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.cisincode)                                                  ");
                    loSb.AppendLine(" select cltransactions.nfirmnumber,                                                           ");
                    loSb.AppendLine("        cltransactions.cclientboid,                                                           ");
                    loSb.AppendLine("        cldetails.cclientname,                                                                ");
                    loSb.AppendLine("        cltransactions.dtransactiondate,                                                      ");
                    loSb.AppendLine("        cltransactions.cisincode,                                                             ");
                    loSb.AppendLine("        cltransactions.ntotalquantity                                                         ");
                    loSb.AppendLine("   from cltransactions, cldetails                                                             ");
                    loSb.AppendLine("  where cltransactions.nfirmnumber = cldetails.nfirmnumber                                    ");
                    loSb.AppendLine("    and cltransactions.cclientboid = cldetails.cclientboid                                    ");
                    // The threshold applies to the summed quantity, not to single transactions,
                    // and is strict, so a total of exactly 100000 is not reported.
                    loSb.AppendLine("    and cltransactions.ntotalquantity > 100000                                                ");
                }

                // FIU_2367 compares a client's total traded value per day with five times the
                // lower bound of the income range derived from the client's caicode and
                // ccustomerproductno. Only days with at least one transaction carrying one of the
                // listed transaction codes are reported.
                if (lcTranoption == "FIU_2367")
                {
                    loSb.AppendLine("  with clparameter as                                                                      ");
                    loSb.AppendLine("   (select tblcdslparameter.nfirmnumber,                                                        ");
                    loSb.AppendLine("           nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue,                           ");
                    loSb.AppendLine("           nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate,                         ");
                    loSb.AppendLine("           trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate,                        ");
                    loSb.AppendLine("           tblcdslparameter.nhighvalue                                                          ");
                    loSb.AppendLine("      from tblcdslparameter                                                                     ");
                    loSb.AppendLine("     where tblcdslparameter.nfirmnumber in                                                      ");
                    loSb.AppendLine("           (select min(nfirmnumber) from tblcdslparameter)),                                    ");
                    loSb.AppendLine("  tblclosingrate as                                                                         ");
                    loSb.AppendLine("   (select distinct tblcdsltrnhistorynew.nfirmnumber,                                       ");
                    loSb.AppendLine("                    tblcdsltrnhistorynew.cisincode,                                         ");
                    loSb.AppendLine("                    tblcdslisin.cisinshortname,                                             ");
                    loSb.AppendLine("                    tblcdsltrnhistorynew.dtransactiondate,                                  ");
                    loSb.AppendLine("                    dpcdsl.newclosingrate(tblcdsltrnhistorynew.cisincode, tblcdsltrnhistorynew.dtransactiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate) ");
                    loSb.AppendLine("                    .getrate() as nclosingrate                                              ");
                    loSb.AppendLine("      from tblcdsltrnhistorynew, clparameter, tblcdslisin                                   ");
                    loSb.AppendFormat("     where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("       and tblcdsltrnhistorynew.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("       and tblcdsltrnhistorynew.dtransactiondate <=  to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("       and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                   ");
                    loSb.AppendLine("       and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                   ");
                    loSb.AppendLine("       and tblcdsltrnhistorynew.cisincode = tblcdslisin.cisincode                           ");
                    loSb.AppendLine("     order by tblcdsltrnhistorynew.cisincode),                                              ");
                    // clincomerange gives each client of the firm an income bracket through an
                    // outer join to the derived lookup clincomecode. Clients whose code has no
                    // lookup row still appear, with null bracket values, which later makes the
                    // value test unknown and drops them.
                    loSb.AppendLine("  clincomerange as                                                                          ");
                    loSb.AppendLine("   (select tblcdslcldetails.nfirmnumber,                                                    ");
                    loSb.AppendLine("           tblcdslcldetails.cclientboid,                                                    ");
                    loSb.AppendLine("           clincomecode.caicode,                                                            ");
                    loSb.AppendLine("           clincomecode.ccustomerproductno,                                                 ");
                    loSb.AppendLine("           clincomecode.nincomefrom,                                                        ");
                    loSb.AppendLine("           clincomecode.nincometo                                                           ");
                    loSb.AppendLine("      from tblcdslcldetails,                                                                ");
                    // The CASE arms map caicode to nincomefrom as 1→0, 6→100001, 7→500001,
                    // 8→1000001, 9 and 10→2500001 and 11→10000001, and give similar fixed
                    // nincometo values. A caicode with no WHEN arm gets null, because neither CASE
                    // has an ELSE.
                    loSb.AppendLine("           (select distinct tblcdslailookup.caicode,                                        ");
                    loSb.AppendLine("                            tblcdslailookup.ccustomerproductno,                             ");
                    loSb.AppendLine("                            case caicode                                                    ");
                    loSb.AppendLine("                              when 1 then                                                   ");
                    loSb.AppendLine("                               0                                                            ");
                    loSb.AppendLine("                              when 6 then                                                   ");
                    loSb.AppendLine("                               100001                                                       ");
                    loSb.AppendLine("                              when 7 then                                                   ");
                    loSb.AppendLine("                               500001                                                       ");
                    loSb.AppendLine("                              when 8 then                                                   ");
                    loSb.AppendLine("                               1000001                                                      ");
                    loSb.AppendLine("                              when 9 then                                                   ");
                    loSb.AppendLine("                               2500001                                                      ");
                    loSb.AppendLine("                              when 10 then                                                  ");
                    loSb.AppendLine("                               2500001                                                      ");
                    loSb.AppendLine("                              when 11 then                                                  ");
                    loSb.AppendLine("                               10000001                                                     ");
                    loSb.AppendLine("                            end nincomefrom,                                                ");
                    loSb.AppendLine("                            case caicode                                                    ");
                    loSb.AppendLine("                              when 1 then                                                   ");
                    loSb.AppendLine("                               100000                                                       ");
                    loSb.AppendLine("                              when 6 then                                                   ");
                    loSb.AppendLine("                               500000                                                       ");
                    loSb.AppendLine("                              when 7 then                                                   ");
                    loSb.AppendLine("                               100000                                                       ");
                    loSb.AppendLine("                              when 8 then                                                   ");
                    loSb.AppendLine("                               2500000                                                      ");
                    loSb.AppendLine("                              when 9 then                                                   ");
                    loSb.AppendLine("                               999999999                                                    ");
                    loSb.AppendLine("                              when 10 then                                                  ");
                    loSb.AppendLine("                               10000000                                                     ");
                    loSb.AppendLine("                              when 11 then                                                  ");
                    loSb.AppendLine("                               990000000                                                    ");
                    loSb.AppendLine("                            end nincometo                                                   ");
                    loSb.AppendLine("              from tblcdslailookup                                                          ");
                    // Lookup rows with these codes are removed before the join, so clients holding
                    // them end up with null bracket values through the outer join.
                    loSb.AppendLine("             where tblcdslailookup.caicode not in (0, 2, 3, 4, 5)                           ");
                    loSb.AppendLine("             order by ccustomerproductno, caicode) clincomecode                             ");
                    loSb.AppendFormat("     where tblcdslcldetails.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendLine("       and tblcdslcldetails.caicode = clincomecode.caicode(+)                               ");
                    loSb.AppendLine("       and tblcdslcldetails.ccustomerproductno =                                            ");
                    loSb.AppendLine("           clincomecode.ccustomerproductno(+)                                               ");
                    loSb.AppendLine("    ),                                                                                      ");
                    loSb.AppendLine("  cldetails as                                                                              ");
                    loSb.AppendLine("   (select tblcdsltrnhistorynew.nfirmnumber,                                                ");
                    loSb.AppendLine("           tblcdsltrnhistorynew.cclientboid,                                                ");
                    loSb.AppendLine("           tblcdslclmast.cclientname,                                                       ");
                    loSb.AppendLine("           tblcdsltrnhistorynew.dtransactiondate,                                           ");
                    // ninstvalue adds quantity times that day's closing rate over every qualifying
                    // transaction of the client on that date, across all ISINs. For example, 100
                    // units at 50 and 20 units at 10 on one day give 5200.
                    loSb.AppendLine("           sum(tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate) as ninstvalue  ");
                    loSb.AppendLine("      from tblcdsltrnhistorynew, tblcdslclmast, tblclosingrate                              ");
                    loSb.AppendFormat("     where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("       and tblcdsltrnhistorynew.dtransactiondate >=  to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("       and tblcdsltrnhistorynew.dtransactiondate <=    to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("       and tblcdsltrnhistorynew.nfirmnumber = tblcdslclmast.nfirmnumber                     ");
                    loSb.AppendLine("       and tblcdsltrnhistorynew.cclientboid = tblcdslclmast.cclientboid                     ");
                    loSb.AppendLine("       and tblcdsltrnhistorynew.cisincode = tblclosingrate.cisincode                        ");
                    loSb.AppendLine("       and tblcdsltrnhistorynew.dtransactiondate =                                          ");
                    loSb.AppendLine("           tblclosingrate.dtransactiondate                                                  ");
                    loSb.AppendLine("       and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                   ");
                    loSb.AppendLine("       and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                    ");
                    loSb.AppendLine("     group by tblcdsltrnhistorynew.nfirmnumber,                                             ");
                    loSb.AppendLine("              tblcdsltrnhistorynew.cclientboid,                                             ");
                    loSb.AppendLine("              tblcdslclmast.cclientname,                                                    ");
                    loSb.AppendLine("              tblcdsltrnhistorynew.dtransactiondate                                         ");
                    loSb.AppendLine("     order by tblcdsltrnhistorynew.nfirmnumber,                                             ");
                    loSb.AppendLine("              tblcdsltrnhistorynew.cclientboid,                                             ");
                    loSb.AppendLine("              tblcdsltrnhistorynew.dtransactiondate)                                        ");
                    // The outer rows come from individual transactions, so a client with several
                    // transactions on one day would repeat the same day total. DISTINCT reduces
                    // these to one row per client, day and bracket.
                    loSb.AppendLine("  select distinct tblcdsltrnhistorynew.cclientboid,                                         ");
                    loSb.AppendLine("                  cldetails.cclientname,                                                    ");
                    loSb.AppendLine("                  cldetails.dtransactiondate,                                               ");
                    loSb.AppendLine("                  cldetails.ninstvalue,                                                     ");
                    loSb.AppendLine("                  clincomerange.caicode,                                                    ");
                    loSb.AppendLine("                  clincomerange.caicode,                                                    ");
                    loSb.AppendLine("                  clincomerange.ccustomerproductno,                                         ");
                    loSb.AppendLine("                  clincomerange.nincomefrom,                                                ");
                    loSb.AppendLine("                  clincomerange.nincometo                                                   ");
                    loSb.AppendLine("    from tblcdsltrnhistorynew, cldetails, clparameter, clincomerange                        ");
                    loSb.AppendFormat("   where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate >=   to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate <=   to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("     and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                     ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.nfirmnumber = cldetails.nfirmnumber                           ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.cclientboid = cldetails.cclientboid                           ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.dtransactiondate = cldetails.dtransactiondate                 ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.nfirmnumber = clparameter.nfirmnumber(+)                      ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.nfirmnumber = clincomerange.nfirmnumber                       ");
                    loSb.AppendLine("     and tblcdsltrnhistorynew.cclientboid = clincomerange.cclientboid                       ");
                    loSb.AppendLine("     and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                    ");
                    loSb.AppendLine("        --   and tblcdsltrnhistorynew.cclientboid='1200000000000001'                        ");
                    // The transaction-code filter exists only in this outer query. The day total
                    // in cldetails therefore includes qualifying transactions of any code, but a
                    // client-day is listed only if at least one of its transactions has one of
                    // these codes.
                    loSb.AppendLine("     and  (tblcdsltrnhistorynew.ctransactioncode) in ('2277','DBT','2246','CRD')                              ");
                    // For example, caicode 6 gives 5 × 100001 = 500005, so a day value of 600000
                    // is reported and 500000 is not. For caicode 1 the lower bound is 0, so any
                    // positive day value is reported.
                    loSb.AppendLine("     and cldetails.ninstvalue > clincomerange.nincomefrom * 5                               ");
                    loSb.AppendLine("   order by tblcdsltrnhistorynew.cclientboid, cldetails.dtransactiondate                    ");
                }
                // FIU_2371 follows the same three-block shape as FIU_2367 but restricts
                // transactions by creasonfortrade as well. Instead of an income bracket it reports
                // client-days whose total value exceeds the fixed amount 2500000.
                if (lcTranoption == "FIU_2371")
                {
                    loSb.AppendLine("                 with clparameter as                                                       ");
                    loSb.AppendLine("  (select tblcdslparameter.nfirmnumber,                                                        ");
                    loSb.AppendLine("          nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue,                           ");
                    loSb.AppendLine("          nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate,                         ");
                    loSb.AppendLine("          trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate,                        ");
                    loSb.AppendLine("          tblcdslparameter.nhighvalue                                                          ");
                    loSb.AppendLine("     from tblcdslparameter                                                                     ");
                    loSb.AppendLine("    where tblcdslparameter.nfirmnumber in                                                      ");
                    loSb.AppendLine("          (select min(nfirmnumber) from tblcdslparameter)),                                    ");
                    loSb.AppendLine(" tblclosingrate as                                                                         ");
                    loSb.AppendLine("  (select distinct tblcdsltrnhistorynew.nfirmnumber,                                       ");
                    loSb.AppendLine("                   tblcdsltrnhistorynew.cisincode,                                         ");
                    loSb.AppendLine("                   tblcdslisin.cisinshortname,                                             ");
                    loSb.AppendLine("                   tblcdsltrnhistorynew.dtransactiondate,                                  ");
                    loSb.AppendLine("                   dpcdsl.newclosingrate(tblcdsltrnhistorynew.cisincode, tblcdsltrnhistorynew.dtransactiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate) ");
                    loSb.AppendLine("                   .getrate() as nclosingrate                                              ");
                    loSb.AppendLine("     from tblcdsltrnhistorynew, clparameter, tblcdslisin                                   ");
                    loSb.AppendFormat("    where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate >=    to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate <=   to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                   ");
                    loSb.AppendLine("      and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                  ");
                    // The reason-for-trade list is repeated in the rate block, the day-total block
                    // and the outer query. All three therefore see the same set of transactions,
                    // and a day total never includes trades the outer query would exclude.
                    loSb.AppendLine("      and  (tblcdsltrnhistorynew.creasonfortrade) in ('1', '2', '16','DRQ','EPQ','16')                               ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cisincode = tblcdslisin.cisincode                           ");
                    loSb.AppendLine("    order by tblcdsltrnhistorynew.cisincode),                                              ");
                    loSb.AppendLine(" cldetails as                                                                              ");
                    loSb.AppendLine("  (select tblcdsltrnhistorynew.nfirmnumber,                                                ");
                    loSb.AppendLine("          tblcdsltrnhistorynew.cclientboid,                                                ");
                    loSb.AppendLine("          tblcdslclmast.cclientname,                                                       ");
                    loSb.AppendLine("          tblcdsltrnhistorynew.dtransactiondate,                                           ");
                    // Day value per client is the sum of quantity times the ISIN's closing rate
                    // for that date. For example, 30000 units at 100 give 3000000.
                    loSb.AppendLine("          SUM(tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate) as ninstvalue  ");
                    loSb.AppendLine("     from tblcdsltrnhistorynew, tblcdslclmast, tblclosingrate                              ");
                    loSb.AppendFormat("    where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate <=  to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("      and tblcdsltrnhistorynew.nfirmnumber = tblcdslclmast.nfirmnumber                     ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cclientboid = tblcdslclmast.cclientboid                     ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cisincode = tblclosingrate.cisincode                        ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.dtransactiondate =                                          ");
                    loSb.AppendLine("          tblclosingrate.dtransactiondate                                                  ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                   ");
                    loSb.AppendLine("      and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                   ");
                    loSb.AppendLine("      and  (tblcdsltrnhistorynew.creasonfortrade) in ('1', '2', '16','DRQ','EPQ','16')                               ");
                    loSb.AppendLine("    group by tblcdsltrnhistorynew.nfirmnumber,                                             ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.cclientboid,                                             ");
                    loSb.AppendLine("             tblcdslclmast.cclientname,                                                    ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.dtransactiondate                                         ");
                    loSb.AppendLine("    order by tblcdsltrnhistorynew.nfirmnumber,                                             ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.cclientboid,                                             ");
                    loSb.AppendLine("             tblcdsltrnhistorynew.dtransactiondate)                                        ");
                    loSb.AppendLine(" select distinct tblcdsltrnhistorynew.cclientboid,                                         ");
                    loSb.AppendLine("                 cldetails.cclientname,                                                    ");
                    loSb.AppendLine("                 cldetails.dtransactiondate,                                               ");
                    loSb.AppendLine("                 cldetails.ninstvalue                                                      ");
                    loSb.AppendLine("   from tblcdsltrnhistorynew, cldetails, clparameter                                       ");
                    loSb.AppendFormat("  where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("    and tblcdsltrnhistorynew.dtransactiondate >=  to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("    and tblcdsltrnhistorynew.dtransactiondate <=   to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("    and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                     ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.nfirmnumber = cldetails.nfirmnumber                           ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.cclientboid = cldetails.cclientboid                           ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.dtransactiondate = cldetails.dtransactiondate                 ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.nfirmnumber = clparameter.nfirmnumber(+)                      ");
                    loSb.AppendLine("    and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                    ");
                    loSb.AppendLine("    and  (tblcdsltrnhistorynew.creasonfortrade) in ('1', '2', '16','DRQ','EPQ','16')                                 ");
                    loSb.AppendLine("    and  (tblcdsltrnhistorynew.ctransactioncode) in ('2277','DBT','2246','CRD')                             ");
                    // Strict threshold: the 3000000 day from the example above is reported, but a
                    // day totalling exactly 2500000 is not.
                    loSb.AppendLine("    and cldetails.ninstvalue > 2500000                                                     ");
                    loSb.AppendLine("  order by tblcdsltrnhistorynew.cclientboid, cldetails.dtransactiondate                    ");
                }
                // FIU_2324 compares each transaction's consideration with its value scaled by
                // lnperiod, like FIU_2373. It also returns the scaled value as nbase and keeps
                // only transactions with the listed transaction codes.
                if (lcTranoption == "FIU_2324")
                {
                    // The clparameter and tblclosingrate blocks are built exactly as in FIU_2373,
                    // including the use of the lowest firm number's parameter row, so an empty
                    // parameter table yields no rows here as well.
                    loSb.AppendLine("   with clparameter as                                                                           ");
                    loSb.AppendLine("  (select tblcdslparameter.nfirmnumber,                                                                              ");
                    loSb.AppendLine("          nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue,                                                 ");
                    loSb.AppendLine("          nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate,                                               ");
                    loSb.AppendLine("          trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate,                                              ");
                    loSb.AppendLine("          tblcdslparameter.nhighvalue                                                                                ");
                    loSb.AppendLine("     from tblcdslparameter                                                                                           ");
                    loSb.AppendLine("    where tblcdslparameter.nfirmnumber in                                                                            ");
                    loSb.AppendLine("          (select min(nfirmnumber) from tblcdslparameter)),                                                          ");
                    loSb.AppendLine(" tblclosingrate as                                                                                               ");
                    loSb.AppendLine("  (select distinct tblcdsltrnhistorynew.nfirmnumber,                                                             ");
                    loSb.AppendLine("                   tblcdsltrnhistorynew.cisincode,                                                               ");
                    loSb.AppendLine("                   tblcdslisin.cisinshortname,                                                                   ");
                    loSb.AppendLine("                   tblcdsltrnhistorynew.dtransactiondate,                                                        ");
                    loSb.AppendLine("                   dpcdsl.newclosingrate(tblcdsltrnhistorynew.cisincode, tblcdsltrnhistorynew.dtransactiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate) ");
                    loSb.AppendLine("                   .getrate() as nclosingrate                                                                    ");
                    loSb.AppendLine("     from tblcdsltrnhistorynew, clparameter, tblcdslisin                                                         ");
                    loSb.AppendFormat("    where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate <=  to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                                         ");
                    loSb.AppendLine("      and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                                          ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cisincode = tblcdslisin.cisincode                                                 ");
                    loSb.AppendLine("    order by tblcdsltrnhistorynew.cisincode),                                                                    ");
                    // cldetails supplies the client name per client and date with a qualifying
                    // transaction. It is joined on firm, BOID and date.
                    loSb.AppendLine(" cldetails as                                                                                                    ");
                    loSb.AppendLine("  (select distinct tblcdsltrnhistorynew.nfirmnumber,                                                             ");
                    loSb.AppendLine("                   tblcdsltrnhistorynew.cclientboid,                                                             ");
                    loSb.AppendLine("                   tblcdslclmast.cclientname,                                                                    ");
                    loSb.AppendLine("                   tblcdsltrnhistorynew.dtransactiondate                                                         ");
                    loSb.AppendLine("     from tblcdsltrnhistorynew, tblcdslclmast                                                                    ");
                    loSb.AppendFormat("    where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("      and tblcdsltrnhistorynew.dtransactiondate <=   to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("      and tblcdsltrnhistorynew.nfirmnumber = tblcdslclmast.nfirmnumber                                           ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cclientboid = tblcdslclmast.cclientboid                                           ");
                    loSb.AppendLine("      and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                                         ");
                    loSb.AppendLine("      and   (tblcdsltrnhistorynew.ctransactiontype) in ('2', '3','DFP')                                                        ");
                    loSb.AppendLine("    order by tblcdsltrnhistorynew.cclientboid)                                                                   ");
                    loSb.AppendLine(" select tblcdsltrnhistorynew.cclientboid,                                                                        ");
                    loSb.AppendLine("        cldetails.cclientname,                                                                                   ");
                    loSb.AppendLine("        tblcdsltrnhistorynew.cisincode,                                                                          ");
                    loSb.AppendLine("        tblclosingrate.cisinshortname,                                                                           ");
                    loSb.AppendLine("        tblcdsltrnhistorynew.nquantity,                                                                          ");
                    loSb.AppendLine("        tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate as ntranvalue,                              ");
                    loSb.AppendLine("        cldetails.dtransactiondate,                                                                              ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.nconsiderationamt,                                                               ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.dinstpaymentdate,                                                                ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.cinstpaymentmode,                                                                ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.cinstpaymentbankac,                                                              ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.cinstpaymentbankbranch,                                                          ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.cinstpaymentchequenumber,                                                        ");
                    loSb.AppendLine("        tblcdslinstpaymentmode.cinstpaymentdesc,                                                                 ");
                    loSb.AppendLine("        (tblcdsltrnhistorynew.nquantity *                                                                        ");
                    // nbase is quantity × rate × lnperiod/100, written with the invariant culture
                    // so the percentage uses a dot. For example, 10 units at 100 with lnperiod 90
                    // give 10 × 100 × 0.9 = 900.
                    loSb.AppendFormat(CultureInfo.InvariantCulture, "        (tblclosingrate.nclosingrate * ({0} / 100))) as nbase   ", lnperiod);
                    loSb.AppendLine("   from tblcdsltrnhistorynew,                                                                                    ");
                    loSb.AppendLine("        cldetails,                                                                                               ");
                    loSb.AppendLine("        tblclosingrate,                                                                                          ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers,                                                                                 ");
                    loSb.AppendLine("        tblcdslinstpaymentmode,                                                                                  ");
                    loSb.AppendLine("        clparameter                                                                                              ");
                    loSb.AppendFormat("  where tblcdsltrnhistorynew.nfirmnumber = {0} ", lnFirmnumber);
                    loSb.AppendFormat("    and tblcdsltrnhistorynew.dtransactiondate >=  to_date('{0}','dd/mm/yyyy')  ", ldFromdate.ToString("dd/MM/yyyy"));
                    loSb.AppendFormat("    and tblcdsltrnhistorynew.dtransactiondate <=  to_date('{0}','dd/mm/yyyy')  ", ldTodate.ToString("dd/MM/yyyy"));
                    loSb.AppendLine("    and tblcdsltrnhistorynew.cincludetransaction = 'Y'                                                           ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.cisincode = tblclosingrate.cisincode                                                ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.dtransactiondate =                                                                  ");
                    loSb.AppendLine("        tblclosingrate.dtransactiondate                                                                          ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.nfirmnumber = cldetails.nfirmnumber                                                 ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.cclientboid = cldetails.cclientboid                                                 ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.dtransactiondate = cldetails.dtransactiondate                                       ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.nfirmnumber =                                                                       ");
                    // Outer joins on the six transaction keys keep transactions without a
                    // tblcdsltrnhistoryothers row, but the final comparison needs
                    // nconsiderationamt. A null consideration makes both sides unknown, so those
                    // transactions are not reported.
                    loSb.AppendLine("        tblcdsltrnhistoryothers.nfirmnumber(+)                                                                   ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.cclientboid =                                                                       ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.cclientboid(+)                                                                   ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.cisincode =                                                                         ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.cisincode(+)                                                                     ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.dtransactiondate =                                                                  ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.dtransactiondate(+)                                                              ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.ncdsltransactionno =                                                                ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.ncdsltransactionno(+)                                                            ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.ncdsltradeno =                                                                      ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.ncdsltradeno(+)                                                                  ");
                    loSb.AppendLine("    and  (tblcdsltrnhistoryothers.cinstpaymentmode) =                                                               ");
                    loSb.AppendLine("         (tblcdslinstpaymentmode.cinstpaymentmode(+))                                                              ");
                    loSb.AppendLine("    and tblcdsltrnhistorynew.nfirmnumber = clparameter.nfirmnumber(+)                                            ");
                    // Only transactions carrying one of these code values are considered. The test
                    // is on the transaction row itself, unlike FIU_2367, where it gates a whole
                    // client-day.
                    loSb.AppendLine("    and  (tblcdsltrnhistorynew.ctransactioncode) in ('2277','DBT','2246','CRD')                                                     ");
                    // The pair of comparisons keeps rows where nbase is either below or above the
                    // consideration, so only exact equality is dropped. For example, an nbase of
                    // 900 with a consideration of 1000 is reported.
                    loSb.AppendLine("    and ((tblcdsltrnhistorynew.nquantity *                                                                       ");
                    loSb.AppendFormat(CultureInfo.InvariantCulture, "        (tblclosingrate.nclosingrate * ({0}/ 100)) < ", lnperiod);
                    loSb.AppendLine("        tblcdsltrnhistoryothers.nconsiderationamt) or                                                            ");
                    loSb.AppendLine("        tblcdsltrnhistoryothers.nconsiderationamt >                                                              ");
                    loSb.AppendLine("        (tblcdsltrnhistorynew.nquantity *                                                                        ");
                    loSb.AppendFormat(CultureInfo.InvariantCulture, "        (tblclosingrate.nclosingrate * ({0} / 100))))  ", lnperiod);

                }
                // The message is set to "OK" before execution, so a caller sees "OK" only if query
                // building finished. If ExecuteDataTable then throws, the catch block overwrites
                // it.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // With lbReturnError the caller receives "OK", a line break, "Query : " and
                    // the exact SQL that is about to run.
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + loSb.ToString();
                }
                // Runs the assembled text and returns ExecuteDataTable's table as is, without
                // further processing.
                return ExecuteDataTable(loSb.ToString());
            }
            catch (System.Exception ex)
            {
                // lcErrorMessage is a ref parameter, so this assignment reaches the caller's
                // variable even though the exception is rethrown below. The caller gets both the
                // message and the exception.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loSb.ToString();
                }
                // A bare throw rethrows the same exception with its original stack trace. Unlike
                // the other report methods, this one never returns null.
                throw;
            }
        }
        /// <summary>
        /// Returns rows from TBLCDSLTRNHISTORYFIU for one firm and date range, enriched with
        /// client, branch, family, ISIN, income, occupation, category and address details. Optional
        /// filters narrow them by branch, group, family range and the logged-in operator's
        /// branches. On failure it returns null and puts the stack trace and the SQL in
        /// lcErrorMessage instead of throwing.
        /// </summary>
        public System.Data.DataTable GetDataForFiudata(long lnFirmNumber, DateTime vFROMDATE, DateTime vTODATE, string vBRANCHCODE, string vGROUPCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder loDS = null;
            // lcWhere collects optional conditions, each beginning with "And" so that any
            // combination can be appended after the base WHERE clause. An empty string means no
            // extra filter.
            string lcWhere = string.Empty;

            try
            {
                loDS = new System.Text.StringBuilder();

                // Whitespace-only values count as absent. Values are trimmed, then have their
                // quotes doubled, before being placed in the literal, and are matched exactly.
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcWhere += string.Format(" And  (TBLCDSLCLMAST.Cbranchcode) = '{0}' ", EscapeSqlText(vBRANCHCODE.Trim()));
                }

                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    lcWhere += string.Format(" And  (TBLCDSLCLMAST.CGROUPCODE) = '{0}' ", EscapeSqlText(vGROUPCODE.Trim()));
                }

                // The family range applies only when both bounds are given, and one bound alone is
                // ignored. The single & evaluates both checks, which gives the same result as &&
                // because neither has side effects. The bounds are compared as character strings,
                // not numbers.
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    lcWhere += string.Format(" And ( (TBLCDSLCLMAST.Cfamilycode) >=   '{0}'  ", EscapeSqlText(vFROMFAMILYCODE.Trim()));
                    lcWhere += string.Format(" And  (TBLCDSLCLMAST.Cfamilycode) <=  '{0}'  )", EscapeSqlText(vTOFAMILYCODE.Trim()));
                }
                // For a branch login, clients are limited to the branches listed for this
                // operator, firm and financial year in tblCdslInetuser, plus the operator's
                // sub-branches whose Callowdplogin is 'Y'. The three fragments form one
                // parenthesised IN subquery, so the closing parenthesis must be appended last.
                if (vIsBranchlogin == true)
                {
                    lcWhere += String.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'", EscapeSqlText(vFinancialyear), lnFirmNumber, EscapeSqlText(vUsername));
                    lcWhere = lcWhere + String.Format(" union select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ", lnFirmNumber, EscapeSqlText(vUsername));
                    lcWhere = lcWhere + " ) ";
                }

                // The base query inner-joins history to client master, branch, family (matched on
                // firm, family and branch) and ISIN, and also to TBLCDSLCLFLAGDETAILS, so clients
                // without a flag row are excluded. Details, income lookup, occupation and category
                // are outer-joined. nAgeNow is whole years: 371 months since birth gives 371/12 =
                // 30.9, and floor makes it 30. The statement ends with a date condition and has no
                // ORDER BY, so lcWhere can simply follow it.
                loDS.AppendFormat("  select  " +
                    " TBLCDSLTRNHISTORYFIU.nfirmnumber, dtransactiondate, cfilename, TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname, " +
                    " TBLCDSLCLMAST.cbranchcode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cfamilyname,TBLCDSLCLMAST.cgroupcode,  " +
                    " TBLCDSLISIN.cisincode,TBLCDSLISIN.cisinshortname, " +
                    " nquantity,cdrcr, nrate, ntranvalue, ccdsldesc, cdisrefno, ctrantype, " +
                    " TBLCDSLCLMAST.cldclientcode,TBLCDSLCLDETAILS.citpannumber,TBLCDSLCLDETAILS.cAICODE,TBLCDSLAILOOKUP.CAIDESCRIPTION, " +
                    " TBLCDSLCLDETAILS.ccustomeroccupation,TBLCDSLCUSTOCCUPATION.ccustomeroccupationtype,TBLCDSLCLFLAGDETAILS.ccategory,TBLCDSLCATEGORY.ccategorydesc, " +
                    " TBLCDSLCLDETAILS.ddateofbirth,floor(trunc(months_between(sysdate, TBLCDSLCLDETAILS.ddateofbirth)) / 12) as nAgeNow,TBLCDSLCLDETAILS.cclientaddress1, " +
                    " TBLCDSLCLDETAILS.cclientaddress2,TBLCDSLCLDETAILS.cclientaddress3,TBLCDSLCLDETAILS.cclientcity,TBLCDSLCLDETAILS.cclientstate,TBLCDSLCLDETAILS.cclientcountry,TBLCDSLCLDETAILS.cclientpincode " +
                    " from TBLCDSLTRNHISTORYFIU,TBLCDSLCLMAST,TBLCDSLISIN,tblcdslbrmast, TBLCDSLFAMILY, TBLCDSLAILOOKUP,TBLCDSLCUSTOCCUPATION, " +
                    " TBLCDSLCATEGORY,TBLCDSLCLFLAGDETAILS,TBLCDSLCLDETAILS " +
                    " where TBLCDSLTRNHISTORYFIU.nfirmnumber={0} " +
                    " and TBLCDSLTRNHISTORYFIU.nfirmnumber=TBLCDSLCLMAST.nfirmnumber " +
                    " and TBLCDSLTRNHISTORYFIU.cclientboid=TBLCDSLCLMAST.cclientboid " +
                    " and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber  " +
                    " and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode  " +
                    " and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber  " +
                    " and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode  " +
                    " and TBLCDSLCLMAST.cbranchcode=TBLCDSLFAMILY.cbranchcode  " +
                    " and TBLCDSLTRNHISTORYFIU.cisincode=TBLCDSLISIN.cisincode       " +
                    " and TBLCDSLCLDETAILS.cAICODE = TBLCDSLAILOOKUP.cAICODE(+) " +
                    " and TBLCDSLCLDETAILS.ccustomerproductno = TBLCDSLAILOOKUP.ccustomerproductno(+) " +
                    " and TBLCDSLCLDETAILS.ccustomeroccupation = TBLCDSLCUSTOCCUPATION.CCDSLOCCUPATION(+) " +
                    " and TBLCDSLCLFLAGDETAILS.ccategory = TBLCDSLCATEGORY.ccategory(+) " +
                    " and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+) " +
                    " and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid(+)  " +
                    " and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber " +
                    " and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid " +
                    " and TBLCDSLTRNHISTORYFIU.dtransactiondate >= to_date('{1}', 'dd/mm/yyyy') " +
                    " and TBLCDSLTRNHISTORYFIU.dtransactiondate <= to_date('{2}', 'dd/mm/yyyy')", lnFirmNumber ,vFROMDATE.ToString("dd/MM/yyyy"),vTODATE.ToString("dd/MM/yyyy"));
                // The optional filters are appended at the very end of the WHERE clause, which
                // works only because the base text ends inside that clause.
                if (!string.IsNullOrWhiteSpace(lcWhere))
                {
                    loDS.AppendLine(lcWhere);
                }

                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // Here the SQL is joined to "OK" with no separator or "Query : " label, unlike
                    // GetFIUAlertData.
                    lcErrorMessage = "OK" + loDS.ToString();
                }

                return ExecuteDataTable(loDS.ToString());
            }
            catch (System.Exception ex)
            {
                // The stack trace and the SQL are always reported, whatever lbReturnError says.
                // Returning null instead of throwing means callers must check the result for null
                // before using it.
                lcErrorMessage = ex.StackTrace.ToString() + " " + loDS.ToString();
                return null;
            }
        }
        /// <summary>
        /// Lists bill summaries in the date range whose namcchg exceeds vTranamt. Each row shows
        /// the bill's charge with the matching additional amount split out into naddamc. An
        /// optional branch-login filter restricts the clients. On failure it returns null with the
        /// stack trace and the SQL in lcErrorMessage.
        /// </summary>
        public System.Data.DataTable GeneratedAMCReport(long lnFirmNumber, DateTime vFROMDATE, DateTime vTODATE, double vTranamt, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder loDS = null;

            try
            {
                loDS = new System.Text.StringBuilder();

                // The inner "temp" view picks history rows of type '-10' with nfeescode 2 that
                // belong to a bill in the range with a positive namcchg, taking nmanualrate when
                // it is positive and nrateapplied otherwise. The outer select subtracts that
                // amount: a bill of 500 with a temp amount of 100 shows namcchg 400 and naddamc
                // 100, and with no temp row, nvl makes naddamc 0 and namcchg stays 500. The status
                // lookup is grouped with max so each substatus code joins at most one row.
                // ccuststatus is always a single space.
                loDS.AppendFormat(CultureInfo.InvariantCulture, " select a.nfirmnumber, a.cclientboid, a.cclientname, a.dbilldate, a.cbillnumber, a.namcchg-a.naddamc as namcchg,a.naddamc,a.citpannumber, a.ccuststatus, a.ccustsubstastus from( " +

                    " select TBLCDSLBILLSUMMARY.nfirmnumber,TBLCDSLBILLSUMMARY.cclientboid,TBLCDSLCLMAST.cclientname, " +
                    " TBLCDSLBILLSUMMARY.dbilldate,TBLCDSLBILLSUMMARY.cbillnumber,TBLCDSLBILLSUMMARY.namcchg,nvl(temp.namcchg,0) as naddamc, " +
                    " TBLCDSLCLDETAILS.citpannumber, ' '  as ccuststatus,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as ccustsubstastus " +
                    " from  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode) TBLCDSLCUSTSUBSTATUS,TBLCDSLBILLSUMMARY,TBLCDSLCLMAST,TBLCDSLCLDETAILS  " +
                    " , (select TBLCDSLTRNHISTORYNEW.nfirmnumber,TBLCDSLTRNHISTORYNEW.cclientboid, " +
                    " (case when nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0) >0 then TBLCDSLTRNHISTORYNEW.nmanualrate else  TBLCDSLTRNHISTORYNEW.nrateapplied end ) as namcchg,  " +
                    " TBLCDSLTRNHISTORYNEW.nbillnumber from TBLCDSLTRNHISTORYNEW where  " +
                    " TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} " +
                    " and exists ( select 'x' from  TBLCDSLBILLSUMMARY where  " +
                    " TBLCDSLBILLSUMMARY.dbilldate>=to_date('{1}','dd/mm/yyyy')  " +
                    " and TBLCDSLBILLSUMMARY.dbilldate<=to_date('{2}','dd/mm/yyyy') " +
                    " and TBLCDSLBILLSUMMARY.namcchg > 0  " +
                    " and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLBILLSUMMARY.nfirmnumber                      " +
                    " and TBLCDSLTRNHISTORYNEW.cclientboid =TBLCDSLBILLSUMMARY.cclientboid                     " +
                    " and TBLCDSLTRNHISTORYNEW.nbillnumber=to_number(TBLCDSLBILLSUMMARY.cbillnumber)           " +
                    " and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-10' and TBLCDSLTRNHISTORYNEW.nfeescode=2 )    " +
                    " and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-10' and TBLCDSLTRNHISTORYNEW.nfeescode=2 ) temp    " +
                    " where TBLCDSLBILLSUMMARY.nfirmnumber=	{0}  " +
                    " and TBLCDSLBILLSUMMARY.nFirmnumber = TBLCDSLCLMAST.nFirmnumber   " +
                    " And TBLCDSLBILLSUMMARY.cClientboid = TBLCDSLCLMAST.cClientboid   " +
                    " and TBLCDSLCLMAST.nFirmnumber = TBLCDSLCLDETAILS.nFirmnumber      " +
                    " And TBLCDSLCLMAST.cClientboid = TBLCDSLCLDETAILS.cClientboid      " +
                    " and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = " +
                    "      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  " +
                    " and TBLCDSLBILLSUMMARY.dbilldate>=to_date('{1}','dd/mm/yyyy')  " +
                    " and TBLCDSLBILLSUMMARY.dbilldate<=to_date('{2}','dd/mm/yyyy') " +
                    " and TBLCDSLBILLSUMMARY.namcchg>{3}            ",lnFirmNumber,vFROMDATE.ToString("dd/MM/yyyy"), vTODATE.ToString("dd/MM/yyyy"),vTranamt);

                // The branch restriction is added inside the inline view "a", after the bill-date
                // and amount tests and before the closing join conditions, because it refers to
                // TBLCDSLCLMAST, which is visible only inside that view.
                if (vIsBranchlogin == true)
                {
                    loDS.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'", EscapeSqlText(vFinancialyear), lnFirmNumber, EscapeSqlText(vUsername));
                    loDS.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ", lnFirmNumber, EscapeSqlText(vUsername));
                    loDS.AppendFormat(" ) ");

                }

                // This fragment must come last. It adds the outer joins to temp on firm, BOID and
                // the numeric bill number, then closes the inline view with ")a". A bill with
                // several temp rows produces one output row per temp row.
                loDS.AppendFormat(" and TBLCDSLBILLSUMMARY.nfirmnumber=temp.nfirmnumber(+) " +
                    " and TBLCDSLBILLSUMMARY.cclientboid =temp.cclientboid(+)             " +
                    " and to_number(TBLCDSLBILLSUMMARY.cbillnumber)=temp.nbillnumber(+) )a ");
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // As in the other report methods, the SQL follows "OK" directly when
                    // lbReturnError is set.
                    lcErrorMessage = "OK" + loDS.ToString();
                }

                return ExecuteDataTable(loDS.ToString());
            }
            catch (System.Exception ex)
            {
                // On failure the caller gets null, plus the stack trace and the SQL text in
                // lcErrorMessage.
                lcErrorMessage = ex.StackTrace.ToString() + " " + loDS.ToString();
                return null;
            }
        }
        /// <summary>
        /// Reports, per client and transaction date, the credited and debited quantities and their
        /// value at that day's closing rate. Client profile, category, income description,
        /// occupation and address columns are added. An optional minimum value vTranamt and the
        /// usual branch, group, family and branch-login filters narrow the result. On failure it
        /// returns null with the stack trace and the SQL in lcErrorMessage.
        /// </summary>
        public System.Data.DataTable GetDataForIncomeTransaction(long lnFirmNumber, DateTime vFROMDATE, DateTime vTODATE, string vBRANCHCODE, string vGROUPCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE, int vSORTORDER, double vTranamt, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder loDS = null;
            string lcWhere = string.Empty;
            try
            {
                loDS = new System.Text.StringBuilder();


                // Unlike GetDataForFiudata, the branch, group and family values are not trimmed
                // here, only quote-escaped, so surrounding spaces become part of the compared
                // literal.
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlText(vBRANCHCODE));
                }

                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.CGROUPCODE = '{0}' ", EscapeSqlText(vGROUPCODE));
                }

                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    lcWhere = lcWhere + string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSqlText(vFROMFAMILYCODE));
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSqlText(vTOFAMILYCODE));
                }
                // Same operator-branch IN subquery as in the other report methods. It must be
                // closed with ") " after the union part.
                if (vIsBranchlogin == true)
                {
                    lcWhere = lcWhere + String.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'", EscapeSqlText(vFinancialyear), lnFirmNumber, EscapeSqlText(vUsername));
                    lcWhere = lcWhere + String.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ", lnFirmNumber, EscapeSqlText(vUsername));
                    lcWhere = lcWhere + " ) ";
                }

                // tbltran sums credit (cdrcr 'C') and debit (cdrcr 'D') quantities per firm,
                // client, date and ISIN, and gets the rate from dpcdsl.closingrate with the date
                // passed as 'dd/mm/yyyy' text. Transactions count when their type passes the same
                // non-negative, no-leading-'-' test as FIU_2374, or when the type is '-1' with a
                // non-negative ncdsltransactionno.
                loDS.AppendFormat(" with tbltran as (select TBLCDSLTRNHISTORYNEW.nfirmnumber,TBLCDSLTRNHISTORYNEW.cclientboid,TBLCDSLTRNHISTORYNEW.dtransactiondate,TBLCDSLTRNHISTORYNEW.cisincode," +
                    " sum(case when TBLCDSLTRNHISTORYNEW.cdrcr='C' then TBLCDSLTRNHISTORYNEW.nquantity else 0 end) as ncreditqty,  " +
                    " sum(case when TBLCDSLTRNHISTORYNEW.cdrcr='D' then TBLCDSLTRNHISTORYNEW.nquantity else 0 end) as ndebitqty,   " +
                    " dpcdsl.closingrate(TBLCDSLTRNHISTORYNEW.cisincode,to_char(TBLCDSLTRNHISTORYNEW.dtransactiondate,'dd/mm/yyyy'),'Y','Y').getrate() as nrate   " +
                    " from TBLCDSLTRNHISTORYNEW,TBLCDSLCLMAST where TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  " +
                    " and TBLCDSLCLMAST.nfirmnumber={0}" +

                    " and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid                                    " +
                    " and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{1}','dd/mm/yyyy')               " +
                    " and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{2}','dd/mm/yyyy')               " +
                    " and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y'                                              " +
                    " and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') or ( (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1' and ncdsltransactionno>=0))                   ", lnFirmNumber, vFROMDATE.ToString("dd/MM/yyyy"),vTODATE.ToString("dd/MM/yyyy"));

                // lcWhere is appended inside the tbltran block, before its GROUP BY. The filters
                // therefore act on TBLCDSLCLMAST within that block, and moving them after the
                // GROUP BY would make the SQL invalid.
                if (!string.IsNullOrWhiteSpace(lcWhere))
                {
                    loDS.AppendLine(lcWhere);
                }

                // Closes tbltran. Its GROUP BY must list every non-aggregated column except the
                // rate, which is computed from the grouped ISIN and date.
                loDS.AppendFormat(" group by TBLCDSLTRNHISTORYNEW.nfirmnumber,TBLCDSLTRNHISTORYNEW.cclientboid,TBLCDSLTRNHISTORYNEW.dtransactiondate,TBLCDSLTRNHISTORYNEW.cisincode  " +
                    " )                                                                                                                                ");

                // The final select joins tbltran to the client tables. Flag details and client
                // details are inner joins, so clients missing either row are dropped, while
                // category, income lookup and occupation are outer joins. nval is the rate times
                // total quantity: 100 credited plus 50 debited at a rate of 20 gives 3000, with a
                // null rate counted as 0.
                loDS.AppendFormat(" select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.Cbranchcode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cfamilycode,tbltran.dtransactiondate,TBLCDSLAILOOKUP.CAIDESCRIPTION,TBLCDSLCATEGORY.ccategorydesc,     " +
                    " TBLCDSLCLDETAILS.cclientaddress1,TBLCDSLCLDETAILS.cclientaddress2,TBLCDSLCLDETAILS.cclientaddress3,TBLCDSLCLDETAILS.cclientcity,  " +
                    " TBLCDSLCLDETAILS.cclientstate,TBLCDSLCLDETAILS.cclientcountry,TBLCDSLCLDETAILS.cclientpincode,TBLCDSLCLDETAILS.cclienttelephoneno, " +
                    " TBLCDSLCUSTOCCUPATION.ccustomeroccupationtype, " +
                    " TBLCDSLCLDETAILS.ddateofbirth,floor(trunc(months_between(sysdate,TBLCDSLCLDETAILS.ddateofbirth))/12) as nAgeNow, " +
                    " sum(tbltran.ncreditqty) as ncreditqty,                                                                                           " +
                    " sum(tbltran.ndebitqty) as ndebitqty,nvl(tbltran.nrate,0)*(sum(tbltran.ncreditqty)+sum(tbltran.ndebitqty)) as nval                " +
                    " from TBLCDSLCLFLAGDETAILS,TBLCDSLCATEGORY,TBLCDSLCLMAST,tbltran,TBLCDSLAILOOKUP,TBLCDSLCLDETAILS ,TBLCDSLCUSTOCCUPATION          " +
                    " where TBLCDSLCLFLAGDETAILS.ccategory=TBLCDSLCATEGORY.ccategory(+)     " +
                    " and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLFLAGDETAILS.nfirmnumber        " +
                    " and TBLCDSLCLMAST.cclientboid=TBLCDSLCLFLAGDETAILS.cclientboid        " +
                    " and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber            " +
                    " and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid            " +
                    " and TBLCDSLCLDETAILS.cAICODE= TBLCDSLAILOOKUP.cAICODE(+)    " +
                    " and TBLCDSLCLDETAILS.ccustomerproductno = TBLCDSLAILOOKUP.ccustomerproductno(+) " +
                    " and trim(TBLCDSLCLDETAILS.cCUSTOMEROCCUPATION)=trim(TBLCDSLCUSTOCCUPATION.CCDSLOCCUPATION(+)) " +
                    " and tbltran.nfirmnumber=TBLCDSLCLMAST.nfirmnumber                 " +
                    " and tbltran.cclientboid=TBLCDSLCLMAST.cclientboid                 ");
                // Grouping includes tbltran.nrate, so ISINs traded by one client on one date with
                // different rates give separate rows, not one daily total.
                loDS.AppendFormat(" group by                                                      " +
                    " TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.Cbranchcode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cfamilycode,tbltran.dtransactiondate,TBLCDSLCATEGORY.ccategorydesc,tbltran.nrate,TBLCDSLAILOOKUP.CAIDESCRIPTION, " +
                    " TBLCDSLCLDETAILS.cclientaddress1,TBLCDSLCLDETAILS.cclientaddress2,TBLCDSLCLDETAILS.cclientaddress3,TBLCDSLCLDETAILS.cclientcity, " +
                    " TBLCDSLCLDETAILS.cclientstate,TBLCDSLCLDETAILS.cclientcountry,TBLCDSLCLDETAILS.cclientpincode,TBLCDSLCLDETAILS.cclienttelephoneno, " +
                    " TBLCDSLCUSTOCCUPATION.ccustomeroccupationtype, " +
                    " TBLCDSLCLDETAILS.ddateofbirth "  );

                // The minimum-value filter is added only for a positive vTranamt, and the test is
                // strict. With vTranamt 3000, the 3000 row from the example above is not reported.
                // The invariant culture keeps the decimal point valid in SQL.
                if (vTranamt>0)
                {
                    loDS.AppendFormat(CultureInfo.InvariantCulture, " having nvl(tbltran.nrate,0)*(sum(tbltran.ncreditqty)+sum(tbltran.ndebitqty)) > {0} ", vTranamt);
                }

                // Rows come out ordered by firm, BOID, client name and date.
                loDS.AppendFormat(" order by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,tbltran.dtransactiondate ");
                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + loDS.ToString();
                }

                return ExecuteDataTable(loDS.ToString());

            }

            catch (System.Exception ex)
            {

                lcErrorMessage = ex.StackTrace.ToString() + " " + loDS.ToString();
                return null;
            }
        }
        /// <summary>
        /// Returns client holding values in one of two ways. When vBsdaselect is false it reads
        /// stored values from TBLCDSLCLHOLDINGVALUE for the single date vFROMDATE. When true it
        /// values holdings of clients flagged Cbsdaaccount 'Y' on each holding date in the range
        /// and keeps totals above vValueGreater. The usual branch, group, family and branch-login
        /// filters apply to both. On failure it returns null with the stack trace and the SQL in
        /// lcErrorMessage.
        /// </summary>
        public System.Data.DataTable GetDataForBSDAHolding(long lnFirmNumber, DateTime vFROMDATE, DateTime vTODATE, double vValueGreater, bool vBsdaselect, string vBRANCHCODE, string vGROUPCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE, int vSORTORDER, double vTranamt, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder loDS = null;
            string lcWhere = string.Empty;
            try
            {
                loDS = new System.Text.StringBuilder();

                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlText(vBRANCHCODE));
                }

                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.CGROUPCODE = '{0}' ", EscapeSqlText(vGROUPCODE));
                }

                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    lcWhere = lcWhere + string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSqlText(vFROMFAMILYCODE));
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSqlText(vTOFAMILYCODE));
                }
                if (vIsBranchlogin == true)
                {
                    lcWhere = lcWhere + String.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'", EscapeSqlText(vFinancialyear), lnFirmNumber, EscapeSqlText(vUsername));
                    lcWhere = lcWhere + String.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ", lnFirmNumber, EscapeSqlText(vUsername));
                    lcWhere = lcWhere + " ) ";
                }

                // Stored-value path. Only vFROMDATE is used, matched exactly against dholdingdate.
                // Clients are joined through TBLCDSLPARAMETER, so a firm without a parameter row
                // returns nothing.
                if (vBsdaselect == false)
                {
                    // NVAL and the debt value are read as stored, and ntotal adds them with nulls
                    // counted as 0. For example, 4000 and a null debt value give 4000.
                    loDS.AppendFormat("   select TBLCDSLCLHOLDINGVALUE.nfirmnumber, TBLCDSLCLHOLDINGVALUE.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cldclientcode, TBLCDSLCLHOLDINGVALUE.dholdingdate, " +
                        "         nvl(TBLCDSLCLHOLDINGVALUE.NHOLDINGVALUE,0) as NVAL,TBLCDSLCLHOLDINGVALUE.NHOLDINGVALUENDEBT as NDEBTHOLDING,nvl(TBLCDSLCLHOLDINGVALUE.NHOLDINGVALUE ,0)+ nvl(TBLCDSLCLHOLDINGVALUE.NHOLDINGVALUENDEBT,0) as ntotal      " +
                        "     from TBLCDSLCLHOLDINGVALUE ,TBLCDSLPARAMETER,TBLCDSLCLMAST    " +
                        "    where TBLCDSLCLHOLDINGVALUE.nfirmnumber = {0} " +
                        "      and TBLCDSLCLHOLDINGVALUE.nfirmnumber = TBLCDSLPARAMETER.nfirmnumber   " +
                        "      and TBLCDSLCLHOLDINGVALUE.nfirmnumber = TBLCDSLCLMAST.nfirmnumber   " +
                        "      and TBLCDSLCLHOLDINGVALUE.cclientboid = TBLCDSLCLMAST.cclientboid   " +
                        "      and TBLCDSLCLHOLDINGVALUE.dholdingdate = to_date('{1}','dd/mm/yyyy') ",lnFirmNumber,vFROMDATE.ToString("dd/MM/yyyy"));

                    if (!string.IsNullOrWhiteSpace(lcWhere))
                    {
                        loDS.AppendLine(lcWhere);
                    }

                    // vSORTORDER 0 sorts by client name then BOID, and any other value sorts by
                    // BOID then name. The ORDER BY is added after lcWhere so that the filters stay
                    // inside the WHERE clause.
                    if (vSORTORDER == 0)
                    {
                        loDS.AppendFormat(" order by TBLCDSLCLMAST.cclientname ,TBLCDSLCLHOLDINGVALUE.cclientboid  ");
                    }
                    else
                    {
                        loDS.AppendFormat(" order by TBLCDSLCLHOLDINGVALUE.cclientboid,TBLCDSLCLMAST.cclientname  ");
                    }

                }
                else
                {
                    // Calculated path. getlastrate holds the requested firm's rate flags, and
                    // holdingdates lists each distinct client and holding date in the range, but
                    // only for clients whose flag row has Cbsdaaccount 'Y'.
                    loDS.AppendFormat("  with getlastrate as " +
                        "  (select TBLCDSLPARAMETER.cgetfacevalue, TBLCDSLPARAMETER.cgetlastclrate, TBLCDSLPARAMETER.nfirmnumber " +
                        "     from TBLCDSLPARAMETER " +
                        "     where TBLCDSLPARAMETER.nfirmnumber ={0}), " +

                        " holdingdates as " +
                        " (select distinct TBLCDSLCLHOLDINGDATESNEW.nfirmnumber, TBLCDSLCLHOLDINGDATESNEW.dholdingdate, " +
                        "  TBLCDSLCLHOLDINGDATESNEW.cclientboid " +
                        "     from TBLCDSLCLHOLDINGDATESNEW, TBLCDSLCLFLAGDETAILS " +
                        "    where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber = {0} " +
                        "      and TBLCDSLCLHOLDINGDATESNEW.dholdingdate >= to_date('{1}','dd/mm/yyyy') " +
                        "      and TBLCDSLCLHOLDINGDATESNEW.dholdingdate <= to_date('{2}','dd/mm/yyyy') " +
                        "      and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber " +
                        "      and TBLCDSLCLHOLDINGDATESNEW.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid " +
                        "      AND TBLCDSLCLFLAGDETAILS.Cbsdaaccount='Y' " +
                        "    order by TBLCDSLCLHOLDINGDATESNEW.nfirmnumber, TBLCDSLCLHOLDINGDATESNEW.cclientboid, " +
                        "             TBLCDSLCLHOLDINGDATESNEW.dholdingdate) ", lnFirmNumber, vFROMDATE.ToString("dd/MM/yyyy"), vTODATE.ToString("dd/MM/yyyy"));

                    // For each client and date, the holding quantities of type 1 are multiplied by
                    // dpcdsl.closingrate for that ISIN and date and summed. A null quantity counts
                    // as 0, and a null rate leaves that ISIN out of the sum. For example, 100
                    // units at 50 plus 20 units at 10 give 5200, which is kept when vValueGreater
                    // is 5000. This path adds no ORDER BY.
                    loDS.AppendFormat(CultureInfo.InvariantCulture, " select x.nfirmnumber, x.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cldclientcode, x.dholdingdate, x.ntotalvalue as nval " +
                        "   from (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid, holdingdates.dholdingdate, " +
                        "                 sum(nvl(TBLCDSLBOHOLDINGNEW.nholdingqty, 0) * dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode, holdingdates.dholdingdate, getlastrate.cgetfacevalue, getlastrate.cgetlastclrate) " +
                        "                      .getrate()) as ntotalvalue " +
                        "            from TBLCDSLBOHOLDINGNEW, holdingdates, getlastrate  " +
                        "           where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} " +
                        "             and TBLCDSLBOHOLDINGNEW.nfirmnumber = holdingdates.nfirmnumber " +
                        "             and TBLCDSLBOHOLDINGNEW.nholdingtype = 1 " +
                        "             and TBLCDSLBOHOLDINGNEW.dholdingdate = holdingdates.dholdingdate " +
                        "             and TBLCDSLBOHOLDINGNEW.cclientboid = holdingdates.cclientboid " +
                        "             and TBLCDSLBOHOLDINGNEW.nfirmnumber = getlastrate.nfirmnumber " +
                        "           group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid, holdingdates.dholdingdate) x,TBLCDSLCLMAST " + 
                        "  where x.ntotalvalue > {1} " +
                        "             and x.nfirmnumber = TBLCDSLCLMAST.nfirmnumber " +
                        "             and x.cclientboid = TBLCDSLCLMAST.cclientboid ",lnFirmNumber, vValueGreater);

                    // The filters refer to TBLCDSLCLMAST, which is joined in the outer select, so
                    // they are appended after that join's conditions.
                    if (!string.IsNullOrWhiteSpace(lcWhere))
                    {
                        loDS.AppendLine(lcWhere);
                    }
                }

                // Every path sets "OK" before running the query. The SQL is added to the message
                // only when lbReturnError is set.
                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + loDS.ToString();
                }

                return ExecuteDataTable(loDS.ToString());
            }

            catch (System.Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString() + " " + loDS.ToString();
                return null;
            }
        }
        #endregion FIUReports

        /// <summary>
        /// Pairs one SQL text with the name given to its result table in loDataSet.
        /// </summary>
        struct lcQueryList
        {
            public string lcQuery;
            public string lcTableName;
        }
        /// <summary>
        /// Starts one thread per query and blocks until loDataSet holds as many tables as there are
        /// queries, or until a worker has recorded an error. In the error case the first recorded
        /// exception is rethrown on the calling thread. An empty list ends the wait at once with an
        /// empty DataSet. Threads still running after a failure are not stopped and may add tables
        /// later.
        /// </summary>
        private void ExecuteQueryUsingThread(List<lcQueryList> lcList)
        {
            // The wait compares the table count with this number, so each query must add exactly
            // one table.
            int liStepsleft = lcList.Count;
            Exception loThreadError = null;
            // A fresh DataSet is created before any thread starts. Every worker then locks and
            // fills this same instance, and tables from an earlier run are not counted.
            loDataSet = new DataSet();
            foreach (lcQueryList lcItemList in lcList)
            {
                // Copies the item's fields into locals so that each thread's lambda captures its
                // own query and table name.
                string lcNewQuery = lcItemList.lcQuery;
                string lcTableName = lcItemList.lcTableName;
                Thread Process = new Thread(() =>
                {
                    // CompareExchange stores an exception only while none is recorded yet, so the
                    // first failure wins and later ones are discarded. A worker that fails adds no
                    // table, which is why the wait loop has to watch the error as well as the
                    // count.
                    try { ExecuteQuery(lcNewQuery, false, lcTableName); }
                    catch (Exception ex) { Interlocked.CompareExchange(ref loThreadError, ex, null); }
                });
                Process.Start();
            }
            // Spins without sleeping until every table has arrived or an error is seen.
            // Volatile.Read makes the error written by a worker visible to this loop.
            while (loDataSet.Tables.Count != liStepsleft && Volatile.Read(ref loThreadError) == null)
            {
            }
            // ExceptionDispatchInfo keeps the worker's original stack trace when the exception is
            // rethrown here.
            if (loThreadError != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(loThreadError).Throw();
        }
        /// <summary>
        /// Runs one query and adds its table, under the given name, to the shared loDataSet. Any
        /// failure is rethrown to the worker lambda in ExecuteQueryUsingThread.
        /// </summary>
        private void ExecuteQuery(string lcQuery, bool lbReturnError, string lcTableName = null)
        {
            string lcErrorMessage = "";
            try
            {

                DataTable loTe = ExecuteDataTable(lcQuery.ToString());
                // lcTableName defaults to null when the caller gives no name. Adding two tables
                // with the same non-empty name makes DataSet.Tables.Add throw a
                // DuplicateNameException, which then fails the whole run.
                loTe.TableName = lcTableName;

                // Several worker threads add to the same table collection, and the lock serializes
                // those adds.
                lock (loDataSet)
                {
                    loDataSet.Tables.Add(loTe);
                }

            }
            catch (System.Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                // Rethrowing lets ExecuteQueryUsingThread's worker lambda record the exception and
                // end the wait.
                throw;
            }

        }

        /// <summary>
        /// Doubles each single quote so that the value stays inside one SQL string literal. For
        /// example, O'Neil becomes O''Neil. Null passes through as null, which string.Format writes
        /// as nothing between the quotes.
        /// </summary>
        private static string EscapeSqlText(string lcValue)
        {
            return lcValue == null ? null : lcValue.Replace("'", "''");
        }
    }
}
