/*
 * Builds one Oracle query that lists a firm's client holdings on a date, grouped by holding type
 * and valued at a closing rate, and can add or substitute rows for clients that hold nothing on
 * that date. Text filters are escaped first. vZeroHolding then decides which parts are written: a
 * holdings select, a no-holding select, or both joined by UNION. WITH blocks in front of them
 * supply the firm's rate flags and a per-client POA flag. vIsNewClosingRate chooses between rates
 * computed once per ISIN in a WITH block and rates computed inside the select for each row. The
 * text runs through ExecuteQueryUsingThread as a single query named TblMain, the inherited
 * loDataSet field is returned, and errors are recorded in the ref message and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace TelraVio
{
    public partial class MainReport:ValidateConnection
    {
        /// <summary>
        /// vZeroHolding selects the parts. A writes the holdings select and a no-holding select
        /// joined by UNION, E writes only the holdings select, and Z writes only the no-holding
        /// select. Holdings are read on vFromdate, while rates are taken for vMARKETDATE. Empty or
        /// whitespace text filters are skipped rather than matched. vHOLDINGTYPE is placed between
        /// IN parentheses as it stands, so a value of 1,3 gives in (1,3).
        /// </summary>
        public DataSet HoldingTypeWiseReportData(long vFirmnumber, string vZeroHolding,
            DateTime vFromdate, DateTime vMARKETDATE, bool vIsNewClosingRate,
            string vFROMCODE, string vCLIENTBOID,string vBranchcode,string vFamilyFromcode,string vFamilyTocode,
            string vGroupcode, string vHOLDINGTYPE, string vUDSClients,bool vIsBranch,
            string vFinancialyear,string vUsername,
            ref string lcErrorMessage,  bool lbReturnError = false)
        {
            // Keeps a copy of the finished text for the catch block. It stays empty if a failure
            // happens before the copy is made, so the error message then shows an empty query.
            StringBuilder loQry = new StringBuilder();

            // These calls run before the try block, so an exception thrown here reaches the caller
            // without lcErrorMessage being set. Later steps place these values straight into
            // quoted literals, including the branch subquery, without escaping them again.
            vFROMCODE = EscapeSqlLiteral(vFROMCODE);
            vCLIENTBOID = EscapeSqlLiteral(vCLIENTBOID);
            vBranchcode = EscapeSqlLiteral(vBranchcode);
            vFamilyFromcode = EscapeSqlLiteral(vFamilyFromcode);
            vFamilyTocode = EscapeSqlLiteral(vFamilyTocode);
            vGroupcode = EscapeSqlLiteral(vGroupcode);
            vFinancialyear = EscapeSqlLiteral(vFinancialyear);
            vUsername = EscapeSqlLiteral(vUsername);

            try
            {
                StringBuilder loCommand = new StringBuilder();
                // A and E both need the holdings select, so they share this part, and Z skips it.
                // Any value other than A, E or Z writes neither part, which leaves only the ORDER
                // BY text in the command.
                if (vZeroHolding == "A" || vZeroHolding == "E")
                {
                    // tblparam holds the firm's two rate flags, with a missing flag read as N. The
                    // holdings join to it by firm, so a firm with no parameter row returns no
                    // holding rows.
                    loCommand.AppendLine(@"with tblparam as (select nfirmnumber,nvl(TBLCDSLPARAMETER.cgetlastclrate,'N') as cgetlastclrate ,");
                    loCommand.AppendFormat(@"nvl(TBLCDSLPARAMETER.cgetfacevalue,'N') as cgetfacevalue from TBLCDSLPARAMETER where nfirmnumber= {0} ) ", vFirmnumber);


                    // tempbopoahold gives one row per client of the firm. cClientPOA is Y when a
                    // holder row with cholder 1 or FRH and Cpoastatus N exists, else N, found by
                    // taking MAX over DECODE of the outer-joined holder id. In A mode the later
                    // no-holding select reuses this block, because a WITH clause at the head of a
                    // UNION serves every branch of it.
                    loCommand.AppendFormat("  , tempbopoahold as                                                      ");

                    loCommand.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,                                                   ");
                    loCommand.AppendFormat("         TBLCDSLCLMAST.cclientboid,                                                   ");
                    loCommand.AppendFormat("         max(decode(TBLCDSLBOPOAHOLDER.cclientboid, null, 'N', 'Y')) as cClientPOA    ");
                    loCommand.AppendFormat("    from TBLCDSLCLMAST, TBLCDSLBOPOAHOLDER, TBLCDSLCOMPANY                            ");
                    loCommand.AppendFormat("   where TBLCDSLCLMAST.cclientboid = TBLCDSLBOPOAHOLDER.cclientboid(+)                ");
                    loCommand.AppendFormat("     and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOPOAHOLDER.nfirmnumber(+)                ");
                    loCommand.AppendFormat("     and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                    // Both holder filters carry (+), so they take part in the outer join instead
                    // of removing clients. A client whose only holder rows fail them still gets
                    // one row, with N.
                    loCommand.AppendFormat("     and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH')                                           ");
                    loCommand.AppendFormat("     and TBLCDSLBOPOAHOLDER.Cpoastatus(+) = 'N'                                       ");

                    // E limits the POA block to clients that have a holding row on vFromdate.
                    if (vZeroHolding == "E")
                    {
                        loCommand.AppendFormat("      and exists                                                                      ");

                        loCommand.AppendFormat("   (select 'x'                                                                        ");
                        loCommand.AppendFormat("            from TBLCDSLBOHOLDINGNEW                                                  ");
                        loCommand.AppendFormat("           where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        // Oracle format masks ignore case, so dd/MM/yyyy here reads the same as
                        // the dd/mm/yyyy used elsewhere.
                        loCommand.AppendFormat("             and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                        loCommand.AppendFormat("             and TBLCDSLCLMAST.cclientboid = TBLCDSLBOHOLDINGNEW.cclientboid          ");
                        loCommand.AppendFormat("             and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOHOLDINGNEW.nfirmnumber)         ");
                    }

                    loCommand.AppendFormat("     and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber                       ");
                    loCommand.AppendFormat("   group by TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cclientboid)                     ");

                    // With vIsNewClosingRate the rate is worked out once per ISIN in a WITH block
                    // and joined in. Otherwise dpcdsl.closingrate is called inside the select for
                    // each row, twice: once for nrate and once for namt.
                    if (vIsNewClosingRate)
                    {
                        loCommand.AppendLine(@"  , isindetails as                                                                         ");
                        // isindetails lists each ISIN the firm holds on vFromdate across all
                        // clients and holding types, before any of the filters below. Rates are
                        // therefore computed for ISINs that those filters may later exclude.
                        loCommand.AppendLine(@"   (select distinct  TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber                                  ");
                        loCommand.AppendLine(@"   from TBLCDSLBOHOLDINGNEW                                                       ");
                        loCommand.AppendFormat(@" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        loCommand.AppendFormat(@" and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                        loCommand.AppendLine(@"   group by TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber),                             ");
                        // Every holding of the firm on vFromdate has its ISIN in isindetails, so
                        // the inner join to tblclosingrate below drops no holding row that the
                        // other joins keep.
                        loCommand.AppendLine(@"   tblclosingrate as                                                                           ");
                        loCommand.AppendLine(@"   (select isindetails.cisincode,                                                             ");
                        // The rate function gets the ISIN, vMARKETDATE and both tblparam flags, so
                        // each ISIN is priced once for the market date, not for the holding date.
                        loCommand.AppendFormat(@"         dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/mm/yyyy'),tblparam.CGETFACEVALUE,tblparam.cgetlastclrate)  ", vMARKETDATE.ToString("dd/MM/yyyy"));
                        loCommand.AppendLine(@"           .getrate() as nclosingrate                                                         ");
                        loCommand.AppendLine(@"   from isindetails,tblparam where isindetails.nfirmnumber=tblparam.nfirmnumber)                                                                       ");
                        loCommand.AppendLine(@"select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLHOLDINGTYPE.choldingtypedescription, ");
                        loCommand.AppendLine(@"TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLBOHOLDINGNEW.nholdingqty, ");
                        loCommand.AppendFormat("tblclosingrate.nclosingrate as nrate, ", vMARKETDATE.ToString("dd/MM/yyyy"));
                        // namt multiplies each group's summed quantity by the rate. Because
                        // nholdingqty and csettlementid are in the GROUP BY, a group only merges
                        // rows that repeat all grouped values. One row of 100 units at a rate of
                        // 12.5 gives 1250, and two identical such rows give 2500.
                        loCommand.AppendFormat("sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY,0))*tblclosingrate.nclosingrate  as namt, ", vMARKETDATE.ToString("dd/MM/yyyy"));
                        loCommand.AppendLine(@"tblcdslisinsectype.Csecuritytypedescription,nvl(tblcdslisinliststatus.cisinlisteddescription,' ') as cisinlisteddescription,TBLCDSLCUSTSTATUS.ccustomerstatus as cstatus,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as csubstatus,TBLCDSLCUSTCATEGORY.CCUSTOMERCATEGORY, ");
                        // cClientPOA is wrapped in MAX because it is not in the GROUP BY. Each
                        // client has one tempbopoahold row, so MAX returns that row's value.
                        loCommand.AppendLine(@"TBLCDSLDPSTATUS.cdpstatusdescription as cclientstatus,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cgroupcode,tblcdslcldetails.citpannumber,max(tempbopoahold.cClientPOA) as cClientPOA ");
                        // The inline view collapses tblcdslcustsubstatus to one row per substatus
                        // code, taking the highest status text, so the outer join to it cannot
                        // repeat a holding row.
                        loCommand.AppendLine("from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCUSTSTATUS,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS,TBLCDSLDPSTATUS,TBLCDSLBOHOLDINGNEW,TBLCDSLISIN,tblcdslisinliststatus,tblcdslisinsectype,TBLCDSLHOLDINGTYPE,tblparam,TBLCDSLCUSTCATEGORY,tblclosingrate,tempbopoahold ");
                        loCommand.AppendLine("where TBLCDSLBOHOLDINGNEW.nholdingtype=TBLCDSLHOLDINGTYPE.nholdingtype ");
                        loCommand.AppendLine("and TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLISIN.cisincode ");
                        loCommand.AppendLine("and TBLCDSLBOHOLDINGNEW.cisincode=tblclosingrate.cisincode ");
                        loCommand.AppendLine("and TBLCDSLISIN.cisinunlisted= tblcdslisinliststatus.cisinlistedstatus(+) ");
                        loCommand.AppendLine(" and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+) ");
                        loCommand.AppendLine("and  TBLCDSLBOHOLDINGNEW.nfirmnumber=tblparam.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                        // DP status and customer category are inner joins, so a client with no
                        // matching row in either table has no holding rows. Customer status,
                        // substatus, listing status and security type are outer joins and only
                        // leave their columns null.
                        loCommand.AppendLine("and  TBLCDSLCLMAST.cclientstatus=TBLCDSLDPSTATUS.cdpstatus ");
                        loCommand.AppendLine("and  TBLCDSLCLDETAILS.ncustomerstatuscode=TBLCDSLCUSTSTATUS.ncustomerstatuscode(+) ");
                        // These two fragments are appended without line breaks, so their leading
                        // and trailing spaces keep the condition apart from its neighbours.
                        loCommand.AppendFormat(@" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                        loCommand.AppendFormat(@"      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                        loCommand.AppendLine("and  TBLCDSLCLDETAILS.cCUSTOMERCATEGORYCODE = TBLCDSLCUSTCATEGORY.cCUSTOMERCATEGORYCODE ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.nfirmnumber=tempbopoahold.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.cclientboid=tempbopoahold.cclientboid ");
                        loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", vHOLDINGTYPE));
                        loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        // vFROMCODE filters by ISIN code. The no-holding select has no ISIN and
                        // does not apply it.
                        if (!string.IsNullOrWhiteSpace(vFROMCODE))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.cisincode = '{0}' ", vFROMCODE));
                        }
                        if (!string.IsNullOrWhiteSpace(vCLIENTBOID))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.cclientboid = '{0}' ", vCLIENTBOID));
                        }
                        if (!string.IsNullOrWhiteSpace(vBranchcode))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranchcode));
                        }
                        // The family range is applied only when both ends are given, and it
                        // compares text inclusively. With F1 to F2, a code F10 is included because
                        // it sorts between them.
                        if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                        {
                            loCommand.AppendLine(string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}') ", vFamilyFromcode, vFamilyTocode));
                        }
                        if (!string.IsNullOrWhiteSpace(vGroupcode))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cgroupcode = '{0}' ", vGroupcode));
                        }
                        if (!string.IsNullOrWhiteSpace(vUDSClients))
                        {
                            // The output of BuildSqlTextList follows IN directly, with no
                            // parentheses added here.
                            loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cclientboid in {0}   ", BuildSqlTextList(vUDSClients)));
                        }
                        // vIsBranch limits clients to the branches listed for vUsername in
                        // tblCdslInetuser for vFinancialyear, plus the sub-branches in
                        // TBLCDSLIESUBBRANCH marked Callowdplogin Y. The final ) closes the
                        // subquery opened in the first fragment.
                        if (vIsBranch)
                        {
                            loCommand.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                            loCommand.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername);
                        }
                        // Every non-aggregated column of the select must appear here, along with
                        // the tblparam flags and the closing rate used in the rate expressions. A
                        // column added to the select needs adding here too.
                        loCommand.AppendLine(@" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLHOLDINGTYPE.choldingtypedescription, ");
                        loCommand.AppendLine(@" TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLBOHOLDINGNEW.nholdingqty,tblcdslisinsectype.Csecuritytypedescription,tblcdslisinliststatus.cisinlisteddescription,TBLCDSLCUSTSTATUS.ccustomerstatus  , ");
                        loCommand.AppendLine(@" TBLCDSLCUSTSUBSTATUS.ccustomerstatus,TBLCDSLCUSTCATEGORY.CCUSTOMERCATEGORY,TBLCDSLDPSTATUS.cdpstatusdescription  ,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cgroupcode,tblcdslcldetails.citpannumber, tblparam.CGETFACEVALUE, tblparam.cgetlastclrate,tblclosingrate.nclosingrate ");
                    }
                    else
                    {
                        // This form repeats the joins and filters of the branch above but calls
                        // the rate function per row instead of joining tblclosingrate. A change to
                        // one filter list needs the same change in the other and in the no-holding
                        // select.
                        loCommand.AppendLine(@"select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLHOLDINGTYPE.choldingtypedescription, ");
                        loCommand.AppendLine(@"TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLBOHOLDINGNEW.nholdingqty, ");
                        loCommand.AppendFormat(@"dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,to_date('{0}','dd/mm/yyyy'),tblparam.CGETFACEVALUE,tblparam.cgetlastclrate).getrate() as nrate, ", vMARKETDATE.ToString("dd/MM/yyyy"));
                        // The rate call is repeated inside namt rather than reusing nrate, because
                        // a select-list alias cannot be referenced within the same select.
                        loCommand.AppendFormat(@"sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY,0))*dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,to_date('{0}','dd/mm/yyyy'),tblparam.CGETFACEVALUE,tblparam.cgetlastclrate).getrate()  as namt, ", vMARKETDATE.ToString("dd/MM/yyyy"));
                        loCommand.AppendLine("tblcdslisinsectype.Csecuritytypedescription,nvl(tblcdslisinliststatus.cisinlisteddescription,' ') as cisinlisteddescription,TBLCDSLCUSTSTATUS.ccustomerstatus as cstatus,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as csubstatus,TBLCDSLCUSTCATEGORY.CCUSTOMERCATEGORY, ");
                        loCommand.AppendLine(@"TBLCDSLDPSTATUS.cdpstatusdescription as cclientstatus,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cgroupcode ,tblcdslcldetails.citpannumber,max(tempbopoahold.cClientPOA) as cClientPOA ");
                        loCommand.AppendLine("from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCUSTSTATUS,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)  TBLCDSLCUSTSUBSTATUS,TBLCDSLDPSTATUS,TBLCDSLBOHOLDINGNEW,TBLCDSLISIN,tblcdslisinliststatus,tblcdslisinsectype,TBLCDSLHOLDINGTYPE,tblparam,TBLCDSLCUSTCATEGORY,tempbopoahold ");
                        loCommand.AppendLine(@"where TBLCDSLBOHOLDINGNEW.nholdingtype=TBLCDSLHOLDINGTYPE.nholdingtype ");
                        loCommand.AppendLine(@"and TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLISIN.cisincode ");
                        loCommand.AppendLine("and TBLCDSLISIN.cisinunlisted= tblcdslisinliststatus.cisinlistedstatus(+) ");
                        loCommand.AppendLine(" and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+) ");
                        loCommand.AppendLine("and  TBLCDSLBOHOLDINGNEW.nfirmnumber=tblparam.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.cclientstatus=TBLCDSLDPSTATUS.cdpstatus ");
                        loCommand.AppendLine("and  TBLCDSLCLDETAILS.ncustomerstatuscode=TBLCDSLCUSTSTATUS.ncustomerstatuscode(+) ");
                        loCommand.AppendFormat(@" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                        loCommand.AppendFormat(@"      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                        loCommand.AppendLine("and  TBLCDSLCLDETAILS.cCUSTOMERCATEGORYCODE = TBLCDSLCUSTCATEGORY.cCUSTOMERCATEGORYCODE ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.nfirmnumber=tempbopoahold.nfirmnumber ");
                        loCommand.AppendLine("and  TBLCDSLCLMAST.cclientboid=tempbopoahold.cclientboid ");
                        loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", vHOLDINGTYPE));
                        loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(vFROMCODE))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.cisincode = '{0}' ", vFROMCODE));
                        }
                        if (!string.IsNullOrWhiteSpace(vCLIENTBOID))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.cclientboid = '{0}' ", vCLIENTBOID));
                        }
                        if (!string.IsNullOrWhiteSpace(vBranchcode))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranchcode));
                        }
                        if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                        {
                            loCommand.AppendLine(string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}') ", vFamilyFromcode, vFamilyTocode));
                        }
                        if (!string.IsNullOrWhiteSpace(vGroupcode))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cgroupcode = '{0}' ", vGroupcode));
                        }
                        if (!string.IsNullOrWhiteSpace(vUDSClients))
                        {
                            loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cclientboid in  {0} ", BuildSqlTextList(vUDSClients)));
                        }
                        if (vIsBranch)
                        {
                            loCommand.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                            loCommand.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername);
                        }
                        // This GROUP BY matches the one above except for the tblclosingrate
                        // column, since this form does not join that block.
                        loCommand.AppendLine(@" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLHOLDINGTYPE.choldingtypedescription, ");
                        loCommand.AppendLine(@" TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLBOHOLDINGNEW.nholdingqty,tblcdslisinsectype.Csecuritytypedescription,tblcdslisinliststatus.cisinlisteddescription,TBLCDSLCUSTSTATUS.ccustomerstatus  , ");
                        loCommand.AppendLine(@" TBLCDSLCUSTSUBSTATUS.ccustomerstatus,TBLCDSLCUSTCATEGORY.CCUSTOMERCATEGORY,TBLCDSLDPSTATUS.cdpstatusdescription  ,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cgroupcode,tblcdslcldetails.citpannumber, tblparam.CGETFACEVALUE, tblparam.cgetlastclrate ");
                    }
                }

                // The no-holding select runs for A, joined to the holdings select, and for Z on
                // its own. Both selects list 22 columns in the same order, which UNION matches by
                // position. The no-holding rows fill the holding columns with blanks and zeros.
                if (vZeroHolding == "A" || vZeroHolding == "Z")
                {
                    if (vZeroHolding == "A")
                        loCommand.AppendLine(" union ");
                    // Z has no earlier WITH clause, so it defines its own tempbopoahold, limited
                    // by NOT EXISTS to clients with no holding row on vFromdate. It needs no
                    // tblparam because no rates are computed.
                    if (vZeroHolding == "Z")
                    {
                        loCommand.AppendLine("with  tempbopoahold as                                                      ");
                        loCommand.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,                                                   ");
                        loCommand.AppendFormat("         TBLCDSLCLMAST.cclientboid,                                                   ");
                        loCommand.AppendFormat("         max(decode(TBLCDSLBOPOAHOLDER.cclientboid, null, 'N', 'Y')) as cClientPOA    ");
                        loCommand.AppendFormat("    from TBLCDSLCLMAST, TBLCDSLBOPOAHOLDER, TBLCDSLCOMPANY                            ");
                        loCommand.AppendFormat("   where TBLCDSLCLMAST.cclientboid = TBLCDSLBOPOAHOLDER.cclientboid(+)                ");
                        loCommand.AppendFormat("     and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOPOAHOLDER.nfirmnumber(+)                ");
                        loCommand.AppendFormat("     and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                        loCommand.AppendFormat("     and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH')                                           ");
                        loCommand.AppendFormat("     and TBLCDSLBOPOAHOLDER.Cpoastatus(+) = 'N'                                       ");

                        loCommand.AppendFormat("      and not exists                                                                      ");

                        loCommand.AppendFormat("   (select 'x'                                                                        ");
                        loCommand.AppendFormat("            from TBLCDSLBOHOLDINGNEW                                                  ");
                        loCommand.AppendFormat("           where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        loCommand.AppendFormat("             and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                        loCommand.AppendFormat("             and TBLCDSLCLMAST.cclientboid = TBLCDSLBOHOLDINGNEW.cclientboid          ");
                        loCommand.AppendFormat("             and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOHOLDINGNEW.nfirmnumber)         ");

                        loCommand.AppendFormat("     and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber                       ");
                        loCommand.AppendFormat("   group by TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cclientboid)                     ");
                    }
                    // These rows sort among the holding type descriptions by the text 'No Holding
                    // ', which is the first ORDER BY key.
                    loCommand.AppendLine(@"select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,'No Holding ' as choldingtypedescription, ");
                    loCommand.AppendLine(@"' ' as cisincode,' ' as cisinshortname,' ' as csettlementid,0 as nholdingqty, ");
                    loCommand.AppendFormat(@"0 as nrate, ");
                    loCommand.AppendFormat(@"0  as namt, ");
                    loCommand.AppendLine(@"   ' ' as Csecuritytypedescription, ' ' as cisinlisteddescription,TBLCDSLCUSTSTATUS.ccustomerstatus as cstatus,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as csubstatus,TBLCDSLCUSTCATEGORY.CCUSTOMERCATEGORY, ");
                    // nvl gives N for clients with no tempbopoahold row, because the join to it
                    // below is outer.
                    loCommand.AppendLine(@"TBLCDSLDPSTATUS.cdpstatusdescription as cclientstatus,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLMAST.cgroupcode,tblcdslcldetails.citpannumber , nvl(tempbopoahold.cClientPOA,'N')  as cClientPOA ");
                    loCommand.AppendLine(@"from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCUSTSTATUS,TBLCDSLCUSTSUBSTATUS,TBLCDSLDPSTATUS,TBLCDSLCUSTCATEGORY,tempbopoahold ");
                    // The firm filter is written directly here, because this select joins no
                    // holdings table that carries the firm.
                    loCommand.AppendFormat("where  TBLCDSLCLMAST.nfirmnumber= {0}   ", vFirmnumber);
                    loCommand.AppendLine(@"and  TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                    loCommand.AppendLine(@"and  TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                    loCommand.AppendLine(@"and  TBLCDSLCLMAST.cclientstatus=TBLCDSLDPSTATUS.cdpstatus ");
                    loCommand.AppendLine(@"and  TBLCDSLCLDETAILS.ncustomerstatuscode=TBLCDSLCUSTSTATUS.ncustomerstatuscode(+) ");
                    loCommand.AppendFormat(@" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                    loCommand.AppendFormat(@"      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                    loCommand.AppendLine(@"and  TBLCDSLCLDETAILS.cCUSTOMERCATEGORYCODE = TBLCDSLCUSTCATEGORY.cCUSTOMERCATEGORYCODE ");
                    loCommand.AppendLine(@"and  TBLCDSLCLMAST.nfirmnumber=tempbopoahold.nfirmnumber(+) ");
                    loCommand.AppendLine(@"and  TBLCDSLCLMAST.cclientboid=tempbopoahold.cclientboid(+) ");
                    // Accounts whose BO id equals their internal reference number are left out of
                    // the no-holding rows only. The holdings select has no such check.
                    loCommand.AppendLine(@"and  TBLCDSLCLMAST.cclientboid<>TBLCDSLCLMAST.cdpinternalreferenceno ");
                    // This check covers every holding type. In A mode, a client whose only
                    // holdings on vFromdate are of types outside vHOLDINGTYPE therefore appears in
                    // neither part.
                    loCommand.AppendLine(string.Format(@" and not exists (select 'x' from TBLCDSLBOHOLDINGNEW  where TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber and  TBLCDSLCLMAST.cclientboid=TBLCDSLBOHOLDINGNEW.cclientboid and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy")));
                    // These filters match those of the holdings select, except that vFROMCODE is
                    // not applied.
                    if (!string.IsNullOrWhiteSpace(vCLIENTBOID))
                    {
                        loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cclientboid = '{0}' ", vCLIENTBOID));
                    }
                    if (!string.IsNullOrWhiteSpace(vBranchcode))
                    {
                        loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranchcode));
                    }
                    if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                    {
                        loCommand.AppendLine(string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}') ", vFamilyFromcode, vFamilyTocode));
                    }
                    if (!string.IsNullOrWhiteSpace(vGroupcode))
                    {
                        loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cgroupcode = '{0}' ", vGroupcode));
                    }

                    if (!string.IsNullOrWhiteSpace(vUDSClients))
                    {
                        loCommand.AppendLine(string.Format(" and TBLCDSLCLMAST.cclientboid in  {0}  ", BuildSqlTextList(vUDSClients)));
                    }

                    // This is the same branch restriction as in the holdings select, built from
                    // the same escaped values.
                    if (vIsBranch)
                    {
                        loCommand.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                        loCommand.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername);
                    }

                }

                // Positions 4, 2 and 5 are the holding type description, the BO id and the ISIN.
                // Positional keys sort a single select and a UNION result alike.
                loCommand.AppendFormat(" order by   4,2,5   ");


                // The command goes out as a one-entry list under the table name TblMain.
                List<lcQueryList> loQueryList = new List<lcQueryList>();
                lcQueryList lcQuery = new lcQueryList();


                lcQuery.lcQuery = loCommand.ToString();
                loQry.Append(loCommand.ToString());
                lcQuery.lcTableName = "TblMain";
                loQueryList.Add(lcQuery);

                // This call runs the query. The method then returns the inherited loDataSet field,
                // which it never sets itself.
                ExecuteQueryUsingThread(loQueryList);

                // OK is set only after execution returns. If execution throws, the catch writes
                // the error message instead.
                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    // With lbReturnError set, the success message also carries the full query text
                    // followed by a line break.
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + loCommand.ToString() + System.Environment.NewLine;
                }


                return loDataSet;
            }
            catch (Exception ex)
            {
                // The message holds the stack trace rather than the exception text. Because it is
                // a ref parameter, the caller still sees it after the rethrow.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // This uses the copy in loQry, which is empty if building the text failed
                    // before the copy was made.
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + loQry.ToString();
                }
                throw;
            }
        }

    }
}
