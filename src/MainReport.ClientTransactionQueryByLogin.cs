/*
 * Builds the Oracle SQL text for a client transaction statement and returns it through five
 * caller-supplied StringBuilders; nothing is executed here. ClientTranstquery chooses one of three
 * shapes from vFormName. TranNew and TRANSTZoom produce a union of transaction branches and an
 * opening-balance branch, wrapped in joins to client, ledger and POA details. BILL produces a WITH
 * tranall query over transaction and charge rows, and TranMobile produces chained CTEs that end in
 * a running quantity balance. Each shape is spread across the builders so that the statement is
 * complete only when their texts are joined in parameter order, vAllTran1 first and vAllTran4
 * last; builders a shape does not use are left as passed. Caller condition strings are appended
 * verbatim at fixed points inside each branch.
 */
namespace TelraVio
{
	using Ionic.Zip;
	using Microsoft.Practices.EnterpriseLibrary.Data;
	using System;
	using System.Data.Common;
	using System.Linq;
	using System.Net.Mail;
	using System.Text;
	
	public partial class MainReport : TelraVio.ValidateConnection
	{
		#region Client Transaction Query
		
		/// <summary>
		/// Dates are placed inside to_date(..., 'dd/mm/yyyy') calls, so vStartBillDate and
		/// vEndBillDate must be day/month/year text; any other form only fails when Oracle runs the
		/// statement, not here. vfirmnumber is written as a bare number. vAllCond, vSqlisintrn,
		/// vSqlisinbo and vCondQuery are appended straight after an existing predicate, so each
		/// must be empty or begin with a connector such as and. The method returns nothing and
		/// appends to whatever the builders already hold.
		/// </summary>
		public void ClientTranstquery(
			System.Text.StringBuilder vAllTran1,
			System.Text.StringBuilder vAllTran2A,
			System.Text.StringBuilder vAllTran2B,
			System.Text.StringBuilder vAllTran3,
			System.Text.StringBuilder vAllTran4,
			bool vIspermenent,
			string vAllCond,
			string vCondQuery,
			string vDigitalBouncemailFile,
			int vfirmnumber,
			string vEndBillDate,
			string vStartBillDate,
			bool vAllHold,
			string vSqlisintrn,
			string vSqlisinbo,
			bool vPermenentaddr,
			string vFinancialyear,
			bool vIsFilteramt,
			double nFilteramt,
			string vBillFromDate,
			string vBillToDate,
			string vReportOutput,
			string vFormName,
			string vLoginName)
		{
			// Only the three values that end up inside quoted SQL literals pass through
			// EscapeLiteral here. The login name gets its own quote doubling in the TranMobile
			// block, and the condition strings are appended as received.
			vStartBillDate = EscapeLiteral(vStartBillDate);
			vEndBillDate = EscapeLiteral(vEndBillDate);
			vFinancialyear = EscapeLiteral(vFinancialyear);
			// Gate for the desktop report forms. A vFormName outside this list that is also not
			// TranMobile appends nothing to any builder.
			if ((vFormName == "TranNew" || vFormName == "BILL" || vFormName == "TRANSTZoom"))
			{
				// Only the BILL form keeps the caller's amount-filter setting; every other form
				// reaching this block has the flag cleared.
				if (vFormName != "BILL")
				{
					vIsFilteramt = false;
				}
				// Within the gate this runs for TranNew and TRANSTZoom. vAllTran1 receives the
				// outer column list and then the first inner branch of derived table a, which
				// vAllTran4 closes further down.
				if (vFormName == "TranNew" || vFormName == "TRANST" || vFormName == "TRANSTZoom")
				{
					// initcap rewrites each word with only its first letter in capitals, so a
					// stored upper-case name is displayed in title case.
					vAllTran1.AppendFormat(@" select initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname, initcap(TBLCDSLFAMILY.cfamilyname) as cfamilyname, ");
					
					vAllTran1.AppendFormat(@" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,  TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.CITPANNUMBER, ");
					
					// With vPermenentaddr set, every address column picks between the permanent
					// (CP-prefixed) and correspondence fields row by row. Without it, the
					// correspondence fields are used unconditionally.
					if (vPermenentaddr)
					{
						// In Oracle, trimming an all-space string yields null, and decode treats
						// null as matching the empty literal. A null or blank CPCLIENTADDRESS1
						// therefore selects the correspondence line, and any other value selects
						// the permanent line. The same key drives address2 and address3, so the
						// three lines always come from one source.
						vAllTran1.AppendFormat(@" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
						
						vAllTran1.AppendFormat(@" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
						
						vAllTran1.AppendFormat(@" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
						
						//Pincode
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,'')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,''))) ||', ') || 'Pin : ' ||trim( nvl(TBLCDSLCLDETAILS.CPclientpincode,''))) AS cclientcityPin, ");
						
						
						// City, state and country follow the same switch. An empty part is dropped
						// together with its trailing comma: state null and country X gives X,
						// while state S gives S, X.
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
						
						//State Country Pincode
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
						
						//CCLIENTPHONEFAXNO
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ')) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' ')) , decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
					}
					else
					{
						// Correspondence-only path. nvl with the empty literal hands back null in
						// Oracle, so these columns can still be null in the result.
						vAllTran1.AppendFormat("(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
						vAllTran1.AppendFormat("(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
						vAllTran1.AppendFormat("(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
						
						//Pincode
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
						
						
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
						//State Country Pincode
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
						
						//CCLIENTPHONEFAXNO
						vAllTran1.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
					}
					vAllTran1.AppendFormat("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");				
					// Holder names join suffix, title and the name parts with single spaces, and
					// only the outer ends are trimmed. An empty middle part therefore leaves two
					// spaces between the neighbouring words.
					vAllTran1.AppendFormat("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
					vAllTran1.AppendFormat("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
					                                                                                                
					// ccustomerstatus is a constant single space. The sub-status text comes from
					// the grouped substatus lookup as cCustomerSubStatus.
					vAllTran1.AppendFormat(" ' ' as ccustomerstatus, ");
					
					vAllTran1.AppendFormat("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
					
					// nbal comes from the ledger subquery tbltempled. A client with no row there
					// gets 0 through nvl.
					vAllTran1.AppendFormat("TBLCDSLDPSTATUS.cdpstatusdescription ,nvl(tbltempled.nbal,0) as nbal, ");
					// cClientPOA falls back to N when the POA subquery has no row for the client.
					// cguardianname is a constant space.
					vAllTran1.AppendFormat(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
					// translate swaps each comma for a semicolon, so 'a,b' becomes 'a;b'. A null
					// address comes back as a single space.
					vAllTran1.AppendFormat(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");

					vAllTran1.AppendFormat(" a.cclientboid,a.nfirmnumber, ");
					vAllTran1.AppendFormat(" a.dtransactiondate,a.CCOUNTERSETTLEMENTID, ");
					// Splits the movement into two columns. A C row of 100 gives nCrqty 100 and
					// nDrqty 0, a D row of 40 gives 0 and 40, and any other cdrcr gives 0 in both.
					vAllTran1.AppendFormat(" a.cdrcr,decode(a.cdrcr,'C',a.nquantity,0) as nCrqty,decode(a.cdrcr,'D',a.nquantity,0) as nDrqty, ");
					vAllTran1.AppendFormat(" a.nquantity,a.cisincode,  ");
					vAllTran1.AppendFormat(" a.cisinshortname,a.CCDSLDESCRIPTION, ");
					vAllTran1.AppendFormat(" a.NCDSLTRANSACTIONNO, ");
					vAllTran1.AppendFormat(" a.nflag ,a.ctransactiontypedata,a.ndrnnumber,a.mainflag, ");
					// cfreeorder makes Free sort ahead of every other bucket: Free becomes 1Free,
					// while Pledge becomes 2Pledge. The remaining buckets then sort alphabetically
					// behind the 2 prefix.
					vAllTran1.AppendFormat(" a.ctransactiontype , decode(a.ctransactiontype,'Free',1,2)||trim(a.ctransactiontype) as cfreeorder, ");
					// nBalqty is a constant 0; this statement computes no running balance, unlike
					// the TranMobile path. FROM ( opens derived table a, whose branches are spread
					// over vAllTran1, vAllTran2A, vAllTran2B and vAllTran4.
					vAllTran1.AppendFormat(" 0  AS nBalqty FROM ( ");

					// First branch of a: included transactions in the date range that pass the
					// form-specific type filter appended below.
					vAllTran1.AppendFormat(" Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");

					// cdtransactiondate carries the date as dd/mm/yyyy text, while
					// dtransactiondate stays a real date for sorting. The settlement id is
					// prefixed with chr(160).
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");

					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
					// sign(n - 1) is 1 only for n above 1. So 5 gives '5', while 1, 0, negatives
					// and null all give a single space.
					vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
					// nflag 2 and mainflag 2 mark ordinary transaction rows. Opening balances use
					// nflag 1 and BILL charge rows use mainflag 1, and the final ORDER BY relies
					// on both values.
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
					// Maps the raw type, numeric or mnemonic, onto the display buckets Demat,
					// Remat, Pledge, Lock-In or Free. Any value not listed, including null, falls
					// to Free.
					vAllTran1.AppendFormat(@"                    case                                           ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('6','DMT') then                ");
					vAllTran1.AppendFormat(@"       'Demat'                                                       ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('7','RMT') then                ");
					vAllTran1.AppendFormat(@"       'Remat'                                                       ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
					vAllTran1.AppendFormat(@"       'Pledge'                                                      ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('12','FFD') then               ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					// Corporate-action types are split further by transaction code: the two listed
					// code pairs become Lock-In, and everything else becomes Free.
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype ) in ('21','CAD', 'CAC') then               ");
					vAllTran1.AppendFormat(@"       (case                                                         ");
					vAllTran1.AppendFormat(@"      when (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      else                                                           ");
					vAllTran1.AppendFormat(@"       'Free'                                                        ");
					// A CASE takes its first matching WHEN. CAC appears in both lists, so it is
					// decided by the transaction-code test above and never reaches this
					// status-code test.
					vAllTran1.AppendFormat(@"  end) when trim(TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('22','ACD','CAC' ) then (case         ");
					vAllTran1.AppendFormat(@"     when trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
					vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
					vAllTran1.AppendFormat(@"     when trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
					vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
					vAllTran1.AppendFormat(@"     else                                                            ");
					vAllTran1.AppendFormat(@"      'Free'                                                         ");
					// Type 23 or LIR is Lock-In; the closing else sends every other value to Free.
					vAllTran1.AppendFormat(@" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype  ");
					
					vAllTran1.AppendFormat(" From   TBLCDSLTRNHISTORYNEW, ");
					vAllTran1.AppendFormat(" TBLCDSLISIN,TBLCDSLDPCLFEES,  TBLCDSLCLMAST ,TBLCDSLCLBACKOFFDETAILS ");
					// The (+) makes TBLCDSLDPCLFEES the optional side, so a transaction with no
					// matching fee code still appears with a null cFeesDescription. The client
					// master and back-office rows are required.
					vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
					
					// The range is inclusive at both ends. to_date with this mask gives midnight,
					// so if dtransactiondate holds a time of day, a row later than midnight on the
					// end date is outside the range.
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
					// Only rows flagged Y in CINCLUDETRANSACTION are read; every transaction
					// branch repeats this test.
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");

					// vAllCond is repeated in every branch and again at the outer level. It must
					// therefore use only columns that resolve in each FROM list, such as
					// TBLCDSLCLMAST and TBLCDSLCLBACKOFFDETAILS, which all of them join.
					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran1.AppendFormat("{0}", vAllCond);
					}
					// Keeps rows whose type dpcdsl.valnum rates as non-negative (a null result
					// counts as 0) and that does not start with a minus sign. It also keeps the
					// two explicit negative types -99 and -1.
					if (vFormName == "TRANST" || vFormName == "TranNew")
					{
						vAllTran1.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1' )    ");
						
						// Rows with ccatype -99 are dropped. A null ccatype is read as a space and
						// passes.
						vAllTran1.AppendFormat(" and nvl(trim(TBLCDSLTRNHISTORYNEW.ccatype),' ')<>'-99'   ");
						// These comparisons have no nvl. A row whose trimmed status code or
						// transaction code is null makes the test unknown and is dropped, along
						// with rows carrying the two listed codes.
						vAllTran1.AppendFormat(" and (trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONSTATUSCODE)<>'PAPCPO' and trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONCODE)<>'PPOTPA' )  ");

						// vSqlisintrn goes into each transaction branch, while the holding branch
						// takes vSqlisinbo instead.
						vAllTran1.AppendFormat("{0}", vSqlisintrn);
					}
					// TRANSTZoom keeps type -1, plus eligible non-negative types other than 6/DMT
					// and type -99, the latter two rechecked for cincludetransaction Y. Zoom also
					// gets no opening-balance branch further down.
					if (vFormName == "TRANSTZoom")
					{
						vAllTran1.AppendFormat(" and ( (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-1' or ");
						vAllTran1.AppendFormat("((((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype) not in ('6','DMT')) or ");
						vAllTran1.AppendFormat(" (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-99') and TBLCDSLTRNHISTORYNEW.cincludetransaction = 'Y')) ");
						
						vAllTran1.AppendFormat(" and nvl( (TBLCDSLTRNHISTORYNEW.ccatype),' ')<>'-99'   ");
						vAllTran1.AppendFormat(" and (trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONSTATUSCODE)<>'PAPCPO' and trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONCODE)<>'PPOTPA' )  ");
						vAllTran1.AppendFormat("{0}", vSqlisintrn);

					}
					// Second branch: fee code 38 rows, labelled Demat. It starts with union all,
					// so it only parses after the first branch held in vAllTran1.
					vAllTran2A.AppendFormat("  union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
					vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
					vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
					vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
					vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname, ");
					// Oracle treats null as empty in concatenation. Description ABC with DRN 123
					// gives 'ABC DRN : 123', and a null DRN leaves 'ABC DRN : '.
					vAllTran2A.AppendFormat(" trim(TBLCDSLTRNHISTORYNEW.ccdsldescription) || ' DRN : ' || to_char(TBLCDSLTRNHISTORYNEW.ndrnnumber) as CCDSLDESCRIPTION, ");
					vAllTran2A.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
					
					vAllTran2A.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
					vAllTran2A.AppendFormat(" 'Demat' as ctransactiontype  ");
					
					vAllTran2A.AppendFormat(" From  TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES, TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS ", vDigitalBouncemailFile);
					vAllTran2A.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
					vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");					
					vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
					vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
					vAllTran2A.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");		
					
					// Uses valnum > 0 rather than >= 0, so types rated 0 or null are excluded, and
					// type -10 is excluded explicitly.
					vAllTran2A.AppendFormat(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) > 0 and (TBLCDSLTRNHISTORYNEW.nfeescode = 38) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype) <> '-10')");			

					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran2A.AppendFormat("{0}", vAllCond);
					}
					vAllTran2A.AppendFormat("{0}", vSqlisintrn);

					// Third branch: fee code 27 rows with the same shape as the second branch.
					// cdrcr is forced to C, so each row lands in nCrqty whatever its stored
					// direction, and the description reads ' Transfered DRN : '.
					vAllTran2B.AppendFormat("  union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
					vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
					vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,'C' as cdrcr, ");
					vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
					vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname, ");
					vAllTran2B.AppendFormat("  trim(TBLCDSLTRNHISTORYNEW.ccdsldescription) || ' Transfered DRN : ' || to_char(TBLCDSLTRNHISTORYNEW.ndrnnumber) as CCDSLDESCRIPTION, ");
					vAllTran2B.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
					
					vAllTran2B.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
					vAllTran2B.AppendFormat(" 'Demat' as ctransactiontype  ");					
					
					vAllTran2B.AppendFormat(" From   TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES, TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS  ");
					
					vAllTran2B.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");					
					vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");					
					
					vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
					vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
					vAllTran2B.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
					
					vAllTran2B.AppendFormat(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) > 0 and (TBLCDSLTRNHISTORYNEW.nfeescode = 27) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype) <> '-10' )");
					
					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran2B.AppendFormat("{0}", vAllCond);
					}
					vAllTran2B.AppendFormat("{0}", vSqlisintrn);
					// TranNew gets opening balances; TRANSTZoom does not. In both cases the
					// closing ') a' below still runs, so the derived table is complete either way.
					if (vFormName != "TRANSTZoom")
					{
						vAllTran4.AppendFormat(" union all Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
						// Each opening row is dated on the start date, with bill number 0 and
						// direction C. Its date string is written both as a to_date value and as
						// the cdtransactiondate text.
						vAllTran4.AppendFormat(" 0 as nbillnumber,to_date('{0}', 'dd/mm/yyyy')  as dtransactiondate ,'{0}' as cdtransactiondate,' ' AS CCOUNTERSETTLEMENTID, ", vStartBillDate);
						vAllTran4.AppendFormat(" 'N' as ctransactionbilled,'C' as cdrcr, ");
						vAllTran4.AppendFormat(" TBLCDSLBOHOLDINGNEW.nholdingqty as nquantity,TBLCDSLBOHOLDINGNEW.cisincode as cisincode, ");
						vAllTran4.AppendFormat(" 0 as nrateapplied,0 as nmanualrate,0 as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,'Opening Balance' as CCDSLDESCRIPTION, ");
						vAllTran4.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
						// nflag 1 sorts opening rows ahead of nflag 2 transactions dated on the
						// same start day. ctransactiontypedata is the text '0'.
						vAllTran4.AppendFormat(" 0 as nfeescode,'Opening Balance' as cFeesDescription,1 as nflag,'0' as ctransactiontypedata ,0  as ndrnnumber,2 as mainflag, ");

						// Holding types map to buckets: 10 or 11 Demat, 6 or 8 Remat, 3 Pledge, 2
						// Lock-In, and any other value Free.
						vAllTran4.AppendFormat(" case when TBLCDSLBOHOLDINGNEW.nholdingtype =10 then 'Demat' when TBLCDSLBOHOLDINGNEW.nholdingtype =11 then 'Demat' when TBLCDSLBOHOLDINGNEW.nholdingtype = 6 then 'Remat' when TBLCDSLBOHOLDINGNEW.nholdingtype = 8 then 'Remat' when TBLCDSLBOHOLDINGNEW.nholdingtype =3 then 'Pledge' when TBLCDSLBOHOLDINGNEW.nholdingtype = 2 then'Lock-In' else 'Free' end  as ctransactiontype  ");

						vAllTran4.AppendFormat(" From  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN, TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS   ");
						vAllTran4.AppendFormat(" where TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLBOHOLDINGNEW.nfirmnumber= {0}   ", vfirmnumber);
						vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid   ");
						vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
						// Zero and negative holdings are left out.
						vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingqty >0   ");
						// Picks the latest dholdingdate for this firm strictly before the start
						// date. With no earlier snapshot, max returns null and nvl substitutes the
						// start date, so only holdings stamped exactly on that date can match.
						vAllTran4.AppendFormat(" AND TBLCDSLBOHOLDINGNEW.dholdingdate= (select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy'))  from TBLCDSLCLHOLDINGDATESNEW ", vStartBillDate);
						vAllTran4.AppendFormat(" where dholdingdate<to_date('{0}', 'dd/mm/yyyy') and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=  {1}  ) ", vStartBillDate, vfirmnumber);
						// When vAllHold is false, opening balances are kept only for ISINs the
						// client moved during the period in an included transaction. When it is
						// true, every positive holding is listed, even with no activity.
						if (!vAllHold)
						{
							vAllTran4.AppendFormat("  and TBLCDSLBOHOLDINGNEW.CISINCODE IN   (select TBLCDSLTRNHISTORYNEW.cisincode from   TBLCDSLTRNHISTORYNEW  where TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.CCLIENTBOID  ", vfirmnumber);
							vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLTRNHISTORYNEW.nfirmnumber ");
							vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLTRNHISTORYNEW.cisincode ");
							vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
							vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=  to_date('{0}', 'dd/mm/yyyy') ", vStartBillDate);
							vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') )   ", vEndBillDate);
						}
						
						if (!String.IsNullOrWhiteSpace(vAllCond))
						{
							vAllTran4.AppendFormat("{0}", vAllCond);
						}
						// Holding-branch filter text, appended after vAllCond so it lands inside
						// this branch of a.
						vAllTran4.AppendFormat("{0}", vSqlisinbo);
					}
					// Closes derived table a and starts the outer FROM list.
					// vDigitalBouncemailFile is placed between two table names, so it must be
					// empty or text ending in a comma.
					vAllTran4.AppendFormat( " ) a, ");
					vAllTran4.AppendFormat("    TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST, "  ,vDigitalBouncemailFile);
					vAllTran4.AppendFormat(" TBLCDSLCLDETAILS,  ");
					
					vAllTran4.AppendFormat(" tblcdslbrmast,TBLCDSLFAMILY,  ");

					// Grouping by sub-status code with max(ccustomerstatus) leaves one row per
					// code, so the outer join cannot multiply client rows.
					vAllTran4.AppendFormat(" TBLCDSLCUSTSTHOLDER,    (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY, ");
					
					// Net ledger balance per account: sum of debit minus credit. Debits 500 and
					// credits 200 give nbal 300.
					vAllTran4.AppendFormat(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
					vAllTran4.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vfirmnumber);
					// vEndBillDate is a string, so the dd/MM/yyyy format item has no effect and
					// the escaped text is inserted as given.
					vAllTran4.AppendFormat("  And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vEndBillDate);
					// Only entries of the given financial year dated up to the end date are
					// summed.
					vAllTran4.AppendFormat("  And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode   ", vFinancialyear);
					
					// Screen output keeps every account. Other outputs add HAVING, so only
					// positive net debit balances survive. An account summing to 0 or less then
					// has no tbltempled row, and the outer join reports its nbal as 0.
					if ((vReportOutput == "Screen"))
					{
						vAllTran4.AppendFormat(" )  tbltempled, ");
					}
					else
					{
						vAllTran4.AppendFormat(" having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt)>0)  tbltempled, ");
					}
					
					
					// One row per client. max over the decode gives Y when at least one POA holder
					// row joined and N when none did.
					vAllTran4.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
					vAllTran4.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
					vAllTran4.AppendFormat(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
					vAllTran4.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
					// A firm number of 0 or below leaves the POA subquery unrestricted by firm;
					// the outer join still matches on firm.
					if (vfirmnumber > 0)
					{
						vAllTran4.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vfirmnumber);
					}
					// cholder(+) keeps the holder filter inside the outer join. Cpoastatus has no
					// (+), so it is applied after the join: a client with no POA row has a null
					// Cpoastatus, drops out of tbltemp, and is reported as N by the outer nvl.
					vAllTran4.AppendFormat(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
					vAllTran4.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
					vAllTran4.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
					// Client master, back-office, details, branch, family and DP status rows are
					// required. Holder, substatus, category, ledger and POA lookups are optional
					// through (+).
					vAllTran4.AppendFormat(" where a.cclientboid=TBLCDSLCLMAST.cclientboid ");
					vAllTran4.AppendFormat("and a.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
					vAllTran4.AppendFormat("and a.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber  ");
					vAllTran4.AppendFormat("and a.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid  ");
					vAllTran4.AppendFormat("and a.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber  ");
					vAllTran4.AppendFormat("and a.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
					vAllTran4.AppendFormat("and a.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
					vAllTran4.AppendFormat("and a.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
					vAllTran4.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
					vAllTran4.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
					vAllTran4.AppendFormat("and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
					vAllTran4.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
					vAllTran4.AppendLine (" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
					
					vAllTran4.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
					vAllTran4.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
					vAllTran4.AppendFormat("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
					vAllTran4.AppendFormat("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
					vAllTran4.AppendFormat("and a.nfirmnumber = tbltempled.nfirmnumber(+) ");
					vAllTran4.AppendFormat("and a.cclientboid = tbltempled.caccountcode(+) ");
					vAllTran4.AppendFormat("and a.nfirmnumber = tbltemp.nfirmnumber(+) ");
					vAllTran4.AppendFormat("and a.cclientboid = tbltemp.cclientboid(+) ");
					
					if (vIspermenent)
					{
						vAllTran4.AppendFormat(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
					}
					//email
					if (vReportOutput == "Digital")
					{
						// Digital output keeps only clients whose email address is non-null and
						// not all spaces.
						vAllTran4.AppendFormat(" and (TBLCDSLCLDETAILS.CEMAILADDRESS is not null and length(trim(TBLCDSLCLDETAILS.CEMAILADDRESS)) > 0) ");
					}
					// Restricts the outer rows to the firm and repeats vAllCond against the outer
					// tables.
					vAllTran4.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber= {0} ", vfirmnumber);
					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran4.AppendFormat("{0}", vAllCond);
					}
					// Ordering: firm and client first, then mainflag, ISIN name and code, Free
					// ahead of other buckets through cfreeorder, then date. Opening rows come
					// before transactions through nflag, and C before D on ties.
					vAllTran4.AppendFormat(" order by a.nfirmnumber,a.cclientboid,mainflag,cisinshortname,cisincode,cfreeorder,ctransactiontype,dtransactiondate ,nflag,cdrcr ");

					
				}
				
				
				
				
				// BILL writes into vAllTran1, vAllTran3 and vAllTran4 only; vAllTran2A and
				// vAllTran2B receive nothing from this block.
				if (vFormName == "BILL")
				{

					vAllTran1.AppendFormat(@" /* tran all */ ");
					// The tranall CTE reads the firm's included transactions in the range once.
					// Each later branch aliases it back to TBLCDSLTRNHISTORYNEW so the column
					// references still read as before. The CTE exposes the type as
					// ctransactiontypedata, which is why the BILL branches test that column.
					vAllTran1.AppendFormat(@" with tranall as ( select  TBLCDSLTRNHISTORYNEW.cclientboid,TBLCDSLTRNHISTORYNEW.nfirmnumber, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.dtransactiondate,TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.cdrcr,nvl(TBLCDSLTRNHISTORYNEW.nquantity,0) as nquantity, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.cisincode,  ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO,TBLCDSLTRNHISTORYNEW.nfeescode, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,  ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ndrnnumber,TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionstatuscode,TBLCDSLTRNHISTORYNEW.ctransactioncode, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ncdslrateapplicable,TBLCDSLTRNHISTORYNEW.nmanualrate, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.NRATEAPPLIED, TBLCDSLTRNHISTORYNEW.ctransactionbilled, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber,TBLCDSLTRNHISTORYNEW.creasonfortrade,TBLCDSLTRNHISTORYNEW.ccatype ");
					vAllTran1.AppendFormat("  from TBLCDSLTRNHISTORYNEW where TBLCDSLTRNHISTORYNEW.nfirmnumber={0} ", vfirmnumber);
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y'  ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0}', 'dd/mm/yyyy')  ", vStartBillDate);
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
					vAllTran1.AppendFormat(" )  ");
					// The BILL outer select takes columns from a only. It makes no client detail,
					// ledger or POA joins and has no nBalqty column.
					vAllTran1.AppendFormat(" Select a.cclientboid,a.nfirmnumber, ");
					vAllTran1.AppendFormat(" a.nbillnumber as nbillnumber,a.dtransactiondate,a.cdtransactiondate ,a.CCOUNTERSETTLEMENTID, ");
					vAllTran1.AppendFormat(" a.ctransactionbilled,a.cdrcr, ");
					vAllTran1.AppendFormat(" a.nquantity,a.cisincode,a.nrateapplied, ");
					vAllTran1.AppendFormat(" a.nmanualrate,a.NCDSLRATEAPPLICABLE ,a.cisinshortname,a.CCDSLDESCRIPTION, ");
					vAllTran1.AppendFormat(" a.NCDSLTRANSACTIONNO, ");
					vAllTran1.AppendFormat(" a.nfeescode,a.cFeesDescription,a.nflag ,a.ctransactiontypedata,a.ndrnnumber,a.mainflag, ");
					vAllTran1.AppendFormat(" a.ctransactiontype,decode(a.ctransactiontype,'Free',1,2)||trim(a.ctransactiontype) as cfreeorder from ( ");
					vAllTran1.AppendFormat(" Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
					vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontypedata as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
					vAllTran1.AppendFormat(@"                    case                                           ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('6','DMT') then                ");
					vAllTran1.AppendFormat(@"       'Demat'                                                       ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('7','RMT') then                ");
					vAllTran1.AppendFormat(@"       'Remat'                                                       ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
					vAllTran1.AppendFormat(@"       'Pledge'                                                      ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('12','FFD') then               ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata ) in ('21','CAD', 'CAC') then               ");
					vAllTran1.AppendFormat(@"       (case                                                         ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('2262','DLIB') then             ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('2212','LINBC') then             ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      else                                                           ");
					vAllTran1.AppendFormat(@"       'Free'                                                        ");
					vAllTran1.AppendFormat(@"  end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('22','ACD','CAC' ) then (case         ");
					vAllTran1.AppendFormat(@"     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
					vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
					vAllTran1.AppendFormat(@"     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
					vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
					vAllTran1.AppendFormat(@"     else                                                            ");
					vAllTran1.AppendFormat(@"      'Free'                                                         ");
					vAllTran1.AppendFormat(@" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype  ");
					// First BILL branch: rows on the literal ISIN 'XXXXXXXXXXXX' outside the
					// listed fee codes. vDigitalBouncemailFile sits before TBLCDSLCLMAST here as
					// well.
					vAllTran1.AppendFormat(" From  tranall TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST  ", vDigitalBouncemailFile);
					vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
					
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
					// The listed fee codes are kept out of both transaction branches; the charge
					// branch in vAllTran3 selects exactly these codes.
					vAllTran1.AppendFormat(" and (TBLCDSLTRNHISTORYNEW.nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75))    ");

					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode = 'XXXXXXXXXXXX' ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
					
					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran1.AppendFormat("{0}", vAllCond);
					}
					// Second branch: every other ISIN under the same fee-code exclusion, plus the
					// ccatype and status-code filters that the first branch does not apply.
					vAllTran1.AppendFormat(" union all ");
					vAllTran1.AppendFormat(" Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
					// Fee codes 32, 41, 58 and 61 keep their rows but report quantity 0, so they
					// appear without affecting the quantity columns.
					vAllTran1.AppendFormat(" case when TBLCDSLTRNHISTORYNEW.nfeescode in (32,41,58,61) then 0 else  TBLCDSLTRNHISTORYNEW.nquantity end as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
					vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
					vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontypedata as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
					// Those four fee codes are labelled Demat, Remat, Destat and Restat before the
					// usual type-to-bucket mapping is tried.
					vAllTran1.AppendFormat(" case when TBLCDSLTRNHISTORYNEW.nfeescode = 32 then 'Demat' when   TBLCDSLTRNHISTORYNEW.nfeescode = 41 then 'Remat' when  TBLCDSLTRNHISTORYNEW.nfeescode = 58 then  'Destat' ");
					vAllTran1.AppendFormat(" when  TBLCDSLTRNHISTORYNEW.nfeescode = 61 then 'Restat' else  ");
					vAllTran1.AppendFormat(@"                    case                                           ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('6','DMT') then                ");
					vAllTran1.AppendFormat(@"       'Demat'                                                       ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('7','RMT') then                ");
					vAllTran1.AppendFormat(@"       'Remat'                                                       ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
					vAllTran1.AppendFormat(@"       'Pledge'                                                      ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('12','FFD') then               ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata ) in ('21','CAD', 'CAC') then               ");
					vAllTran1.AppendFormat(@"       (case                                                         ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
					vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
					vAllTran1.AppendFormat(@"      else                                                           ");
					vAllTran1.AppendFormat(@"       'Free'                                                        ");
					vAllTran1.AppendFormat(@"  end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('22','ACD','CAC' ) then (case         ");
					vAllTran1.AppendFormat(@"     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
					vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
					vAllTran1.AppendFormat(@"     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
					vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
					vAllTran1.AppendFormat(@"     else                                                            ");
					vAllTran1.AppendFormat(@"      'Free'                                                         ");
					vAllTran1.AppendFormat(@" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontypedata) in ('23','LIR') then 'Lock-In' else 'Free' end  end as ctransactiontype  ");
					vAllTran1.AppendFormat(" From ");
					vAllTran1.AppendFormat(" tranall TBLCDSLTRNHISTORYNEW, ");
					vAllTran1.AppendFormat(" TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST ",vDigitalBouncemailFile);
					
					vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
					
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
					vAllTran1.AppendFormat(" and (TBLCDSLTRNHISTORYNEW.nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75))    ");
					vAllTran1.AppendFormat(" and nvl(trim(TBLCDSLTRNHISTORYNEW.ccatype),' ')<>'-99'   ");
					vAllTran1.AppendFormat(" and (trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONSTATUSCODE)<>'PAPCPO' and trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONCODE)<>'PPOTPA' )  ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode != 'XXXXXXXXXXXX' ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran1.AppendFormat("{0}", vAllCond);
					}					
					// Charge branch: the listed fee codes plus 93 and 94, each typed Free.
					vAllTran3.AppendFormat(" union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
					vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
					vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
					// Fee codes 93 and 94 are regrouped under the literal ISIN with a two-space
					// short name, and the real ISIN moves into the description: description ABC on
					// ISIN Q becomes 'ABC For Q'.
					vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,case when TBLCDSLTRNHISTORYNEW.nfeescode in (93,94) then 'XXXXXXXXXXXX' else TBLCDSLTRNHISTORYNEW.cisincode end as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied,TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,case when TBLCDSLTRNHISTORYNEW.nfeescode in (93,94) then '  ' else TBLCDSLISIN.cisinshortname end as cisinshortname,case when TBLCDSLTRNHISTORYNEW.nfeescode in (93,94) then trim(TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION)||' For '||TBLCDSLTRNHISTORYNEW.cisincode else TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION end  as CCDSLDESCRIPTION, ");
					vAllTran3.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
					// mainflag 1 puts these charge rows ahead of every mainflag 2 row for the same
					// client in the final ordering.
					vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag, TBLCDSLTRNHISTORYNEW.ctransactiontypedata  as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,1 as mainflag, ");
					vAllTran3.AppendFormat(" 'Free' as ctransactiontype  ");
					
					// TBLCDSLBILLSUMMARY is an inner join, so a charge row needs a bill summary
					// row for the same client and bill.
					vAllTran3.AppendFormat(" FROM tranall TBLCDSLTRNHISTORYNEW, TBLCDSLISIN,TBLCDSLDPCLFEES,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST,TBLCDSLBILLSUMMARY ", vDigitalBouncemailFile);
					vAllTran3.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)   ");
					
					// cbillnumber is converted with to_number, so it must hold numeric text for
					// the comparison to evaluate.
					vAllTran3.AppendFormat(" and TBLCDSLBILLSUMMARY.cclientboid=TBLCDSLTRNHISTORYNEW.cclientboid and TBLCDSLBILLSUMMARY.nfirmnumber=TBLCDSLTRNHISTORYNEW.nfirmnumber and to_number(TBLCDSLBILLSUMMARY.cbillnumber)=TBLCDSLTRNHISTORYNEW.nbillnumber   ");
					
					vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber= {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=   to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
					vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
					vAllTran3.AppendFormat(" and ( TBLCDSLTRNHISTORYNEW.nfeescode in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75)  ");
					vAllTran3.AppendFormat("  OR   TBLCDSLTRNHISTORYNEW.nfeescode in (93,94) )  ");
					// Only charges with a positive combined rate are listed, with nulls counted as
					// 0. NRATEAPPLIED null with nmanualrate 5 gives 5 and is kept; both null or
					// both 0 drops the row.
					vAllTran3.AppendFormat(" and (nvl(TBLCDSLTRNHISTORYNEW.NRATEAPPLIED,0)+nvl(TBLCDSLTRNHISTORYNEW.nmanualrate,0))>0 ");
					vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
					// This predicate is true for every non-null description and unknown for null,
					// so rows with a null ccdsldescription drop out.
					vAllTran3.AppendFormat(" and (ccdsldescription != 'CDSL AMC FOR CORPORATE CLIENT' or ccdsldescription = 'CDSL AMC FOR CORPORATE CLIENT') ");
					vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
					
					// Charges are listed only for clients with at least one transaction in the
					// range outside the listed fee codes. The subquery reads the base table, not
					// tranall, and correlates on the outer TBLCDSLCLMAST.
					vAllTran3.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW where ");
					vAllTran3.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
					vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid ");
					vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} ", vfirmnumber);
					
					vAllTran3.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0}', 'dd/mm/yyyy') and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{1}', 'dd/mm/yyyy') ", vStartBillDate, vEndBillDate);					
					vAllTran3.AppendFormat(" and (nfeescode not in (1,2,40,48,55,62,63,64,65,66,67,68,69,70,71,72,73,74,75) ) ");
					
					
					// vCondQuery lands inside the EXISTS before its closing parenthesis. It
					// therefore narrows the correlated subquery, not the charge rows themselves.
					if (!String.IsNullOrWhiteSpace(vCondQuery))
					{
						vAllTran3.AppendFormat("{0}", vCondQuery);
					}
					vAllTran3.AppendFormat(" ) ");
					// vAllCond is applied to the charge rows after the EXISTS closes.
					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran3.AppendFormat("{0}", vAllCond);
					}

					// BILL opening balances, built like the desktop branch but always included,
					// whatever the form.
					vAllTran4.AppendFormat(" union all Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
					vAllTran4.AppendFormat(" 0 as nbillnumber,to_date('{0}', 'dd/mm/yyyy')  as dtransactiondate ,'{0}' as cdtransactiondate,' ' AS CCOUNTERSETTLEMENTID, ", vStartBillDate);
					vAllTran4.AppendFormat(" 'N' as ctransactionbilled,'C' as cdrcr, ");
					vAllTran4.AppendFormat(" TBLCDSLBOHOLDINGNEW.nholdingqty as nquantity,TBLCDSLBOHOLDINGNEW.cisincode as cisincode, ");
					vAllTran4.AppendFormat(" 0 as nrateapplied,0 as nmanualrate,0 as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,'Opening Balance' as CCDSLDESCRIPTION, ");
					vAllTran4.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
					vAllTran4.AppendFormat(" 0 as nfeescode,'Opening Balance' as cFeesDescription,1 as nflag,'0' as ctransactiontypedata ,0  as ndrnnumber,2 as mainflag, ");
					
					// decode gives the same mapping as the CASE used elsewhere: 10 or 11 Demat, 6
					// or 8 Remat, 3 Pledge, 2 Lock-In, and anything else Free.
					vAllTran4.AppendFormat(" decode(TBLCDSLBOHOLDINGNEW.nholdingtype,10,'Demat',11,'Demat',6,'Remat',8,'Remat',3,'Pledge',2,'Lock-In','Free') as ctransactiontype  ");
					
					vAllTran4.AppendFormat(" From  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN,TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST  ", vDigitalBouncemailFile);
					vAllTran4.AppendFormat(" where TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLBOHOLDINGNEW.nfirmnumber= {0}   ", vfirmnumber);										
					vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
					vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid   ");
					vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingqty >0   ");
					// Same snapshot choice as the desktop path: the latest holding date before the
					// start date, or the start date itself when none exists.
					vAllTran4.AppendFormat(" AND TBLCDSLBOHOLDINGNEW.dholdingdate= (select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy'))  from TBLCDSLCLHOLDINGDATESNEW ", vStartBillDate);
					vAllTran4.AppendFormat(" where dholdingdate<to_date('{0}', 'dd/mm/yyyy') and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=  {1}  ) ", vStartBillDate, vfirmnumber);
					
					if (!String.IsNullOrWhiteSpace(vAllCond))
					{
						vAllTran4.AppendFormat("{0}", vAllCond);
					}
					
					if (!vAllHold)
					{
						// The subquery reads tranall, which is already limited to included rows in
						// the range, so its repeated conditions narrow nothing further.
						vAllTran4.AppendFormat("  and TBLCDSLBOHOLDINGNEW.CISINCODE IN   (select TBLCDSLTRNHISTORYNEW.cisincode from tranall TBLCDSLTRNHISTORYNEW  where TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.CCLIENTBOID  ", vfirmnumber);
						vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber ");
						vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLBOHOLDINGNEW.cisincode ");
						vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
						vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=  to_date('{0}', 'dd/mm/yyyy') ", vStartBillDate);
						vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') )   ", vEndBillDate);
					}
					vAllTran4.AppendFormat("{0}", vSqlisinbo);
					// Closes a and orders the rows. There is no firm key at the front because
					// every branch is restricted to vfirmnumber.
					vAllTran4.AppendFormat(" ) a order by cclientboid,mainflag,cisinshortname,cisincode,cfreeorder,ctransactiontype,dtransactiondate ,nflag,cdrcr ");
					
				}
			}
			// For mobile application through api
			if (vFormName == "TranMobile")
			{
				// Showdetails aggregates without GROUP BY, so it returns exactly one row. That row
				// is null-filled when no menu entry matches the login.
				vAllTran1.AppendFormat(" with Showdetails as (select min(TBLCDSLMENUDET.nfirmnumber) as nfirmnumber, min(TBLCDSLMENUDET.cisdisablemask) as cisdisablemask from TBLCDSLMENUDET ");
				// The login is upper-cased, trimmed and has single quotes doubled before use.
				// Comparing against upper(coperator) makes the match case-insensitive, but
				// coperator itself is not trimmed.
				vAllTran1.AppendFormat(" where TBLCDSLMENUDET.nfirmnumber= {0} and  (upper(TBLCDSLMENUDET.coperator))= (upper('{1}'))), ", vfirmnumber, vLoginName.ToUpper().Trim().Replace("'", "''"));
				// tbltran holds all four branches in vAllTran1: transactions, fee code 38, fee
				// code 27 and opening balances.
				vAllTran1.AppendFormat(" tbltran as ");
				vAllTran1.AppendFormat(" ( Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
				vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
				vAllTran1.AppendFormat(@"                    case                                           ");
				vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('6','DMT') then                ");
				vAllTran1.AppendFormat(@"       'Demat'                                                       ");
				vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('7','RMT') then                ");
				vAllTran1.AppendFormat(@"       'Remat'                                                       ");
				vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
				vAllTran1.AppendFormat(@"       'Pledge'                                                      ");
				vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('12','FFD') then               ");
				vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
				vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype ) in ('21','CAD', 'CAC') then               ");
				vAllTran1.AppendFormat(@"       (case                                                         ");
				vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
				vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
				vAllTran1.AppendFormat(@"      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
				vAllTran1.AppendFormat(@"       'Lock-In'                                                     ");
				vAllTran1.AppendFormat(@"      else                                                           ");
				vAllTran1.AppendFormat(@"       'Free'                                                        ");
				vAllTran1.AppendFormat(@"  end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('22','ACD','CAC' ) then (case         ");
				vAllTran1.AppendFormat(@"     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
				vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
				vAllTran1.AppendFormat(@"     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
				vAllTran1.AppendFormat(@"      'Lock-In'                                                      ");
				vAllTran1.AppendFormat(@"     else                                                            ");
				vAllTran1.AppendFormat(@"      'Free'                                                         ");
				vAllTran1.AppendFormat(@" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype  ");
				
				vAllTran1.AppendFormat(" From   TBLCDSLTRNHISTORYNEW, ");
				vAllTran1.AppendFormat(" TBLCDSLISIN,TBLCDSLDPCLFEES,  TBLCDSLCLMAST ,TBLCDSLCLBACKOFFDETAILS ");
				vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
				
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
				
				if (!String.IsNullOrWhiteSpace(vAllCond))
				{
					vAllTran1.AppendFormat("{0}", vAllCond);
				}	
				// Same type, ccatype and status-code filters as the TranNew branch, here placed
				// after vAllCond.
				vAllTran1.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1' ) ");

				vAllTran1.AppendFormat(" and nvl(trim(TBLCDSLTRNHISTORYNEW.ccatype),' ')<>'-99'   ");
				vAllTran1.AppendFormat(" and (trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONSTATUSCODE)<>'PAPCPO' and trim(TBLCDSLTRNHISTORYNEW.CTRANSACTIONCODE)<>'PPOTPA' )  ");
				
				vAllTran1.AppendFormat("{0}", vSqlisintrn);
				
				// Fee code 38 rows with a positive valnum type, shown as Demat with the DRN
				// appended to the description.
				vAllTran1.AppendFormat("  union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname, ");
				vAllTran1.AppendFormat(" trim(TBLCDSLTRNHISTORYNEW.ccdsldescription) || ' DRN : ' || to_char(TBLCDSLTRNHISTORYNEW.ndrnnumber) as CCDSLDESCRIPTION, ");
				vAllTran1.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
				
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
				vAllTran1.AppendFormat(" 'Demat' as ctransactiontype  ");
				
				vAllTran1.AppendFormat(" From  TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES, TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS ", vDigitalBouncemailFile);
				vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
				
				vAllTran1.AppendFormat(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) > 0 and (TBLCDSLTRNHISTORYNEW.nfeescode = 38))");
				if (!String.IsNullOrWhiteSpace(vAllCond))
				{
					vAllTran1.AppendFormat("{0}", vAllCond);
				}	
				vAllTran1.AppendFormat("{0}", vSqlisintrn);
				
				// Fee code 27 rows with cdrcr forced to C, so they add to the running balance as
				// credits.
				vAllTran1.AppendFormat("  union all Select  TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nbillnumber as nbillnumber,TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,to_char(TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE,'dd/mm/yyyy') as cdtransactiondate ,chr(160)||TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.ctransactionbilled as ctransactionbilled,'C' as cdrcr, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,TBLCDSLTRNHISTORYNEW.NRATEAPPLIED as nrateapplied, ");
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nmanualrate as nmanualrate,TBLCDSLTRNHISTORYNEW.NCDSLRATEAPPLICABLE as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname, ");
				vAllTran1.AppendFormat("  trim(TBLCDSLTRNHISTORYNEW.ccdsldescription) || ' Transfered DRN : ' || to_char(TBLCDSLTRNHISTORYNEW.ndrnnumber) as CCDSLDESCRIPTION, ");
				vAllTran1.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
				
				vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nfeescode as nfeescode,TBLCDSLDPCLFEES.CNEWFEESDESCRIPTION as cFeesDescription,2 as nflag ,TBLCDSLTRNHISTORYNEW.ctransactiontype as ctransactiontypedata,TBLCDSLTRNHISTORYNEW.ndrnnumber as ndrnnumber,2 as mainflag, ");
				vAllTran1.AppendFormat(" 'Demat' as ctransactiontype  ");					
				
				vAllTran1.AppendFormat(" From   TBLCDSLTRNHISTORYNEW,TBLCDSLISIN,TBLCDSLDPCLFEES, TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS  ");
				vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLTRNHISTORYNEW.nfeescode=TBLCDSLDPCLFEES.nfeescode(+)    ");
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
				vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
				
				vAllTran1.AppendFormat(" and (nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) > 0 and (TBLCDSLTRNHISTORYNEW.nfeescode = 27))");
				if (!String.IsNullOrWhiteSpace(vAllCond))
				{
					vAllTran1.AppendFormat("{0}", vAllCond);
				}
				vAllTran1.AppendFormat("{0}", vSqlisintrn);
				
				// Opening balances are always included for mobile, subject only to vAllHold and
				// the condition strings.
				vAllTran1.AppendFormat(" union all Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
				vAllTran1.AppendFormat(" 0 as nbillnumber,to_date('{0}', 'dd/mm/yyyy')  as dtransactiondate ,'{0}' as cdtransactiondate,' ' AS CCOUNTERSETTLEMENTID, ", vStartBillDate);
				vAllTran1.AppendFormat(" 'N' as ctransactionbilled,'C' as cdrcr, ");
				vAllTran1.AppendFormat(" TBLCDSLBOHOLDINGNEW.nholdingqty as nquantity,TBLCDSLBOHOLDINGNEW.cisincode as cisincode, ");
				vAllTran1.AppendFormat(" 0 as nrateapplied,0 as nmanualrate,0 as NCDSLRATEAPPLICABLE ,TBLCDSLISIN.cisinshortname as cisinshortname,'Opening Balance' as CCDSLDESCRIPTION, ");
				vAllTran1.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
				vAllTran1.AppendFormat(" 0 as nfeescode,'Opening Balance' as cFeesDescription,1 as nflag,'0' as ctransactiontypedata ,0  as ndrnnumber,2 as mainflag, ");
				
				vAllTran1.AppendFormat(" case when TBLCDSLBOHOLDINGNEW.nholdingtype =10 then 'Demat' when TBLCDSLBOHOLDINGNEW.nholdingtype =11 then 'Demat' when TBLCDSLBOHOLDINGNEW.nholdingtype = 6 then 'Remat' when TBLCDSLBOHOLDINGNEW.nholdingtype = 8 then 'Remat' when TBLCDSLBOHOLDINGNEW.nholdingtype =3 then 'Pledge' when TBLCDSLBOHOLDINGNEW.nholdingtype = 2 then'Lock-In' else 'Free' end  as ctransactiontype  ");
				
				vAllTran1.AppendFormat(" From  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN, TBLCDSLCLMAST,TBLCDSLCLBACKOFFDETAILS   ");
				vAllTran1.AppendFormat(" where TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLBOHOLDINGNEW.nfirmnumber= {0}   ", vfirmnumber);
				vAllTran1.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLBOHOLDINGNEW.cclientboid=TBLCDSLCLMAST.cclientboid   ");
				vAllTran1.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
				vAllTran1.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingqty >0   ");
				vAllTran1.AppendFormat(" AND TBLCDSLBOHOLDINGNEW.dholdingdate= (select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy'))  from TBLCDSLCLHOLDINGDATESNEW ", vStartBillDate);
				vAllTran1.AppendFormat(" where dholdingdate<to_date('{0}', 'dd/mm/yyyy') and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=  {1}  ) ", vStartBillDate, vfirmnumber);
				
				// Restricts opening balances to ISINs moved in the range unless vAllHold is set,
				// as on the desktop path.
				if (!vAllHold)
				{
					vAllTran1.AppendFormat("  and TBLCDSLBOHOLDINGNEW.CISINCODE IN   (select TBLCDSLTRNHISTORYNEW.cisincode from   TBLCDSLTRNHISTORYNEW  where TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.CCLIENTBOID  ", vfirmnumber);
					vAllTran1.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber=TBLCDSLTRNHISTORYNEW.nfirmnumber ");
					vAllTran1.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cisincode=TBLCDSLTRNHISTORYNEW.cisincode ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=  to_date('{0}', 'dd/mm/yyyy') ", vStartBillDate);
					vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') )   ", vEndBillDate);
				}
				
				if (!String.IsNullOrWhiteSpace(vAllCond))
				{
					vAllTran1.AppendFormat("{0}", vAllCond);
				}
				vAllTran1.AppendFormat("{0}", vSqlisinbo);
				// Closes tbltran and leaves a trailing comma so vAllTran2A can open the next CTE.
				vAllTran1.AppendFormat(" )  , ");
				
				// tbldata joins tbltran rows to client, ledger, POA and status details in the same
				// way as the desktop outer query.
				vAllTran2A.AppendFormat("  tbldata as ");
				vAllTran2A.AppendFormat(" ( select initcap(TBLCDSLCLMAST.cclientname) as cclientname, initcap(tblcdslbrmast.cbranchname) AS cbranchname, initcap(TBLCDSLFAMILY.cfamilyname) as cfamilyname, ");
				
				vAllTran2A.AppendFormat(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,  TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,TBLCDSLCLDETAILS.CITPANNUMBER, ");
				
				// Same permanent-versus-correspondence switch as the desktop path, driven by
				// whether CPCLIENTADDRESS1 is blank.
				if (vPermenentaddr)
				{
					vAllTran2A.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,'')) ) AS cclientaddress1, ");
					
					vAllTran2A.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS2,'')) ) AS cclientaddress2, ");
					
					vAllTran2A.AppendFormat(" decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')),(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS3,'')) ) AS cclientaddress3, ");
					
					//Pincode
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,'')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,''),'','', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,''))) ||', ') || 'Pin : ' ||trim( nvl(TBLCDSLCLDETAILS.CPclientpincode,''))) AS cclientcityPin, ");
					
					
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' ')))) AS cclientstatecountry, ");
					
					//State Country Pincode
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,''))) , decode(nvl(TBLCDSLCLDETAILS.CPclientstate,''),'','',trim((nvl(TBLCDSLCLDETAILS.CPclientstate,'')))||', ')||trim((nvl(TBLCDSLCLDETAILS.CPclientcountry,' '))))||', '||decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')), decode(nvl(TBLCDSLCLDETAILS.CPclientcity,' '),' ',' ', trim((nvl(TBLCDSLCLDETAILS.CPclientcity,' '))) ||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.CPclientpincode,' '))) AS cclientstatecountrypin, ");
					
					//CCLIENTPHONEFAXNO
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')),'',decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ')) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,' ')) , decode(trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.cpCLIENTFAXNO,' ')))) as CCLIENTPHONEFAXNO , ");
				}
				else
				{
					vAllTran2A.AppendFormat("(nvl(TBLCDSLCLDETAILS.cclientaddress1,'')) AS cclientaddress1, ");
					vAllTran2A.AppendFormat("(nvl(TBLCDSLCLDETAILS.cclientaddress2,'')) AS cclientaddress2, ");
					vAllTran2A.AppendFormat("(nvl(TBLCDSLCLDETAILS.cclientaddress3,'')) AS cclientaddress3, ");
					
					//Pincode
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' ')) AS cclientcityPin, ");
					
					
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))  AS cclientstatecountry, ");
					//State Country Pincode
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.cclientstate,'')),'','',trim((nvl(TBLCDSLCLDETAILS.cclientstate,' ')))||', ')||trim((nvl(TBLCDSLCLDETAILS.cclientcountry,' ')))||', '||decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim((nvl(TBLCDSLCLDETAILS.cclientcity,' ')))||', ') || 'Pin : ' || trim(nvl(TBLCDSLCLDETAILS.cclientpincode,' '))  AS cclientstatecountrypin, ");
					
					//CCLIENTPHONEFAXNO
					vAllTran2A.AppendFormat("decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,'')),'','','Tel No. '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' '))) || decode(trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,'')),'','',' Fax :  '||trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO,''))) as CCLIENTPHONEFAXNO , ");
				}
				vAllTran2A.AppendFormat("TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");				
				vAllTran2A.AppendFormat("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,''))||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,'')) ||' '|| trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname,'')))  as cClientShName,");
				vAllTran2A.AppendFormat("trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,''))||' '||trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,''))) as cClientThName, ");
				                                                                                                
				vAllTran2A.AppendFormat(" ' ' as ccustomerstatus, ");
				
				vAllTran2A.AppendFormat("TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
				
				vAllTran2A.AppendFormat("TBLCDSLDPSTATUS.cdpstatusdescription ,nvl(tbltempled.nbal,0) as nbal, ");
				
				
				
				vAllTran2A.AppendFormat(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA ,' ' as cguardianname , TBLCDSLCUSTCATEGORY.ccustomercategory  as ccustomercategory,  ");
				vAllTran2A.AppendFormat(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS,',',';'),' ') as CEMAILADDRESS,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC,',',';'),' ') as CEMAILADDRESSCC,NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC,',',';'),' ') as CEMAILADDRESSBCC, ");
				
				vAllTran2A.AppendFormat(" a.cclientboid,a.nfirmnumber, ");
				vAllTran2A.AppendFormat(" a.dtransactiondate,a.CCOUNTERSETTLEMENTID, ");
				vAllTran2A.AppendFormat(" a.cdrcr,decode(a.cdrcr,'C',a.nquantity,0) as nCrqty,decode(a.cdrcr,'D',a.nquantity,0) as nDrqty, ");
				vAllTran2A.AppendFormat(" a.nquantity,a.cisincode,  ");
				vAllTran2A.AppendFormat(" a.cisinshortname,a.CCDSLDESCRIPTION, ");
				vAllTran2A.AppendFormat(" a.NCDSLTRANSACTIONNO, ");
				vAllTran2A.AppendFormat(" a.nflag ,a.ctransactiontypedata,a.ndrnnumber,a.mainflag, ");
				// No nBalqty column here; the running balance is computed over tbldata in
				// vAllTran2B.
				vAllTran2A.AppendFormat(" a.ctransactiontype , decode(a.ctransactiontype,'Free',1,2)||trim(a.ctransactiontype) as cfreeorder  ");
				
				// vDigitalBouncemailFile again sits directly before TBLCDSLCLMAST in the FROM
				// list.
				vAllTran2A.AppendFormat(" from tbltran a,  TBLCDSLCLBACKOFFDETAILS,{0} TBLCDSLCLMAST, ",vDigitalBouncemailFile);
						
				vAllTran2A.AppendFormat(" TBLCDSLCLDETAILS,  ");
				
				vAllTran2A.AppendFormat(" tblcdslbrmast,TBLCDSLFAMILY,  ");
				
				vAllTran2A.AppendFormat(" TBLCDSLCUSTSTHOLDER, (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode) TBLCDSLCUSTSUBSTATUS, TBLCDSLDPSTATUS, TBLCDSLCUSTCATEGORY, ");
				
				// Same net-balance ledger subquery as the desktop path, restricted to the
				// financial year and end date.
				vAllTran2A.AppendFormat(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
				vAllTran2A.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vfirmnumber);
				vAllTran2A.AppendFormat("  And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vEndBillDate);
				vAllTran2A.AppendFormat("  And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode   ", vFinancialyear);
				
				// Screen keeps all balances; other outputs keep positive debit balances only, and
				// the rest show nbal 0.
				if ((vReportOutput == "Screen"))
				{
					vAllTran2A.AppendFormat(" )  tbltempled, ");
				}
				else
				{
					vAllTran2A.AppendFormat(" having SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt)>0)  tbltempled, ");
				}
				
				
				// POA flag per client, with the same (+) and Cpoastatus behaviour as the desktop
				// subquery.
				vAllTran2A.AppendFormat(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
				vAllTran2A.AppendFormat(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
				vAllTran2A.AppendFormat(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
				vAllTran2A.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
				if (vfirmnumber > 0)
				{
					vAllTran2A.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vfirmnumber);
				}
				vAllTran2A.AppendFormat(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
				vAllTran2A.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
				vAllTran2A.AppendFormat(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
				vAllTran2A.AppendFormat(" where a.cclientboid=TBLCDSLCLMAST.cclientboid ");
				vAllTran2A.AppendFormat("and a.nfirmnumber=TBLCDSLCLMAST.nfirmnumber ");
				vAllTran2A.AppendFormat("and a.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber  ");
				vAllTran2A.AppendFormat("and a.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid  ");
				vAllTran2A.AppendFormat("and a.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber  ");
				vAllTran2A.AppendFormat("and a.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
				vAllTran2A.AppendFormat("and a.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
				vAllTran2A.AppendFormat("and a.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
				vAllTran2A.AppendFormat(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
				vAllTran2A.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
				vAllTran2A.AppendFormat("and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
				vAllTran2A.AppendFormat("and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
				vAllTran2A.AppendLine (" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
				
				vAllTran2A.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
				vAllTran2A.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
				vAllTran2A.AppendFormat("and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus ");
				vAllTran2A.AppendFormat("and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
				vAllTran2A.AppendFormat("and a.nfirmnumber = tbltempled.nfirmnumber(+) ");
				vAllTran2A.AppendFormat("and a.cclientboid = tbltempled.caccountcode(+) ");
				vAllTran2A.AppendFormat("and a.nfirmnumber = tbltemp.nfirmnumber(+) ");
				vAllTran2A.AppendFormat("and a.cclientboid = tbltemp.cclientboid(+) ");
				
				if (vIspermenent)
				{
					vAllTran2A.AppendFormat(" and  (nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>' ' and nvl(TBLCDSLCLDETAILS.CPCLIENTADDRESS1,' ')<>nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,' '))");
				}
				//email
				if (vReportOutput == "Digital")
				{
					// Digital output keeps clients with a non-blank email address only.
					vAllTran2A.AppendFormat(" and (TBLCDSLCLDETAILS.CEMAILADDRESS is not null and length(trim(TBLCDSLCLDETAILS.CEMAILADDRESS)) > 0) ");
				}
				vAllTran2A.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber= {0} ", vfirmnumber);
				if (!String.IsNullOrWhiteSpace(vAllCond))
				{
					vAllTran2A.AppendFormat("{0}", vAllCond);
				}
				// This ORDER BY sits inside the CTE; the window in vAllTran2B defines its own
				// order for the running balance.
				vAllTran2A.AppendFormat(" order by a.nfirmnumber,a.cclientboid,mainflag,cisinshortname,cisincode,cfreeorder,ctransactiontype,dtransactiondate ,nflag,cdrcr ");
				// Closes the tbldata CTE and starts the final select.
				vAllTran2B.AppendFormat("  ) ");
				
				// CISINSHORTNAMECODE joins the trimmed short name and ISIN with a hyphen: name ABC
				// and code XYZ give ABC-XYZ.
				vAllTran2B.AppendFormat("select  tbldata.*,    trim(tbldata.CISINSHORTNAME )|| '-'|| trim(tbldata.CISINCODE) as CISINSHORTNAMECODE,");
				// NBALQTY is a running total of nCrqty minus nDrqty. An opening credit of 100,
				// then a debit of 30, then a credit of 10 give 100, 70 and 80.
				vAllTran2B.AppendFormat(" nvl(SUM(nCrqty - nDrqty)  ");
				// The total restarts for each client, ISIN and bucket. With ORDER BY and no frame,
				// Oracle sums up to the current row and its peers, so rows with identical sort
				// keys share one total; NCDSLTRANSACTIONNO is the last tie-breaker.
				vAllTran2B.AppendFormat(" Over(PARTITION BY  tbldata.cclientboid, tbldata.cisinshortname,tbldata.cisincode, tbldata.ctransactiontype ORDER BY ");
				vAllTran2B.AppendFormat(" tbldata.nfirmnumber,  tbldata.cclientboid, tbldata.mainflag, tbldata.cisinshortname,  tbldata.cisincode, tbldata.cfreeorder, tbldata.ctransactiontype, ");
				// Showdetails supplies no columns and only gates the result. With no menu row for
				// the login its nfirmnumber is null, the equality never holds, and the statement
				// returns no rows.
				vAllTran2B.AppendFormat(" tbldata.dtransactiondate, tbldata.nflag, tbldata.cdrcr, tbldata.NCDSLTRANSACTIONNO ), 0) AS NBALQTY   from    tbldata,showdetails where tbldata.nfirmnumber=showdetails.nfirmnumber ");
			} //end of mobile api
		}


		#endregion
	}
	
}
