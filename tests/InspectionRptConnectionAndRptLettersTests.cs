/*
 * Gives each report method of InspectionRptConnection and RptLetters one happy-path test.
 * StandInServer.Answer is called with an empty match text and one row, ANSWERCOL = ROW1. The
 * method runs for firm 4711 over the From and To of StandInTest, and the test checks that lcError
 * reads OK, that the row comes back, and that the firm, dates, codes and ranges passed in appear
 * in the SQL. Methods that return a DataSet are also checked for their table names, with the row
 * read from the first table listed.
 */
using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The jobs of InspectionRptConnection.cs and of the RptLetters files, each test named after its file.</summary>
    public class InspectionRptConnectionAndRptLettersTests : StandInTest
    {
        /// <summary>
        /// Covers the generic alert parameter path and, after Reset, the FIU_2374 closing alert.
        /// Both go through the same GetFIUAlertData call with a different alert name and band
        /// value.
        /// </summary>
        [Fact]
        public void InspectionRptConnection_GetFIUAlertData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Alertparametrs with a band of 1 must return the answered row and put firm 4711 into
            // its query.
            var loResult = new InspectionRptConnection().GetFIUAlertData(4711, From, To, "Alertparametrs", 1m, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711");

            // Accounts closed within 90 days: the days from opening to closing, with no month count added.
            StandInServer.Reset();
            new InspectionRptConnection().GetFIUAlertData(4711, From, To, "FIU_2374", 90m, ref lcError);
            // The regex needs the whole-day span from opening to closing date twice: once selected
            // as ndays and once as the <= 90 filter. An account closed 30 days after opening
            // passes, one closed 91 days after does not.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Sql, @"trunc\(trunc\(tblcdslcldetails.daccountclosingdate\) -\s+tblcdslcldetails.daccountopeningdate\) (as ndays|<= 90)").Count);
        }

        [Fact]
        public void InspectionRptConnection_GetDataForFiudata()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Branch, group and family range go in as plain strings. Each Qv value must reach the
            // SQL together with both dates, expected as 01/04/2026 and 30/09/2026.
            var loResult = new InspectionRptConnection().GetDataForFiudata(4711, From, To, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM");
        }

        [Fact]
        public void InspectionRptConnection_GeneratedAMCReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Only the firm and both dates are checked. The integer and flag arguments are held at
            // a single value and are not varied here.
            var loResult = new InspectionRptConnection().GeneratedAMCReport(4711, From, To, 1, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void InspectionRptConnection_GetDataForIncomeTransaction()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new InspectionRptConnection().GetDataForIncomeTransaction(4711, From, To, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", 1, 1, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM");
        }

        [Fact]
        public void InspectionRptConnection_GetDataForBSDAHolding()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Only the From date 01/04/2026 is expected, so this test does not require the To date
            // to appear in the holding query. The branch, group and family values must all appear.
            var loResult = new InspectionRptConnection().GetDataForBSDAHolding(4711, From, To, 1, false, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", 1, 1, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM");
        }

        [Fact]
        public void RptLetters_GetRTADematSetupDataset()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Every filter is on: id range 1001 to 1001, the RTA name range, the DRN range given
            // as text 1001 to 1099, and the list (1,2). The expected 1,2 shows the parentheses are
            // taken off before the list is used.
            var loResult = new RptLetters().GetRTADematSetupDataset(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1001", "1099", true, "(1,2)", "Alpha", "N", false, "Y", From, To, "Digital", ref lcError);
            Assert.Equal("OK", lcError);
            // The DataSet must hold exactly TblAuthSign and TblMain as TableNames reports them.
            // The answered row is read from TblAuthSign.
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QlcRtaN", "1001", "1099", "1,2", "01/04/2026", "30/09/2026");

            // The same object asked again hands back this call's rows, not the earlier call's.
            var loLetters = new RptLetters();
            // The first call on loLetters runs before Reset and the second after a new ROW2
            // answer. Getting ROW2 back shows each call builds its own DataSet instead of handing
            // back rows kept on the object.
            loLetters.GetRTADematSetupDataset(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1001", "1099", true, "(1,2)", "Alpha", "N", false, "Y", From, To, "Digital", ref lcError);
            StandInServer.Reset();
            StandInServer.Answer("", Row("ANSWERCOL", "ROW2"));
            Assert.Equal("ROW2", loLetters.GetRTADematSetupDataset(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1001", "1099", true, "(1,2)", "Alpha", "N", false, "Y", From, To, "Digital", ref lcError).Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
        }

        [Fact]
        public void RptLetters_GetRTADematRejectionListSingleData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Takes only the firm and the dates, so those three values are all the SQL is checked
            // for.
            var loResult = new RptLetters().GetRTADematRejectionListSingleData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLetters_GetRTADematRejectionListSingleDrnData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DRN value 1001 is passed in, but only the firm and both dates are checked in the
            // SQL.
            var loResult = new RptLetters().GetRTADematRejectionListSingleDrnData(4711, From, To, 1001L, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaDematRejection_GetRTADematRejectionDataset()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Same filters as the setup report, but QlcPrin goes in the slot where the setup test
            // passed Y. The DataSet shape and the answered row are checked the same way.
            var loResult = new RptLetters().GetRTADematRejectionDataset(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1001", "1099", true, "(1,2)", "Alpha", "N", false, "QlcPrin", From, To, "Digital", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QlcRtaN", "1001", "1099", "1,2", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaDematRejection_GetRTADematRejectionFollowListSingleData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The follow-up list takes only firm and dates, like the plain rejection list.
            var loResult = new RptLetters().GetRTADematRejectionFollowListSingleData(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaDematRejection_GetRTADematRejectionFollowListSingleDrnData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DRN 1001 is passed but not checked; only the firm and both dates must appear.
            var loResult = new RptLetters().GetRTADematRejectionFollowListSingleDrnData(4711, From, To, 1001L, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaDematRejectionFollowAndWelcome_GetRTADematRejectionFollowDataset()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Here the list is given without parentheses as 1001,1002 and must come out inside in
            // (1001,1002).
            var loResult = new RptLetters().GetRTADematRejectionFollowDataset(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1001", "1099", true, "1001,1002", "Alpha", "N", false, "QlcPrin", From, To, "Digital", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QlcRtaN", "1001", "1099", "in (1001,1002)", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaDematRejectionFollowAndWelcome_GetReportDataForWelcomeLetterData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The client list QA1,QB2 must be quoted item by item as in ('QA1','QB2'). Both pairs
            // of 16-digit client codes must appear alongside branch, group and family.
            var loResult = new RptLetters().GetReportDataForWelcomeLetterData(4711, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "QA1,QB2", false, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, From, To, 1, false, "QvFianc", "QvUser", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "in ('QA1','QB2')", "1201090000000011", "1201090000000099");
        }

        [Fact]
        public void RptLettersWelcomeLetterClients_GetClientListForWelcomeLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Firm and dates are checked with the financial-year text and user name held fixed.
            var loResult = new RptLetters().GetClientListForWelcomeLetter(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersAccountOpeningLetter_GetReportDataForAccountOpeningLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // lcError need only start with OK. This report returns four tables, and the answered
            // row is read from TBLCDSLBOPOA, the first listed.
            var loResult = new RptLetters().GetReportDataForAccountOpeningLetter(4711, From, To, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, "C", "N", "Y", "QvLogin", "2026-2027", false, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLBOPOA", "TBLCDSLCOMPANYAuthSign", "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLBOPOA"].Rows[0]["ANSWERCOL"]);
            // Besides the ranges and the quoted list, the login name and the financial-year text
            // 2026-2027 must both be in the SQL.
            AssertSql("4711", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "'QA1','QB2'", "QvLogin", "2026-2027");
        }

        [Fact]
        public void RptLettersAccountOpeningAndClosingLists_GetClientListForAccountOpeningLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Passing C as the list type and Y as the flag, the login name and financial-year text
            // must reach the SQL with both dates.
            var loResult = new RptLetters().GetClientListForAccountOpeningLetter(4711, From, To, "C", "2026-2027", "Y", "QvLogin", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "2026-2027", "QvLogin");
        }

        [Fact]
        public void RptLettersAccountOpeningAndClosingLists_GetClientListForNoticeForCLoseLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The notice-for-close list takes the same inputs as the welcome list and is checked
            // for firm and dates.
            var loResult = new RptLetters().GetClientListForNoticeForCLoseLetter(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersCommonLetter_GetClientListForCommonLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The common letter list is checked only for firm and dates.
            var loResult = new RptLetters().GetClientListForCommonLetter(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersCommonLetter_GetDataForCommonLetterData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Besides the client ranges, quoted code list, branch, group and family, the extra
            // group code must appear as an equality, cextragrcode = 'QvEXTRA'.
            var loResult = new RptLetters().GetDataForCommonLetterData(4711, From, To, false, null, "2026-2027", 1, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, "QvBranc", "QvGroup", "QvFromF", "QvToFam", "QvEXTRA", 1, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "1201090000000099", "in ('QA1','QB2')", "QvBranc", "QvGroup", "QvFromF", "QvToFam", "cextragrcode = 'QvEXTRA'");
        }

        [Fact]
        public void RptLettersCommonLetter_GetClientListForDISLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DIS letter list is checked for firm and both dates.
            var loResult = new RptLetters().GetClientListForDISLetter(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaRematLetters_GetDataForRTARematSetupLetterdata()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The remat setup letter takes the same RTA filters as the demat setup report, with an
            // integer sort argument in place of the sort text, and must yield the same two tables.
            var loResult = new RptLetters().GetDataForRTARematSetupLetterdata(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1001", "1099", true, "(1,2)", 1, "N", false, From, To, "Digital", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QlcRtaN", "1001", "1099", "1,2", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaRematLetters_GetRTAListForRTARematRejectionLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The remat rejection RTA list takes only firm and dates.
            var loResult = new RptLetters().GetRTAListForRTARematRejectionLetter(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaRematLetters_GetRRNForRTARematRejectionLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The RTA id 1001 is passed but only the firm and dates are checked.
            var loResult = new RptLetters().GetRRNForRTARematRejectionLetter(4711, From, To, 1001L, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersClientDestatRejectionAndRematClose_GetDataForClientRematCloseLetterData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Besides the client ranges, quoted list and DRN range, the output mode text Digital
            // itself must appear in the SQL.
            var loResult = new RptLetters().GetDataForClientRematCloseLetterData(4711, true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", "1001", "1099", 1, From, To, false, "2026-2027", "QvUsern", "Digital", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "1201090000000099", "in ('QA1','QB2')", "1001", "1099", "01/04/2026", "30/09/2026", "Digital");
        }

        [Fact]
        public void RptLettersClientDestatRejectionAndRematClose_GetBoSingleClientDestatRejection()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The two flags are both false here, and only firm and dates are checked.
            var loResult = new RptLetters().GetBoSingleClientDestatRejection(4711, From, To, false, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersClientDestatRejectionAndRematClose_GetSingleDrnClientDestatRejection()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DRN 1001 and both flags are passed, but the SQL is checked only for firm and
            // dates.
            var loResult = new RptLetters().GetSingleDrnClientDestatRejection(4711, From, To, 1001L, false, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersClientDestatSetup_GetDataClientDestatRejectionData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DRF number QvDrfNo, the DRN range and the quoted client list must all reach the
            // SQL. Dates are not among the expected fragments.
            var loResult = new RptLetters().GetDataClientDestatRejectionData(4711, true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", "1001", "1099", 1, From, To, "QvDrfNo", false, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "1201090000000099", "'QA1','QB2'", "1001", "1099", "QvDrfNo");
        }

        [Fact]
        public void RptLettersClientDestatSetup_GetBoSingleClientDestatSetup()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The destat setup client list is checked for firm and both dates.
            var loResult = new RptLetters().GetBoSingleClientDestatSetup(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersClientDestatSetup_GetSingleDrnClientDestatSetup()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DRN 1001 is passed but not checked in the SQL.
            var loResult = new RptLetters().GetSingleDrnClientDestatSetup(4711, From, To, 1001L, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaDestatRejectionAndPending_GetDataRTADestateRejectLetterdata()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The reject letter takes the RTA filters with QlcPrin in the print slot and must
            // return the same two tables.
            var loResult = new RptLetters().GetDataRTADestateRejectLetterdata(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1001", "1099", true, "(1,2)", 1, "N", "QlcPrin", false, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QlcRtaN", "1001", "1099", "1,2", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersRtaDestatRejectionAndPending_GetRTADestatPendingListSingleData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // This method takes no dates, so only the firm is checked.
            var loResult = new RptLetters().GetRTADestatPendingListSingleData(4711, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711");
        }

        [Fact]
        public void RptLettersRtaDestatRejectionAndPending_GetRTADestatPendListSingleDrnData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new RptLetters().GetRTADestatPendListSingleDrnData(4711, 1001L, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            // The firm and DRN are checked as full comparisons on tblcdslphysicaltodestatdet. The
            // two spaces after = before 1001 are part of the expected text, so a spacing change in
            // the SQL fails this test.
            AssertSql("tblcdslphysicaltodestatdet.nfirmnumber = 4711", "tblcdslphysicaltodestatdet.ndrnnumber =  1001");
        }

        [Fact]
        public void RptLettersDestatRtaPendingAndDematClientRejection_GetReportDestatRTAPendingdataset()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // With the date-range switch off, the age is counted from To, so 30/09/2026 is the one
            // date expected even though From is also passed as the age date. This matches the
            // Print cases in the rule tests.
            var loResult = new RptLetters().GetReportDestatRTAPendingdataset(4711, true, 1001L, 1001L, true, "QlcRtaN", "QlcRtaN", "1,2", true, "1001", "1099", "Alpha", "N", false, false, From, To, From, 1, "Digital", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QlcRtaN", "1,2", "1001", "1099", "30/09/2026");
        }

        [Fact]
        public void RptLettersDestatRtaPendingAndDematClientRejection_GetBoSingleForDematClientRejection()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // Checked for firm and dates with the flag false.
            var loResult = new RptLetters().GetBoSingleForDematClientRejection(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersDestatRtaPendingAndDematClientRejection_GetDRNDetailsForDematClientRejection()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The DRN 1001 is passed but only firm and dates are checked.
            var loResult = new RptLetters().GetDRNDetailsForDematClientRejection(4711, From, To, 1001L, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        [Fact]
        public void RptLettersDematSetupAndClientRejection_GetDematClientRejectionData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The client list is given already quoted and in parentheses, as this method requires,
            // and must appear without the parentheses. The DRF list 'D1','D2' is used as given,
            // and lcError need only start with OK.
            var loResult = new RptLetters().GetDematClientRejectionData(4711, true, "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "('1201090000000011','1201090000000012')", From, To, "1001", "1099", 1, "'D1','D2'", false, false, false, "2026-2027", "QvUsern", "Digital", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TblAuthSign", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblAuthSign"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "1201090000000099", "'1201090000000011','1201090000000012'", "1001", "1099", "'D1','D2'", "Digital");
        }

        [Fact]
        public void RptLettersDematSetupAndClientRejection_GetBoSingleClientDematSetupLetter()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            // The demat setup single-client list is checked for firm and both dates.
            var loResult = new RptLetters().GetBoSingleClientDematSetupLetter(4711, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }
    }
}
