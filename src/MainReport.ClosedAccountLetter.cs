/*
 * Builds, without running, the Oracle SQL text for per-client letter data (addresses, account
 * closing date, bank, nominees, guardians, power-of-attorney and signatory details). The single
 * method appends to three caller-owned StringBuilders, so the caller supplies them and executes
 * the text afterwards. The main query is a WITH clause of eight subqueries: SMS presence, fee
 * code, three nominees and three nominee guardians. Each subquery is limited to the firm and to
 * the caller's filter, then outer-joined onto the client master so one row carries every optional
 * piece. The same filter text is spliced into every subquery, the main WHERE clause and the
 * account-signatory query, which keeps them all on the same set of clients.
 */
using System;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Returns nothing and only appends, so a builder passed in with text keeps it and the new
        /// SQL follows it, while a null builder throws on its first append. lnFirmNumber is written
        /// into the text as a number in every block. lcQueryCondition, vLoginName and
        /// vFINANCIALYEAR are inserted as text. vBranchLogin only switches on the branch
        /// restriction.
        /// </summary>
        public void GetClosongACDataForLetter(System.Text.StringBuilder mCloseACDetailsQuery, System.Text.StringBuilder lcAuthQuery, System.Text.StringBuilder lcAuthSignQuery, long lnFirmNumber, string lcQueryCondition, string vBranchLogin, string vLoginName, string vFINANCIALYEAR)
        {
            #region ACCOUNT QUERY FOR letter
			// tblsms yields one row per firm and client that has at least one TBLCDSLCLSMS row.
			// Distinct collapses clients with several SMS rows, so the later outer join on tblsms
			// cannot repeat a letter row.
			mCloseACDetailsQuery.AppendLine("with tblsms  as (select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, TBLCDSLCLMAST.cclientboid as cclientboid   "); 
			// AppendFormat adds no line break, so each fragment relies on its own leading or
			// trailing spaces to stay apart from its neighbour; removing them would run two SQL
			// words together. Every AppendFormat string is parsed for placeholders, so a literal
			// brace added to any of them would make it throw a FormatException.
			mCloseACDetailsQuery.AppendFormat(" from TBLCDSLCLSMS, TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS where TBLCDSLCLMAST.nfirmnumber = {0}", lnFirmNumber);						 
			mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLSMS.nfirmnumber and TBLCDSLCLMAST.cclientboid = TBLCDSLCLSMS.cclientboid  ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");

			// The caller's filter goes straight after the join predicates, so it must read as a
			// continuation of a WHERE clause, for example starting with and. It can only name
			// tables present in every block it lands in, and TBLCDSLCLMAST, TBLCDSLCLDETAILS and
			// TBLCDSLCLBACKOFFDETAILS are joined in each one for that reason. Null or blank text
			// adds nothing, leaving only the firm filter.
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			// Every subquery except the last closes with a parenthesis and a comma, which is what
			// chains the next name into the same WITH clause.
			mCloseACDetailsQuery.AppendLine(" ) , ");
			
            // tblfeedet supplies cfeesmaincode per client. It has no distinct, so a client with
            // two qualifying fee rows would appear twice in the final result.
            mCloseACDetailsQuery.AppendLine("   tblfeedet as (select TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid,TBLCDSLCUSTFEE.cfeesmaincode from TBLCDSLCUSTFEE,TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS ");			
			// Only fee rows whose dtodate equals this exact literal are kept; rows with any other
			// dtodate never reach the letter.
			mCloseACDetailsQuery.AppendFormat(" where dtodate='31-dec-2999' and TBLCDSLCUSTFEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTFEE.cclientboid=TBLCDSLCLMAST.cclientboid ");						 			
			mCloseACDetailsQuery.AppendFormat(" and TBLCDSLCUSTFEE.nfirmnumber = {0} ",lnFirmNumber);
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");

			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			// The next subquery name follows this comma directly, so the comma is required for the
			// WITH clause to parse.
			mCloseACDetailsQuery.AppendLine(" ),  ");

			
			// nm1, nm2 and nm3 are the same query filtered to nnomineeno 1, 2 and 3, which turns
			// up to three nominee rows into separate column groups. Each name part passes through
			// nvl(...,' ') and trim. In Oracle trim(' ') is null and null concatenates as empty,
			// so first A, no middle name and last B give 'A  B' with two spaces. A missing first
			// name leaves leading spaces.
			mCloseACDetailsQuery.AppendFormat(" nm1 as  (select trim(nvl(TBLCDSLCUSTNOMINEE.cnomineename,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEEMIDDLENAME,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEELASTNAME,' ')) as cnomineenm,   ");
            mCloseACDetailsQuery.AppendFormat("  TBLCDSLCUSTNOMINEE.cresidualcode,TBLCDSLCUSTNOMINEE.nsharepercent,TBLCDSLCUSTNOMINEE.nfirmnumber,TBLCDSLCUSTNOMINEE.cclientboid,TBLCDSLCUSTNOMINEE.nnomineeno from TBLCDSLCUSTNOMINEE,TBLCDSLCLMAST ,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS                 ");		
			mCloseACDetailsQuery.AppendFormat("  where TBLCDSLCUSTNOMINEE.nfirmnumber  = {0} ",lnFirmNumber);
			// The nominee number is the only thing that differs between nm1, nm2 and nm3, and the
			// main query pulls them into different column groups.
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCUSTNOMINEE.nnomineeno=1 and TBLCDSLCUSTNOMINEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNOMINEE.cclientboid=TBLCDSLCLMAST.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			// Closing the previous subquery and opening the next in one fragment keeps the comma
			// between them, which the WITH clause needs.
			mCloseACDetailsQuery.AppendFormat(" ), nm2 as  (select trim(nvl(TBLCDSLCUSTNOMINEE.cnomineename,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEEMIDDLENAME,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEELASTNAME,' ')) as cnomineenm,                ");
            mCloseACDetailsQuery.AppendFormat("  TBLCDSLCUSTNOMINEE.cresidualcode,TBLCDSLCUSTNOMINEE.nsharepercent,TBLCDSLCUSTNOMINEE.nfirmnumber,TBLCDSLCUSTNOMINEE.cclientboid,TBLCDSLCUSTNOMINEE.nnomineeno from TBLCDSLCUSTNOMINEE ,TBLCDSLCLMAST ,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS                ");			
			mCloseACDetailsQuery.AppendFormat("  where TBLCDSLCUSTNOMINEE.nfirmnumber  = {0} ",lnFirmNumber);
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCUSTNOMINEE.nnomineeno=2 and TBLCDSLCUSTNOMINEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNOMINEE.cclientboid=TBLCDSLCLMAST.cclientboid                                          ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			mCloseACDetailsQuery.AppendFormat(" ), nm3 as  (select trim(nvl(TBLCDSLCUSTNOMINEE.cnomineename,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEEMIDDLENAME,' '))||' '||trim(nvl(TBLCDSLCUSTNOMINEE.CNOMINEELASTNAME,' ')) as cnomineenm,                ");
            mCloseACDetailsQuery.AppendFormat("  TBLCDSLCUSTNOMINEE.cresidualcode,TBLCDSLCUSTNOMINEE.nsharepercent,TBLCDSLCUSTNOMINEE.nfirmnumber,TBLCDSLCUSTNOMINEE.cclientboid,TBLCDSLCUSTNOMINEE.nnomineeno from TBLCDSLCUSTNOMINEE ,TBLCDSLCLMAST  ,TBLCDSLCLDETAILS ,TBLCDSLCLBACKOFFDETAILS              ");			
			mCloseACDetailsQuery.AppendFormat("  where TBLCDSLCUSTNOMINEE.nfirmnumber  = {0} ",lnFirmNumber);
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCUSTNOMINEE.nnomineeno=3 and TBLCDSLCUSTNOMINEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNOMINEE.cclientboid=TBLCDSLCLMAST.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			// Guardian names use the same pattern with an extra outer trim. A missing first or
			// last name leaves no outer spaces, so first null and last B gives 'B'. A missing
			// middle name still leaves a double space inside.
			mCloseACDetailsQuery.AppendFormat(" ), nmgr1 as  ( select trim(trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianfirstname,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianmiddlename,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianlastname,' '))) as cnmgrname,  ");	
			mCloseACDetailsQuery.AppendFormat("          TBLCDSLCUSTNMGUARDIAN.nfirmnumber,TBLCDSLCUSTNMGUARDIAN.cclientboid,TBLCDSLCUSTNMGUARDIAN.nnomineeno         ");			
            mCloseACDetailsQuery.AppendFormat("           From TBLCDSLCUSTNMGUARDIAN,TBLCDSLCLMAST ,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS where TBLCDSLCUSTNMGUARDIAN.nfirmnumber  = {0} ",lnFirmNumber);
			mCloseACDetailsQuery.AppendFormat("         and  TBLCDSLCUSTNMGUARDIAN.nnomineeno=1 and TBLCDSLCUSTNMGUARDIAN.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNMGUARDIAN.cclientboid=TBLCDSLCLMAST.cclientboid        ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
            mCloseACDetailsQuery.AppendFormat(" ), nmgr2 as  ( select trim(trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianfirstname,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianmiddlename,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianlastname,' '))) as cnmgrname,  ");
            mCloseACDetailsQuery.AppendFormat("          TBLCDSLCUSTNMGUARDIAN.nfirmnumber,TBLCDSLCUSTNMGUARDIAN.cclientboid,TBLCDSLCUSTNMGUARDIAN.nnomineeno  ");			
            mCloseACDetailsQuery.AppendFormat("           From TBLCDSLCUSTNMGUARDIAN ,TBLCDSLCLMAST ,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS where TBLCDSLCUSTNMGUARDIAN.nfirmnumber  = {0} ",lnFirmNumber);
			mCloseACDetailsQuery.AppendFormat("         and  TBLCDSLCUSTNMGUARDIAN.nnomineeno=2 and TBLCDSLCUSTNMGUARDIAN.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNMGUARDIAN.cclientboid=TBLCDSLCLMAST.cclientboid     ");			
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			mCloseACDetailsQuery.AppendFormat(" ), nmgr3 as  ( select trim(trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianfirstname,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianmiddlename,' '))||' '||trim(nvl(TBLCDSLCUSTNMGUARDIAN.cnmguardianlastname,' '))) as cnmgrname,  ");
            mCloseACDetailsQuery.AppendFormat("          TBLCDSLCUSTNMGUARDIAN.nfirmnumber,TBLCDSLCUSTNMGUARDIAN.cclientboid,TBLCDSLCUSTNMGUARDIAN.nnomineeno  ");			
            mCloseACDetailsQuery.AppendFormat("           From TBLCDSLCUSTNMGUARDIAN ,TBLCDSLCLMAST ,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS where TBLCDSLCUSTNMGUARDIAN.nfirmnumber  = {0} ",lnFirmNumber);
            mCloseACDetailsQuery.AppendFormat("         and  TBLCDSLCUSTNMGUARDIAN.nnomineeno=3 and TBLCDSLCUSTNMGUARDIAN.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTNMGUARDIAN.cclientboid=TBLCDSLCLMAST.cclientboid      ");			
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			mCloseACDetailsQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			// The last subquery closes without a comma, so the main select that follows can read
			// all eight names defined above.
			mCloseACDetailsQuery.AppendLine(" )   ");

            // Most text columns go through initcap, so 'NEW DELHI' is returned as 'New Delhi'.
            mCloseACDetailsQuery.AppendLine("select TBLCDSLCLMAST.nfirmnumber, TBLCDSLCLMAST.cdpinternalreferenceno, TBLCDSLCLMAST.cclientboid,TBLCDSLCLDETAILS.csex, TBLCDSLCLMAST.cbranchcode,initcap(nvl(TBLCDSLCLMAST.cclientname,null)) as cclientname,initcap(nvl(TBLCDSLFAMILY.cfamilyname,null)) as cfamilyname,TBLCDSLCLBACKOFFDETAILS.CPASSWORD, TBLCDSLCLDETAILS.cdpinternalreferenceno, TBLCDSLCLDETAILS.cpurchasewaiver, ");
            mCloseACDetailsQuery.AppendLine("TBLCDSLCLDETAILS.ccustomercategorycode, TBLCDSLCLDETAILS.ncustomerstatuscode, TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, TBLCDSLBOPOAHOLDER.cpoaid,TBLCDSLBOPOAHOLDER.cholder,TBLCDSLBOPOAHOLDER.cmasterpoaid, initcap(nvl(TBLCDSLPOAASSIGNMENT.caccountname,null)) as caccountname, TBLCDSLCLDETAILS.daccountopeningdate, ");
            mCloseACDetailsQuery.AppendLine("initcap(nvl(TBLCDSLCLDETAILS.cclientaddress1,null)) as cclientaddress1, initcap(nvl(TBLCDSLCLDETAILS.cclientaddress2,null)) as cclientaddress2, initcap(nvl(TBLCDSLCLDETAILS.cclientaddress3,null)) as cclientaddress3, initcap(nvl(TBLCDSLCLDETAILS.cclientcity,null)) as cclientcity,initcap(nvl(TBLCDSLCLDETAILS.cclientstate,null)) as cclientstate, initcap(nvl(TBLCDSLCLDETAILS.cclientcountry,null)) as cclientcountry, nvl(TBLCDSLCLDETAILS.cclientpincode,null) as cclientpincode, nvl(TBLCDSLCLDETAILS.cclienttelephoneno,null) as cclienttelephoneno, ");
			// Oracle treats '' as null, so decode sends a null or blank city to the empty branch.
			// For example, city MUMBAI with pin 400001 gives 'Mumbai, Pin : 400001', while no city
			// gives 'Pin : 400001'. A null pin becomes a single space after the label.
			mCloseACDetailsQuery.AppendLine("decode(trim(nvl(TBLCDSLCLDETAILS.cclientcity,'')),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,' '))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,' ') AS cclientcityPin, ");
			mCloseACDetailsQuery.AppendLine("nvl(TBLCDSLCLDETAILS.cclientfaxno,null) as cclientfaxno, TBLCDSLCLDETAILS.citpannumber, TBLCDSLCLDETAILS.citcirclewarddistrict, nvl(TBLCDSLCLDETAILS.cemailaddress,' ') as cemailaddress,nvl(TBLCDSLCLBACKOFFDETAILS.cemailaddresscc,' ') as cemailaddresscc,nvl(TBLCDSLCLBACKOFFDETAILS.cemailaddressbcc,' ') as cemailaddressbcc, TBLCDSLCLDETAILS.ddateofbirth,  ");
            mCloseACDetailsQuery.AppendLine("TBLCDSLCLDETAILS.crbireferenceno,TBLCDSLCLDETAILS.ddateofincorporation, TBLCDSLCLDETAILS.csebirocregistrationno, TBLCDSLCLDETAILS.daccountclosingdate,TBLCDSLCLDETAILS.csebirocregistrationdate, TBLCDSLCLDETAILS.cecs, TBLCDSLCLDETAILS.ctaxdeductionstatus, ");
            mCloseACDetailsQuery.AppendLine("TBLCDSLCLDETAILS.crbiapprovaldate, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname,null)) as cshfirstname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename,null)) as cshmiddlename,initcap(nvl( TBLCDSLCUSTSTHOLDER.cshlastname,null)) as cshlastname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshtitle,null)) as cshtitle, initcap(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix,null)) as cshsuffix, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname,null)) as cthfirstname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename,null)) as cthmiddlename,initcap(nvl(TBLCDSLCUSTSTHOLDER.cthlastname,null)) as cthlastname, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthtitle,null)) as cthtitle, initcap(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix,null)) as cthsuffix , initcap(TBLCDSLCUSTFOREIGN.cforeignaddress1) as cforeignaddress1, ");
            mCloseACDetailsQuery.AppendLine("initcap(TBLCDSLCUSTFOREIGN.cforeignaddress2) as cforeignaddress2, initcap(TBLCDSLCUSTFOREIGN.cforeignaddress3) as cforeignaddress3, initcap(TBLCDSLCUSTFOREIGN.cforeigncity) as cforeigncity,initcap(TBLCDSLCUSTFOREIGN.cforeignstate) as cforeignstate, initcap(TBLCDSLCUSTFOREIGN.cforeigncountry) as cforeigncountry, TBLCDSLCUSTFOREIGN.cforeignzip, TBLCDSLCUSTFOREIGN.cforeignphone, TBLCDSLCUSTFOREIGN.cforeignfax, ' ' as ccustomerstatus, ");
            mCloseACDetailsQuery.AppendLine("initcap(TBLCDSLCUSTSUBSTATUS.ccustomerstatus) as csubstatus, initcap(TBLCDSLCUSTCATEGORY.ccustomercategory) as ccustomercategory, initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription, ");
            mCloseACDetailsQuery.AppendLine("initcap(nvl(TBLCDSLBANKACCOUNTTYPE.cbankaccounttypedesc,null)) as cbankaccounttypedesc, initcap(nvl(TBLCDSLBANKdet.cdpbankaddress1,null)) as cdpbankaddress1, initcap(nvl(TBLCDSLBANKdet.cdpbankaddress2,null)) as cdpbankaddress2 , initcap(nvl(TBLCDSLBANKdet.cdpbankaddress3,null)) as cdpbankaddress3, initcap(nvl(TBLCDSLBANKdet.cdpbankcity,null)) as cdpbankcity, initcap(nvl(TBLCDSLBANKdet.cdpbankstate,null)) as cdpbankstate, initcap(nvl(cdpbankcountry,null)) as cdpbankcountry, TBLCDSLBANKdet.cdpbankzip, ");
            mCloseACDetailsQuery.AppendLine("initcap(nvl(TBLCDSLBANK.cdpbankname,null)) as cdpbankname,TBLCDSLCLDETAILS.cdividendbankbranch, TBLCDSLCLDETAILS.cdividendbankcode, TBLCDSLCLDETAILS.cdividendbankacno, initcap(tblcdslbrmast.cbranchname) as cbranchname,initcap(nvl(TBLCDSLCLDETAILS.cpclientaddress1,null)) as cpclientaddress1, initcap(nvl(TBLCDSLCLDETAILS.cpclientaddress2,null)) as cpclientaddress2, initcap(nvl(TBLCDSLCLDETAILS.cpclientaddress3,null)) as cpclientaddress3, initcap(nvl(TBLCDSLCLDETAILS.cpclientcity,null)) as cpclientcity,initcap(nvl(TBLCDSLCLDETAILS.cpclientstate,null)) as cpclientstate, initcap(nvl(TBLCDSLCLDETAILS.cpclientcountry,null)) as cpclientcountry, nvl(TBLCDSLCLDETAILS.cpclientpincode,null) as cpclientpincode, ' ' as cptelindicator, ");
			// Because '' is null in Oracle, cpclienttelephoneno and cpemailaddress come back null
			// for every row. Columns built from ' ' come back as one space instead.
			mCloseACDetailsQuery.AppendLine(" '' as cpclienttelephoneno, nvl(TBLCDSLCLDETAILS.cpclientfaxno,null) as cpclientfaxno, '' as cpemailaddress,nvl(TBLCDSLCUSTSTHOLDER.cshitpannumber,' ') as cshitpannumber, nvl(TBLCDSLCUSTSTHOLDER.cthitpannumber,' ') as cthitpannumber,nvl(TBLCDSLCUSTSTHOLDER.cshuid,' ') as cshuid, nvl(TBLCDSLCUSTSTHOLDER.cthuid,' ') as cthuid, ");
            mCloseACDetailsQuery.AppendLine("TBLCDSLCLFLAGDETAILS.CARTYPE,TBLCDSLCLFLAGDETAILS.CUID,TBLCDSLCLFLAGDETAILS.CDOWNLOADEMAILIDTORTA,TBLCDSLCLFLAGDETAILS.CPLPROCESSINGSTANDINST,TBLCDSLCLFLAGDETAILS.CRGESS,TBLCDSLCLFLAGDETAILS.CBSDAACCOUNT,TBLCDSLCLFLAGDETAILS.CREASONCODE,TBLCDSLCLFLAGDETAILS.DBSDAESTDDATE,TBLCDSLCLFLAGDETAILS.CTRUST,TBLCDSLCLFLAGDETAILS.NDISFLAG,TBLCDSLCLFLAGDETAILS.CCATEGORY , ");
            mCloseACDetailsQuery.AppendLine("TBLCDSLCLBACKOFFDETAILS.ceasifacility,TBLCDSLCLBACKOFFDETAILS.ceasiestfacility, TBLCDSLCUSTNATIONLOOKUP.cnationdescription as cnationdescription,TBLCDSLSTMTFREQUENCY.ccdslstatementfrequenct as cstdesc,TBLCDSLCUSTOCCUPATION.ccustomeroccupationtype as coccupation,TBLCDSLCLBACKOFFDETAILS.ninitiatedbydp,TBLCDSLCLMAST.cclientstatus , TBLCDSLCLBACKOFFDETAILS.cmobilenumber1,   ");	        
			// Oracle decode treats null as matching null. A client without a tblsms row therefore
			// gets 'No', and any client with one gets 'Yes'.
			mCloseACDetailsQuery.AppendLine("decode(tblsms.cclientboid,null,'No','Yes') as csms,initcap(nvl (TBLCDSLARTYPE.cannualreport,null)) as cartype ,TBLCDSLCLMAST.cldclientcode,tblfeedet.cfeesmaincode,   ");
			mCloseACDetailsQuery.AppendLine(" TBLCDSLCLBACKOFFDETAILS.CDIGITALSTATUS,TBLCDSLCLFLAGDETAILS.ccasflag,TBLCDSLAILOOKUP.caidescription,  ");
			// nm1, nm2 and nm3 share column names, so each column is aliased with its subquery's
			// prefix to avoid clashes in the result set.
			mCloseACDetailsQuery.AppendLine(" nm1.cnomineenm as nm1cnomineenm,nm1.cresidualcode as nm1cresidualcode,nm1.nsharepercent as nm1nsharepercent, ");
			mCloseACDetailsQuery.AppendLine(" nm2.cnomineenm as nm2cnomineenm,nm2.cresidualcode as nm2cresidualcode,nm2.nsharepercent as nm2nsharepercent,   ");
			mCloseACDetailsQuery.AppendLine(" nm3.cnomineenm as nm3cnomineenm,nm3.cresidualcode as nm3cresidualcode,nm3.nsharepercent as nm3nsharepercent,   ");
			mCloseACDetailsQuery.AppendLine(" nmgr1.cnmgrname as nmgr1cnmgrname,nmgr2.cnmgrname as nmgr2cnmgrname,nmgr3.cnmgrname as nmgr3cnmgrname          ");
			
            // The inline view keeps one row per substatus code, using the largest ccustomerstatus
            // among duplicates. Joining it therefore cannot repeat a client when a code appears
            // several times in tblcdslcustsubstatus.
            mCloseACDetailsQuery.AppendLine("from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLCUSTSTHOLDER,  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS, TBLCDSLCUSTCATEGORY,TBLCDSLFAMILY, TBLCDSLDPSTATUS,TBLCDSLCUSTFOREIGN, TBLCDSLBANKACCOUNTTYPE, TBLCDSLBANKdet, TBLCDSLBANK, tblcdslbrmast, TBLCDSLCOMPANY, TBLCDSLCLFLAGDETAILS,TBLCDSLPOAASSIGNMENT,TBLCDSLCLBACKOFFDETAILS, TBLCDSLBOPOAHOLDER,TBLCDSLCUSTNATIONLOOKUP,TBLCDSLSTMTFREQUENCY,TBLCDSLCUSTOCCUPATION,TBLCDSLARTYPE,tblsms,tblfeedet,TBLCDSLAILOOKUP ,nm1,nm2,nm3,nmgr1,nmgr2,nmgr3  ");
            // Predicates without (+) are inner joins. A client is dropped entirely when its
            // company, details, back-office, branch or family row is missing.
            mCloseACDetailsQuery.AppendLine(" where TBLCDSLCLMAST.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
            // (+) marks the optional side of an Oracle outer join. A client with no flag-details
            // row is still returned, with those columns null.
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLDETAILS.caicode = TBLCDSLAILOOKUP.caicode(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLDETAILS.ccustomerproductno = TBLCDSLAILOOKUP.ccustomerproductno(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cdpinternalreferenceno = TBLCDSLCLDETAILS.cdpinternalreferenceno ");
            // This predicate is split over two appends. The trailing space here and the leading
            // spaces of the next fragment keep '=' and the column name apart.
            mCloseACDetailsQuery.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
            mCloseACDetailsQuery.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
            // Both codes are trimmed, so a padded nationality code still matches its lookup row.
            mCloseACDetailsQuery.AppendLine(" and  trim(TBLCDSLCLDETAILS.Cnationalitycode)=trim(TBLCDSLCUSTNATIONLOOKUP.cnationalitycode(+)) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLDETAILS.cstatementfrequency = TBLCDSLSTMTFREQUENCY.CCDSLSTATEMENTFREQUENCT(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLDETAILS.ccustomeroccupation=TBLCDSLCUSTOCCUPATION.CCDSLOCCUPATION(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cdpinternalreferenceno = TBLCDSLCUSTSTHOLDER.cdpinternalreferenceno(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
            // This outer join hangs off another outer-joined table. When a client has no
            // flag-details row, cartype is null and the TBLCDSLARTYPE columns come back null, but
            // the client row is kept.
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLFLAGDETAILS.cartype = TBLCDSLARTYPE.cartype(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTFOREIGN.nfirmnumber(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTFOREIGN.cclientboid(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cdpinternalreferenceno = TBLCDSLCUSTFOREIGN.cdpinternalreferenceno(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLDETAILS.cdividendbankactype = TBLCDSLBANKACCOUNTTYPE.cbankaccounttype(+) ");
            // Bank details and bank name each match on both code and branch, so a code that exists
            // only under another branch yields null bank columns.
            mCloseACDetailsQuery.AppendLine(" and  (TBLCDSLCLDETAILS.cdividendbankcode)  =  (TBLCDSLBANKdet.cdpbankmicrcode(+))  ");
            mCloseACDetailsQuery.AppendLine(" and  (TBLCDSLCLDETAILS.cdividendbankbranch)  =  (TBLCDSLBANKdet.cdpbranch(+))  ");
            mCloseACDetailsQuery.AppendLine(" and  (TBLCDSLCLDETAILS.cdividendbankcode)  =  (TBLCDSLBANK.cdpbankmicrcode(+))  ");
            mCloseACDetailsQuery.AppendLine(" and  (TBLCDSLCLDETAILS.cdividendbankbranch)  =  (TBLCDSLBANK.cdpbranch(+))  ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLBOPOAHOLDER.cclientboid(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLBOPOAHOLDER.nfirmnumber(+) ");
            // The POA assignment is reached through the POA holder row. A client without a
            // qualifying holder gets null caccountname.
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLBOPOAHOLDER.nfirmnumber = TBLCDSLPOAASSIGNMENT.nfirmnumber(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLBOPOAHOLDER.cmasterpoaid = TBLCDSLPOAASSIGNMENT.cmasterpoaid(+) ");
            // Putting (+) on these constant filters makes them part of the outer join. A client
            // without a holder row in status N with holder 1 or FRH keeps its row with null POA
            // columns instead of being removed. Several qualifying holder rows would repeat the
            // client.
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLBOPOAHOLDER.cpoastatus(+) = 'N' ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') ");
			// The filter lands in the middle of the WHERE clause here, so the predicates that
			// follow it must keep their own leading and.
			if (!string.IsNullOrWhiteSpace(lcQueryCondition))
			{
				mCloseACDetailsQuery.AppendLine(lcQueryCondition);
			}
			// This firm restriction on the master table comes after the caller's filter, so it
			// applies whether or not a filter was given.
			mCloseACDetailsQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", lnFirmNumber);
            // The SMS and fee subqueries are joined on firm and client only. A client missing from
            // either keeps its row, with null cfeesmaincode or 'No' for csms.
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblsms.nfirmnumber(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblsms.cclientboid(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=tblfeedet.nfirmnumber(+) ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid =tblfeedet.cclientboid(+) ");
			// Each nominee and guardian subquery is outer-joined on client and firm only. A client
			// with fewer than three nominees gets null columns for the missing numbers.
			mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nm1.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nm1.nfirmnumber(+)   ");
			mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nm2.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nm2.nfirmnumber(+)    ");
			mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nm3.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nm3.nfirmnumber(+)    ");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nmgr1.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nmgr1.nfirmnumber(+)");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nmgr2.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nmgr2.nfirmnumber(+)");
            mCloseACDetailsQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid=nmgr3.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=nmgr3.nfirmnumber(+)");
            // The comparison is exact and case-sensitive, so "y" or null leaves the branch
            // restriction out.
            if (vBranchLogin == "Y")
            {
                // Doubling single quotes keeps a quote inside an Oracle string literal from ending
                // it, so ab'c is written as ab''c. A null value stays null, and AppendFormat
                // renders a null argument as empty text, giving ''.
                string lcSafeYear = vFINANCIALYEAR == null ? null : vFINANCIALYEAR.Replace("'", "''");
                string lcSafeLogin = vLoginName == null ? null : vLoginName.Replace("'", "''");
                // Keeps clients whose branch is listed for the operator in tblCdslInetuser for the
                // given financial year, or in TBLCDSLIESUBBRANCH with Callowdplogin 'Y'. The union
                // merges both lists. The parenthesis opened here closes at the end of the next
                // fragment, so both appends must stay together.
                mCloseACDetailsQuery.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", lcSafeYear, lnFirmNumber, lcSafeLogin);
                mCloseACDetailsQuery.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", lnFirmNumber, lcSafeLogin);
            }
            #endregion

            #region ACCOUNT AUTH SIGN FOR  closing ac
            // Selects every column of TBLCDSLBOASNAMES for firm clients that pass the same caller
            // filter as the main query. The vBranchLogin restriction is not added to this query,
            // and no order is imposed.
            lcAuthQuery.AppendFormat(" select TBLCDSLBOASNAMES.* from TBLCDSLBOASNAMES,TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS where TBLCDSLBOASNAMES.nfirmnumber = {0}  ", lnFirmNumber);
			lcAuthQuery.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOASNAMES.nfirmnumber and  TBLCDSLCLMAST.cclientboid=TBLCDSLBOASNAMES.cclientboid   ");
			lcAuthQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid                                            ");
			lcAuthQuery.AppendFormat("  and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid                                            ");
            // Since nothing follows it, the filter text ends this query.
            if (!string.IsNullOrWhiteSpace(lcQueryCondition))
            {
                lcAuthQuery.AppendLine(lcQueryCondition);
            }
            // This query ignores the client filter. It pairs every signatory row of the firm with
            // the firm's report row whose nreportcode is 1, giving one result row per such pair.
            lcAuthSignQuery.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
            lcAuthSignQuery.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
            lcAuthSignQuery.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
            lcAuthSignQuery.AppendFormat(" and TBLCDSLREPORT.nreportcode=1 ");
            #endregion
        }

    }
}
