/*
 * Builds Oracle report queries over three request tables and runs them, each filtered to one firm
 * and an inclusive entry-date range. Each returned row carries a closing rate and a quantity ×
 * rate value. Each public method passes its two date strings through ToSqlDate, splices them and
 * the firm number into one WITH query of three common table expressions, and hands the text to
 * ExecuteDataTable. Failures are caught and become a null result plus an error text in the ref
 * parameter, so callers must test for null. A private pair of methods runs several queries on
 * their own threads and waits until the shared loDataSet holds one named table per query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// This function called for the DEST report. It is for To DEST.
        /// </summary>
        /// <param name="inFirmNumber"> Firm Number</param>
        /// <param name="lcFromDate">From Date in dd/MM/yyyy format.</param>
        /// <param name="lcToDate">To Date in dd/MM/yyyy format.</param>
        public DataTable getDestatDetails(int inFirmNumber, string lcFromDate, string lcToDate, ref string lcErrorMessage,
            bool lbReturnError = false)
        {
            // lcQuery is declared outside the try so the catch block can append whatever text was
            // built when lbReturnError is set.
            string lcQuery = string.Empty;
            // Cleared before any work, so an empty message after the call goes with a returned
            // table, while a failed call returns null and leaves text here.
            lcErrorMessage = string.Empty;
            try
            {
                // Both bounds are re-formatted or quote-doubled by ToSqlDate before they are
                // placed inside the to_date literals below.
                lcFromDate = ToSqlDate(lcFromDate);
                lcToDate = ToSqlDate(lcToDate);
                // clparameter reads the flag row of the lowest firm number in tblcdslparameter,
                // whatever firm is asked for. nvl turns a missing cgetfacevalue or cgetlastclrate
                // into 'Y' before the flags reach the rate call.
                lcQuery = "with clparameter as ";
                lcQuery += "(select tblcdslparameter.nfirmnumber, nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue, ";
                lcQuery += "nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate, ";
                lcQuery += "trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate, tblcdslparameter.nhighvalue ";
                lcQuery += "from tblcdslparameter ";
                lcQuery += "where tblcdslparameter.nfirmnumber in (select min(nfirmnumber) ";
                lcQuery += "from tblcdslparameter)), ";
                lcQuery += "tblclosingrate as ";
                // tblclosingrate yields rates per ISIN and entry date for the detail lines of this
                // firm and range. clparameter has no join condition here, so each line is paired
                // with every clparameter row before distinct removes repeats.
                lcQuery += "(select distinct tblcdslphysicaltodestatdet.nfirmnumber, tblcdslphysicaltodestatdet.cisincode, ";
                lcQuery += "tblcdslisin.cisinshortname, tblcdslphysicaltodestat.dentrydate, ";
                // The rate comes from calling getrate() on the object that dpcdsl.newclosingrate
                // builds from the ISIN, the entry date and the two flags.
                lcQuery += "dpcdsl.newclosingrate(tblcdslphysicaltodestatdet.cisincode, tblcdslphysicaltodestat.dentrydate, clparameter.cgetfacevalue, clparameter.cgetlastclrate)" + ".getrate() as nclosingrate ";
                lcQuery += "from tblcdslphysicaltodestat, tblcdslphysicaltodestatdet, clparameter, tblcdslisin ";
                lcQuery += "where tblcdslphysicaltodestat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslphysicaltodestat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslphysicaltodestat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslphysicaltodestat.nfirmnumber = tblcdslphysicaltodestatdet.nfirmnumber ";
                lcQuery += "and tblcdslphysicaltodestat.cdrfnumber = tblcdslphysicaltodestatdet.cdrfnumber ";
                lcQuery += "and tblcdslphysicaltodestatdet.cisincode = tblcdslisin.cisincode ";
                lcQuery += "order by tblcdslphysicaltodestatdet.cisincode), ";
                lcQuery += "cldetails as ";
                // cldetails pairs each client BO ID with its name from tblcdslclmast for the same
                // firm and range, giving one row per firm, client and entry date.
                lcQuery += "(select distinct tblcdslphysicaltodestat.nfirmnumber, tblcdslphysicaltodestat.cclientboid, ";
                lcQuery += "tblcdslclmast.cclientname, tblcdslphysicaltodestat.dentrydate ";
                lcQuery += "from tblcdslphysicaltodestat, tblcdslclmast ";
                lcQuery += "where tblcdslphysicaltodestat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslphysicaltodestat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslphysicaltodestat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslphysicaltodestat.nfirmnumber = tblcdslclmast.nfirmnumber ";
                lcQuery += "and tblcdslphysicaltodestat.cclientboid = tblcdslclmast.cclientboid ";
                lcQuery += "order by tblcdslphysicaltodestat.cclientboid) ";
                // The outer select lists the header columns of tblcdslphysicaltodestat followed by
                // those of its detail lines, so a request with three ISIN lines gives three rows.
                lcQuery += "select tblcdslphysicaltodestat.cmaker, tblcdslphysicaltodestat.cchecker, ";
                lcQuery += "tblcdslphysicaltodestat.dentrydate, tblcdslphysicaltodestat.cdrfnumber, ";
                lcQuery += "tblcdslphysicaltodestat.CSECURITYTYPE, tblcdslphysicaltodestat.cclientboid, ";
                lcQuery += "tblcdslphysicaltodestat.clockinstatus, tblcdslphysicaltodestat.nlockincode, ";
                lcQuery += "tblcdslphysicaltodestat.clockinremarks, tblcdslphysicaltodestat.dlockinexpirydate, ";
                lcQuery += "tblcdslphysicaltodestat.ccouriercode, tblcdslphysicaltodestat.cinternaldocumentid, ";
                lcQuery += "tblcdslphysicaltodestat.ddispatchdate, tblcdslphysicaltodestat.dcourierdate, ";
                lcQuery += "tblcdslphysicaltodestat.cconsigneenumber, tblcdslphysicaltodestat.cremarks, ";
                lcQuery += "tblcdslphysicaltodestat.ddateofreceipt, tblcdslphysicaltodestatdet.cdrfnumber, ";
                lcQuery += "tblcdslphysicaltodestatdet.cisincode, tblcdslphysicaltodestatdet.nquantity, ";
                lcQuery += "tblcdslphysicaltodestatdet.cfolionumber, tblcdslphysicaltodestatdet.nnoofcertificates, ";
                lcQuery += "tblcdslphysicaltodestatdet.ccouriername, tblcdslphysicaltodestatdet.ndematacceptedqty, ";
                lcQuery += "tblcdslphysicaltodestatdet.ndematrejectedqty, tblcdslphysicaltodestatdet.crejectioncode, ";
                lcQuery += "tblcdslphysicaltodestatdet.dlastupdate, tblcdslphysicaltodestatdet.dverificationdate, ";
                lcQuery += "tblcdslphysicaltodestatdet.nrtaid, tblcdslphysicaltodestatdet.crtaremarks, ";
                lcQuery += "tblcdslphysicaltodestatdet.clockinid, tblcdslphysicaltodestatdet.cdpremarks, ";
                lcQuery += "tblcdslphysicaltodestatdet.dclosedate, tblcdslphysicaltodestatdet.cdrnstatus, ";
                lcQuery += "tblcdslphysicaltodestatdet.cqtymode, tblcdslphysicaltodestatdet.cintrefno, ";
                lcQuery += "tblcdslphysicaltodestatdet.ndrnnumber, tblcdslphysicaltodestatdet.drejremarkdate, ";
                lcQuery += "tblclosingrate.nclosingrate, ";
                // Quantity times rate; for example 100 units at 25.50 give 2550, and a null rate
                // gives a null value.
                lcQuery += "tblcdslphysicaltodestatdet.nquantity * tblclosingrate.nclosingrate as ntranvalue ";
                lcQuery += "from tblcdslphysicaltodestat, tblcdslphysicaltodestatdet, cldetails, tblclosingrate, clparameter ";
                lcQuery += "where tblcdslphysicaltodestat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                // Both bounds are inclusive, and each stands for midnight at the start of its day.
                lcQuery += "and tblcdslphysicaltodestat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslphysicaltodestat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                // Each detail line is matched to the closing-rate row for its ISIN and the
                // request's entry date.
                lcQuery += "and tblcdslphysicaltodestatdet.cisincode = tblclosingrate.cisincode ";
                lcQuery += "and tblcdslphysicaltodestat.dentrydate = tblclosingrate.dentrydate(+) ";
                // All three cldetails conditions carry (+), Oracle's outer-join marker, so a
                // request whose client has no master record still appears.
                lcQuery += "and tblcdslphysicaltodestat.nfirmnumber = cldetails.nfirmnumber(+) ";
                lcQuery += "and tblcdslphysicaltodestat.cclientboid = cldetails.cclientboid(+) ";
                lcQuery += "and tblcdslphysicaltodestat.dentrydate = cldetails.dentrydate(+) ";
                // The outer join keeps rows when the requested firm is not the lowest one. For
                // example, with parameter rows for firms 3 and 7, a report for firm 7 still lists
                // its rows, with the clparameter columns null, while the rates above use firm 3's
                // flags.
                lcQuery += "and tblcdslphysicaltodestat.nfirmnumber = clparameter.nfirmnumber(+) ";
                // Header and detail are joined on firm and cdrfnumber without (+), so a request
                // with no detail lines is left out.
                lcQuery += "and tblcdslphysicaltodestat.nfirmnumber = tblcdslphysicaltodestatdet.nfirmnumber ";
                lcQuery += "and tblcdslphysicaltodestat.cdrfnumber = tblcdslphysicaltodestatdet.cdrfnumber ";
                // Rows come out grouped by client BO ID, then ordered by security short name
                // within each client.
                lcQuery += "order by tblcdslphysicaltodestat.cclientboid, tblclosingrate.cisinshortname ";
                return ExecuteDataTable(lcQuery);
            }
            catch (Exception ex)
            {
                // The text holds the stack trace first and the exception message after it.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString() + Environment.NewLine +
                     "Message : " + ex.Message;
                if (lbReturnError)
                {
                    // The SQL is appended only on request, so the caller can see the exact
                    // statement that failed.
                    lcErrorMessage += Environment.NewLine + "Query : " + lcQuery;
                }
                // Null instead of an exception is the signal to read lcErrorMessage.
                return null;
            }
        }

        /// <summary>
        /// Lists rematerialisation requests from tblcdslremat using the same inputs, date handling,
        /// closing-rate lookup and error reporting as getDestatDetails. The ISIN and quantity sit
        /// on the remat row itself, so there is no detail table to join.
        /// </summary>
        public DataTable getRematDetails(int inFirmNumber, string lcFromDate, string lcToDate, ref string lcErrorMessage,
            bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            lcErrorMessage = string.Empty;
            try
            {
                lcFromDate = ToSqlDate(lcFromDate);
                lcToDate = ToSqlDate(lcToDate);
                lcQuery = "with clparameter as ";
                lcQuery += "(select tblcdslparameter.nfirmnumber, nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue, ";
                lcQuery += "nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate, ";
                lcQuery += "trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate, tblcdslparameter.nhighvalue ";
                lcQuery += "from tblcdslparameter ";
                lcQuery += "where tblcdslparameter.nfirmnumber in (select min(nfirmnumber) ";
                lcQuery += "from tblcdslparameter)), ";
                lcQuery += "tblclosingrate as ";
                // Rates are taken per ISIN and entry date straight from the remat rows of this
                // firm and range, with every clparameter row's flags.
                lcQuery += "(select distinct tblcdslremat.nfirmnumber, tblcdslremat.cisincode, tblcdslisin.cisinshortname, ";
                lcQuery += "tblcdslremat.dentrydate, ";
                lcQuery += "dpcdsl.newclosingrate(tblcdslremat.cisincode, tblcdslremat.dentrydate, clparameter.cgetfacevalue, clparameter.cgetlastclrate)" + ".getrate() as nclosingrate ";
                lcQuery += "from tblcdslremat, clparameter, tblcdslisin ";
                lcQuery += "where tblcdslremat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslremat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslremat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslremat.cisincode = tblcdslisin.cisincode ";
                lcQuery += "order by tblcdslremat.cisincode), ";
                lcQuery += "cldetails as ";
                lcQuery += "(select distinct tblcdslremat.nfirmnumber, tblcdslremat.cclientboid, tblcdslclmast.cclientname, ";
                lcQuery += "tblcdslremat.dentrydate ";
                lcQuery += "from tblcdslremat, tblcdslclmast ";
                lcQuery += "where tblcdslremat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslremat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslremat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslremat.nfirmnumber = tblcdslclmast.nfirmnumber ";
                lcQuery += "and tblcdslremat.cclientboid = tblcdslclmast.cclientboid ";
                lcQuery += "order by tblcdslremat.cclientboid) ";
                // Besides the request columns, each row carries the accepted and rejected
                // quantities, the certificate fields and the closing rate.
                lcQuery += "select tblcdslremat.cmaker, tblcdslremat.cchecker, tblcdslremat.ntransaction, ";
                lcQuery += "tblcdslremat.dentrydate, tblcdslremat.crrfnumber, tblcdslremat.nrrnnumber, ";
                lcQuery += "tblcdslremat.clockinstatus, tblcdslremat.cclientboid, tblcdslremat.cisincode, ";
                lcQuery += "tblcdslremat.nquantity, tblcdslremat.ncertdinominator, tblcdslremat.crrnstatus, ";
                lcQuery += "tblcdslremat.clottype, tblcdslremat.dlockinreleasedate, tblcdslremat.nlockincode, ";
                lcQuery += "tblcdslremat.clockinid, tblcdslremat.cremarks, tblcdslremat.cuploadstatus, ";
                lcQuery += "tblcdslremat.crejremark, tblcdslremat.dclosedate, tblcdslremat.ndematacceptedqty, ";
                lcQuery += "tblcdslremat.ndematrejectedqty, tblcdslremat.nrtaid, tblcdslremat.ncertificateno, ";
                lcQuery += "tblcdslremat.ddateofreceipt, tblcdslremat.nqtycertificateno, tblcdslremat.drejremarkdate, ";
                lcQuery += "tblclosingrate.nclosingrate, ";
                // For example, 40 units at a rate of 12 give 480; a missing rate leaves the value
                // null.
                lcQuery += "tblcdslremat.nquantity * tblclosingrate.nclosingrate as ntranvalue ";
                lcQuery += "from tblcdslremat, cldetails, tblclosingrate, clparameter ";
                lcQuery += "where tblcdslremat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslremat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslremat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                // Unlike the DEST query, there is no firm and reference-number join, because ISIN,
                // quantity and client all come from the one table.
                lcQuery += "and tblcdslremat.cisincode = tblclosingrate.cisincode ";
                lcQuery += "and tblcdslremat.dentrydate = tblclosingrate.dentrydate(+) ";
                lcQuery += "and tblcdslremat.nfirmnumber = cldetails.nfirmnumber(+) ";
                lcQuery += "and tblcdslremat.cclientboid = cldetails.cclientboid(+) ";
                lcQuery += "and tblcdslremat.dentrydate = cldetails.dentrydate(+) ";
                // As in getDestatDetails, rows of a firm other than the lowest one in
                // tblcdslparameter are kept, with the clparameter columns null.
                lcQuery += "and tblcdslremat.nfirmnumber = clparameter.nfirmnumber(+) ";
                lcQuery += "order by tblcdslremat.cclientboid, tblclosingrate.cisinshortname ";
                return ExecuteDataTable(lcQuery);
            }
            catch (Exception ex)
            {
                // Same layout as in getDestatDetails: stack trace, then message, then the query
                // when lbReturnError is true.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString() + Environment.NewLine +
                     "Message : " + ex.Message;
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + lcQuery;
                }
                return null;
            }
        }

        /// <summary>
        /// Lists mutual fund restatement requests from tblcdslrestat, built the same way as
        /// getRematDetails. The row carries cmfrrfnumber, callqtyflag, cmftype, nmfamount and
        /// ctrantype from the request.
        /// </summary>
        public DataTable getRestatDetails(int inFirmNumber, string lcFromDate, string lcToDate, ref string lcErrorMessage,
            bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            lcErrorMessage = string.Empty;
            try
            {
                lcFromDate = ToSqlDate(lcFromDate);
                lcToDate = ToSqlDate(lcToDate);
                lcQuery = "with clparameter as ";
                lcQuery += "(select tblcdslparameter.nfirmnumber, nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue, ";
                lcQuery += "nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate, ";
                lcQuery += "trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate, tblcdslparameter.nhighvalue ";
                lcQuery += "from tblcdslparameter ";
                lcQuery += "where tblcdslparameter.nfirmnumber in (select min(nfirmnumber) ";
                lcQuery += "from tblcdslparameter)), ";
                lcQuery += "tblclosingrate as ";
                lcQuery += "(select distinct tblcdslrestat.nfirmnumber, tblcdslrestat.cisincode, tblcdslisin.cisinshortname, ";
                lcQuery += "tblcdslrestat.dentrydate, ";
                lcQuery += "dpcdsl.newclosingrate(tblcdslrestat.cisincode, tblcdslrestat.dentrydate, clparameter.cgetfacevalue, clparameter.cgetlastclrate)" + ".getrate() as nclosingrate ";
                lcQuery += "from tblcdslrestat, clparameter, tblcdslisin ";
                lcQuery += "where tblcdslrestat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslrestat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslrestat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslrestat.cisincode = tblcdslisin.cisincode ";
                lcQuery += "order by tblcdslrestat.cisincode), ";
                lcQuery += "cldetails as ";
                lcQuery += "(select distinct tblcdslrestat.nfirmnumber, tblcdslrestat.cclientboid, tblcdslclmast.cclientname, ";
                lcQuery += "tblcdslrestat.dentrydate ";
                lcQuery += "from tblcdslrestat, tblcdslclmast ";
                lcQuery += "where tblcdslrestat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslrestat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslrestat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslrestat.nfirmnumber = tblcdslclmast.nfirmnumber ";
                lcQuery += "and tblcdslrestat.cclientboid = tblcdslclmast.cclientboid ";
                lcQuery += "order by tblcdslrestat.cclientboid) ";
                lcQuery += "select tblcdslrestat.cmaker, tblcdslrestat.cchecker, tblcdslrestat.ntransaction, ";
                lcQuery += "tblcdslrestat.dentrydate, tblcdslrestat.cmfrrfnumber, tblcdslrestat.nrrnnumber, ";
                lcQuery += "tblcdslrestat.cclientboid, tblcdslrestat.cisincode, tblcdslrestat.callqtyflag, ";
                lcQuery += "tblcdslrestat.nquantity, tblcdslrestat.clockinstatus, tblcdslrestat.clockinid, ";
                lcQuery += "tblcdslrestat.nlockincode, tblcdslrestat.dlockinreleasedate, tblcdslrestat.cremarks, ";
                lcQuery += "tblcdslrestat.cmftype, tblcdslrestat.nmfamount, tblcdslrestat.ddateofreceipt, ";
                lcQuery += "tblcdslrestat.ctrantype, tblcdslrestat.drejremarkdate, tblclosingrate.nclosingrate, ";
                // ntranvalue uses nquantity only; nmfamount is passed through unchanged beside it.
                lcQuery += "tblcdslrestat.nquantity * tblclosingrate.nclosingrate as ntranvalue ";
                lcQuery += "from tblcdslrestat, cldetails, tblclosingrate, clparameter ";
                lcQuery += "where tblcdslrestat.nfirmnumber = " + inFirmNumber.ToString() + " ";
                lcQuery += "and tblcdslrestat.dentrydate >= to_date('" + lcFromDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslrestat.dentrydate <= to_date('" + lcToDate + "','dd/MM/yyyy') ";
                lcQuery += "and tblcdslrestat.cisincode = tblclosingrate.cisincode ";
                lcQuery += "and tblcdslrestat.dentrydate = tblclosingrate.dentrydate(+) ";
                lcQuery += "and tblcdslrestat.nfirmnumber = cldetails.nfirmnumber(+) ";
                lcQuery += "and tblcdslrestat.cclientboid = cldetails.cclientboid(+) ";
                lcQuery += "and tblcdslrestat.dentrydate = cldetails.dentrydate(+) ";
                lcQuery += "and tblcdslrestat.nfirmnumber = clparameter.nfirmnumber(+) ";
                // Same order as the other reports: client BO ID, then security short name.
                lcQuery += "order by tblcdslrestat.cclientboid, tblclosingrate.cisinshortname ";
                return ExecuteDataTable(lcQuery);
            }
            catch (Exception ex)
            {
                // The error text and the null return follow the same rules as in the other two
                // reports.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString() + Environment.NewLine +
                     "Message : " + ex.Message;
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + lcQuery;
                }
                return null;
            }
        }

        /// <summary>
        /// Produces the text for the to_date literals. Input that parses exactly as two-digit day,
        /// two-digit month and four-digit year is written back in that same pattern with the
        /// invariant culture. Anything else is returned with each single quote doubled so it stays
        /// within its quoted SQL literal, and null becomes an empty string. For example, ab'c
        /// becomes ab''c.
        /// </summary>
        private static string ToSqlDate(string lcDate)
        {
            DateTime ldDate;
            // The exact parse needs two digits for day and month, so text with one-digit parts
            // falls through to the quote-doubling branch and is passed on otherwise as is.
            if (DateTime.TryParseExact(lcDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out ldDate))
            {
                return ldDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            return (lcDate ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Starts one thread per query item, then waits until loDataSet holds as many tables as
        /// there were items. loDataSet is taken new on entry, so tables of an earlier call do not
        /// count, and the count means that every query of this call has finished.
        /// </summary>
        private void ExecuteQueryUsingThread(List<lcQueryList> lcList)
        {
            int ltTables = lcList.Count;
            Exception loThreadError = null;
            loDataSet = new DataSet();
            foreach (lcQueryList lcObj in lcList)
            {
                // The query and table name are copied into locals so each thread's lambda keeps
                // the values of its own item.
                string lcNewQuery = lcObj.lcQuery;
                string lcTableName = lcObj.lcTableName;
                System.Threading.Thread t = new System.Threading.Thread(() =>
                {
                    try { ExecuteQuery(lcNewQuery, false, lcTableName); }
                    catch (Exception ex) { System.Threading.Interlocked.CompareExchange(ref loThreadError, ex, null); }
                });
                t.Start();

            }

            // Empty-bodied loop that keeps the calling thread spinning; it ends when the count
            // equals the number of items exactly, or when a thread has failed, whose error is
            // then rethrown here.
            do { } while (loDataSet.Tables.Count != ltTables && System.Threading.Volatile.Read(ref loThreadError) == null);
            if (loThreadError != null) ExceptionDispatchInfo.Capture(loThreadError).Throw();
        }

        /// <summary>
        /// Runs one query and adds its result to loDataSet under the given name. The threads above
        /// call it with lbReturnError false.
        /// </summary>
        private void ExecuteQuery(string lcQuery, bool lbReturnError, string lcTableName = null)
        {
            string lcErrorMessage = "";
            try
            {
                DataTable ltable = ExecuteDataTable(lcQuery.ToString());
                // Threads finish in any order, so the tables in loDataSet are told apart by this
                // name and not by position.
                ltable.TableName = lcTableName;
                lock (loDataSet)
                {
                    loDataSet.Tables.Add(ltable);
                }
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                // On failure the query and the table name are written to the log as two separate
                // entries before the exception leaves.
                WriteLog(string.Format("{0}{1}", lcQuery, Environment.NewLine));
                WriteLog(string.Format("{0}{1}", lcTableName, Environment.NewLine));
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                // throw without an argument rethrows the same exception with its original stack
                // trace.
                throw;
            }
        }
    }
}
