/*
 * Builds Oracle SQL text for demat request letters and rejection lists, using comma joins with (+)
 * outer joins, nvl, decode and to_date, and runs it through helpers inherited from the base class.
 * GetRTADematSetupDataset composes a main letter query and an authorised-signatory query, hands
 * both to ExecuteQueryUsingThread under the table names TblMain and TblAuthSign, and returns the
 * inherited loDataSet. BuildRtaIdList rebuilds a user-typed RTA id list as a numeric IN list
 * before it is spliced into the main query. The two rejection-list methods each return one
 * DataTable from ExecuteDataTable. Every public method reports through a ref string: "OK" on
 * success, or stack-trace text with a null result on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
#region Threading Loader 
#endregion

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Gathers optional filters into lcRange and a sort into lcSort, then writes one of two
        /// SELECTs. When lcRtaAddress is "N", RTA addresses come from TBLCDSLRTADET; any other
        /// value uses a derived table that prefers the ISIN's own address. The range text and the
        /// sort are appended after the fixed filters. Validation failures return null with
        /// lcErrorMessage set and run no query.
        /// </summary>
        public DataSet GetRTADematSetupDataset(int lnFirmNumber, bool lbCode, long? lnRtaIdFrom, long? lnRtaIdTo, bool lbAlpha, string lcRtaNameFrom, string lcRtaNameTo, string lcDrnFrom, string lcDrnTo, bool lbNone, string lcUdsRtas, String lcSortOption, String lcRtaAddress, bool lbRtaList, String lcPrintPhyshareTranno, DateTime ldDateFrom, DateTime ldDateTo, string vReportoutput, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try so the catch block can put the SQL built so far into the
            // error text.
            StringBuilder sb = null;
            string lcRange = string.Empty;
            string lcSort = string.Empty;
            StringBuilder sbSignature = new StringBuilder();
            try
            {
                sb = new StringBuilder();


                if (lbCode)
                {
                    // Lifted comparisons on long? are false when either side is null, so this
                    // rejects only two filled ids in reverse order. From 200 and To 100 return
                    // null here.
                    if (lnRtaIdTo < lnRtaIdFrom && lnRtaIdTo != null && lnRtaIdFrom != null)
                    {
                        lcErrorMessage = "From RTA Id Can not be less than To RTA Id";
                        return null;
                    }
                    // Null and zero both count as blank. With From null and To 5 the message
                    // starts "From"; when both are blank it also names From, because From is
                    // tested first.
                    if ((lnRtaIdFrom ?? 0) == 0 || (lnRtaIdTo ?? 0) == 0)
                    {
                        lcErrorMessage = (((lnRtaIdFrom ?? 0) == 0) ? "From " : "To ") + "RTA Id Can not be Blank";
                        return null;
                    }

                    // Both bounds are inclusive and the pair is wrapped in parentheses so it joins
                    // the WHERE clause as one AND term.
                    lcRange += string.Format(" And (TBLCDSLPHYSICALTODEMAT.nrtaid >= {0} ", lnRtaIdFrom);
                    lcRange += string.Format(" And TBLCDSLPHYSICALTODEMAT.nrtaid <= {0} )", lnRtaIdTo);
                }
                // The name range applies only when lbAlpha is set and both names are non-blank.
                // Single quotes are doubled for the SQL literal, so O'Neil becomes 'O''Neil'.
                if ((!string.IsNullOrWhiteSpace(lcRtaNameFrom) && !string.IsNullOrWhiteSpace(lcRtaNameTo)) && lbAlpha)
                {
                    lcRange += string.Format(" And (TBLCDSLRTAMAST.crtafirstname >= '{0}' ", lcRtaNameFrom.Replace("'", "''"));
                    lcRange += string.Format(" And TBLCDSLRTAMAST.crtafirstname <= '{0}' )", lcRtaNameTo.Replace("'", "''"));
                }
                // The DRN range needs no flag, only two non-blank values. The values are trimmed
                // and compared as quoted text, so ordering follows string comparison in the
                // database.
                if (!string.IsNullOrWhiteSpace(lcDrnFrom) && !string.IsNullOrWhiteSpace(lcDrnTo))
                {
                    lcRange += string.Format(" And ( (TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER)  >= '{0}' ", lcDrnFrom.Trim().Replace("'", "''"));
                    lcRange += string.Format(" And  (TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER)  <= '{0}' )", lcDrnTo.Trim().Replace("'", "''"));
                }

                // BuildRtaIdList throws ArgumentException on a malformed list. The catch below
                // turns that into an error message and a null result.
                if (!string.IsNullOrWhiteSpace(lcUdsRtas) & lbNone)
                {
                    lcRange += string.Format(" And  TBLCDSLRTAMAST.nrtaid  in {0} ", BuildRtaIdList(lcUdsRtas.ToString()));
                }

                // The match is exact and case-sensitive. nvl turns a null email into one space, so
                // length greater than 1 excludes null, empty and single-character emails.
                if (vReportoutput == "Digital")
                {
                    lcRange += string.Format(" and TBLCDSLRTADET.crtaemail is not null and length(nvl(TBLCDSLRTADET.crtaemail,' '))>1 ");
                }

                // Only the exact value "Alpha" puts the RTA name first; any other value, including
                // null, sorts by RTA id first.
                if (lcSortOption == "Alpha")
                {
                    lcSort = string.Format(" order by crtafirstname, TBLCDSLPHYSICALTODEMAT.nrtaid, cisincode,cclientboid, cdrfnumber ");
                }
                else {
                    lcSort = string.Format(" order by TBLCDSLPHYSICALTODEMAT.nrtaid, crtafirstname,cisincode, cclientboid, cdrfnumber ");
                }


                if (lcRtaAddress == "N" || lcRtaAddress=="N" && lbRtaList)
                {
                    // DISTINCT collapses identical rows produced by the joins.
                    sb.AppendLine(" select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber, TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, TBLCDSLPHYSICALTODEMAT.nrtaid, ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematreqqty, TBLCDSLPHYSICALTODEMAT.cisincode, TBLCDSLPHYSICALTODEMAT.cclientboid, ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdrfnumber, TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, TBLCDSLPHYSICALTODEMAT.ddrnsetupdate, ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.nnoofcertificates, TBLCDSLPHYSHARE.ndrnnumber, ");
                    sb.AppendLine(" TBLCDSLCLMAST.cdpinternalreferenceno, TBLCDSLCLMAST.cclientname, TBLCDSLISIN.cisinshortname, ");
                    sb.AppendLine(" tblcdslisinsectype.csecuritytypedescription as isindesc, TBLCDSLCLMAST.nfirmnumber, TBLCDSLRTAMAST.crtafirstname as crtafirstname, ");
                    sb.AppendLine(" TBLCDSLPHYSHARE.clockinstatus as clockinstatus, nvl(TBLCDSLPHYSHARE.nlotno, 0) as nlotno, ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.csecuritydescription as csecuritydescription, ");
                    // Both branches produce the columns ntransaction and nsubtransaction, so
                    // readers of TblMain see the same column set whichever way the flag is set.
                    if (lcPrintPhyshareTranno == "Y")
                    {
                        sb.AppendLine("TBLCDSLPHYSHARE.NTRANSACTION as NTRANSACTION ,TBLCDSLPHYSHARE.NSUBTRANSACTION as NSUBTRANSACTION, ");
                    }
                    else
                    {
                        sb.AppendLine("0 as ntransaction, 0 as nsubtransaction, ");
                    }


                    sb.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientaddress1) as cclientaddress1, initcap(TBLCDSLCLDETAILS.cclientaddress2) as cclientaddress2, initcap(TBLCDSLCLDETAILS.cclientaddress3) as cclientaddress3, ");
                    sb.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientcity) as cclientcity, initcap(TBLCDSLCLDETAILS.cclientstate) as cclientstate, initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry, TBLCDSLCLDETAILS.cclientpincode, ");
                    sb.AppendLine(" initcap(TBLCDSLRTADET.crtaaddress1) as crtaaddress1, initcap(TBLCDSLRTADET.crtaaddress2) as crtaaddress2, initcap(TBLCDSLRTADET.crtaaddress3) as crtaaddress3, initcap(TBLCDSLRTADET.crtacity) as crtacity, ");
                    sb.AppendLine(" initcap(TBLCDSLRTADET.crtastate) as crtastate, initcap(TBLCDSLRTADET.crtacountry) as crtacountry, TBLCDSLRTADET.crtaphone1, TBLCDSLRTADET.crtaphone2, TBLCDSLRTADET.crtazip, ");
                    sb.AppendLine(" TBLCDSLISIN.cisinshortname, ' ' as  ccustomerstatus, TBLCDSLCLMAST.nfirmnumber,  ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER.cshfirstname, TBLCDSLCUSTSTHOLDER.cshmiddlename, TBLCDSLCUSTSTHOLDER.cshlastname, ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER.cshtitle, TBLCDSLCUSTSTHOLDER.cthfirstname, TBLCDSLCUSTSTHOLDER.cthmiddlename, ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER.cthlastname, TBLCDSLCUSTSTHOLDER.cthtitle,TBLCDSLRTADET.crtaemail ");
                    // The (+) marks the optional side of each join. A demat request is kept even
                    // with no TBLCDSLPHYSHARE, holder, security-type or RTA-detail row, and those
                    // columns come back null.
                    sb.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODEMAT, TBLCDSLPHYSHARE, TBLCDSLRTAMAST, TBLCDSLRTADET, ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER,tblcdslisinsectype ");
                    sb.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLPHYSHARE.cclientboid(+) ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLPHYSHARE.nfirmnumber(+) ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdrfnumber = TBLCDSLPHYSHARE.cdrfnumber(+) ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    sb.AppendLine(" and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+)  ");
                    sb.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    sb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    sb.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
                    sb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                    sb.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    sb.AppendLine(" and TBLCDSLRTAMAST.nrtaid = TBLCDSLRTADET.nrtaid(+) ");
                    // Only RTAs whose status starts with 'A' pass.
                    sb.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    // A request qualifies when either its DRN status is 'S' or its pending status
                    // reads 'Setup'.
                    sb.AppendLine(" and (TBLCDSLPHYSICALTODEMAT.cdrnstatus = 'S' or TBLCDSLPHYSICALTODEMAT.cdematpendingstatus = 'Setup') ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    sb.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    // AppendFormat adds no line break; the next fragment begins with a space,
                    // which keeps the SQL tokens apart.
                    sb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ");
                    // The date goes in as a dd/MM/yyyy string that to_date reads back with the
                    // matching mask; day 5 of month 3 becomes 05/03 followed by the four-digit
                    // year. Both date bounds are inclusive.
                    sb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.ddrnsetupdate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    sb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.ddrnsetupdate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                    // Every piece of lcRange starts with " And", so it chains onto the fixed
                    // filters as-is.
                    if (!string.IsNullOrWhiteSpace(lcRange))
                    {
                        sb.AppendLine(lcRange);
                    }
                    // The ORDER BY must come last, after the range filters.
                    sb.AppendLine(lcSort);
                }
                else
                {
                    // This branch selects cclientboid from the client master instead of the demat
                    // table. It takes the RTA name and address columns from tbltemp, and crtaemail
                    // still from TBLCDSLRTADET.
                    sb.AppendLine(" select distinct  TBLCDSLPHYSICALTODEMAT.ndematrequestnumber, TBLCDSLPHYSICALTODEMAT.nrtaid, ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematreqqty, TBLCDSLPHYSICALTODEMAT.cisincode,   ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdrfnumber, TBLCDSLPHYSICALTODEMAT.cdematpendingstatus, TBLCDSLPHYSICALTODEMAT.ddrnsetupdate, ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.nnoofcertificates, TBLCDSLPHYSHARE.ndrnnumber, TBLCDSLCLMAST.cclientboid, ");
                    sb.AppendLine(" TBLCDSLCLMAST.cdpinternalreferenceno, TBLCDSLCLMAST.cclientname, TBLCDSLISIN.cisinshortname, ");
                    sb.AppendLine(" tblcdslisinsectype.csecuritytypedescription as isindesc,   tbltemp.crtafirstname as crtafirstname, ");
                    sb.AppendLine(" TBLCDSLPHYSHARE.clockinstatus as clockinstatus, nvl(TBLCDSLPHYSHARE.nlotno, 0) as nlotno, ");
                    sb.AppendLine(" TBLCDSLPHYSICALTODEMAT.csecuritydescription as csecuritydescription, ");
                    if (lcPrintPhyshareTranno == "Y")
                    {
                        sb.AppendLine("TBLCDSLPHYSHARE.NTRANSACTION as NTRANSACTION ,TBLCDSLPHYSHARE.NSUBTRANSACTION as NSUBTRANSACTION, ");
                    }
                    else
                    {
                        sb.AppendLine("0 as ntransaction, 0 as nsubtransaction, ");
                    }
                    sb.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientaddress1) as cclientaddress1, initcap(TBLCDSLCLDETAILS.cclientaddress2) as cclientaddress2, initcap(TBLCDSLCLDETAILS.cclientaddress3) as cclientaddress3, ");
                    sb.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientcity) as cclientcity , initcap(TBLCDSLCLDETAILS.cclientstate) as cclientstate, TBLCDSLCLDETAILS.cclientcountry, TBLCDSLCLDETAILS.cclientpincode, ");
                    sb.AppendLine(" initcap(tbltemp.crtaaddress1) as crtaaddress1, initcap(tbltemp.crtaaddress2) as crtaaddress2, initcap(tbltemp.crtaaddress3) as crtaaddress3, initcap(tbltemp.crtacity) as crtacity, initcap(tbltemp.crtastate) as crtastate, ");
                    sb.AppendLine(" initcap(tbltemp.crtacountry) as crtacountry, tbltemp.crtaphone1, tbltemp.crtaphone2, tbltemp.crtazip, TBLCDSLISIN.cisinshortname, ");
                    sb.AppendLine(" ' ' as  ccustomerstatus, TBLCDSLCLMAST.nfirmnumber, TBLCDSLCUSTSTHOLDER.cshfirstname, ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER.cshmiddlename, TBLCDSLCUSTSTHOLDER.cshlastname, TBLCDSLCUSTSTHOLDER.cshtitle, ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER.cthfirstname, TBLCDSLCUSTSTHOLDER.cthmiddlename, TBLCDSLCUSTSTHOLDER.cthlastname, ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER.cthtitle,TBLCDSLRTADET.crtaemail ");
                    sb.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLISIN, TBLCDSLPHYSICALTODEMAT, TBLCDSLPHYSHARE, TBLCDSLRTAMAST, TBLCDSLRTADET,  ");
                    sb.AppendLine(" TBLCDSLCUSTSTHOLDER,tblcdslisinsectype, ");
                    // For each ISIN, decode returns the ISIN address fields when cisinaddress1 is
                    // not null and the RTA detail fields otherwise. The name column is
                    // crtafirstname in both cases.
                    sb.AppendLine(" (select decode(TBLCDSLISIN.cisinaddress1, null, TBLCDSLRTAMAST.crtafirstname, TBLCDSLRTAMAST.crtafirstname) as crtafirstname, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress1, cisinaddress1) as crtaaddress1, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress2, cisinaddress2) as crtaaddress2, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtaaddress3, cisinaddress3) as crtaaddress3, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtacity, cisincity) as crtacity, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtastate, cisinstate) as crtastate, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtacountry, cisincountry) as crtacountry, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtaphone1, cisinphone1) as crtaphone1, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtaphone2, cisinphone2) as crtaphone2, ");
                    sb.AppendLine("         decode(TBLCDSLISIN.cisinaddress1, null, crtazip, cisinzip) as crtazip, TBLCDSLISIN.cisincode, TBLCDSLISIN.nrtaid ");
                    sb.AppendLine("    from TBLCDSLISIN, TBLCDSLRTADET, TBLCDSLRTAMAST ");
                    sb.AppendLine("    where TBLCDSLISIN.nrtaid = TBLCDSLRTADET.nrtaid ");
                    sb.AppendLine("    and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid) tbltemp ");
                    sb.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLPHYSHARE.cclientboid(+) ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLPHYSHARE.nfirmnumber(+) ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdrfnumber = TBLCDSLPHYSHARE.cdrfnumber(+) ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    sb.AppendLine(" and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+)  ");
                    sb.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    sb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    sb.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
                    sb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                    // tbltemp is tied back to the outer rows by both ISIN code and RTA id, so each
                    // request picks up the address row for its own ISIN.
                    sb.AppendLine(" and TBLCDSLISIN.cisincode = tbltemp.cisincode ");
                    sb.AppendLine(" and TBLCDSLRTADET.nrtaid = tbltemp.nrtaid ");
                    sb.AppendLine(" and TBLCDSLRTADET.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    sb.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    sb.AppendLine(" and TBLCDSLRTAMAST.nrtaid = TBLCDSLRTADET.nrtaid(+) ");
                    sb.AppendLine(" and (TBLCDSLPHYSICALTODEMAT.cdrnstatus = 'S' or TBLCDSLPHYSICALTODEMAT.cdematpendingstatus = 'Setup') ");
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+) ");
                    sb.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ");
                    sb.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A' ");
                    sb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                    sb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ");
                    sb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.ddrnsetupdate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    sb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.ddrnsetupdate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                    if (!string.IsNullOrWhiteSpace(lcRange))
                    {
                        sb.AppendLine(lcRange);
                    }
                    sb.AppendLine(lcSort);
                }

                // Only the third fragment has a {0} placeholder, so the firm number reaches this
                // SQL once. The query pairs the firm's signatories with the TBLCDSLREPORT row
                // whose report code is 24.
                sbSignature.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ", lnFirmNumber);
                sbSignature.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ", lnFirmNumber);
                sbSignature.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                sbSignature.AppendFormat(" and TBLCDSLREPORT.nreportcode=24 ", lnFirmNumber);


                // Each entry pairs one SQL string with the name of the table its rows are stored
                // under.
                List<lcQueryList> lcQueryList = new List<lcQueryList>();
                lcQueryList lcqry = new lcQueryList();
                lcQueryList lcqrySignature = new lcQueryList();

                lcqry.lcQuery = sb.ToString();
                // The name TblMain is the key by which the letter rows are found in the returned
                // DataSet.
                lcqry.lcTableName = "TblMain";

                lcqrySignature.lcQuery = sbSignature.ToString();
                // The signatory rows are stored under TblAuthSign, next to TblMain.
                lcqrySignature.lcTableName = "TblAuthSign";

                lcQueryList.Add(lcqry);
                lcQueryList.Add(lcqrySignature);

                // Both queries are run here; the method then returns the inherited loDataSet
                // rather than a local result.
                ExecuteQueryUsingThread(lcQueryList);
                lcErrorMessage = "OK";

                // With lbReturnError set, the success message also carries both SQL texts for
                // diagnosis.
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + sb.ToString() + Environment.NewLine + sbSignature.ToString();
                }

                return loDataSet;
            }
            catch (Exception ex)
            {
                // The message holds the SQL built so far and the stack trace, not the exception
                // message. The method then falls through to return null.
                lcErrorMessage = "ERROR" + "  " + sb.ToString() + "  " + ex.StackTrace.ToString();
            }
            return null;
        }


        /// <summary>
        /// Accepts text such as ('12', 34 ,'') and returns (12,34). It strips the outer
        /// parentheses, splits on commas, drops surrounding spaces and quotes, skips empty items
        /// and re-emits each id as a parsed long.
        /// </summary>
        private static string BuildRtaIdList(string lcList)
        {
            List<string> loIds = new List<string>();
            foreach (string lcItem in lcList.Trim().TrimStart('(').TrimEnd(')').Split(','))
            {
                // Trimming spaces, then quotes, then spaces again turns " ' 7 ' " into "7".
                string lcId = lcItem.Trim().Trim('\'').Trim();
                if (lcId.Length == 0)
                {
                    continue;
                }
                long lnId;
                // NumberStyles.Integer allows surrounding whitespace and a leading sign. Any other
                // character, such as a letter or a decimal point, throws.
                if (!long.TryParse(lcId, NumberStyles.Integer, CultureInfo.InvariantCulture, out lnId))
                {
                    throw new ArgumentException("Invalid RTA Id list");
                }
                // Re-printing the parsed value means only digits and an optional minus sign reach
                // the SQL; "007" becomes "7" and "+5" becomes "5".
                loIds.Add(lnId.ToString(CultureInfo.InvariantCulture));
            }
            // An input with no ids, such as "()" or "''", would otherwise yield an empty IN list,
            // so it throws instead.
            if (loIds.Count == 0)
            {
                throw new ArgumentException("Invalid RTA Id list");
            }
            return "(" + string.Join(",", loIds) + ")";
        }


        /// <summary>
        /// Returns distinct firm and RTA pairs, as NRTACODE and CRTANAME, that have a rejected
        /// demat request closed within the date range. The RTA is reached through the request's
        /// ISIN.
        /// </summary>
        public DataTable GetRTADematRejectionListSingleData(long lnFirmNumber, DateTime ldDateFrom, DateTime ldDateTo, ref string lcErrorMessage)
        {
            string lcQuery = string.Empty;
            try
            {
                lcQuery = "  select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber, ";
                lcQuery += " TBLCDSLRTAMAST.nrtaid as NRTACODE,TBLCDSLRTAMAST.crtafirstname as CRTANAME  ";
                lcQuery += " from TBLCDSLRTAMAST, TBLCDSLPHYSICALTODEMAT, TBLCDSLISIN ";
                lcQuery += " where TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ";
                lcQuery += " and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid ";
                // Oracle trim turns an all-space code into null and nvl maps null to one space, so
                // missing and blank codes are excluded along with '0' and 'DFT'.
                lcQuery += "  and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ')   ";
                lcQuery += "  and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ";
                // This range filters on the close date, not the setup date used by the letter
                // query. Both bounds are inclusive.
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                // "OK" is set before the query runs; if ExecuteDataTable throws, the catch
                // replaces it.
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception Ex)
            {
                // Only the stack trace is reported, and the caller gets null instead of a table.
                lcErrorMessage = Ex.StackTrace.ToString();
                return null;
            }
        }


        /// <summary>
        /// Lists rejected requests one row per demat request number with its RTA. The RTA is joined
        /// directly on the request's nrtaid and must have an active 'A' status. lnSrNo narrows the
        /// list to one request number.
        /// </summary>
        public DataTable GetRTADematRejectionListSingleDrnData(int lnFirmNumber, DateTime ldDateFrom, DateTime ldDateTo, long? lnSrNo, ref string lcErrorMessage)
        {
            string lcQuery = string.Empty;
            string lcSort = string.Empty;
            try
            {
                lcQuery = "select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber as nfirmnumber, ";
                lcQuery += "  TBLCDSLPHYSICALTODEMAT.ndematrequestnumber as NDEMATREQUESTNUMBER,TBLCDSLRTAMAST.nrtaid as NRTACODE, ";
                lcQuery += "  TBLCDSLRTAMAST.crtafirstname as CRTANAME ";
                lcQuery += "  from TBLCDSLRTAMAST, TBLCDSLPHYSICALTODEMAT ";
                lcQuery += "  where TBLCDSLPHYSICALTODEMAT.nrtaid = TBLCDSLRTAMAST.nrtaid ";
                lcQuery += "  and substr(TBLCDSLRTAMAST.crtastatus,1,1)= 'A' ";
                lcQuery += "  and nvl(trim(TBLCDSLPHYSICALTODEMAT.crejectioncode),' ') not in ('0','DFT',' ') ";
                lcQuery += "  and TBLCDSLPHYSICALTODEMAT.cdematpendingstatus is not null ";
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldDateTo.ToString("dd/MM/yyyy"));
                lcQuery += string.Format(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                // Null or zero for lnSrNo leaves the request-number filter off, so every matching
                // request in the range is returned.
                if (lnSrNo != null && lnSrNo != 0)
                {
                    lcQuery += string.Format(" and  TBLCDSLPHYSICALTODEMAT.ndematrequestnumber = {0} ", lnSrNo);
                }
                if (!string.IsNullOrWhiteSpace(lcSort))
                {
                    lcQuery += lcSort;
                }
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception Ex)
            {
                // As in the other rejection query, the stack trace replaces the message and null
                // is returned.
                lcErrorMessage = Ex.StackTrace.ToString();
                return null;
            }
        }
    }

}
