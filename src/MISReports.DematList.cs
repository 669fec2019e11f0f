/*
 * Assembles Oracle SQL text for dematerialisation report grids, hands it to ExecuteDataTable and
 * returns the resulting DataTable. GetDataForMainDematList picks one of four query shapes from the
 * status text. When export columns are requested it splices two shared column fragments into the
 * select and group-by lists and joins the rejection-code table. Branch logins get an extra
 * branch-code subquery built from the escaped user name and financial year.
 * GetDataForDRFDematDetail returns the security rows of one request number, and both methods
 * report through a ref message string as well as by rethrowing.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Sql;
using Oracle.ManagedDataAccess.Client;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        #region GetDataForGridView
        /// <summary>
        /// Returns one row per request for the chosen status, grouped on the displayed columns.
        /// vStatus is compared case-sensitively with "Closed", "Pending", "Rejected" and "ALL", and
        /// any other value appends nothing, so vQuery stays empty when it is executed. vFromdate is
        /// the report's cut-off date, vPendingdays narrows the pending list, vExcel "Y" adds export
        /// columns and vIsBranchlogin limits rows to the operator's branches. lcErrorMessage is
        /// written on both the success and the failure path.
        /// </summary>
        public DataTable GetDataForMainDematList(long vFirmnumber, DateTime vFromdate, string vStatus, int vPendingdays, string vExcel, bool vIsBranchlogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Holds the whole statement. AppendFormat adds no line break, so each fragment carries
            // its own leading or trailing spaces to keep SQL tokens apart.
            StringBuilder vQuery = new StringBuilder();
            StringBuilder vExcelGridFieldsRejected = new StringBuilder();
            StringBuilder vExcelGridFields = new StringBuilder();
            // Only the pending-with-days branch sets this, to the lower bound on the setup date.
            DateTime? vSetupdate;
            vSetupdate = null;
            // Quotes are doubled so a name containing ' stays inside its SQL literal. These two
            // values are used only by the branch-login subquery.
            string vSafeUsername = EscapeDematSqlLiteral(vUsername);
            string vSafeFinancialyear = EscapeDematSqlLiteral(vFinancialyear);
            try
            {

                // Export columns for the select list. The leading comma joins them to
                // crtafirstname, the last base column, which has no trailing comma. Each DECODE
                // prints nothing instead of 0 when a quantity is zero or null.
                vExcelGridFieldsRejected.AppendLine(" ,TBLCDSLPHYSICALTODEMAT.cisincode, ");
                vExcelGridFieldsRejected.AppendLine(" TBLCDSLISIN.cisinshortname,       ");
                vExcelGridFieldsRejected.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODEMAT.ndematreqqty, 0),0,'',TBLCDSLPHYSICALTODEMAT.ndematreqqty) AS ndematreqqty, ");
                vExcelGridFieldsRejected.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODEMAT.ndematacceptedqty, 0),0,'',TBLCDSLPHYSICALTODEMAT.ndematacceptedqty) AS ndematacceptedqty, ");
                vExcelGridFieldsRejected.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODEMAT.ndematrejectedqty, 0),0,'',TBLCDSLPHYSICALTODEMAT.ndematrejectedqty) AS ndematrejectedqty, ");
                vExcelGridFieldsRejected.AppendLine(" TBLCDSLPHYTODEMATREJCODE.crejectionreason,  ");
                vExcelGridFieldsRejected.AppendLine(" TBLCDSLPHYSICALTODEMAT.nnoofcertificates,       ");
                vExcelGridFieldsRejected.AppendLine(" TBLCDSLPHYSICALTODEMAT.csecuritydescription     ");

                // Matching export columns for the GROUP BY list, where each quantity appears as
                // its raw column. Every non-aggregated select column must appear in GROUP BY, so a
                // column added to the select fragment needs its raw column here too.
                vExcelGridFields.AppendLine(" ,TBLCDSLPHYSICALTODEMAT.cisincode, ");
                vExcelGridFields.AppendLine(" TBLCDSLISIN.cisinshortname,       ");
                vExcelGridFields.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematreqqty , ");
                vExcelGridFields.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematacceptedqty , ");
                vExcelGridFields.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematrejectedqty,   ");
                vExcelGridFields.AppendLine(" TBLCDSLPHYTODEMATREJCODE.crejectionreason,  ");
                vExcelGridFields.AppendLine(" TBLCDSLPHYSICALTODEMAT.nnoofcertificates,       ");
                vExcelGridFields.AppendLine(" TBLCDSLPHYSICALTODEMAT.csecuritydescription     ");

                // Closed requests are those whose status is 'Closed' and which carry no real
                // rejection code, set up on or before vFromdate.
                if (vStatus == "Closed")
                {
                    vQuery.AppendLine(" select TBLCDSLPHYSICALTODEMAT.cdrfnumber, ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cclientboid, ");
                    vQuery.AppendLine(" TBLCDSLCLMAST.cclientname, ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ddrnsetupdate, ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate, ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, ");
                    vQuery.AppendLine(" TBLCDSLRTAMAST.nrtaid, ");
                    vQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname ");

                    if (vExcel == "Y")
                    {
                        // Export columns are placed after the last base column and before FROM.
                        vQuery.AppendFormat("{0}", vExcelGridFieldsRejected.ToString());
                    }

                    vQuery.AppendLine(" From TBLCDSLPHYSICALTODEMAT, TBLCDSLCLMAST, TBLCDSLRTAMAST ");

                    if (vExcel == "Y")
                    {
                        // The rejection-code table becomes an inner join through the trimmed-code
                        // condition added further down. In export mode a row whose code has no
                        // match in TBLCDSLPHYTODEMATREJCODE is therefore dropped.
                        vQuery.AppendFormat(",TBLCDSLPHYTODEMATREJCODE,TBLCDSLISIN ");
                    }

                    // vFirmnumber is a long, so it is formatted as bare digits without quotes.
                    vQuery.AppendFormat("Where TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber);
                    // The (+) marks outer-join the client master and the RTA master, so a request
                    // with no matching client or RTA still appears, with empty name columns.
                    vQuery.AppendLine("  And TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) ");
                    vQuery.AppendLine("  And TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid(+) ");
                    // nvl(trim(...),' ') maps null and all-blank codes to ' ', so null, blank, '0'
                    // and 'DFT' all count as no rejection.
                    vQuery.AppendLine("  And nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') in ('0','DFT',' ')  ");
                    vQuery.AppendLine("  And TBLCDSLPHYSICALTODEMAT.cdematpendingstatus = 'Closed' ");
                    // The C# format dd/MM/yyyy must stay in step with the Oracle mask DD/MM/YYYY,
                    // or TO_DATE reads day and month wrongly or fails.
                    vQuery.AppendFormat("  And TBLCDSLPHYSICALTODEMAT.ddrnsetupdate <=   TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                    vQuery.AppendLine("  And TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTAMAST.nrtaid(+) ");
                    if (vIsBranchlogin)
                    {
                        // The parenthesis opened here is closed only by the next append, so the
                        // two appends must stay together. A row qualifies if the client's branch
                        // is the operator's branch for that financial year and firm, or a
                        // sub-branch where the operator has Callowdplogin = 'Y'. The filter tests
                        // TBLCDSLCLMAST.cbranchcode, so requests with no client-master match drop
                        // out for branch logins.
                        vQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vSafeFinancialyear, vFirmnumber, vSafeUsername);
                        vQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vSafeUsername);
                    }

                    if (vExcel == "Y")
                    {
                        vQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode) and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                    }

                    // Grouping on every displayed column collapses duplicate rows for the same
                    // request into one.
                    vQuery.AppendLine("group by TBLCDSLPHYSICALTODEMAT.cdrfnumber,          ");
                    vQuery.AppendLine("         TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, ");
                    vQuery.AppendLine("         TBLCDSLPHYSICALTODEMAT.cclientboid,         ");
                    vQuery.AppendLine("         TBLCDSLCLMAST.cclientname,                  ");
                    vQuery.AppendLine("         TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,       ");
                    vQuery.AppendLine("         TBLCDSLPHYSICALTODEMAT.dclosedate,          ");
                    vQuery.AppendLine("         TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, ");
                    vQuery.AppendLine("         TBLCDSLRTAMAST.nrtaid,                      ");
                    vQuery.AppendLine("         TBLCDSLRTAMAST.crtafirstname                ");

                    if (vExcel == "Y")
                    {
                        // Export group columns follow crtafirstname and come before ORDER BY,
                        // mirroring the select fragment.
                        vQuery.AppendFormat("{0}", vExcelGridFields.ToString());
                    }
                    vQuery.AppendLine("order by TBLCDSLPHYSICALTODEMAT.cdrfnumber           ");
                }

                if (vStatus == "Pending")
                {
                    // With a day count, the list holds pending requests set up from vFromdate
                    // minus that many days onward. With zero, it holds every pending request set
                    // up on or before vFromdate.
                    if (vPendingdays != 0)
                    {
                        // Example: 10 pending days gives a bound 10 days before vFromdate. A
                        // negative count puts the bound after vFromdate.
                        vSetupdate = vFromdate.AddDays(-vPendingdays);

                        vQuery.AppendLine(" select TBLCDSLPHYSICALTODEMAT.cdrfnumber,       ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,     ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cclientboid,             ");
                        vQuery.AppendLine(" TBLCDSLCLMAST.cclientname,                      ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,           ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate, ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,     ");
                        // Rounded day count from setup to vFromdate, minus one: a request set up 5
                        // days before vFromdate shows 4. SUM is needed because the query groups,
                        // and it adds the counts of all rows merged into one group.
                        vQuery.AppendFormat(" Sum(round(to_date('{0}','dd/mm/yyyy') - TBLCDSLPHYSICALTODEMAT.ddrnsetupdate)-1)  as npendingdays,  ", vFromdate.ToString("dd/MM/yyyy"));
                        vQuery.AppendLine(" TBLCDSLRTAMAST.nrtaid,         ");
                        vQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname   ");

                        if (vExcel == "Y")
                        {
                            vQuery.AppendFormat("{0}", vExcelGridFieldsRejected.ToString());
                        }
                        vQuery.AppendLine("  From TBLCDSLPHYSICALTODEMAT, TBLCDSLCLMAST, TBLCDSLRTAMAST ");

                        if (vExcel == "Y")
                        {
                            vQuery.AppendFormat(",TBLCDSLPHYTODEMATREJCODE,TBLCDSLISIN ");
                        }

                        vQuery.AppendFormat(" Where TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber);
                        vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) ");
                        vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid(+) ");
                        // Pending means a DRN status of 'S' or a demat status of 'Setup'. The
                        // parentheses keep the OR from overriding the other ANDed conditions.
                        vQuery.AppendLine("   And (TBLCDSLPHYSICALTODEMAT.cdrnstatus = 'S' or TBLCDSLPHYSICALTODEMAT.cdematpendingstatus = 'Setup') ");
                        // Requests pass from vSetupdate onward.
                        vQuery.AppendFormat(" And TBLCDSLPHYSICALTODEMAT.ddrnsetupdate >=  TO_DATE('{0}','DD/MM/YYYY') ", vSetupdate.Value.ToString("dd/MM/yyyy"));
                        vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTAMAST.nrtaid(+) ");

                        if (vIsBranchlogin)
                        {
                            vQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vSafeFinancialyear, vFirmnumber, vSafeUsername);
                            vQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vSafeUsername);
                        }

                        if (vExcel == "Y")
                        {
                            vQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode) and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                        }

                        // npendingdays is the only aggregate, so every other select column,
                        // dclosedate included, has to appear in this list.
                        vQuery.AppendLine(" group by TBLCDSLPHYSICALTODEMAT.cdrfnumber,                ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,       ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.cclientboid,               ");
                        vQuery.AppendLine("          TBLCDSLCLMAST.cclientname,                        ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,             ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,       ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,       ");
                        vQuery.AppendLine("          TBLCDSLRTAMAST.nrtaid,TBLCDSLPHYSICALTODEMAT.dclosedate,  ");
                        vQuery.AppendLine("          TBLCDSLRTAMAST.crtafirstname                      ");

                        if (vExcel == "Y")
                        {
                            vQuery.AppendFormat("{0}", vExcelGridFields.ToString());
                        }
                        vQuery.AppendLine(" order by TBLCDSLPHYSICALTODEMAT.cdrfnumber                 ");
                    }
                    else
                    {

                        // Same shape as the branch above, with an upper bound on the setup date
                        // instead of a lower one.
                        vQuery.AppendLine(" select TBLCDSLPHYSICALTODEMAT.cdrfnumber,       ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,     ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cclientboid,             ");
                        vQuery.AppendLine(" TBLCDSLCLMAST.cclientname,                      ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,           ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate, ");
                        vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,     ");
                        vQuery.AppendFormat(" Sum(round(to_date('{0}','dd/mm/yyyy') - TBLCDSLPHYSICALTODEMAT.ddrnsetupdate)-1)  as npendingdays,  ", vFromdate.ToString("dd/MM/yyyy"));
                        vQuery.AppendLine(" TBLCDSLRTAMAST.nrtaid,         ");
                        vQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname   ");

                        if (vExcel == "Y")
                        {
                            vQuery.AppendFormat("{0}", vExcelGridFieldsRejected.ToString());
                        }
                        vQuery.AppendLine("  From TBLCDSLPHYSICALTODEMAT, TBLCDSLCLMAST, TBLCDSLRTAMAST ");

                        if (vExcel == "Y")
                        {
                            vQuery.AppendFormat(",TBLCDSLPHYTODEMATREJCODE,TBLCDSLISIN ");
                        }

                        vQuery.AppendFormat(" Where TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber);
                        vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) ");
                        vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid(+) ");
                        vQuery.AppendLine("   And (TBLCDSLPHYSICALTODEMAT.cdrnstatus = 'S' or TBLCDSLPHYSICALTODEMAT.cdematpendingstatus = 'Setup') ");
                        // Every pending request set up on or before vFromdate is listed.
                        vQuery.AppendFormat(" And TBLCDSLPHYSICALTODEMAT.ddrnsetupdate <=  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                        vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTAMAST.nrtaid(+) ");

                        if (vIsBranchlogin)
                        {
                            vQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vSafeFinancialyear, vFirmnumber, vSafeUsername);
                            vQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vSafeUsername);
                        }

                        if (vExcel == "Y")
                        {
                            vQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode ) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode) and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                        }


                        vQuery.AppendLine(" group by TBLCDSLPHYSICALTODEMAT.cdrfnumber,                ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,       ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.cclientboid,               ");
                        vQuery.AppendLine("          TBLCDSLCLMAST.cclientname,                        ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,             ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,       ");
                        vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,       ");
                        vQuery.AppendLine("          TBLCDSLRTAMAST.nrtaid,TBLCDSLPHYSICALTODEMAT.dclosedate, ");
                        vQuery.AppendLine("          TBLCDSLRTAMAST.crtafirstname                      ");

                        if (vExcel == "Y")
                        {
                            vQuery.AppendFormat("{0}", vExcelGridFields.ToString());
                        }
                        vQuery.AppendLine(" order by TBLCDSLPHYSICALTODEMAT.cdrfnumber                 ");

                    }

                }

                // Rejected requests are closed requests whose trimmed rejection code is anything
                // other than null, blank, '0' or 'DFT', the exact complement of the Closed list.
                if (vStatus == "Rejected")
                {
                    vQuery.AppendLine(" select TBLCDSLPHYSICALTODEMAT.cdrfnumber,     ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,    ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cclientboid,            ");
                    vQuery.AppendLine(" TBLCDSLCLMAST.cclientname,                     ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,          ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate,             ");
                    // Every row here has status 'Closed', so the DECODE shows each one as
                    // 'Rejected'. GROUP BY keeps the raw column, which Oracle accepts because the
                    // expression depends only on it.
                    vQuery.AppendLine(" decode(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,  ");
                    vQuery.AppendLine("        'Closed','Rejected',TBLCDSLPHYSICALTODEMAT.cdematpendingstatus) as cdematpendingstatus,  ");
                    vQuery.AppendLine(" TBLCDSLRTAMAST.nrtaid,         ");
                    vQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname   ");

                    if (vExcel == "Y")
                    {
                        vQuery.AppendFormat("{0}", vExcelGridFieldsRejected.ToString());
                    }

                    vQuery.AppendLine("  From TBLCDSLPHYSICALTODEMAT, TBLCDSLCLMAST, TBLCDSLRTAMAST ");

                    if (vExcel == "Y")
                    {
                        vQuery.AppendFormat(",TBLCDSLPHYTODEMATREJCODE,TBLCDSLISIN ");
                    }

                    vQuery.AppendFormat(" Where TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber);
                    vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) ");
                    vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid(+) ");
                    vQuery.AppendLine("   And nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ')  ");
                    vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.cdematpendingstatus = 'Closed' ");
                    vQuery.AppendFormat("   And TBLCDSLPHYSICALTODEMAT.ddrnsetupdate <=  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                    vQuery.AppendLine("   And TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTAMAST.nrtaid(+) ");


                    // Here the rejection-code join is added before the branch filter. The order of
                    // ANDed conditions does not change the rows returned.
                    if (vExcel == "Y")
                    {
                        vQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode) and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                    }
                    if (vIsBranchlogin)
                    {
                        vQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vSafeFinancialyear, vFirmnumber, vSafeUsername);
                        vQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vSafeUsername);
                    }

                    vQuery.AppendLine(" group by TBLCDSLPHYSICALTODEMAT.cdrfnumber,                ");
                    vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,       ");
                    vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.cclientboid,               ");
                    vQuery.AppendLine("          TBLCDSLCLMAST.cclientname,                        ");
                    vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,             ");
                    vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.dclosedate,                ");
                    vQuery.AppendLine("          TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,       ");
                    vQuery.AppendLine("          TBLCDSLRTAMAST.nrtaid,                            ");
                    vQuery.AppendLine("          TBLCDSLRTAMAST.crtafirstname                      ");

                    if (vExcel == "Y")
                    {
                        vQuery.AppendFormat("{0}", vExcelGridFields.ToString());
                    }
                    vQuery.AppendLine(" order by TBLCDSLPHYSICALTODEMAT.cdrfnumber                 ");
                }

                // Lists requests of every status for the firm, set up strictly before vFromdate,
                // unlike the <= used by the other lists.
                if (vStatus == "ALL")
                {
                    vQuery.AppendLine("select TBLCDSLPHYSICALTODEMAT.cdrfnumber, ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cclientboid,         ");
                    vQuery.AppendLine(" TBLCDSLCLMAST.cclientname,                  ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,       ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate,          ");
                    vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, ");
                    // For 'Setup' rows this counts days from setup to the database's current time
                    // (sysdate), not to vFromdate: a request set up 3.4 days ago gives ROUND(3.4)
                    // - 1 = 2. Any other status falls through to the '' default.
                    vQuery.AppendLine(" decode(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,'Setup',ROUND(sysdate - TBLCDSLPHYSICALTODEMAT.ddrnsetupdate) - 1,'') as cstatus, ");
                    vQuery.AppendLine(" TBLCDSLRTAMAST.nrtaid, ");
                    vQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname ");

                    if (vExcel == "Y")

                    {
                        vQuery.AppendFormat("{0}", vExcelGridFieldsRejected.ToString());
                    }

                    vQuery.AppendLine("   From TBLCDSLPHYSICALTODEMAT, TBLCDSLCLMAST, TBLCDSLRTAMAST ");

                    if (vExcel == "Y")
                    {
                        vQuery.AppendFormat(",TBLCDSLPHYTODEMATREJCODE,TBLCDSLISIN ");
                    }

                    vQuery.AppendFormat("  Where TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber);
                    vQuery.AppendLine("  And TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) ");
                    vQuery.AppendLine("  And TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid(+) ");
                    vQuery.AppendFormat("  And TBLCDSLPHYSICALTODEMAT.ddrnsetupdate <  TO_DATE('{0}','DD/MM/YYYY') ", vFromdate.ToString("dd/MM/yyyy"));
                    vQuery.AppendLine("  And TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTAMAST.nrtaid(+) ");

                    // As in the other branches, export mode keeps only requests whose trimmed
                    // rejection code matches a row in TBLCDSLPHYTODEMATREJCODE.
                    if (vExcel == "Y")
                    {
                        vQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode) = trim( TBLCDSLPHYTODEMATREJCODE.crejectioncode) and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                    }

                    if (vIsBranchlogin)
                    {
                        vQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vSafeFinancialyear, vFirmnumber, vSafeUsername);
                        vQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vSafeUsername);
                    }

                    vQuery.AppendLine("  group by TBLCDSLPHYSICALTODEMAT.cdrfnumber, TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, ");
                    vQuery.AppendLine("  TBLCDSLPHYSICALTODEMAT.cclientboid,TBLCDSLCLMAST.cclientname, ");
                    vQuery.AppendLine("  TBLCDSLPHYSICALTODEMAT.ddrnsetupdate,TBLCDSLPHYSICALTODEMAT.dclosedate, ");
                    vQuery.AppendLine("  TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, TBLCDSLRTAMAST.nrtaid, ");
                    vQuery.AppendLine("  TBLCDSLRTAMAST.crtafirstname ");

                    if (vExcel == "Y")
                    {
                        vQuery.AppendFormat("{0}", vExcelGridFields.ToString());
                    }

                    vQuery.AppendLine("  order by TBLCDSLPHYSICALTODEMAT.cdrfnumber ");
                }

                // On success the message is "OK" with the generated SQL appended directly after
                // it.
                lcErrorMessage = "OK" + vQuery.ToString();
                // The result is whatever ExecuteDataTable returns for the finished text.
                return ExecuteDataTable(vQuery.ToString());
            }
            catch (Exception ex)
            {
                // The message holds the stack trace rather than the exception text. Because
                // lcErrorMessage is a ref parameter, the caller sees it even though the exception
                // is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // With lbReturnError the SQL built so far is appended, which shows how far
                    // assembly got before the failure.
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + vQuery.ToString();
                }
                // throw; rethrows the same exception with its stack intact, so callers must still
                // catch it.
                throw;
            }
        }

        /// <summary>
        /// Lists the security rows of one request number within the firm, with the ISIN short name
        /// and rejection reason. Both joins are inner joins, so a row is not returned if its ISIN
        /// is missing from TBLCDSLISIN or its trimmed rejection code has no match.
        /// </summary>
        public DataTable GetDataForDRFDematDetail(long vFirmnumber, string vDrfnumber, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder vQuery = new StringBuilder();
            try
            {
                vQuery.AppendLine(" select TBLCDSLPHYSICALTODEMAT.cdrfnumber, ");
                vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cisincode, ");
                vQuery.AppendLine(" TBLCDSLISIN.cisinshortname,       ");
                // Same DECODE as the export columns: zero or null quantities print nothing.
                vQuery.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODEMAT.ndematreqqty, 0),0,'',TBLCDSLPHYSICALTODEMAT.ndematreqqty) AS ndematreqqty, ");
                vQuery.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODEMAT.ndematacceptedqty, 0),0,'',TBLCDSLPHYSICALTODEMAT.ndematacceptedqty) AS ndematacceptedqty, ");
                vQuery.AppendLine(" DECODE(NVL(TBLCDSLPHYSICALTODEMAT.ndematrejectedqty, 0),0,'',TBLCDSLPHYSICALTODEMAT.ndematrejectedqty) AS ndematrejectedqty, ");
                vQuery.AppendLine(" TBLCDSLPHYTODEMATREJCODE.crejectionreason,  ");
                vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.nnoofcertificates,       ");
                vQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.csecuritydescription     ");
                vQuery.AppendLine("  from TBLCDSLPHYSICALTODEMAT, TBLCDSLPHYTODEMATREJCODE, TBLCDSLISIN ");
                // The request number is escaped before it is wrapped in quotes.
                vQuery.AppendFormat(" where TBLCDSLPHYSICALTODEMAT.cdrfnumber = '{0}' ", EscapeDematSqlLiteral(vDrfnumber));
                vQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber);
                vQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                // trim on both sides lets codes stored with padding still match.
                vQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode) ");

                // Unlike the list method, the success message here is just "OK", without the SQL.
                lcErrorMessage = "OK";
                return ExecuteDataTable(vQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + vQuery.ToString();
                }
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in an Oracle literal. A
        /// null input returns null.
        /// </summary>
        private static string EscapeDematSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
