/*
 * Builds Oracle SQL for a client holdings report and for a list of securities held on a date, then
 * runs it through the inherited ValidateConnection helpers. GetDataForIsinClientholdingquery first
 * doubles quotes in its text inputs and reads the firm's two rate flags. It then collects the
 * optional filters into one shared AND-clause string and builds one of two query shapes, chosen by
 * vIsnewrate. That query goes with a notes query to ExecuteQueryUsingThread. GetListForIsin builds
 * a single distinct-security query and runs it with ExecuteDataTable. The private helpers at the
 * end must run on every input before it is spliced into SQL, and on failure both public methods
 * put the stack trace in lcErrorMessage and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Builds the holdings query in lcQuery and a notes query in inotes, then runs both. Each
        /// optional filter is either a string where blank means off or a flag, and a range filter
        /// applies only when both ends are given. vIsnewrate picks the shape: false gives one
        /// grouped join that calls the rate function per row, and true gives a WITH query that
        /// rates each security once. vShowValue is read only in the first shape.
        /// </summary>
        public DataSet GetDataForIsinClientholdingquery(int vFirmNumber, DateTime vHoldingdate, bool IsIPOHold, string vBranch, string vGroup, string vFamilyFrom, string vFamilyTo, bool vAlpha, string vIsinNameFrom, string vIsinNameTo, bool vCode, string vIsinCodeFrom, string vIsinCodeTo, bool vNone, string vIsinUds, bool vShowValue, DateTime vClosingDate, int vExchangeId, int vSortorder, string IsBranchLogin, string UserName, string Financialyear, bool vShowPledgeeHolding, bool vIsnewrate, string vType, ref string lcErrorMessage, bool lbReturnError = false)
        {
            var lcQuery = new StringBuilder();
            var inotes = new StringBuilder();
            // Holds the optional AND conditions that both query shapes share. Each piece starts
            // with And, so the string can be appended straight after a WHERE clause that already
            // has conditions.
            var adderessquery = string.Empty;
            var order = string.Empty;
            var start = DateTime.Now;
            try
            {
                // Every text input that is later quoted in SQL has each single quote doubled
                // first, so A'B becomes A''B and stays one literal.
                vBranch = EscapeSqlLiteral(vBranch);
                vGroup = EscapeSqlLiteral(vGroup);
                vFamilyFrom = EscapeSqlLiteral(vFamilyFrom);
                vFamilyTo = EscapeSqlLiteral(vFamilyTo);
                vIsinNameFrom = EscapeSqlLiteral(vIsinNameFrom);
                vIsinNameTo = EscapeSqlLiteral(vIsinNameTo);
                vIsinCodeFrom = EscapeSqlLiteral(vIsinCodeFrom);
                vIsinCodeTo = EscapeSqlLiteral(vIsinCodeTo);
                UserName = EscapeSqlLiteral(UserName);
                Financialyear = EscapeSqlLiteral(Financialyear);
                // A list such as (AB1, 'AB2') becomes ('AB1','AB2'). It is spliced after in, so it
                // carries its own parentheses.
                if (!string.IsNullOrWhiteSpace(vIsinUds))
                {
                    vIsinUds = ToTrimmedSqlStringList(vIsinUds);
                }
                // The text "0" means all holding types. Anything else must be a comma list of
                // integers, and a non-number makes long.Parse throw, which the catch below logs
                // and rethrows.
                if (vType != "0")
                {
                    vType = ToInvariantNumberList(vType);
                }
                // Reads the firm's two rate flags. If TBLCDSLPARAMETER has no row for the firm,
                // Rows[0] throws and the whole report fails.
                var lcparam = string.Format("select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cGetlastclrate from TBLCDSLPARAMETER where nfirmnumber= {0} ", vFirmNumber);
                DataTable tableparam = new DataTable();
                tableparam = ExecuteDataTable(lcparam.ToString());
                // Both flags are passed as quoted text to the closing-rate function in the per-row
                // shape.
                var facevalue = tableparam.Rows[0]["cgetfacevalue"].ToString();
                var lastclosingrate = tableparam.Rows[0]["cGetlastclrate"].ToString();
                //Order by
                if (vSortorder == 1)
                {
                    // In this shape a sort order of 1 sorts by security code, and any other value
                    // sorts by short name.
                    order = " TBLCDSLBOHOLDINGNEW.cisincode ";
                }
                else
                {
                    order = " TBLCDSLISIN.CISINSHORTNAME ";
                }

                //Branch Query
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    // Branch and group are exact matches on the client master.
                    adderessquery += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", vBranch);
                }
                //Group Query
                if (!string.IsNullOrWhiteSpace(vGroup))
                {
                    adderessquery += string.Format(" And TBLCDSLCLMAST.CGROUPCODE = '{0}' ", vGroup);
                }
                //Family Query
                if (!string.IsNullOrWhiteSpace(vFamilyFrom) & !string.IsNullOrWhiteSpace(vFamilyTo))
                {
                    // The family range is inclusive at both ends and compares codes as strings, so
                    // From AA and To AC keeps AA, AB and AC.
                    adderessquery += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", vFamilyFrom);
                    adderessquery += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", vFamilyTo);
                }
                //HoldingType
                if (!string.IsNullOrWhiteSpace(vType) && vType != "0")
                {
                    // By this point vType holds only digits and commas, for example "1,13", so it
                    // goes into in (...) without quotes.
                    adderessquery += string.Format(" And TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", vType);
                }
                // Security filters must name the table that carries short name and code in the
                // chosen shape: TBLCDSLISIN in the single-join shape, and the isindetails subquery
                // in the WITH shape.
                if (vIsnewrate == false)
                {
                    //IsIn short Name Range Query
                    if (!string.IsNullOrWhiteSpace(vIsinNameFrom) & !string.IsNullOrWhiteSpace(vIsinNameTo) & vAlpha)
                    {
                        // The name range needs vAlpha and both ends. The ends are trimmed and both
                        // bounds are inclusive.
                        adderessquery += string.Format(" And ( (TBLCDSLISIN.cisinshortname) >= '{0}' ", vIsinNameFrom.Trim());
                        adderessquery += string.Format(" And  (TBLCDSLISIN.cisinshortname) <= '{0}' )", vIsinNameTo.Trim());
                    }
                    //Isin Code Range Query
                    if (!string.IsNullOrWhiteSpace(vIsinCodeFrom) & !string.IsNullOrWhiteSpace(vIsinCodeTo) & vCode)
                    {
                        // The code range needs vCode, and the specific list needs vNone and a
                        // non-blank list. These tests are independent, so more than one of them
                        // can add conditions at once.
                        adderessquery += string.Format(" And (TBLCDSLISIN.cisincode >= '{0}' ", vIsinCodeFrom);
                        adderessquery += string.Format(" And TBLCDSLISIN.cisincode <= '{0}' )", vIsinCodeTo);
                    }
                    //Isin Code Specific Query
                    if (!string.IsNullOrWhiteSpace(vIsinUds) & vNone)
                    {
                        adderessquery += string.Format(" And  TBLCDSLISIN.cisincode in {0} ", vIsinUds);
                    }
                }
                else
                {
                    //IsIn short Name Range Query
                    if (!string.IsNullOrWhiteSpace(vIsinNameFrom) & !string.IsNullOrWhiteSpace(vIsinNameTo) & vAlpha)
                    {
                        // isindetails carries cisinshortname only when this same name-range test
                        // is true. That is why the column is added further down under an identical
                        // test.
                        adderessquery += string.Format(" And ( (isindetails.cisinshortname) >= '{0}' ", vIsinNameFrom.Trim());
                        adderessquery += string.Format(" And  (isindetails.cisinshortname) <= '{0}' )", vIsinNameTo.Trim());
                    }
                    //Isin Code Range Query
                    if (!string.IsNullOrWhiteSpace(vIsinCodeFrom) & !string.IsNullOrWhiteSpace(vIsinCodeTo) & vCode)
                    {
                        adderessquery += string.Format(" And (isindetails.cisincode >= '{0}' ", vIsinCodeFrom);
                        adderessquery += string.Format(" And isindetails.cisincode <= '{0}' )", vIsinCodeTo);
                    }
                    //Isin Code Specific Query
                    if (!string.IsNullOrWhiteSpace(vIsinUds) & vNone)
                    {
                        adderessquery += string.Format(" And  isindetails.cisincode in {0} ", vIsinUds);
                    }
                }
                // First shape: joins holdings with security, holding type, client master, client
                // details, branch and family. It sums quantity per client, security, settlement
                // and holding type.
                if (vIsnewrate == false)
                {
                    lcQuery.AppendLine("select TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname,  ");
                    lcQuery.AppendLine("TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE, initcap(TBLCDSLFAMILY.cfamilyname) AS CFAMILYNAME, TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLDETAILS.cclienttelephoneno, TBLCDSLCLDETAILS.cemailaddress, ");
                    lcQuery.AppendLine("TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE, ");
                    lcQuery.AppendLine("TBLCDSLISIN.CISINSHORTNAME AS CISINSHORTNAME, ");
                    lcQuery.AppendLine("TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID, ");
                    lcQuery.AppendLine("TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION, ");
                    // Quantity is summed because the group by folds holding rows that share every
                    // listed column into one row.
                    lcQuery.AppendLine("sum(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY) as NHOLDINGQTY, ");
                    if (vShowValue == true)
                    {
                        // With vShowValue, the rate comes from dpcdsl.closingrate for each row,
                        // using the closing date and the firm's two flags. The amount is summed
                        // quantity times that rate, so 100 units at 12.5 give 1250.
                        lcQuery.AppendFormat("dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'{0}','{1}','{2}').getrate() as nrate, ", vClosingDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), facevalue, lastclosingrate);
                        lcQuery.AppendFormat("sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY,0))*dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'{0}','{1}','{2}').getrate()  as namt, ", vClosingDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), facevalue, lastclosingrate);
                        lcQuery.AppendFormat(" TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vClosingDate.ToString("dd/MM/yyyy"));
                    }
                    else
                    {
                        // Without values, rate and amount are the constant 0, and the mark date
                        // shows the holding date instead of the closing date.
                        lcQuery.AppendFormat("0 as nRATE,0 as nAmt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate.ToString("dd/MM/yyyy"));
                    }
                    lcQuery.AppendLine(" TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE , ");
                    lcQuery.AppendLine(" TBLCDSLBOHOLDINGNEW.dholdingdate as dholdingdate    ");
                    // These are comma joins, so every link between tables sits in the WHERE clause
                    // below. Dropping one of those lines turns that pair of tables into a cross
                    // product.
                    lcQuery.AppendFormat(" From TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,TBLCDSLISIN,TBLCDSLCLMAST,TBLCDSLCLDETAILS,   ");
                    lcQuery.AppendLine(" tblcdslbrmast,TBLCDSLFAMILY   ");
                    lcQuery.AppendLine("Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                    lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE=TBLCDSLHOLDINGTYPE.NHOLDINGTYPE ");
                    lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                    lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                    lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber ");
                    lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
                    lcQuery.AppendFormat("and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    // Only the day part of vHoldingdate is sent, as dd/MM/yyyy text that TO_DATE
                    // turns back into a date with the same pattern.
                    lcQuery.AppendFormat("and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode ");
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber ");
                    // A family is matched on firm, branch and code together, so a family code is
                    // found only under the client's own branch.
                    lcQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                    // Rows with zero or negative quantity are left out.
                    lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.NHOLDINGQTY > 0 ");

                    if (IsIPOHold)
                    {
                        // IPO mode keeps a holding only if the same client, firm and security has
                        // an included transaction on the holding date with positive quantity. Its
                        // description must contain INITIAL PUBLIC or IPO, in any case.
                        lcQuery.AppendLine(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where  ");
                        lcQuery.AppendLine(" TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLBOHOLDINGNEW.cisincode  ");
                        lcQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber   ");
                        lcQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.cclientboid  ");
                        lcQuery.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate=TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                        lcQuery.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nquantity > 0)  ");
                        lcQuery.AppendLine(" and (upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%INITIAL PUBLIC%' or upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%IPO%')  ");
                        lcQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y')  ");
                    }

                    if (IsBranchLogin == "Y")
                    {
                        // Branch users are limited to the branches tied to their operator name in
                        // tblCdslInetuser for the financial year, plus sub-branches in
                        // TBLCDSLIESUBBRANCH that allow DP login. The union removes duplicate
                        // branch codes.
                        lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", Financialyear, vFirmNumber, UserName);
                        lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmNumber, UserName);
                    }
                    if (!vShowPledgeeHolding)
                    {
                        // Holding type 13 rows are dropped unless vShowPledgeeHolding is set.
                        lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.nholdingtype !=13 ");

                    }

                    if (!string.IsNullOrWhiteSpace(adderessquery))
                    {
                        // The shared filters go last in the WHERE clause, just before group by.
                        lcQuery.AppendLine(adderessquery);
                    }
                    // Every non-aggregate column in the select list must appear here. Adding a
                    // select column without listing it here makes the query fail with a GROUP BY
                    // error.
                    lcQuery.AppendLine("group by TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLBOHOLDINGNEW.cisincode,CISINSHORTNAME,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE, dholdingdate, ");
                    lcQuery.AppendLine("  tblcdslbrmast.cbranchname,TBLCDSLFAMILY.cfamilyname ,");
                    lcQuery.AppendLine("TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLDETAILS.cclienttelephoneno, TBLCDSLCLDETAILS.cemailaddress    ");
                    // The chosen sort column comes first, followed by holding type, short name and
                    // code as tie breakers.
                    lcQuery.AppendFormat(" order by  {0} ", order);
                    lcQuery.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");

                }
                else
                {
                    // Second shape: a WITH query whose named subqueries feed each other in order,
                    // from parameter to isindetails to tblclosingrate to isinholding.
                    lcQuery.AppendLine("   with parameter as                                                                         ");
                    lcQuery.AppendFormat("   (select CGETLASTCLRATE,CGETFACEVALUE,nfirmnumber from  TBLCDSLPARAMETER where  nfirmnumber = {0} ), ", vFirmNumber);
                    lcQuery.AppendLine("    isindetails as                          ");//this sub query is used to get distinct isin of the corresponding holding
                    // Grouping by code and firm gives one row per security held on the date, with
                    // no client filter applied, so each security is rated exactly once.
                    lcQuery.AppendLine("   (select TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLBOHOLDINGNEW.nfirmnumber           ");
                    // The short-name column, the TBLCDSLISIN table, its join and its group-by
                    // entry are added only under the same test that adds the name-range filter. If
                    // these tests drifted apart, the filter would name a column that isindetails
                    // lacks.
                    if (!string.IsNullOrWhiteSpace(vIsinNameFrom) & !string.IsNullOrWhiteSpace(vIsinNameTo) & vAlpha)
                    {
                        lcQuery.AppendLine("          ,TBLCDSLISIN.cisinshortname               ");
                    }
                    lcQuery.AppendLine("      from TBLCDSLBOHOLDINGNEW                     ");
                    if (!string.IsNullOrWhiteSpace(vIsinNameFrom) & !string.IsNullOrWhiteSpace(vIsinNameTo) & vAlpha)
                    {
                        lcQuery.AppendLine("          ,TBLCDSLISIN           ");
                    }
                    lcQuery.AppendFormat("     where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmNumber);
                    if (!string.IsNullOrWhiteSpace(vIsinNameFrom) & !string.IsNullOrWhiteSpace(vIsinNameTo) & vAlpha)
                    {
                        lcQuery.AppendLine("     and TBLCDSLBOHOLDINGNEW.cisincode= TBLCDSLISIN.cisincode            ");
                    }
                    lcQuery.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy')  ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("     group by TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLBOHOLDINGNEW.nfirmnumber         ");
                    if (!string.IsNullOrWhiteSpace(vIsinNameFrom) & !string.IsNullOrWhiteSpace(vIsinNameTo) & vAlpha)
                    {
                        lcQuery.AppendLine("      ,TBLCDSLISIN.cisinshortname              ");
                    }
                    lcQuery.AppendLine(" ), ");

                    lcQuery.AppendLine("  tblclosingrate as                             ");//this subquery is used to get closing rate which is distinct of isincode of the corresponding holding
                    lcQuery.AppendLine("   (select isindetails.cisincode,               ");
                    // dpcdsl.newclosingrate is called once per distinct security, with the closing
                    // date and the firm's face-value and last-rate flags taken from the parameter
                    // subquery.
                    lcQuery.AppendFormat("           dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}', 'dd/mm/yyyy'),parameter.CGETFACEVALUE,parameter.CGETLASTCLRATE)  ", vClosingDate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("           .getrate() as nclosingrate            ");
                    lcQuery.AppendLine("      from isindetails,parameter where isindetails.nfirmnumber=parameter.nfirmnumber ),                         ");

                    // Yields one row per holding with its rate and value. All client,
                    // holding-type, IPO, branch-login and shared filters are applied inside this
                    // subquery.
                    lcQuery.AppendLine("  isinholding as                                 ");
                    lcQuery.AppendLine("   (select TBLCDSLBOHOLDINGNEW.nfirmnumber,          ");
                    lcQuery.AppendLine("           isindetails.cisincode,                ");
                    lcQuery.AppendLine("           TBLCDSLBOHOLDINGNEW.cclientboid,          ");
                    lcQuery.AppendLine("           TBLCDSLBOHOLDINGNEW.nholdingtype,         ");
                    lcQuery.AppendLine("           TBLCDSLBOHOLDINGNEW.csettlementid,        ");
                    lcQuery.AppendLine("            TBLCDSLBOHOLDINGNEW.nholdingqty,         ");
                    // nholdingvalue is computed per row here, but the outer query works out its
                    // own amount from quantity and rate.
                    lcQuery.AppendLine("           (TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate) as nholdingvalue ");
                    lcQuery.AppendLine("      from TBLCDSLBOHOLDINGNEW,                       ");
                    lcQuery.AppendLine("           tblclosingrate,                        ");
                    lcQuery.AppendLine("           isindetails,                           ");
                    lcQuery.AppendLine("           TBLCDSLCLMAST                            ");
                    // isinholding repeats the firm and date conditions because it reads
                    // TBLCDSLBOHOLDINGNEW directly rather than through isindetails.
                    lcQuery.AppendFormat("     where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    lcQuery.AppendFormat("     and TBLCDSLBOHOLDINGNEW.dholdingdate =TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    // These inner joins drop any holding whose security has no row in
                    // tblclosingrate.
                    lcQuery.AppendLine("       and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode   ");
                    lcQuery.AppendLine("       and TBLCDSLBOHOLDINGNEW.cisincode = isindetails.cisincode      ");

                    lcQuery.AppendLine("       and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber    ");
                    lcQuery.AppendLine("       and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid    ");

                    if (IsIPOHold)
                    {
                        lcQuery.AppendLine(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where  ");
                        lcQuery.AppendLine(" TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLBOHOLDINGNEW.cisincode  ");
                        lcQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber   ");
                        lcQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.cclientboid  ");
                        lcQuery.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate=TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                        lcQuery.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nquantity > 0)  ");
                        lcQuery.AppendLine(" and (upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%INITIAL PUBLIC%' or upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%IPO%')  ");
                        lcQuery.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y')  ");
                    }
                    if (IsBranchLogin == "Y")
                    {
                        lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", Financialyear, vFirmNumber, UserName);
                        lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmNumber, UserName);
                    }
                    if (!vShowPledgeeHolding)
                    {
                        lcQuery.AppendLine("and TBLCDSLBOHOLDINGNEW.nholdingtype !=13 ");

                    }
                    // Filters that name TBLCDSLCLMAST, TBLCDSLBOHOLDINGNEW or isindetails work
                    // here because all three are in this subquery's FROM list.
                    if (!string.IsNullOrWhiteSpace(adderessquery))
                    {
                        lcQuery.AppendLine(adderessquery);
                    }
                    // Closes isinholding; the final select follows.
                    lcQuery.AppendLine("                                       )                          ");
                    lcQuery.AppendLine("  select TBLCDSLCLMAST.nfirmnumber,                                   ");
                    lcQuery.AppendLine("         TBLCDSLCLMAST.cclientboid,                                   ");
                    lcQuery.AppendLine("         TBLCDSLCLMAST.cclientname,                                   ");
                    lcQuery.AppendLine("         tblcdslbrmast.CBRANCHNAME,                                   ");
                    lcQuery.AppendLine("         TBLCDSLCLMAST.cfamilycode,                                   ");
                    lcQuery.AppendLine("         TBLCDSLFAMILY.cfamilyname,                                   ");
                    lcQuery.AppendLine("         TBLCDSLCLMAST.cbranchcode,                                   ");
                    lcQuery.AppendLine("         TBLCDSLCLMAST.cldclientcode,                                 ");
                    lcQuery.AppendLine("         TBLCDSLCLDETAILS.cclienttelephoneno, TBLCDSLCLDETAILS.cemailaddress, ");
                    lcQuery.AppendLine("         brholding.cisincode,                                     ");
                    lcQuery.AppendLine("         TBLCDSLISIN.cisinshortname,                                  ");
                    lcQuery.AppendLine("         brholding.csettlementid,                                 ");
                    lcQuery.AppendLine("         TBLCDSLHOLDINGTYPE.choldingtypedescription,                  ");
                    lcQuery.AppendLine("         brholding.NHOLDINGQTY,                                   ");
                    // In this shape, rate and amount always come from the closing rate, and
                    // vShowValue is not consulted.
                    lcQuery.AppendLine("         brholding.NRATE,                                         ");
                    lcQuery.AppendLine("         brholding.NAMT,                                          ");
                    // The mark date is always the closing date here, and the holding date is
                    // echoed from the parameter rather than read from the table.
                    lcQuery.AppendFormat("         to_date('{0}', 'dd/mm/yyyy') as DMRKDATE,    ", vClosingDate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("         brholding.nholdingtype,                                  ");
                    lcQuery.AppendFormat("         to_date('{0}', 'dd/mm/yyyy') as DHOLDINGDATE ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendLine("    from tblcdslbrmast,TBLCDSLFAMILY, TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLISIN,TBLCDSLHOLDINGTYPE,   ");
                    // brholding sums quantity and amount per client, security, settlement and
                    // holding type. The rate is in the group by so it can be selected, and it has
                    // one value per security.
                    lcQuery.AppendLine("         (select isinholding.nfirmnumber,                         ");
                    lcQuery.AppendLine("                 isinholding.cclientboid,                         ");
                    lcQuery.AppendLine("                 isinholding.cisincode,                           ");
                    lcQuery.AppendLine("                 isinholding.csettlementid,                       ");
                    lcQuery.AppendLine("                 isinholding.nholdingtype,                        ");
                    lcQuery.AppendLine("                 sum(isinholding.nholdingqty) as NHOLDINGQTY,     ");
                    lcQuery.AppendLine("                  tblclosingrate.nclosingrate  as NRATE,       ");
                    // The amount is summed from each row's quantity times the rate, so rows of 40
                    // and 60 units at 10 give an NAMT of 1000.
                    lcQuery.AppendLine("                 sum(isinholding.nholdingqty * tblclosingrate.nclosingrate) as NAMT  ");
                    lcQuery.AppendLine("            from isinholding, tblclosingrate, TBLCDSLISIN, TBLCDSLHOLDINGTYPE       ");
                    lcQuery.AppendLine("           where isinholding.cisincode = tblclosingrate.cisincode           ");
                    lcQuery.AppendLine("             and isinholding.cisincode = TBLCDSLISIN.cisincode                  ");
                    lcQuery.AppendLine("             and isinholding.nholdingtype = TBLCDSLHOLDINGTYPE.nholdingtype     ");
                    lcQuery.AppendLine("           group by isinholding.nfirmnumber,                                ");
                    lcQuery.AppendLine("                    isinholding.cclientboid,                                ");
                    lcQuery.AppendLine("                    isinholding.cisincode,                                  ");
                    lcQuery.AppendLine("                    isinholding.csettlementid,                              ");
                    lcQuery.AppendLine("                    isinholding.nholdingtype,tblclosingrate.nclosingrate ) brholding                    ");
                    // The outer query joins brholding to client master, client details, branch,
                    // family, security and holding type, using the same links as the first shape.
                    lcQuery.AppendFormat("   where tblcdslbrmast.nfirmnumber =  {0} ", vFirmNumber);
                    lcQuery.AppendLine("     and brholding.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                      ");
                    lcQuery.AppendLine("     and brholding.cclientboid = TBLCDSLCLMAST.cclientboid                      ");
                    lcQuery.AppendLine("     and brholding.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber                      ");
                    lcQuery.AppendLine("     and brholding.cclientboid = TBLCDSLCLDETAILS.cclientboid                      ");
                    lcQuery.AppendLine("     and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber                        ");
                    lcQuery.AppendLine("     and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode                        ");
                    lcQuery.AppendLine("     and TBLCDSLCLMAST.nfirmnumber=TBLCDSLFAMILY.nfirmnumber                        ");
                    lcQuery.AppendLine("     and TBLCDSLCLMAST.cbranchcode=TBLCDSLFAMILY.cbranchcode                        ");
                    lcQuery.AppendLine("     and TBLCDSLCLMAST.cfamilycode=TBLCDSLFAMILY.cfamilycode                        ");
                    lcQuery.AppendLine("     and brholding.cisincode=TBLCDSLISIN.cisincode                              ");
                    lcQuery.AppendLine("     and brholding.nholdingtype=TBLCDSLHOLDINGTYPE.nholdingtype                 ");
                    if (vSortorder == 1)
                    {
                        // A sort order of 1 sorts by security code, and any other value sorts by
                        // short name, as in the per-row shape.
                        order = " brholding.cisincode ";
                    }
                    else
                    {
                        order = " TBLCDSLISIN.CISINSHORTNAME ";
                    }

                    lcQuery.AppendFormat(" order by  {0} ", order);
                    lcQuery.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
                }

                // Fetches the report notes with code 1 for the firm, to be run alongside the
                // holdings query.
                inotes.AppendFormat("select * from tblcdslnotes where ncode=1 and nfirmnumber={0} ", vFirmNumber);


                // Each query is paired with the table name that labels its result, and the list of
                // pairs goes to ExecuteQueryUsingThread. The method then returns loDataSet.
                var tableNames = new List<lcQueryList>();
                lcQueryList tableName = default(lcQueryList);
                lcQueryList notestableName = default(lcQueryList);
                tableName.lcQuery = lcQuery.ToString();
                tableName.lcTableName = "TBLCDSLISINHold";
                notestableName.lcQuery = inotes.ToString();
                notestableName.lcTableName = "TBLCDSLREPORTNote";

                tableNames.Add(tableName);
                tableNames.Add(notestableName);
                ExecuteQueryUsingThread(tableNames);
                // On success the caller gets "OK" followed by the full SQL text.
                lcErrorMessage = "OK" + lcQuery.ToString();
                return loDataSet;
            }
            catch (Exception ex)
            {
                // Failures are written to the log with message and trace, and the stack trace goes
                // into lcErrorMessage. The bare throw then rethrows the exception with its
                // original stack.
                TelraVio.ValidateConnection.WriteLog("Exception Message : " + ex.Message.ToString() + Environment.NewLine + "Trace : " + ex.StackTrace.ToString());
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + lcQuery.ToString();

                }
                throw;
            }
        }

        /// <summary>
        /// Returns the distinct code and short name of securities with positive holdings for the
        /// firm on vHolddate, ordered by short name. It can be limited to one code, one branch, a
        /// family range and the branch user's branches.
        /// </summary>
        public DataTable GetListForIsin(long vFirmnumber, DateTime vHolddate, string vIsincode, string vBranch,
            string vFamilyFrom, string vFamilyTo, string IsBranchLogin, string UserName, string Financialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            var lcQuery = new StringBuilder();
            var adderessquery = string.Empty;
            var order = string.Empty;
            try
            {
                vIsincode = EscapeSqlLiteral(vIsincode);
                vBranch = EscapeSqlLiteral(vBranch);
                vFamilyFrom = EscapeSqlLiteral(vFamilyFrom);
                vFamilyTo = EscapeSqlLiteral(vFamilyTo);
                UserName = EscapeSqlLiteral(UserName);
                Financialyear = EscapeSqlLiteral(Financialyear);
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    adderessquery += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranch);
                }
                //Family Query
                if (!string.IsNullOrWhiteSpace(vFamilyFrom) && !string.IsNullOrWhiteSpace(vFamilyTo))
                {
                    // Inclusive family range, applied only when both ends are given. Each side is
                    // tested with short-circuit &&.
                    adderessquery += string.Format(" and ( TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' ) ", vFamilyFrom, vFamilyTo);
                }
                lcQuery.AppendLine("select distinct (TBLCDSLISIN.cisincode) as cisincode, TBLCDSLISIN.cisinshortname ");
                lcQuery.AppendLine("from TBLCDSLBOHOLDINGNEW, TBLCDSLISIN ");
                // The client master is joined only when a branch filter, a family filter or the
                // branch-login limit refers to it. An unfiltered list reads only holdings and
                // securities.
                if (!string.IsNullOrWhiteSpace(adderessquery) || IsBranchLogin == "Y")
                {
                    lcQuery.AppendLine(" ,TBLCDSLCLMAST ");
                }
                lcQuery.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                if (!string.IsNullOrWhiteSpace(adderessquery) || IsBranchLogin == "Y")
                {
                    // This join condition is added under the same test as the table, so the two
                    // always appear together.
                    lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                }
                lcQuery.AppendFormat("and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nholdingqty > 0 ");
                // A blank code lists every security held; otherwise only that exact code is
                // listed.
                if (!string.IsNullOrWhiteSpace(vIsincode))
                {
                    lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cisincode = '{0}' ", vIsincode);
                }
                if (!string.IsNullOrWhiteSpace(adderessquery))
                {
                    lcQuery.AppendFormat("{0}", adderessquery);
                }
                if (IsBranchLogin == "Y")
                {
                    // Uses the same branch-login rule as the report: the operator's branches for
                    // the financial year, plus sub-branches that allow DP login.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", Financialyear, vFirmnumber, UserName);
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, UserName);
                }
                lcQuery.AppendLine(" order by TBLCDSLISIN.cisinshortname  ");
                // The message is set to OK plus the SQL before the query runs. If ExecuteDataTable
                // throws, the catch overwrites it.
                lcErrorMessage = "OK" + lcQuery.ToString();
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                // On failure lcErrorMessage gets the stack trace, plus the SQL text when
                // lbReturnError is set, and the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// Turns a comma list into a parenthesised list of quoted literals. It strips outer spaces,
        /// leading ( and trailing ) characters, then trims each item of spaces and surrounding
        /// quotes before escaping and requoting it. For example, (AB1, 'AB2') gives ('AB1','AB2'),
        /// and an empty item between two commas becomes ''.
        /// </summary>
        private static string ToTrimmedSqlStringList(string value)
        {
            var items = value.Trim().TrimStart('(').TrimEnd(')').Split(',')
                .Select(item => "'" + EscapeSqlLiteral(item.Trim().Trim('\'')) + "'");
            return "(" + string.Join(",", items) + ")";
        }

        /// <summary>
        /// Rebuilds a comma list of integers in invariant form, so " 1, 13" gives "1,13". Blank
        /// input is returned unchanged. An item that is not a whole number within long range makes
        /// long.Parse throw FormatException or OverflowException.
        /// </summary>
        private static string ToInvariantNumberList(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            return string.Join(",", value.Split(',')
                .Select(item => long.Parse(item.Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }
    }
}
