/*
 * Builds Oracle SQL text for demat rejection letters and for client and DRN lookups, then runs it
 * through helpers inherited from ValidateConnection. GetDataClientDestatRejectionData collects
 * optional filters into a where fragment and appends them, plus a sort, to a fixed join over
 * rejected ('R') DRN detail rows. It pairs that query with a signatory query and returns the
 * loDataSet member after calling ExecuteQueryUsingThread. The two lookup methods select distinct
 * clients or DRNs with status 'S' in an entry-date range and return one DataTable from
 * ExecuteDataTable. Every method reports "OK" or a stack trace through the ref string, and returns
 * null on an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        #region Demat Rejection to Client -- 05/10/2020

        /// <summary>
        /// Main query joins rejected DRN detail rows to client address, branch, holder names, ISIN
        /// and RTA data; the second query reads the authorised signatory for report code 4. Each lb
        /// flag enables its range or list filter only when the related strings are non-blank,
        /// lnSortOption picks the sort, and the date range applies only when vDrfNo is blank.
        /// </summary>
        public DataSet GetDataClientDestatRejectionData(int lnFirmNumber, bool lbCode,
            string lcClientBoIdFrom, string lcClientBoIdTo, bool lbAlpha,
            string lcClientNameFrom, string lcClientNameTo, bool lbNone, string lcUdsClients,
            string lcDRNNoFrom, string lcDRNNoTo, int lnSortOption, DateTime ldDateFrom,
            DateTime ldDateTo, string vDrfNo, bool vIsrejectiondate, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Every optional fragment begins with " And", so any combination of them can follow
            // the fixed where chain, to which it is appended near the end.
            string lcWhere = string.Empty;
            string lcOrderBy = string.Empty;

            StringBuilder lcQuery = null;
            StringBuilder lcBranchQuery = null;

            try
            {
                lcQuery = new StringBuilder();
                lcBranchQuery = new StringBuilder();


                #region where conditions

                //TBLCDSLCLMAST.cClientname alphabet
                if (!string.IsNullOrWhiteSpace(lcClientNameFrom) &
                    !string.IsNullOrWhiteSpace(lcClientNameTo) & lbAlpha == true)
                {
                    // Inclusive range on client name; single quotes are doubled, so O'Neil becomes
                    // 'O''Neil' and stays inside the SQL literal.
                    lcWhere += string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", lcClientNameFrom.Trim().Replace("'", "''"));
                    lcWhere += string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", lcClientNameTo.Trim().Replace("'", "''"));
                }

                //TBLCDSLCLMAST.Cclientboid no
                if (!string.IsNullOrWhiteSpace(lcClientBoIdFrom) &
                    !string.IsNullOrWhiteSpace(lcClientBoIdTo) & lbCode == true)
                {
                    // Same inclusive range for the BO ID, but untrimmed, so leading or trailing
                    // spaces take part in the comparison.
                    lcWhere += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", lcClientBoIdFrom.Replace("'", "''"));
                    lcWhere += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", lcClientBoIdTo.Replace("'", "''"));
                }

                //in (clients)
                if (!string.IsNullOrWhiteSpace(lcUdsClients) & lbNone == true)
                {
                    // With lbNone, only the listed BO IDs are kept; BuildQuotedInList re-quotes
                    // the list item by item.
                    lcWhere += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildQuotedInList(lcUdsClients));
                }

                // The DRN range is added only when both bounds parse as long, e.g. "100" and "250"
                // keep ndrnnumber 100 to 250 inclusive; a non-numeric bound drops the whole filter
                // without any error. The parsed numbers are written unquoted.
                long lnDrnFrom;
                long lnDrnTo;
                if (!string.IsNullOrWhiteSpace(lcDRNNoFrom) && !string.IsNullOrWhiteSpace(lcDRNNoTo)
                    && long.TryParse(lcDRNNoFrom.Trim(), out lnDrnFrom) && long.TryParse(lcDRNNoTo.Trim(), out lnDrnTo))
                {
                    lcWhere += string.Format(" And ( TBLCDSLPHYSICALTODESTATDET.ndrnnumber  >= {0} ", lnDrnFrom);
                    lcWhere += string.Format(" And  TBLCDSLPHYSICALTODESTATDET.ndrnnumber  <= {0} )", lnDrnTo);
                }

                // DRF numbers are matched through a quoted IN list; when any are given, the date
                // range further down is skipped entirely.
                if (!string.IsNullOrWhiteSpace(vDrfNo))
                {
                    lcWhere += string.Format(" And TBLCDSLPHYSICALTODESTATDET.cdrfnumber in {0}  ", BuildQuotedInList(vDrfNo));
                }
                // Branch logins see only clients whose branch belongs to the operator for the
                // financial year, or is a sub-branch with Callowdplogin 'Y'. The first fragment
                // opens the subquery parenthesis and the second closes it, so the two must stay
                // together and in this order. A null year or user becomes an empty string.
                if (vIsBranchlogin)
                {
                    lcWhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lcWhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) "  , lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                }
                #endregion

                #region OrderBy conditions
                // Both sorts group by RTA id first; option 0 puts name before BO ID, and any other
                // value puts BO ID before name, followed by close date and ISIN.
                if (lnSortOption == 0)
                {
                    lcOrderBy = " order by TBLCDSLPHYSICALTODESTATDET.nrtaid,cclientname, cclientboid, TBLCDSLPHYSICALTODESTATDET.dclosedate, TBLCDSLPHYSICALTODESTATDET.cisincode ";
                }
                else
                {
                    lcOrderBy = " order by  TBLCDSLPHYSICALTODESTATDET.nrtaid,cclientboid,cclientname, TBLCDSLPHYSICALTODESTATDET.dclosedate, TBLCDSLPHYSICALTODESTATDET.cisincode ";
                }
                #endregion

                #region Main Data
                lcQuery.AppendLine(" select TBLCDSLCLMAST.nfirmnumber, TBLCDSLPHYSICALTODESTATDET.nrtaid,TBLCDSLPHYSICALTODESTAT.cdrfnumber, TBLCDSLPHYSICALTODESTATDET.cisincode, TBLCDSLPHYSICALTODESTATDET.ndematrejectedqty, ");
                // The output dclosedate is the rejection remark date when one exists, otherwise
                // the close date.
                lcQuery.AppendLine(" case when TBLCDSLPHYSICALTODESTATDET.drejremarkdate is not null then TBLCDSLPHYSICALTODESTATDET.drejremarkdate else  TBLCDSLPHYSICALTODESTATDET.dclosedate end as dclosedate, ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.cdrnstatus, TBLCDSLPHYSICALTODESTAT.cclientboid, ");
                lcQuery.AppendLine(" TBLCDSLPHYTODEMATREJCODE.crejectionreason,TBLCDSLPHYSICALTODESTATDET.cdpremarks,TBLCDSLCLMAST.cclientname,TBLCDSLISIN.cisinshortname, ");
                lcQuery.AppendLine(" TBLCDSLRTAMAST.crtafirstname, TBLCDSLPHYSICALTODESTATDET.cdpremarks, TBLCDSLPHYSICALTODESTATDET.crejectioncode, ");
                lcQuery.AppendLine(" TBLCDSLPHYSICALTODESTATDET.ndrnnumber, ");
                lcQuery.AppendLine(" initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,'')) as CCLIENTADDRESS1,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2,'')) as CCLIENTADDRESS2 , initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3,'')) as CCLIENTADDRESS3, ");
                // cclientcityPin example: city "PUNE", pin "411001" gives "Pune, Pin : 411001"; an
                // empty city gives just "Pin : 411001".
                lcQuery.AppendLine(" initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY,initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,  decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,'')  AS cclientcityPin, ");
                lcQuery.AppendLine(" nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELEPHONENO, ");
                lcQuery.AppendLine(" nvl(TBLCDSLCLDETAILS.cclientfaxno,' ') as cclientfaxno, TBLCDSLCLDETAILS.cemailaddress,  ");
                lcQuery.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry,");
                lcQuery.AppendLine(" tblcdslbrmast.cbranchcode,tblcdslbrmast.cbranchname, ");
                // Holder names join suffix, title, first, middle and last name with spaces, and
                // the outer trim removes the edges. AppendFormat adds no line break, so each
                // fragment starts with a space to keep SQL tokens apart.
                lcQuery.AppendFormat("  trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,  ");
                lcQuery.AppendFormat(" trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName,   ");
                lcQuery.AppendFormat(" tblcdslclbackoffdetails.cemailaddresscc,tblcdslclbackoffdetails.cemailaddressbcc,tblcdslcldetails.citpannumber ");
                // Tables are joined with Oracle comma syntax; (+) marks the optional side, so a
                // detail row without rejection-code text or a holder record still appears.
                lcQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYSICALTODESTATDET,  TBLCDSLRTAMAST, ");
                lcQuery.AppendLine(" TBLCDSLPHYTODEMATREJCODE,tblcdslbrmast,TBLCDSLCUSTSTHOLDER,tblcdslclbackoffdetails ");
                lcQuery.AppendLine(" where TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber ");
                lcQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+)) ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = tblcdslclbackoffdetails.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslclbackoffdetails.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.nrtaid = TBLCDSLRTAMAST.nrtaid(+) ");
                // Keeps only rows with a non-blank rejection code; together with the 'A' RTA
                // status and the 'R' DRN status below, this limits the output to rejected DRNs.
                lcQuery.AppendLine(" and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) is not null ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode ");
                lcQuery.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                lcQuery.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                // The firm number is numeric and is written unquoted.
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = {0} ", lnFirmNumber);
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'R' ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
                if (string.IsNullOrWhiteSpace(vDrfNo))
                {
                    if (vIsrejectiondate)
                    {
                        // trunc drops the time, so a remark made at any hour on ldDateTo still
                        // counts. Dates are sent as dd/MM/yyyy text to match the to_date mask,
                        // e.g. 5 March 2021 becomes '05/03/2021'.
                        lcQuery.AppendFormat(" and trunc(TBLCDSLPHYSICALTODESTATDET.DREJREMARKDATE) >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                        lcQuery.AppendFormat(" and trunc(TBLCDSLPHYSICALTODESTATDET.DREJREMARKDATE) <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                    }
                    else
                    {
                        // The close date is compared directly, without trunc.
                        lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                        lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                    }
                }



                // Optional filters must come after the fixed conditions and before the order by;
                // anything appended after the order by would break the statement.
                if (!string.IsNullOrWhiteSpace(lcWhere))
                {
                    lcQuery.AppendLine(lcWhere);
                }

                lcQuery.AppendLine(lcOrderBy);

                #endregion

                #region Athorised signatory from report master setup

                // Second query: the print-signature flag and the authorised signatory from the
                // firm's report setup with code 4.
                lcBranchQuery.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                lcBranchQuery.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                lcBranchQuery.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                lcBranchQuery.AppendFormat(" and TBLCDSLREPORT.nreportcode=4 ");
                // Each query is paired with a table name, TblMain or TblAuthSign, and the list
                // order matches the table numbers in the existing comments.
                var llThreadList = new List<lcQueryList>();
                lcQueryList loData = default(lcQueryList);
                loData.lcQuery = lcQuery.ToString(); loData.lcTableName = "TblMain"; //Table 0                
                lcQueryList loData1 = default(lcQueryList);
                loData1.lcQuery = lcBranchQuery.ToString(); loData1.lcTableName = "TblAuthSign";  //Table 1
                llThreadList.Add(loData);
                llThreadList.Add(loData1);

                // After this call the method returns the loDataSet member, so the caller receives
                // whatever that member holds once the run ends.
                ExecuteQueryUsingThread(llThreadList);
                lcErrorMessage = "OK";
                // With lbReturnError, the "OK" message also carries both SQL texts, separated by
                // new lines.
                if (lbReturnError)
                {
                    lcErrorMessage += System.Environment.NewLine + "Query : " + lcQuery.ToString() + System.Environment.NewLine + lcBranchQuery.ToString();
                }
                return loDataSet;

                #endregion

            }
            catch (Exception ex)
            {
                // On failure the message holds the stack trace rather than the exception text, and
                // null is returned, so callers should test for null.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }

        /// <summary>
        /// Normalises a comma list, quoted or not and with or without surrounding parentheses, into
        /// a SQL IN list. For example, "('A1', B2)" becomes "('A1','B2')" and O'Neil becomes
        /// ('O''Neil'). Quotes are stripped only when an item is at least two characters long and
        /// both of its ends are quotes. An empty "()" gives "('')".
        /// </summary>
        private static string BuildQuotedInList(string lcList)
        {
            var llItems = lcList.Trim().TrimStart('(').TrimEnd(')')
                .Split(',')
                .Select(x => x.Trim())
                .Select(x => x.Length >= 2 && x.StartsWith("'") && x.EndsWith("'") ? x.Substring(1, x.Length - 2) : x)
                .Select(x => "'" + x.Replace("'", "''") + "'");
            return "(" + string.Join(",", llItems) + ")";
        }



        /// <summary>
        /// Returns distinct clients with firm, name, BO ID, branch, family and group codes and DP
        /// status text, limited to clients with DRN detail rows of status 'S' entered within the
        /// inclusive date range, sorted by name. The status description is outer-joined, so a
        /// client with no matching status still appears with a null description.
        /// </summary>
        public DataTable GetBoSingleClientDestatSetup(long lnFirmNumber, DateTime ldDateFrom, DateTime ldToDate,
         bool vIsBranchlogin,string vFinancialyear,string vUsername, ref string lcErrorMessage)
        {
            StringBuilder lcQuery = null;
            try
            {
                lcQuery = new StringBuilder();


                lcQuery.AppendLine(" select distinct  TBLCDSLPHYSICALTODESTAT.nfirmnumber as nfirmnumber, ");
                lcQuery.AppendLine(" TBLCDSLCLMAST.cclientname as cClientName, TBLCDSLCLMAST.cclientboid as cClientBoId ,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription ");
                lcQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYSICALTODESTATDET, TBLCDSLISIN, TBLCDSLDPSTATUS   ");
                lcQuery.AppendLine(" where TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber =  {0} ", lnFirmNumber);
                if (vIsBranchlogin)
                {
                    // Same branch restriction as in the rejection query: the opening parenthesis
                    // here is closed by the next fragment.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                }
                lcQuery.AppendLine(" and (TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'S')  ");
                // Entry dates are compared without trunc against the dd/MM/yyyy bounds.
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTAT.dentrydate >=to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLPHYSICALTODESTAT.dentrydate <=  to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" order by TBLCDSLCLMAST.cclientname ");

                // "OK" is set before execution; if ExecuteDataTable throws, the catch replaces it
                // with the stack trace.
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
        /// Returns distinct firm, DRN and client rows for detail lines with status 'S' entered in
        /// the date range, optionally narrowed to a single DRN, with the same branch restriction
        /// for branch logins.
        /// </summary>
        public DataTable GetSingleDrnClientDestatSetup(long lnFirmNumber, DateTime ldDateFrom, DateTime ldToDate,
            long? lnDRNNo, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage)
        {
            string lcQuery = string.Empty;

            try
            {

                #region Query

                lcQuery = " select distinct TBLCDSLPHYSICALTODESTAT.nfirmnumber as nfirmnumber, ";
                lcQuery += " TBLCDSLPHYSICALTODESTATDET.ndrnnumber as ndrnnumber, ";
                lcQuery += " TBLCDSLCLMAST.Cclientboid,TBLCDSLCLMAST.cclientname as cclientname ";
                lcQuery += " from TBLCDSLCLMAST, TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYSICALTODESTATDET ";
                lcQuery += " where TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ";
                lcQuery += " and TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid  ";
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber =  {0} ", lnFirmNumber);
                lcQuery += " and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber  ";
                lcQuery += " and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber  ";
                lcQuery += " and (TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'S')  ";
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODESTAT.dentrydate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODESTAT.dentrydate <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                if (vIsBranchlogin)
                {
                    lcQuery += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    lcQuery += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, (vUsername ?? string.Empty).Replace("'", "''"));
                }

                // The DRN filter applies only when lnDRNNo holds a nonzero value; null makes the
                // first comparison false, so both null and 0 mean all DRNs, while 5012 adds
                // ndrnnumber = 5012.
                if (lnDRNNo != null & lnDRNNo != 0)
                {
                    lcQuery += string.Format(" and  TBLCDSLPHYSICALTODESTATDET.ndrnnumber = {0} ", lnDRNNo);
                }

                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery);

                #endregion

            }
            catch (Exception ex)
            {
                // As in the other lookups, an exception yields the stack trace and a null table.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }

        }
        #endregion
    }
}
