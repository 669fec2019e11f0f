/*
 * Assembles and runs the data fetch for the exceptional holding report. The caller's filter
 * options become SQL WHERE fragments and an ORDER BY clause, and the firm's two rate-lookup flags
 * are read from TBLCDSLPARAMETER. ExceptionalClientholdingquery then writes the Oracle SELECT text
 * into two StringBuilders, whose joined text forms a single statement. That statement is queued,
 * tagged TblMain, together with a notes query for the firm, and both are handed to
 * ExecuteQueryUsingThread. lcErrorMessage ends up as "OK" or as a failure message, optionally with
 * the generated SQL, and any exception is rethrown after that message is set.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        //******************************************************************************************************************// 
        //                                  Get Data For Exceptional Hold Report                                            //
        //*******************************************************************************************************************//
        #region Get Data For Exceptional Hold Report

        /// <summary>
        /// 
        /// Procedure Name  : GetDataForExceptionalHoldReport
        ///                                                                     
        /// Description     : Retrieve records for Exceptional Hold report 
        ///                                                                        
        /// Date            : 3 AUG 2018
        ///                                                                        
        /// Reference       : None

        ///                                                                                 
        /// parameters      :                                                               
        ///                 vnFirmnumber   as   long          :-  Firmnumber
        ///                 vcDestination  as   string        :-  Destination
        ///  
        /// </summary>
        /// <returns>
        /// DataSet loDataSet
        /// </returns>
        public DataSet GetDataForExceptionalHoldReport(long vnFirmnumber, string vcDestination,
            string vOption, DateTime vFromTranDate, DateTime vToTranDate, string vcBranchcode,
            string vcGroupcode, string vcFamilyFrom, string vcFamilyTo, bool vIsAlpha,
            string vcClientNameFrom, string vcClientNameTo, bool vIsCode, string vcClientCodeFrom,
            string vcClientCodeTo, bool vIsNone, string vClientUds, DateTime vHoldDate,
            bool vIsShowVal, DateTime vMarketdate, int vnExchId, bool vIsLedger,
            DateTime vLedgerDate, int vnSortOrder, bool vIsClientList, bool IsShowPledgee, bool vIspermenentaddr,
            bool vIsEasy, bool vIsExcludeEasy, bool vIsExcludeDigital, bool vIsDigital, DateTime vAcOpenFromDate, DateTime vAcOpenToDate, string vclientstatus, string vcFinancialyear
                            , string vFormName, bool vIsBranchlogin, string vUsername, ref string lcErrorMessage, bool lbReturnError = false)
        {
            // Collects the optional filters. Every fragment starts with " And" or " and", so the
            // whole string can be appended after the fixed join conditions in either generated
            // SELECT without extra glue.
            string lcWhere = string.Empty;
            // Set by the sort switch below and passed on as vAddrQuery, which the query builder
            // writes at the very end of the statement.
            string lcOrderBy = null;
            // lcMainQry receives the holding SELECT and lcTransactionQry receives the no-holding
            // SELECT plus the trailing ORDER BY. The catch block also reads both to report the
            // SQL.
            StringBuilder lcMainQry = null;
            StringBuilder lcTransactionQry = null;
            string lcQueryResult = string.Empty;
            // Stays empty and is passed as vDigitalBouncemailFile, which is spliced into the FROM
            // list ahead of TBLCDSLCLBACKOFFDETAILS; as passed here it adds no table.
            string lcTransactionQuery = string.Empty;
            try
            {
                // Each text filter is passed through EscapeSqlLiteral before it is placed inside
                // quotes. A null or blank value adds no condition.
                if (!string.IsNullOrWhiteSpace(vcBranchcode))
                {
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", EscapeSqlLiteral(vcBranchcode));
                }

                if (!string.IsNullOrWhiteSpace(vcGroupcode))
                {
                    // The group code is trimmed before it is compared, while the branch code above
                    // is used as given.
                    lcWhere = lcWhere + string.Format(" And  (TBLCDSLCLMAST.cgroupcode) = '{0}' ", EscapeSqlLiteral(vcGroupcode.Trim()));
                }

                // A range filter is added only when both ends are supplied; one end alone is
                // ignored. The comparison is on strings, so both ends are inclusive and the order
                // follows the database's character ordering.
                if (!string.IsNullOrWhiteSpace(vcFamilyFrom) && !string.IsNullOrWhiteSpace(vcFamilyTo))
                {
                    lcWhere = lcWhere + string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", EscapeSqlLiteral(vcFamilyFrom));
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", EscapeSqlLiteral(vcFamilyTo));
                }

                // The client-name range also needs vIsAlpha, and the client-code range below needs
                // vIsCode, so leftover range values are ignored when their flag is off.
                if (!string.IsNullOrWhiteSpace(vcClientNameFrom) && !string.IsNullOrWhiteSpace(vcClientNameTo) && vIsAlpha == true)
                {
                    lcWhere = lcWhere + string.Format(" And (TBLCDSLCLMAST.cClientname >= '{0}' ", EscapeSqlLiteral(vcClientNameFrom));
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.cClientname <= '{0}' )", EscapeSqlLiteral(vcClientNameTo));
                }

                if (!string.IsNullOrWhiteSpace(vcClientCodeFrom) && !string.IsNullOrWhiteSpace(vcClientCodeTo) && vIsCode == true)
                {
                    lcWhere = lcWhere + string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSqlLiteral(vcClientCodeFrom));
                    lcWhere = lcWhere + string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSqlLiteral(vcClientCodeTo));
                }

                // The list in vClientUds is turned into a SQL IN list by BuildSqlInList, and it
                // applies only when vIsNone is set.
                if (!string.IsNullOrWhiteSpace(vClientUds) && vIsNone == true)
                {
                    lcWhere = lcWhere + string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildSqlInList(vClientUds));
                }

                // The two digital flags act as a pair. A cDigitalStatus filter is added only when
                // exactly one of them is true; both true or both false leaves that column
                // unfiltered.
                if (vIsExcludeDigital == true && vIsDigital == false)
                {
                    lcWhere = lcWhere + " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'N' ";
                }

                if (vIsDigital == true && vIsExcludeDigital == false)
                {
                    lcWhere = lcWhere + " And  TBLCDSLCLBACKOFFDETAILS.cDigitalStatus = 'Y' ";
                }

                // A status of "L" or a single space adds no status filter. Otherwise the trimmed
                // value selects a clause, and most one-letter and three-letter codes match either
                // stored form. The active case instead compares only the first stored character
                // with the first character of vclientstatus, so "ACT" produces substr(...,1,1)=
                // 'A'. Any value not listed adds nothing.
                if (vclientstatus != "L" && vclientstatus != " ")
                {

                    if (vclientstatus.Trim() == "A" || vclientstatus.Trim() == "ACT")
                        lcWhere = lcWhere + string.Format(" And  substr(TBLCDSLCLMAST.cclientstatus,1,1)= '{0}' ", vclientstatus.Substring(0, 1));

                    else if (vclientstatus.Trim() == "C" || vclientstatus.Trim() == "CLS")
                        lcWhere = lcWhere + string.Format(" And  trim(TBLCDSLCLMAST.cclientstatus) in ('C','CLS')  ");

                    else if (vclientstatus.Trim() == "Y" || vclientstatus.Trim() == "PAC")
                        lcWhere = lcWhere + string.Format(" And  trim(TBLCDSLCLMAST.cclientstatus) in ('Y','PAC') ");

                    else if (vclientstatus.Trim() == "X" || vclientstatus.Trim() == "TBC")
                        lcWhere = lcWhere + string.Format(" And  trim(TBLCDSLCLMAST.cclientstatus)  in ('X','TBC') ");

                }

                // Limits clients to branches linked to the operator: rows in tblCdslInetuser for
                // this financial year and firm, unioned with sub-branches in TBLCDSLIESUBBRANCH
                // that have Callowdplogin 'Y'. The IN list's opening parenthesis is closed only at
                // the end of the second fragment, so the two appends must stay together and in
                // this order.
                if (vIsBranchlogin == true)
                {
                    lcWhere = lcWhere + string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vcFinancialyear), vnFirmnumber, EscapeSqlLiteral(vUsername));
                    lcWhere = lcWhere + string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vnFirmnumber, EscapeSqlLiteral(vUsername));
                }

                // Works the same way as the digital pair: only one of the two flags may be set.
                // Including keeps clients with either flag 'Y', and excluding keeps only clients
                // with both flags 'N'.
                if (vIsEasy == true && vIsExcludeEasy == false)
                {
                    lcWhere = lcWhere + " and (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY='Y' or TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT='Y' ) ";
                }

                if (vIsExcludeEasy == true && vIsEasy == false)
                {
                    lcWhere = lcWhere + " and (TBLCDSLCLBACKOFFDETAILS.CEASIESTFACILITY='N' and TBLCDSLCLBACKOFFDETAILS.COMITTRANSACTIONSTATEMENT='N' )  ";
                }

                // Picks the leading sort columns, and every choice ends with cclientboid. Values
                // outside 0 to 7 fall to the default, which matches 0. The builder appends
                // ",NHOLDINGTYPE,CISINSHORTNAME, CISINCODE" after this clause, so sort order 3
                // finally sorts by cbranchname, cclientname, cclientboid, NHOLDINGTYPE,
                // CISINSHORTNAME, CISINCODE.
                switch (vnSortOrder)
                {
                    case 0://Client Code
                    default:
                        lcOrderBy = " Order By  cclientboid ";
                        break;
                    case 1://Client Name
                        lcOrderBy = " Order By  cclientname, cclientboid ";
                        break;
                    case 2://Branch
                        lcOrderBy = " Order By  cbranchname, cclientboid ";
                        break;
                    case 3://Branch + Client name
                        lcOrderBy = " Order By  cbranchname, cclientname, cclientboid ";
                        break;
                    case 4://Pincode
                        lcOrderBy = " Order By  cclientpincode, cclientboid ";
                        break;
                    case 5://Pincode + Client Name
                        lcOrderBy = " Order By  cclientpincode, cclientname, cclientboid ";
                        break;
                    case 6://Pincode + Branch
                        lcOrderBy = " Order By  cclientpincode, cbranchname, cclientboid ";
                        break;
                    case 7://Pincode + Branch + Client Name
                        lcOrderBy = " Order By  cclientpincode, cbranchname, cclientname, cclientboid ";
                        break;
                }

                lcMainQry = new StringBuilder();
                lcTransactionQry = new StringBuilder();

                // Only the "ExcNoHoldWithNoTran" option sets this flag, which tells the builder to
                // write the no-holding SELECT. The same option also suppresses the holding SELECT,
                // so for any vOption exactly one of the two SELECT texts is produced.
                Boolean lcIsBalZero = false;
                if (vOption == "ExcNoHoldWithNoTran")
                {
                    lcIsBalZero = true;
                }

                #region New--

                lcMainQry = new StringBuilder();
                lcTransactionQry = new StringBuilder();

                // Reads the firm's face-value and last-closing-rate flags. Rows[0] assumes the
                // firm has a parameter row; if it has none, the indexer throws and the catch block
                // reports the error.
                string lcParamQuery = string.Format("select TBLCDSLPARAMETER.cgetfacevalue,TBLCDSLPARAMETER.cgetlastclrate from TBLCDSLPARAMETER where nfirmnumber= {0} ", vnFirmnumber);
                DataTable ldtRecords = new DataTable();

                ldtRecords = ExecuteDataTable(lcParamQuery.ToString());


                string lcgetfacevalue = ldtRecords.Rows[0]["cgetfacevalue"].ToString();
                string lcgetlastclrate = ldtRecords.Rows[0]["cgetlastclrate"].ToString();

                // Each date is passed as a dd/MM/yyyy string because the generated SQL parses
                // every one with TO_DATE(...,'dd/MM/yyyy'). The argument order is significant. The
                // market date becomes the closing-rate date, lcWhere becomes the extra condition,
                // and lcOrderBy becomes vAddrQuery, which ends the statement.
                ExceptionalClientholdingquery(lcMainQry, lcTransactionQry, vOption, vIsShowVal, lcTransactionQuery, vnFirmnumber, vMarketdate.Date.ToString("dd/MM/yyyy"), vHoldDate.Date.ToString("dd/MM/yyyy"), vnExchId, vcDestination, IsShowPledgee,
                    lcIsBalZero, vIspermenentaddr, lcWhere, lcOrderBy, "HoldingNew", vcFinancialyear, vIsLedger, vLedgerDate.Date.ToString("dd/MM/yyyy"),
                    vFromTranDate.ToString("dd/MM/yyyy"), vToTranDate.ToString("dd/MM/yyyy"),
                    vAcOpenFromDate.ToString("dd/MM/yyyy"), vAcOpenToDate.ToString("dd/MM/yyyy"), lcgetfacevalue, lcgetlastclrate);

                // Fetches the six note columns stored in tblcdslnotes with ncode 1 for this firm.
                lcQueryResult = @"select tblcdslnotes.nfirmnumber  as nfirmnumber,tblcdslnotes.ncode,tblcdslnotes.cnotes1,tblcdslnotes.cnotes2,tblcdslnotes.cnotes3,tblcdslnotes.cnotes4,tblcdslnotes.cnotes5,tblcdslnotes.cnotes6 from tblcdslnotes where ncode=1 and nfirmnumber=" + vnFirmnumber.ToString();

                List<lcQueryList> loQuery = new List<lcQueryList>();

                lcQueryList loQuery1 = default(lcQueryList);
                lcQueryList lcQuery2 = default(lcQueryList);

                // Concatenating the two builders in this order yields a single statement: the
                // SELECT that was generated, followed by the ORDER BY that the builder always
                // places in the second builder.
                loQuery1.lcQuery = lcMainQry.ToString() + lcTransactionQry.ToString();
                loQuery1.lcTableName = "TblMain";

                lcQuery2.lcQuery = lcQueryResult;
                lcQuery2.lcTableName = "TBLCDSLREPORTNote";


                // The main query goes first and the notes query second, each carrying the table
                // name it is to be read under.
                loQuery.Add(loQuery1);

                loQuery.Add(lcQuery2);



                // "OK" is set before execution. Only the catch block replaces it, and a successful
                // run with lbReturnError also gets the generated SQL appended for inspection.
                lcErrorMessage = "OK";
                if (lbReturnError == true)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query 1 : " + lcMainQry.ToString() + lcTransactionQry.ToString();
                }

                #endregion

                // Runs both queued queries. The method then returns loDataSet, which is not
                // declared here and so is a member of the class.
                ExecuteQueryUsingThread(loQuery);

                return loDataSet;

            }
            catch (Exception Ex)
            {
                // On failure the message carries the stack trace, plus the generated SQL when
                // lbReturnError is set. throw; then rethrows the original exception with its stack
                // intact.
                lcErrorMessage = "Error : " + Ex.StackTrace.ToString();
                if (lbReturnError == true)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcMainQry.ToString() + lcTransactionQry.ToString();
                }
                throw;
            }
        }

        #endregion
    }
}
