/*
 * Builds Oracle SQL text for cheque-book stock and POA cheque-issue reports, runs it through
 * ExecuteDataTable and returns the rows as a DataTable. Each method concatenates literals, dates
 * formatted as dd/MM/yyyy to match the 'dd/mm/yyyy' masks of to_date, and the firm number into one
 * statement. Most figures are computed in the database by package functions rather than in C#. All
 * three methods share one error contract: lcErrorMessage is set to "OK" just before execution. On
 * any exception it is overwritten with "Error : " plus the stack trace, with the query added when
 * lbReturnError is true, and the exception is then rethrown.
 */
namespace TelraVio
{
    using System;
    using Ionic.Zip;
    using System.Data;
    using System.Globalization;
    using System.Net.Http;

    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns stock movement rows per slips-per-book size by stacking five SELECTs with UNION
        /// ALL, each tagged by nflag 0 to 4. The first is an opening row computed as of the from
        /// date, and the second holds inward rows in the period. The last three are client, branch
        /// and POA issue rows for dates or books not already covered by an inward row. Every amount
        /// column comes from fn_rptchqinwardslipbal with a different last argument: 11 to 15 for
        /// the opening row, 2 to 6 for period rows. The final ORDER BY lets callers read opening
        /// figures before period rows.
        /// </summary>
        public DataTable GetRptLotWiseInventMaintainData(long vFirmnumber, DateTime vFromDate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcSqlStatement = string.Empty;
            DataTable dtblMaintainData = null;
            try
            {
                dtblMaintainData = new DataTable();
                // Previous Balance
                lcSqlStatement = string.Format("select distinct to_date('{0}', 'dd/mm/yyyy') as dinwarddate," +
                             "TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK as nslipbook, ", vFromDate.ToString("dd/MM/yyyy"));
                // Every function call in the opening row depends only on firm, slip size and the
                // from date, so all groups with the same slip size produce identical column
                // values.
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,'{1}',11) AS nTOTINWARD, ", vFirmnumber, vFromDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,'{1}',12)  AS nTOTOUTWARD, ", vFirmnumber, vFromDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,'{1}',13)  as nTOTOUTWARDbranch, ", vFirmnumber, vFromDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,'{1}', 14)  as nTOTOUTWARDPOA, ", vFirmnumber, vFromDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,'{1}', 15)  as nTOTDISTROY, ", vFirmnumber, vFromDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcSqlStatement += string.Format(" 0 as nflag  From TBLCDSLCHQBOOKINWARD ");
                lcSqlStatement += string.Format(" Where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                // Only inward records strictly before the from date feed the opening row; records
                // dated on the from date belong to the nflag 1 part instead.
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINWARD.dinwarddate < to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                // Grouping by inward date can give several groups per slip size, and DISTINCT then
                // merges them. Example: 50-slip inward rows on 01/03 and 05/03 with a from date of
                // 10/03 give two identical groups dated 10/03. The result is one output row.
                lcSqlStatement += string.Format(" group by TBLCDSLCHQBOOKINWARD.dinwarddate, TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK ");
                // UNION ALL matches columns by position, so every part must keep the same eight
                // columns in the same order: dinwarddate, nslipbook, the five amounts, then nflag.
                lcSqlStatement += string.Format(" Union All ");
                //Fetching Current Balance
                lcSqlStatement += string.Format(" select TBLCDSLCHQBOOKINWARD.dinwarddate as dinwarddate, ");
                lcSqlStatement += string.Format(" TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK as nslipbook, ");
                // Period rows pass each inward row's own date back as dd/mm/yyyy text, the same
                // string form the opening row passes for the from date.
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'), 2) AS nTOTINWARD, ", vFirmnumber);
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'), 3) AS nTOTOUTWARD, ", vFirmnumber);
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0}, TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'), 4) as nTOTOUTWARDbranch, ", vFirmnumber);
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0}, TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'), 5) as nTOTOUTWARDPOA, ", vFirmnumber);
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0}, TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK,to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'), 6) as nTOTDISTROY, ", vFirmnumber);
                lcSqlStatement += string.Format(" 1 as nflag ");
                lcSqlStatement += string.Format(" From TBLCDSLCHQBOOKINWARD ");
                lcSqlStatement += string.Format(" Where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                // Both bounds are inclusive. to_date without a time yields midnight, so a stored
                // value later than midnight on the to date falls outside the range.
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" group by TBLCDSLCHQBOOKINWARD.dinwarddate, TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK ");

                lcSqlStatement += string.Format(" Union All ");
                // Cheque Nearly Pay
                lcSqlStatement += string.Format(" select TBLCDSLCLIENTCHQ.dissuedon as dinwarddate,TBLCDSLCLIENTCHQ.NTOTALCHEQUES as nslipbook,0 AS nTOTINWARD, ");
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},TBLCDSLCLIENTCHQ.NTOTALCHEQUES,to_char(TBLCDSLCLIENTCHQ.dissuedon,'dd/mm/yyyy'), 3) AS nTOTOUTWARD, ", vFirmnumber);
                lcSqlStatement += string.Format(" 0 AS nTOTOUTWARDbranch, 0 AS nTOTOUTWARDPOA, 0 as nTOTDISTROY,  2 as nflag ");
                lcSqlStatement += string.Format(" From TBLCDSLCLIENTCHQ ");
                lcSqlStatement += string.Format(" Where TBLCDSLCLIENTCHQ.nfirmnumber = {0} ", vFirmnumber);
                lcSqlStatement += string.Format(" AND TBLCDSLCLIENTCHQ.dissuedon >= to_date('{0}', 'dd/mm/yyyy')  ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLCLIENTCHQ.dissuedon <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // Skips date and size pairs that already have an inward row in the period. The
                // nflag 1 row for the same date and size calls the function with identical
                // arguments, so a row here would repeat that figure.
                lcSqlStatement += string.Format(" and not exists ");
                lcSqlStatement += string.Format(" (select 'x'  From TBLCDSLCHQBOOKINWARD ");
                lcSqlStatement += string.Format(" Where TBLCDSLCHQBOOKINWARD.nfirmnumber =  {0} ", vFirmnumber);
                lcSqlStatement += string.Format(" and TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINWARD.dinwarddate <=  to_date('{0}', 'dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" and TBLCDSLCLIENTCHQ.dissuedon = TBLCDSLCHQBOOKINWARD.dinwarddate ");
                lcSqlStatement += string.Format(" and TBLCDSLCLIENTCHQ.NTOTALCHEQUES =  TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK) ");
                lcSqlStatement += string.Format(" group by TBLCDSLCLIENTCHQ.dissuedon, TBLCDSLCLIENTCHQ.NTOTALCHEQUES ");

                lcSqlStatement += string.Format(" Union All ");

                // Fetching Information of Branch
                lcSqlStatement += string.Format(" select TBLCDSLBRANCHCHQ.DISSUEDON as dinwarddate,tbltemp.nslipbook,0 AS nTOTINWARD,0 AS nTOTOUTWARD, ");
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},tbltemp.nslipbook, to_char(TBLCDSLBRANCHCHQ.DISSUEDON,'dd/mm/yyyy'),4) AS nTOTOUTWARDbranch,  ", vFirmnumber);
                lcSqlStatement += string.Format(" 0 AS nTOTOUTWARDPOA, 0 as nTOTDISTROY, 3 as nflag ");
                lcSqlStatement += string.Format(" From TBLCDSLBRANCHCHQ, ");
                // tbltemp gives the slips-per-book of every inward range containing a branch
                // issue's starting book number in the period. Example: a branch issue starting at
                // book 120 picks up an inward range of 100 to 150.
                lcSqlStatement += string.Format(" (select TBLCDSLCHQBOOKINWARD.nnoofslipsperbook as nslipbook,TBLCDSLCHQBOOKINWARD.nstartbookno, TBLCDSLCHQBOOKINWARD.nendbookno ");
                lcSqlStatement += string.Format(" From TBLCDSLCHQBOOKINWARD, TBLCDSLBRANCHCHQ ");
                lcSqlStatement += string.Format(@" where TBLCDSLBRANCHCHQ.nstartbookno between TBLCDSLCHQBOOKINWARD.nstartbookno    and TBLCDSLCHQBOOKINWARD.nendbookno ");
                lcSqlStatement += string.Format(" and TBLCDSLBRANCHCHQ.nfirmnumber = TBLCDSLCHQBOOKINWARD.nfirmnumber ");
                lcSqlStatement += string.Format(" AND TBLCDSLBRANCHCHQ.dissuedon >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLBRANCHCHQ.dissuedon <= to_date('{0}', 'dd/mm/yyyy')) tbltemp ", vTodate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" Where TBLCDSLBRANCHCHQ.nfirmnumber =  {0} ", vFirmnumber);
                lcSqlStatement += string.Format(" AND TBLCDSLBRANCHCHQ.dissuedon >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLBRANCHCHQ.dissuedon <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // The outer query repeats the period and range test, so each branch issue is
                // paired only with the sizes of inward ranges that contain its starting book.
                lcSqlStatement += string.Format(" and TBLCDSLBRANCHCHQ.nstartbookno between tbltemp.nstartbookno and  tbltemp.nendbookno ");
                // A branch issue is left out when an inward record in the period, dated the same
                // day, covers its starting book; the nflag 1 row for that date already carries a
                // code 4 figure.
                lcSqlStatement += string.Format(" and not exists ");
                lcSqlStatement += string.Format(" (select 'x'    From TBLCDSLCHQBOOKINWARD, TBLCDSLCHQBOOKINDET ");
                lcSqlStatement += string.Format(" Where TBLCDSLCHQBOOKINWARD.nfirmnumber =   {0} ", vFirmnumber);
                lcSqlStatement += string.Format(" and TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" and TBLCDSLBRANCHCHQ.dissuedon = TBLCDSLCHQBOOKINWARD.dinwarddate ");
                lcSqlStatement += string.Format(" and TBLCDSLBRANCHCHQ.nstartbookno between TBLCDSLCHQBOOKINWARD.nstartbookno and TBLCDSLCHQBOOKINWARD.nendbookno) ");
                lcSqlStatement += string.Format(" group by TBLCDSLBRANCHCHQ.dissuedon, tbltemp.nslipbook ");

                lcSqlStatement += string.Format(" Union All ");

                // Fetching Information of POA
                lcSqlStatement += string.Format(" select TBLCDSLCHQBOOKINDET.dpoaoutwarddate as dinwarddate, tbltemp.nslipbook, 0 AS nTOTINWARD, 0 AS nTOTOUTWARD, 0 as nTOTOUTWARDbranch, ");
                lcSqlStatement += string.Format(" dpcdsl.pk_reportquery.fn_rptchqinwardslipbal({0},tbltemp.nslipbook,to_char(TBLCDSLCHQBOOKINDET.dpoaoutwarddate,'dd/mm/yyyy'), 5) AS nTOTOUTWARDPOA,  ", vFirmnumber);
                lcSqlStatement += string.Format(" 0 as nTOTDISTROY,  4 as nflag ");
                lcSqlStatement += string.Format(" From TBLCDSLCHQBOOKINDET, ");
                lcSqlStatement += string.Format(" (select TBLCDSLCHQBOOKINWARD.nnoofslipsperbook as nslipbook, TBLCDSLCHQBOOKINWARD.nstartbookno,  TBLCDSLCHQBOOKINWARD.nendbookno ");
                lcSqlStatement += string.Format(" from TBLCDSLCHQBOOKINWARD, TBLCDSLCHQBOOKINDET ");
                lcSqlStatement += string.Format(" where TBLCDSLCHQBOOKINDET.nbooknumber between  TBLCDSLCHQBOOKINWARD.nstartbookno and    TBLCDSLCHQBOOKINWARD.nendbookno ");
                lcSqlStatement += string.Format(" and TBLCDSLCHQBOOKINDET.nfirmnumber =  TBLCDSLCHQBOOKINWARD.nfirmnumber) tbltemp ");
                lcSqlStatement += string.Format(" Where TBLCDSLCHQBOOKINDET.nfirmnumber =  {0} ", vFirmnumber);
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINDET.dpoaoutwarddate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINDET.dpoaoutwarddate <=  to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" and TBLCDSLCHQBOOKINDET.nbooknumber between tbltemp.nstartbookno and  tbltemp.nendbookno ");
                // Unlike the branch part, this exclusion does not compare dates: any book inside
                // an inward range dated within the period is dropped.
                lcSqlStatement += string.Format(" and not exists ");
                lcSqlStatement += string.Format(" (select 'x'  From TBLCDSLCHQBOOKINWARD ");
                lcSqlStatement += string.Format(" Where TBLCDSLCHQBOOKINWARD.nfirmnumber =  {0} ", vFirmnumber);
                lcSqlStatement += string.Format(" and TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" AND TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}', 'dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format(" and TBLCDSLCHQBOOKINDET.nbooknumber between  TBLCDSLCHQBOOKINWARD.nstartbookno and   TBLCDSLCHQBOOKINWARD.nendbookno) ");
                lcSqlStatement += string.Format(" group by TBLCDSLCHQBOOKINDET.dpoaoutwarddate, tbltemp.nslipbook ");

                // Within one slip size, rows run by date, and rows sharing a date run by flag. The
                // opening row, dated the from date with flag 0, therefore precedes any period row
                // on that same date.
                lcSqlStatement += string.Format(" order by nslipbook, dinwarddate, nflag ");

                // Set before execution so that a successful call reports OK; the catch block
                // overwrites it on failure.
                lcErrorMessage = "OK";
                dtblMaintainData = ExecuteDataTable(lcSqlStatement.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcSqlStatement.ToString();
                // A bare throw rethrows the same exception with its original stack trace, so after
                // a failure no table is returned to the caller.
                throw;
            }
            finally
            {
                lcSqlStatement = null;
            }
            return dtblMaintainData;
        }

        /// <summary>
        /// To Get Cheque issue to poa Main Report Data
        /// </summary>
        /// <param name="vNFIRMNUMBER">Firm Number</param>
        /// <param name="vDFROMDATE">From Date</param>
        /// <param name="vDTODATE">To Date</param>
        /// <param name="vCFROMCODE">From POA</param>
        /// <param name="vCTOCODE">To POA</param>
        /// <param name="vCODE">CODE</param>
        /// <param name="vCFROMDESC">From POA Name</param>
        /// <param name="vCTODESC">To POA Name</param>
        /// <param name="vALPHA">Name</param>
        /// <param name="lcErrorMessage">Message</param>
        /// <param name="lbReturnError">Boolean</param>
        /// <returns>DataTable</returns>
        public DataTable GetRptChqBookIssueToPoaData(long vNFIRMNUMBER, DateTime vDFROMDATE, DateTime vDTODATE, string vCFROMCODE, string vCTOCODE,
            bool vCODE, string vCFROMDESC, string vCTODESC, bool vALPHA, string vUDSOTHERS, bool vNONE, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcSqlStatement = string.Empty;
            string lcOptionalCond = string.Empty;
            DataTable dtbValue = null;
            try
            {
                dtbValue = new DataTable();

                // The code range applies only when both bounds are non-blank and vCODE is set; a
                // single blank bound switches the filter off rather than leaving one side open.
                // Single quotes are doubled so the values stay inside their string literals.
                if (!string.IsNullOrWhiteSpace(vCFROMCODE) && !string.IsNullOrWhiteSpace(vCTOCODE) && vCODE)
                {
                    lcOptionalCond += string.Format(" and TBLCDSLPOACHQ.CMASTERPOAID>='{0}' and TBLCDSLPOACHQ.CMASTERPOAID<='{1}' ", vCFROMCODE.Replace("'", "''"), vCTOCODE.Replace("'", "''"));
                }
                // The name range works the same way, gated by vALPHA. It compares strings, so with
                // bounds 'A' and 'M' a name 'MA' falls outside, because 'MA' sorts after 'M'.
                if (!string.IsNullOrWhiteSpace(vCFROMDESC) && !string.IsNullOrWhiteSpace(vCTODESC) && vALPHA)
                {
                    lcOptionalCond += string.Format(" and TBLCDSLPOAASSIGNMENT.CACCOUNTNAME>='{0}' and TBLCDSLPOAASSIGNMENT.CACCOUNTNAME<='{1}' ", vCFROMDESC.Replace("'", "''"), vCTODESC.Replace("'", "''"));
                }
                // The list filter is gated by vNONE. The text from ToSqlStringList is placed
                // directly after IN, so it must supply its own parentheses. All three conditions
                // can apply together and are combined with AND.
                if (!string.IsNullOrWhiteSpace(vUDSOTHERS) && vNONE)
                {
                    lcOptionalCond += string.Format(" and TBLCDSLPOACHQ.CMASTERPOAID in {0}   ", ToSqlStringList(vUDSOTHERS));
                }

                lcSqlStatement = string.Format("Select TBLCDSLPOACHQ.nBooknumber,TBLCDSLPOACHQ.dIssuedon  as dIssuedon,TBLCDSLPOACHQ.CMASTERPOAID,TBLCDSLPOAASSIGNMENT.CACCOUNTNAME, ");
                // The end cheque number is the start plus the count minus one: a start of 1001
                // with 25 cheques gives 1025.
                lcSqlStatement += string.Format("TBLCDSLPOACHQ.cslipno,TBLCDSLPOACHQ.nStartChequeno,TBLCDSLPOACHQ.nStartChequeno + (TBLCDSLPOACHQ.nTotalcheques - 1) as nEndchequeno,TBLCDSLPOACHQ.nTotalcheques, ");
                // To Get Issued Cheques in Dump
                lcSqlStatement += string.Format("dpcdsl.pk_reportquery.fn_instructionpoa({0},TBLCDSLPOACHQ.CMASTERPOAID,TBLCDSLPOACHQ.cslipno,TBLCDSLPOACHQ.nstartchequeno,TBLCDSLPOACHQ.nstartchequeno +  TBLCDSLPOACHQ.ntotalcheques - 1,3) as nonmrk, ", vNFIRMNUMBER);
                // To Get Cheque Printed in POA Dump
                lcSqlStatement += string.Format("dpcdsl.pk_reportquery.fn_instructionpoa({0},TBLCDSLPOACHQ.CMASTERPOAID,TBLCDSLPOACHQ.cslipno,TBLCDSLPOACHQ.nstartchequeno,TBLCDSLPOACHQ.nstartchequeno +  TBLCDSLPOACHQ.ntotalcheques - 1,5) as noffmrk,  ", vNFIRMNUMBER);
                // To Get Interdepository Cheques Printed in POA Dump
                lcSqlStatement += string.Format("dpcdsl.pk_reportquery.fn_instructionpoa({0},TBLCDSLPOACHQ.CMASTERPOAID, TBLCDSLPOACHQ.cslipno,TBLCDSLPOACHQ.nstartchequeno,TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1, 4) as ninterdepository, ", vNFIRMNUMBER);
                // Nearly Pay Address Verification
                lcSqlStatement += string.Format("dpcdsl.pk_reportquery.fn_instructionpoa({0},TBLCDSLPOACHQ.CMASTERPOAID,TBLCDSLPOACHQ.cslipno,TBLCDSLPOACHQ.nstartchequeno,TBLCDSLPOACHQ.nstartchequeno +  TBLCDSLPOACHQ.ntotalcheques - 1, 10) as nearlypay, ", vNFIRMNUMBER);
                lcSqlStatement += string.Format("TBLCDSLPOACHQ.Coperator,TBLCDSLPOACHQ.CCHECKER,TBLCDSLPOACHQ.NTRANSACTIONID ");
                lcSqlStatement += string.Format(" From TBLCDSLPOAASSIGNMENT, TBLCDSLPOACHQ ");
                // This is an inner join on both POA id and firm, so POA cheque rows without a
                // matching assignment for the same firm are left out.
                lcSqlStatement += string.Format("Where TBLCDSLPOACHQ.CMASTERPOAID = TBLCDSLPOAASSIGNMENT.CMASTERPOAID ");
                lcSqlStatement += string.Format("And TBLCDSLPOACHQ.nFirmnumber = TBLCDSLPOAASSIGNMENT.nFirmnumber ");

                lcSqlStatement += string.Format("And TBLCDSLPOACHQ.nFirmnumber = {0} ", vNFIRMNUMBER);
                // The issue-date bounds are inclusive and compared against midnight of each day,
                // as in the stock report above.
                lcSqlStatement += string.Format("and TBLCDSLPOACHQ.dIssuedon >= to_date('{0}', 'dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format("And TBLCDSLPOACHQ.dIssuedon <=  to_date('{0}', 'dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));

                // The optional conditions are appended after the fixed WHERE terms and before
                // ORDER BY. Each one starts with "and", so it chains onto the existing conditions.
                if (!string.IsNullOrWhiteSpace(lcOptionalCond))
                {
                    lcSqlStatement += string.Format("{0}", lcOptionalCond);
                }
                // Rows are sorted by account name only, so rows for the same account come back in
                // no guaranteed order.
                lcSqlStatement += string.Format("order by TBLCDSLPOAASSIGNMENT.CACCOUNTNAME ");

                lcErrorMessage = "OK";
                dtbValue = ExecuteDataTable(lcSqlStatement.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcSqlStatement.ToString();
                throw;
            }
            finally
            {
                lcSqlStatement = null;
                lcOptionalCond = null;
            }
            return dtbValue;
        }

        /// <summary>
        /// Lists each POA assignment (firm, name as cpoaname, id) that has at least one POA cheque
        /// issued in the date range. DISTINCT removes the repeats the join produces, one per cheque
        /// record. A non-blank vMasterPOAID narrows the list to that one id. There is no ORDER BY,
        /// so row order is whatever the database returns.
        /// </summary>
        public DataTable GetPOAListData(long vNFirmnumber, DateTime vFromDate, DateTime vToDate, string vMasterPOAID, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcSqlStatement = string.Empty;
            DataTable dtbValue = null;
            try
            {
                dtbValue = new DataTable();
                lcSqlStatement = string.Format(" select distinct TBLCDSLPOAASSIGNMENT.nfirmnumber,TBLCDSLPOAASSIGNMENT.caccountname as cpoaname, TBLCDSLPOAASSIGNMENT.cmasterpoaid as cmasterpoaid  ");
                lcSqlStatement += string.Format("  from TBLCDSLPOAASSIGNMENT, TBLCDSLPOACHQ ");
                lcSqlStatement += string.Format("  where TBLCDSLPOACHQ.cmasterpoaid = TBLCDSLPOAASSIGNMENT.cmasterpoaid ");
                lcSqlStatement += string.Format("  and TBLCDSLPOACHQ.nfirmnumber = TBLCDSLPOAASSIGNMENT.nfirmnumber ");
                lcSqlStatement += string.Format("  and TBLCDSLPOACHQ.nfirmnumber = {0} ", vNFirmnumber);
                lcSqlStatement += string.Format("  and TBLCDSLPOACHQ.dissuedon >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                lcSqlStatement += string.Format("  and TBLCDSLPOACHQ.dissuedon <= to_date('{0}', 'dd/mm/yyyy') ", vToDate.ToString("dd/MM/yyyy"));
                if (!string.IsNullOrWhiteSpace(vMasterPOAID))
                {
                    // Exact match on the POA id, with single quotes doubled.
                    lcSqlStatement += string.Format("  and TBLCDSLPOAASSIGNMENT.cmasterpoaid = '{0}' ", vMasterPOAID.Replace("'", "''"));
                }
                lcErrorMessage = "OK";
                dtbValue = ExecuteDataTable(lcSqlStatement.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcSqlStatement.ToString();
                throw;
            }
            finally
            {
                lcSqlStatement = null;
            }
            return dtbValue;
        }
    }
}
