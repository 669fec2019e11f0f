// Plays the larger program: a report screen that asks the library for two reports and shows them.
// Its App.config selects the Oracle stand-in of stubs/, which it registers first.
using System;
using System.Data;
using OracleStandIn;
using TelraVio;

StandInServer.Register();
// What the stand-in answers for the client master query, in place of the firm's data.
DataTable loClients = new DataTable();
loClients.Columns.Add("cClientBoId");
loClients.Columns.Add("cClientName");
loClients.Rows.Add("1201090000000011", "A. Sharma");
StandInServer.Answer("from TBLCDSLCLMAST", loClients);

string lcErrorMessage = null;
DataTable loHighValue = new MISReports().GetClientListForHighValue(3, "1201090000000011", ref lcErrorMessage);
Show("Client list for high value", lcErrorMessage, loHighValue);

DataSet loSummary = new MainReport().GetData(3, new DateTime(2026, 4, 1), new DateTime(2026, 9, 30), new DateTime(2026, 9, 30),
    new DateTime(2026, 9, 30), new DateTime(2026, 4, 1), "MUM", "F01", 1, "2026-2027", true, "N", ref lcErrorMessage);
foreach (DataTable loTable in loSummary.Tables)
{
    Show("Client financial summary, " + loTable.TableName, lcErrorMessage, loTable);
}

Console.WriteLine("Commands that reached the database:");
foreach (ReceivedCommand loCommand in StandInServer.Commands)
{
    Console.WriteLine("[{0}] {1}", loCommand.CommandType, loCommand.CommandText.Trim());
    foreach (var loParameter in loCommand.Parameters)
    {
        Console.WriteLine("    {0} = {1}", loParameter.Key, loParameter.Value);
    }
}

static void Show(string lcTitle, string lcErrorMessage, DataTable loTable)
{
    Console.WriteLine("{0}: {1}, {2} row(s)", lcTitle, lcErrorMessage, loTable.Rows.Count);
    foreach (DataRow loRow in loTable.Rows)
    {
        Console.WriteLine("    " + string.Join(" | ", loRow.ItemArray));
    }
}
