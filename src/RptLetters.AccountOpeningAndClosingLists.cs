/*
 * Builds Oracle SQL text for two client lists used by letter reports and runs each through
 * ExecuteDataTable, returning the DataTable it gives back. Both list methods append clauses to a
 * StringBuilder in a fixed order: select list, tables, joins, optional filters, then an order by
 * that has to stay last. Text parameters go through EscapeSql before being placed inside quoted
 * literals, while numbers and dates are formatted straight into the SQL. Each method reports
 * through the ref lcErrorMessage: "OK" on success, optionally followed by the SQL text, or the
 * exception stack trace together with a null return on failure.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Linq;
using System.Text;
using System.Data;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// ab'c becomes ab''c; a null input gives null back.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Lists clients of one firm, or of all firms when vFirmnumber is zero or less, whose
        /// account opening date (or closing date, for status C or CLS) lies within vFromdate to
        /// vTodate inclusive, with address, category and back-office flags for each.
        /// </summary>
        public DataTable GetClientListForAccountOpeningLetter(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vClientstatus, string vFINANCIALYEAR, string vBranchLogin, string vLoginName,ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lstrBuilder = null;
            try
            {
                lstrBuilder = new StringBuilder();
                lstrBuilder.AppendLine(" select TBLCDSLCLMAST.nFirmnumber,");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientBoId,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLMAST.cClientName,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLMAST.cBranchCode,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLMAST.cFamilyCode,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLMAST.cgroupcode,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.daccountclosingdate,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLMAST.cclientstatus,  ");
                // nvl makes a client with no row from the tbltemp subquery report 'N' for the POA
                // flag.
                lstrBuilder.AppendLine(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA , ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientAddress1,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientAddress2, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientAddress3, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientCity,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientState,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientCountry,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientPincode,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cClientFaxno,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cITPanNumber, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cEmailAddress,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress1,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress2, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress3,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientcity, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientstate,  ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientCountry, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientPincode,  ");
                // cPTelindicator, cpclienttelephoneno and cPEmailAddress are literals here, not
                // read from any table.
                lstrBuilder.AppendLine(" ' ' as cPTelindicator, ");
                lstrBuilder.AppendLine(" '' as cpclienttelephoneno, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cPClientFaxno, ");
                lstrBuilder.AppendLine(" ' ' as cPEmailAddress, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cCustomerCategorycode, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.nCustomerStatuscode, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, ");
                lstrBuilder.AppendLine(" TBLCDSLCLDETAILS.cCustomereducationcode, ");
                lstrBuilder.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiFacility, ");
                lstrBuilder.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiestFacility, ");
                lstrBuilder.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmittransactionstatement, ");
                lstrBuilder.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement, ");
                lstrBuilder.AppendLine(" nvl(TBLCDSLCLBACKOFFDETAILS.cOmitBill,'N') as cOmitBill , ");
                lstrBuilder.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitTranstmtWhileBillPrn, ");
                lstrBuilder.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cFreezaccount, ");
                lstrBuilder.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cDigitalStatus ");

                lstrBuilder.AppendLine(" from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS, ");
                // The subquery yields one row per firm and BOID: decode gives 'Y' for each
                // outer-joined POA holder row and 'N' when none matched, and max over the group
                // returns 'Y' if any row is 'Y', since 'Y' sorts after 'N'.
                lstrBuilder.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                lstrBuilder.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                lstrBuilder.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                // The same firm filter is added inside the subquery here and again in the outer
                // query below; with vFirmnumber of 0 neither is added.
                if (vFirmnumber > 0)
                {
                    lstrBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                // The (+) on cholder keeps this test part of the outer join, so clients with no
                // holder of type 1 or FRH still get a row, with 'N'.
                lstrBuilder.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') ");
                // Joining TBLCDSLCOMPANY limits the subquery to firms that have a row in that
                // table.
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                lstrBuilder.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                lstrBuilder.AppendLine(" where TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber");
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid");
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber");
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid");
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                // Clients whose BOID equals their internal reference number are left out of the
                // list.
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.cclientboid != TBLCDSLCLMAST.cdpinternalreferenceno ");
                if (vFirmnumber > 0)
                {
                    lstrBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                // The date column is chosen from vClientstatus as passed, untrimmed, while the
                // status filter below trims it; for example ' C' filters on opening date but on
                // status 'C'.
                if (vClientstatus == "C" || vClientstatus == "CLS")
                {

                    // Both bounds are inclusive and written as dd/MM/yyyy text that to_date reads
                    // back with the matching mask; the time part of the DateTime parameters is
                    // dropped.
                    lstrBuilder.AppendFormat(" and (TBLCDSLCLDETAILS.daccountclosingdate>=to_date('{0}','dd/mm/yyyy') and " +
                  "TBLCDSLCLDETAILS.daccountclosingdate<=to_date('{1}','dd/mm/yyyy')) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy"));
                }
                else
                {
                    lstrBuilder.AppendFormat(" and (TBLCDSLCLDETAILS.daccountopeningdate>=to_date('{0}','dd/mm/yyyy') and " +
                    "TBLCDSLCLDETAILS.daccountopeningdate<=to_date('{1}','dd/mm/yyyy')) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")); 
               
                }
                // A blank vClientstatus adds no status filter. A and ACT match any status starting
                // with A, C and CLS any starting with C; any other value must equal the trimmed
                // status exactly.
                if (!string.IsNullOrWhiteSpace(vClientstatus))
                {
                    if(vClientstatus.Trim()=="A"|vClientstatus.Trim()=="ACT")
                    {
                        lstrBuilder.AppendFormat(" and substr(trim(TBLCDSLCLMAST.cclientstatus),1,1) ='{0}' ", "A");
                    }
                    else if (vClientstatus.Trim() == "C" | vClientstatus.Trim() == "CLS")
                    {
                        lstrBuilder.AppendFormat(" and substr(trim(TBLCDSLCLMAST.cclientstatus),1,1) ='{0}' ", "C");
                    }
                    else
                    {
                        lstrBuilder.AppendFormat(" and trim(TBLCDSLCLMAST.cclientstatus) ='{0}' ", EscapeSql(vClientstatus.Trim()));
                    }

                }
                // For a branch login (only the exact value Y) the list is cut to branches the
                // operator holds in tblCdslInetuser for the financial year, plus sub-branches
                // flagged Callowdplogin = 'Y'; {1} and {2} are each used in both halves of the
                // union.
                if (vBranchLogin == "Y")
                {
                    lstrBuilder.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'  " +
                        " union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={1}  and TBLCDSLIESUBBRANCH.cOperator='{2}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", EscapeSql(vFINANCIALYEAR), vFirmnumber, EscapeSql(vLoginName));
                }
                lstrBuilder.AppendLine(" order by TBLCDSLCLDETAILS.cclientboid ");
                // lcErrorMessage is set before the query runs; if ExecuteDataTable throws, the
                // catch replaces it.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // With lbReturnError the full SQL text follows OK and a space.
                    lcErrorMessage = lcErrorMessage + " " + lstrBuilder.ToString();
                }
                return ExecuteDataTable(lstrBuilder.ToString());
            }
            catch (Exception ex)
            {
                // On any failure the caller gets null and the stack trace, not the exception
                // message.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }

        }
        /// <summary>
        /// Lists clients of one firm whose account opening date lies within vFROMDATE to vTODATE
        /// inclusive, with their status description, whatever their client status.
        /// </summary>
        public DataTable GetClientListForNoticeForCLoseLetter(long lnFirmNumber, DateTime vFROMDATE, DateTime vTODATE,  bool vIsBranchlogin, string vFinancialyear, string vUsername,
      ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lstrBuilder = null;
            try
            {
               
                lstrBuilder = new StringBuilder();

                lstrBuilder.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                // initcap capitalises each word of the status description; distinct removes
                // repeated rows.
                lstrBuilder.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLMAST.cclientstatus,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate ");
                lstrBuilder.AppendLine(" from TBLCDSLCLMAST, " +
                    "  TBLCDSLDPSTATUS,TBLCDSLCLDETAILS ");
                lstrBuilder.AppendLine(" where ");
                lstrBuilder.AppendFormat("  TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);

                lstrBuilder.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                lstrBuilder.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy')", vTODATE.ToString("dd/MM/yyyy"));

                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                // The (+) makes this a left join: a client whose status has no TBLCDSLDPSTATUS row
                // still appears, with a null description.
                lstrBuilder.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                lstrBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lstrBuilder.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                // Same branch restriction as in the account opening list, driven here by a bool
                // instead of the Y flag.
                if (vIsBranchlogin)
                {
                    lstrBuilder.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'  " +
                        " union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={1}  and TBLCDSLIESUBBRANCH.cOperator='{2}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", EscapeSql(vFinancialyear), lnFirmNumber, EscapeSql(vUsername));
                }
               
                lstrBuilder.AppendLine(" order by TBLCDSLCLMAST.cclientboid");
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // Here the SQL text follows OK with no space between them.
                    lcErrorMessage = "OK" + lstrBuilder.ToString();
                }
                return ExecuteDataTable(lstrBuilder.ToString());
            }
            catch (Exception ex)
            {

                // The catch adds the SQL built so far after the stack trace.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lstrBuilder.ToString();
                return null;
            }

        }
    }
}
