/*
 * Builds SQL text for two reports and runs each as a pair through ExecuteQueryUsingThread: a main
 * query tagged TblMain and a signatory query tagged TblAuthSign. The first method selects
 * physical-to-demat requests with a rejection code, closed within a date range, along with RTA or
 * ISIN addresses. The second selects clients with status ACT or A and their addresses and branch.
 * Both collect optional filter fragments into lcFilterCond, write the fixed select, then append
 * the fragments and an order by clause before running anything. Results are returned through the
 * class member loDataSet; on a validation failure or a caught exception, lcErrorMessage carries
 * the message and the method returns null.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection 
    {
        /// <summary>
        /// Returns null with a message when the RTA Id range fails validation or any exception is
        /// caught. Otherwise it returns loDataSet and sets lcErrorMessage to "OK", with both SQL
        /// texts appended when lbReturnError is true. The flags lbCode, lbRtaAlpha and lbRtaNone
        /// each enable their own filter, and a filter is added only when its flag and its values
        /// are both present.
        /// </summary>
        public DataSet GetRTADematRejectionFollowDataset(int lnFirmNumber, bool lbCode, long? lnRtaIdFrom, long? lnRtaIdTo, bool lbRtaAlpha, string lcRtaNameFrom, string lcRtaNameTo, string lcDrnFrom, string lcDrnTo, bool lbRtaNone, string lcUdsRtas, string lcSortOption, string lcRtaAddress, bool lbRtaList, string lcPrintPhyshareTranno, DateTime ldDateFrom, DateTime ldDateTo, string vReportoutput, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder loRTADRFollowQry = null;
            // Collects WHERE fragments that each begin with "And", so they can be appended in any
            // order after the fixed conditions.
            string lcFilterCond = string.Empty;
            string lcSortQry = string.Empty;
            StringBuilder loAuthSignQry = new StringBuilder();
            List<lcQueryList> loSelectQryList;
            try
            {
                loRTADRFollowQry = new StringBuilder();
                if (lbCode)
                {
                    // With nullable longs the comparison is false whenever either side is null, so
                    // a missing bound passes here and is caught by the zero check below instead.
                    if (lnRtaIdTo < lnRtaIdFrom)
                    {
                        lcErrorMessage = "From RTA Id Can not be less than To RTA Id";
                        return null;
                    }
                    if ((lnRtaIdFrom ?? 0) == 0 || (lnRtaIdTo ?? 0) == 0)
                    {
                        // The first blank bound is named. For example, From = 0 and To = 5 gives
                        // "From RTA Id Blank/Zero", and From = 3 with To = null gives "To RTA Id
                        // Blank/Zero".
                        lcErrorMessage = ((lnRtaIdFrom ?? 0) == 0 ? "From " : "To ") + "RTA Id Blank/Zero";
                        return null;
                    }
                    lcFilterCond += string.Format(" And (TBLCDSLRTAMAST.nrtaid >= {0} ", lnRtaIdFrom);
                    lcFilterCond += string.Format(" And TBLCDSLRTAMAST.nrtaid <= {0} )", lnRtaIdTo);
                }
                // Names are compared as strings, so the range is alphabetical. Single quotes are
                // doubled so that a name such as O'Neil stays inside the SQL literal.
                if (!string.IsNullOrWhiteSpace(lcRtaNameFrom) && !string.IsNullOrWhiteSpace(lcRtaNameTo) && lbRtaAlpha)
                {
                    lcFilterCond += string.Format(" And (TBLCDSLRTAMAST.crtafirstname >= '{0}' ", lcRtaNameFrom.Replace("'", "''"));
                    lcFilterCond += string.Format(" And TBLCDSLRTAMAST.crtafirstname <= '{0}' )", lcRtaNameTo.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(lcDrnFrom) && !string.IsNullOrWhiteSpace(lcDrnTo))
                {
                    // Both bounds are trimmed and quoted, so the request numbers are compared as
                    // text literals rather than as numbers.
                    lcFilterCond += string.Format(" And ( (TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER) >= '{0}' ", lcDrnFrom.Trim().Replace("'", "''"));
                    lcFilterCond += string.Format(" And  (TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER) <= '{0}' )", lcDrnTo.Trim().Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(lcUdsRtas) && lbRtaNone)
                {
                    // The helper's output is placed directly after "in", so it has to produce a
                    // complete parenthesised list.
                    lcFilterCond += string.Format(" And  TBLCDSLRTAMAST.nrtaid  in {0} ", BuildRtaIdInList(lcUdsRtas.ToString()));
                }

                if (vReportoutput == "Digital")
                {
                    // Empty and one-character addresses are dropped, because a null address
                    // becomes ' ', whose length of 1 fails the "> 1" test.
                    lcFilterCond += string.Format(" and TBLCDSLRTADET.crtaemail is not null and length(nvl(TBLCDSLRTADET.crtaemail,' '))>1 ");
                }
                // Any value other than "Alpha", including null, sorts by RTA id first.
                if (lcSortOption == "Alpha")
                {
                    lcSortQry = string.Format(" order by TBLCDSLRTAMAST.crtafirstname, TBLCDSLRTAMAST.nrtaid,TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientboid, crtaaddress1,TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER ");
                }
                else
                {
                    lcSortQry = string.Format(" order by TBLCDSLRTAMAST.nrtaid,TBLCDSLRTAMAST.crtafirstname,TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientboid,  crtaaddress1,TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER ");
                }
                // "N" reads addresses straight from TBLCDSLRTADET. Any other value uses the
                // tbltemp derived table, which may substitute the ISIN's own address.
                if (lcRtaAddress == "N")
                {
                    loRTADRFollowQry.AppendLine(" select TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, TBLCDSLPHYSICALTODEMAT.nrtaid, ");
                    loRTADRFollowQry.AppendLine("    TBLCDSLPHYSICALTODEMAT.cisincode,TBLCDSLPHYSICALTODEMAT.ndematreqqty,TBLCDSLPHYSICALTODEMAT.Ndematacceptedqty, ");
                    // Age is today's date at midnight minus the setup date, rounded, less one. For
                    // example, a setup nine days ago at 00:00 gives 9 - 1 = 8, and one at 18:00
                    // gives 8.25, which rounds to 8, so the age is 7.
                    loRTADRFollowQry.AppendFormat(" ROUND((to_date('{0}', 'dd/MM/yyyy') - TBLCDSLPHYSICALTODEMAT.ddrnsetupdate))-1 as nage,TBLCDSLPHYSICALTODEMAT.ddrnsetupdate, ", DateTime.Now.ToString("dd/MM/yyyy"));
                    // Nrecdqty wins when it is non-zero. Nrecdqty null or 0 with Ndematrejectedqty
                    // 40 reports 40, while Nrecdqty 15 reports 15.
                    loRTADRFollowQry.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdrfnumber,case when nvl(TBLCDSLPHYSICALTODEMAT.Nrecdqty,0)=0 then TBLCDSLPHYSICALTODEMAT.Ndematrejectedqty else TBLCDSLPHYSICALTODEMAT.Nrecdqty end as ndematrejectedqty,TBLCDSLPHYTODEMATREJCODE.crejectionreason, TBLCDSLPHYSICALTODEMAT.crejectioncode, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate, TBLCDSLCLMAST.cclientboid,  ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLCLMAST.cclientname,  initcap(TBLCDSLRTADET.crtaaddress1) as crtaaddress1, ");
                    loRTADRFollowQry.AppendLine(" initcap(TBLCDSLRTADET.crtaaddress2) as crtaaddress2, initcap(TBLCDSLRTADET.crtaaddress3) as crtaaddress3, initcap(TBLCDSLRTADET.crtacity) as crtacity, initcap(TBLCDSLRTADET.crtastate) as crtastate, initcap(TBLCDSLRTADET.crtacountry) as crtacountry, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLRTADET.crtaphone1, TBLCDSLRTADET.crtaphone2, TBLCDSLRTADET.crtazip, TBLCDSLISIN.cisinshortname, ' ' as  ccustomerstatus, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLCLMAST.nfirmnumber, TBLCDSLRTAMAST.crtafirstname,TBLCDSLRTADET.crtaemail ");
                    loRTADRFollowQry.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODEMAT,  TBLCDSLRTADET, TBLCDSLRTAMAST, TBLCDSLPHYTODEMATREJCODE,tblcdslcompany ");
                    loRTADRFollowQry.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    // The (+) markers make the rejection-code, ISIN and RTA-detail joins outer
                    // joins, so a request without a matching reason row still appears, with a null
                    // crejectionreason.
                    loRTADRFollowQry.AppendLine(" and  trim(TBLCDSLPHYSICALTODEMAT.crejectioncode)  = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+)) ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTADET.nrtaid(+) ");
                    // A null code, or one that trims to nothing, becomes ' ', so it is excluded
                    // along with '0' and 'DFT'.
                    loRTADRFollowQry.AppendLine(" and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ') ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslcompany.nfirmnumber ");
                    // The CASE yields 1 only in two situations: the company's ndpid is 33300 and
                    // received is below total received (nulls count as 0), or the ndpid is some
                    // other value. For example, with 33300, received 5 and total 10 is kept, but
                    // 10 and 10 yields null and the row is dropped. A null ndpid also yields null.
                    loRTADRFollowQry.AppendLine("  and 1 = (case  when tblcdslcompany.ndpid = 33300   ");
                    loRTADRFollowQry.AppendLine("  and nvl(TBLCDSLPHYSICALTODEMAT.nrecdqty,0)< nvl(TBLCDSLPHYSICALTODEMAT.ntotalrecdqty, 0) then  ");
                    loRTADRFollowQry.AppendLine("  1    ");
                    loRTADRFollowQry.AppendLine("  when tblcdslcompany.ndpid != 33300  then   ");
                    loRTADRFollowQry.AppendLine("  1  ");
                    loRTADRFollowQry.AppendLine("  end) ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    // This is an inner join, so the RTA master is taken from the ISIN's RTA rather
                    // than the request's nrtaid. The status filter then keeps only masters whose
                    // status begins with 'A'.
                    loRTADRFollowQry.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    loRTADRFollowQry.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    // AppendFormat adds no line break, so each fragment that follows starts with a
                    // space to keep the SQL tokens apart.
                    loRTADRFollowQry.AppendFormat("and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ");
                    // Only the day part of ldDateFrom and ldDateTo is used. The dd/MM/yyyy text
                    // must match the 'dd/mm/yyyy' mask given to to_date.
                    loRTADRFollowQry.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    loRTADRFollowQry.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                    if (!string.IsNullOrWhiteSpace(lcFilterCond)) { loRTADRFollowQry.AppendLine(lcFilterCond); }
                    // The order by clause must come last, after the optional filter fragments.
                    loRTADRFollowQry.AppendLine(lcSortQry);
                }
                else
                {
                    loRTADRFollowQry.AppendLine(" select TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, TBLCDSLPHYSICALTODEMAT.nrtaid, TBLCDSLPHYSICALTODEMAT.ndematreqqty, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematacceptedqty, case when nvl(TBLCDSLPHYSICALTODEMAT.Nrecdqty,0)=0 then TBLCDSLPHYSICALTODEMAT.Ndematrejectedqty else TBLCDSLPHYSICALTODEMAT.Nrecdqty end as ndematrejectedqty,  TBLCDSLPHYSICALTODEMAT.cisincode, ");
                    loRTADRFollowQry.AppendFormat(" ROUND((to_date('{0}', 'dd/MM/yyyy') - TBLCDSLPHYSICALTODEMAT.ddrnsetupdate))-1 as nage, ", DateTime.Now.ToString("dd/MM/yyyy"));
                    loRTADRFollowQry.AppendLine(" TBLCDSLPHYSICALTODEMAT.nageingperiod, TBLCDSLPHYSICALTODEMAT.cdrfnumber, TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdrnstatus, TBLCDSLPHYSICALTODEMAT.crejectioncode, TBLCDSLPHYSICALTODEMAT.dlastupdate, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLPHYSICALTODEMAT.ddrnsetupdate, TBLCDSLPHYSICALTODEMAT.nnoofcertificates, TBLCDSLPHYSICALTODEMAT.csecuritydescription, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate, TBLCDSLPHYSICALTODEMAT.cremarks, TBLCDSLCLMAST.cclientboid, TBLCDSLCLMAST.cdpinternalreferenceno, TBLCDSLCLMAST.cclientname, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLCLMAST.cclientstatus, TBLCDSLPHYTODEMATREJCODE.crejectionreason, initcap(tbltemp.crtaaddress1) as crtaaddress1, initcap(tbltemp.crtaaddress2) as crtaaddress2, ");
                    loRTADRFollowQry.AppendLine(" initcap(tbltemp.crtaaddress3) as crtaaddress3, initcap(tbltemp.crtacity) as crtacity, initcap(tbltemp.crtastate) as crtastate, initcap(tbltemp.crtacountry) as crtacountry, tbltemp.crtaphone1, tbltemp.crtaphone2, ");
                    loRTADRFollowQry.AppendLine(" tbltemp.crtazip, TBLCDSLISIN.cisinshortname, ' ' as  ccustomerstatus, TBLCDSLCLMAST.nfirmnumber, ");
                    loRTADRFollowQry.AppendLine(" TBLCDSLRTAMAST.crtafirstname,tbltemp.crtaemail ");
                    loRTADRFollowQry.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODEMAT, TBLCDSLRTADET, TBLCDSLRTAMAST, TBLCDSLPHYTODEMATREJCODE,tblcdslcompany, ");
                    // The decode tests only cisinaddress1 for every column. When it is non-null,
                    // all address, phone, zip and email fields come from the ISIN; otherwise they
                    // all come from the RTA detail. This keeps one address from mixing both
                    // sources.
                    loRTADRFollowQry.AppendLine("  (select decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress1, cisinaddress1) as crtaaddress1, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress2, cisinaddress2) as crtaaddress2, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress3, cisinaddress3) as crtaaddress3, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtacity, cisincity) as crtacity, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtastate, cisinstate) as crtastate, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtacountry, cisincountry) as crtacountry, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaphone1, cisinphone1) as crtaphone1, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtaphone2, cisinphone2) as crtaphone2, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, crtazip, cisinzip) as crtazip, ");
                    loRTADRFollowQry.AppendLine("          decode(TBLCDSLISIN.cisinaddress1, null, TBLCDSLRTADET.crtaemail, TBLCDSLISIN.cisinemail) as crtaemail, ");
                    loRTADRFollowQry.AppendLine("         TBLCDSLISIN.cisincode, TBLCDSLISIN.nrtaid ");
                    loRTADRFollowQry.AppendLine("   from TBLCDSLISIN, TBLCDSLRTADET ");
                    loRTADRFollowQry.AppendLine("   where TBLCDSLISIN.nrtaid = TBLCDSLRTADET.nrtaid) tbltemp ");
                    loRTADRFollowQry.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    loRTADRFollowQry.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.crejectioncode) = trim(TBLCDSLPHYTODEMATREJCODE.crejectioncode(+) ) ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    // These two conditions tie tbltemp to the same RTA and ISIN as the outer row,
                    // so each request gets a single derived address.
                    loRTADRFollowQry.AppendLine(" and TBLCDSLRTADET.nrtaid = tbltemp.nrtaid ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLISIN.cisincode = tbltemp.cisincode ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTADET.nrtaid(+) ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslcompany.nfirmnumber ");
                    loRTADRFollowQry.AppendLine(" and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ') ");
                    loRTADRFollowQry.AppendLine("  and 1 = (case  when tblcdslcompany.ndpid = 33300     ");
                    loRTADRFollowQry.AppendLine("  and nvl(TBLCDSLPHYSICALTODEMAT.nrecdqty,0)< nvl(TBLCDSLPHYSICALTODEMAT.ntotalrecdqty, 0) then  ");

                    loRTADRFollowQry.AppendLine("  1    ");
                    loRTADRFollowQry.AppendLine("  when tblcdslcompany.ndpid != 33300  then   ");
                    loRTADRFollowQry.AppendLine("  1  ");
                    loRTADRFollowQry.AppendLine("  end) ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    loRTADRFollowQry.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    loRTADRFollowQry.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    loRTADRFollowQry.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                    loRTADRFollowQry.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ");
                    loRTADRFollowQry.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    loRTADRFollowQry.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                    if (!string.IsNullOrWhiteSpace(lcFilterCond)) { loRTADRFollowQry.AppendLine(lcFilterCond); }
                    loRTADRFollowQry.AppendLine(lcSortQry);
                }
                // This companion query fetches the firm's authorised signatory and its
                // print-signature setting for report code 25. It returns to the same caller under
                // a separate table name.
                loAuthSignQry.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                loAuthSignQry.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                loAuthSignQry.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                loAuthSignQry.AppendFormat(" and TBLCDSLREPORT.nreportcode=25 ");

                loSelectQryList = new List<lcQueryList>();

                lcQueryList loSelectQueryObj = new lcQueryList();
                lcQueryList loSelectQueryObj2 = new lcQueryList();
                // Each query is paired with the name of the table it should populate in the
                // result.
                loSelectQueryObj.lcQuery = loRTADRFollowQry.ToString();
                loSelectQueryObj.lcTableName = "TblMain";

                loSelectQueryObj2.lcQuery = loAuthSignQry.ToString();
                loSelectQueryObj2.lcTableName = "TblAuthSign";

                loSelectQryList.Add(loSelectQueryObj);
                loSelectQryList.Add(loSelectQueryObj2);
                // Both queries are submitted in one list, main first and signatory second.
                ExecuteQueryUsingThread(loSelectQryList);
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // When requested, the exact SQL is appended after "OK", separated by newlines,
                    // so callers comparing the message with "OK" will no longer match.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loRTADRFollowQry.ToString() + Environment.NewLine + loAuthSignQry.ToString();
                }
                return loDataSet;
            }
            catch (Exception loExp)
            {
                // Callers tell failure apart by the null return. The message then holds the stack
                // trace rather than the exception text.
                lcErrorMessage = loExp.StackTrace.ToString();
                return null;
            }
        }

        /// <summary>
        /// Returns loDataSet with a TblMain client query and a TblAuthSign query for report code
        /// 15, or null with the stack trace after an exception. vSortorder, the range flags and
        /// vIsbranchlog each shape the filter.
        /// </summary>
        public DataSet GetReportDataForWelcomeLetterData(int lnFirmNumber, string vBRANCHCODE, string vGROUPCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE, string lcUdsClients, bool lbCodeWise, string lcClientBoIdFrom, string lcClientBoIdTo, bool lbAlpha, string lcClientNameFrom, string lcClientNameTo, bool lbNone, DateTime ldDateFrom, DateTime ldDateTo, int vSortorder, bool vIsbranchlog, string vFiancialyear, string vUser, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcFilterCond = string.Empty;
            StringBuilder loSelectQry = null;
            StringBuilder loAuthSignQry = null; string lcOrderbyClause = null;
            try
            {
                loSelectQry = new StringBuilder();
                loAuthSignQry = new StringBuilder();
                // A value of 0 sorts by client name and then BO id. Every other value sorts by BO
                // id alone.
                if (vSortorder == 0)
                {
                    lcOrderbyClause = " order by TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ";
                }
                else
                {
                    lcOrderbyClause = " order by TBLCDSLCLMAST.cclientboid ";
                }
                // The non-short-circuit & evaluates every operand. Because IsNullOrWhiteSpace
                // accepts null, the result is the same as with &&.
                if (!string.IsNullOrWhiteSpace(lcClientNameFrom) & !string.IsNullOrWhiteSpace(lcClientNameTo) & lbAlpha)
                {
                    lcFilterCond += string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", lcClientNameFrom.Trim().Replace("'", "''"));
                    lcFilterCond += string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", lcClientNameTo.Trim().Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(lcClientBoIdFrom) & !string.IsNullOrWhiteSpace(lcClientBoIdTo) & lbCodeWise)
                {
                    lcFilterCond += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", lcClientBoIdFrom.Replace("'", "''"));
                    lcFilterCond += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", lcClientBoIdTo.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(lcUdsClients) & lbNone)
                {
                    // The helper's output follows "in" directly, so it must be a full
                    // parenthesised list of quoted BO ids.
                    lcFilterCond += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildLetterClientList(lcUdsClients));
                }

                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcFilterCond += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", vBRANCHCODE.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    lcFilterCond += string.Format(" And TBLCDSLCLMAST.cgroupcode = '{0}' ", vGROUPCODE.Replace("'", "''"));
                }
                // The family-code range is applied only when both ends are supplied. One bound
                // alone adds no family filter.
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    lcFilterCond += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", vFROMFAMILYCODE.Replace("'", "''"));
                    lcFilterCond += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", vTOFAMILYCODE.Replace("'", "''"));
                }
                if (vIsbranchlog == true)
                {

                    // This opens a parenthesised subquery that the next fragment closes after its
                    // union, so both appends must stay together. A null year or user becomes an
                    // empty string before quotes are doubled.
                    lcFilterCond += string.Format(" and TBLCDSLCLMAST.cbranchcode in "
                            + " (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' "
                            + "and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFiancialyear ?? string.Empty).Replace("'", "''"), lnFirmNumber, (vUser ?? string.Empty).Replace("'", "''"));

                    // The allowed branches are the user's branches for the financial year and
                    // firm, plus any sub-branches assigned to the operator with Callowdplogin set
                    // to 'Y'.
                    lcFilterCond += string.Format(" union " + " select cbranchcode from TBLCDSLIESUBBRANCH "
                            + "where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) "
                            , lnFirmNumber, (vUser ?? string.Empty).Replace("'", "''"));
                }
                loSelectQry.AppendLine("select TBLCDSLCLMAST.cclientboid,  TBLCDSLCLMAST.cclientname, ");
                loSelectQry.AppendLine(" initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,'')) as CCLIENTADDRESS1,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2,'')) as CCLIENTADDRESS2 , initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3,'')) as CCLIENTADDRESS3, ");
                // A missing city drops the "City, " prefix. For example, city abc with pin 123
                // gives "Abc, Pin : 123", and no city gives "Pin : 123".
                loSelectQry.AppendLine(" initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY,initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry,  decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,'')  AS cclientcityPin, ");
                // Missing phone and fax numbers come back as a single space rather than null.
                loSelectQry.AppendLine(" nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELEPHONENO, ");
                loSelectQry.AppendLine(" nvl(TBLCDSLCLDETAILS.cclientfaxno,' ') as cclientfaxno, TBLCDSLCLDETAILS.cemailaddress,TBLCDSLCLMAST.cbranchcode,tblcdslbrmast.cbranchname  ");
                loSelectQry.AppendLine("from TBLCDSLCOMPANY, TBLCDSLCLDETAILS, TBLCDSLCLMAST,tblcdslbrmast ");
                loSelectQry.AppendFormat("where TBLCDSLCOMPANY.nfirmnumber = {0} ", lnFirmNumber);
                loSelectQry.AppendLine("and TBLCDSLCLDETAILS.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                loSelectQry.AppendLine("and TBLCDSLCLDETAILS.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                loSelectQry.AppendLine("and TBLCDSLCLDETAILS.cclientboid = TBLCDSLCLMAST.cclientboid ");
                loSelectQry.AppendLine("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                loSelectQry.AppendLine("and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                // The opening-date range applies only when both BO id bounds are blank. Supplying
                // either bound turns the date filter off, even if lbCodeWise is false.
                if (string.IsNullOrWhiteSpace(lcClientBoIdFrom) & string.IsNullOrWhiteSpace(lcClientBoIdTo))
                {
                    loSelectQry.AppendFormat("and ( TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    loSelectQry.AppendFormat("and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ) ", ldDateTo.ToString("dd/MM/yyyy"));
                }
                // The status is trimmed, so values padded with spaces, such as 'A  ', still match.
                loSelectQry.AppendLine("and  trim(TBLCDSLCLMAST.cclientstatus) in ('ACT','A') ");
                if (!string.IsNullOrWhiteSpace(lcFilterCond))
                {
                    loSelectQry.AppendLine(lcFilterCond);
                }

                // The order by clause is appended after the optional filters so that it ends the
                // statement.
                loSelectQry.AppendLine(lcOrderbyClause);
                lcErrorMessage = "OK";
                // This is the same signatory query as in the RTA report, but for report code 15.
                loAuthSignQry.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                loAuthSignQry.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                loAuthSignQry.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                loAuthSignQry.AppendFormat(" and TBLCDSLREPORT.nreportcode=15 ");
                List<lcQueryList> loSelectQryList = new List<lcQueryList>();

                lcQueryList loSelectQueryObj = new lcQueryList();
                lcQueryList loSelectQueryObj2 = new lcQueryList();
                loSelectQueryObj.lcQuery = loSelectQry.ToString();
                loSelectQueryObj.lcTableName = "TblMain";

                loSelectQueryObj2.lcQuery = loAuthSignQry.ToString();
                loSelectQueryObj2.lcTableName = "TblAuthSign";

                loSelectQryList.Add(loSelectQueryObj);
                loSelectQryList.Add(loSelectQueryObj2);
                // The client query and the signatory query run together as one batch, under the
                // table names set above.
                ExecuteQueryUsingThread(loSelectQryList);
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loSelectQry.ToString() + Environment.NewLine + loAuthSignQry.ToString();
                }
                // Returns the class member loDataSet rather than a local, after both queries have
                // been handed off.
                return loDataSet;
            }
            catch (Exception loDSExp)
            {
                // The stack trace replaces the message. The null return is the only signal of
                // failure here.
                lcErrorMessage = loDSExp.StackTrace.ToString();
                return null;
            }
        }
    }
}
