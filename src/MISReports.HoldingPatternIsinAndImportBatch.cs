/*
 * Builds Oracle SQL text for four back-office reports and runs each through the inherited
 * ExecuteDataTable, returning its DataTable. Two holding queries value a firm's holdings on a
 * holding date at closing rates computed for a separate market date: one for a single ISIN, one
 * for a list of holding types with each row's percentage of the total value. Two listing queries
 * return import batches and imported or exported files for the firm. Every method builds its query
 * in a StringBuilder and writes a status into the ref message. On failure it writes the stack
 * trace there, adding the query text when asked, then rethrows.
 */
using TelraVio;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Returns the type-1 holdings of one ISIN for a firm on vHolddate, priced with
        /// dpcdsl.newclosingrate for vMrkdate. vExchangecode is not used in the query. The ref
        /// message is set on both success and failure, so callers can read it even when the
        /// exception propagates.
        /// </summary>
        public DataTable GetDataForHoldingPatterIsinZoom(long vFirmnumber, string vISINID, DateTime vHolddate
            , DateTime vMrkdate, long vExchangecode,  ref string lcErrorMessage, bool lbReturnError = false)
        {
            var lcQuery = new StringBuilder();

            var lcfacevalue = string.Empty; var lcclosingrate = string.Empty;
            // Doubling single quotes keeps an ISIN containing an apostrophe inside its SQL string
            // literal; null becomes an empty ISIN, which matches no rows.
            var lcIsin = (vISINID ?? string.Empty).Replace("'", "''");

            try
            {
                    // tblparam holds the firm's face-value and last-closing-rate settings that
                    // newclosingrate takes as arguments. If the firm has no parameter row,
                    // tblclosingrate is empty and the report returns no rows rather than failing.
                    lcQuery.AppendFormat(@" with tblparam as (select TBLCDSLPARAMETER.cgetfacevalue, TBLCDSLPARAMETER.cGetlastclrate,TBLCDSLPARAMETER.nfirmnumber ");
                    lcQuery.AppendFormat(@" from TBLCDSLPARAMETER   where nfirmnumber = {0}), ", vFirmnumber);

                    // The rate is taken for the market date, while the holdings it prices come
                    // from the holding date, so the two dates may differ.
                    lcQuery.AppendFormat(@" tblclosingrate as (select TBLCDSLISINdetails.cisincode,dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}', 'dd/mm/yyyy'), tblparam.cgetfacevalue, tblparam.cGetlastclrate) ", vMrkdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(@" .getrate() as nclosingrate  from (select TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber from TBLCDSLBOHOLDINGNEW, TBLCDSLISIN ");
                    // This inner select yields one row per ISIN for the firm and date (the group
                    // by collapses holding rows), so newclosingrate runs once per ISIN. Joining
                    // TBLCDSLISIN means only ISINs present in that master table get a rate.
                    lcQuery.AppendFormat(@" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0}  and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{1}', 'dd/mm/yyyy') ", vFirmnumber, vHolddate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(@" and TBLCDSLBOHOLDINGNEW.cisincode = '{0}' ", lcIsin);
                    lcQuery.AppendFormat(@" and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode  group by TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber) TBLCDSLISINdetails,  tblparam ");
                    lcQuery.AppendFormat(@" where TBLCDSLISINdetails.nfirmnumber = tblparam.nfirmnumber)    ");

                    // The main select repeats the firm, ISIN and date filters and joins
                    // tblclosingrate on the ISIN, so a holding without a computed rate is dropped.
                    lcQuery.AppendLine("Select TBLCDSLBOHOLDINGNEW.CISINCODE,TBLCDSLISIN.CISINSHORTNAME As CISINSHORTNAME,TBLCDSLHOLDINGTYPE.choldingtypedescription, ");
                    lcQuery.AppendLine("DECODE(Sum(nvl(TBLCDSLBOHOLDINGNEW.nholdingqty, 0)),0,0,Sum(nvl(TBLCDSLBOHOLDINGNEW.nholdingqty, 0))) As NFREEBAL, ");
                    // Here NPER carries the closing rate itself, not a percentage; NVAL is
                    // quantity times rate, e.g. 100 units at 12.5 gives 1250.
                    lcQuery.AppendFormat("tblclosingrate.nclosingrate as NPER, ");
                    lcQuery.AppendFormat("sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY,0))*tblclosingrate.nclosingrate  as NVAL  ");
                    lcQuery.AppendLine("from TBLCDSLBOHOLDINGNEW  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN TBLCDSLISIN,   TBLCDSLHOLDINGTYPE,tblclosingrate ");
                    lcQuery.AppendLine("Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                    lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nholdingtype = TBLCDSLHOLDINGTYPE.nholdingtype ");
                    lcQuery.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.nfirmnumber ={0} ", vFirmnumber));
                    lcQuery.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.cisincode = '{0}' ", lcIsin));
                    lcQuery.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vHolddate.ToString("dd/MM/yyyy")));
                    // Only positive quantities of holding type 1 are reported, so zero or negative
                    // balances and other holding types never appear.
                    lcQuery.AppendLine("  and TBLCDSLBOHOLDINGNEW.nholdingqty > 0 ");
                    lcQuery.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.nholdingtype =1 "));
                    lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode=tblclosingrate.cisincode ");
                    // Holding rows of the ISIN are summed into one result row.
                    lcQuery.AppendLine(" group by TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname, ");
                    lcQuery.AppendLine(" TBLCDSLHOLDINGTYPE.choldingtypedescription,tblclosingrate.nclosingrate ");
                    lcQuery.AppendLine(" order by TBLCDSLISIN.cisinshortname ");

                    // On success the message is "OK" followed by the full query text, set before
                    // the query runs.
                    lcErrorMessage = "OK" + lcQuery.ToString();

                return base.ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception lsEx)
            {
                // The message holds only the stack trace; the query text is added only when
                // lbReturnError is true.
                lcErrorMessage = "Error : " + lsEx.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                // Rethrowing keeps the original exception and stack; the message is purely
                // informational.
                throw;
            }
        }
    
        /// <summary>
        /// Reports holdings of the chosen holding types for a firm on vHolddate, valued at vMrkdate
        /// rates. Each row gives one ISIN and holding type with its quantity, value and percentage
        /// of the total value across all chosen types. vIsNewClosingRate selects between
        /// dpcdsl.closingrate with parameters read in a separate round trip and
        /// dpcdsl.newclosingrate with parameters joined inside the query.
        /// </summary>
        public DataTable GetDataForHoldingPatterIsin(long vFirmnumber, string vHoldTypeOption, DateTime vHolddate
            , DateTime vMrkdate, bool vIsNewClosingRate, ref string lcErrorMessage
            , bool lbReturnError = false)
        {
            var lcQuery = new StringBuilder();

            var lcfacevalue = string.Empty; var lcclosingrate = string.Empty;
            var lcCondition = string.Empty;
            // Keeps only digits, commas and whitespace, so the text dropped into every IN list is
            // a plain number list; for example "1, 2,x3" becomes "1, 2,3".
            var lcHoldTypes = new string((vHoldTypeOption ?? string.Empty).Where(c => char.IsDigit(c) || c == ',' || char.IsWhiteSpace(c)).ToArray());
            try
            {
                if (!vIsNewClosingRate)
                {
                    // This branch reads the firm's settings first because dpcdsl.closingrate takes
                    // them as literal strings rather than from a joined table.
                    var lsparameter = string.Format(@"select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cGetlastclrate from TBLCDSLPARAMETER where nfirmnumber= {0} "
                                                    , vFirmnumber);

                    var tblparameter = new DataTable();
                    tblparameter = base.ExecuteDataTable(lsparameter.ToString());

                    // Rows[0] requires a parameter row for the firm; if none exists this throws,
                    // and the catch records the error and rethrows before any report query runs.
                    lcfacevalue = tblparameter.Rows[0]["cgetfacevalue"].ToString();
                    lcclosingrate = tblparameter.Rows[0]["cGetlastclrate"].ToString();

                            // The holdingtype CTE limits the output to the requested types and
                            // supplies their descriptions for the final join.
                            lcQuery.AppendFormat(@" with holdingtype as ");
                            lcQuery.AppendFormat(@" ( select TBLCDSLHOLDINGTYPE.nholdingtype, TBLCDSLHOLDINGTYPE.choldingtypedescription ");
                            lcQuery.AppendFormat(@" from TBLCDSLHOLDINGTYPE where TBLCDSLHOLDINGTYPE.nholdingtype in ({0})), ", lcHoldTypes);

                            // holdingvalue totals quantity times rate across all chosen types. It
                            // sums without a group by, so it is a single row whose value is the
                            // shared denominator for every percentage.
                            lcQuery.AppendFormat(@"  holdingvalue as     ");
                            // The date and both parameter values go into closingrate as quoted
                            // strings in dd/MM/yyyy form, not as DATE values.
                            lcQuery.AppendFormat(@"  (select sum(isinholding.ntotalholdingqty * dpcdsl.closingrate(isinholding.cisincode,'{0}','{1}','{2}') ", vMrkdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), lcfacevalue, lcclosingrate);
                            lcQuery.AppendFormat(@"               .getrate()) as totalholdingvalue  ");
                            lcQuery.AppendFormat(@"     from (select TBLCDSLBOHOLDINGNEW.cisincode, sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as ntotalholdingqty ");
                            lcQuery.AppendFormat(@"              from TBLCDSLBOHOLDINGNEW ");
                            lcQuery.AppendFormat(@"             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                            lcQuery.AppendFormat(@"               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                            lcQuery.AppendFormat(@"               and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", lcHoldTypes);
                            lcQuery.AppendFormat(@"             group by TBLCDSLBOHOLDINGNEW.cisincode) isinholding),                 ");
                            // clexposure gives one row per firm, ISIN and holding type, with the
                            // summed quantity (nfreebal) and the summed value at that ISIN's rate
                            // (namount).
                            lcQuery.AppendFormat(@" clexposure as                                                                 ");
                            lcQuery.AppendFormat(@"  (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cisincode,            ");
                            lcQuery.AppendFormat(@"          sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nfreebal,                        ");
                            lcQuery.AppendFormat(@"          sum(TBLCDSLBOHOLDINGNEW.nholdingqty * isinclrate.clrate) as namount,     ");
                            lcQuery.AppendFormat(@"          TBLCDSLBOHOLDINGNEW.nholdingtype                                         ");
                            lcQuery.AppendFormat(@"     from TBLCDSLBOHOLDINGNEW,                                                     ");
                            // isinclrate computes the rate once per distinct ISIN held under the
                            // chosen types, and clexposure then joins each holding row to it,
                            // rather than calling the function per holding row.
                            lcQuery.AppendFormat(@"          (select distinct TBLCDSLBOHOLDINGNEW.cisincode,                          ");
                            lcQuery.AppendFormat(@"                            dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode, '{0}','{1}','{2}') ", vMrkdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), lcfacevalue, lcclosingrate);
                            lcQuery.AppendFormat(@"                            .getrate() as clrate                               ");
                            lcQuery.AppendFormat(@"              from TBLCDSLBOHOLDINGNEW                                             ");
                            lcQuery.AppendFormat(@"             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                            lcQuery.AppendFormat(@"               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy')  ", vHolddate.ToString("dd/MM/yyyy"));
                            lcQuery.AppendFormat(@"               and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0})  ", lcHoldTypes);
                            lcQuery.AppendFormat(@"             group by TBLCDSLBOHOLDINGNEW.cisincode) isinclrate          ");
                            // The outer filters repeat the inner ones so that only holdings which
                            // were priced in isinclrate are summed.
                            lcQuery.AppendFormat(@"    where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                            lcQuery.AppendFormat(@"      and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{0}', 'dd/MM/yyyy')  ", vHolddate.ToString("dd/MM/yyyy"));
                            lcQuery.AppendFormat(@"      and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0})  ", lcHoldTypes);
                            lcQuery.AppendFormat(@"      and TBLCDSLBOHOLDINGNEW.cisincode = isinclrate.cisincode          ");
                            lcQuery.AppendFormat(@"    group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLBOHOLDINGNEW.nholdingtype)  ");

                            lcQuery.AppendFormat(@" select clexposure.cisincode, TBLCDSLISIN.cisinshortname as cisinshortname, clexposure.nfreebal, clexposure.namount as nval, ");
                            // Percentage is the row's value over the single total, rounded to 4
                            // places, e.g. 2500 of 10000 gives 25; a zero total gives 0.
                            lcQuery.AppendFormat(@"        case when holdingvalue.totalholdingvalue=0 then 0 else round(((clexposure.namount * 100) / holdingvalue.totalholdingvalue), 4) end as nper, holdingtype.nholdingtype, holdingtype.choldingtypedescription as CHOLDINGTYPEDESCRIPTION ");
                            lcQuery.AppendFormat(@"  from clexposure, TBLCDSLISIN, holdingvalue, holdingtype ");
                            // The (+) outer join keeps a clexposure row even when TBLCDSLISIN has
                            // no entry for the ISIN; the short name is then null.
                            lcQuery.AppendFormat(@"  where clexposure.cisincode = TBLCDSLISIN.cisincode(+)  ");
                            lcQuery.AppendFormat(@"  and clexposure.nholdingtype = holdingtype.nholdingtype ");
                            lcQuery.AppendFormat(@"  order by clexposure.cisincode,clexposure.nholdingtype  ");
                }
                else
                {
                    // This branch fetches everything in one statement: tblparam supplies the
                    // firm's settings to newclosingrate by join, so a firm without a parameter row
                    // yields an empty result instead of an exception.
                    lcQuery.AppendFormat(@" with    tblparam as                  ");
                    lcQuery.AppendFormat(@" (select TBLCDSLPARAMETER.cgetfacevalue,  ");
                    lcQuery.AppendFormat(@"         TBLCDSLPARAMETER.cGetlastclrate, ");
                    lcQuery.AppendFormat(@"         TBLCDSLPARAMETER.nfirmnumber     ");
                    lcQuery.AppendFormat(@"    from TBLCDSLPARAMETER                 ");
                    lcQuery.AppendFormat(@"   where nfirmnumber =  {0} ), ", vFirmnumber);
                    lcQuery.AppendFormat(@" holdingtype as                    ");
                    lcQuery.AppendFormat(@" (select TBLCDSLHOLDINGTYPE.nholdingtype, TBLCDSLHOLDINGTYPE.choldingtypedescription ");
                    lcQuery.AppendFormat(@"    from TBLCDSLHOLDINGTYPE   ");
                    lcQuery.AppendFormat(@"   where TBLCDSLHOLDINGTYPE.nholdingtype in ({0}) ), ", lcHoldTypes);
                    // tblclosingrate prices every ISIN the firm holds on the date, across all
                    // holding types, and only ISINs present in TBLCDSLISIN. The rate date is
                    // converted with to_date, unlike the string form used by closingrate.
                    lcQuery.AppendFormat(@" tblclosingrate as                   ");
                    lcQuery.AppendFormat(@" (select TBLCDSLISINdetails.cisincode,  ");
                    lcQuery.AppendFormat(@"         dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}', 'dd/mm/yyyy'), tblparam.cgetfacevalue, tblparam.cGetlastclrate) ", vMrkdate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(@"         .getrate() as nclosingrate                                      ");
                    lcQuery.AppendFormat(@"    from (select TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber  ");
                    lcQuery.AppendFormat(@"            from TBLCDSLBOHOLDINGNEW, TBLCDSLISIN                                ");
                    lcQuery.AppendFormat(@"           where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                    lcQuery.AppendFormat(@"             and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{0}', 'dd/mm/yyyy')  ", vHolddate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(@"             and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode           ");
                    lcQuery.AppendFormat(@"           group by TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber) TBLCDSLISINdetails, ");
                    lcQuery.AppendFormat(@"         tblparam                                                                           ");
                    lcQuery.AppendFormat(@"   where TBLCDSLISINdetails.nfirmnumber = tblparam.nfirmnumber),                                ");
                    // holdingvalue joins per-ISIN quantities for the chosen types to
                    // tblclosingrate and sums them into one row, so an ISIN without a rate adds
                    // nothing to the total.
                    lcQuery.AppendFormat(@"   holdingvalue as                                                                          ");
                    lcQuery.AppendFormat(@" (select sum(isinholding.ntotalholdingqty * tblclosingrate.nclosingrate) as totalholdingvalue ");
                    lcQuery.AppendFormat(@"    from (select TBLCDSLBOHOLDINGNEW.cisincode,                             ");
                    lcQuery.AppendFormat(@"                 sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as ntotalholdingqty   ");
                    lcQuery.AppendFormat(@"            from TBLCDSLBOHOLDINGNEW                                        ");
                    lcQuery.AppendFormat(@"           where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0}   ", vFirmnumber);
                    lcQuery.AppendFormat(@"             and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(@"             and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", lcHoldTypes);
                    lcQuery.AppendFormat(@"           group by TBLCDSLBOHOLDINGNEW.cisincode) isinholding,   ");
                    lcQuery.AppendFormat(@"         tblclosingrate                                       ");
                    lcQuery.AppendFormat(@"   where isinholding.cisincode = tblclosingrate.cisincode),   ");
                    // clexposure also joins on tblclosingrate, so the rows shown and the total are
                    // built from the same priced ISINs and the percentages add up to 100 (within
                    // rounding) when the total is non-zero.
                    lcQuery.AppendFormat(@"   clexposure as                                              ");
                    lcQuery.AppendFormat(@" (select TBLCDSLBOHOLDINGNEW.nfirmnumber,                         ");
                    lcQuery.AppendFormat(@"          TBLCDSLBOHOLDINGNEW.cisincode,                          ");
                    lcQuery.AppendFormat(@"         sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nfreebal,        ");
                    lcQuery.AppendFormat(@"         sum(TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate) as namount, ");
                    lcQuery.AppendFormat(@"         TBLCDSLBOHOLDINGNEW.nholdingtype          ");
                    lcQuery.AppendFormat(@"    from TBLCDSLBOHOLDINGNEW, tblclosingrate       ");
                    lcQuery.AppendFormat(@"   where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0}  ", vFirmnumber);
                    lcQuery.AppendFormat(@"     and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                    lcQuery.AppendFormat(@"     and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", lcHoldTypes);
                    lcQuery.AppendFormat(@"     and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode ");
                    lcQuery.AppendFormat(@"   group by TBLCDSLBOHOLDINGNEW.nfirmnumber,                      ");
                    lcQuery.AppendFormat(@"          TBLCDSLBOHOLDINGNEW.cisincode,                          ");
                    lcQuery.AppendFormat(@"            TBLCDSLBOHOLDINGNEW.nholdingtype)                     ");
                    lcQuery.AppendFormat(@"select clexposure.cisincode,                                  ");
                    lcQuery.AppendFormat(@"       TBLCDSLISIN.cisinshortname as cisinshortname,              ");
                    lcQuery.AppendFormat(@"       clexposure.nfreebal,                                   ");
                    lcQuery.AppendFormat(@"       clexposure.namount as nval,                            ");
                    // When the total value is zero every row reports 0 percent, which avoids a
                    // division by zero.
                    lcQuery.AppendFormat(@"      case when holdingvalue.totalholdingvalue=0 then 0 else round(((clexposure.namount * 100) / holdingvalue.totalholdingvalue), ");
                    lcQuery.AppendFormat(@"             4) end  as nper,           ");
                    lcQuery.AppendFormat(@"       holdingtype.nholdingtype,        ");
                    lcQuery.AppendFormat(@"       holdingtype.choldingtypedescription as CHOLDINGTYPEDESCRIPTION ");
                    // holdingvalue has one row, so this join pairs it with every clexposure row;
                    // the holdingtype join attaches each row's description.
                    lcQuery.AppendFormat(@"  from clexposure, TBLCDSLISIN, holdingvalue, holdingtype                 ");
                    lcQuery.AppendFormat(@" where clexposure.cisincode = TBLCDSLISIN.cisincode(+)                    ");
                    lcQuery.AppendFormat(@"   and clexposure.nholdingtype = holdingtype.nholdingtype             ");
                    lcQuery.AppendFormat(@" order by clexposure.cisincode, clexposure.nholdingtype               ");
                }

                // The success message carries the query text ahead of execution, in both branches.
                lcErrorMessage = "OK" + lcQuery.ToString();
                var dtGetholdingpatternisin = new DataTable();

                dtGetholdingpatternisin = base.ExecuteDataTable(lcQuery.ToString());

                return dtGetholdingpatternisin;


            }
            catch (Exception lsEx)
            {
                // In this method the query text is always appended to the error, and appended a
                // second time when lbReturnError is true.
                lcErrorMessage = "Error : " + lsEx.StackTrace.ToString() + lcQuery.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }


        }

        /// <summary>
        /// Lists a firm's import batches with readable labels for file type, batch type and status,
        /// ordered by import date. vFiletype and vFromdate each narrow the list when given.
        /// </summary>
        public DataTable GetDataForImportBatch(long vFirmnumber, int vFiletype, DateTime? vFromdate
            , ref string lcErrorMessage, bool lbReturnError = false)
        {
            var lcQuery = new StringBuilder();
            var lcClause = string.Empty;
            var lcImportFormat = string.Empty;
            try
            {

                // Only 3, 4, 5 and 10 add a file-type filter; any other value leaves the clause
                // empty.
                switch (vFiletype)
                {
                    case 3:
                        lcClause = " and TBLCDSLIMPBATCH.nfiletype = 3 ";
                        break;
                    case 5:
                        lcClause = " and TBLCDSLIMPBATCH.nfiletype = 5 ";
                        break;
                    case 4:
                        lcClause = " and  TBLCDSLIMPBATCH.nfiletype = 4 ";
                        break;
                    case 10:
                        lcClause = " and TBLCDSLIMPBATCH.nfiletype = 10 ";
                        break;
                }

                // The date filter matches the import date exactly on that day.
                if (vFromdate != null)
                {
                    lcClause += string.Format(" and TBLCDSLIMPBATCH.dimportdate = to_date('{0}','dd/mm/yyyy') ", vFromdate.Value.ToString("dd/MM/yyyy"));
                }

                lcQuery.AppendLine("select TBLCDSLCOMPANY.ndpid,  ");
                lcQuery.AppendLine("TBLCDSLIMPBATCH.dimportdate as dimportdate, ");
                // decode turns the numeric file type into a label; a type outside 3, 4, 5 and 10
                // yields null.
                lcQuery.AppendLine("decode(TBLCDSLIMPBATCH.nfiletype, ");
                lcQuery.AppendLine("       3,'On Market',   ");
                lcQuery.AppendLine("       4,'Interdepository',  ");
                lcQuery.AppendLine("       5,'Off Market',  ");
                lcQuery.AppendLine("       10,'Early Pay-in') as cfiletype,  ");
                lcQuery.AppendLine("TBLCDSLIMPBATCH.nimpbatchno,  ");
                lcQuery.AppendLine("TBLCDSLIMPBATCH.nnoofinstructions,  ");
                // Batch type N or P maps to Normal or POA, and the status codes map to words
                // below; unlisted codes come back null.
                lcQuery.AppendLine("decode(TBLCDSLIMPBATCH.cbatchtype, 'N', 'Normal', 'P', 'POA') as cbatchtype,  ");
                lcQuery.AppendLine("decode(TBLCDSLIMPBATCH.cbatchstatus,  ");
                lcQuery.AppendLine("       'A','Imported',  ");
                lcQuery.AppendLine("       'V','Verified',  ");
                lcQuery.AppendLine("       'R','Re-Verified',  ");
                lcQuery.AppendLine("       'U','Un-Verified',  ");
                lcQuery.AppendLine("       'D','Deleted',  ");
                lcQuery.AppendLine("       'E','Exported') as cbatchstatus ,  ");
                lcQuery.AppendLine(" TBLCDSLIMPBATCH.cimportformat  ");
                // TBLCDSLCOMPANY is joined only to add the firm's ndpid to each row.
                lcQuery.AppendLine(" From TBLCDSLIMPBATCH, TBLCDSLCOMPANY  ");
                lcQuery.AppendLine(string.Format(" where TBLCDSLIMPBATCH.nfirmnumber = {0} ", vFirmnumber));
                lcQuery.AppendLine("  and TBLCDSLIMPBATCH.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber  ");

                // The filter is appended only when one was chosen, so a blank clause returns all
                // of the firm's batches.
                if(!string.IsNullOrWhiteSpace(lcClause))
                {
                    lcQuery.AppendLine(string.Format("{0}", lcClause));
                }

                lcQuery.AppendLine(" order by dimportdate ");

                // Unlike the holding reports, success here reports a bare "OK" without the query.
                lcErrorMessage = "OK";

                return base.ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception lsEx)
            {
                lcErrorMessage = "Error : " + lsEx.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// Lists the distinct import and export file entries for a firm whose date falls between
        /// vFromdate and vTodate inclusive, optionally limited to one file type flag.
        /// </summary>
        public DataTable GetListForImportExport(long lnFirmnumber, DateTime vFromdate, DateTime vTodate, string lcImpExpFlag, ref string lcErrorMessage
            , bool lbReturnError = false)
        {
            // lcQuery is created at the start of the try, so the catch can always read it.
            StringBuilder lcQuery = null;

            try
            {
                lcQuery = new StringBuilder();

                // distinct removes repeated option, file-code and description combinations.
                // cfiletype 'I' shows as Import and every other value, null included, as Export.
                // coption1 and cfilecode keep the raw parts of the combined coption.
                lcQuery.AppendLine("   select distinct coption||' - '||cfilecode as coption, decode(cFILETYPE, 'I', 'Import', 'Export') as cfiletype,  cfiledescription ,coption as coption1 ,cfilecode as cfilecode  ");
                lcQuery.AppendLine(" from TBLCDSLIMPEXP ");
                lcQuery.AppendFormat(" where nfirmnumber = {0} ", lnFirmnumber);
                // Both bounds use >= and <=, so files on the from and to dates are included.
                lcQuery.AppendFormat(" and (cimpexpdate >= to_date('{0}','dd/mm/yyyy') and cimpexpdate <=to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy"));

                // A blank flag lists both imports and exports; otherwise the flag is quote-escaped
                // and compared to cfiletype exactly.
                if(!string.IsNullOrWhiteSpace(lcImpExpFlag))
                {
                    lcQuery.AppendFormat("and cfiletype = '{0}' ", lcImpExpFlag.Replace("'", "''"));
                }

                lcQuery.AppendLine("order by coption, cFILETYPE, cfiledescription ");

                lcErrorMessage = "OK";

                // With lbReturnError the success message also carries the query text, matching
                // what the catch reports on failure.
                if(lbReturnError)
                {
                    lcErrorMessage = "OK" + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }

                return base.ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception lsEx)
            {
                // The stack trace replaces any earlier "OK" text so callers see the failure state.
                lcErrorMessage = "Error : " + lsEx.StackTrace.ToString();

                if(lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }

                // The exception still reaches the caller after the message is set.
                throw;
            }
        }
    }
}
