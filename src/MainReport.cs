/*
 * Builds Oracle report queries as text and runs them through helpers inherited from
 * ValidateConnection: annual transaction quantities and values per client, bank reconciliation
 * sets, branch bill summaries and a client list. Each public method splices firm number, date
 * range and caller filters into SQL, with string values passed through EscapeSql. Dates are
 * written as dd/MM/yyyy text and read back with TO_DATE using the same pattern. Several methods
 * can limit rows to the branches an operator may see, using a subquery on the internet-user and
 * sub-branch tables. Every method sets lcErrorMessage through its ref parameter and rethrows any
 * exception after recording it.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b; a null input gives null back.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one WITH query of four subqueries (clparameter, tblclosingrate, clvalue, cltrans,
        /// cldetails) and returns one row per client and transaction date, holding debit and credit
        /// quantities, the signed closing value and client description columns. The same client
        /// filter text goes into every subquery that joins TBLCDSLCLMAST, so all parts cover the
        /// same clients.
        /// </summary>
        public DataTable GetAnnualIncomeTranValueData(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vBranchcode, string vFamilyFromcode, string vFamilyTocode, string vGroupcode, string vClientboid, bool vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder loSb = new StringBuilder();
            // Holds the optional client filters as SQL fragments that each begin with "and"; it
            // stays empty when no filter is given and is then left out of the query.
            string lcWhereSearch = string.Empty;
            try
            {
                if (!string.IsNullOrWhiteSpace(vClientboid))
                {
                    lcWhereSearch += string.Format("   and TBLCDSLCLMAST.cclientboid = '{0}' ", EscapeSql(vClientboid));
                }
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    lcWhereSearch += string.Format("   and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSql(vBranchcode));
                }
                // The family range is applied only when both bounds are given; with one bound
                // alone no family filter is added. Bounds compare as strings and both ends are
                // inclusive.
                if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                {
                    lcWhereSearch += string.Format("  and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}')  ", EscapeSql(vFamilyFromcode), EscapeSql(vFamilyTocode));
                }
                if (!string.IsNullOrWhiteSpace(vGroupcode))
                {
                    lcWhereSearch += string.Format(" and TBLCDSLCLMAST.cgroupcode = '{0}' ", EscapeSql(vGroupcode));
                }
                // The first fragment opens the IN list and the second closes it after the UNION,
                // so both must be appended together and in this order.
                if (vIsBranch)
                {
                    lcWhereSearch += string.Format("  and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSql(vFinancialyear), vFirmnumber, EscapeSql(vUsername));
                    lcWhereSearch += string.Format("  union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSql(vUsername));
                }

                // clparameter takes its settings from the rows of the lowest firm number in
                // tblcdslparameter, not from vFirmnumber, and defaults both flags to 'Y' when they
                // are null.
                loSb.AppendLine("    with clparameter as                                                                ");
                loSb.AppendLine("   (select tblcdslparameter.nfirmnumber,                                                   ");
                loSb.AppendLine("           nvl(tblcdslparameter.cgetfacevalue, 'Y') as cgetfacevalue,                      ");
                loSb.AppendLine("           nvl(tblcdslparameter.cgetlastclrate, 'Y') as cgetlastclrate,                    ");
                loSb.AppendLine("           trunc(tblcdslparameter.dlastclosingdate) as dlastclosingdate                    ");
                loSb.AppendLine("      from tblcdslparameter                                                                ");
                loSb.AppendLine("     where tblcdslparameter.nfirmnumber in                                                 ");
                loSb.AppendLine("           (select min(nfirmnumber) from tblcdslparameter)),                               ");
                // tblclosingrate holds one rate per firm, transaction date and ISIN, worked out by
                // dpcdsl.newclosingrate using the clparameter flags; distinct removes repeats from
                // the join with the client master.
                loSb.AppendLine("  tblclosingrate as                                                                    ");
                loSb.AppendLine("   (select distinct tblcdsltrnhistorynew.nfirmnumber,                                  ");
                loSb.AppendLine("                    tblcdsltrnhistorynew.dtransactiondate,                             ");
                loSb.AppendLine("                    tblcdsltrnhistorynew.cisincode,                                    ");
                loSb.AppendLine("                    dpcdsl.newclosingrate(tblcdsltrnhistorynew.cisincode, tblcdsltrnhistorynew.dtransactiondate, clparameter.cgetfacevalue, clparameter.cgetlastclrate)   ");
                loSb.AppendLine("                    .getrate() as nclosingrate                                        ");
                loSb.AppendLine("      from tblcdsltrnhistorynew, clparameter ,TBLCDSLCLMAST                           ");
                loSb.AppendFormat("     where tblcdsltrnhistorynew.nfirmnumber =  {0} ", vFirmnumber);
                // The from and to dates are both inclusive here and in the other subqueries.
                loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate >= TO_DATE('{0}', 'dd/MM/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate <=  TO_DATE('{0}', 'dd/MM/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // The same exclusions (the literal ISIN value, the listed transaction types and
                // cincludetransaction other than 'Y') are repeated in clvalue and cltrans, so
                // totals and quantities come from the same set of rows.
                loSb.AppendLine("       and tblcdsltrnhistorynew.cisincode != 'XXXXXXXXXXXX'                           ");
                loSb.AppendLine("       and tblcdsltrnhistorynew.nfirmnumber=tblcdslclmast.nfirmnumber and  tblcdsltrnhistorynew.cclientboid=tblcdslclmast.cclientboid   ");
                loSb.AppendLine("       and  (tblcdsltrnhistorynew.ctransactiontype) not in ('8', '9', '10', '11', '12','PLG','PLC','PCC','PIC','FFD')            ");
                loSb.AppendLine("       and tblcdsltrnhistorynew.cincludetransaction = 'Y'                             ");
                // Filters join through TBLCDSLCLMAST, which is why that table is in the FROM list
                // of this subquery.
                if (!string.IsNullOrWhiteSpace(lcWhereSearch))
                    loSb.AppendLine(lcWhereSearch);
                loSb.AppendLine("     order by tblcdsltrnhistorynew.dtransactiondate),                                 ");
                // clvalue sums quantity times closing rate per client and date, with debits
                // positive and credits negative: a debit of 10 at rate 2.5 adds 25 and a credit of
                // 4 at the same rate subtracts 10, giving 15.
                loSb.AppendLine("  clvalue as                                                                          ");
                loSb.AppendLine("   (select tblcdsltrnhistorynew.nfirmnumber,                                          ");
                loSb.AppendLine("           tblcdsltrnhistorynew.cclientboid,                                          ");
                loSb.AppendLine("           tblcdsltrnhistorynew.dtransactiondate,                                     ");
                loSb.AppendLine("           sum(decode(tblcdsltrnhistorynew.cdrcr,                                     ");
                loSb.AppendLine("                      'D',                                                            ");
                loSb.AppendLine("                      tblcdsltrnhistorynew.nquantity *                                ");
                loSb.AppendLine("                      tblclosingrate.nclosingrate,                                    ");
                loSb.AppendLine("                      (tblcdsltrnhistorynew.nquantity *                               ");
                loSb.AppendLine("                      tblclosingrate.nclosingrate) * -1)) as nclosingamt              ");
                loSb.AppendLine("      from tblcdsltrnhistorynew, tblclosingrate ,tblcdslclmast                        ");
                loSb.AppendFormat("     where tblcdsltrnhistorynew.nfirmnumber =  {0} ", vFirmnumber);
                // The (+) marks make tblclosingrate the optional side of an Oracle outer join; a
                // transaction with no rate row gets a null product, which SUM then ignores.
                loSb.AppendLine("       and tblcdsltrnhistorynew.nfirmnumber = tblclosingrate.nfirmnumber(+)           ");
                loSb.AppendLine("       and tblcdsltrnhistorynew.cisincode = tblclosingrate.cisincode(+)               ");
                loSb.AppendLine("       and tblcdsltrnhistorynew.dtransactiondate =   tblclosingrate.dtransactiondate(+)                                      ");
                loSb.AppendLine("       and tblcdsltrnhistorynew.cisincode != 'XXXXXXXXXXXX'                            ");
                loSb.AppendLine("       and tblcdsltrnhistorynew.nfirmnumber=tblcdslclmast.nfirmnumber and  tblcdsltrnhistorynew.cclientboid=tblcdslclmast.cclientboid   ");
                loSb.AppendLine("       and  (tblcdsltrnhistorynew.ctransactiontype) not in ('8', '9', '10', '11', '12','PLG','PLC','PCC','PIC','FFD')            ");
                loSb.AppendLine("       and tblcdsltrnhistorynew.cincludetransaction = 'Y'                              ");
                loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate >=  TO_DATE('{0}', 'dd/MM/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                loSb.AppendFormat("     and tblcdsltrnhistorynew.dtransactiondate <=  TO_DATE('{0}', 'dd/MM/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                if (!string.IsNullOrWhiteSpace(lcWhereSearch))
                    loSb.AppendLine(lcWhereSearch);
                loSb.AppendLine("     group by tblcdsltrnhistorynew.nfirmnumber,                                        ");
                loSb.AppendLine("              tblcdsltrnhistorynew.cclientboid,                                        ");
                loSb.AppendLine("              tblcdsltrnhistorynew.dtransactiondate),                                  ");
                // cltrans turns debit and credit quantities into two columns per client and date.
                loSb.AppendLine("  cltrans as                                                                           ");
                loSb.AppendLine("   (select *                                                                           ");
                // The inner GROUP BY includes nquantity, so rows for one client, date and
                // direction with equal quantity show up once before the pivot; debits of 5 and 7
                // give 12, while two debits of 5 give 5.
                loSb.AppendLine("      from (select tblcdsltrnhistorynew.nfirmnumber, tblcdsltrnhistorynew.cclientboid, dtransactiondate, cdrcr, nquantity        ");
                loSb.AppendLine("              from tblcdsltrnhistorynew ,tblcdslclmast                                 ");
                loSb.AppendFormat("             where tblcdsltrnhistorynew.nfirmnumber =  {0} ", vFirmnumber);
                loSb.AppendLine("               and tblcdsltrnhistorynew.nfirmnumber=tblcdslclmast.nfirmnumber and  tblcdsltrnhistorynew.cclientboid=tblcdslclmast.cclientboid   ");
                if (!string.IsNullOrWhiteSpace(lcWhereSearch))
                    loSb.AppendLine(lcWhereSearch);
                loSb.AppendFormat("             and tblcdsltrnhistorynew.dtransactiondate >=  TO_DATE('{0}', 'dd/MM/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                loSb.AppendFormat("             and tblcdsltrnhistorynew.dtransactiondate <=  TO_DATE('{0}', 'dd/MM/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                loSb.AppendLine("               and cisincode != 'XXXXXXXXXXXX'                                         ");
                loSb.AppendLine("               and cincludetransaction = 'Y'                                           ");
                loSb.AppendLine("               and  (tblcdsltrnhistorynew.ctransactiontype) not in                        ");
                loSb.AppendLine("                   ('8', '9', '10', '11', '12','PLG','PLC','PCC','PIC','FFD')                                                  ");
                loSb.AppendLine("             group by tblcdsltrnhistorynew.nfirmnumber,                                                     ");
                loSb.AppendLine("                      tblcdsltrnhistorynew.cclientboid,                                                     ");
                loSb.AppendLine("                      dtransactiondate,                                                ");
                loSb.AppendLine("                      cdrcr,                                                           ");
                loSb.AppendLine("                      nquantity                                                        ");
                loSb.AppendLine("             order by cclientboid, dtransactiondate)                                   ");
                // The pivot sums quantities for cdrcr 'D' into ndebitqty and 'C' into ncredirqty;
                // a side with no rows for that date is null.
                loSb.AppendLine("    pivot(sum(nquantity)                                                               ");
                loSb.AppendLine("       for cdrcr in('D' ndebitqty, 'C' ncredirqty))),                                  ");
                // cldetails keeps clients whose status starts with 'A' and who have matching rows
                // in details, lookup, flag and category tables; clients missing from any of them
                // drop out of the final result.
                loSb.AppendLine("  cldetails as                                                                         ");
                loSb.AppendLine("   (select tblcdslclmast.nfirmnumber,                                                  ");
                loSb.AppendLine("           tblcdslclmast.cclientboid,                                                  ");
                loSb.AppendLine("           tblcdslclmast.cldclientcode,                                                ");
                loSb.AppendLine("           tblcdslclmast.cclientname,                                                  ");
                loSb.AppendLine("           tblcdslailookup.caidescription,                                             ");
                loSb.AppendLine("           tblcdslcategory.ccategorydesc                                               ");
                loSb.AppendLine("      from tblcdslclmast,                                                              ");
                loSb.AppendLine("           tblcdslcldetails,                                                           ");
                loSb.AppendLine("           tblcdslailookup,                                                            ");
                loSb.AppendLine("           tblcdslclflagdetails,                                                       ");
                loSb.AppendLine("           tblcdslcategory                                                             ");
                loSb.AppendFormat("     where tblcdslclmast.nfirmnumber = {0} ", vFirmnumber);
                loSb.AppendLine("       and substr(tblcdslclmast.cclientstatus,1,1) = 'A'                                           ");
                loSb.AppendLine("       and tblcdslclmast.nfirmnumber = tblcdslcldetails.nfirmnumber                    ");
                loSb.AppendLine("       and tblcdslclmast.cclientboid = tblcdslcldetails.cclientboid                    ");
                loSb.AppendLine("       and tblcdslcldetails.caicode = tblcdslailookup.caicode                          ");
                loSb.AppendLine("       and tblcdslcldetails.ccustomerproductno =                                       ");
                loSb.AppendLine("           tblcdslailookup.ccustomerproductno                                           ");
                loSb.AppendLine("       and tblcdslclmast.nfirmnumber = tblcdslclflagdetails.nfirmnumber                 ");
                loSb.AppendLine("       and tblcdslclmast.cclientboid = tblcdslclflagdetails.cclientboid                 ");
                loSb.AppendLine("       and tblcdslclflagdetails.ccategory = tblcdslcategory.ccategory                  ");
                if (!string.IsNullOrWhiteSpace(lcWhereSearch))
                    loSb.AppendLine(lcWhereSearch);
                loSb.AppendLine(" ) ");
                // Inner joins make a row appear only when cltrans, clvalue and cldetails all have
                // the client, and cltrans and clvalue share the date.
                loSb.AppendLine("  select cltrans.cclientboid,                                                           ");
                loSb.AppendLine("         cldetails.cldclientcode,                                                       ");
                loSb.AppendLine("         cldetails.cclientname,                                                         ");
                loSb.AppendLine("         cldetails.caidescription,                                                      ");
                loSb.AppendLine("         cldetails.ccategorydesc,                                                       ");
                loSb.AppendLine("         cltrans.dtransactiondate,                                                      ");
                loSb.AppendLine("         cltrans.ndebitqty,                                                             ");
                loSb.AppendLine("         cltrans.ncredirqty,                                                            ");
                loSb.AppendLine("         clvalue.nclosingamt                                                            ");
                loSb.AppendLine("    from cltrans, clvalue, cldetails                                                    ");
                loSb.AppendLine("   where cltrans.nfirmnumber = clvalue.nfirmnumber                                      ");
                loSb.AppendLine("     and cltrans.cclientboid = clvalue.cclientboid                                      ");
                loSb.AppendLine("     and cltrans.dtransactiondate = clvalue.dtransactiondate                            ");
                loSb.AppendLine("     and cltrans.nfirmnumber = cldetails.nfirmnumber                                    ");
                loSb.AppendLine("     and cltrans.cclientboid = cldetails.cclientboid                                    ");
                loSb.AppendLine("   order by cltrans.cclientboid, cltrans.dtransactiondate                               ");

                // On success the message holds "OK" plus the full query text whatever
                // lbReturnError is.
                lcErrorMessage = "OK   " + Environment.NewLine + "Query : " + loSb.ToString();
                // ExecuteDataTable is inherited; the query is built as a string and run from
                // there.
                return ExecuteDataTable(loSb.ToString());

            }
            catch (Exception ex)
            {
                // The stack trace, not the exception message, is stored; the query text is added
                // only when lbReturnError is true.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true) { lcErrorMessage = lcErrorMessage + Environment.NewLine; lcErrorMessage = lcErrorMessage + "Query : " + loSb.ToString(); }
                // The bare throw rethrows the same exception with its stack intact, so callers get
                // both the exception and the filled message.
                throw;
            }
        }

        /// <summary>
        /// Builds three queries for one bank code and date range and hands them to
        /// ExecuteQueryUsingThread as a list, each tagged with the table name MAINDATA,
        /// BANKMAINDATA or CBMAINDATA; the DataSet returned is the inherited loDataSet as it stands
        /// after that call.
        /// </summary>
        public DataSet BankReconcilationRegisterData(long vFirmnumber, DateTime vFROMDATE, DateTime vTODATE, string vFROMCODE, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder loSb = new StringBuilder();
            StringBuilder lobank = new StringBuilder();
            StringBuilder localsoft = new StringBuilder();
            try
            {

                // MAINDATA lists every bank statement row in the range, with any matching
                // cash-bank voucher beside it.
                loSb.AppendLine("     select tblcdslbankstmt.nfirmnumber,          ");
                loSb.AppendLine("     tblcdslbankstmt.cbankcode,                    ");
                loSb.AppendLine("     tblcdslbankstmt.caccountnumber,               ");
                loSb.AppendLine("     tblcdslbankstmt.dtrandate,                    ");
                loSb.AppendLine("     tblcdslbankstmt.dvaluedate,                   ");
                loSb.AppendLine("     tblcdslbankstmt.cchequeno,                    ");
                loSb.AppendLine("     tblcdslbankstmt.nentrynumber,                 ");
                loSb.AppendLine("     tblcdslbankstmt.cparticulars,                 ");
                loSb.AppendLine("     tblcdslbankstmt.cdepositbranch,               ");
                loSb.AppendLine("     tblcdslbankstmt.ndebitamount,                 ");
                loSb.AppendLine("     tblcdslbankstmt.ncreditamount,                ");
                // The running balance adds debit minus credit in date and entry order within each
                // bank code: debit 100 then credit 40 gives 100 and then 60. Rows sharing the same
                // bank, date and entry number get the same value, and nvl turns a null sum into 0.
                loSb.AppendLine("   nvl(SUM(tblcdslbankstmt.ndebitamount - tblcdslbankstmt.ncreditamount)   ");
                loSb.AppendLine("  Over(PARTITION BY tblcdslbankstmt.cbankcode ORDER BY   ");
                loSb.AppendLine("        tblcdslbankstmt.cbankcode,   ");
                loSb.AppendLine("      tblcdslbankstmt.dtrandate,    ");
                loSb.AppendLine("      tblcdslbankstmt.nentrynumber),0) AS nrunningbalance,  ");
                loSb.AppendLine("     tblcdslbankstmt.nbankreco,                    ");
                loSb.AppendLine("     tblcdslbankstmt.cvouchernumber,               ");
                loSb.AppendLine("     tempbank.dcashbankdate,                       ");
                loSb.AppendLine("     tempbank.nvoucheramount                       ");
                loSb.AppendLine("from tblcdslbankstmt,                              ");
                // tempbank pairs cash-bank entries with statement rows of the same firm, account,
                // voucher number and entry number inside the range.
                loSb.AppendLine("     (select tblcdslcashbankrp.nfirmnumber, tblcdslcashbankrp.caccountcode,  ");
                loSb.AppendLine("      tblcdslcashbankrp.cvouchernumber,tblcdslcashbankrp.nentrynumber, tblcdslcashbankrp.dcashbankdate,  ");
                loSb.AppendLine("      tblcdslcashbankrp.cfinancialyear, tblcdslcashbankrp.nvoucheramount from  ");
                loSb.AppendLine("      tblcdslcashbankrp, tblcdslbankstmt where                                 ");
                loSb.AppendLine("      tblcdslbankstmt.nfirmnumber = tblcdslcashbankrp.nfirmnumber         ");
                loSb.AppendLine("     and tblcdslbankstmt.cbankcode = tblcdslcashbankrp.caccountcode          ");
                loSb.AppendLine(string.Format("  and   tblcdslbankstmt.cbankcode = '{0}'  ", EscapeSql(vFROMCODE)));
                loSb.AppendLine(string.Format("  and   tblcdslbankstmt.dtrandate >= to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy")));
                loSb.AppendLine(string.Format("   and  tblcdslbankstmt.dtrandate <= to_date('{0}', 'dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy")));
                loSb.AppendLine("    and  tblcdslbankstmt.cvouchernumber = tblcdslcashbankrp.cvouchernumber        ");
                loSb.AppendLine("    and  tblcdslbankstmt.nentrynumber = tblcdslcashbankrp.nentrynumber) tempbank    ");
                loSb.AppendLine(string.Format(" where tblcdslbankstmt.nfirmnumber = {0} ", vFirmnumber));
                loSb.AppendLine(string.Format("  and   tblcdslbankstmt.cbankcode = '{0}'  ", EscapeSql(vFROMCODE)));
                loSb.AppendLine(string.Format("   and tblcdslbankstmt.dtrandate >=  to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy")));
                loSb.AppendLine(string.Format("   and tblcdslbankstmt.dtrandate <=  to_date('{0}', 'dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy")));
                // The (+) marks keep statement rows that have no matching tempbank row, leaving
                // dcashbankdate and nvoucheramount null for them.
                loSb.AppendLine("  and tblcdslbankstmt.nfirmnumber = tempbank.nfirmnumber(+)             ");
                loSb.AppendLine("  and tblcdslbankstmt.cbankcode = tempbank.caccountcode(+)              ");
                loSb.AppendLine("  and tblcdslbankstmt.cvouchernumber = tempbank.cvouchernumber(+)       ");
                loSb.AppendLine("  and tblcdslbankstmt.nentrynumber = tempbank.nentrynumber(+)          ");

                // BANKMAINDATA lists statement rows in the range with nbankreco 0 for which no
                // cash-bank row of the same firm has the same positive entry number.
                lobank.AppendLine(" select *           ");
                lobank.AppendLine("from tblcdslbankstmt t ");
                lobank.AppendLine("  where not exists (select 'x' from tblcdslcashbankrp g where t.nentrynumber=g.nentrynumber and  t.nfirmnumber=g.nfirmnumber ");
                lobank.AppendLine(" and g.nentrynumber>0) ");
                lobank.AppendLine(string.Format(" and t.nfirmnumber = {0} ", vFirmnumber));
                lobank.AppendLine(string.Format("  and   t.cbankcode = '{0}'  ", EscapeSql(vFROMCODE)));
                lobank.AppendLine(string.Format("   and t.dtrandate >=  to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy")));
                lobank.AppendLine(string.Format("   and t.dtrandate <=  to_date('{0}', 'dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy")));
                lobank.AppendLine(" and t.nbankreco = 0  ");



                // CBMAINDATA lists cash-bank rows for this account and date range with nbankreco
                // not null, and skips any that already have a statement row of the same firm, bank
                // code and entry number with nbankreco above 0.
                localsoft.AppendLine(" select *           ");
                localsoft.AppendLine("from tblcdslcashbankrp  t ");
                localsoft.AppendLine("  where not exists (select 'x' from tblcdslbankstmt  g where t.nentrynumber=g.nentrynumber and  t.nfirmnumber=g.nfirmnumber ");
                // This closing parenthesis ends the NOT EXISTS subquery; the conditions after it
                // apply to the outer cash-bank rows.
                localsoft.AppendLine(" and g.nbankreco>0 ");
                localsoft.AppendLine(string.Format(" and g.nfirmnumber = {0} ", vFirmnumber));
                localsoft.AppendLine(string.Format(" and g.cbankcode = '{0}' ) ", EscapeSql(vFROMCODE)));
                localsoft.AppendLine(string.Format(" and t.DCASHBANKDATE >=  to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy")));
                localsoft.AppendLine(string.Format(" and t.DCASHBANKDATE <=  to_date('{0}', 'dd/mm/yyyy')   ", vTODATE.ToString("dd/MM/yyyy")));
                localsoft.AppendLine(" and t.nbankreco  is not null  ");
                localsoft.AppendLine(string.Format(" and t.nfirmnumber = {0} ", vFirmnumber));
                localsoft.AppendLine(string.Format(" and t.caccountcode = '{0}' ", EscapeSql(vFROMCODE)));

                // The table names given here are the names the results are expected under in the
                // returned DataSet.
                List<lcQueryList> loquery = new List<lcQueryList>();
                loquery.Add(new lcQueryList() { lcQuery = loSb.ToString(), lcTableName = "MAINDATA" });
                loquery.Add(new lcQueryList() { lcQuery = lobank.ToString(), lcTableName = "BANKMAINDATA" });
                loquery.Add(new lcQueryList() { lcQuery = localsoft.ToString(), lcTableName = "CBMAINDATA" });

                ExecuteQueryUsingThread(loquery);

                lcErrorMessage = "OK";
                // With lbReturnError set, only the MAINDATA query text is added to the message.
                if (lbReturnError == true) { lcErrorMessage = lcErrorMessage + Environment.NewLine; lcErrorMessage = lcErrorMessage + "Query : " + loSb.ToString() + Environment.NewLine; }
                return loDataSet;

            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true) { lcErrorMessage = lcErrorMessage + Environment.NewLine; lcErrorMessage = lcErrorMessage + "Query : " + loSb.ToString(); }
                throw;
            }
        }

        /// <summary>
        /// Returns bills with a positive amount whose transaction period lies inside the date
        /// range, with client, branch and family names joined in. The branch code filter and
        /// operator branch filter can both apply, and a row must then pass both.
        /// </summary>
        public DataTable GetDataForBranchBillSummary(long vFirmnumber, string vBranchcode, DateTime vFromdate, DateTime vTodate, bool vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            try
            {


                // to_number turns the bill number into a number for this column; a selected bill
                // number that is not numeric makes Oracle raise an error, which reaches the catch
                // block.
                lcQuery = @"Select TBLCDSLCLMAST.cBranchcode,TBLCDSLBILLSUMMARY.cClientboid, TBLCDSLCLMAST.cClientname,TBLCDSLCLFLAGDETAILS.cbsdaaccount, TBLCDSLBILLSUMMARY.dBilldate, to_number(TBLCDSLBILLSUMMARY.cBillnumber) as nBillnumber, ";
                lcQuery += @"TBLCDSLBILLSUMMARY.dStarttransactiondate,TBLCDSLBILLSUMMARY.dEndtransactiondate,TBLCDSLBILLSUMMARY.nBillAmount,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cfamilyname ";
                lcQuery += @"From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCLMAST TBLCDSLCLMAST,TBLCDSLCLFLAGDETAILS,tblcdslbrmast ,TBLCDSLFAMILY ";
                lcQuery += string.Format("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} ", vFirmnumber);
                // Both bill period ends must fall inside the range: start on or after vFromdate
                // and end on or before vTodate.
                lcQuery += string.Format("  And TBLCDSLBILLSUMMARY.dStarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery += string.Format("  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcQuery += string.Format("  And TBLCDSLBILLSUMMARY.nBillAmount > 0 ");
                lcQuery += string.Format("  And TBLCDSLBILLSUMMARY.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                lcQuery += string.Format("  And TBLCDSLBILLSUMMARY.cClientboid = TBLCDSLCLMAST.cClientboid ");
                lcQuery += string.Format("  And TBLCDSLBILLSUMMARY.nFirmnumber = TBLCDSLCLFLAGDETAILS.nFirmnumber ");
                lcQuery += string.Format("  And TBLCDSLBILLSUMMARY.cClientboid = TBLCDSLCLFLAGDETAILS.cClientboid ");
                lcQuery += string.Format("  And TBLCDSLCLMAST.nFirmnumber = tblcdslbrmast.nFirmnumber ");
                lcQuery += string.Format("  And TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                // The family match uses firm, family code and branch code, so a client whose
                // family is recorded under another branch is left out.
                lcQuery += string.Format("  And TBLCDSLCLMAST.nFirmnumber = TBLCDSLFAMILY.nFirmnumber ");
                lcQuery += string.Format("  And TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                lcQuery += string.Format("  And TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                if (string.IsNullOrWhiteSpace(vBranchcode) == false) { lcQuery += string.Format("  And TBLCDSLCLMAST.cBranchcode = '{0}' ", EscapeSql(vBranchcode)); }
                if (vIsBranch)
                {
                    lcQuery += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", EscapeSql(vFinancialyear), vFirmnumber, EscapeSql(vUsername));
                    lcQuery += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSql(vUsername));
                }
                // ORDER BY 3 sorts by the third selected column, the client name.
                lcQuery += string.Format("Order by 3 ");

                // Unlike the annual query, the success message here holds only "OK", without the
                // query.
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true) { lcErrorMessage = lcErrorMessage + Environment.NewLine; lcErrorMessage = lcErrorMessage + "Query : " + lcQuery.ToString(); }
                throw;
            }

        }
        /// <summary>
        /// Lists clients joined with back-office and flag details plus a status description, sorted
        /// by client name, optionally limited to the operator's branches. The query uses only the
        /// firm number, branch flag, financial year and user name.
        /// </summary>
        public DataTable GetListForClientBillSummary(long vFirmnumber, DateTime vBilldate, DateTime vFromdate, DateTime vTodate, bool vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            try
            {

                lcQuery = "select TBLCDSLCLMAST.Cclientboid, TBLCDSLCLMAST.cclientname, TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription ,TBLCDSLCLFLAGDETAILS.cbsdaaccount ";
                lcQuery += string.Format("from TBLCDSLCLMAST, TBLCDSLCLBACKOFFDETAILS, TBLCDSLDPSTATUS,TBLCDSLCLFLAGDETAILS ");
                lcQuery += string.Format("Where TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                // Clients whose BO id equals their internal reference number are left out.
                lcQuery += string.Format("and TBLCDSLCLMAST.cclientboid <> TBLCDSLCLMAST.CDPINTERNALREFERENCENO ");
                lcQuery += string.Format("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid ");
                lcQuery += string.Format(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                lcQuery += string.Format("and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid ");
                lcQuery += string.Format(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber ");
                // The outer join keeps clients with no matching status row, giving a null
                // description; both sides are trimmed so padding does not stop a match.
                lcQuery += " and trim(TBLCDSLCLMAST.cclientstatus) = trim(TBLCDSLDPSTATUS.cdpstatus(+)) ";
                if (vIsBranch)
                {
                    lcQuery += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", EscapeSql(vFinancialyear), vFirmnumber, EscapeSql(vUsername));
                    lcQuery += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSql(vUsername));
                }
                // initcap on the status description is applied in the SELECT; this sort uses the
                // client name column.
                lcQuery += string.Format("ORDER BY Cclientname ");




                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                // Same error handling as the other methods: stack trace recorded, query added on
                // request, exception rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true) { lcErrorMessage = lcErrorMessage + Environment.NewLine; lcErrorMessage = lcErrorMessage + "Query : " + lcQuery.ToString(); }
                throw;
            }

        }
    }
}
