/*
 * Builds Oracle SQL text for three fee-billing reports and runs it through ExecuteDataTable,
 * returning the resulting DataTable. Each method adds filters from its arguments. Dates are
 * rendered with the "dd/MM/yyyy" pattern and parsed back with to_date, and text values pass
 * through SqlQuoteEscape before they are placed inside quoted literals. Optional filters are added
 * only when their argument is not null or whitespace. When branch restriction is on, rows are
 * limited to branch codes listed for the operator in tblCdslInetuser for the financial year, or in
 * TBLCDSLIESUBBRANCH with Callowdplogin 'Y'. lcErrorMessage is set to "OK" just before execution.
 */
using System;
using System.Data;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns one row per bill summary whose transaction window lies inside the requested
        /// dates and whose amount is positive, joined to client, fee scheme, flag, branch and
        /// family details. Every join is inner, so a client missing from any of these tables drops
        /// out. If more than one customer fee row covers a bill's start date, that bill appears
        /// once per matching fee row.
        /// </summary>
        public DataTable GetDataForFeeBillSummary(long vFirmnumber, string vFeecode, DateTime vFromdate, DateTime vTodate, Boolean vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, Boolean lbReturnError = false)
        {
            // Declared outside the try block so the catch block can add the text built so far to
            // the error message.
            var lcQuery = new StringBuilder();
            try
            {
                // AppendFormat is called here without arguments, so the text must contain no
                // braces or it throws FormatException. to_number turns the bill number into a
                // numeric column, and a bill number that is not numeric makes the query fail.
                lcQuery.AppendFormat("select  TBLCDSLCUSTFEE.cfeesmaincode,TBLCDSLBILLSUMMARY.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLCLFLAGDETAILS.cbsdaaccount,TBLCDSLBILLSUMMARY.dbilldate,to_number(TBLCDSLBILLSUMMARY.cbillnumber) as nbillnumber, ");
                lcQuery.AppendFormat(" TBLCDSLBILLSUMMARY.dstarttransactiondate,TBLCDSLBILLSUMMARY.dendtransactiondate,TBLCDSLBILLSUMMARY.nbillamount,TBLCDSLCLMAST.cbranchcode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cfamilyname ");
                lcQuery.AppendFormat(" from TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCLMAST TBLCDSLCLMAST, TBLCDSLCUSTFEE,TBLCDSLCLFLAGDETAILS,tblcdslbrmast,TBLCDSLFAMILY ");
                lcQuery.AppendFormat(" Where TBLCDSLBILLSUMMARY.nfirmnumber = {0} ", vFirmnumber);
                // Both ends are inclusive, and the bill must start on or after the from date and
                // end on or before the to date. A bill that straddles either boundary is left out.
                lcQuery.AppendFormat(" and TBLCDSLBILLSUMMARY.dstarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLBILLSUMMARY.dendtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // Bills with zero or negative amounts are excluded.
                lcQuery.AppendFormat(" and TBLCDSLBILLSUMMARY.nbillamount > 0 ");
                // The bill, the client master, the customer fee and the flag details are all
                // matched on firm plus client BO id.
                lcQuery.AppendFormat(" and TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendFormat(" and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendFormat(" and TBLCDSLCUSTFEE.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendFormat(" and TBLCDSLCUSTFEE.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendFormat(" and TBLCDSLCUSTFEE.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber ");
                lcQuery.AppendFormat(" and TBLCDSLCUSTFEE.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid ");


                // A client whose branch code has no row in the branch master for the firm is
                // dropped.
                lcQuery.AppendFormat("  And TBLCDSLCLMAST.nFirmnumber = tblcdslbrmast.nFirmnumber ");
                lcQuery.AppendFormat("  And TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");


                // A family matches only within the same firm and the same branch. A client whose
                // family code is registered under another branch is dropped.
                lcQuery.AppendFormat("  And TBLCDSLCLMAST.nFirmnumber = TBLCDSLFAMILY.nFirmnumber ");
                lcQuery.AppendFormat("  And TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                lcQuery.AppendFormat("  And TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");

                // The fee row that applies is chosen by the bill's start date, and BETWEEN
                // includes both of its end dates.
                lcQuery.AppendFormat(" and TBLCDSLBILLSUMMARY.dstarttransactiondate between TBLCDSLCUSTFEE.dfromdate and TBLCDSLCUSTFEE.dtodate ");
                // A null or blank fee code means no scheme filter. Otherwise the match is exact,
                // unlike the prefix match used in GetDataForClientBillFeeTranDet.
                if (string.IsNullOrWhiteSpace(vFeecode) == false)
                {
                    lcQuery.AppendFormat(" And TBLCDSLCUSTFEE.cfeesmaincode = '{0}' ", SqlQuoteEscape(vFeecode));
                }
                if (vIsBranch == true)
                {
                    // The opening parenthesis of this IN list is closed at the end of the next
                    // line, so the two appends must stay together and in this order.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", SqlQuoteEscape(vFinancialyear), vFirmnumber, SqlQuoteEscape(vUsername));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, SqlQuoteEscape(vUsername));

                }
                // Sorts by the third select column, cclientname. Reordering the select list
                // changes the sort.
                lcQuery.AppendFormat(" Order by 3 ");
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch
            (Exception lc)
            {
                // Only the stack trace is recorded, not the exception message. Because
                // lcErrorMessage is passed by ref, the caller sees this text even though the
                // exception propagates.
                lcErrorMessage = "Error : " + lc.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    // The query text is included only when the caller asks for it with
                    // lbReturnError.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                // A bare throw rethrows the original exception with its stack intact.
                throw;
            }
        }

        /// <summary>
        /// Lists transaction history rows for one fee code inside the date range, each with its
        /// client, fee scheme period, free-instruction data and the latest bill-data record if one
        /// exists. A WITH clause picks the newest bill-data row per transaction key, and an outer
        /// join attaches it. This method has no catch, so exceptions from ExecuteDataTable reach
        /// the caller unchanged.
        /// </summary>
        public DataTable GetDataForClientBillFeeTranDet(long vFirmnumber, string vBranchcode, DateTime vFromdate, DateTime vTodate, string vClientcode, string vFeesscheme, int vfeescode, Boolean vIsBranch, string vFinancialyear, string vUsername, ref string lcErrorMessage, Boolean lbReturnError = false)
        {
            string lcQuery = string.Empty;

            // The CTE tblcdslclbill reduces bill data to one row per transaction key and keeps
            // only rows at that key's latest dmodifiedon.
            lcQuery = "           with tblcdslclbill as                                                                         ";

            lcQuery = lcQuery + " (select tblcdslclbilldata.nfirmnumber, tblcdslclbilldata.dtransactiondate,                             ";
            lcQuery = lcQuery + "        tblcdslclbilldata.cclientboid, tblcdslclbilldata.ctransactiontype,                             ";
            lcQuery = lcQuery + "        tblcdslclbilldata.cisincode, tblcdslclbilldata.ncdsltransactionno,                             ";
            lcQuery = lcQuery + "        tblcdslclbilldata.ccountersettlementid, tblcdslclbilldata.ncdsltradeno,                        ";
            lcQuery = lcQuery + "        tblcdslclbilldata.ctransactionstatuscode, tblcdslclbilldata.ctransactioncode,                  ";
            // When several rows share the same key and the latest timestamp, min picks one fee
            // main code by string order. For example, 'A1' and 'B2' give 'A1'.
            lcQuery = lcQuery + "        tblcdslclbilldata.nfeescode, min(tblcdslclbilldata.cfeesmaincode) as cfeesmaincodeaudit        ";
            lcQuery = lcQuery + "   from tblcdslclbilldata,                                                                             ";
            // The inline view d computes the latest dmodifiedon for each transaction key within
            // the firm, the dates and the fee code.
            lcQuery = lcQuery + "        (select nfirmnumber, dtransactiondate, cclientboid, ctransactiontype, cisincode,               ";
            lcQuery = lcQuery + "                 ncdsltransactionno, ccountersettlementid, ncdsltradeno, ctransactionstatuscode,       ";
            lcQuery = lcQuery + "                 ctransactioncode, nfeescode,                                                          ";
            lcQuery = lcQuery + "                 max(tblcdslclbilldata.dmodifiedon) as dmodifiedon                                     ";
            lcQuery = lcQuery + "            from tblcdslclbilldata                                                                     ";

            lcQuery = lcQuery + string.Format("           where nfirmnumber = {0} ", vFirmnumber);
            lcQuery = lcQuery + string.Format("              and dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
            lcQuery = lcQuery + string.Format("             and dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
            lcQuery = lcQuery + string.Format("             and nfeescode = {0} ", vfeescode);
            // The client filter is applied inside d and again on the outer rows below, so both
            // must change together.
            if (!string.IsNullOrWhiteSpace(vClientcode))
            {
                lcQuery = lcQuery + string.Format("    and tblcdslclbilldata.cclientboid='{0}' ", SqlQuoteEscape(vClientcode));
            }
            lcQuery = lcQuery + "           group by nfirmnumber, dtransactiondate, cclientboid, ctransactiontype, cisincode,           ";
            lcQuery = lcQuery + "                    ncdsltransactionno, ccountersettlementid, ncdsltradeno, ctransactionstatuscode,    ";
            lcQuery = lcQuery + "                    ctransactioncode, nfeescode ) d                                                    ";

            // Joining back on every key column plus dmodifiedon keeps only the bill-data rows that
            // carry the latest modification time.
            lcQuery = lcQuery + "  where tblcdslclbilldata.nfirmnumber = d.nfirmnumber                                                  ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.dtransactiondate = d.dtransactiondate                                        ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.cclientboid = d.cclientboid                                                  ";
            lcQuery = lcQuery + "    and  (tblcdslclbilldata.ctransactiontype) =  (d.ctransactiontype)                                       ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.cisincode = d.cisincode                                                      ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.ncdsltransactionno = d.ncdsltransactionno                                    ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.ccountersettlementid = d.ccountersettlementid                                ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.ncdsltradeno = d.ncdsltradeno                                                ";
            lcQuery = lcQuery + "    and  (tblcdslclbilldata.ctransactionstatuscode) =  (d.ctransactionstatuscode)                            ";
            lcQuery = lcQuery + "    and  (tblcdslclbilldata.ctransactioncode) =  (d.ctransactioncode)                                        ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.nfeescode = d.nfeescode                                                      ";
            lcQuery = lcQuery + "    and tblcdslclbilldata.dmodifiedon = d.dmodifiedon                                                  ";

            // These repeat the d filters on the outer rows and must stay consistent with them.
            lcQuery = lcQuery + string.Format("    and tblcdslclbilldata.nfirmnumber = {0} ", vFirmnumber);
            lcQuery = lcQuery + string.Format("    and tblcdslclbilldata.dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
            lcQuery = lcQuery + string.Format("     and tblcdslclbilldata.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));

            lcQuery = lcQuery + string.Format("   and tblcdslclbilldata.nfeescode ={0} ", vfeescode);



            if (!string.IsNullOrWhiteSpace(vClientcode))
            {
                lcQuery = lcQuery + string.Format("    and tblcdslclbilldata.cclientboid='{0}' ", SqlQuoteEscape(vClientcode));
            }

            // Grouping on the full key collapses duplicates, so each history row matches at most
            // one CTE row in the outer join below.
            lcQuery = lcQuery + "  group by tblcdslclbilldata.nfirmnumber, tblcdslclbilldata.dtransactiondate,                          ";
            lcQuery = lcQuery + "           tblcdslclbilldata.cclientboid, tblcdslclbilldata.ctransactiontype,                          ";
            lcQuery = lcQuery + "           tblcdslclbilldata.cisincode, tblcdslclbilldata.ncdsltransactionno,                          ";
            lcQuery = lcQuery + "           tblcdslclbilldata.ccountersettlementid, tblcdslclbilldata.ncdsltradeno,                     ";
            lcQuery = lcQuery + "           tblcdslclbilldata.ctransactionstatuscode, tblcdslclbilldata.ctransactioncode,               ";
            // This closing parenthesis ends the CTE. The main SELECT follows directly, with no
            // comma and no second CTE.
            lcQuery = lcQuery + "           tblcdslclbilldata.nfeescode)                                                                ";

            lcQuery = lcQuery + "select tblcdslclmast.cclientboid,tblcdslclmast.cclientname, tblcdslcustfee.cfeesmaincode, tblcdslcustfee.dfromdate, ";
            lcQuery = lcQuery + "       tblcdslcustfee.dtodate, tblcdslclientfreeinst.ninstructionover,          ";
            lcQuery = lcQuery + "       tblcdsltrnhistorynew.dtransactiondate, tblcdsltrnhistorynew.nrateapplied,";
            lcQuery = lcQuery + "       tblcdsltrnhistorynew.nbillnumber, tblcdsltrnhistorynew.cfreeinstruction, ";
            // The alias NFEESCHEMFREEINSTRUCTIONS separates the scheme's free instruction count
            // from the client's ninstructionover. cfeesmaincodeaudit is null when no bill-data row
            // matched.
            lcQuery = lcQuery + "       tblcdslclfees.nfixedamount,tblcdslclfees.namccode,tblcdslclfees.nfreeinstructions as NFEESCHEMFREEINSTRUCTIONS,tblcdslclfees.choldingcheck,tblcdslclbill.cfeesmaincodeaudit, ";
            lcQuery = lcQuery + " tblcdsltrnhistorynew.ctransactiontype, tblcdsltrnhistorynew.cisincode, ";
            lcQuery = lcQuery + " tblcdsltrnhistorynew.ncdsltransactionno, tblcdsltrnhistorynew.ccountersettlementid, ";
            lcQuery = lcQuery + " tblcdsltrnhistorynew.ncdsltradeno, tblcdsltrnhistorynew.ctransactionstatuscode, ";
            lcQuery = lcQuery + " tblcdsltrnhistorynew.ctransactioncode  ";
            lcQuery = lcQuery + "  from tblcdslclmast, tblcdslclientfreeinst, tblcdslcustfee, tblcdsltrnhistorynew, tblcdslclfees,tblcdslclbill ";
            lcQuery = lcQuery + " where tblcdslclmast.cclientboid = tblcdslcustfee.cclientboid                       ";
            lcQuery = lcQuery + "   and tblcdslclmast.nfirmnumber = tblcdslcustfee.nfirmnumber                       ";
            lcQuery = lcQuery + "   and tblcdslclmast.cclientboid = tblcdslclientfreeinst.cclientboid                ";
            lcQuery = lcQuery + "   and tblcdslclmast.nfirmnumber = tblcdslclientfreeinst.nfirmnumber                ";
            // Free-instruction rows are matched only on client, firm and fee code. Several such
            // rows for one client multiply each history row.
            lcQuery = lcQuery + string.Format("    and tblcdslclientfreeinst.nfeescode = {0} ", vfeescode);
            // The customer fee period that applies is chosen by each transaction's own date. A
            // client who changes scheme mid-range therefore gets rows under each scheme.
            lcQuery = lcQuery + "   and tblcdsltrnhistorynew.dtransactiondate between tblcdslcustfee.dfromdate and   ";
            lcQuery = lcQuery + "       tblcdslcustfee.dtodate                                                       ";
            lcQuery = lcQuery + "   and tblcdslclmast.cclientboid = tblcdsltrnhistorynew.cclientboid                 ";
            lcQuery = lcQuery + "   and tblcdslclmast.nfirmnumber = tblcdsltrnhistorynew.nfirmnumber                 ";
            lcQuery = lcQuery + string.Format("   and tblcdsltrnhistorynew.dtransactiondate  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
            lcQuery = lcQuery + string.Format("   and tblcdsltrnhistorynew.dtransactiondate  <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
            lcQuery = lcQuery + "   and tblcdslcustfee.nfirmnumber = tblcdslclfees.nfirmnumber                       ";
            lcQuery = lcQuery + "   and tblcdslcustfee.cfeesmaincode = tblcdslclfees.cfeesmaincode                   ";
            // The transaction date must also fall within the scheme's rate period for this fee
            // code.
            lcQuery = lcQuery + "    and tblcdsltrnhistorynew.dtransactiondate between tblcdslclfees.dfromdate and   ";
            lcQuery = lcQuery + "       tblcdslclfees.dtodate                                                        ";
            lcQuery = lcQuery + string.Format("   and tblcdslclfees.nfeescode = {0} ", vfeescode);
            lcQuery = lcQuery + string.Format("   and tblcdsltrnhistorynew.nfeescode ={0} ", vfeescode);
            lcQuery = lcQuery + string.Format("   and tblcdslclmast.nfirmnumber ={0} ", vFirmnumber);
            // EXISTS tests whether the client has any fee row whose code starts with vFeesscheme.
            // It does not restrict the joined fee row itself. For example, a client with schemes
            // 'AB' and 'XY' filtered on 'AB' still returns rows from its 'XY' periods.
            lcQuery = lcQuery + "   and exists (select 'x'                                                           ";
            lcQuery = lcQuery + "          from tblcdslcustfee h                                                     ";
            lcQuery = lcQuery + "         where tblcdslclmast.cclientboid = h.cclientboid                            ";
            lcQuery = lcQuery + "           and tblcdslclmast.nfirmnumber = h.nfirmnumber                            ";
            if (!string.IsNullOrWhiteSpace(vFeesscheme))
            {
                // Only quotes are escaped, so any % or _ in vFeesscheme acts as a LIKE wildcard.
                lcQuery = lcQuery + string.Format("     and h.cfeesmaincode like '{0}%'", SqlQuoteEscape(vFeesscheme));
            }
            lcQuery = lcQuery + "        )                                                                           ";
            if (!string.IsNullOrWhiteSpace(vClientcode))
            {
                lcQuery = lcQuery + string.Format("    and tblcdslclmast.cclientboid='{0}' ", SqlQuoteEscape(vClientcode));
            }

            // The exact branch filter and the operator branch restriction below can both apply. If
            // they do, a row must satisfy both.
            if (!string.IsNullOrWhiteSpace(vBranchcode))
            {
                lcQuery = lcQuery + string.Format("  And TBLCDSLCLMAST.cBranchcode = '{0}' ", SqlQuoteEscape(vBranchcode));
            }

            if (vIsBranch == true)
            {
                lcQuery = lcQuery + string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}' ", SqlQuoteEscape(vFinancialyear), vFirmnumber, SqlQuoteEscape(vUsername));
                lcQuery = lcQuery + string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, SqlQuoteEscape(vUsername));

            }


            // The (+) marks tblcdslclbill as the optional side of an Oracle outer join, so history
            // rows without bill data are kept with null bill columns. Every condition on
            // tblcdslclbill needs (+), or the join becomes inner.
            lcQuery = lcQuery + "  and tblcdsltrnhistorynew.nfirmnumber = tblcdslclbill.nfirmnumber(+)                                         ";
            lcQuery = lcQuery + "  and tblcdsltrnhistorynew.dtransactiondate = tblcdslclbill.dtransactiondate(+)                                        ";
            lcQuery = lcQuery + "  and tblcdsltrnhistorynew.cclientboid = tblcdslclbill.cclientboid(+)                                                  ";
            lcQuery = lcQuery + "  and  (tblcdsltrnhistorynew.ctransactiontype) =  (tblcdslclbill.ctransactiontype(+))                                        ";
            lcQuery = lcQuery + "  and tblcdsltrnhistorynew.cisincode = tblcdslclbill.cisincode(+)                                                      ";
            lcQuery = lcQuery + "  and tblcdsltrnhistorynew.ncdsltransactionno = tblcdslclbill.ncdsltransactionno(+)                                    ";
            // rpad pads both sides to 13 characters, so values that differ only in trailing blanks
            // compare equal. rpad also truncates longer values, so values that agree in their
            // first 13 characters match.
            lcQuery = lcQuery + "  and rpad(tblcdsltrnhistorynew.CCOUNTERSETTLEMENTID,13,' ') =rpad(tblcdslclbill.CCOUNTERSETTLEMENTID(+),13,' ')       ";
            lcQuery = lcQuery + "  and tblcdsltrnhistorynew.ncdsltradeno = tblcdslclbill.ncdsltradeno(+)                                                ";
            lcQuery = lcQuery + "  and  (tblcdsltrnhistorynew.ctransactionstatuscode) =  (tblcdslclbill.ctransactionstatuscode(+))                            ";
            lcQuery = lcQuery + "  and  (tblcdsltrnhistorynew.ctransactioncode) =  (tblcdslclbill.ctransactioncode(+))                                        ";
            lcQuery = lcQuery + "  and tblcdsltrnhistorynew.nfeescode = tblcdslclbill.nfeescode(+)  ";
            // Orders by client BO id, then transaction date. Rows on the same date have no defined
            // order.
            lcQuery = lcQuery + " order by tblcdslclmast.cclientboid, tblcdsltrnhistorynew.dtransactiondate          ";


            lcErrorMessage = "OK";
            // lcQuery is already a string here, so ToString returns it unchanged.
            return ExecuteDataTable(lcQuery.ToString());

        }

        /// <summary>
        /// Returns the distinct branches, by code and name, that have at least one client with a
        /// holding record on vHolddate, sorted by branch name.
        /// </summary>
        public DataTable GetListForBranch(long vFirmnumber, DateTime vHolddate, string vBranch, string vBranchLogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, Boolean lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            // The optional branch filter is built here first and appended only if it is not blank.
            string lcBranch = string.Empty;

            try
            {
                // A null or blank vBranch gives all branches.
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    lcBranch += string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", SqlQuoteEscape(vBranch));
                }



                // AppendLine ends a fragment with a newline, while AppendFormat does not. Each
                // fragment starts with a space, so tokens stay separated either way.
                lcQuery.AppendLine(" select distinct tblcdslbrmast.cbranchcode as cbranchcode, tblcdslbrmast.cbranchname ");
                lcQuery.AppendLine(" from TBLCDSLCLHOLDINGDATESNEW, TBLCDSLCLMAST, tblcdslbrmast ");
                lcQuery.AppendFormat(" where TBLCDSLCLHOLDINGDATESNEW.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendLine(" and TBLCDSLCLHOLDINGDATESNEW.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                // The holding date must equal the requested day as parsed by to_date.
                lcQuery.AppendFormat(" and TBLCDSLCLHOLDINGDATESNEW.dholdingdate =to_date('{0}','dd/mm/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                // The firm number is also applied directly to the client master and branch master,
                // alongside the join conditions.
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendFormat(" and tblcdslbrmast.nfirmnumber = {0} ", vFirmnumber);

                if (!string.IsNullOrWhiteSpace(lcBranch))
                {
                    lcQuery.AppendFormat("{0}", lcBranch);
                }

                // The comparison is ordinal and case-sensitive. "y", null or any other value
                // leaves the branch restriction off.
                if (vBranchLogin == "Y")
                {
                    // As in the other methods, this IN list's parenthesis is closed by the next
                    // append.
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", SqlQuoteEscape(vFinancialyear), vFirmnumber, SqlQuoteEscape(vUsername));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, SqlQuoteEscape(vUsername));
                }
                // DISTINCT removes the repeats that come from one row per client holding.
                lcQuery.AppendLine(" order by tblcdslbrmast.cbranchname ");


                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception lc)
            {
                // Same error handling as GetDataForFeeBillSummary: the stack trace goes into the
                // ref message, optionally with the query, and the exception is rethrown.
                lcErrorMessage = "Error : " + lc.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
        /// a'b becomes a''b. Null returns null, which string.Format writes as empty text, so a null
        /// financial year or user name becomes ''.
        /// </summary>
        private static string SqlQuoteEscape(string vValue)
        {
            return vValue == null ? null : vValue.Replace("'", "''");
        }
    }
}
