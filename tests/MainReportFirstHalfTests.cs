using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

namespace TelraVio.Tests
{
    /// <summary>The jobs of MainReport.cs to MainReport.26.cs, MainReport.PledgeReport.cs, MainReporting.cs and MainReport_ClientFinancialStNew.cs.</summary>
    public class MainReportFirstHalfTests : StandInTest
    {
        private static readonly DateTime From = new DateTime(2026, 4, 1);
        private static readonly DateTime To = new DateTime(2026, 9, 30);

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
            Assert.Equal(3L, loParameters["infirmnumber"]);
            Assert.Equal("MUM", loParameters["icbranch"]);
            Assert.Equal(" ", loParameters["icfamily"]);
            Assert.Equal("Y", loParameters["icisexcludenillbalance"]);
            Assert.Contains("cur_out_sms_provider", loParameters.Keys);
        }

        [Fact]
        public void GetISIN_RunsItsQueryOnAThreadIntoANamedTable()
        {
            StandInServer.Answer("from TBLCDSLISIN", Row("CISINCODE", "INE002A01018"));
            string lcError = null;
            DataSet loData = new MainReport().GetISIN("INE002A01018", ref lcError);
            Assert.Equal("OK", lcError);
            Assert.Equal("INE002A01018", loData.Tables["TBLCDSLISIN"].Rows[0]["CISINCODE"]);
            Assert.Contains("where cisincode = 'INE002A01018'", Last.CommandText);
        }
    }
}
