/*
 * Builds an Oracle query that lists a firm's client freeze records whose initiation date falls
 * between two dates. Each freeze is joined to its client, its branch and the freeze lookup tables,
 * and any matching unfreeze record is outer-joined. The text is then passed to ExecuteDataTable
 * and its table is returned. An optional branch code narrows the rows, and for branch users the
 * rows are limited to branches mapped to the given operator. lcErrorMessage is set to "OK" before
 * execution; on an exception it gets the stack trace, plus the query when lbReturnError is set,
 * and the exception is rethrown.
 */
using System;
using Microsoft.VisualBasic;
using System.Data;
using System.Data.OleDb;
using System.IO.Compression;
using Ionic.Zip;
using System.Linq;
using System.Net.Http;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns one row per freeze record that passes the filters, sorted by the third column.
        /// lcErrorMessage carries status text alongside any exception. lbReturnError only decides
        /// whether the failing query text is added to that message.
        /// </summary>
        public DataTable ClientFreezeUnFreezeData(long vFirmnumber, string vBranchcode, DateTime vFromdate, DateTime vTodate, bool vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared before the try so the catch block can still read whatever query text had
            // been built when the failure happened.
            string vPQuery = string.Empty;
            try
            {
                vPQuery = " select t.nfirmnumber, ";
                vPQuery = vPQuery + "       t.cclientboid,                                                              ";
                vPQuery = vPQuery + "       tblcdslclmast.cldclientcode,                                                ";
                vPQuery = vPQuery + "       tblcdslclmast.cbranchcode,                                                  ";
                vPQuery = vPQuery + "       tblcdslbrmast.cbranchname,                                                  ";
                vPQuery = vPQuery + "       t.cfreezeintrefno,                                                          ";
                vPQuery = vPQuery + "       t.nfreezeid,                                                                ";
                vPQuery = vPQuery + "       t.nfreezeacttype,tblcdslfreezeactivationtype.cfreezeactivationtype,         ";
                vPQuery = vPQuery + "       t.nfreezesuboption,tblcdslfreezesuboption.cfreezesuboption,                 ";
                vPQuery = vPQuery + "       t.dfreezeinitdate,                                                          ";
                vPQuery = vPQuery + "       t.dfreezeactdate,                                                           ";
                vPQuery = vPQuery + "       t.nfreezereasoncode,                                                        ";
                vPQuery = vPQuery + "       tblcdslfreezereason.cfreezereason,                                          ";
                vPQuery = vPQuery + "       t.nfreezeinitiatedby,                                                       ";
                vPQuery = vPQuery + "       tblcdslfreezeinitiatedby.cfreezeinitiatedby,                                ";
                // Maps the one-letter cfreezestatus code to a label, so 'P' yields 'Pending'. A
                // code not listed here, or a null status, leaves cstatus null because the CASE has
                // no ELSE branch.
                vPQuery = vPQuery + "       case                                                                        ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'A' Then                                           ";
                vPQuery = vPQuery + "          'Active'                                                                 ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'P' Then                                           ";
                vPQuery = vPQuery + "          'Pending'                                                                ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'U' Then                                           ";
                vPQuery = vPQuery + "          'Unfreeze'                                                               ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'L' Then                                           ";
                vPQuery = vPQuery + "          'cancel'                                                                 ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'F' Then                                           ";
                vPQuery = vPQuery + "          'Failure'                                                                ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'C' Then                                           ";
                vPQuery = vPQuery + "          'closed'                                                                 ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'N' Then                                           ";
                vPQuery = vPQuery + "          'cancelled due to Auto CA'                                               ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'T' Then                                           ";
                vPQuery = vPQuery + "          'Transfer due to auto CA'                                                ";
                vPQuery = vPQuery + "         When t.cfreezestatus = 'D' Then                                           ";
                vPQuery = vPQuery + "          'Closed due to Auto CA'                                                  ";
                vPQuery = vPQuery + "       end cstatus,                                                                ";
                // Null for freezes that have no unfreeze row, because m is only outer-joined.
                vPQuery = vPQuery + "       m.dunfreezedate                                                             ";
                // Old-style comma joins: every join condition is in the WHERE clause below, and
                // (+) marks the optional side of a join.
                vPQuery = vPQuery + "  from tblcdslclfreeze          T,                                                 ";
                vPQuery = vPQuery + "       tblcdslclunfreeze        m,                                                 ";
                vPQuery = vPQuery + "       tblcdslclmast,                                                              ";
                vPQuery = vPQuery + "       tblcdslbrmast,                                                              ";
                vPQuery = vPQuery + "       tblcdslfreezeinitiatedby,                                                   ";
                vPQuery = vPQuery + "       tblcdslfreezereason,                                                        ";
                vPQuery = vPQuery + "       tblcdslfreezeactivationtype,                                                ";
                vPQuery = vPQuery + "       tblcdslfreezesuboption                                                      ";
                // The firm number is a long, so it is placed unquoted and cannot carry quote
                // characters into the text.
                vPQuery = vPQuery + string.Format(" Where t.nfirmnumber = {0} ", vFirmnumber);
                // An unfreeze row attaches only when all three keys match. The (+) on each
                // condition keeps freezes that were never unfrozen.
                vPQuery = vPQuery + "   and t.nfirmnumber = m.nfirmnumber(+)                                            ";
                vPQuery = vPQuery + "   and t.cclientboid = m.cclientboid(+)                                            ";
                vPQuery = vPQuery + "   and t.nfreezeid = m.nfreezeid(+)                                                ";
                vPQuery = vPQuery + "   and t.nfirmnumber = tblcdslclmast.nfirmnumber                                   ";
                // Each DateTime is cut down to its day as dd/MM/yyyy text and read back by to_date
                // as midnight of that day. Any time of day in vFromdate or vTodate is therefore
                // ignored, and both bounds are inclusive comparisons.
                vPQuery = vPQuery + string.Format("   and t.dfreezeinitdate>= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                vPQuery = vPQuery + string.Format("   and  t.dfreezeinitdate<= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // Plain joins to the client and branch masters. A freeze whose BOID has no client
                // master row, or whose branch has no branch row, is dropped from the result.
                vPQuery = vPQuery + "   and t.cclientboid = tblcdslclmast.cclientboid                                   ";
                vPQuery = vPQuery + "   and tblcdslclmast.nfirmnumber = tblcdslbrmast.nfirmnumber                       ";
                vPQuery = vPQuery + "   and tblcdslclmast.cbranchcode = tblcdslbrmast.cbranchcode                       ";
                // The lookup descriptions are outer-joined. An unknown reason, initiator,
                // activation type or sub-option code still returns the row, with a null
                // description.
                vPQuery = vPQuery + "   and t.cfreezereasoncode = tblcdslfreezereason.cfreezereasoncode(+)              ";
                vPQuery = vPQuery + "   and t.cfreezeinitiatedby =tblcdslfreezeinitiatedby.cfreezeinitiatedbycode(+)    ";
                vPQuery = vPQuery + "   and t.cfreezeacttype=tblcdslfreezeactivationtype.cfreezeactivationtypecode(+)   ";
                vPQuery = vPQuery + "  and t.cfreezesuboption=tblcdslfreezesuboption.cfreezesuboptioncode  (+)          ";
                // A blank or whitespace-only branch code applies no filter. Otherwise single
                // quotes are doubled so the value stays one SQL literal, for example O'X becomes
                // 'O''X'.
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    vPQuery = vPQuery + string.Format("  And tblCdslClMast.cBranchcode = '{0}' ", vBranchcode.Replace("'", "''"));
                }
                // Limits rows to branches mapped to the operator. These are the branches in
                // tblCdslInetuser for the financial year and firm, combined by UNION with
                // sub-branches in tblCdslIeSubBranch whose cAllowdpLogin is 'Y'. A null year or
                // user is turned into an empty string before quotes are doubled, so formatting
                // never fails on them.
                if (vIsBranch == true)
                {
                    string vSafeFinancialyear = (vFinancialyear ?? string.Empty).Replace("'", "''");
                    string vSafeUsername = (vUsername ?? string.Empty).Replace("'", "''");
                    // The IN list's opening parenthesis is closed at the end of the next line,
                    // after the UNION branch.
                    vPQuery = vPQuery + string.Format(" and tblCdslClMast.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", vSafeFinancialyear, vFirmnumber, vSafeUsername);
                    vPQuery = vPQuery + string.Format(" union  select cbranchcode from tblCdslIeSubBranch where tblCdslIeSubBranch.nfirmnumber={0}  and tblCdslIeSubBranch.cOperator='{1}'  and tblCdslIeSubBranch.cAllowdpLogin='Y' ) ", vFirmnumber, vSafeUsername);
                }
                // Sorts by the third selected column, cldclientcode. Adding or reordering columns
                // above changes which column this sorts on.
                vPQuery = vPQuery + string.Format("Order by 3 ");
                // Set before execution, so the caller sees "OK" only when ExecuteDataTable
                // returns. If it throws, the catch block overwrites this value.
                lcErrorMessage = "OK";
                return ExecuteDataTable(vPQuery.ToString());
            }
            catch (Exception ex)
            {
                // Stores the stack trace, not the exception message, as the error text.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                { lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + vPQuery.ToString(); }
                // Rethrows with the original stack, so the caller gets both the exception and the
                // error text.
                throw;
            }
        }

    }
}
