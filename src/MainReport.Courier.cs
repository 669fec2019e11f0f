/*
 * Builds Oracle SQL text for client bill reports and courier master lookups, then runs it. It
 * fills in dates, firm number and optional client, branch, code and name filters from the caller's
 * arguments, and passes user-supplied text through EscapeSql or BuildCodeInList. The bill report
 * hands its two query strings to a stored procedure and loads the cursors it returns into a
 * DataSet. The courier methods run their text through ExecuteDataTable. Each method reports "OK"
 * or an error text through the ref lcErrorMessage argument, but only the bill report rethrows on
 * failure.
 */
using System;
using Microsoft.Win32;
using System.Data.Common;
using System.Data;
using System.Diagnostics;
using System.Data.OleDb;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Net.Http;
using Ionic.Zip;
using System.Net.Http.Headers;

using System.Data.SqlTypes;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using NUnrar = Ionic.Zlib;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {

        #region Client
        
        /// <summary>
        /// Returns a DataSet with the bill list in TblClBill and the year/month totals in
        /// TblClBillSum. Both use the same firm, date window, positive-amount, client and branch
        /// filters, so the two tables stay consistent with each other.
        /// </summary>
        public DataSet GetReportDataForClientWiseBillSummary(long vFirmnumber, string vClientid, DateTime vFromdate, DateTime vTodate, string vIsBranchLogin, string vCFINANCIALYEAR,
            string vLoginName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            DataSet lDS2 = null;
            DbCommand lDbCmd = null; string[] lstable;
            // Despite its name, this holds the whole text of the first query, the bill list, not
            // just a where clause.
            string maddnlwhere = string.Empty;//additonalwhere
            // Despite its name, this holds the whole text of the second query, the monthly totals.
            string stateincometax = string.Empty;
            string insrights = string.Empty;

            try
            {
                lDS2 = new DataSet();

                #region Query for getting client bill ledger
                maddnlwhere = "select TBLCDSLBILLSUMMARY.nfirmnumber,TBLCDSLBILLSUMMARY.cclientboid, TBLCDSLCLMAST.cclientname,TBLCDSLBILLSUMMARY.dbilldate, TBLCDSLBILLSUMMARY.cbillnumber, TBLCDSLBILLSUMMARY.dstarttransactiondate, ";
                maddnlwhere += "  TBLCDSLBILLSUMMARY.dendtransactiondate, TBLCDSLBILLSUMMARY.nbillamount ";
                maddnlwhere += " from TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY,TBLCDSLCLMAST ";
                // The .NET format dd/MM/yyyy matches the Oracle mask dd/mm/yyyy. Day 5 of month 3
                // renders as 05/03 followed by the four-digit year. A bill counts only when its
                // whole transaction span lies inside the window.
                maddnlwhere += string.Format(" where  TBLCDSLBILLSUMMARY.dstarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                maddnlwhere += string.Format(" and TBLCDSLBILLSUMMARY.dendtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                maddnlwhere += string.Format(" and TBLCDSLBILLSUMMARY.nfirmnumber = {0} ", vFirmnumber);
                maddnlwhere += " and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ";
                maddnlwhere += " and TBLCDSLBILLSUMMARY.cclientboid=TBLCDSLCLMAST.cclientboid ";
                maddnlwhere += "  and TBLCDSLBILLSUMMARY.nbillamount > 0 ";

                // A null, empty or blank client id leaves the query covering every client of the
                // firm.
                if (string.IsNullOrWhiteSpace(vClientid) == false)
                {
                    maddnlwhere += string.Format(" and TBLCDSLBILLSUMMARY.cclientboid = '{0}' ", EscapeSql(vClientid));
                }

                // Only the exact string "Y" turns on the branch restriction. The allowed branch
                // codes are the login's own codes for the given financial year, united with the
                // sub-branches where that operator has Callowdplogin set to 'Y'.
                if (vIsBranchLogin == "Y")
                {
                    maddnlwhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' "
                        , EscapeSql(vCFINANCIALYEAR), vFirmnumber, EscapeSql(vLoginName)
                        );

                    // This fragment closes the parenthesis opened by the "in (" subquery above, so
                    // the two appends must stay together and in this order.
                    maddnlwhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}"
                            + "  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ",
                        vFirmnumber, EscapeSql(vLoginName)
                        );
                }

                // The order by has to come last, after every optional filter has been appended.
                maddnlwhere += "  order by TBLCDSLBILLSUMMARY.dbilldate ";
                #endregion



                #region Query to get the year wise summary of the client

                // Sums bill amounts per calendar year and month of the transaction start date,
                // returning cyear, cmonthname, namount and cmonth.
                stateincometax = " select  to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'yyyy') as cyear,  ";
                stateincometax += " to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'Month') as cmonthname, sum(TBLCDSLBILLSUMMARY.nbillamount) as namount,  ";
                stateincometax += " to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'MM') as   cmonth  ";
                stateincometax += " from TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY  ";
                stateincometax += " where TBLCDSLBILLSUMMARY.nbillamount > 0  ";
                stateincometax += string.Format(" and TBLCDSLBILLSUMMARY.nfirmnumber = {0}  ", vFirmnumber);
                stateincometax += string.Format(" and TBLCDSLBILLSUMMARY.dstarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                stateincometax += string.Format(" and TBLCDSLBILLSUMMARY.dendtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                if (string.IsNullOrWhiteSpace(vClientid) == false)
                {
                    stateincometax += string.Format("  and TBLCDSLBILLSUMMARY.cclientboid = '{0}' ", EscapeSql(vClientid));
                }

                if (vIsBranchLogin == "Y")
                {
                    // The bill summary table has no branch column, so the branch check goes
                    // through an exists against the client master. The second appended fragment
                    // closes both the "in (" and the "exists (" parentheses.
                    stateincometax += string.Format(" and exists (select 1 from TBLCDSLCLMAST where TBLCDSLCLMAST.nfirmnumber=TBLCDSLBILLSUMMARY.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLBILLSUMMARY.cclientboid "
                        + " and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' "
                        , EscapeSql(vCFINANCIALYEAR), vFirmnumber, EscapeSql(vLoginName)
                        );

                    stateincometax += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}"
                            + "  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' )) ",
                        vFirmnumber, EscapeSql(vLoginName)
                        );
                }

                stateincometax += " group by to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'yyyy'),  ";
                stateincometax += "        to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'Month'),  ";
                stateincometax += "        to_char(TBLCDSLBILLSUMMARY.dstarttransactiondate, 'MM')  ";
                // Positional ordering on columns 1 and 4 sorts by cyear and then by the numeric
                // month cmonth, not by the month name. This keeps months in calendar order.
                stateincometax += " order by 1, 4 ";

                #endregion

                // Both query strings are passed to the stored procedure as plain string
                // parameters, and three output cursors are registered for it.
                lDbCmd = OraConnection.GetStoredProcCommand("dpcdsl.pk_executequeryutils.sp_getclientbillquery");

                OraConnection.AddInParameter(lDbCmd, "infirmnumber", DbType.Int64, 0);
                OraConnection.AddInParameter(lDbCmd, "icclientaddr", DbType.String, maddnlwhere);
                OraConnection.AddInParameter(lDbCmd, "icclientstatus1", DbType.String, stateincometax);

                // The third query parameter is a fixed single-row query against dual and does not
                // depend on any argument.
                OraConnection.AddInParameter(lDbCmd, "icclientstatus2", DbType.String, "select 'a' as cst from dual ");

                DALDatabase.AddCursor(lDbCmd, "cur_out_first_table");
                DALDatabase.AddCursor(lDbCmd, "cur_out_second_table");
                DALDatabase.AddCursor(lDbCmd, "cur_out_third_table");

                // LoadDataSet gives these names to the result tables in order, so the bill list
                // cursor must come first and the summary second.
                lstable = new string[] { "TblClBill", "TblClBillSum" };
                OraConnection.LoadDataSet(lDbCmd, lDS2, lstable);
                lcErrorMessage = "OK";
            }
            catch (Exception ex)
            {
                // The message carries only the stack trace. With lbReturnError it also carries
                // both query texts. The exception is then rethrown, so a caller never receives a
                // partly filled DataSet.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + maddnlwhere + Environment.NewLine + stateincometax;
                }
                throw;
            }

            finally
            {
                // The command is disposed whether loading succeeded or threw.
                if (lDbCmd != null)
                {
                    lDbCmd.Dispose();
                }
            }

            return lDS2;
        }

        

        #endregion

        /// <summary>
        /// Rebuilds a parenthesised list such as ( 'A''B' , 12 ) item by item. Quoted items are
        /// unescaped, here to A'B, then passed through EscapeSql and requoted. Digit runs such as
        /// 12 are copied as they are. Anything else throws ArgumentException, including an empty
        /// list "()", a trailing comma, a minus sign or a decimal point.
        /// </summary>
        private static string BuildCodeInList(string vList)
        {
            string lcList = vList.Trim();
            // The outer parentheses are required. lEnd points at the closing one, and every scan
            // below stops before it.
            if (lcList.Length < 2 || lcList[0] != '(' || lcList[lcList.Length - 1] != ')')
            {
                throw new ArgumentException("Invalid code list.", nameof(vList));
            }
            List<string> lItems = new List<string>();
            int lEnd = lcList.Length - 1;
            int i = 1;
            while (true)
            {
                while (i < lEnd && char.IsWhiteSpace(lcList[i])) i++;
                // Reaching lEnd before the closing quote means the quote was never terminated, and
                // the list is rejected.
                if (i < lEnd && lcList[i] == '\'')
                {
                    StringBuilder lItem = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= lEnd) throw new ArgumentException("Invalid code list.", nameof(vList));
                        if (lcList[i] == '\'')
                        {
                            // Two quotes in a row inside a quoted item stand for one literal quote
                            // and do not end the item.
                            if (i + 1 < lEnd && lcList[i + 1] == '\'') { lItem.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        lItem.Append(lcList[i]);
                        i++;
                    }
                    lItems.Add("'" + EscapeSql(lItem.ToString()) + "'");
                }
                else
                {
                    // An unquoted item must be at least one ASCII digit. If no digit is found, i
                    // is unchanged and the list is rejected.
                    int lStart = i;
                    while (i < lEnd && lcList[i] >= '0' && lcList[i] <= '9') i++;
                    if (i == lStart) throw new ArgumentException("Invalid code list.", nameof(vList));
                    lItems.Add(lcList.Substring(lStart, i - lStart));
                }
                while (i < lEnd && char.IsWhiteSpace(lcList[i])) i++;
                // After an item and any whitespace, only the closing parenthesis or a comma may
                // follow. After a comma the loop demands another item.
                if (i == lEnd) break;
                if (lcList[i] != ',') throw new ArgumentException("Invalid code list.", nameof(vList));
                i++;
            }
            return "(" + string.Join(",", lItems) + ")";
        }

        /// <summary>
        /// Lists courier codes and names, either all of them or, for a non-blank vCode, only the
        /// matching code. On any failure it returns null instead of throwing.
        /// </summary>
        public DataTable GetCourierList(string vCode, ref string lcErrorMessage, bool lbReturnError = false)
        {
            DataTable lDT = null;
            string lQryToExecute = string.Empty;
            try
            {
                lQryToExecute = "Select TBLCDSLCOURIER.ccouriercode,TBLCDSLCOURIER.ccouriername  ";
                lQryToExecute += " from TBLCDSLCOURIER ";

                if (!string.IsNullOrWhiteSpace(vCode))
                {
                    lQryToExecute += string.Format("where ccouriercode='{0}'", EscapeSql(vCode));
                }



                lcErrorMessage = "OK";
                // With lbReturnError the message becomes "OK" followed directly by the query text.
                // It is set before the query runs, and the catch overwrites it if execution fails.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + lQryToExecute.ToString();
                }

                lDT = ExecuteDataTable(lQryToExecute.ToString());
            }
            catch (Exception ex)
            {
                // Any exception is swallowed here. The caller has to check for a null result and
                // read lcErrorMessage, which then holds the stack trace and the query text.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lQryToExecute.ToString();
                return null;
            }
            finally
            {
                lQryToExecute = null;
            }
            return lDT;
        }

        /// <summary>
        /// Returns couriers with name, address, city/pin, state/country and contact fields each
        /// joined into one display column. Optional name-range, code-range and explicit code-list
        /// filters are combined with And. The sort is by code when vNSORTORDER is 1, and by name
        /// otherwise.
        /// </summary>
        public DataTable GetDataForCourierMaster(string vCFROMDESC, string vCTODESC, bool vALPHA, string vCFROMCODE,
            string vCTOCODE, bool vCODE, string vUDSOTHERS, bool vNONE, int vNSORTORDER, ref string lcErrorMessage, bool lbReturnError = false)
        {
            DataTable lDT = null;
            string lQryToExecute = string.Empty;
            string lcWhere = string.Empty;

            try
            {
                // The inner query joins each courier to its detail rows. The outer decode calls
                // add a comma or separator only after a part that is not null, since Oracle treats
                // '' as null.
                lQryToExecute = $@"
select  
a.ccouriercode,
a.ccouriername,
initcap(
decode(a.ccourieraddress1,'','',trim(a.ccourieraddress1)||',')||
decode(a.ccourieraddress2,'','',trim(a.ccourieraddress2)||',') ||
decode(a.ccourieraddress3,'','',trim(a.ccourieraddress3) )) as ccourieraddress1,
decode(a.ccouriercitypin,'','',trim(a.ccouriercitypin)||' ')   ||
decode(a.ccourierstatecountry,'','',trim(a.ccourierstatecountry) ) as ccouriercitypin,
decode(a.ccourierphonefaxmail,'','',trim(a.ccourierphonefaxmail))  as ccourierphonefaxmail    
 from 
(select 
TBLCDSLCOURIER.ccouriercode, 
initcap(ccouriername) as ccouriername,
initcap(trim(nvl(ccourieraddress1,''))) as ccourieraddress1,
initcap(trim(nvl(ccourieraddress2,''))) as ccourieraddress2,
initcap(trim(nvl(ccourieraddress3,''))) as ccourieraddress3,
initcap(trim(decode(trim(nvl(ccouriercity,' ')),'','',trim(initcap(nvl(ccouriercity,' ')))||'')||
decode(trim(nvl(ccourierzip,' ')),'','','/ '||trim(nvl(ccourierzip,' '))||'/ '))) as ccouriercitypin,
initcap(trim( decode(trim(nvl(CCOURIERSTATE,' ')),'','',trim(initcap(nvl(CCOURIERSTATE,' ')))||'/')||
decode(trim(nvl(CCOURIERCOUNTRY,' ')),'','', trim(nvl(CCOURIERCOUNTRY,' '))||' '))) as ccourierstatecountry  ,
trim(decode(trim(nvl(ccourierphone1,' ')),'','',''||trim(nvl(ccourierphone1,' ')))||decode(trim(nvl(ccourierfax,' ')),'','',( decode(ccourierphone1 ,'','','/'))||trim(nvl(ccourierfax,' ')))||decode(trim(nvl(ccourieremail,' ')),'','',( decode(ccourierfax ,'','','/'))||trim(nvl(ccourieremail,' ')))) as ccourierphonefaxmail   from TBLCDSLCOURIER,TBLCDSLCOURIERDTL where TBLCDSLCOURIER.ccouriercode=TBLCDSLCOURIERDTL.ccouriercode ) a    ";


                // Non-short-circuit & gives the same result here because every operand is
                // side-effect free. Each filter applies only when its flag is set and its inputs
                // are non-blank.
                if (!string.IsNullOrWhiteSpace(vCFROMDESC) & !string.IsNullOrWhiteSpace(vCTODESC) & vALPHA)
                {
                    if (!string.IsNullOrWhiteSpace(lcWhere))
                    {
                        lcWhere += " And  ";
                    }
                    // Both bounds are padded to 30 characters and upper-cased, so "A" to "C" takes
                    // in names from A up to those starting with C followed by spaces.
                    lcWhere += $"   (upper(a.ccouriername) >= upper(rpad('{EscapeSql(vCFROMDESC)}',30, ' ')) ";
                    lcWhere += $" And upper(a.ccouriername) <= upper(rpad('{EscapeSql(vCTODESC)}',30,' ')))";
                }


                if (!string.IsNullOrWhiteSpace(vCFROMCODE) & !string.IsNullOrWhiteSpace(vCTOCODE) & vCODE)
                {
                    if (!string.IsNullOrWhiteSpace(lcWhere))
                    {
                        lcWhere += " And  ";
                    }
                    lcWhere += $"   (a.ccouriercode >= '{EscapeSql(vCFROMCODE)}' ";
                    lcWhere += $" And a.ccouriercode <= '{EscapeSql(vCTOCODE)}' )";
                }

                if (!string.IsNullOrWhiteSpace(vUDSOTHERS) & vNONE)
                {
                    if (!string.IsNullOrWhiteSpace(lcWhere))
                    {
                        lcWhere += " And  ";
                    }
                    // BuildCodeInList throws on a malformed list. That exception reaches the catch
                    // below, and the method returns null.
                    lcWhere += $"  a.ccouriercode  in {BuildCodeInList(vUDSOTHERS)} ";
                }

                if (!string.IsNullOrWhiteSpace(lcWhere))
                {
                    lQryToExecute += $" where {lcWhere}";
                }


                // Any sort value other than 1, including 0 or negative values, orders by name.
                if (vNSORTORDER == 1)
                {
                    lQryToExecute += " Order by  ccouriercode ";
                }
                else
                {
                    lQryToExecute += " Order by  ccouriername ";
                }


                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + lQryToExecute.ToString();
                }

                lDT = ExecuteDataTable(lQryToExecute.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString() + " " + lQryToExecute.ToString();
                return null;
            }
            finally
            {
                lQryToExecute = null;
            }
            return lDT;
        }
    }
}
