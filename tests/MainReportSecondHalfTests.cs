/*
 * Runs one success-path test for each report builder in the second half of MainReport.
 * StandInServer is told to answer with one row, and the builder is called with a distinct value
 * for each argument. The test then checks that lcError reports success, that the answered row
 * comes back, and that each asserted argument value reaches the SQL. Builders that return several
 * tables are checked by their table names. Some tests look at one fragment, a procedure-name
 * command, or one part of a union. Where a builder reads the valuation flags, the answered row
 * also carries cgetlastclrate and cgetfacevalue columns.
 */
using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The jobs of the second half of the MainReport files, each test named after its file.</summary>
    public class MainReportSecondHalfTests : StandInTest
    {
        /// <summary>
        /// PoaNormalReportData runs first for file type 1. The loop then reruns it for file types
        /// 3, 5 and 4 with the FAIL form and the first two booleans true, and none of those queries
        /// may name a MARKET. or TBLCDSLINTERDEPOSITORY. column.
        /// </summary>
        [Fact]
        public void MainReportPoaNormalReport_PoaNormalReportData()
        {
            // The answered row carries the flag columns set to Y beside ANSWERCOL, so the
            // builder's first read of the parameter row finds them.
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetlastclrate", "Y", "cgetfacevalue", "Y"));
            string lcError = null;
            var loResult = new MainReport().PoaNormalReportData(4711, From, To, 1, "QvSLIPF", "QvSLIPT", "6", "QvSETTL", "QvCMID", false, false, false, false, false, "POA-MARKET RESPONSE", "QvREPOR", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            // Only the firm number is asserted for the type 1 query. The slip, settlement and CM
            // values are passed but not checked here.
            AssertSql("4711");
            foreach (int lnFileType in new[] { 3, 5, 4 })
            {
                new MainReport().PoaNormalReportData(4711, From, To, lnFileType, "QvSLIPF", "QvSLIPT", "6", "QvSETTL", "QvCMID", true, true, false, false, false, "POA-MARKET FAIL", "QvREPOR", false, "2026-2027", "QvUsern", ref lcError);
                // No Reset runs inside the loop, so each pass checks Last, the command it has just
                // sent, rather than the earlier ones.
                Assert.DoesNotContain("MARKET.", Last.CommandText);
                Assert.DoesNotContain("TBLCDSLINTERDEPOSITORY.", Last.CommandText);
            }
        }

        /// <summary>
        /// This GetNomineeMinor form takes the branch before a date range and an integer month
        /// count. Each bound of both client ranges must reach the SQL, as must the branch, the year
        /// label and the login. The unquoted list QA1,QB2 must come out as 'QA1','QB2'.
        /// </summary>
        [Fact]
        public void MainReportMinorClients_GetNomineeMinor()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetNomineeMinor(4711, "QvCBRAN", From, To, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, 1, 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvCBRAN", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// GetMinorclient in its period form: branch first, a date range, then the month count as
        /// an integer. The values checked are the same as in the nominee-minor test above.
        /// </summary>
        [Fact]
        public void MainReportMinorClients_GetMinorclient()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetMinorclient(4711, "QvCBRAN", From, To, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, 1, "Y", 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvCBRAN", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// Bank reconciliation returns five named tables. One command must be exactly the procedure
        /// name dpcdsl.pk_executequeryutils.sp_getclientholdingquery. The firm, date, year label
        /// and from-code must still appear in the SQL.
        /// </summary>
        [Fact]
        public void MainReportBankReconciliation_ReportBankReconcilationData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().ReportBankReconcilationData(4711, From, "2026-2027", "QvFROMC", 1, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TblCredit", "TblDebit", "TblMain", "TblPay", "TblRecp" }, TableNames(loResult));
            Assert.Contains(StandInServer.Commands, c => c.CommandText == "dpcdsl.pk_executequeryutils.sp_getclientholdingquery");
            AssertSql("4711", "01/04/2026", "2026-2027", "QvFROMC");
        }

        [Fact]
        public void MainReportBoSetupAndMinorClients_GetBoSetup()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Both client ranges, the branch and the QA1,QB2 list are filled in, and every bound
            // and the quoted list must reach the SQL.
            var loResult = new MainReport().GetBoSetup(4711, From, To, "QvCBRAN", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, "Y", 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvCBRAN", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "QvUsern");

            // By opening date: the date column, not its dd/MM/yyyy text.
            StandInServer.Reset();
            // Sort order 2 with every filter blank selects the opening-date ordering, with the
            // client name as the second key.
            new MainReport().GetBoSetup(4711, From, To, "", "", "", false, "", "", false, "", false, "N", 2, "N", "2026-2027", "QvUsern", ref lcError);
            AssertSql("order by TBLCDSLCLDETAILS.DACCOUNTOPENINGDATE, TBLCDSLCLMAST.cclientname");
        }

        /// <summary>
        /// This GetNomineeMinor form has a single date, then the branch, and takes the month count
        /// as the string 6. Only 01/04/2026 is asserted among the dates.
        /// </summary>
        [Fact]
        public void MainReportBoSetupAndMinorClients_GetNomineeMinor()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetNomineeMinor(4711, From, "QvCBRAN", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, "6", 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvCBRAN", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// GetMinorclient in its single-date form with a string month count. It is checked against
        /// the same values as the matching GetNomineeMinor test.
        /// </summary>
        [Fact]
        public void MainReportBoSetupAndMinorClients_GetMinorclient()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetMinorclient(4711, From, "QvCBRAN", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, "6", 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvCBRAN", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// GetBranchData receives the same from and to values for both its ranges, with both flags
        /// true, the QA1,QB2 list, and Preview with Alphabet. The bounds and the quoted list must
        /// reach the SQL.
        /// </summary>
        [Fact]
        public void MainReportBoSetupAndMinorClients_GetBranchData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetBranchData(4711, "QvCFROM", "QvCTOBR", "QvCFROM", "QvCTOBR", true, true, "QA1,QB2", true, "Preview", "Alphabet", "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvCFROM", "QvCTOBR", "'QA1','QB2'", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// For inventory GetData with CODE as the last text, the list must appear as a whole in
        /// ('QA1','QB2') clause.
        /// </summary>
        [Fact]
        public void MainReportInventoryMaintenance_GetData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetData(4711, "QvCFROM", "QvCTOCH", "QvCFROM", "QvCTOCH", true, true, "QA1,QB2", true, "CODE", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvCFROM", "QvCTOCH", "in ('QA1','QB2')");
        }

        /// <summary>
        /// The all-inventory report takes only the firm and a date range, and all three must
        /// appear.
        /// </summary>
        [Fact]
        public void MainReportInventoryMaintenance_GetRptAllInventMaintainData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptAllInventMaintainData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The zoom takes the firm, three integers and one date. Only the firm and 01/04/2026 are
        /// asserted.
        /// </summary>
        [Fact]
        public void MainReportInventoryMaintenance_GetRptAllInventMaintainDataZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptAllInventMaintainDataZoom(4711, 1, From, 1, 1, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026");
        }

        /// <summary>
        /// The lot-wise inventory report takes only the firm and a date range, and all three must
        /// appear.
        /// </summary>
        [Fact]
        public void MainReportChequeBooksIssuedToPoa_GetRptLotWiseInventMaintainData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptLotWiseInventMaintainData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// Both code ranges are set with their flags, and the QA1,QB2 list must come out quoted.
        /// The second range's upper bound QvCTODE is checked separately from the first range's
        /// QvCTOCO.
        /// </summary>
        [Fact]
        public void MainReportChequeBooksIssuedToPoa_GetRptChqBookIssueToPoaData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptChqBookIssueToPoaData(4711, From, To, "QvCFROM", "QvCTOCO", true, "QvCFROM", "QvCTODE", true, "QA1,QB2", true, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvCFROM", "QvCTOCO", "QvCTODE", "'QA1','QB2'");
        }

        /// <summary>
        /// The POA list for one master id: the id must appear beside the firm and both dates.
        /// </summary>
        [Fact]
        public void MainReportChequeBooksIssuedToPoa_GetPOAListData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetPOAListData(4711, From, To, "QvMaste", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvMaste");
        }

        /// <summary>
        /// The POA issue zoom for one master id, with two integers and OnMarket. Only the firm and
        /// the master id are asserted.
        /// </summary>
        [Fact]
        public void MainReportChequeAndSlipBookRegisters_GetPoaIssueZoomData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetPoaIssueZoomData(4711, "QvPoama", 1, 1, "OnMarket", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvPoama");
        }

        /// <summary>
        /// The stop register for client cheque books takes the firm and a date range only.
        /// </summary>
        [Fact]
        public void MainReportChequeAndSlipBookRegisters_GetRptChqBookStopRegData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptChqBookStopRegData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The POA form of the stop register takes the same three arguments and is checked the same
        /// way.
        /// </summary>
        [Fact]
        public void MainReportChequeAndSlipBookRegisters_GetRptPoaChqBookStopRegData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptPoaChqBookStopRegData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The pending slip-book summary takes the firm and a date range only.
        /// </summary>
        [Fact]
        public void MainReportChequeAndSlipBookRegisters_GetRptSlipBookPendingSummaryData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptSlipBookPendingSummaryData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The cheques-not-allotted report takes the firm and a date range only.
        /// </summary>
        [Fact]
        public void MainReportChequeAndSlipBookRegisters_GetRptChqNotAllotedData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptChqNotAllotedData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The slip-book summary takes the firm and a date range only.
        /// </summary>
        [Fact]
        public void MainReportChequeAndSlipBookRegisters_GetRptSlipBookSummaryData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptSlipBookSummaryData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// Cheque-book issue info uses both client ranges and the QA1,QB2 list, which is written as
        /// a complete in clause, along with the year label and the login.
        /// </summary>
        [Fact]
        public void MainReportChequeIssueInfo_GetRptCheqBookIssueInfo()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetRptCheqBookIssueInfo(4711, From, To, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, 1, "Y", "2026-2027", "QvLogin", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "in ('QA1','QB2')", "2026-2027", "QvLogin");
        }

        /// <summary>
        /// The cheque issue zoom for one client id, with two integers and OnMarket. The firm and
        /// the client id must appear.
        /// </summary>
        [Fact]
        public void MainReportChequeIssueInfo_GetChqIssueZoomData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetChqIssueZoomData(4711, "1201090000000011", 1, 1, "OnMarket", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011");
        }

        /// <summary>
        /// The client list for the nil summary: the client id, both dates, the year label and the
        /// login must all appear.
        /// </summary>
        [Fact]
        public void MainReportChequeIssueInfo_GetClientListForClientWiseNillSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientListForClientWiseNillSummary(4711, "1201090000000011", From, To, "Y", "2026-2027", "QvLogin", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "01/04/2026", "30/09/2026", "2026-2027", "QvLogin");
        }

        /// <summary>
        /// The client-wise bill summary returns three named tables. One command must be the bare
        /// procedure name sp_getclientbillquery, and every argument value still appears in the SQL.
        /// </summary>
        [Fact]
        public void MainReportCourier_GetReportDataForClientWiseBillSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetReportDataForClientWiseBillSummary(4711, "1201090000000011", From, To, "Y", "2026-2027", "QvLogin", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "Table2", "TblClBill", "TblClBillSum" }, TableNames(loResult));
            Assert.Contains(StandInServer.Commands, c => c.CommandText == "dpcdsl.pk_executequeryutils.sp_getclientbillquery");
            AssertSql("4711", "1201090000000011", "01/04/2026", "30/09/2026", "2026-2027", "QvLogin");
        }

        /// <summary>
        /// The courier list takes only a code and no firm number, so the code is the one value
        /// asserted.
        /// </summary>
        [Fact]
        public void MainReportCourier_GetCourierList()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetCourierList("QvCode", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("QvCode");
        }

        /// <summary>
        /// The courier master takes its list already quoted and bracketed, as its strict list check
        /// requires. The firm is not one of its arguments.
        /// </summary>
        [Fact]
        public void MainReportCourier_GetDataForCourierMaster()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForCourierMaster("QvCFROM", "QvCTODE", true, "QvCFROM", "QvCTOCO", true, "('C1','C2')", true, 1, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("QvCFROM", "QvCTODE", "QvCTOCO", "'C1','C2'");
        }

        /// <summary>
        /// For the demat reconciliation summary, the firm, dates and branch are asserted. Its two
        /// integers and its flag are passed but not checked.
        /// </summary>
        [Fact]
        public void MainReportDematReconSummary_GetDataForDematReconSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForDematReconSummary(4711, From, To, "QvBranc", 1, 1, false, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc");
        }

        /// <summary>
        /// Demat reconciliation details with three dates and type 3: the firm, both range dates and
        /// the branch are asserted.
        /// </summary>
        [Fact]
        public void MainReportDematReconDetails_GetDataForDematReconDetails()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForDematReconDetails(4711, From, To, From, "QvBranc", 3, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc");
        }

        /// <summary>
        /// The nominee register runs first with every filter set, then with firm 0 and blank
        /// filters to check the guardian relation join.
        /// </summary>
        [Fact]
        public void MainReportNomineeRegister_ReportNomineeRegData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().ReportNomineeRegData(4711, From, To, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, "Y", 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "QvUsern");
            StandInServer.Reset();
            // Even with firm 0 and nothing filtered, guardian rows must be outer-joined to
            // TBLCDSLNOMINEERELATION on the relation code.
            new MainReport().ReportNomineeRegData(0, From, To, "", "", false, "", "", false, "", false, false, "Y", 1, "N", "2026-2027", "QvUsern", ref lcError);
            AssertSql("where TBLCDSLCUSTNMGUARDIAN.crelationcode  = TBLCDSLNOMINEERELATION.crelationcode (+)");
        }

        /// <summary>
        /// The POA register takes its client list already quoted and bracketed. The two ids must
        /// come out quoted and comma-separated, with no space between them.
        /// </summary>
        [Fact]
        public void MainReportPoaAndUccRegisters_ReportPOARegData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().ReportPOARegData(4711, From, To, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "('1201090000000011','1201090000000012')", true, 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "'1201090000000011','1201090000000012'", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// The single BO lookup by one code: the firm, the date range, the code, the year label and
        /// the login must all appear.
        /// </summary>
        [Fact]
        public void MainReportPoaAndUccRegisters_GetBoSingle()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetBoSingle(4711, From, To, "QvCode", "Y", "2026-2027", "QvLogin", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvCode", "2026-2027", "QvLogin");
        }

        /// <summary>
        /// In the UCC register, both the client list and the CM list are passed bracketed and
        /// quoted. The CM list's flag is false, yet both lists must still appear quoted in the SQL.
        /// </summary>
        [Fact]
        public void MainReportPoaAndUccRegisters_ReportUCCRegData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().ReportUCCRegData(4711, From, To, "N", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "('1201090000000011','1201090000000012')", true, "('CM1','CM2')", false, "Y", 1, "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "'1201090000000011','1201090000000012'", "'CM1','CM2'", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// The pledge client list for one client id: every argument value must appear in the SQL.
        /// </summary>
        [Fact]
        public void MainReportPoaAndUccRegisters_GetSingleClientListForClPledge()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetSingleClientListForClPledge(4711, "1201090000000011", From, To, "Y", "2026-2027", "Qvuser", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "01/04/2026", "30/09/2026", "2026-2027", "Qvuser");
        }

        /// <summary>
        /// The client transaction statement returns six named tables, and the answered row is read
        /// from the holding-note table. The PAN id and the in ('QA1','QB2') clause must reach the
        /// SQL.
        /// </summary>
        [Fact]
        public void MainReportClientTransactionStatementData_GetDataForClientTranStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            var loResult = new MainReport().GetDataForClientTranStReport(4711, "Preview", From, To, "QvcBran", "QvcGrou", "QvcFami", "QvcFami", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, false, From, 1, false, From, 1, false, false, false, false, false, false, false, "2026-2027", From, To, "QvPanId", false, "A", "PanWiseTranHolding", false, "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLREPORTNoteHold", "TBLCDSLREPORTNoteTran", "TblClientList", "TblHold", "TblMain", "TblTran" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLREPORTNoteHold"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvcBran", "QvcGrou", "QvcFami", "1201090000000011", "1201090000000099", "in ('QA1','QB2')", "QvPanId");
        }

        /// <summary>
        /// The same PanWiseTranHolding call must also send the transaction column list that renames
        /// a.mainflag to nmainflag.
        /// </summary>
        [Fact]
        public void MainReportClientTransactionQueryWithNoHolding_ClientTranstquery_ViaGetDataForClientTranStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            new MainReport().GetDataForClientTranStReport(4711, "Preview", From, To, "QvcBran", "QvcGrou", "QvcFami", "QvcFami", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, false, From, 1, false, From, 1, false, false, false, false, false, false, false, "2026-2027", From, To, "QvPanId", false, "A", "PanWiseTranHolding", false, "QvUsern", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("a.nflag ,a.ctransactiontypedata,a.ndrnnumber,a.mainflag as nmainflag,");
        }

        /// <summary>
        /// That call must also list the branch, family and closing-rate tables together in one FROM
        /// part.
        /// </summary>
        [Fact]
        public void MainReportClientHoldingQuery_Clientholdingquery_ViaGetDataForClientTranStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            new MainReport().GetDataForClientTranStReport(4711, "Preview", From, To, "QvcBran", "QvcGrou", "QvcFami", "QvcFami", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, false, From, 1, false, From, 1, false, false, false, false, false, false, false, "2026-2027", From, To, "QvPanId", false, "A", "PanWiseTranHolding", false, "QvUsern", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("tblcdslbrmast,TBLCDSLFAMILY,tblclosingrate ,");
            var loBill = new System.Text.StringBuilder();
            // Clientholdingquery is then called directly and writes its SQL into loBill. The
            // second StringBuilder is not inspected.
            new MainReport().Clientholdingquery(loBill, new System.Text.StringBuilder(), true, "", 4711L, "30/09/2026", "01/04/2026", 1, "Print", false, true, false, "", " Order By cclientboid ", "BILL", "2026-2027", "01/04/2026", false, "01/04/2026", "30/09/2026", false, 0, "01/04/2026", "30/09/2026", "Y", "Y");
            string lcBill = loBill.ToString();
            Assert.Contains("AS cclientaddress1", lcBill);
            // max(dholdingdate) must occur before the first "tblclosingrate as". If that text were
            // missing, IndexOf would return -1 and Substring would throw, so its presence is
            // required too.
            Assert.Contains("max(dholdingdate)", lcBill.Substring(0, lcBill.IndexOf("tblclosingrate as", StringComparison.Ordinal)));
        }

        /// <summary>
        /// The ExcNoHoldWithNoTran layout returns two tables, and the answered row is read from the
        /// note table.
        /// </summary>
        [Fact]
        public void MainReportExceptionalHolding_GetDataForExceptionalHoldReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cgetlastclrate", "Y"));
            string lcError = null;
            var loResult = new MainReport().GetDataForExceptionalHoldReport(4711, "QvcDest", "ExcNoHoldWithNoTran", From, To, "QvcBran", "QvcGrou", "QvcFami", "QvcFami", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, false, From, 1, false, From, 1, false, false, false, false, false, false, false, From, To, "A", "2026-2027", "QvFormN", false, "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLREPORTNote", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLREPORTNote"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvcBran", "QvcGrou", "QvcFami", "1201090000000011", "1201090000000099", "'QA1','QB2'");
        }

        /// <summary>
        /// With the ExcHoldWithAcOpen layout, the holding query must outer-join the back-office
        /// details on the firm number.
        /// </summary>
        [Fact]
        public void MainReportExceptionalHoldingQuery_ExceptionalClientholdingquery_ViaGetDataForExceptionalHoldReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cgetlastclrate", "Y"));
            string lcError = null;
            new MainReport().GetDataForExceptionalHoldReport(4711, "QvcDest", "ExcHoldWithAcOpen", From, To, "QvcBran", "QvcGrou", "QvcFami", "QvcFami", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, false, From, 1, false, From, 1, false, false, false, false, false, false, false, From, To, "A", "2026-2027", "QvFormN", false, "QvUsern", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+)");
        }

        /// <summary>
        /// Status C with AccountClosedTranHolding runs through the transaction statement builder,
        /// and the query must outer-join the POA holders on the client id.
        /// </summary>
        [Fact]
        public void MainReportClosedAccountLetter_GetClosongACDataForLetter_ViaGetDataForClientTranStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            new MainReport().GetDataForClientTranStReport(4711, "Preview", From, To, "QvcBran", "QvcGrou", "QvcFami", "QvcFami", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, false, From, 1, false, From, 1, false, false, false, false, false, false, false, "2026-2027", From, To, "QvPanId", false, "C", "AccountClosedTranHolding", false, "QvUsern", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("and TBLCDSLCLMAST.cclientboid = TBLCDSLBOPOAHOLDER.cclientboid(+)");
        }

        /// <summary>
        /// The transaction-holding list with status C: only the firm and the two range dates are
        /// asserted.
        /// </summary>
        [Fact]
        public void MainReportTransactionType_GetListForTranHoldReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForTranHoldReport(4711, "QvcDest", "C", "AccountClosedTranHolding", From, To, From, From, To, "1201090000000011", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// TransactionTypeData returns a DataSet holding only TblMain. Every text filter must
        /// appear in the SQL, and the family value is passed twice.
        /// </summary>
        [Fact]
        public void MainReportTransactionType_TransactionTypeData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().TransactionTypeData(4711, "QvCTRAN", From, To, "QvCFROM", "1201090000000011", "QvBranc", "QvFamil", "QvFamil", "QvGroup", "QvCDRCR", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblMain"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvCTRAN", "QvCFROM", "1201090000000011", "QvBranc", "QvFamil", "QvGroup", "QvCDRCR");
        }

        /// <summary>
        /// Profit and loss returns a credit table and a debit table, and the answered row is read
        /// from TblCredit.
        /// </summary>
        [Fact]
        public void MainReportProfitAndLoss_GetDataForProfitAndLoss()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForProfitAndLoss(4711, "2026-2027", From, To, "QvBranc", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TblCredit", "TblDebit" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblCredit"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "2026-2027", "01/04/2026", "30/09/2026", "QvBranc");
        }

        /// <summary>
        /// The combined trial balance returns the rows as a single table rather than a DataSet. The
        /// client id and the flags are passed but not asserted.
        /// </summary>
        [Fact]
        public void MainReportTrialBalance_GetCombineDataForTrialBalanceReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetCombineDataForTrialBalanceReport(4711, From, To, From, "2026-2027", "QvBranc", false, 1, "1201090000000011", "QvLogin", "Y", false, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "2026-2027", "QvBranc", "QvLogin");
        }

        /// <summary>
        /// GetDatadorrotroI with the branch-login flag false: the firm and both dates must appear.
        /// </summary>
        [Fact]
        public void MainReportAccountOpening_GetDatadorrotroI()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDatadorrotroI(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The books-not-issued report: besides the firm and the dates, its first part must bound
        /// dissuedon by the end date.
        /// </summary>
        [Fact]
        public void MainReportAccountOpening_GetDatadorrotroII()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDatadorrotroII(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
            // IndexOf looks for "union  select" with two spaces. If that text were missing,
            // Substring would throw, so the union is required as well.
            string lcFirstSelect = Last.CommandText.Substring(0, Last.CommandText.IndexOf("union  select", StringComparison.Ordinal));
            Assert.Contains("tblcdslclientchq.dissuedon  <= to_date('30/09/2026'", lcFirstSelect);
        }

        /// <summary>
        /// The bill main zoom with a bill number, three date texts, a client id and CLLVL: each of
        /// the distinct values must appear.
        /// </summary>
        [Fact]
        public void MainReportBillMainZoom_BillMainZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().BillMainZoom(4711, "QvBilln", "01/04/2026", "01/04/2026", "30/09/2026", "1201090000000011", "CLLVL", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBilln", "01/04/2026", "30/09/2026", "1201090000000011");
        }

        /// <summary>
        /// The bill detail zoom for one client, with two integers and a date range given as text.
        /// </summary>
        [Fact]
        public void MainReportBillDetailZoom_BillDetZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().BillDetZoom(4711, "1201090000000011", 1, 1, "01/04/2026", "30/09/2026", "CLLVL", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The zoom for voucher type JV returns a detail table and a main table, and the answered
        /// row is read from TblDet.
        /// </summary>
        [Fact]
        public void MainReportJournalCashBankZoom_JVCBMainZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().JVCBMainZoom(4711, "JV", "QvVouch", "QVCurre", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TblDet", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblDet"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "JV", "QvVouch", "QVCurre");
        }
    }
}
