/*
 * Builds one Oracle SQL text for a nominee register, runs it through ExecuteDataTable and returns
 * the rows as a DataTable. ReportNomineeRegData first gathers optional client filters into one
 * string of leading And clauses. It then writes a with-clause of guardian details, a main select
 * of nominee rows and, on request, two union all branches for clients without a usable nominee.
 * The same filter string is appended to every branch, so each branch must keep TBLCDSLCLMAST in
 * its from list. EscapeNomineeSqlLiteral and BuildNomineeClientList turn caller text into quoted
 * literals before it is embedded.
 */
using System;
using System.Data;
using System.Text;


using Oracle.ManagedDataAccess.Client;

using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

using System.Data.SqlClient;

using System.Web;
using System.Diagnostics;


namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns the report rows, or null when any step inside the try throws. A text filter
        /// applies only when both ends of its range are non-blank and its flag is set. vNSORTORDER
        /// values 0 to 4 pick an order by, and any other value leaves the rows unordered.
        /// lcErrorMessage holds "OK", optionally followed by the SQL, or on failure the stack trace
        /// followed by the SQL built so far.
        /// </summary>
        public DataTable ReportNomineeRegData
          ( long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vCFROMCLIENTNAME, string vCTOCLIENTNAME, bool vALPHA, string vCFROMCLIENTID, string vCTOCLIENTID, bool vCODE,
          string vUDSClients, bool vNONE, bool vIsACOpenDate, String vCINCLUDENONOMINEE, int vNSORTORDER, string vIsBranch, string vFinancialyear, String vUsername,  ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Holds the whole statement and is declared before the try, so the catch can report
            // the partial text.
            StringBuilder strReportsql = new StringBuilder();
            StringBuilder strNominee = new StringBuilder();
            // Every clause added here begins with And, so the string can follow a where clause
            // that already has conditions. Empty means no extra filter.
            string strwhere = string.Empty;
  

            try
            {
                // Alph range
                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTNAME)) & (!string.IsNullOrWhiteSpace(vCTOCLIENTNAME)))
                {
                    if (vALPHA)
                    {
                        // Names compare as text, so a range from A to C keeps Baker but drops
                        // Cole, because Cole sorts after the single letter C. Both ends are
                        // trimmed and quote-escaped, and this clause opens a parenthesis.
                        strwhere += string.Format(" And ( (TBLCDSLCLMAST.cclientname) >= '{0}' ", EscapeNomineeSqlLiteral(vCFROMCLIENTNAME.Trim()));
                        // Closes the parenthesis opened by the previous clause, so the pair acts
                        // as one condition.
                        strwhere += string.Format(" And  (TBLCDSLCLMAST.cclientname) <= '{0}' )", EscapeNomineeSqlLiteral(vCTOCLIENTNAME.Trim())); 

                    }

                }
                // With one end of the id range blank, no id filter is added even when vCODE is
                // set.
                if ((!string.IsNullOrWhiteSpace(vCFROMCLIENTID)) & (!string.IsNullOrWhiteSpace(vCTOCLIENTID)))
                {
                    if (vCODE)
                    {
                        // Same pattern as the name range, applied to beneficiary ids compared as
                        // text.
                        strwhere += string.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ", EscapeNomineeSqlLiteral(vCFROMCLIENTID.ToString()));
                        strwhere += string.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )", EscapeNomineeSqlLiteral(vCTOCLIENTID.ToString()));
                    }
                }
                // sellected client
                if ((!string.IsNullOrWhiteSpace(vUDSClients)))
                {
                    // vNONE must be set, and the list must be non-blank, for the selected-client
                    // filter to apply.
                    if (vNONE)
                    {
                        // BuildNomineeClientList rebuilds the caller's list so that each item is
                        // quoted and escaped, giving text like ('A1','B2').
                        strwhere += string.Format(" And TBLCDSLCLMAST.cclientboid  in {0} ", BuildNomineeClientList(vUDSClients));
                    }
                }

                // Zero or a negative firm number adds no firm filter, so clients of every firm can
                // appear.
                if (vFirmnumber > 0)
                {
                    strwhere += string.Format(" And TBLCDSLCLMAST.nfirmnumber  = {0} ", vFirmnumber);
                }
                
                // Only the exact text Y turns this on. Lower-case y or null leaves branches
                // unrestricted.
                if (vIsBranch == "Y")
                {
                    // Limits clients to the branches listed for this user and financial year in
                    // tblCdslInetuser. This clause opens a subquery that the next clause closes.
                    strwhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeNomineeSqlLiteral(vFinancialyear), vFirmnumber, EscapeNomineeSqlLiteral(vUsername));
                    // Adds the sub-branches the same user may log in to, then closes the in list.
                    // A plain union also drops duplicate branch codes.
                    strwhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeNomineeSqlLiteral(vUsername));
                }

                strReportsql.AppendFormat(" with ");
                // nomineegr1 gives one row per guardian record, keyed by firm, client and nominee
                // number, so the main select can outer-join it to each nominee.
                strReportsql.AppendFormat(" nomineegr1 as (select TBLCDSLCUSTNMGUARDIAN.nfirmnumber,TBLCDSLCUSTNMGUARDIAN.cclientboid,TBLCDSLCUSTNMGUARDIAN.nnomineeno , ");
                // Inner trims drop padding on each part and the outer trim drops edge spaces. An
                // empty middle name still leaves two spaces between the first and last names.
                strReportsql.AppendFormat("   trim(trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianfirstname) || ' ' ||                     ");
                strReportsql.AppendFormat("              trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianmiddlename) || ' ' ||              ");
                strReportsql.AppendFormat("              trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianlastname)) as cnmguardianname,     ");
                strReportsql.AppendFormat("        trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianaddress1) as cnmguardianaddress1,        ");
                strReportsql.AppendFormat("        trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianaddress2) as cnmguardianaddress2,        ");
                strReportsql.AppendFormat("        trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianaddress3) as cnmguardianaddress3,        ");
                strReportsql.AppendFormat("        trim(TBLCDSLCUSTNMGUARDIAN.cnmguardiancity) as cnmguardiancity,                ");
                strReportsql.AppendFormat("        trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianstate) as cnmguardianstate,              ");
                strReportsql.AppendFormat("        trim(TBLCDSLCUSTNMGUARDIAN.cnmguardiancountry) as cnmguardiancountry,          ");
                strReportsql.AppendFormat("        trim(TBLCDSLCUSTNMGUARDIAN.cnmguardianpin) as cnmguardianpin,                   ");
              
                strReportsql.AppendFormat("        TBLCDSLCUSTNMGUARDIAN.cresidualcode as cnmgrresidualcode,                   ");
                strReportsql.AppendFormat("        TBLCDSLCUSTNMGUARDIAN.nsharepercent as nnmgrsharepercent,                   ");
                strReportsql.AppendFormat("        TBLCDSLNOMINEERELATION.crelationship as cnmgrrelation                   ");
                strReportsql.AppendFormat("        from TBLCDSLCUSTNMGUARDIAN, TBLCDSLNOMINEERELATION                                       ");
                // The (+) makes the relation side optional, so a guardian with an unknown relation
                // code is kept with a null relation.
                strReportsql.AppendFormat("   where TBLCDSLCUSTNMGUARDIAN.crelationcode  = TBLCDSLNOMINEERELATION.crelationcode (+) ");
                // Filtering guardian rows by firm here keeps the with-clause from covering every
                // firm when only one is asked for.
                if (vFirmnumber > 0)
                {
                    strReportsql.AppendFormat("   and TBLCDSLCUSTNMGUARDIAN.nfirmnumber  = {0} ", vFirmnumber);
                }
                strReportsql.AppendFormat(" ) ");
                // The main branch lists one row per named nominee. Its column order and count set
                // the layout that both union all branches below must repeat.
                strReportsql.AppendFormat(" select TBLCDSLCUSTNOMINEE.nfirmnumber as nfirmnumber, TBLCDSLCUSTNOMINEE.cclientboid as cclientboid, ");
                strReportsql.AppendFormat(" TBLCDSLCUSTNOMINEE.cdpinternalreferenceno as cdpinternalreferenceno, tblcdslcustnominee.nnomineeno,TBLCDSLCUSTNOMINEE.cnomineename as cnomineename, ");
                strReportsql.AppendFormat(" nvl(TBLCDSLCUSTNOMINEE.cnomineeaddress1, ' ') as cnomineeaddress1, ");
                strReportsql.AppendFormat(" nvl(TBLCDSLCUSTNOMINEE.cnomineeaddress2, ' ') as cnomineeaddress2, TBLCDSLCUSTNOMINEE.cminor as cminor, ");
                // Prefixing chr(160), a non-breaking space, turns the birth date into text in the
                // session's default date format. Text here also lets the other branches supply ' '
                // for this column.
                strReportsql.AppendFormat(" chr(160) || TBLCDSLCUSTNOMINEE.dminordateofbirth as dminordateofbirth, ");
                strReportsql.AppendFormat(" nvl(TBLCDSLCUSTNOMINEE.cnomineemiddlename, ' ') as cnomineemiddlename, ");
                strReportsql.AppendFormat(" nvl(TBLCDSLCUSTNOMINEE.cnomineelastname, ' ') as cnomineelastname, TBLCDSLCUSTNOMINEE.nregno as nregno, ");
                strReportsql.AppendFormat(" nvl(TBLCDSLCUSTNOMINEE.cnomineeaddress3, ' ') as cnomineeaddress3, nvl(TBLCDSLCUSTNOMINEE.cnomineecity, ' ') as cnomineecity, ");
                strReportsql.AppendFormat(" nvl(TBLCDSLCUSTNOMINEE.cnomineestate, ' ') as cnomineestate, nvl(TBLCDSLCUSTNOMINEE.cnomineecountry, ' ') as cnomineecountry, ");
                strReportsql.AppendFormat(" nvl(TBLCDSLCUSTNOMINEE.cnomineepin, ' ') as cnomineepin,  TBLCDSLCUSTNOMINEE.dnomineesetupdate as dnomineesetupdate, ");
                strReportsql.AppendFormat(" TBLCDSLCUSTNOMINEE.cnomineeemail as cnomineeemail, TBLCDSLCUSTNOMINEE.cnomineephone as cnomineephone, ");
                strReportsql.AppendFormat(" TBLCDSLCLMAST.cclientname as cclientname, TBLCDSLDPSTATUS.cdpstatusdescription as cdpstatusdescription,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode, ");
                // Adds 216 months to the minor's birth date, which is the day the minor turns 18.
                // A birth date of 15/03/2010 gives 15/03/2028, and a null birth date gives null.
                strReportsql.AppendFormat(" to_char(add_months(TBLCDSLCUSTNOMINEE.dminordateofbirth, 18 * 12),'dd/mm/yyyy') as cpoaminordate, ");
                strReportsql.AppendFormat(" TBLCDSLCUSTNOMINEE.nsharepercent,");
                strReportsql.AppendFormat(" TBLCDSLCUSTNOMINEE.cresidualcode,");
                strReportsql.AppendFormat(" TBLCDSLNOMINEERELATION.crelationship,");
                strReportsql.AppendFormat(" TBLCDSLCUSTNOMINEE.CNOMINEEPAN,TBLCDSLCUSTNOMINEE.CNOMINEEUID,tblcdslcldetails.daccountopeningdate, ");
                // Joins suffix, title, first, middle and last name from the holder row with single
                // spaces. Because the holder join is outer, a client with no holder row gets null
                // here once Oracle trims the all-space result.
                strReportsql.AppendFormat(" trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,''))||' ' || trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                strReportsql.AppendFormat(" trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                strReportsql.AppendFormat(" nomineegr1.cnmguardianname, ");
                strReportsql.AppendFormat(" 	nomineegr1.cnmguardianaddress1, nomineegr1.cnmguardianaddress2, nomineegr1.cnmguardianaddress3, ");
                strReportsql.AppendFormat(" nomineegr1.cnmguardiancity, nomineegr1.cnmguardianstate, nomineegr1.cnmguardiancountry,  nomineegr1.cnmguardianpin, ");
                strReportsql.AppendFormat(" nomineegr1.cnmgrresidualcode,nomineegr1.nnmgrsharepercent,nomineegr1.cnmgrrelation,");
                strReportsql.AppendFormat(" TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cremark ");
                strReportsql.AppendFormat(" from TBLCDSLCUSTNOMINEE, TBLCDSLCLMAST, TBLCDSLCLDETAILS,TBLCDSLCUSTSTHOLDER, TBLCDSLDPSTATUS, nomineegr1,  ");
                // Grouping the sub-status table by code leaves one row per code, so the outer join
                // cannot duplicate nominee rows.
                strReportsql.AppendFormat("   (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS,TBLCDSLNOMINEERELATION ");
                strReportsql.AppendFormat(" where TBLCDSLCUSTNOMINEE.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                strReportsql.AppendFormat(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus  ");
                strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.crelationcode = TBLCDSLNOMINEERELATION.crelationcode(+)");
                // In Oracle a null name fails this test just as a single-space name does. When the
                // no-nominee branches are included, both kinds are picked up there.
                strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.cnomineename != ' '  ");

                strReportsql.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid  ");
                strReportsql.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                strReportsql.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                strReportsql.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                // The three-part outer join on firm, client and nominee number attaches the
                // matching guardian, if any. A nominee with several guardian rows appears once per
                // guardian row.
                strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.cclientboid = nomineegr1.cclientboid(+) ");
                strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.nfirmnumber = nomineegr1.nfirmnumber(+) ");
                strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.nnomineeno=nomineegr1.nnomineeno(+)  ");
                strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                strReportsql.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                strReportsql.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTNOMINEE.nfirmnumber  ");
                strReportsql.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTNOMINEE.cclientboid  ");
                // if ac opening date selected
                if (vIsACOpenDate)
                {
                    // With vIsACOpenDate the range applies to the account opening date, and
                    // otherwise to the nominee setup date. Both ends are bounds, and each is
                    // parsed as dd/mm/yyyy.
                    strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                    strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                }
                else
                {
                    strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.DNOMINEESETUPDATE >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")); 
                    strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.DNOMINEESETUPDATE <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                }

                // Appended after the date clauses so the filter's leading And continues this where
                // clause.
                if (!string.IsNullOrWhiteSpace(strwhere))
                {
                    strReportsql.AppendFormat("{0}", strwhere);
                }
                // Only the exact text Y adds the two no-nominee branches. They use union all, so
                // no rows are merged or removed across branches.
                if (vCINCLUDENONOMINEE == "Y")
                {
                    strReportsql.AppendFormat(" union all ");
                    // This branch covers clients whose nominee record exists but has a null or
                    // blank name. It returns one placeholder row per such record, with nomineeno
                    // 0.
                    strReportsql.AppendFormat(" select TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid, ");
                    // Literal placeholders stand in for every nominee and guardian column, so the
                    // column count and types match the main select. dnomineesetupdate is null, so
                    // these rows have no setup date.
                    strReportsql.AppendFormat("  TBLCDSLCLMAST.cdpinternalreferenceno as cdpinternalreferenceno,0 as nnomineeno, 'No Nominee  ' as cnomineename, ' ' as cnomineeaddress1, ");
                    strReportsql.AppendFormat("  ' ' as cnomineeaddress2, ' ' as cminor, ' ' as dminordateofbirth, ' ' as cnomineemiddlename, ' ' as cnomineelastname, ");
                    strReportsql.AppendFormat("  0 as nregno, ' ' as cnomineeaddress3, ' ' as cnomineecity, ' ' as cnomineestate, ' ' as cnomineecountry, ");
                    strReportsql.AppendFormat("  ' ' as cnomineepin, null as dnomineesetupdate, ' ' as cnomineeemail, ' ' as cnomineephone, ");
                    strReportsql.AppendFormat("  TBLCDSLCLMAST.cclientname as cclientname, TBLCDSLDPSTATUS.cdpstatusdescription as cdpstatusdescription,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode, ");
                    strReportsql.AppendFormat(" ' ' as cpoaminordate, ");
                    strReportsql.AppendFormat(" 0 as nsharepercent,");
                    strReportsql.AppendFormat(" ' ' as cresidualcode,");
                    strReportsql.AppendFormat(" ' ' as crelationship,");
                    strReportsql.AppendFormat(" ' ' as CNOMINEEPAN,' ' as  CNOMINEEUID,tblcdslcldetails.daccountopeningdate, ");
                    strReportsql.AppendFormat(" trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,''))||' ' || trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
                    strReportsql.AppendFormat(" trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,'')||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
                    strReportsql.AppendFormat(" ' ' as cnmguardianname, ");
                    strReportsql.AppendFormat(" ' ' as cnmguardianaddress1, ' ' as cnmguardianaddress2, ' ' as cnmguardianaddress3, ");
                    strReportsql.AppendFormat(" ' ' as cnmguardiancity,' ' as cnmguardianstate, ' '  as cnmguardiancountry,  ' ' as cnmguardianpin, ");
                    strReportsql.AppendFormat(" ' ' as cnmgrresidualcode, 0 as nnmgrsharepercent,' ' as cnmgrrelation,");
                    strReportsql.AppendFormat("   TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cremark ");
                    // The nominee table stays in this from list because the blank-name test and
                    // the setup-date filter below read its columns.
                    strReportsql.AppendFormat("  from TBLCDSLCUSTNOMINEE, TBLCDSLCLMAST, TBLCDSLCLDETAILS,TBLCDSLCUSTSTHOLDER, TBLCDSLDPSTATUS,  ");
                    strReportsql.AppendFormat("   (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS ");
                    strReportsql.AppendFormat("  where TBLCDSLCUSTNOMINEE.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    strReportsql.AppendFormat("  and TBLCDSLCUSTNOMINEE.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    strReportsql.AppendFormat("  and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                    strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                    strReportsql.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                    // nvl makes a null name equal to a single space, so null and blank names both
                    // qualify.
                    strReportsql.AppendFormat("  and nvl(TBLCDSLCUSTNOMINEE.cnomineename,' ') = ' ' ");
                    strReportsql.AppendFormat("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    strReportsql.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                    strReportsql.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber (+) ");
                    strReportsql.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid (+) ");
                    //if ac opening date selected
                    if (vIsACOpenDate)
                    {
                        strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                        strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    }
                    else
                    {
                        strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.DNOMINEESETUPDATE >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                        strReportsql.AppendFormat(" and TBLCDSLCUSTNOMINEE.DNOMINEESETUPDATE <= to_date('{0}', 'dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")); 
                    }

                    // Uses the same filter string as the main branch, so both branches cover the
                    // same clients.
                    if (!string.IsNullOrWhiteSpace(strwhere))
                    {
                        strReportsql.AppendFormat("{0}", strwhere);
                    }

                    strReportsql.AppendFormat(" union all ");
                    // This branch covers clients with no nominee record at all, found by the not
                    // exists test below.
                    strReportsql.AppendFormat(" select TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid, ");
                    strReportsql.AppendFormat("  TBLCDSLCLMAST.cdpinternalreferenceno as cdpinternalreferenceno,0 as nnomineeno, 'No Nominee  ' as cnomineename, ' ' as cnomineeaddress1, ");
                    strReportsql.AppendFormat("  ' ' as cnomineeaddress2, ' ' as cminor, ' ' as dminordateofbirth, ' ' as cnomineemiddlename, ' ' as cnomineelastname, ");
                    strReportsql.AppendFormat("  0 as nregno, ' ' as cnomineeaddress3, ' ' as cnomineecity, ' ' as cnomineestate, ' ' as cnomineecountry, ");
                    strReportsql.AppendFormat("  ' ' as cnomineepin, null as dnomineesetupdate, ' ' as cnomineeemail, ' ' as cnomineephone, ");
                    strReportsql.AppendFormat("  TBLCDSLCLMAST.cclientname as cclientname, TBLCDSLDPSTATUS.cdpstatusdescription as cdpstatusdescription,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode, ");
                    strReportsql.AppendFormat(" ' ' as cpoaminordate, ");
                    strReportsql.AppendFormat(" 0 as nsharepercent,");
                    strReportsql.AppendFormat(" ' ' as cresidualcode,");
                    strReportsql.AppendFormat(" ' ' as crelationship,");
                    strReportsql.AppendFormat(" ' ' as CNOMINEEPAN,                                                          ");
                    strReportsql.AppendFormat("        ' ' as CNOMINEEUID,                                                   ");
                    strReportsql.AppendFormat("        tblcdslcldetails.daccountopeningdate,                                 ");
                    strReportsql.AppendFormat("        trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '') || ' ' ||                 ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '')) || ' ' ||            ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '')) || ' ' ||        ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '')) || ' ' ||       ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname, ''))) as cClientShName,");
                    strReportsql.AppendFormat("        trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '') || ' ' ||                 ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '')) || ' ' ||            ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '')) || ' ' ||        ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '')) || ' ' ||       ");
                    strReportsql.AppendFormat("             trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname, ''))) as cClientThName,");
                    strReportsql.AppendFormat(" ' ' as cnmguardianname, ");
                    strReportsql.AppendFormat(" ' ' as cnmguardianaddress1, ' ' as cnmguardianaddress2, ' ' as cnmguardianaddress3, ");
                    strReportsql.AppendFormat(" ' ' as cnmguardiancity,' ' as cnmguardianstate, ' '  as cnmguardiancountry,  ' ' as cnmguardianpin, ");
                    strReportsql.AppendFormat(" ' ' as cnmgrresidualcode, 0 as nnmgrsharepercent,' ' as cnmgrrelation,");
                    strReportsql.AppendFormat("  TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cremark ");
                    // There is no nominee table here, so the guardian with-clause and the relation
                    // table are not joined either.
                    strReportsql.AppendFormat("  from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLDPSTATUS,    (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode) TBLCDSLCUSTSUBSTATUS, TBLCDSLCUSTSTHOLDER ");
                    // The test is correlated on both client and firm, so a client counts as having
                    // a nominee only within its own firm.
                    strReportsql.AppendFormat("  where not exists (select 'X' ");
                    strReportsql.AppendFormat("  from TBLCDSLCUSTNOMINEE ");
                    strReportsql.AppendFormat("  where TBLCDSLCUSTNOMINEE.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    strReportsql.AppendFormat("  and TBLCDSLCUSTNOMINEE.nfirmnumber = TBLCDSLCLMAST.nfirmnumber) ");
                    strReportsql.AppendFormat("  and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                    strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                    strReportsql.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                    strReportsql.AppendFormat("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                    strReportsql.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");                                        
                    strReportsql.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)   ");
                    strReportsql.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)   ");

                    // if ac opening data is selected
                    if (vIsACOpenDate)
                    {
                        // Only the account opening date can limit this branch. In setup-date mode
                        // these clients have no setup date, so no date clause is added and only
                        // strwhere filters them.
                        strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                        strReportsql.AppendFormat(" and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));

                    }
                    if (!string.IsNullOrWhiteSpace(strwhere))
                    {
                        strReportsql.AppendFormat("{0}", strwhere);
                    }
                }
                // sort by clientname, client boid, setup date or registration number
                switch (vNSORTORDER)
                {
                    // The order by follows the last union branch and sorts the combined result by
                    // output column names.
                    case 0:
                        strReportsql.AppendFormat(" order by cClientname");
                        break;
                    case 1:
                        strReportsql.AppendFormat(" order by cclientboid ");
                        break;
                    case 2:
                        // Sorting by dnomineesetupdate puts no-nominee rows, whose setup date is
                        // null, last under Oracle's default ascending order.
                        strReportsql.AppendFormat(" order by dnomineesetupdate,cClientname");
                        break;
                    case 3:
                        strReportsql.AppendFormat(" order by dnomineesetupdate,cclientboid ");
                        break;
                    case 4:
                        // No-nominee rows carry nregno 0, which sorts ahead of any positive
                        // registration number.
                        strReportsql.AppendFormat(" order by nRegno");
                        break;


                }


                // Set before execution. If ExecuteDataTable throws, the catch overwrites it.
                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    // With lbReturnError the full SQL text follows the OK prefix directly, with no
                    // separator.
                    lcErrorMessage = "OK" + strReportsql.ToString();
                }
                // ExecuteDataTable runs the finished text, and its table is passed straight back
                // to the caller.
                return ExecuteDataTable(strReportsql.ToString());
            }
            catch (Exception Ex)
            {
                // The exception is not rethrown, so the caller learns of the failure only from the
                // null return and this message.
                lcErrorMessage = Ex.StackTrace.ToString() + " " + strReportsql.ToString();
                return null;
            }
        }

        private static string EscapeNomineeSqlLiteral(string value)
        {
            // Doubling each quote keeps a value inside one SQL string literal, so O'Neil becomes
            // O''Neil. Null stays null, and string.Format then renders it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts a comma list with or without outer parentheses and with or without quoted items.
        /// It returns a parenthesised list of quoted items for an in clause.
        /// </summary>
        private static string BuildNomineeClientList(string value)
        {
            string list = value.Trim();
            // Outer parentheses are removed only when both are present.
            if (list.StartsWith("(") && list.EndsWith(")"))
            {
                list = list.Substring(1, list.Length - 2);
            }
            StringBuilder result = new StringBuilder("(");
            // The split ignores quotes, so a comma inside a quoted item also splits it.
            string[] parts = list.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                string item = parts[i].Trim();
                // An item already in quotes is unwrapped and its doubled quotes are restored, so
                // the escape below does not double them twice. Both 'O''Neil' and O'Neil end up as
                // 'O''Neil'.
                if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
                {
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                // Commas go only between items, so A1, B2 becomes ('A1','B2'), and an input of
                // just () becomes ('').
                if (i > 0)
                {
                    result.Append(",");
                }
                result.Append("'").Append(EscapeNomineeSqlLiteral(item)).Append("'");
            }
            result.Append(")");
            return result.ToString();
        }
  
    }
}
