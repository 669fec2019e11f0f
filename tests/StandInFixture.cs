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

        /// <summary>The text of every query that reached the stand-in, joined.</summary>
        protected static string Sql => string.Join("\n", StandInServer.Commands.Select(c => c.CommandText));

        protected static ReceivedCommand Last => StandInServer.Commands.Last();
    }
}
