/*
 * Builds Oracle-style SQL text for demat rejection letters and for pending-DRN pick lists, then
 * hands it to the inherited query runners. The letter method starts from a fixed join and adds
 * optional range and list filters and an ORDER BY. It submits that query together with a signatory
 * query as a pair of named queries, then returns loDataSet. The two list methods each build one
 * query and return the table from ExecuteDataTable. All three report through the ref
 * lcErrorMessage: "OK" on success, or the exception's stack trace with a null result when building
 * or running fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;


namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        #region --------------rptRTADematLetter---------------

        /// <summary>
        /// Returns the rejection-letter rows and the signatory rows for one firm. The RTA id range
        /// needs lbCode and both ids, the name range needs lbAlpha and both names, the DRN range
        /// needs only both DRN strings, and the explicit id list needs lbNode. lcRtaAddress chooses
        /// where the printed address comes from. Non-numeric DRN or list entries throw inside the
        /// try, so the caller gets null and a stack trace instead of an exception.
        /// </summary>
        public DataSet GetDataRTADestateRejectLetterdata(int lnFirmNumber, bool lbCode, long? lnRtaIdFrom,
         long? lnRtaIdTo, bool lbAlpha, string lcRtaNameFrom, string lcRtaNameTo, string lcDrnFrom,
         string lcDrnTo, bool lbNode, string lcUdsRtas, int lnSortOrder, string lcRtaAddress, string lcPrintPhyshareTranno, bool lbRtaList, DateTime ldDateFrom, DateTime ldDateTo, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Collects the optional filters; every fragment starts with " And", so it only works
            // when appended after the fixed WHERE clause built below.
            string lcWhr = string.Empty;
            string lcOrderBy = string.Empty;
            StringBuilder lcQuery = new StringBuilder();
            StringBuilder lcQueryAuthSign = new StringBuilder();

            try
            {
                // Both bounds must be present; if either id is null, the whole id filter is
                // dropped instead of being applied one-sided.
                if (lnRtaIdFrom != null & lnRtaIdTo != null & lbCode == true)
                {
                    lcWhr = lcWhr + string.Format(" And (TBLCDSLRTAMAST.nrtaid >= {0} ", lnRtaIdFrom);
                    lcWhr = lcWhr + string.Format(" And TBLCDSLRTAMAST.nrtaid <= {0} )", lnRtaIdTo);
                }


                if (!string.IsNullOrWhiteSpace(lcRtaNameFrom) & !string.IsNullOrWhiteSpace(lcRtaNameTo) & lbAlpha == true)
                {
                    // Single quotes are doubled so a name containing an apostrophe stays one SQL
                    // literal. The test is a string range: "B" to "D" matches names starting with
                    // B or C and the exact name "D", but not "Da".
                    lcWhr = lcWhr + string.Format(" And (TBLCDSLRTAMAST.crtafirstname >= '{0}' ", lcRtaNameFrom.Replace("'", "''"));
                    lcWhr = lcWhr + string.Format(" And TBLCDSLRTAMAST.crtafirstname <= '{0}' )", lcRtaNameTo.Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(lcDrnFrom) & !string.IsNullOrWhiteSpace(lcDrnTo) )
                {
                    // Convert.ToInt64 throws on non-numeric text, which lands in the catch below.
                    // Numeric input is emitted unquoted, so "0042" becomes 42.
                    lcWhr = lcWhr + string.Format(" And (TBLCDSLPHYSICALTODESTATDET.ndrnnumber  >= {0} ", Convert.ToInt64(lcDrnFrom));
                    lcWhr = lcWhr + string.Format(" And TBLCDSLPHYSICALTODESTATDET.ndrnnumber <= {0} )", Convert.ToInt64(lcDrnTo));
                }

                if (!string.IsNullOrWhiteSpace(lcUdsRtas) & lbNode == true)
                {
                    // BuildRtaIdInList re-parses the raw list into plain integers before
                    // insertion, so input like "('12', 7)" becomes "(12,7)".
                    lcWhr = lcWhr + string.Format(" And  TBLCDSLRTAMAST.nrtaid  in {0} ", BuildRtaIdInList(lcUdsRtas.ToString()));
                }

                // Sort order 1 puts RTA name first, and any other value sorts by RTA id first.
                // Client name, BO id and first address line break ties in both cases.
                if (lnSortOrder == 1)
                {
                    lcOrderBy = string.Format(" order by TBLCDSLRTAMAST.crtafirstname, TBLCDSLPHYSICALTODESTATDET.nrtaid, TBLCDSLCLMAST.cclientname, TBLCDSLCLMAST.cclientboid, crtaaddress1  ");
                }
                else
                {
                    lcOrderBy = string.Format(" order by TBLCDSLPHYSICALTODESTATDET.nrtaid, TBLCDSLRTAMAST.crtafirstname, TBLCDSLCLMAST.cclientname, TBLCDSLCLMAST.cclientboid, crtaaddress1  ");
                }


                // With "N" the address comes straight from the RTA detail row; any other value
                // uses the derived tbltemp below, which prefers the ISIN's own address.
                if (lcRtaAddress == "N")
                {
                    lcQuery.AppendLine("select TBLCDSLCLMAST.nfirmnumber, TBLCDSLPHYSICALTODESTAT.cdrfnumber, TBLCDSLPHYSICALTODESTATDET.cisincode, TBLCDSLPHYSICALTODESTATDET.ndematrejectedqty, ");
                    lcQuery.AppendLine("       TBLCDSLPHYSICALTODESTATDET.dclosedate, TBLCDSLPHYSICALTODESTATDET.cdrnstatus, TBLCDSLPHYSICALTODESTAT.cclientboid, ");
                    lcQuery.AppendLine("       TBLCDSLCLMAST.cclientname,  ");
                    lcQuery.AppendLine("       TBLCDSLPHYSICALTODESTATDET.nrtaid, TBLCDSLPHYSICALTODESTATDET.ndrnnumber, ");
                    lcQuery.AppendLine("       initcap(TBLCDSLRTADET.crtaaddress1) as crtaaddress1, initcap(TBLCDSLRTADET.crtaaddress2) as crtaaddress2, initcap(TBLCDSLRTADET.crtaaddress3) as crtaaddress3, initcap(TBLCDSLRTADET.crtacity) as crtacity, initcap(TBLCDSLRTADET.crtastate) as crtastate, ");
                    lcQuery.AppendLine("       initcap(TBLCDSLRTADET.crtacountry) as crtacountry, TBLCDSLRTADET.crtaphone1, TBLCDSLRTADET.crtaphone2, TBLCDSLRTADET.crtazip, TBLCDSLPHYSICALTODESTATDET.nrtaid, ");
                    lcQuery.AppendLine("       TBLCDSLISIN.cisinshortname,  TBLCDSLRTAMAST.crtafirstname, TBLCDSLRTADET.CRTAEMAIL  ");
                    lcQuery.AppendLine("  from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYSICALTODESTATDET,   TBLCDSLRTADET, TBLCDSLRTAMAST, ");
                    lcQuery.AppendLine("       TBLCDSLPHYTODEMATREJCODE ");
                    lcQuery.AppendLine(" where TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber  ");
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber  ");
                    lcQuery.AppendLine("   and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid  ");
                    // (+) marks an Oracle outer join, so a missing rejection-code lookup row does
                    // not drop the detail row. Only rows with a non-blank rejection code are kept,
                    // by the test further down.
                    lcQuery.AppendLine("   and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+))  ");
                    lcQuery.AppendLine("   and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber  ");
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode(+)  ");
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTATDET.nrtaid = TBLCDSLRTADET.nrtaid(+)  ");
                    lcQuery.AppendLine("   and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) is not null ");
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode(+)  ");
                    lcQuery.AppendLine("   and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid  ");
                    // Only RTAs whose status text starts with 'A' are included.
                    lcQuery.AppendLine("   and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'  ");
                    // AppendFormat adds no newline, so each fragment relies on its own leading
                    // space to stay apart from the next one.
                    lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber =  {0} ", lnFirmNumber);
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber  ");
                    lcQuery.AppendLine("   and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber  ");
                    // Dates are written as day/month/year text and read back by to_date with the
                    // matching mask. to_date yields midnight, so a dclosedate carrying a time
                    // later on the ldDateTo day falls outside the range.
                    lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate >=  to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate <=  to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                }
                else
                {

                    lcQuery.AppendLine(" select TBLCDSLCLMAST.nfirmnumber, TBLCDSLPHYSICALTODESTAT.cdrfnumber, TBLCDSLPHYSICALTODESTATDET.cisincode, TBLCDSLPHYSICALTODESTATDET.ndematrejectedqty,  ");
                    lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.dclosedate, TBLCDSLPHYSICALTODESTATDET.cdrnstatus, TBLCDSLPHYSICALTODESTAT.cclientboid,  ");
                    lcQuery.AppendLine(" TBLCDSLCLMAST.cclientname,   ");
                    lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.nrtaid, TBLCDSLPHYSICALTODESTATDET.ndrnnumber,  ");
                    lcQuery.AppendLine(" initcap(tbltemp.crtaaddress1) as crtaaddress1, initcap(tbltemp.crtaaddress2) as crtaaddress2, initcap(tbltemp.crtaaddress3) as crtaaddress3,initcap(tbltemp.crtacity) as crtacity, initcap(tbltemp.crtastate) as crtastate,  ");
                    lcQuery.AppendLine(" initcap(tbltemp.crtacountry) as crtacountry, tbltemp.crtaphone1, tbltemp.crtaphone2, tbltemp.crtazip, TBLCDSLISIN.cisinshortname,  ");
                    lcQuery.AppendLine("     TBLCDSLRTAMAST.crtafirstname,TBLCDSLRTADET.CRTAEMAIL   ");
                    lcQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYSICALTODESTATDET,   TBLCDSLRTADET, TBLCDSLRTAMAST,  ");
                    lcQuery.AppendLine(" TBLCDSLPHYTODEMATREJCODE,  ");
                    // When the ISIN has a first address line, every address and phone column comes
                    // from the ISIN; otherwise all of them come from the RTA detail, so the two
                    // sources are never mixed within one row.
                    lcQuery.AppendLine(" (select decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress1, cisinaddress1) as crtaaddress1,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress2, cisinaddress2) as crtaaddress2,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress3, cisinaddress3) as crtaaddress3,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtacity, cisincity) as crtacity,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtastate, cisinstate) as crtastate,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtacountry, cisincountry) as crtacountry,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtaphone1, cisinphone1) as crtaphone1,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtaphone2, cisinphone2) as crtaphone2,  ");
                    lcQuery.AppendLine("           decode(TBLCDSLISIN.cisinaddress1, null, crtazip, cisinzip) as crtazip, TBLCDSLISIN.cisincode, TBLCDSLISIN.nrtaid  ");
                    lcQuery.AppendLine("      from TBLCDSLISIN, TBLCDSLRTADET  ");
                    lcQuery.AppendLine("      where TBLCDSLISIN.nrtaid = TBLCDSLRTADET.nrtaid) tbltemp  ");
                    lcQuery.AppendLine(" where TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber  ");
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber  ");
                    lcQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid  ");
                    lcQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+))  ");
                    lcQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber  ");
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode(+)  ");
                    // tbltemp is matched on both RTA id and ISIN code, which ties each detail row
                    // to the address chosen for its ISIN.
                    lcQuery.AppendLine(" and TBLCDSLRTADET.nrtaid = tbltemp.nrtaid  ");
                    lcQuery.AppendLine(" and TBLCDSLISIN.cisincode = tbltemp.cisincode  ");
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.nrtaid = TBLCDSLRTADET.nrtaid(+)  ");
                    lcQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) is not null ");
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode(+)  ");
                    lcQuery.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid  ");
                    lcQuery.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'  ");
                    lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = {0} ", lnFirmNumber);
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber  ");
                    lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber  ");
                    lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                }

                // The optional filters go after the date conditions and before ORDER BY, which has
                // to come last.
                if (!string.IsNullOrWhiteSpace(lcWhr))
                {
                    lcQuery.AppendLine(lcWhr);
                }

                lcQuery.AppendLine(lcOrderBy);

                // The second query fetches the firm's authorised signatory and signature setting
                // for report code 27, separately from the letter rows.
                lcQueryAuthSign.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                lcQueryAuthSign.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                lcQueryAuthSign.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                lcQueryAuthSign.AppendFormat(" and TBLCDSLREPORT.nreportcode=27 ");

                // Both queries go into one list under the names TblMain and TblAuthSign and are
                // submitted together to ExecuteQueryUsingThread; the method then returns
                // loDataSet.
                List<lcQueryList> loQueryList = new List<lcQueryList>();

                lcQueryList lcQube = new lcQueryList();
                lcQube.lcQuery = lcQuery.ToString();
                lcQube.lcTableName = "TblMain";
                lcQueryList lcSign = new lcQueryList();
                lcSign.lcQuery = lcQueryAuthSign.ToString();
                lcSign.lcTableName = "TblAuthSign";

                loQueryList.Add(lcQube);
                loQueryList.Add(lcSign);

                ExecuteQueryUsingThread(loQueryList);

                

                lcErrorMessage = "OK";

                // With lbReturnError set, the success message also carries both SQL texts, one per
                // line, for diagnosis.
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + (System.Environment.NewLine + ("Query : " + lcQuery.ToString()));
                    lcErrorMessage = lcErrorMessage + (System.Environment.NewLine + lcQueryAuthSign.ToString());
                }

                return loDataSet;
            }
            catch (Exception ex)
            {
                // Only the stack trace is kept, not the exception message; callers must test the
                // result for null.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }



        /// <summary>
        /// Turns a comma-separated id list into a parenthesised SQL list of integers. Outer
        /// parentheses and the quotes around each item are stripped, and empty items are skipped.
        /// Each item goes through long.Parse, so anything non-numeric or outside the long range
        /// throws. Example: "('12', 007 ,)" splits into "'12'", " 007 " and "", which gives
        /// "(12,7)".
        /// </summary>
        private static string BuildRtaIdInList(string lcIds)
        {
            string[] laParts = lcIds.Trim().TrimStart('(').TrimEnd(')').Split(',');
            List<string> loIds = new List<string>();
            foreach (string lcPart in laParts)
            {
                string lcId = lcPart.Trim().Trim('\'').Trim();
                if (lcId.Length > 0)
                {
                    // Parsing and re-formatting with the invariant culture means only digits, with
                    // an optional sign, reach the SQL text.
                    loIds.Add(long.Parse(lcId, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                }
            }
            return "(" + string.Join(",", loIds) + ")";
        }

        /// <summary>
        /// Lists each active RTA once that has destat detail rows with status 'S' for the firm,
        /// with columns aliased NRTACODE and CRTANAME. The RTA is reached through the ISIN's RTA
        /// id, not the detail row's own RTA id.
        /// </summary>
        public DataTable GetRTADestatPendingListSingleData(long lnFirmNumber, ref string lcErrorMessage)
        {
            string lcQuery = string.Empty;
            try
            {
                lcQuery = " select distinct TBLCDSLRTAMAST.nrtaid as NRTACODE,  ";
                lcQuery = lcQuery + " TBLCDSLRTAMAST.crtafirstname as CRTANAME  ";
                lcQuery = lcQuery + " from TBLCDSLRTAMAST, tblcdslphysicaltodestatdet, TBLCDSLISIN  ";
                lcQuery = lcQuery + " where tblcdslphysicaltodestatdet.cisincode = TBLCDSLISIN.cisincode ";
                lcQuery = lcQuery + "  and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid   ";
                lcQuery = lcQuery + "  and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'    ";

                lcQuery = lcQuery + "  and(tblcdslphysicaltodestatdet.cdrnstatus = 'S')   ";
                lcQuery = lcQuery + "  and tblcdslphysicaltodestatdet.cdrnstatus is not null    ";

                lcQuery = lcQuery + string.Format(" and tblcdslphysicaltodestatdet.nfirmnumber = {0} ", lnFirmNumber);
                lcErrorMessage = "OK";

                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }



        /// <summary>
        /// Lists DRN numbers with status 'S' for the firm together with their RTA, joined on the
        /// detail row's own RTA id. A null or zero lnSrNo returns every such DRN; any other value
        /// narrows the result to that one DRN.
        /// </summary>
        public DataTable GetRTADestatPendListSingleDrnData(int lnFirNumber, long? lnSrNo, ref string lcErrorMessage)
        {
            string lcQuery = string.Empty;

            try
            {
                lcQuery = "  select distinct tblcdslphysicaltodestatdet.nfirmnumber as nfirmnumber,  ";
                lcQuery = lcQuery + "   tblcdslphysicaltodestatdet.ndrnnumber as NDEMATREQUESTNUMBER,   ";
                lcQuery = lcQuery + "   TBLCDSLRTAMAST.nrtaid as NRTACODE,                              ";
                lcQuery = lcQuery + "   TBLCDSLRTAMAST.crtafirstname as CRTANAME                        ";
                lcQuery = lcQuery + "  from TBLCDSLRTAMAST, tblcdslphysicaltodestatdet                                ";
                lcQuery = lcQuery + " where tblcdslphysicaltodestatdet.nrtaid = TBLCDSLRTAMAST.nrtaid                 ";
                lcQuery = lcQuery + "   and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                           ";
                lcQuery = lcQuery + "   and tblcdslphysicaltodestatdet.cdrnstatus = 'S'                               ";
                lcQuery = lcQuery + string.Format(" and tblcdslphysicaltodestatdet.nfirmnumber = {0} ", lnFirNumber);
                lcQuery = lcQuery + "   and tblcdslphysicaltodestatdet.cdrnstatus is not null          ";

                // A null lnSrNo fails the first test. The lifted != 0 is true for null, so the
                // non-short-circuit & does not change that outcome.
                if (lnSrNo != null & lnSrNo != 0)
                {
                    lcQuery = lcQuery + string.Format("  and  tblcdslphysicaltodestatdet.ndrnnumber =  {0} ", lnSrNo);
                }

                lcErrorMessage = "OK";

                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }

        #endregion -------------

    }
}
