/*
 * Calls each MISReports report method shown here once against StandInServer and checks three
 * things. First, the status text left in lcError. Second, that the row answered by the server
 * comes back in the returned DataTable or DataSet. Third, that the firm number, dates and other
 * argument values turn up in the recorded SQL. Every test answers with a row holding ANSWERCOL =
 * ROW1, so reading that value back shows the result is the fetched data. DataSet results are also
 * checked for their exact table names. The expected status varies by method: exactly OK, text
 * starting with OK, null or empty.
 */
using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The jobs of the MISReports files and MISReportsClass.cs, each test named after its file.</summary>
    public class MISReportsTests : StandInTest
    {
        [Fact]
        public void MISReports_GetDataForExtrachg()
        {
            // The assertions below expect From and To to appear in the SQL as 01/04/2026 and
            // 30/09/2026; every test in this class matches that shape.
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MISReports().GetDataForExtrachg(4711, From, To, "QvBranc", "QvFamil", "1201090000000011", false, false, false, "2026-2027", "QvUsern", ref lcError);
            // Only the start of lcError is pinned to OK for this report, so any further text after
            // it does not fail the test.
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc", "QvFamil", "1201090000000011");
        }

        [Fact]
        public void MISReports_GetDataForCourier()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The client list arrives quoted and in parentheses, and the SQL is expected to hold
            // its inner part, 'C1','C2'.
            var loResult = new MISReports().GetDataForCourier(4711, From, To, true, "QvCouri", "QvCouri", true, "QvCouri", "QvCouri", true, "('C1','C2')", "QvDrfno", "QvDrfno", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvCouri", "'C1','C2'", "QvDrfno");
        }

        [Fact]
        public void MISReports_GetListForDrf()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DRF number is the only text filter and must appear exactly as given.
            var loResult = new MISReports().GetListForDrf(4711, From, To, "Qvdrfno", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "Qvdrfno");
        }

        [Fact]
        public void MISReportsDebitCreditAging_GetDataForDebitCreditAging()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Only the firm number, the From date, the current year and the previous year are
            // asserted. The twelve numeric arguments of 1 and the option texts are not checked
            // against the SQL.
            var loResult = new MISReports().GetDataForDebitCreditAging(4711, From, "2026-2027", 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, "QvBranc", "QvFamil", "QvDebit", "QvSelec", "QvAmoun", 1001, false, false, "QvPrevi", From, From, false, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "2026-2027", "QvPrevi");
        }

        [Fact]
        public void MISReportsDebitCreditAgingForThreeYears_GetDataForDebitCreditAgingFOR3year()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The option text Debitors is not asserted in the SQL, only the firm number and the
            // From date.
            var loResult = new MISReports().GetDataForDebitCreditAgingFOR3year(4711, From, "Debitors", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026");
        }

        [Fact]
        public void MISReportsDebitCreditAgingForThreeYears_GetListForDematRequesttype()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The request-type list reads category 25 of TBLCDSLGENCAT, and its where clause is
            // matched with its double space intact.
            var loResult = new MISReports().GetListForDematRequesttype(4711, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("from TBLCDSLGENCAT where NCATCD  = 25");
        }

        [Fact]
        public void MISReportsDematList_GetDataForMainDematList()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The status text Closed is itself expected somewhere in the SQL.
            var loResult = new MISReports().GetDataForMainDematList(4711, From, "Closed", 1, "Y", false, "QvUsern", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "Closed");
        }

        [Fact]
        public void MISReportsDematList_GetDataForDRFDematDetail()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // A single DRF detail is looked up by firm number and DRF number, and both must reach
            // the query.
            var loResult = new MISReports().GetDataForDRFDematDetail(4711, "QvDrfnu", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvDrfnu");
        }

        [Fact]
        public void MISReportsDestatRematRestatLists_GetDataForMainDeStatList()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The destat, remat and restat main lists take the same arguments. For all three, only
            // the firm number and the From date are asserted.
            var loResult = new MISReports().GetDataForMainDeStatList(4711, From, "Closed", 1, "QvExcel", false, "QvUsern", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026");
        }

        [Fact]
        public void MISReportsDestatRematRestatLists_GetDataForMainRematList()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The remat list must also end its status with OK at the start and hand back the
            // answered row.
            var loResult = new MISReports().GetDataForMainRematList(4711, From, "Closed", 1, "QvExcel", false, "QvUsern", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026");
        }

        [Fact]
        public void MISReportsDestatRematRestatLists_GetDataForMainRestatList()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The restat list follows the same checks as the two lists above.
            var loResult = new MISReports().GetDataForMainRestatList(4711, From, "Closed", 1, "QvExcel", false, "QvUsern", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026");
        }

        [Fact]
        public void MISReportsDematDestatRegister_GetDataForDematDestatReg()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Both client-range pairs and the list QA1,QB2 are passed, and the list must come out
            // with each code quoted as 'QA1','QB2'. The branch and family texts must also appear.
            var loResult = new MISReports().GetDataForDematDestatReg(4711, "DEMAT", From, To, true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", "QvBranc", "QvFamil", "QvFamil", false, false, false, false, false, "QvUsern", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "DEMAT", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "'QA1','QB2'", "QvBranc", "QvFamil");
        }

        [Fact]
        public void MISReportsDematDestatRegister_GetCertificateImageData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The certificate image lookup leaves lcError null on success instead of writing OK.
            var loResult = new MISReports().GetCertificateImageData(4711, From, 1, "QvFilen", ref lcError);
            Assert.Null(lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvFilen");
        }

        [Fact]
        public void MISReportsDematDestatRegister_GetDataForDigitalSTATUS()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Only the firm number and the two dates are checked for the digital status report;
            // the numeric option is not.
            var loResult = new MISReports().GetDataForDigitalSTATUS(4711, 1, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsDirectCdsl_GetDirectCDSLData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The S option and both numeric arguments are not asserted; only the firm number and
            // the dates are pinned.
            var loResult = new MISReports().GetDirectCDSLData(4711, From, To, 1, "S", 1, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsDpForms_GetDataForDPC2()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // With Y and the login QvLogin, the SQL must narrow tblCdslInetuser.cOperator to that
            // login, quoted exactly. Every branch, group, family and client bound and the quoted
            // list QA1,QB2 must appear as well.
            var loResult = new MISReports().GetDataForDPC2(4711, From, To, "2026-2027", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, "QvBoSta", 1, "Screen", "Y", "QvLogin", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "'QA1','QB2'", "tblCdslInetuser.cOperator='QvLogin'");
        }

        [Fact]
        public void MISReportsDpForms_GetBoDPC2Single()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The single-client form takes the year, client code and login directly, and each must
            // show in its SQL.
            var loResult = new MISReports().GetBoDPC2Single(4711, "2026-2027", "1201090000000011", "Y", "QvLogin", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "2026-2027", "1201090000000011", "QvLogin");
        }

        [Fact]
        public void MISReportsDpForms_GetDataForDPF()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // DPF takes only a firm number and a date range, and all three must reach the query.
            var loResult = new MISReports().GetDataForDPF(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsDpForms_GetDataForDPG1()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // DPG1 has the same three-argument shape as DPF and is checked the same way.
            var loResult = new MISReports().GetDataForDPG1(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsDpPerformance_GetDataForDpperformenceZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The zoom is asked for Accounts Opened, and the branch and family texts must appear
            // in the query built for it.
            var loResult = new MISReports().GetDataForDpperformenceZoom(4711, From, To, "QvBranc", "QvFamil", "QvFamil", "Accounts Opened", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc", "QvFamil");
        }

        [Fact]
        public void MISReportsDpPerformance_GetDataForDPT1()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // DPT1 is checked only for the firm number and the two dates.
            var loResult = new MISReports().GetDataForDPT1(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsExceptionalReport_GetDataForExceptionalreport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Only 30/09/2026 is asserted among the dates, not the From date. The branch, family
            // and group texts and the year must all reach the SQL.
            var loResult = new MISReports().GetDataForExceptionalreport(4711, "2026-2027", From, To, "QvBRANC", "QvFROMF", "QvTOFAM", "QvGROUP", To, "Ledger Debit Greater than", false, false, 1, false, "QUserNa", ref lcError, false);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "2026-2027", "30/09/2026", "QvBRANC", "QvFROMF", "QvTOFAM", "QvGROUP");
        }

        [Fact]
        public void MISReportsSuspendedIsinHolding_GetDataForSuspendedIsinHoldreport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The suspended holding report is asked for the single code 1201090000000011 as at
            // From, with its trailing flag false.
            var loResult = new MISReports().GetDataForSuspendedIsinHoldreport(4711, From, "1201090000000011", ref lcError, false);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "1201090000000011");
        }

        [Fact]
        public void MISReportsGstTaxPayable_GstTaxpayable()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // GST tax payable returns a DataSet of three named tables, and the answered row is
            // read back from TblEINVGST.
            var loResult = new MISReports().GstTaxpayable(4711, 1, From, To, "2026-2027", false, false, "QvUsern", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TblEINVGST", "TblGST", "TblJVINCOME" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblEINVGST"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsHighValueClientList_GetClientListForHighValue()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The high-value client list is narrowed by the single code passed after the firm
            // number.
            var loResult = new MISReports().GetClientListForHighValue(4711, "1201090000000011", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011");
        }

        [Fact]
        public void MISReportsHighValue_GetDataForHighValue()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // With every filter flag true, each range bound, the quoted client list and
            // INE002A01018 must all reach the SQL.
            var loResult = new MISReports().GetDataForHighValue(4711, 0, false, 1, From, To, "QvBranc", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", "INE002A01018", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc", "1201090000000011", "1201090000000099", "'QA1','QB2'", "INE002A01018");
        }

        [Fact]
        public void MISReportsHighValueOld_GetDataForHighValueold()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The older high-value method takes the same arguments and must produce the same
            // fragments.
            var loResult = new MISReports().GetDataForHighValueold(4711, 0, false, 1, From, To, "QvBranc", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", "INE002A01018", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc", "1201090000000011", "1201090000000099", "'QA1','QB2'", "INE002A01018");
        }

        [Fact]
        public void MISReportsHoldingPatternClient_GetDataForHoldingPatterClient()
        {
            // The answered row also carries cgetfacevalue and cGetlastclrate, so this one row
            // serves the parameter read that the holding reports make before their main query.
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            var loResult = new MISReports().GetDataForHoldingPatterClient(4711, "QvHoldT", From, From, false, false, "2026-2027", "QvUsern", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            // The expected case expression yields 0 when the total holding value is 0, so the
            // percentage is never computed over a zero total.
            AssertSql("4711", "01/04/2026", "case when holdingvalue.totalholdingvalue=0 then 0 else round(((clexposure.namount * 100)");
        }

        [Fact]
        public void MISReportsHoldingPatternClient_GetDataForHoldingPatterClientZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Only the firm number, the client code and the From date are checked; both numeric
            // arguments are not.
            var loResult = new MISReports().GetDataForHoldingPatterClientZoom(4711, "1201090000000011", 1, From, From, 1, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "01/04/2026");
        }

        [Fact]
        public void MISReportsHoldingPatternIsinAndImportBatch_GetDataForHoldingPatterIsinZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // INE002A01018 must reach the zoom query. The SQL must not list cisinshortname
            // directly before the holding quantity column.
            var loResult = new MISReports().GetDataForHoldingPatterIsinZoom(4711, "INE002A01018", From, From, 1, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "INE002A01018", "01/04/2026");
            Assert.DoesNotContain("cisinshortname, TBLCDSLBOHOLDINGNEW.nholdingqty", Sql);
        }

        [Fact]
        public void MISReportsHoldingPatternIsinAndImportBatch_GetDataForHoldingPatterIsin()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            // As with the client pattern, the answered row doubles as the parameter row, and the
            // zero-total guard must appear.
            var loResult = new MISReports().GetDataForHoldingPatterIsin(4711, "QvHoldT", From, From, false, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "case when holdingvalue.totalholdingvalue=0 then 0 else round(((clexposure.namount * 100)");
        }

        [Fact]
        public void MISReportsHoldingPatternIsinAndImportBatch_GetDataForImportBatch()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // A null date is accepted. Only the firm number is asserted, and lcError must still be
            // exactly OK.
            var loResult = new MISReports().GetDataForImportBatch(4711, 1, null, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711");
        }

        [Fact]
        public void MISReportsHoldingPatternIsinAndImportBatch_GetListForImportExport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The import or export type text QlcImpE must reach the list query together with both
            // dates.
            var loResult = new MISReports().GetListForImportExport(4711, From, To, "QlcImpE", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QlcImpE");
        }

        [Fact]
        public void MISReportsImportExport_GetDataForImportExport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The numeric option 1 and the Qcoptio text are not asserted; the type text and the
            // date range are.
            var loResult = new MISReports().GetDataForImportExport(4711, From, To, "QlcImpE", 1, "Qcoptio", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QlcImpE");
        }

        [Fact]
        public void MISReportsImportExport_GetDataForImportExportErrorDet()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The error detail is looked up by date, type text and file name, and all of them must
            // appear.
            var loResult = new MISReports().GetDataForImportExportErrorDet(4711, From, "QlcImpE", "QvCfile", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QlcImpE", "QvCfile");
        }

        [Fact]
        public void MISReportsImportExport_GetInstscanImageData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Like the certificate image lookup, this one leaves lcError null on success; only the
            // firm number is asserted.
            var loResult = new MISReports().GetInstscanImageData(4711, From, To, false, 1, ref lcError);
            Assert.Null(lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711");
        }

        [Fact]
        public void MISReportsMakerCheckerSummaryZoom_GetDataForSummaryMakercheckerZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Option 4 and the second From date are not asserted; the zoom SQL must carry the firm
            // number and both range dates.
            var loResult = new MISReports().GetDataForSummaryMakercheckerZoom(4711, From, To, 4, From, 1, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsModifiedClients_GetDataForModifyClient()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Only the firm number, the text filters and the range bounds are asserted here, not
            // the dates, the numeric arguments or the E option.
            var loResult = new MISReports().GetDataForModifyClient(4711, false, From, To, false, From, 1001, "QvcBran", "QvcFami", "QvcFami", "1201090000000011", "1201090000000099", 1001, "QvcStat", false, "QvUsern", "2026-2027", "E", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvcBran", "QvcFami", "1201090000000011", "1201090000000099", "QvcStat");
        }

        [Fact]
        public void MISReportsOnlineOffline_GetDataForOnLineOffLine()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The online and offline report fills six named tables, and BSEEQ must not appear as a
            // quoted literal anywhere in its SQL.
            var loResult = new MISReports().GetDataForOnLineOffLine(4711, From, To, 1, "S", "QvBRANC", "QvFROMF", "QvTOFAM", "QvGROUP", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "EarlyPayTable", "InterdepoTable", "MainTable", "NscclTable", "OffMrkTable", "OnMrkTable" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["EarlyPayTable"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBRANC", "QvFROMF", "QvTOFAM", "QvGROUP");
            Assert.DoesNotContain("'BSEEQ'", Sql);
        }

        [Fact]
        public void MISReportsPledge_GetDataForPledge()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // UnPledge is passed along with the branch, the family range and both dates. All of
            // these are asserted except the option itself.
            var loResult = new MISReports().GetDataForPledge(4711, "QvBranc", "QvFamil", "QvFamil", From, To, false, From, "UnPledge", false, "QvUsern", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "QvFamil", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsPledge_GetDataForPledgeZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The pledge zoom is checked for the firm number, the client code and the From date
            // only.
            var loResult = new MISReports().GetDataForPledgeZoom(4711, "1201090000000011", From, To, false, From, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "01/04/2026");
        }

        [Fact]
        public void MISReportsSmsEmailAndNetworth_GetClientListForAmcRefund()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The AMC refund list takes a further flag after lcError, passed false here, and must
            // carry the code and both dates.
            var loResult = new MISReports().GetClientListForAmcRefund(4711, From, To, "1201090000000011", false, "2026-2027", "QvUsern", ref lcError, false);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011");
        }

        [Fact]
        public void MISReportsSmsEmailAndNetworth_GetDataForNetworth()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Networth allows further text after OK in lcError; only the firm number and the date
            // are asserted.
            var loResult = new MISReports().GetDataForNetworth(4711, From, 1, 1, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026");
        }

        [Fact]
        public void MISReportsSmsEmailAndNetworth_GetListForDPSMSEmailSTATUS()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Two lookup tables, DPTable and SMSTable, come back in one DataSet, and the SQL must
            // read TBLCDSLSMSTYPE.
            var loResult = new MISReports().GetListForDPSMSEmailSTATUS(4711, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "DPTable", "SMSTable" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["DPTable"].Rows[0]["ANSWERCOL"]);
            AssertSql("FROM TBLCDSLSMSTYPE");
        }

        [Fact]
        public void MISReportsSmsEmailAndNetworth_GetDataForSMSSTATUS()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The SMS status and email transaction status reports take the same argument list.
            // Both must quote QA1,QB2 and carry the Qvnsmso text.
            var loResult = new MISReports().GetDataForSMSSTATUS(4711, "QvBranc", "QvFamil", "QvFamil", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, To, "1201090000000011", "Qvnsmso", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "QvFamil", "1201090000000011", "1201090000000099", "'QA1','QB2'", "01/04/2026", "30/09/2026", "Qvnsmso");
        }

        [Fact]
        public void MISReportsSmsEmailAndNetworth_GetClientListForSMSLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MISReports().GetClientListForSMSLetter(4711, From, To, "1201090000000011", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011");
        }

        [Fact]
        public void MISReportsSmsEmailAndNetworth_GetDataForEmailTranSTATUS()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // This report takes the same argument list as the SMS status report above and is
            // checked for the same fragments.
            var loResult = new MISReports().GetDataForEmailTranSTATUS(4711, "QvBranc", "QvFamil", "QvFamil", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", From, To, "1201090000000011", "Qvnsmso", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "QvFamil", "1201090000000011", "1201090000000099", "'QA1','QB2'", "01/04/2026", "30/09/2026", "Qvnsmso");
        }

        [Fact]
        public void MISReportsEmailStatusAndSubBrokerTracker_GetDataForEMAILSTATUS()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The client list has a space after its comma, which must be trimmed so each code is
            // quoted on its own inside in (...).
            var loResult = new MISReports().GetDataForEMAILSTATUS(4711, "QvBranc", "QvFamil", "QvFamil", true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "1201090000000011, 1201090000000012", From, To, "A", 1, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "QvFamil", "1201090000000011", "1201090000000099", "in ('1201090000000011','1201090000000012')", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsEmailStatusAndSubBrokerTracker_GetClientListForEmailLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The text Branch itself must appear in the query, beside the code and both dates.
            var loResult = new MISReports().GetClientListForEmailLetter(4711, From, To, "Branch", "1201090000000011", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "Branch", "1201090000000011");
        }

        [Fact]
        public void MISReportsEmailStatusAndSubBrokerTracker_GetDataForSubbrokertracker()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The tracker is checked for the branch text, the family text and both dates.
            var loResult = new MISReports().GetDataForSubbrokertracker(4711, "QvBranc", "QvFamil", "QvFamil", From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "QvFamil", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsSubBrokerTrackerZoom_GetDataForSubbrokertrackerZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The zoom returns credit and debit tables in one DataSet, and the answered row is
            // read back from CreditTable.
            var loResult = new MISReports().GetDataForSubbrokertrackerZoom(4711, "1201090000000011", From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "CreditTable", "DebitTable" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["CreditTable"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "01/04/2026", "30/09/2026");

            // The same object asked again hands back this call's rows, not the earlier call's.
            var loReports = new MISReports();
            loReports.GetDataForSubbrokertrackerZoom(4711, "1201090000000011", From, To, ref lcError);
            // Reset drops the ROW1 answer and the recorded commands, so the second call can only
            // return ROW2.
            StandInServer.Reset();
            StandInServer.Answer("", Row("ANSWERCOL", "ROW2"));
            Assert.Equal("ROW2", loReports.GetDataForSubbrokertrackerZoom(4711, "1201090000000011", From, To, ref lcError).Tables["CreditTable"].Rows[0]["ANSWERCOL"]);
        }

        [Fact]
        public void MISReportsSubBrokerTrackerZoom_GetDataForSubbrokertrackerSubZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The C option itself is not asserted. The code, the Qvccoun text and both dates must
            // appear.
            var loResult = new MISReports().GetDataForSubbrokertrackerSubZoom(4711, "1201090000000011", "Qvccoun", "Qvccoun", "C", From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "Qvccoun", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsSubBrokerTrackerZoom_GetDataForTranBreakupSubZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The bill number text must reach the breakup query along with the client code and the
            // date range.
            var loResult = new MISReports().GetDataForTranBreakupSubZoom(4711, From, To, "1201090000000011", 1, "QvBillN", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "QvBillN");
        }

        [Fact]
        public void MISReportsClass_getDestatDetails()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The MISReportsClass lookups take their dates as text and leave lcError empty, not
            // OK, on success.
            var loResult = new MISReports().getDestatDetails(4711, "01/04/2026", "30/09/2026", ref lcError);
            Assert.Equal("", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsClass_getRematDetails()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The remat lookup follows the same rule as getDestatDetails: empty lcError, with both
            // date texts written into the SQL.
            var loResult = new MISReports().getRematDetails(4711, "01/04/2026", "30/09/2026", ref lcError);
            Assert.Equal("", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void MISReportsClass_getRestatDetails()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The restat lookup is held to the same rule once more, on its own table.
            var loResult = new MISReports().getRestatDetails(4711, "01/04/2026", "30/09/2026", ref lcError);
            Assert.Equal("", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }
    }
}
