/*
 * Builds one Oracle query that turns a single client's bill into line items, runs it and returns
 * the resulting table. BillMainZoom escapes every text argument with EscapeLiteral. It then
 * appends a per-firm flag subquery followed by thirteen UNION ALL branches: eleven read fixed tax,
 * cess, duty and round-off columns from the bill summary and tag them with codes 900 to 911, and
 * two sum transaction-history rows by fee code. Every branch joins the same flag subquery, so each
 * row carries the display flag. The query text is also written to the ref message on both success
 * and failure.
 */
using System;
using System.Text;
using System.Data;
namespace TelraVio
{
	/// <summary>
	/// MainReport inherits ValidateConnection, which supplies ExecuteDataTable. It holds no state
	/// of its own, so each call builds and runs its own query.
	/// </summary>
	public partial class MainReport : ValidateConnection
	{

		/// <summary>
		/// Returns one row per charge on the bill. Each row has the firm's ndpid, the caller's bill
		/// date and bill number echoed as text, a description, a fee code, nBillvalue, ncdslamt and
		/// the display flag. Date arguments must be dd/mm/yyyy text for to_date. Rows appear only
		/// when tblcdslmenudet has an entry for the operator and firm, because every branch joins
		/// that subquery.
		/// </summary>
		public DataTable BillMainZoom(int vFirmNumber, string vBillno, string vBillDate, string vFromDate, string vToDate, string vBoid, string vuser, ref string lcErrorMessage, bool lbReturnError = false)
		{
			StringBuilder stringBuilder = null;
			try
			{
				stringBuilder = new StringBuilder();
				// Escaping runs before any text is appended and reassigns the parameters. Every
				// later use, including the CLLVL test, therefore sees the escaped value.
				vBillno = EscapeLiteral(vBillno);
				vBillDate = EscapeLiteral(vBillDate);
				vFromDate = EscapeLiteral(vFromDate);
				vToDate = EscapeLiteral(vToDate);
				vBoid = EscapeLiteral(vBoid);
				vuser = EscapeLiteral(vuser);
				// The tbluser subquery collapses the operator's menu rows for the firm to a single
				// row by taking the largest cshowcdslchgsinbill. Without the grouping, several
				// menu rows would multiply every bill line.
				stringBuilder.AppendFormat(" with tbluser as (select tblcdslmenudet.nfirmnumber,max(tblcdslmenudet.cshowcdslchgsinbill) as cshowcdslchgsinbill from tblcdslmenudet ");
				// An operator of CLLVL is looked up as DPCDSL instead. Both sides are trimmed and
				// upper-cased, so ' dpcdsl ' and DPCDSL match the same rows.
				stringBuilder.AppendFormat(" where trim(upper(tblcdslmenudet.coperator))=trim(upper('{0}')) and tblcdslmenudet.nfirmnumber={1} ", vuser=="CLLVL" ? "DPCDSL" : vuser, vFirmNumber);
				stringBuilder.AppendFormat(" group by tblcdslmenudet.nfirmnumber) ");
				// dBillDate and nBillno are the caller's strings written as literals. They come
				// back as text exactly as passed, not as values read from the tables.
				stringBuilder.AppendFormat(" Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate, ", vBillDate);
				// Codes 900 to 904 tag the summary tax columns, and each takes its description
				// from cnewFeesdescription of the fee row with the same code. Summary rows always
				// report ncdslamt as 0.
				stringBuilder.AppendFormat(" '{0}' as nBillno, TBLCDSLDPCLFEES.cnewFeesdescription as cFeesdescription,900 as nFeescode,TBLCDSLBILLSUMMARY.nServicetax as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY,TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser  ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0}   And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber= '{2}' ", vFirmNumber, vBoid, vBillno);
				// A summary bill is included only when its whole transaction span lies inside the
				// requested range and both the bill amount and the tax column are positive. A bill
				// starting before vFromDate is left out even if it ends inside the range. The fee
				// table is joined only through the code filter, so two fee rows with code 900
				// would give two lines.
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And TBLCDSLBILLSUMMARY.nServicetax>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')  and TBLCDSLDPCLFEES.nFeescode=900   and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber  ", vFromDate, vToDate);
				// UNION ALL keeps duplicate rows. Every branch must list the same eight columns in
				// the same order, since Oracle takes the column names from the first branch.
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, TBLCDSLDPCLFEES.cnewFeesdescription as cFeesdescription,901 as nFeescode,TBLCDSLBILLSUMMARY.nServicetaxii as nBillvalue,0 as ncdslamt ,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY,TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.nServicetaxii>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')  and TBLCDSLDPCLFEES.nFeescode=901 and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber  and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, TBLCDSLDPCLFEES.cnewFeesdescription as cFeesdescription,902 as nFeescode,TBLCDSLBILLSUMMARY.nServicetaxiii as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY,TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.nServicetaxiii>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')  and TBLCDSLDPCLFEES.nFeescode=902 and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, TBLCDSLDPCLFEES.cnewFeesdescription as cFeesdescription,903 as nFeescode,TBLCDSLBILLSUMMARY.nServicetaxiV as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY,TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.nServicetaxiv>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')  and TBLCDSLDPCLFEES.nFeescode=903 and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber  and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, TBLCDSLDPCLFEES.cnewFeesdescription as cFeesdescription,904 as nFeescode,TBLCDSLBILLSUMMARY.nServicetaxV as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY,TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.nServicetaxV>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')  and TBLCDSLDPCLFEES.nFeescode=904 and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				// Codes 905 to 911 carry literal descriptions and do not read the fee table. They
				// appear whether or not the fee table has rows for these codes.
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, 'Cgst Tax' as cFeesdescription,905 as nFeescode,TBLCDSLBILLSUMMARY.ncgststax as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And TBLCDSLBILLSUMMARY.ncgststax>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')    and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, 'Sgst Tax' as cFeesdescription,906 as nFeescode,TBLCDSLBILLSUMMARY.nsgststax as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.nsgststax>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')    and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, 'Igst Tax' as cFeesdescription,907 as nFeescode,TBLCDSLBILLSUMMARY.nigststax as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.nigststax>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')    and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, 'Ugst Tax' as cFeesdescription,908 as nFeescode,TBLCDSLBILLSUMMARY.nugststax as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.nugststax>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')    and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, 'Kerala Flood Cess' as cFeesdescription,909 as nFeescode,TBLCDSLBILLSUMMARY.Nservicetaxkerala as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.Nservicetaxkerala>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')    and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, 'Stamp Duty ' as cFeesdescription,910 as nFeescode,TBLCDSLBILLSUMMARY.Nstampduty as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.Nstampduty>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')    and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno, 'Round Off ' as cFeesdescription,911 as nFeescode,TBLCDSLBILLSUMMARY.Ndiffchg as nBillvalue,0 as ncdslamt,tbluser.cshowcdslchgsinbill ", vBillDate, vBillno);
				stringBuilder.AppendFormat("From TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("Where TBLCDSLBILLSUMMARY.nFirmnumber = {0} And TBLCDSLBILLSUMMARY.cClientboid='{1}' and TBLCDSLBILLSUMMARY.cBillnumber='{2}' ", vFirmNumber, vBoid, vBillno);
				// Round off is the only summary line tested with <>0 rather than >0, so a negative
				// adjustment such as -0.40 is still listed.
				stringBuilder.AppendFormat("And TBLCDSLBILLSUMMARY.nBillamount>0 And  TBLCDSLBILLSUMMARY.Ndiffchg<>0 and TBLCDSLBILLSUMMARY.dStarttransactiondate >=to_date('{0}', 'dd/mm/yyyy')  And TBLCDSLBILLSUMMARY.dEndtransactiondate <=to_date('{1}', 'dd/mm/yyyy')    and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLBILLSUMMARY.nfirmnumber = tbluser.nfirmnumber ", vFromDate, vToDate);
				stringBuilder.AppendFormat(" Union All ");
				// This branch adds up transaction history for every fee code except 43, one row
				// per code. The outer join on the fee table keeps codes that have no fee row,
				// giving them a null description.
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno,TBLCDSLDPCLFEES.cFeesdescription,TBLCDSLTRNHISTORYNEW.nFeescode,", vBillDate, vBillno);
				// nBillValue uses the manual rate when it is set and nonzero, otherwise the
				// applied rate. For example, rows with manual 0 and applied 15, and with manual 20
				// and applied 15, sum to 15 + 20 = 35. ncdslamt totals ncdslcharges.
				stringBuilder.AppendFormat("sum(decode(nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0),0,nvl(TBLCDSLTRNHISTORYNEW.nrateapplied,0),nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0))) as nBillValue,sum(TBLCDSLTRNHISTORYNEW.ncdslcharges) as ncdslamt,tbluser.cshowcdslchgsinbill ");
				stringBuilder.AppendFormat("From TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW, TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("where TBLCDSLTRNHISTORYNEW.nFeescode=TBLCDSLDPCLFEES.nFeescode(+) ");
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.nbillnumber='{0}' And TBLCDSLTRNHISTORYNEW.nFirmnumber={1} ", vBillno, vFirmNumber);
				// In Oracle a null in either rate makes this sum null, so such a row fails the
				// test even when the other rate is positive. A row with both rates at 0 is dropped
				// as well.
				stringBuilder.AppendFormat("And (TBLCDSLTRNHISTORYNEW.nRateapplied + TBLCDSLTRNHISTORYNEW.nManualrate) > 0  ");
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.nfeescode<>43 ");
				// This filter is on each transaction's own date, inclusive at both ends. The
				// summary branches instead test the bill's start and end dates.
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.cClientboid='{0}' And TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy') ", vBoid, vFromDate);
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vToDate);
				stringBuilder.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfirmnumber = tbluser.nfirmnumber ");
				stringBuilder.AppendFormat("Group by TBLCDSLTRNHISTORYNEW.nBillnumber,TBLCDSLDPCLFEES.cfeesdescription,TBLCDSLTRNHISTORYNEW.nfeescode,TBLCDSLCOMPANY.ndpid ,tbluser.cshowcdslchgsinbill   ");
				stringBuilder.AppendFormat(" Union All ");
				// Fee code 43 is reported separately. Each distinct ccdsldescription gets its own
				// summed row, prefixed with 'Other Chg. - '.
				stringBuilder.AppendFormat("Select TBLCDSLCOMPANY.ndpid,'{0}' as dBillDate,'{1}' as nBillno,'Other Chg. - '||TBLCDSLTRNHISTORYNEW.ccdsldescription as cFeesdescription,TBLCDSLTRNHISTORYNEW.nFeescode,", vBillDate, vBillno);
				stringBuilder.AppendFormat("sum(decode(nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0),0,nvl(TBLCDSLTRNHISTORYNEW.nrateapplied,0),nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0))) as nBillValue,sum(TBLCDSLTRNHISTORYNEW.ncdslcharges) as ncdslamt,tbluser.cshowcdslchgsinbill ");
				stringBuilder.AppendFormat("From TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW, TBLCDSLDPCLFEES TBLCDSLDPCLFEES,TBLCDSLCOMPANY,tbluser ");
				stringBuilder.AppendFormat("where TBLCDSLTRNHISTORYNEW.nFeescode=TBLCDSLDPCLFEES.nFeescode(+) ");
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.nbillnumber='{0}' And TBLCDSLTRNHISTORYNEW.nFirmnumber={1} ", vBillno, vFirmNumber);
				stringBuilder.AppendFormat("And (TBLCDSLTRNHISTORYNEW.nRateapplied + TBLCDSLTRNHISTORYNEW.nManualrate) > 0  ");
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.nfeescode=43 ");
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.cClientboid='{0}' And TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy') ", vBoid, vFromDate);
				stringBuilder.AppendFormat("And TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vToDate);
				stringBuilder.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber   and TBLCDSLTRNHISTORYNEW.nfirmnumber = tbluser.nfirmnumber ");
				// The ORDER BY applies to the whole union. Since nbillno and dbilldate hold the
				// same literals on every row, rows end up ordered by fee code.
				stringBuilder.AppendFormat("Group by TBLCDSLTRNHISTORYNEW.nBillnumber,TBLCDSLDPCLFEES.cfeesdescription,TBLCDSLTRNHISTORYNEW.ccdsldescription,TBLCDSLTRNHISTORYNEW.nfeescode,TBLCDSLCOMPANY.ndpid,tbluser.cshowcdslchgsinbill order by  nbillno,dbilldate,nfeescode ");
				// On success the ref message holds OK, four spaces and the full query text. It is
				// written before the query runs.
				lcErrorMessage = "OK    " + stringBuilder.ToString();
				return ExecuteDataTable(stringBuilder.ToString());
			}
			catch (Exception ex)
			{
				// On failure the message holds the query and the stack trace. With lbReturnError
				// set, the query text is appended once more after a line break. The exception is
				// then rethrown, so callers get both the exception and the filled ref message.
				lcErrorMessage = "Error : Query : " + stringBuilder.ToString() + " " + ex.StackTrace.ToString();
				if (lbReturnError)
				{
					lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + stringBuilder.ToString();
				}
				throw;
			}
			finally
			{
				// Clearing the local only drops this method's reference to the builder. The query
				// text already sits in lcErrorMessage.
				stringBuilder = null;
			}
		}
	}
}
