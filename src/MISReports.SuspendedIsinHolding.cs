/*
 * Fetches one client's holdings on a single holding date in securities whose status description is
 * not "Active", summed per client and ISIN. The SQL text is built by formatting in the firm
 * number, client id and date, then run through the inherited ExecuteDataTable. The ref message
 * reports "OK" or the stack trace, with the query text appended when lbReturnError is true.
 */
namespace TelraVio
{
    using System;
    using System.Data;
    using System.Text;

    public partial class MISReports : ValidateConnection
        {
            #region  GetDataForSuspendedIsinHoldreport
            public DataTable GetDataForSuspendedIsinHoldreport(long vFirmnumber, DateTime vFromdate, string vClientboid, ref string lcErrorMessage, bool lbReturnError = true)
            {
                StringBuilder lcQuery = new StringBuilder();
                try
                {
                    lcQuery.AppendLine(" Select   ");
                    lcQuery.AppendLine(" TBLCDSLCLMAST.cclientboid as cclientboid, ");
                    lcQuery.AppendLine(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname,   ");
                    lcQuery.AppendLine(" Sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nholdqty       ");
                    lcQuery.AppendLine(" From TBLCDSLBOHOLDINGNEW,TBLCDSLCLMAST ,TBLCDSLISIN             ");
                    lcQuery.AppendLine(" Where TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber   ");
                    lcQuery.AppendLine("  And TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cClientboid    ");
                    lcQuery.AppendLine("  And TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode    ");
                    // The firm number filters both the holdings table and the client master table.
                    lcQuery.AppendFormat("  And TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                    // The comparison ignores case, and rows with a null status description drop
                    // out because != against null is never true in SQL.
                    lcQuery.AppendFormat(" And  (UPPER(TBLCDSLISIN.CISINSTATUSDESC))!=UPPER('Active')        ");
                    // A null id becomes an empty string, and any single quote is doubled so the id
                    // stays inside its SQL literal.
                    lcQuery.AppendFormat(" And TBLCDSLCLMAST.cclientboid = '{0}' ", (vClientboid ?? string.Empty).Replace("'", "''"));
                    // The dd/MM/yyyy format matches the to_date mask, so day and month are not
                    // swapped.
                    lcQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine(" Group by TBLCDSLCLMAST.cclientboid,              ");
                    lcQuery.AppendLine("      TBLCDSLCLMAST.cClientname,TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname   ");
                    // This sorts by the first selected column, the client BO id.
                    lcQuery.AppendLine(" Order by 1 ");
                    lcErrorMessage = "OK";
                    if (lbReturnError)
                    {
                        lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                    }
                    return this.ExecuteDataTable(lcQuery.ToString());
                }
                catch (Exception lcEx)
                {
                    // Any "OK" text set before the failure is replaced here, and the rethrow still
                    // hands the exception to the caller.
                    lcErrorMessage = "Error : " + lcEx.StackTrace.ToString();
                    if (lbReturnError)
                    {
                        lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                    }
                    throw;
                }
            }
            #endregion
        }
}
