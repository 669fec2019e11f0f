/*
 * Checks the rules behind the MainReport report builders. It covers how typed client, code and
 * transaction lists become SQL IN lists, and which malformed lists or month counts are refused
 * before any command is sent. It also checks how filters, valuation flags and sort orders shape
 * the generated SQL. Each test calls a builder with a ref error string, then inspects that string,
 * the recorded commands and the SQL text. StandInServer.Reset separates calls within one test, so
 * each later check sees only the next call. Builders that read the parameter row get it through
 * AnswerParameterRow, and leaving it out exercises their failure path.
 */
using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The rules, branches and error paths under the jobs of MainReportSecondHalfTests.cs.</summary>
    public class MainReportSecondHalfRuleTests : StandInTest
    {
        /// <summary>
        /// The client and transaction lists accept loose input: parentheses, quotes and blanks are
        /// removed, and each entry is requoted, with a lone inner quote doubled.
        /// </summary>
        [Fact]
        public void ClientLists_AcceptQuotesAndParentheses_AndDoubleAQuoteInside()
        {
            string lcError = null;
            // Traced: "( 'A1',, O'B )" loses its parentheses, spaces and outer quotes, drops the
            // empty entry between the two commas, and doubles the quote in O'B, giving
            // ('A1','O''B').
            new MainReport().GetBoSetup(4711, From, To, "", "", "", false, "", "", false, "( 'A1',, O'B )", true, "Y", 1, "N", "2026-2027", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("cclientboid  in ('A1','O''B')");

            // The empty-command checks elsewhere show that Reset clears the recorded commands, so
            // the next SQL checks read only the nominee-register call.
            StandInServer.Reset();
            // An inner quote that is already doubled, as in 'O''B', stays as written rather than
            // being doubled again. The trailing comma here still leaves an empty entry, written as
            // ''.
            new MainReport().ReportNomineeRegData(4711, From, To, "", "", false, "", "", false, "A1,'O''B',", true, false, "Y", 1, "N", "2026-2027", "OPR", ref lcError);
            AssertSql("cclientboid  in ('A1','O''B','')");

            StandInServer.Reset();
            // Transaction types are trimmed, and the numbers 1 and -9 stay bare while the quoted
            // X1 keeps its quotes, giving (1,'X1',-9).
            new MainReport().TransactionTypeData(4711, " 1, 'X1',-9 ", From, To, "", "", "", "", "", "", "", false, "2026-2027", "OPR", ref lcError);
            AssertSql("ctransactiontype) in  (1,'X1',-9)");
        }

        /// <summary>
        /// Strict lists take only single-quoted codes and bare numbers. Anything else makes the
        /// builder return null before any command is sent, with lcError naming the check that
        /// refused it.
        /// </summary>
        [Fact]
        public void StrictLists_TakeQuotedCodesAndNumbersOnly()
        {
            string lcError = null;
            // 'C1' and 'O''K' pass as written and 12 passes bare. The enclosing parentheses and
            // the space after each comma are removed, giving ('C1','O''K',12).
            new MainReport().GetDataForCourierMaster("", "", false, "", "", false, "('C1', 'O''K', 12)", true, 1, ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("a.ccouriercode  in ('C1','O''K',12)");
            StandInServer.Reset();
            // C1 and C2 are neither quoted nor numeric, so BuildCodeInList refuses the list.
            Assert.Null(new MainReport().GetDataForCourierMaster("", "", false, "", "", false, "C1,C2", true, 1, ref lcError));
            Assert.Contains("BuildCodeInList", lcError);
            // Reset ran after the accepted courier call, so an empty command list here shows that
            // the refused call sent nothing.
            Assert.Empty(StandInServer.Commands);

            StandInServer.Reset();
            new MainReport().ReportPOARegData(4711, From, To, "", "", false, "", "", false, "('A1', 'O''B')", true, 1, "N", "2026-2027", "OPR", ref lcError);
            AssertSql("('A1','O''B')");
            StandInServer.Reset();
            // A list whose B2 is unquoted and that lacks its closing parenthesis is refused by
            // QuoteInList, again before any command.
            Assert.Null(new MainReport().ReportPOARegData(4711, From, To, "", "", false, "", "", false, "('A1', B2", true, 1, "N", "2026-2027", "OPR", ref lcError));
            Assert.Contains("QuoteInList", lcError);
            Assert.Empty(StandInServer.Commands);
        }

        /// <summary>
        /// A numeric exchange id is written bare and any other exchange id is quoted. Slip and
        /// settlement values are always quoted, with inner quotes doubled.
        /// </summary>
        [Fact]
        public void PoaFilters_PutANumberBare_AndQuoteAnyOtherExchange()
        {
            // PoaNormalReportData reads the parameter row with its first command, so that row must
            // be answered before the call.
            AnswerParameterRow("N", "N");
            string lcError = null;
            new MainReport().PoaNormalReportData(4711, From, To, 3, "S1", "S'9", "6", "NR", "CM1", false, false, false, false, false, "POA-MARKET RESPONSE", "Preview", false, "2026-2027", "OPR", ref lcError);
            Assert.StartsWith("OK", lcError);
            // With the arguments "6", "S'9" and "NR", the SQL should hold = 6 for the exchange, <=
            // 'S''9' for the upper slip bound and = 'NR' for the settlement type.
            AssertSql("(TBLCDSLONMARKET.cexchangeid) = 6 ", "<= 'S''9'", "csettlementtype = 'NR'");

            StandInServer.Reset();
            AnswerParameterRow("N", "N");
            new MainReport().PoaNormalReportData(4711, From, To, 3, "", "", "B'S", "", "", false, false, false, false, false, "POA-MARKET RESPONSE", "Preview", false, "2026-2027", "OPR", ref lcError);
            // B'S is not a number, so it is quoted and its inner quote doubled: 'B''S'.
            AssertSql("(TBLCDSLONMARKET.cexchangeid) = 'B''S' ");
        }

        [Fact]
        public void ParameterRowFlags_ReachTheValuation_WhenAsked()
        {
            AnswerParameterRow("F", "L");
            string lcError = null;
            // The fifth boolean is true here, so the value column calls getrate with the row's F
            // and L. Commands[0] is the parameter lookup, filtered by the firm number.
            new MainReport().PoaNormalReportData(4711, From, To, 3, "", "", "", "", "", false, false, false, false, true, "POA-MARKET", "Preview", false, "2026-2027", "OPR", ref lcError);
            Assert.Contains("nfirmnumber= 4711", StandInServer.Commands[0].CommandText);
            AssertSql("'dd/mm/yyyy'),'F','L').getrate())  as nvalue");

            StandInServer.Reset();
            AnswerParameterRow("F", "L");
            // The same call with the fifth boolean false writes the constant 0 as nvalue, even
            // though the row with F and L was answered.
            new MainReport().PoaNormalReportData(4711, From, To, 3, "", "", "", "", "", false, false, false, false, false, "POA-MARKET", "Preview", false, "2026-2027", "OPR", ref lcError);
            AssertSql("0 as nvalue");
            Assert.DoesNotContain("'F','L').getrate()", Sql);

            StandInServer.Reset();
            // Without an answered parameter row the builder throws IndexOutOfRangeException. It
            // first sets lcError to an "Error : " text, and it sends nothing after the lookup.
            Assert.Throws<IndexOutOfRangeException>(() => new MainReport().PoaNormalReportData(4711, From, To, 3, "", "", "", "", "", false, false, false, false, true, "POA-MARKET", "Preview", false, "2026-2027", "OPR", ref lcError));
            Assert.StartsWith("Error : ", lcError);
            Assert.Single(StandInServer.Commands);
        }

        /// <summary>
        /// The exceptional-holding builder also needs the parameter row and fails the same way
        /// without it.
        /// </summary>
        [Fact]
        public void ExceptionalHolding_NeedsTheParameterRow_AndValuesFromTheRowInTheQuery()
        {
            string lcError = null;
            Assert.Throws<IndexOutOfRangeException>(() => ExceptionalHolding(ref lcError));
            Assert.StartsWith("Error : ", lcError);
            Assert.Single(StandInServer.Commands);

            AnswerParameterRow("F", "L");
            ExceptionalHolding(ref lcError);
            Assert.Equal("OK", lcError);
            // The closing-rate call names the columns parameter.CGETFACEVALUE and
            // parameter.CGETLASTCLRATE instead of writing the answered F and L as literals.
            AssertSql("dpcdsl.newclosingrate(isindetails.cisincode, to_date('30/09/2026', 'dd/mm/yyyy'), parameter.CGETFACEVALUE, parameter.CGETLASTCLRATE)");
        }

        /// <summary>
        /// Runs the ExcHoldWithAcOpen layout in Preview with blank filters and status A, so both
        /// halves of the test above make the same call.
        /// </summary>
        private static DataSet ExceptionalHolding(ref string lcError)
        {
            return new MainReport().GetDataForExceptionalHoldReport(4711, "Preview", "ExcHoldWithAcOpen", To, To, "", "", "", "", false, "", "", false, "", "", false, "", To, true, To, 1, false, To, 1, false, false, false, false, false, false, false, From, To, "A", "2026-2027", "", false, "OPR", ref lcError);
        }

        /// <summary>
        /// The month count must be a number before it is written into add_months.
        /// </summary>
        [Fact]
        public void MonthCount_MustBeANumber()
        {
            string lcError = null;
            new MainReport().GetNomineeMinor(4711, From, "", "", "", false, "", "", false, "", false, "6", 1, "N", "2026-2027", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            // The string 6 is placed unchanged as the months added to the truncated from-date.
            AssertSql("add_months(trunc(to_date('01/04/2026','dd/mm/yyyy')), 6 )");

            StandInServer.Reset();
            // "6) or (1=1" is not a number, so FormatMonthCount refuses it: the builder returns
            // null and sends no command.
            Assert.Null(new MainReport().GetNomineeMinor(4711, From, "", "", "", false, "", "", false, "", false, "6) or (1=1", 1, "N", "2026-2027", "OPR", ref lcError));
            Assert.Contains("FormatMonthCount", lcError);
            Assert.Empty(StandInServer.Commands);
        }

        /// <summary>
        /// Shows the two ways a database failure surfaces: returned as null, or rethrown when the
        /// builder's last argument asks for it.
        /// </summary>
        [Fact]
        public void DatabaseFailure_ReturnsNullWithTheQuery_OrIsRethrown()
        {
            StandInServer.Fail("TBLCDSLPOAASSIGNMENT", "ORA-12541: no listener");
            string lcError = null;
            // The failing query is caught: ReportPOARegData returns null and puts the query text,
            // recognisable by nfirmnumber, into lcError.
            Assert.Null(new MainReport().ReportPOARegData(4711, From, To, "", "", false, "", "", false, "", false, 1, "N", "2026-2027", "OPR", ref lcError));
            Assert.Contains("nfirmnumber", lcError);

            StandInServer.Fail("tblcdslclflagdetails", "ORA-12541: no listener");
            // With its last argument true, GetDatadorrotroI rethrows the database exception with
            // its ORA-12541 message, but still writes "Query : " and the SQL into lcError first.
            var loError = Assert.Throws<StandInException>(() => new MainReport().GetDatadorrotroI(4711, From, To, false, "2026-2027", "OPR", ref lcError, true));
            Assert.Contains("ORA-12541", loError.Message);
            Assert.Contains("Query : ", lcError);
        }

        /// <summary>
        /// With the branch-login flag true, the operator filter must appear once in each of the two
        /// parts, so it is counted exactly twice.
        /// </summary>
        [Fact]
        public void BooksNotIssuedReport_KeepsABranchLoginToItsBranches_InBothParts()
        {
            string lcError = null;
            new MainReport().GetDatadorrotroII(4711, From, To, true, "2026-2027", "OPR", ref lcError);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Sql, "tblCdslInetuser.cOperator='OPR'").Count);
        }

        /// <summary>
        /// The nserialno&gt;=0 test appears only for file type 4 when the closure flag is false and
        /// the form is POA-MARKET RESPONSE.
        /// </summary>
        [Fact]
        public void PoaInterdepositoryReport_HidesClosuresUnlessAsked_AndMarketFailHasNoSerialTest()
        {
            AnswerParameterRow("Y", "Y");
            string lcError = null;
            new MainReport().PoaNormalReportData(4711, From, To, 4, "", "", "", "", "", false, false, false, false, false, "POA-MARKET RESPONSE", "Print", false, "2026-2027", "OPR", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("TBLCDSLINTERDEPOSITORY.nserialno>=0");

            // Each pair breaks one of the two conditions: closure true with RESPONSE, or closure
            // false with FAIL. In both cases the serial test must be absent.
            foreach (var (vBCLOSURE, vFormOption) in new[] { (true, "POA-MARKET RESPONSE"), (false, "POA-MARKET FAIL") })
            {
                StandInServer.Reset();
                AnswerParameterRow("Y", "Y");
                new MainReport().PoaNormalReportData(4711, From, To, 4, "", "", "", "", "", false, false, false, vBCLOSURE, false, vFormOption, "Print", false, "2026-2027", "OPR", ref lcError);
                Assert.DoesNotContain("nserialno>=0", Sql);
            }
        }

        /// <summary>
        /// In the single-date GetMinorclient form, no nominee table is joined and the branch filter
        /// is repeated in both halves of the union. The ordering must be the last clause, after the
        /// union.
        /// </summary>
        [Fact]
        public void MinorClients_FilterBothPartsOfTheUnion_AndSortAfterIt()
        {
            string lcError = null;
            new MainReport().GetMinorclient(4711, From, "BR1", "", "", false, "", "", false, "", false, "6", 0, "N", "2026-2027", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.DoesNotContain("tblcdslcustnominee", Sql);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Sql, "TBLCDSLCLMAST.Cbranchcode = 'BR1'").Count);
            Assert.EndsWith("order by cclientname, cclientboid", Sql.TrimEnd());
        }

        /// <summary>
        /// The period form of GetMinorclient must also build a union and end with the client-id
        /// ordering.
        /// </summary>
        [Fact]
        public void MinorClientsWithPeriod_SortAfterTheUnionPart()
        {
            string lcError = null;
            new MainReport().GetMinorclient(4711, "BR1", From, To, "", "", false, "", "", false, "", false, false, 6, "Y", 1, "N", "2026-2027", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Contains("union", Sql);
            Assert.EndsWith("order by  cclientboid", Sql.TrimEnd());
        }

        /// <summary>
        /// POA001 comes in unquoted and 'POA002' quoted, and both end up quoted in the POA id list.
        /// </summary>
        [Fact]
        public void ChequeBooksIssuedToPoa_ListEachPoaIdOfTheUserList()
        {
            string lcError = null;
            new MainReport().GetRptChqBookIssueToPoaData(4711, From, To, "", "", false, "", "", false, "POA001, 'POA002'", true, ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("TBLCDSLPOACHQ.CMASTERPOAID in ('POA001','POA002')");
        }

        /// <summary>
        /// The exchange sub-select groups by the same cexchangeid column it selects.
        /// </summary>
        [Fact]
        public void UccRegister_GroupsTheExchangeSubSelectByTheColumnItSelects()
        {
            string lcError = null;
            new MainReport().ReportUCCRegData(4711, From, To, "N", "", "", false, "", "", false, "", false, "", false, "Y", 1, "N", "2026-2027", "OPR", ref lcError);
            Assert.Equal("OK", lcError);
            AssertSql("from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid )");
        }

        /// <summary>
        /// Status PAC is added beside 'Y' in the active-status test, and trim appears only as the
        /// SQL function, never as .trim().
        /// </summary>
        [Fact]
        public void ExceptionalHolding_WritesTheActiveStatusFilterInSql()
        {
            AnswerParameterRow("Y", "Y");
            string lcError = null;
            new MainReport().GetDataForExceptionalHoldReport(4711, "Print", "ExcHoldWithAcOpen", From, To, "", "", "", "", false, "", "", false, "", "", false, "", From, false, From, 1, false, From, 1, false, false, false, false, false, false, false, From, To, "PAC", "2026-2027", "", false, "OPR", ref lcError);
            AssertSql("trim(TBLCDSLCLMAST.cclientstatus) in ('Y','PAC')");
            Assert.DoesNotContain(".trim()", Sql);
        }

        /// <summary>
        /// Counting every '(' against every ')' catches clauses that were opened or closed twice.
        /// This trial balance call passes its start date equal to its first date.
        /// </summary>
        [Fact]
        public void TrialBalanceFromTheStartDate_AndTransactionTypeTen_SendBalancedSql()
        {
            string lcError = null;
            new MainReport().GetCombineDataForTrialBalanceReport(4711, From, To, From, "2026-2027", "", false, 0, "N", "OPR", "N", false, ref lcError);
            Assert.Equal(Sql.Count(c => c == '('), Sql.Count(c => c == ')'));

            StandInServer.Reset();
            new MainReport().TransactionTypeData(4711, "10", From, To, "", "", "", "", "", "", "A", false, "2026-2027", "OPR", ref lcError);
            Assert.Equal(Sql.Count(c => c == '('), Sql.Count(c => c == ')'));
            // Type 10 with the debit/credit value A needs both the trimmed and the untrimmed
            // comparison of ctransactiontype.
            AssertSql("and ( trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in  (10)", "and (  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in  (10)");
        }

        /// <summary>
        /// Sort orders 2 and 3 both order by the setup date first, with the client name or the
        /// client id as the second key.
        /// </summary>
        [Theory]
        [InlineData(2, "order by dnomineesetupdate,cClientname")]
        [InlineData(3, "order by dnomineesetupdate,cclientboid")]
        public void NomineeRegisterWithClientsWithoutNominee_SortsBySetupDateName(int vNSORTORDER, string lcOrderBy)
        {
            string lcError = null;
            new MainReport().ReportNomineeRegData(4711, From, To, "", "", false, "", "", false, "", false, false, "Y", vNSORTORDER, "N", "2026-2027", "OPR", ref lcError);
            Assert.Contains("union all", Sql, StringComparison.OrdinalIgnoreCase);
            AssertSql(lcOrderBy);
            // The setup date is sorted as a date column, not passed through to_date.
            Assert.DoesNotContain("to_date(TBLCDSLCUSTNOMINEE.DNOMINEESETUPDATE", Sql);
        }
    }
}
