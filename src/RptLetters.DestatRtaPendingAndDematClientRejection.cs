/*
 * Builds Oracle SQL text for two letter reports and two lookup lists from the caller's filters,
 * then runs it through the class's query helpers. GetReportDestatRTAPendingdataset assembles a
 * main query and an authorised-signatory query. It hands both to ExecuteQueryUsingThread and
 * returns the shared loDataSet with tables TblMain and TblAuthSign. The two rejection lookups each
 * run one query through ExecuteDataTable and return its table. Every method reports through the
 * ref lcErrorMessage: "OK" on success, or a validation text or exception stack trace with a null
 * result.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Ionic.Zip;
using Oracle.ManagedDataAccess.Client;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Globalization;
namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Returns a DataSet with two tables. TblMain holds DRN detail lines with status S, joined
        /// to client, ISIN and active-RTA data; TblAuthSign holds the firm's signatory settings. A
        /// validation failure returns null before any query runs, so loDataSet is left as it was.
        /// With lbReturnError set, the success message also carries the SQL text.
        /// </summary>
        public DataSet GetReportDestatRTAPendingdataset(long lnFirmNumber, bool lbRtaCode, long? lnRtaIdFrom, long? lnRtaIdTo, bool lbRtaAlpha, string lcRtaNameFrom, string lcRtaNameTo, string lcUdsRta, bool lbNoRta, string lcDrnNoFrom, string lcDrnNoTo, string lcSortOption, string lcRtaIsInAddress, bool lbDateRange, bool lbSetupDate, DateTime ldSetupDateFrom, DateTime ldSetupDateTo, DateTime ldSetupDatePeriod, int lnPendingPeriod, string vReportoutput, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            string lcFilterQuery = string.Empty;
            string lcSortQuery = string.Empty;
            StringBuilder lcQuery2 = new StringBuilder();
            List<lcQueryList> lcQueryLists;
            lcQueryList lcQueryList1, lcQueryList2;
            try
            {
                if (lbRtaCode)
                {
                    // Null and zero RTA ids are treated alike, so a missing bound on either side
                    // stops the report. Only once both are known to be non-zero is their order
                    // checked; for example, From 5 with To 3 gets the second message.
                    if ((lnRtaIdFrom ?? 0) == 0 || (lnRtaIdTo ?? 0) == 0)
                    {
                        lcErrorMessage = "From RTA Id and/or To RTA Id can not be zero";
                        return null;
                    }
                    else if ((lnRtaIdFrom > lnRtaIdTo))
                    {
                        lcErrorMessage = "From RTA Id can not be Greater than To RTA Id";
                        return null;
                    }
                    else
                    {
                        // Both bounds are inclusive and share one bracketed pair, so From 3 and To
                        // 7 keeps RTA ids 3 through 7. Every filter fragment starts with a space
                        // and And, so it can only follow the fixed WHERE conditions.
                        lcFilterQuery += string.Format(" And (TBLCDSLRTAMAST.nrtaid >= {0} ", lnRtaIdFrom);
                        lcFilterQuery += string.Format(" And TBLCDSLRTAMAST.nrtaid <= {0} )", lnRtaIdTo);
                    }
                }
                // Applied only when both names are non-blank and lbRtaAlpha is set; apostrophes
                // are doubled so the quoted literal stays intact. This is a string comparison, so
                // with To set to "C" a name such as "Cams" sorts after the bound and is left out.
                if (!String.IsNullOrWhiteSpace(lcRtaNameFrom) & !String.IsNullOrWhiteSpace(lcRtaNameTo) & lbRtaAlpha)
                {
                    lcFilterQuery += string.Format(" And ( (TBLCDSLRTAMAST.crtafirstname) >= '{0}' ", lcRtaNameFrom.Trim().Replace("'", "''"));
                    lcFilterQuery += string.Format(" And  (TBLCDSLRTAMAST.crtafirstname) <= '{0}' )", lcRtaNameTo.Trim().Replace("'", "''"));
                }
                // The user's list is rebuilt into a numeric IN list before use. Any entry that
                // does not parse as a whole number aborts the report with a null result and no
                // query run.
                if (!String.IsNullOrWhiteSpace(lcUdsRta) & lbNoRta)
                {
                    string lcRtaIdList;
                    if (!TryBuildIdList(lcUdsRta, out lcRtaIdList))
                    {
                        lcErrorMessage = "Invalid RTA Id list";
                        return null;
                    }
                    lcFilterQuery += string.Format(" And  TBLCDSLRTAMAST.nrtaid  in {0} ", lcRtaIdList);
                }
                // Both DRN bounds must be non-blank for the range to apply; each is trimmed and
                // has its apostrophes doubled before it is quoted into the SQL.
                if (!String.IsNullOrWhiteSpace(lcDrnNoFrom) & !String.IsNullOrWhiteSpace(lcDrnNoTo))
                {
                    lcFilterQuery += string.Format(" And ( (tblcdslphysicaltodestatdet.ndrnnumber)  >= '{0}' ", lcDrnNoFrom.Trim().Replace("'", "''"));
                    lcFilterQuery += string.Format(" And  (tblcdslphysicaltodestatdet.ndrnnumber)  <= '{0}' )", lcDrnNoTo.Trim().Replace("'", "''"));
                }

                // Digital output keeps only RTAs with a usable email. nvl turns a null into a
                // single space, so the length test drops nulls and one-character values alike.
                if(vReportoutput== "Digital")
                {
                    lcFilterQuery += string.Format(" and TBLCDSLRTADET.crtaemail is not null and length(nvl(TBLCDSLRTADET.crtaemail,' '))>1 ");
                }

                // "Alpha" puts the RTA first name ahead of the RTA id; any other value, null
                // included, orders by RTA id first. Both orders then run through address, client
                // name, BO id, DRN and ISIN, so rows within one RTA are grouped the same way.
                if (lcSortOption == "Alpha")
                {
                    lcSortQuery += string.Format("order by TBLCDSLRTAMAST.crtafirstname, tblcdslphysicaltodestatdet.nrtaid, TBLCDSLRTADET.crtaaddress1, TBLCDSLCLMAST.cclientname,  ");
                    lcSortQuery += string.Format(" TBLCDSLCLMAST.cclientboid, tblcdslphysicaltodestatdet.ndrnnumber, TBLCDSLISIN.cisinshortname, TBLCDSLISIN.cisincode  ");
                }
                else
                {
                    lcSortQuery += string.Format("order by  tblcdslphysicaltodestatdet.nrtaid,TBLCDSLRTAMAST.crtafirstname, TBLCDSLRTADET.crtaaddress1, TBLCDSLCLMAST.cclientname,  ");
                    lcSortQuery += string.Format(" TBLCDSLCLMAST.cclientboid, tblcdslphysicaltodestatdet.ndrnnumber, TBLCDSLISIN.cisinshortname, TBLCDSLISIN.cisincode  ");
                }

                // "N" takes the address straight from the RTA detail row. Any other value goes
                // through the tbltemp subquery, which prefers an address held on the ISIN record.
                if (lcRtaIsInAddress == "N")
                {
                    lcQuery = "  select tblcdslphysicaltodestatdet.nfirmnumber, tblcdslphysicaltodestatdet.ndrnnumber as ndematrequestnumber, tblcdslphysicaltodestatdet.nrtaid,   ";
                    lcQuery += string.Format(" tblcdslphysicaltodestatdet.nquantity as ndematreqqty, tblcdslphysicaltodestatdet.cisincode, tblcdslphysicaltodestat.cclientboid,     ");
                    lcQuery += string.Format("  tblcdslphysicaltodestat.dentrydate as ddrnsetupdate,                                                                                   ");
                    lcQuery += string.Format("  TBLCDSLCLMAST.cclientboid,  TBLCDSLCLMAST.cclientname,                                                                                 ");
                    lcQuery += string.Format(" initcap(TBLCDSLRTADET.crtaaddress1) as crtaaddress1, initcap(TBLCDSLRTADET.crtaaddress2) as crtaaddress2, initcap(TBLCDSLRTADET.crtaaddress3) as crtaaddress3, initcap(TBLCDSLRTADET.crtacity) as crtacity, initcap(TBLCDSLRTADET.crtastate) as crtastate,   ");
                    lcQuery += string.Format(" initcap(TBLCDSLRTADET.crtacountry) as crtacountry, TBLCDSLRTADET.crtazip, TBLCDSLRTADET.crtaphone1, TBLCDSLRTADET.crtaphone2, TBLCDSLISIN.cisinshortname,  ");
                    lcQuery += string.Format(" TBLCDSLCLMAST.nfirmnumber, TBLCDSLRTAMAST.crtafirstname,TBLCDSLRTADET.Crtaemail,                                                                           ");
                    // nage is the rounded number of days between a reference date and the entry
                    // date, less one. The reference is ldSetupDatePeriod when a pending period
                    // applies, otherwise ldSetupDateTo. For example, a reference on day 10 and an
                    // entry at midnight on day 1 of the same month give 9 days, so nage is 8.
                    if (lbDateRange)
                    {
                        lcQuery += "  ROUND((to_date('" + ldSetupDatePeriod.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy') - tblcdslphysicaltodestat.dentrydate)) - 1 as nage  ";
                    }
                    else
                    {
                        lcQuery += "  ROUND((to_date('" + ldSetupDateTo.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy') - tblcdslphysicaltodestat.dentrydate)) - 1 as nage  ";
                    }
                    // Old-style Oracle joins, with (+) marking the optional side. The ISIN and RTA
                    // detail joins are outer, but the plain ISIN-to-RTA-master join and the
                    // active-status test still require a matching ISIN row whose RTA is active.
                    lcQuery += string.Format("   from TBLCDSLCLMAST, TBLCDSLISIN, tblcdslphysicaltodestat, tblcdslphysicaltodestatdet, TBLCDSLRTADET, TBLCDSLRTAMAST                                      ");
                    lcQuery += string.Format(" where tblcdslphysicaltodestat.cclientboid = TBLCDSLCLMAST.cclientboid                                                                                   ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestat.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                                                                                     ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestat.nfirmnumber = tblcdslphysicaltodestatdet.nfirmnumber                                                                           ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestat.cdrfnumber = tblcdslphysicaltodestatdet.cdrfnumber                                                                             ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cisincode = TBLCDSLISIN.cisincode(+)                                                                                        ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.nrtaid = TBLCDSLRTADET.nrtaid(+)                                                                                            ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cisincode = TBLCDSLISIN.cisincode(+)                                                                                        ");
                    lcQuery += string.Format(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid                                                                                                             ");
                    lcQuery += string.Format(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                                                                                                        ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.nfirmnumber = {0}  ", lnFirmNumber);
                    lcQuery += string.Format(" and  tblcdslphysicaltodestatdet.cdrnstatus = 'S' ");
                    if (lbDateRange)
                    {
                        // Keeps only requests older than the pending period, using the same
                        // formula as nage. With a period of 15, a row needs an nage of at least
                        // 16.
                        lcQuery += string.Format("  and (ROUND(to_date('{0}', 'dd/MM/yyyy') - tblcdslphysicaltodestat.dentrydate) - 1 > {1})  ", ldSetupDatePeriod.ToString("dd/MM/yyyy"), lnPendingPeriod);
                    }
                    if (lbSetupDate)
                    {
                        // Both bounds of the entry-date window are inclusive; to_date builds each
                        // one at midnight from day, month and year only.
                        lcQuery += " and (tblcdslphysicaltodestat.dentrydate >= to_date('" + ldSetupDateFrom.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy') and tblcdslphysicaltodestat.dentrydate <= to_date('" + ldSetupDateTo.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy'))  ";
                    }
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cisincode = TBLCDSLISIN.cisincode(+)  ");
                    lcQuery += string.Format(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid                      ");
                    lcQuery += string.Format(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                 ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cdrnstatus is not null           ");
                    // Filters go after all fixed conditions and the sort clause goes last, because
                    // each filter starts with And and ORDER BY must close the statement.
                    if (!String.IsNullOrWhiteSpace(lcFilterQuery.ToString()))
                    {
                        lcQuery += lcFilterQuery;
                    }
                    if (!(String.IsNullOrWhiteSpace(lcSortQuery.ToString())))
                    {
                        lcQuery += lcSortQuery;
                    }
                }

                else
                {
                    // The WITH block builds tbltemp, one row per ISIN and RTA pair. It takes the
                    // ISIN's address fields when cisinaddress1 is not null and the RTA detail's
                    // otherwise. Since decode tests only that first line, a filled first line
                    // switches every field, phones and zip included, to the ISIN set.
                    lcQuery = string.Format(" with tbltemp as (select crtaaddress1 as rtaadd, TBLCDSLISIN.cisinaddress1 as isinadd, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, initcap(crtaaddress1), initcap(cisinaddress1)) as crtaaddress1, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, initcap(crtaaddress2), initcap(cisinaddress2)) as crtaaddress2, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, initcap(crtaaddress3), initcap(cisinaddress3)) as crtaaddress3, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, initcap(crtacity), initcap(cisincity)) as crtacity, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, initcap(crtastate), initcap(cisinstate)) as crtastate, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, initcap(crtacountry), initcap(cisincountry)) as crtacountry, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, crtaphone1, cisinphone1) as crtaphone1, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, crtaphone2, cisinphone2) as crtaphone2, ");
                    lcQuery += string.Format("decode(TBLCDSLISIN.cisinaddress1, null, crtazip, cisinzip) as crtazip, TBLCDSLISIN.cisincode, TBLCDSLISIN.nrtaid  ");
                    lcQuery += string.Format("from TBLCDSLISIN, TBLCDSLRTADET  where TBLCDSLISIN.nrtaid = TBLCDSLRTADET.nrtaid)  ");


                    lcQuery += string.Format(" select tblcdslphysicaltodestatdet.nfirmnumber, tblcdslphysicaltodestatdet.ndrnnumber as ndematrequestnumber, tblcdslphysicaltodestatdet.nrtaid, ");
                    lcQuery += string.Format("      tblcdslphysicaltodestatdet.nquantity as  ndematreqqty, tblcdslphysicaltodestatdet.cisincode, tblcdslphysicaltodestat.cclientboid, ");
                    lcQuery += string.Format("        tblcdslphysicaltodestat.dentrydate as ddrnsetupdate, ");
                    lcQuery += string.Format("        TBLCDSLCLMAST.cclientboid,  TBLCDSLCLMAST.cclientname, ");
                    // Address columns here come from tbltemp, while the email is still read from
                    // the RTA detail row.
                    lcQuery += string.Format("      tbltemp.crtaaddress1, tbltemp.crtaaddress2, tbltemp.crtaaddress3, tbltemp.crtacity, tbltemp.crtastate, ");
                    lcQuery += string.Format("      tbltemp.crtacountry, tbltemp.crtazip, tbltemp.crtaphone1, tbltemp.crtaphone2, TBLCDSLISIN.cisinshortname, ");
                    lcQuery += string.Format("      TBLCDSLCLMAST.nfirmnumber, TBLCDSLRTAMAST.crtafirstname,TBLCDSLRTADET.Crtaemail, ");
                    if (lbDateRange)
                    {
                        lcQuery += "     ROUND((to_date('" + ldSetupDatePeriod.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy') - tblcdslphysicaltodestat.dentrydate))-1 as nage ";
                    }
                    else
                    {
                        lcQuery += "     ROUND((to_date('" + ldSetupDateTo.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy') - tblcdslphysicaltodestat.dentrydate))-1 as nage ";
                    }
                    lcQuery += string.Format(" from TBLCDSLCLMAST, TBLCDSLISIN, tblcdslphysicaltodestatdet,tblcdslphysicaltodestat, TBLCDSLRTADET, TBLCDSLRTAMAST,tbltemp ");
                    lcQuery += string.Format(" where tblcdslphysicaltodestat.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestat.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestat.nfirmnumber = tblcdslphysicaltodestatdet.nfirmnumber ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestat.cdrfnumber = tblcdslphysicaltodestatdet.cdrfnumber ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cisincode = TBLCDSLISIN.cisincode(+) ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.nrtaid = TBLCDSLRTADET.nrtaid(+) ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cisincode = TBLCDSLISIN.cisincode(+) ");
                    // These are plain joins to tbltemp, so a request whose ISIN or RTA has no
                    // tbltemp row is dropped even though the earlier joins are outer.
                    lcQuery += string.Format(" and TBLCDSLISIN.cisincode = tbltemp.cisincode ");
                    lcQuery += string.Format(" and TBLCDSLRTADET.nrtaid = tbltemp.nrtaid ");
                    lcQuery += string.Format(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    lcQuery += string.Format(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.nfirmnumber = {0} ", lnFirmNumber);
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cdrnstatus = 'S'   ");
                    if (lbDateRange)
                    {
                        lcQuery += "and (ROUND(to_date('" + ldSetupDatePeriod.ToString("dd/MM/yyyy") + "', 'dd/MM/yyyy') - tblcdslphysicaltodestat.dentrydate)-1 > " + lnPendingPeriod + ")  ";
                    }
                    if (lbSetupDate)
                    {
                        lcQuery += "and (tblcdslphysicaltodestat.dentrydate >= to_date('" + ldSetupDateFrom.ToString("dd/MM/yyyy") + "','dd/MM/yyyy') and tblcdslphysicaltodestat.dentrydate <= to_date('" + ldSetupDateTo.ToString("dd/MM/yyyy") + "','dd/MM/yyyy'))  ";
                    }
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cisincode = TBLCDSLISIN.cisincode(+) ");
                    lcQuery += string.Format(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    lcQuery += string.Format(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    // This branch also pins the header table to the firm, on top of the
                    // detail-table firm check above.
                    lcQuery += string.Format(" and tblcdslphysicaltodestat.nfirmnumber = {0} ", lnFirmNumber);
                    lcQuery += string.Format(" and tblcdslphysicaltodestatdet.cdrnstatus is not null ");
                    if (!String.IsNullOrWhiteSpace(lcFilterQuery.ToString()))
                    {
                        lcQuery += lcFilterQuery;
                    }
                    if (!(String.IsNullOrWhiteSpace(lcSortQuery.ToString())))
                    {
                        lcQuery += lcSortQuery;
                    }
                }
                // Second query: the signatory name and print-signature flag for this firm, read
                // where the report settings row carries report code 23.
                lcQuery2.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                lcQuery2.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                lcQuery2.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                lcQuery2.AppendFormat(" and TBLCDSLREPORT.nreportcode=23 ");
                // Each query is paired with the table name it will carry in the result; callers
                // must find tables by these names.
                lcQueryLists = new List<lcQueryList>();
                lcQueryList1 = new lcQueryList();
                lcQueryList2 = new lcQueryList();
                lcQueryList1.lcQuery = lcQuery.ToString();
                lcQueryList1.lcTableName = "TblMain";
                lcQueryList2.lcQuery = lcQuery2.ToString();
                lcQueryList2.lcTableName = "TblAuthSign";
                lcQueryLists.Add(lcQueryList1);
                lcQueryLists.Add(lcQueryList2);
                // Runs both queries on separate threads and does not return until both tables are
                // in loDataSet or one query fails; a failure is rethrown here and lands in the
                // catch below. Tables are added as their threads finish, so their position in the
                // set varies and only the names are fixed.
                ExecuteQueryUsingThread(lcQueryLists);
                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString() + Environment.NewLine + lcQuery2.ToString();
                }
                // The returned set is the instance field itself, which the next threaded run on
                // this object replaces with a new DataSet.
                return loDataSet;
            }
            catch (Exception ex)
            {
                // The message holds the stack trace, not the exception text; with lbReturnError
                // set, the main query text is appended.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Turns a user-typed RTA id list into a SQL IN list holding only parsed whole numbers, or
        /// returns false. For example, " ('12', 7) " is trimmed to "('12', 7)", stripped of
        /// brackets to "'12', 7", split into "'12'" and " 7", and rebuilt as "(12,7)".
        /// </summary>
        private static bool TryBuildIdList(string lcValues, out string lcIdList)
        {
            lcIdList = null;
            List<string> loIds = new List<string>();
            // TrimStart and TrimEnd drop every leading and trailing bracket, so "((5))" still
            // yields 5. lcValues must not be null; the caller checks for a blank value first.
            foreach (string lcPart in lcValues.Trim().TrimStart('(').TrimEnd(')').Split(','))
            {
                long lnId;
                // Each part is trimmed, has its apostrophes removed and is parsed with the
                // invariant culture. An empty part, as from "1,,2" or a trailing comma, fails and
                // makes the whole list invalid.
                if (!long.TryParse(lcPart.Trim().Trim('\'').Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out lnId))
                {
                    return false;
                }
                loIds.Add(lnId.ToString(CultureInfo.InvariantCulture));
            }
            // Reached only when every part has parsed, so lcIdList stays null on any failure.
            lcIdList = "(" + string.Join(",", loIds) + ")";
            return true;
        }

        /// <summary>
        /// Lists distinct clients with a demat request closed within the date range that either
        /// carries a real rejection code or is still in a pending status other than SETUP or
        /// CLOSED. Branch logins see only clients in branches linked to the operator.
        /// </summary>
        public DataTable GetBoSingleForDematClientRejection(long lnFirmNumber, DateTime ldDateFrom, DateTime ldToDate, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage)
        {
            StringBuilder lcQuery = null;
            try
            {
                lcQuery = new StringBuilder();
                lcQuery.AppendLine(" select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber as nfirmnumber, ");
                lcQuery.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription ");
                lcQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLPHYSICALTODEMAT, TBLCDSLISIN,TBLCDSLDPSTATUS ");
                // Inner join to the ISIN master, so requests whose ISIN code has no ISIN row are
                // not listed.
                lcQuery.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                // A rejection code counts when, trimmed and with null read as blank, it is not 0,
                // DFT or blank. The pending-status side compares case-insensitively. A null status
                // makes both comparisons unknown, so such a row passes only on its rejection code.
                lcQuery.AppendLine(" and (nvl(trim(TBLCDSLPHYSICALTODEMAT.CREJECTIONCODE),' ') not in ('0','DFT',' ')  or (trim(upper(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus))<>'SETUP' and trim(upper(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus))<>'CLOSED' ) )  ");
                // Outer join on DP status, so a client with no matching status row still appears,
                // with a null description.
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                // Both close-date bounds are inclusive whole days. AppendFormat adds no line
                // break, so each fragment starts with a space to stay apart from the one before
                // it.
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy')  ", ldToDate.ToString("dd/MM/yyyy"));
                // Branch logins are limited to the branches assigned to the operator in
                // tblCdslInetuser for the given financial year, combined with sub-branches where
                // Callowdplogin is Y. A null year or user becomes an empty literal, and
                // apostrophes are doubled.
                if (vIsBranchlogin)
                {
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                }
                lcQuery.AppendLine(" order by TBLCDSLCLMAST.cclientboid");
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
        /// Lists distinct demat request numbers, with client BO id and name, under the same
        /// rejection, pending-status, date and branch rules as GetBoSingleForDematClientRejection.
        /// There is no ORDER BY, so row order is whatever the database returns.
        /// </summary>
        public DataTable GetDRNDetailsForDematClientRejection(long lnFirmNumber, DateTime ldDateFrom, DateTime ldToDate, long? lnDRNNO, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage)
        {
            StringBuilder lcQuery = null;
            try
            {
                lcQuery = new StringBuilder();
                lcQuery.AppendLine(" select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber as nfirmnumber, ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematrequestnumber as ndematrequestnumber, ");
                lcQuery.AppendLine(" TBLCDSLCLMAST.Cclientboid,TBLCDSLCLMAST.cclientname as cclientname ");
                lcQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLPHYSICALTODEMAT ");
                lcQuery.AppendLine(" where TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                lcQuery.AppendLine(" and (nvl(trim(TBLCDSLPHYSICALTODEMAT.cREJECTIONCODE),' ') not in ('0','DFT',' ')   or (trim(upper(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus))<>'SETUP' and trim(upper(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus))<>'CLOSED' ) )  ");
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate <=  to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                // A null DRN lists every request; any non-null value, zero included, is matched
                // exactly.
                if (lnDRNNO != null)
                    lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.ndematrequestnumber = {0} ", lnDRNNO);
                if (vIsBranchlogin)
                {
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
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
    }
}
