using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The rules, branches and error paths under the jobs of MISReports.</summary>
    public class MISReportsRuleTests : StandInTest
    {
        [Fact]
        public void ClientLists_QuoteEachCode_AndDoubleAQuoteInside()
        {
            string lcError = null;
            new MISReports().GetDataForHighValueold(4711, 0, false, 1, From, To, "", false, "", "", false, "", "", true, " A1 , 'B2',, C'3 ", "", ref lcError);
            AssertSql("cclientboid in ('A1','B2','C''3' )");

            StandInServer.Reset();
            new MISReports().GetDataForHighValue(4711, 0, false, 1, From, To, "", false, "", "", false, "", "", true, " 'A1' ,B'2", "", ref lcError);
            AssertSql("cclientboid in ('A1','B''2' )");

            StandInServer.Reset();
            new MISReports().GetDataForDematDestatReg(4711, "DEMAT", From, To, false, "", "", false, "", "", true, "('A1', 'O''B',)", "", "", "", false, false, false, false, false, "OPR", "2026-2027", ref lcError);
            AssertSql("cclientboid in ('A1','O''B')");

            StandInServer.Reset();
            new MISReports().GetDataForSMSSTATUS(4711, "", "", "", false, "", "", false, "", "", true, "A1,,'O''B'", From, To, "", "", false, "2026-2027", "OPR", ref lcError);
            AssertSql("Cclientboid in ('A1','','O''B')");

            StandInServer.Reset();
            new MISReports().GetDataForDPC2(4711, From, To, "2026-2027", "", "", "", "", "", "", false, "", "", false, "(A1, 'B2',)", true, "", 1, "Screen", "Y", "OPR", ref lcError);
            AssertSql("Cclientboid in ('A1','B2')");
        }

        [Fact]
        public void CourierList_MustBeQuotedInParentheses()
        {
            string lcError = null;
            new MISReports().GetDataForCourier(4711, From, To, false, "", "", false, "", "", true, "('C1', 'O''K')", "", "", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("ccouriercode  in ('C1','O''K')");

            StandInServer.Reset();
            Assert.Throws<ArgumentException>(() => new MISReports().GetDataForCourier(4711, From, To, false, "", "", false, "", "", true, "C1,C2", "", "", ref lcError));
            Assert.StartsWith("Error : ", lcError);
            Assert.Empty(StandInServer.Commands);
        }

        [Fact]
        public void HoldingTypeOption_KeepsOnlyNumbers()
        {
            AnswerParameterRow("Y", "N");
            string lcError = null;
            new MISReports().GetDataForHoldingPatterClient(4711, "1, 2);delete x", From, From, false, false, "2026-2027", "OPR", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("nholdingtype in (1, 2 )), ");
        }

        [Fact]
        public void ParameterRowFlags_ReachTheClosingRateCalls_AndAMissingRowFailsTheReport()
        {
            AnswerParameterRow("F", "L");
            string lcError = null;
            new MISReports().GetDataForHoldingPatterIsin(4711, "1,2", From, To, false, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Contains("nfirmnumber= 4711", StandInServer.Commands[0].CommandText);
            AssertSql("dpcdsl.closingrate(isinholding.cisincode,'30/09/2026','F','L')");

            StandInServer.Reset();
            AnswerParameterRow("O'F", "L");
            new MISReports().GetDataForHoldingPatterClient(4711, "1", From, To, false, false, "2026-2027", "OPR", ref lcError);
            AssertSql("closingrate(isinholding.cisincode,'30/09/2026','O''F','L')");

            StandInServer.Reset();
            Assert.Throws<IndexOutOfRangeException>(() => new MISReports().GetDataForHoldingPatterIsin(4711, "1,2", From, To, false, ref lcError));
            Assert.StartsWith("Error : ", lcError);
            Assert.Single(StandInServer.Commands);
        }

        [Fact]
        public void PendingStatus_BoundsTheEntryDateByThePendingDays()
        {
            string lcError = null;
            new MISReports().GetDataForMainDeStatList(4711, From, "Pending", 10, "N", false, "OPR", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("cdrnstatus = 'S'", "TBLCDSLPHYSICALTODESTAT.dentrydate >=  TO_DATE('22/03/2026','DD/MM/YYYY')");

            StandInServer.Reset();
            new MISReports().GetDataForMainRematList(4711, From, "Pending", 10, "N", false, "OPR", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("TBLCDSLREMAT.dentrydate >=  TO_DATE('22/03/2026','DD/MM/YYYY')");

            StandInServer.Reset();
            new MISReports().GetDataForMainDeStatList(4711, From, "Pending", 0, "N", false, "OPR", "2026-2027", ref lcError);
            AssertSql("TBLCDSLPHYSICALTODESTAT.dentrydate <=  TO_DATE('01/04/2026','DD/MM/YYYY')");

            StandInServer.Reset();
            new MISReports().GetDataForMainDeStatList(4711, From, "Closed", 10, "N", false, "OPR", "2026-2027", ref lcError);
            AssertSql("cdrnstatus='C'");
            Assert.DoesNotContain("cdrnstatus = 'S'", Sql);
        }

        [Fact]
        public void ConversionLists_WriteExactDatesBack_AndQuoteAnyOtherText()
        {
            string lcError = null;
            new MISReports().getRestatDetails(4711, "01/04/2026", "3/9/2026'", ref lcError);
            AssertSql("'01/04/2026'", "'3/9/2026'''");
        }

        [Fact]
        public void DatabaseFailure_RethrowsWithTheQuery_OrReturnsNullWithTheMessage()
        {
            StandInServer.Fail("TBLCDSLCOURIER", "ORA-01017: invalid username/password");
            string lcError = null;
            var loError = Assert.Throws<StandInException>(() => new MISReports().GetDataForCourier(4711, From, To, false, "", "", false, "", "", false, "", "", "", ref lcError, true));
            Assert.Contains("ORA-01017", loError.Message);
            Assert.StartsWith("Error : ", lcError);
            Assert.Contains("Query : ", lcError);

            StandInServer.Fail("TBLCDSLRESTAT", "ORA-01017: invalid username/password");
            Assert.Null(new MISReports().getRestatDetails(4711, "01/04/2026", "30/09/2026", ref lcError, true));
            Assert.Contains("Message : ORA-01017", lcError);
            Assert.Contains("Query : ", lcError);
        }
    }
}
