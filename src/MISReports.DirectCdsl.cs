/*
 * Lists a firm's transaction-history rows in a date range that have no matching instruction
 * reference, for the same firm and range, in the on-market, off-market or interdepository
 * instruction tables. The single method builds Oracle SQL as up to nine select blocks joined by
 * union all: sale-side blocks flagged '1' when cTranoption is "S" or "B", then purchase-side
 * blocks flagged '2' when it is "P" or "B". nModeOption 0 takes every block of the chosen side,
 * and 1 to 5 takes only the blocks whose csubflag starts with that digit. Each block picks history
 * rows by fees code, subtracts referenced numbers with minus, and joins back to the client and
 * ISIN masters. The text then goes to ExecuteDataTable, and lcErrorMessage gets "OK" or the stack
 * trace before a rethrow.
 */
using System;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Returns one DataTable whose columns are the same in every block, so union all can stack
        /// them. Example: nModeOption 2 with cTranoption "B" gives the off-market sale block, then
        /// " Union all ", then the off-market purchase block. If cTranoption is not "S", "P" or
        /// "B", or nModeOption is outside 0 to 5, no block is appended and the text passed on stays
        /// empty. nSortorder and the excel-style flags of the other lists are not part of this
        /// query, and no order by is appended, so row order is whatever Oracle returns.
        /// </summary>
        public System.Data.DataTable GetDirectCDSLData(long lnFirmnumber, DateTime ldFromdate, DateTime ldTodate, int nModeOption, string cTranoption, int nSortorder, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // lcsql is declared outside the try so the catch block can add the built text to the
            // error message when lbReturnError is true.
            System.Text.StringBuilder lcsql = null;
            try
            {
                lcsql = new System.Text.StringBuilder();

                // The sale side comes first. Its first block is the only one that never prepends "
                // Union all ", because whenever it runs it is the first select in the text.
                if (nModeOption == 0 || nModeOption == 1)
                {
                    // The test is an exact, case-sensitive string match, so "s" or "b" adds no
                    // sale-side block.
                    if (cTranoption == "S" || cTranoption == "B")
                    {
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO,   ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE,     ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,            ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,            ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,                ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,          ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,                 ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,           ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,        ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,            ");
                        // A missing applicable rate is returned as 0 rather than null, in this and
                        // every other block.
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE,  ");
                        // cflag tells the two sides apart in the combined result: '1' for every
                        // sale-side block and '2' for every purchase-side block.
                        lcsql.AppendLine(" '1' as  cflag,               ");
                        // The leading digit of csubflag is the nModeOption value that selects this
                        // block: 1 On Market, 2 Off Market, 3 Interdepository, 4 Early Pay-In, 5
                        // NSCCL.
                        lcsql.AppendLine(" '1On Market' as csubflag,   ");
                        // A negative serial number shows as 'Closure'. Otherwise the slip number
                        // is joined with the serial number, and a null serial counts as 0.
                        // Example: slip 'AB' with serial 12 gives 'AB12', serial -3 gives
                        // 'Closure', and a null serial gives 'AB0'.
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO     ");
                        // These are plain comma joins with no (+) marker, so a history row with no
                        // matching client master or ISIN row is dropped from the list.
                        lcsql.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST,  TBLCDSLISIN,  ");
                        // tbldirect is a derived table of transaction numbers: the firm's
                        // on-market sale numbers in the range, minus every instruction reference
                        // recorded in TBLCDSLONMARKET for the same firm and range. Since minus
                        // returns distinct values, each number appears once and the join cannot
                        // multiply rows.
                        lcsql.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine(" from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW   ");
                        // lnFirmnumber is a long, so it formats as plain digits and needs no
                        // quotes inside the SQL.
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        // Both ends of the range are inclusive. to_date gives midnight, so a
                        // stored value with a time part later on ldTodate falls outside, while a
                        // date-only value on ldTodate is included. Example: 01/04 to 30/04 keeps
                        // 30/04 00:00 but not 30/04 10:00.
                        lcsql.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // Fees code 9 marks the on-market sale rows. A null ctransactiontype also
                        // fails the <> '-10' test, because a comparison with null is never true in
                        // SQL.
                        lcsql.AppendLine("   and (nfeescode = 9) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        // to_number turns the stored reference into a number so it can be compared
                        // with ncdsltransactionno. Every non-null reference in the range must be
                        // numeric, since to_number raises an Oracle error otherwise and the whole
                        // query fails.
                        lcsql.AppendLine("   minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine("    from TBLCDSLONMARKET  ");
                        lcsql.AppendFormat("  where TBLCDSLONMARKET.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("  and TBLCDSLONMARKET.dexecutiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("  and TBLCDSLONMARKET.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine("    and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null  ");
                        // Only on-market references with nfiletype 3 are subtracted. The four
                        // closing parentheses end both nested selects and the two groups opened
                        // before them, so they must stay balanced if either select changes.
                        lcsql.AppendLine("    and nfiletype = 3)))) tbldirect   ");
                        // The outer where opens a parenthesis that the last condition of the block
                        // closes, keeping this block's conditions grouped before the next " Union
                        // all ".
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER   ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID     ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE           ");
                        // The outer date, firm and fees conditions repeat the inner ones because
                        // tbldirect holds only numbers. Without them, any other history row
                        // sharing a number, such as one with a different fees code, would join
                        // too.
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        // This join keeps only the history rows whose number survived the minus,
                        // which are the rows with no matching instruction reference.
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO   ");
                        lcsql.AppendLine(" And (nfeescode = 9) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )  ");

                    }

                }

                // From here on, each sale-side block prepends " Union all " only when nModeOption
                // is 0. With a single mode, that block is the first select, so no union is needed.
                if (nModeOption == 0 || nModeOption == 2)
                {
                    if (cTranoption == "S" || cTranoption == "B")
                    {
                        if (nModeOption == 0)
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER,   ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO,   ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE,     ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,            ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,            ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,                ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,          ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,                 ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,           ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,        ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,            ");
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE,  ");
                        lcsql.AppendLine(" '1' as cflag,   ");
                        // Off-market rows use the same layout as the on-market block; only
                        // csubflag, the fees test and the subtracted table change.
                        lcsql.AppendLine(" '2Off Market' as csubflag,  ");
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO     ");
                        lcsql.AppendLine("   From TBLCDSLTRNHISTORYNEW,TBLCDSLCLMAST, TBLCDSLISIN, ");
                        lcsql.AppendLine("        ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine("            from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW  ");
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=   to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // A sale-side off-market row is fees code 11 or 13, or fees code 0 with
                        // transaction type 17, 18, ATM or ACT and cdrcr 'D'. The outer parenthesis
                        // makes the '-10' test apply to both alternatives.
                        lcsql.AppendLine(" and ((NFEESCODE = 11 Or NFEESCODE = 13) or  (NFEESCODE = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and  ");
                        lcsql.AppendLine("   cdrcr = 'D')) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        // Here the subtracted references come from TBLCDSLOFFMARKET with no
                        // file-type condition, unlike the on-market block.
                        lcsql.AppendLine(" minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine("  from TBLCDSLOFFMARKET  ");
                        lcsql.AppendFormat(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" and TBLCDSLOFFMARKET.dexecutiondate >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLOFFMARKET.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine(" and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect  ");
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER         ");
                        lcsql.AppendLine(" and TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID            ");
                        lcsql.AppendLine(" and TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE                  ");
                        lcsql.AppendFormat("  and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("  and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendLine(" and TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO   ");
                        // The outer copy of the fees test trims ctransactiontype before the '-10'
                        // check, so a padded '-10' is excluded here as well.
                        lcsql.AppendLine(" and ((NFEESCODE = 11 Or NFEESCODE = 13) or (NFEESCODE = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'D')) and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )  ");
                    }

                }

                // The interdepository sale block follows the same pattern, with its own subflag
                // digit 3.
                if (nModeOption == 0 || nModeOption == 3)
                {
                    if (cTranoption == "S" || cTranoption == "B")
                    {
                        if (nModeOption == 0)
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE,    ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,           ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,           ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,               ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,         ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,                ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,          ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,       ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,           ");
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE,  ");
                        lcsql.AppendLine(" '1' as cflag,  ");
                        lcsql.AppendLine(" '3Interdepository' as csubflag,  ");
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)), -1, 'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO     ");
                        lcsql.AppendLine(" From TBLCDSLTRNHISTORYNEW,TBLCDSLCLMAST, TBLCDSLISIN,  ");
                        lcsql.AppendLine("((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine("    from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW  ");
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate >=   to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // Fees code 17 marks the interdepository sale rows taken into tbldirect.
                        lcsql.AppendLine(" and (NFEESCODE = 17) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        lcsql.AppendLine("  minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO  ");
                        // Numbers referenced in TBLCDSLINTERDEPOSITORY for the firm and range are
                        // removed, so only rows without an interdepository instruction remain.
                        lcsql.AppendLine(" from TBLCDSLINTERDEPOSITORY  ");
                        lcsql.AppendFormat(" where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" and TBLCDSLINTERDEPOSITORY.dexecutiondate >=   to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLINTERDEPOSITORY.dexecutiondate <=   to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine(" and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is not null)))) tbldirect  ");
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER   ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID      ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE            ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=   to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO   ");
                        lcsql.AppendLine(" And (NFEESCODE = 17) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )  ");

                    }

                }

                // The early pay-in block exists only on the sale side. With nModeOption 4 and
                // cTranoption "P", no block is appended at all.
                if (nModeOption == 0 || nModeOption == 4)
                {
                    if (cTranoption == "S" || cTranoption == "B")
                    {
                        if (nModeOption == 0)
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE,   ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,          ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,          ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,              ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,        ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,               ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,         ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,      ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,          ");
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE, ");
                        lcsql.AppendLine(" '1' as cflag, ");
                        lcsql.AppendLine(" '4Early Pay-In' as csubflag, ");
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)), -1,'Closure', TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as  cserialno, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO ");
                        lcsql.AppendLine("  From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN, ");
                        lcsql.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine(" from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcsql.AppendFormat("  where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("  and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // An early pay-in row is fees code 23 with transaction code '2277' or
                        // 'DBT', or fees code 0 with the same transaction codes, transaction type
                        // '4' or 'IDO', and cincludetransaction 'Y'. The outer parenthesis groups
                        // both alternatives before the '-10' test.
                        lcsql.AppendLine("    and ((NFEESCODE = 23 and   (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT' )    ) or   (NFEESCODE = 0 and ");
                        lcsql.AppendLine("   (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT') and  (ctransactiontype) in  ('4','IDO') and cincludetransaction = 'Y')) ");
                        lcsql.AppendLine("    and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        // Early pay-in references are subtracted from the on-market table, like
                        // the on-market block but with a different file type.
                        lcsql.AppendLine("   minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine("   from TBLCDSLONMARKET ");
                        lcsql.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" and TBLCDSLONMARKET.dexecutiondate >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLONMARKET.dexecutiondate <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine("   and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null ");
                        // Only on-market references with nfiletype 10 are subtracted here.
                        lcsql.AppendLine("   and TBLCDSLONMARKET.nfiletype = 10)))) tbldirect ");
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID  ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE   ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine("    and ((NFEESCODE = 23 and   (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT') ) or   (NFEESCODE = 0 and ");
                        lcsql.AppendLine("   (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT') and  (ctransactiontype) in ('4','IDO') and cincludetransaction = 'Y')) ");
                        lcsql.AppendLine("    and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                    }

                }

                // The NSCCL sale block, fees code 19, is the only block that subtracts references
                // found in any of the three instruction tables.
                if (nModeOption == 0 || nModeOption == 5)
                {
                    if (cTranoption == "S" || cTranoption == "B")
                    {
                        if (nModeOption == 0)
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER,      ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,         ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,         ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,             ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,       ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,              ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,        ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,     ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,         ");
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE, ");
                        lcsql.AppendLine(" '1' as cflag, ");
                        lcsql.AppendLine(" '5NSCCL' as csubflag, ");
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO ");
                        lcsql.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN, ");
                        lcsql.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine(" from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // Fees code 19 marks the NSCCL sale rows.
                        lcsql.AppendLine("  and (NFEESCODE = 19) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        // The minus is applied to the union of the three reference sets that
                        // follows, so a number found in any one of them is removed.
                        lcsql.AppendLine("  minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine(" from TBLCDSLONMARKET ");
                        lcsql.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLONMARKET.dexecutiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLONMARKET.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine("   and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null) ");
                        // Each extra source opens its own parenthesis here and closes it at its
                        // last condition, leaving the nesting balanced for the final four
                        // closings.
                        lcsql.AppendLine(" union (select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine("  from TBLCDSLOFFMARKET ");
                        lcsql.AppendFormat(" where TBLCDSLOFFMARKET.nfirmnumber =  {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLOFFMARKET.dexecutiondate >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLOFFMARKET.dexecutiondate <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine(" and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null) ");
                        lcsql.AppendLine(" union (select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine(" from TBLCDSLINTERDEPOSITORY ");
                        lcsql.AppendFormat(" where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLINTERDEPOSITORY.dexecutiondate >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLINTERDEPOSITORY.dexecutiondate <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // These four closings end the interdepository select, the group of three
                        // sources, the tbldirect select and its outer group.
                        lcsql.AppendLine("   and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID  ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE ");
                        lcsql.AppendFormat("  And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("  And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("  And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine(" And (NFEESCODE = 19) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");

                    }

                }


                // The purchase side starts here. Its on-market block prepends " Union all " only
                // when cTranoption is "B", because then at least one sale-side block already
                // precedes it.
                if (nModeOption == 0 || nModeOption == 1)
                {
                    if (cTranoption == "P" || cTranoption == "B")
                    {
                        // With mode 1 and "B", the on-market sale block always comes first, so the
                        // union is required. With "P" alone, this is the first select and must not
                        // start with a union.
                        if (cTranoption == "B")
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,      ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,      ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,          ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,    ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,           ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,     ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,      ");
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE, ");
                        // Purchase rows carry cflag '2'. csubflag keeps the same digits as the
                        // sale side, so both sides can be grouped by type.
                        lcsql.AppendLine(" '2' as cflag, ");
                        lcsql.AppendLine(" '1On Market' as csubflag, ");
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO ");
                        lcsql.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST,TBLCDSLISIN,   ");
                        lcsql.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine(" from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("  and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // Fees code 6 marks the on-market purchase rows. As on the sale side,
                        // references with nfiletype 3 are subtracted.
                        lcsql.AppendLine("  and (nfeescode = 6) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        lcsql.AppendLine("  minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine(" from TBLCDSLONMARKET ");
                        lcsql.AppendFormat(" where TBLCDSLONMARKET.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" and TBLCDSLONMARKET.dexecutiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLONMARKET.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine(" and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null ");
                        lcsql.AppendLine(" and nfiletype = 3)))) tbldirect ");
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER    ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE       ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine(" And (nfeescode = 6) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");

                    }

                }

                // There is no purchase-side early pay-in block, so the purchase side jumps from
                // mode 3 to mode 5.
                if (nModeOption == 0 || nModeOption == 2)
                {
                    if (cTranoption == "P" || cTranoption == "B")
                    {
                        // A union is needed when a sale block precedes ("B") or when an earlier
                        // purchase block precedes (mode 0). Example: mode 0 with "P" skips the
                        // union before the on-market purchase block but adds it here.
                        if (cTranoption == "B" || nModeOption == 0)
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,       ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,       ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,           ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,     ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,            ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,      ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,   ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,       ");
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE, ");
                        lcsql.AppendLine(" '2' as cflag, ");
                        lcsql.AppendLine(" '2Off Market' as csubflag, ");
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO ");
                        lcsql.AppendLine(" From TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN, ");
                        lcsql.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine("  from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // A purchase-side off-market row is fees code 10 or 12, or fees code 0
                        // with transaction type 17, 18, ATM or ACT and cdrcr 'C'. The credit test
                        // keeps these rows apart from the sale-side ones, which need 'D'.
                        lcsql.AppendLine("   and ((NFEESCODE = 10 Or NFEESCODE = 12) or  (NFEESCODE = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and  cdrcr = 'C')) and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        lcsql.AppendLine(" minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendLine("  from TBLCDSLOFFMARKET ");
                        lcsql.AppendFormat(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLOFFMARKET.dexecutiondate >=   to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLOFFMARKET.dexecutiondate <=   to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine("   and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID   ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE   ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >= to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", lnFirmnumber);
                        lcsql.AppendLine(" And  TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine(" And ((NFEESCODE = 10 Or NFEESCODE = 12) or (NFEESCODE = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'C')) and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");

                    }

                }

                // The interdepository purchase block uses the same union rule as the other later
                // purchase blocks.
                if (nModeOption == 0 || nModeOption == 3)
                {
                    if (cTranoption == "P" || cTranoption == "B")
                    {
                        if (cTranoption == "B" || nModeOption == 0)
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        // This block uses AppendFormat without arguments instead of AppendLine, so
                        // no line breaks are added. Each piece starts with a space, which keeps
                        // the SQL words apart. Any brace added to these strings would be read as a
                        // format item.
                        lcsql.AppendFormat(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER, ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO,");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE,  ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.NFEESCODE,         ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.CISINCODE,         ");
                        lcsql.AppendFormat(" TBLCDSLISIN.CISINSHORTNAME,             ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,       ");
                        lcsql.AppendFormat(" TBLCDSLCLMAST.CCLIENTNAME,              ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,        ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,     ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.NQUANTITY,         ");
                        lcsql.AppendFormat(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE, ");
                        lcsql.AppendFormat(" '2' as cflag, ");
                        lcsql.AppendFormat(" '3Interdepository' as csubflag, ");
                        lcsql.AppendFormat(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)), -1,'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcsql.AppendFormat(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO  ");
                        lcsql.AppendFormat("  From TBLCDSLTRNHISTORYNEW,TBLCDSLCLMAST,TBLCDSLISIN, ");
                        lcsql.AppendFormat(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendFormat(" from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber =  {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=   to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // Fees code 16 marks the interdepository purchase rows.
                        lcsql.AppendFormat(" and (NFEESCODE = 16) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        lcsql.AppendFormat(" minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        // References from TBLCDSLINTERDEPOSITORY for the firm and range are
                        // subtracted, as on the sale side.
                        lcsql.AppendFormat("  from TBLCDSLINTERDEPOSITORY ");
                        lcsql.AppendFormat(" where TBLCDSLINTERDEPOSITORY.nfirmnumber =  {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLINTERDEPOSITORY.dexecutiondate >=   to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLINTERDEPOSITORY.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcsql.AppendFormat(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER   ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE       ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=   to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nfirmnumber =  {0} ", lnFirmnumber);
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO ");
                        lcsql.AppendFormat(" And (NFEESCODE = 16) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                    }

                }

                // The NSCCL purchase block also follows the later-block union rule.
                if (nModeOption == 0 || nModeOption == 5)
                {
                    if (cTranoption == "P" || cTranoption == "B")
                    {
                        if (cTranoption == "B" || nModeOption == 0)
                        {
                            lcsql.AppendLine(" Union all ");
                        }
                        lcsql.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO, ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE,   ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE,          ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE,          ");
                        lcsql.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,              ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID,        ");
                        lcsql.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,               ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP,         ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID,      ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,          ");
                        lcsql.AppendLine(" NVL(TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE, 0) As NCDSLRATEAPPLICABLE,  ");
                        lcsql.AppendLine(" '2' as cflag,  ");
                        lcsql.AppendLine(" '5NSCCL' as csubflag,  ");
                        lcsql.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',TBLCDSLTRNHISTORYNEW.cslipno||to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno,  ");
                        lcsql.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO  ");
                        lcsql.AppendLine(" From TBLCDSLTRNHISTORYNEW,   ");
                        lcsql.AppendLine(" TBLCDSLCLMAST,             ");
                        lcsql.AppendLine(" TBLCDSLISIN,               ");
                        lcsql.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine("  from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW  ");
                        lcsql.AppendFormat(" where TBLCDSLTRNHISTORYNEW.nfirmnumber =  {0} ", lnFirmnumber);
                        lcsql.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("   and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        // Fees code 18 marks the NSCCL purchase rows.
                        lcsql.AppendLine("   and (NFEESCODE = 18) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        lcsql.AppendLine(" minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO  ");
                        // Unlike the NSCCL sale block, only the off-market table's references are
                        // subtracted here.
                        lcsql.AppendLine("   from TBLCDSLOFFMARKET  ");
                        lcsql.AppendFormat("  where TBLCDSLOFFMARKET.nfirmnumber =  {0} ", lnFirmnumber);
                        lcsql.AppendFormat("    and TBLCDSLOFFMARKET.dexecutiondate >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat("    and TBLCDSLOFFMARKET.dexecutiondate <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendLine("    and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect  ");
                        lcsql.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER   ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID  ");
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE        ");
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  to_date('{0}','dd/mm/yyyy') ", ldFromdate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= to_date('{0}','dd/mm/yyyy') ", ldTodate.ToString("dd/MM/yyyy"));
                        lcsql.AppendFormat(" And TBLCDSLTRNHISTORYNEW.nfirmnumber =  {0} ", lnFirmnumber);
                        lcsql.AppendLine(" And TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcsql.AppendLine(" And (NFEESCODE = 18) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )  ");

                    }

                }
                // The message is set before the query runs, so a caller sees "OK" only when the
                // text was built. If execution throws, the catch replaces it.
                lcErrorMessage = "OK";
                // The query text is added only on request, after a line break and the label "Query
                // : ".
                if (lbReturnError == true)
                {
                    lcErrorMessage = "OK" + System.Environment.NewLine + "Query : " + lcsql.ToString();
                }


                // The whole union goes to the database as one statement. There is no trailing
                // semicolon, and nothing is appended after the last block.
                return this.ExecuteDataTable(lcsql.ToString());
            }
            catch (Exception ex)
            {
                // On failure the message holds the stack trace rather than the exception message.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcsql.ToString();
                }
                // The rethrow keeps the original stack. The ref message is already set, so the
                // caller gets both the exception and the text.
                throw;
            }
        }

    }
}
