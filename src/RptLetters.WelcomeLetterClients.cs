/*
 * Builds Oracle query text that lists distinct clients of one firm whose status is 'ACT' or 'A'
 * and whose account opening date lies in a range, and runs it through ExecuteDataTable from the
 * base class. Branch logins are further limited to the branches tied to the user. Any error is
 * returned as null, with the stack trace in the ref message.
 */
using System;
using System.Data;
using System.Text;

namespace TelraVio
{
	public partial class RptLetters : ValidateConnection
	{
		public DataTable GetClientListForWelcomeLetter(int lnFirmNumber, DateTime ldFromDate, DateTime ldToDate, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage)
		{
			StringBuilder lcCmdText = null;
			try
			{
				lcCmdText = new StringBuilder();
				lcCmdText.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
				lcCmdText.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLMAST.cclientstatus   ");
				lcCmdText.AppendLine(" from TBLCDSLCLMAST,   TBLCDSLDPSTATUS,TBLCDSLCLDETAILS ");
				lcCmdText.AppendLine(" where trim(TBLCDSLCLMAST.cclientstatus) in ('ACT','A') ");
				lcCmdText.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
				lcCmdText.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+) ");
				lcCmdText.AppendLine(" and TBLCDSLCLMAST.cClientBoId = TBLCDSLCLDETAILS.cClientBoId(+) ");
				lcCmdText.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);
				// Both dates are written as dd/MM/yyyy to match the to_date mask, and both bounds
				// are inclusive.
				lcCmdText.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", ldFromDate.ToString("dd/MM/yyyy"));
				lcCmdText.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy')  ", ldToDate.ToString("dd/MM/yyyy"));
				if (vIsBranchlogin == true)
				{
					// The user name and financial year pass through EscapeSqlLiteral. The subquery
					// opened here is closed by the parenthesis that ends the union on the next
					// line.
					lcCmdText.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), lnFirmNumber, EscapeSqlLiteral(vUsername));
					lcCmdText.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlLiteral(vUsername));
				}
				// The order by is appended after the optional branch filter, so it always ends the
				// text.
				lcCmdText.AppendLine(" order by TBLCDSLCLMAST.cclientboid");
				// "OK" is set before the query runs; if the query throws, the catch block
				// overwrites it.
				lcErrorMessage = "OK";
				return ExecuteDataTable(lcCmdText.ToString());
			}
			catch (Exception lSQLException)
			{
				lcErrorMessage = lSQLException.StackTrace.ToString();
				return null;
			}
		}

		private static string EscapeSqlLiteral(string lcValue)
		{
			// Doubles each single quote, so a'b becomes a''b. A null value stays null, and
			// AppendFormat writes it as empty text.
			return lcValue == null ? null : lcValue.Replace("'", "''");
		}
	}
}
