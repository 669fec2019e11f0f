/*
 * Builds and runs the client holding report against Oracle. The method first collects the caller's
 * filters into one SQL fragment, MainWhereCondition. That fragment is spliced into the client
 * address query built here and is also passed to Clientholdingquery, which writes the two holding
 * statements, so both sides filter the same clients. The chosen sort order likewise produces a
 * qualified ORDER BY for the address query and an unqualified one, lsHoldingQueryOptn2, for the
 * holding query. All query texts then go as string parameters to a stored procedure whose five
 * cursors are loaded into named DataSet tables. QuoteSqlText and QuoteSqlTextList escape user text
 * for the inline literals.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region Client Holding Report
        /// <summary>
        /// Returns a DataSet that is filled only when vcHoldnm is "HoldingNew" and
        /// vREPORTOUTPUTTYPE is one of Preview, PDF, Digital, Email, Screen or Print; for any other
        /// combination it returns an empty DataSet. On success lcErrorMessage holds "OK" followed
        /// by the holding query text. On failure it holds the stack trace, and the exception is
        /// rethrown.
        /// </summary>
        public DataSet GetClientHoldingReport(int vFirmnumber, DateTime vFROMDATE, DateTime vMARKETDATE, string vBRANCHCODE, string vGROUPCODE,
            string vFROMFAMILYCODE, string vTOFAMILYCODE, string vFROMCLIENTNAME, string vTOCLIENTNAME, bool vALPHA, string vFROMCLIENTID,
            string vTOCLIENTID, bool vCODE, string vUDSClients, bool vNONE, bool vSHOWVALUATION, bool vShowPledgeHolding, bool vExcludeDigital, bool vIncludeDigital,
        bool vIsDigitalBounceMail, DateTime? vDigitalBounceMailFromDate, DateTime? vDigitalBounceMailToDate, string vFinancialYear,
        bool vExcludeEasy, bool vIncludeEasy, bool vExcludePoa, bool vIncludePoa, bool vIsBranchLogin, string vUserName, string vcHoldnm, bool vIsPermanentAddress, bool vIsNoholding,
        int vSORTORDER, int vEXCHANGEID, string vREPORTOUTPUTTYPE, bool vIsClientList, string vcgetlastclrate, string vcgetfacevalue, bool vIsnewrate,
        ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try so the catch can read the holding builders and the finally
            // can dispose the command.
            DataSet dsMainReportDataSet = null;
            DbCommand MainCommandwrapper = null;
            // Each filter below appends a fragment that starts with "And", so the finished string
            // can follow any existing WHERE predicate unchanged.
            string MainWhereCondition = string.Empty;
            StringBuilder lsClientAddress = null;
            string lsHoldingQueryOptn2 = null;
            StringBuilder lsClientQuery1st = null;
            StringBuilder lsClientQuery2nd = null;
            StringBuilder lsLedgerquery = null;
            string lsreportnote = string.Empty;
            StringBuilder lsclientaddress2 = null;
            // Spliced into the FROM list between TBLCDSLCLDETAILS and TBLCDSLCLIENTPOA and also
            // passed to Clientholdingquery; both assignments in this method set it to a single
            // space.
            string vDigitalje = string.Empty;
            try
            {
                DateTime repstart = DateTime.Now;
                dsMainReportDataSet = new DataSet();
                /* Where Condition Start Here ------------------------------------ */
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    // QuoteSqlText doubles single quotes, so a code such as O'K becomes O''K
                    // inside the quoted literal.
                    MainWhereCondition += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", QuoteSqlText(vBRANCHCODE));
                }
                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    MainWhereCondition += string.Format(" And TBLCDSLCLMAST.CGROUPCODE = '{0}' ", QuoteSqlText(vGROUPCODE));
                }
                // The non-short-circuit & still needs both bounds to be non-blank; a single bound
                // adds no condition. Both bounds are inclusive and compared as strings, so "F10"
                // to "F20" also keeps "F100".
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    MainWhereCondition += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", QuoteSqlText(vFROMFAMILYCODE));
                    MainWhereCondition += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", QuoteSqlText(vTOFAMILYCODE));
                }
                // The name range applies only when vALPHA is set. Both names are trimmed before
                // quoting and compared by the database's string ordering.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME) & vALPHA == true)
                {
                    MainWhereCondition += string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", QuoteSqlText(vFROMCLIENTNAME.Trim()));
                    MainWhereCondition += string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", QuoteSqlText(vTOCLIENTNAME.Trim()));
                }
                // The BO id range applies only when vCODE is set, and both ends are inclusive.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID) & vCODE == true)
                {
                    MainWhereCondition += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", QuoteSqlText(vFROMCLIENTID));
                    MainWhereCondition += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", QuoteSqlText(vTOCLIENTID));
                }
                if (!string.IsNullOrWhiteSpace(vUDSClients))
                {
                    // QuoteSqlTextList rebuilds the caller's list as a quoted IN list, so "(A1,
                    // B2)" becomes ('A1','B2').
                    MainWhereCondition += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", QuoteSqlTextList(vUDSClients));
                }

                // For Digital output the digital-status filter is forced to 'Y' and the
                // exclude/include flags are ignored. For other outputs the two flags are
                // independent, and each one that is set adds its own condition.
                if (vREPORTOUTPUTTYPE == "Digital")
                {
                    MainWhereCondition += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";

                }
                else
                {
                    if (vExcludeDigital)
                    {
                        MainWhereCondition += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'N' ";

                    }
                    if (vIncludeDigital)
                    {
                        MainWhereCondition += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                    }

                }


                vDigitalje = " ";
                // Applied only when the flag is set and both dates are present. It keeps clients
                // with a CL-Holding digital report for the given financial year, nstatus other
                // than 2, and a send date between the two dates inclusive. trunc drops the time
                // part, and the dd/MM/yyyy text matches the to_date mask.
                if (vIsDigitalBounceMail == true && vDigitalBounceMailFromDate != null && vDigitalBounceMailToDate != null)
                {
                    MainWhereCondition += string.Format(" AND  exists (select 'x' from TBLCDSLDIGITALREPORTS where  (trunc(TBLCDSLDIGITALREPORTS.DEMAILSENDDATE)>=to_date('{0}','dd/mm/yyyy')  and trunc(TBLCDSLDIGITALREPORTS.DEMAILSENDDATE)<=to_date('{1}','dd/mm/yyyy')) and TBLCDSLDIGITALREPORTS.cfinancialyear='{2}' and TBLCDSLDIGITALREPORTS.nstatus<>2 and  TBLCDSLDIGITALREPORTS.CFILETYPE='CL-Holding' and TBLCDSLCLMAST.cclientboid=TBLCDSLDIGITALREPORTS.CCLIENTCODE  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLDIGITALREPORTS.nfirmnumber  ) ", string.Format("{0:dd/MM/yyyy}", vDigitalBounceMailFromDate), string.Format("{0:dd/MM/yyyy}", vDigitalBounceMailToDate), QuoteSqlText(vFinancialYear));

                    vDigitalje = " ";
                }

                if (vExcludeEasy)
                {
                    // Excluding keeps clients where both columns are 'N'; including, below, keeps
                    // clients where either column is 'Y'.
                    MainWhereCondition += " And  (TBLCDSLCLBACKOFFDETAILS.cEasiFacility='N' and TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement='N' ) ";

                }
                if (vIncludeEasy)
                {
                    MainWhereCondition += " And  (TBLCDSLCLBACKOFFDETAILS.cEasiFacility = 'Y' or TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement = 'Y') ";
                }
                if (vExcludePoa)
                {
                    // tbltemp is the per-client POA alias defined in the address query below, so
                    // any query that embeds this fragment needs that alias. nvl treats a client
                    // with no tbltemp row as 'N'.
                    MainWhereCondition += " and nvl(tbltemp.cClientPOA,'N') = 'N' ";

                }
                if (vIncludePoa)
                {
                    MainWhereCondition += " and tbltemp.cClientPOA = 'Y' ";
                }

                if (vIsBranchLogin)
                {
                    // Limits clients to branches listed for this operator, firm and financial
                    // year, unioned with sub-branches that allow DP login. The parenthesis opened
                    // here closes at the end of the next append, so the two appends must stay
                    // together and in this order.
                    MainWhereCondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ",
                        QuoteSqlText(vFinancialYear), vFirmnumber, QuoteSqlText(vUserName));
                    MainWhereCondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, QuoteSqlText(vUserName));



                }

                // Always added: it hides clients that the hide table lists for this user.
                MainWhereCondition += string.Format(" and not exists (select 'x' from TBLCDSLCLMASTHide where TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLMASTHide.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLMASTHide.cclientboid and  TBLCDSLCLMASTHide.Cuser = '{0}' ) ", QuoteSqlText(vUserName));
                /* Query Start Here -------------------------------------------- */
                lsClientAddress = new StringBuilder();

                lsLedgerquery = new StringBuilder();

                lsclientaddress2 = new StringBuilder();


                // Only "HoldingNew" builds and runs queries. Any other value falls through to the
                // return, so the DataSet stays empty and lcErrorMessage is left as the caller
                // passed it.
                if (vcHoldnm == "HoldingNew")
                {

                    lsClientAddress.AppendLine("select ");
                    lsClientAddress.AppendLine("TBLCDSLCLMAST.NFIRMNUMBER AS NFIRMNUMBER,TBLCDSLCLMAST.cclientboid as cclientboid, initcap(tblcdslbrmast.cbranchname) AS cbranchname, ");
                    lsClientAddress.AppendLine("TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME, initcap(TBLCDSLCLMAST.cclientname) AS CCLIENTNAME,TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE, ");

                    if (vIsPermanentAddress)
                    {
                        lsClientAddress.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
                        lsClientAddress.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
                        lsClientAddress.AppendLine(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
                        // With city Pune and pin 411001 this gives "Pune, Pin : 411001"; with no
                        // city it gives only "Pin : 411001".
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,'')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,''))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,''))) AS cclientcityPin, ");
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");

                        // Joins state, country, city and pin in that order. For example, state
                        // Goa, country India, city Panaji and pin 403001 give "Goa, India, Panaji,
                        // Pin : 403001".
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");

                        // The correspondence branch shows "Tel No." and "Fax :" parts; the
                        // permanent branch shows only the permanent fax.
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) ,   decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
                    }
                    else
                    {
                        // Without the permanent option, only the correspondence columns are read.
                        lsClientAddress.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
                        lsClientAddress.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
                        lsClientAddress.AppendLine("(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
                        lsClientAddress.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");

                    }


                    lsClientAddress.AppendLine("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                    // Second and third holder names are joined from suffix, title, first, middle
                    // and last name with spaces. Oracle skips NULL parts in ||, and the outer trim
                    // strips only the leading and trailing blanks, so missing middle parts can
                    // leave double spaces.
                    lsClientAddress.AppendLine("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,' ')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,' ')))  as cClientShName,");
                    lsClientAddress.AppendLine("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,' '))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,' '))) as cClientThName, ");
                    // A blank placeholder; the status text is returned as cCustomerSubStatus on
                    // the next line.
                    lsClientAddress.AppendLine(" ' ' as ccustomerstatus, ");

                    lsClientAddress.AppendLine("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                    lsClientAddress.AppendLine("TBLCDSLDPSTATUS.cdpstatusdescription , ");
                    lsClientAddress.AppendLine(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
                    // translate turns commas into semicolons, so each address list comes back
                    // semicolon-separated; an empty value becomes a single space.
                    lsClientAddress.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC   ");// FOR cclientemailaddress 
                    // Uses comma joins; the outer joins are expressed with (+) in the WHERE clause
                    // below.
                    lsClientAddress.AppendFormat("from TBLCDSLCLMAST, tblcdslbrmast, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCLDETAILS,{0}  TBLCDSLCLIENTPOA, TBLCDSLCUSTSTHOLDER,TBLCDSLFAMILY, ", vDigitalje);

                    // Collapses the sub-status table to one row per code by taking the max status,
                    // so the outer join cannot duplicate a client.
                    lsClientAddress.AppendLine("  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY,   ");

                    // tbltemp gives one row per firm and client. max over the decode is 'Y' when a
                    // matching POA holder row exists, and clients with no tbltemp row read as 'N'
                    // through the nvl in the select list.
                    lsClientAddress.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                    lsClientAddress.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                    lsClientAddress.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                    lsClientAddress.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                    // The firm restriction inside tbltemp is added only when vFirmnumber is
                    // positive.
                    if (vFirmnumber > 0)
                        lsClientAddress.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                    lsClientAddress.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");

                    lsClientAddress.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                    lsClientAddress.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp  ");
                    // Drops client rows whose internal reference number equals their BO id.
                    lsClientAddress.AppendLine("where TBLCDSLCLMAST.cdpinternalreferenceno != TBLCDSLCLMAST.cclientboid ");
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode    ");
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber   ");

                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode    ");
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber    ");
                    lsClientAddress.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");

                    // The (+) joins keep a client even when holder, back-office, details or POA
                    // rows are missing.
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");

                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");

                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");

                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTPOA.nfirmnumber (+) ");
                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTPOA.cclientboid (+) ");

                    lsClientAddress.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                    lsClientAddress.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");

                    lsClientAddress.AppendLine("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                    lsClientAddress.AppendLine("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");

                    lsClientAddress.AppendFormat("and TBLCDSLCLDETAILS.nfirmnumber = {0} ", vFirmnumber);
                    lsClientAddress.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                    lsClientAddress.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");

                    // Unless no-holding clients are wanted, a client is kept only if it has a
                    // holding-date row on vFROMDATE and its account was open on that date, meaning
                    // it has no closing date or closes on or after it.
                    if (!vIsNoholding)
                    {
                        lsClientAddress.AppendLine("and  exists(select 'X' from TBLCDSLCLHOLDINGDATESNEW,TBLCDSLCLDETAILS where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber= " + vFirmnumber);
                        lsClientAddress.AppendFormat("and TBLCDSLCLHOLDINGDATESNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy')   ", vFROMDATE.Date.ToString("dd/MM/yyyy"));
                        lsClientAddress.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                        lsClientAddress.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                        lsClientAddress.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                        lsClientAddress.AppendLine("and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber  ");
                        lsClientAddress.AppendFormat("and (TBLCDSLCLDETAILS.daccountclosingdate is null or TBLCDSLCLDETAILS.daccountclosingdate>=TO_DATE('{0}', 'dd/MM/yyyy')) ) ", vFROMDATE.Date.ToString("dd/MM/yyyy"));

                    }

                    if (vIsPermanentAddress)
                    {
                        lsClientAddress.AppendLine(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
                    }

                    if (!string.IsNullOrWhiteSpace(MainWhereCondition))
                    {
                        // The shared filters go after the fixed join predicates; because each
                        // fragment starts with "And", they chain directly.
                        lsClientAddress.AppendLine(MainWhereCondition);
                    }



                    // Each case sets the address ORDER BY on qualified columns and the matching
                    // holding ORDER BY on column aliases, so both result sets sort alike. For
                    // example, 3 sorts by branch name, then client name, then BO id. Unlisted
                    // values sort like 0.
                    switch (vSORTORDER)
                    {
                        case 0:
                            lsClientAddress.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cclientboid ";
                            break;
                        case 1:
                            lsClientAddress.AppendFormat(" Order By TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cclientname, cclientboid ";
                            break;
                        case 2:
                            lsClientAddress.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cbranchname, cclientboid ";
                            break;
                        case 3:
                            lsClientAddress.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cbranchname, cclientname, cclientboid ";
                            break;
                        case 4:
                            lsClientAddress.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cclientpincode, cclientboid ";
                            break;
                        case 5:
                            lsClientAddress.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cclientpincode, cclientname, cclientboid ";
                            break;
                        case 6:
                            lsClientAddress.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cclientpincode, cbranchname, cclientboid ";
                            break;
                        case 7:
                            lsClientAddress.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cclientpincode, cbranchname, cclientname, cclientboid ";
                            break;
                        default:
                            lsClientAddress.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                            lsHoldingQueryOptn2 = " Order By  cclientboid ";
                            break;
                    }

                    lsClientQuery1st = new StringBuilder();
                    lsClientQuery2nd = new StringBuilder();

                    // Clientholdingquery fills the two builders with the holding statements. It
                    // receives the same where fragment and alias ORDER BY, and the market date is
                    // formatted with the invariant culture.
                    Clientholdingquery(lsClientQuery1st, lsClientQuery2nd, vSHOWVALUATION, vDigitalje, vFirmnumber, vMARKETDATE.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), vFROMDATE.Date.ToString("dd/MM/yyyy"), vEXCHANGEID, vREPORTOUTPUTTYPE, vShowPledgeHolding, vIsNoholding, vIsPermanentAddress,
                           MainWhereCondition, lsHoldingQueryOptn2, "HoldingNew", vFinancialYear, vFROMDATE.Date.ToString("dd/MM/yyyy"), false, " ", " ", false, 0.00, " ", " ", vcgetfacevalue, vcgetlastclrate, vIsnewrate);


                    // The ledger input is a single constant row from dual with zero balance and
                    // POA 'N'.
                    lsLedgerquery.AppendFormat("Select {0} as nfirmnumber,' ' as cAccountcode, 0 AS nBal ,'N' as cClientPOA ", vFirmnumber);
                    lsLedgerquery.AppendFormat(" From dual ");
                    // The note query reads the notes with ncode 1 for this firm.
                    lsreportnote = "select * from tblcdslnotes where ncode=1 and nfirmnumber=" + vFirmnumber;


                    // With the client-list option, the fifth input reuses the address builder
                    // itself; otherwise it is a single placeholder row with nfirmnumber -1 and
                    // blank columns.
                    if (vIsClientList == true)

                        lsclientaddress2 = lsClientAddress;

                    else
                    {
                        lsclientaddress2.AppendLine("select -1 as nfirmnumber, ' ' as cclientboid,' ' as cbranchname,' ' as cfamilyname,");
                        lsclientaddress2.AppendLine("' ' as cfamilycode, ' ' as cclientname, ' ' as cbranchcode,");
                        lsclientaddress2.AppendLine("' ' as cemailaddress, ' ' as cclientaddress1,");
                        lsclientaddress2.AppendLine("' ' as cclientaddress2, ' ' as cclientaddress3,");
                        lsclientaddress2.AppendLine("' ' as cldclientcode,' ' as cclientcitypin,' ' as cclientstatecountry,");
                        lsclientaddress2.AppendLine("' ' as cclientphonefaxno, ' ' as cclientshname, ' ' as cclientthname,");
                        lsclientaddress2.AppendLine("' ' as ccustomerstatus, ' ' as ccustomersubstatus, ' '  AS cdpstatusdescription,'N' as cclientpoa,' ' as cguardianname ,' ' as ccustomercategory  from dual ");
                    }

                    // The procedure receives every query as text and returns five ref cursors.
                    MainCommandwrapper = OraConnection.GetStoredProcCommand("dpcdsl.pk_executequeryutils.sp_getclientholdingquery");
                    // For these outputs both address inputs get the placeholder row, so only the
                    // holding, ledger and note queries return real data. Output types outside both
                    // branches add no parameters and load nothing, yet lcErrorMessage still
                    // becomes "OK".
                    if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "PDF" || vREPORTOUTPUTTYPE == "Digital" || vREPORTOUTPUTTYPE == "Email")
                    {
                        StringBuilder lsclientaddress = new StringBuilder();
                        lsclientaddress.AppendLine("select -1 as nfirmnumber, ' ' as cclientboid,' ' as cbranchname,' ' as cfamilyname,");
                        lsclientaddress.AppendLine("' ' as cfamilycode, ' ' as cclientname, ' ' as cbranchcode,");
                        lsclientaddress.AppendLine("' ' as cemailaddress, ' ' as cclientaddress1,");
                        lsclientaddress.AppendLine("' ' as cclientaddress2, ' ' as cclientaddress3,");
                        lsclientaddress.AppendLine("' ' as cldclientcode,' ' as cclientcitypin,' ' as cclientstatecountry,");
                        lsclientaddress.AppendLine("' ' as cclientphonefaxno, ' ' as cclientshname, ' ' as cclientthname,");
                        lsclientaddress.AppendLine("' ' as ccustomerstatus, ' ' as ccustomersubstatus, ' '  AS cdpstatusdescription,'N' as cclientpoa,' ' as cguardianname ,' ' as ccustomercategory  from dual ");

                        OraConnection.AddInParameter(MainCommandwrapper, "infirmnumber", DbType.Int64, vFirmnumber);
                        OraConnection.AddInParameter(MainCommandwrapper, "icclientaddr", DbType.String, lsclientaddress);
                        OraConnection.AddInParameter(MainCommandwrapper, "icholdingsql1", DbType.String, lsClientQuery1st.ToString());
                        OraConnection.AddInParameter(MainCommandwrapper, "icholdingsql2", DbType.String, lsClientQuery2nd);
                        OraConnection.AddInParameter(MainCommandwrapper, "icclientledger", DbType.String, lsLedgerquery);
                        OraConnection.AddInParameter(MainCommandwrapper, "icreportnote", DbType.String, lsreportnote);
                        OraConnection.AddInParameter(MainCommandwrapper, "icclientaddr", DbType.String, lsclientaddress);
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_first_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_second_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_third_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_fourth_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_fifth_table");

                        // The names map in order to the five cursors, for example the second
                        // cursor becomes TblClientHolding.
                        string[] lsTableNameArray = new string[] { "TblAdress", "TblClientHolding", "TBLCDSLLEDGER", "TBLCDSLREPORTNote", "TblClientList" };

                        OraConnection.LoadDataSet(MainCommandwrapper, dsMainReportDataSet, lsTableNameArray);
                    }
                    else if (vREPORTOUTPUTTYPE == "Screen" || vREPORTOUTPUTTYPE == "Print")
                    {
                        // For Screen and Print, the first address input is the full address query,
                        // and the second is either that same query or the placeholder, depending
                        // on vIsClientList.
                        OraConnection.AddInParameter(MainCommandwrapper, "infirmnumber", DbType.Int64, vFirmnumber);
                        OraConnection.AddInParameter(MainCommandwrapper, "icclientaddr", DbType.String, lsClientAddress);
                        OraConnection.AddInParameter(MainCommandwrapper, "icholdingsql1", DbType.String, lsClientQuery1st.ToString());
                        OraConnection.AddInParameter(MainCommandwrapper, "icholdingsql2", DbType.String, lsClientQuery2nd);
                        OraConnection.AddInParameter(MainCommandwrapper, "icclientledger", DbType.String, lsLedgerquery);
                        OraConnection.AddInParameter(MainCommandwrapper, "icreportnote", DbType.String, lsreportnote);
                        OraConnection.AddInParameter(MainCommandwrapper, "icclientaddr", DbType.String, lsclientaddress2);

                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_first_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_second_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_third_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_fourth_table");
                        DALDatabase.AddCursor(MainCommandwrapper, "cur_out_fifth_table");
                        string[] lsTableNameArray = new string[] { "TblAdress", "TblClientHolding", "TBLCDSLLEDGER", "TBLCDSLREPORTNote" , "TblClientList" };
                        OraConnection.LoadDataSet(MainCommandwrapper, dsMainReportDataSet, lsTableNameArray);
                    }

                    // The success text is "OK" followed directly by both holding statements, with
                    // no separator.
                    lcErrorMessage = "OK" + lsClientQuery1st.ToString() + lsClientQuery2nd.ToString();
                }
            }
            catch (Exception ex)
            {
                // Records the stack trace, not the message. lcErrorMessage is passed by ref, so
                // the caller can read it even though the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lsClientQuery1st.ToString() + lsClientQuery2nd.ToString();
                }

                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Runs only after the stored procedure command was created. It disposes the
                // command, sets OraConnection to null and clears the query locals.
                if (MainCommandwrapper != null)
                {
                    MainCommandwrapper.Dispose();
                    MainCommandwrapper = null;
                    OraConnection = null;

                    MainWhereCondition = string.Empty;
                    lsClientAddress = null;
                    lsHoldingQueryOptn2 = null;
                    lsClientQuery1st = null;
                    lsClientQuery2nd = null;
                    lsLedgerquery = null;
                    lsreportnote = string.Empty;
                    lsclientaddress2 = null;
                    vDigitalje = string.Empty;
                }
            }
            // The DataSet is empty when no query branch ran.
            return dsMainReportDataSet;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal, so abc'd becomes
        /// abc''d. A null value stays null, which string.Format renders as empty text.
        /// </summary>
        private static string QuoteSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds a comma list as a quoted SQL IN list. It trims the text, strips one enclosing
        /// pair of parentheses, splits on commas outside single quotes, drops whitespace outside
        /// quotes, and quotes each item again. For example, "(A1, 'O''Hara', B 2)" becomes
        /// ('A1','O''Hara','B2'). It calls Trim on the input, so it needs a non-null value; the
        /// caller passes only non-blank text.
        /// </summary>
        private static string QuoteSqlTextList(string value)
        {
            string text = value.Trim();
            if (text.StartsWith("(") && text.EndsWith(")"))
                text = text.Substring(1, text.Length - 2);
            List<string> items = new List<string>();
            StringBuilder current = new StringBuilder();
            bool inQuote = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                {
                    // Inside a quoted item, a doubled quote yields one literal quote and skips the
                    // second character. Any other quote toggles quoted mode, so an unclosed quote
                    // keeps the rest of the text, commas included, in one item.
                    if (inQuote && i + 1 < text.Length && text[i + 1] == '\'')
                    {
                        current.Append('\'');
                        i++;
                    }
                    else
                        inQuote = !inQuote;
                }
                else if (c == ',' && !inQuote)
                {
                    // A comma outside quotes ends the current item, so a trailing comma produces
                    // an empty item that is quoted as ''.
                    items.Add(current.ToString());
                    current.Clear();
                }
                else if (inQuote || !char.IsWhiteSpace(c))
                    current.Append(c);
            }
            // The last item is added after the loop, so n unquoted commas always give n+1 items.
            items.Add(current.ToString());
            // Each item is escaped again with QuoteSqlText before it is wrapped in quotes, so
            // quotes that were unescaped during parsing are doubled once more.
            return "(" + string.Join(",", items.Select(item => "'" + QuoteSqlText(item) + "'")) + ")";
        }

        #endregion
    }
}
