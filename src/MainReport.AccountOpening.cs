/*
 * Builds and runs two Oracle reports on one firm's client accounts whose opening date falls
 * between two dates, and returns each as a DataTable. Each method assembles SQL text in a
 * StringBuilder, writing the firm number and dates straight into the text. When asked, it adds a
 * subquery that keeps only the branches the given operator may see. The finished text goes to
 * ExecuteDataTable, inherited from ValidateConnection. The first report gives a short list of
 * clients with flag, branch and family code. The second adds holder names, address, bank, group
 * and contact details, plus one row per issued instruction-slip book; both set the ref message
 * before returning or rethrowing.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Text;


namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns clients of vFirmnumber opened between vFromdate and vTodate inclusive, joined to
        /// their detail and flag rows and sorted by client name. All three tables are inner-joined
        /// on firm number and client id, so a client lacking a detail or flag row is left out. A
        /// client with several matching rows appears once per combination.
        /// </summary>
        public DataTable GetDatadorrotroI(long vFirmnumber,
                                                       DateTime vFromdate,
                                                       DateTime vTodate,
                                                       Boolean vIsBranch,
                                                       String vFinancialyear,
                                                       String vUsername,
                                                       ref String lcErrorMessage,
                                                       Boolean lbReturnError = false)
        {
            // Declared before the try so the catch can append whatever query text was built, even
            // if building stopped partway.
            StringBuilder lcQuery = new StringBuilder();
            try
            {
                // Every fragment goes through AppendFormat, even those without arguments, so a
                // literal brace in the SQL text would be read as a format item; the spaces at each
                // fragment's edges keep keywords and names from running together.
                lcQuery.AppendFormat("select  tblcdslclmast.nfirmnumber,tblcdslclmast.cclientboid,tblcdslclmast.cclientname ,tblcdslclflagdetails.crestrictdisissue,tblcdslcldetails.daccountopeningdate,  ");
                lcQuery.AppendFormat("  TBLCDSLCLMAST.cbranchcode, TBLCDSLCLMAST.cfamilycode ");                
                lcQuery.AppendFormat(" from  TBLCDSLCLMAST , TBLCDSLCLFLAGDETAILS,tblcdslcldetails  ");
                // vFirmnumber is a long, so it enters the text as bare digits with no quotes.
                lcQuery.AppendFormat(" Where TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                // Dates are written as day/month/year text and parsed back with the matching
                // to_date mask; the format keeps only the calendar day of each bound and drops the
                // time of day.
                lcQuery.AppendFormat(" and tblcdslcldetails.daccountopeningdate  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and tblcdslcldetails.daccountopeningdate  <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = tblcdslcldetails.nfirmnumber ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.cclientboid = tblcdslcldetails.cclientboid ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid ");
                // When set, only clients whose branch code is in the subquery below are kept; when
                // clear, every branch of the firm is reported.
                if (vIsBranch)
                {
                    // First source of branches: those tied to the operator for the given financial
                    // year. A null year or user name becomes an empty string, and each single
                    // quote is doubled so the value stays inside one SQL string literal.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", (vFinancialyear ?? String.Empty).Replace("'", "''"), vFirmnumber, (vUsername ?? String.Empty).Replace("'", "''"));
                    // Second source of branches: sub-branches where the same operator has
                    // Callowdplogin set to 'Y'. UNION merges both lists, and the closing
                    // parenthesis here ends the IN subquery opened above.
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, (vUsername ?? String.Empty).Replace("'", "''"));
                }
                // Sorts by the third selected column, cclientname.
                lcQuery.AppendFormat(" Order by 3 ");


                // Set before the query runs, so a successful call leaves "OK" in the caller's
                // variable.
                lcErrorMessage = "OK";
                // The DataTable from ExecuteDataTable is returned as it comes.
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception Ex)
            {
                // The message carries the exception's stack trace text rather than its message
                // text.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                // The query text is added only when the caller asks for it through lbReturnError.
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                // Rethrows the original exception after the ref message is set, so the caller
                // receives both the exception and the message.
                throw;
            }
        }

        /// <summary>
        /// Returns the detailed account report for clients of vFirmnumber opened between vFromdate
        /// and vTodate, sorted by client id. It is a UNION of two selects with the same columns in
        /// the same order. The first select gives one row per instruction-slip book issued to a
        /// client within the date range. The second gives one row with placeholder book columns
        /// for each client that had no book issued within the date range.
        /// </summary>
        public DataTable GetDatadorrotroII(long vFirmnumber,
                                                         DateTime vFromdate,
                                                         DateTime vTodate,
                                                         Boolean vIsBranch,
                                                         String vFinancialyear,
                                                         String vUsername,
                                                         ref String lcErrorMessage,
                                                         Boolean lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            StringBuilder lcBranchCondition = new StringBuilder();
            try
            {
                // Column order here must match the second select position by position, because
                // UNION pairs columns by position, not by name.
                lcQuery.AppendFormat("  select tblcdslclmast.nfirmnumber,                       ");
                lcQuery.AppendFormat("  tblcdslclmast.cclientboid,                              ");
                lcQuery.AppendFormat("  tblcdslclmast.cclientname,                              ");
                // Each holder name joins the trimmed first, middle and last parts with single
                // spaces. With Oracle's || a null part adds nothing, so first "A", null middle and
                // last "B" give "A  B", with two spaces.
                lcQuery.AppendFormat("  trim(tblcdslcuststholder.cshfirstname) || ' ' ||        ");
                lcQuery.AppendFormat("  trim(tblcdslcuststholder.cshmiddlename) || ' ' ||       ");
                lcQuery.AppendFormat("  trim(tblcdslcuststholder.cshlastname) as cshname,       ");
                // The same construction for the second set of holder name parts, returned as
                // cthname.
                lcQuery.AppendFormat("  trim(tblcdslcuststholder.cthfirstname) || ' ' ||        ");
                lcQuery.AppendFormat("  trim(tblcdslcuststholder.cthmiddlename) || ' ' ||       ");
                lcQuery.AppendFormat("  trim(tblcdslcuststholder.cthlastname) as cthname,       ");
                lcQuery.AppendFormat("  tblcdslclflagdetails.crestrictdisissue,                 ");
                lcQuery.AppendFormat("  tblcdslcldetails.daccountopeningdate,                   ");
                lcQuery.AppendFormat("  TBLCDSLCLMAST.Cclientstatus,                            ");
                lcQuery.AppendFormat("  tblcdslcldetails.cclientaddress1,                       ");
                lcQuery.AppendFormat("  tblcdslcldetails.cclientaddress2,                       ");
                lcQuery.AppendFormat("  tblcdslcldetails.cclientaddress3,                       ");
                lcQuery.AppendFormat("  tblcdslcldetails.cclientcity,                           ");
                lcQuery.AppendFormat("  tblcdslcldetails.cclientstate,                          ");
                lcQuery.AppendFormat("  tblcdslcldetails.cclientpincode,                        ");
                lcQuery.AppendFormat("  tblcdslclientchq.cdisbooktype,                          ");
                lcQuery.AppendFormat("  tblcdslclientchq.nbooknumber,                           ");
                lcQuery.AppendFormat("  tblcdslclientchq.dissuedon,                             ");
                lcQuery.AppendFormat("  tblcdslclientchq.nstartchequeno,                        ");
                // The last slip number of a book is the start plus the count minus one; a book
                // starting at 101 with 10 slips ends at 110.
                lcQuery.AppendFormat("  tblcdslclientchq.nstartchequeno + tblcdslclientchq.ntotalcheques - 1 as nendchequeno, ");
                lcQuery.AppendFormat("  tblcdslclientchq.ntotalcheques,                         ");
                lcQuery.AppendFormat("  tblcdslcldetails.citpannumber,                          ");
                lcQuery.AppendFormat("  tblcdslclmast.Cldclientcode ,                           ");
                lcQuery.AppendFormat("  tblcdslbank.cdpbankname,                                ");
                lcQuery.AppendFormat("  tblcdslcldetails.cdividendbankacno,                     ");
                lcQuery.AppendFormat("  tblcdslcldetails.cdividendbankcode,                     ");
                lcQuery.AppendFormat("  tblcdslcldetails.cdividendbankbranch,                   ");
                lcQuery.AppendFormat("  tblcdslgrmast.cgroupname,                               ");
                lcQuery.AppendFormat("  tblcdslcldetails.cclienttelephoneno,                    ");
                lcQuery.AppendFormat("  tblcdslcldetails.cemailaddress                          ");
                lcQuery.AppendFormat("  from TBLCDSLCLMAST,                                     ");
                lcQuery.AppendFormat("      TBLCDSLCLFLAGDETAILS,                               ");
                lcQuery.AppendFormat("      tblcdslcldetails,                                   ");
                lcQuery.AppendFormat("      tblcdslcuststholder,                                ");
                lcQuery.AppendFormat("      tblcdslbank,                                        ");
                lcQuery.AppendFormat("      tblcdslclientchq,                                   ");
                lcQuery.AppendFormat("      tblcdslgrmast                                       ");
                lcQuery.AppendFormat(" Where TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                // Both the opening date and the book's issue date are range-checked, so this select
                // and the second one, which takes clients with no book issued in the range, do not
                // overlap.
                lcQuery.AppendFormat("  and tblcdslcldetails.daccountopeningdate  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("  and tblcdslcldetails.daccountopeningdate  <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("  and tblcdslclientchq.dissuedon  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("  and tblcdslclientchq.dissuedon  <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tblcdslcldetails.nfirmnumber(+)                ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.cclientboid = tblcdslcldetails.cclientboid(+)                ");
                // The (+) marks Oracle outer joins, so a missing group, flag, holder or bank row
                // leaves those columns null instead of dropping the client.
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.Nfirmnumber = tblcdslgrmast.Nfirmnumber (+)                  ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.Cgroupcode = tblcdslgrmast.cgroupcode(+)                     ");
                // The slip-book table is joined without (+), so this select returns only clients
                // with at least one book, one row per book.
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tblcdslclientchq.nfirmnumber                ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.cclientboid = tblcdslclientchq.cclientboid                ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber(+)            ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid(+)            ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber = tblcdslcuststholder.nfirmnumber(+)             ");
                lcQuery.AppendFormat("  and TBLCDSLCLMAST.cclientboid = tblcdslcuststholder.cclientboid(+)             ");   
                // The bank is matched on both the dividend bank code and branch; if either finds
                // no match, the bank name is null.
                lcQuery.AppendFormat("  and tblcdslcldetails.cdividendbankcode = tblcdslbank.cdpbankmicrcode(+)     ");
                lcQuery.AppendFormat("  and tblcdslcldetails.cdividendbankbranch = tblcdslbank.cdpbranch(+)        ");
                // This branch filter closes inside the first select; the second select applies the
                // same filter to its own rows.
                if (vIsBranch)
                {
                    // Same operator branch list as in GetDatadorrotroI, with the same null
                    // handling and quote doubling.
                    lcBranchCondition.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", (vFinancialyear ?? String.Empty).Replace("'", "''"), vFirmnumber, (vUsername ?? String.Empty).Replace("'", "''"));
                    lcBranchCondition.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, (vUsername ?? String.Empty).Replace("'", "''"));
                }
                lcQuery.Append(lcBranchCondition);

                // The second select starts here. UNION also drops rows that are identical across
                // both selects. In this part the flag rows are required, since they are joined
                // without (+).
                lcQuery.AppendFormat("   union  select tblcdslclmast.nfirmnumber,                                    ");
                lcQuery.AppendFormat("   tblcdslclmast.cclientboid,                                                  ");
                lcQuery.AppendFormat("   tblcdslclmast.cclientname,                                                  ");
                lcQuery.AppendFormat("   trim(tblcdslcuststholder.cshfirstname) || ' ' ||                            ");
                lcQuery.AppendFormat("   trim(tblcdslcuststholder.cshmiddlename) || ' ' ||                           ");
                lcQuery.AppendFormat("   trim(tblcdslcuststholder.cshlastname) as cshname,                           ");
                lcQuery.AppendFormat("   trim(tblcdslcuststholder.cthfirstname) || ' ' ||                            ");
                lcQuery.AppendFormat("   trim(tblcdslcuststholder.cthmiddlename) || ' ' ||                           ");
                lcQuery.AppendFormat("   trim(tblcdslcuststholder.cthlastname) as cthname,                           ");
                lcQuery.AppendFormat("   tblcdslclflagdetails.crestrictdisissue,                                     ");
                lcQuery.AppendFormat("   tblcdslcldetails.daccountopeningdate,                                       ");
                lcQuery.AppendFormat("   TBLCDSLCLMAST.Cclientstatus,                                                ");
                lcQuery.AppendFormat("   tblcdslcldetails.cclientaddress1,                                           ");
                lcQuery.AppendFormat("   tblcdslcldetails.cclientaddress2,                                           ");
                lcQuery.AppendFormat("   tblcdslcldetails.cclientaddress3,                                           ");
                lcQuery.AppendFormat("   tblcdslcldetails.cclientcity,                                               ");
                lcQuery.AppendFormat("   tblcdslcldetails.cclientstate,                                              ");
                lcQuery.AppendFormat("   tblcdslcldetails.cclientpincode,                                            ");
                // Placeholders keep the book columns aligned in count and type with the first
                // select: a blank type, zero numbers and a null issue date.
                lcQuery.AppendFormat("   ' ' as cdisbooktype,                                                        ");
                lcQuery.AppendFormat("   0 as nbooknumber,                                                           ");
                lcQuery.AppendFormat("   null as dissuedon,                                                          ");
                lcQuery.AppendFormat("   0 as nstartchequeno,                                                        ");
                lcQuery.AppendFormat("   0 as nendchequeno,                                                          ");
                lcQuery.AppendFormat("   0 as ntotalcheques,                                                         ");
                lcQuery.AppendFormat("   tblcdslcldetails.citpannumber,                                              ");
                lcQuery.AppendFormat("   tblcdslclmast.Cldclientcode ,                                               ");
                lcQuery.AppendFormat("   tblcdslbank.cdpbankname,                                                    ");
                lcQuery.AppendFormat("   tblcdslcldetails.cdividendbankacno,                                         ");
                lcQuery.AppendFormat("   tblcdslcldetails.cdividendbankcode,                                         ");
                lcQuery.AppendFormat("   tblcdslcldetails.cdividendbankbranch,                                       ");
                lcQuery.AppendFormat("   tblcdslgrmast.cgroupname,                                                   ");
                lcQuery.AppendFormat("   tblcdslcldetails.cclienttelephoneno,                                        ");
                lcQuery.AppendFormat("   tblcdslcldetails.cemailaddress                                              ");
                lcQuery.AppendFormat("   from TBLCDSLCLMAST,                                                         ");
                lcQuery.AppendFormat("       TBLCDSLCLFLAGDETAILS,                                                   ");
                lcQuery.AppendFormat("       tblcdslcldetails,                                                       ");
                lcQuery.AppendFormat("       tblcdslcuststholder,                                                    ");
                lcQuery.AppendFormat("       tblcdslbank,                                                            ");
                lcQuery.AppendFormat("       tblcdslgrmast                                                           ");
                lcQuery.AppendFormat("  Where TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendFormat("   and tblcdslcldetails.daccountopeningdate  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("   and tblcdslcldetails.daccountopeningdate  <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.nfirmnumber = tblcdslcldetails.nfirmnumber                ");
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.cclientboid = tblcdslcldetails.cclientboid                ");
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.Nfirmnumber = tblcdslgrmast.Nfirmnumber (+)               ");
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.Cgroupcode = tblcdslgrmast.cgroupcode(+)                  ");
                // A client is listed here only when none of its books was issued between the two
                // dates. Inside the subquery, the firm and opening-date conditions test the outer
                // detail row it refers to.
                lcQuery.AppendFormat("   and not exists (select 'x' from tblcdslclientchq where                      ");
                lcQuery.AppendFormat("   tblcdslcldetails.nfirmnumber = tblcdslclientchq.nfirmnumber                 ");
                lcQuery.AppendFormat("   and tblcdslcldetails.cclientboid = tblcdslclientchq.cclientboid             ");               
                lcQuery.AppendFormat("   and tblcdslcldetails.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendFormat("   and tblcdslcldetails.daccountopeningdate  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("   and tblcdslcldetails.daccountopeningdate  <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));                
                lcQuery.AppendFormat("   and tblcdslclientchq.dissuedon  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                // The closing parenthesis ends the not-exists subquery; the conditions after it
                // belong to the outer select again.
                lcQuery.AppendFormat("   and tblcdslclientchq.dissuedon  <=  to_date('{0}','dd/mm/yyyy') ) ", vTodate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber           ");
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid           ");
                // The holder and bank joins stay outer here, as in the first select, so missing
                // rows leave nulls.
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.nfirmnumber = tblcdslcuststholder.nfirmnumber(+)           ");
                lcQuery.AppendFormat("   and TBLCDSLCLMAST.cclientboid = tblcdslcuststholder.cclientboid(+)           ");
                lcQuery.AppendFormat("   and tblcdslcldetails.cdividendbankcode = tblcdslbank.cdpbankmicrcode(+)    ");
                lcQuery.AppendFormat("   and tblcdslcldetails.cdividendbankbranch = tblcdslbank.cdpbranch(+)        ");
                lcQuery.Append(lcBranchCondition);

                // Orders the whole union result by its second column, cclientboid.
                lcQuery.AppendFormat(" Order by 2 ");
                // As in GetDatadorrotroI, "OK" is set before the query runs.
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception Ex)
            {
                // Same handling as GetDatadorrotroI: the message holds the stack trace text, the
                // query text is added only on request, and the original exception is rethrown.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }

    }

}
