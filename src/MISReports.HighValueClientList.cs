/*
 * Builds an Oracle query listing one firm's clients whose status starts with 'A', optionally
 * narrowed to one client ID, and returns the rows from ExecuteDataTable.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TelraVio
{
    /// <summary> 
    /// Description: MIS Reports 
    ///              This Class will provide all the MIS Reports related services
    /// </summary>
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Summary: Method to get Client list for High Value Report
        /// </summary>
        public DataTable GetClientListForHighValue(int lnFirmNumber, string lcclientboid, ref string lcErrorMessage)
        {
            StringBuilder loSB = null;
            try
            {
                loSB = new StringBuilder();
                loSB.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                loSB.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLMAST.cclientstatus   ");
                loSB.AppendLine(" from TBLCDSLCLMAST,   TBLCDSLDPSTATUS,TBLCDSLCLDETAILS ");
                // Only the first character is tested, so a status of 'AC' is kept and 'CL' is
                // dropped.
                loSB.AppendLine(" where substr(TBLCDSLCLMAST.cclientstatus,1,1)='A' ");
                // The (+) outer joins keep a client even without a status description or details
                // row; those columns are then null.
                loSB.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                loSB.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+) ");
                loSB.AppendLine(" and TBLCDSLCLMAST.cClientBoId = TBLCDSLCLDETAILS.cClientBoId(+) ");
                // AppendFormat adds no line break, so the trailing space keeps this condition
                // apart from the next fragment.
                loSB.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);

                if (!string.IsNullOrWhiteSpace(lcclientboid))
                {
                    // A null or blank ID adds no filter; otherwise quotes are doubled, so O'NEIL
                    // becomes 'O''NEIL'.
                    loSB.AppendFormat(" and TBLCDSLCLMAST.cClientBoId ='{0}' ", lcclientboid.Replace("'", "''"));
                }

                loSB.AppendLine(" order by TBLCDSLCLMAST.cclientboid");

                // Set before execution; a failure in ExecuteDataTable reaches the catch, which
                // overwrites it.
                lcErrorMessage = "OK";
                return ExecuteDataTable(loSB.ToString());
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so callers must check for a null table.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }
    }
}
