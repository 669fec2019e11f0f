/*
 * Builds one Oracle query as text for a POA report, runs it through ExecuteDataTable and returns
 * the rows. First it reads two per-firm valuation flags from TBLCDSLPARAMETER. Then vFILETYPE
 * picks the source table: TBLCDSLONMARKET for 3 or 10, TBLCDSLOFFMARKET for 5, and
 * TBLCDSLINTERDEPOSITORY for 4. Inside that branch, optional filters collect in lcwhere, and
 * vFormOption picks one of three SELECT shapes, which are spliced together with lcwhere in lcq.
 * PoaSqlText and PoaSqlNumber prepare caller text before it is placed inside the SQL literals.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Net.Mail;
using Ionic.Zip;
using Ionic.Zlib;
using System.Linq;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns the rows of whichever query the options select. lcErrorMessage is a ref
        /// parameter: on success it holds "OK" followed by the SQL text; on failure it holds the
        /// stack trace, plus the SQL when lbReturnError is true, before the exception is rethrown.
        /// Only one statement is ever built, because the file-type branches and the form-option
        /// branches each match distinct values.
        /// </summary>
        public DataTable PoaNormalReportData(long vFirmnumber, DateTime vFROMDATE, DateTime vTODATE, int vFILETYPE, string vSLIPFROM, string vSLIPTO, string vEXCHANGEID, string vSETTLEMENTTYPE, string vCMID, Boolean vBPOALIST, Boolean vBONLYINTREF, Boolean vBWITHOUTINTREF, Boolean vBCLOSURE, Boolean vBVALUATION, string vFormOption, string vREPORTOUTPUTTYPE, Boolean vIsBranch, string vCFINANCIALYEAR,string vUsername, ref string lcErrorMessage, bool lbReturnError=false)
        {
            // Declared outside the try so the catch block can still append whatever query text was
            // built before a failure.
            StringBuilder lcq = new StringBuilder();
            string lcwhere = string.Empty;
            try
            {
                DataTable ldt = new DataTable();
             
                // nvl turns a missing flag into 'N'. The two flags are later passed to
                // dpcdsl.closingrate for the nvalue column.
                string lcgetlastclrate = string.Format("select nvl(TBLCDSLPARAMETER.cgetlastclrate,'N') as cgetlastclrate ,nvl(TBLCDSLPARAMETER.cgetfacevalue,'N') as cgetfacevalue from TBLCDSLPARAMETER where nfirmnumber= {0} ",vFirmnumber);
                DataTable ldtgetlastclrate = ExecuteDataTable(lcgetlastclrate.ToString());

                // Reads only the first row. If the firm has no TBLCDSLPARAMETER row, Rows[0]
                // throws, and the catch block records and rethrows the exception.
                string lcgetlastclrateflag = ldtgetlastclrate.Rows[0]["cgetlastclrate"].ToString();
                string lcgetfacevalueflag = ldtgetlastclrate.Rows[0]["cgetfacevalue"].ToString();

                lcwhere = string.Empty;

                // TBLCDSLONMARKET branch, used for both file type 3 and file type 10. Exchange,
                // settlement type and CMID filters exist only in this branch.
                if (vFILETYPE == 3 || vFILETYPE==10)
                {

                    // Applied only when both bounds are present. The key is the slip number
                    // concatenated with the serial number and compared as text: slip "A1" with
                    // serial 5 gives "A15", and "A15" falls between "A10" and "A20".
                    if (!string.IsNullOrWhiteSpace(vSLIPFROM) && !string.IsNullOrWhiteSpace(vSLIPTO) && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and ( TBLCDSLONMARKET.cslipno||to_char(TBLCDSLONMARKET.nserialno)>= '{0}' and TBLCDSLONMARKET.cslipno||to_char(TBLCDSLONMARKET.nserialno)<= '{1}' ) ", PoaSqlText(vSLIPFROM), PoaSqlText(vSLIPTO));
                    }

                    // Every filter below that names TBLCDSLONMARKET is skipped for POA-MARKET
                    // FAIL, because that query selects from TBLCDSLRESPONS and does not join
                    // TBLCDSLONMARKET.
                    if (!string.IsNullOrWhiteSpace(vEXCHANGEID) && vFormOption != "POA-MARKET FAIL")
                    {
                        // PoaSqlNumber decides whether to quote: "12" is inserted bare as 12,
                        // while "X1" becomes 'X1'.
                        lcwhere += string.Format(" and  (TBLCDSLONMARKET.cexchangeid) = {0} ", PoaSqlNumber(vEXCHANGEID.Trim()));
                    }

                    if (!string.IsNullOrWhiteSpace(vSETTLEMENTTYPE) && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and  TBLCDSLONMARKET.csettlementtype = '{0}' ", PoaSqlText(vSETTLEMENTTYPE.Trim()));
                    }

                    if (!string.IsNullOrWhiteSpace(vCMID) && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLONMARKET.ccmid = '{0}' ", PoaSqlText(vCMID.Trim()));
                    }

                    // Keeps only rows whose cpoainstruction is 'Y' or 'G'.
                    if (vBPOALIST && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLONMARKET.cpoainstruction in ('Y','G') ");
                    }
                    // This filter and the next one both require cstatusflag='E'. One keeps rows
                    // with an instruction reference and the other keeps rows without one, so
                    // setting both flags leaves no row that can match.
                    if (vBONLYINTREF && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null and TBLCDSLONMARKET.cstatusflag='E'");
                    }

                    if (vBWITHOUTINTREF && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is null and TBLCDSLONMARKET.cstatusflag='E'");
                    }
                    // When closures are not requested, rows with a negative serial number are
                    // dropped. The RESPONSE query shows those rows as 'Closure'.
                    if (vBCLOSURE == false && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLONMARKET.nserialno>=0 ");
                    }

                    // Unlike the filters above, this one is not skipped for POA-MARKET FAIL. That
                    // works because all three queries join TBLCDSLCLMAST.
                    if (vIsBranch == true)
                    {
                        // Opens an IN subquery that is closed only by the next line's string. Both
                        // appends must stay together, or the SQL is left with an unbalanced
                        // parenthesis.
                        lcwhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", PoaSqlText(vCFINANCIALYEAR), vFirmnumber, PoaSqlText(vUsername));
                        // The union adds the operator's sub-branches from TBLCDSLIESUBBRANCH, but
                        // only where Callowdplogin='Y'.
                        lcwhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, PoaSqlText(vUsername));
                    }


                    // RESPONSE rows are limited to instructions that already have a reference
                    // number, and they add passed and outstanding quantities.
                    if (vFormOption == "POA-MARKET RESPONSE")
                    {
                        // decode(sign(...)) shows any row with a negative serial as 'Closure'.
                        // Every other row shows slip plus serial: slip "S" with serial 7 gives
                        // "S7".
                        lcq.AppendFormat(" select TBLCDSLONMARKET.csettlementtype, decode(sign(TBLCDSLONMARKET.NSERIALNO), -1,'Closure', TBLCDSLONMARKET.cslipno||to_char(TBLCDSLONMARKET.NSERIALNO)) as cserialno, ");
                        lcq.AppendFormat("TBLCDSLONMARKET.ddateofissue,TBLCDSLONMARKET.dexecutiondate,TBLCDSLONMARKET.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLONMARKET.cisincode, ");
                        // nqtydiff is the quantity not yet passed, with a null counted as 0. A
                        // quantity of 100 with 60 passed gives 40, and a quantity of 100 with a
                        // null passed value gives 100.
                        lcq.AppendFormat("TBLCDSLISIN.cisinshortname, TBLCDSLONMARKET.nquantity,  nvl(nquantitypassed, 0) as nqtypass,  nvl(nquantity, 0) - nvl(nquantitypassed, 0) as nqtydiff,   TBLCDSLONMARKET.cinstructionreferenceno, ");
                        lcq.AppendFormat("TBLCDSLONMARKET.cexchangeid,   TBLCDSLONMARKET.ccmid, TBLCDSLONMARKET.cmarkettype,TBLCDSLEXCH.cexctdesc ");
                        // The inline view groups TBLCDSLEXCH to one row per cexchangeid, taking
                        // the smallest short code. This keeps the join from multiplying report
                        // rows when an exchange has several codes.
                        lcq.AppendFormat(" From TBLCDSLONMARKET, TBLCDSLISIN, TBLCDSLCLMAST, (select min(TBLCDSLEXCH.cexchshortcode)  as cexctdesc,TBLCDSLEXCH.cexchangeid from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid ) TBLCDSLEXCH  "); 
                        lcq.AppendFormat(" Where TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        lcq.AppendFormat(" and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber and  TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        lcq.AppendFormat(" and TBLCDSLONMARKET.nfiletype = 3 ");
                        // The (+) is Oracle's outer-join marker. A row whose exchange id has no
                        // TBLCDSLEXCH entry is still returned, with a null cexctdesc.
                        lcq.AppendFormat(" and  (TBLCDSLONMARKET.cexchangeid)= (TBLCDSLEXCH.cexchangeid(+)) ");
                        lcq.AppendFormat(" and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber);
                        // The C# "dd/MM/yyyy" output is parsed back with Oracle's 'dd/mm/yyyy'.
                        // to_date gives midnight of that day, so both bounds compare against the
                        // start of the day.
                        lcq.AppendFormat(" and TBLCDSLONMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat(" and TBLCDSLONMARKET.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat(" and TBLCDSLONMARKET.cinstructionreferenceno is not null  ");

                        // lcwhere starts with " and ...", so it can only be appended after a WHERE
                        // clause that already has conditions.
                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }

                        lcq.AppendFormat(" order by TBLCDSLONMARKET.ddateofissue,TBLCDSLONMARKET.cslipno,TBLCDSLONMARKET.nserialno, TBLCDSLONMARKET.dexecutiondate ");

                    }

                    // POA-MARKET filters on the vFILETYPE that was passed in, and adds the nvalue,
                    // maker, status, error-description and consideration columns.
                    if (vFormOption == "POA-MARKET")
                    {

                        lcq.AppendFormat(" select TBLCDSLONMARKET.csettlementtype, TBLCDSLONMARKET.cslipno||to_number(TBLCDSLONMARKET.nserialno) as cserialno, TBLCDSLONMARKET.ddateofissue, ");
                        lcq.AppendFormat(" TBLCDSLONMARKET.dexecutiondate, TBLCDSLONMARKET.cclientboid, TBLCDSLCLMAST.cclientname, ");
                        lcq.AppendFormat(" TBLCDSLONMARKET.cisincode, TBLCDSLISIN.cisinshortname, TBLCDSLONMARKET.nquantity, ");
                        // A rejected row ('Y') shows the text 'Int Rejected' in place of its
                        // instruction reference number.
                        lcq.AppendFormat(" decode(TBLCDSLONMARKET.crejected, 'Y', 'Int Rejected', TBLCDSLONMARKET.cinstructionreferenceno) as cinstructionreferenceno, ");
                        lcq.AppendFormat(" TBLCDSLONMARKET.cexchangeid, TBLCDSLONMARKET.ccmid, TBLCDSLONMARKET.cmarkettype,TBLCDSLEXCH.cexctdesc, ");

                        // nvalue is always computed for "Screen" output. For any other output type
                        // it is computed only when vBVALUATION is true, and is 0 otherwise.
                        if (vREPORTOUTPUTTYPE != "Screen")
                        {
                            if (vBVALUATION == true)
                            {
                                // The value is quantity times the rate returned by
                                // dpcdsl.closingrate for the ISIN on the execution date. The
                                // face-value flag is passed before the last-closing-rate flag. For
                                // example, 10 units at a rate of 25 give 250.
                                lcq.AppendFormat("  (TBLCDSLONMARKET.nquantity*dpcdsl.closingrate(TBLCDSLONMARKET.cisincode,to_char(TBLCDSLONMARKET.dexecutiondate,'dd/mm/yyyy'),'{0}','{1}').getrate())  as nvalue, ", lcgetfacevalueflag, lcgetlastclrateflag);
                            }
                            else
                            {
                                lcq.AppendFormat("  0 as nvalue, ");
                            }
                        }
                        else
                        {
                            lcq.AppendFormat("  (TBLCDSLONMARKET.nquantity*dpcdsl.closingrate(TBLCDSLONMARKET.cisincode,to_char(TBLCDSLONMARKET.dexecutiondate,'dd/mm/yyyy'),'{0}','{1}').getrate())  as nvalue, ", lcgetfacevalueflag, lcgetlastclrateflag);
                        }
                       
                        // This query fills nconsiderationamt with a constant 0. The other two
                        // tables take it from their AMT tables, so the column list stays the same
                        // for every file type.
                        lcq.AppendFormat("  TBLCDSLONMARKET.cmaker as cmaker,cpoainstruction,TBLCDSLONMARKET.cstatusflag, TBLCDSLERRORCDAS.cerrordescription as cerrorcode,TBLCDSLONMARKET.ntransaction,TBLCDSLONMARKET.nsubtransaction,0 as nconsiderationamt "); 
                        lcq.AppendFormat("  from TBLCDSLONMARKET, TBLCDSLISIN, TBLCDSLCLMAST,TBLCDSLERRORCDAS,(select min(TBLCDSLEXCH.cexchshortcode)  as cexctdesc,TBLCDSLEXCH.cexchangeid from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid ) TBLCDSLEXCH  ");
                        lcq.AppendFormat("  where (TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode) ");
                        lcq.AppendFormat("  and ((TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber) and ");
                        lcq.AppendFormat("  (TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid)) ");
                        lcq.AppendFormat("  and TBLCDSLONMARKET.nfiletype = {0} ", vFILETYPE);
                        lcq.AppendFormat("  and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber);
                        lcq.AppendFormat("  and  (TBLCDSLONMARKET.cexchangeid)= (TBLCDSLEXCH.cexchangeid(+)) ");

                        // The error description is found through ccdslprobablestatus, not through
                        // a cerrorcode column. The outer join keeps rows that have no matching
                        // code.
                        lcq.AppendFormat("  and TBLCDSLONMARKET.ccdslprobablestatus = TBLCDSLERRORCDAS.cerrorcode(+) ");

                        lcq.AppendFormat("  and TBLCDSLONMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat("  and TBLCDSLONMARKET.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));

                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }

                        // Sort order: issue date, slip, serial, then transaction and
                        // sub-transaction, so the lines of one slip stay together.
                        lcq.AppendFormat("  order by TBLCDSLONMARKET.ddateofissue, TBLCDSLONMARKET.cslipno,TBLCDSLONMARKET.nserialno,TBLCDSLONMARKET.ntransaction,TBLCDSLONMARKET.nsubtransaction  ");
                    }
                   
                    // FAIL reads TBLCDSLRESPONS and filters on execution date, not issue date. Of
                    // the lcwhere filters, only the branch filter reaches it.
                    if (vFormOption == "POA-MARKET FAIL")
                    {

                        // cserialno here is only the serial number as text, with no slip prefix.
                        lcq.AppendFormat(" SELECT  TBLCDSLRESPONS.nfirmnumber,TBLCDSLRESPONS.cclientboid,to_char(TBLCDSLRESPONS.nserialno) as cserialno, ");
                        lcq.AppendFormat(" TBLCDSLRESPONS.ntransaction,TBLCDSLRESPONS.dexecutiondate,TBLCDSLRESPONS.cisincode,TBLCDSLRESPONS.nquantity, ");
                        lcq.AppendFormat("TBLCDSLRESPONS.csettlementtype ,TBLCDSLRESPONS.ccountercdslboid,TBLCDSLRESPONS.cinstructionreferenceno,TBLCDSLRESPONS.ccounterdpid, ");
                        lcq.AppendFormat("TBLCDSLRESPONS.nfiletype,TBLCDSLRESPONS.cerrorcode,TBLCDSLCLMAST.CCLIENTNAME, TBLCDSLISIN.CISINSHORTNAME ");
                        lcq.AppendFormat("  From TBLCDSLRESPONS, TBLCDSLISIN, TBLCDSLCLMAST ");
                        // All three joins are outer joins, so a response row is kept even when its
                        // ISIN or client has no master record. Its name columns are then null.
                        lcq.AppendFormat(" WHERE TBLCDSLRESPONS.CISINCODE = TBLCDSLISIN.CISINCODE(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.nfirmnumber = {0} ", vFirmnumber);
                        // The file type is taken from vFILETYPE, so this query returns responses
                        // for 3 and 10 separately.
                        lcq.AppendFormat("  and (DEXECUTIONDATE >= to_date('{0}','dd/mm/yyyy')   and DEXECUTIONDATE <= to_date('{1}','dd/mm/yyyy'))    and NFILETYPE = {2} ", vFROMDATE.ToString("dd/MM/yyyy"), vTODATE.ToString("dd/MM/yyyy"), vFILETYPE);

                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }

                        // cserialno is text, so the sort is by characters: serial "10" comes
                        // before serial "9".
                        lcq.AppendFormat(" ORDER BY TBLCDSLRESPONS.nfiletype, cserialno ");
                    }
                }

                // TBLCDSLOFFMARKET branch. It has the same filters as the first branch, except
                // that there are no exchange, settlement-type or CMID filters.
                if (vFILETYPE == 5)
                {

                    // Same text-range comparison on slip plus serial as in the first branch, but
                    // on the TBLCDSLOFFMARKET columns.
                    if (!string.IsNullOrWhiteSpace(vSLIPFROM) && !string.IsNullOrWhiteSpace(vSLIPTO) && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and ( TBLCDSLOFFMARKET.cslipno||to_char(TBLCDSLOFFMARKET.nserialno)>= '{0}' and TBLCDSLOFFMARKET.cslipno||to_char(TBLCDSLOFFMARKET.nserialno)<= '{1}' ) ", PoaSqlText(vSLIPFROM), PoaSqlText(vSLIPTO));
                    }

                    if (vBPOALIST && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLOFFMARKET.cpoainstruction in ('Y','G') ");
                    }
                    if (vBONLYINTREF && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null and TBLCDSLOFFMARKET.cstatusflag='E'");
                    }

                    if (vBWITHOUTINTREF && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is null and TBLCDSLOFFMARKET.cstatusflag='E'");
                    }
                    if (vBCLOSURE == false && vFormOption!= "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLOFFMARKET.nserialno>=0 ");
                    }

                    // Same two-part branch subquery as in the first branch. Its parenthesis is
                    // likewise closed by the second append.
                    if (vIsBranch == true)
                    {
                        lcwhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", PoaSqlText(vCFINANCIALYEAR), vFirmnumber, PoaSqlText(vUsername));
                        lcwhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, PoaSqlText(vUsername));
                    }

                    // This query pins nfiletype to 5 and requires an instruction reference number.
                    if (vFormOption == "POA-MARKET RESPONSE")
                    {

                        lcq.AppendFormat(" select TBLCDSLOFFMARKET.csettlementtype, decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1,'Closure', TBLCDSLOFFMARKET.cslipno||to_char(TBLCDSLOFFMARKET.NSERIALNO)) as cserialno, ");
                        lcq.AppendFormat("TBLCDSLOFFMARKET.ddateofissue,TBLCDSLOFFMARKET.dexecutiondate,TBLCDSLOFFMARKET.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLOFFMARKET.cisincode, ");
                        lcq.AppendFormat("TBLCDSLISIN.cisinshortname, TBLCDSLOFFMARKET.nquantity,  nvl(nquantitypassed, 0) as nqtypass,  nvl(nquantity, 0) - nvl(nquantitypassed, 0) as nqtydiff,   TBLCDSLOFFMARKET.cinstructionreferenceno, ");
                        // ccountercdslboid is renamed ccmid so the result has the same columns as
                        // the other file types.
                        lcq.AppendFormat("TBLCDSLOFFMARKET.cexchangeid,   TBLCDSLOFFMARKET.ccountercdslboid as ccmid, TBLCDSLOFFMARKET.cmarkettype,TBLCDSLEXCH.cexctdesc ");
                        lcq.AppendFormat(" From TBLCDSLOFFMARKET, TBLCDSLISIN, TBLCDSLCLMAST , (select min(TBLCDSLEXCH.cexchshortcode)  as cexctdesc,TBLCDSLEXCH.cexchangeid from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid ) TBLCDSLEXCH ");
                        lcq.AppendFormat(" Where TBLCDSLOFFMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        lcq.AppendFormat(" and TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber and  TBLCDSLOFFMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        lcq.AppendFormat(" and TBLCDSLOFFMARKET.nfiletype = 5 ");
                        lcq.AppendFormat(" and  (TBLCDSLOFFMARKET.cexchangeid)= (TBLCDSLEXCH.cexchangeid(+)) ");
                        lcq.AppendFormat(" and TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber);
                        lcq.AppendFormat(" and TBLCDSLOFFMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat(" and TBLCDSLOFFMARKET.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat(" and TBLCDSLOFFMARKET.cinstructionreferenceno is not null  ");



                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }

                        lcq.AppendFormat(" order by TBLCDSLOFFMARKET.ddateofissue,TBLCDSLOFFMARKET.cslipno,TBLCDSLOFFMARKET.nserialno, TBLCDSLOFFMARKET.dexecutiondate ");

                    }

                    // This query does not filter on nfiletype. Rows are limited by firm, issue
                    // date and lcwhere only.
                    if (vFormOption == "POA-MARKET")
                    {


                        lcq.AppendFormat("  select TBLCDSLOFFMARKET.csettlementtype, TBLCDSLOFFMARKET.cslipno||to_char(TBLCDSLOFFMARKET.nserialno) as cserialno, TBLCDSLOFFMARKET.ddateofissue, ");
                        lcq.AppendFormat("  TBLCDSLOFFMARKET.dexecutiondate, TBLCDSLOFFMARKET.cclientboid, TBLCDSLCLMAST.cclientname, ");
                        lcq.AppendFormat("  TBLCDSLOFFMARKET.cisincode, TBLCDSLISIN.cisinshortname, TBLCDSLOFFMARKET.nquantity, ");
                        lcq.AppendFormat("  decode(TBLCDSLOFFMARKET.crejected, 'Y', 'Int Rejected', TBLCDSLOFFMARKET.cinstructionreferenceno) as cinstructionreferenceno, TBLCDSLOFFMARKET.cexchangeid, ");
                        // ccountercdslboid is again renamed ccmid.
                        lcq.AppendFormat("  ccountercdslboid as ccmid, TBLCDSLOFFMARKET.cmarkettype,TBLCDSLEXCH.cexctdesc, ");
                        if (vREPORTOUTPUTTYPE != "Screen")
                        {
                            if (vBVALUATION == true)
                            {
                                lcq.AppendFormat("  (TBLCDSLOFFMARKET.nquantity*dpcdsl.closingrate(TBLCDSLOFFMARKET.cisincode,to_char(TBLCDSLOFFMARKET.dexecutiondate,'dd/mm/yyyy'),'{0}','{1}').getrate())  as nvalue, ", lcgetfacevalueflag, lcgetlastclrateflag);
                            }
                            else
                            {
                                lcq.AppendFormat("  0 as nvalue, ");
                            }
                        }
                        else
                        {
                            lcq.AppendFormat("  (TBLCDSLOFFMARKET.nquantity*dpcdsl.closingrate(TBLCDSLOFFMARKET.cisincode,to_char(TBLCDSLOFFMARKET.dexecutiondate,'dd/mm/yyyy'),'{0}','{1}').getrate())  as nvalue, ", lcgetfacevalueflag, lcgetlastclrateflag);
                        }

                        // nconsiderationamt comes from TBLCDSLOFFMARKETAMT and is null where no
                        // amount row matches.
                        lcq.AppendFormat("  TBLCDSLOFFMARKET.cmaker as cmaker,cpoainstruction,TBLCDSLOFFMARKET.cstatusflag,TBLCDSLERRORCDAS.cerrordescription as cerrorcode,TBLCDSLOFFMARKET.ntransaction,TBLCDSLOFFMARKET.nsubtransaction,TBLCDSLOFFMARKETAMT.nconsiderationamt  "); 
                        lcq.AppendFormat("  from TBLCDSLOFFMARKET,TBLCDSLOFFMARKETAMT, TBLCDSLISIN, TBLCDSLCLMAST,TBLCDSLERRORCDAS,( select min(TBLCDSLEXCH.cexchshortcode)  as cexctdesc,TBLCDSLEXCH.cexchangeid from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid ) TBLCDSLEXCH  ");
                        lcq.AppendFormat("  where (TBLCDSLOFFMARKET.cisincode = TBLCDSLISIN.cisincode) ");
                        lcq.AppendFormat("  and ((TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber) and  (TBLCDSLOFFMARKET.cclientboid = TBLCDSLCLMAST.cclientboid)) ");
                        lcq.AppendFormat("  and TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber);
                        lcq.AppendFormat("  and  (TBLCDSLOFFMARKET.cexchangeid)= (TBLCDSLEXCH.cexchangeid(+)) ");
                        // The error description is looked up through this table's cerrorcode.
                        lcq.AppendFormat("  and TBLCDSLOFFMARKET.cerrorcode = TBLCDSLERRORCDAS.cerrorcode(+) ");
                        // The outer join on firm, slip and serial keeps rows that have no amount
                        // record. If several amount rows match one instruction, that instruction
                        // appears once for each of them.
                        lcq.AppendFormat("  and TBLCDSLOFFMARKET.nfirmnumber=TBLCDSLOFFMARKETAMT.nfirmnumber(+) ");
                        lcq.AppendFormat("  and TBLCDSLOFFMARKET.CSLIPNO=TBLCDSLOFFMARKETAMT.CSLIPNO(+) ");
                        lcq.AppendFormat("  and TBLCDSLOFFMARKET.NSERIALNO=TBLCDSLOFFMARKETAMT.NSERIALNO(+) ");
                        lcq.AppendFormat("  and TBLCDSLOFFMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat("  and TBLCDSLOFFMARKET.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));

                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }

                        lcq.AppendFormat("  order by TBLCDSLOFFMARKET.ddateofissue,TBLCDSLOFFMARKET.cslipno, TBLCDSLOFFMARKET.nserialno,TBLCDSLOFFMARKET.ntransaction,TBLCDSLOFFMARKET.nsubtransaction   ");
                    }

                    // Same TBLCDSLRESPONS query as in the first branch, filtered by vFILETYPE,
                    // which is 5 here.
                    if (vFormOption == "POA-MARKET FAIL")
                    {

                        lcq.AppendFormat(" SELECT  TBLCDSLRESPONS.nfirmnumber,TBLCDSLRESPONS.cclientboid,to_char(TBLCDSLRESPONS.nserialno) as cserialno, ");
                        lcq.AppendFormat(" TBLCDSLRESPONS.ntransaction,TBLCDSLRESPONS.dexecutiondate,TBLCDSLRESPONS.cisincode,TBLCDSLRESPONS.nquantity, ");
                        lcq.AppendFormat("TBLCDSLRESPONS.csettlementtype ,TBLCDSLRESPONS.ccountercdslboid,TBLCDSLRESPONS.cinstructionreferenceno,TBLCDSLRESPONS.ccounterdpid, ");
                        lcq.AppendFormat("TBLCDSLRESPONS.nfiletype,TBLCDSLRESPONS.cerrorcode,TBLCDSLCLMAST.CCLIENTNAME, TBLCDSLISIN.CISINSHORTNAME ");
                        lcq.AppendFormat("  From TBLCDSLRESPONS, TBLCDSLISIN, TBLCDSLCLMAST ");
                        lcq.AppendFormat(" WHERE TBLCDSLRESPONS.CISINCODE = TBLCDSLISIN.CISINCODE(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.nfirmnumber = {0} ", vFirmnumber);
                        lcq.AppendFormat("  and (DEXECUTIONDATE >= to_date('{0}','dd/mm/yyyy')   and DEXECUTIONDATE <= to_date('{1}','dd/mm/yyyy') )   and NFILETYPE = {2} ", vFROMDATE.ToString("dd/MM/yyyy"), vTODATE.ToString("dd/MM/yyyy"), vFILETYPE);
                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }
                        lcq.AppendFormat(" ORDER BY TBLCDSLRESPONS.nfiletype, cSERIALNO ");

                    }
                }


                // TBLCDSLINTERDEPOSITORY branch. Its filters match the TBLCDSLOFFMARKET branch.
                if (vFILETYPE == 4)
                {                 
                    if (!string.IsNullOrWhiteSpace(vSLIPFROM) && !string.IsNullOrWhiteSpace(vSLIPTO) && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and ( TBLCDSLINTERDEPOSITORY.cslipno||to_char(TBLCDSLINTERDEPOSITORY.nserialno)>= '{0}' and TBLCDSLINTERDEPOSITORY.cslipno||to_char(TBLCDSLINTERDEPOSITORY.nserialno)<= '{1}' ) ", PoaSqlText(vSLIPFROM), PoaSqlText(vSLIPTO));
                    }

                    
                    if (vBPOALIST && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLINTERDEPOSITORY.cpoainstruction in ('Y','G') ");
                    }
                    if (vBONLYINTREF && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is not null and TBLCDSLINTERDEPOSITORY.cstatusflag='E'");
                    }

                    if (vBWITHOUTINTREF && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is null and TBLCDSLINTERDEPOSITORY.cstatusflag='E'");
                    }
                    if (vBCLOSURE == false && vFormOption != "POA-MARKET FAIL")
                    {
                        lcwhere += string.Format(" and TBLCDSLINTERDEPOSITORY.nserialno>=0 ");
                    }

                    // Same branch subquery again. Its opening and closing parts must be appended
                    // together.
                    if (vIsBranch == true)
                    {
                        lcwhere += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", PoaSqlText(vCFINANCIALYEAR), vFirmnumber, PoaSqlText(vUsername));
                        lcwhere += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, PoaSqlText(vUsername));
                    }


                    // This query pins nfiletype to 4 and lists only rows that have an instruction
                    // reference.
                    if (vFormOption == "POA-MARKET RESPONSE")
                    {

                        lcq.AppendFormat(" select TBLCDSLINTERDEPOSITORY.csettlementtype, decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO), -1,'Closure', TBLCDSLINTERDEPOSITORY.cslipno||to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as cserialno, ");
                        lcq.AppendFormat("TBLCDSLINTERDEPOSITORY.ddateofissue,TBLCDSLINTERDEPOSITORY.dexecutiondate,TBLCDSLINTERDEPOSITORY.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLINTERDEPOSITORY.cisincode, ");
                        lcq.AppendFormat("TBLCDSLISIN.cisinshortname, TBLCDSLINTERDEPOSITORY.nquantity,  nvl(nquantitypassed, 0) as nqtypass,  nvl(nquantity, 0) - nvl(nquantitypassed, 0) as nqtydiff,   TBLCDSLINTERDEPOSITORY.cinstructionreferenceno, ");
                        // ccmid joins counter DP id and counter BO id, with each null replaced by
                        // a single space. With a null DP id and BO id "B1", ccmid is " B1".
                        lcq.AppendFormat("TBLCDSLINTERDEPOSITORY.cexchangeid,   nvl(TBLCDSLINTERDEPOSITORY.ccounterdpid, ' ') ||   nvl(TBLCDSLINTERDEPOSITORY.ccounterboid, ' ') as ccmid, TBLCDSLINTERDEPOSITORY.cmarkettype,TBLCDSLEXCH.cexctdesc  ");
                        lcq.AppendFormat(" From TBLCDSLINTERDEPOSITORY, TBLCDSLISIN, TBLCDSLCLMAST, (select min(TBLCDSLEXCH.cexchshortcode)  as cexctdesc,TBLCDSLEXCH.cexchangeid from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid ) TBLCDSLEXCH  ");
                        lcq.AppendFormat(" Where TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLISIN.cisincode ");
                        lcq.AppendFormat(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber and  TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        lcq.AppendFormat(" and TBLCDSLINTERDEPOSITORY.nfiletype = 4 ");
                        lcq.AppendFormat(" and  (TBLCDSLINTERDEPOSITORY.cexchangeid)= (TBLCDSLEXCH.cexchangeid(+)) ");
                        lcq.AppendFormat(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", vFirmnumber);

                        lcq.AppendFormat(" and TBLCDSLINTERDEPOSITORY.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat(" and TBLCDSLINTERDEPOSITORY.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));

                        lcq.AppendFormat(" and TBLCDSLINTERDEPOSITORY.cinstructionreferenceno is not null  ");



                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }

                        lcq.AppendFormat(" order by TBLCDSLINTERDEPOSITORY.ddateofissue,TBLCDSLINTERDEPOSITORY.cslipno,TBLCDSLINTERDEPOSITORY.nserialno, TBLCDSLINTERDEPOSITORY.dexecutiondate ");

                    }

                    if (vFormOption == "POA-MARKET")
                    {
                       

                        // Serial numbers are shown as slip plus serial, without the 'Closure'
                        // label used by the RESPONSE query.
                        lcq.AppendFormat("  select TBLCDSLINTERDEPOSITORY.csettlementtype, TBLCDSLINTERDEPOSITORY.cslipno||to_char(TBLCDSLINTERDEPOSITORY.nserialno) as cserialno, TBLCDSLINTERDEPOSITORY.ddateofissue, TBLCDSLINTERDEPOSITORY.dexecutiondate, ");
                        lcq.AppendFormat("  TBLCDSLINTERDEPOSITORY.cclientboid, TBLCDSLCLMAST.cclientname, TBLCDSLINTERDEPOSITORY.cisincode,TBLCDSLISIN.cisinshortname, TBLCDSLINTERDEPOSITORY.nquantity, ");
                        lcq.AppendFormat("  decode(TBLCDSLINTERDEPOSITORY.crejected, 'Y', 'Int Rejected', TBLCDSLINTERDEPOSITORY.cinstructionreferenceno) as cinstructionreferenceno, TBLCDSLINTERDEPOSITORY.cexchangeid, ");
                        // Same ccmid construction as in the RESPONSE query, so both options return
                        // matching column values.
                        lcq.AppendFormat("  nvl(TBLCDSLINTERDEPOSITORY.ccounterdpid, ' ') ||   nvl(TBLCDSLINTERDEPOSITORY.ccounterboid, ' ') as ccmid, TBLCDSLINTERDEPOSITORY.cmarkettype,TBLCDSLEXCH.cexctdesc, ");
                        if (vREPORTOUTPUTTYPE != "Screen")
                        {
                            if (vBVALUATION == true)
                            {
                                lcq.AppendFormat("  (TBLCDSLINTERDEPOSITORY.nquantity*dpcdsl.closingrate(TBLCDSLINTERDEPOSITORY.cisincode,to_char(TBLCDSLINTERDEPOSITORY.dexecutiondate,'dd/mm/yyyy'),'{0}','{1}').getrate())  as nvalue, ", lcgetfacevalueflag, lcgetlastclrateflag);
                            }
                            else
                            {
                                lcq.AppendFormat("  0 as nvalue, ");
                            }
                        }
                        else
                        {
                            lcq.AppendFormat("  (TBLCDSLINTERDEPOSITORY.nquantity*dpcdsl.closingrate(TBLCDSLINTERDEPOSITORY.cisincode,to_char(TBLCDSLINTERDEPOSITORY.dexecutiondate,'dd/mm/yyyy'),'{0}','{1}').getrate())  as nvalue, ", lcgetfacevalueflag, lcgetlastclrateflag);
                        }

                        // nconsiderationamt comes from TBLCDSLINTERDEPOSITORYAMT through an outer
                        // join on firm, slip and serial.
                        lcq.AppendFormat("  TBLCDSLINTERDEPOSITORY.cmaker as cmaker,cpoainstruction,TBLCDSLINTERDEPOSITORY.cstatusflag, TBLCDSLERRORCDAS.cerrordescription as cerrorcode,TBLCDSLINTERDEPOSITORY.ntransaction,TBLCDSLINTERDEPOSITORY.nsubtransaction,TBLCDSLINTERDEPOSITORYAMT.nconsiderationamt  "); 
                        lcq.AppendFormat("  from TBLCDSLINTERDEPOSITORY,TBLCDSLINTERDEPOSITORYAMT, TBLCDSLISIN, TBLCDSLCLMAST,TBLCDSLERRORCDAS,( select min(TBLCDSLEXCH.cexchshortcode)  as cexctdesc,TBLCDSLEXCH.cexchangeid from TBLCDSLEXCH group by TBLCDSLEXCH.cexchangeid ) TBLCDSLEXCH   ");
                        lcq.AppendFormat("  where (TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLISIN.cisincode) ");
                        lcq.AppendFormat("  and ((TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber) ");
                        lcq.AppendFormat("  and (TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLCLMAST.cclientboid)) ");
                        lcq.AppendFormat("  and TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", vFirmnumber);
                        lcq.AppendFormat(" and  (TBLCDSLINTERDEPOSITORY.cexchangeid)= (TBLCDSLEXCH.cexchangeid(+)) ");
                        lcq.AppendFormat("  and TBLCDSLINTERDEPOSITORY.nfirmnumber=TBLCDSLINTERDEPOSITORYAMT.nfirmnumber(+) ");
                        lcq.AppendFormat("  and TBLCDSLINTERDEPOSITORY.CSLIPNO=TBLCDSLINTERDEPOSITORYAMT.CSLIPNO(+) ");
                        lcq.AppendFormat("  and TBLCDSLINTERDEPOSITORY.NSERIALNO=TBLCDSLINTERDEPOSITORYAMT.NSERIALNO(+) ");
                        lcq.AppendFormat("  and TBLCDSLINTERDEPOSITORY.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                        lcq.AppendFormat("  and TBLCDSLINTERDEPOSITORY.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));

                        // The error description is found through cerrorcode1. This join is added
                        // after the date bounds, which makes no difference to the result because
                        // every condition is joined with "and".
                        lcq.AppendFormat(" and TBLCDSLINTERDEPOSITORY.cerrorcode1 = TBLCDSLERRORCDAS.cerrorcode(+) ");
                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }

                        lcq.AppendFormat("  order by TBLCDSLINTERDEPOSITORY.ddateofissue,TBLCDSLINTERDEPOSITORY.cslipno, TBLCDSLINTERDEPOSITORY.nserialno,TBLCDSLINTERDEPOSITORY.ntransaction,TBLCDSLINTERDEPOSITORY.nsubtransaction ");
                    }

                    // Same TBLCDSLRESPONS query again, filtered by vFILETYPE, which is 4 here.
                    if (vFormOption == "POA-MARKET FAIL")
                    {

                        lcq.AppendFormat(" SELECT  TBLCDSLRESPONS.nfirmnumber,TBLCDSLRESPONS.cclientboid,to_char(TBLCDSLRESPONS.nserialno) as cserialno, ");
                        lcq.AppendFormat(" TBLCDSLRESPONS.ntransaction,TBLCDSLRESPONS.dexecutiondate,TBLCDSLRESPONS.cisincode,TBLCDSLRESPONS.nquantity, ");
                        lcq.AppendFormat("TBLCDSLRESPONS.csettlementtype ,TBLCDSLRESPONS.ccountercdslboid,TBLCDSLRESPONS.cinstructionreferenceno,TBLCDSLRESPONS.ccounterdpid, ");
                        lcq.AppendFormat("TBLCDSLRESPONS.nfiletype,TBLCDSLRESPONS.cerrorcode,TBLCDSLCLMAST.CCLIENTNAME, TBLCDSLISIN.CISINSHORTNAME ");
                        lcq.AppendFormat("  From TBLCDSLRESPONS, TBLCDSLISIN, TBLCDSLCLMAST ");
                        lcq.AppendFormat(" WHERE TBLCDSLRESPONS.CISINCODE = TBLCDSLISIN.CISINCODE(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID(+) ");
                        lcq.AppendFormat("  AND TBLCDSLRESPONS.nfirmnumber = {0} ", vFirmnumber);
                        lcq.AppendFormat("  and (DEXECUTIONDATE >= to_date('{0}','dd/mm/yyyy')   and DEXECUTIONDATE <= to_date('{1}','dd/mm/yyyy'))    and NFILETYPE = {2} ", vFROMDATE.ToString("dd/MM/yyyy"), vTODATE.ToString("dd/MM/yyyy"), vFILETYPE);
                        if (!string.IsNullOrWhiteSpace(lcwhere))
                        {
                            lcq.AppendFormat("{0} ", lcwhere);
                        }
                        lcq.AppendFormat(" ORDER BY TBLCDSLRESPONS.nfiletype, cSERIALNO ");

                    }
                }


                // The message is set before the query runs. If execution fails, the catch block
                // overwrites it with the error text.
                lcErrorMessage = "OK" + lcq.ToString();
                // If vFILETYPE or vFormOption matches none of the branches, no statement is
                // appended and lcq is passed as it stands.
                return ExecuteDataTable(lcq.ToString());
            }
            catch (Exception Ex)
            {

                // Only the stack trace is recorded here, not the exception message.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();

                // The SQL is added only when the caller asks for it. The text is whatever lcq held
                // at the moment of failure, which may be only part of a query.
                if (lbReturnError )
                {
                    lcErrorMessage = lcErrorMessage  + Environment.NewLine  + "Query : " + lcq.ToString();
                }

                // Rethrows with the original stack. Because lcErrorMessage is a ref parameter, the
                // caller's variable already holds the text set above.
                throw;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside a quoted SQL string: a'b becomes
        /// a''b. A null value is returned unchanged, and string.Format writes it as an empty
        /// string.
        /// </summary>
        private static string PoaSqlText(string vValue)
        {
            return vValue == null ? vValue : vValue.Replace("'", "''");
        }

        /// <summary>
        /// Decides whether a value is written as a bare number or as a quoted string.
        /// </summary>
        private static string PoaSqlNumber(string vValue)
        {
            decimal lnValue;
            // Accepts only an optional leading sign and a decimal point, in invariant culture.
            // "-12.5" passes, while "1,000" and "1e3" fail. No surrounding spaces are allowed,
            // which is why the caller trims first.
            if (decimal.TryParse(vValue, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out lnValue))
            {
                // Returns the original text, not the parsed decimal, so "007" is written as 007.
                return vValue;
            }
            // Any value that fails the parse is escaped and quoted, so "1,000" becomes '1,000'.
            return "'" + PoaSqlText(vValue) + "'";
        }
    }
}
