/*
 * Builds the SQL for a depository client transaction-statement report and runs it into named
 * result tables. GetClientTranStReport turns the filter arguments into one shared string of " And
 * ..." conditions. It builds a client/address select that keeps only clients with qualifying
 * transactions or holdings, and adds the chosen sort. It then has ClientTranstquery fill the
 * transaction, join, version and note builders from the same conditions and dates. Finally it
 * hands a list of query/table-name pairs to ExecuteQueryUsingThread. Two static helpers quote user
 * text for these literal-SQL fragments: EscapeSqlText doubles single quotes, and BuildSqlTextList
 * rebuilds a comma-separated client list as a quoted IN list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Control runs in a fixed order: the condition string, the client select and its ORDER BY,
        /// the transaction builders filled by ClientTranstquery, and then one
        /// ExecuteQueryUsingThread call chosen by vREPORTOUTPUTTYPE. The method returns loDataSet
        /// and never assigns it itself. vREPORTOUTPUTTYPE must not be null, because ToString is
        /// called on it. Output types other than Preview, PDF, Digital, Email, Print and Screen
        /// build every query but run none. On failure, lcErrorMessage is set and the exception is
        /// rethrown.
        /// </summary>
        public DataSet GetClientTranStReport(int vFirmnumber
                                                    , DateTime vDFROMDATE
                                                    , DateTime vDTODATE
                                                    , string vFinancialyear
                                                    , string vBRANCHCODE
                                                    , string vGROUPCODE
                                                    , string vFROMFAMILYCODE
                                                    , string vTOFAMILYCODE
                                                    , string vFROMCLIENTNAME
                                                    , string vTOCLIENTNAME
                                                    , bool vALPHA
                                                    , string vFROMCLIENTID
                                                    , string vTOCLIENTID
                                                    , bool vCODE
                                                    , string vUDSClients
                                                    , bool vNONE
                                                    , bool vExcludeDigital
                                                    , bool vIncludeDigital
                                                    , bool vExcludeEasy
                                                    , bool vIncludeEasy
                                                    , string vFromIsin
                                                    , string vToIsin
                                                    , bool vIsPermanentAddress
                                                    , bool vAllHolding
                                                    , bool vIsClientList
                                                    , bool vIsDigitalBounceMail
                                                    , DateTime? vdDigitalBounceMailFromDate
                                                    , DateTime? vdDigitalBounceMailToDate
                                                    , int vSORTORDER
                                                    , string vREPORTOUTPUTTYPE
                                                    , string vBranchLogin
                                                    , string vLoginName
                                                    , string vFormName
                                                    , ref string lcErrorMessage
                                                    , bool lbReturnError = false)
        {

            // The builders are declared before the try so that the finally block can clear them
            // whether the method returns or throws.
            System.Text.StringBuilder loselectqueryString = null;
            System.Text.StringBuilder loCDSLTransQuery = null;
            System.Text.StringBuilder lojoinqueryString = null;
            System.Text.StringBuilder loTblAdversonQuery = null;
            System.Text.StringBuilder loLedgerQuery = null;
            System.Text.StringBuilder loNoteQuery = null;
            System.Text.StringBuilder loMainReportsQuery = null;
            System.Text.StringBuilder loClientListQuery = null;
            System.Text.StringBuilder loPrintClientListQuery = null;
            // Every fragment added here begins with "And", so the whole string can be appended
            // after the activity group in the client select. The same string is also passed
            // unchanged to ClientTranstquery, which lets both queries filter clients the same way.
            string lcReportCondition = string.Empty;

            try
            {
                // Branch and group are exact matches. Each value has its quotes doubled by
                // EscapeSqlText before it goes inside the SQL literal.
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcReportCondition += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlText(vBRANCHCODE));
                }
                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    lcReportCondition += string.Format(" And TBLCDSLCLMAST.cgroupcode = '{0}' ", EscapeSqlText(vGROUPCODE));
                }
                // The family range is applied only when both bounds are non-blank, and both ends
                // are inclusive. If either bound is blank, the family range is dropped entirely.
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    lcReportCondition += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSqlText(vFROMFAMILYCODE));
                    lcReportCondition += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSqlText(vTOFAMILYCODE));
                }
                // The name range also needs vALPHA. The comparison is a plain string comparison:
                // from "A" to "C" keeps "B…" and "C" itself, but drops "CA…", because "CA" sorts
                // after "C".
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME) && vALPHA )
                {
                    lcReportCondition += string.Format(" And (TBLCDSLCLMAST.cClientname >= '{0}' ", EscapeSqlText(vFROMCLIENTNAME));
                    lcReportCondition += string.Format(" And TBLCDSLCLMAST.cClientname <= '{0}' )", EscapeSqlText(vTOCLIENTNAME));
                }
                // The BO ID range needs both bounds and vCODE. Like the name range, it is an
                // inclusive string comparison, so IDs of unequal length compare character by
                // character.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID) && vCODE)
                {
                    lcReportCondition += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSqlText(vFROMCLIENTID));
                    lcReportCondition += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSqlText(vTOCLIENTID));
                }

                // A user-supplied client list becomes an IN list through BuildSqlTextList. For
                // example, "1201, 1305" becomes ('1201','1305').
                if (!string.IsNullOrWhiteSpace(vUDSClients))
                {
                    lcReportCondition += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildSqlTextList(vUDSClients));
                }
               
                // For Digital output, the digital status is forced to 'Y' and both digital flags
                // are ignored. For any other output, each flag adds its own condition, so setting
                // both adds 'N' and 'Y' together and no client can match.
                if (vREPORTOUTPUTTYPE == "Digital")
                {
                    lcReportCondition += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                }
                else
                {
                    if (vExcludeDigital)
                    {
                        lcReportCondition += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'N' ";
                    }
                    if (vIncludeDigital)
                    {
                        lcReportCondition += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                    }
                }

                // A branch login limits clients to two sets of branches joined by a union. The
                // first set is the branches recorded for this operator in tblCdslInetuser for the
                // given year and firm. The second is the sub-branches in TBLCDSLIESUBBRANCH where
                // Callowdplogin is 'Y'.
                if (vBranchLogin == "Y")
                {
                    lcReportCondition += string.Format(@" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vLoginName));
                    lcReportCondition += string.Format(@" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlText(vLoginName));
                }

                // Two copies of the ISIN range are built, one for transaction-history rows and one
                // for holding rows. When either bound is blank, both stay empty and add nothing to
                // the queries they are spliced into.
                string lcIsinCondition = string.Empty;
                string lcIsinConditionHolding = string.Empty;
                if (!string.IsNullOrWhiteSpace(vFromIsin) & !string.IsNullOrWhiteSpace(vToIsin))
                {
                    lcIsinCondition = string.Format(@" and TBLCDSLTRNHISTORYNEW.cisincode>='{0}'  and TBLCDSLTRNHISTORYNEW.cisincode<= '{1}'  ", EscapeSqlText(vFromIsin.Trim()), EscapeSqlText(vToIsin.Trim()));
                    lcIsinConditionHolding = string.Format(@" and  TBLCDSLBOHOLDINGNEW.cisincode>='{0}'  and TBLCDSLBOHOLDINGNEW.cisincode<= '{1}'  ", EscapeSqlText(vFromIsin.Trim()), EscapeSqlText(vToIsin.Trim()));
                }

                // The select list supplies the address block columns that both TblAdress and the
                // client list read in Print and Screen mode.
                loselectqueryString = new System.Text.StringBuilder();
                loselectqueryString.AppendFormat("select TBLCDSLCLMAST.NFIRMNUMBER AS NFIRMNUMBER,TBLCDSLCLMAST.cclientboid as cclientboid, tblcdslbrmast.cbranchname AS cbranchname,initcap(TBLCDSLFAMILY.cfamilyname) as cfamilyname,  ");

                loselectqueryString.AppendFormat("TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,TBLCDSLFAMILY.cfamilyname AS cfamilyname, TBLCDSLCLMAST.cclientname AS CCLIENTNAME,TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE, ");
                loselectqueryString.AppendFormat("nvl(TBLCDSLCLDETAILS.cemailaddress,' ') AS cemailaddress,TBLCDSLCUSTCATEGORY.ccustomercategory, ");

                if (vIsPermanentAddress)
                {
                    loselectqueryString.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress1,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ') ) AS cclientaddress1, ");
                    loselectqueryString.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress2,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,' ') ) AS cclientaddress2, ");
                    loselectqueryString.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress3,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,' ') ) AS cclientaddress3, ");
                    loselectqueryString.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.CPclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientcityPin, ");
                    loselectqueryString.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' ')) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.CPclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))) AS cclientstatecountry, ");
                    loselectqueryString.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO),''),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTFAXNO),''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,   decode(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                }
                else
                {
                    // Without the permanent-address option, the correspondence address is used as
                    // stored. City and pin are combined into "City, Pin : 400001", and a blank
                    // city gives just "Pin : 400001".
                    loselectqueryString.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress1,'') AS cclientaddress1, ");
                    loselectqueryString.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress2,'') AS cclientaddress2, ");
                    loselectqueryString.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress3,'') AS cclientaddress3, ");
                    loselectqueryString.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                    loselectqueryString.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' '))  AS cclientstatecountry, ");
                    loselectqueryString.AppendFormat("decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO),''),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(trim(TBLCDSLCLDETAILS.CCLIENTFAXNO),''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , ");
                }
                loselectqueryString.AppendFormat("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                // The holder names are built by joining suffix, title, first, middle and last name
                // with single spaces. The outer trim removes only leading and trailing spaces. So
                // first "A", a blank middle name and last "B" give "A  B", with two inner spaces.
                loselectqueryString.AppendFormat("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,''))||' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                loselectqueryString.AppendFormat("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,'')) ||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");

                // These constant columns give each row fixed blank values for status, guardian and
                // category alongside the joined data.
                loselectqueryString.AppendFormat(" ' '  as ccustomerstatus, ");
                loselectqueryString.AppendFormat("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                loselectqueryString.AppendFormat("TBLCDSLDPSTATUS.cdpstatusdescription , ");
                // cClientPOA falls back to 'N' when tbltemp has no row for the client. Commas in
                // the CC and BCC addresses are turned into semicolons.
                loselectqueryString.AppendFormat(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA ,' ' as cguardianname , ' ' as ccustomercategory ,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC  ");

                string lcSortQuery = string.Empty;
                // lcDegiBounceQuery stays a single space on every path. Where it is spliced into
                // the FROM list and passed to ClientTranstquery, it adds no table.
                string lcDegiBounceQuery = " ";

                // The bounce-mail filter applies only when the flag is set and a from date is
                // given. It keeps clients that have a TBLCDSLDIGITALREPORTS row of file type
                // CL-TrnStmt, for the same firm and financial year, with nstatus not 2, and a send
                // date between the two dates truncated to the day.
                if (vIsDigitalBounceMail && vdDigitalBounceMailFromDate.HasValue)
                {
                    lcReportCondition = lcReportCondition + string.Format(" AND exists ( select 'X' from TBLCDSLDIGITALREPORTS where  " +
                                        "(trunc(TBLCDSLDIGITALREPORTS.DEMAILSENDDATE)>=to_date('{0}','dd/mm/yyyy') and trunc(TBLCDSLDIGITALREPORTS.DEMAILSENDDATE)<=nvl(to_date('{1}','dd/mm/yyyy'),trunc(TBLCDSLDIGITALREPORTS.DEMAILSENDDATE))) and " +
                                        "TBLCDSLDIGITALREPORTS.cfinancialyear='{2}' and TBLCDSLDIGITALREPORTS.nstatus<>2 and  " +
                                        "TBLCDSLDIGITALREPORTS.CFILETYPE='CL-TrnStmt' and TBLCDSLCLMAST.cclientboid=TBLCDSLDIGITALREPORTS.CCLIENTCODE " +
                                        " and TBLCDSLCLMAST.nfirmnumber=TBLCDSLDIGITALREPORTS.nfirmnumber  ) ", string.Format("{0:dd/MM/yyyy}", vdDigitalBounceMailFromDate), string.Format("{0:dd/MM/yyyy}", vdDigitalBounceMailToDate), EscapeSqlText(vFinancialyear));
                    lcDegiBounceQuery = " ";
                }

                // Exclude-easy keeps clients with both CEASIESTFACILITY and
                // COMITTRANSACTIONSTATEMENT set to 'N'. Include-easy keeps clients with either one
                // set to 'Y'. Setting both flags leaves no client that can match.
                if (vExcludeEasy)
                {
                    lcReportCondition += " And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY ='N' and TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT='N' )  ";
                }

                if (vIncludeEasy)
                {
                    lcReportCondition += " And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY = 'Y' or TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT = 'Y') ";
                }


                // The tables are listed old-style, and the joins are made in the WHERE clause
                // below. Predicates marked (+) are Oracle outer joins.
                loselectqueryString.AppendFormat("from TBLCDSLCLMAST, tblcdslbrmast,TBLCDSLFAMILY, TBLCDSLCLBACKOFFDETAILS,{0}  TBLCDSLCLDETAILS, TBLCDSLCLIENTPOA, TBLCDSLCUSTSTHOLDER, "
                    , lcDegiBounceQuery);
                // Grouping sub-status by code leaves one row per code. Because of that, the outer
                // join to it cannot repeat a client row.
                loselectqueryString.AppendFormat("  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY, ");
                // tbltemp gives one row per firm and client. cClientPOA is 'Y' when a POA holder
                // row with holder '1' or 'FRH' and Cpoastatus 'N' exists. The firm filter inside
                // it is applied only when vFirmnumber is positive.
                loselectqueryString.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                loselectqueryString.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                loselectqueryString.AppendFormat(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                loselectqueryString.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                if (vFirmnumber > 0)
                {
                    loselectqueryString.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                loselectqueryString.AppendFormat(" and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                loselectqueryString.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                loselectqueryString.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");

                // Rows whose cdpinternalreferenceno equals their own cclientboid are excluded.
                loselectqueryString.AppendFormat("where TBLCDSLCLMAST.cdpinternalreferenceno != TBLCDSLCLMAST.cclientboid ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode    ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber    ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode    ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber    ");
                loselectqueryString.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");

                // The outer joins keep a client even when it has no holder, back-office, detail or
                // POA row. The matching columns then come back as NULL.
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTPOA.nfirmnumber (+) ");
                loselectqueryString.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTPOA.cclientboid (+) ");
                loselectqueryString.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                loselectqueryString.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                // The DP status join has no (+), so it is an inner join. A client whose
                // cclientstatus has no TBLCDSLDPSTATUS row is dropped.
                loselectqueryString.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                // This firm filter applies even when vFirmnumber is 0 or negative, unlike the
                // optional one inside tbltemp.
                loselectqueryString.AppendFormat("and TBLCDSLCLDETAILS.nfirmnumber = {0} ", vFirmnumber);

                loselectqueryString.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                loselectqueryString.AppendFormat(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");

                // The opening "(" starts a group that the later " ) " closes. The first member
                // keeps clients with at least one included transaction between the two dates, both
                // inclusive.
                loselectqueryString.AppendFormat(" and  ( exists (select 'X' from TBLCDSLTRNHISTORYNEW,TBLCDSLCLDETAILS where TBLCDSLTRNHISTORYNEW.nfirmnumber= " + vFirmnumber.ToString());
                loselectqueryString.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}', 'dd/MM/yyyy')   ", vDFROMDATE.ToString("dd/MM/yyyy"));
                loselectqueryString.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}', 'dd/MM/yyyy')   ", vDTODATE.ToString("dd/MM/yyyy"));
                loselectqueryString.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' "); // Added on 01022022 
                // Transaction rows are kept when dpcdsl.valnum of the type, with NULL taken as 0,
                // is at least 0 and the type does not begin with '-'. Rows with the exact types
                // '-99' and '-1' are also kept. So '-5' is dropped and '-1' is kept.
                loselectqueryString.AppendFormat(" and (((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1'))  ");
                loselectqueryString.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                loselectqueryString.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                loselectqueryString.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                // The ISIN range, when set, narrows only this transaction check. The holding check
                // below does not use it.
                loselectqueryString.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber {0} ) ", lcIsinCondition);

                // With vAllHolding, the group is widened by "or" to clients that have a positive
                // holding on the holding snapshot date. Because this sits inside the group, it
                // does not bypass the other conditions.
                if (vAllHolding)
                {
                    loselectqueryString.AppendFormat(" or exists (select TBLCDSLBOHOLDINGNEW.* from TBLCDSLBOHOLDINGNEW,TBLCDSLCLDETAILS where TBLCDSLBOHOLDINGNEW.nholdingqty > 0 ");
                    // The snapshot date is the latest holding date before the from date, falling
                    // back to the from date itself. With a from date of 01/04 and holding dates
                    // 15/03 and 31/03, the check uses 31/03.
                    loselectqueryString.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = (select nvl(max(dholdingdate), to_date('{0}', 'dd/mm/yyyy')) ", vDFROMDATE.ToString("dd/MM/yyyy"));
                    loselectqueryString.AppendFormat(" from TBLCDSLCLHOLDINGDATESNEW ");
                    loselectqueryString.AppendFormat("  where dholdingdate < to_date('{0}' , 'dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                    loselectqueryString.AppendFormat("  and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber = {0})  ", vFirmnumber);

                    loselectqueryString.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    loselectqueryString.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    loselectqueryString.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    loselectqueryString.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    loselectqueryString.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0})  ", vFirmnumber);
                }

                // This closes the activity group. Everything appended after it is joined by AND to
                // the whole group, so the "or exists" cannot override those filters.
                loselectqueryString.AppendFormat(" ) ");
                if (vIsPermanentAddress)
                {
                    loselectqueryString.AppendFormat(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                }
                if (vREPORTOUTPUTTYPE == "Digital")
                {
                    // Digital output also requires a non-blank e-mail address on the client detail
                    // row.
                    loselectqueryString.AppendFormat(" and (TBLCDSLCLDETAILS.CEMAILADDRESS is not null and length(trim(TBLCDSLCLDETAILS.CEMAILADDRESS)) > 0) ");
                }

                // final for loq string
                if (!string.IsNullOrWhiteSpace(lcReportCondition))
                {
                    // The shared conditions are added after the activity group and before ORDER
                    // BY, which is the only place they can go in this statement.
                    loselectqueryString.AppendFormat("{0}", lcReportCondition);
                }

                // Every sort order ends with cclientboid, so clients tied on the earlier keys
                // still come out in a fixed order. For example, 3 sorts by branch name, then
                // client name, then BO ID.
                switch (vSORTORDER)
                {
                    case 0:
                        lcSortQuery = " Order By TBLCDSLCLMAST.cclientboid ";
                        break;
                    case 1:
                        lcSortQuery = " Order By TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ";
                        break;
                    case 2:
                        lcSortQuery = " Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ";
                        break;
                    case 3:
                        lcSortQuery = " Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ";
                        break;
                    case 4:
                        lcSortQuery = " Order By TBLCDSLCLMAST.cclientpincode,TBLCDSLCLMAST.cclientboid ";
                        break;
                    case 5:
                        lcSortQuery = " Order By TBLCDSLCLMAST.cclientpincode,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ";
                        break;
                    case 6:
                        lcSortQuery = " Order By TBLCDSLCLMAST.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ";
                        break;
                    case 7:
                        lcSortQuery = " Order By TBLCDSLCLMAST.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ";
                        break;
                    // Any value outside 0 to 7, such as -1 or 9, sorts by BO ID alone, the same as
                    // 0.
                    default:
                        lcSortQuery = " Order By TBLCDSLCLMAST.cclientboid ";
                        break;
                }


                // ORDER BY has to be the last clause, so it is appended only after all conditions.
                loselectqueryString.AppendFormat("{0}", lcSortQuery);


                loCDSLTransQuery = new System.Text.StringBuilder();
                lojoinqueryString = new System.Text.StringBuilder();
                loTblAdversonQuery = new System.Text.StringBuilder();
                loLedgerQuery = new System.Text.StringBuilder();
                loNoteQuery = new System.Text.StringBuilder();

                // Strings are immutable, so this copy keeps the condition exactly as it stands at
                // this point. Both arguments of ClientTranstquery therefore receive the same text.
                string lcExecuteClientCondition = lcReportCondition;

                if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "PDF" || vREPORTOUTPUTTYPE == "Digital" || vREPORTOUTPUTTYPE == "Print" || vREPORTOUTPUTTYPE == "Email")
                {
                    // ClientTranstquery fills the five builders passed in. It gets the shared
                    // condition, the ISIN fragments and dd/MM/yyyy date strings so that its rows
                    // match the clients selected above. A form name of a single space is sent as
                    // "TranNew". An empty or null form name is passed through unchanged.
                    ClientTranstquery(loCDSLTransQuery
                                    , lojoinqueryString
                                    , loTblAdversonQuery
                                    , loLedgerQuery
                                    , loNoteQuery
                                    , vIsPermanentAddress
                                    , lcExecuteClientCondition
                                    , lcReportCondition
                                    , lcDegiBounceQuery
                                    , vFirmnumber
                                    , vDTODATE.ToString("dd/MM/yyyy")
                                    , vDFROMDATE.ToString("dd/MM/yyyy")
                                    , vAllHolding
                                    , lcIsinCondition
                                    , lcIsinConditionHolding
                                    , vIsPermanentAddress
                                    , vFinancialyear
                                    , false
                                    , 0
                                    , " "
                                    , " "
                                    , vREPORTOUTPUTTYPE.ToString()
                                    , vFormName == " " ? "TranNew" : vFormName // for execution time log
                                    , vLoginName);
                }
                else
                {
                    // Screen output, and any output type not listed above, reaches this call with
                    // the same arguments.
                    ClientTranstquery(loCDSLTransQuery
                                    , lojoinqueryString
                                    , loTblAdversonQuery
                                    , loLedgerQuery
                                    , loNoteQuery
                                    , vIsPermanentAddress
                                    , lcExecuteClientCondition
                                    , lcReportCondition
                                    , lcDegiBounceQuery
                                    , vFirmnumber
                                    , vDTODATE.ToString("dd/MM/yyyy")
                                    , vDFROMDATE.ToString("dd/MM/yyyy")
                                    , vAllHolding
                                    , lcIsinCondition
                                    , lcIsinConditionHolding
                                    , vIsPermanentAddress
                                    , vFinancialyear
                                    , false
                                    , 0
                                    , " "
                                    , " "
                                    , vREPORTOUTPUTTYPE.ToString()
                                    , vFormName == " " ? "TranNew" : vFormName // for execution time log
                                    , vLoginName);
                }

                // This constant query never reaches the database here. Its text only follows "OK"
                // in the success message.
                loMainReportsQuery = new System.Text.StringBuilder();
                loMainReportsQuery.AppendFormat("select '1' as s from dual ");

                // The note query reads the ncode 2 notes for this firm.
                string lcSATSNote = "select tblcdslnotes.nfirmnumber  as nfirmnumber,tblcdslnotes.ncode,tblcdslnotes.cnotes1,tblcdslnotes.cnotes2,tblcdslnotes.cnotes3,tblcdslnotes.cnotes4,tblcdslnotes.cnotes5,tblcdslnotes.cnotes6 from tblcdslnotes where ncode=2 and nfirmnumber=" + vFirmnumber.ToString();

                // With vIsClientList, this variable points to the client select builder itself
                // rather than a copy, so both produce the same SQL text. Otherwise it holds a
                // one-row placeholder from dual.
                loPrintClientListQuery = new System.Text.StringBuilder();
                if (vIsClientList)
                {
                    loPrintClientListQuery = loselectqueryString;
                }
                else
                {
                    // The placeholder returns a single blank row whose column names match the
                    // client-list columns, so TblClientList is loaded even when no client list is
                    // wanted.
                    loPrintClientListQuery.AppendFormat("select 0 as nfirmnumber, ' ' as cclientboid,' ' as cbranchname,' ' as cfamilyname, ");
                    loPrintClientListQuery.AppendFormat("' ' as cfamilycode, ' ' as cclientname, ' ' as cbranchcode,");
                    loPrintClientListQuery.AppendFormat("' ' as cemailaddress, ' ' as cclientaddress1,");
                    loPrintClientListQuery.AppendFormat("' ' as cclientaddress2, ' ' as cclientaddress3,");
                    loPrintClientListQuery.AppendFormat("' ' as cldclientcode,' ' as cclientcitypin,' ' as cclientstatecountry,");
                    loPrintClientListQuery.AppendFormat("' ' as cclientphonefaxno, ' ' as cclientshname, ' ' as cclientthname,");
                    loPrintClientListQuery.AppendFormat("' ' as ccustomerstatus, ' ' as ccustomersubstatus, ' '  AS cdpstatusdescription,'N' as cclientpoa,' ' as cguardianname ,' ' as ccustomercategory  from dual ");
                }

                // Print is absent from this list, so Print output uses the block below and can get
                // a real client list.
                if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "PDF" || vREPORTOUTPUTTYPE == "Digital" || vREPORTOUTPUTTYPE == "Email")
                {

                    loClientListQuery = new System.Text.StringBuilder();
                    loClientListQuery.AppendFormat("select 0 as nfirmnumber, ' ' as cclientboid,' ' as cbranchname,' ' as cfamilyname, ");
                    loClientListQuery.AppendFormat("' ' as cfamilycode, ' ' as cclientname, ' ' as cbranchcode,");
                    loClientListQuery.AppendFormat("' ' as cemailaddress, ' ' as cclientaddress1,");
                    loClientListQuery.AppendFormat("' ' as cclientaddress2, ' ' as cclientaddress3,");
                    loClientListQuery.AppendFormat("' ' as cldclientcode,' ' as cclientcitypin,' ' as cclientstatecountry,");
                    loClientListQuery.AppendFormat("' ' as cclientphonefaxno, ' ' as cclientshname, ' ' as cclientthname,");
                    loClientListQuery.AppendFormat("' ' as ccustomerstatus, ' ' as ccustomersubstatus, ' '  AS cdpstatusdescription,'N' as cclientpoa,' ' as cguardianname ,' ' as ccustomercategory  from dual ");
                  
                    List<lcQueryList> lcquerypass = new List<lcQueryList>();
                    lcQueryList loadress = new lcQueryList();
                    lcQueryList lotran = new lcQueryList();
                    lcQueryList loledger = new lcQueryList();
                    lcQueryList loclientList = new lcQueryList();
                    lcQueryList loNote = new lcQueryList();
                    // On these output types, TblAdress is loaded from the one-row placeholder, not
                    // from the client select. Client data then comes only through the transaction
                    // query.
                    loadress.lcQuery = loClientListQuery.ToString();

                    loadress.lcTableName = "TblAdress";
                    // The transaction table is one SQL text made by joining the four builders in
                    // this order. ClientTranstquery must leave them so that the joined text is a
                    // single statement.
                    lotran.lcQuery = loCDSLTransQuery.ToString() + lojoinqueryString.ToString() + loTblAdversonQuery.ToString() + loNoteQuery.ToString();
                    lotran.lcTableName = "TblAllTran";
                    // The ledger table is always a one-row constant.
                    loledger.lcQuery = "select 1 as cno from dual";
                    loledger.lcTableName = "TBLCDSLLEDGER";
                    loNote.lcQuery = lcSATSNote.ToString();
                    loNote.lcTableName = "TBLCDSLREPORTNote";
                    loclientList.lcQuery = loClientListQuery.ToString();
                    loclientList.lcTableName = "TblClientList";

                    // Each entry pairs SQL text with the name of the table it fills. All five
                    // names are always present, whichever output type is chosen.
                    lcquerypass.Add(loadress);
                    lcquerypass.Add(lotran);
                    lcquerypass.Add(loledger);
                    lcquerypass.Add(loNote);
                    lcquerypass.Add(loclientList);
                    // The list is run by ExecuteQueryUsingThread, which is called once per report
                    // request.
                    ExecuteQueryUsingThread(lcquerypass);
                }
                // Print and Screen share this block. Only TblAdress and TblClientList differ from
                // the block above.
                if (vREPORTOUTPUTTYPE == "Print" || vREPORTOUTPUTTYPE == "Screen")
                {
                    List<lcQueryList> lcquerypass = new List<lcQueryList>();
                    lcQueryList loadress = new lcQueryList();
                    lcQueryList lotran = new lcQueryList();
                    lcQueryList loledger = new lcQueryList();
                    lcQueryList loclientList = new lcQueryList();
                    lcQueryList loNote = new lcQueryList();

                    // Here TblAdress holds the real filtered and sorted client select.
                    loadress.lcQuery = loselectqueryString.ToString();
                    loadress.lcTableName = "TblAdress";
                    lotran.lcQuery = loCDSLTransQuery.ToString() + lojoinqueryString.ToString() + loTblAdversonQuery.ToString() + loNoteQuery.ToString();
                    lotran.lcTableName = "TblAllTran";
                    loledger.lcQuery = "select 1 as cno from dual";
                    loledger.lcTableName = "TBLCDSLLEDGER";
                    loNote.lcQuery = lcSATSNote.ToString();
                    loNote.lcTableName = "TBLCDSLREPORTNote";
                    // This holds the client select when vIsClientList is set, and the blank
                    // placeholder row otherwise.
                    loclientList.lcQuery = loPrintClientListQuery.ToString();
                    loclientList.lcTableName = "TblClientList";

                    lcquerypass.Add(loadress);
                    lcquerypass.Add(lotran);
                    lcquerypass.Add(loledger);
                    lcquerypass.Add(loNote);
                    lcquerypass.Add(loclientList);

                    ExecuteQueryUsingThread(lcquerypass);
                }
                // On success, the message starts with "OK", followed by the constant query text.
                lcErrorMessage = "OK" + loMainReportsQuery.ToString();
            }
            catch (Exception ex)
            {
                // The stack trace replaces any earlier message. With lbReturnError, only a "Query
                // : " label is added after it.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + loselectqueryString;
                }
                // The exception is rethrown, so the caller gets both the exception and the error
                // text in lcErrorMessage.
                throw;
            }
            finally
            {
                // This runs on both success and failure, clearing the builder references and the
                // condition string.
                loselectqueryString = null;
                loCDSLTransQuery = null;
                lojoinqueryString = null;
                loTblAdversonQuery = null;
                loLedgerQuery = null;
                loNoteQuery = null;
                loMainReportsQuery = null;
                loClientListQuery = null;
                loPrintClientListQuery = null;

                lcReportCondition = string.Empty;
            }

            // The result is whatever loDataSet holds once the queries have run.
            return loDataSet;
        }

        /// <summary>
        /// Rebuilds a comma-separated list as a quoted Oracle IN list. The caller calls it only
        /// with non-blank text, since Trim runs on the value directly.
        /// </summary>
        private static string BuildSqlTextList(string vValue)
        {
            string lcList = vValue.Trim();
            // One pair of outer parentheses is removed, so "('A','B')" and "'A','B'" give the same
            // result. An input of "()" leaves an empty list and yields ('').
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            // Each item is trimmed. Quotes are removed only when they wrap the whole item, and
            // doubled quotes inside are collapsed. The item is then escaped again and requoted. So
            // 'It''s' goes to It's and back to 'It''s', and O'Neil becomes 'O''Neil'.
            IEnumerable<string> loItems = lcList.Split(',')
                .Select(x => x.Trim())
                .Select(x => x.Length >= 2 && x.StartsWith("'") && x.EndsWith("'") ? x.Substring(1, x.Length - 2).Replace("''", "'") : x)
                .Select(x => "'" + EscapeSqlText(x) + "'");
            // Items are rejoined with plain commas inside parentheses. For example, " 1201 ,
            // '1305' " becomes ('1201','1305').
            return "(" + string.Join(",", loItems) + ")";
        }
    }
}
