/*
 * Builds the four Oracle queries behind an account opening or closing letter report for one firm,
 * runs them as a batch, and returns the resulting DataSet. Optional branch, group, family, name,
 * client-id and client-list inputs become one shared SQL fragment, with quotes doubled by
 * EscapeLetterQueryValue and BuildLetterClientList. That fragment is appended to every CTE and
 * query that joins the client master. The status code picks which dates bound the clients: opening
 * date, a modification log, closing date, or opening-or-requested-closure. The four SQL strings
 * are tagged with table names and passed together to ExecuteQueryUsingThread. The method then
 * returns loDataSet and echoes the built SQL through the ref message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;


using Oracle.ManagedDataAccess.Client;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

using System.Xml.Serialization;
using System.Net.Http;



namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {

        /// <summary>
        /// Fills four named result tables: TblMain (one row per client and joined detail),
        /// TblAuthSign, TBLCDSLCOMPANYAuthSign and TBLCDSLBOPOA. It returns loDataSet, which
        /// belongs to the class rather than this method. vDPSTATUS must not be null, because Trim
        /// is called on it; that exception and any other go to the catch, which returns null. On
        /// success lcErrorMessage is still overwritten with the SQL text, so a non-empty message
        /// does not mean failure. vBranchLogin restricts branches only when it equals "Y" exactly.
        /// vIsIIHoldPoa widens the POA holders only when it is anything other than "N".
        /// </summary>
        public DataSet GetReportDataForAccountOpeningLetter(int lnFirmNumber, DateTime vFROMDATE, DateTime vTODATE, string vBRANCHCODE, string vGROUPCODE,
          string vFROMFAMILYCODE, string vTOFAMILYCODE, string vFROMCLIENTNAME, string vTOCLIENTNAME, bool vIsALPHA, string vFROMCLIENTID,
         string vTOCLIENTID, bool vIsCODE, string vUDSClients, bool vIsNONE, string vDPSTATUS, string vIsIIHoldPoa, string vBranchLogin,
         string vLoginName, string vFINANCIALYEAR, Boolean isModifydate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // A WHERE fragment in which every clause starts with " And" and names TBLCDSLCLMAST
            // columns. It can only be appended where that table is in the FROM list, which holds
            // for each CTE, for the main query and for queries two and four. When no filter is
            // given it stays empty, and the IsNullOrWhiteSpace guards then append nothing.
            string FamilyQry = string.Empty;
            System.Text.StringBuilder loQuery = null;
            System.Text.StringBuilder loQueryTwo = null;
            System.Text.StringBuilder loQueryThree = null;
            System.Text.StringBuilder loQueryFour = null;

            DateTime dtFROMDATE = vFROMDATE;
            DateTime dtTODATE = vTODATE;


            try
            {
                // These builders are created inside the try, so the catch can still read loQuery
                // and include the partial SQL in the error message.
                loQuery = new System.Text.StringBuilder();
                loQueryTwo = new System.Text.StringBuilder();
                loQueryThree = new System.Text.StringBuilder();
                loQueryFour = new System.Text.StringBuilder();

                // Exact branch match. Single quotes are doubled so the value cannot end the
                // literal early; for example, B'1 becomes 'B''1'.
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    FamilyQry += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeLetterQueryValue(vBRANCHCODE));
                }

                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    FamilyQry += string.Format(" And TBLCDSLCLMAST.CGROUPCODE = '{0}' ", EscapeLetterQueryValue(vGROUPCODE));
                }

                // A range needs both bounds; a single bound is ignored. The non-short-circuit &
                // evaluates both checks, which is harmless here. The bounds are inclusive string
                // comparisons in Oracle, so F001 to F010 takes F005 but not F1.
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) & !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    FamilyQry += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeLetterQueryValue(vFROMFAMILYCODE));
                    FamilyQry += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeLetterQueryValue(vTOFAMILYCODE));
                }

                // Names are compared as strings and only when vIsALPHA is set. The bounds are
                // trimmed first so that padding from the caller does not shift the range; Trim is
                // reached only after the whitespace checks have passed.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME) & vIsALPHA)
                {
                    FamilyQry += string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", EscapeLetterQueryValue(vFROMCLIENTNAME.Trim()));
                    FamilyQry += string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", EscapeLetterQueryValue(vTOCLIENTNAME.Trim()));
                }

                // The client-id range applies only with vIsCODE. Choosing clients by id also
                // widens the date bounds below, so the opening, closing or modification window no
                // longer limits which clients are returned.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID) & vIsCODE)
                {
                    FamilyQry += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeLetterQueryValue(vFROMCLIENTID));
                    FamilyQry += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeLetterQueryValue(vTOCLIENTID));
                    // This widening runs after the date parameters were copied, so it changes
                    // every date clause built later in all three dated queries.
                    dtFROMDATE = Convert.ToDateTime("01Jan1980");
                    dtTODATE = Convert.ToDateTime("31Dec2999");
                }

                // An explicit client list is rebuilt into a quoted IN list by
                // BuildLetterClientList. Like the id range, it widens the date bounds, so listed
                // clients appear whatever their dates.
                if (!string.IsNullOrWhiteSpace(vUDSClients))
                {
                    FamilyQry += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildLetterClientList(vUDSClients));
                    dtFROMDATE = Convert.ToDateTime("01Jan1980");
                    dtTODATE = Convert.ToDateTime("31Dec2999");
                }
                // The main query begins with a WITH clause of helper tables. Each helper is
                // limited to this firm and to FamilyQry, so it holds only selected clients. The
                // main SELECT outer-joins each helper, and clients with no row there get nulls.
                loQuery.AppendFormat("with ");
                // DISTINCT keeps one row per client even when a client has several SMS rows.
                // Without it, the outer join would repeat that client in TblMain. The main SELECT
                // only tests whether a row is present, to set csms.
                loQuery.AppendLine(" tblsms  as (select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid   ");
                loQuery.AppendFormat("from TBLCDSLCLSMS, TBLCDSLCLMAST where TBLCDSLCLMAST.nfirmnumber = {0}", lnFirmNumber);
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLSMS.nfirmnumber and TBLCDSLCLMAST.cclientboid = TBLCDSLCLSMS.cclientboid  ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendLine(" ) , ");
                // Takes the client's cheque row of file type -1 that has the lowest book number.
                // FamilyQry is appended inside the correlated MIN subquery, and the closing "))"
                // ends both the subquery and the CTE, so the parentheses must stay paired if a
                // clause is added.
                loQuery.AppendLine(" tblgeneralchq as ( select TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid, nbooknumber, nstartchequeno, ntotalcheques,nfiletype ");
                loQuery.AppendFormat(" from TBLCDSLCLIENTCHQ, TBLCDSLCLMAST where TBLCDSLCLMAST.nfirmnumber = {0}  and  nfiletype = -1 ", lnFirmNumber);
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTCHQ.cclientboid ");
                loQuery.AppendLine(" and nbooknumber = (select min(nbooknumber) from TBLCDSLCLIENTCHQ where TBLCDSLCLIENTCHQ.cclientboid = TBLCDSLCLMAST.cclientboid ");
                loQuery.AppendLine(" and TBLCDSLCLIENTCHQ.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber and nfiletype = -1 ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendLine(" )), ");
                // Same shape as tblgeneralchq, but the MIN book number is taken over file type 3
                // rows only, and the filter sits inside the subquery. The results feed the NOn*
                // columns.
                loQuery.AppendLine("tblonmrk  as   (select TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid, nbooknumber, nstartchequeno, ntotalcheques,nfiletype ");
                loQuery.AppendFormat(" from TBLCDSLCLIENTCHQ, TBLCDSLCLMAST where TBLCDSLCLMAST.nfirmnumber = {0}  ", lnFirmNumber);
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTCHQ.cclientboid ");
                loQuery.AppendLine(" and nbooknumber = (select min(nbooknumber) from TBLCDSLCLIENTCHQ ");
                loQuery.AppendLine(" where TBLCDSLCLIENTCHQ.cclientboid = TBLCDSLCLMAST.cclientboid and TBLCDSLCLIENTCHQ.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber ");
                loQuery.AppendLine(" and nfiletype = 3 ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendLine(" )) , ");
                // Same pattern for file type 10, feeding the NEar* columns of the main SELECT.
                loQuery.AppendLine("tblearlymrk  as (select TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid, nbooknumber, nstartchequeno, ntotalcheques,nfiletype ");
                loQuery.AppendFormat(" from TBLCDSLCLIENTCHQ, TBLCDSLCLMAST where TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTCHQ.cclientboid and nbooknumber = (select min(nbooknumber) ");
                loQuery.AppendLine(" from TBLCDSLCLIENTCHQ where TBLCDSLCLIENTCHQ.cclientboid = TBLCDSLCLMAST.cclientboid and TBLCDSLCLIENTCHQ.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber ");
                loQuery.AppendLine(" and nfiletype = 10 ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendLine(" )) , ");
                // Same pattern for file type 5, feeding the NOff* columns.
                loQuery.AppendLine("tbloffmrk  as (select TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid, nbooknumber, nstartchequeno, ntotalcheques,nfiletype ");
                loQuery.AppendFormat(" from TBLCDSLCLIENTCHQ, TBLCDSLCLMAST where TBLCDSLCLMAST.nfirmnumber = {0}", lnFirmNumber);
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTCHQ.cclientboid and nbooknumber = (select min(nbooknumber) ");
                loQuery.AppendLine(" from TBLCDSLCLIENTCHQ  where TBLCDSLCLIENTCHQ.cclientboid = TBLCDSLCLMAST.cclientboid and TBLCDSLCLIENTCHQ.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber ");
                loQuery.AppendLine(" and nfiletype = 5 ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendLine(" )) , ");
                // Same pattern for file type 4, feeding the NInd* columns.
                loQuery.AppendLine("tblinterdepo  as (select TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid, nbooknumber, nstartchequeno, ntotalcheques, nfiletype ");
                loQuery.AppendFormat(" from TBLCDSLCLIENTCHQ, TBLCDSLCLMAST where TBLCDSLCLMAST.nfirmnumber = {0}", lnFirmNumber);
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTCHQ.cclientboid and nbooknumber = (select min(nbooknumber) ");
                loQuery.AppendLine(" from TBLCDSLCLIENTCHQ  where TBLCDSLCLIENTCHQ.cclientboid = TBLCDSLCLMAST.cclientboid and TBLCDSLCLIENTCHQ.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber ");
                loQuery.AppendLine(" and nfiletype = 4  ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                // The trailing comma here continues the WITH list. Dropping or moving it breaks
                // the statement, because the next CTE starts with no leading comma.
                loQuery.AppendLine(" )),   ");
                // Open fee assignments, meaning those whose end date is the far-future marker,
                // with the description reduced by MAX so there is one row per firm, client and fee
                // code. A client with two open fee codes therefore appears twice in TblMain.
                loQuery.AppendLine(" tblfeedet as (select TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid,TBLCDSLCUSTFEE.cfeesmaincode,max(tblcdslclfees.cfeesdescription) as cfeesdescription from TBLCDSLCUSTFEE,TBLCDSLCLMAST,tblcdslclfees ");
                loQuery.AppendFormat(" where TBLCDSLCUSTFEE.dtodate='31-dec-2999' and TBLCDSLCUSTFEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTFEE.cclientboid=TBLCDSLCLMAST.cclientboid ");
                loQuery.AppendLine(" and TBLCDSLCUSTFEE.Cfeesmaincode=tblcdslclfees.cfeesmaincode ");
                loQuery.AppendLine(" and TBLCDSLCUSTFEE.Nfirmnumber=tblcdslclfees.nfirmnumber ");
                loQuery.AppendFormat(" and TBLCDSLCUSTFEE.nfirmnumber = {0} ", lnFirmNumber);
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendLine(" group  by TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid,TBLCDSLCUSTFEE.cfeesmaincode ");
                loQuery.AppendLine(" ),  ");
                // Builds nominee 1's full name from first, middle and last parts, each trimmed and
                // defaulted to a space, joined by spaces. nvl keeps a missing part from nulling
                // the whole string, because it is replaced before concatenation.
                loQuery.AppendFormat(" nm1 as  (select trim(nvl(TBLCDSLCUSTNOMINEE.cnomineename,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEEMIDDLENAME,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEELASTNAME,' ')) as cnomineenm,   ");
                loQuery.AppendFormat("  TBLCDSLCUSTNOMINEE.cresidualcode,TBLCDSLCUSTNOMINEE.nsharepercent,TBLCDSLCUSTNOMINEE.nfirmnumber,TBLCDSLCUSTNOMINEE.cclientboid,TBLCDSLCUSTNOMINEE.nnomineeno from TBLCDSLCUSTNOMINEE,TBLCDSLCLMAST                  ");
                loQuery.AppendFormat("  where TBLCDSLCUSTNOMINEE.nfirmnumber  = {0} ", lnFirmNumber);
                loQuery.AppendFormat("  and TBLCDSLCUSTNOMINEE.nnomineeno=1 and TBLCDSLCUSTNOMINEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNOMINEE.cclientboid=TBLCDSLCLMAST.cclientboid                                            ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                // nm2 and nm3 repeat nm1 for nominee numbers 2 and 3. Each CTE closes the previous
                // one with " )," at its start, so their order matters.
                loQuery.AppendFormat(" ), nm2 as  (select trim(nvl(TBLCDSLCUSTNOMINEE.cnomineename,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEEMIDDLENAME,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEELASTNAME,' ')) as cnomineenm,                ");
                loQuery.AppendFormat("  TBLCDSLCUSTNOMINEE.cresidualcode,TBLCDSLCUSTNOMINEE.nsharepercent,TBLCDSLCUSTNOMINEE.nfirmnumber,TBLCDSLCUSTNOMINEE.cclientboid,TBLCDSLCUSTNOMINEE.nnomineeno from TBLCDSLCUSTNOMINEE ,TBLCDSLCLMAST                 ");
                loQuery.AppendFormat("  where TBLCDSLCUSTNOMINEE.nfirmnumber  = {0} ", lnFirmNumber);
                loQuery.AppendFormat("  and TBLCDSLCUSTNOMINEE.nnomineeno=2 and TBLCDSLCUSTNOMINEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNOMINEE.cclientboid=TBLCDSLCLMAST.cclientboid                                          ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendFormat(" ), nm3 as  (select trim(nvl(TBLCDSLCUSTNOMINEE.cnomineename,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEEMIDDLENAME,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEELASTNAME,' ')) as cnomineenm,                ");
                loQuery.AppendFormat("  TBLCDSLCUSTNOMINEE.cresidualcode,TBLCDSLCUSTNOMINEE.nsharepercent,TBLCDSLCUSTNOMINEE.nfirmnumber,TBLCDSLCUSTNOMINEE.cclientboid,TBLCDSLCUSTNOMINEE.nnomineeno from TBLCDSLCUSTNOMINEE ,TBLCDSLCLMAST                 ");
                loQuery.AppendFormat("  where TBLCDSLCUSTNOMINEE.nfirmnumber  = {0} ", lnFirmNumber);
                loQuery.AppendFormat("  and TBLCDSLCUSTNOMINEE.nnomineeno=3 and TBLCDSLCUSTNOMINEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNOMINEE.cclientboid=TBLCDSLCLMAST.cclientboid                                            ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                // Guardian names for nominees 1 to 3, built the same way from the guardian table
                // and trimmed once more as a whole. They feed the nmgr columns of the main SELECT.
                loQuery.AppendFormat(" ), nmgr1 as  ( select trim(trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianfirstname,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianmiddlename,' '))||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianlastname,' '))) as cnmgrname,  ");
                loQuery.AppendFormat("          TBLCDSLCUSTNMGUARDIAN.nfirmnumber,TBLCDSLCUSTNMGUARDIAN.cclientboid,TBLCDSLCUSTNMGUARDIAN.nnomineeno         ");
                loQuery.AppendFormat("           From TBLCDSLCUSTNMGUARDIAN,TBLCDSLCLMAST  where TBLCDSLCUSTNMGUARDIAN.nfirmnumber  = {0} ", lnFirmNumber);
                loQuery.AppendFormat("         and  TBLCDSLCUSTNMGUARDIAN.nnomineeno=1 and TBLCDSLCUSTNMGUARDIAN.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNMGUARDIAN.cclientboid=TBLCDSLCLMAST.cclientboid        ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendFormat(" ), nmgr2 as  ( select trim(trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianfirstname,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianmiddlename,' '))||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianlastname,' '))) as cnmgrname,  ");
                loQuery.AppendFormat("          TBLCDSLCUSTNMGUARDIAN.nfirmnumber,TBLCDSLCUSTNMGUARDIAN.cclientboid,TBLCDSLCUSTNMGUARDIAN.nnomineeno  ");
                loQuery.AppendFormat("           From TBLCDSLCUSTNMGUARDIAN ,TBLCDSLCLMAST where TBLCDSLCUSTNMGUARDIAN.nfirmnumber  = {0} ", lnFirmNumber);
                loQuery.AppendFormat("         and  TBLCDSLCUSTNMGUARDIAN.nnomineeno=2 and TBLCDSLCUSTNMGUARDIAN.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNMGUARDIAN.cclientboid=TBLCDSLCLMAST.cclientboid     ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                loQuery.AppendFormat(" ), nmgr3 as  ( select trim(trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianfirstname,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianmiddlename,' '))||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianlastname,' '))) as cnmgrname,  ");
                loQuery.AppendFormat("          TBLCDSLCUSTNMGUARDIAN.nfirmnumber,TBLCDSLCUSTNMGUARDIAN.cclientboid,TBLCDSLCUSTNMGUARDIAN.nnomineeno  ");
                loQuery.AppendFormat("           From TBLCDSLCUSTNMGUARDIAN ,TBLCDSLCLMAST where TBLCDSLCUSTNMGUARDIAN.nfirmnumber  = {0} ", lnFirmNumber);
                loQuery.AppendFormat("         and  TBLCDSLCUSTNMGUARDIAN.nnomineeno=3 and TBLCDSLCUSTNMGUARDIAN.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNMGUARDIAN.cclientboid=TBLCDSLCLMAST.cclientboid      ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                // Closes nmgr3. The next CTE supplies its own leading comma.
                loQuery.AppendLine(" )   ");
                // Finds clients that are frozen today. It takes the freeze record with the latest
                // start date on or before today, outer-joins its unfreeze by freeze id, and keeps
                // it only while today lies between that start and the unfreeze date, or the
                // far-future marker when there is no unfreeze.
                loQuery.AppendFormat("   ,  clientfreeze as (                                              ");
                loQuery.AppendFormat("      select distinct tblcdslclfreeze.cclientboid,                                      ");
                loQuery.AppendFormat("               tblcdslclfreeze.nfirmnumber,                                             ");
                loQuery.AppendFormat("               to_char(tblcdslclfreeze.dfreezeinitdate, 'dd/mm/yyyy'),                  ");
                loQuery.AppendFormat("               to_char(nvl(tblcdslclunfreeze.dunfreezedate, '31-dec-2999'), 'dd/mm/yyyy'),             ");
                // The status is 'N' only when the unfreeze date equals today. Example: a freeze
                // with no unfreeze gets the far-future date and so 'Y'; one unfrozen today gets
                // 'N'. The main SELECT maps 'Y' to Yes, and an 'N' or a missing row to No.
                loQuery.AppendFormat("               case when nvl(tblcdslclunfreeze.dunfreezedate, '31-dec-2999')=trunc(sysdate) then 'N' else 'Y' end as cfreezestatus   ");
                loQuery.AppendFormat(" from tblcdslclfreeze, tblcdslclunfreeze, tblcdslclmast,                                                               ");
                // Inline view giving each client's latest freeze start on or before today. The
                // outer query matches the freeze record on that date, so older freezes for the
                // same client are dropped.
                loQuery.AppendFormat(" (select max(tblcdslclfreeze.dfreezeinitdate) as dmaxfreezdt,tblcdslclmast.cclientboid,tblcdslclmast.nfirmnumber       ");
                loQuery.AppendFormat("         from tblcdslclfreeze, tblcdslclmast                                                                       ");
                loQuery.AppendFormat("        where tblcdslclfreeze.nfirmnumber = {0} ", lnFirmNumber);
                loQuery.AppendFormat("          and tblcdslclfreeze.nfirmnumber = tblcdslclmast.nfirmnumber                                              ");
                loQuery.AppendFormat("          and tblcdslclfreeze.cclientboid = tblcdslclmast.cclientboid                                              ");
                loQuery.AppendFormat("          and tblcdslclfreeze.dfreezeinitdate <= trunc(sysdate)                                                ");
                loQuery.AppendFormat("          group by tblcdslclmast.cclientboid,tblcdslclmast.nfirmnumber ) clfreezmaxdate                            ");
                loQuery.AppendFormat(" where tblcdslclfreeze.nfirmnumber = {0} ", lnFirmNumber);
                loQuery.AppendFormat("  and tblcdslclfreeze.nfirmnumber = tblcdslclmast.nfirmnumber                                                      ");
                loQuery.AppendFormat("  and tblcdslclfreeze.cclientboid = tblcdslclmast.cclientboid                                                      ");
                // Oracle (+) outer joins keep a freeze that has no unfreeze row. Its unfreeze date
                // is then null and becomes the far-future marker through nvl.
                loQuery.AppendFormat("  and tblcdslclfreeze.nfirmnumber = tblcdslclunfreeze.nfirmnumber(+)                                               ");
                loQuery.AppendFormat("  and tblcdslclfreeze.cclientboid = tblcdslclunfreeze.cclientboid(+)                                               ");
                loQuery.AppendFormat("  and tblcdslclfreeze.nfreezeid = tblcdslclunfreeze.nfreezeid(+)                                                   ");
                // Only freeze ids above zero are considered.
                loQuery.AppendFormat("  and tblcdslclfreeze.nfreezeid > 0  ");
                loQuery.AppendFormat("  and trunc(sysdate) between  ");
                loQuery.AppendFormat("  clfreezmaxdate.dmaxfreezdt                                                                               ");
                loQuery.AppendFormat("   and nvl(tblcdslclunfreeze.dunfreezedate, '31-dec-2999')                                                     ");
                loQuery.AppendFormat("   and tblcdslclfreeze.nfirmnumber = clfreezmaxdate.nfirmnumber                                                ");
                loQuery.AppendFormat("  and tblcdslclfreeze.cclientboid = clfreezmaxdate.cclientboid                                                 ");
                loQuery.AppendFormat("  and tblcdslclfreeze.dfreezeinitdate = clfreezmaxdate.dmaxfreezdt                                            ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                // Ends the WITH list. The text after this is the main SELECT that uses the
                // helpers.
                loQuery.AppendLine(" )    ");

                //main
                loQuery.AppendLine("select TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cdpinternalreferenceno, TBLCDSLCLMAST.cclientboid,TBLCDSLCLDETAILS.csex, TBLCDSLCLMAST.cbranchcode,case when initcap(nvl(trim(tblcdslcldetails.ctitle),' '))<>' ' then initcap(nvl(trim(tblcdslcldetails.ctitle),' '))||' ' else '' end ||  initcap(nvl(TBLCDSLCLMAST.cclientname,null)) as cclientname,initcap(nvl(TBLCDSLFAMILY.cfamilyname,null)) as cfamilyname,TBLCDSLCLBACKOFFDETAILS.CPASSWORD, TBLCDSLCLDETAILS.cdpinternalreferenceno, TBLCDSLCLDETAILS.cpurchasewaiver, ");
                loQuery.AppendLine("TBLCDSLCLDETAILS.ccustomercategorycode, 0 as ncustomerstatuscode, TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, ");
                // The POA columns in TblMain are constants such as ' ' and '0'. The real POA
                // details come from the separate TBLCDSLBOPOA query and are matched by client id.
                loQuery.AppendLine(" ' ' as cpoaid,'0' as  cholder,' '  as  cmasterpoaid, ' ' as caccountname,' ' as CGPABPAFLAG, ");
                loQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate,initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,null)) as cclientaddress1, initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,null)) as cclientaddress2, initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,null)) as cclientaddress3, initcap(nvl(TBLCDSLCLDETAILS.cclientcity,null)) as cclientcity,initcap(nvl(TBLCDSLCLDETAILS.cclientstate,null)) as cclientstate, initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,null)) as cclientcountry, nvl(TBLCDSLCLDETAILS.cclientpincode,null) as cclientpincode, nvl(TBLCDSLCLDETAILS.cclienttelephoneno,null) as cclienttelephoneno, ");
                // In Oracle '' is null, so decode matches a blank city and yields nothing;
                // otherwise it yields the city followed by a comma. Example: city PUNE with pin
                // 411001 gives "Pune, Pin : 411001"; with no city it gives "Pin : 411001".
                loQuery.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin, ");
                loQuery.AppendLine("nvl(TBLCDSLCLDETAILS.cclientfaxno,null) as cclientfaxno, TBLCDSLCLDETAILS.citpannumber, TBLCDSLCLDETAILS.citcirclewarddistrict, nvl(TBLCDSLCLDETAILS.cemailaddress,' ') as cemailaddress,nvl(TBLCDSLCLBACKOFFDETAILS.cemailaddresscc,' ') as cemailaddresscc,nvl(TBLCDSLCLBACKOFFDETAILS.cemailaddressbcc,' ') as cemailaddressbcc, TBLCDSLCLDETAILS.ddateofbirth,  ");
                loQuery.AppendLine("TBLCDSLCLDETAILS.crbireferenceno,TBLCDSLCLDETAILS.ddateofincorporation, TBLCDSLCLDETAILS.csebirocregistrationno, TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLDETAILS.csebirocregistrationdate, TBLCDSLCLDETAILS.cecs, TBLCDSLCLDETAILS.ctaxdeductionstatus, ");
                loQuery.AppendLine("TBLCDSLCLDETAILS.crbiapprovaldate, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,null)) as cshfirstname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,null)) as cshmiddlename,initcap(nvl( TBLCDSLCUSTSTHOLDER.cshlastname,null)) as cshlastname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,null)) as cshtitle, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,null)) as cshsuffix, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,null)) as cthfirstname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,null)) as cthmiddlename,initcap(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,null)) as cthlastname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,null)) as cthtitle, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,null)) as cthsuffix , initcap(TBLCDSLCUSTFOREIGN.cforeignaddress1) as cforeignaddress1, ");
                loQuery.AppendLine("initcap(TBLCDSLCUSTFOREIGN.cforeignaddress2) as cforeignaddress2, initcap(TBLCDSLCUSTFOREIGN.cforeignaddress3) as cforeignaddress3, initcap(TBLCDSLCUSTFOREIGN.cforeigncity) as cforeigncity,initcap(TBLCDSLCUSTFOREIGN.cforeignstate) as cforeignstate, initcap(TBLCDSLCUSTFOREIGN.cforeigncountry) as cforeigncountry, TBLCDSLCUSTFOREIGN.cforeignzip, TBLCDSLCUSTFOREIGN.cforeignphone, TBLCDSLCUSTFOREIGN.cforeignfax, ' ' as  ccustomerstatus, ");
                loQuery.AppendLine("initcap(TBLCDSLCUSTSUBSTATUS.ccustomerstatus) as csubstatus, initcap(TBLCDSLCUSTCATEGORY.ccustomercategory) as ccustomercategory, initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription, ");
                loQuery.AppendLine("initcap(nvl(TBLCDSLBANKACCOUNTTYPE.cbankaccounttypedesc,null)) as cbankaccounttypedesc, initcap(nvl(TBLCDSLBANKdet.cdpbankaddress1,null)) as cdpbankaddress1, initcap(nvl(TBLCDSLBANKdet.cdpbankaddress2,null)) as cdpbankaddress2 , initcap(nvl(TBLCDSLBANKdet.cdpbankaddress3,null)) as cdpbankaddress3, initcap(nvl(TBLCDSLBANKdet.cdpbankcity,null)) as cdpbankcity, initcap(nvl(TBLCDSLBANKdet.cdpbankstate,null)) as cdpbankstate, initcap(nvl(cdpbankcountry,null)) as cdpbankcountry, TBLCDSLBANKdet.cdpbankzip, ");
                loQuery.AppendLine("initcap(nvl(TBLCDSLBANK.cdpbankname,null)) as cdpbankname,TBLCDSLCLDETAILS.cdividendbankbranch, TBLCDSLCLDETAILS.cdividendbankcode, TBLCDSLCLDETAILS.cdividendbankacno, initcap(tblcdslbrmast.cbranchname) as cbranchname,initcap(nvl(TBLCDSLCLDETAILS.cpclientaddress1,null)) as cpclientaddress1, initcap(nvl(TBLCDSLCLDETAILS.cpclientaddress2,null)) as cpclientaddress2, initcap(nvl(TBLCDSLCLDETAILS.cpclientaddress3,null)) as cpclientaddress3, initcap(nvl(TBLCDSLCLDETAILS.cpclientcity,null)) as cpclientcity,initcap(nvl(TBLCDSLCLDETAILS.cpclientstate,null)) as cpclientstate, initcap(nvl(TBLCDSLCLDETAILS.cpclientcountry,null)) as cpclientcountry, nvl(TBLCDSLCLDETAILS.cpclientpincode,null) as cpclientpincode, ' ' as cptelindicator, ");
                loQuery.AppendLine(" '' as cpclienttelephoneno, nvl(TBLCDSLCLDETAILS.cpclientfaxno,null) as cpclientfaxno, '' as cpemailaddress,nvl(TBLCDSLCUSTSTHOLDER.cshitpannumber,' ') as cshitpannumber, nvl(TBLCDSLCUSTSTHOLDER.cthitpannumber,' ') as cthitpannumber,nvl(TBLCDSLCUSTSTHOLDER.cshuid,' ') as cshuid, nvl(TBLCDSLCUSTSTHOLDER.cthuid,' ') as cthuid, ");
                loQuery.AppendLine("TBLCDSLCLFLAGDETAILS.cARTYPE AS cARTYPEDATA,TBLCDSLCLFLAGDETAILS.CUID,TBLCDSLCLFLAGDETAILS.CDOWNLOADEMAILIDTORTA,TBLCDSLCLFLAGDETAILS.CPLPROCESSINGSTANDINST,TBLCDSLCLFLAGDETAILS.CRGESS,TBLCDSLCLFLAGDETAILS.CBSDAACCOUNT,TBLCDSLCLFLAGDETAILS.CREASONCODE,TBLCDSLCLFLAGDETAILS.DBSDAESTDDATE,TBLCDSLCLFLAGDETAILS.CTRUST,TBLCDSLCLFLAGDETAILS.NDISFLAG,TBLCDSLCLFLAGDETAILS.CCATEGORY , ");
                loQuery.AppendLine("TBLCDSLCLBACKOFFDETAILS.ceasifacility,TBLCDSLCLBACKOFFDETAILS.ceasiestfacility, TBLCDSLCUSTNATIONLOOKUP.cnationdescription as cnationdescription,trim(TBLCDSLSTMTFREQUENCY.cstatementdescription) as cstdesc,TBLCDSLCUSTOCCUPATION.ccustomeroccupationtype as coccupation,TBLCDSLCLBACKOFFDETAILS.ninitiatedbydp,TBLCDSLCLMAST.cclientstatus , TBLCDSLCLBACKOFFDETAILS.cmobilenumber1,   ");
                // csms is Yes exactly when tblsms holds a row for the client, because the outer
                // join leaves cclientboid null otherwise.
                loQuery.AppendLine("decode(tblsms.cclientboid,null,'No','Yes') as csms,initcap(nvl (TBLCDSLARTYPE.cannualreport,null)) as cartype ,TBLCDSLCLMAST.cldclientcode,tblfeedet.cfeesmaincode, tblfeedet.cfeesdescription , ");
                // nvl turns a missing cheque-book row into zeros, so the letter sees 0 instead of
                // null for each of the five file types.
                loQuery.AppendLine("nvl(tblgeneralchq.nbooknumber,0) as NGenBOOKNUMBER, nvl(tblgeneralchq.nstartchequeno,0) as NGenSTARTCHEQUENO, nvl(tblgeneralchq.ntotalcheques,0) as NGenTOTALCHEQUES ,  nvl(tblonmrk.nbooknumber,0) as NOnBOOKNUMBER, nvl(tblonmrk.nstartchequeno,0) as NOnSTARTCHEQUENO, nvl(tblonmrk.ntotalcheques,0) as NOnTOTALCHEQUES  ,nvl(tblearlymrk.nbooknumber,0) as NEarBOOKNUMBER, nvl(tblearlymrk.nstartchequeno,0) as NEarSTARTCHEQUENO, nvl(tblearlymrk.ntotalcheques,0) as NEarTOTALCHEQUES,nvl(tbloffmrk.nbooknumber,0) as NOffBOOKNUMBER, nvl(tbloffmrk.nstartchequeno,0) as NOffSTARTCHEQUENO, nvl(tbloffmrk.ntotalcheques,0) as NOffTOTALCHEQUES,  nvl(tblinterdepo.nbooknumber,0) as NIndBOOKNUMBER, nvl(tblinterdepo.nstartchequeno,0) as NIndSTARTCHEQUENO, nvl(tblinterdepo.ntotalcheques,0) as NIndTOTALCHEQUES,TBLCDSLCLBACKOFFDETAILS.CDIGITALSTATUS,TBLCDSLCLFLAGDETAILS.ccasflag,TBLCDSLAILOOKUP.caidescription,  ");
                loQuery.AppendLine(" nm1.cnomineenm as nm1cnomineenm,nm1.cresidualcode as nm1cresidualcode,nm1.nsharepercent as nm1nsharepercent, ");
                loQuery.AppendLine(" nm2.cnomineenm as nm2cnomineenm,nm2.cresidualcode as nm2cresidualcode,nm2.nsharepercent as nm2nsharepercent,   ");
                loQuery.AppendLine(" nm3.cnomineenm as nm3cnomineenm,nm3.cresidualcode as nm3cresidualcode,nm3.nsharepercent as nm3nsharepercent,   ");
                loQuery.AppendLine(" nmgr1.cnmgrname as nmgr1cnmgrname,nmgr2.cnmgrname as nmgr2cnmgrname,nmgr3.cnmgrname as nmgr3cnmgrname,          ");
                // A client with no freeze row has a null status, which nvl turns into 'N' and so
                // "No".
                loQuery.AppendLine(" case when  nvl(clientfreeze.cfreezestatus,'N')='Y' then 'Yes' else 'No' end as ccdslfreez, tblcdslcldetails.cpurchasewaiver,tblcdslacopmode.coperationdesc,  ");
                loQuery.AppendLine(" tblcdslcldetails.ccustomerproductno ");
                // The substatus table is wrapped in a GROUP BY view with one row per substatus
                // code. This stops duplicate status rows from multiplying clients in the outer
                // join.
                loQuery.AppendLine("from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLCUSTSTHOLDER,   (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLCUSTCATEGORY,TBLCDSLFAMILY, TBLCDSLDPSTATUS,TBLCDSLCUSTFOREIGN, TBLCDSLBANKACCOUNTTYPE, TBLCDSLBANKdet, TBLCDSLBANK, tblcdslbrmast, TBLCDSLCOMPANY, TBLCDSLCLFLAGDETAILS,TBLCDSLCLBACKOFFDETAILS, ");
                loQuery.AppendLine(" TBLCDSLCUSTNATIONLOOKUP,TBLCDSLSTMTFREQUENCY,TBLCDSLCUSTOCCUPATION,TBLCDSLARTYPE,tblsms,tblgeneralchq ,tblonmrk  ,tblearlymrk,tbloffmrk,tblinterdepo,tblfeedet,TBLCDSLAILOOKUP ,nm1,nm2,nm3,nmgr1,nmgr2,nmgr3,clientfreeze,tblcdslacopmode  ");
                // Joins without (+) are inner joins: company, details, back-office details, branch
                // master and family. A client missing any of these rows is left out of TblMain.
                // Joins marked (+) only add nullable columns.
                loQuery.AppendLine(" where TBLCDSLCLMAST.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                loQuery.AppendLine(" and TBLCDSLCLDETAILS.caicode = TBLCDSLAILOOKUP.caicode(+) ");
                // The operation mode and AI lookups are outer joins, so clients without a
                // flag-details row or AI code still appear.
                loQuery.AppendLine("  and tblcdslclflagdetails.coperationmode=tblcdslacopmode.coperationmode(+) ");
                loQuery.AppendLine(" and TBLCDSLCLDETAILS.ccustomerproductno = TBLCDSLAILOOKUP.ccustomerproductno(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cdpinternalreferenceno = TBLCDSLCLDETAILS.cdpinternalreferenceno ");
                loQuery.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                loQuery.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                // Both sides are trimmed so that padded codes still match. That also makes an
                // index on the lookup column unusable for this join.
                loQuery.AppendLine(" and  trim(TBLCDSLCLDETAILS.Cnationalitycode)=trim(TBLCDSLCUSTNATIONLOOKUP.cnationalitycode(+)) ");
                loQuery.AppendLine(" and trim(TBLCDSLCLDETAILS.cstatementfrequency) = trim(TBLCDSLSTMTFREQUENCY.CCDSLSTATEMENTFREQUENCT(+)) ");
                loQuery.AppendLine(" and TBLCDSLCLDETAILS.ccustomeroccupation=TBLCDSLCUSTOCCUPATION.CCDSLOCCUPATION(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cdpinternalreferenceno = TBLCDSLCUSTSTHOLDER.cdpinternalreferenceno(+) ");
                loQuery.AppendLine(" and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                loQuery.AppendLine(" and TBLCDSLCLFLAGDETAILS.cartype = TBLCDSLARTYPE.cartype(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTFOREIGN.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTFOREIGN.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cdpinternalreferenceno = TBLCDSLCUSTFOREIGN.cdpinternalreferenceno(+) ");
                loQuery.AppendLine(" and TBLCDSLCLDETAILS.cdividendbankactype = TBLCDSLBANKACCOUNTTYPE.cbankaccounttype(+) ");
                // Bank details and bank name are both matched on MICR code plus branch. A client
                // with no dividend bank keeps its row with null bank columns.
                loQuery.AppendLine(" and  TBLCDSLCLDETAILS.cdividendbankcode  =  TBLCDSLBANKdet.cdpbankmicrcode(+)  ");
                loQuery.AppendLine(" and  TBLCDSLCLDETAILS.cdividendbankbranch  =  TBLCDSLBANKdet.cdpbranch(+)  ");
                loQuery.AppendLine(" and  TBLCDSLCLDETAILS.cdividendbankcode  =  TBLCDSLBANK.cdpbankmicrcode(+)  ");
                loQuery.AppendLine(" and  TBLCDSLCLDETAILS.cdividendbankbranch  =  TBLCDSLBANK.cdpbranch(+)  ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                // The family join also requires the branch code, so a family code that exists only
                // under another branch removes the client.
                loQuery.AppendLine(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");

                // The modification-date filter is built once and reused by the main,
                // authorised-signatory and POA queries. It refers to tblcdslclmast from the
                // enclosing query, so it is only valid where that table is in the FROM list.
                var lsmodifyqry = string.Empty;
                if (isModifydate == true)
                {
                    // trunc drops the time of day, so both day bounds are inclusive. The
                    // dd/MM/yyyy .NET format is paired with Oracle's dd/mm/yyyy mask so the text
                    // converts back to the same day.
                    lsmodifyqry = string.Format(" and exists (select 'x' from tblcdslclupdated where trunc(tblcdslclupdated.dupdatedon)>= to_date('{0}','dd/mm/yyyy') and trunc(tblcdslclupdated.dupdatedon)<= to_date('{1}','dd/mm/yyyy')   ", dtFROMDATE.ToString("dd/MM/yyyy"), dtTODATE.ToString("dd/MM/yyyy"));
                    lsmodifyqry = lsmodifyqry + string.Format(" and tblcdslclmast.cclientboid=tblcdslclupdated.cclientboid and tblcdslclmast.nfirmnumber=tblcdslclupdated.nfirmnumber and tblcdslclupdated.nfirmnumber ={0}   ", lnFirmNumber);
                    // A logged update counts only if its batch also has a modify-report row. The
                    // final "))" closes this inner EXISTS and the outer EXISTS started above.
                    lsmodifyqry = lsmodifyqry + string.Format(" and exists (select 'x' from tblcdslclmodifyreport where tblcdslclmodifyreport.nfirmnumber=tblcdslclupdated.nfirmnumber  and tblcdslclmodifyreport.cclientboid=tblcdslclupdated.cclientboid  and tblcdslclmodifyreport.nbatchno=tblcdslclupdated.nbatchno) )");
                }

                // Status picks the date rule. C and CLS use the closing date; X and TBC use
                // opening date or requested closure; every other status uses the opening date, or
                // the modification log when isModifydate is set.
                if (vDPSTATUS != "C" & vDPSTATUS != "X" & vDPSTATUS != "CLS" & vDPSTATUS != "TBC")
                {
                    if (isModifydate == true)
                    {
                        loQuery.AppendFormat("{0}", lsmodifyqry);
                    }
                    else
                    {
                        loQuery.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQuery.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));

                    }

                }
                else
                {
                    // Closed clients are bounded by their recorded closing date, not their opening
                    // date. isModifydate has no effect in this branch.
                    if ((vDPSTATUS == "C" | vDPSTATUS == "CLS"))
                    {
                        loQuery.AppendFormat(" and TBLCDSLCLDETAILS.daccountclosingdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQuery.AppendFormat(" and TBLCDSLCLDETAILS.daccountclosingdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));

                    }
                    else
                    {
                        // For X or TBC a client matches if it opened in range and has no closure
                        // request at all, or if it has a closure request dated in range. The outer
                        // parentheses keep this OR from escaping the surrounding AND chain.
                        loQuery.AppendFormat(" and (( TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQuery.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));
                        loQuery.AppendFormat(" and not exists (select 'x' from tblcdslclboclosure where tblcdslclboclosure.nfirmnumber= {0} ", lnFirmNumber);
                        loQuery.AppendFormat(" and tblcdslclmast.cclientboid=tblcdslclboclosure.cclientboid and tblcdslclmast.nfirmnumber=tblcdslclboclosure.nfirmnumber ) ) ");
                        loQuery.AppendFormat(" or  ( exists (select 'x' from tblcdslclboclosure where tblcdslclboclosure.nfirmnumber= {0} ", lnFirmNumber);
                        loQuery.AppendFormat(" and tblcdslclmast.cclientboid=tblcdslclboclosure.cclientboid and tblcdslclmast.nfirmnumber=tblcdslclboclosure.nfirmnumber  ");
                        loQuery.AppendFormat(" and tblcdslclboclosure.DREQUESTEDCLOSUREDATE >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQuery.AppendFormat(" and tblcdslclboclosure.DREQUESTEDCLOSUREDATE <= to_date('{0}', 'dd/mm/yyyy')  )) ) ", dtTODATE.ToString("dd/MM/yyyy"));

                    }
                }
                // The CASE returns 1 only for a matching status and null otherwise, and 1 = null
                // is never true, so unmatched clients drop. Statuses starting with A or C match on
                // first letter alone: "CLS" takes a client whose status is "C". Any other status
                // must match exactly, so "X" takes only "X".
                loQuery.AppendFormat(" and 1 = (case ");
                loQuery.AppendFormat("       when substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1) = substr('{0}', 1, 1) and substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1)='A'  then ", EscapeLetterQueryValue(vDPSTATUS.Trim()));
                loQuery.AppendFormat("      1 ");
                loQuery.AppendFormat("       when substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1) = substr('{0}', 1, 1) and substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1)='C'  then ", EscapeLetterQueryValue(vDPSTATUS.Trim()));
                loQuery.AppendFormat("      1 ");
                loQuery.AppendFormat("     when trim(TBLCDSLCLMAST.cclientstatus) = '{0}'  then  ", EscapeLetterQueryValue(vDPSTATUS.Trim()));
                loQuery.AppendFormat("      1 ");
                loQuery.AppendFormat("  end)  ");
                // Repeats the firm restriction on the client master itself. The CTEs filter by
                // firm separately.
                loQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);
                // Outer joins to the WITH helpers on firm and client. A client absent from a
                // helper keeps its row with null helper columns.
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblsms.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblsms.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblgeneralchq.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblgeneralchq.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblonmrk.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblonmrk.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblearlymrk.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblearlymrk.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tbloffmrk.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tbloffmrk.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblinterdepo.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblinterdepo.cclientboid(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblfeedet.nfirmnumber(+) ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblfeedet.cclientboid(+) ");
                // Nominee and guardian slots 1 to 3 are separate helpers. This gives each client
                // one set of columns per slot instead of one row per nominee.
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nm1.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nm1.nfirmnumber(+)   ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nm2.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nm2.nfirmnumber(+)    ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nm3.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nm3.nfirmnumber(+)    ");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nmgr1.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nmgr1.nfirmnumber(+)");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nmgr2.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nmgr2.nfirmnumber(+)");
                loQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nmgr3.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nmgr3.nfirmnumber(+)");
                loQuery.AppendLine(" and tblcdslclmast.cclientboid=clientfreeze.cclientboid(+) and tblcdslclmast.nfirmnumber=clientfreeze.nfirmnumber(+)");
                // Branch users see only the branches listed for their login and financial year,
                // plus sub-branches they may log in to. Both escaped values go into quoted
                // literals.
                if (vBranchLogin == "Y")
                {
                    loQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeLetterQueryValue(vFINANCIALYEAR), lnFirmNumber, EscapeLetterQueryValue(vLoginName));
                    loQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", lnFirmNumber, EscapeLetterQueryValue(vLoginName));

                }
                // FamilyQry goes on the main query's outer WHERE as well as inside each helper, so
                // client selection holds even for helpers that return nothing.
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQuery.AppendLine(FamilyQry); }
                // Rows come back ordered by client id. No other query here is ordered, so the
                // report has to match their rows to TblMain by client id rather than by position.
                loQuery.AppendLine(" order by TBLCDSLCLMAST.cclientboid ");


                //authsign
                loQueryTwo.AppendFormat(" select TBLCDSLBOASNAMES.* from TBLCDSLBOASNAMES,TBLCDSLCLMAST where TBLCDSLBOASNAMES.nfirmnumber = {0}  ", lnFirmNumber);
                loQueryTwo.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOASNAMES.nfirmnumber and  TBLCDSLCLMAST.cclientboid=TBLCDSLBOASNAMES.cclientboid and nvl(trim(TBLCDSLBOASNAMES.casname),' ')<>' '  ");
                loQueryTwo.AppendFormat(" and exists (select 'x' from TBLCDSLCLDETAILS where TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and  TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid   ");
                // C and CLS use the closing date. X and TBC fall through to a plain opening-date
                // range, unlike the main and POA queries, because the modification filter is
                // applied only for the other statuses.
                if (vDPSTATUS != "C" & vDPSTATUS != "CLS")
                {
                    if (isModifydate == true && vDPSTATUS != "C" & vDPSTATUS != "X" & vDPSTATUS != "CLS" & vDPSTATUS != "TBC")
                    {
                        loQueryTwo.AppendFormat("{0}", lsmodifyqry);
                    }
                    else
                    {
                        loQueryTwo.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQueryTwo.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));

                    }
                }
                else
                {
                    loQueryTwo.AppendFormat(" and TBLCDSLCLDETAILS.daccountclosingdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                    loQueryTwo.AppendFormat(" and TBLCDSLCLDETAILS.daccountclosingdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));

                }
                // Closes the EXISTS opened above. FamilyQry then filters the outer query on the
                // client master.
                loQueryTwo.AppendFormat(" ) ");
                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQueryTwo.AppendLine(FamilyQry); }

                //comany
                loQueryThree.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                loQueryThree.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                loQueryThree.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                loQueryThree.AppendFormat(" and TBLCDSLREPORT.nreportcode=1 ");

                //poa
                loQueryFour.AppendLine("select TBLCDSLBOPOAHOLDER.nfirmnumber,TBLCDSLBOPOAHOLDER.cclientboid,TBLCDSLBOPOAHOLDER.cpoaid,TBLCDSLBOPOAHOLDER.cholder,TBLCDSLBOPOAHOLDER.cmasterpoaid,initcap(nvl(TBLCDSLPOAASSIGNMENT.caccountname,null)) as caccountname,CGPABPAFLAG ");
                loQueryFour.AppendLine(" from TBLCDSLBOPOAHOLDER,TBLCDSLCLMAST,tblcdslcldetails,TBLCDSLPOAASSIGNMENT where ");
                loQueryFour.AppendLine(" TBLCDSLCLMAST.cclientboid = TBLCDSLBOPOAHOLDER.cclientboid(+) ");
                loQueryFour.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOPOAHOLDER.nfirmnumber(+) ");
                loQueryFour.AppendLine(" and TBLCDSLCLMAST.cclientboid = tblcdslcldetails.cclientboid ");
                loQueryFour.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslcldetails.nfirmnumber ");
                loQueryFour.AppendLine(" and TBLCDSLBOPOAHOLDER.nfirmnumber = TBLCDSLPOAASSIGNMENT.nfirmnumber(+) ");
                loQueryFour.AppendLine(" and TBLCDSLBOPOAHOLDER.cmasterpoaid = TBLCDSLPOAASSIGNMENT.cmasterpoaid(+) ");
                // The status test carries (+) so that it stays part of the outer join: a client
                // whose holder rows are all in another status still returns one row with null POA
                // columns.
                loQueryFour.AppendLine(" and TBLCDSLBOPOAHOLDER.cpoastatus(+) = 'N' ");
                // With "N" the holder test keeps (+), so only first holders are attached and
                // clients without one still appear. Any other value drops (+), which makes the
                // join inner, so only clients with a listed holder appear in TBLCDSLBOPOA.
                if (vIsIIHoldPoa == "N")
                {
                    loQueryFour.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') ");
                }
                else
                {
                    loQueryFour.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder in ('1','2','3','FRH','SRH','TRH') ");
                }

                // The same status-driven date rule as the main query, so TBLCDSLBOPOA and TblMain
                // select the same clients.
                if (vDPSTATUS != "C" & vDPSTATUS != "X" & vDPSTATUS != "CLS" & vDPSTATUS != "TBC")
                {

                    if (isModifydate == true)
                    {
                        loQueryFour.AppendFormat("{0}", lsmodifyqry);
                    }
                    else
                    {
                        loQueryFour.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQueryFour.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));

                    }
                }
                else
                {
                    if (vDPSTATUS == "C" | vDPSTATUS == "CLS")
                    {
                        loQueryFour.AppendFormat(" and TBLCDSLCLDETAILS.daccountclosingdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQueryFour.AppendFormat(" and TBLCDSLCLDETAILS.daccountclosingdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));

                    }
                    else
                    {
                        loQueryFour.AppendFormat(" and (( TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQueryFour.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", dtTODATE.ToString("dd/MM/yyyy"));
                        loQueryFour.AppendFormat(" and not exists (select 'x' from tblcdslclboclosure where tblcdslclboclosure.nfirmnumber= {0} ", lnFirmNumber);
                        loQueryFour.AppendFormat(" and tblcdslclmast.cclientboid=tblcdslclboclosure.cclientboid and tblcdslclmast.nfirmnumber=tblcdslclboclosure.nfirmnumber ) ) ");
                        loQueryFour.AppendFormat(" or  ( exists (select 'x' from tblcdslclboclosure where tblcdslclboclosure.nfirmnumber= {0} ", lnFirmNumber);
                        loQueryFour.AppendFormat(" and tblcdslclmast.cclientboid=tblcdslclboclosure.cclientboid and tblcdslclmast.nfirmnumber=tblcdslclboclosure.nfirmnumber  ");
                        loQueryFour.AppendFormat(" and tblcdslclboclosure.DREQUESTEDCLOSUREDATE >= to_date('{0}', 'dd/mm/yyyy') ", dtFROMDATE.ToString("dd/MM/yyyy"));
                        loQueryFour.AppendFormat(" and tblcdslclboclosure.DREQUESTEDCLOSUREDATE <= to_date('{0}', 'dd/mm/yyyy')  )) ) ", dtTODATE.ToString("dd/MM/yyyy"));

                    }
                }

                // The same status CASE as the main query. Its first-letter rule means "CLS" also
                // takes clients with status "C".
                loQueryFour.AppendFormat(" and 1 = (case ");
                loQueryFour.AppendFormat("       when substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1) = substr('{0}', 1, 1) and substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1)='A'  then ", EscapeLetterQueryValue(vDPSTATUS.Trim()));
                loQueryFour.AppendFormat("      1 ");
                loQueryFour.AppendFormat("       when substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1) = substr('{0}', 1, 1) and substr(trim(TBLCDSLCLMAST.cclientstatus), 1, 1)='C'  then ", EscapeLetterQueryValue(vDPSTATUS.Trim()));
                loQueryFour.AppendFormat("      1 ");
                loQueryFour.AppendFormat("     when trim(TBLCDSLCLMAST.cclientstatus) = '{0}'  then  ", EscapeLetterQueryValue(vDPSTATUS.Trim()));
                loQueryFour.AppendFormat("      1 ");
                loQueryFour.AppendFormat("  end)  ");
                // This fragment is the only firm filter on the client master in this query.
                loQueryFour.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);

                if (!string.IsNullOrWhiteSpace(FamilyQry)) { loQueryFour.AppendLine(FamilyQry); }

                // Pairs each SQL string with the name its result table is meant to carry. The
                // report locates tables by these names, so they must not change independently of
                // it.
                List<lcQueryList> loQries = new List<lcQueryList>();

                lcQueryList lcData = new lcQueryList();
                lcQueryList lcData1 = new lcQueryList();
                lcQueryList lcData2 = new lcQueryList();
                lcQueryList lcData3 = new lcQueryList();

                lcData.lcQuery = loQuery.ToString();
                lcData.lcTableName = "TblMain";

                lcData1.lcQuery = loQueryTwo.ToString();
                lcData1.lcTableName = "TblAuthSign";

                lcData2.lcQuery = loQueryThree.ToString();
                lcData2.lcTableName = "TBLCDSLCOMPANYAuthSign";

                lcData3.lcQuery = loQueryFour.ToString();
                lcData3.lcTableName = "TBLCDSLBOPOA";

                loQries.Add(lcData);
                loQries.Add(lcData1);
                loQries.Add(lcData2);
                loQries.Add(lcData3);

                // The four queries are handed over together as one list.
                ExecuteQueryUsingThread(loQries);


                // Even on success the message holds the main, signatory and POA SQL, which leaves
                // a trace of what ran. The company query is not included.
                lcErrorMessage = "OKQuery : " + loQuery.ToString() + System.Environment.NewLine + loQueryTwo.ToString() + " " + loQueryFour.ToString();

                // When a caller asks for errors, the main and signatory SQL are appended a second
                // time under a "Query : " label.
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + loQuery.ToString() + System.Environment.NewLine + loQueryTwo.ToString();
                }


                // Returns the class-level loDataSet as it stands after ExecuteQueryUsingThread has
                // been called.
                return loDataSet;
            }
            catch (Exception ex)
            {
                // On failure the message holds the stack trace followed by whatever main SQL had
                // been built so far, and the method returns null.
                lcErrorMessage = ex.StackTrace.ToString() + " " + loQuery.ToString();
                return null;
            }


        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: D'SOUZA
        /// becomes D''SOUZA. Null comes back as null, which string.Format renders as empty text.
        /// </summary>
        private static string EscapeLetterQueryValue(string lcValue)
        {
            return lcValue == null ? null : lcValue.Replace("'", "''");
        }

        /// <summary>
        /// Normalises a comma-separated client list into a quoted SQL IN list, whether or not the
        /// input was already wrapped in parentheses and quotes. It is called only with non-blank
        /// input, so Trim does not see null.
        /// </summary>
        private static string BuildLetterClientList(string lcClients)
        {
            string lcList = lcClients.Trim();
            // One pair of surrounding parentheses is removed so that "(A,B)" and "A,B" are handled
            // alike.
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            // Each item is trimmed. If it is already single-quoted, the quotes are removed and
            // doubled quotes are undone, then it is escaped and quoted again. Example: "('A1',
            // B2)" becomes items 'A1' and B2, then 'A1' and 'B2'. A trailing comma yields an empty
            // '' item.
            var loItems = lcList.Split(',')
                .Select(s => s.Trim())
                .Select(s => s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2).Replace("''", "'") : s)
                .Select(s => "'" + EscapeLetterQueryValue(s) + "'");
            // Rejoins the items with commas inside parentheses, ready for "in {0}". For example,
            // A1 and B2 give ('A1','B2').
            return "(" + string.Join(",", loItems) + ")";
        }
    }
}
