/*
 * Builds Oracle SQL text for holding and transaction reports, runs each statement through
 * ExecuteDataTable and returns the resulting DataTable. Every public method follows the same
 * pattern: it builds the query in a local buffer, sets lcErrorMessage to an "OK" string, and
 * executes. On failure it writes the stack trace into lcErrorMessage, adds the query text when
 * lbReturnError is true, and rethrows. The two category-wise holding methods share the same
 * pieces: the parameter and closing-rate CTEs, the client name and code ranges, and the
 * branch-login subquery. Both use SqlQuotedTextList to splice a customer-product list into an IN
 * clause.
 */
using System;
using System.Data;
using System.Text;
using TelraVio;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {

        /// <summary>
        /// Takes a product list whose items are separated by the literal three-character sequence
        /// quote-comma-quote, as the caller writes it between the outer quotes of an IN ('...')
        /// clause. Each item is passed through SqlText and the list is rebuilt with the same
        /// separator.
        /// </summary>
        private static string SqlQuotedTextList(string value)
        {
            // A null list stays null. AppendFormat then formats it as an empty string, so the IN
            // clause becomes (''), which Oracle treats as NULL and which matches no rows.
            if (value == null) return null;
            // StringSplitOptions.None keeps empty items, so the item count and positions survive
            // the round trip unchanged.
            string[] items = value.Split(new[] { "','" }, StringSplitOptions.None);
            for (int i = 0; i < items.Length; i++) items[i] = SqlText(items[i]);
            // Example: "P1','P2" splits into P1 and P2, each goes through SqlText, and they rejoin
            // as "P1','P2". The caller's surrounding quotes then turn this into ('P1','P2').
            return string.Join("','", items);
        }

        /// <summary>
        /// Returns one client's transactions in one ISIN with a positive quantity up to and
        /// including vHolddate, oldest first. Only the firm number, ISIN and client id narrow the
        /// rows; the branch and the zoom are not used in the query.
        /// </summary>
        public DataTable GetListForBranchClientTranZoomquery(long vFirmnumber, DateTime vHolddate, string vIsin, string vClientId, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder st = new StringBuilder();
            try
            {

                st.AppendLine(" Select TBLCDSLTRNHISTORYNEW.dTransactiondate, ");
                st.AppendLine(" TBLCDSLTRNHISTORYNEW.nCdsltransactionno,      ");
                st.AppendLine(" TBLCDSLTRNHISTORYNEW.cCdsldescription,        ");
                st.AppendLine(" TBLCDSLTRNHISTORYNEW.cDrcr,                   ");
                st.AppendLine(" TBLCDSLTRNHISTORYNEW.nQuantity                ");
                st.AppendLine("  From TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW   ");
                // AppendFormat adds no line break, so these fragments run together on one line.
                // The leading space in each fragment is what keeps the SQL tokens apart.
                st.AppendFormat(" Where TBLCDSLTRNHISTORYNEW.nFirmnumber = {0} ", vFirmnumber);
                st.AppendFormat(" And TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", SqlText(vIsin));
                st.AppendFormat(" And TBLCDSLTRNHISTORYNEW.cClientboid = '{0}' ", SqlText(vClientId));
                st.AppendLine(" And TBLCDSLTRNHISTORYNEW.nQuantity > 0 ");
                // The .NET pattern dd/MM/yyyy matches the Oracle mask dd/mm/yyyy. Changing one
                // without the other would make to_date misread the day or month.
                st.AppendFormat("   And TBLCDSLTRNHISTORYNEW.dTransactiondate <= to_date('{0}', 'dd/mm/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                // The parentheses group to: type = '-1' OR (cincludetransaction = 'Y' AND
                // ((numeric value >= 0 AND first character not '-' AND type not in '6','DMT') OR
                // type = '-99')). So '-1' rows appear whatever their include flag is, while '-99'
                // and plain non-negative types also need the flag 'Y'.
                st.AppendLine(" and ( (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-1' or ");
                // nvl turns a null from dpcdsl.valnum into 0, which passes the >= 0 test. The
                // substr check still rejects any type text that begins with a minus sign.
                st.AppendLine("    ((((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) and ");
                st.AppendLine("     (TBLCDSLTRNHISTORYNEW.ctransactiontype) not in ('6','DMT')) or ");
                st.AppendLine("     (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-99') and ");
                st.AppendLine("    TBLCDSLTRNHISTORYNEW.cincludetransaction = 'Y'))  ");
                st.AppendLine(" order by TBLCDSLTRNHISTORYNEW.dTransactiondate ");
                // The message is set before execution, so if ExecuteDataTable throws, the catch
                // block overwrites it.
                lcErrorMessage = "OK";
                return (ExecuteDataTable(st.ToString()));

            }
            catch (Exception ex)
            {
                // Only the stack trace is kept, not ex.Message. The query text is added only when
                // the caller asks for it through lbReturnError.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage += Environment.NewLine + "Query : " + st.ToString();
                // The bare throw rethrows with its stack intact, so callers get both the exception
                // and the filled-in lcErrorMessage.
                throw;
            }
        }

        /// <summary>
        /// Lists every customer product's status and number, sorted by status, with no firm or date
        /// filter. This is the source of the product numbers passed into the category-wise holding
        /// methods.
        /// </summary>
        public DataTable GetCatagoryTypeDetails(ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQry = string.Empty;
            try
            {
                lcQry = "select tblcdslcustproduct.ccustomerproductstatus, tblcdslcustproduct.ccustomerproductno " +
          "  from tblcdslcustproduct " +
          "  order by tblcdslcustproduct.ccustomerproductstatus ";

                // On success the message is "OK" followed by three spaces and the full query, not
                // the bare "OK" that GetListForBranchClientTranZoomquery and GetListForCBCODE set.
                lcErrorMessage = "OK   " + lcQry.ToString();
                return (ExecuteDataTable(lcQry.ToString()));
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage += Environment.NewLine + "Query : " + lcQry;
                throw;
            }
        }


        /// <summary>
        /// Returns one row per customer product, with the total value of the selected clients'
        /// type-1 holdings on vHoldingdate priced at vClosingDate rates. vShowValue and vSortorder
        /// do not change the query built here.
        /// </summary>
        public DataTable GetDataForCatagorywiseHoldingSummary(int vFirmNumber, DateTime vHoldingdate, bool vShowValue, DateTime vClosingDate,
               string vccustomerproductno,
             string vFromClientName, string vToClientName,
          string vFromClientCode, string vToClientCode,
         bool vAlpha, bool vCode, int vSortorder, string vBranchLogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {

            StringBuilder st = new StringBuilder();
            string vBetweenClient = string.Empty;



            try
            {


                // The non-short-circuit & evaluates all three operands, which is harmless here
                // because IsNullOrWhiteSpace accepts null. The name range applies only when both
                // bounds are present and vAlpha is true. The bounds are trimmed, and the
                // comparison is plain string ordering with both ends inclusive.
                if (
                 !string.IsNullOrWhiteSpace(vFromClientName) & !string.IsNullOrWhiteSpace(vToClientName) & vAlpha == true)
                {
                    vBetweenClient = vBetweenClient + string.Format(" And ( (Tblcdslclmast.cclientname ) >=   '{0}'  ",
                                                                               SqlText(vFromClientName.Trim()));
                    vBetweenClient = vBetweenClient + string.Format(" And  (Tblcdslclmast.cclientname) <=   '{0}'  )",
                          SqlText(vToClientName.Trim()));
                }

                // The code range is added independently of the name range, so when both flags and
                // all four bounds are set, both ranges are ANDed. Unlike the names, the codes are
                // not trimmed.
                if (
                 !string.IsNullOrWhiteSpace(vFromClientCode) & !string.IsNullOrWhiteSpace(vToClientCode) & vCode == true)
                {

                    vBetweenClient = vBetweenClient + String.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ",
                                                                SqlText(vFromClientCode));
                    vBetweenClient = vBetweenClient + String.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )",
                          SqlText(vToClientCode));
                }

                // clparameter reads the price settings from the tblcdslparameter row with the
                // smallest firm number, not from vFirmNumber, and defaults both flags to 'Y' when
                // they are null.
                st.AppendLine("   with clparameter as                                                                         ");
                st.AppendLine("  (select tblcdslparameter.nfirmnumber, nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue,               ");
                st.AppendLine("          nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate,                                       ");
                st.AppendLine("          trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate                                       ");
                st.AppendLine("     from tblcdslparameter                                                                                   ");
                st.AppendLine("    where tblcdslparameter.nfirmnumber in (select min(nfirmnumber)                                           ");
                st.AppendLine("                                         from tblcdslparameter)),                                            ");
                // tblclosingrate holds one rate per ISIN held on the holding date, from
                // dpcdsl.newclosingrate(...).getrate() evaluated at vClosingDate. DISTINCT
                // collapses the many holding rows for an ISIN into one.
                st.AppendLine(" tblclosingrate as                                                                                       ");
                st.AppendLine("  (select distinct tblcdslboholdingnew.nfirmnumber, tblcdslboholdingnew.cisincode,                       ");
                st.AppendLine("                   tblcdslisin.cisinshortname,                                                           ");
                // No line break follows this fragment, so ".getrate()" on the next line continues
                // the same expression.
                st.AppendFormat("                   dpcdsl.newclosingrate(tblcdslboholdingnew.cisincode, to_date('{0}', 'dd/MM/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate) ", vClosingDate.ToString("dd/MM/yyyy"));
                st.AppendLine("                   .getrate() as nclosingrate                                                            ");
                st.AppendLine("     from tblcdslboholdingnew, clparameter, tblcdslisin                                                  ");
                st.AppendFormat("    where tblcdslboholdingnew.nfirmnumber = {0} ", vFirmNumber);
                st.AppendFormat("      and tblcdslboholdingnew.dholdingdate = to_date('{0}', 'dd/MM/yyyy')     ", vHoldingdate.ToString("dd/MM/yyyy"));
                st.AppendLine("      and tblcdslboholdingnew.nholdingtype in (1)                                                        ");
                st.AppendLine("      and tblcdslboholdingnew.cisincode = tblcdslisin.cisincode),                                        ");
                // clvalue computes quantity times rate for each holding row. The product, branch
                // and client-range filters are appended inside this CTE, before its closing
                // parenthesis.
                st.AppendLine(" clvalue as                                                                                              ");
                st.AppendLine("  (select tblcdslboholdingnew.nfirmnumber, tblcdslboholdingnew.cclientboid,                              ");
                st.AppendLine("          tblcdslboholdingnew.nholdingqty * tblclosingrate.nclosingrate as holdingvalue,                 ");
                st.AppendLine("          tblcdslcldetails.ccustomerproductno                                                            ");
                st.AppendLine("     from tblcdslboholdingnew, tblclosingrate, tblcdslclmast, tblcdslholdingtype, tblcdslcldetails       ");
                st.AppendFormat("    where tblcdslboholdingnew.nfirmnumber = {0} ", vFirmNumber);
                // The (+) outer joins keep a holding even when it has no rate row. Its
                // holdingvalue is then null, and SUM skips it.
                st.AppendLine("      and tblcdslboholdingnew.nfirmnumber = tblclosingrate.nfirmnumber(+)                                ");
                st.AppendLine("      and tblcdslboholdingnew.cisincode = tblclosingrate.cisincode(+)                                    ");
                st.AppendLine("      and tblcdslboholdingnew.nholdingtype = tblcdslholdingtype.nholdingtype                             ");
                st.AppendLine("      and tblcdslboholdingnew.nfirmnumber = tblcdslclmast.nfirmnumber                                    ");
                st.AppendLine("      and tblcdslboholdingnew.cclientboid = tblcdslclmast.cclientboid                                    ");
                st.AppendLine("      and tblcdslboholdingnew.nholdingtype in (1)                                                        ");
                st.AppendFormat("    and tblcdslboholdingnew.dholdingdate = to_date('{0}', 'dd/MM/yyyy')     ", vHoldingdate.ToString("dd/MM/yyyy"));
                st.AppendLine("      and tblcdslboholdingnew.nfirmnumber = tblcdslcldetails.nfirmnumber                                 ");
                st.AppendLine("      and tblcdslboholdingnew.cclientboid = tblcdslcldetails.cclientboid                               ");
                // Example: vccustomerproductno "A','B" yields in ('A','B').
                st.AppendFormat("  and tblcdslcldetails.ccustomerproductno in ('{0}') ", SqlQuotedTextList(vccustomerproductno));
                // The branch restriction applies only when vBranchLogin is exactly "Y", with a
                // case-sensitive match. It allows the branch codes of the operator's
                // tblCdslInetuser row for the financial year, plus any sub-branch marked
                // Callowdplogin = 'Y'.
                if (vBranchLogin == "Y")
                  {
                    // This fragment opens the IN subquery's parenthesis and the next one closes
                    // it, so the two must stay together.
                    st.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", SqlText(vFinancialyear), vFirmNumber, SqlText(vUsername));
                    st.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmNumber, SqlText(vUsername));
                  }
                // Whitespace-only text is never produced here. The check only avoids appending an
                // empty line when neither range applied.
                if (!string.IsNullOrWhiteSpace(vBetweenClient))
                {
                    st.AppendLine(vBetweenClient);
                }

                // This closes clvalue. It must come after the optional filters, or they would land
                // in the final SELECT, where TBLCDSLCLMAST is not in scope.
                st.AppendLine("  ) ");
                
                // Totals holding value per product and joins the totals to tblcdslcustproduct. A
                // product with no matching holdings produces no row at all rather than a zero.
                st.AppendLine(" select tblcdslcustproduct.ccustomerproductstatus, holdvalue.holdingvalue,                               ");
                st.AppendLine("        tblcdslcustproduct.ccustomerproductno                                                            ");
                st.AppendLine("   from tblcdslcustproduct,                                                                              ");
                st.AppendLine("        (select clvalue.ccustomerproductno, sum(clvalue.holdingvalue) as holdingvalue                    ");
                st.AppendLine("            from clvalue                                                                                 ");
                st.AppendLine("           group by clvalue.ccustomerproductno) holdvalue                                                ");
                st.AppendLine("  where tblcdslcustproduct.ccustomerproductno = holdvalue.ccustomerproductno                             ");
                st.AppendLine("  order by tblcdslcustproduct.ccustomerproductstatus                                                     ");
                // The success message carries the whole query after "OK   ", the same as
                // GetCatagoryTypeDetails.
                lcErrorMessage = "OK   " + st.ToString();
                return (ExecuteDataTable(st.ToString()));


            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage += Environment.NewLine + "Query : " + st;
                throw;
            }
        }

        /// <summary>
        /// Returns the individual type-1 holdings on vHoldingdate for active clients in the
        /// selected products, one row per holding. Each row has quantity, rate, value, holding type
        /// description, ISIN and client name. No ORDER BY is added, and vSortorder does not affect
        /// the query.
        /// </summary>
        public DataTable GetDataForCatagorywiseHolding(int vFirmNumber, DateTime vHoldingdate, bool vShowValue, DateTime vClosingDate,
             string vccustomerproductno,
          string vFromClientName, string vToClientName,
          string vFromClientCode, string vToClientCode,
         bool vAlpha, bool vCode, int vSortorder, string vBranchLogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
             
            StringBuilder st = new StringBuilder();
            string vBetweenClient = string.Empty;

            try
            {
                // The client ranges are built exactly as in GetDataForCatagorywiseHoldingSummary,
                // but here they are applied in the final SELECT.
                if (
                 !string.IsNullOrWhiteSpace(vFromClientName) & !string.IsNullOrWhiteSpace(vToClientName) & vAlpha == true)
                {
                    vBetweenClient = vBetweenClient + string.Format(" And ( (Tblcdslclmast.cclientname ) >= '{0}' ",
                                                                               SqlText(vFromClientName.Trim()));
                    vBetweenClient = vBetweenClient + string.Format(" And  (Tblcdslclmast.cclientname) <= '{0}' )",
                          SqlText(vToClientName.Trim()));
                }

                if (
                 !string.IsNullOrWhiteSpace(vFromClientCode) & !string.IsNullOrWhiteSpace(vToClientCode) & vCode == true)
                {

                    vBetweenClient = vBetweenClient + String.Format(" And (TBLCDSLCLMAST.cclientboid >= '{0}' ",
                                                                SqlText(vFromClientCode));
                    vBetweenClient = vBetweenClient + String.Format(" And TBLCDSLCLMAST.cclientboid <= '{0}' )",
                          SqlText(vToClientCode));
                }
                st.AppendLine("         with clparameter as                                                                                             ");
                st.AppendLine("  (select tblcdslparameter.nfirmnumber, nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue,                                 ");
                st.AppendLine("          nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate,                                                         ");
                st.AppendLine("          trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate                                                         ");
                st.AppendLine("     from tblcdslparameter                                                                                                     ");
                st.AppendLine("    where tblcdslparameter.nfirmnumber in (select min(nfirmnumber)                                                             ");
                st.AppendLine("                                         from tblcdslparameter)),                                                              ");
                // When values are requested, the rate CTE is the same as the summary report's,
                // priced at vClosingDate.
                if (vShowValue == true)
                {
                    st.AppendLine(" tblclosingrate as                                                                                                         ");
                    st.AppendLine("  (select distinct tblcdslboholdingnew.nfirmnumber, tblcdslboholdingnew.cisincode, tblcdslisin.cisinshortname,             ");
                    st.AppendFormat("                   dpcdsl.newclosingrate(tblcdslboholdingnew.cisincode, to_date('{0}', 'dd/MM/yyyy') , clparameter.cgetfacevalue, clparameter.cgetlastclrate)    ", vClosingDate.ToString("dd/MM/yyyy"));
                    st.AppendLine("                   .getrate() as nclosingrate                                                                              ");
                    st.AppendLine("     from tblcdslboholdingnew, clparameter, tblcdslisin                                                                    ");
                    st.AppendFormat("    where tblcdslboholdingnew.nfirmnumber = {0} ", vFirmNumber);
                    st.AppendFormat("      and tblcdslboholdingnew.dholdingdate = to_date('{0}', 'dd/MM/yyyy')     ", vHoldingdate.ToString("dd/MM/yyyy"));
                    st.AppendLine("      and tblcdslboholdingnew.nholdingtype in (1)                                                                          ");
                    st.AppendLine("      and tblcdslboholdingnew.cisincode = tblcdslisin.cisincode),                                                          ");
                }
                else
                {
                    // Without values, a single row from dual with cisincode ' ' stands in for the
                    // rate CTE, so the query shape is unchanged. Because no holding's ISIN equals
                    // ' ', the outer join leaves nclosingrate, holdingvalue and cisinshortname
                    // null on every row.
                    st.AppendLine(" tblclosingrate as                                                                                                         ");
                    st.AppendFormat("  (select {0} as  nfirmnumber, ' ' as  cisincode, ' ' as cisinshortname, ", vFirmNumber);
                    // The trailing comma chains this CTE to cldetails, just as the comma that
                    // closes the value branch does.
                    st.AppendFormat("           0 as nclosingrate    from dual ),                                          ");
                }
                // cldetails restricts clients to status 'A' and to the requested products, and it
                // also supplies the client name for each row.
                st.AppendLine(" cldetails as                                                                                                              ");
                st.AppendLine(" (select tblcdslclmast.nfirmnumber, tblcdslclmast.cclientboid, tblcdslclmast.cclientname                                   ");
                st.AppendLine(" from tblcdslclmast, tblcdslcldetails                                                                                      ");
                st.AppendFormat(" where tblcdslclmast.nfirmnumber = {0} ", vFirmNumber);
                st.AppendLine(" and tblcdslclmast.cclientstatus ='A'                                                                                      ");
                st.AppendLine(" and tblcdslclmast.nfirmnumber = tblcdslcldetails.nfirmnumber                                                              ");
                st.AppendLine(" and tblcdslclmast.cclientboid = tblcdslcldetails.cclientboid                                                              ");
                st.AppendFormat("  and tblcdslcldetails.ccustomerproductno in ('{0}') ", SqlQuotedTextList(vccustomerproductno));
                st.AppendLine("   )                                                                             ");

                // Holdings are inner-joined to cldetails, so holdings of inactive clients or
                // clients outside the product list are dropped.
                st.AppendLine(" select tblcdslboholdingnew.nfirmnumber, tblcdslboholdingnew.cclientboid,                                                  ");
                st.AppendLine("                      tblcdslboholdingnew.nholdingqty * tblclosingrate.nclosingrate as holdingvalue, tblclosingrate.nclosingrate,    ");
                st.AppendLine("                      tblcdslboholdingnew.nholdingqty, tblcdslholdingtype.choldingtypedescription,                          ");
                st.AppendLine("                      tblcdslboholdingnew.cisincode, tblclosingrate.cisinshortname, cldetails.cclientname                   ");
                // TBLCDSLCLMAST is joined again here because the branch and client-range fragments
                // refer to it by that name.
                st.AppendLine("     from tblcdslboholdingnew, tblclosingrate, cldetails, tblcdslholdingtype ,TBLCDSLCLMAST                                               ");
                st.AppendFormat("    where tblcdslboholdingnew.nfirmnumber = {0} ", vFirmNumber);
                st.AppendLine("      and tblcdslboholdingnew.nfirmnumber = tblclosingrate.nfirmnumber(+)                                                   ");
                st.AppendLine("      and tblcdslboholdingnew.cisincode = tblclosingrate.cisincode(+)                                                       ");
                st.AppendLine("      and tblcdslboholdingnew.nholdingtype = tblcdslholdingtype.nholdingtype                                                ");
                st.AppendLine("      and tblcdslboholdingnew.nfirmnumber = cldetails.nfirmnumber                                                           ");
                st.AppendLine("      and tblcdslboholdingnew.cclientboid = cldetails.cclientboid                                                           ");
                st.AppendLine("      and tblcdslboholdingnew.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                                                           ");
                st.AppendLine("      and tblcdslboholdingnew.cclientboid = TBLCDSLCLMAST.cclientboid                                                           ");
                st.AppendLine("      and tblcdslboholdingnew.nholdingtype in (1)                                                                           ");
                st.AppendFormat("      and tblcdslboholdingnew.dholdingdate = to_date('{0}', 'dd/MM/yyyy')     ", vHoldingdate.ToString("dd/MM/yyyy"));
                // This is the same branch subquery as in the summary method, appended directly to
                // the final WHERE clause.
                if (vBranchLogin == "Y")
                {
                    st.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", SqlText(vFinancialyear), vFirmNumber, SqlText(vUsername));
                    st.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmNumber, SqlText(vUsername));

                }
                if (!string.IsNullOrWhiteSpace(vBetweenClient))
                {
                    st.AppendLine(vBetweenClient);
                }

                // The success message again holds "OK   " followed by the full query text.
                lcErrorMessage = "OK   " + st.ToString();
                return (ExecuteDataTable(st.ToString()));


            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage += Environment.NewLine + "Query : " + st;
                throw;
            }
        }

        /// <summary>
        /// Lists the account code and name of every general account in the firm whose group is
        /// BANKACCTS or CASHACCTS, sorted by code.
        /// </summary>
        public DataTable GetListForCBCODE(long vFirmnumber, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder st = new StringBuilder();
            try
            {
                // AppendFormat is called with no arguments here, so any brace added to these
                // literals would be read as a format placeholder.
                st.AppendFormat("  select TBLCDSLGENERALACCT.caccountcode ,TBLCDSLGENERALACCT.caccountname  from TBLCDSLGENERALACCT  ");
                st.AppendFormat(" where nfirmnumber= {0} ", vFirmnumber);
                st.AppendFormat(" and (cgroupcode='BANKACCTS' OR cgroupcode='CASHACCTS') ");
                st.AppendFormat(" order by caccountcode  ");
                lcErrorMessage = "OK";
                return (ExecuteDataTable(st.ToString()));

            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError) lcErrorMessage += Environment.NewLine + "Query : " + st.ToString();
                throw;
            }
        }
    }

}
