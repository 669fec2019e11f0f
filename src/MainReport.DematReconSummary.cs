/*
 * Builds and runs one Oracle query that counts issued slips per firm, DP id, issue date, branch,
 * execution date, instruction type and entry method, and sets each count against how many of those
 * slips appear in the reconciliation table. The mainloop block gathers issued counts from the
 * on-market, off-market and interdepository tables. The recoloop block gathers reconciled counts
 * from the same tables joined to TBLCDSLSLIPRECO. The final select outer-joins the two, so groups
 * with no reconciliation still show. Optional filters are collected as text first and appended
 * after the join conditions, and the rows come back as a DataTable while the ref message reports
 * OK or the failure.
 */
using System;
using System.Data;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Apart from the firm number and dates, the parameters are optional filters: a blank
        /// branch, an entry mode outside 0 to 2, or an instruction option other than 3, 4, 5 or 10
        /// adds no condition. On failure lcErrorMessage is filled and the exception is rethrown, so
        /// a caller that catches it can still read the message.
        /// </summary>
        public DataTable GetDataForDematReconSummary(long vFirmnumber, DateTime vFromdate, DateTime vTodate, string vBranchCode,  int nInstoption, int vEntrymode, bool vIsPendingQty, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared before the try so the catch block can append whatever query text was built
            // before a failure.
            string vSqrystr = string.Empty;
            // Holds the optional filter fragments; each starts with "and", so they can follow the
            // fixed join conditions directly.
            string cwhere = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(vBranchCode))
                {
                    // Single quotes in the branch code are doubled so the value stays inside one
                    // SQL string literal; for example A'B becomes A''B.
                    cwhere += $" and mainloop.cbranchcode = '{vBranchCode.Replace("'", "''")}' ";
                }
                // Codes 0, 1 and 2 are the ones decoded to labels in the final select; any other
                // value, for example -1, leaves every entry method in the result.
                if ((vEntrymode >= 0 && vEntrymode <= 2))
                {               
                    cwhere += $" and mainloop.nentrymethod = {vEntrymode} ";                
                }
                // Only the four instruction types that mainloop produces are accepted; any other
                // value keeps all four types.
                if (nInstoption == 3 || nInstoption == 4 || nInstoption == 5 || nInstoption==10)
                {
                    cwhere += $" and mainloop.nfiletype = {nInstoption} ";                   
                }

                // Keeps only groups with slips still unreconciled. For example, 12 issued and 9
                // reconciled gives 3, so the row stays; 12 issued and 12 reconciled gives 0, so it
                // is dropped. nvl treats a group with no reconciliation match as zero reconciled,
                // so such a group passes whenever it counted any slip.
                if (vIsPendingQty)
                {
                    cwhere += $" and  (mainloop.maincont - nvl(recoloop.subcont,0)) >0  ";                   
                }

                // mainloop has one branch per instruction type. Each branch counts distinct serial
                // numbers in the issue date range and groups by firm, DP id, issue date, client
                // branch, execution date, type and entry method. The client master is joined on
                // firm and client BO id to supply the branch code.
                vSqrystr = " with mainloop as ( ";
                vSqrystr += $" select TBLCDSLCOMPANY.nfirmnumber,TBLCDSLCOMPANY.ndpid,  count(distinct TBLCDSLONMARKET.nserialno) as maincont, TBLCDSLONMARKET.ddateofissue, ";
                vSqrystr += $" TBLCDSLCLMAST.cbranchcode, dexecutiondate, TBLCDSLONMARKET.nfiletype, TBLCDSLONMARKET.nentrymethod ";
                vSqrystr += $" from TBLCDSLONMARKET, TBLCDSLCOMPANY,TBLCDSLCLMAST   where TBLCDSLONMARKET.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                // This branch takes on-market rows of type 3; the last branch reads the same
                // on-market table with type 10, so the two types from that table stay in separate
                // groups.
                vSqrystr += $" and nfiletype = 3 ";
                // Dates are written as day/month/year text and read back with the matching to_date
                // mask, so only the date part of vFromdate and vTodate is used, and both bound
                // values are included.
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy') ";
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy') ";
                vSqrystr += $" and TBLCDSLONMARKET.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ";
                vSqrystr += $" and TBLCDSLONMARKET.cclientboid=TBLCDSLCLMAST.cclientboid ";
                vSqrystr += $"  group by TBLCDSLCOMPANY.nfirmnumber,ddateofissue, TBLCDSLCLMAST.cbranchcode, dexecutiondate, nfiletype, TBLCDSLONMARKET.nentrymethod, ndpid ";
                // union all keeps every group, and the branches cannot produce the same row
                // because each fixes a different table or type.
                vSqrystr += $" union all ";
                vSqrystr += $" select TBLCDSLCOMPANY.nfirmnumber,TBLCDSLCOMPANY.ndpid, count(distinct TBLCDSLOFFMARKET.nserialno) as maincont, TBLCDSLOFFMARKET.ddateofissue, ";
                vSqrystr += $" TBLCDSLCLMAST.cbranchcode, dexecutiondate, TBLCDSLOFFMARKET.nfiletype, TBLCDSLOFFMARKET.nentrymethod ";
                vSqrystr += $" from TBLCDSLOFFMARKET, TBLCDSLCOMPANY,TBLCDSLCLMAST  ";
                vSqrystr += $" where TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                vSqrystr += $" and nfiletype = 5 ";
                vSqrystr += $" and TBLCDSLOFFMARKET.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLOFFMARKET.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLOFFMARKET.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ";
                vSqrystr += $" and TBLCDSLOFFMARKET.cclientboid=TBLCDSLCLMAST.cclientboid ";
                vSqrystr += $" group by TBLCDSLCOMPANY.nfirmnumber,ddateofissue, TBLCDSLCLMAST.cbranchcode, dexecutiondate, nfiletype, TBLCDSLOFFMARKET.nentrymethod, ndpid ";
                vSqrystr += $" union all ";
                vSqrystr += $" select TBLCDSLCOMPANY.nfirmnumber,TBLCDSLCOMPANY.ndpid, count(distinct TBLCDSLINTERDEPOSITORY.nserialno) as maincont, ";
                vSqrystr += $" TBLCDSLINTERDEPOSITORY.ddateofissue, TBLCDSLCLMAST.cbranchcode, dexecutiondate, ";
                vSqrystr += $" TBLCDSLINTERDEPOSITORY.nfiletype, TBLCDSLINTERDEPOSITORY.nentrymethod ";
                vSqrystr += $" from TBLCDSLINTERDEPOSITORY, TBLCDSLCOMPANY,TBLCDSLCLMAST ";
                vSqrystr += $" where TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                vSqrystr += $" and nfiletype = 4 ";
                vSqrystr += $" and TBLCDSLINTERDEPOSITORY.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLINTERDEPOSITORY.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLINTERDEPOSITORY.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ";
                vSqrystr += $" and TBLCDSLINTERDEPOSITORY.cclientboid=TBLCDSLCLMAST.cclientboid ";
                vSqrystr += $" group by TBLCDSLCOMPANY.nfirmnumber,ddateofissue, TBLCDSLCLMAST.cbranchcode, dexecutiondate, nfiletype, TBLCDSLINTERDEPOSITORY.nentrymethod, ndpid ";
                vSqrystr += $" union all ";
                vSqrystr += $" select TBLCDSLCOMPANY.nfirmnumber,TBLCDSLCOMPANY.ndpid, count(distinct TBLCDSLONMARKET.nserialno) as maincont, TBLCDSLONMARKET.ddateofissue, ";
                vSqrystr += $" TBLCDSLCLMAST.cbranchcode, dexecutiondate, TBLCDSLONMARKET.nfiletype, TBLCDSLONMARKET.nentrymethod ";
                vSqrystr += $" from TBLCDSLONMARKET, TBLCDSLCOMPANY,TBLCDSLCLMAST ";
                vSqrystr += $" where TBLCDSLONMARKET.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                // Type 10 comes from the on-market table and is decoded as Early Pay-In in the
                // final select.
                vSqrystr += $" and nfiletype = 10 ";
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLONMARKET.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ";
                vSqrystr += $" and TBLCDSLONMARKET.cclientboid=TBLCDSLCLMAST.cclientboid ";
                vSqrystr += $" group by TBLCDSLCOMPANY.nfirmnumber,ddateofissue, TBLCDSLCLMAST.cbranchcode, dexecutiondate, nfiletype, TBLCDSLONMARKET.nentrymethod, ndpid  ";
                vSqrystr += $" ), ";
                // recoloop counts, per type, the slips whose serial number and firm appear in
                // TBLCDSLSLIPRECO with that type. It groups by DP id, issue date, branch and
                // execution date, showing the highest reconciler and latest reconciliation date.
                // The type is written as a constant so it can be matched against
                // mainloop.nfiletype.
                vSqrystr += $" recoloop as ";
                vSqrystr += $" ( select TBLCDSLCOMPANY.ndpid, count(distinct TBLCDSLONMARKET.nserialno) as subcont, cbranchcode, ddateofissue, ";
                vSqrystr += $" dexecutiondate, max(creconciledby) as creconciledby, max(dreconciledon) as dreconciledon,3 as nfiletype ";
                vSqrystr += $" from TBLCDSLSLIPRECO, TBLCDSLONMARKET, TBLCDSLCOMPANY ";
                vSqrystr += $" where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nserialno = TBLCDSLONMARKET.nserialno ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ";
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfiletype = 3 ";
                vSqrystr += $" group by ddateofissue, cbranchcode, dexecutiondate, ndpid ";
                // Plain union drops exact duplicate rows; the constant type column keeps rows from
                // different branches distinct.
                vSqrystr += $" union ";
                vSqrystr += $" select TBLCDSLCOMPANY.ndpid, count(distinct TBLCDSLOFFMARKET.nserialno) as subcont, cbranchcode, ddateofissue, ";
                vSqrystr += $" dexecutiondate, max(creconciledby) as creconciledby, max(dreconciledon) as dreconciledon,5 as nfiletype ";
                vSqrystr += $" from TBLCDSLSLIPRECO, TBLCDSLOFFMARKET, TBLCDSLCOMPANY ";
                vSqrystr += $" where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nserialno = TBLCDSLOFFMARKET.nserialno ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLOFFMARKET.nfirmnumber ";
                vSqrystr += $" and TBLCDSLOFFMARKET.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLOFFMARKET.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfiletype = 5 ";
                vSqrystr += $" group by ddateofissue, cbranchcode, dexecutiondate, ndpid ";
                vSqrystr += $" union  ";
                vSqrystr += $" select TBLCDSLCOMPANY.ndpid, count(distinct TBLCDSLINTERDEPOSITORY.nserialno) as subcont, cbranchcode, ddateofissue, ";
                vSqrystr += $" dexecutiondate, max(creconciledby) as creconciledby, max(dreconciledon) as dreconciledon,4 as nfiletype ";
                vSqrystr += $" from TBLCDSLSLIPRECO, TBLCDSLINTERDEPOSITORY, TBLCDSLCOMPANY ";
                vSqrystr += $" where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nserialno = TBLCDSLINTERDEPOSITORY.nserialno ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLINTERDEPOSITORY.nfirmnumber ";
                vSqrystr += $" and TBLCDSLINTERDEPOSITORY.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLINTERDEPOSITORY.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfiletype = 4 ";
                vSqrystr += $" group by ddateofissue, cbranchcode, dexecutiondate, ndpid ";
                vSqrystr += $" union  ";
                vSqrystr += $" select TBLCDSLCOMPANY.ndpid, count(distinct TBLCDSLONMARKET.nserialno) as subcont, cbranchcode, ddateofissue, ";
                vSqrystr += $" dexecutiondate, max(creconciledby) as creconciledby, max(dreconciledon) as dreconciledon,10 as nfiletype ";
                vSqrystr += $" from TBLCDSLSLIPRECO, TBLCDSLONMARKET, TBLCDSLCOMPANY ";
                vSqrystr += $" where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nserialno = TBLCDSLONMARKET.nserialno ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ";
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue >= to_date('{vFromdate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLONMARKET.ddateofissue <= to_date('{vTodate.ToString("dd/MM/yyyy")}','dd/mm/yyyy')  ";
                vSqrystr += $" and TBLCDSLSLIPRECO.nfiletype = 10 ";
                vSqrystr += $" group by ddateofissue, cbranchcode, dexecutiondate, ndpid ";
                vSqrystr += $" ) ";
                // decode turns the type and entry codes into labels; a code not listed gives a
                // null label.
                vSqrystr += $" select mainloop.ndpid , mainloop.ddateofissue, mainloop.cbranchcode, mainloop.dexecutiondate,decode(mainloop.nfiletype,3,'On Market',4,'Interdepository',5,'Off Market',10,'Early Pay-In') as cfiledesc, ";
                vSqrystr += $" decode(mainloop.nentrymethod,0,'Manual Entry',1,'Imported Entry',2,'Web Entry') as centrydesc, ";
                // nPendqty is issued minus reconciled, with a missing reconciliation counted as 0;
                // for example, 7 issued with no match gives 7 pending.
                vSqrystr += $" mainloop.maincont as nmaincont,nvl(recoloop.subcont,0) as nsubcont,( mainloop.maincont-nvl(recoloop.subcont,0)) as nPendqty,recoloop.creconciledby,recoloop.dreconciledon,mainloop.nfiletype,mainloop.nentrymethod ";
                vSqrystr += $" from mainloop ,recoloop ";
                vSqrystr += $" where  ";
                // The firm number is applied only here, on mainloop's firm column; the blocks
                // above compute groups for every firm in the date range.
                vSqrystr += $" mainloop.nfirmnumber={vFirmnumber} ";
                // (+) marks recoloop as the optional side of an Oracle outer join, so every
                // mainloop group is kept and recoloop columns come back null when nothing matches.
                // A group matches at most one recoloop row.
                vSqrystr += $" and mainloop.ndpid=recoloop.ndpid(+) ";
                vSqrystr += $" and mainloop.dexecutiondate=recoloop.dexecutiondate(+) ";
                vSqrystr += $" and mainloop.ddateofissue=recoloop.ddateofissue(+) ";
                vSqrystr += $" and mainloop.dexecutiondate=recoloop.dexecutiondate(+) ";
                vSqrystr += $" and mainloop.cbranchcode=recoloop.cbranchcode(+) ";
                vSqrystr += $" and mainloop.nfiletype=recoloop.nfiletype(+) ";
               
                // The filters follow the join conditions, so they apply to the joined rows; this
                // is what lets the pending filter read recoloop.subcont.
                if (!string.IsNullOrWhiteSpace(cwhere))
                {
                    vSqrystr += cwhere;
                }

                // Rows are ordered by DP id, issue date, branch and type, so each branch's types
                // appear together within a date.
                vSqrystr += $" order by ndpid,ddateofissue,cbranchcode,nfiletype ";

                // OK is set before the query runs; if execution throws, the catch block overwrites
                // it.
                lcErrorMessage = "OK";
                // ExecuteDataTable runs the finished text and its table is returned as the
                // method's result.
                return this.ExecuteDataTable(vSqrystr.ToString());

            }
            catch (Exception ex)
            {
                // The message holds the exception's stack trace text, prefixed with "Error : ".
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError == true)
                {
                    // With lbReturnError set, the query text built so far is added on a new line;
                    // it may be incomplete if the failure came before the text was finished.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + vSqrystr.ToString();
                }
                // A bare throw passes the original exception and its stack to the caller after the
                // ref message is filled.
                throw;
            }
            finally
            {
                vSqrystr = null;
                cwhere = null;
            }
        }
    }
}
