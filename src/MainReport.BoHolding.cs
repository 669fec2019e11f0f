/*
 * Builds and runs Oracle SQL text for two client holding reports on the partial MainReport class.
 * GetBoHoldingSingle lists client master, address and back-office flags as of a holding date, with
 * optional firm, branch-login and BO id filters. It runs the query through ExecuteQueryUsingThread
 * and reads the result back by table name. GetGlobBoHolding returns one firm's holdings on a date,
 * split by holding type, valued at a market rate and joined to client details, and runs the SQL
 * through ExecuteDataTable. Both methods pass caller text through EscapeSqlText before placing it
 * inside quoted literals, and both report status through the ref lcErrorMessage.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
#endregion
namespace TelraVio
{
    public partial class MainReport: ValidateConnection
    {
        /// <summary>
        /// vHoldingDate must be dd/mm/yyyy text because it goes into Oracle to_date with that mask.
        /// A vFirmnumber of zero or less drops every firm filter. lcErrorMessage is set to OK on
        /// success or to the stack trace on failure, and lbReturnError adds the SQL text to it.
        /// </summary>
        public System.Data.DataTable GetBoHoldingSingle(string vHoldingDate, string vBoid, int vFirmnumber, bool vIsBranchLogin,
                              string vUsername, string vFinancialyear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Declared outside the try so the catch block can append the query text built so far.
            System.Text.StringBuilder lcsb = null;
            try
            {
                lcsb = new System.Text.StringBuilder();
                lcsb.AppendLine(" select TBLCDSLCLMAST.nFirmnumber,");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientBoId,  ");
                lcsb.AppendLine(" TBLCDSLCLMAST.cClientName,  ");
                lcsb.AppendLine(" TBLCDSLCLMAST.cBranchCode,  ");
                lcsb.AppendLine(" TBLCDSLCLMAST.cFamilyCode,  ");
                lcsb.AppendLine(" TBLCDSLCLMAST.cgroupcode,  ");
                // nvl turns a missing POA row from the outer-joined tbltemp into 'N'.
                lcsb.AppendLine(" nvl(TBLTEMP.cClientPOA,'N') as  cClientPOA , ");
                // tbltempnoholding only has clients with a row in TBLCDSLCLHOLDINGDATESNEW for the
                // holding date. A client without such a row gets null from the outer join and is
                // marked 'Y'; a client with one is marked 'N'.
                lcsb.AppendLine(" decode(tbltempnoholding.cClientboid,null,'Y','N') as cNoHolding, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientAddress1,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientAddress2, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientAddress3, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientCity,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientState,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientCountry,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientPincode,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cclienttelephoneno,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cClientFaxno,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cITPanNumber, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cEmailAddress,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress1,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress2, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientAddress3,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientcity, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientstate,  ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientCountry, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientPincode,  ");
                // These columns are filled with a single space rather than read from
                // TBLCDSLCLDETAILS, so callers always get the column but never stored data.
                lcsb.AppendLine(" ' ' as cPTelindicator, ");
                lcsb.AppendLine(" ' ' as cpclienttelephoneno, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cPClientFaxno, ");
                lcsb.AppendLine(" ' ' as cPEmailAddress, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cCustomerCategorycode, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.nCustomerStatuscode, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.cCustomereducationcode, ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiFacility, ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiestFacility, ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmittransactionstatement, ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement, ");
                lcsb.AppendLine(" nvl(TBLCDSLCLBACKOFFDETAILS.cOmitBill,'N') as cOmitBill , ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cOmitTranstmtWhileBillPrn, ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cFreezaccount, ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cDigitalStatus, ");
                lcsb.AppendLine(" TBLCDSLCLMAST.cdpinternalreferenceno  ");
                lcsb.AppendLine(" from TBLCDSLCLMAST,TBLCDSLCLDETAILS,TBLCDSLCLBACKOFFDETAILS, ");
                // tbltemp gives one row per firm and BO id. max over decode yields 'Y' if at least
                // one POA holder row joined for that client, otherwise 'N'.
                lcsb.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                lcsb.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                lcsb.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                // The firm filter is added separately inside each subquery and again in the outer
                // where clause, so all three are limited to the same firm.
                if (vFirmnumber > 0)
                {
                    lcsb.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                lcsb.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+)  in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                lcsb.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                lcsb.AppendLine(" ,(select TBLCDSLCLMAST.nfirmnumber ,TBLCDSLCLMAST.cclientboid ");
                lcsb.AppendLine(" from TBLCDSLCLMAST,TBLCDSLCLHOLDINGDATESNEW,TBLCDSLCOMPANY ");
                lcsb.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLCLHOLDINGDATESNEW.cclientboid(+)");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLHOLDINGDATESNEW.nfirmnumber(+)");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                if (vFirmnumber > 0)
                {
                    lcsb.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                // The date text is escaped and placed inside to_date; the closing parenthesis here
                // also ends the tbltempnoholding subquery.
                lcsb.AppendFormat(" and TBLCDSLCLHOLDINGDATESNEW.dholdingdate=to_date('{0}','dd/mm/yyyy')) tbltempnoholding ", EscapeSqlText(vHoldingDate));
                lcsb.AppendLine(" where TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLDETAILS.cclientboid");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid");
                // The (+) marks make tbltemp and tbltempnoholding outer joins, so clients missing
                // from either still appear, with nulls handled by the nvl and decode above.
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltempnoholding.nfirmnumber(+) ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltempnoholding.cclientboid(+) ");
                // Keeps open accounts and accounts closed on or after the holding date. For a
                // holding date of 31/03, an account closed on 31/03 stays and one closed on 30/03
                // is dropped.
                lcsb.AppendLine(" and (TBLCDSLCLDETAILS.daccountclosingdate is null or  ");
                lcsb.AppendLine(string.Format(" TBLCDSLCLDETAILS.daccountclosingdate >= TO_DATE('{0}', 'dd/mm/yyyy')) ", EscapeSqlText(vHoldingDate)));
                // Rows whose BO id equals their internal reference number are left out.
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid != TBLCDSLCLMAST.cdpinternalreferenceno ");

                if (vFirmnumber > 0)
                {
                    lcsb.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                }
                // A branch login only sees clients whose branch is assigned to the operator for
                // the financial year in tblCdslInetuser, or listed for that operator in
                // TBLCDSLIESUBBRANCH with Callowdplogin='Y'. The union of both lists forms the in
                // list.
                if (vIsBranchLogin)
                {
                    lcsb.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vUsername));
                    lcsb.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}'  and TBLCDSLIESUBBRANCH.Callowdplogin='Y' ) ", vFirmnumber, EscapeSqlText(vUsername));
                }
                // The BO id filter is a substring match, so 1234 matches any BO id containing
                // 1234; blank or whitespace input adds no filter.
                if (!string.IsNullOrWhiteSpace(vBoid))
                {
                    lcsb.AppendFormat(" and TBLCDSLCLMAST.cclientboid like '%{0}%' ", EscapeSqlText(vBoid));
                }
                

                lcsb.AppendLine(" order by TBLCDSLCLMAST.cClientName,tblcdslcldetails.cclientboid");


                // A one-item list of query and target table name is handed to
                // ExecuteQueryUsingThread.
                List<lcQueryList> lcQueryList = new List<lcQueryList>();
                MainReport.lcQueryList lcData;
                lcData = new lcQueryList();
                lcData.lcQuery = lcsb.ToString();
                // The result is read from loDataSet by this same name at the return, so the two
                // strings must match.
                lcData.lcTableName = "TBLCDSLMARKETdate";
                lcQueryList.Add(lcData);
                // OK is set before running the query; if execution throws, the catch replaces it.
                lcErrorMessage = "OK";
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + System.Environment.NewLine + "Query 1 : " + lcsb.ToString();
                }
                ExecuteQueryUsingThread(lcQueryList);
                return loDataSet.Tables["TBLCDSLMARKETdate"];

            }
            catch (Exception e)
            {
                // Because lcErrorMessage is passed by ref, this text reaches the caller even
                // though the exception is rethrown below.
                lcErrorMessage = "Error : " + e.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcsb.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// vFROMDATE is the holding date and the ledger cutoff; vMARKETDATE picks the closing rates
        /// and fills dmrkdate. Unlike GetBoHoldingSingle, the firm filter is always applied, so a
        /// firm number of zero matches only firm zero.
        /// </summary>
        public System.Data.DataTable GetGlobBoHolding(int vFirmnumber, DateTime vFROMDATE, DateTime vMARKETDATE, string vFinancialYear, ref string lcErrorMessage, bool lbReturnError = false)
        {
            System.Text.StringBuilder lcsb = null;
            string lcBoidFilter = string.Empty;
            try
            {
                lcsb = new System.Text.StringBuilder();

                // TBLCDSLCLMASTFILTER gathers one set of descriptive columns per client: names,
                // addresses, status text, ledger balance and POA flag. The holding CTE below is
                // joined to it on firm and BO id.
                lcsb.AppendLine("  with TBLCDSLCLMASTFILTER as ");
                lcsb.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid, ");
                lcsb.AppendLine(" initcap(TBLCDSLCLMAST.cclientname) as cclientname, ");
                lcsb.AppendLine(" TBLCDSLCLMAST.cbranchcode AS CBRANCHCODE,initcap(tblcdslbrmast.cbranchname) AS cbranchname, ");
                lcsb.AppendLine(" TBLCDSLCLMAST.cfamilycode AS CFAMILYCODE,TBLCDSLFAMILY.cfamilyname AS CFAMILYNAME,TBLCDSLCLMAST.cgroupcode, ");
                lcsb.AppendLine(" TBLCDSLCLDETAILS.citpannumber,TBLCDSLCLBACKOFFDETAILS.cDigitalStatus, ");
                lcsb.AppendLine(" TBLCDSLCLBACKOFFDETAILS.cEasiFacility,TBLCDSLCLBACKOFFDETAILS.cOmitBoHoldingStatement, ");
                lcsb.AppendLine(" (nvl(TBLCDSLCLDETAILS.cclientaddress1, '')) AS cclientaddress1, ");
                lcsb.AppendLine(" (nvl(TBLCDSLCLDETAILS.cclientaddress2, '')) AS cclientaddress2, ");
                lcsb.AppendLine(" (nvl(TBLCDSLCLDETAILS.cclientaddress3, '')) AS cclientaddress3, ");
                lcsb.AppendLine(" trim((nvl(TBLCDSLCLDETAILS.cclientcity, ''))) AS cclientcity, ");
                lcsb.AppendLine(" trim(nvl(TBLCDSLCLDETAILS.cclientpincode, ' ')) AS cclientpincode, ");
                lcsb.AppendLine(" trim((nvl(TBLCDSLCLDETAILS.cclientstate, ' '))) as cclientstate, ");
                lcsb.AppendLine(" trim((nvl(TBLCDSLCLDETAILS.cclientcountry, ' '))) AS cclientcountry, ");
                lcsb.AppendLine(" trim(nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO, ' ')) as CCLIENTTELEPHONENO, ");
                lcsb.AppendLine(" trim(nvl(TBLCDSLCLDETAILS.CCLIENTFAXNO, ' ')) as CCLIENTFAXNO, ");
                lcsb.AppendLine(" TBLCDSLCLMAST.CLDCLIENTCODE as CLDCLIENTCODE, ");
                // Joins the suffix, title and first, middle and last name parts with single
                // spaces, and the outer trim removes edge spaces when leading or trailing parts
                // are empty. The second-holder and third-holder names are built the same way.
                lcsb.AppendLine(" trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '')) || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '')) || ' ' || ");
                lcsb.AppendLine("      trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '')) || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '')) || ' ' || ");
                lcsb.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname, ''))) as cClientShName, ");
                lcsb.AppendLine(" trim(trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '')) || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '')) || ' ' || ");
                lcsb.AppendLine("      trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '')) || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '')) || ' ' || ");
                lcsb.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname, ''))) as cClientThName, ");
                lcsb.AppendLine(" ' ' as ccustomerstatus,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cCustomerSubStatus, ");
                lcsb.AppendLine(" TBLCDSLDPSTATUS.cdpstatusdescription,nvl(tbltempled.nbal, 0) as nbal,nvl(TBLTEMP.cClientPOA, 'N') as cClientPOA, ");
                lcsb.AppendLine(" TBLCDSLCUSTCATEGORY.ccustomercategory as ccustomercategory, ");
                // translate swaps commas for semicolons in the address lists; nvl gives a single
                // space when the address is null.
                lcsb.AppendLine(" nvl(translate(TBLCDSLCLDETAILS.CEMAILADDRESS, ',', ';'), ' ') as CEMAILADDRESS, ");
                lcsb.AppendLine(" NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSCC, ',', ';'), ' ') as CEMAILADDRESSCC, ");
                lcsb.AppendLine(" NVL(translate(TBLCDSLCLBACKOFFDETAILS.CEMAILADDRESSBCC, ',', ';'), ' ') as CEMAILADDRESSBCC ");
                lcsb.AppendLine(" FROM TBLCDSLCLMAST,tblcdslbrmast,TBLCDSLCLDETAILS,TBLCDSLFAMILY,TBLCDSLCUSTSTHOLDER, ");
                // Grouping by sub-status code gives one row per code, so the outer join cannot
                // repeat a client when a code has several status rows.
                lcsb.AppendLine("  (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS,TBLCDSLDPSTATUS,TBLCDSLCUSTCATEGORY,TBLCDSLCLBACKOFFDETAILS, ");
                // tbltempled sums debit minus credit per account code up to and including
                // vFROMDATE for the given financial year. Debits of 500 and credits of 200 give
                // nbal 300; a client with no ledger rows gets 0 through the nvl above.
                lcsb.AppendLine(" (Select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode,SUM(TBLCDSLLEDGER.Nledgerdebitamt - TBLCDSLLEDGER.Nledgercreditamt) as nbal      ");
                lcsb.AppendFormat(" From TBLCDSLLEDGER where TBLCDSLLEDGER.nfirmnumber={0} ", vFirmnumber);
                // The date is already dd/MM/yyyy text when passed in, and a format specifier has
                // no effect on a string argument, so the text is inserted as is.
                lcsb.AppendFormat(" And TBLCDSLLEDGER.Dledgerdate <= To_Date('{0:dd/MM/yyyy}','dd/mm/yyyy') ", vFROMDATE.Date.ToString("dd/MM/yyyy"));
                lcsb.AppendFormat(" And TBLCDSLLEDGER.Cfinancialyear = '{0}' group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.cAccountcode ", EscapeSqlText(vFinancialYear));
                lcsb.AppendFormat(" )   tbltempled,  ");
                lcsb.AppendLine(" (select TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid,max(decode(TBLCDSLBOPOAHOLDER.cclientboid,null,'N','Y')) as cClientPOA ");
                lcsb.AppendLine(" from TBLCDSLCLMAST,TBLCDSLBOPOAHOLDER,TBLCDSLCOMPANY");
                lcsb.AppendLine(" where TBLCDSLCLMAST.cclientboid=TBLCDSLBOPOAHOLDER.cclientboid(+)");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOPOAHOLDER.nfirmnumber(+)");
                lcsb.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber={0} ", vFirmnumber);
                lcsb.AppendLine(" and TBLCDSLBOPOAHOLDER.cholder(+) in ('1','FRH') and TBLCDSLBOPOAHOLDER.Cpoastatus='N' ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCOMPANY.nfirmnumber");
                lcsb.AppendLine(" group by TBLCDSLCLMAST.nfirmnumber,TBLCDSLCLMAST.cclientboid) tbltemp ");
                // Branch, family, DP status and detail joins have no (+), so a client lacking any
                // of those rows drops out of the CTE and so out of the report.
                lcsb.AppendLine(" WHERE TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)  ");
                lcsb.AppendLine(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus  ");
                lcsb.AppendLine(" and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+)  ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltempled.nfirmnumber(+) ");
                // The ledger account code is matched to the BO id, which ties each client to its
                // ledger balance.
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltempled.caccountcode(+) ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.nfirmnumber= tbltemp.nfirmnumber(+) ");
                lcsb.AppendLine(" and TBLCDSLCLMAST.cclientboid=tbltemp.cclientboid(+) ");
                if (!string.IsNullOrWhiteSpace(lcBoidFilter))
                {
                    lcsb.AppendLine(lcBoidFilter);

                }
                // Ends the first CTE; the comma lets the holding CTE follow in the same with
                // clause.
                lcsb.AppendLine(" ), ");
                lcsb.AppendLine("  holding as  (select TBLCDSLBOHOLDINGNEW.NFIRMNUMBER AS NFIRMNUMBER, TBLCDSLBOHOLDINGNEW.cclientboid AS cclientboid, ");
                lcsb.AppendLine(" TBLCDSLBOHOLDINGNEW.cisincode AS CISINCODE,  TBLCDSLISIN.cisinshortname as cisinshortname,  TBLCDSLBOHOLDINGNEW.CSETTLEMENTID as CSETTLEMENTID, ");
                lcsb.AppendLine(" TBLCDSLBOHOLDINGNEW.dholdingdate AS dholdingdate, ");
                // Each holding row has one nholdingtype, so only one of these case columns is
                // non-null per row; the final select sums them per client and ISIN. Types 1 to 8
                // and 10 to 13 each have a column, and other types add no quantity.
                lcsb.AppendLine(" case  when nholdingtype = 1 then  nholdingqty  end as nfree, ");
                lcsb.AppendLine(" case  when nholdingtype = 2 then  nholdingqty  end as nlockin, ");
                lcsb.AppendLine(" case  when nholdingtype = 3 then  nholdingqty  end as npledge, ");
                lcsb.AppendLine(" case  when nholdingtype = 4 then  nholdingqty  end as nEarmarked, ");
                lcsb.AppendLine(" case  when nholdingtype = 5 then  nholdingqty  end as nSafekeep, ");
                lcsb.AppendLine(" case  when nholdingtype = 6 then  nholdingqty  end as nRematPend, ");
                lcsb.AppendLine(" case  when nholdingtype = 7 then  nholdingqty  end as nPledgorSetup, ");
                lcsb.AppendLine(" case  when nholdingtype = 8 then  nholdingqty  end as nRematLock, ");
                lcsb.AppendLine(" case  when nholdingtype = 10 then nholdingqty  end as nDematPendVar, ");
                lcsb.AppendLine(" case  when nholdingtype = 11 then nholdingqty  end as nDematClose, ");
                lcsb.AppendLine(" case  when nholdingtype = 12 then nholdingqty  end as nLending, ");
                lcsb.AppendLine(" case  when nholdingtype = 13 then nholdingqty  end as nPledgeeSetup, ");
                // Uses the market closing rate when it is present and nonzero; otherwise falls
                // back to the ISIN paid-up value. No market row for an ISIN gives null, nvl makes
                // it 0, and the paid-up value is used.
                lcsb.AppendLine(" Case nvl(market.nclosingrate, 0)   when 0 then  isinmaster.nclosingrate  Else  market.nclosingrate  end As nrate, ");
                // The market date is written as a constant column so every output row carries the
                // valuation date.
                lcsb.AppendFormat(" TO_DATE('{0}', 'dd/mm/yyyy') as dmrkdate ", vMARKETDATE.Date.ToString("dd/MM/yyyy"));
				
                lcsb.AppendLine(" From TBLCDSLBOHOLDINGNEW, TBLCDSLISIN, ");

                // market keeps one row per ISIN for the market date, taking the highest closing
                // rate and the lowest trimmed exchange id when several exchanges report.
                lcsb.AppendLine(" (select TBLCDSLMARKETnew.cisincode,  min(trim(TBLCDSLMARKETnew.cexchangeid))  as cexchangeid, max(TBLCDSLMARKETnew.nclosingrate) as nclosingrate ");
                lcsb.AppendLine(" From TBLCDSLMARKETnew  ");
                lcsb.AppendFormat(" where TBLCDSLMARKETnew.dlastclrateon=TO_DATE('{0:dd/MM/yyyy}','dd/mm/yyyy')    ", vMARKETDATE.Date.ToString("dd/MM/yyyy"));
                lcsb.AppendLine(" group by TBLCDSLMARKETnew.cisincode ");
                lcsb.AppendLine(" order by cisincode) market, ");

                lcsb.AppendLine(" (select TBLCDSLISIN.cisincode, TBLCDSLISIN.nisinpaidupval as nclosingrate from TBLCDSLISIN) isinmaster  ");
                lcsb.AppendFormat(" where TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ", vFirmnumber);
                lcsb.AppendFormat(" and TBLCDSLBOHOLDINGNEW.dholdingdate = TO_DATE('{0}', 'dd/MM/yyyy') ", vFROMDATE.Date.ToString("dd/MM/yyyy"));
                lcsb.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = TBLCDSLISIN.cisincode  ");
                lcsb.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = market.cisincode(+)  ");
                // isinmaster is joined without (+), but it reads from TBLCDSLISIN, the same table
                // already joined on ISIN code.
                lcsb.AppendLine(" and TBLCDSLBOHOLDINGNEW.cisincode = isinmaster.cisincode  ");
                lcsb.AppendLine(" ) ");
                // Grouping by client, ISIN, settlement id and holding date merges the type-split
                // rows into one row per holding. nrate and dmrkdate are in the group by so they
                // can be selected beside the sums.
                lcsb.AppendLine(" select holding.NFIRMNUMBER,holding.cclientboid,TBLCDSLCLMASTFILTER.CCLIENTNAME, holding.CISINCODE, holding.CISINSHORTNAME, ");
                lcsb.AppendLine(" holding.CSETTLEMENTID, holding.dholdingdate, sum(holding.nfree) as nfree, sum(holding.nlockin) as nlockin, ");
                lcsb.AppendLine(" sum(holding.npledge) as npledge, sum(holding.nEarmarked) as nEarmarked,sum(holding.nSafekeep) as nSafekeep, sum(holding.nRematPend) as nRematPend, ");
                lcsb.AppendLine(" sum(holding.nPledgorSetup) as nPledgorSetup,sum(holding.nRematLock) as nRematLock, ");
                // nvl inside the sums counts missing types as 0, so nCurrentBal is always a
                // number. A client holding only 20 pledged shares gets nCurrentBal 20, while nfree
                // stays null because a plain sum of only nulls is null.
                lcsb.AppendLine(" sum(nvl(holding.nfree,0)) + sum(nvl(holding.nlockin,0))+sum(nvl(holding.npledge,0))  as nCurrentBal, ");

                lcsb.AppendLine(" sum(holding.nDematPendVar) as nDematPendVar, sum(holding.nDematClose) as nDematClose, sum(holding.nLending) as nLending, sum(holding.nPledgeeSetup) as nPledgeeSetup, ");

                // Value includes safekeep, which nCurrentBal leaves out. With free 100, pledge 20,
                // safekeep 5 and rate 10, nCurrentBal is 120 and namt is 1250.
                lcsb.AppendLine(" nrate,(sum(nvl(holding.nfree,0)) + sum(nvl(holding.nlockin,0)) + sum(nvl(holding.npledge,0)) + sum(nvl(holding.nSafekeep,0))) * nrate as namt, ");

                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cbranchcode AS CBRANCHCODE, TBLCDSLCLMASTFILTER.cbranchname AS cbranchname, TBLCDSLCLMASTFILTER.cfamilycode AS CFAMILYCODE, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cfamilyname AS CFAMILYNAME,TBLCDSLCLMASTFILTER.cgroupcode,TBLCDSLCLMASTFILTER.CLDCLIENTCODE as CLDCLIENTCODE,TBLCDSLCLMASTFILTER.cClientShName,TBLCDSLCLMASTFILTER.cClientThName, ");

                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.ccustomerstatus,TBLCDSLCLMASTFILTER.cCustomerSubStatus,TBLCDSLCLMASTFILTER.cdpstatusdescription,TBLCDSLCLMASTFILTER.nbal,TBLCDSLCLMASTFILTER.cemailaddress, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cclientaddress1,TBLCDSLCLMASTFILTER.cclientaddress2,TBLCDSLCLMASTFILTER.cclientaddress3,TBLCDSLCLMASTFILTER.cclientcity, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cclientstate,TBLCDSLCLMASTFILTER.cclientcountry,TBLCDSLCLMASTFILTER.cclientpincode,TBLCDSLCLMASTFILTER.CCLIENTTELEPHONENO,TBLCDSLCLMASTFILTER.CCLIENTFAXNO, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cDigitalStatus,TBLCDSLCLMASTFILTER.cEasiFacility,TBLCDSLCLMASTFILTER.cOmitBoHoldingStatement,TBLCDSLCLMASTFILTER.cClientPOA,holding.dmrkdate ");
                // An inner join on firm and BO id, so holdings of clients dropped from
                // TBLCDSLCLMASTFILTER do not appear.
                lcsb.AppendLine(" from holding, TBLCDSLCLMASTFILTER where holding.nfirmnumber = TBLCDSLCLMASTFILTER.nfirmnumber ");
                lcsb.AppendLine(" and holding.cclientboid = TBLCDSLCLMASTFILTER.cclientboid ");
                lcsb.AppendLine(" group by holding.NFIRMNUMBER,holding.cclientboid,TBLCDSLCLMASTFILTER.CCLIENTNAME,holding.CISINCODE,holding.CISINSHORTNAME, ");
                lcsb.AppendLine(" holding.CSETTLEMENTID,holding.dholdingdate,TBLCDSLCLMASTFILTER.cbranchcode,TBLCDSLCLMASTFILTER.cbranchname,TBLCDSLCLMASTFILTER.cfamilycode, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cfamilyname,TBLCDSLCLMASTFILTER.cgroupcode,TBLCDSLCLMASTFILTER.CLDCLIENTCODE,TBLCDSLCLMASTFILTER.cClientShName, TBLCDSLCLMASTFILTER.cClientThName,TBLCDSLCLMASTFILTER.ccustomerstatus, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cCustomerSubStatus,TBLCDSLCLMASTFILTER.cdpstatusdescription, TBLCDSLCLMASTFILTER.nbal,TBLCDSLCLMASTFILTER.cemailaddress, TBLCDSLCLMASTFILTER.cclientaddress1, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.cclientaddress2, TBLCDSLCLMASTFILTER.cclientaddress3, TBLCDSLCLMASTFILTER.cclientcity,TBLCDSLCLMASTFILTER.cclientstate, TBLCDSLCLMASTFILTER.cclientcountry, TBLCDSLCLMASTFILTER.cclientpincode, ");
                lcsb.AppendLine(" TBLCDSLCLMASTFILTER.CCLIENTTELEPHONENO,TBLCDSLCLMASTFILTER.CCLIENTFAXNO, TBLCDSLCLMASTFILTER.cDigitalStatus,TBLCDSLCLMASTFILTER.cEasiFacility,TBLCDSLCLMASTFILTER.cOmitBoHoldingStatement,TBLCDSLCLMASTFILTER.cClientPOA,holding.dmrkdate,nrate ");
                lcsb.AppendLine(" order by nfirmnumber,cclientboid,cisincode  ");
                // On success the message is just OK; the query text is added only on failure.
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcsb.ToString());

            }
            catch (Exception e)
            {
                lcErrorMessage = "Error : " + e.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcsb.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a quoted Oracle literal: O'Neil
        /// becomes O''Neil. Null input returns null, and a null format argument is inserted as
        /// empty text.
        /// </summary>
        private static string EscapeSqlText(string vText)
        {
            return vText == null ? null : vText.Replace("'", "''");
        }
    }
}
