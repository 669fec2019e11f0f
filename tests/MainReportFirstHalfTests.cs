/*
 * Tests each MainReport report method by calling it on a new MainReport and checking what comes
 * back and what was sent to StandInServer. Most tests follow one pattern: queue a row with
 * StandInServer.Answer, call the method with a null error string passed by ref, then assert the
 * error string is or starts with OK. They then check that the queued row comes back in the
 * returned table or in a named table of the returned DataSet. Last, the recorded command is
 * checked, either Last, the whole Commands list, or the AssertSql helper given the argument values
 * the call should carry into its SQL. Tables are compared as exact ordered sequences, so a renamed
 * or reordered table fails a test.
 */
using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The jobs of the first half of the MainReport files, with MainReporting.cs and MainReport_ClientFinancialStNew.cs, each test named after its file.</summary>
    public class MainReportFirstHalfTests : StandInTest
    {
        /// <summary>
        /// A quote inside the client id must be doubled in the SQL literal: the argument 12'01 is
        /// expected to appear as '12''01' in the cclientboid condition. The firm number 7 shows up
        /// as an unquoted number compared with nfirmnumber. From is rendered with to_date in
        /// dd/mm/yyyy form. The queued row's cclientboid must come back as the first row of the
        /// returned table.
        /// </summary>
        [Fact]
        public void GetClientListForClientWiseNillSummary_RunsItsQueryThroughExecuteDataTable()
        {
            StandInServer.Answer("from TBLCDSLBILLSUMMARY", Row("cclientboid", "1201"));
            string lcError = null;
            DataTable loTable = new MainReport().GetClientListForClientWiseNillSummary(7, "12'01", From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("1201", loTable.Rows[0]["cclientboid"]);
            Assert.Contains("TBLCDSLCLMAST.cclientboid='12''01'", Last.CommandText);
            Assert.Contains("TBLCDSLBILLSUMMARY.nfirmnumber = 7", Last.CommandText);
            Assert.Contains("to_date('01/04/2026','dd/mm/yyyy')", Last.CommandText);
        }

        /// <summary>
        /// GetData is the one method here that calls a stored procedure through parameters rather
        /// than building SQL text, so the test checks parameter values instead of command text.
        /// ToDictionary throws on a repeated key, so every parameter name must be unique on the
        /// command. The expected table list is the DataSet's own table order, not sorted.
        /// </summary>
        [Fact]
        public void GetData_CallsItsProcedureWithOneCursorPerTable()
        {
            string lcError = null;
            DataSet loData = new MainReport().GetData(3, From, To, To, To, From, "MUM", " ", 2, "2026-2027", true, "N", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblClFinance", "TBLCDSLSMSPROVIDER" }, loData.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(CommandType.StoredProcedure, Last.CommandType);
            Assert.Equal("dpcdsl.pk_data.sp_getdataforclfinsummary", Last.CommandText);
            var loParameters = Last.Parameters.ToDictionary(p => p.Key, p => p.Value);
            // Assert.Equal here compares a boxed long with the parameter object. The int argument
            // 3 must therefore reach the parameter as a long, because a boxed int 3 is not equal
            // to 3L.
            Assert.Equal(3L, loParameters["infirmnumber"]);
            // The branch and the single-space family argument are passed through unchanged, the
            // space included.
            Assert.Equal("MUM", loParameters["icbranch"]);
            Assert.Equal(" ", loParameters["icfamily"]);
            // The true argument to GetData arrives as the string Y in this parameter.
            Assert.Equal("Y", loParameters["icisexcludenillbalance"]);
            // Only the presence of the SMS-provider cursor parameter is checked, not its value or
            // direction.
            Assert.Contains("cur_out_sms_provider", loParameters.Keys);
        }

        /// <summary>
        /// The queued answer is keyed on the text from TBLCDSLISIN, and the result must be a
        /// DataSet holding a table named TBLCDSLISIN. The ISIN argument is embedded as a quoted
        /// literal in the where clause.
        /// </summary>
        [Fact]
        public void GetISIN_RunsItsQueryOnAThreadIntoANamedTable()
        {
            StandInServer.Answer("from TBLCDSLISIN", Row("CISINCODE", "INE002A01018"));
            string lcError = null;
            DataSet loData = new MainReport().GetISIN("INE002A01018", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("INE002A01018", loData.Tables["TBLCDSLISIN"].Rows[0]["CISINCODE"]);
            Assert.Contains("where cisincode = 'INE002A01018'", Last.CommandText);

            // The same object asked again hands back this call's rows, not the earlier call's.
            var loReport = new MainReport();
            // The first call on the reused object runs against the first answer. Reset and a new
            // answer then change what the server returns, so the final assert fails if GetISIN
            // hands back rows kept from the earlier call on the same object.
            loReport.GetISIN("INE002A01018", ref lcError);
            StandInServer.Reset();
            StandInServer.Answer("from TBLCDSLISIN", Row("CISINCODE", "INE009A01021"));
            Assert.Equal("INE009A01021", loReport.GetISIN("INE009A01021", ref lcError).Tables["TBLCDSLISIN"].Rows[0]["CISINCODE"]);
        }

        /// <summary>
        /// This method reports success with a string that only starts with OK, so StartsWith is
        /// used. The same family string goes to both family arguments. Firm, branch, family, group,
        /// client id and both dates are all expected in the SQL.
        /// </summary>
        [Fact]
        public void MainReport_GetAnnualIncomeTranValueData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetAnnualIncomeTranValueData(4711, From, To, "QvBranc", "QvFamil", "QvFamil", "QvGroup", "1201090000000011", false, "2026-2027", "QvUsern", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc", "QvFamil", "QvGroup", "1201090000000011");
        }

        /// <summary>
        /// The returned DataSet must hold exactly three tables, and the queued row is read from
        /// BANKMAINDATA. Here and in every TableNames check in this class, the expected names are
        /// written in ordinal order.
        /// </summary>
        [Fact]
        public void MainReport_BankReconcilationRegisterData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().BankReconcilationRegisterData(4711, From, To, "QvFROMC", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "BANKMAINDATA", "CBMAINDATA", "MAINDATA" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["BANKMAINDATA"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvFROMC");
        }

        /// <summary>
        /// Branch bill summary: the firm, branch and both dates must reach the SQL. The bool, year
        /// and user arguments are passed but not asserted.
        /// </summary>
        [Fact]
        public void MainReport_GetDataForBranchBillSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForBranchBillSummary(4711, "QvBranc", From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// Only the firm number is checked in the SQL for the client bill summary list, even though
        /// the call also passes From twice and then To.
        /// </summary>
        [Fact]
        public void MainReport_GetListForClientBillSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForClientBillSummary(4711, From, From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711");
        }

        /// <summary>
        /// This is the widest plain-table check. Client id, branch, family, group, both ISINs, both
        /// dates, the year and the user must all reach the SQL, while the null argument and the Y
        /// flag are not asserted. The family string is passed twice, as with the other from/to
        /// family pairs here.
        /// </summary>
        [Fact]
        public void MainReportPledgeReport_GetDataForClientPledge()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForClientPledge(4711, "1201090000000011", "QvBranc", "QvFamil", "QvFamil", "QvGrpuo", "INE002A01018", "INE999Z01019", From, To, null, false, "Y", "2026-2027", "Qvuser", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "QvBranc", "QvFamil", "QvGrpuo", "INE002A01018", "INE999Z01019", "01/04/2026", "30/09/2026", "2026-2027", "Qvuser");
        }

        /// <summary>
        /// The branch is expected as a full equality condition on TBLCDSLCLMAST.cbranchcode rather
        /// than as a bare value. The two int arguments of 1 are not asserted.
        /// </summary>
        [Fact]
        public void MainReportPledgeReport_GetDataForStampDutyReg()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForStampDutyReg(4711, From, To, "QvBranc", 1, 1, false, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "TBLCDSLCLMAST.cbranchcode = 'QvBranc'");
        }

        /// <summary>
        /// Fee bill summary: the fee code argument is expected in the SQL next to the firm and both
        /// dates.
        /// </summary>
        [Fact]
        public void MainReportFeeBills_GetDataForFeeBillSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForFeeBillSummary(4711, "QvFeeco", From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvFeeco", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// Client fee transaction detail: branch, both dates, client id and the fee string are
        /// expected in the SQL. The int argument 1 and the bool are not checked.
        /// </summary>
        [Fact]
        public void MainReportFeeBills_GetDataForClientBillFeeTranDet()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForClientBillFeeTranDet(4711, "QvBranc", From, To, "1201090000000011", "QvFeess", 1, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "01/04/2026", "30/09/2026", "1201090000000011", "QvFeess");
        }

        /// <summary>
        /// The Y flag is not asserted. The user and financial year are, along with the firm, date
        /// and branch.
        /// </summary>
        [Fact]
        public void MainReportFeeBills_GetListForBranch()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForBranch(4711, From, "QvBranc", "Y", "QvUsern", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvBranc", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// The comma-separated list QA1,QB2 must be split and each item quoted, giving 'QA1','QB2'.
        /// The list 1,2 is treated the same way here, giving '1','2'. The DataSet holds a
        /// report-note table beside the holding table, and the queued row is read from the note
        /// table. StartsWith is used because the error string may carry text after OK.
        /// </summary>
        [Fact]
        public void MainReportBranchHolding_GetDataForBranchClientholdingquery()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForBranchClientholdingquery(4711, From, "QvBranc", "QA1,QB2", false, false, From, 1, 1, "Y", "QvUsern", "2026-2027", false, "1,2", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLREPORTNote", "TblBranchHold" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLREPORTNote"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvBranc", "'QA1','QB2'", "QvUsern", "2026-2027", "'1','2'");
        }

        /// <summary>
        /// Holding zoom for one branch, family, ISIN and holding type. Each value must appear in
        /// the SQL along with the user and year.
        /// </summary>
        [Fact]
        public void MainReportBranchHolding_GetDataForBranchClientholdingZoomquery()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForBranchClientholdingZoomquery(4711, From, "QvBranc", "QvFamil", "INE002A01018", "QvHoldi", From, "Y", "QvUsern", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvBranc", "QvFamil", "INE002A01018", "QvHoldi", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// Freeze and unfreeze data is filtered by firm, branch and both dates. The year and user
        /// are passed but not asserted.
        /// </summary>
        [Fact]
        public void MainReportClientFreeze_ClientFreezeUnFreezeData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().ClientFreezeUnFreezeData(4711, "QvBranc", From, To, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvBranc", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// Client fee charge data: the firm, both dates, the user and the year are expected in the
        /// SQL.
        /// </summary>
        [Fact]
        public void MainReportFamilyHoldingAndClientRisk_GetClientBillFeesChgData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientBillFeesChgData(4711, From, To, "Y", "QUserNa", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QUserNa", "2026-2027");
        }

        /// <summary>
        /// Client risk data takes only the firm, a bool, a year and a user, and only the firm is
        /// checked.
        /// </summary>
        [Fact]
        public void MainReportFamilyHoldingAndClientRisk_GetDataForClientRisk()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForClientRisk(4711, false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711");
        }

        /// <summary>
        /// The queued row also carries cgetfacevalue and cGetlastclrate columns set to Y. Unlike
        /// the branch query, the 1,2 list is expected verbatim rather than item-quoted, while
        /// QA1,QB2 is still quoted item by item. The holding rows come back in TBLCDSLFAMILYHold.
        /// </summary>
        [Fact]
        public void MainReportFamilyHoldingAndClientRisk_GetDataForFamilyClientholdingquery()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            var loResult = new MainReport().GetDataForFamilyClientholdingquery(4711, From, true, "QvFromF", "QvToFam", true, "QvFromF", "QvToFam", true, "QA1,QB2", false, false, From, 1, 1, "Y", "QvUsern", "2026-2027", false, "1,2", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLFAMILYHold", "TBLCDSLREPORTNote" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLFAMILYHold"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvFromF", "QvToFam", "'QA1','QB2'", "QvUsern", "2026-2027", "1,2");
        }

        /// <summary>
        /// Family list: firm, date, family, user and year are all expected in the SQL.
        /// </summary>
        [Fact]
        public void MainReportGlobalLists_GetListForFamily()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForFamily(4711, From, "QvFamil", "Y", "QvUsern", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvFamil", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// This method takes its user and year before the Y flag, unlike most others here, so
        /// argument order matters when calling it.
        /// </summary>
        [Fact]
        public void MainReportGlobalLists_GetBoGlobSingle()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetBoGlobSingle(4711, "QvUsern", "2026-2027", "Y", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// The dates go in as strings, and only the second date string is asserted in the SQL. The
        /// result is a DataSet with the single table TBLCDSLMARKETdate.
        /// </summary>
        [Fact]
        public void MainReportGlobalLists_GetGlobMarketdate()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetGlobMarketdate(4711, "01/04/2026", "30/09/2026", "QvFormn", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLMARKETdate" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLMARKETdate"].Rows[0]["ANSWERCOL"]);
            AssertSql("30/09/2026");
        }

        /// <summary>
        /// This test reaches the transaction query builder through GetClientTranStReport and
        /// asserts only one fragment. Three spaces after From are part of the expected text, so any
        /// whitespace change in the generated SQL breaks it.
        /// </summary>
        [Fact]
        public void MainReportClientTransactionQueryByLogin_ClientTranstquery_ViaGetClientTranStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            new MainReport().GetClientTranStReport(4711, From, To, "2026-2027", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, false, false, false, "INE002A01018", "INE999Z01019", false, false, false, false, null, null, 1, "Digital", "Y", "QvLogin", " ", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("From   TBLCDSLTRNHISTORYNEW,");
        }

        /// <summary>
        /// The first part checks the holding query reached through GetClientHoldingReport. The
        /// second calls Clientholdingquery directly and reads the SQL it appends to the first
        /// StringBuilder.
        /// </summary>
        [Fact]
        public void MainReportClientHoldingQueryAtNewRate_Clientholdingquery_ViaGetClientHoldingReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            new MainReport().GetClientHoldingReport(4711, From, From, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, false, false, false, false, null, null, "2026-2027", false, false, false, false, false, "QvUserN", "HoldingNew", false, false, 1, 1, "Digital", false, "Qvcgetl", "Qvcgetf", false, ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("and tblcdslcustfee.dtodate ='31dec2999'");
            var loBill = new System.Text.StringBuilder();
            // The direct call is given literal date strings and the BILL mode with the last flag
            // true. It must write an isindetails section that comes before a tblclosingrate
            // section.
            new MainReport().Clientholdingquery(loBill, new System.Text.StringBuilder(), true, "", 4711, "30/09/2026", "01/04/2026", 1, "Print", false, false, false, "", " Order By cclientboid ", "BILL", "2026-2027", "01/04/2026", false, "01/04/2026", "30/09/2026", false, 0, "01/04/2026", "30/09/2026", "Y", "Y", true);
            string lcBill = loBill.ToString();
            // The text between isindetails as and tblclosingrate as must contain
            // max(dholdingdate). If either marker is missing, IndexOf gives -1, and if they are
            // out of order the length goes negative. In both cases Substring throws, and the test
            // fails with an exception rather than an assert message.
            int lnIsins = lcBill.IndexOf("isindetails as", StringComparison.Ordinal);
            Assert.Contains("max(dholdingdate)", lcBill.Substring(lnIsins, lcBill.IndexOf("tblclosingrate as", StringComparison.Ordinal) - lnIsins));
            var loBillAtOldRate = new System.Text.StringBuilder();
            // This call differs from the one above only in its eleventh argument, now true, and
            // its last argument, now false. With these values the bill text must select an aliased
            // cclientaddress1 column.
            new MainReport().Clientholdingquery(loBillAtOldRate, new System.Text.StringBuilder(), true, "", 4711, "30/09/2026", "01/04/2026", 1, "Print", false, true, false, "", " Order By cclientboid ", "BILL", "2026-2027", "01/04/2026", false, "01/04/2026", "30/09/2026", false, 0, "01/04/2026", "30/09/2026", "Y", "Y", false);
            Assert.Contains("AS cclientaddress1", loBillAtOldRate.ToString());
        }

        /// <summary>
        /// The financial statement query is reached through GetClientFinancialStReport, and only
        /// its join of TBLCDSLGENERALACCT to Showdetails on the firm number is asserted.
        /// </summary>
        [Fact]
        public void MainReportClientFinancialStatementQuery_ClientFinancialStquery_ViaGetClientFinancialStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            new MainReport().GetClientFinancialStReport(4711, From, To, "2026-2027", false, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, false, 1, "Preview", "Y", "QvLogin", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("and TBLCDSLGENERALACCT.nfirmnumber = Showdetails.nfirmnumber");
        }

        /// <summary>
        /// This method takes the date string and client id before the firm number, and the SQL must
        /// carry all three.
        /// </summary>
        [Fact]
        public void MainReportBoHolding_GetBoHoldingSingle()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetBoHoldingSingle("01/04/2026", "1201090000000011", 4711, false, "QvUsern", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("01/04/2026", "1201090000000011", "4711");
        }

        /// <summary>
        /// Global holding: the firm, a date, and the year are expected in the SQL. From is passed
        /// twice, once for each date parameter.
        /// </summary>
        [Fact]
        public void MainReportBoHolding_GetGlobBoHolding()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetGlobBoHolding(4711, From, From, "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "2026-2027");
        }

        /// <summary>
        /// The report must return five named tables, and sp_getclientholdingquery must be one of
        /// the commands sent. It need not be the last one, so Contains over Commands is used
        /// instead of Last. The ISIN-group list is again expected item-quoted, and the last string
        /// argument, Digital, must reach the SQL.
        /// </summary>
        [Fact]
        public void MainReportClientHoldingReport_GetClientHoldingReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientHoldingReport(4711, From, From, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, false, false, false, false, null, null, "2026-2027", false, false, false, false, false, "QvUserN", "HoldingNew", false, false, 1, 1, "Digital", false, "Qvcgetl", "Qvcgetf", false, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLLEDGER", "TBLCDSLREPORTNote", "TblAdress", "TblClientHolding", "TblClientList" }, TableNames(loResult));
            Assert.Contains(StandInServer.Commands, c => c.CommandText == "dpcdsl.pk_executequeryutils.sp_getclientholdingquery");
            AssertSql("4711", "01/04/2026", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "QvUserN", "Digital");
        }

        /// <summary>
        /// The zoom report returns the same table layout as the full transaction report and also
        /// goes through sp_getclientholdingquery. It is checked for both dates, the from/to family
        /// and client ranges, and the ISIN pair.
        /// </summary>
        [Fact]
        public void MainReportClientTransactionStatementZoom_GetClientTranStReportZoom()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientTranStReportZoom(4711, From, To, "QvBRANC", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "1201090000000011", "1201090000000099", "QA1,QB2", false, false, false, false, "INE002A01018", "INE999Z01019", false, false, false, "2026-2027", 1, "Preview", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLLEDGER", "TBLCDSLREPORTNote", "TblAdress", "TblAllTran", "TblClientList" }, TableNames(loResult));
            Assert.Contains(StandInServer.Commands, c => c.CommandText == "dpcdsl.pk_executequeryutils.sp_getclientholdingquery");
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBRANC", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "'QA1','QB2'", "INE002A01018", "INE999Z01019", "2026-2027");
        }

        /// <summary>
        /// This overload takes a year and a client pair plus a * argument. The firm, year, client
        /// id and login are checked, but the * is not.
        /// </summary>
        [Fact]
        public void MainReportClientFinancialStatementSingle_GetClientFinancialStSingle()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientFinancialStSingle(4711, "2026-2027", "1201090000000011", "1201090000000011", "*", "Y", "QvLogIn", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "2026-2027", "1201090000000011", "QvLogIn");
        }

        /// <summary>
        /// Single BO transaction: the string dates, year, client id and login must reach the SQL,
        /// and the QA1,QB2 list is passed but not asserted.
        /// </summary>
        [Fact]
        public void MainReportBoTransactionSingle_GetBoTranSingle()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetBoTranSingle(4711, "01/04/2026", "30/09/2026", "2026-2027", "1201090000000011", "Y", "QvLogin", "QA1,QB2", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "2026-2027", "1201090000000011", "QvLogin");
        }

        /// <summary>
        /// The full transaction statement returns five tables, with the queued row in
        /// TBLCDSLLEDGER. Every filter is checked: branch, group, family and client ranges, quoted
        /// ISIN groups, the ISIN pair, the delivery string and the login.
        /// </summary>
        [Fact]
        public void MainReportClientTransactionStatement_GetClientTranStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientTranStReport(4711, From, To, "2026-2027", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, false, false, false, "INE002A01018", "INE999Z01019", false, false, false, false, null, null, 1, "Digital", "Y", "QvLogin", " ", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLLEDGER", "TBLCDSLREPORTNote", "TblAdress", "TblAllTran", "TblClientList" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLLEDGER"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "2026-2027", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "'QA1','QB2'", "INE002A01018", "INE999Z01019", "Digital", "QvLogin");
        }

        /// <summary>
        /// The combined bill returns five tables, and it too must send sp_getclientholdingquery.
        /// The login is expected as an equality condition on tblCdslInetuser.cOperator, not as a
        /// bare value.
        /// </summary>
        [Fact]
        public void MainReportCombinedBill_GetCombBillReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetCombBillReport(4711, "QvSortO", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, "Y", "2026-2027", "QvLogin", "Preview", "QvFormn", From, To, From, To, From, To, To, false, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLLEDGER", "TBLCDSLREPORTNote", "TblBillFirst", "TblClient", "TblHold" }, TableNames(loResult));
            Assert.Contains(StandInServer.Commands, c => c.CommandText == "dpcdsl.pk_executequeryutils.sp_getclientholdingquery");
            AssertSql("4711", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "'QA1','QB2'", "2026-2027", "01/04/2026", "30/09/2026", "tblCdslInetuser.cOperator='QvLogin'");
        }

        /// <summary>
        /// This overload of GetClientFinancialStSingle takes only a firm and two dates, and all
        /// three must appear in the SQL.
        /// </summary>
        [Fact]
        public void MainReportClientFinancialStatementForPeriod_GetClientFinancialStSingle()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientFinancialStSingle(4711, From, To, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// The ISIN-group list is expected here as a parenthesised quoted list, ('QA1','QB2'). The
        /// single result table is TblMain. The A argument and the bool flags are not asserted.
        /// </summary>
        [Fact]
        public void MainReportHoldingTypeWise_HoldingTypeWiseReportData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().HoldingTypeWiseReportData(4711, "A", From, From, false, "QvFROMC", "1201090000000011", "QvBranc", "QvFamil", "QvFamil", "QvGroup", "QvHOLDI", "QA1,QB2", false, "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblMain"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvFROMC", "1201090000000011", "QvBranc", "QvFamil", "QvGroup", "QvHOLDI", "('QA1','QB2')");
        }

        /// <summary>
        /// The ISIN holding query, like the family one, gets a row with the cgetfacevalue and
        /// cGetlastclrate columns. The ISIN-group list is quoted item by item, while the 1,2 list
        /// must appear verbatim.
        /// </summary>
        [Fact]
        public void MainReportIsinHolding_GetDataForIsinClientholdingquery()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1", "cgetfacevalue", "Y", "cGetlastclrate", "Y"));
            string lcError = null;
            var loResult = new MainReport().GetDataForIsinClientholdingquery(4711, From, false, "QvBranc", "QvGroup", "QvFamil", "QvFamil", true, "INE002A01018", "INE999Z01019", true, "INE002A01018", "INE999Z01019", true, "QA1,QB2", false, From, 1, 1, "Y", "QUserNa", "2026-2027", false, false, "1,2", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLISINHold", "TBLCDSLREPORTNote" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLISINHold"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "QvBranc", "QvGroup", "QvFamil", "INE002A01018", "INE999Z01019", "'QA1','QB2'", "QUserNa", "2026-2027", "1,2");
        }

        /// <summary>
        /// ISIN list: the firm, date, ISIN, branch, family, user and year are expected, and success
        /// is checked with StartsWith.
        /// </summary>
        [Fact]
        public void MainReportIsinHolding_GetListForIsin()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForIsin(4711, From, "INE002A01018", "QvBranc", "QvFamil", "QvFamil", "Y", "QUserNa", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "INE002A01018", "QvBranc", "QvFamil", "QUserNa", "2026-2027");
        }

        /// <summary>
        /// The IPO variant takes no user, year or flag, and only its own arguments are checked.
        /// </summary>
        [Fact]
        public void MainReportIsinPledgeAndTransaction_GetListForIsinIPO()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForIsinIPO(4711, From, "INE002A01018", "QvBranc", "QvFamil", "QvFamil", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "INE002A01018", "QvBranc", "QvFamil");
        }

        /// <summary>
        /// In the pledge data the user and year are expected as full equality conditions: cOperator
        /// against the user and cfinancialyear against the year.
        /// </summary>
        [Fact]
        public void MainReportIsinPledgeAndTransaction_GetDataForIsinPledge()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForIsinPledge(4711, From, To, false, From, "QvBranc", "QvGroup", "QvFamil", "QvFamil", "INE002A01018", "Y", "QUserNa", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc", "QvGroup", "QvFamil", "INE002A01018", "tblCdslInetuser.cOperator='QUserNa'", "cfinancialyear='2026-2027'");
        }

        /// <summary>
        /// The pledge list adds an int argument of 1 and the Y flag, neither of which is asserted.
        /// </summary>
        [Fact]
        public void MainReportIsinPledgeAndTransaction_GetListForIsinPledge()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForIsinPledge(4711, From, To, "INE002A01018", "QvBranc", "QvFamil", "QvFamil", 1, "Y", "QUserNa", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "INE002A01018", "QvBranc", "QvFamil", "QUserNa", "2026-2027");
        }

        /// <summary>
        /// The transaction list is checked for the same values as the pledge list. Its trailing
        /// bool comes just before the error string.
        /// </summary>
        [Fact]
        public void MainReportIsinPledgeAndTransaction_GetListForIsinTran()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForIsinTran(4711, From, To, "INE002A01018", "QvBranc", "QvFamil", "QvFamil", "Y", "QUserNa", "2026-2027", false, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "INE002A01018", "QvBranc", "QvFamil", "QUserNa", "2026-2027");
        }

        /// <summary>
        /// The ISIN transaction data takes from/to ISIN pairs twice and the quoted group list. The
        /// user and year must reach the SQL.
        /// </summary>
        [Fact]
        public void MainReportIsinPledgeAndTransaction_GetDataForIsinTransaction()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForIsinTransaction(4711, From, To, "QvBranc", "QvFamil", "QvFamil", true, "INE002A01018", "INE999Z01019", true, "INE002A01018", "INE999Z01019", true, "QA1,QB2", false, false, "Y", "QUserNa", "2026-2027", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "QvBranc", "QvFamil", "INE002A01018", "INE999Z01019", "'QA1','QB2'", "QUserNa", "2026-2027");
        }

        /// <summary>
        /// This test uses the same call as the one above but asserts a fragment of the generated
        /// column list. The spacing and the nMAINFLAG alias must match exactly.
        /// </summary>
        [Fact]
        public void MainReportQueryThreadsAndIsinTransactionQuery_IsinTranstquery_ViaGetDataForIsinTransaction()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            new MainReport().GetDataForIsinTransaction(4711, From, To, "QvBranc", "QvFamil", "QvFamil", true, "INE002A01018", "INE999Z01019", true, "INE002A01018", "INE999Z01019", true, "QA1,QB2", false, false, "Y", "QUserNa", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            AssertSql("a.nflag ,a.ctransactiontypedata,a.mainflag as nMAINFLAG,");
        }

        /// <summary>
        /// The bill summary returns Table2 next to its two named bill tables. It must send
        /// sp_getclientbillquery among its commands.
        /// </summary>
        [Fact]
        public void MainReportObligationBills_GetReportDataForClientWiseBillSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetReportDataForClientWiseBillSummary(4711, "1201090000000011", From, To, ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "Table2", "TblClBill", "TblClBillSum" }, TableNames(loResult));
            Assert.Contains(StandInServer.Commands, c => c.CommandText == "dpcdsl.pk_executequeryutils.sp_getclientbillquery");
            AssertSql("4711", "1201090000000011", "01/04/2026", "30/09/2026");
        }

        /// <summary>
        /// Obligation bill client list: the firm, user and year are expected in the SQL. This
        /// method takes its Y flag last before the error string.
        /// </summary>
        [Fact]
        public void MainReportObligationBills_GetObligationbillClList()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetObligationbillClList(4711, "QvUsern", "2026-2027", "Y", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// Obligation bill main data takes its dates as strings. Both dates must appear in the SQL,
        /// together with the client, user and year.
        /// </summary>
        [Fact]
        public void MainReportObligationBills_GetObligationbillMain()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetObligationbillMain(4711, "01/04/2026", "30/09/2026", "1201090000000011", "QvUsern", "2026-2027", "Y", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// The bill data comes back as MainData and ReportNote, and the queued row is read from
        /// MainData.
        /// </summary>
        [Fact]
        public void MainReportObligationBillData_GetObligationBillData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetObligationBillData(4711, "01/04/2026", "30/09/2026", "1201090000000011", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal(new[] { "MainData", "ReportNote" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["MainData"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "2026-2027");
        }

        /// <summary>
        /// The off-market buyers call returns TblDPU9 and TblMain, and the queued row is read from
        /// TblDPU9.
        /// </summary>
        [Fact]
        public void MainReportOffMarketBuyersAndDpu9_OffmktBuyersData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().OffmktBuyersData(4711, "1201090000000011", "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TblDPU9", "TblMain" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TblDPU9"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// DPU9 data adds both dates to the client, year and user, and all of them must reach the
        /// SQL.
        /// </summary>
        [Fact]
        public void MainReportOffMarketBuyersAndDpu9_DPU9Data()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().DPU9Data(4711, From, To, "1201090000000011", "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "1201090000000011", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// The register variant takes the same arguments as OffmktBuyersData but returns a single
        /// table.
        /// </summary>
        [Fact]
        public void MainReportOffMarketBuyersAndDpu9_OffmktBuyersRegData()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().OffmktBuyersRegData(4711, "1201090000000011", "Y", "2026-2027", "QvUsern", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "1201090000000011", "2026-2027", "QvUsern");
        }

        /// <summary>
        /// This repeats the call checked at the financial statement query test above. Here the full
        /// result is checked: exactly TBLCDSLLEDGER and TblAdress, an exact OK, and every filter
        /// value in the SQL, the login included.
        /// </summary>
        [Fact]
        public void MainReportClientFinancialStNew_GetClientFinancialStReport()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetClientFinancialStReport(4711, From, To, "2026-2027", false, "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", true, "1201090000000011", "1201090000000099", true, "QA1,QB2", true, false, false, 1, "Preview", "Y", "QvLogin", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal(new[] { "TBLCDSLLEDGER", "TblAdress" }, TableNames(loResult));
            Assert.Equal("ROW1", loResult.Tables["TBLCDSLLEDGER"].Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "30/09/2026", "2026-2027", "QvBRANC", "QvGROUP", "QvFROMF", "QvTOFAM", "1201090000000011", "1201090000000099", "'QA1','QB2'", "QvLogin");
        }

        /// <summary>
        /// Zoom list: the firm, date, ISIN and client id must all reach the SQL.
        /// </summary>
        [Fact]
        public void MainReporting_GetListForBranchClientTranZoomquery()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForBranchClientTranZoomquery(4711, From, "INE002A01018", "1201090000000011", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "INE002A01018", "1201090000000011");
        }

        /// <summary>
        /// GetCatagoryTypeDetails takes no filter, and its SQL must read from tblcdslcustproduct.
        /// </summary>
        [Fact]
        public void MainReporting_GetCatagoryTypeDetails()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetCatagoryTypeDetails(ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("from tblcdslcustproduct");
        }

        /// <summary>
        /// The category-wise summary passes the client pair twice and then the category argument.
        /// The firm, date, category, client range, user and year are expected in the SQL.
        /// </summary>
        [Fact]
        public void MainReporting_GetDataForCatagorywiseHoldingSummary()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForCatagorywiseHoldingSummary(4711, From, false, From, "Qvccust", "1201090000000011", "1201090000000099", "1201090000000011", "1201090000000099", true, true, 1, "Y", "QvUsern", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "Qvccust", "1201090000000011", "1201090000000099", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// The detailed category-wise holding takes the same arguments as the summary and is
        /// checked for the same values.
        /// </summary>
        [Fact]
        public void MainReporting_GetDataForCatagorywiseHolding()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetDataForCatagorywiseHolding(4711, From, false, From, "Qvccust", "1201090000000011", "1201090000000099", "1201090000000011", "1201090000000099", true, true, 1, "Y", "QvUsern", "2026-2027", ref lcError);
            Assert.StartsWith("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711", "01/04/2026", "Qvccust", "1201090000000011", "1201090000000099", "QvUsern", "2026-2027");
        }

        /// <summary>
        /// GetListForCBCODE takes only the firm number, which is the single value checked in the
        /// SQL.
        /// </summary>
        [Fact]
        public void MainReporting_GetListForCBCODE()
        {
            StandInServer.Answer("", Row("ANSWERCOL", "ROW1"));
            string lcError = null;
            var loResult = new MainReport().GetListForCBCODE(4711, ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("ROW1", loResult.Rows[0]["ANSWERCOL"]);
            AssertSql("4711");
        }
    }
}
