/*
 * Builds Oracle SQL as text for two holding reports, runs it through the inherited
 * ExecuteDataTable and returns the resulting DataTable. One report gives a per-client summary
 * across the chosen holding types; the other is a per-security drill-down for one client and one
 * type. Every caller value reaches the SQL through string formatting, so text inputs first pass
 * through EscapeSqlLiteral and the holding-type list through SanitizeNumberList. Both report
 * methods write the SQL into the ref message before running it, and they record and rethrow any
 * failure.
 */
using System;
using System.Text;
using System.Data;
using System.Globalization;

namespace TelraVio
{
    /// <summary>
    /// Gets ExecuteDataTable from ValidateConnection and keeps no state of its own, so each call
    /// builds and runs its own query.
    /// </summary>
    public partial class MISReports : ValidateConnection
    {
       
      /// <summary>
      /// Returns one row per client and holding type, with the summed quantity (nfreebal), the
      /// value (nval) and the share of the overall value in percent (nper). vIsNewClosingRate picks
      /// one of two query shapes. One computes each ISIN's rate once in a CTE with newclosingrate.
      /// The other first reads the firm's parameter row in a separate round trip and inlines those
      /// values into closingrate calls. vHolddate selects the holding snapshot and vMrkdate selects
      /// the rate date, so the two may differ.
      /// </summary>
      public DataTable GetDataForHoldingPatterClient(long vFirmnumber, string vHoldTypeOption, DateTime vHolddate, DateTime vMrkdate,bool vIsNewClosingRate,
bool     vIsBranchlogin,                                            string              vFinancialyear, string               vUsername,
                               ref string lcErrorMessage,  bool lbReturnError = false)
        {
            // Fragments are added with AppendFormat even when they hold no placeholders, so a
            // literal brace in any fragment would throw FormatException.
            StringBuilder li_query = new System.Text.StringBuilder();

            string li_query1 = string.Empty;

            // Doubles single quotes so the financial year and user name stay inside the quoted
            // literals of the branch filter; for example a'b becomes a''b.
            vFinancialyear = EscapeSqlLiteral(vFinancialyear);
            vUsername = EscapeSqlLiteral(vUsername);
            // The holding-type list goes unquoted into several in (...) clauses, so it is reduced
            // to the characters SanitizeNumberList keeps.
            vHoldTypeOption = SanitizeNumberList(vHoldTypeOption);

            try
            {
                // New-rate path: tblclosingrate holds one rate per ISIN that the firm holds on the
                // holding date, and both the total and the per-client CTEs reuse it.
                if (vIsNewClosingRate)
                {
                    // tblparam exposes the firm's two closing-rate flags as columns, so the rate
                    // routine can read them row by row inside the SQL.
                    li_query.AppendFormat(" with tblparam as (select TBLCDSLPARAMETER.cgetfacevalue, TBLCDSLPARAMETER.cGetlastclrate,TBLCDSLPARAMETER.nfirmnumber ");
                    li_query.AppendFormat(" from TBLCDSLPARAMETER   where nfirmnumber = {0}), ", vFirmnumber);
                    // The inner select groups the firm's holdings by ISIN across all holding
                    // types, so the rate is evaluated once per ISIN. The join to TBLCDSLISIN drops
                    // ISINs that have no master row, and those ISINs then fall out of every later
                    // join on tblclosingrate. The market date is passed as a real DATE through
                    // to_date.
                    li_query.AppendFormat(" tblclosingrate as (select TBLCDSLISINdetails.cisincode,dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}', 'dd/mm/yyyy'), tblparam.cgetfacevalue, tblparam.cGetlastclrate) ", vMrkdate.ToString("dd/MM/yyyy"));
                    li_query.AppendFormat(" .getrate() as nclosingrate  from (select TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber from TBLCDSLBOHOLDINGNEW, TBLCDSLISIN ");
                    li_query.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0}  and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{1}', 'dd/mm/yyyy') ", vFirmnumber, vHolddate.ToString("dd/MM/yyyy"));
                    li_query.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode  group by TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber) TBLCDSLISINdetails,  tblparam ");
                    li_query.AppendFormat(" where TBLCDSLISINdetails.nfirmnumber = tblparam.nfirmnumber),   ");
                    // The final join on holdingtype drops exposure rows whose type has no
                    // TBLCDSLHOLDINGTYPE row, and it supplies the description column.
                    li_query.AppendFormat("   holdingtype as ");
                    li_query.AppendFormat(" ( select TBLCDSLHOLDINGTYPE.nholdingtype, TBLCDSLHOLDINGTYPE.choldingtypedescription ");
                    li_query.AppendFormat(" from TBLCDSLHOLDINGTYPE where TBLCDSLHOLDINGTYPE.nholdingtype in ({0})), ", vHoldTypeOption);
                    // holdingvalue is an aggregate with no group by, so it always yields exactly
                    // one row that cross-joins onto every result row as the percentage
                    // denominator. It uses the same date, type and branch filters as clexposure,
                    // so a branch user's percentages are shares of the branch-visible total, not
                    // of the whole firm.
                    li_query.AppendFormat("  holdingvalue as     ");
                    li_query.AppendFormat("  (select sum(isinholding.ntotalholdingqty * tblclosingrate.nclosingrate) as totalholdingvalue ");
                    li_query.AppendFormat("     from (select TBLCDSLBOHOLDINGNEW.cisincode, sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as ntotalholdingqty ");
                    li_query.AppendFormat("              from TBLCDSLBOHOLDINGNEW ");
                    li_query.AppendFormat("             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                    li_query.AppendFormat("               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                    li_query.AppendFormat("               and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", vHoldTypeOption);
                    // Keeps only holdings whose client's branch is either listed for this operator
                    // and financial year in tblCdslInetuser or is one of the operator's
                    // sub-branches with Callowdplogin = 'Y'. The same text is repeated in
                    // clexposure so that the total and the per-client amounts cover the same
                    // clients.
                    if (vIsBranchlogin)
                    {
                        li_query.AppendFormat(" and exists (select 'x' from TBLCDSLCLMAST where TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                        li_query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  )) ", vFirmnumber, vUsername);

                        
                    }
                    // Each ISIN's summed quantity is multiplied by its rate and the products are
                    // added; for example, 100 shares at 25 plus 40 shares at 12.5 give 3,000.
                    li_query.AppendFormat("             group by TBLCDSLBOHOLDINGNEW.cisincode) isinholding,tblclosingrate ");
                    li_query.AppendFormat("             where isinholding.cisincode=tblclosingrate.cisincode ),                 ");

                        // Groups by firm, client and holding type: nfreebal is the summed
                        // quantity, and namount is quantity times rate across all of the client's
                        // ISINs of that type.
                        li_query.AppendFormat(" clexposure as                                                                 ");
                        li_query.AppendFormat("  (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid,            ");
                        li_query.AppendFormat("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nfreebal,                        ");
                        li_query.AppendFormat("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty * tblclosingrate.nclosingrate ) as namount,     ");
                        li_query.AppendFormat("          TBLCDSLBOHOLDINGNEW.nholdingtype                                         ");
                        li_query.AppendFormat("     from TBLCDSLBOHOLDINGNEW,tblclosingrate                                                      ");
                        li_query.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                        li_query.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{0}', 'dd/MM/yyyy')  ", vHolddate.ToString("dd/MM/yyyy"));
                        li_query.AppendFormat("      and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0})  ", vHoldTypeOption);
                        li_query.AppendFormat("      and TBLCDSLBOHOLDINGNEW.cisincode = tblclosingrate.cisincode          ");
                        if (vIsBranchlogin)
                        {
                            li_query.AppendFormat(" and exists (select 'x' from TBLCDSLCLMAST where TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                            li_query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  )) ", vFirmnumber, vUsername);

                        }
                        li_query.AppendFormat("    group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid,TBLCDSLBOHOLDINGNEW.nholdingtype), ");
                        // The family join also matches on branch code, so a client whose family
                        // row is missing or sits under another branch gets no cldetails row.
                        li_query.AppendFormat(" cldetails as                                                       ");
                        li_query.AppendFormat("  (select TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cclientboid, TBLCDSLCLMAST.cclientname, TBLCDSLCLMAST.cbranchcode, tblcdslbrmast.cbranchname, TBLCDSLCLMAST.cfamilycode, TBLCDSLFAMILY.cfamilyname,TBLCDSLCLMAST.cldclientcode from TBLCDSLCLMAST, tblcdslbrmast,TBLCDSLFAMILY where TBLCDSLCLMAST.nfirmnumber = {0}  ", vFirmnumber);
                        li_query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode  ");
                        if (vIsBranchlogin)
                        {
                            li_query.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                            li_query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, vUsername);

                        }
                        li_query.AppendFormat("    ) ");
                        // The (+) marks make cldetails the outer-joined side, so exposure rows
                        // without client details still appear, with null name, branch and family
                        // columns.
                        li_query.AppendFormat(" select clexposure.cclientboid, cldetails.cclientname, cldetails.cbranchcode, cldetails.cbranchname,cldetails.cfamilycode, cldetails.cfamilyname,cldetails.cldclientcode, clexposure.nfreebal, clexposure.namount as nval, ");
                        // nper is namount * 100 divided by the total, rounded to four places; for
                        // example, 2,500 out of 3,000 gives 83.3333. A zero total gives 0.
                        li_query.AppendFormat("        case when holdingvalue.totalholdingvalue=0 then 0 else round(((clexposure.namount * 100) / holdingvalue.totalholdingvalue), 4) end as nper, holdingtype.nholdingtype, holdingtype.choldingtypedescription as CHOLDINGTYPEDESCRIPTION ");
                        li_query.AppendFormat("   from clexposure, cldetails, holdingvalue, holdingtype ");
                        li_query.AppendFormat("  where clexposure.nfirmnumber = cldetails.nfirmnumber(+)  ");
                        li_query.AppendFormat("    and clexposure.cclientboid = cldetails.cclientboid(+)  ");
                        li_query.AppendFormat("    and clexposure.nholdingtype = holdingtype.nholdingtype ");
                        li_query.AppendFormat("  order by clexposure.cclientboid,clexposure.nholdingtype  ");
                                   }
                else
                {
                    // Old-rate path: reads the firm's two flags first. If the firm has no
                    // TBLCDSLPARAMETER row, Rows[0] throws IndexOutOfRangeException before the
                    // main query runs.
                    li_query1 = string.Format("select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cGetlastclrate from TBLCDSLPARAMETER where nfirmnumber= {0} ", vFirmnumber);


                    DataTable dt = new DataTable();

                    dt = ExecuteDataTable(li_query1.ToString());

                    // The flags are inlined as quoted literals into every closingrate call, which
                    // is why their quotes are doubled.
                    string cGetfacevalue = EscapeSqlLiteral(dt.Rows[0]["cgetfacevalue"].ToString());

                    string cGetlastclrate = EscapeSqlLiteral(dt.Rows[0]["cGetlastclrate"].ToString());

                    // This path has no rate CTE, so the rate routine is called both in
                    // holdingvalue and in clexposure's isinclrate subquery. Each call gets the
                    // market date as dd/MM/yyyy text rather than as a DATE.
                    li_query.AppendFormat(" with holdingtype as ");
                    li_query.AppendFormat(" ( select TBLCDSLHOLDINGTYPE.nholdingtype, TBLCDSLHOLDINGTYPE.choldingtypedescription ");
                    li_query.AppendFormat(" from TBLCDSLHOLDINGTYPE where TBLCDSLHOLDINGTYPE.nholdingtype in ({0})), ", vHoldTypeOption);
                    li_query.AppendFormat("  holdingvalue as     ");
                    li_query.AppendFormat("  (select sum(isinholding.ntotalholdingqty * dpcdsl.closingrate(isinholding.cisincode,'{0}','{1}','{2}') ", vMrkdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), cGetfacevalue, cGetlastclrate);
                    li_query.AppendFormat("               .getrate()) as totalholdingvalue  ");
                    li_query.AppendFormat("     from (select TBLCDSLBOHOLDINGNEW.cisincode, sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as ntotalholdingqty ");
                    li_query.AppendFormat("              from TBLCDSLBOHOLDINGNEW ");
                    li_query.AppendFormat("             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                    li_query.AppendFormat("               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy') ", vHolddate.ToString("dd/MM/yyyy"));
                    li_query.AppendFormat("               and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0}) ", vHoldTypeOption);
                    if (vIsBranchlogin)
                    {
                        li_query.AppendFormat(" and exists (select 'x' from TBLCDSLCLMAST where TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                        li_query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  )) ", vFirmnumber, vUsername);
                    }
                    // Unlike the new-rate path, there is no join to TBLCDSLISIN here, so ISINs
                    // without a master row still count toward the total.
                    li_query.AppendFormat("             group by TBLCDSLBOHOLDINGNEW.cisincode) isinholding),                 ");

                        li_query.AppendFormat(" clexposure as                                                                 ");
                        li_query.AppendFormat("  (select TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid,            ");
                        li_query.AppendFormat("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty) as nfreebal,                        ");
                        li_query.AppendFormat("          sum(TBLCDSLBOHOLDINGNEW.nholdingqty * isinclrate.clrate) as namount,     ");
                        li_query.AppendFormat("          TBLCDSLBOHOLDINGNEW.nholdingtype                                         ");
                        li_query.AppendFormat("     from TBLCDSLBOHOLDINGNEW,                                                     ");
                        // isinclrate lists each ISIN held on that date under the selected types,
                        // together with its rate. It is not branch-filtered, but the outer branch
                        // condition limits which holdings join to it.
                        li_query.AppendFormat("          (select distinct TBLCDSLBOHOLDINGNEW.cisincode,                          ");
                        li_query.AppendFormat("                            dpcdsl.closingrate(TBLCDSLBOHOLDINGNEW.cisincode, '{0}','{1}','{2}') ", vMrkdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), cGetfacevalue, cGetlastclrate);
                        li_query.AppendFormat("                            .getrate() as clrate                               ");
                        li_query.AppendFormat("              from TBLCDSLBOHOLDINGNEW                                             ");
                        li_query.AppendFormat("             where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                        li_query.AppendFormat("               and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}', 'dd/MM/yyyy')  ", vHolddate.ToString("dd/MM/yyyy"));
                        li_query.AppendFormat("               and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0})  ", vHoldTypeOption);
                        li_query.AppendFormat("             group by TBLCDSLBOHOLDINGNEW.cisincode) isinclrate          ");
                        li_query.AppendFormat("    where TBLCDSLBOHOLDINGNEW.nfirmnumber =  {0} ", vFirmnumber);
                        li_query.AppendFormat("      and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{0}', 'dd/MM/yyyy')  ", vHolddate.ToString("dd/MM/yyyy"));
                        li_query.AppendFormat("      and TBLCDSLBOHOLDINGNEW.nholdingtype in ({0})  ", vHoldTypeOption);
                        li_query.AppendFormat("      and TBLCDSLBOHOLDINGNEW.cisincode = isinclrate.cisincode          ");
                        if (vIsBranchlogin)
                        {
                            li_query.AppendFormat(" and exists (select 'x' from TBLCDSLCLMAST where TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                            li_query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  )) ", vFirmnumber, vUsername);

                        }

                        li_query.AppendFormat("    group by TBLCDSLBOHOLDINGNEW.nfirmnumber, TBLCDSLBOHOLDINGNEW.cclientboid,TBLCDSLBOHOLDINGNEW.nholdingtype), ");
                        li_query.AppendFormat(" cldetails as                                                       ");
                        // No family join here, so every client with a matching branch master row
                        // is kept and no family columns are produced.
                        li_query.AppendFormat("  (select TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cclientboid, TBLCDSLCLMAST.cclientname, TBLCDSLCLMAST.cbranchcode, tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cldclientcode from TBLCDSLCLMAST, tblcdslbrmast where TBLCDSLCLMAST.nfirmnumber = {0} and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ", vFirmnumber);
                        if (vIsBranchlogin)
                        {
                            li_query.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", vFinancialyear, vFirmnumber, vUsername);
                            li_query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  )  ", vFirmnumber, vUsername);

                        }
                        li_query.AppendFormat("    ) ", vFirmnumber);
                        // Same columns as the new-rate select except cfamilycode and cfamilyname,
                        // so callers must not expect those two columns on this path.
                        li_query.AppendFormat(" select clexposure.cclientboid, cldetails.cclientname, cldetails.cbranchcode, cldetails.cbranchname,cldetails.cldclientcode, clexposure.nfreebal, clexposure.namount as nval, ");
                        li_query.AppendFormat("        case when holdingvalue.totalholdingvalue=0 then 0 else round(((clexposure.namount * 100) / holdingvalue.totalholdingvalue), 4) end as nper, holdingtype.nholdingtype, holdingtype.choldingtypedescription as CHOLDINGTYPEDESCRIPTION ");
                        li_query.AppendFormat("   from clexposure, cldetails, holdingvalue, holdingtype ");
                        li_query.AppendFormat("  where clexposure.nfirmnumber = cldetails.nfirmnumber(+)  ");
                        li_query.AppendFormat("    and clexposure.cclientboid = cldetails.cclientboid(+)  ");
                        li_query.AppendFormat("    and clexposure.nholdingtype = holdingtype.nholdingtype ");
                        li_query.AppendFormat("  order by clexposure.cclientboid,clexposure.nholdingtype  ");
                                   }
                // Stores OK plus the SQL before execution; if execution throws, the catch
                // overwrites this message.
                lcErrorMessage = "OK" + li_query.ToString();
                return ExecuteDataTable(li_query.ToString());

            }
            catch (Exception lcErr)
            {
                // Records the stack trace and the query, adds the query again under a Query label
                // when lbReturnError is set, then rethrows with throw so the original stack is
                // kept. The caller's handler already sees the ref message.
                lcErrorMessage = "Error : " + lcErr.StackTrace.ToString() + li_query.ToString();
                if (lbReturnError)
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + li_query.ToString();

                throw;
            }

        }

        /// <summary>
        /// Lists, for one client BO id and one holding type, each ISIN with its short name, type
        /// description, quantity as NFREEBAL, closing rate under NPER and value under NVAL, ordered
        /// by short name. Rates come from the same newclosingrate CTE as the summary's new-rate
        /// path, but only for ISINs this client holds on the holding date.
        /// </summary>
        public DataTable GetDataForHoldingPatterClientZoom(long vFirmnumber, string vClientId, long vHoldingType, DateTime vHolddate, DateTime vMrkdate, long vExchangecode,
                                  ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder li_query = new System.Text.StringBuilder();

            // The client id is inlined into quoted literals in both the rate CTE and the main
            // filter.
            vClientId = EscapeSqlLiteral(vClientId);

            try
            {
                li_query.AppendFormat(" with tblparam as (select TBLCDSLPARAMETER.cgetfacevalue, TBLCDSLPARAMETER.cGetlastclrate,TBLCDSLPARAMETER.nfirmnumber ");
                li_query.AppendFormat(" from TBLCDSLPARAMETER   where nfirmnumber = {0}), ", vFirmnumber);
                li_query.AppendFormat(" tblclosingrate as (select TBLCDSLISINdetails.cisincode,dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}', 'dd/mm/yyyy'), tblparam.cgetfacevalue, tblparam.cGetlastclrate) ", vMrkdate.ToString("dd/MM/yyyy"));
                li_query.AppendFormat(" .getrate() as nclosingrate  from (select TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber from TBLCDSLBOHOLDINGNEW, TBLCDSLISIN ");
                li_query.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0}  and TBLCDSLBOHOLDINGNEW.dholdingdate =  to_date('{1}', 'dd/mm/yyyy') ", vFirmnumber, vHolddate.ToString("dd/MM/yyyy"));
                li_query.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid = '{0}' ", vClientId);
                li_query.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode  group by TBLCDSLBOHOLDINGNEW.cisincode, TBLCDSLBOHOLDINGNEW.nfirmnumber) TBLCDSLISINdetails,  tblparam ");
                // AppendFormat adds no line break, so the trailing spaces keep the closing
                // parenthesis apart from the Select that AppendLine writes next.
                li_query.AppendFormat(" where TBLCDSLISINdetails.nfirmnumber = tblparam.nfirmnumber)    ");

                li_query.AppendLine("Select TBLCDSLBOHOLDINGNEW.CISINCODE,TBLCDSLISIN.CISINSHORTNAME As CISINSHORTNAME,TBLCDSLHOLDINGTYPE.choldingtypedescription, ");
                li_query.AppendLine("DECODE(Sum(nvl(TBLCDSLBOHOLDINGNEW.nholdingqty, 0)),0,0,Sum(nvl(TBLCDSLBOHOLDINGNEW.nholdingqty, 0))) As NFREEBAL, ");

                // NPER carries the rate itself, not a percentage. NVAL is the summed quantity
                // times that rate; for example, 40 shares at 12.5 give 500.
                li_query.AppendFormat("tblclosingrate.nclosingrate as NPER, ");
                li_query.AppendFormat("sum(nvl(TBLCDSLBOHOLDINGNEW.NHOLDINGQTY,0))*tblclosingrate.nclosingrate  as NVAL  ");

                li_query.AppendLine("from TBLCDSLBOHOLDINGNEW  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN TBLCDSLISIN,   TBLCDSLHOLDINGTYPE,tblclosingrate ");
                li_query.AppendLine("Where TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode ");
                li_query.AppendLine(" and TBLCDSLBOHOLDINGNEW.nholdingtype = TBLCDSLHOLDINGTYPE.nholdingtype ");
                li_query.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.nfirmnumber ={0} ", vFirmnumber));
                li_query.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.cclientboid = '{0}' ", vClientId));
                li_query.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.dholdingdate = to_date('{0}','dd/mm/yyyy') ", vHolddate.ToString("dd/MM/yyyy")));

                // Only positive quantities are listed, so zero or negative balances never appear
                // in the drill-down.
                li_query.AppendLine("  and TBLCDSLBOHOLDINGNEW.nholdingqty > 0 ");

                li_query.AppendLine(string.Format(" and TBLCDSLBOHOLDINGNEW.nholdingtype = {0} ", vHoldingType));
                // This inner join drops ISINs that are missing from TBLCDSLISIN and therefore from
                // the rate CTE.
                li_query.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode=tblclosingrate.cisincode ");
                li_query.AppendLine(" group by TBLCDSLBOHOLDINGNEW.cisincode,TBLCDSLISIN.cisinshortname, ");
                li_query.AppendLine(" TBLCDSLHOLDINGTYPE.choldingtypedescription,tblclosingrate.nclosingrate ");
                li_query.AppendLine(" order by TBLCDSLISIN.cisinshortname ");

                lcErrorMessage = "OK" + li_query.ToString();

                return ExecuteDataTable(li_query.ToString());

            }
            catch (Exception lcErr)
            {
                lcErrorMessage = "Error : " + lcErr.StackTrace.ToString() + li_query.ToString();
                if (lbReturnError)
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + li_query.ToString();

                throw;
            }

        }

        /// <summary>
        /// Keeps only digits, commas, spaces, minus signs and dots. For example, "1, 2;3" becomes
        /// "1, 23" because the semicolon is dropped and the digits close up. Null stays null. If
        /// nothing is kept, the result is empty, and Oracle rejects the in () clause it fills.
        /// </summary>
        private static string SanitizeNumberList(string value)
        {
            if (value == null)
                return null;

            StringBuilder lsb_clean = new StringBuilder();
            foreach (char lc_char in value)
            {
                if (char.IsDigit(lc_char) || lc_char == ',' || lc_char == ' ' || lc_char == '-' || lc_char == '.')
                    lsb_clean.Append(lc_char);
            }
            return lsb_clean.ToString();
        }
    }
    }
