/*
 * Builds Oracle SQL text for three drill-down reports over TBLCDSLTRNHISTORYNEW rows for one firm
 * and client within a date range, and runs it through ExecuteDataTable or ExecuteQueryUsingThread.
 * The zoom method builds a debit query and a credit query that count rows per counterparty pair
 * (ccounterdp, ccounterbenid). It pairs each query with a table name in an lcQueryList, hands both
 * to ExecuteQueryUsingThread, and returns the loDataSet field. The sub-zoom lists the individual
 * rows behind one counterparty pair and direction, using the same fee-code sets as those counts,
 * while the breakup method totals the billed rows of one bill. Caller strings pass through
 * ToSqlLiteral before they are spliced into quoted literals, and each method writes "OK" or a
 * stack trace into its ref error message, rethrowing on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MISReports: ValidateConnection
    {
        /// <summary>
        /// Instance-level data set that GetDataForSubbrokertrackerZoom returns as it stands; that
        /// method neither creates nor clears it, so repeated calls on one object hand back the same
        /// instance.
        /// </summary>
        DataSet loDataSet = new DataSet();

        /// <summary>
        /// Returns the shared loDataSet after passing a debit query (labelled "DebitTable") and a
        /// credit query (labelled "CreditTable") to ExecuteQueryUsingThread. Each query yields one
        /// row per counterparty pair with two counts and their total. lbReturnError only adds the
        /// SQL text to the error message when a failure occurs.
        /// </summary>
        public DataSet GetDataForSubbrokertrackerZoom(long vFirmnumber, string Clientcode, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            var loSQLQuery = new System.Text.StringBuilder();
            var loSQLQuery1 = new System.Text.StringBuilder();
            var lcDynamicTempTableCreationQuery = string.Empty;
            var lcDynamicTempTableAlterQuery = string.Empty;
            // Escaped once and reused in every cclientboid filter of both queries, so the client
            // code is spliced identically into all six places.
            var lcClientcode = ToSqlLiteral(Clientcode);
            try
            {
                // The outer WHERE keeps only cdrcr = 'D', so this decode always returns ccounterdp
                // concatenated with ccounterbenid, never 0; the two parts are also returned
                // separately so the sub-zoom can be called with them.
                loSQLQuery.AppendLine("  select distinct decode(TBLCDSLTRNHISTORYNEW.cdrcr,'D',TBLCDSLTRNHISTORYNEW.ccounterdp || TBLCDSLTRNHISTORYNEW.ccounterbenid,0) AS CCOUNTDP, ");
                // The (+) joins leave recs null when a counterparty has no rows under a subquery's
                // fee codes, and nvl turns that into 0. For example, 3 rows under code 11, 1 under
                // code 13 and 2 under code 17 give nOffrec 4, nIntrec 2 and ntotalrec 6.
                loSQLQuery.AppendLine("  nvl(tempOffDr.recs,0) AS nOffrec, nvl(tempIntDr.recs,0) as nIntrec, ");
                loSQLQuery.AppendLine("  nvl(tempOffdr.recs, 0) + nvl(tempintdr.recs, 0) as ntotalrec,TBLCDSLTRNHISTORYNEW.ccounterdp, TBLCDSLTRNHISTORYNEW.ccounterbenid ");
                loSQLQuery.AppendLine(" from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW, ");
                // First subquery: counts debit rows per counterparty pair under fee codes 11 or
                // 13, with the same firm, client, date and inclusion filters as the outer query.
                loSQLQuery.AppendLine(" (select TBLCDSLTRNHISTORYNEW.cdrcr, TBLCDSLTRNHISTORYNEW.ccounterdp, TBLCDSLTRNHISTORYNEW.ccounterbenid, ");
                loSQLQuery.AppendLine("   count(*) as recs ");
                loSQLQuery.AppendLine("   from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                loSQLQuery.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                loSQLQuery.AppendLine("  and (TBLCDSLTRNHISTORYNEW.nfeescode = 11 or  TBLCDSLTRNHISTORYNEW.nfeescode = 13) ");
                // A row passes unless both ccounterdp and ccounterbenid equal a single blank, so a
                // pair with only one part filled still counts.
                loSQLQuery.AppendLine("  and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or  TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                // Both bounds are inclusive, and the .NET pattern dd/MM/yyyy has to keep
                // day-before-month order to match the DD/MM/YYYY mask given to to_DATE.
                loSQLQuery.AppendLine(string.Format(" and dtransactiondate >= to_DATE('{0}','DD/MM/YYYY') and dtransactiondate <= to_DATE('{1}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cclientboid = '{0}' ", lcClientcode));
                loSQLQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.cdrcr = 'D' ");
                loSQLQuery.AppendLine(" group by TBLCDSLTRNHISTORYNEW.cdrcr,TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid) tempOffDr, ");
                // Second subquery: the same count, but under fee code 17 only, so a row lands in
                // at most one of the two counts.
                loSQLQuery.AppendLine(" (select TBLCDSLTRNHISTORYNEW.cdrcr, TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid, ");
                loSQLQuery.AppendLine("  count(*) as recs ");
                loSQLQuery.AppendLine("  from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                loSQLQuery.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.nfeescode = 17 ");
                loSQLQuery.AppendLine("  and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or  TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                loSQLQuery.AppendLine(string.Format(" and dtransactiondate >= to_DATE('{0}','DD/MM/YYYY') and dtransactiondate <= to_DATE('{1}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cclientboid = '{0}' ", lcClientcode));
                loSQLQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.cdrcr = 'D' ");
                loSQLQuery.AppendLine(" group by TBLCDSLTRNHISTORYNEW.cdrcr,TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid) tempIntDr ");
                // The outer query repeats the filters over the union of codes 11, 13 and 17, so
                // each counterparty pair with any matching debit row appears even when one of the
                // subqueries has no group for it.
                loSQLQuery.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                loSQLQuery.AppendLine(string.Format(" and dtransactiondate >= to_DATE('{0}','DD/MM/YYYY') and dtransactiondate <= to_DATE('{1}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                loSQLQuery.AppendLine(" and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                // Unlike the subqueries, the outer query also tests for nulls here, because
                // ccounterdp != ' ' is not true for a null value.
                loSQLQuery.AppendLine(" and (TBLCDSLTRNHISTORYNEW.ccounterdp is not null or  TBLCDSLTRNHISTORYNEW.ccounterbenid is not null) ");
                loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cclientboid = '{0}' ", lcClientcode));
                loSQLQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.cdrcr = 'D' ");
                loSQLQuery.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nfeescode = 11 or TBLCDSLTRNHISTORYNEW.nfeescode = 13 or ");
                loSQLQuery.AppendLine("    TBLCDSLTRNHISTORYNEW.nfeescode = 17) ");
                loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                // Oracle (+) outer joins on both parts of the pair: a counterparty that has only
                // code 17 rows still joins tempIntDr and gets null from tempOffDr instead of being
                // dropped.
                loSQLQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.ccounterbenid = tempoffdr.ccounterbenid(+) ");
                loSQLQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.ccounterdp = tempoffdr.ccounterdp(+) ");
                loSQLQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.ccounterbenid = tempintdr.ccounterbenid(+) ");
                loSQLQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.ccounterdp = tempintdr.ccounterdp(+) ");
                // The recs columns appear in GROUP BY because they are selected without
                // aggregation; together with DISTINCT this collapses the many matching history
                // rows into one line per counterparty pair.
                loSQLQuery.AppendLine("group by TBLCDSLTRNHISTORYNEW.cdrcr, TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid, ");
                loSQLQuery.AppendLine("  tempOffDr.recs, ");
                loSQLQuery.AppendLine("  tempIntDr.recs ");

                // Credit counterpart of the debit query. Here the decode yields the concatenated
                // pair only when the grouped row's cdrcr is 'C', and 0 otherwise.
                loSQLQuery1.AppendLine("   select distinct decode(TBLCDSLTRNHISTORYNEW.cdrcr,'C',TBLCDSLTRNHISTORYNEW.ccounterdp || TBLCDSLTRNHISTORYNEW.ccounterbenid,0) as CCOUNTDP, ");
                loSQLQuery1.AppendLine("   nvl(tempOffCr.recs,0) as nOffrec ,nvl(tempintcr.recs,0) as nIntrec, nvl(tempOffCr.recs, 0) + nvl(tempintcr.recs, 0) as ntotalrec,TBLCDSLTRNHISTORYNEW.ccounterdp, TBLCDSLTRNHISTORYNEW.ccounterbenid ");
                loSQLQuery1.AppendLine("   from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW, ");
                loSQLQuery1.AppendLine("   (select TBLCDSLTRNHISTORYNEW.cdrcr,TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid,count(*) as recs ");
                loSQLQuery1.AppendLine("      from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                loSQLQuery1.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                // Credit counts use codes 10 or 12 for the first subquery and 16 for the second,
                // mirroring 11/13 and 17 on the debit side.
                loSQLQuery1.AppendLine("   and (TBLCDSLTRNHISTORYNEW.nfeescode = 10 or TBLCDSLTRNHISTORYNEW.nfeescode = 12)  and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or ");
                loSQLQuery1.AppendLine("       TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                loSQLQuery1.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                loSQLQuery1.AppendLine(string.Format("   and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                loSQLQuery1.AppendLine(string.Format("   and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                loSQLQuery1.AppendLine(string.Format("   and TBLCDSLTRNHISTORYNEW.cclientboid = '{0}' ", lcClientcode));
                loSQLQuery1.AppendLine("   and TBLCDSLTRNHISTORYNEW.cdrcr = 'C' ");
                loSQLQuery1.AppendLine(" group by TBLCDSLTRNHISTORYNEW.cdrcr,TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid) tempoffcr, ");
                loSQLQuery1.AppendLine("   (select TBLCDSLTRNHISTORYNEW.cdrcr,TBLCDSLTRNHISTORYNEW.ccounterdp, TBLCDSLTRNHISTORYNEW.ccounterbenid,  count(*) as recs ");
                loSQLQuery1.AppendLine("      from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                loSQLQuery1.AppendLine(string.Format("     Where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                loSQLQuery1.AppendLine("       and TBLCDSLTRNHISTORYNEW.nfeescode = 16  and (TBLCDSLTRNHISTORYNEW.ccounterdp != ' ' or  TBLCDSLTRNHISTORYNEW.ccounterbenid != ' ') ");
                loSQLQuery1.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                loSQLQuery1.AppendLine(string.Format("       and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                loSQLQuery1.AppendLine(string.Format("       and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                loSQLQuery1.AppendLine(string.Format("       and TBLCDSLTRNHISTORYNEW.cclientboid = '{0}' ", lcClientcode));
                loSQLQuery1.AppendLine("       and TBLCDSLTRNHISTORYNEW.cdrcr = 'C' ");
                loSQLQuery1.AppendLine("     group by TBLCDSLTRNHISTORYNEW.cdrcr, TBLCDSLTRNHISTORYNEW.ccounterdp, TBLCDSLTRNHISTORYNEW.ccounterbenid) tempintcr ");
                // This outer WHERE has no cdrcr or fee-code filter, so any row of the client in
                // range is grouped here. Rows whose cdrcr isn't 'C' get CCOUNTDP 0 from the decode
                // above.
                loSQLQuery1.AppendLine(string.Format("  Where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                loSQLQuery1.AppendLine(string.Format("    and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                loSQLQuery1.AppendLine(string.Format("    and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                loSQLQuery1.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                loSQLQuery1.AppendLine(string.Format("    and TBLCDSLTRNHISTORYNEW.cclientboid =  '{0}' ", lcClientcode));
                loSQLQuery1.AppendLine("    and TBLCDSLTRNHISTORYNEW.ccounterbenid = tempoffcr.ccounterbenid(+) ");
                loSQLQuery1.AppendLine("    and TBLCDSLTRNHISTORYNEW.ccounterdp = tempoffcr.ccounterdp(+) ");
                loSQLQuery1.AppendLine("    and TBLCDSLTRNHISTORYNEW.ccounterbenid = tempintcr.ccounterbenid(+) ");
                loSQLQuery1.AppendLine("    and TBLCDSLTRNHISTORYNEW.ccounterdp = tempintcr.ccounterdp(+) ");
                loSQLQuery1.AppendLine("  group by TBLCDSLTRNHISTORYNEW.cdrcr, TBLCDSLTRNHISTORYNEW.ccounterdp,TBLCDSLTRNHISTORYNEW.ccounterbenid, tempOffCr.recs,  tempintCr.recs ");
                // Drops groups where neither credit subquery matched, so counterparties without
                // any code 10, 12 or 16 rows produce no line, for example a group with both recs
                // null gives 0 + 0 and is removed.
                loSQLQuery1.AppendLine(" having nvl(tempoffcr.recs,0)+nvl(tempintcr.recs,0) >0 ");

                #region "Threading"

                // Work list handed to ExecuteQueryUsingThread; each entry pairs SQL text with the
                // name it is labelled under.
                List<lcQueryList> lcQueryLists = new List<lcQueryList>();

                #region "Debit Query"

                // The struct is declared without new, so C# requires both fields to be assigned
                // before it is added to the list; a field added to lcQueryList must be set here
                // too or this won't compile.
                lcQueryList lcOffQuery;
                lcOffQuery.lcQuery = loSQLQuery.ToString();
                lcOffQuery.lcTableName = "DebitTable";

                #endregion "Debit Query"

                #region "Credit Query"

                lcQueryList lcIntQuery;
                lcIntQuery.lcQuery = loSQLQuery1.ToString();
                lcIntQuery.lcTableName = "CreditTable";

                #endregion "Credit Query"

                #region "Add Query's to List"

                // Debit is added before credit; because lcQueryList is a struct, Add stores copies
                // of the two locals.
                lcQueryLists.Add(lcOffQuery);
                lcQueryLists.Add(lcIntQuery);

                //threading
                ExecuteQueryUsingThread(lcQueryLists);

                #endregion "Add Query's to List"

                #endregion "Threading"

                // Reached only if ExecuteQueryUsingThread returned without throwing; otherwise the
                // catch replaces this value.
                lcErrorMessage = "OK";
                return loDataSet;

            }
            catch (Exception ex)
            {
                // lcErrorMessage is a ref parameter, so this text reaches the caller's variable
                // even though the exception is rethrown below.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // Both query texts are appended, debit first, since either one may be the
                    // failing statement.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loSQLQuery.ToString() + Environment.NewLine + loSQLQuery1.ToString();
                }
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Drill-down for one counterparty pair of the zoom: lists each matching transaction with
        /// its ISIN short name, fee code and quantity for the chosen direction, executed through
        /// ExecuteDataTable.
        /// </summary>
        public DataTable GetDataForSubbrokertrackerSubZoom(long vFirmnumber, string vClientcode, string vccounterdp, string vccounterbenid, string vcdrcr, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            var loSQLQuery = new System.Text.StringBuilder();
            var lcDynamicTempTableCreationQuery = string.Empty;
            var lcDynamicTempTableAlterQuery = string.Empty;

            try
            {
                // Only the exact string "C" selects the credit branch; "D", null, a lowercase "c"
                // or any other value falls through to the debit query.
                if (vcdrcr == "C")
                {
                    loSQLQuery.AppendLine("  select TBLCDSLTRNHISTORYNEW.dtransactiondate, ");
                    loSQLQuery.AppendLine(" TBLCDSLTRNHISTORYNEW.cisincode,  ");
                    loSQLQuery.AppendLine(" TBLCDSLISIN.cisinshortname,  ");
                    loSQLQuery.AppendLine(" TBLCDSLTRNHISTORYNEW.nFeescode,  ");
                    // cdrcr is filtered to 'C' below, so this decode always returns nquantity.
                    loSQLQuery.AppendLine(" decode(TBLCDSLTRNHISTORYNEW.cdrcr, 'C', TBLCDSLTRNHISTORYNEW.nquantity, 0) as nqty ");
                    loSQLQuery.AppendLine(" from TBLCDSLISIN TBLCDSLISIN, TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW  ");
                    // Inner join with TBLCDSLISIN: a transaction whose cisincode has no row there
                    // is not listed.
                    loSQLQuery.AppendLine(" Where TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode  ");
                    // The counterparty parts are matched exactly and separately, so they must be
                    // passed as the zoom returned them in ccounterdp and ccounterbenid, not as the
                    // concatenated CCOUNTDP.
                    loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.ccounterdp = '{0}' ", ToSqlLiteral(vccounterdp)));
                    loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.ccounterbenid = '{0}' ", ToSqlLiteral(vccounterbenid)));
                    loSQLQuery.AppendLine(string.Format(" and cclientboid = '{0}' ", ToSqlLiteral(vClientcode)));
                    loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.cdrcr = 'C'  ");
                    // Codes 10, 12 and 16 are exactly those counted by the credit zoom, so the
                    // detail rows add up to that zoom's ntotalrec when the other filters match.
                    loSQLQuery.AppendLine("  and (TBLCDSLTRNHISTORYNEW.nfeescode = 10 or TBLCDSLTRNHISTORYNEW.nfeescode = 12 or  ");
                    loSQLQuery.AppendLine("      TBLCDSLTRNHISTORYNEW.nfeescode = 16)  ");
                    loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                    loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                    loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                    loSQLQuery.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                }
                else
                {
                    loSQLQuery.AppendLine("  select TBLCDSLTRNHISTORYNEW.dtransactiondate,  ");
                    loSQLQuery.AppendLine("  TBLCDSLTRNHISTORYNEW.cisincode,  ");
                    loSQLQuery.AppendLine("  TBLCDSLISIN.cisinshortname,  ");
                    loSQLQuery.AppendLine("  TBLCDSLTRNHISTORYNEW.nFeescode,  ");
                    loSQLQuery.AppendLine("  decode(TBLCDSLTRNHISTORYNEW.cdrcr, 'D', TBLCDSLTRNHISTORYNEW.nquantity, 0) as nqty ");

                    loSQLQuery.AppendLine(" from TBLCDSLISIN TBLCDSLISIN, TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW  ");
                    loSQLQuery.AppendLine(" Where TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode  ");
                    loSQLQuery.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.ccounterdp = '{0}' ", ToSqlLiteral(vccounterdp)));
                    loSQLQuery.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.ccounterbenid = '{0}' ", ToSqlLiteral(vccounterbenid)));
                    loSQLQuery.AppendLine(string.Format("  and cclientboid = '{0}' ", ToSqlLiteral(vClientcode)));
                    loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.cdrcr = 'D'  ");
                    // Codes 11, 13 and 17 match the debit zoom's two counts.
                    loSQLQuery.AppendLine("  and (TBLCDSLTRNHISTORYNEW.nfeescode = 11 or TBLCDSLTRNHISTORYNEW.nfeescode = 13 or  ");
                    loSQLQuery.AppendLine("      TBLCDSLTRNHISTORYNEW.nfeescode = 17)  ");
                    loSQLQuery.AppendLine("  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                    loSQLQuery.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                    loSQLQuery.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                    loSQLQuery.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                }

                // Set before the query runs; if ExecuteDataTable throws, the catch overwrites it.
                // The query has no ORDER BY, so row order is not fixed.
                lcErrorMessage = "OK";
                return ExecuteDataTable(loSQLQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loSQLQuery.ToString();
                }

                throw;
            }
        }

        /// <summary>
        /// Breakup of one billed bill for one client: groups its transaction rows by date, ISIN and
        /// quantity and returns totals with a value from a closing-rate call, through
        /// ExecuteDataTable. vFeescode both selects which rows are kept and can zero the quantity
        /// column.
        /// </summary>
        public DataTable GetDataForTranBreakupSubZoom(int vFirmnumber, DateTime vFromDate, DateTime vToDate, string vClientId, long vFeescode, string vBillNumber, ref string lcErrorMessage, bool lbReturnError = false)
        {
            var loSQLQuery = new System.Text.StringBuilder();
            var lcDynamicTempTableCreationQuery = string.Empty;
            var lcDynamicTempTableAlterQuery = string.Empty;

            try
            {


                // TBLPARAM supplies the firm's cgetfacevalue and cgetlastclrate to the rate call;
                // it is inner-joined, so a firm with no parameter row gets an empty result.
                loSQLQuery.AppendFormat(" WITH TBLPARAM AS (select nfirmnumber,cgetfacevalue,cgetlastclrate from TBLCDSLPARAMETER where nfirmnumber = {0} ) ", vFirmnumber);
                loSQLQuery.AppendLine(" Select TBLCDSLCOMPANY.ndpid,          ");
                loSQLQuery.AppendLine(" TBLCDSLTRNHISTORYNEW.dTransactiondate, ");
                loSQLQuery.AppendLine(" TBLCDSLTRNHISTORYNEW.cIsincode,        ");
                loSQLQuery.AppendLine(" TBLCDSLISIN.cIsinshortname,            ");
                loSQLQuery.AppendLine(" TBLCDSLDPCLFEES.cFeesDescription,      ");
                loSQLQuery.AppendLine(" TBLCDSLTRNHISTORYNEW.cDrcr,            ");
                // vFeescode is a C# value spliced in, so this CASE is constant per call: for codes
                // 43 to 46 every nQuantity is 0, otherwise it is the summed quantity.
                loSQLQuery.AppendFormat(" sum(CASE WHEN {0} IN (43,44,45,46) THEN 0 ELSE TBLCDSLTRNHISTORYNEW.nQuantity END ) as nQuantity,   ", vFeescode);
                // nvalue multiplies the raw summed quantity, not the column above, by the closing
                // rate from dpcdsl.NEWCLOSINGRATE, or by 0 when ncdslrateapplicable is null or 0.
                // With quantity 200 and a rate of 12.5 this gives 2500.
                loSQLQuery.AppendLine(" (NVL(sum(TBLCDSLTRNHISTORYNEW.nQuantity), 0) * ");
                loSQLQuery.AppendLine(" decode(nvl(TBLCDSLTRNHISTORYNEW.ncdslrateapplicable, 0),0,0, dpcdsl.NEWCLOSINGRATE(TBLCDSLTRNHISTORYNEW.cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate,tblparam.cgetfacevalue,tblparam.cgetlastclrate).getrate())) as nvalue,");
                // Per row the manual rate wins when it is non-zero, otherwise nrateapplied is
                // used, and the results are summed. For example, a row with manual rate 0 and
                // applied 5 adds 5, and one with manual rate 3 adds 3.
                loSQLQuery.AppendLine("       sum(decode(nvl(TBLCDSLTRNHISTORYNEW.nmanualrate, 0),                     ");
                loSQLQuery.AppendLine("                  0,                                                        ");
                loSQLQuery.AppendLine("                  nvl(TBLCDSLTRNHISTORYNEW.nrateapplied, 0),                    ");
                loSQLQuery.AppendLine("                  nvl(TBLCDSLTRNHISTORYNEW.nmanualrate, 0))) as nRateApplied,   ");
                loSQLQuery.AppendLine("       sum(nvl(TBLCDSLTRNHISTORYNEW.ncdslcharges, 0)) as ncdslcharges           ");
                loSQLQuery.AppendLine("  From TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW, tblparam  ,                       ");
                loSQLQuery.AppendLine("       TBLCDSLISIN          TBLCDSLISIN,                                            ");
                loSQLQuery.AppendLine("       TBLCDSLDPCLFEES      TBLCDSLDPCLFEES,                                        ");
                loSQLQuery.AppendLine("       TBLCDSLCOMPANY                                                           ");
                loSQLQuery.AppendLine(" Where TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber                ");
                loSQLQuery.AppendLine("   and TBLCDSLTRNHISTORYNEW.nfirmnumber = tblparam.nfirmnumber                ");
                // Outer join on the fees table: a fee code without a description row keeps its
                // transaction rows, with a null cFeesDescription.
                loSQLQuery.AppendLine("   and TBLCDSLTRNHISTORYNEW.nFeescode = TBLCDSLDPCLFEES.nFeescode(+)                ");
                loSQLQuery.AppendLine("   And TBLCDSLTRNHISTORYNEW.cIsincode = TBLCDSLISIN.cIsincode                       ");
                loSQLQuery.AppendLine("   And TBLCDSLTRNHISTORYNEW.cTransactionbilled = 'Y'                            ");
                loSQLQuery.AppendFormat(" And TBLCDSLTRNHISTORYNEW.dTransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                loSQLQuery.AppendFormat(" And TBLCDSLTRNHISTORYNEW.dTransactiondate <= to_date('{0}','dd/mm/yyyy') ", vToDate.ToString("dd/MM/yyyy"));
                // The bill number is quoted and then converted by to_number, so a value that isn't
                // numeric makes Oracle raise an error, which reaches the catch below.
                loSQLQuery.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nBillnumber = to_number('{0}')      ", ToSqlLiteral(vBillNumber));
                loSQLQuery.AppendFormat(" And TBLCDSLTRNHISTORYNEW.cClientboid = '{0}'   ", ToSqlLiteral(vClientId));
                // A CASE with no ELSE yields null, and 1 = null is not true, so unmatched rows
                // drop out. With vFeescode 43, rows of type '-10' are kept unless their code is
                // 44, 45 or 46. With 44, rows coded 44 of other types plus every '-10' row are
                // kept. With 11, only non-'-10' rows coded 11 are kept.
                loSQLQuery.AppendFormat("  and 1 = (case when {0} = 43 and    (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-10' and  TBLCDSLTRNHISTORYNEW.nfeescode not in (46, 45, 44) then ", vFeescode);
                loSQLQuery.AppendFormat("  1  when {0} <> 43 and  (( (TBLCDSLTRNHISTORYNEW.ctransactiontype) <> '-10' AND  TBLCDSLTRNHISTORYNEW.nFeescode = {1} ) OR (trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-10' AND  {2} IN (46,45,44) )) then 1  end) ",vFeescode,vFeescode, vFeescode);
                loSQLQuery.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nFirmnumber = {0}  ", vFirmnumber);
                // nQuantity, ncdslRateapplicable and cexchangeid are grouping keys, so only rows
                // with identical quantity share a group. Two rows of 100 on the same date and ISIN
                // give one line of 200, while 100 and 50 give two lines.
                loSQLQuery.AppendLine(" Group by TBLCDSLTRNHISTORYNEW.dTransactiondate,                                ");
                loSQLQuery.AppendLine("          TBLCDSLTRNHISTORYNEW.cIsincode,                                       ");
                loSQLQuery.AppendLine("          TBLCDSLISIN.cIsinshortname,                                           ");
                loSQLQuery.AppendLine("          TBLCDSLDPCLFEES.cFeesDescription,                                     ");
                loSQLQuery.AppendLine("          TBLCDSLTRNHISTORYNEW.cDrcr,                                           ");
                loSQLQuery.AppendLine("          TBLCDSLTRNHISTORYNEW.nQuantity,                                       ");
                loSQLQuery.AppendLine("          TBLCDSLTRNHISTORYNEW.ncdslRateapplicable,                             ");
                loSQLQuery.AppendLine("          TBLCDSLTRNHISTORYNEW.nfirmnumber,                                     ");
                loSQLQuery.AppendLine("          TBLCDSLTRNHISTORYNEW.cexchangeid,                                     ");
                loSQLQuery.AppendLine("          TBLCDSLCOMPANY.ndpid,tblparam.cgetfacevalue,tblparam.cgetlastclrate   ");
                // Sorted by date and then ISIN short name.
                loSQLQuery.AppendLine(" Order by TBLCDSLTRNHISTORYNEW.dTransactiondate, TBLCDSLISIN.cIsinshortname         ");
                

                lcErrorMessage = "OK";
                return ExecuteDataTable(loSQLQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loSQLQuery.ToString();
                }

                throw;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can be placed inside a quoted SQL literal, for
        /// example a'b becomes a''b; a null input is returned as null.
        /// </summary>
        private static string ToSqlLiteral(string vValue)
        {
            return vValue == null ? null : vValue.Replace("'", "''");
        }

        /// <summary>
        /// One unit of work for ExecuteQueryUsingThread: the SQL text and the table name it is
        /// paired with.
        /// </summary>
        private struct lcQueryList
        {
            public string lcQuery;
            public string lcTableName;
        }
    }
}
