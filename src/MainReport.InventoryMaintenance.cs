/*
 * Builds Oracle SQL text for three report reads and returns each result as a DataTable from
 * ExecuteDataTable. The three reads are a filtered, sorted fee list; a per-date summary of
 * cheque-book movements for a firm and date range; and a detail drill-down for one movement type
 * and date. Every filter value is written straight into the SQL string, and dates are rendered as
 * two-digit day, two-digit month and four-digit year text that to_date reads back with the
 * matching mask. Each method reports through the ref lcErrorMessage: "OK" on success, optionally
 * followed by the SQL, and a stack trace on failure. The first two methods return null on failure,
 * while the drill-down rethrows.
 */
using System;
using System.Data;
using System.Globalization;
using Oracle.ManagedDataAccess.Client;
namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region GetData

        /// <summary>
        /// Builds the fee list query for one firm. Each optional filter is added only when its
        /// switch is true and its values are non-blank, so a name range, a code range and an
        /// explicit code list can be combined. A filter whose switch is off does not narrow the
        /// result. On success this returns the table and sets lcErrorMessage to "OK"; on any
        /// exception it returns null with the stack trace and query text in lcErrorMessage.
        /// </summary>
        public System.Data.DataTable GetData(long vFirmnumber, string vCFROMCHARGECODE, string vCTOCHARGECODE, string vCFROMCHARGENAME, string vCTOCHARGENAME, bool vBCODE, bool vBALPHA, string vCUDSCHARGE, bool vBNONE, string vCSORT, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Data.DataTable dataTable = null;

            string lcQry = string.Empty;
            // Collects the optional filter clauses. Each clause starts with "and" so it can follow
            // the fixed where clause directly.
            string lcConditionStr = string.Empty;

            try
            {

                // Both name bounds must be non-blank; a single bound is ignored rather than used
                // as an open-ended range.
                if (!string.IsNullOrWhiteSpace(vCFROMCHARGENAME) &
                    !string.IsNullOrWhiteSpace(vCTOCHARGENAME) &
                    vBALPHA)
                {

                    // Single quotes are doubled, so a value such as Kid's Fee becomes Kid''s Fee
                    // inside the SQL literal. The range is inclusive and compares whole strings:
                    // with bounds A and M, a description M matches but Mango does not, because it
                    // sorts after M.
                    lcConditionStr += string.Format(" and (TBLCDSLCLFEES.cFeesDescription >= '{0}' ", vCFROMCHARGENAME.Replace("'", "''"));
                    lcConditionStr += string.Format(" And TBLCDSLCLFEES.cFeesDescription <= '{0}' )", vCTOCHARGENAME.Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(vCFROMCHARGECODE) &
                    !string.IsNullOrWhiteSpace(vCTOCHARGECODE) &
                    vBCODE)
                {

                    // Same inclusive range rule, applied to the main code. It is joined to the
                    // name range by "and", so a row must satisfy both ranges when both switches
                    // are on.
                    lcConditionStr += string.Format(" and (TBLCDSLCLFEES.cFeesmaincode >= '{0}' ", vCFROMCHARGECODE.Replace("'", "''"));
                    lcConditionStr += string.Format(" And TBLCDSLCLFEES.cFeesmaincode <= '{0}' )", vCTOCHARGECODE.Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(vCUDSCHARGE) &
                    vBNONE)
                {
                    // The text from BuildSqlTextList is placed directly after "in", so it must
                    // yield a complete parenthesised SQL list for the query to parse.
                    lcConditionStr += string.Format(" and TBLCDSLCLFEES.cFeesmaincode  in {0} ", BuildSqlTextList(vCUDSCHARGE));
                }

                // The fee table is joined to TBLCDSLDPCLFEES on nFeesCode as an inner join, so
                // fees with no matching row there are left out. The second table's description
                // comes back as cDpFees to keep it apart from cFeesDescription.
                lcQry = "select TBLCDSLCLFEES.cFeesmaincode,TBLCDSLCLFEES.cFeesDescription,TBLCDSLCLFEES.nFixedamount , ";
                lcQry += "TBLCDSLCLFEES.nMinimum,TBLCDSLCLFEES.nMaximum ,TBLCDSLCLFEES.nPercentage ,TBLCDSLCLFEES.nPercertificate ,TBLCDSLCLFEES.cOperator , ";
                lcQry += "TBLCDSLCLFEES.dLastmodifieddate,TBLCDSLCLFEES.dfromdate,TBLCDSLCLFEES.dtodate ,TBLCDSLDPCLFEES.cFeesDescription as cDpFees , ";
                lcQry += "TBLCDSLCLFEES.nFeescode,TBLCDSLCLFEES.nFirmnumber,TBLCDSLDPCLFEES.nadditionalcharges,TBLCDSLCLFEES.csetasdefault,TBLCDSLCLFEES.namccode , ";
                lcQry += "TBLCDSLCLFEES.NFREEINSTRuCTIONS,TBLCDSLCLFEES.choldingcheck,TBLCDSLCLFEES.cincludecdslchgsinrate from   TBLCDSLCLFEES,TBLCDSLDPCLFEES ";
                // vFirmnumber is a long, so it is written unquoted. Rows whose nfeescode is 0 are
                // always excluded.
                lcQry += $"Where  TBLCDSLCLFEES.nFeesCode=TBLCDSLDPCLFEES.nFeesCode and   TBLCDSLCLFEES.nfeescode!=0 and TBLCDSLCLFEES.nfirmnumber = {vFirmnumber} ";


                if (!string.IsNullOrWhiteSpace(lcConditionStr))
                {
                    lcQry += $"{lcConditionStr}";
                }

                // The comparison is exact and case-sensitive: only "CODE" sorts by code, while any
                // other value, including null or "code", sorts by description.
                if (vCSORT == "CODE")
                {
                    lcQry += " Order by TBLCDSLCLFEES.cFeesmaincode ";
                }
                else
                {
                    lcQry += " Order by TBLCDSLCLFEES.cFeesDescription ";
                }

                lcErrorMessage = "OK";
                // With lbReturnError set, the message becomes "OK" immediately followed by the
                // SQL, so success must be tested by the "OK" prefix rather than by equality.
                if (lbReturnError == true)
                {
                    lcErrorMessage = "OK" + lcQry.ToString();
                }
                dataTable = ExecuteDataTable(lcQry.ToString());
            }

            catch (Exception ex)
            {
                // Callers get null rather than an exception, and the message holds the stack trace
                // and the query text built so far.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lcQry.ToString();
                return null;
            }
            finally
            {
                lcQry = string.Empty;
                lcConditionStr = string.Empty;
            }
            return dataTable;

        }

        #endregion

        #region GetAllInventMaintain Report DATA

        /// <summary>
        /// Returns one row per date and flag, summarising cheque-book movements for a firm between
        /// vFromDate and vTodate inclusive. The inner union produces five kinds of rows, and each
        /// fills one or more of the five total columns through
        /// dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl with a numeric selector. The outer query
        /// then sums those rows by date and flag.
        /// </summary>
        public System.Data.DataTable GetRptAllInventMaintainData(long vFirmnumber, DateTime vFromDate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQry = string.Empty;
            System.Data.DataTable dataTable = null;

            try
            {
                dataTable = new System.Data.DataTable();
                // The outer select sums each column over all inner rows that share a date and
                // flag. For example, a client-cheque row and a branch-cheque row that fall on the
                // same day are merged into one line.
                lcQry = string.Format(" select a.dinwarddate,sum(a.TOTINWARD) as nTOTINWARD,sum(a.TOTOUTWARD) as nTOTOUTWARD,sum(a.TOTOUTWARDbranch) as nTOTOUTWARDbranch ," +
                                      "sum(a.TOTPOA) as nTOTOUTWARDPOA,sum(a.TOTDISTROY) as nTOTDISTROY,a.flag as nflag ");
                lcQry += string.Format(" from ( ");
                // First branch: a single row from dual, dated vFromDate with flag 0, whose five
                // totals come from selectors 11 to 15 for that date. Because this row is always
                // produced, the result has at least one row even when no movements exist in the
                // range.
                lcQry += string.Format("select to_date('{0}','dd/mm/yyyy') as dinwarddate, ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},'{1}',11) AS TOTINWARD, ", vFirmnumber, vFromDate.ToString(@"dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},'{1}',12) AS TOTOUTWARD, ", vFirmnumber, vFromDate.ToString(@"dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},'{1}',13) as TOTOUTWARDbranch, ", vFirmnumber, vFromDate.ToString(@"dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},'{1}',14) as TOTPOA, ", vFirmnumber, vFromDate.ToString(@"dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},'{1}',15) as TOTDISTROY,0 as flag ", vFirmnumber, vFromDate.ToString(@"dd/MM/yyyy", CultureInfo.InvariantCulture));
                lcQry += string.Format("  From dual ");

                lcQry += string.Format(" union all ");
                // Chq Maintain Table
                lcQry += string.Format(" select TBLCDSLCHQBOOKINWARD.dinwarddate as dinwarddate, ");
                // Second branch: one row per distinct inward date in the range, with flag 1,
                // filling all five totals from selectors 2 to 6 for that date. The totals depend
                // only on the date, so grouping by dinwarddate yields each date once.
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'),2) AS TOTINWARD, ", vFirmnumber);
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'),3) AS TOTOUTWARD,  ", vFirmnumber);
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'),4) as TOTOUTWARDbranch,  ", vFirmnumber);
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'),5) as TOTPOA,  ", vFirmnumber);
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLCHQBOOKINWARD.dinwarddate,'dd/mm/yyyy'),6) as TOTDISTROY,1 as flag  ", vFirmnumber);
                lcQry += string.Format("  From TBLCDSLCHQBOOKINWARD ");

                lcQry += string.Format(" WHERE TBLCDSLCHQBOOKINWARD.NFIRMNUMBER = {0}  ", vFirmnumber);
                lcQry += string.Format("   AND TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("   AND TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format(" group by TBLCDSLCHQBOOKINWARD.dinwarddate ");

                lcQry += string.Format("Union All ");
                // Client Cheque Table
                lcQry += string.Format("select TBLCDSLCLIENTCHQ.dissuedon as dinwarddate, 0 AS TOTINWARD, ");
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLCLIENTCHQ.dissuedon,'dd/mm/yyyy'), 3) AS TOTOUTWARD, ", vFirmnumber);
                lcQry += string.Format("       0 AS TOTOUTWARDbranch, 0 as TOTPOA,0 as TOTDISTROY ,1 as flag ");
                lcQry += string.Format("  From TBLCDSLCLIENTCHQ ");

                lcQry += string.Format(" WHERE TBLCDSLCLIENTCHQ.NFIRMNUMBER = {0} ", vFirmnumber);
                lcQry += string.Format("   AND TBLCDSLCLIENTCHQ.dissuedon >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("   AND TBLCDSLCLIENTCHQ.dissuedon <= to_date('{0}', 'dd/mm/yyyy')  ", vTodate.ToString(@"dd/MM/yyyy"));

                // Dates that already have an inward row are skipped here, since the inward branch
                // already supplies selector 3 for them. For example, if a day has both an inward
                // entry and client cheques, only the inward row carries its outward total, so the
                // sum is not doubled.
                lcQry += string.Format("  and TBLCDSLCLIENTCHQ.dissuedon not in ");
                lcQry += string.Format(" (select distinct dinwarddate  from TBLCDSLCHQBOOKINWARD ");
                lcQry += string.Format(" where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                lcQry += string.Format(" and TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}', 'dd/mm/yyyy') ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format(" AND TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}', 'dd/mm/yyyy')) ", vTodate.ToString(@"dd/MM/yyyy"));

                lcQry += string.Format(" group by TBLCDSLCLIENTCHQ.dissuedon ");

                lcQry += string.Format("Union All ");
                // Branch Cheque Table  
                lcQry += string.Format("select TBLCDSLBRANCHCHQ.DISSUEDON as dinwarddate, ");
                lcQry += string.Format("       0 AS TOTINWARD,   0 AS TOTOUTWARD, ");
                // Branch cheque rows fill only TOTOUTWARDbranch, using selector 4 as the inward
                // branch does for that column. They skip dates covered by the inward branch for
                // the same reason.
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLBRANCHCHQ.DISSUEDON,'dd/mm/yyyy'),4) AS TOTOUTWARDbranch, ", vFirmnumber);
                lcQry += string.Format("       0 as TOTPOA, ");
                lcQry += string.Format("       0 as TOTDISTROY,1 as flag ");
                lcQry += string.Format("  From TBLCDSLBRANCHCHQ ");

                lcQry += string.Format(" Where TBLCDSLBRANCHCHQ.nfirmnumber =  {0} ", vFirmnumber);
                lcQry += string.Format("   AND TBLCDSLBRANCHCHQ.dissuedon >= to_date('{0}', 'dd/mm/yyyy')  ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("   AND TBLCDSLBRANCHCHQ.dissuedon <= to_date('{0}', 'dd/mm/yyyy')   ", vTodate.ToString(@"dd/MM/yyyy"));

                lcQry += string.Format(" and TBLCDSLBRANCHCHQ.dissuedon not in ");
                lcQry += string.Format(" (select distinct dinwarddate   From TBLCDSLCHQBOOKINWARD ");
                lcQry += string.Format(" Where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                lcQry += string.Format("           and TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("           AND TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}', 'dd/mm/yyyy'))   ", vTodate.ToString(@"dd/MM/yyyy"));

                lcQry += string.Format(" group by TBLCDSLBRANCHCHQ.dissuedon ");

                lcQry += string.Format("Union All ");

                // client poa outward table
                lcQry += string.Format("select TBLCDSLCHQBOOKINDET.dpoaoutwarddate as dinwarddate, ");
                lcQry += string.Format("       0 AS TOTINWARD, 0 AS TOTOUTWARD, 0 AS TOTOUTWARDbranch, ");
                // POA rows are dated by dpoaoutwarddate and fill only TOTPOA with selector 5.
                // TOTDISTROY is filled only by the first two branches.
                lcQry += string.Format("       dpcdsl.pk_reportquery.fn_rptchqinwardbalforsl({0},to_char(TBLCDSLCHQBOOKINDET.dpoaoutwarddate,'dd/mm/yyyy'),5) AS TOTPOA, ", vFirmnumber);
                lcQry += string.Format("       0 as TOTDISTROY,1 as flag ");
                lcQry += string.Format("  From TBLCDSLCHQBOOKINDET ");

                lcQry += string.Format("  Where TBLCDSLCHQBOOKINDET.nfirmnumber = {0} ", vFirmnumber);
                lcQry += string.Format("  AND TBLCDSLCHQBOOKINDET.dpoaoutwarddate >=  to_date('{0}', 'dd/mm/yyyy')  ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("  AND TBLCDSLCHQBOOKINDET.dpoaoutwarddate <= to_date('{0}', 'dd/mm/yyyy')   ", vTodate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("   and TBLCDSLCHQBOOKINDET.dpoaoutwarddate not in ");
                lcQry += string.Format("  (select distinct dinwarddate   From TBLCDSLCHQBOOKINWARD ");
                lcQry += string.Format("   Where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                lcQry += string.Format("      and TBLCDSLCHQBOOKINWARD.dinwarddate >=  to_date('{0}', 'dd/mm/yyyy')  ", vFromDate.ToString(@"dd/MM/yyyy"));
                lcQry += string.Format("      AND TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}', 'dd/mm/yyyy') )   ", vTodate.ToString(@"dd/MM/yyyy"));

                // Closes the inner union as the derived table "a", which the outer select groups.
                lcQry += string.Format(" group by TBLCDSLCHQBOOKINDET.dpoaoutwarddate ) a ");

                lcQry += string.Format(" group by dinwarddate,flag ");
                // Sorting by flag first puts the single vFromDate row ahead of the per-date rows,
                // even when a flag 1 row has the same date.
                lcQry += string.Format("  order by flag,dinwarddate ");

                lcErrorMessage = "OK";
                // Same "OK" prefix rule as in GetData.
                if (lbReturnError == true)
                {
                    lcErrorMessage = "OK" + lcQry.ToString();
                }
                dataTable = ExecuteDataTable(lcQry.ToString());
            }

            catch (Exception ex)
            {
                // Returns null instead of throwing, with the stack trace and query text in the
                // message.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lcQry.ToString();
                return null;
            }
            finally
            {
                lcQry = null;
            }

            return dataTable;
        }

        #endregion

        #region     Get Report Zoom Data

        /// <summary>
        /// Returns the detail rows behind one summary figure. vInvFlag picks the source: 1 cheque
        /// book details, 2 client cheques, 3 branch cheques, 4 POA outward, 5 destroy. vFlag 0
        /// selects records strictly before vDate, and any other value selects records on vDate
        /// exactly, matching the 0 and 1 values of nflag in the summary. A positive vSlipLot adds a
        /// per-book slip count filter, while zero or a negative value adds none.
        /// </summary>
        public System.Data.DataTable GetRptAllInventMaintainDataZoom(long vFirmnumber, int vInvFlag, DateTime vDate, int vFlag, long vSlipLot, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQry = string.Empty;
            System.Data.DataTable dataTable = null;

            try
            {
                dataTable = new System.Data.DataTable();

                //-- Cheque Book 

                if (vInvFlag == 1)
                {
                    // nslip counts slips inclusively: start 101 and end 125 give 125 − 101 + 1 =
                    // 25.
                    lcQry = string.Format(" Select TBLCDSLCHQBOOKINDET.NBOOKNUMBER,TBLCDSLCHQBOOKINDET.CSLIPNO,TBLCDSLCHQBOOKINDET.NSTARTSLIPNO, TBLCDSLCHQBOOKINDET.NENDSLIPNO, ");
                    lcQry += string.Format("(TBLCDSLCHQBOOKINDET.NENDSLIPNO - TBLCDSLCHQBOOKINDET.NSTARTSLIPNO + 1) as nslip, TBLCDSLCHQBOOKINDET.CALLOTED ");
                    lcQry += string.Format("From TBLCDSLCHQBOOKINDET, TBLCDSLCHQBOOKINWARD ");

                    lcQry += string.Format("Where TBLCDSLCHQBOOKINDET.nFirmnumber = {0} ", vFirmnumber);
                    // A detail book belongs to an inward entry when its book number lies within
                    // that entry's start and end book numbers, inclusive. Inward entries with
                    // cdisbooktype 'L' are left out.
                    lcQry += string.Format("  And (TBLCDSLCHQBOOKINDET.NBOOKNUMBER between TBLCDSLCHQBOOKINWARD.NSTARTBOOKNO and   TBLCDSLCHQBOOKINWARD.NENDBOOKNO) ");
                    lcQry += string.Format("  and TBLCDSLCHQBOOKINDET.nfirmnumber = TBLCDSLCHQBOOKINWARD.nfirmnumber and  TBLCDSLCHQBOOKINWARD.cdisbooktype<>'L' ");
                    // Cheque Book
                    if (vFlag == 0)
                    {
                        // vFlag 0 takes inward dates strictly before vDate, so vDate itself is
                        // excluded; any other vFlag takes only vDate.
                        lcQry += string.Format("  and TBLCDSLCHQBOOKINWARD.DINWARDDATE < to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    else
                    {
                        lcQry += string.Format("  and TBLCDSLCHQBOOKINWARD.DINWARDDATE = to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }

                    if (vSlipLot > 0)
                    {
                        // In this branch the lot size is matched against each book's computed slip
                        // count rather than a stored column.
                        lcQry += string.Format("  and (TBLCDSLCHQBOOKINDET.NENDSLIPNO-TBLCDSLCHQBOOKINDET.NSTARTSLIPNO+1) ={0} ", vSlipLot);
                    }
                }

                // Client Cheque 
                if (vInvFlag == 2)
                {
                    // DPCDSL.FN_GETNAME is called for each row with the firm, the client id and
                    // 'Client' to supply Clientname.
                    lcQry = string.Format(" Select TBLCDSLCLIENTCHQ.cClientboid,DPCDSL.FN_GETNAME({0}, TBLCDSLCLIENTCHQ.cClientboid, 'Client') as Clientname, ", vFirmnumber);
                    // The end cheque number is derived from the start and the count: start 5001
                    // with 10 cheques gives 5001 + 10 − 1 = 5010.
                    lcQry += string.Format(" TBLCDSLCLIENTCHQ.nBooknumber,TBLCDSLCLIENTCHQ.CSLIPNO,TBLCDSLCLIENTCHQ.nStartChequeno,TBLCDSLCLIENTCHQ.nStartChequeno + TBLCDSLCLIENTCHQ.nTotalCheques - 1 as nEndCheqno, ");
                    lcQry += string.Format(" TBLCDSLCLIENTCHQ.nTotalCheques  From TBLCDSLCLIENTCHQ TBLCDSLCLIENTCHQ ");

                    lcQry += string.Format(" Where TBLCDSLCLIENTCHQ.nFirmnumber = {0} ", vFirmnumber);
                    if (vFlag == 0)
                    {
                        lcQry += string.Format(" And TBLCDSLCLIENTCHQ.dIssuedon < to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    else
                    {
                        lcQry += string.Format(" And TBLCDSLCLIENTCHQ.dIssuedon = to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }

                    lcQry += string.Format(" and TBLCDSLCLIENTCHQ.cdisbooktype<>'L' ");
                    // Books that appear in TBLCDSLBRANCHCHQDET for the same firm are excluded from
                    // the client list.
                    lcQry += string.Format(" and not exists ");
                    lcQry += string.Format("(select 'X' from TBLCDSLBRANCHCHQDET ");
                    lcQry += string.Format(" where TBLCDSLBRANCHCHQDET.nfirmnumber = {0} ", vFirmnumber);
                    lcQry += string.Format("          and TBLCDSLBRANCHCHQDET.nbooknumber = TBLCDSLCLIENTCHQ.nbooknumber) ");
                    if (vSlipLot > 0)
                    {
                        // This condition follows the closing parenthesis of the subquery, so it
                        // filters the client rows themselves by matching NTOTALCHEQUES exactly.
                        lcQry += string.Format("  and TBLCDSLCLIENTCHQ.NTOTALCHEQUES ={0} ", vSlipLot);
                    }
                }

                // Branch Cheque 
                if (vInvFlag == 3)
                {
                    // CSLIPNO is returned as a single space. The start and end book numbers are
                    // returned under the cheque-number aliases, with the count computed as end −
                    // start + 1.
                    lcQry = string.Format(" Select TBLCDSLBRANCHCHQ.CBRANCHCODE,TBLCDSLBRMAST.cbranchname as Clientname, ' ' as CSLIPNO," +
                                             " TBLCDSLBRANCHCHQ.NSTARTBOOKNO as nStartChequeno,TBLCDSLBRANCHCHQ.NENDBOOKNO as nEndCheqno, " +
                                             " (TBLCDSLBRANCHCHQ.NENDBOOKNO-TBLCDSLBRANCHCHQ.NSTARTBOOKNO+1) as nTotalCheques ");
                    lcQry += string.Format(" From TBLCDSLBRANCHCHQ TBLCDSLBRANCHCHQ,TBLCDSLBRMAST,TBLCDSLCHQBOOKINWARD ");

                    // The (+) marks are Oracle outer joins, so a branch issue with no
                    // TBLCDSLBRMAST row still appears, with a null Clientname.
                    lcQry += string.Format(" Where TBLCDSLBRANCHCHQ.nFirmnumber = {0} and TBLCDSLBRANCHCHQ.cbranchcode=TBLCDSLBRMAST.cbranchcode(+) ", vFirmnumber);
                    lcQry += string.Format(" and TBLCDSLBRANCHCHQ.nfirmnumber=TBLCDSLBRMAST.nfirmnumber(+) ");
                    if (vFlag == 0)
                    {
                        lcQry += string.Format(" And TBLCDSLBRANCHCHQ.dIssuedon<to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    else
                    {
                        lcQry += string.Format(" And TBLCDSLBRANCHCHQ.dIssuedon=to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    // Only the issue's starting book is matched to an inward range. That inward
                    // row supplies NNOOFSLIPSPERBOOK for the lot filter below.
                    lcQry += string.Format(" and TBLCDSLBRANCHCHQ.NSTARTBOOKNO between TBLCDSLCHQBOOKINWARD.NSTARTBOOKNO and TBLCDSLCHQBOOKINWARD.NENDBOOKNO  ");
                    lcQry += string.Format(" and TBLCDSLBRANCHCHQ.nfirmnumber = TBLCDSLCHQBOOKINWARD.nfirmnumber ");

                    if (vSlipLot > 0)
                    {
                        lcQry += string.Format(" and TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK ={0} ", vSlipLot);
                    }
                }

                // Poa Outward
                if (vInvFlag == 4)
                {
                    lcQry = string.Format("    Select NBOOKNUMBER as nBooknumber,TBLCDSLCHQBOOKINDET.CSLIPNO,TBLCDSLCHQBOOKINDET.NSTARTSLIPNO as nStartChequeno,TBLCDSLCHQBOOKINDET.NENDSLIPNO as nEndCheqno, " +
                                                        "(TBLCDSLCHQBOOKINDET.NENDSLIPNO-TBLCDSLCHQBOOKINDET.NSTARTSLIPNO+1) nTotalCheques ");
                    lcQry += string.Format("from TBLCDSLCHQBOOKINWARD,TBLCDSLCHQBOOKINDET ");

                    lcQry += string.Format("where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                    lcQry += string.Format("and TBLCDSLCHQBOOKINWARD.nfirmnumber=TBLCDSLCHQBOOKINDET.nfirmnumber ");
                    lcQry += string.Format(" and TBLCDSLCHQBOOKINDET.nbooknumber between TBLCDSLCHQBOOKINWARD.nstartbookno and TBLCDSLCHQBOOKINWARD.nendbookno ");

                    if (vFlag == 0)
                    {
                        lcQry += string.Format(" and TBLCDSLCHQBOOKINDET.dpoaoutwarddate < to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    else
                    {
                        lcQry += string.Format(" and TBLCDSLCHQBOOKINDET.dpoaoutwarddate = to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    // Only details with calloted 'Y' are listed, dated by dpoaoutwarddate rather
                    // than by the inward date.
                    lcQry += string.Format(" and TBLCDSLCHQBOOKINDET.calloted='Y'");

                    if (vSlipLot > 0)
                    {
                        lcQry += string.Format(" and TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK  ={0} ", vSlipLot);
                    }
                }

                // Destroy  
                if (vInvFlag == 5)
                {
                    lcQry = string.Format(" Select NBOOKNUMBER as nBooknumber,TBLCDSLCHQBOOKINDET.CSLIPNO, " +
                                          " TBLCDSLCHQBOOKINDET.NSTARTSLIPNO as nStartChequeno,TBLCDSLCHQBOOKINDET.NENDSLIPNO as nEndCheqno, " +
                                          " (TBLCDSLCHQBOOKINDET.NENDSLIPNO-TBLCDSLCHQBOOKINDET.NSTARTSLIPNO+1) nTotalCheques  ");
                    lcQry += string.Format("  from TBLCDSLCHQBOOKINWARD,TBLCDSLCHQBOOKINDET ");

                    lcQry += string.Format("  where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                    lcQry += string.Format("  and TBLCDSLCHQBOOKINWARD.nfirmnumber=TBLCDSLCHQBOOKINDET.nfirmnumber ");
                    lcQry += string.Format("  and TBLCDSLCHQBOOKINDET.nbooknumber between TBLCDSLCHQBOOKINWARD.nstartbookno and TBLCDSLCHQBOOKINWARD.nendbookno ");
                    lcQry += string.Format(" and TBLCDSLCHQBOOKINWARD.cdisbooktype<>'L' ");
                    if (vFlag == 0)
                    {
                        lcQry += string.Format("  and TBLCDSLCHQBOOKINWARD.dinwarddate < to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    else
                    {
                        lcQry += string.Format("  and TBLCDSLCHQBOOKINWARD.dinwarddate = to_date('{0}','dd/mm/yyyy') ", vDate.ToString(@"dd/MM/yyyy"));
                    }
                    // Destroy rows are those with calloted 'D', dated by the inward date of their
                    // range rather than by a date on the detail row.
                    lcQry += string.Format("  and TBLCDSLCHQBOOKINDET.calloted='D' ");

                    if (vSlipLot > 0)
                    {
                        lcQry += string.Format(" and TBLCDSLCHQBOOKINWARD.NNOOFSLIPSPERBOOK = {0}  ", vSlipLot);
                    }
                }

                // Unlike the other two methods, this one does not add the query to the success
                // message when lbReturnError is set.
                lcErrorMessage = "OK";
                // Any vInvFlag outside 1 to 5 leaves lcQry empty, and that empty text is still
                // passed to ExecuteDataTable.
                dataTable = ExecuteDataTable(lcQry.ToString());
            }

            catch (Exception ex)
            {
                // The message is set before the rethrow, so a caller that catches the exception
                // can still read the stack trace and, with lbReturnError, the query text.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQry.ToString();
                }
                throw;
            }

            finally
            {
                lcQry = null;
            }

            return dataTable;
        }




        #endregion

    }
}
