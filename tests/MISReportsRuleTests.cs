/*
 * Checks how MISReports builds its SQL by calling report methods against StandInServer and
 * matching pieces of the recorded command text. The tests cover how client, courier and
 * holding-type lists are quoted, how parameter-row flags reach closing-rate calls, how status and
 * pending days pick date bounds, and how a decimal keeps its point under a comma culture. They
 * also check what lcError holds and what is thrown when input is refused or the database fails.
 * Tests that call several reports first run StandInServer.Reset, which empties the recorded
 * commands, so each AssertSql sees only the latest call.
 */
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
            // Blanks around entries are trimmed and an empty entry between two commas is dropped.
            // Quotes that already wrap an entry are kept once, and a lone quote inside is doubled,
            // so C'3 becomes 'C''3'. This method leaves a space before the closing parenthesis.
            new MISReports().GetDataForHighValueold(4711, 0, false, 1, From, To, "", false, "", "", false, "", "", true, " A1 , 'B2',, C'3 ", "", ref lcError);
            AssertSql("cclientboid in ('A1','B2','C''3' )");

            StandInServer.Reset();
            // The second high-value method gives the same shape: 'A1' keeps its single pair of
            // quotes and B'2 becomes 'B''2'.
            new MISReports().GetDataForHighValue(4711, 0, false, 1, From, To, "", false, "", "", false, "", "", true, " 'A1' ,B'2", "", ref lcError);
            AssertSql("cclientboid in ('A1','B''2' )");

            StandInServer.Reset();
            // The outer parentheses and the empty entry after the last comma are dropped. The
            // already doubled quote in 'O''B' is left as it stands, not doubled again.
            new MISReports().GetDataForDematDestatReg(4711, "DEMAT", From, To, false, "", "", false, "", "", true, "('A1', 'O''B',)", "", "", "", false, false, false, false, false, "OPR", "2026-2027", ref lcError);
            AssertSql("cclientboid in ('A1','O''B')");

            StandInServer.Reset();
            // Unlike the lists above, the SMS status list keeps the empty entry between two commas
            // as ''.
            new MISReports().GetDataForSMSSTATUS(4711, "", "", "", false, "", "", false, "", "", true, "A1,,'O''B'", From, To, "", "", false, "2026-2027", "OPR", ref lcError);
            AssertSql("Cclientboid in ('A1','','O''B')");

            StandInServer.Reset();
            // The unquoted A1 inside parentheses gets quoted, and the trailing comma adds no
            // entry.
            new MISReports().GetDataForDPC2(4711, From, To, "2026-2027", "", "", "", "", "", "", false, "", "", false, "(A1, 'B2',)", true, "", 1, "Screen", "Y", "OPR", ref lcError);
            AssertSql("Cclientboid in ('A1','B2')");
        }

        [Fact]
        public void CourierList_MustBeQuotedInParentheses()
        {
            string lcError = null;
            // A courier list already quoted and in parentheses runs, and its inner doubled quote
            // reaches the SQL unchanged.
            new MISReports().GetDataForCourier(4711, From, To, false, "", "", false, "", "", true, "('C1', 'O''K')", "", "", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("ccouriercode  in ('C1','O''K')");

            StandInServer.Reset();
            // A bare comma list is refused before any SQL goes out: ArgumentException is thrown,
            // lcError starts with Error :, and no command is recorded.
            Assert.Throws<ArgumentException>(() => new MISReports().GetDataForCourier(4711, From, To, false, "", "", false, "", "", true, "C1,C2", "", "", ref lcError));
            Assert.StartsWith("Error : ", lcError);
            Assert.Empty(StandInServer.Commands);
        }

        [Fact]
        public void HoldingTypeOption_KeepsOnlyNumbers()
        {
            // AnswerParameterRow supplies the two flags that the holding reports read before they
            // build their main query.
            AnswerParameterRow("Y", "N");
            string lcError = null;
            // Everything after the numbers in 1, 2);delete x is dropped, leaving only 1, 2 inside
            // the holding-type list.
            new MISReports().GetDataForHoldingPatterClient(4711, "1, 2);delete x", From, From, false, false, "2026-2027", "OPR", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("nholdingtype in (1, 2 )), ");
        }

        [Fact]
        public void ParameterRowFlags_ReachTheClosingRateCalls_AndAMissingRowFailsTheReport()
        {
            AnswerParameterRow("F", "L");
            string lcError = null;
            // The parameter read is the first command sent, and it is narrowed by firm number
            // 4711.
            new MISReports().GetDataForHoldingPatterIsin(4711, "1,2", From, To, false, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Contains("nfirmnumber= 4711", StandInServer.Commands[0].CommandText);
            // The flags F and L follow the To date, 30/09/2026, in the closing-rate call, in the
            // order the row supplied them.
            AssertSql("dpcdsl.closingrate(isinholding.cisincode,'30/09/2026','F','L')");

            StandInServer.Reset();
            // A quote inside a flag is doubled when the flag is written into the call, so O'F
            // becomes 'O''F'.
            AnswerParameterRow("O'F", "L");
            new MISReports().GetDataForHoldingPatterClient(4711, "1", From, To, false, false, "2026-2027", "OPR", ref lcError);
            AssertSql("closingrate(isinholding.cisincode,'30/09/2026','O''F','L')");

            StandInServer.Reset();
            // After Reset no parameter row is answered, so reading the flags throws
            // IndexOutOfRangeException. Only the parameter read was sent, the report query never
            // runs, and lcError starts with Error :.
            Assert.Throws<IndexOutOfRangeException>(() => new MISReports().GetDataForHoldingPatterIsin(4711, "1,2", From, To, false, ref lcError));
            Assert.StartsWith("Error : ", lcError);
            Assert.Single(StandInServer.Commands);
        }

        [Fact]
        public void PendingStatus_BoundsTheEntryDateByThePendingDays()
        {
            string lcError = null;
            // Pending with 10 days bounds the entry date from below at From minus ten days:
            // 01/04/2026 less 10 days is 22/03/2026. The pending status S is tested as well.
            new MISReports().GetDataForMainDeStatList(4711, From, "Pending", 10, "N", false, "OPR", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("cdrnstatus = 'S'", "TBLCDSLPHYSICALTODESTAT.dentrydate >=  TO_DATE('22/03/2026','DD/MM/YYYY')");

            StandInServer.Reset();
            // The remat list applies the same ten-day bound to its own table.
            new MISReports().GetDataForMainRematList(4711, From, "Pending", 10, "N", false, "OPR", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("TBLCDSLREMAT.dentrydate >=  TO_DATE('22/03/2026','DD/MM/YYYY')");

            StandInServer.Reset();
            // With zero pending days the lower bound gives way to an upper bound at From itself.
            new MISReports().GetDataForMainDeStatList(4711, From, "Pending", 0, "N", false, "OPR", "2026-2027", ref lcError);
            AssertSql("TBLCDSLPHYSICALTODESTAT.dentrydate <=  TO_DATE('01/04/2026','DD/MM/YYYY')");

            StandInServer.Reset();
            // Closed selects status C and drops the pending filter altogether.
            new MISReports().GetDataForMainDeStatList(4711, From, "Closed", 10, "N", false, "OPR", "2026-2027", ref lcError);
            AssertSql("cdrnstatus='C'");
            Assert.DoesNotContain("cdrnstatus = 'S'", Sql);
        }

        [Fact]
        public void ConversionLists_WriteExactDatesBack_AndQuoteAnyOtherText()
        {
            string lcError = null;
            // 01/04/2026 is written back as the same date text. 3/9/2026' goes in as quoted text
            // with its trailing quote doubled, which gives '3/9/2026'''.
            new MISReports().getRestatDetails(4711, "01/04/2026", "3/9/2026'", ref lcError);
            AssertSql("'01/04/2026'", "'3/9/2026'''");
        }

        [Fact]
        public void LastTransactionReport_KeepsABranchLoginToItsBranches()
        {
            string lcError = null;
            // For the last-transaction report with this login, both the internet-user and the
            // sub-branch tables are narrowed to the passed operator OPR.
            new MISReports().GetDataForExceptionalreport(4711, "2026-2027", From, To, "", "", "", "", To, "Last Transaction Done Report", true, false, 0, true, "OPR", ref lcError, false);
            AssertSql("tblCdslInetuser.cOperator='OPR'", "TBLCDSLIESUBBRANCH.cOperator='OPR'");
        }

        [Fact]
        public void HighValueThreshold_KeepsItsDecimalPoint_UnderACommaCulture()
        {
            var loCulture = System.Globalization.CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, yet between them the two calls must
            // write 500000.5 with a point, in a having-sum test and in a quantity test.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string lcError = null;
                new MISReports().GetDataForHighValue(4711, 0, false, 500000.5, From, To, "", false, "", "", false, "", "", false, "", "", ref lcError);
                new MISReports().GetDataForHighValueold(4711, 0, false, 500000.5, From, To, "", false, "", "", false, "", "", false, "", "", ref lcError);
                AssertSql("having sum(a.t) > 500000.5", "nquantity > 500000.5");
                Assert.DoesNotContain("500000,5", Sql);
            }
            finally
            {
                // CurrentCulture is restored in finally, so a failing assertion cannot leave later
                // tests on this thread under the German culture.
                System.Globalization.CultureInfo.CurrentCulture = loCulture;
            }
        }

        [Fact]
        public void DatabaseFailure_RethrowsWithTheQuery_OrReturnsNullWithTheMessage()
        {
            // Queries that touch TBLCDSLCOURIER are made to fail with the given Oracle message.
            StandInServer.Fail("TBLCDSLCOURIER", "ORA-01017: invalid username/password");
            string lcError = null;
            // With its last flag true, the courier report rethrows the database error, and lcError
            // records both Error : and the failing Query :.
            var loError = Assert.Throws<StandInException>(() => new MISReports().GetDataForCourier(4711, From, To, false, "", "", false, "", "", false, "", "", "", ref lcError, true));
            Assert.Contains("ORA-01017", loError.Message);
            Assert.StartsWith("Error : ", lcError);
            Assert.Contains("Query : ", lcError);

            StandInServer.Fail("TBLCDSLRESTAT", "ORA-01017: invalid username/password");
            // Given the same flag, the restat lookup instead returns null and puts Message : and
            // Query : into lcError.
            Assert.Null(new MISReports().getRestatDetails(4711, "01/04/2026", "30/09/2026", ref lcError, true));
            Assert.Contains("Message : ORA-01017", lcError);
            Assert.Contains("Query : ", lcError);

            // Only the zoom's credit query, the one holding cdrcr = 'C', is made to fail, and that
            // alone makes the whole call throw.
            StandInServer.Fail("cdrcr = 'C'", "ORA-01017: invalid username/password");
            loError = Assert.Throws<StandInException>(() => new MISReports().GetDataForSubbrokertrackerZoom(4711, "1201090000000011", From, To, ref lcError));
            Assert.Contains("ORA-01017", loError.Message);
        }

        [Fact]
        public void ImportBatchList_NarrowsByFileTypeAndDateTogether()
        {
            string lcError = null;
            // File type 5 and the From date must narrow the batch list together, not one in place
            // of the other.
            new MISReports().GetDataForImportBatch(4711, 5, From, ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("TBLCDSLIMPBATCH.nfiletype = 5", "TBLCDSLIMPBATCH.dimportdate = to_date('01/04/2026','dd/mm/yyyy')");
        }

        [Fact]
        public void DestatAndDematLists_JoinEveryTableTheyRead()
        {
            string lcError = null;
            new MISReports().GetDataForMainDeStatList(4711, From, "Closed", 0, "N", false, "OPR", "2026-2027", ref lcError);
            // The destat header and detail tables must be joined on both the firm number and the
            // DRF number.
            AssertSql("TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber", "TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber");

            // Every status and pending-days shape of the demat list must join TBLCDSLISIN on
            // cisincode, because each one reads the short name from that table.
            foreach (var (lcStatus, lnPendingdays) in new[] { ("Closed", 0), ("Pending", 5), ("Pending", 0), ("Rejected", 0), ("ALL", 0) })
            {
                StandInServer.Reset();
                new MISReports().GetDataForMainDematList(4711, From, lcStatus, lnPendingdays, "Y", false, "OPR", "2026-2027", ref lcError);
                Assert.Contains("TBLCDSLISIN.cisinshortname", Sql);
                AssertSql(",TBLCDSLPHYTODEMATREJCODE,TBLCDSLISIN ", "TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode");
            }
        }

        [Theory]
        [InlineData("D", "And  Ncurrbalance  > 0")]
        [InlineData("C", "And Ncurrbalance  < 0")]
        public void DebitCreditAgingOnBalance_TestsTheSignInTheWhereClause(string vDebitCreditOption, string lcSignTest)
        {
            string lcError = null;
            // Option D tests for a positive balance and C for a negative one. The expected text
            // keeps the exact spacing of the generated SQL. No Having clause may appear, because
            // the sign is tested in the where clause.
            new MISReports().GetDataForDebitCreditAging(4711, From, "2026-2027", 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, "", "", vDebitCreditOption, "A", "", 0, true, false, "2025-2026", From, From, false, ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql(lcSignTest);
            Assert.DoesNotContain("Having", Sql);
        }

        [Fact]
        public void Dpc2BranchSorts_JoinTheBranchMaster_InBothShapes()
        {
            foreach (string lcUdsClients in new[] { "A1", "" })
            {
                StandInServer.Reset();
                string lcError = null;
                // Sort option 3 orders by branch name, so the branch master must be joined whether
                // or not a client list is given.
                new MISReports().GetDataForDPC2(4711, From, To, "2026-2027", "", "", "", "", "", "", false, "", "", false, lcUdsClients, true, "", 3, "Screen", "N", "OPR", ref lcError);
                Assert.Equal("OK", lcError);
                AssertSql(",tblcdslbrmast ", "TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode", "Order By tblcdslbrmast.cbranchname");
            }
        }

        [Fact]
        public void PledgeZoomAtClosingRate_GroupsByTheParameterColumnsItReads()
        {
            string lcError = null;
            // The zoom reads two parameter columns, so they must sit beside
            // TBLCDSLISIN.cisinshortname in the same column list.
            new MISReports().GetDataForPledgeZoom(4711, "1201090000000011", From, To, false, To, ref lcError);
            AssertSql("TBLCDSLISIN.cisinshortname, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate");
        }
    }
}
