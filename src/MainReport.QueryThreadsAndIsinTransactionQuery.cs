/*
 * Builds Oracle SQL for depository reports and runs batches of queries in parallel into the shared
 * loDataSet field. IsinTranstquery writes one statement across two StringBuilders: the transaction
 * part goes into vAllTran1, and the optional opening-balance union plus the closing joins and
 * ordering go into vAllTran4. The SQL is complete only when vAllTran1 is followed by vAllTran4.
 * ExecuteQueryUsingThread gives each query its own thread, each thread calls ExecuteQuery to add
 * one named table to loDataSet, and the caller waits until every table is in or a thread fails.
 * GetClientListForClientWiseNillSummary instead runs a single query directly through
 * ExecuteDataTable.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.ExceptionServices;
using System.Threading;



namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// Appends to the caller's builders rather than returning text, so anything they already
        /// hold stays in front. vStartBillDate and vEndBillDate go straight into to_date with a
        /// dd/mm/yyyy mask, so they must already be in that form. vAllCond is pasted raw as a
        /// continuation of a WHERE clause, so it must begin with a connective such as and.
        /// </summary>
        public void IsinTranstquery(System.Text.StringBuilder vAllTran1, System.Text.StringBuilder vAllTran4, string vAllCond, string vCondQuery, long vfirmnumber, string vStartBillDate, string vEndBillDate, bool vIsAllHold, bool vIsIPO)
        {


            vAllTran1.AppendFormat(" select  ");
            vAllTran1.AppendFormat(" a.cclientboid,a.cclientname ,a.nfirmnumber, ");
            vAllTran1.AppendFormat(" a.dtransactiondate,a.CCOUNTERSETTLEMENTID, ");
            // Splits the quantity by direction: a debit of 100 gives nCrqty 0 and nDrqty 100, and
            // a credit of 100 gives the reverse.
            vAllTran1.AppendFormat(" a.cdrcr,decode(a.cdrcr,'C',a.nquantity,0) as nCrqty,decode(a.cdrcr,'D',a.nquantity,0) as nDrqty, ");
            vAllTran1.AppendFormat(" a.nquantity,a.cisincode,  ");
            vAllTran1.AppendFormat(" a.cisinshortname,a.CCDSLDESCRIPTION, ");
            vAllTran1.AppendFormat(" a.NCDSLTRANSACTIONNO, ");
            vAllTran1.AppendFormat(" a.nflag ,a.ctransactiontypedata,a.mainflag as nMAINFLAG, ");
            // ctransactiontype here is the category label computed in the inner select, not the
            // raw code, which is ctransactiontypedata. cfreeorder prefixes 1 to Free and 2 to
            // anything else, e.g. 1Free and 2Pledge, so Free rows sort first within an ISIN in the
            // final order by.
            vAllTran1.AppendFormat(" a.ctransactiontype , decode(a.ctransactiontype,'Free',1,2)||trim(a.ctransactiontype) as cfreeorder,a.cldclientcode,a.cfeesmaincode , ");

            vAllTran1.AppendFormat("  a.cgroupcode,TBLCDSLGRMAST.cgroupname,   ");
            vAllTran1.AppendFormat(" TBLCDSLCLDETAILS.cdividendbankcode,TBLCDSLCLDETAILS.cdividendbankbranch,TBLCDSLCLDETAILS.cdividendbankacno,                                      ");
            // Each address is built from trimmed parts joined with spaces, with a Pin label before
            // the pincode; this first one uses the cp-prefixed columns and the second uses the
            // unprefixed ones.
            vAllTran1.AppendFormat(" trim(TBLCDSLCLDETAILS.cpclientaddress1)||' '||trim(TBLCDSLCLDETAILS.cpclientaddress2)||' '||                                                 ");
            vAllTran1.AppendFormat(" trim(TBLCDSLCLDETAILS.cpclientaddress3)||' '||trim(TBLCDSLCLDETAILS.cpclientcity)||', Pin '||trim(TBLCDSLCLDETAILS.cpclientpincode)||' '||       ");
            vAllTran1.AppendFormat(" trim(TBLCDSLCLDETAILS.cpclientstate)||' '||trim(TBLCDSLCLDETAILS.cpclientcountry) as cpclientaddr,                                           ");
            vAllTran1.AppendFormat(" trim(TBLCDSLCLDETAILS.cclientaddress1)||' '||trim(TBLCDSLCLDETAILS.cclientaddress2)||' '||                                                   ");
            vAllTran1.AppendFormat(" trim(TBLCDSLCLDETAILS.cclientaddress3)||' '||trim(TBLCDSLCLDETAILS.cclientcity)||'  Pin '||trim(TBLCDSLCLDETAILS.cclientpincode)||' '||          ");
            vAllTran1.AppendFormat(" trim(TBLCDSLCLDETAILS.cclientstate)||' '||trim(TBLCDSLCLDETAILS.cclientcountry) as cclientaddr                                               ");

            // Opens the inline view aliased a; the matching close is written into vAllTran4, not
            // here.
            vAllTran1.AppendFormat("   FROM ( ");
            vAllTran1.AppendFormat(" Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLCLMAST.cclientname) as cclientname, ");
            vAllTran1.AppendFormat("  TBLCDSLTRNHISTORYNEW.dTRANSACTIONDATE as dtransactiondate,  TBLCDSLTRNHISTORYNEW.CCOUNTERSETTLEMENTID AS CCOUNTERSETTLEMENTID, ");
            vAllTran1.AppendFormat("  TBLCDSLTRNHISTORYNEW.cdrcr as cdrcr, ");

            vAllTran1.AppendFormat(" TBLCDSLTRNHISTORYNEW.nquantity as nquantity,TBLCDSLTRNHISTORYNEW.cisincode as cisincode,  ");

            vAllTran1.AppendFormat("   TBLCDSLISIN.cisinshortname as cisinshortname,TBLCDSLTRNHISTORYNEW.CCDSLDESCRIPTION as CCDSLDESCRIPTION, ");
            // Transaction numbers above 1 are shown as text, and anything else, including 1, 0 or
            // null, becomes a single blank, e.g. 5 gives '5' and 1 gives ' '.
            vAllTran1.AppendFormat(" decode(sign(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO - 1),1,to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO),' ') as NCDSLTRANSACTIONNO, ");
            // nflag 2 marks a transaction row and the opening-balance branch uses 1, so on the
            // same date the opening balance sorts ahead of transactions; mainflag is 2 in both
            // branches.
            vAllTran1.AppendFormat("   2 as nflag , TBLCDSLTRNHISTORYNEW.ctransactiontype  as ctransactiontypedata, 2 as mainflag, ");
            // Maps raw transaction types to the categories Demat, Remat, Pledge, Lock-In or Free,
            // with Free as the fallback for anything unlisted.
            vAllTran1.AppendFormat("                    case                                           ");
            vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('6','DMT') then                ");
            vAllTran1.AppendFormat("       'Demat'                                                       ");
            vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('7','RMT') then                ");
            vAllTran1.AppendFormat("       'Remat'                                                       ");
            vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('8','PLG','9','PLC','10','PCC','11','PIC') then                ");
            vAllTran1.AppendFormat("       'Pledge'                                                      ");
            vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('12','FFD') then               ");
            vAllTran1.AppendFormat("       'Lock-In'                                                     ");
            // For these types the category depends on the transaction code: the listed codes give
            // Lock-In and every other code gives Free.
            vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactiontype ) in ('21','CAD', 'CAC') then               ");
            vAllTran1.AppendFormat("       (case                                                         ");
            vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2262','DLIB') then             ");
            vAllTran1.AppendFormat("       'Lock-In'                                                     ");
            vAllTran1.AppendFormat("      when  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2212','LINBC') then             ");
            vAllTran1.AppendFormat("       'Lock-In'                                                     ");
            vAllTran1.AppendFormat("      else                                                           ");
            vAllTran1.AppendFormat("       'Free'                                                        ");
            // CASE takes the first matching WHEN, so a type of CAC is already settled by the
            // branch above and only 22 and ACD reach this status-code test.
            vAllTran1.AppendFormat("  end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('22','ACD','CAC' ) then (case         ");
            vAllTran1.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2203','2203') then        ");
            vAllTran1.AppendFormat("      'Lock-In'                                                      ");
            vAllTran1.AppendFormat("     when  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) in ('2205','CRPC') then        ");
            vAllTran1.AppendFormat("      'Lock-In'                                                      ");
            vAllTran1.AppendFormat("     else                                                            ");
            vAllTran1.AppendFormat("      'Free'                                                         ");
            vAllTran1.AppendFormat(" end) when  (TBLCDSLTRNHISTORYNEW.ctransactiontype) in ('23','LIR') then 'Lock-In' else 'Free' end as ctransactiontype,  ");
            vAllTran1.AppendFormat(" TBLCDSLCLMAST.cldclientcode,tempfee.cfeesmaincode ");
            vAllTran1.AppendFormat(" From  TBLCDSLTRNHISTORYNEW, ");
            // tempfee gives each client of the firm the highest cfeesmaincode among its fee rows
            // with the fixed dtodate value. It is outer-joined below, so clients without such a
            // row still appear with a null fee code.
            vAllTran1.AppendFormat(" TBLCDSLISIN, TBLCDSLCLBACKOFFDETAILS,  TBLCDSLCLMAST,(select TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid,max(TBLCDSLCUSTFEE.cfeesmaincode) as cfeesmaincode from TBLCDSLCUSTFEE,TBLCDSLCLMAST where TBLCDSLCUSTFEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTFEE.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLCUSTFEE.dtodate='31dec2999' and  TBLCDSLCUSTFEE.nfirmnumber=  {0} group by TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid ) tempfee ", vfirmnumber);

            vAllTran1.AppendFormat(" WHERE TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLCLMAST.nfirmnumber     ");
            // Both date bounds are inclusive.
            vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=  {0}  and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLISIN.cisincode and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{1}', 'dd/mm/yyyy')  ", vfirmnumber, vStartBillDate);
            vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}', 'dd/mm/yyyy') ", vEndBillDate);
            vAllTran1.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION='Y' ");
            vAllTran1.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
            vAllTran1.AppendFormat(" and TBLCDSLCLMAST.cclientboid=tempfee.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=tempfee.nfirmnumber(+) ");
            // Keeps a transaction only if dpcdsl.valnum of its type, with null read as 0, is zero
            // or more and the type does not start with a minus sign, or if the type is exactly -99
            // or -1.
            vAllTran1.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-99' or  (TBLCDSLTRNHISTORYNEW.ctransactiontype)='-1' ) ");

            // In IPO mode only transactions whose description contains INITIAL PUBLIC or IPO, in
            // any letter case, are kept, and the opening-balance branch below is skipped entirely.
            if (vIsIPO)
            {
                vAllTran1.AppendFormat(" and (upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%INITIAL PUBLIC%' or upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%IPO%')    ");
            }

            // The extra condition applies here to the transaction branch and again to the
            // opening-balance branch, so it should only name tables joined in both, such as
            // TBLCDSLCLMAST, TBLCDSLISIN or TBLCDSLCLBACKOFFDETAILS.
            if (!string.IsNullOrWhiteSpace(vAllCond))
            {
                vAllTran1.AppendFormat("{0}", vAllCond);
            }

            // Opening balances are added with union all, so their column list must match the
            // transaction select in count and order.
            if (!vIsIPO)
            {
                vAllTran4.AppendFormat(" union all Select TBLCDSLCLMAST.cclientboid as cclientboid,TBLCDSLCLMAST.nfirmnumber as nfirmnumber,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLCLMAST.cclientname) as cclientname, ");
                // Each opening-balance row is dated at the start of the period and recorded as a
                // credit of the held quantity.
                vAllTran4.AppendFormat("  to_date('{0}', 'dd/mm/yyyy')  as dtransactiondate , ' ' AS CCOUNTERSETTLEMENTID, ", vStartBillDate);
                vAllTran4.AppendFormat(" 'C' as cdrcr, ");

                vAllTran4.AppendFormat(" TBLCDSLBOHOLDINGNEW.nholdingqty as nquantity,TBLCDSLBOHOLDINGNEW.cisincode as cisincode, ");
                vAllTran4.AppendFormat(" TBLCDSLISIN.cisinshortname as cisinshortname,'Opening Balance' as CCDSLDESCRIPTION, ");
                vAllTran4.AppendFormat(" ' ' as NCDSLTRANSACTIONNO, ");
                vAllTran4.AppendFormat("   1 as nflag,'0' as ctransactiontypedata , 2 as mainflag, ");
                // Holding types are mapped through decode to the same category labels as
                // transactions, and any unlisted type falls back to Free.
                vAllTran4.AppendFormat(" decode(TBLCDSLBOHOLDINGNEW.nholdingtype,10,'Demat',11,'Demat',6,'Remat',8,'Remat',3,'Pledge',2,'Lock-In','Free') as ctransactiontype,TBLCDSLCLMAST.cldclientcode,tempfee.cfeesmaincode  ");
                vAllTran4.AppendFormat(" From  TBLCDSLBOHOLDINGNEW,TBLCDSLISIN,TBLCDSLCLBACKOFFDETAILS,  TBLCDSLCLMAST,(select TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid,max(TBLCDSLCUSTFEE.cfeesmaincode) as cfeesmaincode from TBLCDSLCUSTFEE,TBLCDSLCLMAST where TBLCDSLCUSTFEE.nfirmnumber=TBLCDSLCLMAST.nfirmnumber and TBLCDSLCUSTFEE.cclientboid=TBLCDSLCLMAST.cclientboid and TBLCDSLCUSTFEE.dtodate='31dec2999' and  TBLCDSLCUSTFEE.nfirmnumber=  {0} group by TBLCDSLCUSTFEE.nfirmnumber,TBLCDSLCUSTFEE.cclientboid ) tempfee ", vfirmnumber);
                vAllTran4.AppendFormat(" where TBLCDSLISIN.cisincode=TBLCDSLBOHOLDINGNEW.cisincode and TBLCDSLBOHOLDINGNEW.nfirmnumber= {0}   ", vfirmnumber);
                vAllTran4.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran4.AppendFormat(" and TBLCDSLCLMAST.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber and TBLCDSLCLMAST.cclientboid=TBLCDSLBOHOLDINGNEW.cclientboid   ");
                vAllTran4.AppendFormat(" and TBLCDSLCLMAST.cclientboid=TBLCDSLCLBACKOFFDETAILS.cclientboid and TBLCDSLCLMAST.nfirmnumber=TBLCDSLCLBACKOFFDETAILS.nfirmnumber ");
                vAllTran4.AppendFormat(" and TBLCDSLCLMAST.cclientboid=tempfee.cclientboid(+) and TBLCDSLCLMAST.nfirmnumber=tempfee.nfirmnumber(+) ");
                // Only positive holdings become opening-balance rows, so a zero holding produces
                // no row.
                vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nholdingqty >0   ");
                // Uses the firm's latest holding date strictly before the start date, e.g. of
                // holding dates two and ten days before the start it picks the one two days
                // before. If there is none, nvl falls back to the start date itself.
                vAllTran4.AppendFormat(" AND TBLCDSLBOHOLDINGNEW.dholdingdate= (select nvl(max(dholdingdate),to_date('{0}', 'dd/mm/yyyy'))  from TBLCDSLCLHOLDINGDATESNEW ", vStartBillDate);
                vAllTran4.AppendFormat(" where dholdingdate<to_date('{0}', 'dd/mm/yyyy') and TBLCDSLCLHOLDINGDATESNEW.nfirmnumber=  {1}  ) ", vStartBillDate, vfirmnumber);

                if (!string.IsNullOrWhiteSpace(vAllCond))
                {
                    vAllTran4.AppendFormat("{0}", vAllCond);
                }
                if (vIsIPO)
                {
                    vAllTran4.AppendFormat(" and exists (select 'X' from TBLCDSLTRNHISTORYNEW,TBLCDSLBOHOLDINGNEW ");
                    vAllTran4.AppendFormat(" where  TBLCDSLTRNHISTORYNEW.dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", vStartBillDate);
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vEndBillDate);
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.CINCLUDETRANSACTION = 'Y' ");
                    vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.cclientboid = TBLCDSLTRNHISTORYNEW.cclientboid ");
                    vAllTran4.AppendFormat(" and TBLCDSLBOHOLDINGNEW.nfirmnumber = TBLCDSLTRNHISTORYNEW.nfirmnumber ");
                    vAllTran4.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0)  >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-') or  (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-99' or   (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-1') ");
                    vAllTran4.AppendFormat(" and (upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%INITIAL PUBLIC%' or upper(TBLCDSLTRNHISTORYNEW.ccdsldescription) like '%IPO%')   and TBLCDSLBOHOLDINGNEW.nfirmnumber = {0} ) ", vfirmnumber);
                }
                // Unless every holding is wanted, an opening balance is kept only for a client and
                // ISIN that also has an included, type-filtered transaction within the same
                // inclusive date range.
                if (!vIsAllHold)
                {
                    vAllTran4.AppendFormat("  and TBLCDSLBOHOLDINGNEW.cclientboid IN   (select TBLCDSLTRNHISTORYNEW.cclientboid from TBLCDSLTRNHISTORYNEW  where TBLCDSLTRNHISTORYNEW.nfirmnumber= {0} and TBLCDSLTRNHISTORYNEW.cclientboid=TBLCDSLBOHOLDINGNEW.CCLIENTBOID  ", vfirmnumber);
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=TBLCDSLBOHOLDINGNEW.nfirmnumber ");
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cisincode=TBLCDSLBOHOLDINGNEW.cisincode ");
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                    vAllTran4.AppendFormat(" and ((nvl(dpcdsl.valnum(TBLCDSLTRNHISTORYNEW.ctransactiontype),0) >= 0 and substr(tblcdsltrnhistorynew.ctransactiontype, 1, 1) != '-' ) or  (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-99' or   (TBLCDSLTRNHISTORYNEW.ctransactiontype) = '-1' ) ");
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate>=to_date('{0}','dd/mm/yyyy') ", vStartBillDate);
                    vAllTran4.AppendFormat(" and TBLCDSLTRNHISTORYNEW.dtransactiondate<=to_date('{0}','dd/mm/yyyy') )   ", vEndBillDate);
                }
            }

            // Closes the inline view started in vAllTran1. The inner join to TBLCDSLCLDETAILS
            // drops clients without a details row, while the (+) outer join to TBLCDSLGRMAST keeps
            // them with a null group name.
            vAllTran4.AppendFormat(" ) a,TBLCDSLCLDETAILS,TBLCDSLGRMAST  ");
            vAllTran4.AppendFormat("  where a.cclientboid=TBLCDSLCLDETAILS.cclientboid ");
            vAllTran4.AppendFormat("  and a.nfirmnumber=TBLCDSLCLDETAILS.nfirmnumber    ");
            vAllTran4.AppendFormat("  and a.cgroupcode=TBLCDSLGRMAST.cgroupcode(+)        ");
            vAllTran4.AppendFormat("  and a.nfirmnumber=TBLCDSLGRMAST.nfirmnumber(+)       ");

            // Sorts by firm, client and ISIN, then puts Free before other categories, then orders
            // by date, with the opening balance (nflag 1) ahead of same-day transactions and
            // credits before debits within a tie.
            vAllTran4.AppendFormat(" order by nfirmnumber,cclientboid,mainflag,cisinshortname,cisincode,cfreeorder,ctransactiontype,dtransactiondate ,nflag,cdrcr ");
        }

        /// <summary>
        /// Replaces the loDataSet field with a new DataSet and fills it with one table per query,
        /// each run on its own thread through ExecuteQuery. Tables land in the order their queries
        /// finish, not in list order, so callers should find them by name. An empty list returns at
        /// once with an empty set, and two entries with the same table name make the second Add
        /// fail.
        /// </summary>
        private void ExecuteQueryUsingThread(List<lcQueryList> lcList)
        {
            try
            {
                int lireturnCount = lcList.Count;
                // Shared by all worker threads; CompareExchange stores only the first exception,
                // so later failures are discarded.
                Exception loThreadError = null;
                loDataSet = new DataSet();
                foreach (var item in lcList)
                {
                    // The fields are copied into locals so each thread's delegate works on its own
                    // query and table name.
                    var lcNewQuery = item.lcQuery;
                    var lcTableName = item.lcTableName;
                    Thread t1 = new Thread(delegate ()
                    {
                        try
                        {
                            ExecuteQuery(lcNewQuery, false, lcTableName);
                        }
                        catch (Exception threadEx)
                        {
                            Interlocked.CompareExchange(ref loThreadError, threadEx, null);
                        }
                    });
                    t1.Start();
                }
                // Busy-waits without sleeping until every table has been added or a thread has
                // recorded an error; Volatile.Read makes an error written by another thread
                // visible to this loop.
                do
                {
                }
                while (loDataSet.Tables.Count != lireturnCount && Volatile.Read(ref loThreadError) == null);
                // ExceptionDispatchInfo rethrows the worker's exception with its original stack
                // trace, so the catch below logs and passes on the database error itself.
                if (loThreadError != null)
                {
                    ExceptionDispatchInfo.Capture(loThreadError).Throw();
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the caller's own catch sees the same exception.
                WriteLog("Exception Message in Main Report Connection : " + ex.Message.ToString() + Environment.NewLine + "Trace : " + ex.StackTrace.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs one query through ExecuteDataTable and adds the result to loDataSet under the given
        /// table name. It runs on worker threads, and any failure is rethrown so the thread wrapper
        /// can record it.
        /// </summary>
        private void ExecuteQuery(string lcQuery, bool lbReturnError, string lcTableName = null)
        {
            string lcerrorMessage = "";
            try
            {
                DataTable loDataTable = ExecuteDataTable(lcQuery.ToString());
                loDataTable.TableName = lcTableName;
                // Several threads add to the same DataSet at once, so each add is serialised by
                // locking on the DataSet itself.
                lock (loDataSet)
                {
                    loDataSet.Tables.Add(loDataTable);
                }
            }
            catch (Exception ex)
            {
                lcerrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcerrorMessage += Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }
        /// <summary>
        /// Lists each distinct client of the firm that has a bill amount above zero and whose
        /// billing period lies wholly inside the inclusive date range, together with the client's
        /// branch, family, group and status description.
        /// </summary>
        public DataTable GetClientListForClientWiseNillSummary(long vFirmnumber, string vClientBOID, DateTime vFromdate, DateTime vTodate, ref string lcErrorMessage, bool lbReturnError = false)
        {
            string lcQuery = string.Empty;
            try
            {

                lcQuery = "  select distinct TBLCDSLBILLSUMMARY.nfirmnumber,TBLCDSLBILLSUMMARY.cclientboid, TBLCDSLCLMAST.cclientname, ";
                lcQuery += " TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.CFAMILYCODE,TBLCDSLCLMAST.cgroupcode,initcap(TBLCDSLDPSTATUS.cdpstatusdescription) as cdpstatusdescription   ";
                lcQuery += " from TBLCDSLBILLSUMMARY TBLCDSLBILLSUMMARY, TBLCDSLCLMAST TBLCDSLCLMAST,TBLCDSLDPSTATUS ";

                lcQuery += " where TBLCDSLBILLSUMMARY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ";
                // A blank BOID adds no filter, so every client with a qualifying bill is listed;
                // otherwise single quotes are doubled to keep the value inside its literal.
                if (!string.IsNullOrWhiteSpace(vClientBOID))
                {
                    lcQuery += string.Format(" and TBLCDSLCLMAST.cclientboid='{0}'", vClientBOID.Replace("'", "''"));
                }

                lcQuery += " and TBLCDSLBILLSUMMARY.cclientboid = TBLCDSLCLMAST.cclientboid ";
                // Status codes are compared after trimming both sides, so padded codes still join
                // to their description; a client whose status has no TBLCDSLDPSTATUS row is
                // dropped.
                lcQuery += " and trim(TBLCDSLCLMAST.cclientstatus) = trim(TBLCDSLDPSTATUS.cdpstatus) ";
                lcQuery += " and TBLCDSLBILLSUMMARY.nbillamount > 0 ";
                // The bill's start must fall on or after vFromdate and its end on or before
                // vTodate, so a bill that straddles either bound is excluded.
                lcQuery += string.Format("  and TBLCDSLBILLSUMMARY.dstarttransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy"));
                lcQuery += string.Format("  and TBLCDSLBILLSUMMARY.dendtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy"));
                // The firm filter is always applied here, so a firm number of 0 matches only rows
                // with firm 0.
                lcQuery += string.Format(" and TBLCDSLBILLSUMMARY.nfirmnumber = {0} ", vFirmnumber);
                // OK is set before the query runs; if ExecuteDataTable throws, the catch replaces
                // it with the stack trace.
                lcErrorMessage = "OK";
                return ExecuteDataTable(lcQuery.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage += Environment.NewLine + "Query : " + lcQuery.ToString();
                }
                throw;
            }
        }
    }

  
}
