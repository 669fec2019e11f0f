/*
 * Builds Oracle-style SQL for remat setup letters and for remat-rejection pick lists. The
 * setup-letter method first validates the RTA id range and collects optional filters. It then
 * picks one of two address sources and submits the main query with a report-code-28 signatory
 * query as a named pair to ExecuteQueryUsingThread, before returning loDataSet. The two
 * rejection-list methods each build one query over remat rows with a rejected quantity closed in a
 * date range, and return ExecuteDataTable's table. Failures set lcErrorMessage to the stack trace
 * and return null; success sets it to "OK".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Returns remat letter rows and signatory rows for one firm. An enabled id range is
        /// validated first and can end the call with null. The RRN range applies only when both
        /// values parse to positive numbers. vReportoutput "Digital" keeps only rows with a usable
        /// RTA email, and sort order 0 sorts by RTA name first.
        /// </summary>
        public DataSet GetDataForRTARematSetupLetterdata(
         int lnFirmNumber,
         bool lbCode,
         long? lnRtaIdFrom,
         long? lnRtaIdTo,
         bool lbAlpha,
         string lcRtaNameFrom,
         string lcRtaNameTo,
         string lcRrnFrom,
         string lcRrnTo,
         bool lbNode,
         string lcUdsRtas,
         int lnSortOrder,
         string lcRtaAddress,
         bool lbRtaList,
         DateTime ldDateFrom,
         DateTime ldDateTo,
            string vReportoutput, ref string lcErrorMessage, Boolean lbReturnError = false)
        {
            string lcAddWhere = string.Empty;
            string lcOrderBy = string.Empty;
            StringBuilder oStringBuilder = null;

            // Holds the signatory query, which shares only lnFirmNumber with the main query.
            StringBuilder loAuthsSignStrBuilder = new StringBuilder();

            // All of the work, including the number parsing inside the filters, runs inside the
            // try, so any failure becomes a null result.
            try
            {
                oStringBuilder = new StringBuilder();
                if (lbCode)
                {
                    // This is a lifted comparison: if either id is null, To < From is false and
                    // the check passes, so only two present values can fail here. From 50 and To
                    // 10 gives 10 < 50, and the method stops with null.
                    if (lnRtaIdTo < lnRtaIdFrom && (lnRtaIdFrom.HasValue && lnRtaIdTo.HasValue))
                    {
                        lcErrorMessage = "From RTA Id Can not be less than To RTA Id";
                        return null;
                    }
                    // With lbCode set, a missing or zero bound on either side also ends the call
                    // with null, so the range added below always has two non-zero ends.
                    if ((lnRtaIdFrom ?? 0) == 0 || (lnRtaIdTo ?? 0) == 0)
                    {
                        lcErrorMessage = "From RTA Id Can not be less than To RTA Id";
                        return null;
                    }
                    lcAddWhere += string.Format(" And (TBLCDSLRTAMAST.nrtaid >= {0} ", lnRtaIdFrom);
                    lcAddWhere += string.Format(" And TBLCDSLRTAMAST.nrtaid <= {0} )", lnRtaIdTo);
                }
                
                // Both names must be non-blank and lbAlpha set. Quotes are doubled so a name
                // containing an apostrophe stays one literal.
                if (
                    ((!string.IsNullOrWhiteSpace(lcRtaNameFrom) &&
                    (!string.IsNullOrWhiteSpace(lcRtaNameTo))) &
                    (lbAlpha))
                    )
                {
                    lcAddWhere += string.Format(" And (TBLCDSLRTAMAST.crtafirstname >= '{0}' ", lcRtaNameFrom.Replace("'", "''"));
                    lcAddWhere += string.Format(" And TBLCDSLRTAMAST.crtafirstname <= '{0}' )", lcRtaNameTo.Replace("'", "''"));
                }
                // && short-circuits, so text is parsed only when both strings are non-blank.
                // Convert.ToUInt64 throws on negative or non-numeric text, which ends in the catch
                // with null. "0" at either end skips the RRN filter. Each string is parsed again
                // when the fragment is formatted.
                if ((!string.IsNullOrWhiteSpace(lcRrnFrom) &&
                    !string.IsNullOrWhiteSpace(lcRrnTo) &&
                            Convert.ToUInt64(lcRrnFrom) > 0 &&
                            Convert.ToUInt64(lcRrnTo) > 0))
                {
                    lcAddWhere += string.Format(" And ( TBLCDSLREMAT.nrrnnumber >= {0} ", Convert.ToUInt64(lcRrnFrom));
                    lcAddWhere += string.Format(" And TBLCDSLREMAT.nrrnnumber <= {0} )", Convert.ToUInt64(lcRrnTo));
                }
                // BuildRtaIdInList, declared with the destat rejection letter, rewrites the list
                // as plain integers before it is inserted.
                if (!string.IsNullOrWhiteSpace(lcUdsRtas)&lbNode)
                {
                    lcAddWhere += string.Format(" And  TBLCDSLRTAMAST.nrtaid  in {0} ", BuildRtaIdInList(lcUdsRtas.ToString()));
                }
                // The comparison is exact and case-sensitive; any other value, including null,
                // leaves the email unchecked.
                if (vReportoutput == "Digital")
                {
                    // nvl turns a null email into a single space, so length > 1 drops both null
                    // and one-character emails.
                    lcAddWhere += string.Format(" and TBLCDSLRTADET.crtaemail is not null and length(nvl(TBLCDSLRTADET.crtaemail,' '))>1 ");
                };
                // Sort order 0 sorts by RTA name first and any other value by ISIN RTA id; client
                // name, RRN and ISIN break ties. This is the reverse of the destat rejection
                // letter, where 1 selects name first.
                if (lnSortOrder == 0)
                {
                    lcOrderBy = string.Format("order by TBLCDSLRTAMAST.crtafirstname, TBLCDSLISIN.nrtaid, cclientname, TBLCDSLREMAT.nrrnnumber, TBLCDSLREMAT.cisincode       ");
                }
                else
                {
                    lcOrderBy = string.Format("order by TBLCDSLISIN.nrtaid, TBLCDSLRTAMAST.crtafirstname, cclientname, TBLCDSLREMAT.nrrnnumber, TBLCDSLREMAT.cisincode        ");
                }

                // The address comes from the RTA detail row when lcRtaAddress is "N", and
                // otherwise from the tbltemp derived table.
                if ((lcRtaAddress == "N") || ((lcRtaAddress == "N") & lbRtaList == true))
                {
                    oStringBuilder.AppendLine(" select distinct TBLCDSLREMAT.nfirmnumber, TBLCDSLREMAT.nrrnnumber, TBLCDSLISIN.nrtaid, TBLCDSLREMAT.nquantity, TBLCDSLREMAT.cisincode,  ");
                    oStringBuilder.AppendLine(" TBLCDSLREMAT.cclientboid, TBLCDSLREMAT.crrfnumber,  ");
                    oStringBuilder.AppendLine(" TBLCDSLREMAT.dlockinreleasedate, TBLCDSLCLMAST.cclientname,        ");
                    oStringBuilder.AppendLine(" TBLCDSLISIN.cisinshortname, tblcdslisinsectype.csecuritytypedescription as isindesc,                                               ");
                    oStringBuilder.AppendLine(" TBLCDSLRTAMAST.crtafirstname, TBLCDSLREMAT.clockinstatus as clockinstatus,     ");
                    oStringBuilder.AppendLine(" initcap(TBLCDSLRTADET.crtaaddress1) as crtaaddress1,initcap(TBLCDSLRTADET.crtaaddress2) as crtaaddress2, initcap(TBLCDSLRTADET.crtaaddress3) as crtaaddress3, initcap(TBLCDSLRTADET.crtacity) as crtacity,                         ");
                    oStringBuilder.AppendLine(" initcap(TBLCDSLRTADET.crtastate) as crtastate, initcap(TBLCDSLRTADET.crtacountry) as crtacountry, TBLCDSLRTADET.crtaphone1, TBLCDSLRTADET.crtaphone2, TBLCDSLRTADET.crtazip,          ");
                    // Holder names are joined from suffix, title, first, middle and last, with a
                    // space after each part. In Oracle a null part adds nothing but its space
                    // stays. With only first 'A' and last 'B', the text is '  A  B', which trim
                    // turns into 'A  B', keeping the inner double space.
                    oStringBuilder.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '') || ' ' || ");
                    oStringBuilder.AppendLine("      nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '') || ' ' || ");
                    oStringBuilder.AppendLine("       nvl(TBLCDSLCUSTSTHOLDER.cshlastname, '')) as cClientShName, ");
                    oStringBuilder.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '') || ' ' || ");
                    oStringBuilder.AppendLine("      nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '') || ' ' || ");
                    oStringBuilder.AppendLine("       nvl(TBLCDSLCUSTSTHOLDER.cthlastname, '')) as cClientThName,TBLCDSLRTADET.Crtaemail  ");

                    oStringBuilder.AppendLine("  from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLREMAT, TBLCDSLRTAMAST, TBLCDSLRTADET,  TBLCDSLCUSTSTHOLDER,tblcdslisinsectype             ");
                    oStringBuilder.AppendLine("  where TBLCDSLREMAT.cclientboid = TBLCDSLCLMAST.cclientboid                                                                 ");
                    oStringBuilder.AppendLine("  and TBLCDSLREMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                                                                   ");
                    oStringBuilder.AppendLine("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid                                                               ");
                    oStringBuilder.AppendLine("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber                                                               ");
                    // The holder and security-type joins are outer joins, so a client without a
                    // holder row, or an ISIN without a known security type, still appears with
                    // empty names or description.
                    oStringBuilder.AppendLine("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)                                                         ");
                    oStringBuilder.AppendLine("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)                                                         ");
                    oStringBuilder.AppendLine("  and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode                                                                         ");
                    oStringBuilder.AppendLine("  and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+)              ");
                    oStringBuilder.AppendLine("  and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid                                                                             ");
                    oStringBuilder.AppendLine("  and TBLCDSLRTAMAST.nrtaid = TBLCDSLRTADET.nrtaid(+)                                                                        ");
                    oStringBuilder.AppendLine("  and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                                                                    ");
                    // Only entries whose RRN status is 'S' or blank/null, and whose status flag is
                    // 'E', become letter candidates.
                    oStringBuilder.AppendLine("  and ((TBLCDSLREMAT.crrnstatus = 'S' or nvl(TBLCDSLREMAT.crrnstatus, ' ') = ' ') and TBLCDSLREMAT.cstatusflag = 'E')            ");
                    oStringBuilder.AppendLine("  and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode                                                                         ");
                    oStringBuilder.AppendLine("  and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid                                                                             ");
                    oStringBuilder.AppendLine("  and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                                                                    ");
                    oStringBuilder.AppendFormat("  and TBLCDSLREMAT.nfirmnumber = {0} ", lnFirmNumber);
                    // Both bounds compare dentrydate against midnight of the given day; to_date
                    // reads the day/month/year text with the matching mask.
                    oStringBuilder.AppendFormat("  and TBLCDSLREMAT.dentrydate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    oStringBuilder.AppendFormat("  and TBLCDSLREMAT.dentrydate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                }
                else
                {
                    // AppendFormat with no arguments adds no newline, so these fragments depend on
                    // their leading and trailing spaces to keep SQL tokens apart.
                    oStringBuilder.AppendFormat("  select distinct TBLCDSLREMAT.nfirmnumber, TBLCDSLREMAT.nrrnnumber, TBLCDSLISIN.nrtaid, TBLCDSLREMAT.nquantity, TBLCDSLREMAT.cisincode,  ");
                    oStringBuilder.AppendFormat("  TBLCDSLREMAT.cclientboid, TBLCDSLREMAT.crrfnumber,                                ");
                    oStringBuilder.AppendFormat("  TBLCDSLREMAT.dlockinreleasedate,TBLCDSLCLMAST.cclientname,        ");
                    oStringBuilder.AppendFormat("  TBLCDSLISIN.cisinshortname, tblcdslisinsectype.csecuritytypedescription as isindesc,                                               ");
                    oStringBuilder.AppendFormat("  TBLCDSLRTAMAST.crtafirstname, TBLCDSLREMAT.clockinstatus as clockinstatus, ");
                    oStringBuilder.AppendFormat("  initcap(tbltemp.crtaaddress1) as crtaaddress1, initcap(tbltemp.crtaaddress2) as crtaaddress2, initcap(tbltemp.crtaaddress3) as crtaaddress3, initcap(tbltemp.crtacity) as crtacity, initcap(tbltemp.crtastate) as crtastate , ");
                    oStringBuilder.AppendFormat("  initcap(tbltemp.crtacountry) as crtacountry, tbltemp.crtaphone1, tbltemp.crtaphone2, tbltemp.crtazip,                                       ");
                    oStringBuilder.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '') || ' ' || ");
                    oStringBuilder.AppendLine("      nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '') || ' ' || ");
                    oStringBuilder.AppendLine("       nvl(TBLCDSLCUSTSTHOLDER.cshlastname, '')) as cClientShName, ");
                    oStringBuilder.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '') || ' ' || ");
                    oStringBuilder.AppendLine("      nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '') || ' ' || ");
                    oStringBuilder.AppendLine("       nvl(TBLCDSLCUSTSTHOLDER.cthlastname, '')) as cClientThName,TBLCDSLRTADET.Crtaemail  ");
                    oStringBuilder.AppendFormat("  from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLREMAT, TBLCDSLRTAMAST, TBLCDSLRTADET,  TBLCDSLCUSTSTHOLDER,tblcdslisinsectype,  ");
                    // For each ISIN, all address and phone fields come from the ISIN when its
                    // first address line is present, and otherwise all come from the RTA detail,
                    // so one letter never mixes the two sources.
                    oStringBuilder.AppendFormat("  (select decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress1, cisinaddress1) as crtaaddress1,                           ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress2, cisinaddress2) as crtaaddress2,                                   ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress3, cisinaddress3) as crtaaddress3,                                   ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtacity, cisincity) as crtacity,                                               ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtastate, cisinstate) as crtastate,                                            ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtacountry, cisincountry) as crtacountry,                                      ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtaphone1, cisinphone1) as crtaphone1,                                         ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtaphone2, cisinphone2) as crtaphone2,                                         ");
                    oStringBuilder.AppendFormat("  decode(TBLCDSLISIN.cisinaddress1, null, crtazip, cisinzip) as crtazip, TBLCDSLISIN.cisincode, TBLCDSLISIN.nrtaid ,TBLCDSLRTADET.Crtaemail               ");
                    oStringBuilder.AppendFormat("  from TBLCDSLISIN, TBLCDSLRTADET                                                                                             ");
                    oStringBuilder.AppendFormat("  where TBLCDSLISIN.nrtaid = TBLCDSLRTADET.nrtaid) tbltemp                                                                    ");
                    oStringBuilder.AppendFormat("  where TBLCDSLREMAT.cclientboid = TBLCDSLCLMAST.cclientboid                                                                  ");
                    oStringBuilder.AppendFormat("  and TBLCDSLREMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                                                                    ");
                    oStringBuilder.AppendFormat("  and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode(+)                                                                       ");
                    oStringBuilder.AppendFormat("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid                                                                ");
                    oStringBuilder.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber                                                                ");
                    oStringBuilder.AppendFormat("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)                                                          ");
                    oStringBuilder.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)                                                          ");
                    // tbltemp is matched on both ISIN code and RTA id, which ties each row to the
                    // address chosen for its ISIN.
                    oStringBuilder.AppendFormat("  and TBLCDSLISIN.cisincode = tbltemp.cisincode                                                                           ");
                    oStringBuilder.AppendFormat("  and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+)                  ");
                    oStringBuilder.AppendFormat("  and TBLCDSLRTADET.nrtaid = tbltemp.nrtaid                                                                               ");
                    oStringBuilder.AppendFormat("  and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid                                                                              ");
                    oStringBuilder.AppendFormat("  and TBLCDSLRTAMAST.nrtaid = TBLCDSLRTADET.nrtaid(+)                                                                         ");
                    oStringBuilder.AppendFormat("  and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                                                                     ");
                    oStringBuilder.AppendFormat(" and ((TBLCDSLREMAT.crrnstatus = 'S' or nvl(TBLCDSLREMAT.crrnstatus, ' ') = ' ') and TBLCDSLREMAT.cstatusflag = 'E')              ");
                    oStringBuilder.AppendFormat(" and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode                                                                           ");
                    oStringBuilder.AppendFormat(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid                                                                               ");
                    oStringBuilder.AppendFormat(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                                                                      ");
                    oStringBuilder.AppendFormat(" and TBLCDSLREMAT.nfirmnumber = {0} ", lnFirmNumber);
                    oStringBuilder.AppendFormat(" and TBLCDSLREMAT.dentrydate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    oStringBuilder.AppendFormat(" and TBLCDSLREMAT.dentrydate <= to_date('{0}', 'dd/mm/yyyy')  ", ldDateTo.ToString("dd/MM/yyyy"));
                }
                // The optional filters follow the fixed conditions, and ORDER BY is appended last.
                if (!string.IsNullOrWhiteSpace(lcAddWhere))
                {
                    oStringBuilder.AppendLine(lcAddWhere);
                }
                oStringBuilder.AppendLine(lcOrderBy);

                // Authorised signatory query for TBLCDSLREPORT.NREPORTCODE = 28
                loAuthsSignStrBuilder.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                loAuthsSignStrBuilder.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                loAuthsSignStrBuilder.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                loAuthsSignStrBuilder.AppendFormat(" and TBLCDSLREPORT.nreportcode=28 ");

                // The two queries are submitted together under the names TblMain and TblAuthSign,
                // and loDataSet is returned after ExecuteQueryUsingThread.
                List<lcQueryList> loList = new List<lcQueryList>();
                lcQueryList lcQueryMain = default(lcQueryList);
                lcQueryList lcQueryAuthSign = default(lcQueryList);

                lcQueryMain.lcQuery = oStringBuilder.ToString();
                lcQueryMain.lcTableName = "TblMain";

                lcQueryAuthSign.lcQuery = loAuthsSignStrBuilder.ToString();
                lcQueryAuthSign.lcTableName = "TblAuthSign";

                loList.Add(lcQueryMain);
                loList.Add(lcQueryAuthSign);

                ExecuteQueryUsingThread(loList);
                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    // When requested, the success message carries both SQL texts for diagnosis.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + oStringBuilder.ToString() + Environment.NewLine + loAuthsSignStrBuilder.ToString();
                }

                return loDataSet;

            }
            catch (Exception ex)
            {
                // Only the stack trace is kept; a null return is the caller's signal of failure.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }

        }

        /// <summary>
        /// Lists each active RTA that has remat rows for the firm with a rejected quantity above
        /// zero closed between the two dates, ordered by RTA name. The RTA is reached through the
        /// ISIN's RTA id, and distinct collapses repeats to one row per firm, name and id.
        /// </summary>
        public DataTable GetRTAListForRTARematRejectionLetter(
        long lnFirmNumber,DateTime ldDateFrom, DateTime ldToDate, ref string lcErrorMessage)
        {
            StringBuilder oStringBuilder = null;

            try
            {
                oStringBuilder = new StringBuilder();
                oStringBuilder.AppendLine("   select distinct TBLCDSLREMAT.nfirmnumber as nfirmnumber, TBLCDSLRTAMAST.crtafirstname as CRTANAME,   ");
                oStringBuilder.AppendLine("   TBLCDSLRTAMAST.nrtaid as NRTACODE                                        ");
                oStringBuilder.AppendLine("   from TBLCDSLRTAMAST, TBLCDSLREMAT, TBLCDSLISIN                                                 ");
                oStringBuilder.AppendLine("   where TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode                                        ");
                oStringBuilder.AppendLine("   and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid                                            ");
                oStringBuilder.AppendLine("   and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'                                                   ");
                // AppendFormat lines add no newline; the next fragment's leading spaces keep the
                // SQL tokens apart.
                oStringBuilder.AppendFormat(" and TBLCDSLREMAT.nfirmnumber ={0} ", lnFirmNumber);
                oStringBuilder.AppendLine("   and TBLCDSLREMAT.ndematrejectedqty > 0                                                ");
                // Both bounds compare against midnight: to_date with the dd/mm/yyyy mask reads
                // back the day/month/year text built here.
                oStringBuilder.AppendFormat(" and TBLCDSLREMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                oStringBuilder.AppendFormat(" and TBLCDSLREMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy')  ", ldToDate.ToString("dd/MM/yyyy"));
                oStringBuilder.AppendLine(" order by TBLCDSLRTAMAST.crtafirstname ");

                lcErrorMessage = "OK";

                return ExecuteDataTable(oStringBuilder.ToString());

            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }
        /// <summary>
        /// Lists RRN numbers with their active RTA for the firm's remat rows that have a rejected
        /// quantity and a close date in range. A null or zero lnSrNo returns all such RRNs; any
        /// other value restricts the list to that one RRN. No ORDER BY is applied, so the database
        /// decides row order.
        /// </summary>
        public DataTable GetRRNForRTARematRejectionLetter(
        int lnFirmNumber, DateTime ldDateFrom, DateTime ldDateTo,
        long? lnSrNo, ref string lcErrorMessage)
        {
            string lcSelectClause = string.Empty;
           
            try
            {
            
                lcSelectClause = "   select distinct TBLCDSLREMAT.nfirmnumber as nfirmnumber, TBLCDSLREMAT.nrrnnumber as nrrnnumber, ";
                lcSelectClause += "  TBLCDSLRTAMAST.NRTAID,TBLCDSLRTAMAST.crtafirstname as crtafirstname ";
                lcSelectClause += "  from TBLCDSLRTAMAST, TBLCDSLREMAT, TBLCDSLISIN ";
                lcSelectClause += "  where TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ";
                lcSelectClause += "  and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode ";
                lcSelectClause += "  and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ";
                // The firm, rejected-quantity and close-date filters match
                // GetRTAListForRTARematRejectionLetter, so the RRNs listed here belong to RTAs
                // that method returns.
                lcSelectClause += string.Format( "  and TBLCDSLREMAT.nfirmnumber = {0} ", lnFirmNumber);
                lcSelectClause += "  and TBLCDSLREMAT.ndematrejectedqty > 0          ";
                lcSelectClause += string.Format( " and TBLCDSLREMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy") );
                lcSelectClause += string.Format( " and TBLCDSLREMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                // HasValue is checked first, so a null lnSrNo never adds the filter.
                if ((lnSrNo.HasValue) && (lnSrNo != 0))
                {
                    lcSelectClause += string.Format("and  TBLCDSLREMAT.nrrnnumber = {0} ", lnSrNo);
                }
                lcErrorMessage = "OK";
               
                return ExecuteDataTable(lcSelectClause.ToString());

            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }

        }

    }
}
