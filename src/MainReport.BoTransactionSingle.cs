/*
 * Builds and runs one Oracle query that lists client master, detail and back-office flag rows for
 * each client that has a holding-date record in a given date range. GetBoTranSingle assembles the
 * SQL text step by step: a fixed column list and joins, then an optional branch restriction for
 * branch logins, then an optional client filter taken from vBoid. The finished text is handed to
 * ExecuteDataTable, and lcErrorMessage carries either that text prefixed with "OK" or a stack
 * trace.
 */
using TelraVio;
using System;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region "BOTRANSACTION"
        /// <summary>
        /// Dates are expected as dd/mm/yyyy strings, since they are wrapped in to_date with that
        /// mask. A vFirmnumber of zero or less skips both optional firm filters, but the
        /// holding-date table is still compared to that number as text. Any exception is rethrown
        /// after lcErrorMessage is filled.
        /// </summary>
        public System.Data.DataTable GetBoTranSingle(int vFirmnumber, string vTranStDate, string vTranEnDate, string vFinancialyear, string vBoid, string vBranchLogin, string vLoginName, string vUds, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try block so the catch block can still read the partly built
            // SQL.
            System.Text.StringBuilder strBoTran = null;

            try
            {
                strBoTran = new System.Text.StringBuilder();
                strBoTran.AppendLine(" select distinct TBLCDSLCLMAST.nFirmnumber,");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientBoId,  ");
                strBoTran.AppendLine(" TBLCDSLCLMAST.cClientName,  ");
                strBoTran.AppendLine(" TBLCDSLCLMAST.cBranchCode,  ");
                strBoTran.AppendLine(" TBLCDSLCLMAST.cFamilyCode,  ");
                strBoTran.AppendLine(" TBLCDSLCLMAST.cgroupcode, ");
                // Clients with no row in the POA subquery get 'N' here instead of null, because
                // that subquery is outer-joined.
                strBoTran.AppendLine(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA , ");
                strBoTran.AppendLine(" 'N'  as cHolding, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientAddress1,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientAddress2, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientAddress3, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientCity,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientState,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientCountry,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientPincode,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cClientFaxno,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cITPanNumber, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cEmailAddress,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress1,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress2, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress3,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientcity, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientstate,  ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientCountry, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientPincode,  ");
                strBoTran.AppendLine(" ' ' as cPTelindicator, ");
                strBoTran.AppendLine(" ' ' as cpclienttelephoneno, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cPClientFaxno, ");
                strBoTran.AppendLine(" ' ' as cPEmailAddress, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cCustomerCategorycode, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.nCustomerStatuscode, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, ");
                strBoTran.AppendLine(" TBLCDSLCLDETAILS.cCustomereducationcode, ");
                strBoTran.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiFacility, ");
                strBoTran.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiestFacility, ");
                strBoTran.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmittransactionstatement, ");
                strBoTran.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement, ");
                strBoTran.AppendLine(" nvl(TBLCDSLCLBACKOFFDETAILS.cOmitBill,'N') as cOmitBill , ");
                strBoTran.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitTranstmtWhileBillPrn, ");
                strBoTran.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cFreezaccount, ");
                strBoTran.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cDigitalStatus,tblcdslclmast.cldclientcode ");
                strBoTran.AppendLine(" from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS,TBLCDSLBODATESNEW, ");
                // Inline view giving one row per firm and client. Decode yields 'Y' when a POA
                // holder row matched and 'N' when the outer join found none; max then returns 'Y'
                // if any matched row exists.
                strBoTran.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                strBoTran.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                strBoTran.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                if (vFirmnumber > 0) strBoTran.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                // Holder rows count only when their holder code is '1' or 'FRH' and their POA
                // status is 'N'.
                strBoTran.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                strBoTran.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                // Always applied, even when vFirmnumber is zero. The number is compared as a
                // quoted string, so with firm 3 the text reads nfirmnumber='3'.
                strBoTran.AppendLine(" where TBLCDSLBODATESNEW.nfirmnumber='" + vFirmnumber.ToString() + "' ");
                strBoTran.AppendLine(" and TBLCDSLBODATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                strBoTran.AppendLine(" and TBLCDSLBODATESNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                // Both ends of the range are inclusive. For example, 01/04/2023 to 31/03/2024
                // keeps holding dates on either boundary day.
                strBoTran.AppendLine(" and TBLCDSLBODATESNEW.dholdingdate >= to_date('" + EscapeSqlLiteral(vTranStDate) + "','dd/mm/yyyy')");
                strBoTran.AppendLine(" and TBLCDSLBODATESNEW.dholdingdate <=to_date('" + EscapeSqlLiteral(vTranEnDate) + "','dd/mm/yyyy')");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid ");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                strBoTran.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                // Drops client rows whose BO id equals their internal reference number.
                strBoTran.AppendLine(" and TBLCDSLCLMAST.cclientboid != TBLCDSLCLMAST.cdpinternalreferenceno ");
                if (vFirmnumber > 0) strBoTran.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);

                // Only the exact value "Y" turns on the branch restriction. Any other value,
                // including null, leaves every branch visible.
                if (vBranchLogin == "Y")
                {
                    // A "MOBILE#" marker in vBoid selects the mobile variant of the branch filter.
                    if (!string.IsNullOrWhiteSpace(vBoid) && vBoid.Contains("MOBILE#"))
                    {
                        // Without a caller-supplied condition, the allowed branches are the union
                        // of three sets. These are the operator's own branches for the financial
                        // year, sub-branches flagged for DP login, and branches whose cldusers
                        // text contains the login name.
                        if (string.IsNullOrWhiteSpace(vUds))
                        {
                            // The opening parenthesis here is closed only at the end of the third
                            // union fragment. These three appends must therefore stay together and
                            // in this order.
                            strBoTran.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vLoginName));
                            strBoTran.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'   ", vFirmnumber, EscapeSqlLiteral(vLoginName));
                            strBoTran.AppendFormat(" union  select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and instr(tblCdslInetuser.cldusers,'{2}')>0  ) ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vLoginName));
                        }
                        else
                        {
                            // A non-empty vUds is inserted verbatim in place of the branch
                            // subquery. It must therefore begin with its own connector such as
                            // "and".
                            strBoTran.AppendFormat(" {0} ", vUds);
                        }
                    }
                    else
                    {
                        // The non-mobile branch filter unions only the operator's branches and the
                        // DP-login sub-branches. Its closing parenthesis sits in the second
                        // fragment.
                        strBoTran.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vLoginName));
                        strBoTran.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vLoginName));
                    }


                }

                if (!string.IsNullOrWhiteSpace(vBoid))
                {
                    // The same marker now switches the client filter from BO id matching to name
                    // matching.
                    if (vBoid.Contains("MOBILE#"))
                    {
                        // Replace removes every occurrence of the marker, not just a leading one.
                        // For example, "MOBILE#RAM" becomes "RAM", and the filter becomes
                        // cclientname like 'RAM%'.
                        vBoid = vBoid.Replace("MOBILE#", "");
                        // A bare "MOBILE#" leaves an empty string, so no client filter is added at
                        // all.
                        if (!string.IsNullOrWhiteSpace(vBoid))
                        {
                            strBoTran.AppendFormat(" and TBLCDSLCLMAST.cclientname like '{0}%' ", EscapeSqlLiteral(vBoid));
                        }
                    }
                    else
                    {
                        // BO id matching uses a substring pattern. For example, "1234" becomes
                        // like '%1234%' and can match several clients.
                        strBoTran.AppendFormat(" and TBLCDSLCLMAST.cclientboid like '%{0}%' ", EscapeSqlLiteral(vBoid));
                    }
                }

                // Sorts by client name, then by BO id, so clients with the same name keep a stable
                // order.
                strBoTran.AppendLine(" order by TBLCDSLCLMAST.cClientName,tblcdslcldetails.cclientboid");
                // Set before execution, so a successful call returns the full SQL text after the
                // "OK" prefix.
                lcErrorMessage = "OK" + strBoTran.ToString();
                return this.ExecuteDataTable(strBoTran.ToString());
            }
            catch (Exception ex)
            {

                // Only the stack trace is recorded, not the exception message.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // The query text is appended to the stack trace only when the caller asks for
                    // it.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strBoTran.ToString();
                }
                // The exception is rethrown, so callers get the original exception as well as the
                // filled message.
                throw;
            }
        }
        #endregion

    }
}
