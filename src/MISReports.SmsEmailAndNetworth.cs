/*
 * Builds Oracle SQL text for back-office reports on one firm's clients and runs it, returning the
 * rows as a DataTable or, for the filter lookups, a DataSet. Two private helpers prepare user text
 * for the SQL: EscapeSqlLiteral doubles apostrophes for single-quoted literals, and BuildInList
 * turns a comma-separated code list into a quoted IN list. Each report method assembles its query
 * in a StringBuilder, adds optional filters, and sets lcErrorMessage to "OK" (sometimes with the
 * query text) before ExecuteDataTable runs. The AMC-refund and SMS-letter lists return null on
 * failure, and the other methods rethrow. A branch login limits rows to the branch codes linked to
 * the operator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {

        /// <summary>
        /// Accepts codes separated by commas. The whole list may be wrapped in parentheses and each
        /// code may be in single quotes. Returns a parenthesised list with every item quoted and
        /// escaped. Example: "('A','B''C', D)" loses its outer parentheses, splits into 'A', 'B''C'
        /// and D, unquotes these to A, B'C and D, and yields ('A','B''C','D'). A null argument
        /// throws at Trim, so callers test for blank input first.
        /// </summary>
        private static string BuildInList(string lcValues)
        {
            string lcList = lcValues.Trim();
            // The outer parentheses are stripped only when both are present. In "(A,B" the "("
            // stays attached to the first code.
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }

            List<string> loItems = new List<string>();
            foreach (string lcItem in lcList.Split(','))
            {
                string lcCode = lcItem.Trim();
                // The length check stops a lone "'" from counting as both the opening and the
                // closing quote. Un-doubling '' before re-escaping keeps an already quoted 'B''C'
                // as 'B''C' instead of 'B''''C'.
                if (lcCode.Length >= 2 && lcCode.StartsWith("'") && lcCode.EndsWith("'"))
                {
                    lcCode = lcCode.Substring(1, lcCode.Length - 2).Replace("''", "'");
                }
                // An empty item, as produced by "A,,B" or a trailing comma, becomes the empty
                // literal '' rather than being dropped.
                loItems.Add("'" + EscapeSqlLiteral(lcCode) + "'");
            }
            return "(" + string.Join(",", loItems) + ")";
        }

        /// <summary>
        /// Lists the firm's clients whose account closing date lies between the two dates,
        /// inclusive, with the status description. The date filters test TBLCDSLCLDETAILS columns,
        /// so only clients with a details row and a closing date in range appear. On any exception
        /// the method returns null, and lcErrorMessage holds the stack trace. Callers must check
        /// for null rather than catch.
        /// </summary>
        public DataTable GetClientListForAmcRefund(int lnFirmNumber, DateTime ldFromDate, DateTime ldToDate, string lcclientboid, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError)
        {
            StringBuilder lcQuery = null;

            try
            {
                lcQuery = new StringBuilder();

                lcQuery.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                lcQuery.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLMAST.cclientstatus   ");
                lcQuery.AppendLine(" from TBLCDSLCLMAST,   TBLCDSLDPSTATUS,TBLCDSLCLDETAILS ");
                lcQuery.AppendLine(" where   ");
                // The (+) markers are Oracle outer joins. A client whose status code has no
                // TBLCDSLDPSTATUS row is still listed, with a null description.
                lcQuery.AppendLine(" TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber(+) ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cClientBoId = TBLCDSLCLDETAILS.cClientBoId(+) ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);
                // Each date is formatted as dd/MM/yyyy text and parsed back with the matching
                // to_date mask, so only the day part reaches Oracle. The upper bound is midnight
                // at the start of ldToDate, so a closing date that carries a later time on that
                // day falls outside the range.
                lcQuery.AppendFormat(" and TBLCDSLCLDETAILS.DACCOUNTCLOSINGDATE >= to_date('{0}', 'dd/mm/yyyy') ", ldFromDate.ToString("dd/MM/yyyy"));
                lcQuery.AppendFormat(" and TBLCDSLCLDETAILS.DACCOUNTCLOSINGDATE <= to_date('{0}', 'dd/mm/yyyy')  ", ldToDate.ToString("dd/MM/yyyy"));

                // A blank or whitespace-only BO id means no client filter. Otherwise the id must
                // match exactly after its apostrophes are doubled.
                if (!string.IsNullOrWhiteSpace(lcclientboid))
                {
                    lcQuery.AppendFormat(" and TBLCDSLCLDETAILS.cClientBoId ='{0}' ", EscapeSqlLiteral(lcclientboid));
                }

                // For a branch login, rows are limited to two sets of branches. The first is the
                // branches listed for this operator in tblCdslInetuser for the given financial
                // year. The second is the sub-branches in TBLCDSLIESUBBRANCH flagged Callowdplogin
                // = 'Y', and that part ignores the financial year. The first AppendFormat opens
                // the subquery parenthesis and the second closes it, so the two calls must stay
                // together and in this order.
                if (vIsBranchlogin)
                {
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ",EscapeSqlLiteral(vFinancialyear),lnFirmNumber,EscapeSqlLiteral(vUsername));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ",lnFirmNumber,EscapeSqlLiteral(vUsername));
                }

                // ORDER BY must be the last clause appended, because any condition added after it
                // would make the statement invalid.
                lcQuery.AppendLine(" order by TBLCDSLCLMAST.cclientboid");

                // The success text is set before the query runs. If ExecuteDataTable throws, the
                // catch block overwrites it.
                lcErrorMessage = "OK";

                // With lbReturnError set, the full SQL text follows "OK" for diagnosis.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                // The stack trace is stored, not ex.Message. The exception is swallowed here.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }

        /// <summary>
        /// Values the firm's holdings on the single date vFromdate and compares them with
        /// vnCompanynetworth. A chain of WITH clauses does the work in order. tblparam reads the
        /// firm's rate settings. tblclosingrate computes one rate per held ISIN. Four aggregates
        /// then sum quantity × rate for different subsets. The final SELECT cross-joins those four
        /// single-row results into exactly one output row. lbReturnError only affects the error
        /// text.
        /// </summary>
        public DataTable GetDataForNetworth(long vFirmnumber, DateTime vFromdate, double vnCompanynetworth, double vnallownetworth, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            try
            {

                // tblparam is limited to this firm. If the firm has no TBLCDSLPARAMETER row,
                // tblclosingrate is empty and every sum below comes back null.
                lcQuery.AppendFormat(" with tblparam as (select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cGetlastclrate,TBLCDSLPARAMETER.nfirmnumber  from TBLCDSLPARAMETER where nfirmnumber= {0} ) , ",vFirmnumber);
                lcQuery.AppendLine("   tblclosingrate as ");
                lcQuery.AppendLine(" (select TBLCDSLISINdetails.cisincode, ");
                // Each ISIN's rate comes from dpcdsl.newclosingrate, called with the ISIN, the
                // holding date and the two parameter flags. The query reads only its getrate()
                // result.
                lcQuery.AppendFormat(" dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}','dd/mm/yyyy'),tblparam.cgetfacevalue,tblparam.cGetlastclrate).getrate() as nclosingrate ", vFromdate.ToString("dd/MM/yyyy"));
                // The inner select groups holdings by ISIN and firm, so the rate function runs
                // once per ISIN however many clients hold it. The join to TBLCDSLISIN drops ISINs
                // that are absent from that table.
                lcQuery.AppendLine(" from (select TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLBOHOLDINGNEW.nfirmnumber  ");
                lcQuery.AppendLine(" from TBLCDSLBOHOLDINGNEW, TBLCDSLISIN ");
                lcQuery.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ",vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                lcQuery.AppendLine(" group by TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLBOHOLDINGNEW.nfirmnumber) TBLCDSLISINdetails,tblparam where TBLCDSLISINdetails.nfirmnumber=tblparam.nfirmnumber ), ");
                lcQuery.AppendLine(" tblclearmember as ");
                // tblclearmember sums holding type 1 for clients whose ncustomerstatuscode is 26,
                // valued at the closing rate of the same date.
                lcQuery.AppendLine(" (select sum(nholdingqty * tblclosingrate.nclosingrate) as nclearmemberval ");
                lcQuery.AppendLine(" from TBLCDSLBOHOLDINGNEW, TBLCDSLCLDETAILS, tblclosingrate ");
                lcQuery.AppendLine(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ",vFirmnumber);
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nholdingtype = 1 ");
                lcQuery.AppendLine(" and TBLCDSLCLDETAILS.ncustomerstatuscode = 26 ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')), ",vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" tblpromoter as ");
                // tblpromoter sums type-1 holdings whose client and ISIN pair appears in
                // TBLCDSLPROMOTERS, whatever the client's status code.
                lcQuery.AppendLine(" (select sum(nholdingqty * tblclosingrate.nclosingrate) as npromoterval ");
                lcQuery.AppendLine(" from TBLCDSLBOHOLDINGNEW, TBLCDSLPROMOTERS, tblclosingrate ");
                lcQuery.AppendLine(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLPROMOTERS.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLPROMOTERS.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLPROMOTERS.cisincode ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nholdingtype = 1 ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')), ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" TBLCDSLBANK as ");
                // TBLCDSLBANK is a WITH clause, not the table of that name. It sums type-1
                // holdings of clients with status code 30. The NOT EXISTS below excludes client
                // and ISIN pairs already counted in tblpromoter, so nholdingvalue never subtracts
                // the same holding twice.
                lcQuery.AppendLine(" (select sum(nholdingqty * tblclosingrate.nclosingrate) as nbankval ");
                lcQuery.AppendLine(" from TBLCDSLBOHOLDINGNEW, TBLCDSLCLDETAILS, tblclosingrate ");
                lcQuery.AppendLine(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nholdingtype = 1 ");
                lcQuery.AppendLine(" and TBLCDSLCLDETAILS.ncustomerstatuscode = 30 ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery.AppendLine(" and not exists (select cclientboid ");
                lcQuery.AppendLine(" from TBLCDSLPROMOTERS ");
                lcQuery.AppendLine(" where TBLCDSLPROMOTERS.nfirmnumber = TBLCDSLBOHOLDINGNEW.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPROMOTERS.cclientboid = TBLCDSLBOHOLDINGNEW.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLPROMOTERS.cisincode = TBLCDSLBOHOLDINGNEW.cisincode ");
                lcQuery.AppendLine(" and TBLCDSLPROMOTERS.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lcQuery.AppendLine(" and TBLCDSLPROMOTERS.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                lcQuery.AppendLine(" and TBLCDSLPROMOTERS.cisincode = tblclosingrate.cisincode)), ");
                lcQuery.AppendLine(" tblall as ");
                // tblall sums every type-1 holding of the firm on the date that has a closing
                // rate, with no status or promoter filter.
                lcQuery.AppendLine(" (select sum(nholdingqty * tblclosingrate.nclosingrate) as nallval ");
                lcQuery.AppendLine(" from TBLCDSLBOHOLDINGNEW, tblclosingrate ");
                lcQuery.AppendLine(" where TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                lcQuery.AppendLine(" and TBLCDSLBOHOLDINGNEW.nholdingtype = 1 ");
                lcQuery.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy')) ", vFromdate.ToString("dd/MM/yyyy"));
                // Each WITH clause is an aggregate without GROUP BY, so it always yields one row,
                // with a null sum when nothing matches. Only the clear-member value is defaulted
                // to 0 here. The promoter, bank and total values may be null.
                lcQuery.AppendLine(" select nvl(tblclearmember.nclearmemberval,0) as nclearmemberval, tblpromoter.npromoterval, TBLCDSLBANK.nbankval, tblall.nallval, ");
                // nholdpercentage is a ratio rounded to 4 places and is not multiplied by 100.
                // Example: a total of 2,500,000 against a net worth of 10,000,000 gives 0.25. A
                // net worth of 0 makes Oracle reject the statement with a divide-by-zero error.
                lcQuery.AppendFormat(CultureInfo.InvariantCulture, " round((tblall.nallval / {0} ),4) as nholdpercentage, ",vnCompanynetworth);
                // nholdingvalue is the total minus bank and promoter values, with nulls treated as
                // 0. Example: 1,000 − (200 + 300) = 500. With a net worth of 10,000,
                // nperholdtonetworth is then 0.05.
                lcQuery.AppendLine(" round((nvl(tblall.nallval, 0) - (nvl(TBLCDSLBANK.nbankval, 0) + nvl(tblpromoter.npromoterval, 0))),4) as nholdingvalue, ");
                lcQuery.AppendFormat(CultureInfo.InvariantCulture, " round((nvl(tblall.nallval, 0) - (nvl(TBLCDSLBANK.nbankval, 0) + nvl(tblpromoter.npromoterval, 0))) / {0},4) as nperholdtonetworth ",vnCompanynetworth);
                lcQuery.AppendLine(" from tblclearmember, tblpromoter, TBLCDSLBANK, tblall ");

                // This message always carries the SQL text, whatever lbReturnError says. It is set
                // before execution.
                lcErrorMessage = "OK   " + lcQuery.ToString();
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                // The caller receives the stack trace, plus the query when lbReturnError is set.
                // The bare throw then rethrows with the original stack, so callers must catch.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// Builds the two filter lookups for the delivery-status screens: DP client statuses and
        /// SMS output types. Each has an 'ALL' entry. Each query is paired with a table name
        /// (DPTable, SMSTable) in an lcQueryList entry and handed to ExecuteQueryUsingThread. The
        /// method then returns loDataSet. Errors set the message and are rethrown.
        /// </summary>
        public DataSet GetListForDPSMSEmailSTATUS(long vFirmnumber, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            string lcDPQuery = string.Empty;
            try
            {
                // The 'ALL' row with code '0' comes from dual. UNION removes duplicate rows, and
                // the ORDER BY sorts the combined result by description, so 'ALL' takes its
                // alphabetical place rather than being forced to the top.
                lcDPQuery = "select 'ALL' as cdpstatusdescription,'0' as cdpstatus from dual union  select cdpstatusdescription,cdpstatus as cdpstatus from TBLCDSLDPSTATUS  Order by cdpstatusdescription ";

                // Here 'ALL' is selected once per TBLCDSLSMSTYPE row, and UNION collapses those
                // rows to one. If the table is empty, no 'ALL' row appears. With no ORDER BY, row
                // order is whatever Oracle returns.
                lcQuery = "select 'ALL' as csmsoutputdesc ,0 as Nsmsoutputtype FROM TBLCDSLSMSTYPE UNION select csmsoutputdesc,Nsmsoutputtype FROM TBLCDSLSMSTYPE ";

                List<lcQueryList> lnData = new List<lcQueryList>();
                lcQueryList newQuery = new lcQueryList();
                lcQueryList newQuery1 = new lcQueryList();

                newQuery.lcQuery = lcDPQuery;
                newQuery.lcTableName = "DPTable";

                newQuery1.lcQuery = lcQuery;
                newQuery1.lcTableName = "SMSTable";



                // The list holds the DP query first and the SMS query second. Each carries the
                // table name that identifies its result.
                lnData.Add(newQuery);
                lnData.Add(newQuery1);


                ExecuteQueryUsingThread(lnData);
                lcErrorMessage = "OK";
                // loDataSet is not assigned in this method. It is read after
                // ExecuteQueryUsingThread returns.
                return loDataSet;
            }
            catch (Exception ex)
            {
              lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcDPQuery + Environment.NewLine + lcQuery;
                }
                throw;
            }
        }

        /// <summary>
        /// Lists SMS records sent to the firm's clients between the two dates, joined to the client
        /// master for the name and sorted by name. Optional criteria are first gathered in
        /// lcFilter. Each fragment starts with "and" and is added only when its inputs are
        /// non-blank. The code-range, name-range and explicit-list filters also need their flag
        /// (Iscode, IsAlpha, IsNone). The flags are independent, so several filters can combine
        /// with AND.
        /// </summary>
        public DataTable GetDataForSMSSTATUS(long vFirmnumber,string vBranchcode,string vFamilyFromcode,string vFamilyTocode,bool Iscode,string vClientCodeFrom,string vClientCodeTo,bool IsAlpha,string vClientNameFrom,string vClientNameTo,bool IsNone,string vClientUds,DateTime vFromdate,DateTime vTodate,string vCLIENTSTATUS,string vnsmsoutputtype,bool vIsBranchlogin,string vFinancialyear,string vUsername,ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            string lcFilter = string.Empty;
            
            try
            {
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    lcFilter = string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ",EscapeSqlLiteral(vBranchcode));
                }

                // A family range applies only when both ends are given, and it is inclusive. It
                // uses Oracle string order, so 'F10' sorts before 'F9'.
                if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                {
                    lcFilter += string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' )  ",EscapeSqlLiteral(vFamilyFromcode),EscapeSqlLiteral(vFamilyTocode));
                }

                if ((!string.IsNullOrWhiteSpace(vClientCodeFrom) && !string.IsNullOrWhiteSpace(vClientCodeTo)) && Iscode)
                {
                    lcFilter += string.Format(" and (TBLCDSLCLMAST.cclientboid >= '{0}' and TBLCDSLCLMAST.cclientboid <= '{1}' )",EscapeSqlLiteral(vClientCodeFrom),EscapeSqlLiteral(vClientCodeTo));
                }

                if ((!string.IsNullOrWhiteSpace(vClientNameFrom) && !string.IsNullOrWhiteSpace(vClientNameTo)) && IsAlpha)
                {
                    lcFilter += string.Format(" and (TBLCDSLCLMAST.cclientname >= '{0}' and TBLCDSLCLMAST.cclientname <= '{1}' )",EscapeSqlLiteral(vClientNameFrom),EscapeSqlLiteral(vClientNameTo));
                }

                // An explicit client list such as "A1, A2" becomes IN ('A1','A2') through
                // BuildInList.
                if (!string.IsNullOrWhiteSpace(vClientUds) && IsNone)
                {
                    lcFilter += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ",BuildInList(vClientUds));
                }

                // A blank status adds no filter. Substring(0, 1) cannot fail here, because a
                // non-blank string still has at least one character after Trim.
                if (!string.IsNullOrWhiteSpace(vCLIENTSTATUS) )
                {
                    // Any status whose trimmed text starts with "A" selects every client status
                    // beginning with A. For example, "AC" also matches other A-statuses. Any other
                    // value must match exactly, untrimmed.
                    if(vCLIENTSTATUS.Trim().Substring(0, 1) == "A")
                    {
                        lcFilter += string.Format(" and substr(TBLCDSLCLMAST.cclientstatus,1,1)='{0}' ", "A");
                    }
                    else
                    {
                        lcFilter += string.Format(" and TBLCDSLCLMAST.cclientstatus='{0}' ", EscapeSqlLiteral(vCLIENTSTATUS));
                    }
                    
                }

                if (!string.IsNullOrWhiteSpace(vnsmsoutputtype))
                {
                    // IN followed by one quoted literal compares the column with that single
                    // value. For example, '2' matches an nsmsoutputtype of 2.
                    lcFilter += string.Format(" and TBLCDSLSMSDETAIL.nsmsoutputtype in '{0}' ", EscapeSqlLiteral(vnsmsoutputtype));
                }

                // This is the same operator branch restriction as in the client lists. Its two
                // fragments together form one parenthesised subquery.
                if (vIsBranchlogin)
                {
                    lcFilter += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));
                    lcFilter += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));
                }

              lcQuery.AppendLine("  select TBLCDSLSMSDETAIL.CCLIENTBOID, ");
              lcQuery.AppendLine("  TBLCDSLCLMAST.cclientname, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.DSENDONDATE, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.CSMSSENDTONUMBER, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.CINSTRUCTIONREFERENCENO, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.CSENDBYUSER, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.cserialno as CSERIALNO, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.CMESSAGEDESCRIPTION, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.CRETURNMESSAGE, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.NSMSPROVIDER, ");
              lcQuery.AppendLine("  TBLCDSLSMSDETAIL.NRETURNSTATUS ");
              lcQuery.AppendLine("  from TBLCDSLSMSDETAIL TBLCDSLSMSDETAIL, TBLCDSLCLMAST TBLCDSLCLMAST ");
              lcQuery.AppendLine(string.Format("  where TBLCDSLSMSDETAIL.nfirmnumber = {0} ", vFirmnumber));
              lcQuery.AppendLine("   and TBLCDSLSMSDETAIL.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
              lcQuery.AppendLine("   and TBLCDSLSMSDETAIL.cclientboid = TBLCDSLCLMAST.cclientboid ");
              // The to_char/to_date round trip cuts DSENDONDATE down to its day. A message sent at
              // any time on vTodate is therefore included.
              lcQuery.AppendLine(string.Format(" and to_date(to_char(TBLCDSLSMSDETAIL.DSENDONDATE,'dd/mm/yyyy'),'dd/mm/yyyy') >= to_date('{0}','dd/mm/yyyy') ",vFromdate.ToString("dd/MM/yyyy")));
              lcQuery.AppendLine(string.Format(" and to_date(to_char(TBLCDSLSMSDETAIL.DSENDONDATE,'dd/mm/yyyy'),'dd/mm/yyyy') <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));

                // The optional filters go after the fixed date conditions and before ORDER BY, so
                // they extend the WHERE clause.
                if (!string.IsNullOrWhiteSpace(lcFilter))
                {
                    lcQuery.AppendLine(string.Format("{0}", lcFilter));
                }

              lcQuery.AppendLine(" order by TBLCDSLCLMAST.cclientname ");

                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcQuery.ToString();
                }

                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                // The caller receives the stack trace, plus the query when lbReturnError is set.
                // The exception is then rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// Lists distinct clients with a status beginning with 'A' who have at least one SMS record
        /// sent between the two dates. The joins to the detail and SMS tables are inner joins, and
        /// DISTINCT collapses a client with several messages into one row. As in
        /// GetClientListForAmcRefund, failure returns null with the stack trace in lcErrorMessage.
        /// </summary>
        public DataTable GetClientListForSMSLetter(int lnFirmNumber, DateTime ldFromDate, DateTime ldToDate, string lcclientboid, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage)
        {
            StringBuilder lcQuery = null;

            try
            {
                lcQuery = new StringBuilder();

                lcQuery.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                lcQuery.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLMAST.cclientstatus   ");
                lcQuery.AppendLine(" from TBLCDSLCLMAST,   TBLCDSLDPSTATUS,TBLCDSLCLDETAILS,TBLCDSLSMSDETAIL ");
                lcQuery.AppendLine(" where substr(TBLCDSLCLMAST.cclientstatus,1,1)='A' ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                lcQuery.AppendLine(" and TBLCDSLSMSDETAIL.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                lcQuery.AppendLine(" and TBLCDSLSMSDETAIL.cClientBoId = TBLCDSLCLMAST.cClientBoId  ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber  ");
                lcQuery.AppendLine(" and TBLCDSLCLMAST.cClientBoId = TBLCDSLCLDETAILS.cClientBoId  ");
                lcQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);
                // Truncating DSENDONDATE to its day makes both bounds inclusive whole days.
                lcQuery.AppendLine(string.Format(" and to_date(to_char(TBLCDSLSMSDETAIL.DSENDONDATE,'dd/mm/yyyy'),'dd/mm/yyyy') >= to_date('{0}','dd/mm/yyyy') ", ldFromDate.ToString("dd/MM/yyyy")));
                lcQuery.AppendLine(string.Format(" and to_date(to_char(TBLCDSLSMSDETAIL.DSENDONDATE,'dd/mm/yyyy'),'dd/mm/yyyy') <= to_date('{0}','dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy")));

                if (!string.IsNullOrWhiteSpace(lcclientboid))
                {
                    lcQuery.AppendLine(string.Format(" and  TBLCDSLCLMAST.cClientBoId = '{0}' ", EscapeSqlLiteral(lcclientboid)));
                }

                if (vIsBranchlogin)
                {
                    lcQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), lnFirmNumber, EscapeSqlLiteral(vUsername));
                    lcQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlLiteral(vUsername));
                }
                lcQuery.AppendLine(" order by TBLCDSLCLMAST.cclientboid");

                lcErrorMessage = "OK";

                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }


        /// <summary>
        /// Works like GetDataForSMSSTATUS but reads TBLCDSLEMAILDETAIL. The filters, the branch
        /// restriction and the sorting are built the same way. The vnsmsoutputtype filter applies
        /// to the e-mail table's nsmsoutputtype column.
        /// </summary>
        public DataTable GetDataForEmailTranSTATUS(long vFirmnumber, string vBranchcode, string vFamilyFromcode, string vFamilyTocode, bool Iscode, string vClientCodeFrom, string vClientCodeTo, bool IsAlpha, string vClientNameFrom, string vClientNameTo, bool IsNone, string vClientUds, DateTime vFromdate, DateTime vTodate, string vCLIENTSTATUS, string vnsmsoutputtype, bool vIsBranchlogin, string vFinancialyear, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcQuery = new StringBuilder();
            string lcFilter = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    lcFilter = string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSqlLiteral(vBranchcode));
                }

                if (!string.IsNullOrWhiteSpace(vFamilyFromcode) && !string.IsNullOrWhiteSpace(vFamilyTocode))
                {
                    lcFilter += string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' )  ", EscapeSqlLiteral(vFamilyFromcode), EscapeSqlLiteral(vFamilyTocode));
                }

                if ((!string.IsNullOrWhiteSpace(vClientCodeFrom) && !string.IsNullOrWhiteSpace(vClientCodeTo)) && Iscode)
                {
                    lcFilter += string.Format(" and (TBLCDSLCLMAST.cclientboid >= '{0}' and TBLCDSLCLMAST.cclientboid <= '{1}' )", EscapeSqlLiteral(vClientCodeFrom), EscapeSqlLiteral(vClientCodeTo));
                }

                if ((!string.IsNullOrWhiteSpace(vClientNameFrom) && !string.IsNullOrWhiteSpace(vClientNameTo)) && IsAlpha)
                {
                    lcFilter += string.Format(" and (TBLCDSLCLMAST.cclientname >= '{0}' and TBLCDSLCLMAST.cclientname <= '{1}' )", EscapeSqlLiteral(vClientNameFrom), EscapeSqlLiteral(vClientNameTo));
                }

                if (!string.IsNullOrWhiteSpace(vClientUds) && IsNone)
                {
                    lcFilter += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildInList(vClientUds));
                }

                if (!string.IsNullOrWhiteSpace(vCLIENTSTATUS))
                {
                    if (vCLIENTSTATUS.Trim().Substring(0, 1) == "A")
                    {
                        lcFilter += string.Format(" and substr(TBLCDSLCLMAST.cclientstatus,1,1)='{0}' ", "A");
                    }
                    else
                    {
                        lcFilter += string.Format(" and TBLCDSLCLMAST.cclientstatus='{0}' ", EscapeSqlLiteral(vCLIENTSTATUS));
                    }

                }

                if (!string.IsNullOrWhiteSpace(vnsmsoutputtype))
                {
                    lcFilter += string.Format(" and TBLCDSLEMAILDETAIL.nsmsoutputtype in '{0}' ", EscapeSqlLiteral(vnsmsoutputtype));
                }

                if (vIsBranchlogin)
                {
                    lcFilter += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));
                    lcFilter += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlLiteral(vUsername));
                }

                lcQuery.AppendLine("  select TBLCDSLEMAILDETAIL.CCLIENTBOID, ");
                lcQuery.AppendLine("  TBLCDSLCLMAST.cclientname, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.DSENDONDATE, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.CSMSSENDTONUMBER, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.CINSTRUCTIONREFERENCENO, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.CSENDBYUSER, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.cserialno as CSERIALNO, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.CMESSAGEDESCRIPTION, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.CRETURNMESSAGE, ");
                // A constant 0 stands in for NSMSPROVIDER, so this report returns the same columns
                // as the SMS status report.
                lcQuery.AppendLine("  0 as NSMSPROVIDER, ");
                lcQuery.AppendLine("  TBLCDSLEMAILDETAIL.NRETURNSTATUS ");
                lcQuery.AppendLine("  from TBLCDSLEMAILDETAIL TBLCDSLEMAILDETAIL, TBLCDSLCLMAST TBLCDSLCLMAST ");
                lcQuery.AppendLine(string.Format("  where TBLCDSLEMAILDETAIL.nfirmnumber = {0} ", vFirmnumber));
                lcQuery.AppendLine("   and TBLCDSLEMAILDETAIL.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcQuery.AppendLine("   and TBLCDSLEMAILDETAIL.cclientboid = TBLCDSLCLMAST.cclientboid ");
                // The send date is cut to its day, so every e-mail sent on vTodate is included.
                lcQuery.AppendLine(string.Format(" and to_date(to_char(TBLCDSLEMAILDETAIL.DSENDONDATE,'dd/mm/yyyy'),'dd/mm/yyyy') >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                lcQuery.AppendLine(string.Format(" and to_date(to_char(TBLCDSLEMAILDETAIL.DSENDONDATE,'dd/mm/yyyy'),'dd/mm/yyyy') <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));

                if (!string.IsNullOrWhiteSpace(lcFilter))
                {
                    lcQuery.AppendLine(string.Format("{0}", lcFilter));
                }

                lcQuery.AppendLine(" order by TBLCDSLCLMAST.cclientname ");

                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcQuery.ToString();
                }

                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                // The caller receives the stack trace, plus the query when lbReturnError is set.
                // The exception is then rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }
    }
}
