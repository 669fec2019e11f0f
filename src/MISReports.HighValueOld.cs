/*
 * Builds one Oracle SQL statement as text in a StringBuilder, runs it through ExecuteDataTable and
 * returns a DataTable of instruction and transaction-history rows whose closing-rate value exceeds
 * a threshold. The statement opens with three CTEs. clparameter reads the firm's rate flags,
 * isindetails gathers every distinct ISIN and date pair the chosen sources touch, and
 * tblclosingrate prices each pair once. Every later branch inner-joins tblclosingrate for its
 * value. vFiletype picks which source branches are emitted and joined with union all.
 * vIsTransaction picks whether the threshold applies to a serial-number total or to each row. The
 * client filter is built once and reused in every branch.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using Ionic.Zip;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {

        /// <summary>
        /// Turns a comma-separated client list into the inside of a quoted SQL IN list. Each entry
        /// is trimmed of spaces, then of surrounding single quotes, then of spaces again, and any
        /// quote left inside is doubled. Blank entries are dropped and the rest are joined with ','
        /// so the caller only has to wrap the result in ('...'). A list holding only commas and
        /// spaces yields an empty string.
        /// </summary>
        private static string FormatHighValueClientList(string vClientList)
        {
            // For input " A1 , 'B2',, C'3 " the pieces become A1, B2, a blank entry that is
            // dropped, and C''3. The join gives A1','B2','C''3, and the caller's in ('{0}')
            // becomes in ('A1','B2','C''3').
            return string.Join("','", vClientList.Split(',')
                .Select(s => s.Trim().Trim('\'').Trim().Replace("'", "''"))
                .Where(s => s.Length > 0));
        }

        /// <summary>
        /// Returns the report rows for one firm and date range. vFiletype 0 emits every source
        /// branch, while 5, 3, 10, 4 and 23 each emit one. With vIsTransaction false, instruction
        /// rows are kept when their serial number's total value over the range exceeds vHighValue;
        /// with true, each row is kept when its own value exceeds it. vAlpha, vCode and vNone
        /// switch on the name range, the ID range and the client list. lcErrorMessage is set to
        /// "OK" or to error text, and lbReturnError adds the generated SQL to it.
        /// </summary>
        public DataTable GetDataForHighValueold(long vFirmnumber, int vFiletype, bool vIsTransaction, double vHighValue, DateTime vFromdate, DateTime vTodate
            , String vBranch, bool vAlpha, String vClientNameFrom, String vClientNameTo, bool vCode, String vClientIdFrom, String vClientIdTo
            , bool vNone, String vUdsClient, String vIsincode, ref String lcErrorMessage, bool lbReturnError = false)
        {
            // Collects the client-master conditions once. Each condition begins with " and " so it
            // can be appended after any branch's WHERE clause. The conditions refer to
            // TBLCDSLCLMAST by its table name, which is why every branch, instruction or history,
            // joins that table without an alias.
            String vFilter = string.Empty;
            // One builder holds the whole statement. Both modes append to it and the catch block
            // reads it back, so whatever text was built before a failure is what gets reported.
            StringBuilder vSB = new StringBuilder();

            try
            {
                // Doubles each single quote in the text inputs before they are placed inside '...'
                // literals, so a value such as AB'C is emitted as 'AB''C' and stays one literal.
                // The null-conditional operator leaves a null input null, and the
                // IsNullOrWhiteSpace checks below then skip that filter. vUdsClient is not escaped
                // here because FormatHighValueClientList doubles quotes per entry.
                vBranch = vBranch?.Replace("'", "''");
                vClientNameFrom = vClientNameFrom?.Replace("'", "''");
                vClientNameTo = vClientNameTo?.Replace("'", "''");
                vClientIdFrom = vClientIdFrom?.Replace("'", "''");
                vClientIdTo = vClientIdTo?.Replace("'", "''");
                vIsincode = vIsincode?.Replace("'", "''");

                // A null or blank branch adds no condition, so clients of every branch of the firm
                // are included.
                if (!String.IsNullOrWhiteSpace(vBranch))
                {
                    vFilter += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}'  ", vBranch);
                }

                // The name range applies only when vAlpha is true and both bounds are non-blank; a
                // single bound on its own is ignored. Oracle compares the strings, so the bounds
                // are inclusive but do not act as prefixes. With 'A' to 'C', a name 'BETA' is
                // kept, while 'CAPITAL' sorts after 'C' and is left out.
                if (!String.IsNullOrWhiteSpace(vClientNameFrom) && !String.IsNullOrWhiteSpace(vClientNameTo) && vAlpha == true)
                {
                    vFilter += string.Format(" and (TBLCDSLCLMAST.cclientname >= '{0}' and TBLCDSLCLMAST.cclientname <= '{1}' ) ", vClientNameFrom, vClientNameTo);
                }

                // The ID range follows the same rule with vCode: both bounds are needed and
                // cclientboid is compared inclusively as a string. IDs of different lengths are
                // therefore compared character by character, not numerically.
                if (!String.IsNullOrWhiteSpace(vClientIdFrom) && !String.IsNullOrWhiteSpace(vClientIdTo) && vCode == true)
                {
                    vFilter += string.Format(" and (TBLCDSLCLMAST.cclientboid >= '{0}' and TBLCDSLCLMAST.cclientboid <= '{1}' ) ", vClientIdFrom, vClientIdTo);
                }

                // The explicit client list applies only when vNone is true and the list is
                // non-blank. FormatHighValueClientList supplies the quoted items and this format
                // wraps them as in ('...'). The three client filters are independent, so when
                // several flags are true all their conditions are ANDed together.
                if (!String.IsNullOrWhiteSpace(vUdsClient) && vNone == true)
                {
                    vFilter += string.Format(" and (TBLCDSLCLMAST.cclientboid in ('{0}' ) ) ", FormatHighValueClientList(vUdsClient));
                }


                // Aggregate mode. Instruction rows are kept when the total value of all rows
                // sharing their serial number in the date range exceeds vHighValue. History rows
                // are still compared one by one. Both modes build the same CTE header first.
                if (vIsTransaction == false)
                {
                    // Tracks whether a SELECT has already been written inside the isindetails
                    // derived table. This places union all only between SELECTs and never before
                    // the first one.
                    Boolean IsUnion = false;

                    // clparameter reads the firm's two flags that are passed to the closing-rate
                    // function, defaulting each to 'Y' when the column is null. If the parameter
                    // table has no row for the firm, clparameter is empty. The cross join in
                    // tblclosingrate then yields no rows, and every branch, which inner-joins
                    // tblclosingrate, returns nothing.
                    vSB.AppendLine(" with clparameter as ");
                    vSB.AppendLine("  (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,                ");
                    vSB.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,              ");
                    vSB.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate              ");
                    vSB.AppendLine("     from TBLCDSLPARAMETER                                                          ");
                    // AppendFormat adds no line break. The SQL therefore relies on the trailing
                    // "), " here and on the next fragment's leading space to keep tokens apart.
                    // The same holds wherever AppendFormat is followed by AppendLine below, and
                    // removing those spaces would run words together.
                    vSB.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0}), ", vFirmnumber);
                    // isindetails lists each distinct ISIN and date pair found in the selected
                    // instruction tables and in transaction history, so the closing-rate function
                    // is called once per pair instead of once per row. The group by inside each
                    // source collapses duplicates within one table, and distinct removes pairs
                    // repeated across tables.
                    vSB.AppendLine(" isindetails as                                                                 ");
                    vSB.AppendLine("  (select distinct instructions.cisincode,instructions.dexecutiondate           ");
                    vSB.AppendLine("     from (                                                                    ");

                    // The off-market instruction table contributes pairs when vFiletype is 5 or 0.
                    // It is always written first, so it never needs a leading union all.
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        //Off Market 
                        vSB.AppendLine(" select TBLCDSLOFFMARKET.cisincode as cisincode,TBLCDSLOFFMARKET.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLOFFMARKET  ");
                        vSB.AppendFormat(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber);
                        // Dates are written as dd/MM/yyyy text and parsed back by TO_DATE with the
                        // matching mask, so both bounds fall at midnight of their day. The same
                        // pattern is repeated in every date range below.
                        vSB.AppendLine(string.Format("  and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLOFFMARKET.cisincode,TBLCDSLOFFMARKET.dexecutiondate ");
                        IsUnion = true;
                    }

                    // On-market rows with nfiletype 3 contribute pairs when vFiletype is 3 or 0.
                    // union all is prefixed only if the off-market SELECT was already written.
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        if (IsUnion)
                        {
                            vSB.AppendLine(" union all ");
                        }
                        vSB.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLONMARKET  ");
                        vSB.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=3 ", vFirmnumber);
                        vSB.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        IsUnion = true;
                    }

                    // The same on-market table is read again with nfiletype 10 when vFiletype is
                    // 10 or 0. The two on-market SELECTs stay separate because each one filters a
                    // different nfiletype.
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        if (IsUnion)
                        {
                            vSB.AppendLine(" union all ");
                        }
                        vSB.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLONMARKET  ");
                        vSB.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=10 ", vFirmnumber);
                        vSB.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        IsUnion = true;
                    }


                    // The inter-depository table contributes pairs when vFiletype is 4 or 0. No
                    // nfiletype condition is applied here, so its pairs cover every
                    // inter-depository row of the firm in the range.
                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        //ID
                        if (IsUnion)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine(" select TBLCDSLINTERDEPOSITORY.cisincode as cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLINTERDEPOSITORY  ");
                        vSB.AppendFormat(" where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0}   ", vFirmnumber);
                        vSB.AppendLine(string.Format("  and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLINTERDEPOSITORY.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLINTERDEPOSITORY.cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate ");
                        IsUnion = true;
                    }

                    // Transaction history always contributes pairs, whatever vFiletype is, because
                    // every history branch below joins tblclosingrate on its transaction date. For
                    // vFiletype 23 it is the only source. When no instruction SELECT came before
                    // it, IsUnion is false and no union all is written.
                    if (IsUnion)
                    {
                        vSB.AppendLine(" union all ");
                    }
                    vSB.AppendLine(" select TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate as dexecutiondate ");
                    vSB.AppendLine("  from TBLCDSLTRNHISTORYNEW  ");
                    vSB.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0}   ", vFirmnumber);
                    vSB.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                    vSB.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    // Only history rows that pass three tests supply pairs: dpcdsl.valnum of
                    // ctransactiontype is zero or more (null counted as 0), the type does not
                    // start with '-', and cincludetransaction is 'Y'. A history row left out here
                    // has no matching tblclosingrate row. It therefore cannot appear in any
                    // history branch, even if its fee code matches.
                    vSB.AppendLine(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                    // The closing parenthesis ends the instructions derived table and the
                    // isindetails CTE. The trailing comma lets tblclosingrate follow as the next
                    // CTE.
                    vSB.AppendLine(" group by TBLCDSLTRNHISTORYNEW.cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate ) instructions), ");
                    IsUnion = true;

                    // tblclosingrate cross-joins every ISIN and date pair with clparameter and
                    // calls dpcdsl.newclosingrate with the pair and both flags. It takes getrate()
                    // of the result as nclosingrate. Every value column and threshold below
                    // multiplies this rate by a quantity.
                    vSB.AppendLine("  tblclosingrate as ");
                    vSB.AppendLine(" (select isindetails.cisincode,isindetails.dexecutiondate, ");
                    vSB.AppendLine("         dpcdsl.newclosingrate(isindetails.cisincode, isindetails.dexecutiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate) ");
                    vSB.AppendLine("         .getrate() as nclosingrate ");
                    vSB.AppendLine("    from isindetails, clparameter) ");

                    // Main SELECT for the off-market file type. It is the first branch that can be
                    // written, so it carries no leading union all. Later branches add one only
                    // when vFiletype is 0, which is exactly when this branch is present.
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        // A negative serial number is shown as the text 'Closer' and any other is
                        // converted to text: -3 gives 'Closer' and 12 gives '12'. CSERIALNO is
                        // therefore always a string, and the history branches return text too,
                        // which keeps the union column types matching.
                        vSB.AppendLine("Select j.cslipno,decode(sign(j.NSERIALNO), -1, 'Closer', to_char(j.NSERIALNO)) as CSERIALNO, ");
                        vSB.AppendLine("j.CCLIENTBOID, TBLCDSLCLMAST.cclientname as CCLIENTNAME, ");
                        vSB.AppendLine("j.DEXECUTIONDATE,j.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        vSB.AppendLine("j.NQUANTITY, ");
                        // The value is the pair's closing rate times this row's quantity; a rate
                        // of 250.5 and quantity 400 give 100200. In this mode the value is shown
                        // per row, but whether the row is included is decided by its serial total
                        // below.
                        vSB.AppendLine(" tblclosingrate.nclosingrate * j.nquantity as nvalue, ");
                        vSB.AppendLine("j.CMAKER,j.CCHECKER,j.CRECHECKER, ");
                        vSB.AppendLine("j.CSTATUSFLAG As CSTATUS,tblcdslinsttrf.cdescription as ctranreason,TBLCDSLOFFMKTREM.cremarks as cremarks, 'OFF' AS CFILETYPE ");
                        // The client master and ISIN master are inner-joined, so an instruction
                        // without a client or ISIN master row is dropped. The transfer-reason and
                        // remarks tables are outer-joined with (+), so an absent reason or remark
                        // only leaves ctranreason or cremarks null.
                        vSB.AppendLine(" From TBLCDSLOFFMARKET j, TBLCDSLISIN, TBLCDSLCLMAST,tblcdslinsttrf,TBLCDSLOFFMKTREM,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where j.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine("  And j.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine("  And j.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine("  And j.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine("  And j.ntransfercode = tblcdslinsttrf.ntransfercode(+) ");
                        // A remark matches only on firm, client, serial and slip together. If
                        // several remark rows match all four, the instruction row is repeated once
                        // per remark.
                        vSB.AppendLine("  And j.nfirmnumber = TBLCDSLOFFMKTREM.nfirmnumber(+) ");
                        vSB.AppendLine("  And j.cclientboid = TBLCDSLOFFMKTREM.cclientboid(+) ");
                        vSB.AppendLine("  And j.NSERIALNO = TBLCDSLOFFMKTREM.NSERIALNO(+) ");
                        vSB.AppendLine("  And j.cslipno = TBLCDSLOFFMKTREM.cslipno(+) ");
                        vSB.AppendLine("  and nfiletype = 5 ");
                        vSB.AppendLine(string.Format("  and j.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And j.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Joining on both ISIN and execution date picks that day's rate. A row
                        // whose pair has no rate row is dropped, and a null rate makes nvalue
                        // null.
                        vSB.AppendLine(" and j.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and j.dexecutiondate = tblclosingrate.dexecutiondate ");
                   
                        // vFilter's conditions on TBLCDSLCLMAST narrow this branch to the
                        // requested clients. It is re-appended in every branch because the SELECTs
                        // joined by union all do not share WHERE clauses.
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        // The ISIN filter is added per branch rather than through vFilter because
                        // each branch names cisincode through its own alias or table.
                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and j.cisincode = '{0}' ", vIsincode));
                        }


                        // The subquery is not correlated with j. It finds, over every off-market
                        // row of the firm in the date range, the serial numbers whose summed value
                        // exceeds vHighValue, and j is kept when its serial is among them. For
                        // example, with vHighValue 10000, a serial with one line worth 5000 and
                        // another worth 6000 totals 11000, so both lines appear even though
                        // neither passes alone.
                        vSB.AppendLine("  and j.nserialno in ");
                        vSB.AppendLine("   (select a.nserialno   ");
                        vSB.AppendLine("   from (select sum(tblclosingrate.nclosingrate * nquantity) as t, l.nserialno ");
                        vSB.AppendLine("  from TBLCDSLOFFMARKET l,tblclosingrate ");
                        // The subquery applies neither vFilter, vIsincode nor an nfiletype
                        // condition. A serial's total therefore counts every client and ISIN
                        // carrying that serial, while only the rows passing the outer filters are
                        // listed.
                        vSB.AppendLine(string.Format(" where l.nfirmnumber = {0} ", vFirmnumber));

                        vSB.AppendLine(" and l.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and l.dexecutiondate = tblclosingrate.dexecutiondate ");

                        vSB.AppendLine(string.Format(" and l.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And l.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // The inner query already sums per serial. The outer group by a.nserialno
                        // regroups the same serials, so sum(a.t) equals the inner total that the
                        // having clause tests.
                        vSB.AppendLine("     group by l.nserialno ) a ");
                        vSB.AppendLine("   group by a.nserialno ");
                        // The comparison is strict, so a serial totalling exactly vHighValue is
                        // excluded. The closing parenthesis ends the IN subquery.
                        vSB.AppendLine(string.Format("  having sum(a.t) > {0} ) ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        // Off-market history rows follow as a second SELECT in the same branch.
                        // They carry the same sixteen columns, with blanks in place of maker,
                        // checker, status, reason and remarks, and the label 'OFF-CDSL' to tell
                        // them apart from instruction rows.
                        vSB.AppendLine(" Union all ");
                        // A null history serial number is shown as '0', not 'Closer', since only
                        // the instruction branches apply the sign test.
                        vSB.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno, to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as cSERIALNO, ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname as CCLIENTNAME, ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE as CISINCODE, ");
                        vSB.AppendLine(" TBLCDSLISIN.cisinshortname As CCOMPANYNAME,TBLCDSLTRNHISTORYNEW.NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        vSB.AppendLine(" ' ' as CMAKER, ");
                        vSB.AppendLine(" ' ' as CCHECKER,  ");
                        vSB.AppendLine(" ' ' as CRECHECKER, ");
                        vSB.AppendLine(" ' ' As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        vSB.AppendLine(" 'OFF-CDSL' as CFileType ");
                        vSB.AppendLine("   From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        vSB.AppendLine(string.Format("  Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine("    And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine("    And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine("    And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");

                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        // History rows are never grouped by serial. Each row's own value must
                        // exceed vHighValue, even in this aggregate mode.
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        // A history row qualifies when its fee code is 11 or 13, or when its fee
                        // code is 0, its transaction type is '17', '18', 'ATM' or 'ACT', and cdrcr
                        // is 'D'. The outer parentheses stop this OR from detaching the other
                        // WHERE conditions.
                        vSB.AppendLine("    and ((TBLCDSLTRNHISTORYNEW.nFeescode = 11 or TBLCDSLTRNHISTORYNEW.nFeescode = 13) or  (nfeescode = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'D')) ");
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                        // Skips history rows already listed through an off-market instruction. A
                        // history row is dropped when an off-market row of the same firm, client
                        // and ISIN, whose non-null reference number equals ncdsltransactionno,
                        // executed within the date range. Only instructions inside the range are
                        // checked, so a match executed outside it does not hide the history row.
                        vSB.AppendLine("    And not exists ");
                        vSB.AppendLine("  (select 'X' ");
                        vSB.AppendLine("  from TBLCDSLOFFMARKET k ");
                        vSB.AppendLine("  where TBLCDSLTRNHISTORYNEW.ncdsltransactionno = k.cinstructionreferenceno ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = k.nfirmnumber ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cclientboid = k.cclientboid  ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = k.cisincode ");
                        vSB.AppendLine(string.Format(" and k.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine("  and k.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format("  and k.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And k.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy')) ", vTodate.ToString("dd/MM/yyyy")));
                        // These date bounds belong to the outer history query, not to the NOT
                        // EXISTS subquery, which the parenthesis after its own upper bound has
                        // already closed.
                        vSB.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));

                    }

                    // On-market branch for nfiletype 3. union all is written only when vFiletype
                    // is 0, because the off-market branch then already precedes it. For vFiletype
                    // 3 this branch starts the main query.
                    if (vFiletype == 3 || vFiletype==0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        // Column order and count must stay the same in every union branch. union
                        // all matches columns by position, and the result's column names come from
                        // the first branch written.
                        vSB.AppendLine("Select m.cslipno,decode(sign(m.NSERIALNO), -1, 'Closer', to_char(m.NSERIALNO)) as CSERIALNO, m.CCLIENTBOID, TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        vSB.AppendLine("m.DEXECUTIONDATE,m.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * m.nquantity as nvalue, ");
                        vSB.AppendLine("m.CMAKER, ");
                        vSB.AppendLine("m.CCHECKER, ");
                        vSB.AppendLine("m.CRECHECKER, ");
                        // On-market rows have no reason or remark source, so single-space text
                        // stands in for both columns.
                        vSB.AppendLine("m.CSTATUSFLAG As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        vSB.AppendLine("'ON' AS CFILETYPE ");

                        vSB.AppendLine(" From TBLCDSLONMARKET m, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where m.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine("  And m.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine("  And m.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine("  And m.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine("  and NFILETYPE = 3 ");
                        vSB.AppendLine(string.Format("  And m.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And m.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" and m.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and m.dexecutiondate = tblclosingrate.dexecutiondate ");
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and m.cisincode = '{0}' ", vIsincode));
                        }
                        // As in the off-market branch, serial totals come from an uncorrelated
                        // subquery over the on-market table for the firm and range. It has no
                        // nfiletype condition, so rows of both on-market file types that share a
                        // serial add to one total.
                        vSB.AppendLine("  and m.nserialno in ");
                        vSB.AppendLine("  (select a.nserialno   ");
                        vSB.AppendLine("  from (select sum(tblclosingrate.nclosingrate * nquantity) as t , ");
                        vSB.AppendLine("  w.nserialno ");
                        vSB.AppendLine("  from TBLCDSLONMARKET w ,tblclosingrate ");
                        vSB.AppendLine(string.Format("   where w.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine(" and w.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and w.dexecutiondate = tblclosingrate.dexecutiondate ");
                        vSB.AppendLine(string.Format("   and w.dexecutiondate >=TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("   And w.dexecutiondate <=TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine("   group by w.nserialno ) a ");
                        vSB.AppendLine("   group by a.nserialno ");
                        vSB.AppendLine(string.Format("   having sum(a.t) > {0}) ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        // On-market history rows are those with fee code 9, each tested against
                        // vHighValue on its own.
                        vSB.AppendLine(" Union all ");
                        vSB.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        vSB.AppendLine(" NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        vSB.AppendLine(" ' ' as CMAKER, ");
                        vSB.AppendLine(" ' ' as CCHECKER, ");
                        vSB.AppendLine(" ' ' as CRECHECKER, ");
                        vSB.AppendLine(" ' ' As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        vSB.AppendLine(" 'ON-CDSL' AS CFILETYPE ");
                        vSB.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nFeescode = 9) ");
                        // History rows matching an on-market instruction are left out: same firm,
                        // client and ISIN, a non-null reference number equal to
                        // ncdsltransactionno, and execution within the range. An instruction of
                        // either on-market file type counts, since this subquery has no nfiletype
                        // condition.
                        vSB.AppendLine(" And not exists ");
                        vSB.AppendLine(" (select 'X' ");
                        vSB.AppendLine("  from TBLCDSLONMARKET ");
                        vSB.AppendLine("  where TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  TBLCDSLONMARKET.cinstructionreferenceno ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLONMARKET.cclientboid ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLONMARKET.cisincode ");
                        vSB.AppendLine(string.Format("  and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine("  and TBLCDSLONMARKET.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy')) ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Here the client and ISIN filters come after the date bounds rather than
                        // before NOT EXISTS. The position does not change the result because all
                        // the conditions are ANDed.
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }


                    // Branch for on-market rows with nfiletype 10, labelled 'EPA'. union all
                    // follows the same rule as in the other branches after the first.
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine(" Select n.cslipno,decode(sign(n.NSERIALNO), -1, 'Closer', to_char(n.NSERIALNO)) as CSERIALNO,n.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,n.DEXECUTIONDATE, ");
                        vSB.AppendLine(" n.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * n.nquantity as nvalue, ");
                        vSB.AppendLine(" n.CMAKER, ");
                        vSB.AppendLine(" n.CCHECKER, ");
                        vSB.AppendLine(" n.CRECHECKER, ");
                        vSB.AppendLine(" n.CSTATUSFLAG As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        vSB.AppendLine(" 'EPA' AS CFILETYPE ");
                        vSB.AppendLine(" From TBLCDSLONMARKET n, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");

                        vSB.AppendLine(string.Format(" Where n.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And n.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And n.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" And n.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" and NFILETYPE = 10 ");
                        vSB.AppendLine(string.Format(" And n.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And n.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" and n.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and n.dexecutiondate = tblclosingrate.dexecutiondate ");
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and n.cisincode = '{0}' ", vIsincode));
                        }

                        // Serial totals again come from the whole on-market table without an
                        // nfiletype condition, so a serial's total may include nfiletype 3 rows as
                        // well.
                        vSB.AppendLine(" and n.nserialno in ");
                        vSB.AppendLine(" (select a.nserialno ");
                        vSB.AppendLine(" from (select sum(tblclosingrate.nclosingrate * nquantity) as t, ");
                        vSB.AppendLine(" s.nserialno  from TBLCDSLONMARKET s,tblclosingrate ");
                        vSB.AppendLine(string.Format(" where s.nfirmnumber = {0} ", vFirmnumber));

                        vSB.AppendLine(" and s.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and s.dexecutiondate = tblclosingrate.dexecutiondate ");

                        vSB.AppendLine(string.Format(" and s.dexecutiondate >=TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And s.dexecutiondate <=TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by s.nserialno) a ");
                        vSB.AppendLine(" group by a.nserialno ");
                        vSB.AppendLine(string.Format(" having sum(a.t) > {0} ) ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" Union all ");
                        vSB.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        vSB.AppendLine(" NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        vSB.AppendLine(" ' ' as CMAKER, ");
                        vSB.AppendLine(" ' ' as CCHECKER, ");
                        vSB.AppendLine(" ' ' as CRECHECKER, ");
                        vSB.AppendLine(" ' ' As CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        vSB.AppendLine(" 'EPA-CDSL' AS CFILETYPE ");
                        vSB.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        // History rows with fee code 23 make up the 'EPA-CDSL' part, each checked
                        // against vHighValue by its own value.
                        vSB.AppendLine(" And nfeescode = 23 ");

                        // The NOT EXISTS test looks for a matching on-market instruction of any
                        // nfiletype, using the same four matching columns as the other history
                        // branches.
                        vSB.AppendLine(" And not exists (select 'X' ");
                        vSB.AppendLine(" from TBLCDSLONMARKET where TBLCDSLTRNHISTORYNEW.ncdsltransactionno = TBLCDSLONMARKET.cinstructionreferenceno and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLONMARKET.cclientboid and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLONMARKET.cisincode ");
                        vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine(" and TBLCDSLONMARKET.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')   ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy'))   ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate >=TO_DATE('{0}','dd/mm/yyyy')   ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <=TO_DATE('{0}','dd/mm/yyyy')   ", vTodate.ToString("dd/MM/yyyy")));

                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }
                    // Inter-depository branch, labelled 'ID'. Like the off-market branch, it
                    // outer-joins a transfer-reason table and its own remarks table, so these rows
                    // can carry ctranreason and cremarks.
                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine(" Select f.cslipno,decode(sign(f.NSERIALNO), -1, 'Closer', to_char(f.NSERIALNO)) as CSERIALNO, f.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,f.DEXECUTIONDATE, ");
                        vSB.AppendLine(" f.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,f.NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * f.nquantity as nvalue, ");
                        vSB.AppendLine(" f.CMAKER, ");
                        vSB.AppendLine(" f.CCHECKER, ");
                        vSB.AppendLine(" f.CRECHECKER, ");
                        vSB.AppendLine(" f.CSTATUSFLAG As CSTATUS,tblcdslinsttrf.cdescription as ctranreason,TBLCDSLINTDPREM.cremarks as cremarks, ");
                        vSB.AppendLine(" 'ID' AS CFILETYPE ");
                        // TBLCDSLINTDPREM serves these rows as TBLCDSLOFFMKTREM serves off-market
                        // rows, matched on firm, client, serial and slip. An absent remark leaves
                        // cremarks null rather than dropping the row.
                        vSB.AppendLine(" From TBLCDSLINTERDEPOSITORY f, TBLCDSLCLMAST, TBLCDSLISIN,tblcdslinsttrf,TBLCDSLINTDPREM,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where f.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And f.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And f.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" And f.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine("  And f.ntransfercode = tblcdslinsttrf.ntransfercode(+) ");
                        vSB.AppendLine("  And f.nfirmnumber = TBLCDSLINTDPREM.nfirmnumber(+) ");
                        vSB.AppendLine("  And f.cclientboid = TBLCDSLINTDPREM.cclientboid(+) ");
                        vSB.AppendLine("  And f.NSERIALNO = TBLCDSLINTDPREM.NSERIALNO(+) ");
                        vSB.AppendLine("  And f.cslipno = TBLCDSLINTDPREM.cslipno(+) ");

                        vSB.AppendLine(" And NFILETYPE = 4 ");
                        vSB.AppendLine(string.Format(" and f.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And f.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" and f.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and f.dexecutiondate = tblclosingrate.dexecutiondate ");
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and f.cisincode = '{0}' ", vIsincode));
                        }
                        // Serial totals are summed over every inter-depository row of the firm in
                        // the range, without the NFILETYPE 4 condition that the outer query
                        // applies.
                        vSB.AppendLine(" and f.nserialno in ");
                        vSB.AppendLine(" (select a.nserialno ");
                        vSB.AppendLine("  from (select sum(tblclosingrate.nclosingrate * nquantity) as t, y.nserialno");
                        vSB.AppendLine("  from TBLCDSLINTERDEPOSITORY y,tblclosingrate ");
                        vSB.AppendLine(string.Format(" where y.nfirmnumber = {0} ", vFirmnumber));

                        vSB.AppendLine(" and y.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and y.dexecutiondate = tblclosingrate.dexecutiondate ");

                        vSB.AppendLine(string.Format(" and y.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And y.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine("  group by y.nserialno ) a ");
                        vSB.AppendLine("  group by a.nserialno ");
                        vSB.AppendLine(string.Format("  having sum(a.t) > {0} ) ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" union all ");
                        vSB.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,  ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        vSB.AppendLine(" ' ' as CMAKER, ");
                        vSB.AppendLine(" ' ' as CCHECKER, ");
                        vSB.AppendLine(" ' ' as CRECHECKER, ");
                        vSB.AppendLine(" ' ' as CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        vSB.AppendLine(" 'ID-CDSL' AS CFILETYPE ");
                        vSB.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine("  And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine("  And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine("  And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");

                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");

                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        // Inter-depository history rows are those with fee code 17. A row is
                        // hidden when an inter-depository instruction with the same reference,
                        // firm, client and ISIN executed within the range.
                        vSB.AppendLine("   and (TBLCDSLTRNHISTORYNEW.nFeescode = 17) ");
                        vSB.AppendLine("  And not exists (select 'X' ");
                        vSB.AppendLine("  from TBLCDSLINTERDEPOSITORY ");
                        vSB.AppendLine("  where TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  TBLCDSLINTERDEPOSITORY.cinstructionreferenceno ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLINTERDEPOSITORY.nfirmnumber ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLINTERDEPOSITORY.cclientboid ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLINTERDEPOSITORY.cisincode ");
                        vSB.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine("  and TBLCDSLINTERDEPOSITORY.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLINTERDEPOSITORY.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy'))  ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }

                    // The 'NCC-CDSL' branch reads only transaction history with fee code 19. No
                    // instruction table feeds it, so it has no serial aggregate and no NOT EXISTS
                    // check, and each row is kept when its own value exceeds vHighValue.
                    if (vFiletype == 23 || vFiletype == 0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine(" Select TBLCDSLTRNHISTORYNEW.cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        vSB.AppendLine("TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        vSB.AppendLine("NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * nquantity as NVALUE , ");
                        vSB.AppendLine("' ' as CMAKER, ");
                        vSB.AppendLine("' ' as CCHECKER, ");
                        vSB.AppendLine("' ' as CRECHECKER, ");
                        vSB.AppendLine("' ' as CSTATUS,' ' as ctranreason,' ' as cremarks, ");
                        vSB.AppendLine("'NCC-CDSL' AS CFILETYPE ");
                        vSB.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");

                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");

                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nFeescode = 19) ");
                        vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <=TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }

                    // The ordering applies to the whole union and uses the output aliases, so
                    // every branch must expose DEXECUTIONDATE, CCLIENTBOID and CISINCODE. History
                    // rows are sorted by their transaction date under the DEXECUTIONDATE alias.
                    vSB?.AppendLine(" Order By DEXECUTIONDATE, CCLIENTBOID, CISINCODE ");
                }


                // Per-row mode: every instruction row is kept or dropped by its own value, so no
                // serial subquery is built. The two modes are separate if blocks, and
                // vIsTransaction selects exactly one of them.
                if (vIsTransaction == true)
                {
                    Boolean IsUnion = false;

                    // The CTE header is built exactly as in aggregate mode. A change to
                    // clparameter, isindetails or tblclosingrate must be made in both blocks so
                    // that the two modes value rows alike.
                    vSB.AppendLine(" with clparameter as ");
                    vSB.AppendLine("  (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,                ");
                    vSB.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,              ");
                    vSB.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate              ");
                    vSB.AppendLine("     from TBLCDSLPARAMETER                                                          ");
                    vSB.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0}), ", vFirmnumber);
                    vSB.AppendLine(" isindetails as                                                                 ");
                    vSB.AppendLine("  (select distinct instructions.cisincode,instructions.dexecutiondate           ");
                    vSB.AppendLine("     from (                                                                    ");

                    // The isindetails sources follow the same file-type rules as before:
                    // off-market first, then each selected on-market type and inter-depository.
                    // Each is preceded by union all only once a SELECT exists.
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        //Off Market 
                        vSB.AppendLine(" select TBLCDSLOFFMARKET.cisincode as cisincode,TBLCDSLOFFMARKET.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLOFFMARKET  ");
                        vSB.AppendFormat(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber);
                        vSB.AppendLine(string.Format("  and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLOFFMARKET.cisincode,TBLCDSLOFFMARKET.dexecutiondate ");
                        IsUnion = true;
                    }

                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        if (IsUnion)
                        {
                            vSB.AppendLine(" union all ");
                        }
                        vSB.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLONMARKET  ");
                        vSB.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=3 ", vFirmnumber);
                        vSB.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        IsUnion = true;
                    }

                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        if (IsUnion)
                        {
                            vSB.AppendLine(" union all ");
                        }
                        vSB.AppendLine(" select TBLCDSLONMARKET.cisincode as cisincode,TBLCDSLONMARKET.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLONMARKET  ");
                        vSB.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} and TBLCDSLONMARKET.nfiletype=10 ", vFirmnumber);
                        vSB.AppendLine(string.Format("  and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLONMARKET.cisincode,TBLCDSLONMARKET.dexecutiondate ");
                        IsUnion = true;
                    }

                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        //ID
                        if (IsUnion)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine(" select TBLCDSLINTERDEPOSITORY.cisincode as cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate as dexecutiondate ");
                        vSB.AppendLine("  from TBLCDSLINTERDEPOSITORY  ");
                        vSB.AppendFormat(" where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0}   ", vFirmnumber);
                        vSB.AppendLine(string.Format("  and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLINTERDEPOSITORY.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(" group by TBLCDSLINTERDEPOSITORY.cisincode,TBLCDSLINTERDEPOSITORY.dexecutiondate ");
                        IsUnion = true;
                    }

                    // History is again added unconditionally so that the history branches,
                    // vFiletype 23 in particular, always have rates to join to.
                    if (IsUnion)
                    {
                        vSB.AppendLine(" union all ");
                    }
                    vSB.AppendLine(" select TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate as dexecutiondate ");
                    vSB.AppendLine("  from TBLCDSLTRNHISTORYNEW  ");
                    vSB.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0}   ", vFirmnumber);
                    vSB.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                    vSB.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    // These are the same history conditions as in aggregate mode; only rows
                    // passing them can be priced.
                    vSB.AppendLine(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                    vSB.AppendLine(" group by TBLCDSLTRNHISTORYNEW.cisincode,TBLCDSLTRNHISTORYNEW.dtransactiondate ) instructions), ");
                    IsUnion = true;

                    // tblclosingrate is the same per-pair rate table, joined on ISIN and date in
                    // every branch below.
                    vSB.AppendLine("  tblclosingrate as ");
                    vSB.AppendLine(" (select isindetails.cisincode,isindetails.dexecutiondate, ");
                    vSB.AppendLine("         dpcdsl.newclosingrate(isindetails.cisincode, isindetails.dexecutiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate) ");
                    vSB.AppendLine("         .getrate() as nclosingrate ");
                    vSB.AppendLine("    from isindetails, clparameter) ");

                    // Off-market branch in per-row mode. The table is used by its full name
                    // instead of an alias, with the same inner and outer joins as the aggregate
                    // version.
                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        vSB.AppendLine("Select TBLCDSLOFFMARKET.Cslipno,decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1, 'Closer', to_char(TBLCDSLOFFMARKET.NSERIALNO)) as CSERIALNO, ");
                        vSB.AppendLine("TBLCDSLOFFMARKET.CCLIENTBOID,TBLCDSLCLMAST.cclientname as CCLIENTNAME, ");
                        vSB.AppendLine("TBLCDSLOFFMARKET.DEXECUTIONDATE,TBLCDSLOFFMARKET.CISINCODE, ");
                        vSB.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        vSB.AppendLine("   tblclosingrate.nclosingrate * TBLCDSLOFFMARKET.nquantity as nvalue, ");
                        vSB.AppendLine("TBLCDSLOFFMARKET.CMAKER, ");
                        vSB.AppendLine("TBLCDSLOFFMARKET.CCHECKER, ");
                        vSB.AppendLine("TBLCDSLOFFMARKET.CRECHECKER, ");
                        vSB.AppendLine("TBLCDSLOFFMARKET.CSTATUSFLAG As CSTATUS, tblcdslinsttrf.cdescription as ctranreason, TBLCDSLOFFMKTREM.cremarks as cremarks,");
                        vSB.AppendLine("'OFF' AS CFILETYPE ");
                        vSB.AppendLine("From TBLCDSLOFFMARKET, TBLCDSLISIN, TBLCDSLCLMAST,tblcdslinsttrf, TBLCDSLOFFMKTREM,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLOFFMARKET.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" And TBLCDSLOFFMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLOFFMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");

                        vSB.AppendLine(" And TBLCDSLOFFMARKET.ntransfercode = tblcdslinsttrf.ntransfercode(+)  ");
                        vSB.AppendLine(" And TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLOFFMKTREM.nfirmnumber(+)    ");
                        vSB.AppendLine(" And TBLCDSLOFFMARKET.cclientboid = TBLCDSLOFFMKTREM.cclientboid(+)    ");
                        vSB.AppendLine(" And TBLCDSLOFFMARKET.NSERIALNO = TBLCDSLOFFMKTREM.NSERIALNO(+)        ");
                        vSB.AppendLine(" And TBLCDSLOFFMARKET.cslipno = TBLCDSLOFFMKTREM.cslipno(+)            ");

                        vSB.AppendLine(" and  TBLCDSLOFFMARKET.cisincode = tblclosingrate.cisincode  ");
                        vSB.AppendLine(" and TBLCDSLOFFMARKET.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // The threshold applies to the row itself. With vHighValue 100000, a row
                        // of 400 units at 250.5 (100200) is kept. Two rows of one serial at 60000
                        // each are both dropped, even though their total is 120000.
                        vSB.AppendLine(string.Format("  and tblclosingrate.nclosingrate * nquantity >{0}", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" And nfiletype = 5 ");
                        vSB.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLOFFMARKET.cisincode = '{0}' ", vIsincode));
                        }

                        // Off-market history rows here are only those with fee code 11 or 13.
                        // Unlike aggregate mode, no fee-code-0 transaction-type case is added.
                        vSB.AppendLine(" Union all ");
                        vSB.AppendLine(" Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, ");
                        vSB.AppendLine("  TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname as CCLIENTNAME,TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE as CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        vSB.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        vSB.AppendLine("' ' as CMAKER, ");
                        vSB.AppendLine("' ' as CCHECKER, ");
                        vSB.AppendLine("' ' as CRECHECKER, ");
                        vSB.AppendLine("' ' As CSTATUS, ");
                        vSB.AppendLine("  ' ' as ctranreason, ");
                        vSB.AppendLine("  ' ' as cremarks,  ");

                        vSB.AppendLine("'OFF-CDSL' as CFileType ");
                        vSB.AppendLine("From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine("And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine("And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine("And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");

                        vSB.AppendLine(" and  TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode  ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine("and (TBLCDSLTRNHISTORYNEW.nFeescode = 11 or TBLCDSLTRNHISTORYNEW.nFeescode = 13) ");
                        // Duplicate suppression against off-market instructions uses the same
                        // reference, firm, client, ISIN and date-range match as in aggregate mode.
                        vSB.AppendLine("And not exists ");
                        vSB.AppendLine("(select 'X' ");
                        vSB.AppendLine(" from TBLCDSLOFFMARKET ");
                        vSB.AppendLine(" where TBLCDSLTRNHISTORYNEW.ncdsltransactionno = TBLCDSLOFFMARKET.cinstructionreferenceno ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLOFFMARKET.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLOFFMARKET.cclientboid ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLOFFMARKET.cisincode ");
                        vSB.AppendLine(string.Format(" and TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine(" and TBLCDSLOFFMARKET.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format("  and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy')) ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }

                    // On-market branch for nfiletype 3 in per-row mode; union all precedes it only
                    // when vFiletype is 0.
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine("Select TBLCDSLONMARKET.Cslipno,decode(sign(NSERIALNO), -1, 'Closer', to_char(NSERIALNO)) as CSERIALNO, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLONMARKET.DEXECUTIONDATE,TBLCDSLONMARKET.CISINCODE, ");
                        vSB.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME, NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLONMARKET.nquantity as nvalue, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CMAKER, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CCHECKER, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CRECHECKER, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CSTATUSFLAG As CSTATUS, ");
                        vSB.AppendLine(" ' ' as ctranreason, ");
                        vSB.AppendLine(" ' ' as cremarks, ");
                        vSB.AppendLine("'ON' AS CFILETYPE ");
                        vSB.AppendLine("From TBLCDSLONMARKET, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLONMARKET.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" And TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLONMARKET.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and TBLCDSLONMARKET.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // Each on-market row must exceed vHighValue by itself. Rows with nfiletype
                        // 10 are excluded here and handled in the 'EPA' branch.
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" And NFILETYPE = 3 ");
                        vSB.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.cisincode = '{0}' ", vIsincode));
                        }

                        // On-market history uses fee code 9 and is tested row by row, as in
                        // aggregate mode.
                        vSB.AppendLine(" Union all ");
                        vSB.AppendLine("Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, ");
                        vSB.AppendLine("TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, ");
                        vSB.AppendLine("TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        vSB.AppendLine("' ' as CMAKER, ");
                        vSB.AppendLine("' ' as CCHECKER, ");
                        vSB.AppendLine("' ' as CRECHECKER, ");
                        vSB.AppendLine("' ' As CSTATUS, ");
                        vSB.AppendLine("' ' as ctranreason, ");
                        vSB.AppendLine(" ' ' as cremarks, ");

                        vSB.AppendLine("'ON-CDSL' AS CFILETYPE ");
                        vSB.AppendLine("From TBLCDSLTRNHISTORYNEW, TBLCDSLISIN, TBLCDSLCLMAST,tblclosingrate ");
                        vSB.AppendLine(string.Format("Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine("and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine("and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate  ");
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity >  {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nFeescode = 9) ");
                        // A history row is omitted when an on-market instruction with matching
                        // reference, firm, client and ISIN executed within the range, so the same
                        // movement is not listed twice.
                        vSB.AppendLine(" And not exists ");
                        vSB.AppendLine("(select 'X' ");
                        vSB.AppendLine(" from TBLCDSLONMARKET ");
                        vSB.AppendLine(" where TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  TBLCDSLONMARKET.cinstructionreferenceno ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLONMARKET.cclientboid ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLONMARKET.cisincode ");
                        vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine(" and TBLCDSLONMARKET.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate >=  TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy'))  ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }



                    // 'EPA' branch for on-market rows with nfiletype 10 in per-row mode; union all
                    // precedes it only when vFiletype is 0.
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine("Select TBLCDSLONMARKET.Cslipno,decode(sign(NSERIALNO), -1, 'Closer', to_char(NSERIALNO)) as CSERIALNO,TBLCDSLONMARKET.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        vSB.AppendLine("TBLCDSLONMARKET.DEXECUTIONDATE,TBLCDSLONMARKET.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLONMARKET.nquantity as nvalue, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CMAKER, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CCHECKER, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CRECHECKER, ");
                        vSB.AppendLine("TBLCDSLONMARKET.CSTATUSFLAG As CSTATUS, ");
                        vSB.AppendLine(" ' ' as ctranreason, ");
                        vSB.AppendLine(" ' ' as cremarks, ");
                        vSB.AppendLine("'EPA' AS CFILETYPE ");
                        vSB.AppendLine("From TBLCDSLONMARKET, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");

                        vSB.AppendLine(string.Format(" Where TBLCDSLONMARKET.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" And TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");

                        vSB.AppendLine("   and TBLCDSLONMARKET.cisincode = tblclosingrate.cisincode  ");
                        vSB.AppendLine("  and TBLCDSLONMARKET.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // Example: with vHighValue 50000, a row of 1000 units priced at 49.99
                        // (49990) is dropped, and one priced at 50.01 (50010) is kept.
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine("And NFILETYPE = 10 ");
                        vSB.AppendLine(string.Format(" AND TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.cisincode = '{0}' ", vIsincode));
                        }

                        // History rows with fee code 23 form the 'EPA-CDSL' part, each kept only
                        // if its own value passes.
                        vSB.AppendLine("Union all ");
                        vSB.AppendLine("Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, ");
                        vSB.AppendLine("TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE, ");
                        vSB.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        vSB.AppendLine("' ' as CMAKER, ");
                        vSB.AppendLine("' ' as CCHECKER, ");
                        vSB.AppendLine("' ' as CRECHECKER, ");
                        vSB.AppendLine("' ' As CSTATUS, ");
                        vSB.AppendLine("' ' as ctranreason, ");
                        vSB.AppendLine("' ' as cremarks, ");
                        vSB.AppendLine("'EPA-CDSL' AS CFILETYPE ");
                        vSB.AppendLine("From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine("And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine("And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine("And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        vSB.AppendLine(string.Format("  and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine("And nfeescode = 23 ");
                        vSB.AppendLine("And not exists ");
                        vSB.AppendLine("(select 'X' ");
                        vSB.AppendLine("from TBLCDSLONMARKET ");
                        vSB.AppendLine(" where TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  TBLCDSLONMARKET.cinstructionreferenceno ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLONMARKET.cclientboid ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLONMARKET.cisincode ");
                        vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine(" and TBLCDSLONMARKET.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy'))  ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }

                    // Inter-depository branch in per-row mode, with the same transfer-reason and
                    // remarks outer joins as the aggregate version.
                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine("Select TBLCDSLINTERDEPOSITORY.Cslipno,decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO), -1, 'Closer', to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as CSERIALNO, ");
                        vSB.AppendLine("TBLCDSLINTERDEPOSITORY.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME,TBLCDSLINTERDEPOSITORY.DEXECUTIONDATE,TBLCDSLINTERDEPOSITORY.CISINCODE, ");
                        vSB.AppendLine("TBLCDSLISIN.cisinshortname As CCOMPANYNAME,NQUANTITY, ");
                        vSB.AppendLine("  tblclosingrate.nclosingrate * TBLCDSLINTERDEPOSITORY.nquantity as nvalue,  ");
                        vSB.AppendLine("TBLCDSLINTERDEPOSITORY.CMAKER, ");
                        vSB.AppendLine("TBLCDSLINTERDEPOSITORY.CCHECKER, ");
                        vSB.AppendLine("TBLCDSLINTERDEPOSITORY.CRECHECKER, ");
                        vSB.AppendLine("TBLCDSLINTERDEPOSITORY.CSTATUSFLAG As CSTATUS, ");
                        vSB.AppendLine(" tblcdslinsttrf.cdescription as ctranreason, ");
                        vSB.AppendLine(" TBLCDSLINTDPREM.cremarks as cremarks, ");
                        vSB.AppendLine("'ID' AS CFILETYPE ");
                        vSB.AppendLine(" From TBLCDSLINTERDEPOSITORY, TBLCDSLCLMAST, TBLCDSLISIN,tblcdslinsttrf,TBLCDSLINTDPREM,tblclosingrate ");
                        vSB.AppendLine(string.Format(" Where TBLCDSLINTERDEPOSITORY.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" and TBLCDSLINTERDEPOSITORY.cisincode = tblclosingrate.cisincode   ");
                        vSB.AppendLine(" and TBLCDSLINTERDEPOSITORY.DEXECUTIONDATE = tblclosingrate.dexecutiondate  ");
                        // The value test appears before the outer joins in the text, but all WHERE
                        // conditions are ANDed. Only the row's own value decides inclusion, and
                        // the (+) joins cannot remove a row.
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity  >  {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.ntransfercode = tblcdslinsttrf.ntransfercode(+) ");
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLINTDPREM.nfirmnumber(+)    ");
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLINTDPREM.cclientboid(+)    ");
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.NSERIALNO = TBLCDSLINTDPREM.NSERIALNO(+)        ");
                        vSB.AppendLine(" And TBLCDSLINTERDEPOSITORY.cslipno = TBLCDSLINTDPREM.cslipno(+)            ");

                        vSB.AppendLine(" And NFILETYPE = 4 ");
                        vSB.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLINTERDEPOSITORY.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.cisincode = '{0}' ", vIsincode));
                        }
                        // Inter-depository history rows with fee code 17 follow. A row is hidden
                        // when an inter-depository instruction within the range already covers it.
                        vSB.AppendLine(" Union all ");
                        vSB?.AppendLine(" Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO, TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        vSB.AppendLine("TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE, TBLCDSLTRNHISTORYNEW.CISINCODE,  TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        vSB.AppendLine(" NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        vSB.AppendLine("' ' as CMAKER, ");
                        vSB.AppendLine("' ' as CCHECKER, ");
                        vSB.AppendLine("' ' as CRECHECKER, ");
                        vSB.AppendLine("' ' as CSTATUS, ");
                        vSB.AppendLine("' ' as ctranreason, ");
                        vSB.AppendLine("' ' as cremarks,  ");

                        vSB.AppendLine("'ID-CDSL' AS CFILETYPE ");
                        vSB.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN ,tblclosingrate ");
                        vSB?.AppendLine(string.Format(" Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine("  And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        vSB.AppendLine(string.Format(" and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nFeescode = 17) ");
                        vSB.AppendLine(" And not exists ");
                        vSB.AppendLine("(select 'X' ");
                        vSB.AppendLine("  from TBLCDSLINTERDEPOSITORY ");
                        vSB.AppendLine("  where TBLCDSLTRNHISTORYNEW.ncdsltransactionno = TBLCDSLINTERDEPOSITORY.cinstructionreferenceno ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLINTERDEPOSITORY.nfirmnumber ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLINTERDEPOSITORY.cclientboid ");
                        vSB.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLINTERDEPOSITORY.cisincode ");
                        vSB.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", vFirmnumber));
                        vSB.AppendLine("  and TBLCDSLINTERDEPOSITORY.cinstructionreferenceno is not null ");
                        vSB.AppendLine(string.Format("  and TBLCDSLINTERDEPOSITORY.dexecutiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLINTERDEPOSITORY.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy')) ", vTodate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }
                    }

                    // 'NCC-CDSL' in per-row mode reads only history with fee code 19. It matches
                    // the aggregate version because history rows are always tested one by one.
                    if (vFiletype == 23 || vFiletype == 0)
                    {
                        if (vFiletype == 0)
                        {
                            vSB.AppendLine(" union all ");
                        }

                        vSB.AppendLine("Select TBLCDSLTRNHISTORYNEW.Cslipno,to_char(nvl(TBLCDSLTRNHISTORYNEW.NSERIALNO, 0)) as CSERIALNO,TBLCDSLTRNHISTORYNEW.CCLIENTBOID,TBLCDSLCLMAST.cclientname As CCLIENTNAME, ");
                        vSB.AppendLine("TBLCDSLTRNHISTORYNEW.dtransactiondate as DEXECUTIONDATE,TBLCDSLTRNHISTORYNEW.CISINCODE,TBLCDSLISIN.cisinshortname As CCOMPANYNAME, ");
                        vSB.AppendLine("NQUANTITY, ");
                        vSB.AppendLine(" tblclosingrate.nclosingrate * TBLCDSLTRNHISTORYNEW.nquantity as nvalue, ");
                        vSB.AppendLine(" ' ' as CMAKER, ");
                        vSB.AppendLine(" ' ' as CCHECKER, ");
                        vSB.AppendLine(" ' ' as CRECHECKER, ");
                        vSB.AppendLine(" ' ' as CSTATUS, ");
                        vSB.AppendLine(" ' ' as ctranreason, ");
                        vSB.AppendLine("' ' as cremarks,  ");

                        vSB.AppendLine(" 'NCC-CDSL' AS CFILETYPE ");
                        vSB.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblclosingrate ");
                        vSB.AppendLine(string.Format("  Where TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = {0} ", vFirmnumber));
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLISIN.cisincode ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        vSB.AppendLine(" And TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = tblclosingrate.cisincode ");
                        vSB.AppendLine(" and TBLCDSLTRNHISTORYNEW.dtransactiondate = tblclosingrate.dexecutiondate ");
                        vSB.AppendLine(string.Format("and tblclosingrate.nclosingrate * nquantity > {0} ", vHighValue.ToString(CultureInfo.InvariantCulture)));
                        vSB.AppendLine(" and (TBLCDSLTRNHISTORYNEW.nFeescode = 19) ");
                        vSB.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}', 'dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        vSB.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}', 'dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                        if (!String.IsNullOrWhiteSpace(vFilter))
                        {
                            vSB.AppendLine(string.Format("{0}", vFilter));
                        }

                        if (!String.IsNullOrWhiteSpace(vIsincode))
                        {
                            vSB.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.cisincode = '{0}' ", vIsincode));
                        }

                    }
                    // This is the same final ordering as in aggregate mode, applied across all
                    // union branches.
                    vSB?.AppendLine(" Order By DEXECUTIONDATE, CCLIENTBOID, CISINCODE ");
                }
                // Reaching this point means only that the statement text was built. Execution
                // errors from ExecuteDataTable still pass through the catch block below, which
                // overwrites this value.
                lcErrorMessage = "OK";

                // With lbReturnError true, the caller also receives the generated SQL after "OK",
                // which shows which branches and filters were emitted.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + System.Environment.NewLine + "Query : " + vSB.ToString();
                }

                // The finished statement text is passed to ExecuteDataTable, and that call's table
                // is returned unchanged.
                return ExecuteDataTable(vSB.ToString());
            }
            catch (Exception ex)
            {
                // On any exception, lcErrorMessage receives the stack trace text, plus the SQL
                // built so far when lbReturnError is true. Because lcErrorMessage is a ref
                // parameter, the caller sees this value even though the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + vSB.ToString();
                }

                // throw without an argument rethrows the same exception with its stack trace
                // intact, so callers must still catch it; lcErrorMessage adds context but does not
                // replace the exception.
                throw;
            }
        }
    }
}
