/*
 * Builds Oracle SQL for the RTA demat-rejection letter report and its two follow-list lookups, and
 * runs it through the class's query helpers. GetRTADematRejectionDataset validates the caller's
 * filters and gathers them into one fragment. It appends that fragment and a sort clause to a main
 * query, then runs it alongside an authorised-signatory query through ExecuteQueryUsingThread. The
 * follow-list methods each run one query through ExecuteDataTable. All methods report through the
 * ref lcErrorMessage: "OK" on success, otherwise a validation text or stack trace with a null
 * result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Reports demat requests with a real rejection code, closed within the date range, for
        /// active RTAs of this firm, together with the firm's signatory row. Validation failures
        /// return null before any SQL runs.
        /// </summary>
        public DataSet GetRTADematRejectionDataset(int lnFirmNumber,
                                                  bool lbCode,
                                                  long? lnRtaIdFrom,
                                                  long? lnRtaIdTo,
                                                  bool lbRtaAlpha,
                                                  string lcRtaNameFrom,
                                                  string lcRtaNameTo,
                                                  string lcDrnFrom,
                                                  string lcDrnTo,
                                                  bool lbRtaNone,
                                                  string lcUdsRtas,
                                                  string lcSortOption,
                                                  string lcRtaAddress,
                                                  bool lbRtaList,
                                                  string lcPrintPhyshareTranno,
                                                  DateTime ldDateFrom,
                                                  DateTime ldDateTo,
                                                  string vReportoutput,
                                                  ref string lcErrorMessage,
                                                  bool lbReturnError = false)
        {
            StringBuilder loSqlQuery = null;
            string lcRtaQuery = string.Empty;
            string orderby = string.Empty;
            StringBuilder loSqlQuery1 = new StringBuilder();
            try
            {
                loSqlQuery = new StringBuilder();
                if (lbCode)
                {
                    // The ordering check runs first and only when both ids are present. So From 9
                    // with To 0 gets the range message rather than the zero one, while From 0 with
                    // To 7 passes this check and fails the next.
                    if (lnRtaIdTo < lnRtaIdFrom && lnRtaIdTo != null && lnRtaIdFrom != null)
                    {
                        lcErrorMessage = "From RTA Id Can not be less than To RTA Id";
                        return null;
                    }
                    else
                    if ((lnRtaIdFrom ?? 0) == 0 || (lnRtaIdTo ?? 0) == 0)
                    {
                        // Names the side that is null or zero, checking From first, so when both
                        // are missing the text begins with From.
                        lcErrorMessage = (((lnRtaIdFrom ?? 0) == 0) ? "From " : "To ") + "RTA Id Blank/Zero";
                        return null;
                    }
                    else
                    {
                        // Inclusive range in one bracketed pair; From 3 and To 7 keeps ids 3 to 7.
                        lcRtaQuery += string.Format(" And (TBLCDSLRTAMAST.nrtaid >= {0} ", lnRtaIdFrom);
                        lcRtaQuery += string.Format(" And TBLCDSLRTAMAST.nrtaid <= {0} )", lnRtaIdTo);
                    }
                }
                // Needs both names and lbRtaAlpha. Names are used untrimmed, with only apostrophes
                // doubled, and compared as strings, so a To of "C" leaves out "Cams".
                if ((!(string.IsNullOrWhiteSpace(lcRtaNameFrom)) && !(string.IsNullOrWhiteSpace(lcRtaNameTo))) && lbRtaAlpha)
                {
                    lcRtaQuery += string.Format(" And (TBLCDSLRTAMAST.crtafirstname >= '{0}' ", (lcRtaNameFrom.Replace("'", "''")));
                    lcRtaQuery += string.Format(" And TBLCDSLRTAMAST.crtafirstname <= '{0}' )", (lcRtaNameTo.Replace("'", "''")));
                }
                // DRN bounds are trimmed, have apostrophes doubled and are quoted; both must be
                // non-blank for the range to apply.
                if (!(string.IsNullOrWhiteSpace(lcDrnFrom)) && !(string.IsNullOrWhiteSpace(lcDrnTo)))
                {
                    lcRtaQuery += string.Format(" And ( (TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER)  >= '{0}' ", lcDrnFrom.Trim().Replace("'", "''"));
                    lcRtaQuery += string.Format(" And  (TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER)  <= '{0}' )", lcDrnTo.Trim().Replace("'", "''"));
                }
                // lbRtaNone with a non-blank list restricts the report to the listed ids; an entry
                // that does not parse stops the report with a null result.
                if (!(string.IsNullOrWhiteSpace(lcUdsRtas)) && lbRtaNone)
                {
                    string lcRtaIdList = TryBuildRtaIdInList(lcUdsRtas.ToString());
                    if (lcRtaIdList == null)
                    {
                        lcErrorMessage = "Invalid RTA Id list";
                        return null;
                    }
                    lcRtaQuery += string.Format(" And  TBLCDSLRTAMAST.nrtaid  in {0} ", lcRtaIdList);
                }
                // Digital output keeps only RTAs whose detail-row email is longer than one
                // character; nvl turns a null into one space, so nulls drop too. In the
                // ISIN-address branch, the reported email can come from the ISIN record while this
                // test still reads the RTA detail row.
                if (vReportoutput == "Digital")
                {
                    lcRtaQuery += string.Format(" and TBLCDSLRTADET.crtaemail is not null and length(nvl(TBLCDSLRTADET.crtaemail,' '))>1 ");
                }

                //ORDER BY LIST Type HERE
                if (lcSortOption == "Alpha")
                {
                    // "Alpha" sorts by RTA name, then id; any other value, null included, sorts by
                    // id, then name. The clause is appended last in both branches.
                    orderby = string.Format(" order by TBLCDSLRTAMAST.crtafirstname, TBLCDSLRTAMAST.nrtaid,TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientboid, crtaaddress1,TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER ");
                }
                else
                {
                    orderby = string.Format(" order by TBLCDSLRTAMAST.nrtaid,TBLCDSLRTAMAST.crtafirstname,TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientboid,  crtaaddress1,TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER ");
                }

                // "N" uses the RTA detail address and returns a narrow column set. Any other value
                // uses the tbltemp inline view and adds quantities, statuses, dates, remarks and
                // the rejection reason.
                if (lcRtaAddress == "N")
                {
                    loSqlQuery.AppendLine(" select TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, TBLCDSLPHYSICALTODEMAT.nrtaid, ");
                    loSqlQuery.AppendLine("  TBLCDSLPHYSICALTODEMAT.ndematrejectedqty, TBLCDSLPHYSICALTODEMAT.cisincode, ");
                    loSqlQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdrfnumber, ");
                    loSqlQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate, TBLCDSLCLMAST.cclientboid,  ");
                    loSqlQuery.AppendLine(" TBLCDSLCLMAST.cclientname,  initcap(TBLCDSLRTADET.crtaaddress1) as crtaaddress1, ");
                    loSqlQuery.AppendLine(" initcap(TBLCDSLRTADET.crtaaddress2) as crtaaddress2, initcap(TBLCDSLRTADET.crtaaddress3) as crtaaddress3, initcap(TBLCDSLRTADET.crtacity) as crtacity, initcap(TBLCDSLRTADET.crtastate) as crtastate, initcap(TBLCDSLRTADET.crtacountry) as crtacountry, ");
                    // Both branches return ccustomerstatus as a constant single space.
                    loSqlQuery.AppendLine(" TBLCDSLRTADET.crtaphone1, TBLCDSLRTADET.crtaphone2, TBLCDSLRTADET.crtazip, TBLCDSLISIN.cisinshortname, ' ' as  ccustomerstatus, ");
                    loSqlQuery.AppendLine(" TBLCDSLCLMAST.nfirmnumber, TBLCDSLRTAMAST.crtafirstname,TBLCDSLRTADET.crtaemail ");
                    // Old-style joins, with (+) marking optional sides. Client master must match
                    // client details on BO id and firm. ISIN, RTA detail and rejection-code rows
                    // are outer joined, but the plain ISIN-to-RTA-master join and the
                    // active-status test still need a matching ISIN whose RTA is active.
                    loSqlQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODEMAT,  TBLCDSLRTADET, TBLCDSLRTAMAST, TBLCDSLPHYTODEMATREJCODE ");
                    loSqlQuery.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    loSqlQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    // Codes are trimmed on both sides so that padding does not stop the lookup;
                    // the outer join keeps requests whose code has no reason row.
                    loSqlQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+)) ");
                    loSqlQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTADET.nrtaid(+) ");
                    // A real rejection is a code that, trimmed and with null read as blank, is not
                    // 0, DFT or blank.
                    loSqlQuery.AppendLine(" and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ') ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    loSqlQuery.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    loSqlQuery.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    loSqlQuery.AppendFormat("and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ");

                    // Both close-date bounds are inclusive whole days, formatted to match the
                    // to_date mask.
                    loSqlQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    loSqlQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));

                    // Filters follow every fixed condition because each starts with And;
                    // AppendLine keeps the sort clause after them on its own line.
                    if (!string.IsNullOrWhiteSpace(lcRtaQuery))
                    {
                        loSqlQuery.AppendLine(lcRtaQuery);
                    }

                    loSqlQuery.AppendLine(orderby);
                }
                else
                {
                    loSqlQuery.AppendLine(" select TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, TBLCDSLPHYSICALTODEMAT.nrtaid, TBLCDSLPHYSICALTODEMAT.ndematreqqty, ");
                    loSqlQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematacceptedqty, TBLCDSLPHYSICALTODEMAT.ndematrejectedqty, TBLCDSLPHYSICALTODEMAT.cisincode, ");
                    loSqlQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.nageingperiod, TBLCDSLPHYSICALTODEMAT.cdrfnumber, TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, ");
                    loSqlQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdrnstatus, TBLCDSLPHYSICALTODEMAT.crejectioncode, TBLCDSLPHYSICALTODEMAT.dlastupdate, ");
                    loSqlQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ddrnsetupdate, TBLCDSLPHYSICALTODEMAT.nnoofcertificates, TBLCDSLPHYSICALTODEMAT.csecuritydescription, ");
                    loSqlQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate, TBLCDSLPHYSICALTODEMAT.cremarks, TBLCDSLCLMAST.cclientboid, TBLCDSLCLMAST.cdpinternalreferenceno, TBLCDSLCLMAST.cclientname, ");
                    loSqlQuery.AppendLine(" TBLCDSLCLMAST.cclientstatus, TBLCDSLPHYTODEMATREJCODE.crejectionreason, initcap(tbltemp.crtaaddress1) as crtaaddress1, initcap(tbltemp.crtaaddress2) as crtaaddress2, ");
                    loSqlQuery.AppendLine(" initcap(tbltemp.crtaaddress3) as crtaaddress3, initcap(tbltemp.crtacity) as crtacity, initcap(tbltemp.crtastate) as crtastate, initcap(tbltemp.crtacountry) as crtacountry, tbltemp.crtaphone1, tbltemp.crtaphone2, ");
                    loSqlQuery.AppendLine(" tbltemp.crtazip, TBLCDSLISIN.cisinshortname, ' ' as  ccustomerstatus, TBLCDSLCLMAST.nfirmnumber, ");
                    loSqlQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname,tbltemp.crtaemail ");
                    loSqlQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODEMAT, TBLCDSLRTADET, TBLCDSLRTAMAST, TBLCDSLPHYTODEMATREJCODE, ");
                    // tbltemp has one row per ISIN and RTA pair. It takes every address field,
                    // phones, zip and email from the ISIN when its first address line is set, and
                    // otherwise from the RTA detail row; initcap is applied in the outer select.
                    loSqlQuery.AppendLine("  (select decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress1, cisinaddress1) as crtaaddress1, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress2, cisinaddress2) as crtaaddress2, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress3, cisinaddress3) as crtaaddress3, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtacity, cisincity) as crtacity, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtastate, cisinstate) as crtastate, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtacountry, cisincountry) as crtacountry, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaphone1, cisinphone1) as crtaphone1, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaphone2, cisinphone2) as crtaphone2, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtazip, cisinzip) as crtazip, ");
                    loSqlQuery.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, TBLCDSLRTADET.crtaemail, TBLCDSLISIN.cisinemail) as crtaemail, ");
                    loSqlQuery.AppendLine("         TBLCDSLISIN.cisincode, TBLCDSLISIN.nrtaid ");
                    loSqlQuery.AppendLine("   from TBLCDSLISIN, TBLCDSLRTADET ");
                    loSqlQuery.AppendLine("   where TBLCDSLISIN.nrtaid = TBLCDSLRTADET.nrtaid) tbltemp ");
                    loSqlQuery.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    loSqlQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    loSqlQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode)  = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+)) ");
                    loSqlQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    // Plain joins to tbltemp by RTA id and ISIN code, so a request without a
                    // tbltemp row is dropped despite the outer joins above.
                    loSqlQuery.AppendLine(" and TBLCDSLRTADET.nrtaid = tbltemp.nrtaid ");
                    loSqlQuery.AppendLine(" and TBLCDSLISIN.cisincode = tbltemp.cisincode ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTADET.nrtaid(+) ");
                    loSqlQuery.AppendLine(" and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ') ");
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    loSqlQuery.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    loSqlQuery.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    loSqlQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                    loSqlQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ");

                    loSqlQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    loSqlQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));

                    if (!string.IsNullOrWhiteSpace(lcRtaQuery))
                    {
                        loSqlQuery.AppendLine(lcRtaQuery);
                    }

                    loSqlQuery.AppendLine(orderby);
                }

                //Authorised Signatory
                loSqlQuery1.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                loSqlQuery1.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                // Signatory name and print-signature flag for this firm, taken where the report
                // settings row has report code 25.
                loSqlQuery1.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                loSqlQuery1.AppendFormat(" and TBLCDSLREPORT.nreportcode=25 ");
                // The struct values are filled field by field and named TblMain and TblAuthSign;
                // callers fetch tables by these names because the order in which they arrive
                // varies.
                List<lcQueryList> loqueryList = new List<lcQueryList>();
                lcQueryList newlcQueryObj1 = default(lcQueryList);
                lcQueryList newlcQueryObj2 = default(lcQueryList);
                newlcQueryObj1.lcQuery = loSqlQuery.ToString();
                newlcQueryObj1.lcTableName = "TblMain";
                newlcQueryObj2.lcQuery = loSqlQuery1.ToString();
                newlcQueryObj2.lcTableName = "TblAuthSign";
                loqueryList.Add(newlcQueryObj1);
                loqueryList.Add(newlcQueryObj2);
                // Does not return until both tables are in loDataSet or one query fails; a failure
                // is rethrown and caught below.
                ExecuteQueryUsingThread(loqueryList);
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage =
                                   lcErrorMessage +
                                   Environment.NewLine +
                                   "Query : " +
                                   loSqlQuery.ToString() + Environment.NewLine + loSqlQuery1.ToString();
                }
                // Returns the instance field that ExecuteQueryUsingThread filled; the next
                // threaded run on this object replaces it.
                return loDataSet;
            }
            catch (Exception ex)
            {
                // Only the stack trace is kept here, with no prefix and no SQL text, even when
                // lbReturnError is set.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }
        /// <summary>
        /// Parses a user's RTA id list into a SQL IN list of whole numbers, or returns null if any
        /// entry fails. For example, "(3, '4')" becomes "(3,4)".
        /// </summary>
        private static string TryBuildRtaIdInList(string lcIds)
        {
            string lcList = lcIds.Trim();
            // Strips one bracket pair, and only when both ends have one. So "(3,4" keeps its
            // bracket, its first entry "(3" fails to parse, and null is returned.
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            List<string> loIds = new List<string>();
            foreach (string lcId in lcList.Split(','))
            {
                long lnId;
                // Each entry is trimmed, has its apostrophes removed and is parsed with the
                // invariant culture; an empty entry, as from a trailing comma, fails.
                if (!long.TryParse(lcId.Trim().Trim('\'').Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out lnId))
                {
                    return null;
                }
                loIds.Add(lnId.ToString(CultureInfo.InvariantCulture));
            }
            return "(" + string.Join(",", loIds) + ")";
        }
        /// <summary>
        /// Lists distinct RTA ids and names that have requests with a real rejection code, a
        /// non-null pending status and a close date in range for the firm. The RTA is reached
        /// through the request's ISIN, and no active-status test is applied here.
        /// </summary>
        public DataTable GetRTADematRejectionFollowListSingleData(long lnFirmNumber,
                                                                 DateTime ldDateFrom,
                                                                 DateTime ldDateTo,
                                                                 ref string lcErrorMessage)
        {
            string loSqlQuery = string.Empty;

            try
            {
                loSqlQuery = "  select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber, ";
                loSqlQuery += " TBLCDSLRTAMAST.nrtaid as NRTACODE,TBLCDSLRTAMAST.crtafirstname as CRTANAME  ";
                loSqlQuery += " from TBLCDSLRTAMAST, TBLCDSLPHYSICALTODEMAT, TBLCDSLISIN ,tblcdslcompany ";
                loSqlQuery += " where TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ";
                loSqlQuery += "  and TBLCDSLPHYSICALTODEMAT.nfirmnumber = tblcdslcompany.nfirmnumber ";
                loSqlQuery += " and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ";
                loSqlQuery += "  and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ') ";
                // The CASE yields 1 for any company whose ndpid is not 33300. For 33300 it yields
                // 1 only when the received quantity is below the total received, with nulls
                // counting as 0. Otherwise it yields null, and since 1 = null is not true, the row
                // is dropped; a null ndpid also lands here.
                loSqlQuery += "  and 1 = (case  when tblcdslcompany.ndpid = 33300  and  ";
                loSqlQuery += "  nvl(TBLCDSLPHYSICALTODEMAT.nrecdqty,0)< nvl(TBLCDSLPHYSICALTODEMAT.ntotalrecdqty, 0) then  ";
                loSqlQuery += "  1    ";
                loSqlQuery += "  when tblcdslcompany.ndpid != 33300  then   ";
                loSqlQuery += "  1  ";
                loSqlQuery += "  end) ";
                loSqlQuery += "  and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ";

                // Both close-date bounds are inclusive whole days.
                loSqlQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                loSqlQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));

                loSqlQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                loSqlQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                lcErrorMessage = "OK";

                return ExecuteDataTable(loSqlQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }
        /// <summary>
        /// Lists distinct demat request numbers, with RTA id and name, under the same rejection,
        /// pending, quantity and date rules as the list above. Here the RTA is linked through the
        /// request's own nrtaid, and only active RTAs are kept.
        /// </summary>
        public DataTable GetRTADematRejectionFollowListSingleDrnData(int lnFirmNumber,
                                                                 DateTime ldDateFrom,
                                                                 DateTime ldDateTo,
                                                                 long? lnSrNo,
                                                                 ref string lcErrorMessage)
        {
            string loSqlQuery = string.Empty;
            try
            {

                loSqlQuery = "select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber as nfirmnumber, ";
                loSqlQuery += "  TBLCDSLPHYSICALTODEMAT.ndematrequestnumber as NDEMATREQUESTNUMBER,TBLCDSLRTAMAST.nrtaid as NRTACODE, ";
                loSqlQuery += "  TBLCDSLRTAMAST.crtafirstname as CRTANAME ";
                loSqlQuery += "  from TBLCDSLRTAMAST, TBLCDSLPHYSICALTODEMAT,tblcdslcompany  ";
                // Joined on the request's nrtaid rather than through the ISIN; substr keeps RTAs
                // whose status starts with A.
                loSqlQuery += "  where TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTAMAST.nrtaid ";
                loSqlQuery += "  and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ";
                loSqlQuery += "  and TBLCDSLPHYSICALTODEMAT.nfirmnumber = tblcdslcompany.nfirmnumber ";
                loSqlQuery += "  and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ') ";
                loSqlQuery += "  and 1 = (case  when tblcdslcompany.ndpid = 33300  and  ";
                loSqlQuery += "  nvl(TBLCDSLPHYSICALTODEMAT.nrecdqty,0)< nvl(TBLCDSLPHYSICALTODEMAT.ntotalrecdqty, 0) then  ";
                loSqlQuery += "  1    ";
                loSqlQuery += "  when tblcdslcompany.ndpid != 33300  then   ";
                loSqlQuery += "  1  ";
                loSqlQuery += "  end) ";
                loSqlQuery += "  and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ";

                loSqlQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                loSqlQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));

                loSqlQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                // A null or zero lnSrNo lists every request; any other value is matched exactly.
                if (lnSrNo != null)
                {
                    if (lnSrNo != 0)
                    {
                        loSqlQuery += string.Format(" and  TBLCDSLPHYSICALTODEMAT.ndematrequestnumber = {0} ", lnSrNo);
                    }
                }

                lcErrorMessage = "OK";
                return ExecuteDataTable(loSqlQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }
    }
}
