/*
 * Builds Oracle SQL text for three back-office lookups and runs it through the inherited execution
 * helpers. One lookup lists the families that hold on a given date, one lists full client, address
 * and back-office flag details, and one finds a closing-rate date or a pair of holding dates for
 * bills. Each method sets its ref message to "OK" before it runs the query. On failure it replaces
 * that message with the stack trace, adds the SQL when asked, and rethrows. Text inputs pass
 * through EscapeSqlText before being placed inside quoted literals.
 */
using System;
using System.Data;
using System.Text;

namespace TelraVio
{
    /// <summary>
    /// This class is used to represents the Client report object.
    /// </summary>
    public partial class MainReport : ValidateConnection
    {

        /// <summary>This method is used to get DataTable of Shareholder Report.</summary>
        /// <param name="vFirmnumber">It is used to firm no.</param>
        /// <param name="vHolddate">It is used to Hold date.</param>
        /// <param name="vFamily">It is used to Family.</param>
        /// <param name="vBranchLogin">It is used to  Branch Login.</param>
        /// <param name="vUsername">It is used to UserName.</param>
        /// <param name="vFinancialyear">It is used to Financial year.</param>
        /// <param name="lcErrorMessage">The parameter will contain the the message from stored procedure like "OK" or "NA" or "Error Message". Return Success or failure.</param>
        /// <param name="lbReturnError">If true it will return exact Error Message.</param>
        /// <returns>DataTable.</returns>
        public DataTable GetListForFamily(long vFirmnumber, DateTime vHolddate, string vFamily, string vBranchLogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder loStringBuilder = new StringBuilder();
            string lcAndFamily = string.Empty;
            try
            {
                if (!string.IsNullOrWhiteSpace(vFamily))
                {
                    lcAndFamily += string.Format(" and TBLCDSLCLMAST.cfamilycode = '{0}' ", EscapeSqlText(vFamily));
                }

                // DISTINCT applies to both selected columns, so many clients of one family holding
                // on the date collapse to one row per family code and name.
                loStringBuilder.AppendLine("select distinct (TBLCDSLFAMILY.cfamilycode) as cfamilycode, TBLCDSLFAMILY.cfamilyname ");
                loStringBuilder.AppendLine("   from TBLCDSLCLHOLDINGDATESNEW, TBLCDSLCLMAST, TBLCDSLFAMILY ");
                // Fragments are joined with AppendFormat, which adds no line break, so every
                // fragment must start or end with a space to keep the keywords apart.
                loStringBuilder.AppendFormat("  where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber =  {0} ", vFirmnumber);
                loStringBuilder.AppendLine(" and TBLCDSLCLHOLDINGDATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                loStringBuilder.AppendLine(" and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                // The C# mask uses MM for month to match Oracle's dd/mm/yyyy; lowercase mm in .NET
                // would give minutes and a wrong date.
                loStringBuilder.AppendFormat(" and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                loStringBuilder.AppendLine(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                loStringBuilder.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
                // Matching on branch as well as firm and family code ties a client only to a
                // family row of its own branch.
                loStringBuilder.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                // The firm number is applied to each joined table, not only through the join
                // conditions.
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                loStringBuilder.AppendFormat(" and TBLCDSLFAMILY.nfirmnumber = {0} ", vFirmnumber);
               

                // Only the exact string "Y" turns on the branch restriction; any other value,
                // including null, returns families from all branches.
                if (vBranchLogin == "Y")
                {
                    loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vUsername));
                    loStringBuilder.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlText(vUsername));
                }

                if (!string.IsNullOrWhiteSpace(lcAndFamily))
                {
                    loStringBuilder.AppendFormat("{0}", lcAndFamily);
                }

                loStringBuilder.AppendLine(" order by TBLCDSLFAMILY.cfamilyname ");
                // The message is set before execution, and the catch overwrites it if
                // ExecuteDataTable throws.
                lcErrorMessage = "OK";
                return ExecuteDataTable(loStringBuilder.ToString());

            }
            catch (Exception ex)
            {
                // The message carries the stack trace rather than the exception text. Because it
                // is a ref parameter, the caller still sees it after the rethrow.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // The SQL added here is whatever the builder held when the failure happened,
                    // which may be only part of the query.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loStringBuilder.ToString();
                }
                throw;
            }
        }



        /// <summary>This method is used to get DataTable of TBLCDSLCLMAST for regenerated single BO report (with new format).</summary>
        /// <param name="vFirmnumber">It is used to firm no.</param>
        /// <param name="vUsername">It is used to login user name.</param>
        /// <param name="vFinancialyear">It is used to financial year.</param>
        /// <param name="vLogin">It is used to login indicate that login is admin or a Branch.</param>
        /// <param name="lcErrorMessage">The parameter will contain the the message from stored procedure like "OK" or "NA" or "Error Message". Return Success or failure.</param>
        /// <param name="lbReturnError">If true it will return exact Error Message.</param>
        /// <returns>DataTable.</returns>
        public DataTable GetBoGlobSingle(int vFirmnumber, string vUsername, string vFinancialyear, string vLogin, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder loStringBuilder = null;
            try
            {
                loStringBuilder = new StringBuilder();

                loStringBuilder.AppendFormat(" select TBLCDSLCLMAST.nFirmnumber,");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientBoId,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLMAST.cClientName,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLMAST.cBranchCode,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLMAST.cFamilyCode,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLMAST.cgroupcode,  ");
                loStringBuilder.AppendFormat(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA , ");
                loStringBuilder.AppendFormat(" ' ' as cNoHolding, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientAddress1,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientAddress2, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientAddress3, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientCity,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientState,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientCountry,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientPincode,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cClientFaxno,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cITPanNumber, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cEmailAddress,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientAddress1,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientAddress2, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientAddress3,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientcity, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientstate,  ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientCountry, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientPincode,  ");
                loStringBuilder.AppendFormat(" ' ' as cPTelindicator, ");
                loStringBuilder.AppendFormat(" ' ' as cpclienttelephoneno, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cPClientFaxno, ");
                loStringBuilder.AppendFormat(" ' ' as cPEmailAddress, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cCustomerCategorycode, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.nCustomerStatuscode, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLDETAILS.cCustomereducationcode, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cEasiFacility, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cEasiestFacility, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmittransactionstatement, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmitBill, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cOmitTranstmtWhileBillPrn, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cFreezaccount, ");
                loStringBuilder.AppendFormat(" TBLCDSLCLBACKOFFDETAILS.cDigitalStatus ");
               
                loStringBuilder.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS, ");
                // DECODE treats a null as equal to null, so clients with no matching POA holder
                // row give 'N' and clients with one give 'Y'. MAX then gives 'Y' for a client if
                // any of its rows found a holder.
                loStringBuilder.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                loStringBuilder.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                // The (+) marks make TBLCDSLBOPOAHOLDER the optional side of an Oracle outer join,
                // so clients appear in the subquery even without holder rows.
                loStringBuilder.AppendFormat(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                if (vFirmnumber > 0)
                {
                    loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                loStringBuilder.AppendFormat(" and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                loStringBuilder.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                loStringBuilder.AppendFormat(" where TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber");
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid");
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber");
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid");
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                // Leaves out accounts whose BO id equals their internal reference number.
                loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.cclientboid != TBLCDSLCLMAST.cdpinternalreferenceno ");
               
                if (vFirmnumber > 0)
                {
                    loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }

                // This works like the branch restriction in GetListForFamily. It is driven by
                // vLogin and uses vFirmnumber even when that value is not positive.
                if (vLogin == "Y")
                {
                    loStringBuilder.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vUsername));
                    loStringBuilder.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlText(vUsername));
                }

                // Results come back ordered by BO id, so each account appears in a stable position
                // in the single-account report.
                loStringBuilder.AppendFormat(" order by TBLCDSLCLDETAILS.cclientboid");

                lcErrorMessage = "OK";
                return ExecuteDataTable(loStringBuilder.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loStringBuilder.ToString();
                }
                throw;
            }
        }



        /// <summary>This method is used to get DataSet for TBLCDSLMARKETDATE,TBLCDSLCLHOLDINGDATESNEW.</summary>
        /// <param name="vFirmnumber">It is used to firm no.</param>
        /// <param name="vFromdate">It is used to from date.</param>
        /// <param name="vTodate">It is used to to date.</param>
        /// <param name="vFormnm">It is used to form name.</param>
        /// <param name="lcErrorMessage">The parameter will contain the the message from stored procedure like "OK" or "NA" or "Error Message". Return Success or failure.</param>
        /// <param name="lbReturnError">If true it will return exact Error Message.</param>
        /// <returns>DataSet.</returns>
        public DataSet GetGlobMarketdate(int vFirmnumber, string vFromdate, string vTodate, string vFormnm, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            try
            {
                // Any form name other than the exact text "CombinedBill" takes the closing-rate
                // branch.
                if (vFormnm != "CombinedBill")
                {
                    // This finds the latest closing-rate date on or before vTodate in
                    // tblcdslmarketnew, with no firm filter. When no row qualifies, MAX returns
                    // null and NVL falls back to vTodate itself. Both dates are text in dd/mm/yyyy
                    // form, and the result is text in the same form.
                    lcQuery = string.Format("select to_char(nvl(max(dlastclrateon),to_date('{0}','dd/mm/yyyy')),'dd/mm/yyyy') as cclosingratedate  from tblcdslmarketnew where dlastclrateon<=to_date('{0}', 'dd/mm/yyyy')", EscapeSqlText(vTodate));
                }
                else
                {
                    // Two aggregate subqueries without GROUP BY each return exactly one row, so
                    // their cross join gives a single row with both dates.
                    lcQuery = string.Format("select a.holdfromdate,b.holdtodate from ");
				
                    lcQuery += string.Format("(Select to_char(nvl(Max(dholdingdate),to_date('{0}','dd/mm/yyyy')),'dd/mm/yyyy')  as holdfromdate From TBLCDSLDATESNEW ", EscapeSqlText(vFromdate));
                    lcQuery += string.Format("Where nfirmnumber  = {0} ", vFirmnumber);
                    // The comparison is strict, so the start is the last holding date before
                    // vFromdate. If the firm's holding dates are D1 < D2 < D3 and vFromdate equals
                    // D2, holdfromdate is D1. When no earlier date exists, vFromdate itself is
                    // returned.
                    lcQuery += string.Format("And TBLCDSLDATESNEW.dholdingdate < to_date('{0}','dd/mm/yyyy')  ) a,", EscapeSqlText(vFromdate));

                    lcQuery += string.Format("(Select to_char(nvl(Max(dholdingdate),to_date('{0}','dd/mm/yyyy')),'dd/mm/yyyy')  as holdtodate From TBLCDSLDATESNEW ", EscapeSqlText(vTodate));
                    lcQuery += string.Format("Where nfirmnumber = {0} ", vFirmnumber);
                    // The comparison is inclusive, so a vTodate equal to D3 in the example above
                    // gives D3. A vTodate before D1 falls back to vTodate itself.
                    lcQuery += string.Format("And TBLCDSLDATESNEW.dholdingdate <= to_date('{0}','dd/mm/yyyy')) b ", EscapeSqlText(vTodate));
                }

                // The query goes out as a one-entry list under the table name "TBLCDSLMARKETdate"
                // for ExecuteQueryUsingThread.
                System.Collections.Generic.List<lcQueryList> loQueryList = new System.Collections.Generic.List<lcQueryList>();
                lcQueryList lsQueryList = default(lcQueryList);
                lsQueryList.lcQuery = lcQuery.ToString();
                lsQueryList.lcTableName = "TBLCDSLMARKETdate";
                loQueryList.Add(lsQueryList);
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // With lbReturnError set, even a success message carries the query text,
                    // labelled as the first query.
                    lcErrorMessage = "OK" + Environment.NewLine + "Query 1 : " + lcQuery.ToString();
                }
                ExecuteQueryUsingThread(loQueryList);
                // The method returns the loDataSet field, which ExecuteQueryUsingThread took new
                // and filled in this call.
                return loDataSet;
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }
    }
}
