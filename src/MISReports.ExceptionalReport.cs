/*
 * Builds one Oracle query as text for the chosen exception option, runs it and returns the
 * resulting table. GetDataForExceptionalreport first writes shared WITH views for branches and
 * families. It then collects the optional branch, family-range, group and branch-login filters in
 * a second builder. Exactly one option branch then appends its SELECT, joins, status test, the
 * collected filters, grouping, threshold and ordering. Every option except the last-transaction
 * one returns the same leading columns under the same aliases, so callers can read one table
 * shape, and EscapeSqlLiteral doubles quotes in string values placed inside literals.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
namespace TelraVio
{
   /// <summary>
   /// Holds no fields, so each call builds its query in its own local builders and separate calls
   /// share no state. Query execution uses ExecuteDataTable, which is not declared here and so is
   /// inherited from ValidateConnection.
   /// </summary>
   public  partial class MISReports : ValidateConnection
    {
       #region Functions
       #region ExceptionalReport
       /// <summary>
       /// Returns the rows of the one report picked by vOptioncode, compared by exact,
       /// case-sensitive equality, so text differing only in case or spacing matches no branch.
       /// vFirmnumber limits every table to one firm; vFinancialyear bounds the ledger options and
       /// the branch-login filter; vFromdate and vTodate set the date windows; vAcOpendate keeps
       /// accounts opened strictly before it; vAmount is the HAVING threshold; vIsclientadrees adds
       /// address and contact columns. lcErrorMessage receives a status text whether the call
       /// succeeds or throws.
       /// </summary>
       public System.Data.DataTable GetDataForExceptionalreport(long vFirmnumber,
                                                                string vFinancialyear,
                                                                DateTime vFromdate,
                                                                DateTime vTodate,
                                                                string vBRANCHCODE,
                                                                string vFROMFAMILYCODE,
                                                                string vTOFAMILYCODE,
                                                                string vGROUPCODE,
                                                                DateTime vAcOpendate,
                                                                string vOptioncode,
                                                                bool vIsactiveclient,
                                                                bool vIsclientadrees,
                                                                double vAmount,
                                                                bool IsBranchLogin,
                                                                string UserName,
                                                                ref string lcErrorMessage, bool lbReturnError = true)
       { 
           // Collects the whole statement in the order the database reads it. Most pieces go in
           // through AppendFormat with no newline, so each keeps a leading or trailing space;
           // dropping one runs two tokens together, such as a firm number straight into the next
           // And. AppendFormat reads braces as placeholders even when no argument is passed, so a
           // literal brace added to one of these pieces would throw a FormatException.
           StringBuilder lcnewQuery = new StringBuilder();
           // Holds only the optional filters, each beginning with and, so the text can follow any
           // earlier WHERE predicate. Every filter names TBLCDSLCLMAST, so any option that appends
           // this text must have that table in the FROM list of the same query block.
           StringBuilder lcQueryCondition = new StringBuilder();
           StringBuilder lcBranchLoginCondition = new StringBuilder();
           try
           {
               // The option compared here writes its own WITH clause, so the shared prefix is
               // skipped for it alone. Every other value, including one that matches none of the
               // options below, starts with these two named views; a value matching no option
               // therefore sends only this prefix to ExecuteDataTable.
               if (vOptioncode != "No Holding and Ledger Outstanding Greater than")
               {
                   // clientbranch lists the firm's branches with their names, so each option can
                   // show the branch name by joining on firm number and branch code.
                   lcnewQuery.AppendFormat("with clientbranch as ");
                   lcnewQuery.AppendFormat("(select tblcdslbrmast.nfirmnumber, tblcdslbrmast.cbranchcode, tblcdslbrmast.cbranchname ");
                   lcnewQuery.AppendFormat("from tblcdslbrmast ");
                   lcnewQuery.AppendFormat("where tblcdslbrmast.nfirmnumber = {0} ),", vFirmnumber);

                   // clientfamily pairs each family with its branch for the firm and supplies
                   // csubfamilycode and csubfamilyname as a single space, so every option can
                   // select those columns although no sub-family table is read.
                   lcnewQuery.AppendFormat("clientfamily as ");
                   lcnewQuery.AppendFormat("(select TBLCDSLFAMILY.nfirmnumber, TBLCDSLFAMILY.cfamilycode, TBLCDSLFAMILY.cfamilyname,' ' as csubfamilycode,' ' as csubfamilyname,tblcdslbrmast.cbranchcode ");
                   lcnewQuery.AppendFormat("from TBLCDSLFAMILY,tblcdslbrmast ");
                   // Family rows survive only when their branch code exists in tblcdslbrmast for
                   // the same firm. The view list ends here with a closing parenthesis and no
                   // comma: the options below start straight with Select, and only the
                   // last-transaction option adds a third view by beginning its text with a comma.
                   lcnewQuery.AppendFormat("where TBLCDSLFAMILY.nfirmnumber = {0} and TBLCDSLFAMILY.cbranchcode=tblcdslbrmast.cbranchcode  and TBLCDSLFAMILY.nfirmnumber=tblcdslbrmast.nfirmnumber  ) ", vFirmnumber);

               }
               // Both ends of the range must be non-blank; if either is blank the family filter is
               // left out entirely. The comparison is on text, so a range from F1 to F2 also takes
               // F10 and F15, which sort between them character by character.
               if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) && !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
               {
                   lcQueryCondition.AppendFormat(" and (TBLCDSLCLMAST.cfamilycode >= '{0}'  and TBLCDSLCLMAST.cfamilycode <= '{1}' ) ", EscapeSqlLiteral(vFROMFAMILYCODE), EscapeSqlLiteral(vTOFAMILYCODE));
               }
               // Exact match on group code; the value passes through EscapeSqlLiteral, so a quote
               // inside it is doubled and stays inside the literal.
               if (!string.IsNullOrWhiteSpace(vGROUPCODE))
               {
                   lcQueryCondition.AppendFormat(" and TBLCDSLCLMAST.cgroupcode = '{0}' ", EscapeSqlLiteral(vGROUPCODE));
               }
               // Exact match on branch code. When the caller is also a branch login, this test and
               // the branch list built next both apply.
               if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
               {
                   lcQueryCondition.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSqlLiteral(vBRANCHCODE));
               }
               // Limits clients to branches tied to UserName in this firm: those linked to the
               // user for vFinancialyear in tblCdslInetuser, plus sub-branches in
               // TBLCDSLIESUBBRANCH marked Callowdplogin 'Y'. Combined with an explicit branch
               // code the two filters intersect, so a user allowed B1 and B2 who asks for B3 gets
               // no rows.
               if (IsBranchLogin == true)
               {
                   // The parenthesis opened after in is closed only at the end of the union on the
                   // next line, so these two appends must stay together and in this order.
                   lcBranchLoginCondition.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(UserName));
                   lcBranchLoginCondition.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(UserName));
               }
               lcQueryCondition.Append(lcBranchLoginCondition);
               // Both ledger options share one query; they differ only in the direction of the
               // HAVING test, while the reported figure is the absolute balance.
               if (vOptioncode == "Ledger Debit Greater than" || vOptioncode == "Ledger Credit Greater than")
               {
                   // The ledger account code is aliased cclientboid so the column name matches the
                   // other options, which take the BO id from the client master.
                   lcnewQuery.AppendLine(" Select   ");
                   lcnewQuery.AppendLine(" TBLCDSLLEDGER.cAccountcode as cclientboid, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,   ");
                   lcnewQuery.AppendLine(" clientbranch.CBranchname,");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendLine(" TBLCDSLDPSTATUS.cDpstatusdescription,                                                        ");
                   // The figure is the absolute difference of summed debits and summed credits, so
                   // it is positive for both options. Debits of 1500 and credits of 400 give 1100;
                   // debits of 200 and credits of 900 give 700 rather than minus 700.
                   lcnewQuery.AppendLine(" abs(Sum(TBLCDSLLEDGER.nLedgerdebitamt) - Sum(TBLCDSLLEDGER.nLedgercreditamt))  as nextradetails,       ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   // Adds eleven address and contact columns. Because this query groups, the same
                   // columns must be repeated under the same flag in the GROUP BY further down, or
                   // Oracle rejects them as not grouped.
                   if (vIsclientadrees)
                   {
                       lcnewQuery.AppendLine(" ,TBLCDSLCLDETAILS.cclientaddress1,                                                           ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientaddress2,                                                            ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientaddress3,                                                            ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientcity,                                                                ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientstate,                                                               ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientcountry,                                                             ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientpincode,                                                             ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclienttelephoneno,                                                         ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientfaxno,                                                               ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cemailaddress,                                                              ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.citpannumber      ");
                   }
                   // Tables are joined by listing them with commas and matching their keys in the
                   // WHERE clause; each table needs its key conditions below, or its rows multiply
                   // against every other table's rows.
                   lcnewQuery.AppendLine("From TBLCDSLLEDGER,                                                                             ");
                   lcnewQuery.AppendLine("     TBLCDSLGENERALACCT,                                                                        ");
                   lcnewQuery.AppendLine("     TBLCDSLDPSTATUS,                                                                           ");
                   lcnewQuery.AppendLine("     TBLCDSLCLMAST,                                                                             ");
                   lcnewQuery.AppendLine("     TBLCDSLCLDETAILS,                                                                          ");
                   lcnewQuery.AppendLine("     clientbranch,clientfamily                                                                           ");
                   // Ledger rows are tied to clients by treating the ledger account code as the
                   // client BO id within the same firm.
                   lcnewQuery.AppendLine("Where TBLCDSLLEDGER.nFirmnumber = TBLCDSLCLMAST.nFirmnumber                                          ");
                   lcnewQuery.AppendLine("  And TBLCDSLLEDGER.cAccountcode = TBLCDSLCLMAST.cClientboid                                         ");
                   // Written with AppendFormat, so no newline follows; the next piece starts with
                   // spaces, which keeps the firm number apart from the following and.
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendLine("  and TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber                                       ");
                   lcnewQuery.AppendLine("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid                                       ");
                   lcnewQuery.AppendLine("  And TBLCDSLLEDGER.nFirmnumber = TBLCDSLGENERALACCT.nFirmnumber                                     ");
                   lcnewQuery.AppendLine("  And TBLCDSLLEDGER.cAccountcode = TBLCDSLGENERALACCT.cAccountcode                                   ");
                   // Only ledger accounts flagged 'Y' in TBLCDSLGENERALACCT count toward the
                   // balance; ledger rows whose account lacks that flag drop out before summing.
                   lcnewQuery.AppendLine("  And TBLCDSLGENERALACCT.cDpaccount = 'Y'                                                        ");
                   // Status descriptions come from TBLCDSLDPSTATUS by matching the client status
                   // code; a client whose code has no row there is left out of the report.
                   lcnewQuery.AppendLine("  And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus ");
                   // Joins to the shared views on firm and branch, and on firm, family and branch,
                   // so each client row meets the names of its own branch and family.
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" and TBLCDSLLEDGER.nfirmnumber = {0} ", vFirmnumber);
                   // The balance covers every ledger row up to and including vTodate within
                   // vFinancialyear; vFromdate plays no part in this option. Dates are written as
                   // two-digit day, two-digit month and four-digit year to match the to_date mask,
                   // so day 5 of month 3 becomes 05/03 followed by the year.
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.dLedgerdate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.cFinancialyear = '{0}' ", EscapeSqlLiteral(vFinancialyear));
                   // Strictly before: an account opened on vAcOpendate itself is left out.
                   lcnewQuery.AppendFormat("  And TBLCDSLCLDETAILS.dAccountOpeningdate <  to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   // true keeps only clients whose status code is exactly 'A'; false keeps every
                   // other code, so no single call returns both groups.
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   // lcQueryCondition is a StringBuilder created at the start of the method, so
                   // this test always passes; with no filters chosen its text is empty and only
                   // spaces are added.
                   if (lcQueryCondition != null)
                   {
                       // The filter text is passed as an argument rather than as the format, so
                       // brace characters inside filter values are not read as placeholders.
                       lcnewQuery.AppendFormat(" {0} ", lcQueryCondition);
                   }
                   // Groups ledger rows per account; every plain column of the select list must
                   // appear here, while nfirmnumber may appear without being selected.
                   lcnewQuery.AppendLine("Group by TBLCDSLLEDGER.cAccountcode,              ");
                   //For having clause use all the column of select clause
                   lcnewQuery.AppendLine("         TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,   ");//Group by 1,2,3
                   lcnewQuery.AppendLine("         TBLCDSLDPSTATUS.cDpstatusdescription,    ");
                   lcnewQuery.AppendLine("         clientbranch.CBranchname,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine("         TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendLine("         TBLCDSLLEDGER.nfirmnumber,TBLCDSLCLDETAILS.daccountopeningdate  ");
                   // Mirrors the address block of the select list; the two blocks must be changed
                   // together.
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendLine("         ,TBLCDSLCLDETAILS.cclientaddress1,   ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclientaddress2,    ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclientaddress3,    ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclientcity,        ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclientstate,       ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclientcountry,     ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclientpincode,     ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclienttelephoneno, ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cclientfaxno,       ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.cemailaddress,      ");
                       lcnewQuery.AppendLine("         TBLCDSLCLDETAILS.citpannumber        ");
                   }
                   // The credit option keeps accounts whose credits exceed debits by more than
                   // vAmount; the debit option keeps the reverse. With vAmount 1000, debits of
                   // 1500 and credits of 400 pass the debit test with 1100 and fail the credit
                   // test with minus 1100.
                   if (vOptioncode == "Ledger Credit Greater than")
                   {
                       lcnewQuery.AppendFormat(CultureInfo.InvariantCulture, "Having Sum(TBLCDSLLEDGER.nLedgercreditamt) - Sum(TBLCDSLLEDGER.nLedgerdebitamt) > {0} ", vAmount);
                   }
                   else
                   {
                       lcnewQuery.AppendFormat(CultureInfo.InvariantCulture, "Having Sum(TBLCDSLLEDGER.nLedgerdebitamt) - Sum(TBLCDSLLEDGER.nLedgercreditamt) > {0} ", vAmount);
                   }
                   // Sorts by the first selected column, the client BO id; adding a column ahead
                   // of it changes the sort key.
                   lcnewQuery.AppendLine(" Order by 1 "); //Orderby 1
               }
               // Lists clients with no ledger row in vFinancialyear dated from vFromdate to
               // vTodate, both ends included.
               if (vOptioncode == "No Entries in Ledger")
               {
                   lcnewQuery.AppendLine(" Select   ");
                   // Selecting from the client master lets clients appear even when they have no
                   // ledger rows at all; the not exists test below is what narrows the list.
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cClientboid as cclientboid,    ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cClientname as Clientname, TBLCDSLCLMAST.cbranchcode,    ");
                   lcnewQuery.AppendLine(" clientbranch.CBranchname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname,  ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendLine(" TBLCDSLDPSTATUS.cDpstatusdescription,                                                        ");
                   // A constant zero keeps the nextradetails column present, so the table shape
                   // matches the options that compute a figure.
                   lcnewQuery.AppendLine(" 0 as nextradetails ,                                                                      ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendLine(" ,TBLCDSLCLDETAILS.cclientaddress1,                                                            ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientaddress2,                                                            ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientaddress3,                                                            ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientcity,                                                                ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientstate,                                                               ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientcountry,                                                             ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientpincode,                                                             ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclienttelephoneno,                                                         ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cclientfaxno,                                                               ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.cemailaddress,                                                              ");
                       lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.citpannumber                                                                ");
                   }
                   // No TBLCDSLGENERALACCT join appears here, so unlike the balance options any
                   // ledger row with the client's code, whatever its account flag, counts as an
                   // entry.
                   lcnewQuery.AppendLine("   From  clientbranch,clientfamily , TBLCDSLCLMAST, TBLCDSLDPSTATUS, TBLCDSLCLDETAILS                                                               ");
                   // The correlated subquery is checked once per client; a single matching ledger
                   // row is enough to exclude that client.
                   lcnewQuery.AppendLine("  Where not exists                                                                                                     ");
                   lcnewQuery.AppendLine("  (Select cAccountcode                                                                                                 ");
                   lcnewQuery.AppendLine("   From TBLCDSLLEDGER TBLCDSLLEDGER                                                                                    ");
                   lcnewQuery.AppendLine("  Where TBLCDSLLEDGER.cAccountcode = TBLCDSLCLMAST.cClientboid                                             ");
                   lcnewQuery.AppendLine("    And TBLCDSLLEDGER.nFirmnumber = TBLCDSLCLMAST.nFirmnumber                                              ");
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.cFinancialyear =  '{0}' ", EscapeSqlLiteral(vFinancialyear));
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.dLedgerdate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                   // The closing parenthesis inside this piece ends the not exists subquery; the
                   // conditions that follow belong to the outer query.
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.dLedgerdate <= to_date('{0}','dd/mm/yyyy') )  ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("  And TBLCDSLCLMAST.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendLine(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber                                                   ");
                   lcnewQuery.AppendLine(" And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid                                                   ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLMAST.nfirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendLine(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus                                                    ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate <   to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendLine("  Order by 1  "); //Orderby 1
               }

               // Counts each client's holding rows with nholdingtype above zero on the single date
               // vTodate and keeps clients whose count exceeds vAmount. With vAmount 0 one row
               // suffices; with vAmount 2 a client with three rows appears with nextradetails 3.
               if (vOptioncode == "At least One Scrip in Holding")
               {
                   lcnewQuery.AppendFormat(" Select      ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid,   ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,    ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,   ");
                   // count(*) counts the joined rows for each client group, which come from the
                   // holding rows once the client, status, details and view joins are applied.
                   lcnewQuery.AppendFormat(" count(*) as nextradetails ,          ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber           ");
                   }
                   // Holding rows come from TBLCDSLBOHOLDINGNEW; clients with no matching row are
                   // absent from the result, not shown with a zero.
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily , TBLCDSLBOHOLDINGNEW, TBLCDSLDPSTATUS, TBLCDSLCLMAST, TBLCDSLCLDETAILS ");
                   // The test keeps only positive holding types, so rows of type zero or below
                   // never reach the count.
                   lcnewQuery.AppendFormat(" Where TBLCDSLBOHOLDINGNEW.nholdingtype > 0  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber   ");
                   lcnewQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cClientboid = TBLCDSLCLMAST.cClientboid   ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber      ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid      ");
                   lcnewQuery.AppendFormat(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus       ");
                   // Only the snapshot dated exactly vTodate is read; if none exists for that day
                   // the report is empty.
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   // The optional filters sit before the view joins here; since every predicate is
                   // joined with and, their place in the WHERE clause does not change the result.
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   // These five conditions bind the client to the shared branch and family views;
                   // without them each client row would repeat for every branch and family of the
                   // firm.
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   // Groups to one row per client; every plain column of the select list,
                   // including the address columns when requested, must appear here.
                   lcnewQuery.AppendFormat(" Group by TBLCDSLCLMAST.cClientboid,        ");       //Group by 1
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,    ");  //Group by 2,3,4
                   lcnewQuery.AppendLine("   TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");

                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,     ");//Group by 5 

                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.nfirmnumber,                ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname,clientfamily.CFamilyname,TBLCDSLCLDETAILS.daccountopeningdate     ");
                   // Mirrors the optional address columns of the select list, as the grouping
                   // requires.
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,             ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber             ");
                   }
                   // The count must be strictly greater than vAmount, so vAmount 1 keeps only
                   // clients with two or more rows.
                   lcnewQuery.AppendFormat(CultureInfo.InvariantCulture, " Having count(*) > {0} ", vAmount);
                   lcnewQuery.AppendFormat("  Order by 1                            "); //Orderby 1
               }
               // Sums the quantity of holding rows of type 10 or 11 on vTodate per client and
               // keeps clients whose total exceeds vAmount; nextradetails carries that total.
               if (vOptioncode == "Pending Demat Holding")
               {
                   lcnewQuery.AppendFormat(" Select   ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid,  ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname, TBLCDSLCLMAST.cbranchcode,  ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname,   ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname,  ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,   ");
                   // Summed per client group, so several holding rows of the listed types on the
                   // same day add together.
                   lcnewQuery.AppendFormat(" sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nextradetails , ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno, ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber        ");
                   }

                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily , TBLCDSLBOHOLDINGNEW, TBLCDSLDPSTATUS, TBLCDSLCLMAST, TBLCDSLCLDETAILS  ");
                   // Only holding types 10 and 11 are read; rows of any other type do not add to
                   // the total.
                   lcnewQuery.AppendFormat(" Where TBLCDSLBOHOLDINGNEW.nholdingtype in (10, 11)  ");
                   lcnewQuery.AppendFormat("  and TBLCDSLBOHOLDINGNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("  And TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat("  and TBLCDSLBOHOLDINGNEW.cClientboid = TBLCDSLCLMAST.cClientboid    ");
                   lcnewQuery.AppendFormat("  And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber       ");
                   lcnewQuery.AppendFormat("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid       ");
                   lcnewQuery.AppendFormat("  And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus        ");
                   // The total is taken from the single snapshot dated vTodate; vFromdate is not
                   // used by this option.
                   lcnewQuery.AppendFormat("  And TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));

                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   // Groups one row per client over the same plain columns as the select list,
                   // with the address columns added below when requested.
                   lcnewQuery.AppendFormat("Group by TBLCDSLCLMAST.cClientboid,       ");                 // ' Group by 1
                   lcnewQuery.AppendFormat("         TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,   ");                  // 'Group by 2,3,4
                   lcnewQuery.AppendFormat("         TBLCDSLDPSTATUS.cDpstatusdescription,  ");               //'Group by 5

                   lcnewQuery.AppendFormat("         TBLCDSLCLMAST.nfirmnumber,               ");
                   lcnewQuery.AppendFormat("         clientbranch.CBranchname,clientfamily.CFamilyname,                    ");
                   lcnewQuery.AppendLine("           TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname,TBLCDSLCLDETAILS.daccountopeningdate   ");
                   // Mirrors the optional address columns of the select list.
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("         ,TBLCDSLCLDETAILS.cclientaddress1,        ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclientaddress2,        ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclientaddress3,        ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclientcity,            ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclientstate,           ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclientcountry,         ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclientpincode,         ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclienttelephoneno,     ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cclientfaxno,           ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.cemailaddress,          ");
                       lcnewQuery.AppendFormat("         TBLCDSLCLDETAILS.citpannumber            ");
                   }
                   // Quantities of 30 and 50 give 80, which passes with vAmount 50 and fails with
                   // vAmount 80, since the test is strictly greater.
                   lcnewQuery.AppendFormat(CultureInfo.InvariantCulture, " Having sum(TBLCDSLBOHOLDINGNEW.nholdingqty) > {0} ", vAmount);//Having 1
                   lcnewQuery.AppendFormat("  Order by 1  "); //Orderby 1
               }
               // Same shape as the pending-demat query, but reads only holding type 3; the
               // client's total quantity on vTodate must exceed vAmount.
               if (vOptioncode == "Pledged Holding")
               {
                   lcnewQuery.AppendFormat("   Select    ");
                   lcnewQuery.AppendFormat("   TBLCDSLCLMAST.cClientboid as cclientboid,    ");
                   lcnewQuery.AppendFormat("   TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,     ");
                   lcnewQuery.AppendFormat("   clientbranch.cBranchname,    ");
                   lcnewQuery.AppendFormat("   TBLCDSLCLMAST.cfamilycode,clientfamily.cFamilyname,    ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat("   TBLCDSLDPSTATUS.cDpstatusdescription,   ");
                   // nextradetails carries the summed type 3 quantity for the client on that date.
                   lcnewQuery.AppendFormat("   sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nextradetails,    ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("   ,TBLCDSLCLDETAILS.cclientaddress1,      ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientaddress2,      ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientaddress3,      ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientcity,          ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientstate,         ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientcountry,       ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientpincode,       ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclienttelephoneno,   ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientfaxno,         ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cemailaddress,        ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.citpannumber          ");

                   }
                   lcnewQuery.AppendFormat("   From clientbranch,clientfamily , TBLCDSLBOHOLDINGNEW, TBLCDSLDPSTATUS, TBLCDSLCLMAST, TBLCDSLCLDETAILS   ");
                   lcnewQuery.AppendFormat("   Where TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber    ");
                   lcnewQuery.AppendFormat("   and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("   and TBLCDSLBOHOLDINGNEW.cClientboid = TBLCDSLCLMAST.cClientboid      ");
                   lcnewQuery.AppendFormat("   And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber         ");
                   lcnewQuery.AppendFormat("   And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid         ");
                   lcnewQuery.AppendFormat("   And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus          ");
                   lcnewQuery.AppendFormat("   And TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                   // Only rows of holding type 3 are read in this option.
                   lcnewQuery.AppendFormat("   and TBLCDSLBOHOLDINGNEW.nholdingtype = 3 ");
                   lcnewQuery.AppendFormat("  and TBLCDSLBOHOLDINGNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));

                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0} ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat("  Group by TBLCDSLCLMAST.cClientboid,                   ");  //Group by 1
                   lcnewQuery.AppendFormat("   TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,    ");  //Group by 2,3,4
                   lcnewQuery.AppendFormat("   TBLCDSLDPSTATUS.cDpstatusdescription,         ");  //'Group by 5
                   lcnewQuery.AppendFormat("   clientbranch.CBranchname,clientfamily.CFamilyname,    ");
                   lcnewQuery.AppendLine("     TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat("   TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLDETAILS.daccountopeningdate           ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("   ,TBLCDSLCLDETAILS.cclientaddress1,             ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientaddress2,             ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientaddress3,             ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientcity,                 ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientstate,                ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientcountry,              ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientpincode,              ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclienttelephoneno,          ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientfaxno,                ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cemailaddress,               ");
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.citpannumber                 ");
                   }
                   // Strictly greater: vAmount 0 lists every client whose type 3 quantities on
                   // that date sum to more than zero.
                   lcnewQuery.AppendFormat(CultureInfo.InvariantCulture, "  Having sum(TBLCDSLBOHOLDINGNEW.nholdingqty) > {0}  ", vAmount); //Having 1
                   lcnewQuery.AppendFormat("  Order by 1 "); //Orderby 1
               }
               // Same shape again, reading only holding type 2 on vTodate and keeping clients
               // whose summed quantity exceeds vAmount.
               if (vOptioncode == "Locked-In Holding")
               {
                   lcnewQuery.AppendFormat(" Select  ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cClientboid as cclientboid, ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,  ");
                   lcnewQuery.AppendFormat("  clientbranch.CBranchname,  ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat("  TBLCDSLDPSTATUS.cDpstatusdescription, ");
                   lcnewQuery.AppendFormat("  sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nextradetails,  ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("  ,TBLCDSLCLDETAILS.cclientaddress1,      ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientaddress2,      ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientaddress3,      ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientcity,          ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientstate,         ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientcountry,       ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientpincode,       ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclienttelephoneno,   ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientfaxno,         ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cemailaddress,        ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.citpannumber          ");
                   }
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily , TBLCDSLBOHOLDINGNEW, TBLCDSLDPSTATUS, TBLCDSLCLMAST, TBLCDSLCLDETAILS ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber     ");
                   // The firm is filtered on the client master here and on the holding table
                   // below; with the join keys, every row stays within one firm.
                   lcnewQuery.AppendFormat(" And TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" and TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid     ");
                   lcnewQuery.AppendFormat(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus      ");
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                   // Only rows of holding type 2 are read in this option.
                   lcnewQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingtype = 2 ");
                   lcnewQuery.AppendFormat("  and TBLCDSLBOHOLDINGNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));

                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   // Groups one row per client over the plain columns of the select list.
                   lcnewQuery.AppendFormat(" Group by TBLCDSLCLMAST.cClientboid,              ");     //Group by 1
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,    ");      //Group by 2,3,4
                   lcnewQuery.AppendLine("   TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,     ");       //'Group by 5

                   lcnewQuery.AppendFormat(" clientbranch.CBranchname,clientfamily.CFamilyname,    ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLDETAILS.daccountopeningdate  ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,             ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber             ");
                   }
                   // Example: quantities 10 and 15 give 25, listed with vAmount 20 and omitted
                   // with vAmount 25.
                   lcnewQuery.AppendFormat(CultureInfo.InvariantCulture, " Having sum(TBLCDSLBOHOLDINGNEW.nholdingqty)   > {0}  ", vAmount);//Having 1
                   lcnewQuery.AppendFormat(" Order by 1 ");
               }
               // Values each client's type 1 holdings at closing rates and keeps clients whose
               // total value exceeds vAmount.
               if (vOptioncode == "Holding Value Greater than")
               {
                   lcnewQuery.AppendFormat(" Select     ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cClientboid as cclientboid,  ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,   ");
                   lcnewQuery.AppendFormat("  clientbranch.CBranchname, ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname,  ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat("  TBLCDSLDPSTATUS.cDpstatusdescription,  ");
                   // Each holding row contributes quantity times closing rate. Holdings of 100 at
                   // 25.5 and 40 at 10 give 2550 plus 400, so nextradetails is 2950.
                   lcnewQuery.AppendFormat("  sum(TBLCDSLBOHOLDINGNEW.nholdingqty * TBLCDSLMARKETnew.nclosingrate) as nextradetails ,  ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("  ,TBLCDSLCLDETAILS.cclientaddress1,       ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientaddress2,       ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientaddress3,       ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientcity,           ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientstate,          ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientcountry,        ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientpincode,        ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclienttelephoneno,    ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientfaxno,          ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cemailaddress,         ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.citpannumber           ");
                   }
                   // TBLCDSLMARKETnew joins the FROM list here to supply closing rates; it is the
                   // only option that reads it directly.
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily ,    ");
                   lcnewQuery.AppendFormat(" TBLCDSLBOHOLDINGNEW,                    ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS,                        ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST,                          ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS,                       ");
                   lcnewQuery.AppendFormat(" TBLCDSLMARKETnew                    ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber    ");
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.cClientboid = TBLCDSLCLMAST.cClientboid    ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber       ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid       ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus        ");


                   lcnewQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nFirmnumber =  {0} ", vFirmnumber);
                   // Holdings are read on vFromdate while closing rates are taken for vTodate, so
                   // the two dates play different roles in this option.
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                   // Rates are matched by ISIN with a rate date of vTodate; a holding whose ISIN
                   // has no such market row adds nothing, and a client with no priced holding
                   // drops out.
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.cIsincode = TBLCDSLMARKETnew.cIsincode  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLMARKETnew.Cexchcode in ('11', 'BSEEQ')  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLMARKETnew.dlastclrateon = to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingtype = 1  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));

                   if (vIsactiveclient == true)
                   {
                       // Compares only the first character of the status code, unlike the other
                       // options, which compare the whole code; any code starting with A counts as
                       // active here.
                       lcnewQuery.AppendFormat("  and substr(TBLCDSLDPSTATUS.cDpstatus,1,1) = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and substr(TBLCDSLDPSTATUS.cDpstatus,1,1) != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   // Groups one row per client so the value sum covers all of that client's priced
                   // holdings.
                   lcnewQuery.AppendFormat(" Group by TBLCDSLCLMAST.cClientboid,             ");      //Group by 1
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,   ");       //'Group by 2,3,4
                   lcnewQuery.AppendLine("   TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,   ");       //'Group by 5
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname,clientfamily.CFamilyname,         ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLDETAILS.daccountopeningdate     ");

                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber           ");
                   }
                   // Repeats the selected expression; a total of 2950 passes with vAmount 2500 and
                   // fails with vAmount 2950.
                   lcnewQuery.AppendFormat(CultureInfo.InvariantCulture, " Having sum(TBLCDSLBOHOLDINGNEW.nholdingqty * TBLCDSLMARKETnew.nclosingrate) > {0}  ", vAmount);   //'Having 1
                   lcnewQuery.AppendFormat(" Order by 1 ");//'Orderby 1

               }
               // Lists clients with no row in TBLCDSLCLHOLDINGDATESNEW dated from vFromdate to
               // vTodate, both ends included; nextradetails is zero.
               if (vOptioncode == "No Holding")
               {
                   lcnewQuery.AppendFormat("  Select   ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,  ");
                   lcnewQuery.AppendFormat(" clientbranch.cBranchname, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.cFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription, ");
                   lcnewQuery.AppendFormat(" 0 as nextradetails,                ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber         ");
                   }
                   // No holding table is joined in the outer query, so every client of the firm is
                   // a candidate until the not exists test removes those with holding dates.
                   lcnewQuery.AppendFormat("  From  TBLCDSLCLMAST, TBLCDSLDPSTATUS, TBLCDSLCLDETAILS,clientbranch,clientfamily ");
                   // A single holding-date row inside the window removes the client; rows outside
                   // the window are ignored.
                   lcnewQuery.AppendFormat(" Where not exists      ");
                   lcnewQuery.AppendFormat(" (Select cClientboid  ");
                   lcnewQuery.AppendFormat("  From TBLCDSLCLHOLDINGDATESNEW TBLCDSLCLHOLDINGDATESNEW ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLCLHOLDINGDATESNEW.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat("  and TBLCDSLCLHOLDINGDATESNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                   // The closing parenthesis ends the subquery; the following predicates filter
                   // the outer client rows.
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate <= to_date('{0}','dd/mm/yyyy')) ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid ");
                   lcnewQuery.AppendFormat(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ",
                       vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0} ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" Order by 1 "); //'Orderby 1

               }
               // Lists clients with no row in TBLCDSLBODATESNEW in the window; this differs from
               // the No Holding option, which reads TBLCDSLCLHOLDINGDATESNEW.
               if (vOptioncode == "No Transaction Between")
               {
                   lcnewQuery.AppendFormat("  Select  ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,  ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription, ");
                   lcnewQuery.AppendFormat(" 0 as nextradetails,                ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber         ");
                   }
                   // The outer query reads only client tables and the views, so each client
                   // appears once without grouping.
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily , TBLCDSLCLMAST, TBLCDSLDPSTATUS, TBLCDSLCLDETAILS ");
                   // One TBLCDSLBODATESNEW row for the client between vFromdate and vTodate is
                   // enough to exclude it.
                   lcnewQuery.AppendFormat(" Where not exists (Select cClientboid                     ");
                   lcnewQuery.AppendFormat("  From TBLCDSLBODATESNEW TBLCDSLBODATESNEW                 ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLBODATESNEW.cClientboid = TBLCDSLCLMAST.cClientboid ");
                   lcnewQuery.AppendFormat("  And TBLCDSLBODATESNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLBODATESNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("  And TBLCDSLBODATESNEW.dHoldingdate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                   // The closing parenthesis ends the not exists subquery.
                   lcnewQuery.AppendFormat("  And TBLCDSLBODATESNEW.dHoldingdate <=  to_date('{0}','dd/mm/yyyy')) ", vTodate.ToString("dd/MM/yyyy"));

                   lcnewQuery.AppendFormat("  And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat("  And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus   ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nFirmnumber =  {0} ", vFirmnumber);

                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ",
                       vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   // The view joins come after the optional filters here; order within the
                   // and-joined WHERE clause has no effect.
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat(" Order by 1 "); //'Orderby 1

               }

               // Combines two tests: no holding-date row in the window, and a ledger balance of
               // debits minus credits up to vTodate in vFinancialyear above vAmount. It writes its
               // own WITH clause because the shared prefix was skipped for this option.
               if (vOptioncode == "No Holding and Ledger Outstanding Greater than")
               {
                   // exceptdata holds the firm and BO id of every client with no
                   // TBLCDSLCLHOLDINGDATESNEW row from vFromdate to vTodate; joining it later
                   // keeps only those clients.
                   lcnewQuery.AppendFormat("with  exceptdata as  ");
                   lcnewQuery.AppendFormat(" (Select TBLCDSLCLMAST.cClientboid,TBLCDSLCLMAST.nfirmnumber ");
                   lcnewQuery.AppendFormat("   From TBLCDSLCLMAST where not exists (select 'x' from TBLCDSLCLHOLDINGDATESNEW TBLCDSLCLHOLDINGDATESNEW ");
                   lcnewQuery.AppendFormat("  Where TBLCDSLCLHOLDINGDATESNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("    and TBLCDSLCLHOLDINGDATESNEW.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat("    And TBLCDSLCLHOLDINGDATESNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat("    And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate >=to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                   // The two closing parentheses end the not exists subquery and the exceptdata
                   // view; the trailing comma opens the next view.
                   lcnewQuery.AppendFormat("    And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate <=to_date('{0}','dd/mm/yyyy') ) ),  ", vTodate.ToString("dd/MM/yyyy"));
                   // cldata gathers client details with the status, opening-date and optional
                   // filters applied, reading the branch and family tables directly because
                   // clientbranch and clientfamily were not written for this option.
                   lcnewQuery.AppendFormat("  cldata as ( Select TBLCDSLCLMAST.nfirmnumber,  ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cclientboid as cclientboid,  ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,    ");
                   lcnewQuery.AppendFormat(" tblcdslbrmast.cBranchname, ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cFamilyname, ");
                   // Sub-family columns are constant spaces, as in the shared family view, so the
                   // output shape matches the other options.
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,' ' as csubfamilycode,' ' as csubfamilyname , ");
                   lcnewQuery.AppendFormat("  TBLCDSLDPSTATUS.cDpstatusdescription,  ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("  ,TBLCDSLCLDETAILS.cclientaddress1,     ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientaddress2,     ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientaddress3,     ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientcity,         ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientstate,        ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientcountry,      ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientpincode,      ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cclientfaxno,        ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.cemailaddress,       ");
                       lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS.citpannumber         ");
                   }
                   // The branch and family tables are read by name here; their join keys are added
                   // after the optional filters.
                   lcnewQuery.AppendFormat("  From tblcdslbrmast,TBLCDSLFAMILY ,  ");
                   lcnewQuery.AppendFormat("  TBLCDSLDPSTATUS,                      ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLMAST,                        ");
                   lcnewQuery.AppendFormat("  TBLCDSLCLDETAILS                      ");
                   lcnewQuery.AppendFormat("  Where TBLCDSLCLMAST.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("  And TBLCDSLCLMAST.nFirmnumber = TBLCDSLCLDETAILS.nFirmnumber  ");
                   lcnewQuery.AppendFormat("  And TBLCDSLCLMAST.cClientboid = TBLCDSLCLDETAILS.cClientboid  ");
                   lcnewQuery.AppendFormat("  And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ",
                       vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   // The optional filters go inside cldata, where TBLCDSLCLMAST is in the FROM
                   // list; the outer query reads only the views and the ledger, which do not
                   // contain that table.
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
                   // The closing parenthesis ends cldata; the main Select follows directly.
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ) ");
                   // Reads everything from cldata, so the outer select list and GROUP BY name
                   // cldata columns, including address columns when requested.
                   lcnewQuery.AppendFormat("   Select   ");
                   lcnewQuery.AppendFormat("  cldata.cclientboid as cclientboid,  ");
                   lcnewQuery.AppendFormat("  cldata.Clientname,cldata.cbranchcode,    ");
                   lcnewQuery.AppendFormat(" cldata.cBranchname, ");
                   lcnewQuery.AppendFormat("  cldata.cfamilycode,cldata.cFamilyname, ");
                   lcnewQuery.AppendLine(" cldata.cgroupcode,cldata.CLDCLIENTCODE,cldata.csubfamilycode,cldata.csubfamilyname , ");
                   lcnewQuery.AppendFormat("  cldata.cDpstatusdescription , ");
                   // Unlike the debit and credit options, the balance is not made absolute; it is
                   // debits minus credits and, given the HAVING test, lies above vAmount.
                   lcnewQuery.AppendFormat("  Sum(TBLCDSLLEDGER.nLedgerdebitamt) - Sum(TBLCDSLLEDGER.nLedgercreditamt) as nextradetails,   ");
                   lcnewQuery.AppendLine(" cldata.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("  ,cldata.cclientaddress1,     ");
                       lcnewQuery.AppendFormat("  cldata.cclientaddress2,     ");
                       lcnewQuery.AppendFormat("  cldata.cclientaddress3,     ");
                       lcnewQuery.AppendFormat("  cldata.cclientcity,         ");
                       lcnewQuery.AppendFormat("  cldata.cclientstate,        ");
                       lcnewQuery.AppendFormat("  cldata.cclientcountry,      ");
                       lcnewQuery.AppendFormat("  cldata.cclientpincode,      ");
                       lcnewQuery.AppendFormat("  cldata.cclienttelephoneno,  ");
                       lcnewQuery.AppendFormat("  cldata.cclientfaxno,        ");
                       lcnewQuery.AppendFormat("  cldata.cemailaddress,       ");
                       lcnewQuery.AppendFormat("  cldata.citpannumber         ");
                   }
                   // A client must appear in both views and have ledger rows; one with no ledger
                   // row in the year up to vTodate is dropped even when it has no holdings.
                   lcnewQuery.AppendFormat("  From cldata,exceptdata,   ");
                   lcnewQuery.AppendFormat("  TBLCDSLLEDGER      ");
                   lcnewQuery.AppendFormat("  Where TBLCDSLLEDGER.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("  And cldata.nFirmnumber = TBLCDSLLEDGER.nFirmnumber     ");
                   lcnewQuery.AppendFormat("  And cldata.cclientboid = TBLCDSLLEDGER.cAccountcode    ");
                   // Joining exceptdata on firm and BO id is what applies the no-holding test to
                   // cldata's clients.
                   lcnewQuery.AppendFormat("  And cldata.nFirmnumber = exceptdata.nFirmnumber  ");
                   lcnewQuery.AppendFormat("  And cldata.cClientboid = exceptdata.cClientboid  ");
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.dLedgerdate <=  to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("  And TBLCDSLLEDGER.cFinancialyear = '{0}' ", EscapeSqlLiteral(vFinancialyear));


                   // Debits of 800 and credits of 300 give 500, which is kept with vAmount 400 and
                   // dropped with vAmount 500.
                   lcnewQuery.AppendFormat(" Having Sum(TBLCDSLLEDGER.nLedgerdebitamt) - Sum(TBLCDSLLEDGER.nLedgercreditamt) > {0} ", vAmount);
                   // Groups per client over every cldata column in the select list, so the ledger
                   // sums are per client.
                   lcnewQuery.AppendFormat(" Group by cldata.cclientboid ,            ");        // 'Group by 1
                   lcnewQuery.AppendFormat("  cldata.Clientname, cldata.cbranchcode,cldata.cfamilycode,  ");  //Group by 2,3,4
                   lcnewQuery.AppendFormat("  cldata.cDpstatusdescription,  ");      //'Group by 5
                   lcnewQuery.AppendFormat("  cldata.CBranchname,cldata.CFamilyname,    ");
                   lcnewQuery.AppendLine("    cldata.cgroupcode,cldata.CLDCLIENTCODE,cldata.csubfamilycode,cldata.csubfamilyname,cldata.daccountopeningdate  ");
                   // Mirrors the optional cldata address columns of the select list.
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat("  ,cldata.cclientaddress1,      ");
                       lcnewQuery.AppendFormat("  cldata.cclientaddress2,      ");
                       lcnewQuery.AppendFormat("  cldata.cclientaddress3,      ");
                       lcnewQuery.AppendFormat("  cldata.cclientcity,          ");
                       lcnewQuery.AppendFormat("  cldata.cclientstate,         ");
                       lcnewQuery.AppendFormat("  cldata.cclientcountry,       ");
                       lcnewQuery.AppendFormat("  cldata.cclientpincode,       ");
                       lcnewQuery.AppendFormat("  cldata.cclienttelephoneno,   ");
                       lcnewQuery.AppendFormat("  cldata.cclientfaxno,         ");
                       lcnewQuery.AppendFormat("  cldata.cemailaddress,        ");
                       lcnewQuery.AppendFormat("  cldata.citpannumber          ");
                   }
                   lcnewQuery.AppendFormat(" Order by 1 "); //Orderby 1

               }
               // Lists accounts whose ledger balance, debits minus credits up to vTodate in
               // vFinancialyear, exceeds both the market value of their holdings in the window and
               // vAmount.
               if (vOptioncode == "Holding Value Less than Ledger Outstanding Greater than")
               {
                   lcnewQuery.AppendFormat(" Select        ");
                   lcnewQuery.AppendFormat(" TBLCDSLLEDGER.cAccountcode as cclientboid, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,   ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname,");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,                                                        ");
                   lcnewQuery.AppendFormat(" Sum(TBLCDSLLEDGER.nLedgerdebitamt) - Sum(TBLCDSLLEDGER.nLedgercreditamt) as nextradetails,        ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno, ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber        ");
                   }
                   // The inline view tbltemp is listed in the FROM list like a table and joined on
                   // firm and account below.
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily ,     ");
                   lcnewQuery.AppendFormat(" TBLCDSLLEDGER,                      ");
                   lcnewQuery.AppendFormat(" TBLCDSLGENERALACCT,                 ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS,                    ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST,                      ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS,                   ");
                   // 'To Get only The Client where the Holding <> Ledger Balance
                   lcnewQuery.AppendFormat(" (Select sum(TBLCDSLBOHOLDINGNEW.nholdingqty * ");
                   // tbltemp computes, per client and firm, the sum of type 1 quantity times the
                   // rate returned by dpcdsl.fn_marketclrate for the row's firm, holding date,
                   // ISIN and the code 11.
                   lcnewQuery.AppendFormat("             dpcdsl.fn_marketclrate(TBLCDSLBOHOLDINGNEW.nfirmnumber,  ");
                   lcnewQuery.AppendFormat("                                    TBLCDSLBOHOLDINGNEW.dholdingdate, ");
                   lcnewQuery.AppendFormat("                                    TBLCDSLBOHOLDINGNEW.cisincode,    ");
                   lcnewQuery.AppendFormat("                                    11)) as nmrkvalue,            ");
                   lcnewQuery.AppendFormat("         TBLCDSLBOHOLDINGNEW.cclientboid as cclientboid,              ");
                   lcnewQuery.AppendFormat("         TBLCDSLBOHOLDINGNEW.nfirmnumber as nfirmnumber               ");
                   // Joining TBLCDSLCLMAST inside the view limits the sum to holdings of clients
                   // present in the client master.
                   lcnewQuery.AppendFormat("    From TBLCDSLBOHOLDINGNEW TBLCDSLBOHOLDINGNEW, TBLCDSLCLMAST               ");
                   lcnewQuery.AppendFormat("   Where TBLCDSLBOHOLDINGNEW.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("     and TBLCDSLBOHOLDINGNEW.cClientboid = TBLCDSLCLMAST.cClientboid      ");
                   lcnewQuery.AppendFormat("     And TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber      ");
                   // Every holding date from vFromdate to vTodate is included, so a client with
                   // snapshots on several days has each day's value added into nmrkvalue.
                   lcnewQuery.AppendFormat("     And TBLCDSLBOHOLDINGNEW.dHoldingdate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("     And TBLCDSLBOHOLDINGNEW.dHoldingdate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("     And TBLCDSLBOHOLDINGNEW.nholdingtype = 1 ");
                   // Clients with no type 1 holding row in the window have no tbltemp row and are
                   // therefore not listed.
                   lcnewQuery.AppendFormat("   group by TBLCDSLBOHOLDINGNEW.cclientboid, TBLCDSLBOHOLDINGNEW.nfirmnumber) tbltemp ");
                   // From here the outer query mirrors the debit option: ledger rows for DP
                   // accounts up to vTodate in vFinancialyear, grouped per account.
                   lcnewQuery.AppendFormat(" Where TBLCDSLLEDGER.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("And TBLCDSLLEDGER.nFirmnumber = TBLCDSLCLMAST.nFirmnumber                                  ");
                   lcnewQuery.AppendFormat("And TBLCDSLLEDGER.cAccountcode = TBLCDSLCLMAST.cClientboid                                 ");
                   lcnewQuery.AppendFormat("And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber                               ");
                   lcnewQuery.AppendFormat("And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid                               ");
                   lcnewQuery.AppendFormat("And TBLCDSLLEDGER.nFirmnumber = TBLCDSLGENERALACCT.nFirmnumber                             ");
                   lcnewQuery.AppendFormat("And TBLCDSLLEDGER.cAccountcode = TBLCDSLGENERALACCT.cAccountcode                           ");
                   lcnewQuery.AppendFormat("and TBLCDSLGENERALACCT.cDpaccount = 'Y'                                                ");
                   lcnewQuery.AppendFormat("And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus                                ");
                   lcnewQuery.AppendFormat("And TBLCDSLLEDGER.dLedgerdate <= to_date('{0}','dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("And TBLCDSLLEDGER.cFinancialyear = '{0}' ", EscapeSqlLiteral(vFinancialyear));
                   // Ledger rows are matched to tbltemp by firm and account code, so every ledger
                   // row of a client carries that client's single nmrkvalue.
                   lcnewQuery.AppendFormat("And TBLCDSLLEDGER.nfirmnumber = tbltemp.nfirmnumber                                    ");
                   lcnewQuery.AppendFormat("and TBLCDSLLEDGER.caccountcode = tbltemp.cclientboid                                   ");
                   lcnewQuery.AppendFormat("And TBLCDSLCLMAST.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber                               ");
                   lcnewQuery.AppendFormat("And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid                               ");
                   lcnewQuery.AppendFormat("And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus                                ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0} ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   // Groups per account so the ledger sums can be compared with the holding value.
                   lcnewQuery.AppendFormat(" Group by TBLCDSLLEDGER.cAccountcode,                ");
                   //'Group by 1
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,   ");
                   //Group by 2,3,4
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,       ");
                   //'Group by 5
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname,clientfamily.CFamilyname,   ");
                   lcnewQuery.AppendLine("   TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLLEDGER.nfirmnumber,                  ");
                   // nmrkvalue is listed because HAVING uses it without an aggregate; it holds one
                   // value per client, so grouping by it adds no further split.
                   lcnewQuery.AppendFormat(" tbltemp.nmrkvalue , TBLCDSLCLDETAILS.daccountopeningdate     ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,               ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,              ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,              ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,             ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber               ");
                   }
                   // Both tests must hold. Debits of 5000 and credits of 1000 give 4000; with
                   // nmrkvalue 3000 and vAmount 2000 the account is listed, with nmrkvalue 4500 it
                   // is not.
                   lcnewQuery.AppendFormat(" Having (Sum(TBLCDSLLEDGER.nLedgerdebitamt) - Sum(TBLCDSLLEDGER.nLedgercreditamt) > tbltemp.nmrkvalue ) and Sum(TBLCDSLLEDGER.nLedgerdebitamt) - Sum(TBLCDSLLEDGER.nLedgercreditamt) > {0} ", vAmount);  //'Having 1
                   lcnewQuery.AppendFormat("Order by 1 "); //'Orderby 1
               }
               // Lists clients that have a holding-date row in the window and whose nominee record
               // is missing or has a blank name; nextradetails is zero.
               if (vOptioncode == "Having Holding with No Nominee")
               {
                   lcnewQuery.AppendFormat(" Select  ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid,              ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,      ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode, clientfamily.CFamilyname,  ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,  ");
                   lcnewQuery.AppendFormat(" 0 as nextradetails ,                ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,   ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber          ");
                   }
                   // The nominee table is read only inside the exists tests, so each client
                   // appears at most once without grouping.
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily, TBLCDSLCLMAST, TBLCDSLDPSTATUS, TBLCDSLCLDETAILS  ");
                   lcnewQuery.AppendFormat(" Where ");
                   // The first branch catches a nominee row whose name is null or only spaces; the
                   // second catches clients with no nominee row at all. A client with one named
                   // and one blank nominee row is still listed, since one blank row satisfies the
                   // first branch.
                   lcnewQuery.AppendFormat("   (( exists (select 'x' from tblcdslcustnominee where (TBLCDSLCUSTNOMINEE.CNOMINEENAME is null or ");
                   // In Oracle, trimming an all-space name gives null, length of null is null, and
                   // nvl turns that into 0, so blank and empty names are treated alike.
                   lcnewQuery.AppendFormat("     nvl(length(trim(TBLCDSLCUSTNOMINEE.CNOMINEENAME)), 0) = 0)  ");
                   lcnewQuery.AppendFormat("   and   TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTNOMINEE.cclientboid  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTNOMINEE.nfirmnumber )) ");
                   lcnewQuery.AppendFormat("      or ");
                   lcnewQuery.AppendFormat("      not exists (select 'x' from tblcdslcustnominee where TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTNOMINEE.cclientboid ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTNOMINEE.nfirmnumber)  ");
                   lcnewQuery.AppendFormat("  )  ");
                   // Requires at least one TBLCDSLCLHOLDINGDATESNEW row between vFromdate and
                   // vTodate, both ends included.
                   lcnewQuery.AppendFormat(" and exists   ");
                   lcnewQuery.AppendFormat(" (Select cClientboid  ");
                   lcnewQuery.AppendFormat("  From TBLCDSLCLHOLDINGDATESNEW TBLCDSLCLHOLDINGDATESNEW                 ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLCLHOLDINGDATESNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("   and TBLCDSLCLHOLDINGDATESNEW.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate <=to_date('{0}','dd/mm/yyyy') )  ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" And TBLCDSLCLMAST.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus   ");

                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat(" Order by 1 "); //'Orderby 1

               }
               // Lists clients with a TBLCDSLBODATESNEW row in the window but no
               // TBLCDSLCLHOLDINGDATESNEW row in the same window.
               if (vOptioncode == "No Holding With Transaction")
               {
                   lcnewQuery.AppendFormat(" Select           ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid,  ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,   ");
                   lcnewQuery.AppendFormat(" clientbranch.cBranchname, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.cFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,  ");
                   lcnewQuery.AppendFormat(" 0 as nextradetails  ,              ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,   ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber          ");
                   }
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily , TBLCDSLCLMAST, TBLCDSLDPSTATUS, TBLCDSLCLDETAILS ");
                   // The exists test needs only one TBLCDSLBODATESNEW row in the window for the
                   // client to qualify.
                   lcnewQuery.AppendFormat(" Where exists (Select cClientboid ");
                   lcnewQuery.AppendFormat("  From TBLCDSLBODATESNEW TBLCDSLBODATESNEW ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLBODATESNEW.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("   and TBLCDSLBODATESNEW.cClientboid = TBLCDSLCLMAST.cClientboid ");
                   lcnewQuery.AppendFormat("   And TBLCDSLBODATESNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                   lcnewQuery.AppendFormat("   And TBLCDSLBODATESNEW.dHoldingdate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("   And TBLCDSLBODATESNEW.dHoldingdate <= to_date('{0}','dd/mm/yyyy') ) ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" And TBLCDSLCLMAST.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus   ");
                   // The not exists subquery uses the same window as the exists test, so both look
                   // at the same days.
                   lcnewQuery.AppendFormat(" and not exists                                        ");
                   lcnewQuery.AppendFormat(" (Select cClientboid                                     ");
                   lcnewQuery.AppendFormat("  From TBLCDSLCLHOLDINGDATESNEW TBLCDSLCLHOLDINGDATESNEW  ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLCLHOLDINGDATESNEW.nFirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("   and TBLCDSLCLHOLDINGDATESNEW.cClientboid = TBLCDSLCLMAST.cClientboid ");
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate >= to_date('{0}','dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("   And TBLCDSLCLHOLDINGDATESNEW.dHoldingdate <=to_date('{0}','dd/mm/yyyy') ) ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat(" Order by 1 ");//'Orderby 1
               }
               // Lists clients with at least one TBLCDSLBODATESNEW row from vFromdate to vTodate;
               // under the same filters, No Transaction Between returns exactly the other clients.
               if (vOptioncode == "Transaction Between")
               {
                   lcnewQuery.AppendFormat("  Select  ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,  ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription, ");
                   lcnewQuery.AppendFormat(" 0 as nextradetails ,               ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,     ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber         ");
                   }

                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily , TBLCDSLCLMAST, TBLCDSLDPSTATUS, TBLCDSLCLDETAILS ");
                   // One row in the window is enough; the client still appears once, since the
                   // outer query does not join TBLCDSLBODATESNEW.
                   lcnewQuery.AppendFormat(" Where exists (Select cClientboid                     ");
                   lcnewQuery.AppendFormat("  From TBLCDSLBODATESNEW TBLCDSLBODATESNEW                 ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLBODATESNEW.cClientboid = TBLCDSLCLMAST.cClientboid ");
                   lcnewQuery.AppendFormat("  And TBLCDSLBODATESNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLBODATESNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("  And TBLCDSLBODATESNEW.dHoldingdate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("  And TBLCDSLBODATESNEW.dHoldingdate <=  to_date('{0}','dd/mm/yyyy')) ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat("  And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber  ");
                   lcnewQuery.AppendFormat("  And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid  ");
                   lcnewQuery.AppendFormat("  And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus   ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat(" Order by 1 "); //'Orderby 1

               }
               // Shows each client's latest date in TBLCDSLBODATESNEW across all dates held for
               // the firm. vFromdate, vTodate, vAcOpendate, vAmount and the optional filters are
               // not applied; only the status test and the branch-login restriction are.
               if (vOptioncode == "Last Transaction Done Report")
               {
                   // Begins with a comma because it adds a third view to the WITH clause written
                   // at the top, so it relies on that prefix having been emitted.
                   lcnewQuery.AppendFormat(", tbllasttran as ");
                   // max per firm and BO id gives one row per client; the GROUP BY already makes
                   // those rows distinct.
                   lcnewQuery.AppendFormat(" (select distinct TBLCDSLBODATESNEW.nfirmnumber, TBLCDSLBODATESNEW.cclientboid,");
                   lcnewQuery.AppendFormat(" max(TBLCDSLBODATESNEW.dholdingdate) as dtransactiondate ");
                   lcnewQuery.AppendFormat("     from TBLCDSLBODATESNEW ");
                   lcnewQuery.AppendFormat("    where TBLCDSLBODATESNEW.nfirmnumber = {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat("group by TBLCDSLBODATESNEW.nfirmnumber, TBLCDSLBODATESNEW.cclientboid ");
                   lcnewQuery.AppendFormat("   order by TBLCDSLBODATESNEW.nfirmnumber, TBLCDSLBODATESNEW.cclientboid) ");
                   // The column names and order differ from the other options: dtransactiondate
                   // takes the place of nextradetails and cldclientcode comes earlier, so callers
                   // must read this table by column name.
                   lcnewQuery.AppendFormat("select tbllasttran.cclientboid, TBLCDSLCLMAST.cclientname as clientname, TBLCDSLCLMAST.cbranchcode, clientbranch.cbranchname, ");
                   lcnewQuery.AppendFormat("       tbllasttran.dtransactiondate as dtransactiondate, TBLCDSLCLMAST.cldclientcode,");
                   lcnewQuery.AppendFormat("TBLCDSLCLMAST.cfamilycode, clientfamily.cfamilyname, TBLCDSLCLMAST.cgroupcode,");
                   lcnewQuery.AppendFormat("clientfamily.csubfamilycode, clientfamily.csubfamilyname, TBLCDSLDPSTATUS.cdpstatusdescription,");
                   // The trailing comma is needed because contact columns always follow, with or
                   // without the address block.
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate , ");
                   if (vIsclientadrees == true)
                   {
                       // Only seven address columns sit under the flag here; the final comma leads
                       // into the contact columns that follow.
                       lcnewQuery.AppendFormat("   TBLCDSLCLDETAILS.cclientaddress1, TBLCDSLCLDETAILS.cclientaddress2,");
                       lcnewQuery.AppendFormat("TBLCDSLCLDETAILS.cclientaddress3, TBLCDSLCLDETAILS.cclientcity, TBLCDSLCLDETAILS.cclientstate,");
                       lcnewQuery.AppendFormat("TBLCDSLCLDETAILS.cclientcountry, TBLCDSLCLDETAILS.cclientpincode,");
                   }
                   // Telephone, fax, email and PAN columns are appended whatever vIsclientadrees
                   // is.
                   lcnewQuery.AppendFormat("TBLCDSLCLDETAILS.cclienttelephoneno, TBLCDSLCLDETAILS.cclientfaxno, TBLCDSLCLDETAILS.cemailaddress, TBLCDSLCLDETAILS.citpannumber ");
                   // No GROUP BY is needed, since tbllasttran already holds one row per client.
                   lcnewQuery.AppendFormat("from tbllasttran, TBLCDSLCLMAST, clientbranch, clientfamily, TBLCDSLDPSTATUS, TBLCDSLCLDETAILS ");
                   lcnewQuery.AppendFormat("where tbllasttran.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                   lcnewQuery.AppendFormat("and tbllasttran.cclientboid = TBLCDSLCLMAST.cclientboid ");
                   lcnewQuery.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber ");
                   lcnewQuery.AppendFormat("and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat("and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   lcnewQuery.AppendFormat("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
                   lcnewQuery.AppendFormat("and tbllasttran.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                   lcnewQuery.AppendFormat("and tbllasttran.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                   // The status test and the branch-login restriction are the only filters appended
                   // after the joins in this option.
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   lcnewQuery.Append(lcBranchLoginCondition);
                   // Sorted by BO id by name rather than by position.
                   lcnewQuery.AppendLine("order by tbllasttran.cclientboid ");
               }

               // Counts per client the holding rows on vTodate with nholdingtype above zero whose
               // ISIN status description is other than Active, and keeps clients whose count
               // exceeds vAmount.
               if (vOptioncode == "Suspended Isin Scrip in Holding")
               {
                   lcnewQuery.AppendFormat(" Select      ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientboid as cclientboid,   ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname as Clientname,TBLCDSLCLMAST.cbranchcode,    ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname, ");
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cfamilycode,clientfamily.CFamilyname, ");
                   lcnewQuery.AppendLine(" TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,   ");
                   lcnewQuery.AppendFormat(" count(*) as nextradetails  ,         ");
                   lcnewQuery.AppendLine(" TBLCDSLCLDETAILS.daccountopeningdate ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,       ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,        ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,    ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber           ");
                   }
                   // TBLCDSLISIN is joined to read each holding's ISIN status description.
                   lcnewQuery.AppendFormat(" From clientbranch,clientfamily , TBLCDSLBOHOLDINGNEW, TBLCDSLDPSTATUS, TBLCDSLCLMAST, TBLCDSLCLDETAILS,TBLCDSLISIN ");
                   lcnewQuery.AppendFormat(" Where TBLCDSLBOHOLDINGNEW.nholdingtype > 0  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nFirmnumber =  {0} ", vFirmnumber);
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.nFirmnumber = TBLCDSLCLMAST.nFirmnumber   ");
                   lcnewQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cClientboid = TBLCDSLCLMAST.cClientboid   ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.nFirmnumber = TBLCDSLCLMAST.nFirmnumber      ");
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.cClientboid = TBLCDSLCLMAST.cClientboid      ");
                   lcnewQuery.AppendFormat(" And TBLCDSLDPSTATUS.cDpstatus = TBLCDSLCLMAST.cClientstatus       ");
                   // Holdings whose ISIN has no TBLCDSLISIN row are dropped by this join rather
                   // than counted.
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode         ");
                   // Both sides are upper-cased, so ACTIVE, Active and active are all excluded; a
                   // null description makes the comparison unknown, so those rows are excluded
                   // too.
                   lcnewQuery.AppendFormat(" And  (UPPER(TBLCDSLISIN.CISINSTATUSDESC))!=UPPER('Active')        ");
                   lcnewQuery.AppendFormat(" And TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                   lcnewQuery.AppendFormat(" And TBLCDSLCLDETAILS.dAccountOpeningdate < to_date('{0}','dd/mm/yyyy') ", vAcOpendate.ToString("dd/MM/yyyy"));
                   if (vIsactiveclient == true)
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus = 'A'  ");
                   }
                   else
                   {
                       lcnewQuery.AppendFormat("  and TBLCDSLDPSTATUS.cDpstatus != 'A'  ");
                   }
                   if (lcQueryCondition != null)
                   {
                       lcnewQuery.AppendFormat(" {0}  ", lcQueryCondition);
                   }
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientbranch.nfirmnumber  ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientbranch.cbranchcode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = clientfamily.nfirmnumber ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cfamilycode = clientfamily.cfamilycode ");
                   lcnewQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = clientfamily.cbranchcode ");
                   // Groups one row per client so count(*) gives that client's number of matching
                   // holding rows.
                   lcnewQuery.AppendFormat(" Group by TBLCDSLCLMAST.cClientboid,        ");       //Group by 1
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.cClientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,    ");  //Group by 2,3,4
                   lcnewQuery.AppendLine("   TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.CLDCLIENTCODE,clientfamily.csubfamilycode,clientfamily.csubfamilyname , ");
                   lcnewQuery.AppendFormat(" TBLCDSLDPSTATUS.cDpstatusdescription,     ");       //Group by 5
                   lcnewQuery.AppendFormat(" TBLCDSLCLMAST.nfirmnumber,                ");
                   lcnewQuery.AppendFormat(" clientbranch.CBranchname,clientfamily.CFamilyname ,TBLCDSLCLDETAILS.daccountopeningdate    ");
                   if (vIsclientadrees == true)
                   {
                       lcnewQuery.AppendFormat(" ,TBLCDSLCLDETAILS.cclientaddress1,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress2,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientaddress3,         ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcity,             ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientstate,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientcountry,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientpincode,          ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclienttelephoneno,      ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cclientfaxno,            ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.cemailaddress,           ");
                       lcnewQuery.AppendFormat(" TBLCDSLCLDETAILS.citpannumber             ");
                   }
                   // With vAmount 0 a client with one matching row is listed; with vAmount 1 it
                   // needs two.
                   lcnewQuery.AppendFormat(" Having count(*) > {0} ", vAmount);//Having 1
                   lcnewQuery.AppendFormat("  Order by 1                            "); //Orderby 1
               }
               // Set before execution, so OK reaches the caller only when ExecuteDataTable
               // returns; if it throws, the catch block replaces the text.
               lcErrorMessage = "OK";
               if (lbReturnError)
               {
                   // With lbReturnError true, the default, the full query text follows OK on a new
                   // line, so the caller can record exactly what ran.
                   lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcnewQuery.ToString();
               }
               // Runs the finished text through the inherited ExecuteDataTable and returns its
               // table without touching any rows.
               System.Data.DataTable ldtblResult = ExecuteDataTable(lcnewQuery.ToString());
               return ldtblResult;
           }
           catch (Exception ex)
           {
               // The message carries the stack trace text, not the exception message; because
               // lcErrorMessage is a ref parameter, the caller's variable already holds this text
               // when the exception reaches it.
               lcErrorMessage = "Error : " + ex.StackTrace.ToString();
               // The query text is added on failure too, so the statement that failed can be seen
               // next to the stack trace.
               if (lbReturnError)
               {
                   lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcnewQuery.ToString();
               }
               // throw without an argument rethrows the same exception with its original stack, so
               // the caller gets both the exception and, through lcErrorMessage, the query.
               throw;
           }

       }

       /// <summary>
       /// Doubles every single quote so a value can sit inside a quoted SQL literal: AB'C becomes
       /// AB''C, which Oracle reads back as AB'C.
       /// </summary>
       private static string EscapeSqlLiteral(string value)
       {
           // A null value is returned as null rather than as text. Only string inputs pass through
           // here; firm number, amount and dates are written into the query directly as formatted
           // values.
           return value == null ? null : value.Replace("'", "''");
       }

       #endregion ExceptionalReport
       #endregion
    } 
}
