/*
 * Builds and runs two Oracle report queries for a firm. The first returns pledge detail or pledge
 * summary rows from the pledge, ISIN, pledge sub-type and client master tables. The second returns
 * stamp duty register rows from transaction history and its related bill and stamp duty tables.
 * Each method builds its SQL text by joining fixed fragments with formatted parameter values,
 * passes the finished text to ExecuteDataTable, and reports status through the ref string
 * lcErrorMessage. The pledge method picks one of four query shapes from two switches, a market
 * date and the detail flag, and all four reuse one filter string.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Get Data from clientpledge table
        /// </summary>
        public DataTable GetDataForClientPledge(long vFirmnumber,  string vPledgerBoid,
               string vBranchcode,  string vFamilyfromcode, string vFamilytocode,
               string vGrpuopcode,  string vFromIsin,
           string  vToIsin,System.DateTime vFromdate, System.DateTime vTodate, DateTime? vMarketdate, bool vIsdetails, 
           String vIsBranch, String vFinancialyear,
            String vuser,
           ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Stays null unless ExecuteDataTable returns. On any exception the method returns null
            // instead and puts the error text in lcErrorMessage, so callers should check both.
            DataTable ldt_Result = null;

            // Declared outside the try so the catch can put the partly or fully built query into
            // the error message.
            String ls_sql = String.Empty;
            // Collects the client-master conditions (branch, family range, group, operator
            // branches) once, so each of the four query shapes below can append the same text
            // after its own pledge conditions. Every fragment starts with " and", so it must
            // follow an existing where clause.
            String ls_Filter = String.Empty;

            try
            {
                #region setup filter

                // A null, empty or whitespace branch code adds no condition, so all branches stay
                // in.
                if (!String.IsNullOrWhiteSpace(vBranchcode))
                {
                    // Text values go through EscapeSqlText before being placed inside the quotes.
                    // Numeric values such as the firm number are formatted in directly.
                    ls_Filter += String.Format(" and TBLCDSLCLMAST.cbranchcode='{0}' ",
                               EscapeSqlText(vBranchcode));
                }

                // The family range is applied only when both ends are given; if one end is
                // missing, no family condition is added at all. The comparison is on strings, so
                // 'F2' sorts after 'F10'.
                if (!String.IsNullOrWhiteSpace(vFamilyfromcode) &&
                  !String.IsNullOrWhiteSpace(vFamilytocode))
                {
                    ls_Filter += String.Format(" and (TBLCDSLCLMAST.cfamilycode >='{0}' and TBLCDSLCLMAST.cfamilycode <='{1}' ) ",
                              EscapeSqlText(vFamilyfromcode), EscapeSqlText(vFamilytocode));

                }

                if (!String.IsNullOrWhiteSpace(vGrpuopcode))
                {
                    ls_Filter += String.Format(" and TBLCDSLCLMAST.cgroupcode='{0}' ",
                             EscapeSqlText(vGrpuopcode));

                }

                // Only the exact value "Y" turns this on; null, "y" or any other value skips it.
                // It is added on top of any single branch code above, so both must hold.
                if (vIsBranch == "Y")
                {
                    // Opens an IN subquery that lists the branches tied to the operator for the
                    // given financial year. The opening parenthesis is closed only by the next
                    // fragment, so the two appends must stay together and in this order.
                    ls_Filter += String.Format("  and TBLCDSLCLMAST.cbranchcode in  " +
                        "(select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' " +
                       "and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ",
                             EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vuser));

                    // Adds to the same subquery, by UNION, the sub-branches linked to the operator
                    // whose login flag is 'Y', then closes the parenthesis. A branch in either
                    // list passes.
                    ls_Filter += String.Format("  union  select cbranchcode from TBLCDSLIESUBBRANCH " +
                        "where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ",
                            vFirmnumber,EscapeSqlText(vuser));
                }

                #endregion


                // With no market date there is no closing-price join, and nbalvalue comes back as
                // a one-space string rather than a number.
                if (vMarketdate.HasValue==false)
                {
                    // Detail mode returns one row per matching pledge line with no grouping.
                    // Summary mode below sums the quantity and value columns instead.
                    if (vIsdetails)
                    {
                        #region table check query || For Pledgee Modified on 12_8_2024 for added TBLCDSLPLEDGEDTL.Cpledgeeboid to fetch Client Pledgee Client BOID

                        // All four shapes keep the same column names in the same order, so the
                        // result table has the same columns whichever shape runs. Only nbalvalue
                        // differs in type between the priced and unpriced shapes.
                        ls_sql = " select  TBLCDSLPLEDGEDTL.cPledgorboid,TBLCDSLCLMAST.cclientname,  TBLCDSLPLEDGEDTL.ddateofpledge, TBLCDSLPLEDGEDTL.npledgesequenceno, TBLCDSLPLEDGEDTL.cisincode, ";
                        ls_sql += " TBLCDSLISIN.cisinshortname, TBLCDSLPLEDGEDTL.cpledgeeboid,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.Cldclientcode, TBLCDSLPLEDGEDTL.dpledgeexpdate,    ";
                        // nvl turns a null column into 0, so the sums and subtractions below never
                        // yield null.
                        ls_sql += " TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype, nvl(TBLCDSLPLEDGEDTL.nquantity, 0) as nquantity, ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.npledgevalue, 0) as npledgevalue,                            ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0) as nunpledgequantity, ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nunpledgevalue, 0) as nunpledgevalue,  ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0) as nconfiscatequantity, ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nconfiscatevalue, 0) as nconfiscatevalue, ";
                        // The balance quantity is forced to 0 when the pledge code is one of the
                        // listed letters. Otherwise it is quantity minus (unpledged plus
                        // confiscated); for example, 100 pledged, 30 unpledged and 10 confiscated
                        // gives 100 - (30 + 10) = 60.
                        ls_sql += " case  ";
                        ls_sql += "   when TBLCDSLPLEDGEDTL.ccdslpledgecode in ";
                        ls_sql += "        ('I', 'N', 'R', 'C', 'T') then  ";
                        ls_sql += "    0  ";
                        ls_sql += "   else   ";
                        ls_sql += "    nvl(TBLCDSLPLEDGEDTL.nquantity, 0) -  ";
                        ls_sql += "    (nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0) +  ";
                        ls_sql += "    nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0))  ";
                        ls_sql += " end as nbalqty,  ";
                        // A constant one-space string, so the unpriced shapes carry no balance
                        // value.
                        ls_sql += " ' ' as nbalvalue ";

                        // Old-style comma joins, so every join condition lives in the where clause
                        // below; dropping one would multiply rows.
                        ls_sql += " from TBLCDSLISIN TBLCDSLISIN, TBLCDSLPLEDGEDTL TBLCDSLPLEDGEDTL, TBLCDSLPLSUBTYPEBACKOFF TBLCDSLPLSUBTYPEBACKOFF,TBLCDSLCLMAST ";
                        ls_sql += " where TBLCDSLISIN.cisincode = TBLCDSLPLEDGEDTL.cisincode ";
                        // Only pledge lines with a positive sequence number are reported.
                        ls_sql += " and TBLCDSLPLEDGEDTL.npledgesequenceno > 0 ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgecode = TBLCDSLPLSUBTYPEBACKOFF.cpledgecode ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgesubcode = TBLCDSLPLSUBTYPEBACKOFF.cpledgesubcode ";
                        // The client master is matched on both firm number and pledgor BOID, so
                        // the branch, family and group filters apply to the pledgor's client
                        // record.
                        ls_sql += " and TBLCDSLCLMAST.nFirmnumber = TBLCDSLPLEDGEDTL.nFirmnumber ";
                        ls_sql += " And TBLCDSLCLMAST.cClientboid = TBLCDSLPLEDGEDTL.cPledgorboid  ";
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.nfirmnumber = {0} ", vFirmnumber);
                        // Dates are written day/month/year and read back by to_date with the
                        // matching mask; the fifth of March becomes '05/03/' followed by the
                        // four-digit year. Both bounds are inclusive.
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                        // As with the family range, the ISIN range is added only when both ends
                        // are given.
                        if (!String.IsNullOrWhiteSpace(vFromIsin)
                            && !String.IsNullOrWhiteSpace(vToIsin))
                        {
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode >= '{0}' ", EscapeSqlText(vFromIsin));
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode <= '{0}' ", EscapeSqlText(vToIsin));
                        }


                        // An empty pledger BOID reports all pledgors of the firm.
                        if (!String.IsNullOrWhiteSpace(vPledgerBoid))
                        {
                            ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.cpledgorboid = '{0}' ", EscapeSqlText(vPledgerBoid));
                        }
                        // The shared filter goes last in the where clause, after the
                        // pledge-specific conditions.
                        if (!String.IsNullOrWhiteSpace(ls_Filter))
                        {
                            ls_sql += ls_Filter;
                        }

                        #endregion


                    }
                    else
                    {
                        #region table check query || For Pledgee Modified on 12_8_2024 for added TBLCDSLPLEDGEDTL.Cpledgeeboid to fetch Client Pledgee Client BOID

                        // Summary shape. The sums below collapse all lines that share every
                        // grouped column into one row, and distinct then removes any identical
                        // result rows.
                        ls_sql = " select distinct TBLCDSLPLEDGEDTL.cPledgorboid,TBLCDSLCLMAST.cclientname,  TBLCDSLPLEDGEDTL.ddateofpledge, TBLCDSLPLEDGEDTL.npledgesequenceno, TBLCDSLPLEDGEDTL.cisincode, ";
                        ls_sql += " TBLCDSLISIN.cisinshortname, TBLCDSLPLEDGEDTL.cpledgeeboid,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.Cldclientcode, TBLCDSLPLEDGEDTL.dpledgeexpdate,    ";
                        ls_sql += " TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype, sum(nvl(TBLCDSLPLEDGEDTL.nquantity, 0)) as nquantity, ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.npledgevalue, 0)) as npledgevalue,                            ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0)) as nunpledgequantity, ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nunpledgevalue, 0)) as nunpledgevalue,  ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0)) as nconfiscatequantity, ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nconfiscatevalue, 0)) as nconfiscatevalue, ";
                        ls_sql += " case  ";
                        ls_sql += "   when TBLCDSLPLEDGEDTL.ccdslpledgecode in ";
                        ls_sql += "        ('I', 'N', 'R', 'C', 'T') then  ";
                        ls_sql += "    0  ";
                        ls_sql += "   else   ";
                        // Here the balance is computed from the group totals; for example, totals
                        // of 150, 50 and 0 give 100. The code test is allowed because
                        // ccdslpledgecode is one of the grouped columns.
                        ls_sql += "    sum(nvl(TBLCDSLPLEDGEDTL.nquantity, 0)) -  ";
                        ls_sql += "    (sum(nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0)) +  ";
                        ls_sql += "     sum(nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0)))  ";
                        ls_sql += " end as nbalqty,  ";
                        ls_sql += " ' ' as nbalvalue ";

                        ls_sql += " from TBLCDSLISIN TBLCDSLISIN, TBLCDSLPLEDGEDTL TBLCDSLPLEDGEDTL, TBLCDSLPLSUBTYPEBACKOFF TBLCDSLPLSUBTYPEBACKOFF,TBLCDSLCLMAST ";
                        ls_sql += " where TBLCDSLISIN.cisincode = TBLCDSLPLEDGEDTL.cisincode ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.npledgesequenceno > 0 ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgecode = TBLCDSLPLSUBTYPEBACKOFF.cpledgecode ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgesubcode = TBLCDSLPLSUBTYPEBACKOFF.cpledgesubcode ";
                        ls_sql += " and TBLCDSLCLMAST.nFirmnumber = TBLCDSLPLEDGEDTL.nFirmnumber ";
                        ls_sql += " And TBLCDSLCLMAST.cClientboid = TBLCDSLPLEDGEDTL.cPledgorboid  ";
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.nfirmnumber = {0} ", vFirmnumber);
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                        if (!String.IsNullOrWhiteSpace(vFromIsin)
                               && !String.IsNullOrWhiteSpace(vToIsin))
                        {
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode >= '{0}' ", EscapeSqlText(vFromIsin));
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode <= '{0}' ", EscapeSqlText(vToIsin));
                        }

                        if (!String.IsNullOrWhiteSpace(vPledgerBoid))
                        {
                            ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.cpledgorboid = '{0}' ", EscapeSqlText(vPledgerBoid));
                        }
                        if (!String.IsNullOrWhiteSpace(ls_Filter))
                        {
                            ls_sql += ls_Filter;
                        }
                        // Oracle rejects the query unless every non-aggregated select column, plus
                        // ccdslpledgecode used inside the CASE, is listed here. Adding a column to
                        // the select list means adding it here too.
                        ls_sql += " group by  TBLCDSLPLEDGEDTL.cPledgorboid,TBLCDSLCLMAST.cclientname, TBLCDSLPLEDGEDTL.ddateofpledge, TBLCDSLPLEDGEDTL.npledgesequenceno, TBLCDSLPLEDGEDTL.cpledgeeboid, ";
                        ls_sql += " TBLCDSLPLEDGEDTL.dpledgeexpdate, TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype, TBLCDSLPLEDGEDTL.cisincode, ";
                        ls_sql += " TBLCDSLISIN.cisinshortname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.Cldclientcode,TBLCDSLPLEDGEDTL.ccdslpledgecode ";
                        #endregion


                    }
                }
                else
                {
                    // With a market date, closing prices for that date are outer-joined, and
                    // nbalvalue becomes balance quantity times closing rate.
                    if (vIsdetails)
                    {

                        #region get with Market Price || For Pledgee Modified on 12_8_2024 for added TBLCDSLPLEDGEDTL.Cpledgeeboid to fetch Client Pledgee Client BOID


                        ls_sql = " select   TBLCDSLPLEDGEDTL.cPledgorboid,TBLCDSLCLMAST.cclientname, TBLCDSLPLEDGEDTL.ddateofpledge, TBLCDSLPLEDGEDTL.npledgesequenceno, TBLCDSLPLEDGEDTL.cisincode, ";
                        ls_sql += " TBLCDSLISIN.cisinshortname, TBLCDSLPLEDGEDTL.cpledgeeboid,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.Cldclientcode, TBLCDSLPLEDGEDTL.dpledgeexpdate,    ";
                        ls_sql += " TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype, nvl(TBLCDSLPLEDGEDTL.nquantity, 0) as nquantity, ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.npledgevalue, 0) as npledgevalue,  ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0) as nunpledgequantity, ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nunpledgevalue, 0) as nunpledgevalue,  ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0) as nconfiscatequantity, ";
                        ls_sql += " nvl(TBLCDSLPLEDGEDTL.nconfiscatevalue, 0) as nconfiscatevalue, ";
                        ls_sql += " case  ";
                        ls_sql += "   when TBLCDSLPLEDGEDTL.ccdslpledgecode in ";
                        ls_sql += "        ('I', 'N', 'R', 'C', 'T') then  ";
                        ls_sql += "    0  ";
                        ls_sql += "   else   ";
                        ls_sql += "    nvl(TBLCDSLPLEDGEDTL.nquantity, 0) -  ";
                        ls_sql += "    (nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0) +  ";
                        ls_sql += "    nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0))  ";
                        ls_sql += " end as nbalqty,  ";
                        // Same balance rule as nbalqty, repeated because a column alias cannot be
                        // referenced in the same select list. For example, a balance of 60 at a
                        // closing rate of 25.50 gives 1530.
                        ls_sql += " case  ";
                        ls_sql += "   when TBLCDSLPLEDGEDTL.ccdslpledgecode in ";
                        ls_sql += "        ('I', 'N', 'R', 'C', 'T') then  ";
                        ls_sql += "    0  ";
                        ls_sql += "   else   ";
                        ls_sql += "    nvl(TBLCDSLPLEDGEDTL.nquantity, 0)  -  ";
                        ls_sql += "    (nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0) +  ";
                        ls_sql += "     nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0))  ";
                        // A pledge with no price row for the date gets a null rate, which nvl
                        // turns into 0. Its balance value is then 0 and the row is kept.
                        ls_sql += " end * nvl(tblcdslmarketnew.nclosingrate, 0) as nbalvalue   ";
                        ls_sql += " from TBLCDSLISIN TBLCDSLISIN, TBLCDSLPLEDGEDTL TBLCDSLPLEDGEDTL, TBLCDSLPLSUBTYPEBACKOFF TBLCDSLPLSUBTYPEBACKOFF , tblcdslmarketnew tblcdslmarketnew,TBLCDSLCLMAST  ";
                        ls_sql += " where TBLCDSLISIN.cisincode = TBLCDSLPLEDGEDTL.cisincode ";
                        ls_sql += " and TBLCDSLCLMAST.nFirmnumber = TBLCDSLPLEDGEDTL.nFirmnumber ";
                        ls_sql += " And TBLCDSLCLMAST.cClientboid = TBLCDSLPLEDGEDTL.cPledgorboid  ";
                        // The (+) makes the market table the optional side of Oracle's outer join.
                        // It is also placed on the exchange and date conditions, so those limit
                        // which price row matches, not which pledges appear.
                        ls_sql += " and TBLCDSLPLEDGEDTL.cisincode = tblcdslmarketnew.cisincode(+) ";
                        // Only price rows whose exchange id is one of these two values take part
                        // in the join.
                        ls_sql += " and  (tblcdslmarketnew.cexchangeid(+)) in ('11', 'BSEEQ') ";
                        // The market date uses the same day/month/year format as the pledge dates,
                        // and only prices recorded on exactly that date match.
                        ls_sql += String.Format(" and tblcdslmarketnew.dlastclrateon(+) = to_date('{0}','dd/mm/yyyy')  ", vMarketdate.Value.ToString("dd/MM/yyyy"));
                        ls_sql += " and TBLCDSLPLEDGEDTL.npledgesequenceno > 0 ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgecode = TBLCDSLPLSUBTYPEBACKOFF.cpledgecode ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgesubcode = TBLCDSLPLSUBTYPEBACKOFF.cpledgesubcode ";
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.nfirmnumber   = {0} ", vFirmnumber);
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                        if (!String.IsNullOrWhiteSpace(vFromIsin)
                            && !String.IsNullOrWhiteSpace(vToIsin))
                        {
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode >= '{0}' ", EscapeSqlText(vFromIsin));
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode <= '{0}' ", EscapeSqlText(vToIsin));
                        }
                        if (!String.IsNullOrWhiteSpace(vPledgerBoid))
                        {
                            ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.cpledgorboid = '{0}' ", EscapeSqlText(vPledgerBoid));
                        }
                        if (!String.IsNullOrWhiteSpace(ls_Filter))
                        {
                            ls_sql += ls_Filter;
                        }

                        #endregion


                    }
                    else
                    {
                        #region get with Market Price Group || For Pledgee Modified on 12_8_2024 for added TBLCDSLPLEDGEDTL.Cpledgeeboid to fetch Client Pledgee Client BOID

                        // Grouped form of the priced query, with the same grouping and distinct as
                        // the unpriced summary shape.
                        ls_sql = " select distinct  TBLCDSLPLEDGEDTL.cPledgorboid,TBLCDSLCLMAST.cclientname, TBLCDSLPLEDGEDTL.ddateofpledge, TBLCDSLPLEDGEDTL.npledgesequenceno, TBLCDSLPLEDGEDTL.cisincode, ";
                        ls_sql += " TBLCDSLISIN.cisinshortname, TBLCDSLPLEDGEDTL.cpledgeeboid,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.Cldclientcode, TBLCDSLPLEDGEDTL.dpledgeexpdate,    ";
                        ls_sql += " TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype, sum(nvl(TBLCDSLPLEDGEDTL.nquantity, 0)) as nquantity, ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.npledgevalue, 0)) as npledgevalue,  ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0)) as nunpledgequantity, ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nunpledgevalue, 0)) as nunpledgevalue,  ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0)) as nconfiscatequantity, ";
                        ls_sql += " sum(nvl(TBLCDSLPLEDGEDTL.nconfiscatevalue, 0)) as nconfiscatevalue, ";
                        ls_sql += " case  ";
                        ls_sql += "   when TBLCDSLPLEDGEDTL.ccdslpledgecode in ";
                        ls_sql += "        ('I', 'N', 'R', 'C', 'T') then  ";
                        ls_sql += "    0  ";
                        ls_sql += "   else   ";
                        ls_sql += "    sum(nvl(TBLCDSLPLEDGEDTL.nquantity, 0)) -  ";
                        ls_sql += "    (sum(nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0)) +  ";
                        ls_sql += "     sum(nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0)))  ";
                        ls_sql += " end as nbalqty,  ";
                        ls_sql += " case  ";
                        ls_sql += "   when TBLCDSLPLEDGEDTL.ccdslpledgecode in ";
                        ls_sql += "        ('I', 'N', 'R', 'C', 'T') then  ";
                        ls_sql += "    0  ";
                        ls_sql += "   else   ";
                        ls_sql += "    sum(nvl(TBLCDSLPLEDGEDTL.nquantity, 0)) -  ";
                        ls_sql += "    (sum(nvl(TBLCDSLPLEDGEDTL.nunpledgequantity, 0)) +  ";
                        ls_sql += "     sum(nvl(TBLCDSLPLEDGEDTL.nconfiscatequantity, 0)))  ";
                        // The closing rate is not a grouped column, so it must be aggregated to
                        // sit beside the sums. max takes the highest matched rate, and gives 0
                        // when none matched because nvl is applied inside it; for example, a
                        // balance of 100 at a rate of 12 gives 1200.
                        ls_sql += " end * max(nvl(tblcdslmarketnew.nclosingrate, 0)) as nbalvalue   ";
                        ls_sql += " from TBLCDSLISIN TBLCDSLISIN, TBLCDSLPLEDGEDTL TBLCDSLPLEDGEDTL, TBLCDSLPLSUBTYPEBACKOFF TBLCDSLPLSUBTYPEBACKOFF , tblcdslmarketnew tblcdslmarketnew,TBLCDSLCLMAST  ";
                        ls_sql += " where TBLCDSLISIN.cisincode = TBLCDSLPLEDGEDTL.cisincode ";
                        ls_sql += " and TBLCDSLCLMAST.nFirmnumber = TBLCDSLPLEDGEDTL.nFirmnumber ";
                        ls_sql += " And TBLCDSLCLMAST.cClientboid = TBLCDSLPLEDGEDTL.cPledgorboid  ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cisincode = tblcdslmarketnew.cisincode(+) ";
                        ls_sql += " and  (tblcdslmarketnew.cexchangeid(+)) in ('11', 'BSEEQ') ";
                        ls_sql += String.Format(" and tblcdslmarketnew.dlastclrateon(+) = to_date('{0}','dd/mm/yyyy')  ", vMarketdate.Value.ToString("dd/MM/yyyy"));
                        ls_sql += " and TBLCDSLPLEDGEDTL.npledgesequenceno > 0 ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgecode = TBLCDSLPLSUBTYPEBACKOFF.cpledgecode ";
                        ls_sql += " and TBLCDSLPLEDGEDTL.cpledgesubcode = TBLCDSLPLSUBTYPEBACKOFF.cpledgesubcode ";
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.nfirmnumber   = {0} ", vFirmnumber);
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                        ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.ddateofpledge <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                        if (!String.IsNullOrWhiteSpace(vFromIsin)
                            && !String.IsNullOrWhiteSpace(vToIsin))
                        {
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode >= '{0}' ", EscapeSqlText(vFromIsin));
                            ls_sql += String.Format("  and TBLCDSLISIN.cisincode <= '{0}' ", EscapeSqlText(vToIsin));
                        }

                        if (!String.IsNullOrWhiteSpace(vPledgerBoid))
                        {
                            ls_sql += String.Format(" and TBLCDSLPLEDGEDTL.cpledgorboid = '{0}' ", EscapeSqlText(vPledgerBoid));
                        }
                        if (!String.IsNullOrWhiteSpace(ls_Filter))
                        {
                            ls_sql += ls_Filter;
                        }
                        // Same column list as the unpriced summary. The rate is not listed, which
                        // is why it is wrapped in max above.
                        ls_sql += " group by  TBLCDSLPLEDGEDTL.cPledgorboid,TBLCDSLCLMAST.cclientname, TBLCDSLPLEDGEDTL.ddateofpledge, TBLCDSLPLEDGEDTL.npledgesequenceno, TBLCDSLPLEDGEDTL.cpledgeeboid, ";
                        ls_sql += " TBLCDSLPLEDGEDTL.dpledgeexpdate, TBLCDSLPLSUBTYPEBACKOFF.cpledgesubtype, TBLCDSLPLEDGEDTL.cisincode, ";
                        ls_sql += " TBLCDSLISIN.cisinshortname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.Cldclientcode,TBLCDSLPLEDGEDTL.ccdslpledgecode ";

                        #endregion
                    }
                }

                // Appended after every shape so that it follows the group by where there is one,
                // because Oracle requires order by to come last.
                ls_sql += " order by TBLCDSLPLEDGEDTL.npledgesequenceno ";

                // Set before execution; if ExecuteDataTable throws, the catch replaces it.
                lcErrorMessage = "OK";

                // With lbReturnError the finished SQL is appended directly after "OK" with no
                // separator, which lets the caller see the query text that ran.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + ls_sql.ToString();
                }

                ldt_Result = ExecuteDataTable(ls_sql.ToString());

            }
            catch (Exception ex)
            {

                // The message holds the exception's stack trace and the SQL text, not the
                // exception message itself. Since the exception is not rethrown, this text and the
                // null return are how failure reaches the caller.
                lcErrorMessage = ex.StackTrace.ToString() + " " + ls_sql.ToString();
                return null;
            }
            finally
            {



                // Runs after the catch has already copied the SQL into the message, so clearing
                // the variable does not change what the caller sees.
                ls_sql = null;
            }



            return ldt_Result;
        }

        #region Stamp Duty New Check Query

        /// <summary>
        /// Method for Getting Data for StampDutyReg Report
        /// </summary>
        /// <param name="vFirmnumber">Firm Number</param>
        /// <param name="vFromdate">From Date</param>
        /// <param name="vTodate">To Date</param>
        /// <param name="lcErrorMessage">One Liner Reason of Error</param>
        /// <param name="lbReturnError">True = If Error Whole Query and Error Message will be Printed</param>
        public DataTable GetDataForStampDutyReg(long vFirmnumber, System.DateTime vFromdate, System.DateTime vTodate, 
           string vBranchCode,   int nInstoption,  int vEntrymode, bool vIsPendingQty, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // A StringBuilder collects the query. AppendLine fragments end with a line break and
            // AppendFormat fragments do not, so each fragment begins with a space to keep tokens
            // apart.
            StringBuilder ls_sql = new StringBuilder();

            String ls_Filter = String.Empty;

            // Unlike the pledge method, failures here are rethrown after lcErrorMessage is set.
            // Because it is a ref parameter, the caller's variable already holds the message when
            // the exception arrives.
            try
            {
               

                // Returns one row per qualifying transaction history line, with client,
                // transaction type, ISIN and security type descriptions, fee description, any
                // obligatory bill amounts and any stamp duty transaction amounts. The counter
                // settlement id is padded to 13 characters with trailing spaces.
                ls_sql.AppendLine("  select t.nfirmnumber,T.dtransactiondate,t.cclientboid,TBLCDSLCLMAST.cclientname,TBLCDSLTRANTYPE.Ctrantypedescription, ");
                ls_sql.AppendLine(" TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cldclientcode,t.cisincode, ");
                ls_sql.AppendLine(" TBLCDSLISIN.cisinshortname,tblcdslisinsectype.csecuritytypedescription, o.nconsiderationamt as nbackcondamt, ");
                ls_sql.AppendLine(" t.ctransactionbilled,TBLCDSLDPCLFEES.cnewfeesdescription,TBLCDSLOBLIGETORYBILL.nbillnumber as nbillnumber, ");
                ls_sql.AppendLine(" TBLCDSLOBLIGETORYBILL.NCONSIDERATIONAMT as NBACKbillCONDAMT,TBLCDSLOBLIGETORYBILL.NSTAMPDUTY as NBACKbillSTAMPDUTY, ");
                ls_sql.AppendLine(" TBLCDSLOBLIGETORYBILL.NSTAMPDUTYPERCENTAGE as NBACKbillSTPERT,t.ncdsltransactionno, ");

                ls_sql.AppendLine(" t.ctransactiontype,rpad(t.ccountersettlementid, 13, ' ') as ccountersettlementid,t.ncdsltradeno,t.ctransactionstatuscode, ");
                ls_sql.AppendLine(" t.ctransactioncode,t.nfeescode,TBLCDSLSTAMPDUTYTRAN.CTRANTYPE as CcdslTRANTYPE,TBLCDSLSTAMPDUTYTRAN.Nconsiderationamt as ncdslcondamt, ");
                ls_sql.AppendLine(" TBLCDSLSTAMPDUTYTRAN.Nstampduty as ncdslstamduty,TBLCDSLSTAMPDUTYTRAN.nstampdutyrate as Ncdslstampdutyrate ");


                // All joins are written in the where clause. History t joins its companion o on
                // ten key columns, the lookup tables join to t, and the bill and stamp duty tables
                // are optional sides of outer joins.
                ls_sql.AppendLine(" from TBLCDSLTRNHISTORYNEW  t,TBLCDSLCLMAST,tblcdsltrnhistoryothers o,TBLCDSLTRANTYPE, TBLCDSLISIN, TBLCDSLDPCLFEES,TBLCDSLOBLIGETORYBILL,TBLCDSLSTAMPDUTYTRAN ,tblcdslisinsectype  ");
                ls_sql.AppendLine(" where t.nfirmnumber = o.nfirmnumber                  ");

                ls_sql.AppendLine("  and t.dtransactiondate = o.dtransactiondate         ");
                ls_sql.AppendLine("  and t.cclientboid = o.cclientboid                   ");
                ls_sql.AppendLine("  and  (t.ctransactiontype) =  (o.ctransactiontype )        ");
                ls_sql.AppendLine("  and t.cisincode = o.cisincode                       ");
                ls_sql.AppendLine("  and t.ncdsltransactionno = o.ncdsltransactionno     ");
                // Both sides are padded to 13 characters with spaces, so ids that differ only in
                // trailing spaces still match; 'AB' and 'AB ' both become 'AB' followed by eleven
                // spaces.
                ls_sql.AppendLine("  and rpad(t.ccountersettlementid, 13, ' ') =  rpad(o.ccountersettlementid, 13, ' ')  ");
                ls_sql.AppendLine(" and t.ncdsltradeno = o.ncdsltradeno");
                ls_sql.AppendLine(" and  (t.ctransactionstatuscode) =  (o.ctransactionstatuscode) ");
                ls_sql.AppendLine(" and  (t.ctransactioncode) =  (o.ctransactioncode) ");
                ls_sql.AppendLine("  and   (t.ctransactiontype)= (TBLCDSLTRANTYPE.ctransactiontype) ");
                ls_sql.AppendLine("  and  t.cclientboid=TBLCDSLCLMAST.cclientboid ");
                ls_sql.AppendLine("  and  t.NFIRMNUMBER=TBLCDSLCLMAST.NFIRMNUMBER ");
                // Only history lines flagged 'Y' for inclusion are reported.
                ls_sql.AppendLine(" and t.cincludetransaction = 'Y'");
                ls_sql.AppendLine(" and t.cisincode = TBLCDSLISIN.cisincode");
                // The security type is optional, so an ISIN with no matching type still appears,
                // with a null description.
                ls_sql.AppendLine(" and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+)   ");
                // The fee code is an inner join, so a transaction whose fee code has no fee row is
                // left out.
                ls_sql.AppendLine(" and t.nfeescode = TBLCDSLDPCLFEES.nfeescode");
                // The bill is matched on the same ten keys that join t and o, all marked (+), so
                // transactions without a bill still appear with null bill columns.
                ls_sql.AppendLine(" and o.nfirmnumber = TBLCDSLOBLIGETORYBILL.nfirmnumber(+)");
                ls_sql.AppendLine(" and o.dtransactiondate = TBLCDSLOBLIGETORYBILL.dtransactiondate(+)");
                ls_sql.AppendLine(" and o.cclientboid = TBLCDSLOBLIGETORYBILL.cclientboid(+)");
                ls_sql.AppendLine(" and  (o.ctransactiontype) =  (TBLCDSLOBLIGETORYBILL.ctransactiontype(+))");
                ls_sql.AppendLine(" and o.cisincode = TBLCDSLOBLIGETORYBILL.cisincode(+)");
                ls_sql.AppendLine(" and o.ncdsltransactionno = TBLCDSLOBLIGETORYBILL.ncdsltransactionno(+)");
                // The (+) sits inside rpad on the bill side, which keeps the outer join while
                // padding both ids the same way as for t and o.
                ls_sql.AppendLine(" and rpad(o.ccountersettlementid, 13, ' ') =  rpad(TBLCDSLOBLIGETORYBILL.ccountersettlementid(+), 13, ' ')");
                ls_sql.AppendLine("  and o.ncdsltradeno = TBLCDSLOBLIGETORYBILL.ncdsltradeno(+)");
                ls_sql.AppendLine("  and  (o.ctransactionstatuscode) =   (TBLCDSLOBLIGETORYBILL.ctransactionstatuscode(+))  ");
                ls_sql.AppendLine("  and  (o.ctransactioncode) =  (TBLCDSLOBLIGETORYBILL.ctransactioncode(+)) ");
                // Firm and inclusive date range on the transaction date, in the same
                // day/month/year form as the pledge query.
                ls_sql.AppendFormat("  and t.nfirmnumber = {0} ", vFirmnumber);
                ls_sql.AppendFormat("  and t.dtransactiondate >= to_date('{0}', 'dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                ls_sql.AppendFormat("  and t.dtransactiondate <= to_date('{0}', 'dd/mm/yyyy')", vTodate.ToString("dd/MM/yyyy"));
                // The stamp duty transaction is outer-joined on five keys only (firm, client,
                // date, transaction number, ISIN), so a history line with no stamp duty row keeps
                // null stamp duty columns.
                ls_sql.AppendLine(" and t.NFIRMNUMBER = TBLCDSLSTAMPDUTYTRAN.NFIRMNUMBER(+)");
                ls_sql.AppendLine(" and t.cCLIENTBOID = TBLCDSLSTAMPDUTYTRAN.cCLIENTBOID(+)");
                ls_sql.AppendLine(" and t.dtransactiondate = TBLCDSLSTAMPDUTYTRAN.DTRANDATE(+)");
                ls_sql.AppendLine(" and t.NCDSLTRANSACTIONNO = TBLCDSLSTAMPDUTYTRAN.NCDSLTRANSACTIONNO(+)");
                ls_sql.AppendLine(" and t.CISINCODE = TBLCDSLSTAMPDUTYTRAN.CISINCODE(+)");
                // A blank branch code reports all branches of the firm.
                if (!string.IsNullOrWhiteSpace(vBranchCode))
                {
                    ls_sql.AppendFormat("  and TBLCDSLCLMAST.cbranchcode = '{0}' ", EscapeSqlText(vBranchCode));
                }
                // The order by must come last, so it is appended after any branch condition.
                ls_sql.AppendLine("   order by t.nfirmnumber,t.dtransactiondate, t.cclientboid, t.ncdsltransactionno ");


                // Set just before execution; the return below passes the table straight back.
                lcErrorMessage = "OK";

                return ExecuteDataTable(ls_sql.ToString());

              
            }
            catch (Exception ex)
            {
                // The error text is only the stack trace, prefixed with "Error : ".
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                // The query is added on a new line only when lbReturnError is true.
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " +  ls_sql.ToString();
                }

             
                // A bare throw rethrows with the original stack trace, so the caller receives the
                // exception and the filled lcErrorMessage together.
                throw;
            }

        }


        #endregion




    }
}
