/*
 * Builds Oracle SQL text for three back-office reports and runs it through the class's query
 * helpers, returning a DataTable or the loDataSet member. Every query is limited to one firm
 * number. When the caller marks a branch login, client rows are limited to branch codes linked to
 * the operator, either through tblCdslInetuser for the financial year or through
 * TBLCDSLIESUBBRANCH rows with Callowdplogin 'Y'. Caller text is written straight into SQL
 * literals, so strings go through EscapeSqlLiteral, and the free-form family-code and holding-type
 * lists are rebuilt by ToSqlStringList and ToSqlNumberList before they reach IN clauses. Status
 * goes back through the ref lcErrorMessage, and the two methods with a try block rethrow after
 * recording the error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport: ValidateConnection
    {
        /// <summary>
        /// Returns one row per client, transaction date, fee code and bill number, with the charge
        /// and the four tax parts summed over the matching obligatory-bill rows. Both date bounds
        /// are inclusive and become midnight values through TO_DATE. Example: two rows on one bill,
        /// one with manual rate 0 and applied rate 10 and one with manual rate 15 and applied rate
        /// 12, give nbillamount 10 + 15 = 25.
        /// </summary>
        public DataTable GetClientBillFeesChgData(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string IsBranchLogin, string UserName, string Financialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try so the catch block can append the partly or fully built
            // query to the error message.
            StringBuilder lcQry = new StringBuilder();

            try
            {
                lcQry.AppendLine("   select t.cclientboid,tblcdslclmast.cclientname,tblcdslclmast.cbranchcode,tblcdslclmast.cfamilycode,t.dtransactiondate,t.nfeescode,tblcdsldpclfees.cnewfeesdescription, ");
                // The choice is made per row before summing. A manual rate above zero replaces the
                // applied rate. A zero, negative or null manual rate falls back to nrateapplied.
                lcQry.AppendLine(" t.nbillnumber,sum(case when t.nmanualrate>0 then t.nmanualrate else t.nrateapplied end) as nbillamount, ");
                lcQry.AppendLine(" sum(t.ncgststax) as ncgststax,sum(t.nsgststax) as nsgststax,sum(t.nigststax) as nigststax,sum(t.nugststax) as nugststax ");
                // Comma-separated tables, so the joins are the equality conditions in the WHERE
                // clause that follows.
                lcQry.AppendLine("  from tblcdslobligetorybill t,tblcdslclmast,tblcdsldpclfees ");
                lcQry.AppendLine(" where ");
                lcQry.AppendLine("  t.cclientboid=tblcdslclmast.cclientboid  ");
                lcQry.AppendLine(" and t.nfirmnumber=tblcdslclmast.nfirmnumber ");
                lcQry.AppendLine(" and t.nfeescode=tblcdsldpclfees.nfeescode ");
                lcQry.AppendFormat("  and t.nfirmnumber = {0} ", vFirmnumber);
                // In .NET "mm" means minutes, so the C# side must use "MM" for the month, while
                // Oracle's 'dd/mm/yyyy' mask reads mm as month; the two formats must keep the same
                // day/month order.
                lcQry.AppendFormat("  and t.dtransactiondate >= to_date('{0}', 'dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                lcQry.AppendFormat("  and t.dtransactiondate <= to_date('{0}', 'dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                // Only the exact string "Y" turns on the branch restriction; null, "N" or
                // lowercase "y" leave every branch of the firm visible.
                if (IsBranchLogin == "Y")
                {
                    // Opens the IN subquery without closing it; the closing parenthesis is at the
                    // end of the UNION fragment on the next line, so the two appends must stay
                    // together and in this order.
                    lcQry.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(Financialyear), vFirmnumber, EscapeSqlLiteral(UserName));
                    lcQry.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlLiteral(UserName));
                }
                // Every non-aggregated column in the select list must appear here. A column added
                // to the select without being added here makes Oracle reject the query.
                lcQry.AppendFormat(" group by  t.cclientboid,tblcdslclmast.cclientname,tblcdslclmast.cbranchcode,tblcdslclmast.cfamilycode,t.dtransactiondate,t.nfeescode,tblcdsldpclfees.cnewfeesdescription,  t.nbillnumber ");
                lcQry.AppendLine("   order by  t.cclientboid ,t.dtransactiondate ");

                // Set before the query runs. If ExecuteDataTable throws, the catch overwrites this
                // value.
                lcErrorMessage = "OK";

                return ExecuteDataTable(lcQry.ToString());
            }
            catch (Exception ex)
            {
                // Records the stack trace, not ex.Message, so the message text itself is not in
                // lcErrorMessage.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // The full SQL text is added only when the caller asks for it through
                    // lbReturnError.
                    lcErrorMessage += System.Environment.NewLine + "Query : " + lcQry.ToString();
                }
                // Rethrows with the original stack. The ref message has already been written, so
                // the caller sees both the exception and the text.
                throw;
            }
        }
        /// <summary>
        /// Counts active clients per occupation and, for each occupation, the number of risk flags
        /// in each category. A client's flag rows are pivoted into counts: rows L, L and H give
        /// lowrisk 2, mediumrisk 0, highrisk 1, spcategory 0. These counts are then summed per
        /// occupation. This method has no try block, so a failure propagates with lcErrorMessage
        /// left as the caller passed it.
        /// </summary>
        public DataTable GetDataForClientRisk(long vFirmnumber, bool vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQry = string.Empty;
            // The CTE clrecords holds the per-occupation totals, and the final select attaches the
            // occupation description.
            lcQry = "   with clrecords as  ";
            lcQry += "  (select tblcdslcldetails.ccustomeroccupation, count(tblcdslcldetails.ccustomeroccupation) as nrecs,   ";
            lcQry += "          sum(clcategory.lowrisk) as lowrisk, sum(clcategory.mediumrisk) as mediumrisk, sum(clcategory.highrisk) as highrisk, sum(clcategory.spcategory) as spcategory  ";
            lcQry += "     from tblcdslcldetails,                                                                                    ";
            lcQry += "          (select *                                                                                            ";
            // Filters by firm before the pivot. PIVOT groups by the remaining columns, nfirmnumber
            // and cclientboid, so each client gives one row of category counts.
            lcQry += "              from (select nfirmnumber, cclientboid, ccategory                                                 ";
            lcQry += "                       from tblcdslclflagdetails                                                               ";
            lcQry += string.Format("   where nfirmnumber={0} ) ", vFirmnumber);
            lcQry += "            pivot(count(*)                                                                                     ";
            // Only the category codes L, M, H and S become columns. Flag rows with any other code
            // are not counted in any column.
            lcQry += "               for ccategory in('L' lowrisk, 'M' mediumrisk, 'H' highrisk, 'S' spcategory))) clcategory,tblcdslclmast        ";
            lcQry += string.Format("     where tblcdslcldetails.nfirmnumber ={0}  ", vFirmnumber);
            // Inner join to the pivot, so a client with no flag rows at all is left out of nrecs
            // as well as the risk sums.
            lcQry += "      and tblcdslcldetails.nfirmnumber = clcategory.nfirmnumber                                                ";
            lcQry += "      and tblcdslcldetails.cclientboid = clcategory.cclientboid                                                ";
            lcQry += "      and tblcdslcldetails.nfirmnumber = tblcdslclmast.nfirmnumber                                                ";
            lcQry += "      and tblcdslcldetails.cclientboid = tblcdslclmast.cclientboid                                                ";
            // Keeps clients whose status starts with 'A' after trimming. A null or blank status
            // fails the comparison and is excluded.
            lcQry += "      and substr(trim(tblcdslclmast.cclientstatus),1,1) = 'A'                                             ";
            // Takes a bool here, while the other two methods test a "Y" string for the same
            // restriction.
            if (vIsBranch)
            {
                lcQry += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));
                lcQry += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlLiteral(vUsername));
            }
            // Closes the CTE. count(ccustomeroccupation) ignores nulls, so a null-occupation group
            // reports nrecs 0.
            lcQry += "    group by tblcdslcldetails.ccustomeroccupation)                                                             ";
            lcQry += " select tblcdslcustoccupation.ccustomeroccupationtype, clrecords.nrecs, clrecords.lowrisk,                     ";
            lcQry += "        clrecords.mediumrisk, clrecords.highrisk, clrecords.spcategory                                         ";
            lcQry += "   from tblcdslcustoccupation, clrecords                                                                       ";
            // Inner join, so an occupation code without a row in tblcdslcustoccupation is dropped
            // from the result.
            lcQry += "  where tblcdslcustoccupation.CCDSLOCCUPATION = clrecords.ccustomeroccupation                              ";

            lcErrorMessage = "OK";
            return ExecuteDataTable(lcQry.ToString());
        }
        /// <summary>
        /// Lists holdings on vHoldingdate grouped by family, ISIN, settlement and holding type, or
        /// also by client when vIsDetails is set. It can filter by family name range, family code
        /// range, an explicit family-code list and holding types. When vIsnewrate is false, one
        /// grouped select values rows through dpcdsl.closingrate, and only if vShowValue is set.
        /// When it is true, a CTE chain values each ISIN once through dpcdsl.newclosingrate on
        /// every run. Both paths give the same column names, though the client columns sit in
        /// different positions, and a second query fetches report notes.
        /// </summary>
        public DataSet GetDataForFamilyClientholdingquery(int vFirmNumber, DateTime vHoldingdate, bool vAlpha, string vFromFamilyName, string vToFamilyName, bool vCode, string vFromFamilyCode, string vToFamilyCode, bool vNone, string vFamilyUds, bool vIsDetails, bool vShowValue, DateTime vClosingDate, int vExchangeId, int vSortorder,string vBranchLogin,string vUsername,string vFinancialyear, bool vIsnewrate,string vType, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQry = new StringBuilder();
            StringBuilder lcQrynote = new StringBuilder();
            string lcCondition = string.Empty;
            string lcOrdrby = string.Empty;


            try
            {
                // Reads the firm's face-value and last-closing-rate flags that are passed to the
                // rate functions. Rows[0] throws if the firm has no parameter row, and the catch
                // below records and rethrows it.
                string lcSQLQuery = string.Format("select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cGetlastclrate from TBLCDSLPARAMETER where nfirmnumber= {0} ", vFirmNumber);
                DataTable loParameterTable = new DataTable();
                loParameterTable = ExecuteDataTable(lcSQLQuery.ToString());
                string vCgetfacevalue = loParameterTable.Rows[0]["cgetfacevalue"].ToString();
                string vCGetlastclrate = loParameterTable.Rows[0]["cGetlastclrate"].ToString();
                // A sort order of 1 sorts by family code; any other value sorts by family name.
                if (vSortorder == 1)
                {
                    lcOrdrby = " TBLCDSLCLMAST.cfamilycode ";
                }
                else
                {
                    lcOrdrby = " TBLCDSLFAMILY.cfamilyname ";

                }
                //if condition for Select family
                if (!string.IsNullOrWhiteSpace(vFromFamilyName) & !string.IsNullOrWhiteSpace(vToFamilyName) & vAlpha)
                {
                    // The & operators evaluate all three operands, which is harmless because
                    // IsNullOrWhiteSpace accepts null. The range is inclusive and compared as
                    // strings: with bounds "A" and "C", "Brown" is included but "Carter" sorts
                    // after "C" and is excluded.
                    lcCondition += string.Format(" And ( (TBLCDSLFAMILY.cfamilyname) >= '{0}' ", EscapeSqlLiteral(vFromFamilyName.Trim()));
                    lcCondition += string.Format(" And  (TBLCDSLFAMILY.cfamilyname) <= '{0}' )", EscapeSqlLiteral(vToFamilyName.Trim()));
                }

                // Unlike the name bounds, the code bounds are not trimmed before they are
                // compared.
                if (!String.IsNullOrWhiteSpace(vFromFamilyCode) & !String.IsNullOrWhiteSpace(vToFamilyCode) & vCode)
                {
                    lcCondition += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSqlLiteral(vFromFamilyCode));
                    lcCondition += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSqlLiteral(vToFamilyCode));
                }
                // The name-range, code-range and list conditions are independent, and any that
                // apply are joined with AND.
                if (!string.IsNullOrWhiteSpace(vFamilyUds) & vNone)
                {
                    // ToSqlStringList accepts either "F01,F02" or "('F01', 'F02')" and produces
                    // ('F01','F02') in both cases.
                    lcCondition += string.Format(" And  TBLCDSLCLMAST.Cfamilycode in {0} ", ToSqlStringList(vFamilyUds));
                }
                // "0", null or blank means all holding types. Otherwise vType must be a comma list
                // of integers: a non-numeric entry throws FormatException.
                if (!string.IsNullOrWhiteSpace(vType) && vType != "0")
                {
                    lcCondition += string.Format(" And TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", ToSqlNumberList(vType));
                }

                if (!vIsnewrate)
                {

                    lcQry.AppendLine("select TBLCDSLBOHOLDINGNEW.nfirmnumber, ");
                    // The client columns are added only in detail mode and must match the
                    // conditional GROUP BY addition further down.
                    if (vIsDetails)
                    {
                        lcQry.AppendLine(" TBLCDSLCLMAST.cclientboid,initcap(TBLCDSLCLMAST.cclientname) as cclientname, ");
                    }
                    lcQry.AppendLine(" TBLCDSLCLMAST.Cfamilycode AS Cfamilycode,initcap(TBLCDSLFAMILY.cfamilyname) AS cfamilyname,  ");
                    lcQry.AppendLine("TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE, ");
                    lcQry.AppendLine("TBLCDSLISIN.CISINSHORTNAME AS CISINSHORTNAME, ");
                    lcQry.AppendLine("TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID, ");
                    lcQry.AppendLine("TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION, ");
                    lcQry.AppendLine("sum(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY) as NHOLDINGQTY, ");

                    if (vShowValue)
                    {
                        // The rate is computed per group by the database function, using the
                        // closing date and the two parameter flags as text arguments.
                        lcQry.AppendFormat("dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'{0}','{1}','{2}').getrate() as nrate, ", vClosingDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), vCgetfacevalue, vCGetlastclrate);
                        // Value is total quantity times rate. Example: quantities 100 and 50 at
                        // rate 12.5 give NHOLDINGQTY 150 and namt 1875.
                        lcQry.AppendFormat("sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY,0))*dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode,'{0}','{1}','{2}').getrate()  as namt, ", vClosingDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), vCgetfacevalue, vCGetlastclrate);
                        lcQry.AppendFormat(" TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vClosingDate.ToString("dd/MM/yyyy"));
                    }
                    else
                    {
                        // Without valuation, rate and amount are zero and dmrkdate carries the
                        // holding date instead of the closing date.
                        lcQry.AppendFormat("0 as nRATE,0 as nAmt,TO_DATE('{0}','dd/mm/yyyy') as dmrkdate, ", vHoldingdate.ToString("dd/MM/yyyy"));
                    }
                    lcQry.AppendLine(" TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE as NHOLDINGTYPE , ");
                    lcQry.AppendLine(" TBLCDSLBOHOLDINGNEW.dholdingdate as dholdingdate ,   ");
                    lcQry.AppendLine(" TBLCDSLCLMAST.CBRANCHCODE,tblcdslbrmast.CBRANCHNAME,  ");
                    lcQry.AppendLine(" TBLCDSLFAMILY.caddress1,TBLCDSLFAMILY.caddress2,TBLCDSLFAMILY.caddress3,TBLCDSLFAMILY.ccountry,TBLCDSLFAMILY.cstate,TBLCDSLFAMILY.ccity,TBLCDSLFAMILY.cpin ");
                    // No format arguments. The trailing comma continues the FROM list into the
                    // next append.
                    lcQry.AppendFormat(" From TBLCDSLBOHOLDINGNEW,TBLCDSLHOLDINGTYPE,TBLCDSLISIN,TBLCDSLCLMAST,TBLCDSLFAMILY,   ");
                    lcQry.AppendLine(" tblcdslbrmast  ");

                    if (vShowValue && !vIsnewrate)
                    {
                        // Per ISIN, takes the highest closing rate and lowest exchange id recorded
                        // for the closing date, so the view has at most one row per ISIN.
                        lcQry.AppendLine(",(select tblcdslmarketnew.cisincode, min(trim(tblcdslmarketnew.cexchangeid)) as cexchangeid, max(tblcdslmarketnew.nclosingrate) as nclosingrate");
                        lcQry.AppendLine("   From tblcdslmarketnew");
                        // The argument is already a string, and format specifiers are ignored for
                        // strings, so the text is inserted as formatted by ToString.
                        lcQry.AppendFormat(" where tblcdslmarketnew.dlastclrateon=TO_DATE('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vClosingDate.ToString("dd/MM/yyyy"));
                        lcQry.AppendLine("  group by tblcdslmarketnew.cisincode");
                        lcQry.AppendLine("  order by cisincode) market,");
                        // Gives each ISIN's paid-up value under the column name nclosingrate.
                        lcQry.AppendLine("  (select TBLCDSLISIN.cisincode, TBLCDSLISIN.nisinpaidupval as nclosingrate from TBLCDSLISIN) isinmaster  ");
                    }

                    lcQry.AppendLine(" Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                    lcQry.AppendLine(" and TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE=TBLCDSLHOLDINGTYPE.NHOLDINGTYPE ");
                    lcQry.AppendLine(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
                    lcQry.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
                    lcQry.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    // Exact date equality, so only holdings recorded for that day are read.
                    lcQry.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQry.AppendFormat(" and TBLCDSLCLMAST.cbranchcode=tblcdslbrmast.cbranchcode ");
                    lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                    lcQry.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode  ");
                    lcQry.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber  ");
                    // The family is matched on firm, branch and code, so the same family code in
                    // two branches counts as two families.
                    lcQry.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                    // Rows with zero or negative quantity are excluded before grouping.
                    lcQry.AppendLine(" and TBLCDSLBOHOLDINGNEW.NHOLDINGQTY > 0 ");
                    if (vShowValue && !vIsnewrate)
                    {
                        // Oracle (+) outer join keeps holdings whose ISIN has no market row on the
                        // closing date, while the isinmaster join is an inner join.
                        lcQry.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = market.cisincode (+)");
                        lcQry.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = isinmaster.cisincode");
                    }
                    if (vBranchLogin == "Y")
                    {
                        
                        lcQry.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmNumber, EscapeSqlLiteral(vUsername));
                        lcQry.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmNumber, EscapeSqlLiteral(vUsername));
                    }
                    //IF Condition  Additionl Condition 
                    if (!string.IsNullOrWhiteSpace(lcCondition))
                    {
                        lcQry.AppendLine(lcCondition);
                    }


                    // Must list every non-aggregated selected column. The rate expression is
                    // allowed because its only column, cisincode, is grouped.
                    lcQry.AppendLine(" group by TBLCDSLBOHOLDINGNEW.nfirmnumber,TBLCDSLBOHOLDINGNEW.cisincode,CISINSHORTNAME,TBLCDSLBOHOLDINGNEW.csettlementid,TBLCDSLHOLDINGTYPE.CHOLDINGTYPEDESCRIPTION,TBLCDSLBOHOLDINGNEW.NHOLDINGTYPE, dholdingdate, ");
                    lcQry.AppendLine(" tblcdslbrmast.cbranchname,");
                    lcQry.AppendLine(" TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.Cfamilycode,TBLCDSLFAMILY.cfamilyname,  ");
                    lcQry.AppendLine(" tblcdslbrmast.CBRANCHNAME,  ");
                    lcQry.AppendLine(" TBLCDSLFAMILY.caddress1,TBLCDSLFAMILY.caddress2,TBLCDSLFAMILY.caddress3,TBLCDSLFAMILY.ccountry,TBLCDSLFAMILY.cstate,TBLCDSLFAMILY.ccity,TBLCDSLFAMILY.cpin ");
                    if (vIsDetails)
                    {
                        lcQry.AppendLine(" ,TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname  ");
                    }
                    // Market and isinmaster columns are added to the grouping only when those
                    // views are in the FROM list, matching the condition that added them.
                    if (vShowValue && !vIsnewrate)
                    {
                        lcQry.AppendLine(" ,market.nclosingrate,isinmaster.nclosingrate ");
                    }
                    // The ORDER BY is built only after the GROUP BY, because the detail columns
                    // must be grouped first.
                    lcQry.AppendFormat(" order by  {0} ", lcOrdrby);
                    if (vIsDetails)
                    {
                        lcQry.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, TBLCDSLCLMAST.cClientBOid");
                    }
                    else
                    {
                        lcQry.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");
                    }
                }
                else
                {
                    if (vSortorder == 1)
                    {
                        // Unqualified here, so it resolves to the final select's cfamilycode
                        // column.
                        lcOrdrby = " cfamilycode ";
                    }
                    else
                    {
                        lcOrdrby = " TBLCDSLFAMILY.cfamilyname ";
                    }

                    // CTE order: parameter, isindetails, tblclosingrate, isinfamily. Each CTE
                    // refers only to the ones before it, and the final select joins the last two.
                    lcQry.AppendLine("   with parameter as                                                                         ");
                    lcQry.AppendFormat("   (select CGETLASTCLRATE,CGETFACEVALUE,nfirmnumber from  TBLCDSLPARAMETER where  nfirmnumber = {0} ), ", vFirmNumber);
                    // Distinct ISINs held by the firm on the holding date, so the rate function
                    // below runs once per ISIN instead of once per holding row.
                    lcQry.AppendLine("   isindetails as               ");
                    lcQry.AppendLine("  (select TBLCDSLBOHOLDINGNEW.cisincode ,TBLCDSLBOHOLDINGNEW.nfirmnumber                   ");
                    lcQry.AppendLine("     from TBLCDSLBOHOLDINGNEW                              ");
                    lcQry.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    lcQry.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine("    group by TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLBOHOLDINGNEW.nfirmnumber),        ");



                    lcQry.AppendLine(" tblclosingrate as                              ");
                    lcQry.AppendLine("  (select isindetails.cisincode,                ");
                    // Unlike the other path, the two parameter flags come from the joined
                    // parameter CTE rather than being written into the SQL text.
                    lcQry.AppendFormat("          dpcdsl.newclosingrate(isindetails.cisincode, to_date('{0}','dd/mm/yyyy'),parameter.CGETFACEVALUE,parameter.CGETLASTCLRATE ) ", vClosingDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine("          .getrate() as nclosingrate            ");
                    lcQry.AppendLine("     from isindetails,parameter where isindetails.nfirmnumber=parameter.nfirmnumber ),                         ");

                    // Holding rows with client, branch and family attached. The branch restriction
                    // and lcCondition are placed here because the tables they name (client master,
                    // family, holdings) are in this FROM list.
                    lcQry.AppendLine(" isinfamily as                                  ");
                    lcQry.AppendLine("  (select TBLCDSLBOHOLDINGNEW.nfirmnumber,          ");
                    lcQry.AppendLine("          isindetails.cisincode,                ");
                    lcQry.AppendLine("          TBLCDSLBOHOLDINGNEW.cclientboid,          ");
                    if (vIsDetails)
                    {
                        lcQry.AppendLine("      initcap(TBLCDSLCLMAST.cclientname) as cclientname,                                                                ");
                    }

                    lcQry.AppendLine("          TBLCDSLCLMAST.cbranchcode,                ");
                    lcQry.AppendLine("          TBLCDSLCLMAST.cfamilycode,                ");
                    lcQry.AppendLine("          TBLCDSLBOHOLDINGNEW.nholdingqty,          ");
                    lcQry.AppendLine("          TBLCDSLBOHOLDINGNEW.nholdingtype,         ");
                    lcQry.AppendLine("          TBLCDSLBOHOLDINGNEW.csettlementid,        ");
                    lcQry.AppendLine("          (TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate) as nholdingvalue ");
                    lcQry.AppendLine("     from TBLCDSLBOHOLDINGNEW, tblclosingrate, isindetails, TBLCDSLCLMAST, TBLCDSLFAMILY,tblcdslbrmast ");
                    lcQry.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmNumber);
                    lcQry.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine("      and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode                         ");
                    lcQry.AppendLine("      and TBLCDSLBOHOLDINGNEW.cisincode = isindetails.cisincode                            ");
                    lcQry.AppendLine("      and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                          ");
                    lcQry.AppendLine("      and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLMAST.cclientboid                          ");
                    lcQry.AppendLine("      and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber                                ");
                    lcQry.AppendLine("      and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode                                ");
                    lcQry.AppendLine("      and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber                                ");
                    lcQry.AppendLine("      and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode                                ");
                    lcQry.AppendLine("      and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode                                ");
                    if (vBranchLogin == "Y")
                    {
                        
                        lcQry.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmNumber, EscapeSqlLiteral(vUsername));
                        lcQry.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmNumber, EscapeSqlLiteral(vUsername));
                    }
                    //IF Condition  Additionl Condition 
                    if (!string.IsNullOrWhiteSpace(lcCondition))
                    {
                        lcQry.AppendLine(lcCondition);
                    }
                    // Closes isinfamily. Any condition appended above must come before this
                    // parenthesis.
                    lcQry.AppendLine("    ) ");
                    // Joins each family and its branch name to the aggregated holdings in
                    // fmholding.
                    lcQry.AppendLine(" select TBLCDSLFAMILY.nfirmnumber,                                                         ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.cfamilycode,                                                         ");
                    lcQry.AppendLine("        initcap(TBLCDSLFAMILY.cfamilyname) AS cfamilyname,                                 ");
                    if (vIsDetails)
                    {
                        lcQry.AppendLine("            fmholding.cclientboid,fmholding.cclientname, ");
                    }
                    lcQry.AppendLine("        fmholding.cisincode,                                                           ");
                    lcQry.AppendLine("        fmholding.cisinshortname,                                                      ");
                    lcQry.AppendLine("        fmholding.csettlementid,                                                       ");
                    lcQry.AppendLine("        fmholding.choldingtypedescription,                                             ");
                    lcQry.AppendLine("        fmholding.NHOLDINGQTY,                                                         ");
                    lcQry.AppendLine("        fmholding.NRATE,                                                               ");
                    lcQry.AppendLine("        fmholding.NAMT,                                                                ");
                    lcQry.AppendFormat("        to_date('{0}', 'dd/mm/yyyy') as DMRKDATE,     ", vClosingDate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine("        fmholding.nholdingtype,                                                        ");
                    lcQry.AppendFormat("        to_date('{0}', 'dd/mm/yyyy') as DHOLDINGDATE, ", vHoldingdate.ToString("dd/MM/yyyy"));
                    lcQry.AppendLine("          TBLCDSLFAMILY.cbranchcode,                                                       ");
                    lcQry.AppendLine("          tblcdslbrmast.cbranchname,                                                       ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.caddress1,                                                           ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.caddress2,                                                           ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.caddress3,                                                           ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.ccountry,                                                            ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.cstate,                                                              ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.ccity,                                                               ");
                    lcQry.AppendLine("        TBLCDSLFAMILY.cpin                                                                 ");
                    lcQry.AppendLine("   from TBLCDSLFAMILY,tblcdslbrmast,                                                           ");
                    // fmholding sums quantity and value per family, ISIN, settlement and holding
                    // type, plus client in detail mode. Example: two clients of one family each
                    // hold an ISIN at rate 10, one 100 and one 40; this gives one row with 140 and
                    // NAMT 1400, or two rows in detail mode.
                    lcQry.AppendLine("        (select isinfamily.nfirmnumber,                                                ");
                    lcQry.AppendLine("                isinfamily.cbranchcode,                                                ");
                    lcQry.AppendLine("                isinfamily.cfamilycode,                                                ");
                    lcQry.AppendLine("                isinfamily.cisincode,                                                  ");
                    if (vIsDetails)
                    {
                        lcQry.AppendLine("            isinfamily.cclientboid,isinfamily.cclientname,                                                                ");
                    }
                    lcQry.AppendLine("                TBLCDSLISIN.cisinshortname,                                                ");
                    lcQry.AppendLine("                isinfamily.csettlementid,                                              ");
                    lcQry.AppendLine("                isinfamily.nholdingtype,                                               ");
                    lcQry.AppendLine("                TBLCDSLHOLDINGTYPE.choldingtypedescription,                                ");
                    lcQry.AppendLine("                sum(isinfamily.nholdingqty) as NHOLDINGQTY,                            ");
                    // Grouped as well, which is possible because tblclosingrate has a single rate
                    // per ISIN.
                    lcQry.AppendLine("                tblclosingrate.nclosingrate  as NRATE,                             ");
                    lcQry.AppendLine("                sum(isinfamily.nholdingqty * tblclosingrate.nclosingrate) as NAMT      ");
                    lcQry.AppendLine("           from isinfamily, tblclosingrate, TBLCDSLISIN, TBLCDSLHOLDINGTYPE                    ");
                    lcQry.AppendLine("          where isinfamily.cisincode = tblclosingrate.cisincode                        ");
                    lcQry.AppendLine("            and isinfamily.cisincode = TBLCDSLISIN.cisincode                               ");
                    lcQry.AppendLine("            and isinfamily.nholdingtype = TBLCDSLHOLDINGTYPE.nholdingtype                  ");
                    lcQry.AppendLine("          group by isinfamily.nfirmnumber,                                             ");
                    lcQry.AppendLine("                   isinfamily.cbranchcode,                                             ");
                    lcQry.AppendLine("                   isinfamily.cfamilycode,                                             ");
                    if (vIsDetails)
                    {
                        lcQry.AppendLine("               isinfamily.cclientboid,isinfamily.cclientname,                                                                ");
                    }
                    lcQry.AppendLine("                   isinfamily.cisincode,                                               ");
                    lcQry.AppendLine("                   isinfamily.csettlementid,                                           ");
                    lcQry.AppendLine("                  isinfamily.nholdingtype,                                             ");
                    lcQry.AppendLine("                   TBLCDSLISIN.cisinshortname,                                             ");
                    lcQry.AppendLine("                  TBLCDSLHOLDINGTYPE.choldingtypedescription,tblclosingrate.nclosingrate) fmholding                    ");
                    // The firm filter is applied again on the family table, which is not limited
                    // elsewhere in this outer query.
                    lcQry.AppendFormat("  where TBLCDSLFAMILY.nfirmnumber = {0} ", vFirmNumber);
                    lcQry.AppendLine("    and TBLCDSLFAMILY.nfirmnumber = fmholding.nfirmnumber                                  ");
                    lcQry.AppendLine("    and TBLCDSLFAMILY.cbranchcode = fmholding.cbranchcode                                  ");
                    lcQry.AppendLine("    and TBLCDSLFAMILY.cfamilycode = fmholding.cfamilycode                                  ");
                    lcQry.AppendLine("    and TBLCDSLFAMILY.cbranchcode=tblcdslbrmast.cbranchcode                                    ");
                    lcQry.AppendLine("    and TBLCDSLFAMILY.nfirmnumber=tblcdslbrmast.nfirmnumber                                    ");

                    lcQry.AppendFormat(" order by  {0} ", lcOrdrby);
                    if (vIsDetails)
                    {
                        lcQry.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, cClientBOid");
                    }
                    else
                    {
                        lcQry.AppendLine(",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE ");

                    }
                }


                // Report notes with code 1 for the firm, returned with the holdings.
                lcQrynote.AppendFormat("select * from tblcdslnotes where ncode=1 and nfirmnumber={0} ", vFirmNumber);
                // The table names are how consumers find each result in the returned DataSet:
                // TBLCDSLFAMILYHold for holdings and TBLCDSLREPORTNote for notes.
                List<lcQueryList> loQueries = new List<lcQueryList>();
                lcQueryList loquery = default(lcQueryList);
                lcQueryList loreportnotes = default(lcQueryList);
                loquery.lcQuery = lcQry.ToString();
                loquery.lcTableName = "TBLCDSLFAMILYHold";
                loreportnotes.lcQuery = lcQrynote.ToString();
                loreportnotes.lcTableName = "TBLCDSLREPORTNote";
                loQueries.Add(loquery);
                loQueries.Add(loreportnotes);
                // Both queries are handed over together. This method does not fill loDataSet
                // itself and returns it afterwards.
                ExecuteQueryUsingThread(loQueries);
                // Unlike the other methods, the success message is "OK" followed by three spaces
                // and the full query text.
                lcErrorMessage = "OK   " + lcQry.ToString();
                return loDataSet;
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage += System.Environment.NewLine + "Query : " + lcQry.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// Parses a user-typed list of codes and rebuilds it as a parenthesised SQL string list.
        /// Example: "( 'A1', 'O''B' , C 2 )" gives ('A1','O''B','C2'). The caller only passes
        /// non-blank text, so the Trim call never sees null.
        /// </summary>
        private static string ToSqlStringList(string list)
        {
            string lcInner = list.Trim();
            // Removes one pair of outer parentheses, so both bare and bracketed input are
            // accepted.
            if (lcInner.StartsWith("(") && lcInner.EndsWith(")"))
            {
                lcInner = lcInner.Substring(1, lcInner.Length - 2);
            }
            List<string> loValues = new List<string>();
            StringBuilder loValue = new StringBuilder();
            bool lbQuoted = false;
            // Quotes are consumed rather than copied: they only switch the quoted state, and the
            // value is quoted again at the end.
            for (int i = 0; i < lcInner.Length; i++)
            {
                char c = lcInner[i];
                if (c == '\'')
                {
                    // Inside a quoted section, a doubled quote stands for one literal quote
                    // character and both characters are consumed.
                    if (lbQuoted && i + 1 < lcInner.Length && lcInner[i + 1] == '\'')
                    {
                        loValue.Append('\'');
                        i++;
                    }
                    else
                    {
                        lbQuoted = !lbQuoted;
                    }
                }
                else if (c == ',' && !lbQuoted)
                {
                    // A comma outside quotes ends the current value. An empty segment, as in
                    // "A,,B" or a trailing comma, becomes an empty string value.
                    loValues.Add(loValue.ToString());
                    loValue.Clear();
                }
                else if (lbQuoted || !char.IsWhiteSpace(c))
                {
                    // Whitespace is kept only inside quotes, so an unquoted "C 2" becomes "C2".
                    loValue.Append(c);
                }
            }
            // The last value has no following comma, so it is added after the loop: n separating
            // commas always give n + 1 values.
            loValues.Add(loValue.ToString());
            // Each value is escaped again, so a quote that came from a doubled pair is written
            // back as ''.
            return "(" + string.Join(",", loValues.Select(v => "'" + EscapeSqlLiteral(v) + "'")) + ")";
        }

        /// <summary>
        /// Rebuilds a comma list of integers, accepting optional quotes and spaces around each
        /// entry; for example, "1, '2' ,3" becomes "1,2,3". An empty or non-numeric entry throws
        /// FormatException, and a value beyond the range of long throws OverflowException. The
        /// caller supplies the surrounding parentheses.
        /// </summary>
        private static string ToSqlNumberList(string list)
        {
            return string.Join(",", list.Split(',').Select(v => long.Parse(v.Trim().Trim('\'').Trim()).ToString()));
        }
    }
}
