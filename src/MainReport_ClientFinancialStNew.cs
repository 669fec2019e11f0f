/*
 * Builds and runs the Oracle queries for a client financial statement report covering one firm,
 * financial year and date range. GetClientFinancialStReport first turns the optional branch,
 * group, family, client-name, client-code, UDS-list, digital-status and branch-login filters into
 * SQL fragments. Typed values pass through SqlLiteral and SqlInList on the way in. It then builds
 * an address query that joins each account with relevant ledger rows to its client details, and
 * has ClientFinancialStquery fill a second builder, tagged TBLCDSLLEDGER, from the same fragments.
 * For the six listed output types both queries go together to ExecuteQueryUsingThread and
 * loDataSet is returned; a failure records the stack trace in lcErrorMessage and is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns loDataSet after handing an address query and a ledger query to
        /// ExecuteQueryUsingThread. A range filter applies only when both of its ends are given.
        /// Name ranges also need vALPHA and code ranges need vCODE. On success lcErrorMessage
        /// becomes "OK" for the listed output types. For any other output type no query is executed
        /// here and the message is left as passed in.
        /// </summary>
        public DataSet GetClientFinancialStReport(int vFirmnumber, DateTime vDFROMDATE, DateTime vDTODATE, string vFinancialyear, bool vIsIncludeGeneralAc, string vBRANCHCODE, string vGROUPCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE, string vFROMCLIENTNAME, string vTOCLIENTNAME, bool vALPHA, string vFROMCLIENTID, string vTOCLIENTID, bool vCODE, string vUDSClients, bool vNONE, bool vExcludeDigital, bool vIncludeDigital, int vSORTORDER, string vREPORTOUTPUTTYPE, string vBranchLogin, string vLoginName, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // lcWhereGroup collects client-level filters and is appended to clmain and to both
            // halves of the ledger CTE.
            string lcWhereGroup = string.Empty;
            // lcWhereDpType holds the digital-status and branch-login filters. In the ledger CTE
            // it sits inside the cdpaccount = 'Y' test, so it never narrows N, R or D accounts.
            string lcWhereDpType = string.Empty;
            // lcWhereBranch tests the ledger row's own branch code and is appended only to the
            // ledger CTE, never to clmain.
            string lcWhereBranch = string.Empty;
            StringBuilder lcQuery = null;
            StringBuilder lcTableQuery = null;

            string lcBeneficiary = string.Empty;
            string lcHolderDetails = string.Empty;
            try
            {
                lcQuery = new StringBuilder();
                lcTableQuery = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcWhereBranch += string.Format(" and TBLCDSLLEDGER.Cbranchcode = '{0}' ", SqlLiteral(vBRANCHCODE.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    lcWhereGroup += string.Format(" And TBLCDSLCLMAST.cgroupcode = '{0}' ", SqlLiteral(vGROUPCODE.Trim()));
                }

                // The single & evaluates both checks. Bounds compare as strings, so the range 'F1'
                // to 'F9' also takes in 'F10', because '1' sorts before '9'.
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    lcWhereGroup += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", SqlLiteral(vFROMFAMILYCODE.Trim()));
                    lcWhereGroup += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", SqlLiteral(vTOFAMILYCODE.Trim()));
                }

                // The name range tests the general account's caccountname, not the client master's
                // name.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME) & vALPHA == true)
                {
                    lcWhereGroup += string.Format(" And ( (TBLCDSLGENERALACCT.caccountname) >= '{0}' ", SqlLiteral(vFROMCLIENTNAME.Trim()));
                    lcWhereGroup += string.Format(" And  (TBLCDSLGENERALACCT.caccountname) <= '{0}' )", SqlLiteral(vTOCLIENTNAME.Trim()));
                }
                // Unlike the other bounds, the client IDs are escaped but not trimmed, so any
                // surrounding spaces stay inside the compared literal.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID) & vCODE == true)
                {
                    lcWhereGroup += string.Format(" And (TBLCDSLGENERALACCT.caccountcode >= '{0}' ", SqlLiteral(vFROMCLIENTID));
                    lcWhereGroup += string.Format(" And TBLCDSLGENERALACCT.caccountcode <= '{0}' )", SqlLiteral(vTOCLIENTID));
                }
                // vUDSClients is a comma-separated code list, optionally parenthesised and quoted,
                // which SqlInList rebuilds as a quoted IN list.
                if (!string.IsNullOrWhiteSpace(vUDSClients))
                {
                    lcWhereGroup += string.Format(" And  TBLCDSLGENERALACCT.caccountcode in {0} ", SqlInList(vUDSClients));
                }
                // If both digital flags are true, both conditions are appended and cDigitalStatus
                // would have to be 'N' and 'Y' at once, so no DP account matches.
                if (vExcludeDigital == true)
                {
                    lcWhereDpType += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'N' ";
                }
                if (vIncludeDigital == true)
                {
                    lcWhereDpType += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                }
                // Branch login limits accounts to branches the operator holds in tblCdslInetuser
                // for this year and firm, plus sub-branches flagged Callowdplogin = 'Y'. The
                // parenthesis opened here is closed by the next fragment, so the two appends must
                // stay together.
                if (vBranchLogin == "Y")
                {
                    lcWhereDpType += string.Format(" and TBLCDSLGENERALACCT.cBranchCode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", SqlLiteral(vFinancialyear), vFirmnumber, SqlLiteral(vLoginName));
                    lcWhereDpType += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, SqlLiteral(vLoginName));
                }

                // clmain yields one row per firm account, carrying the formatted client name,
                // address, contact, status, category and e-mail fields.
                lcQuery.AppendFormat(" with clmain as ");
                lcQuery.AppendFormat(" ( select TBLCDSLGENERALACCT.nfirmnumber,TBLCDSLGENERALACCT.caccountcode as cClientBoId, ");
                lcQuery.AppendFormat("  initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname, ");
                lcQuery.AppendFormat("  TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, TBLCDSLFAMILY.cfamilyname AS CFAMILYname,  ");
                lcQuery.AppendFormat("  TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,  ");
                lcQuery.AppendFormat("  (nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1,   ");
                lcQuery.AppendFormat("  (nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2,    ");
                lcQuery.AppendFormat("  (nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, nvl(TBLCDSLCLDETAILS.CITPANNUMBER,' ') as cClientItPan,  ");
                // Oracle treats '' and a trimmed all-blank value as NULL, and decode matches NULL
                // against the '' argument, so an empty city drops its comma: city Springfield with
                // pin 12345 gives 'Springfield, Pin : 12345', and no city gives 'Pin : 12345'.
                lcQuery.AppendFormat("  decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin,  ");
                lcQuery.AppendFormat("  decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry,  ");
                // Holder names join suffix, title, first, middle and last with single spaces. A
                // missing part still leaves its separator, so interior double spaces such as 'Mr
                // A' can appear, and the outer trim only clears the ends.
                lcQuery.AppendFormat("  decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin,   decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO ,   TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,' '))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,' ')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,' ')))  as cClientShName,  ");
                lcQuery.AppendFormat("  trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,' '))) as cClientThName, ");
                lcQuery.AppendFormat("  ' ' as ccustomerstatus, ");
                lcQuery.AppendFormat("  TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus,  ");
                lcQuery.AppendFormat("  TBLCDSLDPSTATUS.cdpstatusdescription , ' ' as cguardianname , ");
                lcQuery.AppendFormat("  TBLCDSLCUSTCATEGORY.ccustomercategory as ccustomercategory, ");
                // translate swaps each comma for a semicolon, so a comma-separated address list
                // comes out semicolon-separated.
                lcQuery.AppendFormat("  nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS, ");
                lcQuery.AppendFormat("  nVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC, ");
                lcQuery.AppendFormat("  NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC  ");

                // The sub-status subquery keeps one row per ccustomersubstatuscode (the max
                // status), so the outer join to it cannot multiply a client's row.
                lcQuery.AppendFormat("  from  TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLDETAILS,tblcdslbrmast,TBLCDSLFAMILY,TBLCDSLGENERALACCT,TBLCDSLCUSTSTHOLDER, (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY "); 
                // (+) marks the optional side of an Oracle outer join. The branch, family and
                // DP-status joins carry no (+), so an account reaches clmain only when its client
                // master row matches a branch, a family in the same branch, and a status.
                lcQuery.AppendFormat("  where   TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) and  TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+)  and  TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber  and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber  ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+)  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid(+)  ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+)  ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid(+)  ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)  ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)  ");
                lcQuery.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                lcQuery.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus  ");
                lcQuery.AppendFormat("  and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+)  ");
                // The group and DP-type fragments follow the firm filter, and each fragment starts
                // with its own And.
                lcQuery.AppendFormat("  and TBLCDSLGENERALACCT.nfirmnumber={0} ", vFirmnumber);
                if (!string.IsNullOrWhiteSpace(lcWhereGroup))
                {
                    lcQuery.AppendFormat("{0}", lcWhereGroup);
                }
                if (!string.IsNullOrWhiteSpace(lcWhereDpType))
                {
                    lcQuery.AppendFormat("{0}", lcWhereDpType);
                }
                lcQuery.AppendFormat("  ) ,  ");
                // ledger lists the distinct firm and account pairs with ledger rows that matter
                // for the period, built as two selects joined by union all.
                lcQuery.AppendFormat("  ledger  as  ");
                lcQuery.AppendFormat("  ( Select distinct TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.caccountcode as cClientBoId ");
                lcQuery.AppendFormat("  From TBLCDSLLEDGER,TBLCDSLGENERALACCT,TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLMAST,tblcdslparameter  ");
                // .NET's dd/MM/yyyy turns / into the current culture's date separator. Oracle's
                // to_date then reads the text with dd/mm/yyyy.
                lcQuery.AppendFormat("  Where dledgerdate>=to_date('{0}','dd/mm/yyyy') ", vDFROMDATE.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("  and  dledgerdate<= to_date('{0}','dd/mm/yyyy') ", vDTODATE.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("  and  TBLCDSLLEDGER.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                lcQuery.AppendFormat("  and  TBLCDSLLEDGER.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber and  ");
                // With vIsIncludeGeneralAc, accounts with cdpaccount N, R or D qualify alongside
                // the 16-character DP accounts; otherwise only the 'Y' accounts do. lcWhereDpType
                // is inlined inside the DP branch.
                if (vIsIncludeGeneralAc)
                {
                    lcQuery.AppendFormat("   ((TBLCDSLGENERALACCT.cdpaccount = 'Y' and length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) or TBLCDSLGENERALACCT.cdpaccount in ('N', 'R','D')) and ", lcWhereDpType);

                }
                else
                {
                    lcQuery.AppendFormat("    ((TBLCDSLGENERALACCT.cdpaccount = 'Y' and length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) ) and ", lcWhereDpType);

                }

                lcQuery.AppendFormat("  TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLBACKOFFDETAILS.cclientboid(+) ");
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+) ");
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+) ");
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+) ");
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.nfirmnumber=  {0} ", vFirmnumber);
                lcQuery.AppendFormat("  and  TBLCDSLLEDGER.cfinancialyear =  '{0}'  ", SqlLiteral(vFinancialyear));
                lcQuery.AppendFormat("   and TBLCDSLGENERALACCT.nfirmnumber=tblcdslparameter.nfirmnumber  ");
                if (!string.IsNullOrWhiteSpace(lcWhereGroup))
                {
                    lcQuery.AppendFormat("{0}", lcWhereGroup);
                }
                if (!string.IsNullOrWhiteSpace(lcWhereBranch))
                {
                    lcQuery.AppendFormat("{0}", lcWhereBranch);
                }
                // The second half takes rows dated before the from-date other than entry code 1,
                // plus every entry-code-1 row of the year whatever its date. Both halves also
                // require the same cfinancialyear.
                lcQuery.AppendFormat("  union all select  distinct TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.caccountcode as cClientBoId ");
                lcQuery.AppendFormat("  FROM TBLCDSLLEDGER,TBLCDSLGENERALACCT,TBLCDSLCLBACKOFFDETAILS,TBLCDSLCLMAST,tblcdslparameter   ");
                lcQuery.AppendFormat("  WHERE  ((TBLCDSLLEDGER.DLEDGERDATE<to_date('{0}','dd/mm/yyyy')  and nentrycode<>1 ) or ( nentrycode=1 and TBLCDSLLEDGER.cfinancialyear='{1}' )) ", vDFROMDATE.ToString("dd/MM/yyyy"), SqlLiteral(vFinancialyear));
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.nfirmnumber={0}  and  ", vFirmnumber);
                // This repeats the account-type choice of the first half, so the two blocks must
                // change together.
                if (vIsIncludeGeneralAc)
                {
                    lcQuery.AppendFormat(" ((TBLCDSLGENERALACCT.cdpaccount = 'Y' and length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) or TBLCDSLGENERALACCT.cdpaccount in ('N', 'R','D')) and ", lcWhereDpType);

                }
                else
                {
                    lcQuery.AppendFormat(" ((TBLCDSLGENERALACCT.cdpaccount = 'Y' and length(trim(TBLCDSLGENERALACCT.caccountcode)) = 16 {0} ) ) and ", lcWhereDpType);
                }
                lcQuery.AppendFormat("  TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLBACKOFFDETAILS.cclientboid(+) ");
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+) ");
                lcQuery.AppendFormat("  and  TBLCDSLLEDGER.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                lcQuery.AppendFormat("  and  TBLCDSLLEDGER.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber ");
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.caccountcode = TBLCDSLCLMAST.cclientboid(+) ");
                lcQuery.AppendFormat("  and  TBLCDSLGENERALACCT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber(+)  ");
                lcQuery.AppendFormat("  and  TBLCDSLLEDGER.cfinancialyear = '{0}'  ", SqlLiteral(vFinancialyear));
                lcQuery.AppendFormat("   and TBLCDSLGENERALACCT.nfirmnumber=tblcdslparameter.nfirmnumber  ");
                if (!string.IsNullOrWhiteSpace(lcWhereGroup))
                {
                    lcQuery.AppendFormat("{0}", lcWhereGroup);
                }
                if (!string.IsNullOrWhiteSpace(lcWhereBranch))
                {
                    lcQuery.AppendFormat("{0}", lcWhereBranch);
                }

                // group by and distinct apply to this second select only. Pairs found in both
                // halves survive union all and are collapsed by the outer select distinct.
                lcQuery.AppendFormat("  group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.caccountcode ");
                lcQuery.AppendFormat("  Order by cClientBoId  )  ");

                // ledger drives the final select and clmain is outer-joined. An account with
                // ledger rows but no clmain row therefore still appears, with ' ' in the
                // nvl-wrapped client fields.
                lcQuery.AppendFormat("  select distinct ledger.nfirmnumber, ledger.cclientboid, clmain.cclientname, clmain.cbranchname, ");
                lcQuery.AppendFormat("  nvl(clmain.cfamilycode, ' ') as cfamilycode, nvl(clmain.cfamilyname, ' ') as cfamilyname, ");
                lcQuery.AppendFormat("  nvl(clmain.cbranchcode, ' ') as cbranchcode, nvl(clmain.cclientaddress1, ' ') as cclientaddress1, ");
                lcQuery.AppendFormat("  nvl(clmain.cclientaddress2, ' ') as cclientaddress2, ");
                lcQuery.AppendFormat("  nvl(clmain.cclientaddress3, ' ') as cclientaddress3, ");
                lcQuery.AppendFormat("  nvl(clmain.cclientcitypin, ' ') as cclientcitypin, ");
                lcQuery.AppendFormat("  nvl(clmain.cclientstatecountry, ' ') as cclientstatecountry,nvl(clmain.cClientItPan,' ') as cITPanNumber, ");
                lcQuery.AppendFormat("  nvl(clmain.cclientstatecountrypin, ' ') as cclientstatecountrypin, ");
                lcQuery.AppendFormat("  nvl(clmain.cclientphonefaxno, ' ') as cclientphonefaxno, ");
                lcQuery.AppendFormat("  nvl(clmain.cldclientcode, ' ') as cldclientcode, nvl(clmain.cclientshname, ' ') as cclientshname, ");
                lcQuery.AppendFormat("  nvl(clmain.cclientthname, ' ') as cclientthname, ");
                lcQuery.AppendFormat("  nvl(clmain.ccustomerstatus, ' ') as ccustomerstatus, ");
                lcQuery.AppendFormat("  nvl(clmain.ccustomersubstatus, ' ') as ccustomersubstatus, ");
                lcQuery.AppendFormat("  nvl(clmain.cdpstatusdescription, ' ') as cdpstatusdescription, ");
                lcQuery.AppendFormat("  nvl(clmain.cguardianname, ' ') as cguardianname, ");
                lcQuery.AppendFormat("  nvl(clmain.ccustomercategory, ' ') as ccustomercategory, ");
                lcQuery.AppendFormat("  nvl(clmain.cemailaddress, ' ') as cemailaddress, ");
                lcQuery.AppendFormat("  nvl(clmain.cemailaddresscc, ' ') as cemailaddresscc, ");
                lcQuery.AppendFormat("  nvl(clmain.cemailaddressbcc, ' ') as cemailaddressbcc, ");
                lcQuery.AppendFormat("  ' ' as cClientPOA ");
                lcQuery.AppendFormat("  from clmain, ledger ");
                lcQuery.AppendFormat("  where ledger.nfirmnumber = clmain.nfirmnumber(+) ");
                lcQuery.AppendFormat("  and ledger.cclientboid = clmain.cclientboid(+) ");
                // Sort 0 orders by client name, then ID. 1 and any other value order by ID only;
                // for example, vSORTORDER 7 sorts by cclientboid.
                switch (vSORTORDER)
                {
                    case 0:
                        lcQuery.AppendFormat(" Order By cclientname,cclientboid ");
                        break;
                    case 1:
                        lcQuery.AppendFormat(" Order By cclientboid");
                        break;
                    default:
                        lcQuery.AppendFormat(" Order By cclientboid ");
                        break;


                }

                // Both branches pass identical arguments, so ClientFinancialStquery fills
                // lcTableQuery for every output type, and the output type itself is passed
                // through.
                if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "Digital" || vREPORTOUTPUTTYPE == "PDF" || vREPORTOUTPUTTYPE == "Email")
                {
                    ClientFinancialStquery(lcTableQuery, lcWhereDpType, lcWhereGroup, lcWhereBranch, vDFROMDATE.ToString("dd/MM/yyyy"), vDTODATE.ToString("dd/MM/yyyy"), vFinancialyear, vFirmnumber, vSORTORDER, vIsIncludeGeneralAc, 0.00, "FinancialSTNew", vLoginName, vREPORTOUTPUTTYPE);
                }
                else
                {
                    ClientFinancialStquery(lcTableQuery, lcWhereDpType, lcWhereGroup, lcWhereBranch, vDFROMDATE.ToString("dd/MM/yyyy"), vDTODATE.ToString("dd/MM/yyyy"), vFinancialyear, vFirmnumber, vSORTORDER, vIsIncludeGeneralAc, 0.00, "FinancialSTNew", vLoginName, vREPORTOUTPUTTYPE);
                }
                // Only these six output types run queries. Any other value falls through to the
                // final return.
                if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "Print" || vREPORTOUTPUTTYPE == "Screen" || vREPORTOUTPUTTYPE == "Digital" || vREPORTOUTPUTTYPE == "PDF" || vREPORTOUTPUTTYPE == "Email")
                {
                    List<lcQueryList> lcQueries = new List<lcQueryList>();
                    lcQueryList lcAddressList;
                    lcAddressList = new lcQueryList();
                    lcQueryList lcTransaction;
                    lcTransaction = new lcQueryList();
                    // Only Print and Screen run the full address query. The other types put a
                    // one-row placeholder from dual in its slot, so the list keeps two entries in
                    // the same order.
                    if (vREPORTOUTPUTTYPE == "Print" || vREPORTOUTPUTTYPE == "Screen")
                    {
                        lcAddressList.lcQuery = lcQuery.ToString();
                    }
                    else
                    {
                        lcAddressList.lcQuery = "select '1' from dual";
                    }
                    lcAddressList.lcTableName = "TblAdress";
                    lcTransaction.lcQuery = lcTableQuery.ToString();
                    lcTransaction.lcTableName = "TBLCDSLLEDGER";
                    lcQueries.Add(lcAddressList);
                    lcQueries.Add(lcTransaction);
                    // The address entry is queued before the ledger entry, and each carries its
                    // table name alongside its query.
                    ExecuteQueryUsingThread(lcQueries);
                    lcErrorMessage = "OK";
                    if (lbReturnError == true)
                    {
                        // On success the appended text is the table query from
                        // ClientFinancialStquery, not the address query.
                        lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcTableQuery.ToString() + Environment.NewLine ;
                    }
                    return loDataSet;
                }
            }
            catch (Exception ex)
            {
                // The message holds the stack trace rather than ex.Message. Because lcErrorMessage
                // is a ref parameter, the caller still sees it when the exception is rethrown, and
                // throw; keeps the original stack.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    // On failure the appended text is the address query builder's contents.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery;
                }
                throw;

            }
            finally
            {
                lcWhereGroup = string.Empty;
                lcWhereDpType = string.Empty;
                lcWhereBranch = string.Empty;
                lcQuery = null;
                lcTableQuery = null;
                lcBeneficiary = string.Empty;
                lcHolderDetails = string.Empty;
            }

            // This return is reached for output types outside the list above. loDataSet is
            // returned as it stands, without this call running a query.
            return loDataSet;
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside one SQL string literal: it's becomes
        /// it''s. null is returned unchanged. Callers write the surrounding quotes themselves.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds a comma-separated code list as an IN list. One outer pair of parentheses is
        /// removed, each item is trimmed, surrounding quotes and doubled quotes are undone, and
        /// each item is then escaped and quoted afresh: ('A1','B''2', C3) becomes
        /// ('A1','B''2','C3'). The split falls on every comma, so a quoted code containing a comma
        /// becomes two items. value must be non-null; the only caller checks it is not blank.
        /// </summary>
        private static string SqlInList(string value)
        {
            string lcList = value.Trim();
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            List<string> lcItems = new List<string>();
            foreach (string lcItem in lcList.Split(','))
            {
                string lcCode = lcItem.Trim();
                if (lcCode.Length >= 2 && lcCode.StartsWith("'") && lcCode.EndsWith("'"))
                {
                    // Undoing '' before SqlLiteral re-escapes stops quotes being doubled twice:
                    // 'B''2' goes to B'2, then back to B''2.
                    lcCode = lcCode.Substring(1, lcCode.Length - 2).Replace("''", "'");
                }
                lcItems.Add("'" + SqlLiteral(lcCode) + "'");
            }
            return "(" + string.Join(",", lcItems) + ")";
        }
    }
}
