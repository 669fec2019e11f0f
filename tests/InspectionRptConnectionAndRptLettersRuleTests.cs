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
        private static DataSet RtaDematSetup(string lcUdsRtas, string lcSortOption, string vReportoutput, ref string lcError)
        {
            return new RptLetters().GetRTADematSetupDataset(4711, false, null, null, false, null, null, null, null, true, lcUdsRtas, lcSortOption, "N", false, "Y", From, To, vReportoutput, ref lcError);
        }

        [Fact]
        public void RtaIdLists_AreRebuiltAsNumbers_AndAMalformedListStopsTheReport()
        {
            string lcError = null;
            RtaDematSetup("( '12', 7 ,, )", "Alpha", "Print", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("TBLCDSLRTAMAST.nrtaid  in (12,7)");

            StandInServer.Reset();
            Assert.Null(RtaDematSetup("12,X7", "Alpha", "Print", ref lcError));
            Assert.StartsWith("ERROR", lcError);
            Assert.Empty(StandInServer.Commands);

            Assert.Null(new RptLetters().GetRTADematRejectionDataset(4711, false, null, null, false, null, null, null, null, true, "1,,2", "Alpha", "N", false, "Y", From, To, "Print", ref lcError));
            Assert.Equal("Invalid RTA Id list", lcError);

            Assert.Null(new RptLetters().GetReportDestatRTAPendingdataset(4711, false, null, null, false, null, null, "1,'B'", true, null, null, "Alpha", "N", false, false, From, To, From, 1, "Print", ref lcError));
            Assert.Equal("Invalid RTA Id list", lcError);
            Assert.Empty(StandInServer.Commands);

            new RptLetters().GetDataRTADestateRejectLetterdata(4711, false, null, null, false, null, null, null, null, true, "('3', 4,)", 1, "N", "Y", false, From, To, ref lcError);
            AssertSql("TBLCDSLRTAMAST.nrtaid  in (3,4)");
        }

        [Fact]
        public void ClientAndDrfLists_QuoteEachCode_AndDoubleAQuoteInside()
        {
            string lcError = null;
            new RptLetters().GetDataClientDestatRejectionData(4711, false, null, null, false, null, null, true, "(1201, 'O'B')", null, null, 1, From, To, "D1,'D2'", false, false, "2026-2027", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("Cclientboid in ('1201','O''B')", "cdrfnumber in ('D1','D2')");

            StandInServer.Reset();
            new RptLetters().GetReportDataForAccountOpeningLetter(4711, From, To, null, null, null, null, null, null, false, null, null, false, "1201, 'O''B'", true, "C", "N", "Y", "OPR", "2026-2027", false, ref lcError);
            AssertSql("Cclientboid in ('1201','O''B')");

            StandInServer.Reset();
            new RptLetters().GetClientListForWelcomeLetter(4711, From, To, true, "2026-2027", "O'Neil", ref lcError);
            AssertSql("cOperator='O''Neil'");
        }

        [Fact]
        public void RequiredLiteralLists_RejectAnUnquotedCode_BeforeAnyQuery()
        {
            string lcError = null;
            DataSet loData = new RptLetters().GetDematClientRejectionData(4711, false, null, null, false, null, null, true, "('1201', X)", From, To, null, null, 1, null, false, false, false, "2026-2027", "OPR", "Print", ref lcError);
            Assert.Null(loData);
            Assert.Contains("RequireSqlLiterals", lcError);
            Assert.Empty(StandInServer.Commands);

            new RptLetters().GetDematClientRejectionData(4711, false, null, null, false, null, null, true, "('1201', 'O''B')", From, To, "5", "9", 1, "'D1'", false, false, false, "2026-2027", "OPR", "Print", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("('1201', 'O''B')", "<= 9 )", "'D1'");
        }

        [Fact]
        public void RtaIdRange_FromAboveTo_IsRefusedWithItsMessage()
        {
            string lcError = null;
            Assert.Null(new RptLetters().GetRTADematRejectionFollowDataset(4711, true, 9, 3, false, null, null, null, null, false, null, "Alpha", "N", false, "Y", From, To, "Print", ref lcError));
            Assert.Equal("From RTA Id Can not be less than To RTA Id", lcError);
            Assert.Empty(StandInServer.Commands);
        }

        [Fact]
        public void DigitalOutput_KeepsOnlyRtasWithAnEmail_AndTheSortOptionOrdersTheLetters()
        {
            string lcError = null;
            new RptLetters().GetRTADematRejectionDataset(4711, false, null, null, false, "", "", "", "", false, "", "Alpha", "N", false, "Y", From, To, "Digital", ref lcError);
            string lcDigital = Sql;
            StandInServer.Reset();
            new RptLetters().GetRTADematRejectionDataset(4711, false, null, null, false, "", "", "", "", false, "", "Code", "N", false, "Y", From, To, "Print", ref lcError);
            Assert.Contains("TBLCDSLRTADET.crtaemail is not null", lcDigital);
            Assert.DoesNotContain("crtaemail is not null", Sql);
            Assert.NotEqual(OrderBy(lcDigital), OrderBy(Sql));
        }

        private static string OrderBy(string lcSql)
        {
            return lcSql.Substring(lcSql.LastIndexOf("order by", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void DatabaseFailure_RethrowsOrReturnsNull_WithTheQueryWhenAsked()
        {
            StandInServer.Fail("from tblcdslparameter", "ORA-00942: table or view does not exist");
            string lcError = null;
            var loError = Assert.Throws<StandInException>(() => new InspectionRptConnection().GetFIUAlertData(4711, From, To, "Alertparametrs", 5m, ref lcError, true));
            Assert.Contains("ORA-00942", loError.Message);
            Assert.StartsWith("Error : ", lcError);
            Assert.Contains("Query : ", lcError);
            Assert.Contains("4711", lcError);

            StandInServer.Fail("from TBLCDSLCLMAST", "ORA-00942: table or view does not exist");
            Assert.Null(new RptLetters().GetClientListForWelcomeLetter(4711, From, To, false, "2026-2027", "OPR", ref lcError));
            Assert.Contains("GetClientListForWelcomeLetter", lcError);
        }
    }
}
