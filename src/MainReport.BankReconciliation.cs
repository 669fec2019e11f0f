/*
 * Builds a bank reconciliation report for one bank account as of a given date and returns it as a
 * DataSet of five tables. Five Oracle SQL texts are assembled: book receipts, book payments, bank
 * statement credits, bank statement debits, and a one-row summary of ledger balance, open book
 * entries and statement total. All five are passed as string arguments to one stored procedure
 * along with five output cursors, and the cursor results are handed to LoadDataSet under the names
 * TblRecp, TblPay, TblCredit, TblDebit and TblMain. The selected DP value decides whether entries
 * with an nbankreco beyond the as-on date, and from the previous financial year, are also
 * included.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Text;
using System.Net.Security;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Oracle.ManagedDataAccess.Client;

using System.Linq;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// vFinancialYear must be in "yyyy-yyyy" form, with the years at positions 0 and 5, and
        /// vFROMCODE is the bank account code that every query filters on. On success
        /// lcErrorMessage receives "OK" plus query text. On failure it receives the stack trace and
        /// the exception is rethrown; lbReturnError also adds all five query texts to the message.
        /// </summary>
        public DataSet ReportBankReconcilationData(long vFirmnumber,
            DateTime vRECONCILATIONASON,
            string vFinancialYear,
            string vFROMCODE,
            long vSELECTEDDP,
            ref string lcErrorMessage,
            bool lbReturnError = false)
        {
            // Only returned after a successful load, because any failure propagates out of the
            // method.
            DataSet dsReport = new DataSet();
            // Declared outside the try block so the finally block can dispose it whether or not
            // the call succeeds.
            DbCommand cmd = null;

            // There is one builder per SQL text, and each becomes one procedure argument: cspQuery
            // for receipts (nflag 2), cspQuery3 for payments (nflag 1), cspQuery1 for statement
            // credits (nflag 3), cspQuery2 for statement debits (nflag 4) and cspQuery4 for the
            // summary row (nflag 0).
            StringBuilder cspQuery = new StringBuilder();
            StringBuilder cspQuery3 = new StringBuilder();
            StringBuilder cspQuery1 = new StringBuilder();
            StringBuilder cspQuery2 = new StringBuilder();
            StringBuilder cspQuery4 = new StringBuilder();
            string vFromdate = string.Empty;
            // Filled inside the try block with the as-on date as a yyyyMMdd number; nbankreco
            // values are compared against it.
            Int64 vBALANCEAS = Convert.ToInt64("0");

            // Subtracts one from both years, so "2023-2024" gives "2022-2023". This line runs
            // before the try block, so a null or short vFinancialYear, or non-numeric year digits,
            // throws without lcErrorMessage being set.
            string vFINYEAR = (Convert.ToInt32(vFinancialYear.Substring(0, 4)) - 1).ToString() + "-" + (Convert.ToInt32(vFinancialYear.Substring(5, 4)) - 1).ToString();

            try
            {
                // Doubles single quotes because these values are spliced into SQL string literals;
                // a null code becomes an empty string.
                vFROMCODE = (vFROMCODE ?? string.Empty).Replace("'", "''");
                vFinancialYear = vFinancialYear.Replace("'", "''");
                // Rendered as dd/MM/yyyy to match the 'dd/mm/yyyy' to_date masks used in every
                // query.
                vFromdate = vRECONCILATIONASON.ToString("dd/MM/yyyy");
                // Reorders the date text into year, month, day: "05/03/2024" becomes "20240305"
                // and then the number 20240305.
                string vRECONCMAXYEAR = vFromdate.Substring(6, 4) + vFromdate.Substring(3, 2) + vFromdate.Substring(0, 2);
                vBALANCEAS = Convert.ToInt64(vRECONCMAXYEAR);

                cspQuery.AppendLine(" Select TBLCDSLCASHBANKRP.dcashbankdate  as dVoucherdate, ");
                cspQuery.AppendLine("TBLCDSLCASHBANKRP.cvouchernumber as cVoucherNo,              ");
                cspQuery.AppendLine(" TBLCDSLCASHBANKDET.caccountcode as cAccountCode, ");
                // In Oracle '' is null and decode matches nulls, so when the 'Client' name lookup
                // yields null the 'General' lookup is used instead; otherwise the Client name is
                // used.
                cspQuery.AppendLine("decode(DPCDSL.FN_GETNAME("+ vFirmnumber + ", TBLCDSLCASHBANKDET.caccountcode, 'Client'),'',dpcdsl.fn_getname("+ vFirmnumber+ ", TBLCDSLCASHBANKDET.caccountcode, 'General'), ");
                cspQuery.AppendLine("       DPCDSL.FN_GETNAME("+ vFirmnumber+ ", TBLCDSLCASHBANKDET.caccountcode, 'Client')) as cAccountName, ");
                cspQuery.AppendLine("NVL(TBLCDSLCASHBANKDET.creceiptchequeno, ' ') as cCheque, ");
                cspQuery.AppendLine("NVL(TBLCDSLCASHBANKDET.centrydescription, ' ') as cNarration, ");
                cspQuery.AppendLine("TBLCDSLCASHBANKDET.ncreditamount as nVoucherAmt, ");
                cspQuery.AppendLine("TBLCDSLCASHBANKRP.cdebitcredit as cDrCr, ");
                cspQuery.AppendLine("TBLCDSLCASHBANKRP.caccountcode as cbankcode, ");
                cspQuery.AppendLine("TBLCDSLCASHBANKRP.creceiptpayment as creceiptpayment, ");
                // A constant tag for the row set; it is select column 11, which the ORDER BY uses
                // first.
                cspQuery.AppendLine("2 as nflag, ");
                cspQuery.AppendLine("TBLCDSLCASHBANKRP.dcashbankdate as ddate,TBLCDSLCASHBANKRP.DCASHBANKDATE AS DVALUEDATE ");
                cspQuery.AppendLine("  From TBLCDSLCASHBANKRP, TBLCDSLGENERALACCT, TBLCDSLCASHBANKDET ");

                // For DP 17700 or 17701, rows with an nbankreco above the as-on number may belong
                // to the current or previous financial year; otherwise only to the current year.
                // Rows with nbankreco 0 are taken from any year. For example, with as-on 20240305
                // a row reconciled as 20240410 is included.
                if (vSELECTEDDP == 17700 || vSELECTEDDP == 17701)
                {
                    // AppendFormat adds no line break, so the leading spaces of the next fragment
                    // are what separate the SQL tokens.
                    cspQuery.AppendFormat("  Where (TBLCDSLCASHBANKRP.nbankreco = 0 or (TBLCDSLCASHBANKRP.nbankreco > {0}   and (TBLCDSLCASHBANKRP.cfinancialyear = '{1}' or TBLCDSLCASHBANKRP.cfinancialyear = '{2}') )) ", vBALANCEAS, vFinancialYear, vFINYEAR);
                }
                else
                {
                    cspQuery.AppendFormat("  Where (TBLCDSLCASHBANKRP.nbankreco = 0 or (TBLCDSLCASHBANKRP.nbankreco > {0}   and TBLCDSLCASHBANKRP.cfinancialyear = '{1}' )) ", vBALANCEAS, vFinancialYear);
                }
                cspQuery.AppendLine("   and TBLCDSLCASHBANKRP.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                cspQuery.AppendLine("   and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber ");
                cspQuery.AppendLine("   and TBLCDSLGENERALACCT.cgroupcode = 'BANKACCTS' ");
                cspQuery.AppendLine("   and TBLCDSLCASHBANKRP.cvouchernumber = TBLCDSLCASHBANKDET.cvouchernumber ");
                cspQuery.AppendLine("   and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLCASHBANKDET.nfirmnumber       ");
                cspQuery.AppendLine("   and TBLCDSLCASHBANKRP.cfinancialyear = TBLCDSLCASHBANKDET.cfinancialyear ");
                cspQuery.AppendLine("    and TBLCDSLCASHBANKRP.nfirmnumber = " + vFirmnumber + " ");
                // The header must be the bank account, while the next line drops detail lines
                // posted to that same account, so only the contra-account lines remain.
                cspQuery.AppendLine("    and TBLCDSLCASHBANKRP.caccountcode = '" + vFROMCODE + "' ");
                cspQuery.AppendLine("    and TBLCDSLCASHBANKDET.caccountcode <>  '" + vFROMCODE + "' ");
                // The cutoff is inclusive of the as-on date.
                cspQuery.AppendLine("    and TBLCDSLCASHBANKRP.dcashbankdate <= to_date('" + vFromdate + "', 'dd/mm/yyyy') ");
                // Only receipt vouchers go here; cspQuery3 repeats the same selection for 'P'
                // vouchers using the debit amount.
                cspQuery.AppendLine("   and TBLCDSLCASHBANKRP.creceiptpayment = 'R' ");
                // Sorts by position: column 11 is nflag, 12 is ddate and 2 is cVoucherNo. All four
                // detail queries keep this column order, so inserting or moving a select item
                // changes the sort.
                cspQuery.AppendLine(" order by 11, 12, 2 ");

                cspQuery3.AppendLine(" select  TBLCDSLCASHBANKRP.dcashbankdate  as dVoucherdate, ");
                cspQuery3.AppendLine("        TBLCDSLCASHBANKRP.cvouchernumber as cVoucherNo,  ");
                cspQuery3.AppendLine("        TBLCDSLCASHBANKDET.caccountcode as cAccountCode,  ");
                cspQuery3.AppendLine("       decode(DPCDSL.FN_GETNAME(" + vFirmnumber + ", TBLCDSLCASHBANKDET.caccountcode, 'Client'),  ");
                cspQuery3.AppendLine("               '',  ");
                cspQuery3.AppendLine(" dpcdsl.fn_getname(" + vFirmnumber + ", TBLCDSLCASHBANKDET.caccountcode, 'General'),  ");
                cspQuery3.AppendLine(" DPCDSL.FN_GETNAME(" + vFirmnumber + ", TBLCDSLCASHBANKDET.caccountcode, 'Client')) as cAccountName,  ");
                cspQuery3.AppendLine("        NVL(TBLCDSLCASHBANKDET.creceiptchequeno, ' ') as cCheque,  ");
                cspQuery3.AppendLine("        NVL(TBLCDSLCASHBANKDET.centrydescription, ' ') as cNarration,  ");
                // Payments report the detail debit amount, where receipts report the credit
                // amount.
                cspQuery3.AppendLine("        TBLCDSLCASHBANKDET.ndebitamount as nVoucherAmt,  ");
                cspQuery3.AppendLine("        TBLCDSLCASHBANKRP.cdebitcredit as cDrCr,  ");
                // Prefixes character 160 to the bank code, so this column's text differs from the
                // receipts query's cbankcode for the same account.
                cspQuery3.AppendLine("        Chr(160) || TBLCDSLCASHBANKRP.caccountcode as cbankcode,  ");
                cspQuery3.AppendLine("        TBLCDSLCASHBANKRP.creceiptpayment as creceiptpayment,  ");
                cspQuery3.AppendLine("        1 as nflag,  ");
                cspQuery3.AppendLine("        TBLCDSLCASHBANKRP.dcashbankdate as ddate, TBLCDSLCASHBANKRP.dcashbankdate as DVALUEDATE  ");
                cspQuery3.AppendLine("   From TBLCDSLCASHBANKRP, TBLCDSLGENERALACCT, TBLCDSLCASHBANKDET  ");
               
                if (vSELECTEDDP == 17700 || vSELECTEDDP == 17701)
                {
                    cspQuery3.AppendFormat("  Where (TBLCDSLCASHBANKRP.nbankreco = 0 or (TBLCDSLCASHBANKRP.nbankreco > {0}   and (TBLCDSLCASHBANKRP.cfinancialyear = '{1}' or TBLCDSLCASHBANKRP.cfinancialyear = '{2}') )) ", vBALANCEAS, vFinancialYear, vFINYEAR);
                }
                else
                {
                    cspQuery3.AppendFormat("  Where (TBLCDSLCASHBANKRP.nbankreco = 0 or (TBLCDSLCASHBANKRP.nbankreco > {0}   and TBLCDSLCASHBANKRP.cfinancialyear = '{1}' )) ", vBALANCEAS, vFinancialYear);
                }
                
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.caccountcode = TBLCDSLGENERALACCT.caccountcode      ");
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber        ");
                cspQuery3.AppendLine("    and TBLCDSLGENERALACCT.cgroupcode = 'BANKACCTS'                       ");
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.cvouchernumber = TBLCDSLCASHBANKDET.cvouchernumber  ");
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLCASHBANKDET.nfirmnumber        ");
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.cfinancialyear = TBLCDSLCASHBANKDET.cfinancialyear  ");
                cspQuery3.AppendLine("   and TBLCDSLCASHBANKRP.nfirmnumber = " + vFirmnumber + " ");
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.caccountcode = '" + vFROMCODE + "' ");
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKDET.caccountcode <> '" + vFROMCODE + "' ");
                // Produces the same text as vFromdate.
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.dcashbankdate <= to_date('" + vRECONCILATIONASON.ToString("dd/MM/yyyy") + "', 'dd/mm/yyyy') ");
                cspQuery3.AppendLine("    and TBLCDSLCASHBANKRP.creceiptpayment = 'P'  ");
                cspQuery3.AppendLine(" order by 11, 12, 2 ");

                // Statement lines carry no contra account, so blank constants fill those columns
                // to keep the same thirteen-column shape as the book queries.
                cspQuery1.AppendLine("select dtrandate As dVoucherdate, ");
                cspQuery1.AppendLine("     cvouchernumber as cVoucherNo,    ");
                cspQuery1.AppendLine("     ' ' as cAccountCode, ");
                cspQuery1.AppendLine("     ' ' as cAccountName,             ");
                cspQuery1.AppendLine("     NVL(cchequeno, ' ') as cCheque, ");
                cspQuery1.AppendLine("     cparticulars as cNarration,      ");
                cspQuery1.AppendLine("     ncreditamount as nVoucherAmt,    ");
                cspQuery1.AppendLine("     'C' as cDrCr,                    ");
                // The bank code and the receipt/payment and Dr/Cr values are constants here rather
                // than columns of the statement table.
                cspQuery1.AppendLine(" '" + vFROMCODE + "' as cbankcode,  ");
                cspQuery1.AppendLine("     'R' as creceiptpayment,         ");
                cspQuery1.AppendLine("     3 as nflag,                      ");
                cspQuery1.AppendLine("     dtrandate as ddate ,DVALUEDATE AS DVALUEDATE            ");
                cspQuery1.AppendLine("from TBLCDSLBANKSTMT                     ");
              
                // Statement rows are filtered on nbankreco alone, with no financial-year
                // condition; for DP 17700/17701, rows with nbankreco above the as-on number are
                // included as well.
                if (vSELECTEDDP == 17700 || vSELECTEDDP == 17701)
                {
                    cspQuery1.AppendLine("  where (nbankreco = 0 or nbankreco> " + vBALANCEAS + " ) ");
                }
                else
                {
                    cspQuery1.AppendLine(" where nbankreco = 0    ");
                }
                cspQuery1.AppendLine("  and dtrandate <= to_date('" + vFromdate + "', 'dd/mm/yyyy') ");
                // Excludes lines with no credit amount; debit lines are picked up by cspQuery2.
                cspQuery1.AppendLine(" and ncreditamount <> 0 ");
                cspQuery1.AppendLine(" and TBLCDSLBANKSTMT.nfirmnumber =  " + vFirmnumber + " ");
                cspQuery1.AppendLine(" and TBLCDSLBANKSTMT.CBANKCODE = '" + vFROMCODE + "' ");
                cspQuery1.AppendLine(" order by 11, 12, 2 ");


                // Mirrors cspQuery1 for statement debit lines, tagged nflag 4 with 'D' and 'P'.
                cspQuery2.AppendLine("select  dtrandate As dVoucherdate, ");
                cspQuery2.AppendLine("       cvouchernumber as cVoucherNo,    ");
                cspQuery2.AppendLine("       ' ' as cAccountCode, ");
                cspQuery2.AppendLine("       ' ' as cAccountName,            ");
                cspQuery2.AppendLine("       NVL(cchequeno, ' ') as cCheque, ");
                cspQuery2.AppendLine("       cparticulars as cNarration,      ");
                cspQuery2.AppendLine("       ndebitamount as nVoucherAmt,     ");
                cspQuery2.AppendLine("       'D' as cDrCr,                    ");
                cspQuery2.AppendLine(" '" + vFROMCODE + "' as cbankcode,  ");
                cspQuery2.AppendLine("       'P' as creceiptpayment,         ");
                cspQuery2.AppendLine("       4 as nflag,                      ");
                cspQuery2.AppendLine("       dtrandate as ddate ,DVALUEDATE AS DVALUEDATE             ");
                cspQuery2.AppendLine("  from TBLCDSLBANKSTMT                     ");
             
                if (vSELECTEDDP == 17700 || vSELECTEDDP == 17701)
                {
                    cspQuery2.AppendLine("  where (nbankreco = 0 or nbankreco> " + vBALANCEAS + " ) ");
                }
                else
                {
                    cspQuery2.AppendLine(" where nbankreco = 0                   ");
                }
                cspQuery2.AppendLine(" and dtrandate <= to_date('" + vFromdate + "', 'dd/mm/yyyy') ");
                cspQuery2.AppendLine("   and ndebitamount <> 0 ");
                cspQuery2.AppendLine("   and TBLCDSLBANKSTMT.nfirmnumber  =  " + vFirmnumber + " ");
                cspQuery2.AppendLine("   and TBLCDSLBANKSTMT.CBANKCODE = '" + vFROMCODE + "' ");
                cspQuery2.AppendLine(" order by 11, 12, 2 "); 
                // Dual is cross-joined with four subqueries that each return at most one row. If
                // the account is not under BANKACCTS for the firm, TEMPHEAD is empty and the whole
                // result has no rows. The outer NVL calls turn sums over no rows, which are null,
                // into 0.
                cspQuery4.AppendLine(" select 0 as nflag, ");
                cspQuery4.AppendLine("'Balances as per Our Books of Accounts : ' as cdesp1, ");
                cspQuery4.AppendLine(" tempHEAD.caccountname as cdesp2, ");
                cspQuery4.AppendLine("  nvl(temp.nopbal,0) as nopbal ");
                cspQuery4.AppendLine(" ,nvl(TEMPCLOSE.NCLOSE,0) as NCLOSE ,nvl(TEMPBANK.NBANKVoucherAmt,0) as NBANKVoucherAmt ");
                cspQuery4.AppendLine(" from dual, ");
                cspQuery4.AppendLine(" (SELECT   NVL(TBLCDSLGENERALACCT.caccountname,' ') AS caccountname ");
                cspQuery4.AppendLine(" FROM  TBLCDSLGENERALACCT   ");
                cspQuery4.AppendFormat(" WHERE TBLCDSLGENERALACCT.nfirmnumber =  {0} ",vFirmnumber);
                cspQuery4.AppendFormat("  AND TBLCDSLGENERALACCT.caccountcode = '{0}' and cgroupcode = 'BANKACCTS'  ) TEMPHEAD, ",vFROMCODE);
                // Ledger debits minus credits up to the as-on date, for the current financial year
                // only. For example, debits of 10000 and credits of 4000 give 6000.
                cspQuery4.AppendLine(" (SELECT NVL(SUM(nledgerdebitamt - nledgercreditamt), 0) as nopbal ");
                cspQuery4.AppendLine(" FROM TBLCDSLLEDGER ");
                cspQuery4.AppendLine(" WHERE TBLCDSLLEDGER.nfirmnumber =   "+ vFirmnumber+" ");
                cspQuery4.AppendLine(" AND TBLCDSLLEDGER.caccountcode = '" + vFROMCODE + "' ");
                cspQuery4.AppendLine(" AND dledgerdate <= to_date('" + vFromdate + "', 'dd/mm/yyyy') ");
                cspQuery4.AppendLine(" AND   cfinancialyear = '" + vFinancialYear + "' ");
                cspQuery4.AppendLine("  ) temp, ");
                // Uses the same voucher selection as the detail queries and sums payment debit
                // amounts minus receipt credit amounts. For example, payments of 500 and receipts
                // of 800 give -300.
                cspQuery4.AppendLine(" (Select sum(decode(TBLCDSLCASHBANKRP.creceiptpayment, ");
                cspQuery4.AppendLine("    'P',                                           ");
                cspQuery4.AppendLine("    TBLCDSLCASHBANKDET.ndebitamount,                   ");
                cspQuery4.AppendLine("    0)) - sum(decode(TBLCDSLCASHBANKRP.creceiptpayment,");
                cspQuery4.AppendLine("                     'R',                          ");
                cspQuery4.AppendLine("                     TBLCDSLCASHBANKDET.ncreditamount, ");
                cspQuery4.AppendLine("                     0)) AS NCLOSE                 ");
                cspQuery4.AppendLine("   From TBLCDSLCASHBANKRP, TBLCDSLGENERALACCT, TBLCDSLCASHBANKDET            ");
              
                if (vSELECTEDDP == 17700 || vSELECTEDDP == 17701)
                {
                    cspQuery4.AppendFormat("  Where (TBLCDSLCASHBANKRP.nbankreco = 0 or (TBLCDSLCASHBANKRP.nbankreco > {0}   and (TBLCDSLCASHBANKRP.cfinancialyear = '{1}' or TBLCDSLCASHBANKRP.cfinancialyear = '{2}') )) ", vBALANCEAS, vFinancialYear, vFINYEAR);
                }
                else
                {
                    cspQuery4.AppendFormat("  Where (TBLCDSLCASHBANKRP.nbankreco = 0 or (TBLCDSLCASHBANKRP.nbankreco > {0}   and TBLCDSLCASHBANKRP.cfinancialyear = '{1}' )) ", vBALANCEAS, vFinancialYear);
                }
                cspQuery4.AppendLine("    and TBLCDSLCASHBANKRP.caccountcode = TBLCDSLGENERALACCT.caccountcode            ");
                cspQuery4.AppendLine("    and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber              ");
                cspQuery4.AppendLine("    and TBLCDSLGENERALACCT.cgroupcode = 'BANKACCTS'                             ");
                cspQuery4.AppendLine("    and TBLCDSLCASHBANKRP.cvouchernumber = TBLCDSLCASHBANKDET.cvouchernumber        ");
                cspQuery4.AppendLine("    and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLCASHBANKDET.nfirmnumber              ");
                cspQuery4.AppendLine("    and TBLCDSLCASHBANKRP.cfinancialyear = TBLCDSLCASHBANKDET.cfinancialyear        ");
                cspQuery4.AppendFormat("    and TBLCDSLCASHBANKRP.nfirmnumber = {0}                                ",vFirmnumber);
                cspQuery4.AppendFormat("    and TBLCDSLCASHBANKRP.caccountcode = '{0}'                             ",vFROMCODE);
                cspQuery4.AppendFormat("    and TBLCDSLCASHBANKDET.caccountcode <> '{0}'                           ",vFROMCODE);
                // The closing parenthesis in this fragment ends the TEMPCLOSE subquery, so the
                // date filter must remain its last condition.
                cspQuery4.AppendFormat("    and TBLCDSLCASHBANKRP.dcashbankdate <= to_date('{0}', 'dd/mm/yyyy')) TEMPCLOSE, ",vFromdate);
                // Statement credits minus debits over the same nbankreco selection as cspQuery1
                // and cspQuery2.
                cspQuery4.AppendLine("    (select sum(ncreditamount) - sum(ndebitamount) as NBANKVoucherAmt ");
                cspQuery4.AppendLine("  from TBLCDSLBANKSTMT ");


                if (vSELECTEDDP == 17700 || vSELECTEDDP == 17701)
                {
                    cspQuery4.AppendLine("  where (nbankreco = 0 or nbankreco> " + vBALANCEAS + " ) and dtrandate <= to_date('" + vFromdate + "', 'dd/mm/yyyy') ");
                }
                else
                {
                    cspQuery4.AppendFormat(" where (nbankreco = 0 and dtrandate <= to_date('{0}', 'dd/mm/yyyy')) ",vFromdate);
                }
                cspQuery4.AppendFormat("   and TBLCDSLBANKSTMT.CBANKCODE = '{0}' ", vFROMCODE);
                cspQuery4.AppendFormat("   and TBLCDSLBANKSTMT.nfirmnumber = {0}   ) TEMPBANK   ",vFirmnumber);
                cspQuery4.AppendLine(" order by nflag ");
                 
                // The procedure receives the SQL texts themselves as arguments.
                cmd = OraConnection.GetStoredProcCommand("dpcdsl.pk_executequeryutils.sp_getclientholdingquery");

                // The names do not describe the texts passed. icbalanceas carries the receipts
                // query, the unnamed argument carries the payments, icclientledger the credits,
                // icreportnote the debits and icclientaddr the summary.
                OraConnection.AddInParameter(cmd, "infirmnumber",DbType.Int64, vFirmnumber);
                OraConnection.AddInParameter(cmd, "icbalanceas", DbType.String, cspQuery);
                OraConnection.AddInParameter(cmd, "", DbType.String, cspQuery3);
                OraConnection.AddInParameter(cmd, "icholdingsql2", DbType.String, "");
                OraConnection.AddInParameter(cmd, "icclientledger", DbType.String, cspQuery1);
                OraConnection.AddInParameter(cmd, "icreportnote", DbType.String, cspQuery2);
                OraConnection.AddInParameter(cmd, "icclientaddr", DbType.String, cspQuery4);

                // Five output cursors, one for each SQL text.
                DALDatabase.AddCursor(cmd, "cur_out_first_table");
                DALDatabase.AddCursor(cmd, "cur_out_second_table");
                DALDatabase.AddCursor(cmd, "cur_out_third_table");
                DALDatabase.AddCursor(cmd, "cur_out_fourth_table");
                DALDatabase.AddCursor(cmd, "cur_out_fifth_table");
                
                // Table names are listed in the same order as the cursors registered above.
                string[] Tables = new string[] { "TblRecp", "TblPay", "TblCredit", "TblDebit", "TblMain" };

                OraConnection.LoadDataSet(cmd, dsReport, Tables);
                // The success message holds "OK" followed by the summary, receipts and payments
                // SQL, concatenated without separators.
                lcErrorMessage = "OK" + cspQuery4.ToString() + cspQuery.ToString() + cspQuery3?.ToString();
            }
            catch (Exception ex)
            {
                // Records the stack trace, not the exception message.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    // Appends all five query texts so the failing SQL can be inspected.
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + cspQuery4.ToString() + cspQuery.ToString() + cspQuery3.ToString() + cspQuery1.ToString() + cspQuery2.ToString();
                }
                // Rethrows with the original stack, so the caller gets both the message and the
                // exception.
                throw;
            }
            finally
            {
                // cmd is still null if creating the command failed.
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                }
            return dsReport;
        }
    }
}
