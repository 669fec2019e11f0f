using System;
using System.Data;
using System.Linq;
using OracleStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraVio.Tests
{
    /// <summary>Registers the Oracle stand-in and starts each test with no answers and no commands.</summary>
    public abstract class StandInTest
    {
        static StandInTest()
        {
            StandInServer.Register();
        }

        protected StandInTest()
        {
            StandInServer.Reset();
        }

        /// <summary>A table of one row, of the columns and values given in pairs.</summary>
        protected static DataTable Row(params object[] laPairs)
        {
            DataTable loTable = new DataTable("Answer");
            for (int i = 0; i < laPairs.Length; i += 2)
            {
                loTable.Columns.Add((string)laPairs[i], laPairs[i + 1].GetType());
            }
            loTable.Rows.Add(Enumerable.Range(0, laPairs.Length / 2).Select(i => laPairs[2 * i + 1]).ToArray());
            return loTable;
        }

        protected static readonly DateTime From = new DateTime(2026, 4, 1);
        protected static readonly DateTime To = new DateTime(2026, 9, 30);

        /// <summary>Answers the firm's TBLCDSLPARAMETER read with one row of the two rate flags.</summary>
        protected static void AnswerParameterRow(string lcGetFaceValue, string lcGetLastClRate)
        {
            StandInServer.Answer("from TBLCDSLPARAMETER where", Row("cgetfacevalue", lcGetFaceValue, "cgetlastclrate", lcGetLastClRate));
        }

        /// <summary>The names of a DataSet's tables, in ordinal order (the threads fill them in any order).</summary>
        protected static string[] TableNames(DataSet loData)
        {
            return loData.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>Asserts that each fragment reached the stand-in, in a command's text or a parameter's value.</summary>
        protected static void AssertSql(params string[] laFragments)
        {
            string lcAll = string.Join("\n", StandInServer.Commands.Select(c => c.CommandText + "\n" + string.Join("\n", c.Parameters.Select(p => Convert.ToString(p.Value)))));
            foreach (string lcFragment in laFragments)
            {
                Assert.Contains(lcFragment, lcAll);
            }
        }

        /// <summary>The text of every query that reached the stand-in, joined.</summary>
        protected static string Sql => string.Join("\n", StandInServer.Commands.Select(c => c.CommandText));

        protected static ReceivedCommand Last => StandInServer.Commands.Last();
    }
}
