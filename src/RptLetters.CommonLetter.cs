/*
 * Builds Oracle SQL text for client letters and runs it through helpers inherited from the base
 * class. Two list methods return the active clients whose account opened, or who were issued
 * cheques, inside a date window. The letter-data method joins those clients with address, holder,
 * category and ledger-balance data, and fetches the firm's signatory row alongside. All three take
 * a branch-login flag that narrows results to the operator's branches. Each reports through the
 * ref message: "OK" on success, or stack-trace text with a null result on failure.
 */
using System;
using System.Text;
using System.Data;
using System.Globalization;
using System.Collections.Generic;

namespace TelraVio
{
    public partial class RptLetters : ValidateConnection
    {
        /// <summary>
        /// Lists distinct active clients of one firm whose account opening date falls inside the
        /// inclusive vFROMDATE to vTODATE window, ordered by client id. When lbReturnError is true
        /// the generated SQL is appended to the "OK" message, with no separator, so callers can
        /// inspect it.
        /// </summary>
        public System.Data.DataTable GetClientListForCommonLetter(Int64 vFirmnumber,
                                                                    DateTime vFROMDATE,
                                                                    DateTime vTODATE,
                                                                    bool vIsBranchlogin,
                                                                    string vFinancialyear,
                                                                    string vUsername,
                                                                    ref string lcErrorMessage,
                                                                    bool lbReturnError = false)
        {
            // Declared outside the try so the catch block can append the partly built query text
            // to the error message.
            StringBuilder lo_Query = null;
            try
            {
                lo_Query = new StringBuilder();
                // distinct keeps one row per client even if a joined table has several matching
                // rows.
                lo_Query.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                lo_Query.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLMAST.cclientstatus,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate ");
                lo_Query.AppendLine(" from TBLCDSLCLMAST,   TBLCDSLDPSTATUS,TBLCDSLCLDETAILS ");
                // Trim makes padded status codes such as 'A ' match too; only statuses ACT and A
                // pass.
                lo_Query.AppendLine(" where  trim(TBLCDSLCLMAST.cclientstatus) in ('ACT','A') ");
                lo_Query.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lo_Query.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                // Both bounds are inclusive and compared as dates. The .NET pattern dd/MM/yyyy is
                // paired with Oracle's dd/mm/yyyy so the text parses back into the same day.
                lo_Query.AppendFormat("and TBLCDSLCLDETAILS.daccountopeningdate >=to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                lo_Query.AppendFormat("and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));
                // The firm number is a 64-bit integer, so it is placed into the SQL as a bare
                // number without quotes.
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                // Oracle (+) outer join: clients whose status has no description row are still
                // listed, with a null cdpstatusdescription.
                lo_Query.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                // For branch users the branch code must be in the union of two sets. The first is
                // branches assigned in tblCdslInetuser for this year, firm and operator. The
                // second is sub-branches in TBLCDSLIESUBBRANCH where Callowdplogin is 'Y'. The
                // closing parenthesis of the IN list is written in the second fragment, so the two
                // appends must stay together.
                if (vIsBranchlogin)
                {
                    lo_Query.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vUsername));
                    lo_Query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlText(vUsername));
                }
                lo_Query.AppendLine(" order by TBLCDSLCLMAST.cclientboid");

                // Set before execution, so a failure inside ExecuteDataTable replaces it in the
                // catch block.
                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    lcErrorMessage = "OK" + lo_Query.ToString();
                }
                return ExecuteDataTable(lo_Query.ToString());
            }
            catch (Exception ex)
            {
                // Reports the stack trace and the SQL text, not the exception message, and returns
                // null so callers must check for a null table.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lo_Query.ToString();
                return null;
            }
        }
        /// <summary>
        /// Returns a DataSet with two queries, TblMain holding one row per matching client with its
        /// letter fields and ledger balance, and TblAuthSign holding the firm's signatory. Optional
        /// filters are added only when their inputs are non-blank. vSORTORDER picks one of eight
        /// orderings.
        /// </summary>
        public System.Data.DataSet GetDataForCommonLetterData(Int64 lnFirmNumber,
                                                              DateTime vFROMDATE,
                                                              DateTime vTODATE,
                                                              bool vIsincludeFinance,
                                                              DateTime? vDLDBALANCEDATE,
                                                              string vFinancialYear,
                                                              double vLedgerBal,
                                                              string vFROMCLIENTNAME,
                                                              string vTOCLIENTNAME,
                                                              bool vIsALPHA,
                                                              string vFROMCLIENTID,
                                                              string vTOCLIENTID,
                                                              bool vIsCODE,
                                                              string vUDSClients,
                                                              bool vIsNONE,
                                                              string vBranch,
                                                              string vGroup,
                                                              string vFromFamily,
                                                              string vToFamily,
                                                              string vEXTRAGROUPCODE,
                                                              Int32 vSORTORDER,
                                                              bool vIsBranchlogin,
                                                              string vFinancialyear,
                                                              string vUsername,
                                                              ref string lcErrorMessage,
                                                              bool lbReturnError = false)
        {
            // Collects optional WHERE fragments. Each begins with And, so they can be chained onto
            // the fixed join conditions in any combination.
            string lcFilter = string.Empty;
            string lcOrderBy = string.Empty;
            StringBuilder lo_Query = null;
            StringBuilder lo_Sign = null;
            try
            {
                lo_Query = new StringBuilder();
                lo_Sign = new StringBuilder();
                // Branch and group are trimmed before comparison, so ' B01 ' matches branch code
                // B01.
                if (!string.IsNullOrWhiteSpace(vBranch))
                {
                    lcFilter += string.Format(" And  (TBLCDSLCLMAST.cbranchcode) = '{0}' ", EscapeSqlText(vBranch.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(vGroup))
                {
                    lcFilter += string.Format(" And  (TBLCDSLCLMAST.cgroupcode) = '{0}' ", EscapeSqlText(vGroup.Trim()));
                }
                // The family range applies only when both ends are given. With only one end, no
                // family filter is added at all.
                if (!string.IsNullOrWhiteSpace(vFromFamily) && !string.IsNullOrWhiteSpace(vToFamily))
                {
                    lcFilter += string.Format(" And ( TBLCDSLCLMAST.cfamilycode >= '{0}' and  TBLCDSLCLMAST.cfamilycode <= '{1}' ) ", EscapeSqlText(vFromFamily), EscapeSqlText(vToFamily));
                }
                // The name range needs both names and vIsALPHA. For example 'A' to 'M' keeps names
                // sorting between them under the database's string ordering. A name such as
                // 'Mehta' sorts after 'M' and is excluded. The & operators evaluate every operand,
                // which is harmless here because IsNullOrWhiteSpace accepts null.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTNAME) & !string.IsNullOrWhiteSpace(vTOCLIENTNAME) & vIsALPHA == true)
                {
                    lcFilter += string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", EscapeSqlText(vFROMCLIENTNAME.Trim()));
                    lcFilter += string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", EscapeSqlText(vTOCLIENTNAME.Trim()));
                }
                // Client ids are compared as strings, so the range is lexicographic. The ends are
                // not trimmed, unlike the name range.
                if (!string.IsNullOrWhiteSpace(vFROMCLIENTID) & !string.IsNullOrWhiteSpace(vTOCLIENTID) & vIsCODE == true)
                {
                    lcFilter += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSqlText(vFROMCLIENTID));
                    lcFilter += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSqlText(vTOCLIENTID));
                }
                // tblcdslextragrmast is outer-joined below. Filtering on its code keeps only
                // clients that do have a row with that extra group code.
                if (!string.IsNullOrWhiteSpace(vEXTRAGROUPCODE))
                {
                    lcFilter += string.Format(" And  tblcdslextragrmast.cextragrcode = '{0}' ", EscapeSqlText(vEXTRAGROUPCODE));
                }
                // Used only with vIsNONE set. The IN list text comes from BuildLetterClientList
                // and is inserted as is, without quoting here.
                if (!string.IsNullOrWhiteSpace(vUDSClients) & vIsNONE == true)
                {
                    lcFilter += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildLetterClientList(vUDSClients));
                }
                // Same branch restriction as in the list methods, built from lnFirmNumber.
                if (vIsBranchlogin)
                {
                    lcFilter += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), lnFirmNumber, EscapeSqlText(vUsername));
                    lcFilter += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlText(vUsername));
                }
                // Every ordering ends with cclientboid so ties have a fixed order. A value outside
                // 0 to 7 leaves lcOrderBy empty and the query runs unsorted.
                switch (vSORTORDER)
                {
                    case 0:
                        {
                            lcOrderBy = " Order by cclientboid"; break;
                        }
                    case 1:
                        {
                            lcOrderBy = " Order by cclientname,cclientboid"; break;
                        }
                    case 2:
                        {
                            lcOrderBy = " Order by cbranchname,cclientboid"; break;
                        }
                    case 3:
                        {
                            lcOrderBy = " Order by cbranchname,cclientname,cclientboid"; break;
                        }
                    case 4:
                        {
                            lcOrderBy = " Order by CCLIENTPINCODE,cclientboid"; break;
                        }
                    case 5:
                        {
                            lcOrderBy = " Order by CCLIENTPINCODE,cclientname,cclientboid"; break;
                        }
                    case 6:
                        {
                            lcOrderBy = " Order by CCLIENTPINCODE,cbranchname,cclientboid"; break;
                        }
                    case 7:
                        {
                            lcOrderBy = " Order by CCLIENTPINCODE,cbranchname,cclientname,cclientboid"; break;
                        }
                }
                // Main query. Address parts are wrapped in initcap, and nvl supplies a blank for
                // missing values.
                lo_Query.AppendLine("select TBLCDSLCLDETAILS.nfirmnumber,TBLCDSLCLDETAILS.cclientboid, TBLCDSLCLMAST.cclientname, ");
                lo_Query.AppendLine(" initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,'')) as CCLIENTADDRESS1,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2,'')) as CCLIENTADDRESS2 , initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3,'')) as CCLIENTADDRESS3, ");
                // cclientcityPin joins city and pin. City PUNE with pin 411001 gives 'Pune, Pin :
                // 411001'. With no city the result is 'Pin : 411001'.
                lo_Query.AppendLine(" initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY,initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,  decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',initcap(nvl(TBLCDSLCLDETAILS.cclientcity,''))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,'')  AS cclientcityPin,nvl(TBLCDSLCLDETAILS.cclientpincode,'') as cclientpincode, ");
                lo_Query.AppendLine(" nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELEPHONENO, nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELNODIGITAL, ");
                lo_Query.AppendLine(" nvl(TBLCDSLCLDETAILS.cclientfaxno,' ') as cclientfaxno, TBLCDSLCLDETAILS.cemailaddress, TBLCDSLCLDETAILS.cemailaddress as CEMAILADDRESSORIGNAL, ");
                lo_Query.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry,TBLCDSLCLMAST.cbranchcode,tblcdslbrmast.cbranchname,");
                // Builds the second holder's full name from suffix, title, first, middle and last
                // name with single spaces. Only the outer ends are trimmed, so a missing middle
                // part leaves a double space inside.
                lo_Query.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '') || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '')) || ' ' || ");
                lo_Query.AppendLine("     trim(nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '')) || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '')) || ' ' || ");
                lo_Query.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cshlastname, ''))) as cClientShName, ");
                lo_Query.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '') || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '')) || ' ' || ");
                lo_Query.AppendLine("     trim(nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '')) || ' ' ||trim(nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '')) || ' ' || ");
                lo_Query.AppendLine("       trim(nvl(TBLCDSLCUSTSTHOLDER.cthlastname, ''))) as cClientThName, ");
                lo_Query.AppendLine(" ' ' as  CCUSTOMERSTATUS,TBLCDSLCUSTSUBSTATUS.ccustomerstatus as cSubStatus, ");
                lo_Query.AppendLine(" TBLCDSLAILOOKUP.CAIDESCRIPTION,TBLCDSLCUSTOCCUPATION.CCUSTOMEROCCUPATIONTYPE,TBLCDSLCUSTCATEGORY.CCUSTOMERCATEGORY, ");
                lo_Query.AppendLine(" TBLCDSLCLFLAGDETAILS.CEMAILOF,TBLCDSLCLFLAGDETAILS.CMOBILEOF,TBLCDSLCLMAST.cldclientcode,TBLCDSLCLDETAILS.daccountopeningdate, ");
                lo_Query.AppendLine("nvl(tempbal.nledbal,0) as nledbal,nvl(TBLCDSLCLBACKOFFDETAILS.cemailaddresscc,' ') as cemailaddresscc,nvl(TBLCDSLCLBACKOFFDETAILS.cemailaddressbcc,' ') as cemailaddressbcc ,tblcdslcldetails.citpannumber ,tblcdslcldetails.citpannumber as CITPANNUMBERORIGNAL,  ");
                lo_Query.AppendLine("TBLCDSLCUSTSTHOLDER.CSHEMAILID,TBLCDSLCUSTSTHOLDER.Cshmobilenumber,TBLCDSLCUSTSTHOLDER.CSHISDCODE, ");
                lo_Query.AppendLine("TBLCDSLCUSTSTHOLDER.CTHEMAILID,TBLCDSLCUSTSTHOLDER.CThmobilenumber,TBLCDSLCUSTSTHOLDER.CtHISDCODE  ");
                lo_Query.AppendLine("from TBLCDSLCOMPANY, TBLCDSLCLDETAILS, TBLCDSLCLMAST,tblcdslbrmast,tblcdslextragrmast,TBLCDSLCUSTSTHOLDER, ");
                // Grouping sub-statuses by code and taking max(ccustomerstatus) gives one row per
                // code, so the later join cannot duplicate client rows.
                lo_Query.AppendLine(" (select ccustomersubstatuscode,max(ccustomerstatus) as ccustomerstatus from tblcdslcustsubstatus group by ccustomersubstatuscode)   TBLCDSLCUSTSUBSTATUS,TBLCDSLCUSTOCCUPATION,TBLCDSLCUSTCATEGORY,TBLCDSLAILOOKUP,TBLCDSLCLFLAGDETAILS,TBLCDSLCLBACKOFFDETAILS, ");
                // tempbal sums debits minus credits per firm and account code. The client id is
                // matched against caccountcode below.
                lo_Query.AppendLine(" ( select TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.caccountcode,nvl(sum(TBLCDSLLEDGER.nledgerdebitamt)-sum(TBLCDSLLEDGER.nledgercreditamt),0) as nledbal from TBLCDSLLEDGER   ");
                // When finance is excluded, the firm filter becomes -1. The subquery then matches
                // only ledger rows stored under firm -1, and the outer join below still keeps
                // every client.
                lo_Query.AppendFormat("where TBLCDSLLEDGER.nfirmnumber = {0} ", vIsincludeFinance ? lnFirmNumber : -1);
                if (vIsincludeFinance)
                {
                    lo_Query.AppendFormat("and TBLCDSLLEDGER.cfinancialyear='{0}' ", EscapeSqlText(vFinancialYear));
                    // vDLDBALANCEDATE must have a value whenever vIsincludeFinance is true.
                    // Otherwise .Value throws, and the method returns null through the catch
                    // block.
                    lo_Query.AppendFormat("and TBLCDSLLEDGER.dledgerdate<=to_date('{0}','dd/mm/yyyy') ", vDLDBALANCEDATE.Value.ToString("dd/MM/yyyy"));
                }
                lo_Query.AppendLine(" group by TBLCDSLLEDGER.nfirmnumber,TBLCDSLLEDGER.caccountcode ");
                // A zero vLedgerBal means no balance threshold. A value of 500 keeps only accounts
                // whose debit minus credit is at least 500. InvariantCulture keeps the decimal
                // point as '.' in the SQL.
                if (vLedgerBal != 0)
                {
                    lo_Query.AppendFormat(CultureInfo.InvariantCulture, " having sum(TBLCDSLLEDGER.nledgerdebitamt)-sum(TBLCDSLLEDGER.nledgercreditamt) >={0} ", vLedgerBal);
                }
                lo_Query.AppendLine(" ) tempbal ");
                // Fixed join conditions follow. Lookup tables use Oracle (+) so missing holder,
                // flag, back-office, category or occupation rows leave nulls rather than dropping
                // the client.
                lo_Query.AppendFormat("where TBLCDSLCOMPANY.nfirmnumber = {0} ", lnFirmNumber);
                lo_Query.AppendLine("and TBLCDSLCLDETAILS.nfirmnumber = TBLCDSLCOMPANY.nfirmnumber ");
                lo_Query.AppendLine("and TBLCDSLCLDETAILS.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lo_Query.AppendLine("and TBLCDSLCLDETAILS.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lo_Query.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslextragrmast.nfirmnumber(+) ");
                lo_Query.AppendLine(" and TBLCDSLCLMAST.cclientboid = tblcdslextragrmast.cclientboid(+) ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+) ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+) ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLFLAGDETAILS.nfirmnumber(+) ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLFLAGDETAILS.cclientboid(+) ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLBACKOFFDETAILS.nfirmnumber(+) ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLBACKOFFDETAILS.cclientboid(+) ");
                // AppendFormat with no arguments adds no newline, so these fragments run on one
                // line. Each starts with a space so the keywords stay separated.
                lo_Query.AppendFormat(" and TBLCDSLCLDETAILS.CCUSTOMERSUBSTATUSCODE = ");
                lo_Query.AppendFormat("      TBLCDSLCUSTSUBSTATUS.CCUSTOMERSUBSTATUSCODE(+)  ");
                lo_Query.AppendLine(" and TBLCDSLCLDETAILS.Ccustomeroccupation=TBLCDSLCUSTOCCUPATION.CCDSLOCCUPATION(+) ");
                lo_Query.AppendLine(" and TBLCDSLCLDETAILS.ccustomercategorycode = TBLCDSLCUSTCATEGORY.ccustomercategorycode(+) ");
                lo_Query.AppendLine(" and TBLCDSLCLDETAILS.caicode=TBLCDSLAILOOKUP.caicode (+) ");
                lo_Query.AppendLine(" and TBLCDSLCLDETAILS.ccustomerproductno = TBLCDSLAILOOKUP.ccustomerproductno(+)  ");
                // With finance included the join to tempbal is inner, so clients without ledger
                // rows, or below the vLedgerBal threshold, are dropped. Without it the join is
                // outer, and nvl turns the missing balance into 0.
                if (vIsincludeFinance)
                {
                    lo_Query.AppendLine("and TBLCDSLCLMAST.nfirmnumber = tempbal.nfirmnumber ");
                    lo_Query.AppendLine("and TBLCDSLCLMAST.cclientboid = tempbal.caccountcode ");
                }
                else
                {
                    lo_Query.AppendLine("and TBLCDSLCLMAST.nfirmnumber = tempbal.nfirmnumber(+) ");
                    lo_Query.AppendLine("and TBLCDSLCLMAST.cclientboid = tempbal.caccountcode(+) ");
                }
                // Same inclusive opening-date window as GetClientListForCommonLetter.
                lo_Query.AppendFormat("and TBLCDSLCLDETAILS.daccountopeningdate >=to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                lo_Query.AppendFormat("and TBLCDSLCLDETAILS.daccountopeningdate <= to_date('{0}', 'dd/mm/yyyy') ", vTODATE.ToString("dd/MM/yyyy"));
                lo_Query.AppendLine("and  trim(TBLCDSLCLMAST.cclientstatus) in ('ACT','A') ");
                lo_Query.AppendLine("and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber ");
                lo_Query.AppendLine("and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode ");
                // The optional filters go after the fixed conditions and before ORDER BY, which
                // must come last.
                if (!string.IsNullOrWhiteSpace(lcFilter))
                {
                    lo_Query.AppendLine(lcFilter);
                }
                // An empty lcOrderBy only appends a line break.
                lo_Query.AppendLine(lcOrderBy);

                // Second query: the firm's authorised signatory and print-signature setting. It
                // joins TBLCDSLREPORT on firm and reads only report code 21.
                lo_Sign.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                lo_Sign.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                lo_Sign.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                lo_Sign.AppendFormat(" and TBLCDSLREPORT.nreportcode=21 ");

                // Each query carries the table name it is stored under in the result. Callers read
                // the results by these names: TblMain and TblAuthSign.
                List<lcQueryList> lo_TableQuery = new List<lcQueryList>();
                lo_TableQuery.Add(new lcQueryList { lcQuery = lo_Query.ToString(), lcTableName = "TblMain" });
                lo_TableQuery.Add(new lcQueryList { lcQuery = lo_Sign.ToString(), lcTableName = "TblAuthSign" });
                // Runs both queries. The method then returns the shared loDataSet field, so the
                // tables come from whatever this call leaves there.
                ExecuteQueryUsingThread(lo_TableQuery);

                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    // Debug mode adds both SQL texts on separate lines after "OK".
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lo_Query.ToString() +
                                     System.Environment.NewLine + lo_Sign.ToString();
                }
                // The returned DataSet is the class field itself, not a copy made by this method.
                return loDataSet;
            }
            catch (Exception ex)
            {
                // Unlike the list methods, only the stack trace is reported here, not the query
                // text.
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }

        /// <summary>
        /// Lists distinct active clients of one firm that have a cheque record issued inside the
        /// inclusive date window, ordered by client id. A client with several such cheques still
        /// appears once because of distinct.
        /// </summary>
        public System.Data.DataTable GetClientListForDISLetter(Int64 vFirmnumber,
                                                                    DateTime vFROMDATE, DateTime vTODATE, bool vIsBranchlogin, string vFinancialyear,
                                                                    string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lo_Query = null;
            try
            {
                lo_Query = new StringBuilder();
                lo_Query.AppendLine(" select distinct TBLCDSLCLMAST.nfirmnumber as nfirmnumber, ");
                lo_Query.AppendLine(" TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cclientname as cClientName,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cclientstatus,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription,TBLCDSLCLDETAILS.daccountopeningdate,TBLCDSLCLDETAILS.daccountclosingdate  ");
                // tblcdslparameter is joined only by firm number. It supplies the
                // cdisletterpostresponse setting used in the CASE condition below.
                lo_Query.AppendLine(" from TBLCDSLCLMAST,   TBLCDSLDPSTATUS,TBLCDSLCLDETAILS,TBLCDSLCLIENTCHQ,tblcdslparameter ");
                lo_Query.AppendLine(" where  trim(TBLCDSLCLMAST.cclientstatus) in ('ACT','A') ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = {0} ", vFirmnumber);
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid ");
                lo_Query.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                // Both the cheque table and the client master are tied to the firm, and cheques
                // are matched to clients by firm and client id.
                lo_Query.AppendFormat(" and TBLCDSLCLIENTCHQ.nfirmnumber = {0} ", vFirmnumber);
                // The issued-on range is parenthesised as one condition, and both ends are
                // inclusive.
                lo_Query.AppendFormat(" and (TBLCDSLCLIENTCHQ.dissuedon >= to_date('{0}', 'dd/mm/yyyy') ", vFROMDATE.ToString("dd/MM/yyyy"));
                lo_Query.AppendFormat(" and  TBLCDSLCLIENTCHQ.dissuedon <= to_date('{0}', 'dd/mm/yyyy') ) ", vTODATE.ToString("dd/MM/yyyy"));
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLIENTCHQ.nfirmnumber ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLIENTCHQ.cclientboid ");
                lo_Query.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber = tblcdslparameter.nfirmnumber ");
                // The CASE yields 1 in two cases. One is when the post-response setting is 'Y' and
                // the cheque's Cstatusflag is 'T'. The other is when the setting is 'N'. In every
                // other case it yields null, so '1 = null' is not true and the row is excluded.
                // For example, setting 'Y' with flag 'P' drops that cheque.
                lo_Query.AppendFormat(" and 1 = (case                                                                                  ");
                lo_Query.AppendFormat("      when tblcdslparameter.cdisletterpostresponse='Y' and  TBLCDSLCLIENTCHQ.Cstatusflag='T' then  ");
                lo_Query.AppendFormat("                                                                                                ");
                lo_Query.AppendFormat("       1                                                                                        ");
                lo_Query.AppendFormat("      when tblcdslparameter.cdisletterpostresponse='N' then                                        ");
                lo_Query.AppendFormat("       1                                                                                        ");
                lo_Query.AppendFormat("  end)                                                                                          ");
                // Same two-part branch restriction as in the other methods.
                if (vIsBranchlogin)
                {
                    lo_Query.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlText(vFinancialyear), vFirmnumber, EscapeSqlText(vUsername));
                    lo_Query.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, EscapeSqlText(vUsername));
                }
                lo_Query.AppendLine(" order by TBLCDSLCLMAST.cclientboid");

                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    lcErrorMessage = "OK" + lo_Query.ToString();
                }
                // "OK" is set before execution, so a failure replaces it in the catch block.
                return ExecuteDataTable(lo_Query.ToString());
            }
            catch (Exception ex)
            {
                // The message carries the stack trace plus the SQL text, and the method returns
                // null.
                lcErrorMessage = ex.StackTrace.ToString() + " " + lo_Query.ToString();
                return null;
            }
        }
    }
}
