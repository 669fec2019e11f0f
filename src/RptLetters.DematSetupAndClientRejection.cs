/*
 * Builds Oracle SQL text for demat letters and runs it. GetDematClientRejectionData picks one of
 * two rejection queries based on Isrejectedbycdsl. It appends optional filters and an ORDER BY,
 * pairs the result with a signatory query, and hands both to ExecuteQueryUsingThread as named
 * tables before returning the loDataSet member. GetBoSingleClientDematSetupLetter builds a single
 * query of distinct clients whose demat requests were set up in a date range and returns it
 * through ExecuteDataTable. Text parameters reach the SQL only through EscapeSqlText, for values
 * placed inside quotes, or RequireSqlLiterals, for values placed unquoted, which throws on
 * anything that is not a plain literal. Both public methods report failure by putting the
 * exception's stack trace in lcErrorMessage and returning null.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;


namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Fills a data set meant to hold TblMain, with one row per rejected request plus client
        /// address and holder names, and TblAuthSign, with signatories for report code 2. Letter
        /// rows come from TBLCDSLPHYSICALTODEMAT when Isrejectedbycdsl is false, and from
        /// TBLCDSLDEMATREJECT joined to TBLCDSLPHYSHARE when it is true. Both branches alias their
        /// columns to the same names, so TblMain has one shape either way. An ArgumentException
        /// from a malformed DRN, DRF or client list lands in the catch like any other failure.
        /// </summary>
        public System.Data.DataSet GetDematClientRejectionData(
               long lnFirmNumber,
               bool lbAlpha,
               String lcFromClientName,
               String lcToClientName,
               bool lbCode,
               String lcFromClientCode,
               String lcToClientCode,
               bool lbNone,
               String lcUdsClient,
               DateTime ldDateFrom,
               DateTime ldToDate,
               string lcDrnFrom,
               string lcDrnTo,
               int lnSortOrder,
               string vDrfNo,
               bool vIsrejectiondate,
               bool Isrejectedbycdsl,
               bool vIsBranchlogin,
                string vFinancialyear,
               string vUsername,
               string vReportoutput,
               ref String lcErrorMessage,
               bool lbReturnError = false)
        {
            string lcFilterString = String.Empty;
            string lcSortString = String.Empty;
            // The DRN and DRF filters below must name the table of whichever branch is built, so
            // their columns are picked here from Isrejectedbycdsl. The other filters use
            // TBLCDSLCLMAST or tblcdslclbackoffdetails, which both branches join.
            string lcDrnColumn = Isrejectedbycdsl ? "TBLCDSLDEMATREJECT.ndrnnumber" : "TBLCDSLPHYSICALTODEMAT.NDEMATREQUESTNUMBER";
            string lcDrfColumn = Isrejectedbycdsl ? "TBLCDSLPHYSHARE.cdrfnumber" : "TBLCDSLPHYSICALTODEMAT.cdrfnumber";
            StringBuilder strdemat = null;
            StringBuilder strauth = null;
            try
            {
                strdemat = new StringBuilder();
                strauth = new StringBuilder();


                // The name range applies only when lbAlpha is set and both ends are non-blank. The
                // non-short-circuit & evaluates every operand, which works because
                // IsNullOrWhiteSpace accepts null, and Trim is reached only once both are known
                // non-blank. Bounds compare as strings, so a range from A to C takes Abc and Bzz
                // but not Cat.
                if (!string.IsNullOrWhiteSpace(lcFromClientName) & !string.IsNullOrWhiteSpace(lcToClientName) & lbAlpha)
                {
                    // The parenthesis opened here is closed by the next append, grouping both
                    // bounds into one condition. The values sit inside quotes, hence
                    // EscapeSqlText.
                    lcFilterString = lcFilterString + string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", EscapeSqlText(lcFromClientName.Trim()));
                    lcFilterString = lcFilterString + string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", EscapeSqlText(lcToClientName.Trim()));

                }

                if (!string.IsNullOrWhiteSpace(lcFromClientCode) & !string.IsNullOrWhiteSpace(lcToClientCode) & lbCode)
                {
                    // Client codes are escaped but, unlike the names, not trimmed, so a code typed
                    // with a trailing space is compared with that space included.
                    lcFilterString = lcFilterString + string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSqlText(lcFromClientCode));
                    lcFilterString = lcFilterString + string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSqlText(lcToClientCode));
                }

                // With lbNone the list is inserted unquoted right after IN, so RequireSqlLiterals
                // demands the whole parenthesised list, for example ('1201','1202'). A bare '1201'
                // without parentheses throws.
                if (!string.IsNullOrWhiteSpace(lcUdsClient) & lbNone)
                {
                    lcFilterString = lcFilterString + string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ",
                                                                    RequireSqlLiterals(lcUdsClient, true, true));
                }

                // Both DRN ends are needed, otherwise no DRN filter is added. Each end must be a
                // single literal, numeric like 100 or quoted like '00100', and is compared with
                // the column after trimming both sides.
                if (!string.IsNullOrWhiteSpace(lcDrnFrom) && !string.IsNullOrWhiteSpace(lcDrnTo))
                {
                    lcFilterString = lcFilterString +
                             string.Format(" And (Rtrim(ltrim({1})) >= {0} ",
                                            RequireSqlLiterals(lcDrnFrom, false, false), lcDrnColumn);
                    lcFilterString = lcFilterString +
                                     string.Format(" And Rtrim(ltrim({1})) <= {0} )", RequireSqlLiterals(lcDrnTo, false, false), lcDrnColumn);

                }

                // Add DRF No

                if(!string.IsNullOrWhiteSpace(vDrfNo))
                {
                    // vDrfNo may be a comma-separated list without parentheses, because the format
                    // supplies them: 'D1','D2' becomes And column in ('D1','D2'). A non-blank DRF
                    // number also removes the date window in the TBLCDSLPHYSICALTODEMAT branch,
                    // but not in the CDSL-rejection branch.
                    lcFilterString = lcFilterString +
                                     string.Format(" And {1} in ({0})  ",
                                                   RequireSqlLiterals(vDrfNo, true, false), lcDrfColumn);
                }

                // The match on "Digital" is exact and case-sensitive. Because
                // tblcdslclbackoffdetails is outer-joined, this predicate also drops clients with
                // no back-office row, whose cDigitalStatus is then null.
                if (vReportoutput == "Digital")
                {
                    lcFilterString = lcFilterString + string.Format(" And tblcdslclbackoffdetails.cDigitalStatus = 'Y' ");
                }


                if (vIsBranchlogin)
                {
                    // The IN subquery opens its parenthesis here and closes it only at the end of
                    // the next append, so the two appends must stay together. The union takes the
                    // operator's branches from tblCdslInetuser for the financial year and their
                    // sub-branches from TBLCDSLIESUBBRANCH where Callowdplogin is 'Y'.
                    lcFilterString = lcFilterString +
                      string.Format(
                          " and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), lnFirmNumber, EscapeSqlText(vUsername));
                    lcFilterString = lcFilterString +
                      string.Format(
                          " union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlText(vUsername));
                }


                // lnSortOrder 0 sorts by client name and then BO id; any other value puts BO id
                // first. The date and ISIN tie-breakers use the table of the chosen branch.
                if (!Isrejectedbycdsl)
                {
                    if (lnSortOrder == 0)
                    {
                        lcSortString = string.Format(" order by TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientboid,TBLCDSLPHYSICALTODEMAT.dclosedate,TBLCDSLPHYSICALTODEMAT.cisincode ");
                    }
                    else
                    {
                        lcSortString = string.Format(" order by TBLCDSLCLMAST.cClientboid,TBLCDSLCLMAST.cClientname,TBLCDSLPHYSICALTODEMAT.dclosedate,TBLCDSLPHYSICALTODEMAT.cisincode ");
                    }
                }
                else
                {
                    if (lnSortOrder == 0)
                    {
                        lcSortString = string.Format(" order by TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientboid,TBLCDSLDEMATREJECT.dentrydate,TBLCDSLDEMATREJECT.cisincode ");
                    }
                    else
                    {
                        lcSortString = string.Format(" order by TBLCDSLCLMAST.cClientboid,TBLCDSLCLMAST.cClientname,TBLCDSLDEMATREJECT.dentrydate,TBLCDSLDEMATREJECT.cisincode ");
                    }
                }





                // Request-level query: each TBLCDSLPHYSICALTODEMAT row is joined to client master,
                // details, branch, company and RTA. The (+) outer joins to rejection reasons,
                // ISIN, holder names, back-office details and the reject log let those columns be
                // null.
                if (!Isrejectedbycdsl)
                {
                    strdemat.AppendLine(" select TBLCDSLCOMPANY.ndpid,TBLCDSLPHYSICALTODEMAT.ndematrequestnumber,TBLCDSLPHYSICALTODEMAT.nrtaid, ");
                    // Rejected quantity uses Nrecdqty unless it is null or zero. With Nrecdqty 0
                    // and Ndematrejectedqty 50 the result is 50; with Nrecdqty 40 it is 40
                    // whatever the rejected figure.
                    strdemat.AppendLine(" TBLCDSLPHYSICALTODEMAT.ndematreqqty,TBLCDSLPHYSICALTODEMAT.ndematacceptedqty,case when nvl(TBLCDSLPHYSICALTODEMAT.Nrecdqty,0)=0 then TBLCDSLPHYSICALTODEMAT.Ndematrejectedqty else TBLCDSLPHYSICALTODEMAT.Nrecdqty end as ndematrejectedqty, ");
                    strdemat.AppendLine(" TBLCDSLPHYSICALTODEMAT.cisincode,TBLCDSLPHYSICALTODEMAT.nageingperiod,  ");
                    strdemat.AppendLine(" TBLCDSLPHYSICALTODEMAT.cdrfnumber,TBLCDSLPHYSICALTODEMAT.cdematpendingstatus,TBLCDSLPHYSICALTODEMAT.cdrnstatus, ");
                    strdemat.AppendLine(" TBLCDSLPHYSICALTODEMAT.crejectioncode,TBLCDSLPHYSICALTODEMAT.dlastupdate,TBLCDSLPHYSICALTODEMAT.ddrnsetupdate, ");
                    strdemat.AppendLine(" TBLCDSLPHYSICALTODEMAT.nnoofcertificates,TBLCDSLPHYSICALTODEMAT.csecuritydescription, ");
                    if (vIsrejectiondate)
                    {
                        // With vIsrejectiondate, the dclosedate column shows the rejection remark
                        // date when one exists and otherwise the close date. The same switch
                        // chooses the date filter further down.
                        strdemat.AppendLine(" case when TBLCDSLPHYSICALTODEMAT.Drejremarkdate is null then  TBLCDSLPHYSICALTODEMAT.dclosedate else TBLCDSLPHYSICALTODEMAT.Drejremarkdate end as dclosedate, ");
                    }
                    else
                    {
                        strdemat.AppendLine(" TBLCDSLPHYSICALTODEMAT.dclosedate  as dclosedate, ");
                    }
                    // The log remark is added after ' , ' only when it is non-blank. Otherwise the
                    // CASE yields null, which Oracle's || treats as empty, leaving just the
                    // trimmed request remark.
                    strdemat.AppendLine(" trim(TBLCDSLPHYSICALTODEMAT.cremarks)||(case when nvl(TBLCDSLDEMATREJECTLOG.Cremarks,' ')<>' ' then  ' , '||trim(TBLCDSLDEMATREJECTLOG.Cremarks) ||' ' end ) as cremarks, ");
                    strdemat.AppendLine(" TBLCDSLPHYTODEMATREJCODE.cRejectionReason,TBLCDSLCLMAST.cClientboid,TBLCDSLCLMAST.cDpInternalreferenceno,TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientstatus,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,'')) as CCLIENTADDRESS1, ");
                    // In Oracle '' is null and DECODE matches null to null. A missing city
                    // therefore yields 'Pin : ' plus the pincode, while city PUNE with pin 411001
                    // yields 'Pune, Pin : 411001'.
                    strdemat.AppendLine(" initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2,'')) as CCLIENTADDRESS2 , initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3,'')) as CCLIENTADDRESS3,initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY,initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,  decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,'')  AS cclientcityPin, ");
                    strdemat.AppendLine(" nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELEPHONENO, ");
                    strdemat.AppendLine(" nvl(TBLCDSLCLDETAILS.cclientfaxno,' ') as cclientfaxno,   initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry, TBLCDSLISIN.CISINSHORTNAME, ");
                    strdemat.AppendLine(" ' ' as ccustomerstatus,TBLCDSLCLMAST.nFirmnumber,TBLCDSLRTAMAST.cRtafirstname,tblcdslbrmast.cbranchcode,tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.cemailaddress,  ");
                    // Each holder name is its five parts joined by single spaces and trimmed only
                    // at the ends, so a missing middle name leaves two adjacent spaces inside the
                    // result.
                    strdemat.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '') || ' ' || ");
                    strdemat.AppendLine("      nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '') || ' ' || ");
                    strdemat.AppendLine("       nvl(TBLCDSLCUSTSTHOLDER.cshlastname, '')) as cClientShName, ");
                    strdemat.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '') || ' ' || ");
                    strdemat.AppendLine("      nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '') || ' ' || ");
                    strdemat.AppendLine("       nvl(TBLCDSLCUSTSTHOLDER.cthlastname, '')) as cClientThName,  ");
                    strdemat.AppendLine(" tblcdslcldetails.citpannumber,tblcdslclbackoffdetails.CEMAILADDRESSCC,tblcdslclbackoffdetails.CEMAILADDRESSBCC,tblcdslcldetails.cemailaddress ");
                    strdemat.AppendLine(" from TBLCDSLCOMPANY,TBLCDSLCLMAST,tblcdslbrmast,TBLCDSLCLDETAILS,TBLCDSLISIN,TBLCDSLPHYSICALTODEMAT, TBLCDSLRTAMAST,TBLCDSLPHYTODEMATREJCODE,TBLCDSLCUSTSTHOLDER ,TBLCDSLDEMATREJECTLOG,tblcdslclbackoffdetails ");
                    strdemat.AppendLine(" WHERE   TBLCDSLPHYSICALTODEMAT.cclientboid=TBLCDSLCLMAST.cclientboid ");
                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber  ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber  ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode  ");
                    strdemat.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.CREJECTIONCODE) = trim(TBLCDSLPHYTODEMATREJCODE.CREJECTIONCODE(+))  ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                    strdemat.AppendLine(" And TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber  ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCUSTSTHOLDER.cclientboid(+)  ");
                    strdemat.AppendLine(" And TBLCDSLCLMAST.nfirmnumber=TBLCDSLCUSTSTHOLDER.nfirmnumber(+)  ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.cclientboid = tblcdslclbackoffdetails.cclientboid(+)                               ");
                    strdemat.AppendLine(" And TBLCDSLCLMAST.nfirmnumber = tblcdslclbackoffdetails.nfirmnumber(+)                               ");

                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode=TBLCDSLISIN.cisincode(+)  ");
                    strdemat.AppendLine(" AND  TBLCDSLPHYSICALTODEMAT.NRTAID=TBLCDSLRTAMAST.NRTAID(+)  ");
                    // Drops a request whose trimmed rejection code is '0' or 'DFT' when its
                    // upper-cased pending status is SETUP or CLOSED.
                    strdemat.AppendLine(" and (trim(TBLCDSLPHYSICALTODEMAT.CREJECTIONCODE) not in ('0' ,'DFT') or (trim(upper(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus))<>'SETUP' and trim(upper(TBLCDSLPHYSICALTODEMAT.cdematpendingstatus))<>'CLOSED' ) )  ");
                    // This plain equality, unlike the outer join a few lines above, requires a
                    // matching RTA row. The next line further requires that RTA's status to begin
                    // with 'A'.
                    strdemat.AppendLine(" and  TBLCDSLPHYSICALTODEMAT.NRTAID=TBLCDSLRTAMAST.NRTAID  ");
                    strdemat.AppendLine(" AND substr(TBLCDSLRTAMAST.crtastatus,1,1) ='A'  ");
                    // AppendFormat adds no newline; the next fragment's leading space keeps the
                    // tokens apart. Any fragment that follows an AppendFormat needs its own
                    // leading space.
                    strdemat.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                    // The reject log is outer-joined on client, firm and DRN, so a request with no
                    // log entry still appears. Several log entries for one DRN would repeat the
                    // request row once per entry.
                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLDEMATREJECTLOG.cclientboid(+)  ");
                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLDEMATREJECTLOG.nfirmnumber(+) ");
                    strdemat.AppendLine(" and TBLCDSLPHYSICALTODEMAT.Ndematrequestnumber = TBLCDSLDEMATREJECTLOG.Ndrnnumber(+) ");

                    // The date window applies only when no DRF number is given. With
                    // vIsrejectiondate it filters on the day of DREJREMARKDATE, since trunc drops
                    // the time; otherwise it compares dclosedate with each bound taken at
                    // midnight.
                    if (string.IsNullOrWhiteSpace(vDrfNo))
                    {
                        if (vIsrejectiondate)
                        {
                            // .NET's MM and Oracle's mm both denote the month, so the text is
                            // written and parsed in the same day, month, year order.
                            strdemat.AppendFormat(" and trunc(TBLCDSLPHYSICALTODEMAT.DREJREMARKDATE) >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                            strdemat.AppendFormat(" and trunc(TBLCDSLPHYSICALTODEMAT.DREJREMARKDATE) <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                        }
                        else
                        {
                            strdemat.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                            strdemat.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                        }

                    }

                }
                else
                {

                    // CDSL-rejection query: rows come from TBLCDSLDEMATREJECT, matched to the
                    // physical share record by firm, client and DRF number. Columns are shaped to
                    // the other branch's aliases: the full quantity counts as both requested and
                    // rejected, accepted is 0, and both status columns are the constant 'R'. The
                    // ageing period is the entry-date difference, which Oracle date subtraction
                    // gives in days.
                    strdemat.AppendLine("select TBLCDSLCOMPANY.ndpid,TBLCDSLDEMATREJECT.ndrnnumber as ndematrequestnumber,TBLCDSLISIN.nrtaid, ");
                    strdemat.AppendLine(" TBLCDSLPHYSHARE.nquantity as ndematreqqty,0 as ndematacceptedqty,TBLCDSLPHYSHARE.nquantity as ndematrejectedqty, ");
                    strdemat.AppendLine("TBLCDSLPHYSHARE.cisincode,(TBLCDSLDEMATREJECT.dentrydate-TBLCDSLPHYSHARE.dentrydate)  as nageingperiod,TBLCDSLPHYSHARE.cdrfnumber, ");
                    strdemat.AppendLine("'R' as cdematpendingstatus,'R' as cdrnstatus,to_char(TBLCDSLDEMATREJECT.nrejectioncode) as crejectioncode,TBLCDSLDEMATREJECT.dentrydate as dlastupdate, ");
                    strdemat.AppendLine("TBLCDSLPHYSHARE.dentrydate as ddrnsetupdate,TBLCDSLPHYSHARE.nnoofcertificates,tblcdslisinsectype.csecuritytypedescription as  csecuritydescription, ");
                    // Here cRejectionReason carries the reject record's cerrorcode, not a column
                    // of the joined TBLCDSLPHYTODEMATREJCODE.
                    strdemat.AppendLine("TBLCDSLDEMATREJECT.dentrydate as dclosedate,TBLCDSLDEMATREJECT.cremarks,TBLCDSLDEMATREJECT.cerrorcode as cRejectionReason,TBLCDSLCLMAST.cClientboid, ");
                    strdemat.AppendLine("TBLCDSLCLMAST.cDpInternalreferenceno,TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cClientstatus,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1, '')) as CCLIENTADDRESS1, ");
                    strdemat.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2, '')) as CCLIENTADDRESS2,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3, '')) as CCLIENTADDRESS3,initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY, ");
                    strdemat.AppendLine("initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,decode(nvl(TBLCDSLCLDETAILS.cclientcity, ''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity, ''))) || ', ') ||'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode, '') AS cclientcityPin, ");
                    strdemat.AppendLine("nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO, ' ') as CCLIENTTELEPHONENO,nvl(TBLCDSLCLDETAILS.cclientfaxno, ' ') as cclientfaxno,initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry, ");
                    strdemat.AppendLine("TBLCDSLISIN.CISINSHORTNAME,' '  as ccustomerstatus,TBLCDSLCLMAST.nFirmnumber,TBLCDSLRTAMAST.cRtafirstname,tblcdslbrmast.cbranchcode, ");
                    strdemat.AppendLine("tblcdslbrmast.cbranchname,TBLCDSLCLDETAILS.cemailaddress,trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cshlastname, '')) as cClientShName, ");
                    strdemat.AppendLine("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '') || ' ' ||nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '') || ' ' || nvl(TBLCDSLCUSTSTHOLDER.cthlastname, '')) as cClientThName, ");
                    strdemat.AppendLine(" tblcdslcldetails.citpannumber,tblcdslclbackoffdetails.CEMAILADDRESSCC,tblcdslclbackoffdetails.CEMAILADDRESSBCC,tblcdslcldetails.cemailaddress ");

                    strdemat.AppendLine(" from TBLCDSLCOMPANY,TBLCDSLCLMAST,tblcdslbrmast,TBLCDSLCLDETAILS,TBLCDSLISIN,TBLCDSLPHYSHARE,TBLCDSLDEMATREJECT,TBLCDSLRTAMAST,TBLCDSLPHYTODEMATREJCODE,TBLCDSLCUSTSTHOLDER,tblcdslclbackoffdetails,tblcdslisinsectype ");
                    strdemat.AppendLine(" WHERE TBLCDSLDEMATREJECT.cclientboid = TBLCDSLCLMAST.cclientboid                               ");
                    strdemat.AppendLine(" and TBLCDSLDEMATREJECT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                                ");
                    strdemat.AppendLine(" and TBLCDSLDEMATREJECT.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber                               ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber                                     ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode                                     ");
                    // The numeric rejection code is matched to dpcdsl.valnum of the trimmed
                    // character code. The next line keeps only code rows whose first character has
                    // ASCII 48 to 57, the digits '0' to '9'. As a plain condition on an
                    // outer-joined table, it also drops reject rows with no matching code row.
                    strdemat.AppendLine(" and(TBLCDSLDEMATREJECT.nREJECTIONCODE) = dpcdsl.valnum(trim(TBLCDSLPHYTODEMATREJCODE.cREJECTIONCODE(+)))  ");
                    strdemat.AppendLine(" and ascii(substr(TBLCDSLPHYTODEMATREJCODE.cREJECTIONCODE, 1, 1)) between 48 and 57 ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid(+)                               ");
                    strdemat.AppendLine(" And TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+)                               ");
                    strdemat.AppendLine(" and TBLCDSLCLMAST.cclientboid = tblcdslclbackoffdetails.cclientboid(+)                               ");
                    strdemat.AppendLine(" And TBLCDSLCLMAST.nfirmnumber = tblcdslclbackoffdetails.nfirmnumber(+)                               ");

                    strdemat.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)                            ");
                    strdemat.AppendLine(" And TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)                            ");
                    strdemat.AppendLine(" and TBLCDSLDEMATREJECT.nfirmnumber=TBLCDSLPHYSHARE.nfirmnumber                                ");
                    strdemat.AppendLine(" and TBLCDSLDEMATREJECT.cclientboid=TBLCDSLPHYSHARE.cclientboid                                ");
                    strdemat.AppendLine(" and TBLCDSLDEMATREJECT.cdrfnumber=TBLCDSLPHYSHARE.cdrfnumber                                  ");
                    // Lines starting with -- are SQL comments inside the query text. They stay
                    // inert only because AppendLine ends them with a newline; built with Append or
                    // AppendFormat, they would comment out whatever follows.
                    strdemat.AppendLine(" -- and TBLCDSLDEMATREJECT.ndrnnumber>0                                                     ");
                    strdemat.AppendLine(" and TBLCDSLDEMATREJECT.cisincode = TBLCDSLISIN.cisincode(+)                                   ");
                    strdemat.AppendLine(" and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+)                    ");
                    strdemat.AppendLine(" AND TBLCDSLISIN.NRTAID = TBLCDSLRTAMAST.NRTAID(+)                                             ");
                    strdemat.AppendLine(" --AND TBLCDSLRTAMAST.CRTASTATUS = 'A'                                                     ");
                    // Unlike the other branch, this window on dentrydate always applies, whether
                    // or not a DRF number is given, and vIsrejectiondate has no effect on it.
                    strdemat.AppendFormat(" and TBLCDSLDEMATREJECT.nfirmnumber = {0} ", lnFirmNumber);
                    strdemat.AppendFormat(" and TBLCDSLDEMATREJECT.dentrydate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    strdemat.AppendFormat(" and TBLCDSLDEMATREJECT.dentrydate <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                }

                // Filters are appended after the branch's own WHERE conditions because every
                // filter fragment begins with And, and the sort string must come last.
                if (!string.IsNullOrWhiteSpace(lcFilterString))
                {
                    strdemat.AppendLine(lcFilterString);
                }
                strdemat.AppendLine(lcSortString);

                // These appends use AppendFormat even without arguments, so a literal brace added
                // to this text would throw a FormatException. nreportcode 2 restricts the join to
                // that report's TBLCDSLREPORT rows.
                strauth.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                strauth.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                strauth.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                strauth.AppendFormat(" and TBLCDSLREPORT.nreportcode=2 ");

                // Each lcQueryList pairs SQL text with the table name it is loaded under; the main
                // query is added before the signatory query.
                List<lcQueryList> llstQuery = new List<lcQueryList>();
                lcQueryList lobjMain;
                lobjMain = new lcQueryList();

                lcQueryList lobjAuth;
                lobjAuth = new lcQueryList();


                lobjMain.lcQuery = strdemat.ToString();
                lobjMain.lcTableName = "TblMain";



                lobjAuth.lcQuery = strauth.ToString();
                lobjAuth.lcTableName = "TblAuthSign";





                llstQuery.Add(lobjMain);
                llstQuery.Add(lobjAuth);



                // loDataSet is not assigned in this method, so the value returned below is
                // whatever that member holds after ExecuteQueryUsingThread has run.
                ExecuteQueryUsingThread(llstQuery);

                // On success lcErrorMessage holds 'OK - ' plus the main query. With lbReturnError,
                // the main query is appended a second time together with the signatory query.
                lcErrorMessage = "OK - " + strdemat.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strdemat.ToString() + Environment.NewLine + strauth.ToString();

                }



                return loDataSet;
            }
            catch (Exception ex)
            {
                // Only the stack trace is kept, not the exception message, so for example the
                // 'Invalid filter value.' text from RequireSqlLiterals does not reach the caller.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }

        /// <summary>
        /// Returns distinct clients with a TBLCDSLPHYSICALTODEMAT request that is set up, meaning
        /// cdrnstatus 'S' or pending status 'Setup', and whose setup date is inside the range. Each
        /// row gives firm, BO id, name, branch, family and group codes and DP status description.
        /// The ISIN join is inner, so requests whose ISIN is absent from TBLCDSLISIN are skipped;
        /// the DP status is outer-joined and may be null.
        /// </summary>
        public DataTable GetBoSingleClientDematSetupLetter(
            long lnFirmNumber, DateTime ldDateFrom, DateTime ldToDate,
            bool vIsBranchlogin,
               string vFinancialyear,
               string vUsername,
            ref string lcErrorMessage)
        {
            StringBuilder lsb = null;

            try
            {
                lsb = new StringBuilder();


                lsb.AppendLine(" select distinct TBLCDSLPHYSICALTODEMAT.nfirmnumber as nfirmnumber, ");
                lsb.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName, ");
                lsb.AppendLine(" TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription ");
                lsb.AppendLine(" from TBLCDSLCLMAST, TBLCDSLPHYSICALTODEMAT, TBLCDSLISIN,TBLCDSLDPSTATUS ");
                lsb.AppendLine(" where TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode ");
                lsb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lsb.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lsb.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                lsb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", lnFirmNumber);
                // 'Setup' is compared case-sensitively here, unlike the upper-cased SETUP test in
                // the rejection query.
                lsb.AppendLine(" and (TBLCDSLPHYSICALTODEMAT.cdrnstatus = 'S' or TBLCDSLPHYSICALTODEMAT.cdematpendingstatus = 'Setup') ");
                lsb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.ddrnsetupdate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                lsb.AppendFormat(" and TBLCDSLPHYSICALTODEMAT.ddrnsetupdate <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
               
                // Same branch restriction as in GetDematClientRejectionData: the parenthesis
                // opened in the first append closes in the second.
                if (vIsBranchlogin)
                {
                    lsb.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), lnFirmNumber, EscapeSqlText(vUsername));
                    lsb.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlText(vUsername));
                }

                    // 'OK' is set before the query runs. If ExecuteDataTable throws, the catch
                    // replaces it with the stack trace and null is returned.
                    lcErrorMessage = "OK";

                    return ExecuteDataTable(lsb.ToString());


            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;

            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal: O'Brien
        /// becomes O''Brien. Null is passed through, and string.Format then renders it as empty
        /// text.
        /// </summary>
        private static string EscapeSqlText(string lcValue)
        {
            return lcValue == null ? lcValue : lcValue.Replace("'", "''");
        }

        /// <summary>
        /// Returns lcValue unchanged when it consists only of SQL literals, and throws
        /// ArgumentException otherwise, null included. A literal is either a single-quoted string
        /// with inner quotes doubled or an optionally signed integer with an optional decimal part,
        /// so '12', 'O''B' and -3.5 pass while 1e3 and abc fail. lbList allows further literals
        /// after commas.
        /// </summary>
        private static string RequireSqlLiterals(string lcValue, bool lbList, bool lbEnclosed)
        {
            const string lcLiteral = @"(?:'(?:[^']|'')*'|[+-]?[0-9]+(?:\.[0-9]+)?)";
            string lcBody = lcLiteral + (lbList ? @"(?:\s*,\s*" + lcLiteral + ")*" : string.Empty);
            // lbEnclosed requires one pair of parentheses around the whole body: with it (1)
            // passes and 1 fails, without it the reverse. Whitespace is allowed around the body. ^
            // anchors the start because Multiline is not set, and \z the true end.
            string lcPattern = lbEnclosed ? @"^\s*\(\s*" + lcBody + @"\s*\)\s*\z" : @"^\s*" + lcBody + @"\s*\z";
            if (lcValue == null || !Regex.IsMatch(lcValue, lcPattern))
            {
                throw new ArgumentException("Invalid filter value.");
            }
            return lcValue;
        }
    }
}
