/*
 * Builds one Oracle query that lists checked depository transactions of one firm within an
 * issue-date range, values each at a closing rate as of a given date, and returns the rows as a
 * DataTable. The file type picks the source table: 4 reads TBLCDSLINTERDEPOSITORY, 5 reads
 * TBLCDSLOFFMARKET, and 3 and 10 both read TBLCDSLONMARKET. Every branch uses the same two common
 * table expressions and the same column aliases, so callers get one row shape. The caller's values
 * are formatted straight into the SQL text. On failure an error text is written back through the
 * ref parameter before the exception is rethrown.
 */
using System;
using System.Data;
using System.Text;

namespace TelraVio
{
  public partial class MISReports : ValidateConnection
  {
    /// <summary>
    /// Returns one row per transaction, ordered by issue date and then slip-plus-serial text.
    /// vFiletype must be 3, 4, 5 or 10 for any SQL to be written; for any other value the builder
    /// stays empty and ExecuteDataTable gets an empty string. vClosingdate only sets the date used
    /// for the closing rate, while vFromdate and vTodate bound the issue dates, both ends
    /// inclusive. lcErrorMessage is "OK" on success and "Error : " plus a stack trace on failure.
    /// When lbReturnError is true, the failure text also carries the query.
    /// </summary>
    public DataTable GetDataForSummaryMakercheckerZoom(long vFirmnumber, DateTime vFromdate, DateTime vTodate, long vFiletype, DateTime vClosingdate, int vExchangeId, ref string lcErrorMessage, bool lbReturnError = false)
    {
      // The builder is declared outside the try so that the catch block can still read the query
      // text it holds.
      StringBuilder loStringBuilder = null;

      try
      {
        loStringBuilder = new StringBuilder();
        // The branches are separate ifs rather than else-ifs, but each tests equality with a
        // different constant, so no more than one of them appends text.
        if (vFiletype == 4)
        {
          // clparameter reads the firm's two rate flags and turns a null flag into 'Y'. It is
          // cross-joined below with the distinct date/ISIN pairs. If the firm has no
          // TBLCDSLPARAMETER row, that join is empty, no closing rates are found, and every rate
          // and amount comes out as 0.
          loStringBuilder.AppendLine("with clparameter as																");
          loStringBuilder.AppendLine(" (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,					");
          loStringBuilder.AppendLine("         nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,				");
          loStringBuilder.AppendLine("         trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate				");
          loStringBuilder.AppendLine("    from TBLCDSLPARAMETER															");
          // AppendFormat writes no line break, so the next fragment is joined on directly. Here
          // that produces "= 5 ),tblclosingrate as" for firm 5. Each fragment that follows an
          // AppendFormat must begin with whitespace, or the one before it must end with
          // whitespace, or the SQL words run together.
          loStringBuilder.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0} ),", vFirmnumber);
          // tblclosingrate computes one rate for each distinct issue-date/ISIN pair among checked
          // rows of the same table in the date range. It calls getrate() on the value that
          // dpcdsl.newclosingrate returns for the ISIN, the closing date and the two flags.
          loStringBuilder.AppendLine("tblclosingrate as																");
          loStringBuilder.AppendLine(" (select TBLCDSLISINdetails.ddateofissue, TBLCDSLISINdetails.cisincode, TBLCDSLISINdetails.cisinshortname,	");
          // Every row is priced as of vClosingdate, not as of its own issue date. The .NET pattern
          // dd/MM/yyyy is paired with the Oracle mask dd/mm/yyyy.
          loStringBuilder.AppendFormat("         dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}','dd/mm/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate)	", vClosingdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("         .getrate() as nclosingrate																");
          loStringBuilder.AppendLine("    from clparameter,(select distinct TBLCDSLINTERDEPOSITORY.ddateofissue, TBLCDSLINTERDEPOSITORY.cisincode, TBLCDSLISIN.cisinshortname	");
          loStringBuilder.AppendLine("             from TBLCDSLINTERDEPOSITORY, TBLCDSLISIN															");
          loStringBuilder.AppendFormat("             where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0}", vFirmnumber);
          // Only these pairs get a rate: rows whose checker is not six blanks, whose serial number
          // is positive and whose rejected flag is not 'Y'. In Oracle, != against NULL is not
          // true, so rows with a null checker or a null rejected flag are left out here as well.
          loStringBuilder.AppendLine("              and TBLCDSLINTERDEPOSITORY.cchecker != '      '												");
          loStringBuilder.AppendLine("              and TBLCDSLINTERDEPOSITORY.nfiletype = 4															");
          loStringBuilder.AppendLine("              and TBLCDSLINTERDEPOSITORY.nserialno > 0															");
          loStringBuilder.AppendLine("              and TBLCDSLINTERDEPOSITORY.crejected != 'Y'														");
          loStringBuilder.AppendLine("              and TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLISIN.cisincode										");
          // to_date gives midnight of the date. With a range of 01/04/2024 to 30/04/2024, both
          // days' midnight values fall inside the range.
          loStringBuilder.AppendFormat("    and TBLCDSLINTERDEPOSITORY.ddateofissue >= to_date('{0}','dd/mm/yyyy')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLINTERDEPOSITORY.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          // The order by inside this inline view does not fix the order of the final result. That
          // order comes only from the outer order by 1, 2.
          loStringBuilder.AppendLine("            order by TBLCDSLINTERDEPOSITORY.ddateofissue) TBLCDSLISINdetails)	");
          loStringBuilder.AppendLine("select TBLCDSLINTERDEPOSITORY.ddateofissue as ddateofissue,								");
          // The slip number and the serial number are joined as text, so slip 'AB12' with serial 3
          // gives 'AB123'.
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.cslipno || TBLCDSLINTERDEPOSITORY.nserialno as cserialno,								");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.cclientboid as cclientboid, TBLCDSLCLMAST.cclientname as cclientname,				");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.cisincode as cisincode, TBLCDSLISIN.cisinshortname as cisinshortname,				");
          // The column named cexchangeid holds the exchange short code from tblcdslexch, not the
          // raw id stored on the transaction. It is null when no exchange row matches.
          loStringBuilder.AppendLine("   tblcdslexch.CEXCHSHORTCODE as cexchangeid, ");
          loStringBuilder.AppendLine("       TBLCDSLMARKETtype.cmarkettypedesc as cmarkettypedesc,														");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.csettlementtype as csettlementtype,													");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.ccounterboid as ccounterboid,															");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.ccounterdpid as ccounterdpid,															");
          loStringBuilder.AppendLine("       nvl(TBLCDSLINTERDEPOSITORY.nquantity, 0) as nquantity,														");
          // A missing rate becomes 0. With quantity 100 and rate 12.5, namt is 1250; with no rate
          // row, namt is 0.
          loStringBuilder.AppendLine("       nvl(tblclosingrate.nclosingrate, 0) as nclosingrate,														");
          loStringBuilder.AppendLine("       (nvl(TBLCDSLINTERDEPOSITORY.nquantity, 0) * nvl(tblclosingrate.nclosingrate, 0)) as namt,					");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.cmaker as cmaker, TBLCDSLINTERDEPOSITORY.cchecker as cchecker,						");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.crechecker as crechecker, TBLCDSLINTERDEPOSITORY.creverify as creverify,				");
          loStringBuilder.AppendLine("       TBLCDSLINTERDEPOSITORY.nentrymethod as nentrymethod,															");
          // nqtysum and nvalsum repeat the values of nquantity and namt under separate column
          // names, in every branch.
          loStringBuilder.AppendLine("       nvl(TBLCDSLINTERDEPOSITORY.nquantity, 0) as nqtysum,															");
          loStringBuilder.AppendLine("       nvl(TBLCDSLINTERDEPOSITORY.nquantity, 0) * nvl(tblclosingrate.nclosingrate, 0) as nvalsum,					");
          loStringBuilder.AppendLine("       ' ' as cearlypay																								");
          // These are comma joins. Columns marked (+) in the where clause make those tables
          // optional, so a transaction is kept even when it has no market type, closing rate or
          // exchange row.
          loStringBuilder.AppendLine("  from TBLCDSLINTERDEPOSITORY, TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLMARKETtype, tblclosingrate,tblcdslexch							");
          // Unlike the other three branches, the outer select here puts no condition on nfiletype.
          // Its only file-type condition is the one inside the rate subquery. The checker, serial
          // and rejected conditions are also not repeated out here. A row that fails them is still
          // listed, and it gets a rate only if a qualifying row shares its issue date and ISIN.
          loStringBuilder.AppendFormat("  where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0}", vFirmnumber);
          loStringBuilder.AppendFormat("    and TBLCDSLINTERDEPOSITORY.ddateofissue >= to_date('{0}','dd/mm/yyyy')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLINTERDEPOSITORY.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("   and TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLCLMAST.cclientboid											");
          loStringBuilder.AppendLine("   and TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber											");
          loStringBuilder.AppendLine("   and TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLISIN.cisincode													");
          loStringBuilder.AppendLine("   and  (TBLCDSLINTERDEPOSITORY.cexchangeid) =  (TBLCDSLMARKETtype.cexchangecode(+))								");
          loStringBuilder.AppendLine("   and TBLCDSLINTERDEPOSITORY.nfiletype = TBLCDSLMARKETtype.nfiletype(+)										");
          loStringBuilder.AppendLine("   and TBLCDSLINTERDEPOSITORY.cmarkettype = TBLCDSLMARKETtype.cmarketcode(+)									");
          // The rate is joined on both ISIN and issue date. Because the pairs are distinct, each
          // transaction matches at most one rate row, as long as its ISIN has a single short name.
          // Two dates for the same ISIN get the same rate, since the rate depends only on the ISIN
          // and the closing date.
          loStringBuilder.AppendLine("   and TBLCDSLINTERDEPOSITORY.cisincode = tblclosingrate.cisincode(+)											");
          loStringBuilder.AppendLine("   and TBLCDSLINTERDEPOSITORY.ddateofissue = tblclosingrate.ddateofissue(+)										");
          loStringBuilder.AppendLine("   and  (TBLCDSLINTERDEPOSITORY.cexchangeid ) =  (tblcdslexch.cexchangeid(+))									");
          // Sorts by issue date and then by cserialno as text. So 'AB1210' (serial 10) comes
          // before 'AB123' (serial 3).
          loStringBuilder.AppendLine(" order by 1, 2																									");
        }
        // This branch has the same layout for off-market rows, and the outer select also limits
        // the rows to file type 5.
        if (vFiletype == 5)
        {
          loStringBuilder.AppendLine("with clparameter as																			");
          loStringBuilder.AppendLine(" (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,				");
          loStringBuilder.AppendLine("         nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,			");
          loStringBuilder.AppendLine("         trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate			");
          loStringBuilder.AppendLine("    from TBLCDSLPARAMETER															");
          loStringBuilder.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0} ),", vFirmnumber);
          loStringBuilder.AppendLine("tblclosingrate as																			");
          loStringBuilder.AppendLine(" (select TBLCDSLISINdetails.ddateofissue, TBLCDSLISINdetails.cisincode, TBLCDSLISINdetails.cisinshortname,	");
          loStringBuilder.AppendFormat("          dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}','dd/mm/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate)", vClosingdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("         .getrate() as nclosingrate																");
          loStringBuilder.AppendLine("    from clparameter,																			");
          loStringBuilder.AppendLine("         (select distinct TBLCDSLOFFMARKET.ddateofissue, TBLCDSLOFFMARKET.cisincode, TBLCDSLISIN.cisinshortname	");
          loStringBuilder.AppendLine("             from TBLCDSLOFFMARKET, TBLCDSLISIN																");
          loStringBuilder.AppendFormat("             where TBLCDSLOFFMARKET.nfirmnumber = {0}", vFirmnumber);
          loStringBuilder.AppendLine("              and TBLCDSLOFFMARKET.cchecker != '      '														");
          loStringBuilder.AppendLine("              and TBLCDSLOFFMARKET.nfiletype = 5															");
          loStringBuilder.AppendLine("              and TBLCDSLOFFMARKET.nserialno > 0															");
          loStringBuilder.AppendLine("              and TBLCDSLOFFMARKET.crejected != 'Y'															");
          loStringBuilder.AppendLine("              and TBLCDSLOFFMARKET.cisincode = TBLCDSLISIN.cisincode										");
          loStringBuilder.AppendFormat("    and TBLCDSLOFFMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLOFFMARKET.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("            order by TBLCDSLOFFMARKET.ddateofissue) TBLCDSLISINdetails)			");
          loStringBuilder.AppendLine("select TBLCDSLOFFMARKET.ddateofissue as ddateofissue,								");
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.cslipno || TBLCDSLOFFMARKET.nserialno as cserialno,				");
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.cclientboid as cclientboid, TBLCDSLCLMAST.cclientname as cclientname,				");
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.cisincode as cisincode, TBLCDSLISIN.cisinshortname as cisinshortname,						");
          loStringBuilder.AppendLine("   tblcdslexch.CEXCHSHORTCODE as cexchangeid, ");
          loStringBuilder.AppendLine("       TBLCDSLMARKETtype.cmarkettypedesc as cmarkettypedesc,														");
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.csettlementtype as csettlementtype,														");
          // The counter BO id comes from ccountercdslboid. The counter DP id is a single blank,
          // which keeps the column set the same as in the other branches.
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.ccountercdslboid as ccounterboid, ' ' as ccounterdpid,							");
          loStringBuilder.AppendLine("       nvl(TBLCDSLOFFMARKET.nquantity, 0) as nquantity,														");
          loStringBuilder.AppendLine("       nvl(tblclosingrate.nclosingrate, 0) as nclosingrate,														");
          loStringBuilder.AppendLine("       (nvl(TBLCDSLOFFMARKET.nquantity, 0) * nvl(tblclosingrate.nclosingrate, 0)) as namt,						");
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.cmaker as cmaker, TBLCDSLOFFMARKET.cchecker as cchecker,								");
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.crechecker as crechecker, TBLCDSLOFFMARKET.creverify as creverify,						");
          loStringBuilder.AppendLine("       TBLCDSLOFFMARKET.nentrymethod as nentrymethod, nvl(TBLCDSLOFFMARKET.nquantity, 0) as nqtysum,					");
          loStringBuilder.AppendLine("       nvl(TBLCDSLOFFMARKET.nquantity, 0) * nvl(tblclosingrate.nclosingrate, 0) as nvalsum,						");
          loStringBuilder.AppendLine("       ' ' as cearlypay																								");
          loStringBuilder.AppendLine("  from TBLCDSLOFFMARKET, TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLMARKETtype, tblclosingrate,tblcdslexch						");
          loStringBuilder.AppendFormat("  where TBLCDSLOFFMARKET.nfirmnumber = {0}", vFirmnumber);
          loStringBuilder.AppendFormat("    and TBLCDSLOFFMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLOFFMARKET.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.cclientboid = TBLCDSLCLMAST.cclientboid												");
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber													");
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.cisincode = TBLCDSLISIN.cisincode														");
          loStringBuilder.AppendLine("   and  (TBLCDSLOFFMARKET.cexchangeid) =  (TBLCDSLMARKETtype.cexchangecode(+))									");
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.nfiletype = TBLCDSLMARKETtype.nfiletype(+)												");
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.cmarkettype = TBLCDSLMARKETtype.cmarketcode(+)											");
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.cisincode = tblclosingrate.cisincode(+)													");
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.ddateofissue = tblclosingrate.ddateofissue(+)											");
          loStringBuilder.AppendLine("   and  (TBLCDSLOFFMARKET.cexchangeid ) =  (tblcdslexch.cexchangeid(+))											");
          // This repeats the file-type condition of the rate subquery on the listed rows
          // themselves.
          loStringBuilder.AppendLine("   and TBLCDSLOFFMARKET.nfiletype = 5																			");
          loStringBuilder.AppendLine(" order by 1, 2																									");
        }
        // This branch reads on-market rows of file type 3. It limits the outer rows by file type
        // but, as in every branch, not by the checker, serial or rejected conditions.
        if (vFiletype == 3)
        {
          loStringBuilder.AppendLine(" with clparameter as																				");
          loStringBuilder.AppendLine("  (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,											");
          loStringBuilder.AppendLine("          nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,									");
          loStringBuilder.AppendLine("          trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate									");
          loStringBuilder.AppendLine("     from TBLCDSLPARAMETER																			");
          loStringBuilder.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0} ),", vFirmnumber);
          loStringBuilder.AppendLine(" tblclosingrate as																		");
          loStringBuilder.AppendLine("  (select TBLCDSLISINdetails.ddateofissue, TBLCDSLISINdetails.cisincode, TBLCDSLISINdetails.cisinshortname,	");
          loStringBuilder.AppendFormat("          dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}','dd/mm/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate)", vClosingdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("          .getrate() as nclosingrate															");
          loStringBuilder.AppendLine("     from clparameter,(select distinct TBLCDSLONMARKET.ddateofissue, TBLCDSLONMARKET.cisincode, TBLCDSLISIN.cisinshortname	");
          loStringBuilder.AppendLine("              from TBLCDSLONMARKET, TBLCDSLISIN																");
          loStringBuilder.AppendFormat("             where TBLCDSLONMARKET.nfirmnumber = {0}", vFirmnumber);
          loStringBuilder.AppendLine("               and TBLCDSLONMARKET.cchecker != '      '													");
          loStringBuilder.AppendLine("               and TBLCDSLONMARKET.nfiletype = 3															");
          loStringBuilder.AppendLine("               and TBLCDSLONMARKET.nserialno > 0															");
          loStringBuilder.AppendLine("               and TBLCDSLONMARKET.crejected != 'Y'															");
          loStringBuilder.AppendLine("               and TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode										");
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("             order by TBLCDSLONMARKET.ddateofissue) TBLCDSLISINdetails)	");
          loStringBuilder.AppendLine(" select TBLCDSLONMARKET.ddateofissue as ddateofissue,														");
          loStringBuilder.AppendLine("        TBLCDSLONMARKET.cslipno || TBLCDSLONMARKET.nserialno as cserialno,									");
          loStringBuilder.AppendLine("        TBLCDSLONMARKET.cclientboid as cclientboid, TBLCDSLCLMAST.cclientname as cclientname,				");
          loStringBuilder.AppendLine("        TBLCDSLONMARKET.cisincode as cisincode, TBLCDSLISIN.cisinshortname as cisinshortname,					");
          loStringBuilder.AppendLine("   tblcdslexch.CEXCHSHORTCODE as cexchangeid, ");
          loStringBuilder.AppendLine("        TBLCDSLMARKETtype.cmarkettypedesc as cmarkettypedesc,														");
          loStringBuilder.AppendLine("        TBLCDSLONMARKET.csettlementtype as csettlementtype, TBLCDSLONMARKET.ccmid as ccounterboid,					");
          loStringBuilder.AppendLine("        ' ' as ccounterdpid, nvl(TBLCDSLONMARKET.nquantity, 0) as nquantity,									");
          // This branch alone selects the rate without nvl, so nclosingrate is null rather than 0
          // when no rate row matches. namt and nvalsum still use nvl and come out as 0.
          loStringBuilder.AppendLine("        tblclosingrate.nclosingrate,																");
          loStringBuilder.AppendLine("        nvl(tblclosingrate.nclosingrate, 0) * nvl(TBLCDSLONMARKET.nquantity, 0) as namt,				");
          loStringBuilder.AppendLine("        TBLCDSLONMARKET.cmaker as cmaker, TBLCDSLONMARKET.cchecker as cchecker,								");
          loStringBuilder.AppendLine("        TBLCDSLONMARKET.crechecker as crechecker, TBLCDSLONMARKET.creverify as creverify,					");
          loStringBuilder.AppendLine("        TBLCDSLONMARKET.nentrymethod as nentrymethod, nvl(TBLCDSLONMARKET.nquantity, 0) as nqtysum,			");
          loStringBuilder.AppendLine("        nvl(tblclosingrate.nclosingrate, 0) * nvl(TBLCDSLONMARKET.nquantity, 0) as nvalsum,					");
          loStringBuilder.AppendLine("        ' ' as cearlypay																						");
          loStringBuilder.AppendLine("   from TBLCDSLONMARKET, TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLMARKETtype, tblclosingrate,tblcdslexch					");
          loStringBuilder.AppendFormat("  where TBLCDSLONMARKET.nfirmnumber = {0}", vFirmnumber);
          loStringBuilder.AppendLine("    and TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid													");
          loStringBuilder.AppendLine("    and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber													");
          // In branches 3 and 10 the ISIN master join is optional, so a row whose ISIN is missing
          // from TBLCDSLISIN is kept with a null short name. Branches 4 and 5 drop such rows.
          loStringBuilder.AppendLine("    and TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode(+)														");
          loStringBuilder.AppendLine("    and TBLCDSLONMARKET.nfiletype = 3																			");
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue >= TO_DATE('{0}','DD/MM/YYYY')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("    and  (TBLCDSLONMARKET.cexchangeid) =  (TBLCDSLMARKETtype.cexchangecode(+))									");
          loStringBuilder.AppendLine("    and TBLCDSLONMARKET.nfiletype = TBLCDSLMARKETtype.nfiletype(+)												");
          loStringBuilder.AppendLine("    and TBLCDSLONMARKET.cmarkettype = TBLCDSLMARKETtype.cmarketcode(+)											");
          loStringBuilder.AppendLine("    and TBLCDSLONMARKET.cisincode = tblclosingrate.cisincode(+)													");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.ddateofissue = tblclosingrate.ddateofissue(+)											");
          loStringBuilder.AppendLine("   and  (TBLCDSLONMARKET.cexchangeid ) =  (tblcdslexch.cexchangeid(+))											");
          loStringBuilder.AppendLine("  order by 1, 2																									");
        }
        // This branch reads the same on-market table as branch 3 but selects file type 10. It uses
        // nvl on the rate as branches 4 and 5 do.
        if (vFiletype == 10)
        {
          loStringBuilder.AppendLine("with clparameter as																				");
          loStringBuilder.AppendLine(" (select nvl(TBLCDSLPARAMETER.cgetfacevalue, 'Y') as cgetfacevalue,						");
          loStringBuilder.AppendLine("         nvl(TBLCDSLPARAMETER.cgetlastclrate, 'Y') as cgetlastclrate,					");
          loStringBuilder.AppendLine("         trunc(TBLCDSLPARAMETER.dlastclosingdate) as dlastclosingdate					");
          loStringBuilder.AppendLine("    from TBLCDSLPARAMETER																");
          loStringBuilder.AppendFormat("    where TBLCDSLPARAMETER.nfirmnumber = {0} ),", vFirmnumber);
          loStringBuilder.AppendLine("tblclosingrate as																	");
          loStringBuilder.AppendLine(" (select TBLCDSLISINdetails.ddateofissue, TBLCDSLISINdetails.cisincode, TBLCDSLISINdetails.cisinshortname,	");
          loStringBuilder.AppendFormat("          dpcdsl.newclosingrate(TBLCDSLISINdetails.cisincode, to_date('{0}','dd/mm/yyyy'), clparameter.cgetfacevalue, clparameter.cgetlastclrate)", vClosingdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("         .getrate() as nclosingrate																");
          loStringBuilder.AppendLine("    from clparameter,																			");
          loStringBuilder.AppendLine("         (select distinct TBLCDSLONMARKET.ddateofissue, TBLCDSLONMARKET.cisincode, TBLCDSLISIN.cisinshortname	");
          loStringBuilder.AppendLine("             from TBLCDSLONMARKET, TBLCDSLISIN																");
          loStringBuilder.AppendFormat("             where TBLCDSLONMARKET.nfirmnumber = {0}", vFirmnumber);
          loStringBuilder.AppendLine("              and TBLCDSLONMARKET.cchecker != '      '													");
          loStringBuilder.AppendLine("              and TBLCDSLONMARKET.nfiletype = 10														");
          loStringBuilder.AppendLine("              and TBLCDSLONMARKET.nserialno > 0															");
          loStringBuilder.AppendLine("              and TBLCDSLONMARKET.crejected != 'Y'															");
          loStringBuilder.AppendLine("              and TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode										");
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("            order by TBLCDSLONMARKET.ddateofissue) TBLCDSLISINdetails)				");
          loStringBuilder.AppendLine("select TBLCDSLONMARKET.ddateofissue as ddateofissue,											");
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.cslipno || TBLCDSLONMARKET.nserialno as cserialno,						");
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.cclientboid as cclientboid, TBLCDSLCLMAST.cclientname as cclientname,						");
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.cisincode as cisincode, TBLCDSLISIN.cisinshortname as cisinshortname,						");
          loStringBuilder.AppendLine("   tblcdslexch.CEXCHSHORTCODE as cexchangeid, ");
          loStringBuilder.AppendLine("       TBLCDSLMARKETtype.cmarkettypedesc as cmarkettypedesc,														");
          // Here the counter BO id comes from cearlypayinboid and the counter DP id from ccmid. In
          // branch 3, ccmid fills the counter BO id instead.
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.csettlementtype as csettlementtype, TBLCDSLONMARKET.cearlypayinboid as ccounterboid,					");
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.ccmid as ccounterdpid, nvl(TBLCDSLONMARKET.nquantity, 0) as nquantity,				");
          loStringBuilder.AppendLine("       nvl(tblclosingrate.nclosingrate, 0) as nclosingrate,														");
          loStringBuilder.AppendLine("       nvl(tblclosingrate.nclosingrate, 0) * nvl(TBLCDSLONMARKET.nquantity, 0) as namt,					");
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.cmaker as cmaker, TBLCDSLONMARKET.cchecker as cchecker,									");
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.crechecker as crechecker, TBLCDSLONMARKET.creverify as creverify,						");
          loStringBuilder.AppendLine("       TBLCDSLONMARKET.nentrymethod as nentrymethod, nvl(TBLCDSLONMARKET.nquantity, 0) as nqtysum,				");
          loStringBuilder.AppendLine("       nvl(tblclosingrate.nclosingrate, 0) * nvl(TBLCDSLONMARKET.nquantity, 0) as nvalsum,						");
          loStringBuilder.AppendLine("       ' ' as cearlypay																							");
          loStringBuilder.AppendLine("  from TBLCDSLONMARKET, TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLMARKETtype, tblclosingrate,tblcdslexch					");
          loStringBuilder.AppendFormat("  where TBLCDSLONMARKET.nfirmnumber = {0}", vFirmnumber);
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid													");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber													");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode(+)														");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.nfiletype = 10															");
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue >= to_date('{0}','dd/mm/yyyy')    ", vFromdate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendFormat("    and TBLCDSLONMARKET.ddateofissue <= TO_DATE('{0}','DD/MM/YYYY')    ", vTodate.ToString("dd/MM/yyyy"));
          loStringBuilder.AppendLine("   and  (TBLCDSLONMARKET.cexchangeid) =  (TBLCDSLMARKETtype.cexchangecode(+))					");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.nfiletype = TBLCDSLMARKETtype.nfiletype(+)												");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.cmarkettype = TBLCDSLMARKETtype.cmarketcode(+)											");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.cisincode = tblclosingrate.cisincode(+)													");
          loStringBuilder.AppendLine("   and TBLCDSLONMARKET.ddateofissue = tblclosingrate.ddateofissue(+)											");
          loStringBuilder.AppendLine("   and  (TBLCDSLONMARKET.cexchangeid ) =  (tblcdslexch.cexchangeid(+))											");
          loStringBuilder.AppendLine("    order by 1, 2																	");
        }
        // The "OK" message is set before the query runs. If ExecuteDataTable throws, the catch
        // block overwrites it, so the caller never sees "OK" paired with an exception.
        lcErrorMessage = "OK";
        return ExecuteDataTable(loStringBuilder.ToString());
      }
      catch (Exception ex)
      {
        // The message is built from the stack trace rather than from the exception's message text.
        lcErrorMessage = "Error : " + ex.StackTrace.ToString();
        if (lbReturnError)
        {
          // The full SQL is added only on request, separated by a line break. It is the same text
          // that was passed to ExecuteDataTable.
          lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + loStringBuilder.ToString();
        }
        // The bare throw rethrows the same exception with its original stack trace. The caller
        // therefore sees both the exception and, through the ref parameter, the message built just
        // above.
        throw;
      }
    }

  }
}
