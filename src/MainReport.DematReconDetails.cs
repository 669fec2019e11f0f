/*
 * Builds one Oracle query that lists slips issued for a firm within an issue-date range that have
 * no matching row in TBLCDSLSLIPRECO, runs it through ExecuteDataTable and returns the resulting
 * DataTable. Up to four select blocks, one per instruction type, are appended to the same text.
 * They are joined by union all when every type is wanted, and only one block is built when a
 * single type is chosen. Each block joins the client master for name and branch, and joins the
 * market history table twice to value the quantity at the issue date and at the market date. An
 * optional branch filter is built first and placed in every block before its group by, while the
 * ref message reports OK or the failure.
 */
using System;
using System.Data.Common;
using System.Linq;
using TelraVio;
using System.Data;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        #region MAIN REPORT FUNCTIONS
        /// <summary>
        /// An nInstoption of 0 selects all four blocks, while 3, 5, 4 and 10 select on market, off
        /// market, interdepository and early pay-in on their own. On failure lcErrorMessage is
        /// filled and the exception is rethrown.
        /// </summary>
        public DataTable GetDataForDematReconDetails(Int64 vFirmnumber, DateTime vFromdate, DateTime vTodate, DateTime vMarketdate, string vBranchCode, int nInstoption, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared before the try so the catch block can attach whatever query text was built
            // before a failure.
            string vsql = string.Empty;
            string strfilter = string.Empty;

            try
            {
                #region create filter
                // The filter is built once and copied into each block; it names TBLCDSLCLMAST,
                // which every block joins, so the same text fits all of them.
                if (!string.IsNullOrWhiteSpace(vBranchCode))
                {
                    // Doubling single quotes keeps the branch code inside one SQL literal; for
                    // example A'B becomes A''B.
                    strfilter += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranchCode.Replace("'", "''"));
                }
                #endregion 
                #region On Market
                // Every block combined by union all must return the same twelve columns in the
                // same order with matching types, so a column added or moved here must be changed
                // in all four blocks.
                if (nInstoption == 3 || nInstoption == 0)
                {
                    // A negative serial number is labelled Closure and any other is shown as its
                    // number in text, so -7 gives Closure and 42 gives '42'; the column is
                    // therefore text in every block.
                    vsql = " select ndpid, ddateofissue, TBLCDSLCLMAST.Cbranchcode,'On Market' as cfiletype,  " +
                           " decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure', to_char(TBLCDSLONMARKET.NSERIALNO)) as nserialno, ";
                    // Each value is the summed quantity times a closing rate; for example, 100
                    // units at 25.5 give 2550, and a slip with no rate found gets 0 through nvl.
                    vsql += string.Format(" TBLCDSLONMARKET.cclientboid,TBLCDSLCLMAST.cclientname,ccmid as cissueto, sum(nquantity) as nqty, " +
                        " sum(nquantity) * nvl(TBLCDSLMARKETason.nclosingrate, 0) as nasonval," +
                        "sum(nquantity) * nvl(TBLCDSLMARKETtoday.nclosingrate, 0) as ntodayval, ");
                    // The market history table appears twice under two aliases, one for the rate
                    // on the issue date and one for the rate on the market date.
                    vsql += string.Format(" TBLCDSLONMARKET.cisincode  from TBLCDSLCOMPANY, TBLCDSLONMARKET TBLCDSLONMARKET," +
                        "TBLCDSLCLMAST, TBLCDSLMARKEThistory TBLCDSLMARKETason, TBLCDSLMARKEThistory TBLCDSLMARKETtoday ");
                    vsql += string.Format(" where TBLCDSLONMARKET.nfiletype = 3 ");
                    vsql += string.Format(" and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLONMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and TBLCDSLONMARKET.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    // The not exists test drops any slip whose serial number, firm and type 3
                    // already have a row in TBLCDSLSLIPRECO, so only unreconciled slips are
                    // listed.
                    vsql += string.Format(" and not exists (select 'X' ");
                    vsql += string.Format(" from TBLCDSLSLIPRECO TBLCDSLSLIPRECO" +
                        "    where TBLCDSLSLIPRECO.nserialno = TBLCDSLONMARKET.nserialno ");
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfiletype = 3) ");
                    vsql += string.Format(" and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    // The (+) marks the history side as optional, so a slip with no price row is
                    // still returned, with null rates.
                    vsql += string.Format(" and TBLCDSLONMARKET.cisincode = TBLCDSLMARKETason.cisincode(+) ");
                    // The ason rate is matched on each slip's own issue date.
                    vsql += string.Format(" and TBLCDSLMARKETason.dlastclrateon(+) = TBLCDSLONMARKET.ddateofissue ");
                    // The exchange condition also carries (+), so it narrows which rate rows may
                    // match instead of removing slips that have no rate.
                    vsql += string.Format(" and  (TBLCDSLMARKETason.cexchangeid(+)) in  ('11','BSEEQ') ");
                    vsql += string.Format(" and TBLCDSLONMARKET.cisincode = TBLCDSLMARKETtoday.cisincode(+) ");
                    // The today rate is taken for the single market date passed in, for all rows.
                    vsql += string.Format(" and TBLCDSLMARKETtoday.dlastclrateon(+) = to_date('{0}','dd/mm/yyyy') ", vMarketdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and   (TBLCDSLMARKETtoday.cexchangeid(+)) in ('11','BSEEQ') ");
                    // The branch condition goes before group by so it filters slips before they
                    // are summed.
                    if (!string.IsNullOrWhiteSpace(strfilter))
                        vsql += strfilter;
                    // Both closing rates are in the group by so they can be multiplied outside the
                    // sum, giving one row per serial, client, ISIN and pair of rates.
                    vsql += string.Format(" group by ndpid, ddateofissue,    TBLCDSLCLMAST.Cbranchcode,nserialno, TBLCDSLONMARKET.cclientboid, ");
                    vsql += string.Format(" TBLCDSLCLMAST.cclientname, TBLCDSLONMARKET.cisincode, ccmid, TBLCDSLMARKETason.nclosingrate, TBLCDSLMARKETtoday.nclosingrate ");
                }               
                #endregion 

                #region Off Market
                if (nInstoption == 5 || nInstoption == 0)
                {
                    // In all-types mode this block is chained with union all; otherwise the text
                    // is reset so the query starts with this block's select.
                    if (nInstoption == 0)
                        vsql += string.Format(" union all ");
                    else
                        vsql = string.Empty;

                    // For off market the issued-to column comes from the counterparty BO id rather
                    // than ccmid.
                    vsql += string.Format(" select ndpid,ddateofissue,TBLCDSLCLMAST.Cbranchcode,'Off Market' as cfiletype,decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1,'Closure',to_char(TBLCDSLOFFMARKET.NSERIALNO)) as nserialno, TBLCDSLOFFMARKET.cclientboid,TBLCDSLCLMAST.cclientname, ");
                    vsql += string.Format(" CCOUNTERCDSLBOID as cissueto, sum(nquantity) as nqty, sum(nquantity) * nvl(TBLCDSLMARKETason.nclosingrate, 0) as nasonval, sum(nquantity) * nvl(TBLCDSLMARKETtoday.nclosingrate, 0) as ntodayval,  TBLCDSLOFFMARKET.cisincode ");
                    vsql += string.Format(" from TBLCDSLCOMPANY, TBLCDSLOFFMARKET TBLCDSLOFFMARKET, TBLCDSLCLMAST,   " +
                        "TBLCDSLMARKEThistory TBLCDSLMARKETason,  TBLCDSLMARKEThistory TBLCDSLMARKETtoday ");
                    vsql += string.Format(" where TBLCDSLOFFMARKET.nfiletype = 5 ");
                    vsql += string.Format(" and TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLOFFMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and TBLCDSLOFFMARKET.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and not exists  (select 'X' ");
                    vsql += string.Format(" from TBLCDSLSLIPRECO TBLCDSLSLIPRECO  where TBLCDSLSLIPRECO.nserialno = TBLCDSLOFFMARKET.nserialno ");
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLOFFMARKET.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfiletype = 5) ");
                    vsql += string.Format(" and TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLOFFMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    vsql += string.Format(" and TBLCDSLOFFMARKET.cisincode = TBLCDSLMARKETason.cisincode(+) ");
                    vsql += string.Format(" and TBLCDSLMARKETason.dlastclrateon(+) = TBLCDSLOFFMARKET.ddateofissue ");
                    vsql += string.Format(" and  (TBLCDSLMARKETason.cexchangeid(+)) in  ('11','BSEEQ') ");
                    vsql += string.Format(" and TBLCDSLOFFMARKET.cisincode = TBLCDSLMARKETtoday.cisincode(+) ");
                    vsql += string.Format(" and TBLCDSLMARKETtoday.dlastclrateon(+) = to_date('{0}','dd/mm/yyyy') ", vMarketdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and  (TBLCDSLMARKETtoday.cexchangeid(+)) in  ('11','BSEEQ') ");
                    if (!string.IsNullOrWhiteSpace(strfilter))
                        vsql += strfilter;
                    vsql += string.Format(" group by ndpid,  ddateofissue,      TBLCDSLCLMAST.Cbranchcode, nserialno,   TBLCDSLOFFMARKET.cclientboid, ");
                    vsql += string.Format(" TBLCDSLCLMAST.cclientname, TBLCDSLOFFMARKET.cisincode,    CCOUNTERCDSLBOID,   TBLCDSLMARKETason.nclosingrate,  TBLCDSLMARKETtoday.nclosingrate ");
                }
                 
                #endregion

                #region Inter Depository 
                // Interdepository rows take their issued-to value from the counterparty DP id.
                if (nInstoption == 4 || nInstoption == 0)
                {
                    // Same chaining rule as the other blocks: union all only when every type is
                    // wanted.
                    if (nInstoption == 0)
                        vsql += string.Format(" union all ");
                    else
                        vsql = string.Empty;

                    vsql += string.Format(" select ndpid, ddateofissue, TBLCDSLCLMAST.Cbranchcode,   " +
                        "'Interdepository' as cfiletype, decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO), -1, 'Closure', to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as nserialno, TBLCDSLINTERDEPOSITORY.cclientboid, ");
                    vsql += string.Format(" TBLCDSLCLMAST.cclientname, CCOUNTERDPID as cissueto, sum(nquantity) as nqty, sum(nquantity) " +
                        "* nvl(TBLCDSLMARKETason.nclosingrate, 0) as nasonval, sum(nquantity) * nvl(TBLCDSLMARKETtoday.nclosingrate, 0) as ntodayval, TBLCDSLINTERDEPOSITORY.cisincode ");
                    vsql += string.Format(" from TBLCDSLCOMPANY, TBLCDSLINTERDEPOSITORY TBLCDSLINTERDEPOSITORY, " +
                        "TBLCDSLCLMAST, TBLCDSLMARKEThistory   TBLCDSLMARKETason, TBLCDSLMARKEThistory   TBLCDSLMARKETtoday ");
                    vsql += string.Format(" where TBLCDSLINTERDEPOSITORY.nfiletype = 4 ");
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and not exists  (select 'X' ");
                    vsql += string.Format(" from TBLCDSLSLIPRECO TBLCDSLSLIPRECO   where TBLCDSLSLIPRECO.nserialno = TBLCDSLINTERDEPOSITORY.nserialno ");
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLINTERDEPOSITORY.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfiletype = 4) ");
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLMARKETason.cisincode(+) ");
                    vsql += string.Format(" and TBLCDSLMARKETason.dlastclrateon(+) = TBLCDSLINTERDEPOSITORY.ddateofissue ");
                    vsql += string.Format(" and  (TBLCDSLMARKETason.cexchangeid(+)) in  ('11','BSEEQ') ");
                    vsql += string.Format(" and TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLMARKETtoday.cisincode(+) ");
                    vsql += string.Format(" and TBLCDSLMARKETtoday.dlastclrateon(+) = to_date('{0}','dd/mm/yyyy') ", vMarketdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and  (TBLCDSLMARKETtoday.cexchangeid(+)) in  ('11','BSEEQ') ");
                    if (!string.IsNullOrWhiteSpace(strfilter))
                        vsql += strfilter;
                    vsql += string.Format(" group by ndpid,ddateofissue,  TBLCDSLCLMAST.Cbranchcode, nserialno,  TBLCDSLINTERDEPOSITORY.cclientboid,   TBLCDSLCLMAST.cclientname,  TBLCDSLINTERDEPOSITORY.cisincode, ");
                    vsql += string.Format(" CCOUNTERDPID, TBLCDSLMARKETason.nclosingrate, TBLCDSLMARKETtoday.nclosingrate ");
                }
                

                #endregion

                #region Early Pay-In
                // Early pay-in reads the same on-market table as the first block but with type 10,
                // both here and in the not exists test, so its slips stay apart from type 3.
                if (nInstoption == 10 || nInstoption == 0)
                {
                    // As with the other blocks, union all is used only for option 0.
                    if (nInstoption == 0)
                        vsql += string.Format(" union all ");
                    else
                        vsql = string.Empty;

                    vsql += string.Format(" select ndpid,ddateofissue,TBLCDSLCLMAST.Cbranchcode,'Early Pay-In' as cfiletype,decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as nserialno,  TBLCDSLONMARKET.cclientboid, ");
                    vsql += string.Format(" TBLCDSLCLMAST.cclientname,ccmid as cissueto,sum(nquantity) as nqty, sum(nquantity) * nvl(TBLCDSLMARKETason.nclosingrate, 0) as nasonval, sum(nquantity) * nvl(TBLCDSLMARKETtoday.nclosingrate, 0) as ntodayval, ");
                    vsql += string.Format(" TBLCDSLONMARKET.cisincode from TBLCDSLCOMPANY, TBLCDSLONMARKET      TBLCDSLONMARKET, TBLCDSLCLMAST, " +
                        "TBLCDSLMARKEThistory TBLCDSLMARKETason, TBLCDSLMARKEThistory TBLCDSLMARKETtoday ");
                    vsql += string.Format(" where TBLCDSLONMARKET.nfiletype = 10 ");
                    vsql += string.Format(" and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLONMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and TBLCDSLONMARKET.ddateofissue <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and not exists  (select 'X'   from TBLCDSLSLIPRECO TBLCDSLSLIPRECO ");
                    vsql += string.Format(" where TBLCDSLSLIPRECO.nserialno = TBLCDSLONMARKET.nserialno ");
                    // These conditions match the other blocks in a different order, which does not
                    // change the result.
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = {0} ", vFirmnumber);
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLONMARKET.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLSLIPRECO.nfiletype = 10) ");
                    vsql += string.Format(" and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                    vsql += string.Format(" and TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid ");
                    vsql += string.Format(" and TBLCDSLONMARKET.cisincode = TBLCDSLMARKETason.cisincode(+) ");
                    vsql += string.Format(" and TBLCDSLMARKETason.dlastclrateon(+) = TBLCDSLONMARKET.ddateofissue ");
                    vsql += string.Format(" and  (TBLCDSLMARKETason.cexchangeid(+)) in  ('11','BSEEQ') ");
                    vsql += string.Format(" and TBLCDSLONMARKET.cisincode = TBLCDSLMARKETtoday.cisincode(+) ");
                    vsql += string.Format(" and TBLCDSLMARKETtoday.dlastclrateon(+) = to_date('{0}','dd/mm/yyyy') ", vMarketdate.ToString("dd/MM/yyyy"));
                    vsql += string.Format(" and  (TBLCDSLMARKETtoday.cexchangeid(+)) in  ('11','BSEEQ') ");
                    if (!string.IsNullOrWhiteSpace(strfilter))
                        vsql += strfilter;
                    vsql += string.Format(" group by ndpid, ddateofissue,  TBLCDSLCLMAST.Cbranchcode, nserialno, TBLCDSLONMARKET.cclientboid, ");
                    vsql += string.Format(" TBLCDSLCLMAST.cclientname, TBLCDSLONMARKET.cisincode, ccmid, TBLCDSLMARKETason.nclosingrate,  TBLCDSLMARKETtoday.nclosingrate ");
                }
                #endregion

                // The positions refer to the combined result: issue date, branch, file type label
                // and serial text. Because the serial is text, sorting compares characters, so for
                // example '10' comes before '9'.
                vsql += string.Format(" order by 2, 3, 4, 5 ");
                // OK is set before the query runs; if execution throws, the catch block overwrites
                // it.
                lcErrorMessage = "OK";
                return ExecuteDataTable(vsql.ToString());
            }
            catch (Exception ex)
            {
                // The message holds the exception's stack trace text, prefixed with "Error : ".
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                // With lbReturnError set, the query text built so far is added on a new line, and
                // it may be incomplete if the failure came early.
                if (lbReturnError)
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + vsql.ToString();
                // A bare throw passes the original exception and its stack on after the ref
                // message is filled.
                throw;
            }
        }
        #endregion
    }
}
