/*
 * Builds and runs two Oracle SQL reports of people whose majority date, 216 months (18 years)
 * after their recorded birth date, falls in a chosen window. One method reads nominee minor birth
 * dates and the other reads client birth dates. Each method gathers optional filters into a
 * condition string, builds the select with the age measured at the from-date, adds the filters and
 * the sort clause, and runs the text through ExecuteDataTable. Failures are caught and reported
 * through the ref message while null is returned. Quoted values go through EscapeSql and client
 * lists through BuildInList.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;


namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {

        /// <summary>
        /// Lists nominee minors reaching 18 in the window. vALPHA turns on the name range, vCODE
        /// the id range and vNONE the client list, and vIsPeriaod picks the window mode. On success
        /// it returns the table and sets lcErrorMessage to "OK", with the SQL appended when
        /// lbReturnError is set; on failure it returns null.
        /// </summary>
        public System.Data.DataTable GetNomineeMinor(long vFirmnumber, string vCBRANCHCODE, DateTime vdteFromDate, DateTime vdteToDate, string vCFROMCLIENTNAME, string vCTOCLIENTNAME, bool vALPHA, string vCFROMCLIENTID, string vCTOCLIENTID
                                             , bool vCODE, string vUDSClients, bool vNONE, bool vIsPeriaod, int vPendingPeriod, int vNSORTORDER, string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Data.Common.DbCommand dbcmd = null; ;
            System.Data.DataTable dT;
            string vqry = string.Empty;
            string vselcondition = string.Empty;
            string vSortingOrder = string.Empty;

            try
            {

                {

                    // The branch filter is added only for a non-blank code, and the code is
                    // escaped before it goes inside quotes. Every fragment starts with And, so the
                    // fragments can be joined straight after the fixed where clauses.
                    if (!string.IsNullOrWhiteSpace(vCBRANCHCODE))
                    {
                        vselcondition += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSql(vCBRANCHCODE));
                    }

                    // The non-short-circuit & evaluates all three tests, which is harmless here
                    // because IsNullOrWhiteSpace accepts null. Both bounds are needed, and a
                    // single bound adds nothing. The range is inclusive and compares text, so "A"
                    // to "C" keeps "B..." and "C" but not "Ca...". The parentheses keep the pair
                    // together.
                    if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME)) & (!string.IsNullOrWhiteSpace(vCTOCLIENTNAME)) & (vALPHA))
                    {
                        vselcondition += string.Format(" And (TBLCDSLCLMAST.cclientname >= '{0}' ", EscapeSql(vCFROMCLIENTNAME));
                        vselcondition += string.Format(" And TBLCDSLCLMAST.cclientname <= '{0}' )", EscapeSql(vCTOCLIENTNAME));
                    }

                    // Same rule as the name range, applied to client ids: both bounds are
                    // required, both ends are inclusive, and it only applies when vCODE is set.
                    if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTID)) & (!string.IsNullOrWhiteSpace(vCTOCLIENTID)) & (vCODE))
                    {

                        vselcondition += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeSql(vCFROMCLIENTID));
                        vselcondition += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeSql(vCTOCLIENTID));
                    }
                    // The text from BuildInList is placed right after "in" without added brackets,
                    // so it has to be a complete parenthesised list.
                    if ((!string.IsNullOrWhiteSpace(vUDSClients)) & (vNONE))
                    {
                        vselcondition += string.Format(" And  TBLCDSLCLMAST.cclientboid  in {0} ", BuildInList(vUDSClients));

                    }

                    // Only the exact, case-sensitive value "Y" applies this filter. It limits rows
                    // to branches tied to the operator for the given financial year, plus
                    // sub-branches where that operator has Callowdplogin set to 'Y'. The subquery
                    // opens in the first fragment and closes after the union in the second, so the
                    // two lines must stay together.
                    if (vIsBranch == "Y")
                    {

                        vselcondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(vFinancialyear), vFirmnumber, EscapeSql(vUsername));
                        vselcondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSql(vUsername));


                    }


                    // A value of 0 sorts by name and then id, and 1 sorts by id only. Any other
                    // value leaves the sort clause empty, so the result has no order by and row
                    // order is up to the database.
                    int decision = vNSORTORDER;
                    switch (decision)
                    {
                        case 0:
                            vSortingOrder = string.Format(" order by  cclientname, cclientboid ");
                            break;
                        case 1:
                            vSortingOrder = string.Format(" order by  cclientboid ");
                            break;

                    }


                    vqry = "select tblcdslcustnominee.cclientboid,tblcdslclmast.cclientname, ";
                    // Nominee numbers 1 to 3 get a holder label. Any other number has no matching
                    // branch in the case and yields null.
                    vqry += " case when tblcdslcustnominee.nnomineeno = 1 then   '1st Holder' ";
                    vqry += "  when tblcdslcustnominee.nnomineeno = 2 then   '2nd Holder' ";
                    vqry += "  when tblcdslcustnominee.nnomineeno = 3 then '3rd Holder'  end as cnomineestatus, ";
                    vqry += " tblcdslcustnominee.dminordateofbirth, tblcdslcustnominee.cminor, ";
                    // The age is measured at the from-date: years is the whole months divided by
                    // 12 and truncated, mnths is the whole months mod 12, and days is what remains
                    // after adding the whole months to the birth date. For a birth date of
                    // 15/03/2010 and a from-date of 20/05/2024, that gives about 170.16 months, so
                    // years 14, mnths 2 and days 5. The dd/MM/yyyy format must stay in step with
                    // the 'dd/mm/yyyy' mask in to_date.
                    vqry += string.Format("  trunc(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),  tblcdslcustnominee.dminordateofbirth) / 12) as years, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    vqry += string.Format(" trunc(mod(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),    tblcdslcustnominee.dminordateofbirth),  12)) as mnths, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    vqry += string.Format("  trunc(trunc(to_date('{0}','dd/mm/yyyy') ) - add_months(tblcdslcustnominee.dminordateofbirth, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    vqry += string.Format(" trunc(months_between(trunc(to_date('{0}','dd/mm/yyyy') ), tblcdslcustnominee.dminordateofbirth)))) as days, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    // Adding 216 months gives the date the person turns 18, which is reported as
                    // majordob.
                    vqry += " add_months(tblcdslcustnominee.dminordateofbirth,  216  ) as majordob, ";
                    vqry += "  tblcdslclmast.cbranchcode, tblcdslclmast.cfamilycode, tblcdslclmast.cldclientcode ";
                    vqry += " from tblcdslcustnominee, tblcdslclmast ";
                    // The firm number is a long, so it is inserted unquoted.
                    vqry += string.Format(" where tblcdslcustnominee.nfirmnumber = {0} ", vFirmnumber);
                    vqry += "   and tblcdslcustnominee.cclientboid = tblcdslclmast.cclientboid ";
                    vqry += "   and tblcdslcustnominee.nfirmnumber = tblcdslclmast.nfirmnumber ";
                    // Rows without a minor birth date are dropped, because no majority date can be
                    // worked out for them.
                    vqry += "   and tblcdslcustnominee.dminordateofbirth is not null ";

                    // In period mode the window runs from the from-date to the from-date plus
                    // vPendingPeriod months, and vdteToDate is ignored. For example, 01/04/2024
                    // with a period of 3 keeps majority dates from 01/04/2024 through 01/07/2024
                    // inclusive. A negative period puts the upper bound below the lower one, and
                    // between then matches nothing.
                    if (vIsPeriaod)
                    {
                        vqry += " and add_months(tblcdslcustnominee.dminordateofbirth, 216  ) between ";
                        vqry += string.Format(" trunc(to_date('{0}','dd/mm/yyyy') ) and add_months(trunc(to_date('{1}','dd/mm/yyyy')), {2} ) ", vdteFromDate.ToString("dd/MM/yyyy"), vdteFromDate.ToString("dd/MM/yyyy"), vPendingPeriod);


                    }
                    // Otherwise the window runs from the from-date to the to-date, both truncated
                    // to the day and both inclusive.
                    if (vIsPeriaod == false)
                    {
                        vqry += " and add_months(tblcdslcustnominee.dminordateofbirth, 216  ) between ";
                        vqry += string.Format(" trunc(to_date('{0}','dd/mm/yyyy') ) and trunc(to_date('{1}','dd/mm/yyyy'))", vdteFromDate.ToString("dd/MM/yyyy"), vdteToDate.ToString("dd/MM/yyyy"));
                    }

                    if (!string.IsNullOrWhiteSpace(vselcondition))
                    {
                        vqry += string.Format("{0}", vselcondition);
                    }

                    // The sort clause goes last, after all the filters.
                    vqry += string.Format("{0}", vSortingOrder);




                    lcErrorMessage = "OK";
                    // When lbReturnError is set, the full SQL text is appended to "OK" so the
                    // caller can see exactly what ran.
                    if (lbReturnError) { lcErrorMessage = "OK" + vqry.ToString(); }
                    // ExecuteDataTable is defined elsewhere in the class hierarchy and runs the
                    // finished text as a single statement.
                    dT = this.ExecuteDataTable(vqry.ToString());

                    return dT;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends in the stack trace followed by whatever SQL had been built so
                // far, which may be partial or empty. The method returns null, so callers need to
                // check both the result and the message.
                lcErrorMessage = ex.StackTrace.ToString() + " " + vqry.ToString();
                return null;
            }
            finally
            {
                if (dbcmd != null)
                { dbcmd.Dispose(); }

                vqry = string.Empty;
                vselcondition = string.Empty;
                vSortingOrder = string.Empty;
            }
        }
        /// <summary>
        /// Works like the nominee report but reads the client's own birth date and minor status,
        /// and labels every row in the window 'Future'. When vISMINOR is "Y", it unions in clients
        /// whose majority date is on or before the from-date, labelled 'Pending ' with a trailing
        /// space, so any comparison against that label must include the space.
        /// </summary>
        public System.Data.DataTable GetMinorclient(long vFirmnumber, string vCBRANCHCODE, DateTime vdteFromDate, DateTime vdteToDate, string vCFROMCLIENTNAME, string vCTOCLIENTNAME, bool vALPHA, string vCFROMCLIENTID, string vCTOCLIENTID
                                              , bool vCODE, string vUDSClients, bool vNONE, bool vIsPeriaod, int vPendingPeriod, string vISMINOR, int vNSORTORDER, string vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {

            System.Data.DataTable dT = null;
            System.Data.Common.DbCommand dbcmd = null; ;
            string vqry = string.Empty;
            string vselcondition = string.Empty;
            string vSortingOrder = string.Empty;

            try
            {
                {
                    if (!string.IsNullOrWhiteSpace(vCBRANCHCODE))
                    {
                        vselcondition += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSql(vCBRANCHCODE));
                    }

                    if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME)) & (!string.IsNullOrWhiteSpace(vCTOCLIENTNAME)) & (vALPHA))
                    {
                        vselcondition += string.Format(" And (TBLCDSLCLMAST.cclientname >= '{0}' ", EscapeSql(vCFROMCLIENTNAME));
                        vselcondition += string.Format(" And TBLCDSLCLMAST.cclientname <= '{0}' )", EscapeSql(vCTOCLIENTNAME));
                    }

                    if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTID)) & (!string.IsNullOrWhiteSpace(vCTOCLIENTID)) & (vCODE))
                    {
                        vselcondition += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeSql(vCFROMCLIENTID));
                        vselcondition += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeSql(vCTOCLIENTID));
                    }
                    if ((!string.IsNullOrWhiteSpace(vUDSClients)) & (vNONE))
                    {
                        vselcondition += string.Format(" And  TBLCDSLCLMAST.cclientboid  in {0} ", BuildInList(vUDSClients));

                    }

                    if (vIsBranch == "Y")
                    {

                        vselcondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(vFinancialyear), vFirmnumber, EscapeSql(vUsername));
                        vselcondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSql(vUsername));


                    }


                    int decision = vNSORTORDER;
                    switch (decision)
                    {
                        case 0:
                            vSortingOrder = string.Format(" order by  cclientname, cclientboid ");
                            break;
                        case 1:
                            vSortingOrder = string.Format(" order by  cclientboid ");
                            break;

                    }

                    // The column order and aliases here must match the second select in the union,
                    // since union pairs columns by position.
                    vqry = "select TBLCDSLCLMAST.cclientboid, tblcdslclmast.cclientname, tblcdslcldetails.ddateofbirth,tblcdslcldetails.cminorstatus as  cminor, ";
                    vqry += " 'Future' as cstatus, ";
                    vqry += string.Format("  trunc(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),  tblcdslcldetails.ddateofbirth) / 12) as years, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    vqry += string.Format(" trunc(mod(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),    tblcdslcldetails.ddateofbirth),  12)) as mnths, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    vqry += string.Format("  trunc(trunc(to_date('{0}','dd/mm/yyyy') ) - add_months(tblcdslcldetails.ddateofbirth, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    vqry += string.Format(" trunc(months_between(trunc(to_date('{0}','dd/mm/yyyy') ), tblcdslcldetails.ddateofbirth)))) as days, ", vdteFromDate.ToString("dd/MM/yyyy"));
                    vqry += " add_months(tblcdslcldetails.ddateofbirth,  216  )  as majordob, ";
                    vqry += "  tblcdslclmast.cbranchcode, tblcdslclmast.cfamilycode, tblcdslclmast.cldclientcode ";
                    vqry += " from tblcdslcldetails, tblcdslclmast ";
                    vqry += string.Format(" where tblcdslcldetails.nfirmnumber = {0} ", vFirmnumber);
                    vqry += "   and tblcdslcldetails.cclientboid = tblcdslclmast.cclientboid ";
                    vqry += "   and tblcdslcldetails.nfirmnumber = tblcdslclmast.nfirmnumber ";
                    // Clients with no birth date are left out of both parts of the union.
                    vqry += "   and tblcdslcldetails.ddateofbirth is not null ";

                    // The window rules are the same as in the nominee report: the from-date plus
                    // vPendingPeriod months in period mode, or the from-date to the to-date
                    // otherwise.
                    if (vIsPeriaod)
                    {
                        vqry += " and add_months(tblcdslcldetails.ddateofbirth, 216  ) between ";
                        vqry += string.Format(" trunc(to_date('{0}','dd/mm/yyyy') ) and add_months(trunc(to_date('{1}','dd/mm/yyyy')), {2} ) ", vdteFromDate.ToString("dd/MM/yyyy"), vdteFromDate.ToString("dd/MM/yyyy"), vPendingPeriod);


                    }
                    if (vIsPeriaod == false)
                    {
                        vqry += " and add_months(tblcdslcldetails.ddateofbirth, 216  ) between ";
                        vqry += string.Format(" trunc(to_date('{0}','dd/mm/yyyy') ) and trunc(to_date('{1}','dd/mm/yyyy'))", vdteFromDate.ToString("dd/MM/yyyy"), vdteToDate.ToString("dd/MM/yyyy"));
                    }

                    if (!string.IsNullOrWhiteSpace(vselcondition))
                    {
                        vqry += string.Format("{0}", vselcondition);
                    }


                    // Only the exact value "Y" adds the pending part. Each side of the union needs
                    // its own where clause, so the same filters are added again below.
                    if (vISMINOR == "Y")
                    {
                        vqry += "  union ";
                        vqry += " select TBLCDSLCLMAST.cclientboid, tblcdslclmast.cclientname, tblcdslcldetails.ddateofbirth,tblcdslcldetails.cminorstatus as  cminor,'Pending ' as cstatus,  ";
                        vqry += string.Format("  trunc(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),  tblcdslcldetails.ddateofbirth) / 12) as years, ", vdteFromDate.ToString("dd/MM/yyyy"));
                        vqry += string.Format(" trunc(mod(MONTHS_BETWEEN(trunc(to_date('{0}','dd/mm/yyyy') ),    tblcdslcldetails.ddateofbirth),  12)) as mnths, ", vdteFromDate.ToString("dd/MM/yyyy"));
                        vqry += string.Format("  trunc(trunc(to_date('{0}','dd/mm/yyyy') ) - add_months(tblcdslcldetails.ddateofbirth, ", vdteFromDate.ToString("dd/MM/yyyy"));
                        vqry += string.Format(" trunc(months_between(trunc(to_date('{0}','dd/mm/yyyy') ), tblcdslcldetails.ddateofbirth)))) as days, ", vdteFromDate.ToString("dd/MM/yyyy"));
                        vqry += " add_months(tblcdslcldetails.ddateofbirth,  216  )  as majordob, ";
                        vqry += "  tblcdslclmast.cbranchcode, tblcdslclmast.cfamilycode, tblcdslclmast.cldclientcode ";
                        vqry += " from tblcdslcldetails, tblcdslclmast  ";
                        vqry += string.Format(" where tblcdslcldetails.nfirmnumber = {0} ", vFirmnumber);
                        vqry += "   and tblcdslcldetails.cclientboid = tblcdslclmast.cclientboid ";
                        vqry += "   and tblcdslcldetails.nfirmnumber = tblcdslclmast.nfirmnumber ";
                        vqry += "   and tblcdslcldetails.ddateofbirth is not null ";
                        // This part has no lower bound and ignores both the to-date and the
                        // pending period, so it keeps every client already 18 by the from-date. A
                        // client whose majority date falls exactly on the from-date passes both
                        // this test and the window above, so with the differing labels they can
                        // appear twice.
                        vqry += string.Format(" and add_months(tblcdslcldetails.ddateofbirth, 216  )<= trunc(to_date('{0}','dd/mm/yyyy') )  ", vdteFromDate.ToString("dd/MM/yyyy"));

                        if (!string.IsNullOrWhiteSpace(vselcondition))
                        {
                            vqry += string.Format("{0}", vselcondition);
                        }

                    }
                    // Because the order by comes after the union, it sorts the combined rows and
                    // refers to the output column names.
                    vqry += string.Format("{0}", vSortingOrder);


                    lcErrorMessage = "OK";
                    if (lbReturnError) { lcErrorMessage = "OK" + vqry.ToString(); }
                    dT = this.ExecuteDataTable(vqry.ToString());

                    return dT;
                }
            }
            catch (Exception ex)
            {
                // On failure the message holds the stack trace and the partial SQL, and null is
                // returned, just as in the nominee report.
                lcErrorMessage = ex.StackTrace.ToString() + " " + vqry.ToString();
                return null;
            }
            finally
            {
                if (dbcmd != null)
                { dbcmd.Dispose(); }

                vqry = string.Empty;
                vselcondition = string.Empty;
                vSortingOrder = string.Empty;
            }
        }

    }
}
