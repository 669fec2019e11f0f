/*
 * Builds five SQL texts for a client transaction statement and hands them to one Oracle stored
 * procedure, which returns five ref cursors that are loaded into a single DataSet.
 * GetClientTranStReportZoom first turns the filters into one shared condition string, lcccond.
 * That string is appended to the client list query, passed to ClientTranstquery for the holding
 * and transaction SQL, and appended to the ledger balance query. A fixed notes query and an
 * address query complete the set; the address query is either the client list itself or a one-row
 * placeholder. BuildClientIdInList turns a typed list of client IDs into a quoted SQL IN list.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;


namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns a new DataSet with the tables TblAdress, TblAllTran, TBLCDSLLEDGER,
        /// TBLCDSLREPORTNote and TblClientList, but only when vREPORTOUTPUTTYPE is Preview, Print,
        /// Screen or Digital. For any other value no query runs and the DataSet comes back empty.
        /// lcErrorMessage is set to "OK" on success and to a stack trace on failure, and the
        /// exception is then rethrown.
        /// </summary>
        public DataSet GetClientTranStReportZoom(int vFirmnumber, DateTime vFROMDATE, DateTime vTODATE, string vBRANCHCODE, string vFROMFAMILYCODE, string vTOFAMILYCODE, string vFROMCLIENTNAME, string vTOCLIENTNAME, string vFROMCLIENTID, string vTOCLIENTID, string vUDSClients, bool vExcludeDigital, bool vIncludeDigital, bool vExcludeEasy, bool vIncludeEasy, string vFromIsin, string vToIsin, bool vIsPermanentAddress, bool vAllHolding, bool vIsClientList, string vFinancialYear, int vSORTORDER, string vREPORTOUTPUTTYPE, ref string lcErrorMessage, bool lbReturnError = false)
        {
            DataSet lsdsResults = null;
            DbCommand lcSqlCommand = null;
            // Shared client filter, built as a run of " And ..." fragments so it can be appended
            // after any WHERE clause that already has at least one condition.
            string lcccond = string.Empty;
            StringBuilder lcqrybr = null;
            StringBuilder lcqryclmast = null;
            StringBuilder lcqryclBack = null;
            StringBuilder lcqryclmast1 = null;
            StringBuilder lcqryclBack1 = null;
            StringBuilder lcqry = null;
            StringBuilder lcqryrpt = null;
            string lcrpt = string.Empty;
            StringBuilder lcqrystr = null;
            string lcAllTran = string.Empty;
            try
            {

                lsdsResults = new DataSet();

                #region Condition
                // Every free-text value has its single quotes doubled before it is placed inside a
                // quoted SQL literal, so an input like O'Neil stays one literal.
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    lcccond += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", vBRANCHCODE.Replace("'", "''"));
                }
                // Each range applies only when both ends are non-blank; a single bound adds no
                // filter. Bounds are compared as strings and both ends are included, so family
                // codes "A01" to "A10" also match "A05X".
                if ((!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE)))
                {
                    lcccond += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", vFROMFAMILYCODE.Replace("'", "''"));
                    lcccond += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", vTOFAMILYCODE.Replace("'", "''"));
                }
                if ((!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME)))
                {
                    lcccond += string.Format(" And (TBLCDSLCLMAST.cClientname >= '{0}' ", vFROMCLIENTNAME.Replace("'", "''"));
                    lcccond += string.Format(" And TBLCDSLCLMAST.cClientname <= '{0}' )", vTOCLIENTNAME.Replace("'", "''"));
                }
                if ((!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID)))
                {
                    lcccond += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", vFROMCLIENTID.Replace("'", "''"));
                    lcccond += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", vTOCLIENTID.Replace("'", "''"));
                }
                // vUDSClients is rewritten by BuildClientIdInList, so "A1, 'B2'" becomes the
                // fragment "in ('A1','B2')".
                if (!string.IsNullOrWhiteSpace(vUDSClients))
                {
                    lcccond += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildClientIdInList(vUDSClients));
                }
                // The include and exclude flags are independent. If both digital flags are set,
                // the two conditions require 'N' and 'Y' at once and no client row can match; the
                // same holds for the two easy flags.
                if (vExcludeDigital)
                {
                    lcccond += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'N' ";
                }
                if (vIncludeDigital)
                {
                    lcccond += " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                }
                if (vExcludeEasy)
                {
                    lcccond += " And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY ='N' and TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT='N' )  ";
                }
                if (vIncludeEasy)
                {
                    lcccond += " And  (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY = 'Y' or TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT = 'Y') ";
                }

                // The same ISIN range is built twice, once against the transaction history table
                // and once against the holding table, because each is spliced into a query over a
                // different table. Both stay empty when either bound is blank.
                string lcisin = string.Empty;
                string lcisin1 = string.Empty;
                if (!string.IsNullOrWhiteSpace(vFromIsin) & !string.IsNullOrWhiteSpace(vToIsin))
                {
                    lcisin = string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode>='{0}'  and TBLCDSLTRNHISTORYNEW.cisincode<= '{1}'  ", vFromIsin.Trim().Replace("'", "''"), vToIsin.Trim().Replace("'", "''"));
                    lcisin1 = string.Format(" and  TBLCDSLBOHOLDINGNEW.cisincode>='{0}'  and TBLCDSLBOHOLDINGNEW.cisincode<= '{1}'  ", vFromIsin.Trim().Replace("'", "''"), vToIsin.Trim().Replace("'", "''"));
                }
                #endregion

                #region ClientList
                // Client list query: one row per selected client with branch, family, address,
                // holder names, status and POA flag. Its text is reused for the first and, when
                // vIsClientList is set, the last parameter of the procedure.
                lcqry = new StringBuilder();

                lcqry.AppendFormat("select TBLCDSLCLMAST.NFIRMNUMBER AS NFIRMNUMBER,TBLCDSLCLMAST.cclientboid as cclientboid, tblcdslbrmast.cbranchname AS cbranchname, ");
                lcqry.AppendFormat("TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,TBLCDSLFAMILY.cFamilyNAME, TBLCDSLCLMAST.cclientname AS CCLIENTNAME,TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE, ");
                lcqry.AppendFormat("nvl(TBLCDSLCLDETAILS.cemailaddress,' ') AS cemailaddress, ");

                if (vIsPermanentAddress)
                {
                    lcqry.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress1,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ') ) AS cclientaddress1, ");
                    lcqry.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress2,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,' ') ) AS cclientaddress2, ");
                    lcqry.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',nvl(TBLCDSLCLDETAILS.cclientaddress3,' '),nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,' ') ) AS cclientaddress3, ");
                    // City and pin become "City, Pin : 400001", or just "Pin : 400001" when the
                    // city is null. The state and country column below follows the same pattern.
                    lcqry.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',nvl(TBLCDSLCLDETAILS.cclientcity,' ')||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' '), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','',nvl(TBLCDSLCLDETAILS.CPclientcity,' ')||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.CPclientpincode,' ')) AS cclientcityPin, ");
                    lcqry.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',nvl(TBLCDSLCLDETAILS.cclientstate,' ')||', ')||nvl(TBLCDSLCLDETAILS.cclientcountry,' ') , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',nvl(TBLCDSLCLDETAILS.CPclientstate,' ')||', ')||nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')) AS cclientstatecountry, ");
                    // In the permanent-address case the contact line has a telephone part only
                    // when falling back to the correspondence address; otherwise only the
                    // permanent fax is shown.
                    lcqry.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,''),'','','Tel No. '||nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ')) || decode(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' ')) ,  decode(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,''),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , ");
                }
                else
                {
                    lcqry.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress1,'') AS cclientaddress1, ");
                    lcqry.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress2,'') AS cclientaddress2, ");
                    lcqry.AppendFormat("nvl(TBLCDSLCLDETAILS.cclientaddress3,'') AS cclientaddress3, ");
                    lcqry.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
                    lcqry.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim(nvl(TBLCDSLCLDETAILS.cclientstate,' '))||', ')||trim(nvl(TBLCDSLCLDETAILS.cclientcountry,' '))  AS cclientstatecountry, ");
                    lcqry.AppendFormat("decode(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,''),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' '))) as CCLIENTPHONEFAXNO , ");
                }

                lcqry.AppendFormat("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");

                // Holder names are the suffix, title and first, middle and last name parts,
                // trimmed and joined with no separator.
                lcqry.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')) || trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) || trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,''))  as cClientShName,");
                lcqry.AppendFormat("trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,'')) as cClientThName, ");

                lcqry.AppendFormat(" ' ' as ccustomerstatus, ");
                lcqry.AppendFormat("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                lcqry.AppendFormat("TBLCDSLDPSTATUS.cdpstatusdescription , ");
                // Comma-separated CC and BCC address lists are converted to semicolon-separated
                // ones, and a missing list becomes a single space.
                lcqry.AppendFormat(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA ,' ' as cguardianname , ' ' as ccustomercategory " +
                            ",NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC  ");


                lcqry.AppendFormat("from TBLCDSLCLMAST, tblcdslbrmast,TBLCDSLFAMILY, TBLCDSLCLBACKOFFDETAILS, TBLCDSLCLDETAILS, TBLCDSLCLIENTPOA, TBLCDSLCUSTSTHOLDER, ");
                // The sub-status table is reduced to one row per sub-status code, taking the
                // highest status. This way the outer join can return at most one match per client.
                lcqry.AppendFormat("  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode) TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS,  ");

                // tbltemp holds one row per firm and client, with cClientPOA = 'Y' when any joined
                // POA holder row exists and 'N' otherwise. The firm filter inside it is added only
                // for a positive firm number.
                lcqry.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                lcqry.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                lcqry.AppendFormat(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                lcqry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");

                if (vFirmnumber > 0)
                {
                    lcqry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }

                lcqry.AppendFormat(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                lcqry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                lcqry.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");

                // Rows where the DP internal reference equals the client BO ID are left out of the
                // statement.
                lcqry.AppendFormat("where TBLCDSLCLMAST.cdpinternalreferenceno != TBLCDSLCLMAST.cclientboid ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode    ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber    ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode    ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber    ");
                lcqry.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber (+) ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid (+) ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTPOA.nfirmnumber (+) ");
                lcqry.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTPOA.cclientboid (+) ");
                lcqry.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                lcqry.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                lcqry.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                lcqry.AppendFormat("and TBLCDSLCLDETAILS.nfirmnumber = {0} ", vFirmnumber);
                lcqry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                lcqry.AppendFormat(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                // A client is listed only if it has at least one included transaction between the
                // two dates inclusive. When an ISIN range is given, that transaction must also
                // fall inside the range, because lcisin is closed inside this subquery.
                lcqry.AppendFormat(" and  exists(select 'X' from TBLCDSLTRNHISTORYNEW,TBLCDSLCLDETAILS where TBLCDSLTRNHISTORYNEW.nfirmnumber= " + vFirmnumber.ToString());
                // Dates are written as dd/MM/yyyy and parsed with the same Oracle mask, so any
                // time of day on vFROMDATE or vTODATE is dropped.
                lcqry.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}', 'dd/MM/yyyy')   ", vFROMDATE.ToString("dd/MM/yyyy"));
                lcqry.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}', 'dd/MM/yyyy')   ", vTODATE.ToString("dd/MM/yyyy"));
                lcqry.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                // Transaction types pass when the valnum value is zero or more and the text does
                // not start with '-'. The two negative types '-99' and '-1' are also let through.
                lcqry.AppendFormat(" and (((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0  and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1'))  ");
                lcqry.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                lcqry.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber  ");
                lcqry.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid  ");
                lcqry.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber {0} ) ", lcisin);

                // The shared filter comes after the transaction subquery's closing bracket, so it
                // restricts the outer client rows, not the subquery.
                if (!string.IsNullOrWhiteSpace(lcccond))
                {
                    lcqry.AppendFormat("{0}", lcccond);
                }

                // Every ordering ends with the client BO ID so ties come out in a stable order.
                // For example, 5 sorts by pin code, then name, then BO ID. Codes 0 and anything
                // outside 0 to 7 both sort by BO ID alone.
                switch (vSORTORDER)
                {
                    case 0:
                        lcqry.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                        break;

                    case 1:
                        lcqry.AppendFormat(" Order By TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;

                    case 2:
                        lcqry.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                        break;

                    case 3:
                        lcqry.AppendFormat(" Order By tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;

                    case 4:
                        lcqry.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,TBLCDSLCLMAST.cclientboid ");
                        break;

                    case 5:
                        lcqry.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;

                    case 6:
                        lcqry.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientboid ");
                        break;

                    case 7:
                        lcqry.AppendFormat(" Order By TBLCDSLCLDETAILS.cclientpincode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cclientboid ");
                        break;

                    default:
                        lcqry.AppendFormat(" Order By TBLCDSLCLMAST.cclientboid ");
                        break;
                }
                #endregion
                #region ClientDetail

                // These five builders are handed empty to ClientTranstquery, and their text is
                // later sent to the procedure as the holding SQL.
                lcqrybr = new StringBuilder();
                lcqryclmast = new StringBuilder();
                lcqryclBack = new StringBuilder();
                lcqryclmast1 = new StringBuilder();
                lcqryclBack1 = new StringBuilder();

                // The same filter text is passed twice, as the all-transaction condition and as
                // the client condition.
                lcAllTran = lcccond;

                // Note the argument order: the to-date string comes before the from-date string,
                // and both use the dd/MM/yyyy format.
                ClientTranstquery(lcqrybr, lcqryclmast, lcqryclBack, lcqryclmast1, lcqryclBack1, vIsPermanentAddress, lcAllTran, lcccond, " ", vFirmnumber, vTODATE.ToString("dd/MM/yyyy"), vFROMDATE.ToString("dd/MM/yyyy"), vAllHolding, lcisin, lcisin1, false, vFinancialYear, false, 0d, " ", " ", vREPORTOUTPUTTYPE, "TRANSTZoom", " ");


                #endregion

                #region Ledger

                // Ledger query: one balance per client account, summed as debit minus credit for
                // the given financial year up to and including vTODATE. For example, debits 500
                // and credits 200 give nBal 300.
                lcqryrpt = new StringBuilder();
                lcqryrpt.AppendFormat(" Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode, SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) AS nBal, ");
                lcqryrpt.AppendFormat(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA   ");
                lcqryrpt.AppendFormat(" From TBLCDSLLEDGER,TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS, ");
                lcqryrpt.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                lcqryrpt.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                lcqryrpt.AppendFormat(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                lcqryrpt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");

                if (vFirmnumber > 0)
                {
                    lcqryrpt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }

                // The POA flag subquery is the same as in the client list. The outer query groups
                // by cClientPOA, so each account still yields one row.
                lcqryrpt.AppendFormat(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                lcqryrpt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                lcqryrpt.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");

                lcqryrpt.AppendFormat(" Where TBLCDSLLEDGER.Nfirmnumber = {0} ", vFirmnumber);
                lcqryrpt.AppendFormat(" and TBLCDSLLEDGER.caccountcode=TBLCDSLCLMAST.cclientboid ");
                lcqryrpt.AppendFormat(" and TBLCDSLLEDGER.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                lcqryrpt.AppendFormat(" And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy')", vTODATE);
                // A null financial year is treated as an empty string before quoting.
                lcqryrpt.AppendFormat(" And TBLCDSLLEDGER.Cfinancialyear = '{0}' ", (vFinancialYear ?? string.Empty).Replace("'", "''"));
                lcqryrpt.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber (+) ");
                lcqryrpt.AppendFormat("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid (+) ");
                lcqryrpt.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                lcqryrpt.AppendFormat(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");

                // The shared filter can reference the back-office table because it is outer-joined
                // into this query. Without that join, the digital and easy conditions would have
                // no table to refer to.
                if (!string.IsNullOrWhiteSpace(lcccond))
                {
                    lcqryrpt.AppendFormat("{0}", lcccond);
                }

                lcqryrpt.AppendFormat(" Group By TBLCDSLLEDGER.Caccountcode,TBLCDSLLEDGER.nfirmnumber,cClientPOA ");
                // In Preview mode only accounts with a positive balance are kept. A net credit of
                // 150, with nBal -150, is dropped there but kept for Print, Screen and Digital.
                if (vREPORTOUTPUTTYPE == "Preview")
                {
                    lcqryrpt.AppendFormat(" Having Sum(Nledgerdebitamt - Nledgercreditamt) > 0 ");
                }

                // A fixed row with a blank account and zero balance is unioned in, so the ledger
                // cursor always returns at least one row even when no account qualifies.
                lcqryrpt.AppendFormat(" Union Select {0} as nfirmnumber,' ' as cAccountcode, 0 AS nBal ,'N' as cClientPOA ", vFirmnumber);
                lcqryrpt.AppendFormat(" From dual ");
                #endregion

                #region Note
                // Notes are read from the note rows with ncode 2 for this firm, and the firm
                // number is cast to int.
                lcrpt = "select cast(nfirmnumber as int) as nfirmnumber,tblcdslnotes.ncode,tblcdslnotes.cnotes1,tblcdslnotes.cnotes2,tblcdslnotes.cnotes3,tblcdslnotes.cnotes4,tblcdslnotes.cnotes5,tblcdslnotes.cnotes6 from tblcdslnotes where ncode=2 and nfirmnumber=" + vFirmnumber;
                #endregion

                #region Address
                lcqrystr = new StringBuilder();

                // When vIsClientList is set, the address query is the same StringBuilder instance
                // as the client list. Otherwise it is a single placeholder row from dual with
                // blank values and 'N' for POA.
                if (vIsClientList)
                {
                    lcqrystr = lcqry;
                }
                else
                {
                    lcqrystr.AppendFormat("select 0 as nfirmnumber, ' ' as cclientboid,' ' as cbranchname,");
                    lcqrystr.AppendFormat("' ' as cfamilycode, ' ' as cclientname, ' ' as cbranchcode,");
                    lcqrystr.AppendFormat("' ' as cemailaddress, ' ' as cclientaddress1,");
                    lcqrystr.AppendFormat("' ' as cclientaddress2, ' ' as cclientaddress3,");
                    lcqrystr.AppendFormat("' ' as cldclientcode,' ' as cclientcitypin,' ' as cclientstatecountry,");
                    lcqrystr.AppendFormat("' ' as cclientphonefaxno, ' ' as cclientshname, ' ' as cclientthname,");
                    lcqrystr.AppendFormat("' ' as ccustomerstatus, ' ' as ccustomersubstatus, ' '  AS cdpstatusdescription,'N' as cclientpoa,' ' as cguardianname ,' ' as ccustomercategory  from dual ");
                }
                #endregion

                // The procedure takes the SQL texts as input strings and returns one ref cursor
                // per result set.
                lcSqlCommand = OraConnection.GetStoredProcCommand("dpcdsl.pk_executequeryutils.sp_getclientholdingquery");
                if (vREPORTOUTPUTTYPE == "Preview" || vREPORTOUTPUTTYPE == "Print" || vREPORTOUTPUTTYPE == "Screen" || vREPORTOUTPUTTYPE == "Digital")
                {
                    OraConnection.AddInParameter(lcSqlCommand, "infirmnumber", DbType.Int64, vFirmnumber);

                    if (vREPORTOUTPUTTYPE == "Screen")
                    {
                        OraConnection.AddInParameter(lcSqlCommand, "icclientaddr", DbType.String, lcqry);
                    }
                    else
                    {
                        OraConnection.AddInParameter(lcSqlCommand, "icclientaddr", DbType.String, lcqry);
                    }
                    // Branch and client master SQL are joined into one text, and the two
                    // back-office texts into another. Each pair is concatenated in the order it
                    // was built.
                    OraConnection.AddInParameter(lcSqlCommand, "icholdingsql1", DbType.String, lcqrybr.ToString() + lcqryclmast.ToString());
                    OraConnection.AddInParameter(lcSqlCommand, "icholdingsql2", DbType.String, lcqryclBack.ToString() + lcqryclBack1.ToString());
                    OraConnection.AddInParameter(lcSqlCommand, "icclientledger", DbType.String, lcqryrpt);
                    OraConnection.AddInParameter(lcSqlCommand, "icreportnote", DbType.String, lcrpt);
                    OraConnection.AddInParameter(lcSqlCommand, "icclientaddr", DbType.String, lcqrystr);

                    // Cursor order matters: LoadDataSet gives the table names below to the
                    // returned result sets in sequence. The first cursor becomes TblAdress and the
                    // fifth becomes TblClientList.
                    DALDatabase.AddCursor(lcSqlCommand, "cur_out_first_table");
                    DALDatabase.AddCursor(lcSqlCommand, "cur_out_second_table");
                    DALDatabase.AddCursor(lcSqlCommand, "cur_out_third_table");
                    DALDatabase.AddCursor(lcSqlCommand, "cur_out_fourth_table");
                    DALDatabase.AddCursor(lcSqlCommand, "cur_out_fifth_table");

                    string[] lcTableName = new string[] { "TblAdress", "TblAllTran", "TBLCDSLLEDGER", "TBLCDSLREPORTNote", "TblClientList" };
                    OraConnection.LoadDataSet(lcSqlCommand, lsdsResults, lcTableName);

                    lcErrorMessage = "OK";
                }
            }
            catch (Exception ex)
            {
                // The message holds the stack trace, not the exception message. The caller still
                // receives the original exception because it is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcqrystr;
                }
                throw;
            }
            return lsdsResults;
        }

        /// <summary>
        /// Accepts IDs with or without surrounding brackets and quotes, and always returns a
        /// bracketed, quoted list. For example, "('A1', B2 ,'O''K',)" is stripped of its brackets,
        /// split on commas, trimmed and unquoted with '' turned back into '. Empty entries are
        /// dropped and each ID is requoted, giving "('A1','B2','O''K')".
        /// </summary>
        private static string BuildClientIdInList(string vClientIds)
        {
            string lcList = vClientIds.Trim();
            // Brackets are removed only when both the first and last characters are present. A
            // lone "(" stays part of the first ID.
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            // Splitting is done on every comma, even inside quotes, so an ID containing a comma
            // becomes two entries. If every entry is empty, the result is "()".
            var lcItems = lcList.Split(',')
                .Select(x => x.Trim())
                .Select(x => x.Length >= 2 && x.StartsWith("'") && x.EndsWith("'") ? x.Substring(1, x.Length - 2).Replace("''", "'") : x)
                .Where(x => x.Length > 0)
                .Select(x => "'" + x.Replace("'", "''") + "'");
            return "(" + string.Join(",", lcItems) + ")";
        }
    }
}
