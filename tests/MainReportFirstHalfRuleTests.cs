/*
 * Runs MainReport's report methods for firm 4711 over the From/To period, then reads the SQL and
 * procedure calls that StandInServer recorded to check how each input becomes query text. Each
 * test sets up the parameter-row answer it needs with AnswerParameterRow, calls one or more
 * reports, and checks the recorded text through AssertSql, Sql or StandInServer.Commands.
 * StandInServer.Reset runs between calls so later checks see only the next report's commands.
 * Failures are checked twice: as the exception thrown and as the lcError text passed by ref, which
 * starts with "OK" on success and "Error : " on failure.
 */
using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The rules, branches and error paths under the jobs of MainReportFirstHalfTests.cs.</summary>
    public class MainReportFirstHalfRuleTests : StandInTest
    {
        /// <summary>
        /// Wraps the long family holding call so a test changes only the family code list, the
        /// show-value flag and the holding type list; every other argument is fixed, so recorded
        /// SQL differs only by these three inputs.
        /// </summary>
        private static DataSet FamilyHolding(string vFamilyUds, bool vShowValue, string vType, ref string lcError)
        {
            return new MainReport().GetDataForFamilyClientholdingquery(4711, From, false, "", "", false, "", "", true, vFamilyUds, false, vShowValue, To, 1, 1, "N", "OPR", "2026-2027", false, vType, ref lcError);
        }

        /// <summary>
        /// Same idea for the ISIN holding query: only the ISIN code list and the holding type list
        /// change between calls.
        /// </summary>
        private static DataSet IsinHolding(string vIsinUds, string vType, ref string lcError)
        {
            return new MainReport().GetDataForIsinClientholdingquery(4711, From, false, "", "", "", "", false, "", "", false, "", "", true, vIsinUds, true, To, 1, 1, "N", "OPR", "2026-2027", false, false, vType, ref lcError);
        }

        /// <summary>
        /// The expected SQL shows each list item trimmed, stripped of outer parentheses and quoted,
        /// with a doubled quote kept, so "( 'F1', 'O''B' , F 2 )" becomes ('F1','O''B','F2'). Inner
        /// spaces differ by report: the family list turns "F 2" into F2, the ISIN list keeps 'C D',
        /// and the bill report turns "D E" into DE. Holding types lose quotes and spaces and stay
        /// bare numbers, so "1, '2' ,3" gives (1,2,3).
        /// </summary>
        [Fact]
        public void CodeLists_AcceptQuotesAndParentheses_AndDoubleAQuoteInside()
        {
            AnswerParameterRow("Y", "Y");
            string lcError = null;
            FamilyHolding("( 'F1', 'O''B' , F 2 )", false, "1, '2' ,3", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("Cfamilycode in ('F1','O''B','F2')", "nholdingtype in (1,2,3)");

            // Reset clears the recorded commands, and the parameter row is answered again because
            // the holding queries read it before they build their SQL.
            StandInServer.Reset();
            AnswerParameterRow("Y", "Y");
            IsinHolding("(AB1, 'AB2', C D)", " 1, 13", ref lcError);
            AssertSql("cisincode in ('AB1','AB2','C D')", "nholdingtype in (1,13)");

            StandInServer.Reset();
            // The ISIN transaction query takes a bare list with no parentheses and needs no
            // parameter-row answer.
            new MainReport().GetDataForIsinTransaction(4711, From, To, "", "", "", false, "", "", false, "", "", true, "A1, 'O''N'", false, false, "N", "OPR", "2026-2027", ref lcError);
            AssertSql("cisincode in ('A1','O''N')");

            StandInServer.Reset();
            // In the combined bill report the client BO id list is the argument written as "('A',
            // 'B''C', D E)".
            new MainReport().GetCombBillReport(4711, "", "", "", "", "", "", "", false, "", "", false, "('A', 'B''C', D E)", true, "", "2026-2027", "OPR", "Preview", "", From, To, From, To, From, To, To, false, ref lcError);
            AssertSql("Cclientboid in ('A','B''C','DE')");
        }

        /// <summary>
        /// A holding type of "0", "" or " " adds no nholdingtype filter. An item that is not a
        /// number throws FormatException after lcError has been set to "Error : ". The ISIN query
        /// also rejects the quoted '2' in "1,'2'", although the family query accepted "1, '2' ,3"
        /// above.
        /// </summary>
        [Fact]
        public void HoldingTypeList_ZeroMeansEveryType_AndAnythingButNumbersFailsTheReport()
        {
            AnswerParameterRow("Y", "Y");
            string lcError = null;
            IsinHolding("", "0", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.DoesNotContain("nholdingtype in", Sql);

            StandInServer.Reset();
            AnswerParameterRow("Y", "Y");
            // "x" is not numeric, so the report throws, and lcError still carries the error prefix
            // after the throw.
            Assert.Throws<FormatException>(() => FamilyHolding("", false, "1,x", ref lcError));
            Assert.StartsWith("Error : ", lcError);
            Assert.Throws<FormatException>(() => IsinHolding("", "1,'2'", ref lcError));

            StandInServer.Reset();
            AnswerParameterRow("Y", "Y");
            // An empty string and a single space both behave like "0" and leave out the holding
            // type filter.
            IsinHolding("", "", ref lcError);
            FamilyHolding("", false, " ", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.DoesNotContain("nholdingtype in", Sql);
        }

        /// <summary>
        /// ISIN bounds such as "INE{0}A" must reach the SQL with their braces unchanged. The zoom
        /// report returns exactly "OK", while the full statement only has to start with "OK". The
        /// expected fragment shows the upper bound followed by the closing parenthesis of the
        /// transaction condition.
        /// </summary>
        [Fact]
        public void IsinBoundsWithABrace_StayInsideTheTransactionCheck()
        {
            string lcError = null;
            new MainReport().GetClientTranStReportZoom(4711, From, To, "", "", "", "", "", "", "", "", false, false, false, false, "INE{0}A", "INE{9}Z", false, false, false, "2026-2027", 1, "Preview", ref lcError);
            Assert.Equal("OK", lcError);
            new MainReport().GetClientTranStReport(4711, From, To, "2026-2027", "", "", "", "", "", "", false, "", "", false, "", false, false, false, false, false, "INE{0}A", "INE{9}Z", false, false, false, false, null, null, 1, "Preview", "N", "OPR", " ", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("cisincode>='INE{0}A'  and TBLCDSLTRNHISTORYNEW.cisincode<= 'INE{9}Z'   ) ");
        }

        /// <summary>
        /// The two parameter-row flags become the third and fourth arguments of dpcdsl.closingrate,
        /// after the period end written as '30/09/2026'. For example, answering ("F","L") yields
        /// ,'F','L'). The pledge report passes the ISIN literal in place of the cisincode column.
        /// </summary>
        [Fact]
        public void ParameterRowFlags_ReachTheValuation_AndAMissingRowFailsTheReport()
        {
            AnswerParameterRow("F", "L");
            string lcError = null;
            FamilyHolding("", true, "0", ref lcError);
            // The first recorded command is the parameter-row lookup, and it must filter by the
            // firm passed in.
            Assert.Contains("nfirmnumber= 4711", StandInServer.Commands[0].CommandText);
            AssertSql("dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'30/09/2026','F','L').getrate() as nrate");

            StandInServer.Reset();
            AnswerParameterRow("N", "Y");
            IsinHolding("", "0", ref lcError);
            AssertSql("dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'30/09/2026','N','Y').getrate() as nrate");

            StandInServer.Reset();
            AnswerParameterRow("F", "Y");
            new MainReport().GetDataForIsinPledge(4711, From, To, true, To, "", "", "", "", "INE002A01018", "N", "OPR", "2026-2027", ref lcError);
            AssertSql("dpcdsl.closingrate('INE002A01018','30/09/2026','F','Y').getrate()  as nPledgevalue");

            StandInServer.Reset();
            // With no answered row after Reset, reading the parameter row throws
            // IndexOutOfRangeException. Assert.Single confirms that no report query was sent after
            // that lookup.
            Assert.Throws<IndexOutOfRangeException>(() => FamilyHolding("", true, "0", ref lcError));
            Assert.Single(StandInServer.Commands);
        }

        /// <summary>
        /// Reuses one MainReport instance for two runs. Both must succeed with five tables, and
        /// each run makes exactly one stored procedure call, two in total, so whatever the first
        /// run clears does not break the second.
        /// </summary>
        [Fact]
        public void AReportThatClearsOraConnection_LeavesTheObjectReadyForTheNextReport()
        {
            MainReport loReport = new MainReport();
            for (int i = 0; i < 2; i++)
            {
                string lcError = null;
                DataSet loData = loReport.GetClientHoldingReport(4711, From, To, "", "", "", "", "", "", false, "", "", false, "", false, false, false, false, false, false, null, null, "2026-2027", false, false, false, false, false, "OPR", "HoldingNew", false, false, 1, 1, "Preview", false, "Y", "Y", false, ref lcError);
                Assert.StartsWith("OK", lcError);
                Assert.Equal(5, loData.Tables.Count);
            }
            Assert.Equal(2, StandInServer.Commands.Count(c => c.CommandType == CommandType.StoredProcedure));
        }

        /// <summary>
        /// Preview and Screen output return the same table names. Preview sends the blank client
        /// list query twice and Screen sends it once, so the output type only changes which helper
        /// queries run.
        /// </summary>
        [Fact]
        public void OutputType_ChoosesTheAddressAndClientListQueries()
        {
            string lcError = null;
            DataSet loPreview = new MainReport().GetClientTranStReport(4711, From, To, "2026-2027", "", "", "", "", "", "", false, "", "", false, "", false, false, false, false, false, "", "", false, false, false, false, null, null, 1, "Preview", "N", "OPR", " ", ref lcError);
            int lnPreviewBlankLists = BlankClientLists();
            StandInServer.Reset();
            DataSet loScreen = new MainReport().GetClientTranStReport(4711, From, To, "2026-2027", "", "", "", "", "", "", false, "", "", false, "", false, false, false, false, false, "", "", false, false, false, false, null, null, 1, "Screen", "N", "OPR", " ", ref lcError);
            Assert.Equal(TableNames(loPreview), TableNames(loScreen));
            Assert.Equal(2, lnPreviewBlankLists);
            Assert.Equal(1, BlankClientLists());
        }

        /// <summary>
        /// Counts recorded commands that begin with the select yielding firm 0 and a single-space
        /// cclientboid.
        /// </summary>
        private static int BlankClientLists()
        {
            return StandInServer.Commands.Count(c => c.CommandText.StartsWith("select 0 as nfirmnumber, ' ' as cclientboid"));
        }

        /// <summary>
        /// Fail makes any command whose text contains the given fragment throw StandInException
        /// with the given message. Each report must rethrow that exception with the database text
        /// intact and set lcError to "Error : ". For queries lcError also includes "Query : "
        /// followed by the failing SQL. This covers plain queries, the parameter lookup, the stored
        /// procedure sp_getdataforclfinsummary and the bank statement read.
        /// </summary>
        [Fact]
        public void DatabaseFailure_InAQueryOrAProcedure_IsRethrownWithTheError_AndLogged()
        {
            StandInServer.Fail("tblcdsltrnhistorynew", "ORA-01555: snapshot too old");
            string lcError = null;
            var loError = Assert.Throws<StandInException>(() => new MainReport().GetAnnualIncomeTranValueData(4711, From, To, "", "", "", "", "", false, "2026-2027", "OPR", ref lcError, true));
            Assert.Contains("ORA-01555", loError.Message);
            Assert.StartsWith("Error : ", lcError);
            Assert.Contains("Query : ", lcError);

            StandInServer.Fail("from TBLCDSLPARAMETER where", "ORA-28000: the account is locked");
            Assert.Throws<StandInException>(() => IsinHolding("", "0", ref lcError));
            // A failure in the parameter lookup is also written to TelraVio.log in the application
            // base directory, after "Exception Message : ".
            Assert.Contains("Exception Message : ORA-28000: the account is locked", System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "TelraVio.log")));

            StandInServer.Fail("sp_getdataforclfinsummary", "ORA-06550: procedure is not valid");
            loError = Assert.Throws<StandInException>(() => new MainReport().GetData(4711, From, To, To, To, From, "", "", 1, "2026-2027", false, "N", ref lcError));
            Assert.Contains("ORA-06550", loError.Message);
            Assert.StartsWith("Error : ", lcError);

            StandInServer.Fail("from tblcdslbankstmt t", "ORA-01555: snapshot too old");
            loError = Assert.Throws<StandInException>(() => new MainReport().BankReconcilationRegisterData(4711, From, To, "BANK1", ref lcError));
            Assert.Contains("ORA-01555", loError.Message);
        }

        /// <summary>
        /// The zoom SQL must not mention nctransactiontype. With output type "BILL" the bill query
        /// is the only command containing ") a order by cclientboid,mainflag". Its ISIN range test
        /// sits on TBLCDSLBOHOLDINGNEW inside the inner query, and no cisincode&gt;= may appear
        /// after the final ") a order by".
        /// </summary>
        [Fact]
        public void ClientTransactionStatement_ZoomReadsTheTypeColumn_AndTheBillFormFiltersTheHoldingIsinsBeforeItsOrder()
        {
            string lcError = null;
            new MainReport().GetClientTranStReportZoom(4711, From, To, "", "", "", "", "", "", "", "", false, false, false, false, "INE002A01018", "INE999Z01019", false, false, false, "2026-2027", 1, "Preview", ref lcError);
            Assert.DoesNotContain("nctransactiontype", Sql);

            StandInServer.Reset();
            new MainReport().GetClientTranStReport(4711, From, To, "2026-2027", "", "", "", "", "", "", false, "", "", false, "", false, false, false, false, false, "INE002A01018", "INE999Z01019", false, false, false, false, null, null, 1, "Preview", "N", "OPR", "BILL", ref lcError);
            Assert.StartsWith("OK", lcError);
            string lcBill = StandInServer.Commands.Select(c => c.CommandText).Single(t => t.Contains(") a order by cclientboid,mainflag"));
            Assert.Contains("TBLCDSLBOHOLDINGNEW.cisincode>='INE002A01018'", lcBill);
            Assert.DoesNotContain("cisincode>=", lcBill.Substring(lcBill.LastIndexOf(") a order by", StringComparison.Ordinal)));
        }

        /// <summary>
        /// Calls both Clientholdingquery overloads, one with a trailing false and one without it
        /// that takes the firm as a long. Each fills the second StringBuilder with the no-holding
        /// SQL, which must hold the nfeescode not in test. Equal counts of '(' and ')' are a quick
        /// check that the clause was closed.
        /// </summary>
        [Fact]
        public void ClientHoldingQueries_CloseTheAmcTransactionTest_InTheNoHoldingPart()
        {
            var loNoHold = new System.Text.StringBuilder();
            new MainReport().Clientholdingquery(new System.Text.StringBuilder(), loNoHold, false, "", 4711, "30/09/2026", "01/04/2026", 1, "Print", false, true, false, "", " Order By cclientboid ", "HoldingNew", "2026-2027", "01/04/2026", true, "01/04/2026", "30/09/2026", false, 0, " ", " ", "Y", "Y", false);
            var loNoHoldForTransactions = new System.Text.StringBuilder();
            new MainReport().Clientholdingquery(new System.Text.StringBuilder(), loNoHoldForTransactions, false, "", 4711L, "30/09/2026", "01/04/2026", 1, "Print", false, true, false, "", " Order By cclientboid ", "HoldingNew", "2026-2027", "01/04/2026", true, "01/04/2026", "30/09/2026", false, 0, " ", " ", "Y", "Y");
            foreach (string lcNoHold in new[] { loNoHold.ToString(), loNoHoldForTransactions.ToString() })
            {
                Assert.Contains("nfeescode not in", lcNoHold);
                Assert.Equal(lcNoHold.Count(c => c == '('), lcNoHold.Count(c => c == ')'));
            }
        }

        /// <summary>
        /// Sort order 4 sorts by pin code. Run with and without the new rate, the holding SQL must
        /// be a union whose two select lists both include cclientpincode, so the final Order By
        /// cclientpincode can resolve in every branch.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClientHoldingReport_PinCodeSorts_FindThePinCodeInEveryPartOfTheUnion(bool vIsnewrate)
        {
            string lcError = null;
            new MainReport().GetClientHoldingReport(4711, From, From, "", "", "", "", "", "", false, "", "", false, "", false, true, false, false, false, false, null, null, "2026-2027", false, false, false, false, false, "OPR", "HoldingNew", false, true, 4, 1, "Print", false, "Y", "Y", vIsnewrate, ref lcError);
            Assert.StartsWith("OK", lcError);
            var loProcedure = StandInServer.Commands.Single(c => c.CommandText.Contains("sp_getclientholdingquery"));
            // The holding SQL reaches sp_getclientholdingquery split over several parameters whose
            // names start with icholdingsql. Joining them in recorded order rebuilds the whole
            // text.
            string lcHolding = string.Concat(loProcedure.Parameters.Where(p => p.Key.StartsWith("icholdingsql")).Select(p => Convert.ToString(p.Value)));
            Assert.Contains("union all", lcHolding);
            // Each match covers one select list, from its cfeesmaincode column to the next "from".
            // Exactly two matches means one per branch of the union.
            var laSelectEnds = System.Text.RegularExpressions.Regex.Matches(lcHolding, @"' '\) as cfeesmaincode(.*?)\bfrom\b", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            Assert.Equal(2, laSelectEnds.Count);
            Assert.All(laSelectEnds, m => Assert.Contains("cclientpincode", m.Groups[1].Value));
            Assert.Contains("Order By  cclientpincode", lcHolding);
        }

        /// <summary>
        /// A branch login passes a null BO id, and the list is then filtered by the operator in
        /// tblCdslInetuser.
        /// </summary>
        [Fact]
        public void BoTransactionList_ForABranchLogin_TakesABlankBoId()
        {
            string lcError = null;
            new MainReport().GetBoTranSingle(4711, "01/04/2026", "30/09/2026", "2026-2027", null, "Y", "OPR", "", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("tblCdslInetuser.cOperator='OPR'");
        }

        /// <summary>
        /// At the new rate, sort order 1 orders by brholding.cisincode and sort order 0 orders by
        /// TBLCDSLISIN.CISINSHORTNAME.
        /// </summary>
        [Theory]
        [InlineData(1, "order by   brholding.cisincode")]
        [InlineData(0, "order by   TBLCDSLISIN.CISINSHORTNAME")]
        public void IsinHoldingAtTheNewRate_SortsByCodeForSortOrderOne(int vSortorder, string lcOrderBy)
        {
            AnswerParameterRow("Y", "Y");
            string lcError = null;
            new MainReport().GetDataForIsinClientholdingquery(4711, From, false, "BR1", "", "", "", false, "", "", false, "", "", false, "", true, To, 1, vSortorder, "N", "OPR", "2026-2027", false, true, "0", ref lcError);
            AssertSql(lcOrderBy);
        }

        /// <summary>
        /// The branch-client zoom must not read tblcdslbrmast and is ordered by transaction date.
        /// The category summary must filter on the firm passed in, 4711, not on firm 1. The
        /// category holding report wraps "P1','P2" in quotes to get in ('P1','P2') on
        /// ccustomerproductno, so the inner quotes in the argument are already part of the list.
        /// </summary>
        [Fact]
        public void MainReportingQueries_ReadTheirOwnTablesAndColumns_ForTheFirmAsked()
        {
            string lcError = null;
            new MainReport().GetListForBranchClientTranZoomquery(4711, From, "INE002A01018", "1201090000000011", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.DoesNotContain("tblcdslbrmast", Sql);
            AssertSql("order by TBLCDSLTRNHISTORYNEW.dTransactiondate");

            StandInServer.Reset();
            new MainReport().GetDataForCatagorywiseHoldingSummary(4711, From, true, From, "P1", "", "", "", "", false, false, 1, "N", "OPR", "2026-2027", ref lcError);
            AssertSql("where tblcdslboholdingnew.nfirmnumber = 4711");
            Assert.DoesNotContain("nfirmnumber = 1 ", Sql);

            StandInServer.Reset();
            new MainReport().GetDataForCatagorywiseHolding(4711, From, true, From, "P1','P2", "", "", "", "", false, false, 1, "N", "OPR", "2026-2027", ref lcError);
            AssertSql("tblcdslcldetails.ccustomerproductno in ('P1','P2')");
            Assert.DoesNotContain("ncustomerproductno", Sql);
        }
    }
}
