/*
 * Each public method assembles one Oracle SELECT statement in a StringBuilder and passes the
 * finished text to the inherited ExecuteDataTable, returning the table it produces. Filters on
 * branch, group and family range are first gathered into one fragment. TBLCDSLCLMAST is added to
 * the FROM list and joined only when that fragment or a branch-login restriction needs it. Caller
 * strings go through EscapeSql, or through BuildInList for comma-separated code lists, before they
 * are placed between single quotes, and dates are embedded as dd/MM/yyyy text that to_date reads
 * back. Each method sets the ref error message to OK before running, replaces it with the stack
 * trace on failure and rethrows, so the caller gets both the message and the exception.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Globalization;
using System.Data.Common;
using System.Text;

namespace TelraVio
{
    /// <summary>
    /// Depends on the base class for ExecuteDataTable and IsinTranstquery. The class declares no
    /// fields, so each call builds its SQL from its own arguments alone.
    /// </summary>
    public partial class MainReport : ValidateConnection
    {

        /// <summary>
        /// Turns a comma-separated code list into a parenthesised list of quoted, escaped literals
        /// for an IN clause; outer parentheses and quotes on each item are optional. For example,
        /// A1, 'B2' and (A1,B2) both become ('A1','B2'). The value must not be null, because Trim
        /// is called on it directly; the only caller checks it for whitespace first.
        /// </summary>
        private static string BuildInList(string value)
        {
            string list = value.Trim();
            // Only a matching outer pair is removed; a value with just one parenthesis keeps it,
            // and that character ends up inside the first or last literal.
            if (list.StartsWith("(") && list.EndsWith(")"))
            {
                list = list.Substring(1, list.Length - 2);
            }
            StringBuilder inList = new StringBuilder("(");
            // Items produced by a trailing or doubled comma are not skipped; each one becomes an
            // empty quoted literal in the list.
            foreach (string item in list.Split(','))
            {
                string code = item.Trim();
                // The length check stops a lone quote from counting as both the opening and the
                // closing quote. Doubled quotes inside a quoted item are collapsed here because
                // EscapeSql doubles them again, so 'O''N' comes out as 'O''N' rather than growing
                // to four quotes.
                if (code.Length >= 2 && code[0] == '\'' && code[code.Length - 1] == '\'')
                {
                    code = code.Substring(1, code.Length - 2).Replace("''", "'");
                }
                // The builder already holds the opening parenthesis, so a length above one means
                // an item has been written and a separator is due.
                if (inList.Length > 1)
                {
                    inList.Append(',');
                }
                inList.Append('\'').Append(EscapeSql(code)).Append('\'');
            }
            return inList.Append(')').ToString();
        }

        /// <summary>
        /// Lists each distinct security, by code and short name, that had an included,
        /// positive-quantity transaction with a public-offering description on exactly vHolddate
        /// for the firm. A blank branch, family or ISIN argument drops its filter, and the family
        /// range applies only when both bounds are given.
        /// </summary>
        public DataTable GetListForIsinIPO(long vFirmnumber, DateTime vHolddate, string vIsincode, string vBranch, string vFamilyFrom, string vFamilyTo, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string br = string.Empty;
            string text = string.Empty;
            DataTable result;
            try
            {
                // br collects predicates on TBLCDSLCLMAST. Whether it is empty later decides if
                // that table is joined at all, so any filter on that table belongs here rather
                // than straight in the builder.
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    br += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSql(vBranch));
                }
                if (!string.IsNullOrWhiteSpace(vFamilyFrom) && !string.IsNullOrWhiteSpace(vFamilyTo))
                {
                    br += string.Format(" and ( TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' ) ", EscapeSql(vFamilyFrom), EscapeSql(vFamilyTo));
                }
                stringBuilder.AppendLine("select distinct (TBLCDSLISIN.cisincode) as cisincode, TBLCDSLISIN.cisinshortname ");
                stringBuilder.AppendLine("from TBLCDSLTRNHISTORYNEW, TBLCDSLISIN  ");
                // This test and the join condition below use the same check. If one is changed
                // without the other, the query either refers to a table that is not listed or
                // cross-joins the client master.
                if (!string.IsNullOrWhiteSpace(br))
                {
                    stringBuilder.AppendLine(" ,TBLCDSLCLMAST ");
                }
                // The firm number is numeric, so it is formatted in without quotes or escaping.
                stringBuilder.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber);
                stringBuilder.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                if (!string.IsNullOrWhiteSpace(br))
                {
                    stringBuilder.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                }
                // This is an exact date match: the date is written as day/month/year text and
                // parsed back by to_date with the same pattern.
                stringBuilder.AppendFormat("and TBLCDSLTRNHISTORYNEW.dtransactiondate = to_date('{0}','dd/mm/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                // Upper-casing the description makes both patterns ignore case, so descriptions
                // such as Initial Public Offer and ipo credit both match.
                stringBuilder.AppendFormat("and (upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%INITIAL PUBLIC%' or upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%IPO%')   ");
                stringBuilder.AppendFormat("and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                stringBuilder.AppendLine(" and TBLCDSLTRNHISTORYNEW.nquantity > 0 ");
                if (!string.IsNullOrWhiteSpace(vIsincode))
                {
                    stringBuilder.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", EscapeSql(vIsincode));
                }
                if (!string.IsNullOrWhiteSpace(br))
                {
                    // Passing br as a format argument rather than as the format string keeps any
                    // braces inside it from being read as placeholders.
                    stringBuilder.AppendFormat("{0}", br);
                }
                stringBuilder.AppendLine(" order by TBLCDSLISIN.cisinshortname  ");
                // This is set before the query runs so that a successful call reports OK. The ref
                // variable is written directly, so on failure the caller still receives the error
                // text below even though the exception is rethrown.
                lcErrorMessage = "OK";
                result = base.ExecuteDataTable(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                // Only the stack trace is kept, not the exception message. With lbReturnError set,
                // the full query text is appended.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + stringBuilder.ToString();
                }
                // A bare throw keeps the original stack trace for callers that catch the
                // exception.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns one row per pledge of a single security within the pledge-date range, grouped by
        /// date, sequence number, pledgor, client name, pledgee, expiry date and subtype. The value
        /// column holds either the summed stored pledge value or, with IsShowValueation, the summed
        /// quantity priced at vMarketdate. Unlike the list methods, this method always applies the
        /// ISIN filter.
        /// </summary>
        public DataTable GetDataForIsinPledge(int vFirmNumber, DateTime vFromDate, DateTime vToDate, bool IsShowValueation, DateTime vMarketdate, string vBranch, string vGroup, string vFamilyFrom, string vFamilyTo, string vIsinCode, string IsBranchLogin, string UserName, string Financialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string br = string.Empty;
            string text = string.Empty;
            DateTime dateTime = DateTime.Now;
            DataTable result;
            try
            {
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    br += $" And TBLCDSLCLMAST.Cbranchcode = '{EscapeSql(vBranch)}' ";
                }
                if (!string.IsNullOrWhiteSpace(vGroup))
                {
                    br += $" And TBLCDSLCLMAST.CGROUPCODE = '{EscapeSql(vGroup)}' ";
                }
                // The non-short-circuit & evaluates both checks and gives the same result as &&
                // here. The family range applies only when both bounds are present.
                if (!string.IsNullOrWhiteSpace(vFamilyFrom) & !string.IsNullOrWhiteSpace(vFamilyTo))
                {
                    br += $" And (TBLCDSLCLMAST.Cfamilycode >= '{EscapeSql(vFamilyFrom)}' ";
                    br += $" And TBLCDSLCLMAST.Cfamilycode <= '{EscapeSql(vFamilyTo)}' )";
                }
                if (IsBranchLogin == "Y")
                {
                    br += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(Financialyear), vFirmNumber, EscapeSql(UserName));
                    br += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmNumber, EscapeSql(UserName));
                }
                if (IsShowValueation)
                {
                    // Reads two firm-level settings that become arguments to the closing-rate
                    // function. Only the first returned row is used; if the firm has no row,
                    // Rows[0] throws and the catch block reports it.
                    string text2 = string.Format("select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cgetlastclrate from TBLCDSLPARAMETER where nfirmnumber= {0} ", vFirmNumber);
                    new DataTable();
                    DataTable dataTable = base.ExecuteDataTable(text2.ToString());
                    string arg = dataTable.Rows[0]["cgetfacevalue"].ToString();
                    string arg2 = dataTable.Rows[0]["cgetlastclrate"].ToString();
                    stringBuilder.AppendLine(" Select distinct TBLCDSLPLEDGEDTL.dDateofpledge,TBLCDSLPLEDGEDTL.nPledgesequenceno,TBLCDSLPLEDGEDTL.cPledgorboid, ");
                    stringBuilder.AppendLine(" TBLCDSLCLMAST.cClientname,  ");
                    // The rate function gets the ISIN, the market date and both settings, and its
                    // result multiplies the summed quantity, with null quantities counted as zero.
                    // Example: quantities 60 and 40 at a rate of 25.5 give 100 × 25.5 = 2550.
                    stringBuilder.AppendFormat("sum(nvl(TBLCDSLPLEDGEDTL.nQuantity,0))*dpcdsl.closingrate('{0}','{1}','{2}','{3}').getrate()  as nPledgevalue, ", EscapeSql(vIsinCode), vMarketdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), arg, arg2);
                    stringBuilder.AppendLine("TBLCDSLPLEDGEDTL.cPledgeeboid,TBLCDSLPLEDGEDTL.dPledgeexpdate, ");
                    stringBuilder.AppendLine(" TBLCDSLPLSUBTYPEBACKOFF.cPledgesubtype  ");
                }
                else
                {
                    stringBuilder.AppendLine(" Select distinct TBLCDSLPLEDGEDTL.dDateofpledge,TBLCDSLPLEDGEDTL.nPledgesequenceno,TBLCDSLPLEDGEDTL.cPledgorboid, ");
                    // Without valuation, the stored pledge values are summed as they are. The
                    // column keeps the alias nPledgevalue in both branches, so callers read it the
                    // same way either way.
                    stringBuilder.AppendLine(" TBLCDSLCLMAST.cClientname, sum(TBLCDSLPLEDGEDTL.nPledgevalue) as nPledgevalue,TBLCDSLPLEDGEDTL.cPledgeeboid,TBLCDSLPLEDGEDTL.dPledgeexpdate, ");
                    stringBuilder.AppendLine(" TBLCDSLPLSUBTYPEBACKOFF.cPledgesubtype  ");
                }
                // The client master and pledge subtype tables are always joined here, so branch,
                // group and family filters need no extra join.
                stringBuilder.AppendLine(" From TBLCDSLPLEDGEDTL TBLCDSLPLEDGEDTL,TBLCDSLCLMAST TBLCDSLCLMAST,TBLCDSLPLSUBTYPEBACKOFF TBLCDSLPLSUBTYPEBACKOFF ");
                stringBuilder.AppendLine(" Where TBLCDSLCLMAST.nFirmnumber = TBLCDSLPLEDGEDTL.nFirmnumber ");
                stringBuilder.AppendLine(" and TBLCDSLCLMAST.cClientboid = TBLCDSLPLEDGEDTL.cPledgorboid ");
                stringBuilder.AppendLine(" and TBLCDSLPLEDGEDTL.nPledgesequenceno > 0 ");
                // Pledge code and subcode together select the subtype row. Because this is an
                // inner join, a pledge with no matching subtype row drops out of the result.
                stringBuilder.AppendLine(" and TBLCDSLPLEDGEDTL.cPledgecode = TBLCDSLPLSUBTYPEBACKOFF.cPledgecode ");
                stringBuilder.AppendLine("and TBLCDSLPLEDGEDTL.cPledgesubcode = TBLCDSLPLSUBTYPEBACKOFF.cPledgeSubcode ");
                stringBuilder.AppendFormat(" and TBLCDSLPLEDGEDTL.nFirmnumber = {0} ", vFirmNumber);
                stringBuilder.AppendFormat(" and TBLCDSLPLEDGEDTL.cIsincode = '{0}' ", EscapeSql(vIsinCode));
                // Both bounds are inclusive, so a from date equal to the to date returns that
                // day's pledges.
                stringBuilder.AppendFormat(" and TBLCDSLPLEDGEDTL.dDateofpledge >= to_date('{0}','dd/MM/yyyy') ", vFromDate.ToString("dd/MM/yyyy"));
                stringBuilder.AppendFormat(" and TBLCDSLPLEDGEDTL.dDateofpledge <= to_date('{0}','dd/MM/yyyy') ", vToDate.ToString("dd/MM/yyyy"));
                if (!string.IsNullOrWhiteSpace(br))
                {
                    stringBuilder.AppendFormat("{0}", br);
                }
                // Every non-aggregated column in either select branch must appear here. A column
                // added to a select list has to be added to this list too, or Oracle rejects the
                // query.
                stringBuilder.AppendLine(" group by TBLCDSLPLEDGEDTL.dDateofpledge,  ");
                stringBuilder.AppendLine(" TBLCDSLPLEDGEDTL.nPledgesequenceno, ");
                stringBuilder.AppendLine(" TBLCDSLPLEDGEDTL.cPledgorboid,      ");
                stringBuilder.AppendLine(" TBLCDSLCLMAST.cClientname,          ");
                stringBuilder.AppendLine(" TBLCDSLPLEDGEDTL.cPledgeeboid,      ");
                stringBuilder.AppendLine(" TBLCDSLPLEDGEDTL.dPledgeexpdate,    ");
                stringBuilder.AppendLine(" TBLCDSLPLSUBTYPEBACKOFF.cPledgesubtype ");
                stringBuilder.AppendLine(" order by TBLCDSLPLEDGEDTL.dDateofpledge,TBLCDSLPLEDGEDTL.nPledgesequenceno ");

                lcErrorMessage = "OK";
                // With lbReturnError set, a successful call returns OK followed by the query text,
                // so a caller comparing the message to OK exactly will not find a match.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK " + stringBuilder.ToString();
                }
                result = base.ExecuteDataTable(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + stringBuilder.ToString();
                }
                throw;
            }
            return result;
        }

        /// <summary>
        /// Lists the distinct securities pledged for the firm in the date range. It can be narrowed
        /// to one ISIN, a branch or a family range, and for a branch login to the operator's
        /// allowed branches. vSortOrder 0 sorts by short name; any other value sorts by ISIN code.
        /// </summary>
        public DataTable GetListForIsinPledge(long vFirmnumber, DateTime vFromDate, DateTime vToDate, string vIsincode, string vBranch, string vFamilyFrom, string vFamilyTo, int vSortOrder, string IsBranchLogin, string UserName, string Financialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string br = string.Empty;
            string text = string.Empty;
            DataTable result;
            try
            {
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    br += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSql(vBranch));
                }
                if (!string.IsNullOrWhiteSpace(vFamilyFrom) && !string.IsNullOrWhiteSpace(vFamilyTo))
                {
                    br += string.Format(" and ( TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' ) ", EscapeSql(vFamilyFrom), EscapeSql(vFamilyTo));
                }
                stringBuilder.AppendLine("select distinct TBLCDSLPLEDGEDTL.nFirmnumber,TBLCDSLPLEDGEDTL.cIsincode as cisincode, TBLCDSLISIN.cisinshortname ");
                stringBuilder.AppendLine("from TBLCDSLPLEDGEDTL, TBLCDSLISIN ");
                // The branch-login restriction below filters on TBLCDSLCLMAST.cbranchcode, so the
                // table is joined when br is non-empty or IsBranchLogin is exactly Y. Any other
                // value, lowercase y included, adds neither the join nor the restriction.
                if (!string.IsNullOrWhiteSpace(br) || IsBranchLogin == "Y")
                {
                    stringBuilder.AppendLine(" ,TBLCDSLCLMAST ");
                }
                stringBuilder.AppendFormat(" where TBLCDSLPLEDGEDTL.nfirmnumber = {0} ", vFirmnumber);
                stringBuilder.AppendLine(" and TBLCDSLPLEDGEDTL.cisincode = TBLCDSLISIN.cisincode ");
                // Both pledge-date bounds are inclusive. Only rows with a sequence number above
                // zero are listed.
                stringBuilder.AppendFormat(" and  ( TBLCDSLPLEDGEDTL.dDateofpledge >= to_date('{0}','dd/mm/yyyy') and TBLCDSLPLEDGEDTL.dDateofpledge <= to_date('{1}','dd/mm/yyyy')  ) ", vFromDate.ToString("dd/MM/yyyy"), vToDate.ToString("dd/MM/yyyy"));
                stringBuilder.AppendFormat(" And TBLCDSLPLEDGEDTL.nPledgesequenceno > 0 ");
                if (!string.IsNullOrWhiteSpace(br) || IsBranchLogin == "Y")
                {
                    // Pledge rows are matched to the client master on the firm number and
                    // cclientboid.
                    stringBuilder.AppendLine(" and TBLCDSLPLEDGEDTL.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLPLEDGEDTL.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                }
                if (!string.IsNullOrWhiteSpace(vIsincode))
                {
                    stringBuilder.AppendFormat(" and TBLCDSLPLEDGEDTL.cisincode = '{0}' ", EscapeSql(vIsincode));
                }
                if (!string.IsNullOrWhiteSpace(br))
                {
                    stringBuilder.AppendFormat("{0}", br);
                }
                if (IsBranchLogin == "Y")
                {
                    // The allowed branches are the union of the operator's branches in
                    // tblCdslInetuser for the given financial year and the operator's sub-branches
                    // in TBLCDSLIESUBBRANCH flagged Callowdplogin Y. The parenthesis opened here
                    // is closed only by the next append, so the two statements must stay together.
                    stringBuilder.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(Financialyear), vFirmnumber, EscapeSql(UserName));
                    stringBuilder.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSql(UserName));
                }
                if (vSortOrder == 0)
                {
                    stringBuilder.AppendLine(" order by TBLCDSLISIN.cisinshortname  ");
                }
                else
                {
                    stringBuilder.AppendLine(" order by TBLCDSLPLEDGEDTL.cIsincode   ");
                }
                lcErrorMessage = "OK";
                result = base.ExecuteDataTable(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + stringBuilder.ToString();
                }
                throw;
            }
            return result;
        }

        /// <summary>
        /// Lists the distinct securities with included transactions between the two dates, keeping
        /// only the transaction types accepted below. IsPoa further limits them to public-offering
        /// descriptions. Branch, family, ISIN and branch-login filters work as in
        /// GetListForIsinPledge.
        /// </summary>
        public DataTable GetListForIsinTran(long vFirmnumber, DateTime vStartBillDate, DateTime vEndBillDate, string vIsincode, string vBranch, string vFamilyFrom, string vFamilyTo, string IsBranchLogin, string UserName, string Financialyear, bool IsPoa, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string br = string.Empty;
            string text = string.Empty;
            DataTable result;
            try
            {
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    br += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSql(vBranch));
                }
                if (!string.IsNullOrWhiteSpace(vFamilyFrom) && !string.IsNullOrWhiteSpace(vFamilyTo))
                {
                    br += string.Format(" and ( TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' ) ", EscapeSql(vFamilyFrom), EscapeSql(vFamilyTo));
                }
                stringBuilder.AppendLine("select distinct (TBLCDSLISIN.cisincode) as cisincode, TBLCDSLISIN.cisinshortname ");
                stringBuilder.AppendLine("from TBLCDSLTRNHISTORYNEW, TBLCDSLISIN ");
                if (!string.IsNullOrWhiteSpace(br) || IsBranchLogin == "Y")
                {
                    stringBuilder.AppendLine(" ,TBLCDSLCLMAST ");
                }
                stringBuilder.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber);
                stringBuilder.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                if (!string.IsNullOrWhiteSpace(br) || IsBranchLogin == "Y")
                {
                    stringBuilder.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid  ");
                }
                // Both transaction-date bounds are inclusive.
                stringBuilder.AppendFormat(" and ( TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0}','dd/mm/yyyy') and  TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1}','dd/mm/yyyy') ) ", vStartBillDate.ToString("dd/MM/yyyy"), vEndBillDate.ToString("dd/MM/yyyy"));
                stringBuilder.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
                // A type passes when dpcdsl.valnum of it, with null read as 0, is at least 0 and
                // its first character is not a minus sign, or when it is exactly -99 or -1. So -1
                // is kept through the explicit match even though it fails the first test, while a
                // type such as -5 is dropped.
                stringBuilder.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1' ) ");
                if (IsPoa)
                {
                    // Uses the same description test as GetListForIsinIPO, applied over a date
                    // range instead of a single day.
                    stringBuilder.AppendFormat(" and (upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%INITIAL PUBLIC%' or upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%IPO%')   ");
                }
                if (!string.IsNullOrWhiteSpace(vIsincode))
                {
                    stringBuilder.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", EscapeSql(vIsincode));
                }
                if (!string.IsNullOrWhiteSpace(br))
                {
                    stringBuilder.AppendFormat("{0}", br);
                }
                if (IsBranchLogin == "Y")
                {
                    stringBuilder.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(Financialyear), vFirmnumber, EscapeSql(UserName));
                    stringBuilder.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSql(UserName));
                }
                stringBuilder.AppendLine(" order by TBLCDSLISIN.cisinshortname  ");
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + stringBuilder.ToString();
                }
                result = base.ExecuteDataTable(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + stringBuilder.ToString();
                }
                throw;
            }
            return result;
        }

        /// <summary>
        /// Gathers every filter into one fragment, lets the inherited IsinTranstquery write the
        /// query into two builders, and runs them as one statement. Each ISIN selection flag adds
        /// its name range, code range or list only when it is set and its inputs are not blank.
        /// Nothing prevents more than one flag from being set, in which case all their conditions
        /// apply together.
        /// </summary>
        public DataTable GetDataForIsinTransaction(long vFirmnumber, DateTime vStartTrandate, DateTime vEndTrandate, string vBranch, string vFamilyFromCode, string vFamilyToCode, bool IsAlpha, string vIsinFromName, string vIsinToName, bool IsCode, string vIsinFromCode, string vIsinToCode, bool IsNone, string vIsinUds, bool IsAllHold, bool IsIPO, string IsBranchLogin, string UserName, string Financialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Empty;
            string text2 = string.Empty;
            DataTable result;
            try
            {
                StringBuilder stringBuilder2 = new StringBuilder();
                StringBuilder stringBuilder3 = new StringBuilder();
                // text3 holds conditions on both TBLCDSLCLMAST and TBLCDSLISIN, so any query that
                // receives it must have both tables in scope.
                string text3 = string.Empty;
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    text3 += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSql(vBranch));
                }
                if (!string.IsNullOrWhiteSpace(vFamilyFromCode) & !string.IsNullOrWhiteSpace(vFamilyToCode))
                {
                    text3 += $" And (TBLCDSLCLMAST.Cfamilycode >= '{EscapeSql(vFamilyFromCode)}' ";
                    text3 += $" And TBLCDSLCLMAST.Cfamilycode <= '{EscapeSql(vFamilyToCode)}' )";
                }
                // The name range compares short names as text, so bounds such as A and C include
                // every name sorting between them.
                if (!string.IsNullOrWhiteSpace(vIsinFromName) & !string.IsNullOrWhiteSpace(vIsinToName) & IsAlpha)
                {
                    text3 += $" And (TBLCDSLISIN.cisinshortname >= '{EscapeSql(vIsinFromName)}' ";
                    text3 += $" And TBLCDSLISIN.cisinshortname <= '{EscapeSql(vIsinToName)}' )";
                }
                if (!string.IsNullOrWhiteSpace(vIsinFromCode) & !string.IsNullOrWhiteSpace(vIsinToCode) & IsCode)
                {
                    text3 += $" And (TBLCDSLISIN.cisincode >= '{EscapeSql(vIsinFromCode)}' ";
                    text3 += $" And TBLCDSLISIN.cisincode <= '{EscapeSql(vIsinToCode)}' )";
                }
                if (!string.IsNullOrWhiteSpace(vIsinUds) & IsNone)
                {
                    // BuildInList quotes and escapes each code, so an input such as A1,B2 becomes
                    // ('A1','B2').
                    text3 += $" And  TBLCDSLISIN.cisincode in {BuildInList(vIsinUds)} ";
                }
                if (IsBranchLogin == "Y")
                {
                    // Unlike the list methods, this method puts the branch-login restriction into
                    // the shared fragment rather than straight into the query text.
                    text3 += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(Financialyear), vFirmnumber, EscapeSql(UserName));
                    text3 += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSql(UserName));
                }
                // The same fragment is passed for both filter arguments, and the dates go in as
                // dd/MM/yyyy strings rather than DateTime values.
                IsinTranstquery(stringBuilder2, stringBuilder3, text3, text3, vFirmnumber, vStartTrandate.ToString("dd/MM/yyyy"), vEndTrandate.ToString("dd/MM/yyyy"), IsAllHold, IsIPO);
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + stringBuilder2.ToString() + stringBuilder3.ToString();
                }
                // The two builders are joined in the order they were filled, with nothing between
                // them, so the second must continue directly from where the first ends.
                result = base.ExecuteDataTable(stringBuilder2.ToString() + stringBuilder3.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + stringBuilder.ToString();
                }
                throw;
            }
            return result;
        }
    }

}
