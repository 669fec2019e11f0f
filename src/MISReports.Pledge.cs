/*
 * Builds Oracle SQL text for pledge reports, runs it through the inherited ExecuteDataTable and
 * returns the resulting table. GetDataForPledge lists pledge rows per client and security. It adds
 * unpledge or confiscation columns, tables and joins according to the form name, and applies
 * optional branch, family-range and branch-login filters. GetDataForPledgeZoom sums one pledgor's
 * pledges per security. Both methods report status through the ref message and rethrow any
 * exception. String inputs pass through EscapeSqlLiteral before they are placed inside quotes.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace TelraVio
{
  public partial class MISReports : ValidateConnection
  {

    /// <summary>
    /// Only the exact, case-sensitive form names "Pledge", "UnPledge" and "Confiscate" change the
    /// query. Any other value gives pledge rows with no date filter and no unpledge columns.
    /// vFromdate and vTodate bound the pledge date for "Pledge" and the transaction date for the
    /// other two, compared with &gt;= and &lt;=.
    /// </summary>
    public DataTable GetDataForPledge(Int64 vFirmnumber, string vBranchcode, string vFamilyFromcode, string vFamilyTocode
    , DateTime vFromdate, DateTime vTodate, bool IsMarketrate
    , DateTime vDmarketdate, string vFormname, bool vIsBranchlogin, string vUsername
    , string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false
    )
    {
      // Declared outside the try so the catch can still append the partly built query text.
      StringBuilder lcSelectQry = new StringBuilder();
      // Collects the optional filters that are appended just before the group by. It stays empty
      // when no branch, family range or branch login applies.
      string lcBranchCondition = string.Empty;

      try
      {
        if (string.IsNullOrWhiteSpace(vBranchcode) == false)
        {
          lcBranchCondition = string.Format(" and tblcdslbrmast.cbranchcode = '{0}' ", EscapeSqlLiteral(vBranchcode));
        }

        // The family range is added only when both ends are given; with just one end there is no
        // family filter. Codes compare as text, so the range 'A100' to 'A199' also takes in 'A15'.
        if (string.IsNullOrWhiteSpace(vFamilyFromcode) == false && string.IsNullOrWhiteSpace(vFamilyTocode) == false)
        {
          lcBranchCondition = lcBranchCondition + string.Format(" and (TBLCDSLFAMILY.cfamilycode >= '{0}' and TBLCDSLFAMILY.cfamilycode <= '{1}' )  ", EscapeSqlLiteral(vFamilyFromcode), EscapeSqlLiteral(vFamilyTocode));
        }

        // For a branch login, the client's branch must be one the user is listed for in
        // tblCdslInetuser for this financial year and firm, or a sub-branch with Callowdplogin='Y'
        // for that user. The parenthesis opened in this fragment is closed by the next one, so the
        // two appends must stay together.
        if (vIsBranchlogin == true)
        {
          lcBranchCondition = lcBranchCondition + string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    "
          , EscapeSqlLiteral(vFinancialyear), vFirmnumber, EscapeSqlLiteral(vUsername));
          lcBranchCondition = lcBranchCondition + string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) "
          , vFirmnumber, EscapeSqlLiteral(vUsername));
        }
        lcSelectQry.AppendLine("  select distinct TBLCDSLPLEDGEDTL.ddateofpledge,TBLCDSLPLEDGEDTL.npledgesequenceno, ");
        lcSelectQry.AppendLine("  TBLCDSLPLEDGEDTL.cpledgorboid,TBLCDSLCLMAST.cclientname, ");
        lcSelectQry.AppendLine("  TBLCDSLPLEDGEDTL.cisincode,TBLCDSLISIN.cisinshortname, ");
        lcSelectQry.AppendLine("  TBLCDSLPLEDGEDTL.nquantity  as nquantity, ");
        // Uses the stored npledgevalue sum unless that sum is null or zero, in which case the
        // value is quantity times closing rate. For example, 100 shares at rate 25 give 2500 when
        // the stored values are zero, while stored values summing to 3000 stay 3000.
        lcSelectQry.AppendLine("  decode(nvl(sum(TBLCDSLPLEDGEDTL.npledgevalue), 0),0, ");
        lcSelectQry.AppendLine("  sum(TBLCDSLPLEDGEDTL.nquantity *  ");
        // With market rate, every row is priced at the closing rate on vDmarketdate; otherwise
        // each row uses the rate on its own pledge date. The face-value and last-rate settings
        // come from tblcdslparameter, which is joined by firm.
        if (IsMarketrate == true)
        {
          lcSelectQry.AppendLine(string.Format(" dpcdsl.newclosingrate(TBLCDSLPLEDGEDTL.cisincode, to_date('{0}','dd/mm/yyyy'), tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate()), "
            , vDmarketdate.ToString("dd/MM/yyyy")));
        }
        else
        {
          lcSelectQry.AppendLine(string.Format(" dpcdsl.newclosingrate(TBLCDSLPLEDGEDTL.cisincode, TBLCDSLPLEDGEDTL.ddateofpledge, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate()), "
            , vFirmnumber));
        }
        lcSelectQry.AppendLine("  sum(TBLCDSLPLEDGEDTL.npledgevalue)) as npledgevalue, ");
        // These columns, the extra table in the from list, the join conditions and the group-by
        // entry for the same form name must be kept in step, or the SQL fails to parse or group.
        if (vFormname == "UnPledge")
        {
          lcSelectQry.AppendLine("  TBLCDSLUNPLEDGEDTL.DTRANSACTIONDATE as DUNPLEDGEDATE,sum(TBLCDSLUNPLEDGEDTL.NQUANTITY) as NUNPLEDGEQTY,  ");
        }
        if (vFormname == "Confiscate")
        {
          lcSelectQry.AppendLine("  TBLCDSLCONFISCATE.DTRANSACTIONDATE as DUNPLEDGEDATE,sum(TBLCDSLCONFISCATE.NQUANTITY) as NUNPLEDGEQTY,  ");
        }

        lcSelectQry.AppendLine("  TBLCDSLPLEDGEDTL.cpledgeeboid,TBLCDSLPLEDGEDTL.dpledgeexpdate, ");
        lcSelectQry.AppendLine("  TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype,TBLCDSLPLEDGEDTL.CMAKER,TBLCDSLPLEDGEDTL.CCHECKER ");
        // Tables are comma-joined and every join condition sits in the where clause, so dropping
        // one of those conditions multiplies the rows.
        lcSelectQry.AppendLine(" From TBLCDSLPLEDGEDTL TBLCDSLPLEDGEDTL,TBLCDSLISIN TBLCDSLISIN,TBLCDSLCLMAST TBLCDSLCLMAST,tblcdslparameter, ");
        lcSelectQry.AppendLine(" tblcdslbrmast tblcdslbrmast,TBLCDSLFAMILY TBLCDSLFAMILY,TBLCDSLPLSUBTYPEBACKOFF TBLCDSLPLSUBTYPEBACKOFF, ");
        lcSelectQry.AppendLine(" TBLCDSLPLTYPEBACKOFF TBLCDSLPLTYPEBACKOFF ");
        if (vFormname == "UnPledge")
        {
          lcSelectQry.AppendLine(" ,TBLCDSLUNPLEDGEDTL ");
        }
        if (vFormname == "Confiscate")
        {
          lcSelectQry.AppendLine(" ,TBLCDSLCONFISCATE ");
        }
        lcSelectQry.AppendLine(" Where TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
        lcSelectQry.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
        lcSelectQry.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslparameter.nfirmnumber ");
        lcSelectQry.AppendLine(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
        lcSelectQry.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
        lcSelectQry.AppendLine(" and tblcdslbrmast.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
        lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
        lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.cpledgorboid = TBLCDSLCLMAST.cclientboid ");
        // Pledge rows with a sequence number of zero or less are left out.
        lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.npledgesequenceno > 0 ");
        lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.cpledgecode = TBLCDSLPLTYPEBACKOFF.cpledgecode ");
        lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.cpledgecode = TBLCDSLPLSUBTYPEBACKOFF.cpledgecode ");
        lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.cpledgesubcode = TBLCDSLPLSUBTYPEBACKOFF.cpledgeSubcode ");
        lcSelectQry.AppendLine(string.Format(" and TBLCDSLPLEDGEDTL.nfirmnumber = {0} ", vFirmnumber));
        lcSelectQry.AppendLine("   and TBLCDSLISIN.cisincode = TBLCDSLPLEDGEDTL.cisincode ");
        if (vFormname == "Pledge")
        {
          lcSelectQry.AppendLine(string.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge >= to_date('{0}','dd/mm/yyyy') and TBLCDSLPLEDGEDTL.ddateofpledge <= to_date('{1}','dd/mm/yyyy') "
            , vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
        }
        // Unpledge and confiscation rows match a pledge on both serial number and sequence number.
        // The date range then applies to their transaction date instead of the pledge date.
        if (vFormname == "UnPledge")
        {
          lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.NSERIALNO = TBLCDSLUNPLEDGEDTL.NSERIALNO ");
          lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.npledgesequenceno = TBLCDSLUNPLEDGEDTL.npledgesequenceno ");
          lcSelectQry.AppendLine(string.Format(" and TBLCDSLUNPLEDGEDTL.dtransactiondate >= to_date('{0}','dd/mm/yyyy') and TBLCDSLUNPLEDGEDTL.dtransactiondate <= to_date('{1}','dd/mm/yyyy') "
          , vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
        }
        if (vFormname == "Confiscate")
        {
          lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.NSERIALNO = TBLCDSLCONFISCATE.NSERIALNO ");
          lcSelectQry.AppendLine(" and TBLCDSLPLEDGEDTL.npledgesequenceno = TBLCDSLCONFISCATE.npledgesequenceno ");
          lcSelectQry.AppendLine(string.Format(" and TBLCDSLCONFISCATE.dtransactiondate >= to_date('{0}','dd/mm/yyyy') and TBLCDSLCONFISCATE.dtransactiondate <= to_date('{1}','dd/mm/yyyy') "
          , vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
        }

        // The collected filters come after all fixed conditions, and each one starts with 'and',
        // so they chain directly onto the where clause.
        if (!string.IsNullOrWhiteSpace(lcBranchCondition))
        {
          lcSelectQry.AppendLine(string.Format("{0}", lcBranchCondition));
        }
        // Every non-aggregated select column must appear here. Because nquantity is grouped as
        // well as selected, otherwise equal pledges with different quantities stay separate rows.
        lcSelectQry.AppendLine(" group by TBLCDSLPLEDGEDTL.ddateofpledge,TBLCDSLPLEDGEDTL.npledgesequenceno,TBLCDSLPLEDGEDTL.cpledgorboid, ");
        lcSelectQry.AppendLine(" TBLCDSLCLMAST.cclientname,TBLCDSLPLEDGEDTL.cpledgeeboid,TBLCDSLPLEDGEDTL.dpledgeexpdate, ");
        lcSelectQry.AppendLine(" TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype,TBLCDSLPLEDGEDTL.cisincode,TBLCDSLISIN.cisinshortname, ");
        lcSelectQry.AppendLine(" TBLCDSLPLEDGEDTL.CMAKER,TBLCDSLPLEDGEDTL.CCHECKER , TBLCDSLPLEDGEDTL.nquantity ");
        if (vFormname == "UnPledge")
        {
          lcSelectQry.AppendLine(" ,TBLCDSLUNPLEDGEDTL.DTRANSACTIONDATE     ");
        }
        if (vFormname == "Confiscate")
        {
          lcSelectQry.AppendLine(" ,TBLCDSLCONFISCATE.DTRANSACTIONDATE     ");
        }
        lcSelectQry.AppendLine(" Order by TBLCDSLCLMAST.cClientname  ");

        // The status is set before the query runs, so if ExecuteDataTable fails, the catch
        // replaces it with the error text.
        lcErrorMessage = "OK";
        if (lbReturnError == true)
        {
          lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcSelectQry.ToString();
        }
        return base.ExecuteDataTable(lcSelectQry.ToString());
      }
      catch (Exception ex)
      {
        // The ref message gets the stack trace, plus the query when requested, and then the
        // exception is rethrown to the caller.
        lcErrorMessage = "Error : " + ex.StackTrace.ToString();
        if (lbReturnError == true)
        {
          lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSelectQry.ToString();
        }
        throw;
      }
    }

    /// <summary>
    /// Summarises one pledgor's pledges per security, filtered by the BO id in vClientId and by
    /// firm, and orders the result by security short name.
    /// </summary>
    public DataTable GetDataForPledgeZoom(Int64 vFirmnumber, string vClientId, DateTime vFromdate, DateTime vTodate
    , bool IsMarketrate, DateTime vDmarketdate, ref string lcErrorMessage, bool lbReturnError = false
    )
    {
      StringBuilder lcSelectQry = new StringBuilder();

      try
      {
        // When IsMarketrate is false, nPledgevalue holds the closing rate on vDmarketdate, and the
        // balance value is priced at that same rate. Because the rate function reads
        // tblcdslparameter columns outside any aggregate, those columns are also in the group by.
        if (IsMarketrate == false)
        {
          lcSelectQry.AppendLine("select TBLCDSLPLEDGEDTL.cisincode,  ");
          lcSelectQry.AppendLine(" TBLCDSLISIN.cisinshortname,  ");
          lcSelectQry.AppendLine(" sum(TBLCDSLPLEDGEDTL.nquantity) as nquantity,  ");
          lcSelectQry.AppendLine(string.Format("  dpcdsl.newclosingrate(TBLCDSLPLEDGEDTL.cisincode, to_date('{0}', 'dd/mm/yyyy'), tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() as nPledgevalue,  "
          , vDmarketdate.ToString("dd/MM/yyyy")));
          lcSelectQry.AppendLine(" sum(TBLCDSLPLEDGEDTL.nUnpledgequantity) as nUnpledgequantity,  ");
          lcSelectQry.AppendLine(" sum(TBLCDSLPLEDGEDTL.nUnpledgevalue) as nUnpledgevalue,  ");
          // Balance quantity is pledged minus unpledged. For example, 500 pledged and 200
          // unpledged leave 300, and at a rate of 10 the balance value is 3000.
          lcSelectQry.AppendLine(" Sum(TBLCDSLPLEDGEDTL.nquantity) - sum(TBLCDSLPLEDGEDTL.nUnpledgequantity) as nBalQty,  ");
          lcSelectQry.AppendLine(string.Format(" (Sum(TBLCDSLPLEDGEDTL.nquantity) - sum(TBLCDSLPLEDGEDTL.nUnpledgequantity)) * dpcdsl.newclosingrate(TBLCDSLPLEDGEDTL.cisincode, to_date('{1}', 'dd/mm/yyyy'), tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() as nBalValue "
          , vFirmnumber, vDmarketdate.ToString("dd/MM/yyyy")));
          lcSelectQry.AppendLine("  From TBLCDSLISIN, TBLCDSLPLEDGEDTL,tblcdslparameter  ");
          lcSelectQry.AppendLine(" Where TBLCDSLPLEDGEDTL.cisincode = TBLCDSLISIN.cisincode and TBLCDSLPLEDGEDTL.nfirmnumber = tblcdslparameter.nfirmnumber   ");
          lcSelectQry.AppendLine(string.Format("    and TBLCDSLPLEDGEDTL.cpledgorboid = '{0}' ", EscapeSqlLiteral(vClientId)));
          lcSelectQry.AppendLine(string.Format("    and TBLCDSLPLEDGEDTL.nfirmnumber = {0} ", vFirmnumber));
          lcSelectQry.AppendLine(" Group by TBLCDSLPLEDGEDTL.cisincode,  ");
          lcSelectQry.AppendLine("          TBLCDSLISIN.cisinshortname, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate  ");
          lcSelectQry.AppendLine(" Order by TBLCDSLISIN.cisinshortname  ");
        }
        else
        {
          // When IsMarketrate is true, the pledge value follows the same rule as the report: the
          // stored npledgevalue sum, or quantity times the closing rate on each pledge date when
          // that sum is null or zero. Balance value is returned as a constant 0.
          lcSelectQry.AppendLine(" select TBLCDSLPLEDGEDTL.cisincode, ");
          lcSelectQry.AppendLine(" TBLCDSLISIN.cisinshortname, ");
          lcSelectQry.AppendLine(" sum(TBLCDSLPLEDGEDTL.nquantity) as nquantity, ");
          lcSelectQry.AppendLine(string.Format(" decode(nvl(sum(TBLCDSLPLEDGEDTL.npledgevalue), 0),0,sum(TBLCDSLPLEDGEDTL.nquantity * dpcdsl.newclosingrate(TBLCDSLPLEDGEDTL.cisincode, TBLCDSLPLEDGEDTL.ddateofpledge, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() ), "));
          lcSelectQry.AppendLine("        sum(TBLCDSLPLEDGEDTL.npledgevalue)) as npledgevalue, ");
          lcSelectQry.AppendLine(" sum(TBLCDSLPLEDGEDTL.nUnpledgequantity) as nUnpledgequantity, ");
          lcSelectQry.AppendLine(" sum(TBLCDSLPLEDGEDTL.nUnpledgevalue) as nUnpledgevalue , ");
          lcSelectQry.AppendLine(" Sum(TBLCDSLPLEDGEDTL.nquantity) - sum(TBLCDSLPLEDGEDTL.nUnpledgequantity) as NBalQty, ");
          lcSelectQry.AppendLine(" 0 as NBalValue ");
          lcSelectQry.AppendLine(" From TBLCDSLISIN, TBLCDSLPLEDGEDTL,tblcdslparameter  ");
          lcSelectQry.AppendLine(" Where TBLCDSLPLEDGEDTL.cisincode = TBLCDSLISIN.cisincode and TBLCDSLPLEDGEDTL.nfirmnumber=tblcdslparameter.nfirmnumber  ");
          lcSelectQry.AppendLine(string.Format(" and TBLCDSLPLEDGEDTL.cpledgorboid = '{0}' ", EscapeSqlLiteral(vClientId)));
          lcSelectQry.AppendLine(string.Format(" and TBLCDSLPLEDGEDTL.nfirmnumber = {0} ", vFirmnumber));
          // Here the rate call sits inside sum, so only the security columns need grouping.
          lcSelectQry.AppendLine("  group by TBLCDSLPLEDGEDTL.cisincode, TBLCDSLISIN.cisinshortname ");
          lcSelectQry.AppendLine("  Order by TBLCDSLISIN.cisinshortname ");
        }

        // Status handling matches GetDataForPledge: "OK", with the query appended when requested,
        // is overwritten by the error text if execution fails.
        lcErrorMessage = "OK";
        if (lbReturnError == true)
        {
          lcErrorMessage = "OK" + Environment.NewLine + "Query : " + lcSelectQry.ToString();
        }
        return base.ExecuteDataTable(lcSelectQry.ToString());
      }
      catch (Exception ex)
      {
        // On failure the caller still receives the stack trace, plus the query when requested,
        // through the ref message before the exception propagates.
        lcErrorMessage = "Error : " + ex.StackTrace.ToString();
        if (lbReturnError == true)
        {
          lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSelectQry.ToString();
        }
        throw;
      }
    }
  }

}
