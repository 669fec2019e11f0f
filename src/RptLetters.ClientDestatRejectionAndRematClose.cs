/*
 * Builds Oracle SQL for letters about remat requests and rejected destat requests, then runs it
 * through ExecuteDataTable or ExecuteQueryUsingThread. The remat method first assembles optional
 * filter clauses into cCriteria and a sort clause, then a main query and a signatory query, and
 * hands both to ExecuteQueryUsingThread as named tasks before returning the class's loDataSet. The
 * two destat methods each return one DataTable of rejected requests, filtered by firm and by
 * either rejection-remark date or close date. Text parameters pass through EscapeSqlLiteral before
 * going inside quotes, while numbers and dates are formatted straight in. On any exception each
 * method sets lcErrorMessage to the stack trace and returns null.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using System.Threading;

namespace TelraVio
{
    public partial class RptLetters:ValidateConnection
    {
        /// <summary>
        /// Gathers remat requests of one firm entered between ldDateFrom and ldDateTo inclusive,
        /// with client, holder, address, ISIN, RTA and branch details, plus the authorised
        /// signatory settings for report code 7.
        /// </summary>
        public DataSet GetDataForClientRematCloseLetterData(int lnFirmNumber, bool lbCode, String lcClientBoIdFrom, String lcClientBoIdTo, bool lbAlpha, String lcClientNameFrom,
                                                   String lcClientNameTo, bool lbNone, String lcUdsClients, String lcRNNNoFrom,
                                                   String lcRNNNoTo, int lnSortOption, DateTime ldDateFrom, DateTime ldDateTo,
                                                   bool vIsBranchlogin, String vFinancialyear, String vUsername,String vReportoutput ,ref String lcErrorMessage, bool lbReturnError = false)
        {
            String cCriteria = string.Empty,lcSortString= string.Empty;
            StringBuilder lcSqlStatement = null, lcSqlQuery = null;
           
            try
            {
                lcSqlStatement = new StringBuilder();
                lcSqlQuery = new StringBuilder();
                //check values entered in from & to boxes respectively while selecting criteria name range!
                if (!string.IsNullOrWhiteSpace(lcClientNameFrom) & !string.IsNullOrWhiteSpace(lcClientNameTo) & lbAlpha)
                {
                    // Name bounds are trimmed and both are inclusive, compared as Oracle strings;
                    // the range applies only when lbAlpha is set and both ends are non-blank.
                    cCriteria += string.Format(" And ( (TBLCDSLCLMAST.cClientname) >= '{0}' ", EscapeSqlLiteral(lcClientNameFrom.Trim()));
                    cCriteria += string.Format(" And  (TBLCDSLCLMAST.cClientname) <= '{0}' )", EscapeSqlLiteral(lcClientNameTo.Trim()));
                }

                //check values entered in from & to boxes respectively while selecting criteria boid range!
                if (!string.IsNullOrWhiteSpace(lcClientBoIdFrom) & !string.IsNullOrWhiteSpace(lcClientBoIdTo) & lbCode)
                {
                    // Unlike the name range, the BOID bounds are not trimmed before escaping.
                    cCriteria += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", EscapeSqlLiteral(lcClientBoIdFrom));
                    cCriteria += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", EscapeSqlLiteral(lcClientBoIdTo));
                }

                //check values entered in from & to boxes respectively while selecting criteria uds BOID range!
                if (!string.IsNullOrWhiteSpace(lcUdsClients) & lbNone)
                {
                    // BuildLetterClientList turns lcUdsClients into the list text placed after in;
                    // this filter needs lbNone set.
                    cCriteria += string.Format(" And  TBLCDSLCLMAST.Cclientboid in {0} ", BuildLetterClientList(lcUdsClients));
                }

                if (!string.IsNullOrWhiteSpace(lcRNNNoFrom) & !string.IsNullOrWhiteSpace(lcRNNNoTo))
                {
                    if (Convert.ToDouble(lcRNNNoFrom) > 0 && Convert.ToDouble(lcRNNNoTo) > 0)
                    {
                        cCriteria += string.Format(" And ( TBLCDSLREMAT.nrrnnumber >= {0} ", Convert.ToDouble(lcRNNNoFrom));
                        cCriteria += string.Format(" And  TBLCDSLREMAT.nrrnnumber <= {0} )", Convert.ToDouble(lcRNNNoTo));
                    }
                }



                //Added for branch login
                if (vIsBranchlogin)
                {

                    // The branch subquery is split across two appends: this one opens the
                    // parenthesis and the next closes it, so they must stay together and in this
                    // order.
                    cCriteria += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), lnFirmNumber, EscapeSqlLiteral(vUsername));
                    cCriteria += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlLiteral(vUsername));

                }

                // Only the exact text Digital limits the letters to clients whose back-office
                // digital status is Y.
                if (vReportoutput== "Digital")
                {
                    cCriteria += string.Format(" And tblcdslclbackoffdetails.cDigitalStatus = 'Y' ");
                }

                // Sorting based on option!
                if (lnSortOption == 0)
                {
                    // Sort option 0 orders by RTA id first and any other value by client name
                    // first; the remaining keys are the same in both.
                    lcSortString = " order by TBLCDSLISIN.nrtaid, TBLCDSLCLMAST.cclientname, TBLCDSLREMAT.cclientboid, TBLCDSLREMAT.nrrnnumber, TBLCDSLREMAT.cisincode,  ";
                    lcSortString += " TBLCDSLREMAT.crrfnumber  ";
                }
                else
                {
                    lcSortString = " order by  TBLCDSLCLMAST.cclientname, TBLCDSLISIN.nrtaid,TBLCDSLREMAT.cclientboid, TBLCDSLREMAT.nrrnnumber, TBLCDSLREMAT.cisincode,  ";
                    lcSortString += " TBLCDSLREMAT.crrfnumber  ";
                }
                #region Query Copy Part
                lcSqlQuery.AppendLine("select distinct TBLCDSLREMAT.nfirmnumber, TBLCDSLREMAT.nrrnnumber as nrrnnumber, TBLCDSLISIN.nrtaid, TBLCDSLREMAT.nquantity, ");
                // Lot type M shows as Market Lot and any other value, null included, as Jumbo;
                // lock-in status F shows as Free and anything else as Lock-In.
                lcSqlQuery.AppendLine(" case  ");
                lcSqlQuery.AppendLine(" when TBLCDSLREMAT.clottype = 'M' then  ");
                lcSqlQuery.AppendLine(" 'Market Lot'  ");
                lcSqlQuery.AppendLine(" else  ");
                lcSqlQuery.AppendLine(" 'Jumbo'  ");
                lcSqlQuery.AppendLine(" end as clottype, TBLCDSLREMAT.ntransaction as ntransaction, TBLCDSLREMAT.dlockinreleasedate, TBLCDSLREMAT.cisincode,  ");
                lcSqlQuery.AppendLine(" TBLCDSLREMAT.cclientboid, TBLCDSLREMAT.crrfnumber as crrfnumber, TBLCDSLREMAT.crrnstatus, TBLCDSLREMAT.dentrydate,  ");
                lcSqlQuery.AppendLine(" TBLCDSLREMAT.nlockincode, TBLCDSLCLMAST.cdpinternalreferenceno, TBLCDSLCLMAST.cclientname, TBLCDSLISIN.cisinshortname,  ");
                lcSqlQuery.AppendLine(" TBLCDSLCLMAST.nfirmnumber, TBLCDSLRTAMAST.crtafirstname,  ");
                lcSqlQuery.AppendLine(" case  ");
                lcSqlQuery.AppendLine(" when TBLCDSLREMAT.clockinstatus = 'F' then  ");
                lcSqlQuery.AppendLine(" 'Free'  ");
                lcSqlQuery.AppendLine(" else  ");
                lcSqlQuery.AppendLine(" 'Lock-In'  ");
                lcSqlQuery.AppendLine(" end as clockinstatus, tblcdslisinsectype.csecuritytypedescription as csecuritydescription,    ");
                lcSqlQuery.AppendLine(" initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS1,'')) as CCLIENTADDRESS1,initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS2,'')) as CCLIENTADDRESS2 , initcap(nvl(TBLCDSLCLDETAILS.CCLIENTADDRESS3,'')) as CCLIENTADDRESS3, ");
                // cclientcityPin joins city and pincode: city Abc with pin 123456 gives Abc, Pin :
                // 123456, and a null city gives just Pin : 123456, since Oracle treats '' as null
                // and decode matches null to null.
                lcSqlQuery.AppendLine(" initcap(TBLCDSLCLDETAILS.CCLIENTCITY) as CCLIENTCITY,initcap(TBLCDSLCLDETAILS.CCLIENTSTATE) as CCLIENTSTATE,  decode(nvl(TBLCDSLCLDETAILS.cclientcity,''),'','',trim(initcap(nvl(TBLCDSLCLDETAILS.cclientcity,'')))||', ') || 'Pin : ' || nvl(TBLCDSLCLDETAILS.cclientpincode,'')  AS cclientcityPin, ");
                lcSqlQuery.AppendLine(" nvl(TBLCDSLCLDETAILS.CCLIENTTELEPHONENO,' ') as CCLIENTTELEPHONENO, ");
                lcSqlQuery.AppendLine(" nvl(TBLCDSLCLDETAILS.cclientfaxno,' ') as cclientfaxno, TBLCDSLCLDETAILS.cemailaddress,  ");
                lcSqlQuery.AppendLine(" initcap(TBLCDSLCLDETAILS.cclientcountry) as cclientcountry ,");
                // Second and third holder names join suffix, title, first, middle and last name
                // with single spaces; trim clears only the ends, so an empty middle part leaves
                // two spaces inside, and a client with no holder row gets null.
                lcSqlQuery.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cshsuffix, '') || ' ' ||");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cshtitle, '') || ' ' || ");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cshfirstname, '') || ' ' ||");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cshmiddlename, '') || ' ' || ");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cshlastname, '')) as cClientShName, ");
                lcSqlQuery.AppendLine(" trim(nvl(TBLCDSLCUSTSTHOLDER.cthsuffix, '') || ' ' ||");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cthtitle, '') || ' ' || ");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cthfirstname, '') || ' ' ||");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cthmiddlename, '') || ' ' || ");
                lcSqlQuery.AppendLine("               nvl(TBLCDSLCUSTSTHOLDER.cthlastname, '')) as cClientThName, ");
                lcSqlQuery.AppendLine(" tblcdslbrmast.cbranchcode,tblcdslbrmast.cbranchname, "); /// Added for Branch Column 
                lcSqlQuery.AppendLine(" tblcdslclbackoffdetails.cemailaddresscc,tblcdslclbackoffdetails.cemailaddressbcc,tblcdslcldetails.citpannumber ");
                // Branch, back-office and detail rows must exist; security type and holder rows
                // are optional. ISIN is written as an outer join, yet the RTA join on its nrtaid
                // needs a match, so remat rows without an ISIN row still drop out.
                lcSqlQuery.AppendLine(" from TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLCUSTSTHOLDER, TBLCDSLISIN, TBLCDSLREMAT, TBLCDSLRTAMAST,tblcdslbrmast,tblcdslclbackoffdetails,tblcdslisinsectype  ");
                lcSqlQuery.AppendLine(" where TBLCDSLREMAT.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                lcSqlQuery.AppendLine(" and TBLCDSLREMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                lcSqlQuery.AppendLine("  and TBLCDSLREMAT.cclientboid = tblcdslclbackoffdetails.cclientboid ");
                lcSqlQuery.AppendLine("  and TBLCDSLREMAT.nfirmnumber = tblcdslclbackoffdetails.nfirmnumber  ");
                lcSqlQuery.AppendLine(" and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode(+)  ");
                lcSqlQuery.AppendLine(" and TBLCDSLISIN.csecuritytype = tblcdslisinsectype.csecuritytype(+)  ");
                lcSqlQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCLDETAILS.cclientboid  ");
                lcSqlQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber  ");
                lcSqlQuery.AppendLine(" and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode  ");
                lcSqlQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber  ");
                lcSqlQuery.AppendLine(" and TBLCDSLCLMAST.cclientboid = TBLCDSLCUSTSTHOLDER.cclientboid(+)  ");
                lcSqlQuery.AppendLine(" and TBLCDSLCLMAST.nfirmnumber = TBLCDSLCUSTSTHOLDER.nfirmnumber(+)  ");
                lcSqlQuery.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid  ");
                // Only RTAs whose status starts with A count.
                lcSqlQuery.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'  ");
                lcSqlQuery.AppendFormat(" and TBLCDSLREMAT.nfirmnumber = {0}  ", lnFirmNumber);
                // Remat rows must have status S or a blank or null status; nvl maps null to a
                // space so the second test covers both.
                lcSqlQuery.AppendLine(" and (TBLCDSLREMAT.crrnstatus = 'S' or nvl(TBLCDSLREMAT.crrnstatus, ' ') = ' ')  ");
                lcSqlQuery.AppendLine(" and TBLCDSLREMAT.cisincode = TBLCDSLISIN.cisincode(+)  ");
                lcSqlQuery.AppendLine(" and TBLCDSLISIN.nrtaid = TBLCDSLRTAMAST.nrtaid  ");
                lcSqlQuery.AppendLine(" and substr(TBLCDSLRTAMAST.crtastatus,1,1) = 'A'  ");
                lcSqlQuery.AppendLine(" and (TBLCDSLREMAT.crrnstatus = 'S' or nvl(TBLCDSLREMAT.crrnstatus, ' ') = ' ')  ");
                lcSqlQuery.AppendLine(" and TBLCDSLREMAT.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                lcSqlQuery.AppendLine(" and TBLCDSLREMAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                // Entry date bounds sit at midnight, so any dentrydate later than midnight on
                // ldDateTo falls outside the range.
                lcSqlQuery.AppendFormat(" and TBLCDSLREMAT.dentrydate >= to_date('{0}', 'dd/mm/yyyy')  ", ldDateFrom.ToString("dd/MM/yyyy"));
                lcSqlQuery.AppendFormat(" and TBLCDSLREMAT.dentrydate <= to_date('{0}', 'dd/mm/yyyy')  ", ldDateTo.ToString("dd/MM/yyyy"));
                // The optional criteria go after every fixed condition and before the sort,
                // because each begins with And and the order by has to close the statement.
                if (!string.IsNullOrWhiteSpace(cCriteria))
                {
                    lcSqlQuery.AppendLine(cCriteria);
                }
                lcSqlQuery.AppendLine(lcSortString);
              #endregion
                // Signatory Query

                lcSqlStatement.AppendFormat(" select  TBLCDSLSIGNATORY.nfirmnumber,TBLCDSLREPORT.cprintsignature,TBLCDSLSIGNATORY.cauthorisedsignatory ");
                lcSqlStatement.AppendFormat(" from TBLCDSLSIGNATORY,TBLCDSLREPORT ");
                // Signatory rows of the firm are joined to the report settings of report code 7
                // for the same firm.
                lcSqlStatement.AppendFormat(" where TBLCDSLSIGNATORY.nfirmnumber = {0} and TBLCDSLSIGNATORY.nfirmnumber=TBLCDSLREPORT.nfirmnumber ", lnFirmNumber);
                lcSqlStatement.AppendFormat(" and TBLCDSLREPORT.nreportcode=7 ");

				// Each task pairs one SQL text with a table name: TblMain for the remat rows and
				// TblAuthSign for the signatory rows.
				List<lcQueryList> goTasks = new List<lcQueryList>();

				lcQueryList loQueryList = new lcQueryList();
				loQueryList.lcQuery = lcSqlQuery.ToString();
				loQueryList.lcTableName = "TblMain";
				goTasks.Add(loQueryList);

				lcQueryList loQueryList1 = new lcQueryList();
				loQueryList1.lcQuery = lcSqlStatement.ToString();
				loQueryList1.lcTableName = "TblAuthSign";
				goTasks.Add(loQueryList1);

				// The method returns loDataSet after this call; it does not read the tables
				// itself.
				ExecuteQueryUsingThread(goTasks);

				lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    // With lbReturnError both SQL texts are appended on separate lines after OK.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSqlQuery.ToString() + Environment.NewLine + lcSqlStatement.ToString();
                }
                return loDataSet;
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                
                return null;
            }
        }
        /// <summary>
        /// Lists clients of one firm with rejected destat detail rows (status R and a non-blank
        /// rejection code), one row per distinct client and status description, sorted by client
        /// name.
        /// </summary>
        public DataTable GetBoSingleClientDestatRejection(long lnFirmNumber, DateTime ldDateFrom, DateTime ldToDate,bool vIsRejectionDate,bool vIsBranchlogin, String vFinancialyear, String vUsername, ref String lcErrorMessage)
        {
            StringBuilder lcSqlStatement = null;
            try
            {
                lcSqlStatement = new StringBuilder();
                lcSqlStatement.AppendLine(" select distinct TBLCDSLPHYSICALTODESTAT.nfirmnumber as nfirmnumber, ");
                lcSqlStatement.AppendLine(" TBLCDSLCLMAST.cclientname as cClientName, TBLCDSLCLMAST.cclientboid as cClientBoId,TBLCDSLCLMAST.cgroupcode,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription ");
                // The inner join to TBLCDSLISIN drops detail rows whose ISIN is not in that table;
                // only TBLCDSLDPSTATUS is optional.
                lcSqlStatement.AppendLine(" from TBLCDSLCLMAST, TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYSICALTODESTATDET, TBLCDSLISIN, TBLCDSLDPSTATUS ");
                lcSqlStatement.AppendLine(" where TBLCDSLPHYSICALTODESTATDET.cisincode = TBLCDSLISIN.cisincode ");
                lcSqlStatement.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                lcSqlStatement.AppendLine(" and TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid ");
                lcSqlStatement.AppendLine(" and TBLCDSLCLMAST.cclientstatus = TBLCDSLDPSTATUS.cdpstatus(+) ");
                lcSqlStatement.AppendLine(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber ");
                lcSqlStatement.AppendLine(" and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber ");
                lcSqlStatement.AppendFormat(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber =  {0} ", lnFirmNumber);
                lcSqlStatement.AppendLine(" and TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'R' ");
                // trim turns an all-space code into null, so blank codes are excluded as well as
                // nulls.
                lcSqlStatement.AppendLine(" and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) is not null ");
                // vIsRejectionDate picks the date column. trunc removes the time from the
                // rejection remark date so the whole of ldToDate is included; the close date is
                // compared as stored, so any value after midnight on ldToDate falls outside.
                if (vIsRejectionDate)
                {
                    lcSqlStatement.AppendFormat(" and trunc(TBLCDSLPHYSICALTODESTATDET.DREJREMARKDATE)  >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    lcSqlStatement.AppendFormat(" and trunc(TBLCDSLPHYSICALTODESTATDET.DREJREMARKDATE)  <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                }
                else
                {
                    lcSqlStatement.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    lcSqlStatement.AppendFormat(" and TBLCDSLPHYSICALTODESTATDET.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                }

                if (vIsBranchlogin)
                {
                    // Opens the branch subquery that the next append closes; the two must stay
                    // paired.
                    lcSqlStatement.AppendFormat(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), lnFirmNumber, EscapeSqlLiteral(vUsername));
                    lcSqlStatement.AppendFormat(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlLiteral(vUsername));

                }

                lcSqlStatement.AppendLine(" order by TBLCDSLCLMAST.cclientname ");
                // This method has no lbReturnError option, so the message is either OK or the
                // stack trace.
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcSqlStatement.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = ex.StackTrace.ToString();
                return null;
            }
        }
        /// <summary>
        /// Same rejected destat selection as the per-client list, but returned per DRN, without the
        /// ISIN and status joins and without an order by, optionally narrowed to one DRN.
        /// </summary>
        public DataTable GetSingleDrnClientDestatRejection(long lnFirmNumber, DateTime ldDateFrom, DateTime ldToDate , long? lnDRNNo, bool vIsRejectionDate, bool vIsBranchlogin, String vFinancialyear, String vUsername, ref String lcErrorMessage)
        {
            String lcSqlStatement = string.Empty;

            try
            {
           

                lcSqlStatement = " select distinct TBLCDSLPHYSICALTODESTAT.nfirmnumber as nfirmnumber, ";
                lcSqlStatement += " TBLCDSLPHYSICALTODESTATDET.ndrnnumber as ndrnnumber, ";
                lcSqlStatement += " TBLCDSLCLMAST.Cclientboid,TBLCDSLCLMAST.cclientname as cclientname ";
                lcSqlStatement += " from TBLCDSLCLMAST, TBLCDSLPHYSICALTODESTAT, TBLCDSLPHYSICALTODESTATDET ";
                lcSqlStatement += " where TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ";
                lcSqlStatement += " and TBLCDSLPHYSICALTODESTAT.cclientboid = TBLCDSLCLMAST.cclientboid  ";
                lcSqlStatement += string.Format(" and TBLCDSLPHYSICALTODESTAT.nfirmnumber =  {0} ", lnFirmNumber);
                lcSqlStatement += " and TBLCDSLPHYSICALTODESTAT.nfirmnumber = TBLCDSLPHYSICALTODESTATDET.nfirmnumber  ";
                lcSqlStatement += " and TBLCDSLPHYSICALTODESTAT.cdrfnumber = TBLCDSLPHYSICALTODESTATDET.cdrfnumber  ";
                lcSqlStatement += " and TBLCDSLPHYSICALTODESTATDET.cdrnstatus = 'R'";
                lcSqlStatement += " and trim(TBLCDSLPHYSICALTODESTATDET.crejectioncode) is not null ";
                if (vIsRejectionDate)
                {
                    lcSqlStatement += string.Format(" and trunc(TBLCDSLPHYSICALTODESTATDET.DREJREMARKDATE) >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    lcSqlStatement += string.Format(" and trunc(TBLCDSLPHYSICALTODESTATDET.DREJREMARKDATE) <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                }
                else
                {
                    lcSqlStatement += string.Format(" and TBLCDSLPHYSICALTODESTATDET.dclosedate >= to_date('{0}', 'dd/mm/yyyy') ", ldDateFrom.ToString("dd/MM/yyyy"));
                    lcSqlStatement += string.Format(" and TBLCDSLPHYSICALTODESTATDET.dclosedate <= to_date('{0}', 'dd/mm/yyyy') ", ldToDate.ToString("dd/MM/yyyy"));
                }

                if (vIsBranchlogin)
                {
                    lcSqlStatement += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", EscapeSqlLiteral(vFinancialyear), lnFirmNumber, EscapeSqlLiteral(vUsername));
                    lcSqlStatement += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", lnFirmNumber, EscapeSqlLiteral(vUsername));

                }

                // A null lnDRNNo or a value of 0 lists every DRN, while 1234 adds ndrnnumber =
                // 1234. The clause comes after the branch subquery has been closed, so it applies
                // to the outer query.
                if (lnDRNNo.HasValue) {
                    if (lnDRNNo != 0) {
                    lcSqlStatement += string.Format(" and  TBLCDSLPHYSICALTODESTATDET.ndrnnumber = {0} ", lnDRNNo);
                    }
                }
              

                lcErrorMessage = "OK";
                return ExecuteDataTable(lcSqlStatement.ToString());
            }
            catch (Exception ex)
            {
                // As in the other methods, a failure returns null with the stack trace in
                // lcErrorMessage.
                lcErrorMessage = ex.StackTrace.ToString();
             
                return null;
            }
        }
       
    }
}
