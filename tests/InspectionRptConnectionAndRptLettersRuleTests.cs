/*
 * Checks the input rules of RptLetters and InspectionRptConnection. Each test calls a report
 * method against StandInServer and inspects three things: the SQL text it produced, the lcError
 * message it handed back, and whether StandInServer.Commands shows that any command was sent.
 * Tests that make several calls use StandInServer.Reset between them, so the checks that follow
 * look at the later call. The cases cover how RTA id, client and DRF lists are rebuilt and quoted,
 * range checks that stop a report before any query, the Digital versus Print output switch,
 * database failures, and filters whose exact SQL shape matters.
 */
using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The rules, branches and error paths under the jobs of InspectionRptConnection and RptLetters.</summary>
    public class InspectionRptConnectionAndRptLettersRuleTests : StandInTest
    {
        /// <summary>
        /// Calls GetRTADematSetupDataset for firm 4711 with the id range and other filters off and
        /// the RTA id list switched on. Only the list text, sort option and output mode vary
        /// between callers. lcError is passed by ref so the caller can read the message the report
        /// set.
        /// </summary>
        private static DataSet RtaDematSetup(string lcUdsRtas, string lcSortOption, string vReportoutput, ref string lcError)
        {
            return new RptLetters().GetRTADematSetupDataset(4711, false, null, null, false, null, null, null, null, true, lcUdsRtas, lcSortOption, "N", false, "Y", From, To, vReportoutput, ref lcError);
        }

        [Fact]
        public void RtaIdLists_AreRebuiltAsNumbers_AndAMalformedListStopsTheReport()
        {
            string lcError = null;
            // The list has parentheses, a quoted id, spaces and trailing empty items. The expected
            // clause is in (12,7): quotes, blanks and empty items are dropped and each id is
            // written as a bare number.
            RtaDematSetup("( '12', 7 ,, )", "Alpha", "Print", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("TBLCDSLRTAMAST.nrtaid  in (12,7)");

            StandInServer.Reset();
            // X7 is not a number, so the report returns null and lcError starts with ERROR. The
            // empty Commands shows the check happens before any query is sent.
            Assert.Null(RtaDematSetup("12,X7", "Alpha", "Print", ref lcError));
            Assert.StartsWith("ERROR", lcError);
            Assert.Empty(StandInServer.Commands);

            // The rejection report refuses 1,,2, which has an empty item between two ids, even
            // though the setup report above accepted trailing empty items. The pending report
            // refuses a quoted non-number. Both use the same message.
            Assert.Null(new RptLetters().GetRTADematRejectionDataset(4711, false, null, null, false, null, null, null, null, true, "1,,2", "Alpha", "N", false, "Y", From, To, "Print", ref lcError));
            Assert.Equal("Invalid RTA Id list", lcError);

            Assert.Null(new RptLetters().GetReportDestatRTAPendingdataset(4711, false, null, null, false, null, null, "1,'B'", true, null, null, "Alpha", "N", false, false, From, To, From, 1, "Print", ref lcError));
            Assert.Equal("Invalid RTA Id list", lcError);
            Assert.Empty(StandInServer.Commands);

            // The destat reject letter rebuilds its list the same way: ('3', 4,) becomes in (3,4).
            new RptLetters().GetDataRTADestateRejectLetterdata(4711, false, null, null, false, null, null, null, null, true, "('3', 4,)", 1, "N", "Y", false, From, To, ref lcError);
            AssertSql("TBLCDSLRTAMAST.nrtaid  in (3,4)");
        }

        [Fact]
        public void ClientAndDrfLists_QuoteEachCode_AndDoubleAQuoteInside()
        {
            string lcError = null;
            // The client list mixes a bare code with a quoted one holding a lone apostrophe. Each
            // item comes out single-quoted and the inner apostrophe is doubled, O'B to O''B, which
            // is how Oracle writes a quote inside a string literal. The DRF list D1,'D2' is quoted
            // the same way.
            new RptLetters().GetDataClientDestatRejectionData(4711, false, null, null, false, null, null, true, "(1201, 'O'B')", null, null, 1, From, To, "D1,'D2'", false, false, "2026-2027", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("Cclientboid in ('1201','O''B')", "cdrfnumber in ('D1','D2')");

            StandInServer.Reset();
            // Here the item already carries a doubled quote, and the expected text keeps O''B as
            // it is rather than doubling it again.
            new RptLetters().GetReportDataForAccountOpeningLetter(4711, From, To, null, null, null, null, null, null, false, null, null, false, "1201, 'O''B'", true, "C", "N", "Y", "OPR", "2026-2027", false, ref lcError);
            AssertSql("Cclientboid in ('1201','O''B')");

            StandInServer.Reset();
            // The operator name goes into the cOperator comparison with its apostrophe doubled.
            new RptLetters().GetClientListForWelcomeLetter(4711, From, To, true, "2026-2027", "O'Neil", ref lcError);
            AssertSql("cOperator='O''Neil'");
        }

        [Fact]
        public void RequiredLiteralLists_RejectAnUnquotedCode_BeforeAnyQuery()
        {
            string lcError = null;
            // GetDematClientRejectionData needs every list item already quoted. The bare X makes
            // it return null with a message naming RequireSqlLiterals, and no command is sent.
            DataSet loData = new RptLetters().GetDematClientRejectionData(4711, false, null, null, false, null, null, true, "('1201', X)", From, To, null, null, 1, null, false, false, false, "2026-2027", "OPR", "Print", ref lcError);
            Assert.Null(loData);
            Assert.Contains("RequireSqlLiterals", lcError);
            Assert.Empty(StandInServer.Commands);

            // With every item quoted, the list appears exactly as written, spaces included. The
            // DRN range closes with <= 9 and the DRF list 'D1' is used as given. lcError only has
            // to start with OK.
            new RptLetters().GetDematClientRejectionData(4711, false, null, null, false, null, null, true, "('1201', 'O''B')", From, To, "5", "9", 1, "'D1'", false, false, false, "2026-2027", "OPR", "Print", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("('1201', 'O''B')", "<= 9 )", "'D1'");
        }

        [Fact]
        public void RtaIdRange_FromAboveTo_IsRefusedWithItsMessage()
        {
            string lcError = null;
            // With the id range switched on, a From id of 9 above a To id of 3 is refused with
            // this exact message text.
            Assert.Null(new RptLetters().GetRTADematRejectionFollowDataset(4711, true, 9, 3, false, null, null, null, null, false, null, "Alpha", "N", false, "Y", From, To, "Print", ref lcError));
            Assert.Equal("From RTA Id Can not be less than To RTA Id", lcError);

            // A null From id with the range on is refused as blank. Commands stays empty across
            // both refusals.
            Assert.Null(new RptLetters().GetRTADematSetupDataset(4711, true, null, 3, false, null, null, null, null, false, null, "Alpha", "N", false, "Y", From, To, "Print", ref lcError));
            Assert.Equal("From RTA Id Can not be Blank", lcError);
            Assert.Empty(StandInServer.Commands);
        }

        [Fact]
        public void DigitalOutput_KeepsOnlyRtasWithAnEmail_AndTheSortOptionOrdersTheLetters()
        {
            string lcError = null;
            // The two runs differ only in output mode and sort option. Digital adds a filter on
            // crtaemail being not null and Print leaves it out, while Alpha and Code must yield
            // different order by clauses.
            new RptLetters().GetRTADematRejectionDataset(4711, false, null, null, false, "", "", "", "", false, "", "Alpha", "N", false, "Y", From, To, "Digital", ref lcError);
            // Sql is copied before Reset so the Digital query can still be compared with the Print
            // run.
            string lcDigital = Sql;
            StandInServer.Reset();
            new RptLetters().GetRTADematRejectionDataset(4711, false, null, null, false, "", "", "", "", false, "", "Code", "N", false, "Y", From, To, "Print", ref lcError);
            Assert.Contains("TBLCDSLRTADET.crtaemail is not null", lcDigital);
            Assert.DoesNotContain("crtaemail is not null", Sql);
            Assert.NotEqual(OrderBy(lcDigital), OrderBy(Sql));
        }

        private static string OrderBy(string lcSql)
        {
            // Returns everything from the last order by, matched ignoring case, to the end of the
            // text. The query passed in is expected to contain an order by.
            return lcSql.Substring(lcSql.LastIndexOf("order by", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void DatabaseFailure_RethrowsOrReturnsNull_WithTheQueryWhenAsked()
        {
            // StandInServer is set to fail on the tblcdslparameter query with ORA-00942.
            StandInServer.Fail("from tblcdslparameter", "ORA-00942: table or view does not exist");
            string lcError = null;
            // With the last argument true, GetFIUAlertData lets the exception out carrying the
            // Oracle text. lcError still gets the Error : prefix, the failing query under Query :
            // and therefore the firm number 4711 inside it.
            var loError = Assert.Throws<StandInException>(() => new InspectionRptConnection().GetFIUAlertData(4711, From, To, "Alertparametrs", 5m, ref lcError, true));
            Assert.Contains("ORA-00942", loError.Message);
            Assert.StartsWith("Error : ", lcError);
            Assert.Contains("Query : ", lcError);
            Assert.Contains("4711", lcError);

            StandInServer.Fail("from TBLCDSLCLMAST", "ORA-00942: table or view does not exist");
            // GetClientListForWelcomeLetter returns null instead and names itself in lcError.
            Assert.Null(new RptLetters().GetClientListForWelcomeLetter(4711, From, To, false, "2026-2027", "OPR", ref lcError));
            Assert.Contains("GetClientListForWelcomeLetter", lcError);

            StandInServer.Fail("TBLCDSLPHYSICALTODEMAT", "ORA-00942: table or view does not exist");
            // The demat setup report also returns null when its TBLCDSLPHYSICALTODEMAT query
            // fails, with lcError starting ERROR.
            Assert.Null(new RptLetters().GetRTADematSetupDataset(4711, false, null, null, false, null, null, null, null, false, "", "Alpha", "N", false, "Y", From, To, "Print", ref lcError));
            Assert.StartsWith("ERROR", lcError);
        }

        [Fact]
        public void RtaRematSetupLetter_RefusesFromAboveToOrAZeroId_AndSendsAnAscendingRange()
        {
            string lcError = null;
            // With the range on, 101 to 102 becomes two bounds on nrtaid, >= 101 and <= 102.
            new RptLetters().GetDataForRTARematSetupLetterdata(4711, true, 101L, 102L, false, null, null, null, null, false, "", 1, "N", false, From, To, "Print", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("TBLCDSLRTAMAST.nrtaid >= 101", "TBLCDSLRTAMAST.nrtaid <= 102");

            StandInServer.Reset();
            // Swapping the ends is refused with the same message the follow-up report uses.
            Assert.Null(new RptLetters().GetDataForRTARematSetupLetterdata(4711, true, 102L, 101L, false, null, null, null, null, false, "", 1, "N", false, From, To, "Print", ref lcError));
            Assert.Equal("From RTA Id Can not be less than To RTA Id", lcError);
            // A zero From id is refused too, and neither refusal sends a command.
            Assert.Null(new RptLetters().GetDataForRTARematSetupLetterdata(4711, true, 0L, 101L, false, null, null, null, null, false, "", 1, "N", false, From, To, "Print", ref lcError));
            Assert.Empty(StandInServer.Commands);
        }

        /// <summary>
        /// Each row gives the RTA-in-address flag, the date-range and setup-date switches, and the
        /// date the age must be counted from. In all four rows the date depends only on
        /// lbDateRange: true takes the extra DateTime 15/10/2026, false takes To, shown as
        /// 30/09/2026.
        /// </summary>
        [Theory]
        [InlineData("N", true, false, "15/10/2026")]
        [InlineData("N", false, true, "30/09/2026")]
        [InlineData("Y", true, true, "15/10/2026")]
        [InlineData("Y", false, false, "30/09/2026")]
        public void DestatPendingLetter_CountsTheAgeOnceFromTheDateOfTheModeAsked(string lcRtaIsInAddress, bool lbDateRange, bool lbSetupDate, string lcAgeDate)
        {
            string lcError = null;
            new RptLetters().GetReportDestatRTAPendingdataset(4711, false, null, null, false, null, null, null, false, null, null, "Alpha", lcRtaIsInAddress, lbDateRange, lbSetupDate, From, To, new DateTime(2026, 10, 15), 30, "Print", ref lcError);
            Assert.Equal("OK", lcError);
            // The regex finds each nage expression, the rounded day count from the given date back
            // to dentrydate minus one. For example, an entry dated 10/10/2026 against 15/10/2026
            // gives ROUND(5) - 1 = 4. Group 1 is what precedes ROUND and group 2 is the date.
            var laAges = System.Text.RegularExpressions.Regex.Matches(Sql, @"(,|as nage)\s*ROUND\(\(to_date\('([^']*)', 'dd/MM/yyyy'\) - tblcdslphysicaltodestat.dentrydate\)\) ?- ?1 as nage\s+from");
            // Exactly one match, preceded by a comma, means the age is computed once as a plain
            // select item and not nested inside another as nage.
            Assert.Single(laAges);
            Assert.Equal(",", laAges[0].Groups[1].Value);
            Assert.Equal(lcAgeDate, laAges[0].Groups[2].Value);
        }

        [Fact]
        public void DematClientRejection_ShowsTheLogRemark_AndFiltersTheCdslRejectionsOnTheirOwnColumns()
        {
            string lcError = null;
            // This run must build a case branch that tests whether the reject log remark Cremarks
            // is non-blank.
            new RptLetters().GetDematClientRejectionData(4711, false, null, null, false, null, null, false, null, From, To, "1001", "1099", 1, "'D1'", false, false, false, "2026-2027", "OPR", "Print", ref lcError);
            AssertSql("nvl(TBLCDSLDEMATREJECTLOG.Cremarks,' ')<>' ' then");

            StandInServer.Reset();
            // Setting the second of the three trailing flags switches to the CDSL rejection shape.
            // TBLCDSLPHYSICALTODEMAT leaves the query, the trimmed DRN range is applied to
            // TBLCDSLDEMATREJECT, and the DRF list is applied to TBLCDSLPHYSHARE.
            new RptLetters().GetDematClientRejectionData(4711, false, null, null, false, null, null, false, null, From, To, "1001", "1099", 1, "'D1'", false, true, false, "2026-2027", "OPR", "Print", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.DoesNotContain("TBLCDSLPHYSICALTODEMAT", Sql);
            AssertSql("Rtrim(ltrim(TBLCDSLDEMATREJECT.ndrnnumber)) >= 1001", "Rtrim(ltrim(TBLCDSLDEMATREJECT.ndrnnumber)) <= 1099", "TBLCDSLPHYSHARE.cdrfnumber in ('D1')");
        }

        [Fact]
        public void AccountOpeningLetterList_SelectsClosedClientsByTheirClosingDate()
        {
            string lcError = null;
            // CLS selects closed clients: From is compared with daccountclosingdate and no lower
            // bound is put on the opening date.
            new RptLetters().GetClientListForAccountOpeningLetter(4711, From, To, "CLS", "2026-2027", "N", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("TBLCDSLCLDETAILS.daccountclosingdate>=to_date('01/04/2026','dd/mm/yyyy')");
            Assert.DoesNotContain("daccountopeningdate>=", Sql);
        }

        [Fact]
        public void FiuAlerts_KeepToTheFirmAsked_AndFlagAConsiderationOutsideTheBandOnEitherSide()
        {
            string lcError = null;
            // FIU_2368 must limit rows to firm 4711 and must not compare against firm 1.
            new InspectionRptConnection().GetFIUAlertData(4711, From, To, "FIU_2368", 5m, ref lcError);
            AssertSql("where tblcdslclmast.nfirmnumber = 4711)");
            Assert.DoesNotContain("nfirmnumber = 1)", Sql);

            StandInServer.Reset();
            // FIU_2373 joins the parameter rows by firm with an Oracle (+) outer join and writes
            // the band of 5 as (5/100) on both sides of the value comparison.
            new InspectionRptConnection().GetFIUAlertData(4711, From, To, "FIU_2373", 5m, ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("tblcdsltrnhistorynew.nfirmnumber = clparameter.nfirmnumber(+)",
                "and (tblcdsltrnhistoryothers.nconsiderationamt * (5/100) < tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate    or tblcdsltrnhistoryothers.nconsiderationamt * (5/100) > tblcdsltrnhistorynew.nquantity * tblclosingrate.nclosingrate)");
        }

        [Fact]
        public void BsdaHolding_AppliesTheBranchGroupFamilyAndLoginFilters_InBothShapes()
        {
            // Both shapes of lbBsdaselect run, each after Reset, and each must carry the branch,
            // group, upper family and login filters with the values quoted as given.
            foreach (bool lbBsdaselect in new[] { false, true })
            {
                StandInServer.Reset();
                string lcError = null;
                new InspectionRptConnection().GetDataForBSDAHolding(4711, From, To, 1, lbBsdaselect, "BR1", "GR1", "F1", "F9", 0, 1, true, "2026-2027", "OPR", ref lcError);
                Assert.Equal("OK", lcError);
                AssertSql("TBLCDSLCLMAST.Cbranchcode = 'BR1'", "TBLCDSLCLMAST.CGROUPCODE = 'GR1'", "TBLCDSLCLMAST.Cfamilycode <= 'F9'", "tblCdslInetuser.cOperator='OPR'");
            }
        }
    }
}
