/*
 * Builds one Oracle SQL text for a firm's depository transactions between two dates and returns
 * the rows as a DataTable. Each row carries the client, the security, a holding label (Demat,
 * Remat, Pledge, Lock-In or Free) derived from the type, code and status columns, and the quantity
 * split into credit and debit columns. The error text goes back through a ref string, and the
 * exception is still rethrown to the caller.
 */
using Ionic.Zip;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region <Customer Wise Holding Report>

        /// <summary>
        /// Returns one row per included transaction of firm vFirmnumber dated from vDFROMDATE to
        /// vDTODATE, both inclusive, sorted by client and security. lcErrorMessage is "OK" on
        /// success; lbReturnError only adds the query text to the message on failure.
        /// </summary>
        public DataTable GetClientFinancialStSingle(int vFirmnumber, DateTime vDFROMDATE, DateTime vDTODATE, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try so that the catch block can still read the partly or fully
            // built query.
            StringBuilder lcQuery = new StringBuilder();

            try
            {
                // The tranall subquery holds the firm's rows that are inside the date range and
                // flagged for inclusion. The outer query gives it the alias TBLCDSLTRNHISTORYNEW,
                // so every later column reference reads these rows and not the whole table.
                lcQuery.AppendFormat(" with tranall as ( ");
                lcQuery.AppendFormat(" select *  from TBLCDSLTRNHISTORYNEW ");
                lcQuery.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0}", vFirmnumber);
                // Dates are inlined as text, and the .NET pattern dd/MM/yyyy lines up with the
                // Oracle mask dd/mm/yyyy. Any time of day on the parameters is dropped.
                lcQuery.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}', 'dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}', 'dd/mm/yyyy')", vDTODATE.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("   and TBLCDSLTRNHISTORYNEW.cincludetransaction = 'Y' ) ");
                lcQuery.AppendFormat(" select  TBLCDSLCLMAST.nfirmnumber as nfirmnumber,TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.cclientname, ");
                lcQuery.AppendFormat("           TBLCDSLTRNHISTORYNEW.cisincode as cisincode,  TBLCDSLISIN.cisinshortname as cisinshortname, ");
                lcQuery.AppendFormat("          TBLCDSLTRNHISTORYNEW.dtransactiondate as dtransactiondate,  ");
                // A transaction number greater than 1 is shown as text, and anything else becomes
                // a single space. For example 5 gives sign(4)=1, so '5' is shown; 1 gives
                // sign(0)=0, and null gives a null sign, so both fall to ' '.
                lcQuery.AppendFormat("          decode(sign(TBLCDSLTRNHISTORYNEW.ncdsltransactionno - 1), 1,  ");
                lcQuery.AppendFormat("                  to_char(TBLCDSLTRNHISTORYNEW.ncdsltransactionno), ' ') as ncdsltransactionno,  ");
                // The CASE takes the first WHEN that matches. Types outside every list are
                // labelled Free.
                lcQuery.AppendFormat("                    case                                           ");
                lcQuery.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('6','DMT') then                ");
                lcQuery.AppendFormat("       'Demat'                                                       ");
                lcQuery.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('7','RMT') then                ");
                lcQuery.AppendFormat("       'Remat'                                                       ");
                lcQuery.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
                lcQuery.AppendFormat("       'Pledge'                                                      ");
                lcQuery.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('12','FFD') then               ");
                lcQuery.AppendFormat("       'Lock-In'                                                     ");
                lcQuery.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype ) in ('21','CAD', 'CAC') then               ");
                // Within types 21/CAD/CAC, only the listed transaction codes count as Lock-In, and
                // every other code is labelled Free.
                lcQuery.AppendFormat("       (case                                                         ");
                lcQuery.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
                lcQuery.AppendFormat("       'Lock-In'                                                     ");
                lcQuery.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
                lcQuery.AppendFormat("       'Lock-In'                                                     ");
                lcQuery.AppendFormat("      else                                                           ");
                lcQuery.AppendFormat("       'Free'                                                        ");
                // Within types 22/ACD, the label depends on the status code and not the
                // transaction code.
                lcQuery.AppendFormat("  end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('22','ACD','CAC' ) then (case         ");
                lcQuery.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
                lcQuery.AppendFormat("      'Lock-In'                                                      ");
                lcQuery.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
                lcQuery.AppendFormat("      'Lock-In'                                                      ");
                lcQuery.AppendFormat("     else                                                            ");
                lcQuery.AppendFormat("      'Free'                                                         ");
                lcQuery.AppendFormat(" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype,  ");
                lcQuery.AppendFormat("          TBLCDSLTRNHISTORYNEW.ccountersettlementid as ccountersettlementid,         ");
                lcQuery.AppendFormat("          TBLCDSLTRNHISTORYNEW.ccdsldescription as ccdsldescription,                 ");
                lcQuery.AppendFormat("          TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr,                                      ");
                // A row fills exactly one of ncrqty and ndrqty, based on cdrcr. For example, a
                // debit of 100 gives ncrqty 0 and ndrqty 100. A cdrcr other than C or D gives 0 in
                // both.
                lcQuery.AppendFormat("          case when cdrcr in ('C') then TBLCDSLTRNHISTORYNEW.nquantity else 0  end  as ncrqty,  ");
                lcQuery.AppendFormat("          case when cdrcr in ('D') then TBLCDSLTRNHISTORYNEW.nquantity else 0  end  as ndrqty   ");
                // Only the fees table is outer-joined, through (+) in the WHERE clause. A
                // transaction with no client master, security or back-office row is dropped.
                lcQuery.AppendFormat("     from tranall TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLDPCLFEES, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCLMAST  ");
                lcQuery.AppendFormat("    where TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.nfeescode = TBLCDSLDPCLFEES.nfeescode(+)  ");
                // This repeats the filters already applied inside tranall, so the result matches
                // either way.
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode  ");
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}', 'dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}', 'dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.cincludetransaction = 'Y'   ");
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid ");
                lcQuery.AppendFormat("      and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                // Types that start with '-' pass only when they are exactly '-99' or '-1'. Other
                // types must also give a dpcdsl.valnum value of at least 0, with null counted as
                // 0.
                lcQuery.AppendFormat("      and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) or  (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-99' or ");
                lcQuery.AppendFormat("           (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-1') ");
                // Rows are grouped by firm, client and security, then ordered by type, date and
                // debit/credit flag.
                lcQuery.AppendFormat("   order by nfirmnumber, cclientboid,  cisinshortname, cisincode,  ");
                lcQuery.AppendFormat("         ctransactiontype, dtransactiondate,  cdrcr                ");

                // This is set before the query runs, so a failed query is reported only by the
                // catch block.
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception Ex)
            {
                // The message holds the stack trace and not Ex.Message.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();

                if (lbReturnError)
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();

                // The error text has already been written through the ref parameter when the
                // original exception is rethrown, so the caller sees both.
                throw;
            }
        }

        #endregion </Customer Wise Holding Report>
    }
}
