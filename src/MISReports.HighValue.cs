/*
 * Builds one Oracle query as text and runs it to list securities transfers for one firm and date
 * range whose value, at closing rates, is above a threshold. The public method first turns the
 * optional branch, client-name, client-ID and client-list filters into one shared predicate
 * string. It then writes three common table expressions: the firm's parameters, the ISIN/date
 * pairs in play, and a closing rate for each pair. After them come UNION ALL branches for each
 * transfer source and its matching history rows, then an ORDER BY. vIsTransaction chooses between
 * two query shapes that differ in where the value threshold is applied. Two private helpers double
 * single quotes in text that is placed inside SQL literals, and the finished text goes to the
 * inherited ExecuteDataTable.
 */
using System;
using System.Data;
using System.Globalization;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Text;
namespace TelraVio
{
    /// <summary>
    /// Derives from ValidateConnection, which supplies the ExecuteDataTable call used below. The
    /// class has no fields, so each call builds its own query text and shares no state with any
    /// other call.
    /// </summary>
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Returns the DataTable that ExecuteDataTable yields for the assembled text; every row has
        /// the same fifteen columns, from CSLIPNO through CFILETYPE. vFiletype 0 writes every
        /// source, while 5, 3, 10 and 4 each write only one; the same value also chooses which
        /// instruction tables feed the rate lookup. vAlpha, vCode and vNone switch on their filter
        /// only when the paired text is also non-blank. lcErrorMessage is always overwritten: with
        /// "OK" before execution, or with the stack trace on failure, plus the query text when
        /// lbReturnError is true.
        /// </summary>
        public DataTable GetDataForHighValue(long vFirmnumber, int vFiletype, bool vIsTransaction, double vHighValue, DateTime vFromdate, DateTime vTodate, string vBranch, bool vAlpha, string vClientNameFrom, string vClientNameTo, bool vCode, string vClientIdFrom, string vClientIdTo, bool vNone, string vUdsClient, string vIsincode, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Collects the client-side filters as a run of predicates, each starting with a space
            // and "and", so it can follow any WHERE list that already holds a predicate. It names
            // TBLCDSLCLMAST in full, so every branch it is pasted into must join that table
            // without an alias. An empty value means no client filter is applied.
            string Condition = string.Empty;
            // Declared outside the try because the catch block also reads it, so a query that is
            // only partly built can still be reported when lbReturnError is set.
            StringBuilder buildcommand = new StringBuilder();
            try
            {
                // Quotes are doubled once here, before the value is pasted into the ISIN clause of
                // each branch; doubling again later would corrupt it. A null or blank value stays
                // null or blank, and every ISIN clause is then skipped.
                vIsincode = EscapeSql(vIsincode);

                #region branch
                // A blank or whitespace-only branch adds nothing to Condition. Otherwise one exact
                // equality on the client master's branch code is added, and it is combined by AND
                // with any other filter below.
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    Condition = Condition + string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}'  ", EscapeSql(vBranch));
                }
                #endregion

                #region Client Name
                // Both bounds must be non-blank and vAlpha must be true. If either bound is
                // missing, the whole range is dropped instead of being left open on one side.
                if (!string.IsNullOrWhiteSpace(vClientNameFrom) && !string.IsNullOrWhiteSpace(vClientNameTo) && vAlpha)
                {
                    // Oracle text ordering with both ends inclusive: a range from A to C keeps
                    // BALA and C but not CHARLES, because CHARLES sorts after C. Each bound is
                    // quote-doubled separately before it is placed in its literal.
                    Condition = Condition + string.Format(" and (TBLCDSLCLMAST.cclientname >= '{0}' and TBLCDSLCLMAST.cclientname <= '{1}' ) ", EscapeSql(vClientNameFrom), EscapeSql(vClientNameTo));
                }
                #endregion

                #region Client ID
                // Same shape as the name range, but on the client BO ID, and it needs vCode plus
                // both bounds.
                if (!string.IsNullOrWhiteSpace(vClientIdFrom) && !string.IsNullOrWhiteSpace(vClientIdTo) && vCode)
                {
                    // The IDs are compared as text, character by character, not as numbers: the
                    // value 12 lies between the bounds 1 and 2, while 3 lies outside a range from
                    // 10 to 20.
                    Condition = Condition + string.Format(" and (TBLCDSLCLMAST.cclientboid >= '{0}' and TBLCDSLCLMAST.cclientboid <= '{1}' ) ", EscapeSql(vClientIdFrom), EscapeSql(vClientIdTo));
                }
                #endregion

                #region UDS Client
                // vNone together with a non-blank list adds an IN filter on the client BO ID. This
                // can be active at the same time as the name and ID ranges, and then all of them
                // must hold.
                if (!string.IsNullOrWhiteSpace(vUdsClient) && vNone)
                {
                    // The format string supplies the outer quotes and EscapeSqlList supplies the
                    // "','" separators. For example, the input 1201, 1202 becomes in
                    // ('1201','1202' ).
                    Condition = Condition + string.Format(" and (TBLCDSLCLMAST.cclientboid in ('{0}' ) ) ", EscapeSqlList(vUdsClient));
                }
                #endregion

                #region constructQuery

                #region selection Criteria
                // Instruction rows qualify when the summed value of all rows that share their
                // nserialno is above vHighValue, so the small legs of a large instruction are
                // still shown; history rows are still tested one at a time. Example with
                // vHighValue 500000: serial 42 has legs worth 300000 and 250000, which total
                // 550000, so both legs are listed.
                if (!vIsTransaction)
                {
                    // Records whether a source select has already been written inside the
                    // isindetails list, so each later select is preceded by union all and the list
                    // never starts with one.
                    bool llFlag = false;
                    // clparameter and isindetails as 
                    buildcommand.AppendLine(" with clparameter as ");
                    // clparameter reads the firm's parameter row, and nvl turns a missing setting
                    // into 'Y'. If the firm has no parameter row, this CTE is empty,
                    // tblclosingrate is then empty too, and every branch that joins it returns no
                    // rows.
                    buildcommand.AppendLine("  (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,                ");
                    buildcommand.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,              ");
                    buildcommand.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate              ");
                    buildcommand.AppendLine("     from TBLCDSLPARAMETER                                                          ");
                    // AppendFormat adds no line break, so the closing "), " runs straight into the
                    // next fragment, and that fragment's leading spaces keep the tokens apart.
                    // Every AppendFormat below relies on the same spacing.
                    buildcommand.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0}), ", vFirmnumber);
                    // isindetails collects each distinct ISIN and date found in the chosen
                    // instruction tables and in the transaction history for the date range.
                    // Closing rates are then looked up only for pairs that the report branches can
                    // join to.
                    buildcommand.AppendLine(" isindetails as                                                                 ");
                    buildcommand.AppendLine("  (select distinct instructions.cisincode,instructions.dexecutiondate           ");
                    buildcommand.AppendLine("     from (                                                                    ");
                    // vFiletype 0 or 5 adds the off-market pairs. The inner group by and the outer
                    // distinct both collapse repeated pairs, so each pair reaches the rate lookup
                    // once.
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        // ** Off-Market Tran.
                        buildcommand.AppendLine(" select TBLCDSLOFFMARKET.cisincode as cisincode,TBLCDSLOFFMARKET.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLOFFMARKET  ");
                        buildcommand.AppendFormat(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber);
                        // Only the date part of vFromdate and vTodate is written as text and read
                        // back by TO_DATE with a day/month/year mask. Both bounds are therefore
                        // midnight of the given days, and both comparisons are inclusive.
                        buildcommand.AppendLine(string.Format("  and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLOFFMARKET.cisincode,TBLCDSLOFFMARKET.dexecutiondate ");
                        llFlag = true;
                    }
                    // ** On Market  Name
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        // The separator depends on llFlag, not on vFiletype, because with
                        // vFiletype 3 this is the first select in the list and must not start with
                        // union all.
                        if (llFlag)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLONMARKET  ");
                        // On-market rows are split by nfiletype: 3 here and 10 in the next block,
                        // both read from the same table.
                        buildcommand.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=3 ", vFirmnumber);
                        buildcommand.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        llFlag = true;
                    }
                    // ** On Market  EPay
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        if (llFlag)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLONMARKET  ");
                        buildcommand.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=10 ", vFirmnumber);
                        buildcommand.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        llFlag = true;
                    }

                    // ** InterDepository
                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        if (llFlag)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" select TBLCDSLINTERDEPOSITORY.cisincode as cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLINTERDEPOSITORY  ");
                        // The inter-depository pairs follow the same pattern; this is the last
                        // optional source before the history select.
                        buildcommand.AppendFormat(" where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0}   ", vFirmnumber);
                        buildcommand.AppendLine(string.Format("  and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLINTERDEPOSITORY.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLINTERDEPOSITORY.cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate ");
                        llFlag = true;
                    }

                    // The history select is always written, whatever vFiletype is. The list
                    // therefore always has at least one member, and the separator before it
                    // depends only on whether an instruction source came first.
                    if (llFlag)
                        buildcommand.AppendLine(" union all ");
                    buildcommand.AppendLine(" select TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate as dexecutiondate ");
                    buildcommand.AppendLine("  from TBLCDSLTRNHISTORYNEW  ");
                    buildcommand.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0}   ", vFirmnumber);
                    buildcommand.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                    buildcommand.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    // Only history rows whose ctransactiontype gives a non-negative dpcdsl.valnum
                    // result contribute pairs; a null result counts as 0. The type must also not
                    // start with a minus sign, and cincludetransaction must be 'Y'.
                    buildcommand.AppendLine(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                    // Closes the instructions inline view and the isindetails CTE; the trailing
                    // comma leads into tblclosingrate.
                    buildcommand.AppendLine(" group by TBLCDSLTRNHISTORYNEW.cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate ) instructions), ");
                    llFlag = true;
                    // tblclosingrate cross-joins every ISIN/date pair with clparameter. One
                    // parameter row gives one rate per pair; more than one row would give a pair
                    // several rate rows and multiply every report row that joins it.
                    buildcommand.AppendLine("  tblclosingrate as ");
                    buildcommand.AppendLine(" (select isindetails.cisincode,isindetails.dexecutiondate, ");
                    // The rate comes from calling getrate() on the object that
                    // dpcdsl.newclosingrate builds for the pair and the two parameter flags. It is
                    // evaluated once per pair, not once per report row.
                    buildcommand.AppendLine("         dpcdsl.newclosingrate(isindetails.cisincode, isindetails.dexecutiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate) ");
                    buildcommand.AppendLine("         .getrate() as nclosingrate ");
                    buildcommand.AppendLine("    from isindetails, clparameter) ");

                    // The first report branch. With vFiletype 0 it always runs first, so it takes
                    // no leading union all, and its column aliases name the result columns of the
                    // whole UNION ALL.
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        // ** Off-Market Tran.
                        buildcommand.AppendLine("Select j.cslipno,decode(sign(j.NSERIALNO), -1, 'Closer', to_char(j.NSERIALNO)) as CSERIALNO, ");
                        buildcommand.AppendLine("j.CCLIENTBOID, TBLCDSLCLMAST.cclientname as CCLIENTNAME, ");
                        buildcommand.AppendLine("j.DEXECUTIONDATE,j.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        buildcommand.AppendLine("j.NQUANTITY, ");
                        // Each row's value is its pair's closing rate times its quantity; for
                        // example, a rate of 250.5 on 1000 shares gives 250500.
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * j.nquantity as nvalue, ");
                        buildcommand.AppendLine("j.CMAKER,j.CCHECKER,j.CRECHECKER, ");
                        // The transfer reason and remarks come from outer-joined tables, so they
                        // are null where no match exists. The 'OFF' tag lets callers tell these
                        // instruction rows apart from the history rows tagged 'OFF-CDSL'.
                        buildcommand.AppendLine("j.CSTATUSFLAG As CSTATUS,tblcdslinsttrf.cdescription as ctranreason,TBLCDSLOFFMKTREM.cremarks as cremarks, 'OFF' AS CFILETYPE ");
                        // Uses comma joins, so the WHERE predicates below carry every join
                        // condition, and (+) marks the side that may be missing.
                        buildcommand.AppendLine(" From TBLCDSLOFFMARKET j, TBLCDSLISIN, TBLCDSLCLMAST,tblcdslinsttrf,TBLCDSLOFFMKTREM,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where j.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine("  And j.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine("  And j.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine("  And j.cisincode = TBLCDSLISIN.cisincode ");
                        // Because of (+), a row whose transfer code has no match in tblcdslinsttrf
                        // is kept with a null reason instead of being dropped.
                        buildcommand.AppendLine("  And j.ntransfercode = tblcdslinsttrf.ntransfercode(+) ");
                        // A remark row must match on firm, client, serial and slip together. If
                        // any one key fails to match, remarks are null and the transfer row is
                        // still shown.
                        buildcommand.AppendLine("  And j.nfirmnumber = TBLCDSLOFFMKTREM.nfirmnumber(+) ");
                        buildcommand.AppendLine("  And j.cclientboid = TBLCDSLOFFMKTREM.cclientboid(+) ");
                        buildcommand.AppendLine("  And j.NSERIALNO = TBLCDSLOFFMKTREM.NSERIALNO(+) ");
                        buildcommand.AppendLine("  And j.cslipno = TBLCDSLOFFMKTREM.cslipno(+) ");
                        buildcommand.AppendLine("  and nfiletype = 5 ");
                        buildcommand.AppendLine(string.Format("  and j.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And j.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // The join to tblclosingrate on ISIN and date is an inner join: a row
                        // whose pair has no rate row is dropped from the report instead of being
                        // shown without a value.
                        buildcommand.AppendLine(" and j.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and j.dexecutiondate = tblclosingrate.dexecutiondate ");

                        // The shared client filters restrict only this outer select; the
                        // serial-total subquery below ignores them.
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            // The ISIN filter likewise limits only which rows are listed, not
                            // which rows are summed in the serial test below.
                            buildcommand.AppendLine(string.Format(" and j.cisincode = '{0}' ", vIsincode));
                        }
                        // Serial-level test: the subquery sums rate times quantity over every
                        // off-market row with that nserialno in the firm and date range, ignoring
                        // client, branch and ISIN filters. A row whose pair has no rate adds
                        // nothing, because that join is inner. Serials whose total is above
                        // vHighValue are kept.
                        buildcommand.AppendLine("  and j.nserialno in ");
                        buildcommand.AppendLine("   (select a.nserialno   ");
                        buildcommand.AppendLine("   from (select sum(tblclosingrate.nclosingrate * nquantity) as t, l.nserialno ");
                        buildcommand.AppendLine("  from TBLCDSLOFFMARKET l,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" where l.nfirmnumber = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" and l.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and l.dexecutiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(" and l.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And l.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine("     group by l.nserialno ) a ");
                        // The inner query already returns one row per serial, so this outer group
                        // by and sum(a.t) only pass that total on to the having test.
                        buildcommand.AppendLine("   group by a.nserialno ");
                        // vHighValue is written with the invariant-culture double-to-text
                        // conversion, so 500000 appears as 500000. The test is strictly greater,
                        // so a serial totalling exactly 500000 is left out.
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, "  having sum(a.t) > {0} ) ", vHighValue));
                        buildcommand.AppendLine(" Union all ");
                        // Adds history rows for the same transfer kind, tagged 'OFF-CDSL'. A null
                        // serial is shown as 0 here, while instruction rows show it as null.
                        buildcommand.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno, to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as cSERIALNO, ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname as CCLIENTNAME, ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE as CISINCODE, ");
                        buildcommand.AppendLine(" TBLCDSLISIN.cisinshortname As CCOMPANYNAME,TBLCDSLTRNHISTORYNEW.NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        buildcommand.AppendLine(" ' ' as CMAKER, ");
                        buildcommand.AppendLine(" ' ' as CCHECKER,  ");
                        buildcommand.AppendLine(" ' ' as CRECHECKER, ");
                        // Maker, checker, rechecker, status, reason and remarks have no history
                        // source, so single blanks fill them and the column count and order still
                        // match the instruction select.
                        buildcommand.AppendLine(" ' ' As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        buildcommand.AppendLine(" 'OFF-CDSL' as CFileType ");
                        buildcommand.AppendLine("   From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        buildcommand.AppendLine(string.Format("  Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine("    And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine("    And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine("    And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        // History rows have no serial grouping: each row must exceed vHighValue on
                        // its own, in both query shapes.
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // Takes history rows with nfeescode 11 or 13. It also takes nfeescode 0
                        // rows whose ctransactiontype is 17, 18, ATM or ACT, whose cdrcr is D and
                        // whose ccounterdp does not start with IN. The matching fee-code-0 rows
                        // whose counter DP starts with IN go to the inter-depository history
                        // instead, so such a row lands in only one of the two.
                        buildcommand.AppendLine("    and ((TBLCDSLTRNHISTORYNEW.nFeescode = 11 or TBLCDSLTRNHISTORYNEW.nFeescode = 13) or  (nfeescode = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'D' and substr(TBLCDSLTRNHISTORYNEW.ccounterdp,1,2)!='IN')) ");
                        // Rows with ctransactiontype '-10' are left out; here the value is
                        // compared without trimming.
                        buildcommand.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                        // A history row is left out when an instruction reference in
                        // tblcdsltempINSTREFOFFMKT equals its ncdsltransactionno, so it is not
                        // listed a second time next to the instruction that produced it.
                        buildcommand.AppendLine("    And not exists ");
                        buildcommand.AppendLine("  (select 'X' ");
                        buildcommand.AppendLine("  from tblcdsltempINSTREFOFFMKT k ");
                        // to_number is applied to every cinstructionreferenceno that is compared,
                        // so that column must hold numeric text; otherwise Oracle raises a
                        // conversion error and the method ends in its catch block.
                        buildcommand.AppendLine("  where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno ) ");
                    }
                    // ** On Market  NSDL
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        // union all is written only when vFiletype is 0, because only then has the
                        // off-market block already run; with vFiletype 3 this block is the first
                        // one and must start the query.
                        if (vFiletype == 0)
                            buildcommand.AppendLine(" union all ");
                        // Selects the same fifteen columns in the same order as the off-market
                        // branch. UNION ALL matches columns by position, so a new column must be
                        // added at the same place in every branch.
                        buildcommand.AppendLine("Select m.cslipno,decode(sign(m.NSERIALNO), -1, 'Closer', to_char(m.NSERIALNO)) as CSERIALNO, m.CCLIENTBOID, TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");

                        buildcommand.AppendLine("m.DEXECUTIONDATE,m.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * m.nquantity as nvalue, ");
                        buildcommand.AppendLine("m.CMAKER, ");
                        buildcommand.AppendLine("m.CCHECKER, ");
                        buildcommand.AppendLine("m.CRECHECKER, ");
                        // On-market rows have no reason or remarks tables joined, so both columns
                        // are blank strings.
                        buildcommand.AppendLine("m.CSTATUSFLAG As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        buildcommand.AppendLine("'ON' AS CFILETYPE ");
                        buildcommand.AppendLine(" From TBLCDSLONMARKET m, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where m.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine("  And m.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine("  And m.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine("  And m.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        // nfiletype 3 separates these rows from the early pay-in rows, which carry
                        // 10 in the same table.
                        buildcommand.AppendLine("  and NFILETYPE = 3 ");
                        buildcommand.AppendLine(string.Format("  And m.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And m.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" and m.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and m.dexecutiondate = tblclosingrate.dexecutiondate ");
                        // # condition for the selection criteria
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and m.cisincode = '{0}' ", vIsincode));
                        }
                        buildcommand.AppendLine("  and m.nserialno in ");
                        buildcommand.AppendLine("  (select a.nserialno   ");
                        // The on-market serial total covers every TBLCDSLONMARKET row with that
                        // serial in the firm and date range. It has no nfiletype filter, so rows
                        // of either file type that share a serial add to one total.
                        buildcommand.AppendLine("  from (select sum(tblclosingrate.nclosingrate * nquantity) as t , ");
                        buildcommand.AppendLine("  w.nserialno ");
                        buildcommand.AppendLine("  from TBLCDSLONMARKET w ,tblclosingrate ");
                        buildcommand.AppendLine(string.Format("   where w.nfirmnumber = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" and w.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and w.dexecutiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format("   and w.dexecutiondate >=TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("   And w.dexecutiondate <=TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine("   group by w.nserialno ) a ");
                        buildcommand.AppendLine("   group by a.nserialno ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, "   having sum(a.t) > {0}) ", vHighValue)); //  For display the HighValue Of Transaction
                        buildcommand.AppendLine(" Union all ");
                        // History rows for this section are tagged 'ON-CDSL' and padded with
                        // blanks the same way as the off-market history rows.
                        buildcommand.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        buildcommand.AppendLine(" NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        buildcommand.AppendLine(" ' ' as CMAKER, ");
                        buildcommand.AppendLine(" ' ' as CCHECKER, ");
                        buildcommand.AppendLine(" ' ' as CRECHECKER, ");
                        buildcommand.AppendLine(" ' ' As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        buildcommand.AppendLine(" 'ON-CDSL' AS CFILETYPE ");
                        buildcommand.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // Takes only history rows with nfeescode 9, again without '-10'
                        // transaction types.
                        buildcommand.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nFeescode = 9)  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                        // Excludes history rows already covered by an entry in
                        // tblcdsltempINSTREFONMKT, using the same numeric match on instruction
                        // reference and transaction number.
                        buildcommand.AppendLine(" And not exists ");
                        buildcommand.AppendLine(" (select 'X' ");
                        buildcommand.AppendLine("  from tblcdsltempINSTREFONMKT k ");
                        buildcommand.AppendLine(" where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno) ");
                    }
                    // ** On Market  EPAY
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        // Same separator rule as the on-market block: a leading union all only
                        // when vFiletype 0 means an earlier branch has been written.
                        if (vFiletype == 0)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" Select n.cslipno,decode(sign(n.NSERIALNO), -1, 'Closer', to_char(n.NSERIALNO)) as CSERIALNO,n.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,n.DEXECUTIONDATE, ");
                        buildcommand.AppendLine(" n.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * n.nquantity as nvalue, ");
                        buildcommand.AppendLine(" n.CMAKER, ");
                        buildcommand.AppendLine(" n.CCHECKER, ");
                        buildcommand.AppendLine(" n.CRECHECKER, ");
                        buildcommand.AppendLine(" n.CSTATUSFLAG As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        // 'EPA' tags early pay-in instruction rows; their history counterparts
                        // below are tagged 'EPA-CDSL'.
                        buildcommand.AppendLine(" 'EPA' AS CFILETYPE ");
                        buildcommand.AppendLine(" From TBLCDSLONMARKET n, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where n.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And n.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And n.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" And n.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        // nfiletype 10 picks the early pay-in rows out of TBLCDSLONMARKET.
                        buildcommand.AppendLine(" and NFILETYPE = 10 ");
                        buildcommand.AppendLine(string.Format(" And n.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And n.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" and n.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and n.dexecutiondate = tblclosingrate.dexecutiondate ");
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and n.cisincode = '{0}' ", vIsincode));
                        }
                        // The serial total reads the same TBLCDSLONMARKET rows as the on-market
                        // total, again with no nfiletype filter, and compares it with vHighValue.
                        buildcommand.AppendLine(" and n.nserialno in ");
                        buildcommand.AppendLine(" (select a.nserialno ");
                        buildcommand.AppendLine(" from (select sum(tblclosingrate.nclosingrate * nquantity) as t, ");
                        buildcommand.AppendLine(" s.nserialno  from TBLCDSLONMARKET s,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" where s.nfirmnumber = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" and s.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and s.dexecutiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(" and s.dexecutiondate >=TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And s.dexecutiondate <=TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by s.nserialno) a ");
                        buildcommand.AppendLine(" group by a.nserialno ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " having sum(a.t) > {0} ) ", vHighValue)); //  For display the HighValue Of Transaction
                        buildcommand.AppendLine(" Union all ");
                        // History rows for early pay-in follow the same shape and per-row
                        // threshold as the other history branches.
                        buildcommand.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        buildcommand.AppendLine(" NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        buildcommand.AppendLine(" ' ' as CMAKER, ");
                        buildcommand.AppendLine(" ' ' as CCHECKER, ");
                        buildcommand.AppendLine(" ' ' as CRECHECKER, ");
                        buildcommand.AppendLine(" ' ' As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        buildcommand.AppendLine(" 'EPA-CDSL' AS CFILETYPE ");
                        buildcommand.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // Takes only history rows with nfeescode 23, excluding ctransactiontype
                        // '-10'.
                        buildcommand.AppendLine(" And nfeescode = 23  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                        // Excludes history rows matched by an entry in tblcdsltempINSTREFEPAY, the
                        // early pay-in counterpart of the other exclusion tables.
                        buildcommand.AppendLine(" And not exists (select 'X' ");
                        buildcommand.AppendLine(" from tblcdsltempINSTREFEPAY k");
                        buildcommand.AppendLine("  where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno ) ");
                    }
                    // ** Inter Depository
                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        // Inter-depository is the last source, so with vFiletype 0 it always needs
                        // its leading union all.
                        if (vFiletype == 0)
                            buildcommand.AppendLine(" union all ");
                        // Same serial display rule and column order as the other instruction
                        // branches, read from the inter-depository table.
                        buildcommand.AppendLine(" Select f.cslipno,decode(sign(f.NSERIALNO), -1, 'Closer', to_char(f.NSERIALNO)) as CSERIALNO, f.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,f.DEXECUTIONDATE, ");
                        buildcommand.AppendLine(" f.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,f.NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * f.nquantity as nvalue, ");
                        buildcommand.AppendLine(" f.CMAKER, ");
                        buildcommand.AppendLine(" f.CCHECKER, ");
                        buildcommand.AppendLine(" f.CRECHECKER, ");
                        // Reason and remarks are filled here as in the off-market branch, but the
                        // remarks come from TBLCDSLINTDPREM.
                        buildcommand.AppendLine(" f.CSTATUSFLAG As CSTATUS,tblcdslinsttrf.cdescription as ctranreason,TBLCDSLINTDPREM.cremarks as cremarks, ");
                        buildcommand.AppendLine(" 'ID' AS CFILETYPE ");
                        buildcommand.AppendLine(" From TBLCDSLINTERDEPOSITORY f, TBLCDSLCLMAST, TBLCDSLISIN,tblcdslinsttrf,TBLCDSLINTDPREM,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where f.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And f.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And f.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" And f.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        // As in the off-market branch, these outer joins keep a transfer row when
                        // no reason or remark row exists; the remark must match on all four keys.
                        buildcommand.AppendLine("  And f.ntransfercode = tblcdslinsttrf.ntransfercode(+) ");
                        buildcommand.AppendLine("  And f.nfirmnumber = TBLCDSLINTDPREM.nfirmnumber(+) ");
                        buildcommand.AppendLine("  And f.cclientboid = TBLCDSLINTDPREM.cclientboid(+) ");
                        buildcommand.AppendLine("  And f.NSERIALNO = TBLCDSLINTDPREM.NSERIALNO(+) ");
                        buildcommand.AppendLine("  And f.cslipno = TBLCDSLINTDPREM.cslipno(+) ");
                        // nfiletype 4 limits the outer select to inter-depository rows; the serial
                        // subquery below has no such filter.
                        buildcommand.AppendLine(" And NFILETYPE = 4 ");
                        buildcommand.AppendLine(string.Format(" and f.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And f.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" and f.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and f.dexecutiondate = tblclosingrate.dexecutiondate ");
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and f.cisincode = '{0}' ", vIsincode));
                        }
                        // Serial-level test over every inter-depository row in the firm and date
                        // range that shares the serial, compared strictly with vHighValue.
                        buildcommand.AppendLine(" and f.nserialno in ");
                        buildcommand.AppendLine(" (select a.nserialno ");
                        buildcommand.AppendLine("  from (select sum(tblclosingrate.nclosingrate * nquantity) as t, y.nserialno");
                        buildcommand.AppendLine("  from TBLCDSLINTERDEPOSITORY y,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" where y.nfirmnumber = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" and y.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and y.dexecutiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(" and y.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And y.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine("  group by y.nserialno ) a ");
                        buildcommand.AppendLine("  group by a.nserialno ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, "  having sum(a.t) > {0} ) ", vHighValue));
                        buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,  ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        buildcommand.AppendLine(" ' ' as CMAKER, ");
                        buildcommand.AppendLine(" ' ' as CCHECKER, ");
                        buildcommand.AppendLine(" ' ' as CRECHECKER, ");
                        buildcommand.AppendLine(" ' ' as CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        // 'ID-CDSL' marks history rows paired with the inter-depository section.
                        buildcommand.AppendLine(" 'ID-CDSL' AS CFILETYPE ");
                        buildcommand.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine("  And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine("  And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine("  And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // Mirror of the off-market history rule: nfeescode 17, or fee-code-0 rows
                        // of type 17, 18, ATM or ACT flagged D whose ccounterdp starts with IN.
                        // ctransactiontype is trimmed before the '-10' comparison here.
                        buildcommand.AppendLine("   and ((TBLCDSLTRNHISTORYNEW.nFeescode = 17) or (nfeescode = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'D' and substr(TBLCDSLTRNHISTORYNEW.ccounterdp,1,2)='IN'))  and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        // #isincode
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                        // Excludes history rows matched by tblcdsltempINSTREFINTERDP, with the
                        // same numeric-text requirement on the reference column.
                        buildcommand.AppendLine("  And not exists (select 'X' ");
                        buildcommand.AppendLine("  from tblcdsltempINSTREFINTERDP k ");
                        buildcommand.AppendLine("  where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno)  ");
                    }
                    // Sorts the whole union by DEXECUTIONDATE, CCLIENTBOID and CISINCODE. These
                    // names exist because every branch selects or aliases them, and the ORDER BY
                    // applies to the full UNION ALL, not only to its last branch.
                    if (buildcommand != null)
                        buildcommand.AppendLine(" Order By DEXECUTIONDATE, CCLIENTBOID, CISINCODE ");
                }
                #endregion
                #region After Closing
                // Same CTEs, sources and client filters, but every instruction row is tested on
                // its own value and there is no serial subquery. With vHighValue 500000, the
                // 300000 and 250000 legs of one serial both drop out here, while a single leg
                // worth 600000 is listed.
                if (vIsTransaction)
                {
                    // Plays the same separator role inside this shape's isindetails list as in the
                    // other shape.
                    bool llFlag = false;
                    // This CTE text is written a second time, independently of the other shape;
                    // the two must stay identical for both report shapes to value the same pair at
                    // the same rate.
                    buildcommand.AppendLine(" with clparameter as ");
                    buildcommand.AppendLine("  (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,                ");
                    buildcommand.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,              ");
                    buildcommand.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate              ");
                    buildcommand.AppendLine("     from TBLCDSLPARAMETER                                                          ");
                    // As before, the missing line break is covered by the leading spaces of the
                    // next fragment.
                    buildcommand.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0}), ", vFirmnumber);
                    buildcommand.AppendLine(" isindetails as                                                                 ");
                    buildcommand.AppendLine("  (select distinct instructions.cisincode,instructions.dexecutiondate           ");
                    buildcommand.AppendLine("     from (                                                                    ");
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        // ** Off-Market Tran.
                        buildcommand.AppendLine(" select TBLCDSLOFFMARKET.cisincode as cisincode,TBLCDSLOFFMARKET.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLOFFMARKET  ");
                        buildcommand.AppendFormat(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber);
                        buildcommand.AppendLine(string.Format("  and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLOFFMARKET.cisincode,TBLCDSLOFFMARKET.dexecutiondate ");
                        llFlag = true;
                    }
                    // ** On Market  NSDL
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        if (llFlag)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLONMARKET  ");
                        buildcommand.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=3 ", vFirmnumber);
                        buildcommand.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        llFlag = true;
                    }
                    // ** On Market  EPay
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        if (llFlag)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLONMARKET  ");
                        buildcommand.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=10 ", vFirmnumber);
                        buildcommand.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        llFlag = true;
                    }
                    // ** InterDepository
                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        if (llFlag)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine(" select TBLCDSLINTERDEPOSITORY.cisincode as cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate as dexecutiondate ");
                        buildcommand.AppendLine("  from TBLCDSLINTERDEPOSITORY  ");
                        buildcommand.AppendFormat(" where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0}   ", vFirmnumber);
                        buildcommand.AppendLine(string.Format("  and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format("  And TBLCDSLINTERDEPOSITORY.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(" group by TBLCDSLINTERDEPOSITORY.cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate ");
                        llFlag = true;
                    }

                    if (llFlag)
                        buildcommand.AppendLine(" union all ");
                    buildcommand.AppendLine(" select TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate as dexecutiondate ");
                    buildcommand.AppendLine("  from TBLCDSLTRNHISTORYNEW  ");
                    buildcommand.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0}   ", vFirmnumber);
                    buildcommand.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                    buildcommand.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    // History pairs are taken under the same valnum, sign and cincludetransaction
                    // rule as in the other shape.
                    buildcommand.AppendLine(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-')  and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                    buildcommand.AppendLine(" group by TBLCDSLTRNHISTORYNEW.cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate ) instructions), ");
                    llFlag = true;
                    // Gives each pair its closing rate; every report branch below joins to it on
                    // ISIN and date.
                    buildcommand.AppendLine("  tblclosingrate as ");
                    buildcommand.AppendLine(" (select isindetails.cisincode,isindetails.dexecutiondate, ");
                    buildcommand.AppendLine("         dpcdsl.newclosingrate(isindetails.cisincode, isindetails.dexecutiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate) ");
                    buildcommand.AppendLine("         .getrate() as nclosingrate ");
                    buildcommand.AppendLine("    from isindetails, clparameter) ");
                    // ** Off-Market AFTER Closing
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        // ** Off-Market Tran.
                        buildcommand.AppendLine("Select TBLCDSLOFFMARKET.Cslipno,decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1, 'Closer', to_char(TBLCDSLOFFMARKET.NSERIALNO)) as CSERIALNO, ");
                        buildcommand.AppendLine("TBLCDSLOFFMARKET.CCLIENTBOID,TBLCDSLCLMAST.cclientname as CCLIENTNAME, ");
                        buildcommand.AppendLine("TBLCDSLOFFMARKET.DEXECUTIONDATE,TBLCDSLOFFMARKET.CISINCODE, ");
                        buildcommand.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        buildcommand.AppendLine("   tblclosingrate.nclosingrate * TBLCDSLOFFMARKET.nquantity as nvalue, ");
                        buildcommand.AppendLine("TBLCDSLOFFMARKET.CMAKER, ");
                        buildcommand.AppendLine("TBLCDSLOFFMARKET.CCHECKER, ");
                        buildcommand.AppendLine("TBLCDSLOFFMARKET.CRECHECKER, ");
                        buildcommand.AppendLine("TBLCDSLOFFMARKET.CSTATUSFLAG As CSTATUS, tblcdslinsttrf.cdescription as ctranreason, TBLCDSLOFFMKTREM.cremarks as cremarks,");
                        buildcommand.AppendLine("'OFF' AS CFILETYPE ");
                        // Every table is joined inner except the reason and remark tables, which
                        // carry (+) below.
                        buildcommand.AppendLine("From TBLCDSLOFFMARKET, TBLCDSLISIN, TBLCDSLCLMAST,tblcdslinsttrf, TBLCDSLOFFMKTREM,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLOFFMARKET.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        // Rows with no reason or remark match are kept, with null reason and
                        // remarks.
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.ntransfercode = tblcdslinsttrf.ntransfercode(+)  ");
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLOFFMKTREM.nfirmnumber(+)    ");
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.cclientboid = TBLCDSLOFFMKTREM.cclientboid(+)    ");
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.NSERIALNO = TBLCDSLOFFMKTREM.NSERIALNO(+)        ");
                        buildcommand.AppendLine(" And TBLCDSLOFFMARKET.cslipno = TBLCDSLOFFMKTREM.cslipno(+)            ");
                        buildcommand.AppendLine(" and  TBLCDSLOFFMARKET.cisincode = tblclosingrate.cisincode  ");
                        buildcommand.AppendLine(" and TBLCDSLOFFMARKET.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // Per-row threshold: this row's own rate times quantity must be above
                        // vHighValue, with a strict greater-than and no grouping by serial.
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, "  and tblclosingrate.nclosingrate * nquantity >{0}", vHighValue));
                        buildcommand.AppendLine(" And nfiletype = 5 ");
                        buildcommand.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            // Restricts this select to the chosen ISIN; with no grouping, nothing
                            // else depends on it.
                            buildcommand.AppendLine(string.Format(" and TBLCDSLOFFMARKET.cisincode = '{0}' ", vIsincode));
                        }
                        // The history half of the off-market section, tagged 'OFF-CDSL'.
                        buildcommand.AppendLine(" Union all ");
                        buildcommand.AppendLine(" Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, ");
                        buildcommand.AppendLine("  TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname as CCLIENTNAME,TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE as CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        buildcommand.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        buildcommand.AppendLine("' ' as CMAKER, ");
                        buildcommand.AppendLine("' ' as CCHECKER, ");
                        buildcommand.AppendLine("' ' as CRECHECKER, ");
                        buildcommand.AppendLine("' ' As CSTATUS, ");
                        buildcommand.AppendLine("  ' ' as ctranreason, ");
                        buildcommand.AppendLine("  ' ' as cremarks,  ");
                        buildcommand.AppendLine("'OFF-CDSL' as CFileType ");
                        buildcommand.AppendLine("From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine("And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine("And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine("And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" and  TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode  ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // Same fee code and counter DP rule as the off-market history branch in
                        // the other shape, so a row lands in the same section in both report
                        // shapes.
                        buildcommand.AppendLine("and ((TBLCDSLTRNHISTORYNEW.nfeescode = 11 or TBLCDSLTRNHISTORYNEW.nfeescode = 13) or ");
                        buildcommand.AppendLine(" (nfeescode = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'D'  and substr(TBLCDSLTRNHISTORYNEW.ccounterdp,1,2)!='IN'))  and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        // Placing the exclusion before the date and client predicates changes
                        // nothing, since all predicates are ANDed.
                        buildcommand.AppendLine("And not exists ");
                        buildcommand.AppendLine("(select 'X' ");
                        buildcommand.AppendLine("    from tblcdsltempINSTREFOFFMKT k where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno)");

                        // The date range and shared filters follow the exclusion and restrict the
                        // history rows in the same way.
                        buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }

                    // ** On Market   NSDL AFTER Closing
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        // The separator follows the same vFiletype 0 rule as in the other shape.
                        if (vFiletype == 0)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine("Select TBLCDSLONMARKET.Cslipno,decode(sign(NSERIALNO), -1, 'Closer', to_char(NSERIALNO)) as CSERIALNO, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLONMARKET.DEXECUTIONDATE,TBLCDSLONMARKET.CISINCODE, ");
                        buildcommand.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME, NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLONMARKET.nquantity as nvalue, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CMAKER, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CCHECKER, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CRECHECKER, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CSTATUSFLAG As CSTATUS, ");
                        buildcommand.AppendLine(" ' ' as ctranreason, ");
                        buildcommand.AppendLine(" ' ' as cremarks, ");
                        buildcommand.AppendLine("'ON' AS CFILETYPE ");

                        buildcommand.AppendLine("From TBLCDSLONMARKET, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLONMARKET.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" And TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" and TBLCDSLONMARKET.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine(" and TBLCDSLONMARKET.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // Each on-market row must exceed vHighValue on its own.
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        buildcommand.AppendLine(" And NFILETYPE = 3 ");
                        buildcommand.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLONMARKET.cisincode = '{0}' ", vIsincode));
                        }
                        // The on-market history half, tagged 'ON-CDSL'.
                        buildcommand.AppendLine(" Union all ");
                        buildcommand.AppendLine("Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, ");
                        buildcommand.AppendLine("TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, ");
                        buildcommand.AppendLine("TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        buildcommand.AppendLine("' ' as CMAKER, ");
                        buildcommand.AppendLine("' ' as CCHECKER, ");
                        buildcommand.AppendLine("' ' as CRECHECKER, ");
                        buildcommand.AppendLine("' ' As CSTATUS, ");
                        buildcommand.AppendLine("' ' as ctranreason, ");
                        buildcommand.AppendLine(" ' ' as cremarks, ");
                        buildcommand.AppendLine("'ON-CDSL' AS CFILETYPE ");
                        buildcommand.AppendLine("From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        buildcommand.AppendLine(string.Format("Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine("and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine("and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate  ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity >  {0} ", vHighValue));
                        // nfeescode 9 and the '-10' exclusion sit in one parenthesised condition
                        // here; the result is the same as ANDing them separately.
                        buildcommand.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nFeescode = 9  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                        // Excludes history rows already covered by tblcdsltempINSTREFONMKT.
                        buildcommand.AppendLine(" And not exists ");
                        buildcommand.AppendLine("(select 'X' from tblcdsltempINSTREFONMKT k  where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno) ");
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }
                    // ** On Market  EPAY AFTER Closing
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        // Written only after an earlier branch when vFiletype is 0.
                        if (vFiletype == 0)
                            buildcommand.AppendLine(" union all ");
                        buildcommand.AppendLine("Select TBLCDSLONMARKET.Cslipno,decode(sign(NSERIALNO), -1, 'Closer', to_char(NSERIALNO)) as CSERIALNO,TBLCDSLONMARKET.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.DEXECUTIONDATE,TBLCDSLONMARKET.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLONMARKET.nquantity as nvalue, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CMAKER, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CCHECKER, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CRECHECKER, ");
                        buildcommand.AppendLine("TBLCDSLONMARKET.CSTATUSFLAG As CSTATUS, ");
                        buildcommand.AppendLine(" ' ' as ctranreason, ");
                        buildcommand.AppendLine(" ' ' as cremarks, ");
                        buildcommand.AppendLine("'EPA' AS CFILETYPE ");
                        buildcommand.AppendLine("From TBLCDSLONMARKET, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLONMARKET.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" And TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine("   and TBLCDSLONMARKET.cisincode = tblclosingrate.cisincode  ");
                        buildcommand.AppendLine("  and TBLCDSLONMARKET.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // Per-row threshold for early pay-in instruction rows.
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // nfiletype 10 keeps only early pay-in rows from TBLCDSLONMARKET.
                        buildcommand.AppendLine("And NFILETYPE = 10 ");
                        buildcommand.AppendLine(string.Format(" AND TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLONMARKET.cisincode = '{0}' ", vIsincode));
                        }
                        // The early pay-in history half, tagged 'EPA-CDSL'.
                        buildcommand.AppendLine("Union all ");
                        buildcommand.AppendLine("Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, ");
                        buildcommand.AppendLine("TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE, ");
                        buildcommand.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        buildcommand.AppendLine("' ' as CMAKER, ");
                        buildcommand.AppendLine("' ' as CCHECKER, ");
                        buildcommand.AppendLine("' ' as CRECHECKER, ");
                        buildcommand.AppendLine("' ' As CSTATUS, ");
                        buildcommand.AppendLine("' ' as ctranreason, ");
                        buildcommand.AppendLine("' ' as cremarks, ");
                        buildcommand.AppendLine("'EPA-CDSL' AS CFILETYPE ");
                        buildcommand.AppendLine("From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine("And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine("And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine("And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine("  and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, "  and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // Takes only history rows with nfeescode 23 that are not of
                        // ctransactiontype '-10'.
                        buildcommand.AppendLine("And nfeescode = 23  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        buildcommand.AppendLine("And not exists ");
                        // Excludes history rows found in tblcdsltempINSTREFEPAY.
                        buildcommand.AppendLine("(select 'X' from tblcdsltempINSTREFEPAY k where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno)");
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }
                    // ** Inter Depository AFTER Closing
                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        // The last branch, preceded by union all whenever all sources are
                        // requested.
                        if (vFiletype == 0)
                            buildcommand.AppendLine(" union all ");
                        // Serial display and column order match every other instruction select.
                        buildcommand.AppendLine("Select TBLCDSLINTERDEPOSITORY.Cslipno,decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO), -1, 'Closer', to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as CSERIALNO, ");
                        buildcommand.AppendLine("TBLCDSLINTERDEPOSITORY.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLINTERDEPOSITORY.DEXECUTIONDATE,TBLCDSLINTERDEPOSITORY.CISINCODE, ");
                        buildcommand.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        buildcommand.AppendLine("  tblclosingrate.nclosingrate * TBLCDSLINTERDEPOSITORY.nquantity as nvalue,  ");
                        buildcommand.AppendLine("TBLCDSLINTERDEPOSITORY.CMAKER, ");
                        buildcommand.AppendLine("TBLCDSLINTERDEPOSITORY.CCHECKER, ");
                        buildcommand.AppendLine("TBLCDSLINTERDEPOSITORY.CRECHECKER, ");
                        buildcommand.AppendLine("TBLCDSLINTERDEPOSITORY.CSTATUSFLAG As CSTATUS, ");
                        buildcommand.AppendLine(" tblcdslinsttrf.cdescription as ctranreason, ");
                        buildcommand.AppendLine(" TBLCDSLINTDPREM.cremarks as cremarks, ");
                        buildcommand.AppendLine("'ID' AS CFILETYPE ");
                        buildcommand.AppendLine(" From TBLCDSLINTERDEPOSITORY, TBLCDSLCLMAST, TBLCDSLISIN,tblcdslinsttrf,TBLCDSLINTDPREM,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLINTERDEPOSITORY.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine(" and TBLCDSLINTERDEPOSITORY.cisincode = tblclosingrate.cisincode   ");
                        buildcommand.AppendLine(" and TBLCDSLINTERDEPOSITORY.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // Per-row threshold for inter-depository rows.
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity  >  {0} ", vHighValue));
                        // Outer joins for reason and remarks, keyed the same way as in the other
                        // shape.
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.ntransfercode = tblcdslinsttrf.ntransfercode(+) ");
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLINTDPREM.nfirmnumber(+)    ");
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLINTDPREM.cclientboid(+)    ");
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.NSERIALNO = TBLCDSLINTDPREM.NSERIALNO(+)        ");
                        buildcommand.AppendLine(" And TBLCDSLINTERDEPOSITORY.cslipno = TBLCDSLINTDPREM.cslipno(+)            ");
                        buildcommand.AppendLine(" And NFILETYPE = 4 ");
                        buildcommand.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLINTERDEPOSITORY.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.cisincode = '{0}' ", vIsincode));
                        }
                        // The inter-depository history half, tagged 'ID-CDSL'.
                        buildcommand.AppendLine(" Union all ");
                        buildcommand.AppendLine(" Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        buildcommand.AppendLine("TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, TBLCDSLTRNHISTORYNEW.CISINCODE,  TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        buildcommand.AppendLine(" NQUANTITY, ");
                        buildcommand.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        buildcommand.AppendLine("' ' as CMAKER, ");
                        buildcommand.AppendLine("' ' as CCHECKER, ");
                        buildcommand.AppendLine("' ' as CRECHECKER, ");
                        buildcommand.AppendLine("' ' as CSTATUS, ");
                        buildcommand.AppendLine("' ' as ctranreason, ");
                        buildcommand.AppendLine("' ' as cremarks,  ");
                        buildcommand.AppendLine("'ID-CDSL' AS CFILETYPE ");
                        buildcommand.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN ,tblclosingrate ");
                        buildcommand.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        buildcommand.AppendLine("  And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        buildcommand.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        buildcommand.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        buildcommand.AppendLine("  and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        buildcommand.AppendLine(string.Format(CultureInfo.InvariantCulture, " and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue));
                        // Same fee code and IN-prefix rule as the inter-depository history branch
                        // in the other shape.
                        buildcommand.AppendLine(" and ((TBLCDSLTRNHISTORYNEW.nfeescode = 17) or (nfeescode = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'D' and substr(TBLCDSLTRNHISTORYNEW.ccounterdp,1,2)='IN'))  and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        // Excludes history rows found in tblcdsltempINSTREFINTERDP.
                        buildcommand.AppendLine(" And not exists ");
                        buildcommand.AppendLine("(select 'X'   from tblcdsltempINSTREFINTERDP k  where to_number(k.cinstructionreferenceno) = TBLCDSLTRNHISTORYNEW.ncdsltransactionno) ");
                        buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        buildcommand.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!string.IsNullOrWhiteSpace(Condition))
                        {
                            buildcommand.AppendLine(string.Format("{0}", Condition));
                        }
                        if (!string.IsNullOrWhiteSpace(vIsincode))
                        {
                            buildcommand.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }
                    // Final sort over the whole UNION ALL, by the same three result columns as in
                    // the other shape.
                    if (buildcommand != null)
                        buildcommand.AppendLine(" Order By DEXECUTIONDATE, CCLIENTBOID, CISINCODE ");
                }
                #endregion

                #endregion

                // The status is set before the query runs; if ExecuteDataTable throws, the catch
                // block replaces it.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    // With lbReturnError, the full SQL text follows a line break, so the caller
                    // can inspect exactly what was run.
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + buildcommand.ToString();
                }

                // Converts the builder to one string and returns ExecuteDataTable's table
                // unchanged; no rows are filtered or reshaped in C#.
                return ExecuteDataTable(buildcommand.ToString());
            }
            catch (Exception ex)
            {
                // Records the exception's stack trace, not its message. Because lcErrorMessage is
                // a ref parameter, the caller keeps this text even though the exception
                // propagates.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // Appends the query as far as it was built, which is the full text when the
                    // failure came from ExecuteDataTable.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + buildcommand.ToString();
                }
                // throw; rethrows the same exception with its original stack, so the caller gets
                // both the exception and the status text.
                throw;
            }
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' literal: O'NEIL becomes
        /// O''NEIL, which Oracle reads back as O'NEIL.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // null is returned unchanged, so callers can pass optional values without checking
            // them first.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma list into the inside of a quoted IN list. Example: 1201, '1202' ,D'SA
        /// gives 1201','1202','D''SA, which the caller wraps to form ('1201','1202','D''SA').
        /// </summary>
        private static string EscapeSqlList(string value)
        {
            // Split throws on a null value, so the caller calls this only for non-blank text.
            string[] items = value.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                // The trim order matters: for ' A ' surrounded by spaces, the first Trim exposes
                // the quotes, Trim('\'') strips them, and the last Trim removes the inner spaces
                // to leave A. Only then are any remaining inner quotes doubled.
                items[i] = EscapeSql(items[i].Trim().Trim('\'').Trim());
            }
            // Puts ',' between items; the opening and closing quote come from the caller's format
            // string, so the result only forms valid literals inside that wrapper.
            return string.Join("','", items);
        }
    }
}
