/*
 * Builds report queries over cheque and slip book records for the partial MainReport class. Each
 * public method assembles an Oracle SQL string from its arguments, passes it to ExecuteDataTable
 * and returns the resulting DataTable. The methods share no state. Every one filters by firm
 * number, and all but the POA issue zoom also filter on an inclusive date range, formatted as
 * dd/MM/yyyy text for to_date. They share one error pattern: the ref message is set to "OK" just
 * before the query runs. On any exception it is replaced with the stack trace, plus the query text
 * if requested, and the exception is rethrown, so a caller reads the message only after catching.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Net.Http;
using Oracle.ManagedDataAccess.Client;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region Poa Issue Zoom Data - For AccDll And HTTPAccDll

        /// <summary>
        /// Returns POA-instructed slips whose serial numbers fall between vFromslipno and
        /// vToslipno, drawn from one or more instruction sources chosen by vOption. The match
        /// against "OnMarket", "OffMarket", "Interdepository", "EarlyPayin" or "All" is exact and
        /// case-sensitive. For any other value no select is added, and the string sent contains
        /// only the order by clause.
        /// </summary>
        public DataTable GetPoaIssueZoomData(Int64 vFirmnumber, String vPoamasterid, Int64 vFromslipno, Int64 vToslipno, String vOption, ref String lcErrorMessage, Boolean lbReturnError = false)
        {
            string strSQL = string.Empty;
            DataTable dt = null;
            // Doubling each single quote keeps the POA id inside its quoted SQL literal, so
            // O'Brien becomes O''Brien. A null id becomes an empty string rather than throwing on
            // Replace.
            string poaMasterId = (vPoamasterid ?? string.Empty).Replace("'", "''");
            try
            {
                dt = new DataTable();
                if (vOption == "OnMarket" || vOption == "All")
                {
                    // sign() of a negative serial is -1, so that row shows 'Closure' instead of a
                    // number. Zero and positive serials are turned into text. The whole column is
                    // therefore a string in every branch.
                    strSQL = String.Format("Select TBLCDSLONMARKET.cslipno,decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as nSerialno, ");
                    strSQL += String.Format("  TBLCDSLONMARKET.dDateofissue,TBLCDSLONMARKET.dExecutiondate,TBLCDSLONMARKET.cIsincode, ");
                    strSQL += String.Format("   dpcdsl.fn_getname({0}, TBLCDSLONMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    strSQL += String.Format("  TBLCDSLONMARKET.nQuantity,'On Market' as Instructiontype ");
                    strSQL += String.Format(" From TBLCDSLONMARKET TBLCDSLONMARKET ");
                    strSQL += String.Format(" Where TBLCDSLONMARKET.nFirmnumber = {0} ", vFirmnumber);
                    // The slip counts only if some POA cheque range for this firm and master POA
                    // id lies wholly inside the requested bounds and contains the slip's serial.
                    // For example, a range starting at 101 with 50 cheques ends at 150. It
                    // qualifies for bounds 100 to 200, but not for 100 to 140, even though serial
                    // 120 is within both.
                    strSQL += String.Format("  And exists (select 'X' from TBLCDSLPOACHQ ");
                    strSQL += String.Format("  where TBLCDSLPOACHQ.nfirmnumber = {0} ", vFirmnumber);
                    strSQL += String.Format("  and TBLCDSLPOACHQ.CMASTERPOAID = '{0}' ", poaMasterId);
                    strSQL += String.Format("  and TBLCDSLPOACHQ.nstartchequeno >= {0} ", vFromslipno);
                    strSQL += String.Format("   and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1) <= {0} ", vToslipno);
                    strSQL += String.Format("   and TBLCDSLONMARKET.nSerialno between TBLCDSLPOACHQ.nstartchequeno and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1)) ");
                    // The same on-market table also feeds the Early Payin branch below, which uses
                    // file type 10. This file type value keeps the two branches from returning the
                    // same rows.
                    strSQL += String.Format("  And TBLCDSLONMARKET.nFiletype = 3 ");
                    strSQL += String.Format("  And TBLCDSLONMARKET.nSerialno >= {0} and TBLCDSLONMARKET.nSerialno <= {1} ", vFromslipno, vToslipno);
                    // Only rows whose POA instruction flag is 'Y' or 'G' are reported. The same
                    // flag filter appears in all four branches.
                    strSQL += String.Format("  And TBLCDSLONMARKET.cPoainstruction in ('Y','G') ");
                }
                if (vOption == "OffMarket" || vOption == "All")
                {
                    if (vOption == "All")
                    {
                        // The separator is emitted only for "All", where an earlier branch has
                        // already been written. Single-option queries therefore never start with a
                        // dangling Union. Union also removes rows that are identical across
                        // branches, and the result takes its column names from the first select.
                        strSQL += String.Format(" Union ");
                    }
                    strSQL += String.Format(" Select TBLCDSLOFFMARKET.cslipno,decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1,'Closure', to_char(TBLCDSLOFFMARKET.NSERIALNO)) as nSerialno, ");
                    strSQL += String.Format("       TBLCDSLOFFMARKET.dDateofissue,TBLCDSLOFFMARKET.dExecutiondate,TBLCDSLOFFMARKET.cIsincode, ");
                    strSQL += String.Format("       dpcdsl.fn_getname({0}, TBLCDSLOFFMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    strSQL += String.Format("       TBLCDSLOFFMARKET.nQuantity,'Off Market' as Instructiontype ");
                    strSQL += String.Format("  From TBLCDSLOFFMARKET TBLCDSLOFFMARKET ");
                    strSQL += String.Format(" Where TBLCDSLOFFMARKET.nFirmnumber = {0} ", vFirmnumber);
                    strSQL += String.Format("   And exists (select 'X' from TBLCDSLPOACHQ ");
                    strSQL += String.Format("         where TBLCDSLPOACHQ.nfirmnumber = {0} ", vFirmnumber);
                    strSQL += String.Format("           and TBLCDSLPOACHQ.CMASTERPOAID = '{0}' ", poaMasterId);
                    strSQL += String.Format("           and TBLCDSLPOACHQ.nstartchequeno >=  {0} ", vFromslipno);
                    strSQL += String.Format("           and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1) <= {0} ", vToslipno);
                    strSQL += String.Format("           and TBLCDSLOFFMARKET.nSerialno between TBLCDSLPOACHQ.nstartchequeno and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1)) ");
                    strSQL += String.Format("   And TBLCDSLOFFMARKET.nSerialno >= {0} and TBLCDSLOFFMARKET.nSerialno <= {1} ", vFromslipno, vToslipno);
                    strSQL += String.Format("   And TBLCDSLOFFMARKET.cPoainstruction in ('Y','G') ");
                }
                if (vOption == "Interdepository" || vOption == "All")
                {
                    if (vOption == "All")
                    {
                        strSQL += String.Format(" Union ");
                    }
                    strSQL += String.Format("Select TBLCDSLINTERDEPOSITORY.cslipno,decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO),-1,'Closure', to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as nSerialno, ");
                    strSQL += String.Format("       TBLCDSLINTERDEPOSITORY.dDateofissue,TBLCDSLINTERDEPOSITORY.dExecutiondate, ");
                    strSQL += String.Format("       TBLCDSLINTERDEPOSITORY.cIsincode,dpcdsl.fn_getname({0}, TBLCDSLINTERDEPOSITORY.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    strSQL += String.Format("       TBLCDSLINTERDEPOSITORY.nQuantity,'InterDepository' as Instructiontype ");
                    strSQL += String.Format("  From TBLCDSLINTERDEPOSITORY TBLCDSLINTERDEPOSITORY ");
                    strSQL += String.Format(" Where TBLCDSLINTERDEPOSITORY.nFirmnumber = {0} ", vFirmnumber);
                    strSQL += String.Format("   And exists (select 'X' from TBLCDSLPOACHQ where TBLCDSLPOACHQ.nfirmnumber =  {0} ", vFirmnumber);
                    strSQL += String.Format("           and TBLCDSLPOACHQ.CMASTERPOAID = '{0}' ", poaMasterId);
                    strSQL += String.Format("           and TBLCDSLPOACHQ.nstartchequeno >=  {0} ", vFromslipno);
                    strSQL += String.Format("           and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1) <= {0} ", vToslipno);
                    strSQL += String.Format("           and TBLCDSLINTERDEPOSITORY.nSerialno between TBLCDSLPOACHQ.nstartchequeno and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1)) ");
                    strSQL += String.Format("   And TBLCDSLINTERDEPOSITORY.nSerialno >= {0} and TBLCDSLINTERDEPOSITORY.nSerialno <= {1} ", vFromslipno, vToslipno);
                    strSQL += String.Format("   And TBLCDSLINTERDEPOSITORY.cPoainstruction in ('Y','G') ");
                }
                if (vOption == "EarlyPayin" || vOption == "All")
                {
                    if (vOption == "All")
                    {
                        strSQL += String.Format(" Union ");
                    }
                    strSQL += String.Format("Select TBLCDSLONMARKET.cslipno,decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as nSerialno, ");
                    strSQL += String.Format("       TBLCDSLONMARKET.dDateofissue,TBLCDSLONMARKET.dExecutiondate, ");
                    strSQL += String.Format("       TBLCDSLONMARKET.cIsincode, dpcdsl.fn_getname({0}, TBLCDSLONMARKET.cIsincode, 'Isin') as Isinname, ", vFirmnumber);
                    strSQL += String.Format("       TBLCDSLONMARKET.nQuantity,'Early Payin' as Instructiontype ");
                    strSQL += String.Format("  From TBLCDSLONMARKET TBLCDSLONMARKET ");
                    strSQL += String.Format(" Where TBLCDSLONMARKET.nFirmnumber = {0} ", vFirmnumber);
                    strSQL += String.Format("   And exists (select 'X' from TBLCDSLPOACHQ where TBLCDSLPOACHQ.nfirmnumber =  {0} ", vFirmnumber);
                    strSQL += String.Format("           and TBLCDSLPOACHQ.CMASTERPOAID = '{0}' ", poaMasterId);
                    strSQL += String.Format("           and TBLCDSLPOACHQ.nstartchequeno >=  {0} ", vFromslipno);
                    strSQL += String.Format("           and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1) <= {0} ", vToslipno);
                    strSQL += String.Format("           and TBLCDSLONMARKET.nSerialno between TBLCDSLPOACHQ.nstartchequeno and (TBLCDSLPOACHQ.nstartchequeno + TBLCDSLPOACHQ.ntotalcheques - 1)) ");
                    // Apart from this file type and the 'Early Payin' label, this branch repeats
                    // the on-market branch. Under "All", both read the same table without
                    // overlapping.
                    strSQL += String.Format("   And TBLCDSLONMARKET.nFiletype = 10 ");
                    strSQL += String.Format("   And TBLCDSLONMARKET.nSerialno >={0} and TBLCDSLONMARKET.nSerialno <= {1} ", vFromslipno, vToslipno);
                    strSQL += String.Format("   And TBLCDSLONMARKET.cPoainstruction in ('Y','G') ");
                }
                // Sorting is by position: slip number, then the serial text, then the ISIN name.
                // Because the serial is text, "10" sorts before "9", and 'Closure' sorts after
                // digits. Any column reorder in a select must keep these positions meaningful in
                // all branches.
                strSQL += String.Format(" order by 1,2, 6 ");

                // The message is set before execution, so "OK" remains only if the query returns
                // without an exception.
                lcErrorMessage = "OK";
                dt = this.ExecuteDataTable(strSQL.ToString());
            }
            catch (Exception ex)
            {
                // Only the stack trace is recorded, not the exception message. With lbReturnError
                // set, the generated SQL is appended on a new line for diagnosis.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strSQL.ToString();
                }
                // The exception is rethrown after the ref message is filled, so the method never
                // returns a table on failure.
                throw;
            }
            finally
            {
                // Clearing the string happens after the catch has already copied the query into
                // the message, so it does not affect what the caller sees.
                strSQL = null;
            }
            return dt;
        }

        #endregion

        #region CBOS.157_P2_Ref.9
        /// <summary>
        /// Lists client cheque stop records whose stopped date lies within the inclusive range,
        /// ordered by date and then client BO id. An inner join to the client master on firm and BO
        /// id drops any stop whose client has no master row.
        /// </summary>
        public DataTable GetRptChqBookStopRegData(Int64 vFirmnumber, DateTime vDFROMDATE, DateTime vDTODATE, ref String lcErrorMessage, Boolean lbReturnError = false)
        {
            string strSQL = string.Empty;
            DataTable dt = null;
            try
            {
                dt = new DataTable();
                strSQL = String.Format("select TBLCDSLCLIENTCHQstop.nfirmnumber, TBLCDSLCLIENTCHQstop.dstoppeddate as dstoppeddate, ");
                strSQL += String.Format(" TBLCDSLCLIENTCHQstop.cclientboid as cclientboid, TBLCDSLCLMAST.cclientname,TBLCDSLCLIENTCHQstop.CSLIPNO, TBLCDSLCLIENTCHQstop.nstartchequeno, ");
                strSQL += String.Format(" TBLCDSLCLIENTCHQstop.nendchequeno, TBLCDSLCLIENTCHQstop.cremarks, TBLCDSLCLIENTCHQstop.coperator ");
                strSQL += String.Format(" from TBLCDSLCLIENTCHQstop TBLCDSLCLIENTCHQstop, TBLCDSLCLMAST TBLCDSLCLMAST ");
                strSQL += String.Format(" where TBLCDSLCLIENTCHQstop.nfirmnumber = {0} ", vFirmnumber);
                strSQL += String.Format(" and TBLCDSLCLIENTCHQstop.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                strSQL += String.Format(" and TBLCDSLCLIENTCHQstop.cclientboid = TBLCDSLCLMAST.cclientboid ");
                // to_date with no time part yields midnight. If stopped dates carry a time, rows
                // later than midnight on the to-date fall outside the <= test.
                strSQL += String.Format(" and TBLCDSLCLIENTCHQstop.dstoppeddate >= to_date('{0}','dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                strSQL += String.Format(" and TBLCDSLCLIENTCHQstop.dstoppeddate <= to_date('{0}','dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));
                strSQL += String.Format(" order by dstoppeddate, cclientboid ");

                lcErrorMessage = "OK";
                dt = this.ExecuteDataTable(strSQL.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strSQL.ToString();
                }
                throw;
            }
            finally
            {
                strSQL = null;
            }
            return dt;
        }
        #endregion

        #region CBOS.157_P2_Ref.10
        /// <summary>
        /// Lists POA cheque stop records in the inclusive stopped-date range, adding the account
        /// name from the POA assignment. Rows are ordered by date and master POA id.
        /// </summary>
        public DataTable GetRptPoaChqBookStopRegData(Int64 vFirmnumber, DateTime vDFROMDATE, DateTime vDTODATE, ref String lcErrorMessage, Boolean lbReturnError = false)
        {
            string strSQL = string.Empty;
            DataTable dt = null;
            try
            {
                dt = new DataTable();

                strSQL = String.Format("select TBLCDSLPOACHQstop.nfirmnumber, TBLCDSLPOACHQstop.dstoppeddate as dstoppeddate, ");
                strSQL += String.Format(" TBLCDSLPOACHQstop.cmasterpoaid as cmasterpoaid, TBLCDSLPOAASSIGNMENT.caccountname,TBLCDSLPOACHQstop.cslipno, TBLCDSLPOACHQstop.nstartchequeno, ");
                strSQL += String.Format(" TBLCDSLPOACHQstop.nendchequeno, TBLCDSLPOACHQstop.cremarks, TBLCDSLPOACHQstop.coperator ");
                // The assignment table is joined only on firm and master POA id. Each matching
                // assignment row produces its own output row for the same stop.
                strSQL += String.Format(" from TBLCDSLPOACHQstop TBLCDSLPOACHQstop, TBLCDSLPOAASSIGNMENT ");
                strSQL += String.Format(" where TBLCDSLPOACHQstop.nfirmnumber = {0} ", vFirmnumber);
                strSQL += String.Format(" and TBLCDSLPOACHQstop.nfirmnumber = TBLCDSLPOAASSIGNMENT.nfirmnumber ");
                strSQL += String.Format(" and TBLCDSLPOACHQstop.cmasterpoaid = TBLCDSLPOAASSIGNMENT.cmasterpoaid ");

                strSQL += String.Format(" and TBLCDSLPOACHQstop.dstoppeddate >= to_date('{0}','dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                strSQL += String.Format(" and TBLCDSLPOACHQstop.dstoppeddate <=  to_date('{0}','dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));
                strSQL += String.Format(" order by dstoppeddate, TBLCDSLPOACHQstop.cmasterpoaid ");

                lcErrorMessage = "OK";
                dt = this.ExecuteDataTable(strSQL.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strSQL.ToString();
                }
                throw;
            }
            finally
            {
                strSQL = null;
            }
            return dt;
        }

        #endregion

        #region CBOS.157_P2_Ref.12 and 13
        /// <summary>
        /// Summarises slip ranges not yet allotted, limited to those whose inward entry falls in
        /// the inclusive inward-date range.
        /// </summary>
        public DataTable GetRptSlipBookPendingSummaryData(Int64 vFirmnumber, DateTime vDFROMDATE, DateTime vDTODATE, ref String lcErrorMessage, Boolean lbReturnError = false)
        {
            DataTable dt = null;
            string strSQL = string.Empty;
            try
            {
                // 'C' is shown as Client and 'P' as Poa. Any other tag becomes a single space,
                // which sorts ahead of both labels.
                strSQL = "select case TBLCDSLCHQBOOKINWARD.cslipbooktag when 'C' then 'Client' when 'P' then 'Poa' else ' ' end as  cslipbooktag, ";
                strSQL += " TBLCDSLCHQBOOKINDET.nbooknumber,TBLCDSLCHQBOOKINDET.cslipno, TBLCDSLCHQBOOKINDET.nstartslipno, TBLCDSLCHQBOOKINDET.nendslipno, ";
                // The slip count is inclusive of both ends, so slips 1001 to 1025 give 25.
                strSQL += " TBLCDSLCHQBOOKINDET.nendslipno - TBLCDSLCHQBOOKINDET.nstartslipno + 1 as noofslips ";
                strSQL += " from TBLCDSLCHQBOOKINDET TBLCDSLCHQBOOKINDET, TBLCDSLCHQBOOKINWARD ";
                strSQL += string.Format("  where TBLCDSLCHQBOOKINDET.nfirmnumber = {0} ", vFirmnumber);
                strSQL += " and TBLCDSLCHQBOOKINDET.calloted = 'N' ";
                strSQL += " and TBLCDSLCHQBOOKINDET.nfirmnumber = TBLCDSLCHQBOOKINWARD.nfirmnumber ";
                // A detail row is tied to an inward entry when its starting slip falls inside that
                // entry's slip range. A detail whose start lies in no dated entry is excluded.
                strSQL += " and TBLCDSLCHQBOOKINDET.nstartslipno between TBLCDSLCHQBOOKINWARD.nstartslipno and TBLCDSLCHQBOOKINWARD.nendslipno ";
                strSQL += string.Format(" and TBLCDSLCHQBOOKINWARD.dInwarddate >=to_date('{0}', 'dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                strSQL += string.Format(" and TBLCDSLCHQBOOKINWARD.dInwarddate <= to_date('{0}', 'dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));
                // Ordering uses the output label text rather than the raw tag, then the book
                // number.
                strSQL += " order by cslipbooktag, nbooknumber ";

                lcErrorMessage = "OK";
                dt = this.ExecuteDataTable(strSQL.ToString());

            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strSQL.ToString();
                }
                throw;
            }
            finally
            {
                strSQL = null;
            }
            return dt;

        }
        #endregion

        #region CBost.157_P2 Ref.14 and 15
        /// <summary>
        /// Lists unallotted book details like the pending summary, but links each detail to its
        /// inward entry by book number instead of slip number. Rows are ordered by the POA or
        /// Client label and then the book number.
        /// </summary>
        public DataTable GetRptChqNotAllotedData(Int64 vFirmnumber, DateTime vDFROMDATE, DateTime vDTODATE, ref String lcErrorMessage, Boolean lbReturnError = false)
        {
            DataTable dt = null;
            string strSQL = string.Empty;
            try
            {
                dt = new DataTable();
                // Only 'P' maps to POA. 'C' and every other tag, including null, are reported as
                // Client.
                strSQL = "select TBLCDSLCHQBOOKINDET.nfirmnumber,CASE TBLCDSLCHQBOOKINWARD.cslipbooktag WHEN 'P' THEN 'POA' ELSE 'Client' END  as cpoatag, TBLCDSLCHQBOOKINDET.nbooknumber, ";
                strSQL += " TBLCDSLCHQBOOKINDET.cslipno,TBLCDSLCHQBOOKINDET.nstartslipno, TBLCDSLCHQBOOKINDET.nendslipno, ";
                strSQL += " TBLCDSLCHQBOOKINDET.nendslipno - TBLCDSLCHQBOOKINDET.nstartslipno + 1 as nsliptot ";
                strSQL += " from TBLCDSLCHQBOOKINDET TBLCDSLCHQBOOKINDET, TBLCDSLCHQBOOKINWARD ";
                strSQL += string.Format(" where TBLCDSLCHQBOOKINDET.nfirmnumber = {0} ", vFirmnumber);
                strSQL += " and TBLCDSLCHQBOOKINDET.calloted = 'N'  and TBLCDSLCHQBOOKINDET.nfirmnumber = TBLCDSLCHQBOOKINWARD.nfirmnumber ";
                // Book 57 matches an inward entry covering books 51 to 60. A detail whose book
                // number lies in overlapping inward ranges appears once per matching entry.
                strSQL += " and TBLCDSLCHQBOOKINDET.nbooknumber between TBLCDSLCHQBOOKINWARD.nstartbookno and TBLCDSLCHQBOOKINWARD.nendbookno ";
                strSQL += string.Format(" and TBLCDSLCHQBOOKINWARD.dInwarddate >=to_date('{0}', 'dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                strSQL += string.Format(" and TBLCDSLCHQBOOKINWARD.dInwarddate <= to_date('{0}', 'dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));
                strSQL += " order by cpoatag, TBLCDSLCHQBOOKINDET.nbooknumber ";
                lcErrorMessage = "OK";
                dt = this.ExecuteDataTable(strSQL.ToString());

            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strSQL.ToString();
                }
                throw;
            }
            finally
            {
                strSQL = null;
            }
            return dt;
        }
        #endregion

        #region CBost.157_P2 Ref.16, 17, 18 and 19
        /// <summary>
        /// Returns one row per inward slip book entry in the inclusive inward-date range, ordered
        /// by inward date. It reads a single table, so there is no join.
        /// </summary>
        public DataTable GetRptSlipBookSummaryData(Int64 vFirmnumber, DateTime vDFROMDATE, DateTime vDTODATE, ref String lcErrorMessage, Boolean lbReturnError = false)
        {
            DataTable dt = null;
            string strSQL = string.Empty;
            try
            {
                strSQL = "select TBLCDSLCHQBOOKINWARD.nfirmnumber,TBLCDSLCHQBOOKINWARD.dinwarddate,TBLCDSLCHQBOOKINWARD.nstartbookno,TBLCDSLCHQBOOKINWARD.nendbookno, ";
                // Both counts are inclusive: books 11 to 20 give 10 books, and slips 501 to 1000
                // give 500 slips.
                strSQL += " TBLCDSLCHQBOOKINWARD.nendbookno - TBLCDSLCHQBOOKINWARD.nstartbookno + 1 as noofbooks, ";
                strSQL += " TBLCDSLCHQBOOKINWARD.cslipno,TBLCDSLCHQBOOKINWARD.nstartslipno,TBLCDSLCHQBOOKINWARD.nendslipno, ";
                strSQL += " TBLCDSLCHQBOOKINWARD.nendslipno - TBLCDSLCHQBOOKINWARD.nstartslipno + 1 as noofslip, ";
                strSQL += " TBLCDSLCHQBOOKINWARD.nnoofslipsperbook, TBLCDSLCHQBOOKINWARD.coperator ";
                strSQL += " from TBLCDSLCHQBOOKINWARD TBLCDSLCHQBOOKINWARD ";
                strSQL += string.Format(" where TBLCDSLCHQBOOKINWARD.nfirmnumber = {0} ", vFirmnumber);
                strSQL += string.Format(" and TBLCDSLCHQBOOKINWARD.dinwarddate >= to_date('{0}','dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                strSQL += string.Format(" and TBLCDSLCHQBOOKINWARD.dinwarddate <= to_date('{0}','dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));
                strSQL += " order by TBLCDSLCHQBOOKINWARD.dinwarddate";
                lcErrorMessage = "OK";
                dt = this.ExecuteDataTable(strSQL.ToString());

            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strSQL.ToString();
                }
                throw;
            }
            finally
            {
                strSQL = null;
            }
            return dt;

        }
        #endregion
    }
}
