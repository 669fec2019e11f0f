/*
 * Builds Oracle SQL text for securities holdings on a given holding date, grouped by branch, ISIN,
 * settlement id and holding type, and optionally valued at a per-ISIN rate. The main query method
 * assembles the optional branch, branch-list and holding-type filters into one fragment, then
 * builds one of two statements: a flat join that takes the market closing rate or falls back to
 * the paid-up value, or a WITH-clause query that takes its rate from dpcdsl.newclosingrate. That
 * statement and a notes query are paired with table names and handed to ExecuteQueryUsingThread
 * before loDataSet is returned. The zoom method builds a client-level query for one ISIN and
 * holding type inside a branch or family and runs it through ExecuteDataTable. ToSqlInList turns
 * comma-separated lists into quoted IN lists for the filters.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns holding rows by branch, and by client when vIsDetails is true, along with the
        /// firm's report notes. vSortorder 1 sorts by branch code and any other value sorts by
        /// branch name. vShowValue controls whether rates and amounts are computed on the flat-join
        /// path, and vIsnewrate picks the rate-function path instead. vType "0" means all holding
        /// types. On success lcErrorMessage holds "OK   " followed by the full SQL text.
        /// </summary>
        public DataSet GetDataForBranchClientholdingquery(int vFirmNumber, DateTime vHoldingdate, string vBranch, string vBranchuds, bool vIsDetails, bool vShowValue, DateTime vClosingDate,int vExchangeId,int vSortorder,string vBranchLogin,string vUsername,string vFinancialyear,bool vIsnewrate,string vType, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            // Holds the notes query, which runs alongside the holdings query under its own table
            // name.
            StringBuilder lcQuery2 = new StringBuilder();
            // Collects the optional filters. Each one starts with " And", so the fragment can be
            // appended directly after the WHERE conditions of either query path.
            string xcwhere = string.Empty;
            string lcsort = string.Empty;
            var startTime = DateTime.Now;
            
            try
            {
                // This sort key is used only on the flat-join path. The rate-function path
                // overwrites it, because TBLCDSLCLMAST is not in scope in that path's outer
                // SELECT.
                if (vSortorder == 1)
                {
                    lcsort = " TBLCDSLCLMAST.cbranchcode ";
                }
                else
                {
                    lcsort = " tblcdslbrmast.cbranchname ";
                }
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    // Single quotes are doubled so that a code such as O'K becomes the literal
                    // 'O''K'.
                    xcwhere = xcwhere + string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", vBranch.Replace("'", "''"));
                }
                
                // The branch list is ANDed with the single-branch filter, so when both are given a
                // row must match both. For example, "(A01, 'B02')" becomes in ('A01','B02').
                if (!string.IsNullOrWhiteSpace(vBranchuds))
                {
                    xcwhere = xcwhere + string.Format(" And TBLCDSLCLMAST.Cbranchcode in {0} ", ToSqlInList(vBranchuds));
                }             
                // A null or blank vType adds no filter. A value such as "1,3" becomes in
                // ('1','3').
                if (!string.IsNullOrWhiteSpace(vType) && vType != "0")
                {
                    xcwhere = xcwhere + string.Format(" And TBLCDSLBOHOLDINGNEW.nholdingtype in {0} ", ToSqlInList(vType ?? string.Empty));
                }
                // Flat-join path. The tables are joined with comma syntax and the quantities are
                // summed per group. Every non-aggregated column in the SELECT must also appear in
                // the GROUP BY built further down.
                if (vIsnewrate==false)
                    {
                    lcQuery.AppendLine("select TBLCDSLBOHOLDINGNEW.nfirmnumber, ");
                    // Client columns are added only for the detail report. The matching GROUP BY
                    // columns are appended under the same flag, so the two must change together.
                    if (vIsDetails)
                    {
                        lcQuery.AppendLine(" TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, ");
                    }
                    lcQuery.AppendLine(" TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                    lcQuery.AppendLine("TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE, ");
                    lcQuery.AppendLine("TBLCDSLISIN.CISINSHORTNAME AS CISINSHORTNAME, ");
                    lcQuery.AppendLine("TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID, ");
                    lcQuery.AppendLine("TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION, ");
                    lcQuery.AppendLine("sum(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY) as NHOLDINGQTY, ");
                    if (vShowValue)
                    {
                        // The rate is the market closing rate when it is non-zero. Otherwise it is
                        // the paid-up value from isinmaster. A missing market row comes through
                        // the outer join as null, which nvl turns into 0. Example: market rate 0
                        // and paid-up value 10 give nrate 10. The CASE can sit outside the
                        // aggregate because both rate columns are in the GROUP BY.
                        lcQuery.AppendLine("Case nvl(market.nclosingrate, 0)");
                        lcQuery.AppendLine("  when 0 then");               
                        lcQuery.AppendLine("isinmaster.nclosingrate");
                        lcQuery.AppendLine("   Else");
                        lcQuery.AppendLine("        market.nclosingrate");
                        lcQuery.AppendLine("      end As nrate,");

                        // The amount uses the same choice of rate. Example: holdings of 30 and 70
                        // at a market rate of 12.5 give namt 1250.
                        lcQuery.AppendLine("Case nvl(market.nclosingrate, 0)");
                        lcQuery.AppendLine("       when 0 then");
                        lcQuery.AppendLine("      sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY, 0)*isinmaster.nclosingrate ) ");
                        lcQuery.AppendLine("          Else");
                        lcQuery.AppendLine("          sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY, 0)*market.nclosingrate ) ");
                        // dmrkdate carries the closing date the rate was taken for.
                        lcQuery.AppendFormat("     end As namt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vClosingDate.ToString("dd/MM/yyyy"));
                    }
                    else
                    {
                        // Without valuation, zero rate and amount columns keep the same column
                        // set. In this case dmrkdate carries the holding date.
                        lcQuery.AppendFormat("0 as nRATE,0 as nAmt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate.ToString("dd/MM/yyyy"));

                    }
                    lcQuery.AppendLine(" TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE , ");
                    lcQuery.AppendLine(" TBLCDSLBOHOLDINGNEW.dholdingdate as dholdingdate ,   ");
                    lcQuery.AppendLine(" tblcdslbrmast.CBRANCHADDRESS1,tblcdslbrmast.CBRANCHADDRESS2, ");
                    lcQuery.AppendLine(" tblcdslbrmast.CBRANCHADDRESS3,tblcdslbrmast.CBRANCHCITY,tblcdslbrmast.CBRANCHSTATE,tblcdslbrmast.CBRANCHCOUNTRY,tblcdslbrmast.CBRANCHZIP, "); lcQuery.AppendLine(" tblcdslbrmast.CBRANCHPHONE1,tblcdslbrmast.CBRANCHFAX,tblcdslbrmast.CBRANCHEMAIL ");

                    lcQuery.AppendFormat(" From TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,TBLCDSLISIN,TBLCDSLCLMAST,   ");
                    lcQuery.AppendLine(" tblcdslbrmast  ");

                    // Inside this block vIsnewrate is always false, so only vShowValue decides
                    // whether the two rate sources are joined.
                    if (vShowValue && vIsnewrate == false)
                    {

                        // Produces one row per ISIN for the closing date: the highest closing rate
                        // across exchanges and the lowest trimmed exchange id.
                        lcQuery.AppendLine(",(select tblcdslmarketnew.cisincode, min(trim(tblcdslmarketnew.cexchangeid)) as cexchangeid, max(tblcdslmarketnew.nclosingrate) as nclosingrate");
                        lcQuery.AppendLine("   From tblcdslmarketnew");
                        // The argument is already a formatted string, so the :dd/MM/yyyy specifier
                        // has no effect and the string is inserted as is.
                        lcQuery.AppendFormat(" where tblcdslmarketnew.dlastclrateon=TO_DATE('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vClosingDate.ToString("dd/MM/yyyy"));
                        lcQuery.AppendLine("  group by tblcdslmarketnew.cisincode");
                        lcQuery.AppendLine("  order by cisincode) market,");
                        // The paid-up value is exposed under the name nclosingrate, so the CASE
                        // expressions can use it as the fallback rate.
                        lcQuery.AppendLine("  (select TBLCDSLISIN.cisincode, TBLCDSLISIN.nisinpaidupval as nclosingrate from TBLCDSLISIN) isinmaster  ");
                    }
                    lcQuery.AppendLine(" Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                    lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE=TBLCDSLHOLDINGTYPE.NHOLDINGTYPE ");
                    lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                    lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                    lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    // Matches one exact holding date. Oracle DATE values that carry a time part on
                    // either side would not match.
                    lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                    // Zero and negative quantities are left out of this path.
                    lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.NHOLDINGQTY > 0 ");
                    if (vShowValue && vIsnewrate==false)
                    {
                        // (+) is Oracle's outer-join marker. It keeps holdings whose ISIN has no
                        // market row for the closing date, and for those rows market.nclosingrate
                        // is null. The isinmaster join is an inner join, but every ISIN already
                        // matched TBLCDSLISIN in the conditions above.
                        lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = market.cisincode (+)");
                        lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = isinmaster.cisincode");
                    }
                    // Only the exact value "Y" restricts the query to the operator's branches.
                    // Those are the branches in tblCdslInetuser for the financial year plus the
                    // TBLCDSLIESUBBRANCH rows with Callowdplogin 'Y'.
                    if (vBranchLogin == "Y")
                        {


                            // This statement opens the IN subquery and the next statement closes
                            // it, so the two appends must stay together.
                            lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear?.Replace("'", "''"), vFirmNumber, vUsername?.Replace("'", "''"));
                            lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmNumber, vUsername?.Replace("'", "''"));
                        }

                    if (!string.IsNullOrWhiteSpace(xcwhere))
                    {
                        lcQuery.AppendLine(xcwhere);
                    }
                    // Lists every non-aggregated column in the SELECT. Adding a column to the
                    // SELECT without adding it here makes Oracle reject the statement.
                    lcQuery.AppendLine(" group by TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLBOHOLDINGNEW.cisincode,CISINSHORTNAME,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE, dholdingdate, ");
                    lcQuery.AppendLine(" tblcdslbrmast.cbranchname,");
                    lcQuery.AppendLine(" TBLCDSLCLMAST.cbranchcode,  ");
                    lcQuery.AppendLine(" tblcdslbrmast.CBRANCHCODE,tblcdslbrmast.CBRANCHNAME,tblcdslbrmast.CBRANCHADDRESS1,tblcdslbrmast.CBRANCHADDRESS2, ");
                 lcQuery.AppendLine(" tblcdslbrmast.CBRANCHADDRESS3,tblcdslbrmast.CBRANCHCITY,tblcdslbrmast.CBRANCHSTATE,tblcdslbrmast.CBRANCHCOUNTRY,tblcdslbrmast.CBRANCHZIP, " );
                  lcQuery.AppendLine(" tblcdslbrmast.CBRANCHPHONE1,tblcdslbrmast.CBRANCHFAX,tblcdslbrmast.CBRANCHEMAIL ");

                    if (vIsDetails)
                    {
                        lcQuery.AppendLine(" ,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname  ");
                    }
                    // The rate columns are grouped so that the CASE expressions above can refer to
                    // them outside the sums.
                    if (vShowValue && vIsnewrate == false)
                    {
                        lcQuery.AppendLine(" ,market.nclosingrate,isinmaster.nclosingrate ");
                    }

                    // The primary key comes from lcsort and the secondary keys are appended.
                    // Example: " order by  TBLCDSLCLMAST.cbranchcode ,NHOLDINGTYPE,CISINSHORTNAME,
                    // CISINCODE".
                    lcQuery.AppendFormat(" order by  {0} ", lcsort);

                    if (vIsDetails)
                    {
                        lcQuery.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, TBLCDSLCLMAST.cClientBOid");
                    }
                    else
                    {
                        lcQuery.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
                    }
                }
                // This branch and the one above are exclusive, so lcQuery always holds exactly one
                // statement. Here the rate is always computed, whatever the value of vShowValue.
                if (vIsnewrate == true)
                {
                    if (vSortorder == 1)
                    {
                        // The outer SELECT reads only tblcdslbrmast and brholding, so the branch
                        // code is left unqualified rather than tied to TBLCDSLCLMAST.
                        lcsort = "  cbranchcode ";
                    }
                    else
                    {
                        lcsort = " tblcdslbrmast.cbranchname ";
                    }
                    lcQuery.AppendLine("   with parameter as                                                                         ");
                    // Supplies the firm's CGETLASTCLRATE and CGETFACEVALUE settings to the rate
                    // function. If the firm has no TBLCDSLPARAMETER row, tblclosingrate is empty
                    // and the inner joins return no holdings.
                    lcQuery.AppendFormat("   (select CGETLASTCLRATE,CGETFACEVALUE,nfirmnumber from  TBLCDSLPARAMETER where  nfirmnumber = {0} ), ", vFirmNumber);
                    lcQuery.AppendLine("   isindetails as                                                                             ");
                    // Lists the distinct ISINs the firm holds on the holding date, so the rate
                    // function is called once per ISIN instead of once per holding row.
                    lcQuery.AppendLine("  (select TBLCDSLBOHOLDINGNEW.cisincode, nfirmnumber                                                             ");
                    lcQuery.AppendLine("     from TBLCDSLBOHOLDINGNEW                                                                        ");
                    lcQuery.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0}  ", vFirmNumber);
                    lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("    group by TBLCDSLBOHOLDINGNEW.cisincode,nfirmnumber),                                                         ");
                    lcQuery.AppendLine(" tblclosingrate as                                                                               ");
                    lcQuery.AppendLine("  (select isindetails.cisincode,                                                                 ");
                    // The rate is taken from dpcdsl.newclosingrate, built from the ISIN, the
                    // closing date and the two parameter settings, by calling getrate on it.
                    lcQuery.AppendFormat("          dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}','dd/mm/yyyy'),parameter.CGETFACEVALUE,parameter.CGETLASTCLRATE)      ", vClosingDate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("          .getrate() as nclosingrate                                                             ");
                    lcQuery.AppendLine("     from isindetails,parameter where isindetails.nfirmnumber=parameter.nfirmnumber),                                                                          ");
                    // Produces individual holding rows with their branch. All branch, type and
                    // login filters are applied here, because TBLCDSLCLMAST only appears inside
                    // this CTE.
                    lcQuery.AppendLine(" isinholding as                                                                                  ");
                    lcQuery.AppendLine("  (select TBLCDSLBOHOLDINGNEW.nfirmnumber,                                                           ");
                    lcQuery.AppendLine("          isindetails.cisincode,                                                                 ");
                    lcQuery.AppendLine("          TBLCDSLBOHOLDINGNEW.cclientboid,                                                           ");
                    if (vIsDetails)
                    {
                        lcQuery.AppendLine("      initcap(TBLCDSLCLMAST.cclientname) as cclientname,                                                                ");
                    }
                    lcQuery.AppendLine("          TBLCDSLCLMAST.cbranchcode,                                                                 ");
                    lcQuery.AppendLine("          TBLCDSLBOHOLDINGNEW.nholdingqty,                                                           ");
                    lcQuery.AppendLine("          TBLCDSLBOHOLDINGNEW.nholdingtype,                                                          ");
                    lcQuery.AppendLine("          TBLCDSLBOHOLDINGNEW.csettlementid,                                                         ");
                    lcQuery.AppendLine("          (TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate) as nholdingvalue           ");
                    lcQuery.AppendLine("     from TBLCDSLBOHOLDINGNEW, tblclosingrate, isindetails, TBLCDSLCLMAST ,tblcdslbrmast                               ");
                    lcQuery.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0}  ", vFirmNumber);
                    lcQuery.AppendFormat("    and TBLCDSLBOHOLDINGNEW.dholdingdate =  TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("      and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode                                   ");
                    lcQuery.AppendLine("      and TBLCDSLBOHOLDINGNEW.cisincode = isindetails.cisincode                                      ");
                    lcQuery.AppendLine("      and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                                    ");
                    lcQuery.AppendLine("      and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid                                    ");
                    lcQuery.AppendLine("      and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber                                    ");
                    lcQuery.AppendLine("      and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");

                    // Applies the same operator branch restriction as the flat-join path. It is
                    // placed inside isinholding, where TBLCDSLCLMAST is joined.
                    if (vBranchLogin == "Y")
                    {


                        lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear?.Replace("'", "''"), vFirmNumber, vUsername?.Replace("'", "''"));
                        lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmNumber, vUsername?.Replace("'", "''"));
                    }

                    if (!string.IsNullOrWhiteSpace(xcwhere))
                    {
                        // xcwhere refers to TBLCDSLCLMAST and TBLCDSLBOHOLDINGNEW, which exist
                        // only in this CTE. That is why it is appended here and not to the outer
                        // query.
                        lcQuery.AppendLine(xcwhere);
                    }
                    // The closing parenthesis ends the isinholding CTE. Removing it breaks the
                    // WITH clause.
                    lcQuery.AppendLine("    order by TBLCDSLCLMAST.cbranchcode)                                                              ");
                    // The outer query joins branch details to the aggregated brholding rows.
                    lcQuery.AppendLine(" select tblcdslbrmast.nfirmnumber,                                                                   ");
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchcode,                                                                   ");
                    lcQuery.AppendLine("        initcap(tblcdslbrmast.cbranchname) AS cbranchname,                                          ");
                    if (vIsDetails)
                    {
                        lcQuery.AppendLine("            brholding.cclientboid,brholding.cclientname, ");
                    }
                    lcQuery.AppendLine("        brholding.cisincode,                                                                   ");
                    lcQuery.AppendLine("        brholding.cisinshortname,                                                              ");
                    lcQuery.AppendLine("        brholding.csettlementid,                                                               ");
                    lcQuery.AppendLine("        brholding.choldingtypedescription,                                                    ");
                    lcQuery.AppendLine("        brholding.NHOLDINGQTY,                                                                  ");
                    lcQuery.AppendLine("        brholding.NRATE,                                                                        ");
                    lcQuery.AppendLine("        brholding.NAMT,                                                                         ");
                    // The two dates are written as literals from the parameters, so the column set
                    // matches the flat-join path even though isinholding carries no date columns.
                    lcQuery.AppendFormat("      to_date('{0}', 'dd/mm/yyyy') as DMRKDATE,       ", vClosingDate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("        brholding.nholdingtype,                                                                 ");
                    lcQuery.AppendFormat("      to_date('{0}', 'dd/mm/yyyy') as DHOLDINGDATE ,   ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchaddress1,                                                               ");
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchaddress2,                                                               ");
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchaddress3,                                                               ");
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchcity,                                                                   ");
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchstate,                                                                  ");
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchcountry,                                                                ");
                    lcQuery.AppendLine("        tblcdslbrmast.cbranchzip,                                                                    ");
                    lcQuery.AppendLine("        tblcdslbrmast.CBRANCHPHONE1,                                                                  ");
                    lcQuery.AppendLine("        tblcdslbrmast.CBRANCHFAX,                                                                           ");
                    lcQuery.AppendLine("        tblcdslbrmast.CBRANCHEMAIL                                                                          ");
                    lcQuery.AppendLine("   from tblcdslbrmast,                                                                               ");
                    lcQuery.AppendLine("        (select isinholding.nfirmnumber,                                                         ");
                    lcQuery.AppendLine("                isinholding.cbranchcode,                                                         ");
                    if (vIsDetails)
                    {
                        lcQuery.AppendLine("            isinholding.cclientboid,isinholding.cclientname,                                                                ");
                    }
                    lcQuery.AppendLine("                isinholding.cisincode,                                                           ");
                    lcQuery.AppendLine("                TBLCDSLISIN.cisinshortname,                                                          ");
                    lcQuery.AppendLine("                isinholding.csettlementid,                                                       ");
                    lcQuery.AppendLine("                isinholding.nholdingtype,                                                        ");
                    lcQuery.AppendLine("                TBLCDSLHOLDINGTYPE.choldingtypedescription,                                          ");
                    // Example: two clients in one branch holding 40 and 60 of the same ISIN,
                    // settlement id and holding type, at a rate of 25, give NHOLDINGQTY 100 and
                    // NAMT 2500.
                    lcQuery.AppendLine("                sum(isinholding.nholdingqty) as NHOLDINGQTY,                                     ");
                    // NRATE can be selected ungrouped only because tblclosingrate.nclosingrate is
                    // listed in the GROUP BY below. There is one rate per ISIN.
                    lcQuery.AppendLine("                 tblclosingrate.nclosingrate  as NRATE,                                       ");
                    lcQuery.AppendLine("                sum(isinholding.nholdingqty * tblclosingrate.nclosingrate) as NAMT               ");
                    lcQuery.AppendLine("           from isinholding, tblclosingrate,TBLCDSLISIN,TBLCDSLHOLDINGTYPE                               ");
                    lcQuery.AppendLine("          where isinholding.cisincode = tblclosingrate.cisincode                                 ");
                    lcQuery.AppendLine("          and isinholding.cisincode=TBLCDSLISIN.cisincode                                            ");
                    lcQuery.AppendLine("          and isinholding.nholdingtype=TBLCDSLHOLDINGTYPE.nholdingtype                               ");
                    lcQuery.AppendLine("          group by isinholding.nfirmnumber,                                                      ");
                    lcQuery.AppendLine("                   isinholding.cbranchcode,                                                      ");
                    if (vIsDetails)
                    {
                        lcQuery.AppendLine("               isinholding.cclientboid,isinholding.cclientname,                                                                ");
                    }
                    lcQuery.AppendLine("                   isinholding.cisincode,                                                        ");
                    lcQuery.AppendLine("                   isinholding.csettlementid,                                                    ");
                    lcQuery.AppendLine("                   isinholding.nholdingtype, TBLCDSLISIN.cisinshortname,TBLCDSLHOLDINGTYPE.choldingtypedescription,tblclosingrate.nclosingrate ) brholding ");
                    // Restricts branch details to the requested firm. The join on firm number also
                    // keeps branch codes from different firms apart.
                    lcQuery.AppendFormat("  where tblcdslbrmast.nfirmnumber= {0}  ", vFirmNumber);
                    lcQuery.AppendLine("    and tblcdslbrmast.nfirmnumber = brholding.nfirmnumber                                          ");
                    lcQuery.AppendLine("    and tblcdslbrmast.cbranchcode = brholding.cbranchcode                                          ");
                    lcQuery.AppendFormat(" order by  {0} ", lcsort);

                    if (vIsDetails)
                    {
                        // cClientBOid resolves to the brholding client column, which is selected
                        // only when vIsDetails is true.
                        lcQuery.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, cClientBOid");
                    }
                    else
                    {
                        lcQuery.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
                    }
                }
                // Reads the firm's notes rows with ncode 1. They are returned next to the holdings
                // under the name TBLCDSLREPORTNote.
                lcQuery2.AppendFormat("select * from tblcdslnotes where ncode=1 and nfirmnumber={0} ", vFirmNumber);
                // Each entry pairs SQL text with the name its result table is given. The holdings
                // query comes first and the notes query second.
                var lcQueryList1 = new List<lcQueryList>();
                lcQueryList lcQueryList = new lcQueryList();
                lcQueryList.lcQuery = lcQuery.ToString();
                lcQueryList.lcTableName = "TblBranchHold";
                lcQueryList lcQueryList2 = new lcQueryList();
                lcQueryList2.lcQuery = lcQuery2.ToString();
                lcQueryList2.lcTableName = "TBLCDSLREPORTNote";
                lcQueryList1.Add(lcQueryList);
                lcQueryList1.Add(lcQueryList2);    
                // Both statements are handed over together. The method then returns the inherited
                // loDataSet.
                ExecuteQueryUsingThread(lcQueryList1);
                
                // Unlike in the zoom method, the SQL text is always included in the success
                // message, whatever lbReturnError is.
                lcErrorMessage = "OK   " + lcQuery.ToString();
                return loDataSet;
            }
            catch (Exception ex)
            {
                // Because lcErrorMessage is a ref parameter, the value set here reaches the caller
                // even though the exception is then rethrown. The bare throw keeps the original
                // stack trace.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }

     
        }

        /// <summary>
        /// Accepts a list with or without surrounding parentheses and with or without quoted items.
        /// Example: "(A01, 'O''K',)" is trimmed, split and stripped of the empty item. Quoted items
        /// are unwrapped, their quotes re-doubled and the result rewrapped, giving ('A01','O''K').
        /// A single "'" is too short to unwrap and becomes ''''. vList must not be null, because
        /// Trim is called on it.
        /// </summary>
        private static string ToSqlInList(string vList)
        {
            var loItems = vList.Trim().TrimStart('(').TrimEnd(')')
                .Split(',')
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .Select(x => x.Length > 1 && x.StartsWith("'") && x.EndsWith("'") ? x.Substring(1, x.Length - 2).Replace("''", "'") : x)
                .Select(x => "'" + x.Replace("'", "''") + "'");
            return "(" + string.Join(",", loItems) + ")";
        }

        /// <summary>
        /// Drills down to individual clients holding one ISIN in one holding type, within a branch
        /// or a family, on the holding date. It always values the holdings, using the market rate
        /// or the paid-up fallback. Rows are sorted by client name.
        /// </summary>
        public DataTable GetDataForBranchClientholdingZoomquery(int vFirmNumber, DateTime vHoldingdate, string vBranch,string vFamily,string vIsin,string vHoldingtypeDescription, DateTime vClosingDate, string vBranchLogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
             
            StringBuilder lcQuery = new StringBuilder();
            StringBuilder lcQuery3 = new StringBuilder();
            string xcwhere = string.Empty;
            string lcsort = string.Empty;
            var startTime = DateTime.Now;
           
            try
            {
                 
                // The branch and family filters each add the same ISIN and holding-type
                // conditions. If both are given, the duplicate conditions are ANDed. If neither is
                // given, no branch, ISIN or type filter is added and every client holding on that
                // date is returned.
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    // The holding type is matched with LIKE, so % or _ in vHoldingtypeDescription
                    // act as wildcards, while plain text matches only itself.
                    xcwhere = xcwhere + string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' and TBLCDSLBOHOLDINGNEW.cisincode = '{1}'  and CHOLDINGTYPEDESCRIPTION like  '{2}' ", vBranch.Replace("'", "''"), vIsin?.Replace("'", "''"), vHoldingtypeDescription?.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(vFamily))
                {
                    xcwhere = xcwhere + string.Format(" And TBLCDSLCLMAST.Cfamilycode = '{0}' and TBLCDSLBOHOLDINGNEW.cisincode = '{1}'  and CHOLDINGTYPEDESCRIPTION like  '{2}' ", vFamily.Replace("'", "''"), vIsin?.Replace("'", "''"), vHoldingtypeDescription?.Replace("'", "''"));
                }
                // No branch or ISIN columns are selected, because the filters already pin both
                // down.
                lcQuery.AppendLine("Select TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLBOHOLDINGNEW.cclientboid as cclientboid,TBLCDSLCLMAST.cclientname As cclientname, ");
                lcQuery.AppendLine(" TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION, ");
                lcQuery.AppendLine("sum(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY) as NHOLDINGQTY, ");
                // The same rate choice as the main report: the market closing rate when it is
                // non-zero, otherwise the paid-up value.
                lcQuery.AppendLine("Case nvl(market.nclosingrate, 0)");
                lcQuery.AppendLine("  when 0 then");
                lcQuery.AppendLine("isinmaster.nclosingrate");
                lcQuery.AppendLine("   Else");
                lcQuery.AppendLine("        market.nclosingrate");
                lcQuery.AppendLine("      end As nrate,");

                lcQuery.AppendLine("Case nvl(market.nclosingrate, 0)");
                lcQuery.AppendLine("       when 0 then");
                lcQuery.AppendLine("      sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY, 0)*isinmaster.nclosingrate ) ");
                lcQuery.AppendLine("          Else");
                lcQuery.AppendLine("          sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY, 0)*market.nclosingrate ) ");
                lcQuery.AppendFormat("     end As namt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vClosingDate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE  ");
                lcQuery.AppendFormat(" From TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,TBLCDSLISIN,TBLCDSLCLMAST,   ");
                lcQuery.AppendLine(" tblcdslbrmast  ");
                // Gives one market row per ISIN for the closing date, using the highest rate
                // across exchanges.
                lcQuery.AppendLine(",(select tblcdslmarketnew.cisincode,  min(trim(tblcdslmarketnew.cexchangeid))  as cexchangeid, max(tblcdslmarketnew.nclosingrate) as nclosingrate");
                lcQuery.AppendLine("   From tblcdslmarketnew  ");
                lcQuery.AppendFormat(" where tblcdslmarketnew.dlastclrateon=TO_DATE('{0:dd/MM/yyyy}','dd/mm/yyyy')   ", vClosingDate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine("  group by tblcdslmarketnew.cisincode");
                lcQuery.AppendLine("  order by cisincode) market,");
                lcQuery.AppendLine("  (select TBLCDSLISIN.cisincode, TBLCDSLISIN.nisinpaidupval as nclosingrate from TBLCDSLISIN) isinmaster  ");
                lcQuery.AppendLine(" Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE=TBLCDSLHOLDINGTYPE.NHOLDINGTYPE ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.NHOLDINGQTY > 0 ");
                // The outer join keeps clients whose ISIN has no market row. Their rate then falls
                // back to the paid-up value.
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = market.cisincode (+)");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = isinmaster.cisincode");
                if (vBranchLogin == "Y")
                {

                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear?.Replace("'", "''"), vFirmNumber, vUsername?.Replace("'", "''"));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmNumber, vUsername?.Replace("'", "''"));

                }
                if (!string.IsNullOrWhiteSpace(xcwhere))
                {
                    lcQuery.AppendLine(xcwhere);
                }
                // The rate columns are grouped so the CASE expressions can use them outside the
                // sums.
                lcQuery.AppendLine(" group by TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLBOHOLDINGNEW.cclientboid,TBLCDSLCLMAST.cclientname, TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE   ");
                lcQuery.AppendLine(" ,market.nclosingrate,isinmaster.nclosingrate ");
                lcQuery.AppendFormat(" order by  TBLCDSLCLMAST.cclientname ", lcsort);

                // Here the SQL text is added to the message only when lbReturnError is true.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                // The query runs synchronously, and its single result table is returned.
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                // The message is set before the rethrow so the caller can read it through the ref
                // parameter. The query text is added only when lbReturnError is true.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }

                throw;

            }
        }


    }

}
