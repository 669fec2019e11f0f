/*
 * Builds Oracle SQL text for register reports, runs it through ExecuteDataTable and returns the
 * resulting DataTable. GetDataForDematDestatReg first collects client-master filters into one
 * string. It then builds one of four query shapes chosen by the option value, and appends those
 * filters and a sort; QuoteUdsClientList normalises the explicit client list that one filter uses.
 * GetCertificateImageData fetches the stored file and signature images of a single imported file.
 * GetDataForDigitalSTATUS lists imported files over a date range, optionally narrowed to a group
 * of file types. All three public methods report through a ref message string and rethrow any
 * exception after filling it.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MISReports: ValidateConnection
    {

        /// <summary>
        /// Returns one register row per conversion request for one firm, for the kind named by
        /// lcOption ("DEMAT", "DESTAT", "REMAT" or "RESTAT"). Each branch aliases its columns to
        /// the same names (Ndematreqqty, Ndematrequestnumber, Cdrfnumber, Ddrnsetupdate,
        /// Dclosedate, npendqty, CREJECTIONREASON, cmaker, cchecker and so on). This lets one
        /// consumer read every option alike. The from and to dates bound either the setup/entry
        /// date or the close date, chosen by vSetupDate, and both bounds are inclusive.
        /// </summary>
        public DataTable GetDataForDematDestatReg(long vFirmnumber, string lcOption, DateTime vFromdate, DateTime vTodate, bool vCode, string vFromClientCode, string vToClientCode, bool vAlpha, string vFromClientName, string vToClientName, bool vNone, string vUdsclient, string vBranchcode, string vFamilyFrom, string vFamilyTo, bool vSetupDate, bool vAcceptAmtCreteria, bool vRejectAmtCreteria, bool vPendingAmtCreteria, bool vIsBranchlogin, string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder strsql = null;
            // Collects the client-master filters. They are added after the option-specific WHERE
            // clause, so they constrain TBLCDSLCLMAST, which every one of the four queries joins,
            // whichever option runs.
            string lcstrsql = string.Empty;
            string lcScheme = string.Empty;
            try
            {
                strsql = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(vBranchcode))
                {
                    // Single quotes in every user value are doubled before being placed inside a
                    // quoted SQL literal, so a value such as O'NEIL stays one literal.
                    lcstrsql += string.Format(@" and TBLCDSLCLMAST.cbranchcode = '{0}' ", vBranchcode.Replace("'", "''"));
                }

                // The family range is applied only when both bounds are given; one bound alone
                // adds no family filter at all.
                if (!string.IsNullOrWhiteSpace(vFamilyFrom) && !string.IsNullOrWhiteSpace(vFamilyTo))
                {
                    lcstrsql += string.Format(@" and ( TBLCDSLCLMAST.cfamilycode >= '{0}' ", vFamilyFrom.Replace("'", "''"));
                    lcstrsql += string.Format(@" and TBLCDSLCLMAST.cfamilycode <= '{0}' ) ", vFamilyTo.Replace("'", "''"));
                }

                // The code range is compared as text, so it is lexical and inclusive: from "100"
                // to "200" also takes "1500", because "1500" sorts between them.
                if (!string.IsNullOrWhiteSpace(vFromClientCode) && !string.IsNullOrWhiteSpace(vToClientCode) && vCode == true)
                {
                    lcstrsql += string.Format(@" and ( TBLCDSLCLMAST.cclientboid >= '{0}' ", vFromClientCode.Replace("'", "''"));
                    lcstrsql += string.Format(@" and TBLCDSLCLMAST.cclientboid <= '{0}' ) ", vToClientCode.Replace("'", "''"));
                }

                // Name ranges work the same way as code ranges and depend on vAlpha, just as the
                // code range depends on vCode.
                if (!string.IsNullOrWhiteSpace(vFromClientName) && !string.IsNullOrWhiteSpace(vToClientName) && vAlpha == true)
                {
                    lcstrsql += string.Format(@" and ( TBLCDSLCLMAST.cclientname >= '{0}' ", vFromClientName.Replace("'", "''"));
                    lcstrsql += string.Format(@" and TBLCDSLCLMAST.cclientname <= '{0}' ) ", vToClientName.Replace("'", "''"));
                }

                // vNone selects filtering by an explicit client list instead of a range.
                // QuoteUdsClientList turns the raw text into a parenthesised list of quoted values
                // for the IN clause.
                if (!string.IsNullOrWhiteSpace(vUdsclient) && vNone == true)
                {
                    lcstrsql += string.Format(@" and  TBLCDSLCLMAST.cclientboid in {0} ", QuoteUdsClientList(vUdsclient));
                }

                // For a branch login, the rows are limited to the branch codes linked to the
                // operator. These come from the operator's entry for the given financial year,
                // together with any sub-branches marked Callowdplogin = 'Y'. A null user name or
                // year becomes an empty string, which matches only rows whose stored value equals
                // it.
                if (vIsBranchlogin == true)
                {

                    lcstrsql += string.Format(@" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'"
                        + @" union "
                        + @" select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={1}  and TBLCDSLIESUBBRANCH.cOperator='{2}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", (vFinancialyear ?? string.Empty).Replace("'", "''"), vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));

                }


                // The DEMAT query first defines tblphysh, the distinct physical-share entries
                // (receipt date, maker, checker) that have a matching demat request for this firm
                // in the same date window. This keeps the later outer join from repeating request
                // rows.
                if (lcOption == "DEMAT")
                {
                    strsql.AppendLine("  with tblphysh as (select distinct tblcdslphyshare.ddateofreceipt,tblcdslphyshare.cclientboid,tblcdslphyshare.nfirmnumber,tblcdslphyshare.cdrfnumber,tblcdslphyshare.Cisincode, ");
                    strsql.AppendLine(" tblcdslphyshare.ndrnnumber,tblcdslphyshare.cmaker,tblcdslphyshare.cchecker from tblcdslphyshare where exists (select 'x' from TBLCDSLPHYSICALTODEMAT where TBLCDSLPHYSICALTODEMAT.cclientboid = tblcdslphyshare.cclientboid ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = tblcdslphyshare.nfirmnumber ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdrfnumber = tblcdslphyshare.cdrfnumber ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.Cisincode = tblcdslphyshare.Cisincode  ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.Ndematrequestnumber= tblcdslphyshare.ndrnnumber  ");
                    strsql.AppendLine(string.Format(@" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber));
                    if (vSetupDate)
                    {
                        // The three closing parentheses close the date condition, the EXISTS
                        // subquery and the WITH clause, in that order. The date window here must
                        // stay the same as the one in the main WHERE clause below. Format
                        // "dd/MM/yyyy" (MM is month in .NET) produces text that Oracle's
                        // 'dd/mm/yyyy' mask reads back; for example 5 March 2024 becomes
                        // 05/03/2024.
                        strsql.AppendLine(string.Format(@" and (TBLCDSLPHYSICALTODEMAT.DDRNSETUPDATE >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLPHYSICALTODEMAT.DDRNSETUPDATE <= to_date('{1}','dd/mm/yyyy') ))) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }
                    else
                    {
                        strsql.AppendLine(string.Format(@" and (TBLCDSLPHYSICALTODEMAT.DCLOSEDATE >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLPHYSICALTODEMAT.DCLOSEDATE <= to_date('{1}','dd/mm/yyyy') ))) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }

                    strsql.AppendLine(" Select TBLCDSLPHYSICALTODEMAT.Ndematreqqty,TBLCDSLPHYSICALTODEMAT.Ndematacceptedqty,  ");
                    strsql.AppendLine(" TBLCDSLPHYSICALTODEMAT.Ndematrejectedqty,TBLCDSLPHYSICALTODEMAT.Ndematrequestnumber,  ");
                    strsql.AppendLine(" TBLCDSLPHYSICALTODEMAT.Cdrfnumber,TBLCDSLPHYSICALTODEMAT.Ddrnsetupdate,TBLCDSLPHYSICALTODEMAT.Dclosedate,TBLCDSLPHYSICALTODEMAT.Cisincode,  ");
                    // Pending quantity is requested minus (accepted plus rejected), with nulls
                    // counted as 0. For example, 100 requested, 60 accepted and a null rejected
                    // gives 100 - (60 + 0) = 40.
                    strsql.AppendLine(" (nvl(TBLCDSLPHYSICALTODEMAT.NDEMATREQQTY,0)-(nvl(TBLCDSLPHYSICALTODEMAT.NDEMATACCEPTEDQTY,0)+nvl(TBLCDSLPHYSICALTODEMAT.NDEMATREJECTEDQTY,0))) as npendqty,  ");
                    // The rejection text 'No Error' is reported as null, so accepted requests show
                    // an empty reason column.
                    strsql.AppendLine("  case when  trim(TBLCDSLPHYTODEMATREJCODE.cRejectionReason)   = 'No Error' THEN null ELSE trim(TBLCDSLPHYTODEMATREJCODE.cRejectionReason)  end as CREJECTIONREASON,  ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientboid,  ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientname,    ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientstatus,  ");
                    strsql.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,   ");
                    strsql.AppendLine("  TBLCDSLCLMAST.nfirmnumber, tblphysh.ddateofreceipt, tblphysh.cmaker,tblphysh.cchecker,TBLCDSLPHYSICALTODEMAT.Nrtaid,tblcdslrtamast.crtafirstname    ");
                    strsql.AppendLine(" From TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLPHYSICALTODEMAT, TBLCDSLPHYTODEMATREJCODE ,tblphysh,tblcdslrtamast ");
                    strsql.AppendLine(" WHERE TBLCDSLPHYSICALTODEMAT.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                    // The (+) marks Oracle outer joins: a request with no matching physical-share
                    // row, ISIN row or RTA row is still returned, with nulls in those columns.
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cclientboid = tblphysh.cclientboid(+)  ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = tblphysh.nfirmnumber(+)  ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cdrfnumber = tblphysh.cdrfnumber(+)  ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.Cisincode = tblphysh.Cisincode(+)  ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.Ndematrequestnumber= tblphysh.ndrnnumber(+)  ");
                    // The (+) sits on the rejection-code side, so a DEMAT request whose trimmed
                    // rejection code has no entry in the rejection-code table is still returned.
                    strsql.AppendLine(" and trim(TBLCDSLPHYSICALTODEMAT.cRejectioncode) =  trim(TBLCDSLPHYTODEMATREJCODE.cRejectioncode(+))                ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.cisincode = TBLCDSLISIN.cisincode(+)     ");
                    strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.NRTAID = tblcdslrtamast.nrtaid(+)  ");

                    strsql.AppendLine(string.Format(@" and TBLCDSLPHYSICALTODEMAT.nfirmnumber = {0} ", vFirmnumber));
                    if (vSetupDate)
                    {
                        strsql.AppendLine(string.Format(@" and (TBLCDSLPHYSICALTODEMAT.DDRNSETUPDATE >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLPHYSICALTODEMAT.DDRNSETUPDATE <= to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }
                    else
                    {
                        strsql.AppendLine(string.Format(@" and (TBLCDSLPHYSICALTODEMAT.DCLOSEDATE >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLPHYSICALTODEMAT.DCLOSEDATE <= to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }
                    // The accepted, rejected and pending flags each add their own condition, so
                    // when several are set a row must satisfy all of them.
                    if (vAcceptAmtCreteria)
                    {
                        strsql.AppendLine(" and  TBLCDSLPHYSICALTODEMAT.ndematacceptedqty>0 ");
                    }
                    if (vRejectAmtCreteria)
                    {
                        strsql.AppendLine(" and TBLCDSLPHYSICALTODEMAT.ndematrejectedqty>0 ");
                    }
                    if (vPendingAmtCreteria)
                    {
                        // Like npendqty, this condition counts null quantities as 0.
                        strsql.AppendLine(" and nvl(TBLCDSLPHYSICALTODEMAT.NDEMATREQQTY,0)-(nvl(TBLCDSLPHYSICALTODEMAT.ndematacceptedqty,0)+nvl(TBLCDSLPHYSICALTODEMAT.ndematrejectedqty,0))>0 ");
                    }
                }

                //****************************************
                //DESTAT
                //****************************************
                if (lcOption == "DESTAT")
                {
                    // DESTAT rows join a header table (client, DRF number, entry and receipt
                    // dates) to its detail table (quantities, ISIN, close date, rejection code) on
                    // DRF number and firm. The result is one row per detail line.
                    strsql.AppendLine(" Select TBLCDSLPHYSICALTODESTATDET.nquantity as  Ndematreqqty, ");
                    strsql.AppendLine("  TBLCDSLPHYSICALTODESTATDET.Ndematacceptedqty,                  ");
                    strsql.AppendLine("  TBLCDSLPHYSICALTODESTATDET.Ndematrejectedqty,                   ");
                    strsql.AppendLine("  TBLCDSLPHYSICALTODESTATDET.ndrnnumber as Ndematrequestnumber,   ");
                    strsql.AppendLine("  TBLCDSLPHYSICALTODESTAT.cdrfnumber as Cdrfnumber,               ");
                    strsql.AppendLine("  TBLCDSLPHYSICALTODESTAT.dentrydate as Ddrnsetupdate,            ");
                    strsql.AppendLine("  TBLCDSLPHYSICALTODESTATDET.dclosedate as Dclosedate,            ");
                    strsql.AppendLine("  TBLCDSLPHYSICALTODESTATDET.Cisincode,                           ");
                    strsql.AppendLine("  (nvl(TBLCDSLPHYSICALTODESTATDET.nquantity, 0) -                 ");
                    strsql.AppendLine("  (nvl(TBLCDSLPHYSICALTODESTATDET.NDEMATACCEPTEDQTY, 0) +         ");
                    strsql.AppendLine("  nvl(TBLCDSLPHYSICALTODESTATDET.NDEMATREJECTEDQTY, 0))) as npendqty, ");
                    strsql.AppendLine("  case                                                        ");
                    strsql.AppendLine("    when trim(TBLCDSLPHYTODEMATREJCODE.cRejectionReason) = 'No Error' THEN ");
                    strsql.AppendLine("     null                                                      ");
                    strsql.AppendLine("    ELSE                                                       ");
                    strsql.AppendLine("     trim(TBLCDSLPHYTODEMATREJCODE.cRejectionReason)           ");
                    strsql.AppendLine("  end as CREJECTIONREASON,                                     ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientboid,                                       ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientname,                                       ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientstatus,                                     ");
                    strsql.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,                                      ");
                    // Maker and checker are returned as blank literals so that the column set
                    // matches the DEMAT output.
                    strsql.AppendLine("  TBLCDSLCLMAST.nfirmnumber,TBLCDSLPHYSICALTODESTAT.Ddateofreceipt,' ' as cmaker,' ' as cchecker,TBLCDSLPHYSICALTODESTATDET.Nrtaid,tblcdslrtamast.crtafirstname  ");
                    strsql.AppendLine("  From TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLPHYSICALTODESTATDET,TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYTODEMATREJCODE ,tblcdslrtamast");
                    strsql.AppendLine("  WHERE TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid            ");
                    strsql.AppendLine("  and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber             ");
                    strsql.AppendLine("  and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber  ");
                    strsql.AppendLine("  and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber ");
                    strsql.AppendLine("  and trim(TBLCDSLPHYSICALTODESTATDET.cRejectioncode) =                             ");
                    // The (+) sits on the rejection-code side, so DESTAT detail rows are kept even
                    // when their code has no entry in the rejection-code table.
                    strsql.AppendLine("      trim(TBLCDSLPHYTODEMATREJCODE.cRejectioncode(+))                             ");
                    strsql.AppendLine("  and TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode(+)             ");
                    strsql.AppendLine("  and TBLCDSLPHYSICALTODESTATDET.Nrtaid = tblcdslrtamast.Nrtaid(+)             ");


                    // AppendFormat adds no line break, but the next fragment starts with a space,
                    // so the date condition still joins the text cleanly.
                    strsql.AppendFormat("  and TBLCDSLPHYSICALTODESTAT.nfirmnumber =  {0} ", vFirmnumber);
                    if (vSetupDate)
                    {
                        strsql.AppendLine(string.Format(" and (TBLCDSLPHYSICALTODESTAT.dentrydate >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLPHYSICALTODESTAT.dentrydate <= to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }
                    else
                    {
                        strsql.AppendLine(string.Format(" and (TBLCDSLPHYSICALTODESTATDET.dclosedate >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLPHYSICALTODESTATDET.dclosedate <= to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }
                    if (vAcceptAmtCreteria)
                    {
                        strsql.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.Ndematacceptedqty>0 ");
                    }
                    if (vRejectAmtCreteria)
                    {
                        strsql.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.Ndematrejectedqty>0 ");
                    }
                    if (vPendingAmtCreteria)
                    {
                        strsql.AppendLine(" and nvl(TBLCDSLPHYSICALTODESTATDET.nquantity,0)-(nvl(TBLCDSLPHYSICALTODESTATDET.Ndematacceptedqty,0)+nvl(TBLCDSLPHYSICALTODESTATDET.Ndematrejectedqty,0))>0 ");
                    }
                }

                //****************************************
                //REMAT
                //****************************************
                if (lcOption == "REMAT")
                {
                    // REMAT reads a single table. Its RRN and RRF numbers are aliased to the DEMAT
                    // request and DRF column names, and its own rejection remark becomes
                    // CREJECTIONREASON.
                    strsql.AppendLine(" Select TBLCDSLREMAT.nquantity as  Ndematreqqty, ");
                    strsql.AppendLine("  TBLCDSLREMAT.Ndematacceptedqty,                  ");
                    strsql.AppendLine("  TBLCDSLREMAT.Ndematrejectedqty,                   ");
                    strsql.AppendLine("  TBLCDSLREMAT.NRRNNUMBER as Ndematrequestnumber,   ");
                    strsql.AppendLine("  TBLCDSLREMAT.CRRFNUMBER as Cdrfnumber,               ");
                    strsql.AppendLine("  TBLCDSLREMAT.dentrydate as Ddrnsetupdate,            ");
                    strsql.AppendLine("  TBLCDSLREMAT.dclosedate as Dclosedate,            ");
                    strsql.AppendLine("  TBLCDSLREMAT.Cisincode,                           ");
                    strsql.AppendLine("  (nvl(TBLCDSLREMAT.nquantity, 0) -                 ");
                    strsql.AppendLine("  (nvl(TBLCDSLREMAT.NDEMATACCEPTEDQTY, 0) +         ");
                    strsql.AppendLine("  nvl(TBLCDSLREMAT.NDEMATREJECTEDQTY, 0))) as npendqty, ");
                    strsql.AppendLine("  trim(TBLCDSLREMAT.CREJREMARK)   as CREJECTIONREASON,          ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientboid,                                       ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientname,                                       ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientstatus,                                     ");
                    strsql.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,                                      ");
                    strsql.AppendLine("  TBLCDSLCLMAST.nfirmnumber,TBLCDSLREMAT.Ddateofreceipt ,TBLCDSLREMAT.cmaker,TBLCDSLREMAT.cchecker,TBLCDSLREMAT.Nrtaid,tblcdslrtamast.crtafirstname    ");
                    strsql.AppendLine("  From TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLREMAT,tblcdslrtamast ");
                    strsql.AppendLine("  WHERE TBLCDSLREMAT.cclientboid = TBLCDSLCLMAST.cclientboid            ");
                    strsql.AppendLine("  and TBLCDSLREMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber             ");
                    strsql.AppendLine("  and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode(+)             ");
                    strsql.AppendLine("  and TBLCDSLREMAT.nrtaid = tblcdslrtamast.nrtaid(+)             ");

                    strsql.AppendFormat("  and TBLCDSLREMAT.nfirmnumber =  {0} ", vFirmnumber);
                    if (vSetupDate)
                    {
                        strsql.AppendLine(string.Format(" and (TBLCDSLREMAT.dentrydate >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLREMAT.dentrydate <= to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }
                    else
                    {
                        strsql.AppendLine(string.Format(" and (TBLCDSLREMAT.dclosedate >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLREMAT.dclosedate <= to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                    }
                    if (vAcceptAmtCreteria)
                    {
                        strsql.AppendLine(" and TBLCDSLREMAT.Ndematacceptedqty>0 ");
                    }
                    if (vRejectAmtCreteria)
                    {
                        strsql.AppendLine(" and TBLCDSLREMAT.Ndematrejectedqty>0 ");
                    }
                    if (vPendingAmtCreteria)
                    {
                        strsql.AppendLine(" and nvl(TBLCDSLREMAT.nquantity,0)-(nvl(TBLCDSLREMAT.Ndematacceptedqty,0)+nvl(TBLCDSLREMAT.Ndematrejectedqty,0))>0 ");
                    }
                }


                //****************************************
                //RESTAT
                //****************************************
                if (lcOption == "RESTAT")
                {
                    // RESTAT has no accepted, rejected or pending quantities, so they are fixed at
                    // 0, and its entry date is used as both the setup date and the close date.
                    // Unlike the other options, it adds a CALLQTYFLAG column ('A' shown as 'All',
                    // anything else, null included, shown as 'Partial').
                    strsql.AppendLine(" Select TBLCDSLRESTAT.nquantity as  Ndematreqqty, ");
                    strsql.AppendLine("  0 as Ndematacceptedqty,                  ");
                    strsql.AppendLine("  0 as Ndematrejectedqty,                   ");
                    strsql.AppendLine("  TBLCDSLRESTAT.NRRNNUMBER as Ndematrequestnumber,   ");
                    strsql.AppendLine("  TBLCDSLRESTAT.CMFRRFNUMBER as Cdrfnumber,               ");
                    strsql.AppendLine("  TBLCDSLRESTAT.dentrydate as Ddrnsetupdate,            ");
                    strsql.AppendLine("  TBLCDSLRESTAT.dentrydate as Dclosedate,            ");
                    strsql.AppendLine("  TBLCDSLRESTAT.Cisincode,                           ");
                    strsql.AppendLine("  case when CALLQTYFLAG='A' then 'All' else 'Partial' end as CALLQTYFLAG,");
                    
                    strsql.AppendLine("  0 as npendqty,                 ");
                    strsql.AppendLine("  trim(TBLCDSLRESTAT.CREMARKS)   as CREJECTIONREASON,          ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientboid,                                       ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientname,                                       ");
                    strsql.AppendLine("  TBLCDSLCLMAST.cClientstatus,                                     ");
                    strsql.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,                                      ");
                    // The RTA id is taken from the ISIN master rather than from the request row,
                    // and the RTA name is outer-joined through that id at the next step.
                    strsql.AppendLine("  TBLCDSLCLMAST.nfirmnumber , TBLCDSLRESTAT.Ddateofreceipt,' ' as cmaker,' '  as cchecker,TBLCDSLISIN.Nrtaid,tblcdslrtamast.crtafirstname  ");
                    strsql.AppendLine("  From TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLRESTAT,tblcdslrtamast  ");
                    strsql.AppendLine("  WHERE TBLCDSLRESTAT.cclientboid = TBLCDSLCLMAST.cclientboid            ");
                    strsql.AppendLine("  and TBLCDSLRESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber             ");
                    strsql.AppendLine("  and TBLCDSLRESTAT.cisincode = TBLCDSLISIN.cisincode(+)             ");
                    strsql.AppendLine("  and TBLCDSLISIN.nrtaid = tblcdslrtamast.nrtaid(+)             ");

                    strsql.AppendFormat("  and TBLCDSLRESTAT.nfirmnumber =  {0} ", vFirmnumber);
                    // RESTAT filters on its entry date on either basis, since that date is
                    // reported as both setup and close date. The accepted, rejected and pending
                    // flags add nothing to this query.
                    strsql.AppendLine(string.Format(" and (TBLCDSLRESTAT.dentrydate >= to_date('{0}','dd/mm/yyyy') And  TBLCDSLRESTAT.dentrydate <= to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy")));
                }



                // The shared client filters go after the option's own conditions and before the
                // sort. Every option ends its WHERE clause with a condition, so they can begin
                // with "and".
                if (!string.IsNullOrWhiteSpace(lcstrsql))
                {
                    strsql.AppendFormat("{0}", lcstrsql);
                }

                // cclientname exists only in TBLCDSLCLMAST among the joined tables, so the sort
                // needs no table prefix.
                strsql.AppendLine("  Order by cclientname     ");
                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    
                    // With lbReturnError set, a successful call also passes back the full SQL text
                    // after "OK  ", so the caller can see the exact query that ran.
                    lcErrorMessage = "OK  " + strsql.ToString();   
                }
                return ExecuteDataTable(strsql.ToString());
            }
            catch (Exception ex)
            {
                // Because lcErrorMessage is a ref parameter, the stack trace (and the query when
                // lbReturnError is set) reaches the caller even though the exception is rethrown.
                // The bare throw keeps the original stack trace.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {   
                    lcErrorMessage = lcErrorMessage +  Environment.NewLine + "Query : " + strsql.ToString();   
                }
                throw;
            }
        }

        /// <summary>
        /// Normalises a comma-separated client list into an Oracle IN list. For example, "(A1,
        /// 'B2',,C'3)" loses its outer parentheses and splits into "A1", "'B2'", "" and "C'3". The
        /// item "'B2'" loses its quotes and the empty item is dropped, giving ('A1','B2','C''3').
        /// </summary>
        private static string QuoteUdsClientList(string vList)
        {
            string lcList = vList.Trim();
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                // Only one pair of outer parentheses is removed, and only when the trimmed text
                // both starts and ends with one.
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            // Each item is unquoted first and then quoted again, so input that is already quoted
            // is not quoted twice. Doubled quotes inside a quoted item are reduced to one before
            // the single quote is doubled again. Empty items are dropped after trimming.
            var items = lcList.Split(',')
                .Select(x => x.Trim())
                .Select(x => x.Length >= 2 && x.StartsWith("'") && x.EndsWith("'") ? x.Substring(1, x.Length - 2).Replace("''", "'") : x)
                .Where(x => x.Length > 0)
                .Select(x => "'" + x.Replace("'", "''") + "'");
            // If every item is empty, the result is "()".
            return "(" + string.Join(",", items) + ")";
        }

        /// <summary>
        /// Returns the stored file image and signature image columns for the imported file that
        /// matches firm, import date, file type and file name exactly. Unlike the other two
        /// methods, it leaves lcErrorMessage untouched on success.
        /// </summary>
        public DataTable GetCertificateImageData(long vfirmnumber, DateTime vdImportDate, int vFiletype, string vFilename, ref string lcErrorMessage, bool lbReturnError = false)
        {

            StringBuilder strsql = new StringBuilder();
            string lcfirmninie = string.Empty;
            string lcmcdpnumber = string.Empty;

            try
            {
                //Code to Set Image at report
                strsql.AppendLine("Select pFileImage,pSignImage from TBLCDSLDIGIFILES ");
                strsql.AppendLine(string.Format(" where nfirmnumber={0} ", vfirmnumber));
                // Import date is matched for equality against midnight of the given day, because
                // the day is converted without a time part.
                strsql.AppendLine(string.Format(" And dImportDate=to_date('{0}','dd/mm/yyyy') ", vdImportDate.ToString("dd/MM/yyyy")));
                strsql.AppendLine(string.Format(" And nFileType={0} ", vFiletype));
                // A null file name becomes an empty string before quoting, so the format call
                // always receives text.
                strsql.AppendLine(string.Format(" And cImportfilename='{0}' ", (vFilename ?? string.Empty).Replace("'", "''")));

                return ExecuteDataTable(strsql.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError == true)
                {                    
                    lcErrorMessage = lcErrorMessage +Environment.NewLine + "Query : " + strsql.ToString();       
                }

                throw;
            }

        }

        /// <summary>
        /// Lists the digitally signed file imports for one firm with import dates between the two
        /// bounds, both inclusive, sorted by import date. Each row carries the file and signature
        /// images and the firm's digital-certificate value from the parameter table.
        /// </summary>
        public DataTable GetDataForDigitalSTATUS(long vFirmnumber, int vFiletype, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {

            StringBuilder strsql = new StringBuilder();
            string lcstrsql = string.Empty;

            try
            {
                // A requested file type widens to its whole group; for example 5 becomes nFileType
                // in (5,11). Any value not listed leaves lcstrsql empty, so files of every type
                // are returned.
                switch (vFiletype)
                {
                    case 3://OnMarket
                        lcstrsql = " and nFileType in(3,6) ";
                        break;
                    case 5://OffMarket
                        lcstrsql = " and nFileType in (5,11) ";
                        break;
                    case 4://inter
                        lcstrsql = " and  nFileType in (4,8) ";
                        break;
                    case 10://EarlyPayin                                                
                        lcstrsql = " and nFileType in(10,9,7) ";
                        break;
                }


                strsql.AppendLine(" Select TBLCDSLDIGIFILES.nfirmnumber as nfirmnumber, ");
                strsql.AppendLine(" dImportDate as dimportdate, ");
                // decode labels each type code to match the groups in the switch above. A code not
                // listed there yields a null cfiletype.
                strsql.AppendLine(" decode(nFileType,3,'On Market',6,'On Market', ");
                strsql.AppendLine("        4,'Interdepository',8,'Interdepository', ");
                strsql.AppendLine("        5,'Off Market',11,'Off Market', ");
                strsql.AppendLine("        10,'Early Payin',9,'Early Payin',7,'Early Payin') as cfiletype, ");
                strsql.AppendLine(" cImportFileName, ");

                strsql.AppendLine(" cSignFileName, ");
                strsql.AppendLine(" cOperator, ");
                strsql.AppendLine(" cimpexpflag, ");
                strsql.AppendLine(" nnoofrecords, ");
                strsql.AppendLine(" cimpexptime, ");

                strsql.AppendLine(" cimpexpstatus, ");
                strsql.AppendLine(" nFileType,TBLCDSLPARAMETER.cdigicertificate,TBLCDSLDIGIFILES.pfileimage,TBLCDSLDIGIFILES.psignimage ");
                // The company and parameter tables are inner-joined on firm number, so a firm
                // without a row in either table returns no imports.
                strsql.AppendLine("  from TBLCDSLDIGIFILES, TBLCDSLCOMPANY,TBLCDSLPARAMETER ");
                strsql.AppendLine(" Where TBLCDSLDIGIFILES.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                strsql.AppendLine(" and  TBLCDSLDIGIFILES.nfirmnumber = TBLCDSLPARAMETER.nfirmnumber ");
                strsql.AppendLine(string.Format(" And dImportDate >= to_date('{0}', 'dd/mm/yyyy')  ", vFromdate.ToString("dd/MM/yyyy")));
                strsql.AppendLine(string.Format(" And dImportDate <= to_date('{0}', 'dd/mm/yyyy')  ", vTodate.ToString("dd/MM/yyyy")));
                strsql.AppendLine(string.Format(" and TBLCDSLDIGIFILES.nFirmnumber = {0}   ", vFirmnumber));

                // The type filter is added only when the switch set one.
                if (lcstrsql.Trim().ToUpper() != string.Empty)
                {
                    strsql.AppendLine(string.Format("{0}", lcstrsql));
                }
                strsql.AppendLine(" order by dimportdate ");
                // Unlike the register method, this one never adds the query text to the message on
                // success, even when lbReturnError is set.
                lcErrorMessage = "OK";

                return ExecuteDataTable(strsql.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + strsql.ToString();
                }
                throw;
            }
        }

    }
}
