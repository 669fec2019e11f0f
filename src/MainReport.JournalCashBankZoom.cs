/*
 * Builds two Oracle SQL texts for one voucher, picked by the type code RE, PY or JV, and hands
 * them to ExecuteQueryUsingThread under the table names TblMain and TblDet. For RE and PY, the
 * first query reads the header row of TBLCDSLCASHBANKRP and the second reads its
 * TBLCDSLCASHBANKDET lines. For JV, the first query is a constant one-row select and the second
 * reads the TBLCDSLJOURNAL header and detail rows together. Each numbered query derives a series
 * code and a numeric voucher number from the voucher string. The method then returns the
 * class-level loDataSet, and the ref message reports either OK with the SQL text or the error.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Held at class level and created once per MainReport; JVCBMainZoom returns this same
        /// instance rather than building a new DataSet.
        /// </summary>
        private DataSet loDataSet = new DataSet();

        /// <summary>
        /// This method used get data from database.
        /// </summary>
        public DataSet JVCBMainZoom(int vFirmNumber, string VTrType, string vVouchNumber, string VCurrentYear,  ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Both builders are declared outside the try so that the catch block can still append
            // whatever SQL text has been built when an exception occurs.
            StringBuilder lcStrB = null, lcMainStrBuild1 = null;
            try
            {
                // Doubling each single quote keeps the value inside the quoted SQL literal, so
                // O'Neil becomes O''Neil. A null stays null, and AppendFormat then writes it as an
                // empty string, giving cvouchernumber = ''.
                vVouchNumber = vVouchNumber == null ? null : vVouchNumber.Replace("'", "''");
                VCurrentYear = VCurrentYear == null ? null : VCurrentYear.Replace("'", "''");
                lcStrB = new StringBuilder();
                // A null or unknown type code matches no case and leaves lcStrB empty. The detail
                // query then falls into the cash-bank branch further down.
                switch (VTrType)
                {
                    case "RE":
                        // These fragments have no placeholders but still pass through
                        // AppendFormat, so any literal brace added to them would have to be
                        // doubled.
                        lcStrB.AppendFormat(" with TBLCDSLSERIEScode as                                   ");
                        lcStrB.AppendFormat(" (select distinct TBLCDSLSERIES.cseriescode as cbcode               ");
                        lcStrB.AppendFormat("    from TBLCDSLSERIES, TBLCDSLCASHBANKRP                               ");
                        lcStrB.AppendFormat("   where TBLCDSLSERIES.nfirmnumber = {0}                    ", vFirmNumber);
                        // The series list matches the first 5, 6, 7 or 8 characters of a series
                        // code against the voucher number read from its third character. For
                        // example, series ABCDE matches voucher PXABCDE00042 because
                        // substr(voucher, 3, 5) is ABCDE.
                        lcStrB.AppendFormat("     and (substr(TBLCDSLSERIES.cseriescode, 1, 5) =                 ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 5) or          ");
                        lcStrB.AppendFormat("         substr(TBLCDSLSERIES.cseriescode, 1, 6) =                  ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 6) or          ");
                        lcStrB.AppendFormat("         substr(TBLCDSLSERIES.cseriescode, 1, 7) =                  ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 7) or          ");
                        lcStrB.AppendFormat("         substr(TBLCDSLSERIES.cseriescode, 1, 8) =                  ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 8))            ");
                        // The tag and year filters limit the candidate series to this type code
                        // and to the requested financial year. The series is matched against every
                        // TBLCDSLCASHBANKRP row of the firm, not just this voucher, hence the
                        // distinct.
                        lcStrB.AppendFormat("     and TBLCDSLSERIES.cseriestag = 'RE'                            ");
                        lcStrB.AppendFormat("     and TBLCDSLSERIES.cfinancialyear = '{0}')              ", VCurrentYear);
                        lcStrB.AppendFormat("select TBLCDSLCOMPANY.ndpid,dcashbankdate,TBLCDSLCASHBANKRP.caccountcode,");
                        lcStrB.AppendFormat(" TBLCDSLCASHBANKRP.cbranchcode, nvoucheramount,'Not Applicable In Receipt' as cchequenumber,");
                        lcStrB.AppendFormat("cdebitcredit,ccontraentry,cbranchname , caccountname, ");
                        lcStrB.AppendFormat(" TBLCDSLSERIEScode.cbcode as cseriescode,  ");
                        // The voucher number is whatever follows the series code. For PXABCDE00042
                        // with series ABCDE, substr starts at 3 + 5 = 8 and gives 00042, which
                        // becomes 42. If that remainder is not numeric, to_number raises a
                        // database error and the catch path runs.
                        lcStrB.AppendFormat(" to_number(substr(TBLCDSLCASHBANKRP.cvouchernumber, 3 + length(TBLCDSLSERIEScode.cbcode))) as nvoucherno ");
                        lcStrB.AppendFormat(" From TBLCDSLCASHBANKRP, tblcdslbrmast, TBLCDSLGENERALACCT,TBLCDSLCOMPANY ,TBLCDSLSERIEScode ");
                        lcStrB.AppendFormat(" Where TBLCDSLCASHBANKRP.nfirmnumber = {0} ", vFirmNumber);
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                        // This is the only filter on the voucher itself. The firm filters and
                        // joins below tie the branch, account and company rows to the same firm.
                        lcStrB.AppendFormat(" and cvouchernumber='{0}' ", vVouchNumber);
                        lcStrB.AppendFormat(" and creceiptpayment='R'");
                        lcStrB.AppendFormat(" and tblcdslbrmast.nfirmnumber= {0}", vFirmNumber);
                        lcStrB.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber= {0}", vFirmNumber);
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.cbranchcode=tblcdslbrmast.cbranchcode ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber=TBLCDSLGENERALACCT.nfirmnumber ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.caccountcode=TBLCDSLGENERALACCT.caccountcode ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.cfinancialyear='{0}' ", VCurrentYear);
                        // This filter keeps only series codes that really prefix the voucher after
                        // its first two characters. If more than one series code qualifies, for
                        // example ABCDE and ABCDEF, each one yields its own row.
                        lcStrB.AppendFormat("  and substr(TBLCDSLCASHBANKRP.cvouchernumber, 3) like trim(TBLCDSLSERIEScode.cbcode) || '%' ");
                        break;
                    // Same shape as RE, except that the tag is PY, the flag is P and the real
                    // cheque number column is selected. RE instead returns a fixed text in that
                    // column.
                    case "PY":
                        lcStrB.AppendFormat(" with TBLCDSLSERIEScode as                                   ");
                        lcStrB.AppendFormat(" (select distinct TBLCDSLSERIES.cseriescode as cbcode               ");
                        lcStrB.AppendFormat("    from TBLCDSLSERIES, TBLCDSLCASHBANKRP                               ");
                        lcStrB.AppendFormat("   where TBLCDSLSERIES.nfirmnumber = {0}                    ", vFirmNumber);
                        lcStrB.AppendFormat("     and (substr(TBLCDSLSERIES.cseriescode, 1, 5) =                 ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 5) or          ");
                        lcStrB.AppendFormat("         substr(TBLCDSLSERIES.cseriescode, 1, 6) =                  ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 6) or          ");
                        lcStrB.AppendFormat("         substr(TBLCDSLSERIES.cseriescode, 1, 7) =                  ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 7) or          ");
                        lcStrB.AppendFormat("         substr(TBLCDSLSERIES.cseriescode, 1, 8) =                  ");
                        lcStrB.AppendFormat("         substr(TBLCDSLCASHBANKRP.cvouchernumber, 3, 8))            ");
                        lcStrB.AppendFormat("     and TBLCDSLSERIES.cseriestag = 'PY'                            ");
                        lcStrB.AppendFormat("     and TBLCDSLSERIES.cfinancialyear = '{0}')              ", VCurrentYear);
                        lcStrB.AppendFormat("select TBLCDSLCOMPANY.ndpid, dcashbankdate, ");
                        lcStrB.AppendFormat(" TBLCDSLCASHBANKRP.caccountcode, ");
                        lcStrB.AppendFormat(" TBLCDSLCASHBANKRP.cbranchcode, ");
                        lcStrB.AppendFormat(" nvoucheramount, ");
                        lcStrB.AppendFormat(" cchequenumber, ");
                        lcStrB.AppendFormat(" cdebitcredit, ");
                        lcStrB.AppendFormat(" ccontraentry, ");
                        lcStrB.AppendFormat(" cbranchname, ");
                        lcStrB.AppendFormat(" caccountname, ");
                        lcStrB.AppendFormat(" TBLCDSLSERIEScode.cbcode as cseriescode,  ");
                        lcStrB.AppendFormat(" to_number(substr(TBLCDSLCASHBANKRP.cvouchernumber, 3 + length(TBLCDSLSERIEScode.cbcode))) as nvoucherno ");
                        lcStrB.AppendFormat(" From TBLCDSLCASHBANKRP, tblcdslbrmast, TBLCDSLGENERALACCT,TBLCDSLCOMPANY,TBLCDSLSERIEScode ");
                        lcStrB.AppendFormat(" Where TBLCDSLCASHBANKRP.nfirmnumber = {0} ", vFirmNumber);
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                        lcStrB.AppendFormat(" and cvouchernumber= '{0}' ", vVouchNumber);
                        lcStrB.AppendFormat(" and creceiptpayment='P' ");
                        lcStrB.AppendFormat(" and tblcdslbrmast.nfirmnumber={0} ", vFirmNumber);
                        lcStrB.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber={0} ", vFirmNumber);
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber=tblcdslbrmast.nfirmnumber ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.cbranchcode=tblcdslbrmast.cbranchcode ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber=TBLCDSLGENERALACCT.nfirmnumber ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.caccountcode=TBLCDSLGENERALACCT.caccountcode ");
                        lcStrB.AppendFormat(" and TBLCDSLCASHBANKRP.cfinancialyear='{0}' ", VCurrentYear);
                        lcStrB.AppendFormat("  and substr(TBLCDSLCASHBANKRP.cvouchernumber, 3) like trim(TBLCDSLSERIEScode.cbcode) || '%' ");
                        break;

                    // For JV, TblMain gets a single constant row from dual. The journal header
                    // fields come back inside the TblDet query instead.
                    case "JV":
                        lcStrB.AppendFormat("select 1 from dual");
                        break;
                }

                lcMainStrBuild1 = new StringBuilder();
                // The check is on the code JV alone, so RE, PY and any other value all build the
                // cash-bank detail query.
                if (VTrType == "JV")
                {
                    // This repeats the same series-prefix matching as RE and PY, but applied to
                    // cjournalvoucher with the tag JV.
                    lcMainStrBuild1.AppendFormat("  with TBLCDSLSERIEScode as                                             ");
                    lcMainStrBuild1.AppendFormat("  (select distinct TBLCDSLSERIES.cseriescode as cbcode                  ");
                    lcMainStrBuild1.AppendFormat("     from TBLCDSLSERIES, TBLCDSLJOURNAL                                     ");
                    lcMainStrBuild1.AppendFormat("    where TBLCDSLSERIES.nfirmnumber = {0}                          ", vFirmNumber);
                    lcMainStrBuild1.AppendFormat("      and (substr(TBLCDSLSERIES.cseriescode, 1, 5) =                    ");
                    lcMainStrBuild1.AppendFormat("          substr(TBLCDSLJOURNAL.cjournalvoucher, 3, 5) or               ");
                    lcMainStrBuild1.AppendFormat("          substr(TBLCDSLSERIES.cseriescode, 1, 6) =                     ");
                    lcMainStrBuild1.AppendFormat("          substr(TBLCDSLJOURNAL.cjournalvoucher, 3, 6) or               ");
                    lcMainStrBuild1.AppendFormat("          substr(TBLCDSLSERIES.cseriescode, 1, 7) =                     ");
                    lcMainStrBuild1.AppendFormat("          substr(TBLCDSLJOURNAL.cjournalvoucher, 3, 7) or               ");
                    lcMainStrBuild1.AppendFormat("          substr(TBLCDSLSERIES.cseriescode, 1, 8) =                     ");
                    lcMainStrBuild1.AppendFormat("          substr(TBLCDSLJOURNAL.cjournalvoucher, 3, 8))                 ");
                    lcMainStrBuild1.AppendFormat("      and TBLCDSLSERIES.cseriestag = 'JV'                               ");
                    lcMainStrBuild1.AppendFormat("      and TBLCDSLSERIES.cfinancialyear = '{0}')                   ", VCurrentYear);
                    lcMainStrBuild1.AppendFormat(" Select TBLCDSLCOMPANY.ndpid,djournaldate, ");
                    lcMainStrBuild1.AppendFormat("TBLCDSLJOURNAL.cbranchcode, ");
                    lcMainStrBuild1.AppendFormat(" TBLCDSLJOURNALDET.caccountcode, ");
                    lcMainStrBuild1.AppendFormat(" njournaldebit,njournalcredit, ");
                    lcMainStrBuild1.AppendFormat(" cjournaldebitcredit, ");
                    lcMainStrBuild1.AppendFormat(" cjournaldescription, ");
                    lcMainStrBuild1.AppendFormat(" njournalorder, ");
                    lcMainStrBuild1.AppendFormat(" caccountname,tblcdslbrmast.cbranchname as cbranchname,  ");
                    lcMainStrBuild1.AppendFormat(" TBLCDSLSERIEScode.cbcode  as cseriescode,              ");
                    // The voucher number is derived the same way as in the cash-bank queries, by
                    // cutting off the first two characters plus the matched series code.
                    lcMainStrBuild1.AppendFormat(" to_number(substr(TBLCDSLJOURNAL.cjournalvoucher, 3 + length(TBLCDSLSERIEScode.cbcode))) as nvoucherno ");
                    lcMainStrBuild1.AppendFormat(" From TBLCDSLJOURNAL,TBLCDSLJOURNALDET,TBLCDSLGENERALACCT,TBLCDSLCOMPANY,tblcdslbrmast,TBLCDSLSERIEScode ");
                    lcMainStrBuild1.AppendFormat(" where TBLCDSLJOURNAL.nfirmnumber={0} ", vFirmNumber);
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNAL.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                    lcMainStrBuild1.AppendFormat(" AND TBLCDSLJOURNALDET.nfirmnumber={0} ", vFirmNumber);
                    // The journal header is joined to its detail lines on voucher, year and firm.
                    // Each detail line is then joined to its account name within the same firm.
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNAL.cjournalvoucher= '{0}' ", vVouchNumber);
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNAL.cfinancialyear= '{0}' ", VCurrentYear);
                    lcMainStrBuild1.AppendFormat(" AND TBLCDSLJOURNAL.cjournalvoucher=TBLCDSLJOURNALDET.cjournalvoucher ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNAL.cfinancialyear=TBLCDSLJOURNALDET.cfinancialyear ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNAL.nfirmnumber=TBLCDSLJOURNALDET.nfirmnumber  ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNALDET.caccountcode=TBLCDSLGENERALACCT.caccountcode ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNALDET.nfirmnumber=TBLCDSLGENERALACCT.nfirmnumber ");
                    // The (+) marks an Oracle outer join on the branch master, so a journal whose
                    // branch has no master row still appears, with a null cbranchname.
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNAL.cbranchcode=tblcdslbrmast.cbranchcode(+) ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLJOURNAL.nfirmnumber=tblcdslbrmast.nfirmnumber(+) ");
                    lcMainStrBuild1.AppendFormat("  and substr(TBLCDSLJOURNAL.cjournalvoucher, 3) like trim(TBLCDSLSERIEScode.cbcode) || '%' ");
                    // Ordering by njournalorder returns the lines in their stored entry sequence.
                    lcMainStrBuild1.AppendFormat(" order by njournalorder ");

                }
                else
                {
                    // The lpad length is one more than the code length, which adds a single
                    // leading space; 1001 becomes " 1001".
                    lcMainStrBuild1.AppendFormat("select TBLCDSLCOMPANY.ndpid,lpad(TBLCDSLCASHBANKDET.caccountcode, (length(TBLCDSLCASHBANKDET.caccountcode) + 1)) as caccountcode, TBLCDSLGENERALACCT.caccountname,TBLCDSLCASHBANKRP.cbranchcode, ");
                    // The aliases give these rows the same debit, credit, type and description
                    // column names that the JV branch produces, so TblDet has those names for
                    // every type code.
                    lcMainStrBuild1.AppendFormat(" ndebitamount as njournaldebit, ncreditamount as njournalcredit, TBLCDSLCASHBANKDET.cdebitcredit as cjournaldebitcredit, creceiptchequeno, cbankcode, cbankaccountnumber, centrydescription as cjournaldescription,tblcdslbrmast.cbranchname as cbranchname");
                    lcMainStrBuild1.AppendFormat(" from TBLCDSLCASHBANKDET, TBLCDSLGENERALACCT, TBLCDSLCASHBANKRP,TBLCDSLCOMPANY,tblcdslbrmast ");
                    lcMainStrBuild1.AppendFormat(" where TBLCDSLCASHBANKDET.nfirmnumber ={0}", vFirmNumber);
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKDET.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLGENERALACCT.nfirmnumber = {0}", vFirmNumber);
                    // Unlike the header queries, this one has no series matching and no
                    // creceiptpayment filter. It selects detail lines by voucher, year and firm
                    // only.
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKDET.cvouchernumber = '{0}' ", vVouchNumber);
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKDET.cfinancialyear ='{0}' ", VCurrentYear);
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKDET.nfirmnumber = TBLCDSLGENERALACCT.nfirmnumber ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKDET.caccountcode = TBLCDSLGENERALACCT.caccountcode ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKRP.cvouchernumber=TBLCDSLCASHBANKDET.cvouchernumber ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber=TBLCDSLCASHBANKDET.nfirmnumber ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKRP.cfinancialyear=TBLCDSLCASHBANKDET.cfinancialyear ");
                    // Detail lines posted to the header's own account are dropped, so only the
                    // counter-account lines remain.
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKDET.caccountcode !=TBLCDSLCASHBANKRP.caccountcode ");
                    // This is an outer join on the branch master, as in the journal query, so a
                    // missing branch row leaves cbranchname null instead of removing the line.
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKRP.cbranchcode=tblcdslbrmast.cbranchcode(+) ");
                    lcMainStrBuild1.AppendFormat(" and TBLCDSLCASHBANKRP.nfirmnumber=tblcdslbrmast.nfirmnumber(+) ");

                    // Detail lines come back in their stored entry order.
                    lcMainStrBuild1.AppendFormat(" order by norderentrynumber ");
                }

                // The list order puts TblMain before TblDet, and the table names attach each
                // result to the name the caller expects.
                List<lcQueryList> lQueryList = new List<lcQueryList>();
                lcQueryList lqueryMain = default(lcQueryList), lqueryDet = default(lcQueryList);
                lqueryMain.lcQuery = lcStrB.ToString();
                lqueryMain.lcTableName = "TblMain";
                lqueryDet.lcQuery = lcMainStrBuild1.ToString();
                lqueryDet.lcTableName = "TblDet";
                lQueryList.Add(lqueryMain);
                lQueryList.Add(lqueryDet);
                // With lbReturnError set, the message already carries both SQL texts before
                // execution starts. The catch block replaces it if execution throws.
                if (lbReturnError) { lcErrorMessage = "OK" + Environment.NewLine + "Query 1 : " + lcStrB.ToString() + Environment.NewLine + "Query 2 : " + lcMainStrBuild1.ToString(); }
                // Any exception raised while running the queries goes to the catch below.
                ExecuteQueryUsingThread(lQueryList);
                // After a successful run, the message always starts with OK and contains both SQL
                // texts, whatever lbReturnError is.
                lcErrorMessage = "OK" + Environment.NewLine + "Query 1 : " + lcStrB.ToString() + Environment.NewLine + "Query 2 : " + lcMainStrBuild1.ToString();
                // The flag only changes the layout here: a single "Query :" label followed by both
                // texts on separate lines.
                if (lbReturnError){lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcStrB.ToString() + Environment.NewLine + lcMainStrBuild1.ToString();}
            }
            catch (Exception loEx)
            {
                // Only the stack trace is reported, not the exception message. Because
                // lcErrorMessage is passed by ref, the caller still sees this text after the
                // rethrow.
                lcErrorMessage = "Error : " + loEx.StackTrace.ToString();
                // A builder that was never created concatenates as an empty string, so this line
                // works even when the failure happened before the second query was built.
                if (lbReturnError) { lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcStrB + Environment.NewLine + lcMainStrBuild1; }
                // A bare throw rethrows the original exception with its stack trace, so the caller
                // must handle the error as well as read the message.
                throw;
            }
            finally
            {
                // This runs on both the success and error paths, after the message strings have
                // already been copied out of the builders.
                lcStrB = null; lcMainStrBuild1 = null;
            }

            // What is returned is the class-level DataSet field, not a value produced inside this
            // method.
            return loDataSet;
        }
    }
}
