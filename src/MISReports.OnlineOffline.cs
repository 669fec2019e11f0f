/*
 * Builds and runs an Oracle report of depository instructions and directly booked history
 * transactions for one firm and date range. The method picks one instruction kind by vFiletype
 * and, by vOption, an S part, a P part or both. For that kind it unions the instruction rows with
 * history transactions whose numbers have no matching instruction. Each other kind gets a
 * shape-only select filtered to firm number -1. The six query texts, including a firm lookup, are
 * paired with table names and passed to ExecuteQueryUsingThread, and the class member loDataSet is
 * then returned while lcErrorMessage carries the status.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Net.Http;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// vFiletype picks the kind, whose csubflag text reads 1 On Market, 2 Off Market, 3
        /// Interdepository, 4 Early pay-In or 5 NSCCL. vOption 'S' builds the cflag '1' part, 'P'
        /// the cflag '2' part, and 'B' both joined by UNION ALL. lcErrorMessage is passed by ref,
        /// so the caller sees 'OK' or the error text; lbReturnError adds query text to it.
        /// </summary>
        public DataSet GetDataForOnLineOffLine(long vFirmnumber, DateTime vFromdate, DateTime vTodate, int vFiletype, String vOption, String vBRANCHCODE, String vFROMFAMILYCODE, String vTOFAMILYCODE, String vGROUPCODE, ref String lcErrorMessage, Boolean lbReturnError = false)
        {
            // Each kind uses a pair of builders. The first holds the instruction-table select, and
            // the second holds history rows that have no matching instruction. lcQuery and
            // lcQueryOnTrn are the on-market pair, and the two are concatenated into one text near
            // the end.
            StringBuilder lcQuery = new StringBuilder();
            StringBuilder lcQueryOnTrn = new StringBuilder();

            // Off-market pair. Both builders are concatenated only when vFiletype is 2; for any
            // other type only lcQueryOff's shape-only select is sent.
            StringBuilder lcQueryOff = new StringBuilder();
            StringBuilder lcQueryOffTrn = new StringBuilder();

            // Interdepository pair, concatenated only when vFiletype is 3; the interdepository
            // pair is also what lbReturnError reports when vFiletype falls outside 1 to 5.
            StringBuilder lcQueryInt = new StringBuilder();
            StringBuilder lcQueryTrnInt = new StringBuilder();

            // Early pay-in pair, concatenated only when vFiletype is 4.
            StringBuilder lcQueryEar = new StringBuilder();
            StringBuilder lcQueryEarTrn = new StringBuilder();

            // NSCCL pair, concatenated only when vFiletype is 5.
            StringBuilder lcQueryNscl = new StringBuilder();
            StringBuilder lcQueryNsclTrn = new StringBuilder();

            // Firm lookup builder; its text becomes the MainTable entry, the last of the six
            // pairs.
            StringBuilder lcQueryFirm = new StringBuilder();
            // Optional client-master filter text, built once and appended to every real branch
            // that joins TBLCDSLCLMAST.
            string vGstrn = string.Empty;

            try
            {
                // The filter is rebuilt from the three optional inputs on every call. Each
                // fragment starts with ' and ', so the whole string can be appended after any
                // complete WHERE clause.
                vGstrn = string.Empty;

                // The branch filter is added only when vBRANCHCODE has non-space text. Single
                // quotes are doubled, so a value such as A'B becomes the literal 'A''B' and the
                // SQL string does not end early.
                if (!string.IsNullOrWhiteSpace(vBRANCHCODE))
                {
                    vGstrn = vGstrn + string.Format(" and TBLCDSLCLMAST.cbranchcode = '{0}'  ", vBRANCHCODE.Replace("'", "''"));
                }
                // The family range applies only when both ends are given, and a single end is
                // ignored. The comparison is on text: from 'F1' to 'F9' admits 'F5' and 'F10',
                // because 'F10' sorts before 'F9', but rejects 'F90', which sorts after 'F9'.
                if (!string.IsNullOrWhiteSpace(vFROMFAMILYCODE) && !string.IsNullOrWhiteSpace(vTOFAMILYCODE))
                {
                    vGstrn = vGstrn + string.Format(" and (TBLCDSLCLMAST.cfamilycode >= '{0}' and TBLCDSLCLMAST.cfamilycode <= '{1}' ) ", vFROMFAMILYCODE.Replace("'", "''"), vTOFAMILYCODE.Replace("'", "''"));
                }
                // The group filter is an exact match with the same quote doubling. Together, the
                // three fragments narrow the report by client master columns only.
                if (!string.IsNullOrWhiteSpace(vGROUPCODE))
                {
                    vGstrn = vGstrn + string.Format(" and (TBLCDSLCLMAST.cgroupcode = '{0}'  ) ", vGROUPCODE.Replace("'", "''"));
                }
                // 'OK' is set before any query is built. If anything below throws, the catch
                // replaces it with the 'Error : ' text before rethrowing.
                lcErrorMessage = "OK";
                // MainTable query: it yields the firm's row from TBLCDSLCOMPANY, or no rows when
                // that firm number is absent. vFirmnumber is a long, so it is written without
                // quotes.
                lcQueryFirm.AppendLine(string.Format("select nfirmnumber  from TBLCDSLCOMPANY where nfirmnumber= {0} ", vFirmnumber));
                // On-market kind. Any vFiletype other than 1 takes the else branch, which gives
                // OnMrkTable a shape-only select with the same column list.
                if (vFiletype == 1)
                {
                    // Instruction select plus its direct S part, both marked cflag '1'. With 'B',
                    // the P block below then appends to the same lcQueryOnTrn.
                    if (vOption == "S" || vOption == "B")
                    {
                        // This column order is the contract for the whole table. Every UNION ALL
                        // branch and every shape-only select lists the same columns in the same
                        // order, because Oracle matches union columns by position and names them
                        // from the first branch.
                        lcQuery.AppendLine("select TBLCDSLONMARKET.NFIRMNUMBER as nfirmnumber,TBLCDSLONMARKET.Cslipno, ");
                        // A negative serial number shows as 'Closure' and any other serial as its
                        // digits: -7 gives 'Closure' and 42 gives '42'. A null serial gives null,
                        // since sign(null) matches no decode case and to_char(null) is null.
                        lcQuery.AppendLine("decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as CSERIALNO, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.cclientboid as cclientboid, ");
                        lcQuery.AppendLine("TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CISINCODE as CISINCODE, ");
                        lcQuery.AppendLine("TBLCDSLISIN.cisinshortname, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.nquantity as nquantity, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CSETTLEMENTTYPE as CSETTLENO, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO as CCDSLTRANSACTIONNO, ");
                        // One-space values fill columns that only other kinds populate, which
                        // keeps the union shape; csflag is blank in every branch here.
                        lcQuery.AppendLine("' ' as csflag, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CCMID as ccmid,  ");
                        lcQuery.AppendLine("' ' as CCOUNTERDPID, ");
                        lcQuery.AppendLine("' ' as counterbenid, ");
                        lcQuery.AppendLine("' ' as CCOUNTERBOID, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CEARLYPAYINBOID as CEARLYPAYINBOID, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.ddateofissue as ddateofissue,       ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.dexecutiondate as DTRANSACTIONDATE, ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.nentrymethod as nentrymethod,       ");
                        // The entry method code becomes a label: 0 is Manual, 1 is Import, 2 is
                        // ASP, and any other value gives null. Direct history rows use the
                        // constants 3 and 'Direct' instead of this decode.
                        lcQuery.AppendLine("decode(TBLCDSLONMARKET.nEntrymethod, 0, 'Manual', 1, 'Import', 2, 'ASP') as cRflag, ");
                        // cmslip comes from the tblslip outer join. It holds the serial number as
                        // text when that serial appears in TBLCDSLSLIPRECO, and null otherwise.
                        lcQuery.AppendLine("tblslip.mslip as cmslip,              ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.NBATCHNO as NBATCHNO,     ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CMAKER as CMAKER,         ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CCHECKER as CCHECKER,     ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.CRECHECKER as CRECHECKER, ");
                        // The fee code is a constant 9 here, the same value the S direct filter
                        // below requires. Instruction rows and direct rows therefore carry one
                        // code for this side.
                        lcQuery.AppendLine("9 as nfeescode,                       ");
                        // The rate comes from the database object dpcdsl.newclosingrate. It is
                        // given the ISIN, the issue date and the two firm parameters from
                        // tblcdslparameter. getrate() is evaluated again in the next column.
                        lcQuery.AppendLine(" dpcdsl.newclosingrate(TBLCDSLONMARKET.cisincode, TBLCDSLONMARKET.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        // The closing value is quantity times rate, with a null quantity taken as
                        // 0. For example, 100 units at a rate of 12.5 give 1250, and a null
                        // quantity gives 0. A null rate still yields null.
                        lcQuery.AppendLine(" nvl(TBLCDSLONMARKET.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLONMARKET.cisincode, TBLCDSLONMARKET.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        // The status is the probable-status code. Its description comes from
                        // TBLCDSLERRORCDAS through an outer join, so an unknown code leaves
                        // cerrordesc1 null while the row stays.
                        lcQuery.AppendLine("CCDSLPROBABLESTATUS as cstatussucess,           ");
                        lcQuery.AppendLine("TBLCDSLERRORCDAS.cerrordescription as cerrordesc1,      ");
                        lcQuery.AppendLine("' ' as cerrordesc2,                             ");
                        lcQuery.AppendLine("' ' as cerrordesc3,                             ");
                        lcQuery.AppendLine("' ' as cerrordesc4,                             ");
                        // cflag '1' marks the S part of the report. The leading digit of csubflag
                        // equals the vFiletype value, which is 1 here.
                        lcQuery.AppendLine("'1' as cflag,                                   ");
                        lcQuery.AppendLine("'1On Market' as csubflag,                       ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.NTRANSACTION as NTRANSACTION,       ");
                        lcQuery.AppendLine("TBLCDSLONMARKET.NSUBTRANSACTION as NSUBTRANSACTION, ");
                        lcQuery.AppendLine("NQUANTITYPASSED as NQUANTITYPASSED ,' ' as cinsttrnfremark ,' ' as Ceasirefno     ");
                        // TBLCDSLMARKEThistory is aliased as TBLCDSLMARKET, the name every market
                        // join below uses. With this comma-style FROM list, each join's inner or
                        // outer nature is set only by the (+) markers in WHERE.
                        lcQuery.AppendLine("from TBLCDSLMARKEThistory TBLCDSLMARKET,TBLCDSLONMARKET,          ");
                        lcQuery.AppendLine("     TBLCDSLCLMAST,TBLCDSLISIN,TBLCDSLERRORCDAS,tblcdslparameter,                      ");
                        // Inline view of serial numbers that have a TBLCDSLSLIPRECO row for the
                        // same firm. DISTINCT keeps one row per serial, so the outer join cannot
                        // duplicate an instruction. Serials are turned into text to feed cmslip.
                        lcQuery.AppendLine("     (select DISTINCT to_char(TBLCDSLSLIPRECO.nserialno) as mslip  ");
                        lcQuery.AppendLine("        from TBLCDSLSLIPRECO, TBLCDSLONMARKET                 ");
                        lcQuery.AppendLine("       where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLONMARKET.nfirmnumber          ");
                        lcQuery.AppendLine("         and TBLCDSLSLIPRECO.nserialno = TBLCDSLONMARKET.nserialno) tblslip     ");
                        // The (+) makes tblslip the optional side, so instructions without a slip
                        // record are still returned with a null cmslip.
                        lcQuery.AppendLine("where TBLCDSLONMARKET.nserialno = tblslip.mslip(+)                          ");
                        // Both date bounds are inclusive. Each DateTime is written as two-digit
                        // day, two-digit month and four-digit year, and to_date parses it back
                        // with the matching mask.
                        lcQuery.AppendLine(string.Format(" and TBLCDSLONMARKET.DEXECUTIONDATE >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQuery.AppendLine(string.Format(" and TBLCDSLONMARKET.DEXECUTIONDATE <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Restricts the rows to the requested firm. The joins below tie the client
                        // master and the parameter row to the instruction's own firm.
                        lcQuery.AppendLine(string.Format(" and TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        // Inner joins on firm and client BO id. An instruction whose client has no
                        // TBLCDSLCLMAST row is dropped, and these joins are what let vGstrn filter
                        // on client master columns.
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber          ");
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid          ");
                        // The ISIN master is optional, so an instruction with an unknown ISIN is
                        // still returned, with a null short name.
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode(+)             ");
                        // The inner join to tblcdslparameter supplies the two arguments for the
                        // rate call. A firm with no parameter row gets no instruction rows.
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.nfirmnumber = tblcdslparameter.nfirmnumber             ");
                        // Only instructions stored with nfiletype 3 belong in this table. The
                        // direct part's MINUS subtracts the same set, so a history transaction
                        // already shown as such an instruction is not listed twice.
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.nfiletype = 3                                ");
                        // The probable-status code is looked up as an error code. The outer join
                        // keeps instructions whose status is null or has no description.
                        lcQuery.AppendLine("  AND TBLCDSLONMARKET.ccdslprobablestatus = TBLCDSLERRORCDAS.CERRORCODE(+) ");

                        // Market history is outer-joined on issue date and ISIN. The (+) on the
                        // exchange id condition keeps that filter inside the outer join, so rows
                        // without a market record for exchange '11' survive.
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.ddateofissue = TBLCDSLMARKET.DMARKETRATEASON(+)  ");
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.cisincode = TBLCDSLMARKET.cisincode(+)           ");
                        lcQuery.AppendLine("  and trim(TBLCDSLMARKET.cexchangeid(+)) = '11'                        ");

                        // Instructions without a reference number are left out. The subtraction in
                        // the direct part applies the same test, so both parts consider the same
                        // set.
                        lcQuery.AppendLine("  and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null                        ");


                        // The client filters are appended last, after all joins, because each
                        // fragment begins with ' and '.
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQuery.AppendLine(string.Format("{0}", vGstrn));
                        }
                        // Direct S part: history transactions with fee code 9 whose numbers have
                        // no on-market instruction. It starts with UNION ALL because lcQuery
                        // always holds the instruction select when this block runs.
                        lcQueryOnTrn.AppendLine(" union all ");
                        lcQueryOnTrn.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        // nvl turns a null serial into 0 before the decode, so direct rows show
                        // '0' instead of null.
                        lcQueryOnTrn.AppendLine("  decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID, ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLCLMAST.CCLIENTNAME,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                       ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,     ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,                      ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NQUANTITY,                  ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,     ");
                        // The transaction number is converted to text so it lines up with the
                        // instruction reference column of the first branch.
                        lcQueryOnTrn.AppendLine("  to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as CCDSLTRANSACTIONNO, ");
                        lcQueryOnTrn.AppendLine("  ' ' as csflag, ");
                        lcQueryOnTrn.AppendLine("  ' ' as ccmid,  ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,    ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID, ");
                        lcQueryOnTrn.AppendLine("  ' ' as CCOUNTERBOID,                            ");
                        lcQueryOnTrn.AppendLine("  ' ' as CEARLYPAYINBOID,                         ");
                        // History rows have a single date, used for both the issue-date and
                        // transaction-date columns. The same date is passed to the rate call.
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue, ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE, ");
                        // Direct rows get entry method 3 and the label 'Direct' as constants. The
                        // slip, batch, maker and checker fields are '0', zero or blank.
                        lcQueryOnTrn.AppendLine("  3 as nentrymethod,  ");
                        lcQueryOnTrn.AppendLine("  'Direct' as cRflag, ");
                        lcQueryOnTrn.AppendLine("  '0' as cmslip,        ");
                        lcQueryOnTrn.AppendLine("  0 as NBATCHNO,      ");
                        lcQueryOnTrn.AppendLine("  ' ' as CMAKER,      ");
                        lcQueryOnTrn.AppendLine("  ' ' as CCHECKER,    ");
                        lcQueryOnTrn.AppendLine("  ' ' as CRECHECKER,  ");
                        // The fee code is taken from history instead of a constant. The filters
                        // below fix it to 9 for this block.
                        lcQueryOnTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE, ");
                        lcQueryOnTrn.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryOnTrn.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        // The status code is trimmed of surrounding spaces before display, and its
                        // description is looked up through the error alias below.
                        lcQueryOnTrn.AppendLine("  trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess, ");
                        lcQueryOnTrn.AppendLine("  TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryOnTrn.AppendLine("  ' ' as cerrordesc2, ");
                        lcQueryOnTrn.AppendLine("  ' ' as cerrordesc3, ");
                        lcQueryOnTrn.AppendLine("  ' ' as cerrordesc4, ");
                        lcQueryOnTrn.AppendLine("  '1' as cflag,       ");
                        lcQueryOnTrn.AppendLine("  '1On Market' as csubflag, ");
                        lcQueryOnTrn.AppendLine("  0 as NTRANSACTION,    ");
                        lcQueryOnTrn.AppendLine("  0 as NSUBTRANSACTION, ");
                        // Ceasirefno comes from history here. All instruction branches fill that
                        // column with a blank.
                        lcQueryOnTrn.AppendLine("  0 as NQUANTITYPASSED ,' ' as cinsttrnfremark,Ceasirefno as Ceasirefno ");
                        lcQueryOnTrn.AppendLine(" From TBLCDSLMARKEThistory TBLCDSLMARKET,TBLCDSLTRNHISTORYNEW,tblcdslparameter, ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, ");
                        // tbldirect holds transaction numbers from history in the firm and date
                        // range with fee code 9 and type not '-10', minus the on-market references
                        // for the same range. For example, history numbers 101, 102 and 103
                        // against an instruction reference '102' leave 101 and 103.
                        lcQueryOnTrn.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as CINSTRUCTIONREFERENCENO ");
                        lcQueryOnTrn.AppendLine("     from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcQueryOnTrn.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // The type is compared as text with '-10'. Rows of that type are excluded
                        // both here and again in the outer WHERE.
                        lcQueryOnTrn.AppendLine("  and (nfeescode = 9) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        // MINUS is a set difference that also removes duplicates, so each number
                        // appears once in tbldirect. References go through to_number to compare
                        // with the numeric transaction numbers; a reference that is not a number
                        // makes Oracle raise a conversion error.
                        lcQueryOnTrn.AppendLine("  minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcQueryOnTrn.AppendLine("   from TBLCDSLONMARKET ");
                        lcQueryOnTrn.AppendLine(string.Format(" where TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate > = to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Only nfiletype 3 instructions are subtracted, matching the instruction
                        // select above.
                        lcQueryOnTrn.AppendLine("  and TBLCDSLONMARKET.nfiletype = 3 ");
                        lcQueryOnTrn.AppendLine("  and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        // The outer WHERE repeats the firm, date, fee and type tests from
                        // tbldirect. The join on ncdsltransactionno then keeps only history rows
                        // whose number survived the MINUS.
                        lcQueryOnTrn.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER    ");
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID  ");
                        // This ISIN join is inner, unlike the one in the instruction select, so a
                        // history row with an unknown ISIN is not returned.
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE        ");
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Only history rows flagged cincludetransaction 'Y' are listed. The
                        // tbldirect subquery itself does not test this flag.
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        // The join matches by number only. If a number occurs in several history
                        // rows that pass the other tests, each of those rows is returned.
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO  ");
                        // The status description comes from the TBLCDSLERRORCDAS1 alias. It is
                        // outer-joined so that unknown status codes keep the row.
                        lcQueryOnTrn.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =  ( TBLCDSLERRORCDAS1.cerrorcode(+))  ");
                        lcQueryOnTrn.AppendLine(" And (nfeescode = 9) and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");

                        // Same market-history outer join as in the instruction select, keyed on
                        // the transaction date instead of the issue date.
                        lcQueryOnTrn.AppendLine(" AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryOnTrn.AppendLine(" and  (TBLCDSLMARKET.Cexchangeid(+)) = '11' ");

                        // The same client filters apply to the direct part, which also joins
                        // TBLCDSLCLMAST.
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryOnTrn.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                    // P part: history-only rows with fee code 6, marked cflag '2'. There is no
                    // instruction select for P, so with option P lcQuery stays empty and the table
                    // query begins with this block's SELECT.
                    if (vOption == "P" || vOption == "B")
                    {
                        // UNION ALL is needed only with 'B', when the S direct part is already in
                        // lcQueryOnTrn. With B the text reads: instruction select, UNION ALL, S
                        // direct, UNION ALL, P direct. With P it must begin directly with SELECT.
                        if (vOption == "B")
                        {
                            lcQueryOnTrn.AppendLine(" union all ");
                        }
                        lcQueryOnTrn.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        lcQueryOnTrn.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID, ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME, TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                      ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,     ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,                      ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,                  ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,     ");
                        lcQueryOnTrn.AppendLine(" to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as CCDSLTRANSACTIONNO, ");
                        lcQueryOnTrn.AppendLine(" ' ' as csflag, ");
                        lcQueryOnTrn.AppendLine(" ' ' as ccmid,  ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,    ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID, ");
                        lcQueryOnTrn.AppendLine(" ' ' as CCOUNTERBOID,                            ");
                        lcQueryOnTrn.AppendLine(" ' ' as CEARLYPAYINBOID,                         ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue,  ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE, ");
                        lcQueryOnTrn.AppendLine(" 3 as nentrymethod,  ");
                        lcQueryOnTrn.AppendLine(" 'Direct' as cRflag, ");
                        lcQueryOnTrn.AppendLine(" '0' as cmslip,        ");
                        lcQueryOnTrn.AppendLine(" 0 as NBATCHNO,      ");
                        lcQueryOnTrn.AppendLine(" ' ' as CMAKER,      ");
                        lcQueryOnTrn.AppendLine(" ' ' as CCHECKER,    ");
                        lcQueryOnTrn.AppendLine(" ' ' as CRECHECKER,  ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE, ");
                        lcQueryOnTrn.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryOnTrn.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryOnTrn.AppendLine(" trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess, ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryOnTrn.AppendLine(" ' ' as cerrordesc2,        ");
                        lcQueryOnTrn.AppendLine(" ' ' as cerrordesc3,        ");
                        lcQueryOnTrn.AppendLine(" ' ' as cerrordesc4,        ");
                        // cflag '2' distinguishes P rows from S rows, while csubflag stays the
                        // same for both.
                        lcQueryOnTrn.AppendLine(" '2' as cflag,              ");
                        lcQueryOnTrn.AppendLine(" '1On Market' as csubflag,  ");
                        lcQueryOnTrn.AppendLine(" 0 as NTRANSACTION,         ");
                        lcQueryOnTrn.AppendLine(" 0 as NSUBTRANSACTION,      ");
                        lcQueryOnTrn.AppendLine(" 0 as NQUANTITYPASSED,' ' as cinsttrnfremark,Ceasirefno as Ceasirefno ");
                        lcQueryOnTrn.AppendLine(" From TBLCDSLMARKEThistory TBLCDSLMARKET,TBLCDSLTRNHISTORYNEW,tblcdslparameter, ");
                        lcQueryOnTrn.AppendLine(" TBLCDSLCLMAST,TBLCDSLISIN,TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, ");
                        lcQueryOnTrn.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcQueryOnTrn.AppendLine("     from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcQueryOnTrn.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Fee code 6 selects this side. The subtraction still uses on-market
                        // instructions with nfiletype 3.
                        lcQueryOnTrn.AppendLine("  and (nfeescode = 6  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                        lcQueryOnTrn.AppendLine("  minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcQueryOnTrn.AppendLine("  from TBLCDSLONMARKET ");
                        lcQueryOnTrn.AppendLine(string.Format(" where TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine("  and TBLCDSLONMARKET.nfiletype = 3 ");
                        lcQueryOnTrn.AppendLine("  and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcQueryOnTrn.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID ");
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE       ");
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        lcQueryOnTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        // The grouped conditions close here, before the error-code join, instead
                        // of after it as in the S block. All conditions are joined by AND, so the
                        // result is the same.
                        lcQueryOnTrn.AppendLine(" And (nfeescode = 6  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )) ");
                        lcQueryOnTrn.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =  (TBLCDSLERRORCDAS1.cerrorcode(+)) ");
                        lcQueryOnTrn.AppendLine(" AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryOnTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryOnTrn.AppendLine(" and  (TBLCDSLMARKET.cexchangeid(+)) = '11' ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryOnTrn.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                }
                else
                {
                    // Shape-only select used when vFiletype is not 1. Its constant columns mirror
                    // the real select and are read from TBLCDSLONMARKET with firm number -1, so
                    // OnMrkTable keeps the same columns.
                    lcQuery.AppendLine("select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQuery.AppendLine("'0' as CSERIALNO, ");
                    lcQuery.AppendLine("' ' as cclientboid, ");
                    lcQuery.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQuery.AppendLine("' ' as CISINCODE, ");
                    lcQuery.AppendLine("' ' as cisinshortname, ");
                    lcQuery.AppendLine("0 as nquantity, ");
                    lcQuery.AppendLine("' ' as CSETTLENO, ");
                    lcQuery.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQuery.AppendLine("' ' as csflag, ");
                    lcQuery.AppendLine("' ' as ccmid,  ");
                    lcQuery.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQuery.AppendLine("' ' as counterbenid, ");
                    lcQuery.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQuery.AppendLine("' ' as CEARLYPAYINBOID, ");
                    // Null date columns only hold the positions of ddateofissue and
                    // DTRANSACTIONDATE in the column list.
                    lcQuery.AppendLine("null as ddateofissue,       ");
                    lcQuery.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQuery.AppendLine("0 as nentrymethod,       ");
                    lcQuery.AppendLine("' ' as cRflag, ");
                    lcQuery.AppendLine("' ' as cmslip,              ");
                    lcQuery.AppendLine("0 as NBATCHNO,     ");
                    lcQuery.AppendLine("' ' as CMAKER,         ");
                    lcQuery.AppendLine("' ' as CCHECKER,     ");
                    lcQuery.AppendLine("' 'as CRECHECKER, ");
                    lcQuery.AppendLine("0 as nfeescode,                       ");
                    lcQuery.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQuery.AppendLine(" 0 as nclvalue, ");
                    lcQuery.AppendLine("' ' as cstatussucess,           ");
                    lcQuery.AppendLine("' ' as cerrordesc1,      ");
                    lcQuery.AppendLine("' ' as cerrordesc2,                             ");
                    lcQuery.AppendLine("' ' as cerrordesc3,                             ");
                    lcQuery.AppendLine("' ' as cerrordesc4,                             ");
                    lcQuery.AppendLine("'1' as cflag,                                   ");
                    lcQuery.AppendLine("'1On Market' as csubflag,                       ");
                    lcQuery.AppendLine("0 as NTRANSACTION,       ");
                    lcQuery.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQuery.AppendLine("0 as NQUANTITYPASSED  ,' ' as cinsttrnfremark,' ' as Ceasirefno   ");
                    // The firm number -1 filter is what keeps this select to a column shape; any
                    // rows it returns carry only the constants above.
                    lcQuery.AppendLine("from  TBLCDSLONMARKET where nfirmnumber=-1          ");
                    lcQueryOnTrn.AppendLine(" union  ");
                    lcQueryOnTrn.AppendLine("select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQueryOnTrn.AppendLine("'0' as CSERIALNO, ");
                    lcQueryOnTrn.AppendLine("' ' as cclientboid, ");
                    lcQueryOnTrn.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryOnTrn.AppendLine("' ' as CISINCODE, ");
                    lcQueryOnTrn.AppendLine("' ' as cisinshortname, ");
                    lcQueryOnTrn.AppendLine("0 as nquantity, ");
                    lcQueryOnTrn.AppendLine("' ' as CSETTLENO, ");
                    lcQueryOnTrn.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryOnTrn.AppendLine("' ' as csflag, ");
                    lcQueryOnTrn.AppendLine("' ' as ccmid,  ");
                    lcQueryOnTrn.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryOnTrn.AppendLine("' ' as counterbenid, ");
                    lcQueryOnTrn.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryOnTrn.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryOnTrn.AppendLine("null as ddateofissue,       ");
                    lcQueryOnTrn.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryOnTrn.AppendLine("0 as nentrymethod,       ");
                    lcQueryOnTrn.AppendLine("' ' as cRflag, ");
                    lcQueryOnTrn.AppendLine("' ' as cmslip,              ");
                    lcQueryOnTrn.AppendLine("0 as NBATCHNO,     ");
                    lcQueryOnTrn.AppendLine("' ' as CMAKER,         ");
                    lcQueryOnTrn.AppendLine("' ' as CCHECKER,     ");
                    lcQueryOnTrn.AppendLine("' 'as CRECHECKER, ");
                    lcQueryOnTrn.AppendLine("0 as nfeescode,                       ");
                    lcQueryOnTrn.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryOnTrn.AppendLine(" 0 as nclvalue, ");
                    lcQueryOnTrn.AppendLine("' ' as cstatussucess,           ");
                    lcQueryOnTrn.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryOnTrn.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryOnTrn.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryOnTrn.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryOnTrn.AppendLine("'1' as cflag,                                   ");
                    lcQueryOnTrn.AppendLine("'1On Market' as csubflag,                       ");
                    lcQueryOnTrn.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryOnTrn.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryOnTrn.AppendLine("0 as NQUANTITYPASSED ,' ' as cinsttrnfremark,' ' as Ceasirefno  ");
                    lcQueryOnTrn.AppendLine("from  TBLCDSLONMARKET where nfirmnumber=-1          ");
                }
                // Off-market kind. Every other vFiletype gives OffMrkTable the shape-only select
                // in the else branch.
                if (vFiletype == 2)
                {

                    // With S or B, both the instruction select and the S direct part are built.
                    // With B, the P block appends after them.
                    if (vOption == "S" || vOption == "B")
                    {
                        // Off-market instructions joined to the client master, the ISIN, transfer
                        // descriptions, remarks and relationship lookups. They are marked cflag
                        // '1' and csubflag '2Off Market'.
                        lcQueryOff.AppendLine(" select TBLCDSLOFFMARKET.NFIRMNUMBER as nfirmnumber,TBLCDSLoffmarket.Cslipno, ");
                        lcQueryOff.AppendLine(" decode(sign(TBLCDSLOFFMARKET.NSERIALNO), -1, 'Closure', to_char(TBLCDSLOFFMARKET.NSERIALNO)) as CSERIALNO, ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.cclientboid as cclientboid,   ");
                        lcQueryOff.AppendLine(" TBLCDSLCLMAST.cclientname, TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                    ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.CISINCODE as CISINCODE,       ");
                        lcQueryOff.AppendLine(" TBLCDSLISIN.cisinshortname,                    ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.nquantity as nquantity,       ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.CSETTLEMENTTYPE as CSETTLENO, ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO as CCDSLTRANSACTIONNO, ");
                        lcQueryOff.AppendLine(" ' ' as csflag,  ");
                        lcQueryOff.AppendLine(" ' ' as ccmid,   ");
                        lcQueryOff.AppendLine(" ' ' as CCOUNTERDPID, ");
                        // The counter account comes from CCOUNTERCDSLBOID and goes into the
                        // counterbenid column. CCOUNTERDPID and CCOUNTERBOID stay blank for
                        // off-market instructions.
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.CCOUNTERCDSLBOID as counterbenid, ");
                        lcQueryOff.AppendLine(" ' ' as CCOUNTERBOID,    ");
                        lcQueryOff.AppendLine(" ' ' as CEARLYPAYINBOID, ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.ddateofissue as ddateofissue,  ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.dexecutiondate as DTRANSACTIONDATE, ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.nentrymethod as nentrymethod, ");
                        lcQueryOff.AppendLine(" decode(TBLCDSLOFFMARKET.nEntrymethod, 0, 'Manual', 1, 'Import', 2, 'ASP') as cRflag, ");
                        lcQueryOff.AppendLine(" tblslip.mslip as cmslip,              ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.NBATCHNO as NBATCHNO,    ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.CMAKER as CMAKER,        ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.CCHECKER as CCHECKER,    ");

                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.CRECHECKER as CRECHECKER, ");
                        // Constant fee code 13, one of the two codes (11 or 13) that the
                        // off-market S direct filter accepts outright.
                        lcQueryOff.AppendLine(" 13 as nfeescode, ");
                        lcQueryOff.AppendLine(" dpcdsl.newclosingrate(TBLCDSLOFFMARKET.cisincode, TBLCDSLOFFMARKET.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryOff.AppendLine(" nvl(TBLCDSLOFFMARKET.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLOFFMARKET.cisincode, TBLCDSLOFFMARKET.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        // The off-market status is the instruction's own cerrorcode. The same code
                        // joins TBLCDSLERRORCDAS1 for its description.
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.cerrorcode as cstatussucess, ");
                        lcQueryOff.AppendLine(" TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryOff.AppendLine(" ' ' as cerrordesc2, ");
                        lcQueryOff.AppendLine(" ' ' as cerrordesc3, ");
                        lcQueryOff.AppendLine(" ' ' as cerrordesc4, ");
                        lcQueryOff.AppendLine(" '1' as cflag,        ");
                        lcQueryOff.AppendLine(" '2Off Market' as csubflag, ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.NTRANSACTION as NTRANSACTION,       ");
                        lcQueryOff.AppendLine(" TBLCDSLOFFMARKET.NSUBTRANSACTION as NSUBTRANSACTION, ");
                        // The remark text depends on the transfer code. For '6' it is the trimmed
                        // description, a comma and the trimmed remarks, so description X and
                        // remark Y give 'X,Y'. Oracle treats a null in || as empty, so a missing
                        // remark gives 'X,'.
                        lcQueryOff.AppendLine(" NQUANTITYPASSED as NQUANTITYPASSED   ,  case TBLCDSLOFFMARKET.ctransfercode   ");
                        lcQueryOff.AppendLine("           when '6' then                                                    ");
                        lcQueryOff.AppendLine("            trim(tblcdslinsttrf.cdescription) || ',' ||                       ");
                        lcQueryOff.AppendLine("            trim(TBLCDSLOFFMKTREM.cremarks)                                   ");
                        // 'CSM' and '31' also append the relationship description. Description X,
                        // remark Y and relation R give 'X - Y - R'.
                        lcQueryOff.AppendLine("             when 'CSM' then                                                 ");
                        lcQueryOff.AppendLine("              trim(tblcdslinsttrf.cdescription) || ' - ' || trim(TBLCDSLOFFMKTREM.cremarks) || ' - ' ||   ");
                        lcQueryOff.AppendLine("              trim(TBLCDSLRELATIONSHIP.crelationshipdesc)                     ");
                        lcQueryOff.AppendLine("             when '31' then                                                 ");
                        lcQueryOff.AppendLine("              trim(tblcdslinsttrf.cdescription) || ' - ' || trim(TBLCDSLOFFMKTREM.cremarks) || ' - ' ||   ");
                        lcQueryOff.AppendLine("              trim(TBLCDSLRELATIONSHIP.crelationshipdesc)                     ");
                        // Any other code, null included, returns the description untrimmed, or
                        // null when no tblcdslinsttrf row matched.
                        lcQueryOff.AppendLine("           else                                                            ");
                        lcQueryOff.AppendLine("            tblcdslinsttrf.cdescription                                        ");
                        lcQueryOff.AppendLine("       end  as cinsttrnfremark,' ' as Ceasirefno          ");
                        // The remarks, transfer and relationship tables are all outer-joined
                        // below, so an instruction missing any of them still appears.
                        lcQueryOff.AppendLine("  from TBLCDSLMARKEThistory TBLCDSLMARKET,  TBLCDSLOFFMARKET,    ");
                        lcQueryOff.AppendLine("  TBLCDSLCLMAST, TBLCDSLISIN,tblcdslparameter,                           ");
                        lcQueryOff.AppendLine("  TBLCDSLERRORCDAS TBLCDSLERRORCDAS1,  tblcdslinsttrf, TBLCDSLOFFMKTREM ,TBLCDSLRELATIONSHIP,  ");
                        // Same distinct-serial slip view as in the on-market branch, built against
                        // TBLCDSLOFFMARKET.
                        lcQueryOff.AppendLine("  (select DISTINCT to_char(TBLCDSLSLIPRECO.nserialno) as mslip ");
                        lcQueryOff.AppendLine("     from TBLCDSLSLIPRECO, TBLCDSLOFFMARKET ");
                        lcQueryOff.AppendLine("    where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLOFFMARKET.nfirmnumber ");
                        lcQueryOff.AppendLine("      and TBLCDSLSLIPRECO.nserialno = TBLCDSLOFFMARKET.nserialno) tblslip ");
                        lcQueryOff.AppendLine("  where TBLCDSLOFFMARKET.nserialno = tblslip.mslip(+)  ");
                        // Inclusive execution-date bounds, written in the same text form as the
                        // other branches.
                        lcQueryOff.AppendLine(string.Format("  and TBLCDSLOFFMARKET.DEXECUTIONDATE >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOff.AppendLine(string.Format("  and TBLCDSLOFFMARKET.DEXECUTIONDATE <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryOff.AppendLine(string.Format("  and TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber));

                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.cisincode = TBLCDSLISIN.cisincode(+)     ");
                        // Remarks are matched on firm, serial, slip number and client BO id, all
                        // outer-joined. An instruction without remarks stays, with null remark
                        // values.
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.nfirmnumber = TBLCDSLOFFMKTREM.nfirmnumber(+)   ");
                        lcQueryOff.AppendLine("   and TBLCDSLOFFMARKET.nserialno = TBLCDSLOFFMKTREM.nserialno(+)     ");
                        lcQueryOff.AppendLine("   and TBLCDSLOFFMARKET.cslipno = TBLCDSLOFFMKTREM.cslipno(+)         ");
                        lcQueryOff.AppendLine("   and TBLCDSLOFFMARKET.cclientboid = TBLCDSLOFFMKTREM.cclientboid(+)         ");
                        // The transfer code is joined as stored, so the CASE above sees the raw
                        // code and its description.
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.ctransfercode = tblcdslinsttrf.ctransfercode(+)     ");
                        lcQueryOff.AppendLine(" and tblcdsloffmarket.nfirmnumber = tblcdslparameter.nfirmnumber ");
                        // The relationship lookup is optional and is used only by the 'CSM' and
                        // '31' remark forms.
                        lcQueryOff.AppendLine("    and TBLCDSLOFFMARKET.Crelationshipcode = TBLCDSLRELATIONSHIP.Crelationshipcode(+)  ");


                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.cerrorcode = TBLCDSLERRORCDAS1.cerrorcode(+) ");
                        // Only nfiletype 5 rows are off-market instructions for this table.
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.nfiletype = 5                        ");
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.ddateofissue = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryOff.AppendLine(" and  (TBLCDSLMARKET.cexchangeid(+)) = '11' ");
                        // Instructions without a reference number are excluded, mirroring the null
                        // test in the direct part's subtraction.
                        lcQueryOff.AppendLine(" and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null ");

                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryOff.AppendLine(string.Format("{0}", vGstrn));
                        }
                        // Direct off-market S part. It takes history rows with fee code 11 or 13,
                        // or fee code 0 with a listed type and cdrcr 'D', that have no off-market
                        // instruction in range.
                        lcQueryOffTrn.AppendLine(" union all ");
                        lcQueryOffTrn.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        lcQueryOffTrn.AppendLine("  decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLCLMAST.CCLIENTNAME,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                       ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,     ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,                      ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NQUANTITY,                  ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,     ");
                        lcQueryOffTrn.AppendLine("  to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as CCDSLTRANSACTIONNO, ");
                        lcQueryOffTrn.AppendLine("  ' ' as csflag, ");
                        lcQueryOffTrn.AppendLine("  ' ' as ccmid,  ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,   ");
                        // The counter column is the counter DP id followed by the counter BO id,
                        // so 'A' and 'B' give 'AB'. A null part is treated as empty by ||.
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERDP || TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID, ");
                        lcQueryOffTrn.AppendLine("  ' ' as CCOUNTERBOID,    ");
                        lcQueryOffTrn.AppendLine("  ' ' as CEARLYPAYINBOID, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue,     ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE, ");
                        lcQueryOffTrn.AppendLine("  3 as nentrymethod,   ");
                        lcQueryOffTrn.AppendLine("  'Direct' as cRflag,  ");
                        lcQueryOffTrn.AppendLine("  '0' as cmslip,         ");
                        lcQueryOffTrn.AppendLine("  0 as NBATCHNO,       ");
                        lcQueryOffTrn.AppendLine("  ' ' as CMAKER,       ");
                        lcQueryOffTrn.AppendLine("  ' ' as CCHECKER,     ");
                        lcQueryOffTrn.AppendLine("  ' ' as CRECHECKER,   ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE, ");
                        lcQueryOffTrn.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryOffTrn.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryOffTrn.AppendLine("  trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryOffTrn.AppendLine("  ' ' as cerrordesc2, ");
                        lcQueryOffTrn.AppendLine("  ' ' as cerrordesc3, ");
                        lcQueryOffTrn.AppendLine("  ' ' as cerrordesc4, ");
                        lcQueryOffTrn.AppendLine("  '1' as cflag,       ");
                        // The same csubflag as the instruction rows, so S instruction and direct
                        // rows group together.
                        lcQueryOffTrn.AppendLine("  '2Off Market' as csubflag, ");
                        lcQueryOffTrn.AppendLine("  0 as NTRANSACTION,    ");
                        lcQueryOffTrn.AppendLine("  0 as NSUBTRANSACTION, ");
                        lcQueryOffTrn.AppendLine("  0 as NQUANTITYPASSED,' ' as cinsttrnfremark,Ceasirefno as Ceasirefno  ");
                        lcQueryOffTrn.AppendLine("  From TBLCDSLMARKEThistory TBLCDSLMARKET, TBLCDSLTRNHISTORYNEW,tblcdslparameter, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLCLMAST,TBLCDSLISIN, TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, ");
                        lcQueryOffTrn.AppendLine("  ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as CINSTRUCTIONREFERENCENO ");
                        lcQueryOffTrn.AppendLine("      from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcQueryOffTrn.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Fee test: 11 or 13 qualify outright, while fee 0 qualifies only with
                        // type '17', '18', 'ATM' or 'ACT' and cdrcr 'D'. For example, a fee 0 row
                        // of type '17' with cdrcr 'C' goes to the P block instead.
                        lcQueryOffTrn.AppendLine("       and ((NFEESCODE = 11 Or NFEESCODE = 13) or ");
                        lcQueryOffTrn.AppendLine("           (nfeescode = 0 and  (ctransactiontype) in ('17','18','ATM','ACT') and  cdrcr = 'D')  )  and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        // The subtraction uses every off-market instruction in range that has a
                        // reference, without an nfiletype test.
                        lcQueryOffTrn.AppendLine("    minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcQueryOffTrn.AppendLine("            from TBLCDSLOFFMARKET ");
                        lcQueryOffTrn.AppendLine(string.Format("   where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine("             and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcQueryOffTrn.AppendLine("  where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID ");
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE       ");
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryOffTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        // Only history numbers left in tbldirect survive this join. Duplicated
                        // numbers in history each return their own row.
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcQueryOffTrn.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =  (TBLCDSLERRORCDAS1.cerrorcode(+))  ");
                        // The outer WHERE repeats the same fee test, so the actual history row
                        // must itself satisfy it and not only share a number with a qualifying
                        // row.
                        lcQueryOffTrn.AppendLine("  and ((NFEESCODE = 11 Or NFEESCODE = 13) or  (nfeescode = 0 and  (ctransactiontype) in ('17','18','ATM','ACT')  ");
                        lcQueryOffTrn.AppendLine("  and cdrcr = 'D')))  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        lcQueryOffTrn.AppendLine("  AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryOffTrn.AppendLine("  and  (TBLCDSLMARKET.Cexchangeid(+)) = '11' ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryOffTrn.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                    // P part for off-market: history-only rows with fee 10 or 12, or fee 0 with
                    // cdrcr 'C', marked cflag '2'. With option P alone, lcQueryOff stays empty and
                    // the text starts with this SELECT.
                    if (vOption == "P" || vOption == "B")
                    {
                        if (vOption == "B")
                        {
                            // Needed only after the S direct part, which exists only with 'B'.
                            lcQueryOffTrn.AppendLine(" union all ");
                        }
                        lcQueryOffTrn.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        lcQueryOffTrn.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLCLMAST.CCLIENTNAME,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,     ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NQUANTITY, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO, ");
                        lcQueryOffTrn.AppendLine("  to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as CCDSLTRANSACTIONNO, ");
                        lcQueryOffTrn.AppendLine("  ' ' as csflag, ");
                        lcQueryOffTrn.AppendLine("  ' ' as ccmid,  ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,   ");
                        // Same DP-then-BO concatenation as in the S direct part, so both parts
                        // fill the counter column alike.
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERDP ||TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID, ");
                        lcQueryOffTrn.AppendLine("  ' ' as CCOUNTERBOID,                           ");
                        lcQueryOffTrn.AppendLine("  ' ' as CEARLYPAYINBOID,                        ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE, ");
                        lcQueryOffTrn.AppendLine("  3 as nentrymethod,   ");
                        lcQueryOffTrn.AppendLine("  'Direct' as cRflag,  ");
                        lcQueryOffTrn.AppendLine("  '0' as cmslip,         ");
                        lcQueryOffTrn.AppendLine("  0 as NBATCHNO,       ");
                        lcQueryOffTrn.AppendLine("  ' ' as CMAKER,       ");
                        lcQueryOffTrn.AppendLine("  ' ' as CCHECKER,     ");
                        lcQueryOffTrn.AppendLine("  ' ' as CRECHECKER,   ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE, ");
                        lcQueryOffTrn.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryOffTrn.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryOffTrn.AppendLine("  trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryOffTrn.AppendLine("  ' ' as cerrordesc2, ");
                        lcQueryOffTrn.AppendLine("  ' ' as cerrordesc3, ");
                        lcQueryOffTrn.AppendLine("  ' ' as cerrordesc4, ");
                        // cflag '2' marks the P rows of the off-market table.
                        lcQueryOffTrn.AppendLine("  '2' as cflag,       ");
                        lcQueryOffTrn.AppendLine("  '2Off Market' as csubflag, ");
                        lcQueryOffTrn.AppendLine("  0 as NTRANSACTION,   ");
                        lcQueryOffTrn.AppendLine("  0 as NSUBTRANSACTION, ");
                        lcQueryOffTrn.AppendLine("  0 as NQUANTITYPASSED ,' ' as cinsttrnfremark,Ceasirefno as Ceasirefno ");
                        lcQueryOffTrn.AppendLine("  From TBLCDSLMARKEThistory TBLCDSLMARKET, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLTRNHISTORYNEW, TBLCDSLCLMAST, TBLCDSLISIN,tblcdslparameter, ");
                        lcQueryOffTrn.AppendLine("  TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, ");
                        lcQueryOffTrn.AppendLine("  ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcQueryOffTrn.AppendLine("      from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcQueryOffTrn.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // P fee test: 10 or 12, or fee 0 with the same four types and cdrcr 'C'.
                        // The 'D' versus 'C' test is what splits fee 0 rows between the S and P
                        // parts, so a row lands in only one of them.
                        lcQueryOffTrn.AppendLine("       and ((NFEESCODE = 10 Or NFEESCODE = 12) or  (nfeescode = 0 and  (ctransactiontype) in ('17','18','ATM','ACT')  ");
                        lcQueryOffTrn.AppendLine("       and cdrcr = 'C'))  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        lcQueryOffTrn.AppendLine("    minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcQueryOffTrn.AppendLine("      from TBLCDSLOFFMARKET ");
                        lcQueryOffTrn.AppendLine(string.Format(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate >=  to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate <=  to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine("       and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcQueryOffTrn.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID ");
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE       ");
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >= TO_DATE('{0}','dd/mm/yyyy')   ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= TO_DATE('{0}','dd/mm/yyyy')   ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryOffTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryOffTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        lcQueryOffTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        // Keeps only history rows whose transaction number remained after the
                        // MINUS of off-market references.
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcQueryOffTrn.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =  (TBLCDSLERRORCDAS1.cerrorcode(+))  ");
                        lcQueryOffTrn.AppendLine("  And ((NFEESCODE = 10 Or NFEESCODE = 12) or (nfeescode = 0 and  (ctransactiontype) in ('17', '18','ATM','ACT') and cdrcr = 'C')))  and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ");
                        lcQueryOffTrn.AppendLine("  AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryOffTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryOffTrn.AppendLine("  and  (TBLCDSLMARKET.Cexchangeid(+)) = '11' ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryOffTrn.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                }
                else
                {
                    // Shape-only select used when vFiletype is not 2. It has the same columns as
                    // the off-market select and reads TBLCDSLOFFMARKET with firm number -1.
                    lcQueryOff.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno,  ");
                    lcQueryOff.AppendLine("'0' as CSERIALNO, ");
                    lcQueryOff.AppendLine("' ' as cclientboid, ");
                    lcQueryOff.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryOff.AppendLine("' ' as CISINCODE, ");
                    lcQueryOff.AppendLine("' ' as cisinshortname, ");
                    lcQueryOff.AppendLine("0 as nquantity, ");
                    lcQueryOff.AppendLine("' ' as CSETTLENO, ");
                    lcQueryOff.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryOff.AppendLine("' ' as csflag, ");
                    lcQueryOff.AppendLine("' ' as ccmid,  ");
                    lcQueryOff.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryOff.AppendLine("' ' as counterbenid, ");
                    lcQueryOff.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryOff.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryOff.AppendLine("null as ddateofissue,       ");
                    lcQueryOff.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryOff.AppendLine("0 as nentrymethod,       ");
                    lcQueryOff.AppendLine("' ' as cRflag, ");
                    lcQueryOff.AppendLine("' ' as cmslip,              ");
                    lcQueryOff.AppendLine("0 as NBATCHNO,     ");
                    lcQueryOff.AppendLine("' ' as CMAKER,         ");
                    lcQueryOff.AppendLine("' ' as CCHECKER,     ");
                    lcQueryOff.AppendLine("' 'as CRECHECKER, ");
                    lcQueryOff.AppendLine("0 as nfeescode,                       ");
                    lcQueryOff.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryOff.AppendLine(" 0 as nclvalue, ");
                    lcQueryOff.AppendLine("' ' as cstatussucess,           ");
                    lcQueryOff.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryOff.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryOff.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryOff.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryOff.AppendLine("'1' as cflag,                                   ");
                    lcQueryOff.AppendLine("'2Off Market' as csubflag,                       ");
                    lcQueryOff.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryOff.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryOff.AppendLine("0 as NQUANTITYPASSED ,' ' as cinsttrnfremark,' ' as Ceasirefno              ");

                    // The firm number -1 filter limits this select to the column shape.
                    lcQueryOff.AppendLine("from  TBLCDSLOFFMARKET where nfirmnumber=-1          ");
                    lcQueryOffTrn.AppendLine(" union ");
                    lcQueryOffTrn.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQueryOffTrn.AppendLine("'0' as CSERIALNO, ");
                    lcQueryOffTrn.AppendLine("' ' as cclientboid, ");
                    lcQueryOffTrn.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryOffTrn.AppendLine("' ' as CISINCODE, ");
                    lcQueryOffTrn.AppendLine("' ' as cisinshortname, ");
                    lcQueryOffTrn.AppendLine("0 as nquantity, ");
                    lcQueryOffTrn.AppendLine("' ' as CSETTLENO, ");
                    lcQueryOffTrn.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryOffTrn.AppendLine("' ' as csflag, ");
                    lcQueryOffTrn.AppendLine("' ' as ccmid,  ");
                    lcQueryOffTrn.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryOffTrn.AppendLine("' ' as counterbenid, ");
                    lcQueryOffTrn.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryOffTrn.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryOffTrn.AppendLine("null as ddateofissue,       ");
                    lcQueryOffTrn.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryOffTrn.AppendLine("0 as nentrymethod,       ");
                    lcQueryOffTrn.AppendLine("' ' as cRflag, ");
                    lcQueryOffTrn.AppendLine("' ' as cmslip,              ");
                    lcQueryOffTrn.AppendLine("0 as NBATCHNO,     ");
                    lcQueryOffTrn.AppendLine("' ' as CMAKER,         ");
                    lcQueryOffTrn.AppendLine("' ' as CCHECKER,     ");
                    lcQueryOffTrn.AppendLine("' 'as CRECHECKER, ");
                    lcQueryOffTrn.AppendLine("0 as nfeescode,                       ");
                    lcQueryOffTrn.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryOffTrn.AppendLine(" 0 as nclvalue, ");
                    lcQueryOffTrn.AppendLine("' ' as cstatussucess,           ");
                    lcQueryOffTrn.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryOffTrn.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryOffTrn.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryOffTrn.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryOffTrn.AppendLine("'1' as cflag,                                   ");
                    lcQueryOffTrn.AppendLine("'2Off Market' as csubflag,                       ");
                    lcQueryOffTrn.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryOffTrn.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryOffTrn.AppendLine("0 as NQUANTITYPASSED ,' ' as cinsttrnfremark,' ' as Ceasirefno              ");
                    lcQueryOffTrn.AppendLine("from  TBLCDSLOFFMARKET where nfirmnumber=-1          ");
                }
                // Interdepository kind. Every other vFiletype gives InterdepoTable the shape-only
                // select in the else branch.
                if (vFiletype == 3)
                {
                    // With S or B, both the instruction select and the S direct part are built,
                    // and the P block follows for B.
                    if (vOption == "S" || vOption == "B")
                    {

                        // Interdepository instructions joined to the client master, the ISIN, the
                        // transfer description, remarks and four error lookups. They are marked
                        // cflag '1' and csubflag '3Interdepository'.
                        lcQueryInt.AppendLine(" select TBLCDSLINTERDEPOSITORY.NFIRMNUMBER as nfirmnumber,TBLCDSLINTERDEPOSITORY.Cslipno, ");
                        lcQueryInt.AppendLine(" decode(sign(TBLCDSLINTERDEPOSITORY.NSERIALNO),-1,'Closure',to_char(TBLCDSLINTERDEPOSITORY.NSERIALNO)) as CSERIALNO, ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.cclientboid as cclientboid, ");
                        lcQueryInt.AppendLine(" TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                         ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CISINCODE as CISINCODE,     ");
                        lcQueryInt.AppendLine(" TBLCDSLISIN.cisinshortname,                        ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.nquantity as nquantity,     ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CSETTLEMENTTYPE as CSETTLENO, ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO as CCDSLTRANSACTIONNO, ");
                        lcQueryInt.AppendLine(" ' ' as csflag, ");
                        lcQueryInt.AppendLine(" ' ' as ccmid,  ");
                        // Interdepository instructions carry a counter DP id and a counter BO id.
                        // The BO id fills both counterbenid and CCOUNTERBOID.
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CCOUNTERdpID as CCOUNTERDPID, ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CCOUNTERBOID as counterbenid, ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CCOUNTERBOID as CCOUNTERBOID, ");
                        lcQueryInt.AppendLine(" ' ' as CEARLYPAYINBOID,                          ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.ddateofissue as ddateofissue, ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.dexecutiondate as DTRANSACTIONDATE, ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.nentrymethod as nentrymethod, ");
                        lcQueryInt.AppendLine(" decode(TBLCDSLINTERDEPOSITORY.nEntrymethod,0,'Manual',1,'Import',2,'ASP') as cRflag, ");
                        lcQueryInt.AppendLine(" tblslip.mslip as cmslip,                   ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.NBATCHNO as NBATCHNO,   ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CMAKER as CMAKER,       ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CCHECKER as CCHECKER,   ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.CRECHECKER as CRECHECKER, ");
                        // Constant fee code 17, the value the interdepository S direct filter
                        // requires.
                        lcQueryInt.AppendLine(" 17 as nfeescode, ");
                        lcQueryInt.AppendLine(" dpcdsl.newclosingrate(TBLCDSLINTERDEPOSITORY.cisincode, TBLCDSLINTERDEPOSITORY.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryInt.AppendLine(" nvl(TBLCDSLINTERDEPOSITORY.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLINTERDEPOSITORY.cisincode, TBLCDSLINTERDEPOSITORY.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        // No status column is selected for these instructions. Their error text
                        // comes from up to four error codes instead.
                        lcQueryInt.AppendLine(" ' ' as cstatussucess, ");
                        // Four separate aliases of TBLCDSLERRORCDAS resolve cerrorcode1 to
                        // cerrorcode4 independently. Each is outer-joined, so an empty or unknown
                        // code only leaves its own description null.
                        lcQueryInt.AppendLine(" TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryInt.AppendLine(" TBLCDSLERRORCDAS2.cerrordescription as cerrordesc2, ");
                        lcQueryInt.AppendLine(" TBLCDSLERRORCDAS3.cerrordescription as cerrordesc3, ");
                        lcQueryInt.AppendLine(" TBLCDSLERRORCDAS4.cerrordescription as cerrordesc4, ");
                        lcQueryInt.AppendLine(" '1' as cflag,                               ");
                        lcQueryInt.AppendLine(" '3Interdepository' as csubflag,             ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.NTRANSACTION as NTRANSACTION, ");
                        lcQueryInt.AppendLine(" TBLCDSLINTERDEPOSITORY.NSUBTRANSACTION as NSUBTRANSACTION, ");
                        // Remark: transfer code '6' or '31' shows the TBLCDSLINTDPREM remarks as
                        // stored, and any other code shows the tblcdslinsttrf description.
                        lcQueryInt.AppendLine(" NQUANTITYPASSED as NQUANTITYPASSED, case TBLCDSLINTERDEPOSITORY.ctransfercode ");
                        lcQueryInt.AppendLine("            when '6' then                             ");
                        lcQueryInt.AppendLine("             TBLCDSLINTDPREM.cremarks                   ");
                        lcQueryInt.AppendLine("            when '31' then                            ");
                        lcQueryInt.AppendLine("             TBLCDSLINTDPREM.cremarks                   ");
                        lcQueryInt.AppendLine("            else                                    ");
                        lcQueryInt.AppendLine("             tblcdslinsttrf.cdescription                ");
                        lcQueryInt.AppendLine("        end as cinsttrnfremark,' ' as Ceasirefno ");
                        // Every lookup table here is outer-joined except the client master and the
                        // parameter table, which restrict the rows.
                        lcQueryInt.AppendLine(" from TBLCDSLMARKEThistory TBLCDSLMARKET,TBLCDSLINTERDEPOSITORY,tblcdslinsttrf,TBLCDSLINTDPREM,TBLCDSLCLMAST, TBLCDSLISIN,tblcdslparameter, ");
                        lcQueryInt.AppendLine(" TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, TBLCDSLERRORCDAS TBLCDSLERRORCDAS2, TBLCDSLERRORCDAS TBLCDSLERRORCDAS3, TBLCDSLERRORCDAS TBLCDSLERRORCDAS4, ");
                        // Same distinct-serial slip view, built against TBLCDSLINTERDEPOSITORY.
                        lcQueryInt.AppendLine(" (select DISTINCT to_char(TBLCDSLSLIPRECO.nserialno) as mslip ");
                        lcQueryInt.AppendLine("    from TBLCDSLSLIPRECO, TBLCDSLINTERDEPOSITORY ");
                        lcQueryInt.AppendLine("   where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLINTERDEPOSITORY.nfirmnumber ");
                        lcQueryInt.AppendLine("     and TBLCDSLSLIPRECO.nserialno = TBLCDSLINTERDEPOSITORY.nserialno) tblslip ");
                        lcQueryInt.AppendLine(" where TBLCDSLINTERDEPOSITORY.nserialno = tblslip.mslip(+) ");
                        lcQueryInt.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.DEXECUTIONDATE >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryInt.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.DEXECUTIONDATE <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryInt.AppendLine(string.Format(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLCLMAST.nfirmnumber ");
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLCLMAST.cclientboid ");
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLISIN.cisincode(+) ");
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = tblcdslparameter.nfirmnumber ");
                        // Transfer codes are trimmed on both sides, so a code stored as '6 ' still
                        // finds the description for '6'. The (+) inside trim keeps this an outer
                        // join.
                        lcQueryInt.AppendLine(" and trim(TBLCDSLINTERDEPOSITORY.ctransfercode) = trim(tblcdslinsttrf.ctransfercode(+))    ");
                        // Interdepository remarks are keyed like the off-market remarks: firm,
                        // serial, slip number and client BO id, all optional.
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.nfirmnumber = TBLCDSLINTDPREM.nfirmnumber(+)       ");

                        lcQueryInt.AppendLine("   and TBLCDSLINTERDEPOSITORY.nserialno = TBLCDSLINTDPREM.nserialno(+)         ");
                        lcQueryInt.AppendLine("   and TBLCDSLINTERDEPOSITORY.cslipno = TBLCDSLINTDPREM.cslipno(+)             ");
                        lcQueryInt.AppendLine("   and TBLCDSLINTERDEPOSITORY.cclientboid = TBLCDSLINTDPREM.cclientboid(+)             ");
                        // Each numbered error code joins only its own alias, which keeps the four
                        // descriptions independent of one another.
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.cerrorcode1 = TBLCDSLERRORCDAS1.cerrorcode(+) ");
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.cerrorcode2 = TBLCDSLERRORCDAS2.cerrorcode(+) ");
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.cerrorcode3 = TBLCDSLERRORCDAS3.cerrorcode(+) ");
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.cerrorcode4 = TBLCDSLERRORCDAS4.cerrorcode(+) ");
                        // Only nfiletype 4 rows count as interdepository instructions for this
                        // table.
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.nfiletype = 4 ");

                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.ddateofissue = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryInt.AppendLine(" and  (TBLCDSLMARKET.cexchangeid(+)) = '11' ");

                        lcQueryInt.AppendLine(" and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is not null ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryInt.AppendLine(string.Format("{0}", vGstrn));
                        }
                        // Direct interdepository S part: history rows with fee code 17 whose
                        // numbers have no interdepository instruction in range.
                        lcQueryTrnInt.AppendLine(" union all ");
                        lcQueryTrnInt.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        lcQueryTrnInt.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,  ");
                        // Alias capitalisation does not matter in the union, since unquoted Oracle
                        // names are case-insensitive and the first branch names the columns.
                        lcQueryTrnInt.AppendLine(" to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as cCDSLTRANSACTIONNO,  ");
                        lcQueryTrnInt.AppendLine(" ' ' as csflag,   ");
                        lcQueryTrnInt.AppendLine(" ' ' as ccmid,   ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,      ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID,   ");
                        lcQueryTrnInt.AppendLine(" ' ' as CCOUNTERBOID,     ");
                        lcQueryTrnInt.AppendLine(" ' ' as CEARLYPAYINBOID,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE,  ");
                        lcQueryTrnInt.AppendLine(" 3 as nentrymethod,  ");
                        lcQueryTrnInt.AppendLine(" 'Direct' as cRflag,  ");
                        // The alias differs from cmslip, but UNION ALL takes column names from the
                        // first branch, so this value still lands in cmslip.
                        lcQueryTrnInt.AppendLine(" '0' as mslip,         ");
                        lcQueryTrnInt.AppendLine(" 0 as NBATCHNO,      ");
                        lcQueryTrnInt.AppendLine(" ' ' as CMAKER,      ");
                        lcQueryTrnInt.AppendLine(" ' ' as CCHECKER,    ");
                        lcQueryTrnInt.AppendLine(" ' ' as CRECHECKER,    ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE,  ");
                        lcQueryTrnInt.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryTrnInt.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryTrnInt.AppendLine(" trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess,  ");
                        lcQueryTrnInt.AppendLine(" TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1,  ");
                        lcQueryTrnInt.AppendLine(" ' ' as cerrordesc2,   ");
                        lcQueryTrnInt.AppendLine(" ' ' as cerrordesc3,   ");
                        lcQueryTrnInt.AppendLine(" ' ' as cerrordesc4,   ");
                        lcQueryTrnInt.AppendLine(" '1' as cflag,          ");
                        lcQueryTrnInt.AppendLine(" '3Interdepository' as csubflag,  ");
                        lcQueryTrnInt.AppendLine(" 0 as NTRANSACTION,              ");
                        lcQueryTrnInt.AppendLine(" 0 as NSUBTRANSACTION,           ");
                        lcQueryTrnInt.AppendLine(" 0 as NQUANTITYPASSED ,' ' as cinsttrnfremark ,Ceasirefno as Ceasirefno           ");
                        lcQueryTrnInt.AppendLine(" From TBLCDSLMARKEThistory TBLCDSLMARKET, tblcdslparameter,   ");
                        lcQueryTrnInt.AppendLine("   TBLCDSLTRNHISTORYNEW,             ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLCLMAST,                     ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLISIN,                       ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLERRORCDAS TBLCDSLERRORCDAS1,            ");
                        lcQueryTrnInt.AppendLine("  ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO  ");
                        lcQueryTrnInt.AppendLine("      from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW   ");
                        lcQueryTrnInt.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryTrnInt.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Fee code 17 and a type other than '-10' define the candidate numbers for
                        // this part.
                        lcQueryTrnInt.AppendLine("       and (NFEESCODE = 17 )  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'   ");
                        // The subtraction covers every interdepository reference in range, without
                        // the nfiletype 4 test of the instruction select.
                        lcQueryTrnInt.AppendLine("    minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO  ");
                        lcQueryTrnInt.AppendLine("    from TBLCDSLINTERDEPOSITORY  ");
                        lcQueryTrnInt.AppendLine(string.Format("  where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0}  ", vFirmnumber));
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLINTERDEPOSITORY.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine("     and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is not null)))) tbldirect  ");
                        lcQueryTrnInt.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER   ");
                        lcQueryTrnInt.AppendLine(" and TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID  ");
                        lcQueryTrnInt.AppendLine(" and TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE   ");
                        // The parameter join supplies the rate arguments for the direct rows as
                        // well.
                        lcQueryTrnInt.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber = tblcdslparameter.nfirmnumber   ");
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryTrnInt.AppendLine(" and TBLCDSLTRNHISTORYNEW.ncdsltransactionno = tbldirect.cINSTRUCTIONREFERENCENO   ");
                        // The status is compared with the trimmed error code. The fee and type
                        // tests are repeated before the grouped conditions close.
                        lcQueryTrnInt.AppendLine(" and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =  trim(TBLCDSLERRORCDAS1.cerrorcode(+)) And (NFEESCODE = 17  and trim(TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  )) ");
                        lcQueryTrnInt.AppendLine(" AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+)  ");
                        lcQueryTrnInt.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+)  ");
                        lcQueryTrnInt.AppendLine(" and  (TBLCDSLMARKET.cexchangeid(+)) = '11'   ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryTrnInt.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                    // P part for interdepository: history-only rows with fee code 16, marked cflag
                    // '2'. With P alone, lcQueryInt stays empty and this SELECT opens the text.
                    if (vOption == "P" || vOption == "B")
                    {
                        if (vOption == "B")
                        {
                            // Added only for 'B', when the S direct part already precedes this
                            // block.
                            lcQueryTrnInt.AppendLine(" union all  ");
                        }
                        lcQueryTrnInt.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno,  ");
                        lcQueryTrnInt.AppendLine("  decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID,  ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLCLMAST.CCLIENTNAME, TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                       ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,      ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,                       ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.NQUANTITY,                   ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,      ");
                        lcQueryTrnInt.AppendLine("  to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as CCDSLTRANSACTIONNO,  ");
                        lcQueryTrnInt.AppendLine("  ' ' as csflag,    ");
                        lcQueryTrnInt.AppendLine("  ' ' as ccmid,     ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,             ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID,          ");
                        lcQueryTrnInt.AppendLine("  ' ' as CCOUNTERBOID,                                     ");
                        lcQueryTrnInt.AppendLine("  ' ' as CEARLYPAYINBOID,                                  ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue,       ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE,   ");
                        lcQueryTrnInt.AppendLine("  3 as nentrymethod,  ");
                        lcQueryTrnInt.AppendLine("  'Direct' as cRflag, ");
                        lcQueryTrnInt.AppendLine("  '0' as cmslip,        ");
                        lcQueryTrnInt.AppendLine("  0 as NBATCHNO,      ");
                        lcQueryTrnInt.AppendLine("  ' ' as CMAKER,      ");
                        lcQueryTrnInt.AppendLine("  ' ' as CCHECKER,    ");
                        lcQueryTrnInt.AppendLine("  ' ' as CRECHECKER,  ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE,  ");
                        lcQueryTrnInt.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryTrnInt.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryTrnInt.AppendLine("   trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess,  ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1,  ");
                        lcQueryTrnInt.AppendLine("  ' ' as cerrordesc2,    ");
                        lcQueryTrnInt.AppendLine("  ' ' as cerrordesc3,    ");
                        lcQueryTrnInt.AppendLine("  ' ' as cerrordesc4,    ");
                        // cflag '2' marks P rows, with the same csubflag as S rows.
                        lcQueryTrnInt.AppendLine("  '2' as cflag,          ");
                        lcQueryTrnInt.AppendLine("  '3Interdepository' as csubflag,  ");
                        lcQueryTrnInt.AppendLine("  0 as NTRANSACTION,     ");
                        lcQueryTrnInt.AppendLine("  0 as NSUBTRANSACTION,  ");
                        lcQueryTrnInt.AppendLine("  0 as NQUANTITYPASSED, ' ' as cinsttrnfremark,Ceasirefno as Ceasirefno    ");
                        lcQueryTrnInt.AppendLine(" From TBLCDSLMARKEThistory TBLCDSLMARKET, TBLCDSLTRNHISTORYNEW,tblcdslparameter,  ");
                        lcQueryTrnInt.AppendLine("  TBLCDSLCLMAST, TBLCDSLISIN,  TBLCDSLERRORCDAS TBLCDSLERRORCDAS1,  ");
                        lcQueryTrnInt.AppendLine("  ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO  ");
                        lcQueryTrnInt.AppendLine("      from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW  ");
                        lcQueryTrnInt.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryTrnInt.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Fee code 16 selects this side. The subtraction below uses the same
                        // interdepository references as the S part.
                        lcQueryTrnInt.AppendLine("       and (NFEESCODE = 16 )  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'   ");
                        lcQueryTrnInt.AppendLine("    minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO  ");
                        lcQueryTrnInt.AppendLine("  from TBLCDSLINTERDEPOSITORY  ");
                        lcQueryTrnInt.AppendLine(string.Format("  where TBLCDSLINTERDEPOSITORY.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryTrnInt.AppendLine(string.Format("   and TBLCDSLINTERDEPOSITORY.dexecutiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(string.Format("    and TBLCDSLINTERDEPOSITORY.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine("   and TBLCDSLINTERDEPOSITORY.CINSTRUCTIONREFERENCENO is not null)))) tbldirect  ");
                        lcQueryTrnInt.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER   ");
                        lcQueryTrnInt.AppendLine("  and TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID   ");
                        lcQueryTrnInt.AppendLine("  and TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE   ");
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >= TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryTrnInt.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryTrnInt.AppendLine(" and tblcdsltrnhistorynew.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        lcQueryTrnInt.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        // Keeps only history rows whose number remained in tbldirect after the
                        // subtraction.
                        lcQueryTrnInt.AppendLine("  and TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO    ");
                        lcQueryTrnInt.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =   (TBLCDSLERRORCDAS1.cerrorcode(+)) ");
                        lcQueryTrnInt.AppendLine("  And (NFEESCODE = 16  )  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                        lcQueryTrnInt.AppendLine("  AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+)            ");
                        lcQueryTrnInt.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+)                         ");
                        lcQueryTrnInt.AppendLine("  and  (TBLCDSLMARKET.cexchangeid(+)) = '11'                                               ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryTrnInt.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                }
                else
                {

                    // Shape-only select used when vFiletype is not 3. It has the same columns as
                    // the interdepository select and reads firm number -1.
                    lcQueryInt.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQueryInt.AppendLine("'0' as CSERIALNO, ");
                    lcQueryInt.AppendLine("' ' as cclientboid, ");
                    lcQueryInt.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryInt.AppendLine("' ' as CISINCODE, ");
                    lcQueryInt.AppendLine("' ' as cisinshortname, ");
                    lcQueryInt.AppendLine("0 as nquantity, ");
                    lcQueryInt.AppendLine("' ' as CSETTLENO, ");
                    lcQueryInt.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryInt.AppendLine("' ' as csflag, ");
                    lcQueryInt.AppendLine("' ' as ccmid,  ");
                    lcQueryInt.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryInt.AppendLine("' ' as counterbenid, ");
                    lcQueryInt.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryInt.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryInt.AppendLine("null as ddateofissue,       ");
                    lcQueryInt.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryInt.AppendLine("0 as nentrymethod,       ");
                    lcQueryInt.AppendLine("' ' as cRflag, ");
                    lcQueryInt.AppendLine("' ' as cmslip,              ");
                    lcQueryInt.AppendLine("0 as NBATCHNO,     ");
                    lcQueryInt.AppendLine("' ' as CMAKER,         ");
                    lcQueryInt.AppendLine("' ' as CCHECKER,     ");
                    lcQueryInt.AppendLine("' 'as CRECHECKER, ");
                    lcQueryInt.AppendLine("0 as nfeescode,                       ");
                    lcQueryInt.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryInt.AppendLine(" 0 as nclvalue, ");
                    lcQueryInt.AppendLine("' ' as cstatussucess,           ");
                    lcQueryInt.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryInt.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryInt.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryInt.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryInt.AppendLine("'1' as cflag,                                   ");
                    lcQueryInt.AppendLine("'3Interdepository' as csubflag,                       ");
                    lcQueryInt.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryInt.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryInt.AppendLine("0 as NQUANTITYPASSED   ,' ' as cinsttrnfremark ,' ' as Ceasirefno  ");
                    // The firm number -1 filter keeps this select to a column shape. When
                    // vFiletype is outside 1 to 5, this text is what lbReturnError reports.
                    lcQueryInt.AppendLine("from  TBLCDSLINTERDEPOSITORY where nfirmnumber=-1          ");
                    lcQueryTrnInt.AppendLine(" union ");
                    lcQueryTrnInt.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQueryTrnInt.AppendLine("'0' as CSERIALNO, ");
                    lcQueryTrnInt.AppendLine("' ' as cclientboid, ");
                    lcQueryTrnInt.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryTrnInt.AppendLine("' ' as CISINCODE, ");
                    lcQueryTrnInt.AppendLine("' ' as cisinshortname, ");
                    lcQueryTrnInt.AppendLine("0 as nquantity, ");
                    lcQueryTrnInt.AppendLine("' ' as CSETTLENO, ");
                    lcQueryTrnInt.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryTrnInt.AppendLine("' ' as csflag, ");
                    lcQueryTrnInt.AppendLine("' ' as ccmid,  ");
                    lcQueryTrnInt.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryTrnInt.AppendLine("' ' as counterbenid, ");
                    lcQueryTrnInt.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryTrnInt.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryTrnInt.AppendLine("null as ddateofissue,       ");
                    lcQueryTrnInt.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryTrnInt.AppendLine("0 as nentrymethod,       ");
                    lcQueryTrnInt.AppendLine("' ' as cRflag, ");
                    lcQueryTrnInt.AppendLine("' ' as cmslip,              ");
                    lcQueryTrnInt.AppendLine("0 as NBATCHNO,     ");
                    lcQueryTrnInt.AppendLine("' ' as CMAKER,         ");
                    lcQueryTrnInt.AppendLine("' ' as CCHECKER,     ");
                    lcQueryTrnInt.AppendLine("' 'as CRECHECKER, ");
                    lcQueryTrnInt.AppendLine("0 as nfeescode,                       ");
                    lcQueryTrnInt.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryTrnInt.AppendLine(" 0 as nclvalue, ");
                    lcQueryTrnInt.AppendLine("' ' as cstatussucess,           ");
                    lcQueryTrnInt.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryTrnInt.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryTrnInt.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryTrnInt.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryTrnInt.AppendLine("'1' as cflag,                                   ");
                    lcQueryTrnInt.AppendLine("'3Interdepository' as csubflag,                       ");
                    lcQueryTrnInt.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryTrnInt.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryTrnInt.AppendLine("0 as NQUANTITYPASSED  ,' ' as cinsttrnfremark ,' ' as Ceasirefno            ");
                    lcQueryTrnInt.AppendLine("from  TBLCDSLINTERDEPOSITORY where nfirmnumber=-1          ");
                }
                // Early pay-in kind. Every other vFiletype gives EarlyPayTable the shape-only
                // select in the else branch.
                if (vFiletype == 4)
                {
                    // Early pay-in has only an S-style part. For 'S' or 'B' both the instruction
                    // select and its direct part are built, while for any other option, 'P'
                    // included, the first builder gets the shape-only select and the second stays
                    // empty.
                    if (vOption == "S" || vOption == "B")
                    {
                        // Early pay-in instructions also come from TBLCDSLONMARKET. The nfiletype
                        // 10 test below separates them from on-market rows, which use nfiletype 3.
                        lcQueryEar.AppendLine("select TBLCDSLONMARKET.NFIRMNUMBER as nfirmnumber,tblcdslonmarket.Cslipno, ");
                        lcQueryEar.AppendLine(" decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as CSERIALNO,  ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.cclientboid as cclientboid, ");
                        lcQueryEar.AppendLine(" TBLCDSLCLMAST.cclientname,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                  ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CISINCODE as CISINCODE,     ");
                        lcQueryEar.AppendLine(" TBLCDSLISIN.cisinshortname,                 ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.nquantity as nquantity,     ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CSETTLEMENTTYPE as CSETTLENO,  ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO as CCDSLTRANSACTIONNO,  ");
                        lcQueryEar.AppendLine(" ' ' as Csflag,                ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CCMID as ccmid,   ");
                        lcQueryEar.AppendLine(" ' ' as CCOUNTERDPID,          ");
                        lcQueryEar.AppendLine(" ' ' as counterbenid,          ");
                        lcQueryEar.AppendLine(" ' ' as CCOUNTERBOID,          ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CEARLYPAYINBOID as CEARLYPAYINBOID,  ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.ddateofissue as ddateofissue,       ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.dexecutiondate as DTRANSACTIONDATE, ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.nentrymethod as nentrymethod,       ");
                        lcQueryEar.AppendLine(" decode(TBLCDSLONMARKET.nEntrymethod, 0, 'Manual', 1, 'Import', 2, 'ASP') as CRflag,  ");
                        lcQueryEar.AppendLine(" tblslip.mslip as Cmslip,              ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.NBATCHNO as NBATCHNO,     ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CMAKER as CMAKER,         ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CCHECKER as CCHECKER,     ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.CRECHECKER as CRECHECKER, ");
                        // Constant fee code 9, as in the on-market branch. The direct part below
                        // selects fee 23 or fee 0 rows instead.
                        lcQueryEar.AppendLine(" 9 as nfeescode,  ");
                        lcQueryEar.AppendLine(" dpcdsl.newclosingrate(TBLCDSLONMARKET.cisincode, TBLCDSLONMARKET.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryEar.AppendLine(" nvl(TBLCDSLONMARKET.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLONMARKET.cisincode, TBLCDSLONMARKET.ddateofissue, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        // The probable-status code and its outer-joined description are handled as
                        // in the on-market instruction select.
                        lcQueryEar.AppendLine(" CCDSLPROBABLESTATUS as cstatussucess,  ");
                        lcQueryEar.AppendLine(" TBLCDSLERRORCDAS.cerrordescription as cerrordesc1,  ");
                        lcQueryEar.AppendLine(" ' ' as cerrordesc2, ");
                        lcQueryEar.AppendLine(" ' ' as cerrordesc3, ");
                        lcQueryEar.AppendLine(" ' ' as cerrordesc4, ");
                        lcQueryEar.AppendLine(" '1' as cflag,       ");
                        // The leading digit 4 of csubflag matches vFiletype 4.
                        lcQueryEar.AppendLine(" '4Early pay-In' as csubflag,  ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.NTRANSACTION as NTRANSACTION,  ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET.NSUBTRANSACTION as NSUBTRANSACTION,  ");
                        lcQueryEar.AppendLine(" NQUANTITYPASSED as NQUANTITYPASSED ,' ' as cinsttrnfremark,' ' as Ceasirefno  ");
                        lcQueryEar.AppendLine(" from TBLCDSLMARKEThistory TBLCDSLMARKET,   ");
                        lcQueryEar.AppendLine(" TBLCDSLONMARKET, TBLCDSLCLMAST,TBLCDSLISIN,tblcdslparameter,  ");
                        lcQueryEar.AppendLine(" TBLCDSLERRORCDAS,                        ");
                        // Same distinct-serial slip view as the on-market branch, also built
                        // against TBLCDSLONMARKET.
                        lcQueryEar.AppendLine("   (select DISTINCT to_char(TBLCDSLSLIPRECO.nserialno) as mslip  ");
                        lcQueryEar.AppendLine("    from TBLCDSLSLIPRECO, TBLCDSLONMARKET  ");
                        lcQueryEar.AppendLine("   where TBLCDSLSLIPRECO.nfirmnumber = TBLCDSLONMARKET.nfirmnumber  ");
                        lcQueryEar.AppendLine("     and TBLCDSLSLIPRECO.nserialno = TBLCDSLONMARKET.nserialno) tblslip  ");
                        lcQueryEar.AppendLine(" where TBLCDSLONMARKET.nserialno = tblslip.mslip(+)  ");
                        lcQueryEar.AppendLine(string.Format(" and TBLCDSLONMARKET.DEXECUTIONDATE >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryEar.AppendLine(string.Format(" and TBLCDSLONMARKET.DEXECUTIONDATE <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryEar.AppendLine(string.Format(" and TBLCDSLONMARKET.nfirmnumber =  {0} ", vFirmnumber));
                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.nfirmnumber = TBLCDSLCLMAST.nfirmnumber  ");
                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.cclientboid = TBLCDSLCLMAST.cclientboid  ");
                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.cisincode = TBLCDSLISIN.cisincode(+)     ");
                        lcQueryEar.AppendLine(" AND TBLCDSLONMARKET.ccdslprobablestatus = TBLCDSLERRORCDAS.CERRORCODE(+)  ");
                        // Only nfiletype 10 instructions belong to this table. The direct part's
                        // subtraction uses the same value.
                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.nfiletype = 10                                ");
                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.nfirmnumber=tblcdslparameter.nfirmnumber          ");

                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.ddateofissue = TBLCDSLMARKET.DMARKETRATEASON(+)   ");
                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.cisincode = TBLCDSLMARKET.cisincode(+)            ");
                        lcQueryEar.AppendLine(" and  (TBLCDSLMARKET.cexchangeid(+)) = '11'                             ");
                        // Instructions without a reference number are left out, as they are in the
                        // subtraction below.
                        lcQueryEar.AppendLine(" and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null ");

                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryEar.AppendLine(string.Format("{0}", vGstrn));
                        }
                        // Direct early pay-in part: history rows with the qualifying fee and
                        // transaction codes whose numbers have no nfiletype 10 instruction in
                        // range.
                        lcQueryEarTrn.AppendLine(" union all ");
                        lcQueryEarTrn.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        lcQueryEarTrn.AppendLine("   decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)), -1, 'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID, ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLCLMAST.CCLIENTNAME,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                       ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,     ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLISIN.CISINSHORTNAME,                      ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.NQUANTITY,                  ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,     ");
                        lcQueryEarTrn.AppendLine("   to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as cCDSLTRANSACTIONNO, ");
                        lcQueryEarTrn.AppendLine("   ' ' as csflag, ");
                        lcQueryEarTrn.AppendLine("   ' ' as ccmid,  ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,    ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID, ");
                        lcQueryEarTrn.AppendLine("   ' ' as CCOUNTERBOID,                            ");
                        lcQueryEarTrn.AppendLine("   ' ' as CEARLYPAYINBOID,                         ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue, ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE, ");
                        lcQueryEarTrn.AppendLine("   3 as nentrymethod,   ");
                        lcQueryEarTrn.AppendLine("   'Direct' as cRflag,  ");
                        lcQueryEarTrn.AppendLine("   '0' as cmslip,         ");
                        lcQueryEarTrn.AppendLine("   0 as NBATCHNO,       ");
                        lcQueryEarTrn.AppendLine("   ' ' as CMAKER,       ");
                        lcQueryEarTrn.AppendLine("   ' ' as CCHECKER,     ");
                        lcQueryEarTrn.AppendLine("   ' ' as CRECHECKER,   ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE, ");
                        lcQueryEarTrn.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryEarTrn.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryEarTrn.AppendLine("   trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess, ");
                        lcQueryEarTrn.AppendLine("   TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryEarTrn.AppendLine("   ' ' as cerrordesc2, ");
                        lcQueryEarTrn.AppendLine("   ' ' as cerrordesc3, ");
                        lcQueryEarTrn.AppendLine("   ' ' as cerrordesc4, ");
                        lcQueryEarTrn.AppendLine("   '1' as cflag,       ");
                        lcQueryEarTrn.AppendLine("   '4Early Pay-In' as csubflag, ");
                        lcQueryEarTrn.AppendLine("   0 as NTRANSACTION,   ");
                        lcQueryEarTrn.AppendLine("   0 as NSUBTRANSACTION, ");
                        lcQueryEarTrn.AppendLine("   0 as NQUANTITYPASSED ,' ' as cinsttrnfremark,Ceasirefno as Ceasirefno ");
                        lcQueryEarTrn.AppendLine("   From TBLCDSLMARKEThistory TBLCDSLMARKET, TBLCDSLTRNHISTORYNEW,tblcdslparameter, ");
                        lcQueryEarTrn.AppendLine(" TBLCDSLCLMAST, TBLCDSLISIN, TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, ");
                        lcQueryEarTrn.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcQueryEarTrn.AppendLine("     from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcQueryEarTrn.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryEarTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryEarTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Fee 23 qualifies with transaction code '2277' or 'DBT'. Fee 0 qualifies
                        // only with a trimmed code from the same pair, a trimmed type '4' or
                        // 'IDO', and cincludetransaction 'Y'.
                        lcQueryEarTrn.AppendLine("  and ((NFEESCODE = 23 and  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT')) or  (NFEESCODE = 0 and ");
                        lcQueryEarTrn.AppendLine("  trim(TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT') and  trim(ctransactiontype) in ('4','IDO') and cincludetransaction = 'Y'))  ");
                        lcQueryEarTrn.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        lcQueryEarTrn.AppendLine("   minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcQueryEarTrn.AppendLine("           from TBLCDSLONMARKET ");
                        lcQueryEarTrn.AppendLine(string.Format(" where TBLCDSLONMARKET.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryEarTrn.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryEarTrn.AppendLine(string.Format(" and TBLCDSLONMARKET.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Only nfiletype 10 instruction references are subtracted, matching the
                        // instruction select above.
                        lcQueryEarTrn.AppendLine(" and TBLCDSLONMARKET.nfiletype = 10 ");
                        lcQueryEarTrn.AppendLine(" and TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcQueryEarTrn.AppendLine("  where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcQueryEarTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID ");
                        lcQueryEarTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE      ");
                        lcQueryEarTrn.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryEarTrn.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryEarTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryEarTrn.AppendLine(" and tblcdsltrnhistorynew.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        lcQueryEarTrn.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        // Keeps only history rows whose number survived the subtraction. The fee
                        // and code test is then repeated on the row itself.
                        lcQueryEarTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        // The status is matched against the trimmed error code. The outer join
                        // keeps rows with unknown status.
                        lcQueryEarTrn.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =   trim(TBLCDSLERRORCDAS1.cerrorcode(+))  ");
                        lcQueryEarTrn.AppendLine("  and ((NFEESCODE = 23 and  (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT')) or  (NFEESCODE = 0 and ");
                        lcQueryEarTrn.AppendLine("   (TBLCDSLTRNHISTORYNEW.ctransactioncode) in ('2277','DBT') and  trim(ctransactiontype) in ('4','IDO') and cincludetransaction = 'Y'))  ");
                        lcQueryEarTrn.AppendLine("   and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                        lcQueryEarTrn.AppendLine("  AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryEarTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryEarTrn.AppendLine("  and  (TBLCDSLMARKET.cexchangeid(+)) = '11' ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryEarTrn.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                    else
                    {
                        // Shape-only select used when vFiletype is 4 but vOption is neither 'S'
                        // nor 'B'. lcQueryEarTrn stays empty in that case, so the table receives
                        // only this text.
                        lcQueryEar.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno, ");
                        lcQueryEar.AppendLine("'0' as CSERIALNO, ");
                        lcQueryEar.AppendLine("' ' as cclientboid, ");
                        lcQueryEar.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                        lcQueryEar.AppendLine("' ' as CISINCODE, ");
                        lcQueryEar.AppendLine("' ' as cisinshortname, ");
                        lcQueryEar.AppendLine("0 as nquantity, ");
                        lcQueryEar.AppendLine("' ' as CSETTLENO, ");
                        lcQueryEar.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                        lcQueryEar.AppendLine("' ' as csflag, ");
                        lcQueryEar.AppendLine("' ' as ccmid,  ");
                        lcQueryEar.AppendLine("' ' as CCOUNTERDPID, ");
                        lcQueryEar.AppendLine("' ' as counterbenid, ");
                        lcQueryEar.AppendLine("' ' as CCOUNTERBOID, ");
                        lcQueryEar.AppendLine("' ' as CEARLYPAYINBOID, ");
                        lcQueryEar.AppendLine("null as ddateofissue,       ");
                        lcQueryEar.AppendLine("null as DTRANSACTIONDATE, ");
                        lcQueryEar.AppendLine("0 as nentrymethod,       ");
                        lcQueryEar.AppendLine("' ' as cRflag, ");
                        lcQueryEar.AppendLine("' ' as cmslip,              ");
                        lcQueryEar.AppendLine("0 as NBATCHNO,     ");
                        lcQueryEar.AppendLine("' ' as CMAKER,         ");
                        lcQueryEar.AppendLine("' ' as CCHECKER,     ");
                        lcQueryEar.AppendLine("' 'as CRECHECKER, ");
                        lcQueryEar.AppendLine("0 as nfeescode,                       ");
                        lcQueryEar.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                        lcQueryEar.AppendLine(" 0 as nclvalue, ");
                        lcQueryEar.AppendLine("' ' as cstatussucess,           ");
                        lcQueryEar.AppendLine("' ' as cerrordesc1,      ");
                        lcQueryEar.AppendLine("' ' as cerrordesc2,                             ");
                        lcQueryEar.AppendLine("' ' as cerrordesc3,                             ");
                        lcQueryEar.AppendLine("' ' as cerrordesc4,                             ");
                        lcQueryEar.AppendLine("'1' as cflag,                                   ");
                        lcQueryEar.AppendLine("'4Early pay-In' as csubflag,                       ");
                        lcQueryEar.AppendLine("0 as NTRANSACTION,       ");
                        lcQueryEar.AppendLine("0 as NSUBTRANSACTION, ");
                        lcQueryEar.AppendLine("0 as NQUANTITYPASSED  ,' ' as cinsttrnfremark,' ' as Ceasirefno             ");
                        lcQueryEar.AppendLine("from  TBLCDSLONMARKET where nfirmnumber=-1          ");
                    }
                }
                else
                {
                    // Shape-only select used when vFiletype is not 4. It has the same columns as
                    // the early pay-in select.
                    lcQueryEar.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQueryEar.AppendLine("'0' as CSERIALNO, ");
                    lcQueryEar.AppendLine("' ' as cclientboid, ");
                    lcQueryEar.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryEar.AppendLine("' ' as CISINCODE, ");
                    lcQueryEar.AppendLine("' ' as cisinshortname, ");
                    lcQueryEar.AppendLine("0 as nquantity, ");
                    lcQueryEar.AppendLine("' ' as CSETTLENO, ");
                    lcQueryEar.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryEar.AppendLine("' ' as csflag, ");
                    lcQueryEar.AppendLine("' ' as ccmid,  ");
                    lcQueryEar.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryEar.AppendLine("' ' as counterbenid, ");
                    lcQueryEar.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryEar.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryEar.AppendLine("null as ddateofissue,       ");
                    lcQueryEar.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryEar.AppendLine("0 as nentrymethod,       ");
                    lcQueryEar.AppendLine("' ' as cRflag, ");
                    lcQueryEar.AppendLine("' ' as cmslip,              ");
                    lcQueryEar.AppendLine("0 as NBATCHNO,     ");
                    lcQueryEar.AppendLine("' ' as CMAKER,         ");
                    lcQueryEar.AppendLine("' ' as CCHECKER,     ");
                    lcQueryEar.AppendLine("' 'as CRECHECKER, ");
                    lcQueryEar.AppendLine("0 as nfeescode,                       ");
                    lcQueryEar.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryEar.AppendLine(" 0 as nclvalue, ");
                    lcQueryEar.AppendLine("' ' as cstatussucess,           ");
                    lcQueryEar.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryEar.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryEar.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryEar.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryEar.AppendLine("'1' as cflag,                                   ");
                    lcQueryEar.AppendLine("'4Early pay-In' as csubflag,                       ");
                    lcQueryEar.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryEar.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryEar.AppendLine("0 as NQUANTITYPASSED ,' ' as cinsttrnfremark ,' ' as Ceasirefno             ");
                    lcQueryEar.AppendLine("from  TBLCDSLONMARKET where nfirmnumber=-1          ");
                    lcQueryEarTrn.AppendLine(" union ");
                    lcQueryEarTrn.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQueryEarTrn.AppendLine("'0' as CSERIALNO, ");
                    lcQueryEarTrn.AppendLine("' ' as cclientboid, ");
                    lcQueryEarTrn.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryEarTrn.AppendLine("' ' as CISINCODE, ");
                    lcQueryEarTrn.AppendLine("' ' as cisinshortname, ");
                    lcQueryEarTrn.AppendLine("0 as nquantity, ");
                    lcQueryEarTrn.AppendLine("' ' as CSETTLENO, ");
                    lcQueryEarTrn.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryEarTrn.AppendLine("' ' as csflag, ");
                    lcQueryEarTrn.AppendLine("' ' as ccmid,  ");
                    lcQueryEarTrn.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryEarTrn.AppendLine("' ' as counterbenid, ");
                    lcQueryEarTrn.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryEarTrn.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryEarTrn.AppendLine("null as ddateofissue,       ");
                    lcQueryEarTrn.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryEarTrn.AppendLine("0 as nentrymethod,       ");
                    lcQueryEarTrn.AppendLine("' ' as cRflag, ");
                    lcQueryEarTrn.AppendLine("' ' as cmslip,              ");
                    lcQueryEarTrn.AppendLine("0 as NBATCHNO,     ");
                    lcQueryEarTrn.AppendLine("' ' as CMAKER,         ");
                    lcQueryEarTrn.AppendLine("' ' as CCHECKER,     ");
                    lcQueryEarTrn.AppendLine("' 'as CRECHECKER, ");
                    lcQueryEarTrn.AppendLine("0 as nfeescode,                       ");
                    lcQueryEarTrn.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryEarTrn.AppendLine(" 0 as nclvalue, ");
                    lcQueryEarTrn.AppendLine("' ' as cstatussucess,           ");
                    lcQueryEarTrn.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryEarTrn.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryEarTrn.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryEarTrn.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryEarTrn.AppendLine("'1' as cflag,                                   ");
                    lcQueryEarTrn.AppendLine("'4Early pay-In' as csubflag,                       ");
                    lcQueryEarTrn.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryEarTrn.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryEarTrn.AppendLine("0 as NQUANTITYPASSED ,' ' as cinsttrnfremark,' ' as Ceasirefno              ");
                    lcQueryEarTrn.AppendLine("from  TBLCDSLONMARKET where nfirmnumber=-1          ");
                }
                // NSCCL kind. Every other vFiletype gives NscclTable the shape-only select in the
                // else branch.
                if (vFiletype == 5)
                {
                    // With S or B, both the firm -1 select and the S direct part are built. With
                    // B, the P block follows.
                    if (vOption == "S" || vOption == "B")
                    {

                        // The instruction side for NSCCL reads TBLCDSLONMARKET with firm number
                        // -1, so it fixes the column order and names; the table's rows come from
                        // the direct parts.
                        lcQueryNscl.AppendLine(" select TBLCDSLONMARKET.NFIRMNUMBER as nfirmnumber,TBLCDSLonmarket.Cslipno, ");
                        lcQueryNscl.AppendLine("decode(sign(TBLCDSLONMARKET.NSERIALNO),-1,'Closure',to_char(TBLCDSLONMARKET.NSERIALNO)) as CSERIALNO, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.cclientboid as cclientboid, ");
                        // Client and ISIN names are blank because this select joins neither table.
                        // For the same reason vGstrn is not appended to it.
                        lcQueryNscl.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CISINCODE as CISINCODE, ");
                        lcQueryNscl.AppendLine("' ' as cisinshortname, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.nquantity as nquantity, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CSETTLEMENTTYPE as CSETTLENO, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CINSTRUCTIONREFERENCENO as CCDSLTRANSACTIONNO, ");
                        lcQueryNscl.AppendLine("' ' as csflag, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CCMID as ccmid,  ");
                        lcQueryNscl.AppendLine("' ' as CCOUNTERDPID, ");
                        lcQueryNscl.AppendLine("' ' as counterbenid, ");
                        lcQueryNscl.AppendLine("' ' as CCOUNTERBOID, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CEARLYPAYINBOID as CEARLYPAYINBOID, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.ddateofissue as ddateofissue,       ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.dexecutiondate as DTRANSACTIONDATE, ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.nentrymethod as nentrymethod,       ");
                        lcQueryNscl.AppendLine("decode(TBLCDSLONMARKET.nEntrymethod, 0, 'Manual', 1, 'Import', 2, 'ASP') as cRflag, ");
                        lcQueryNscl.AppendLine("' ' as cmslip,              ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.NBATCHNO as NBATCHNO,     ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CMAKER as CMAKER,         ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CCHECKER as CCHECKER,     ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.CRECHECKER as CRECHECKER, ");
                        lcQueryNscl.AppendLine("9 as nfeescode,                       ");
                        // The rate and closing value are constant zeros here. The direct parts
                        // compute them through the rate call.
                        lcQueryNscl.AppendLine(" 0 As NCDSLRATEAPPLICABLE, ");
                        lcQueryNscl.AppendLine(" 0 as nclvalue, ");
                        lcQueryNscl.AppendLine("CCDSLPROBABLESTATUS as cstatussucess,           ");
                        lcQueryNscl.AppendLine("' ' as cerrordesc1,      ");
                        lcQueryNscl.AppendLine("' ' as cerrordesc2,                             ");
                        lcQueryNscl.AppendLine("' ' as cerrordesc3,                             ");
                        lcQueryNscl.AppendLine("' ' as cerrordesc4,                             ");
                        lcQueryNscl.AppendLine("'1' as cflag,                                   ");
                        // The leading digit 5 of csubflag matches vFiletype 5.
                        lcQueryNscl.AppendLine("'5NSCCL'  as csubflag,                       ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.NTRANSACTION as NTRANSACTION,       ");
                        lcQueryNscl.AppendLine("TBLCDSLONMARKET.NSUBTRANSACTION as NSUBTRANSACTION, ");
                        lcQueryNscl.AppendLine("NQUANTITYPASSED as NQUANTITYPASSED ,' ' as cinsttrnfremark ,' ' as Ceasirefno             ");

                        lcQueryNscl.AppendLine("from  TBLCDSLONMARKET         ");
                        // The filter on firm number -1 is what limits this select to its columns.
                        lcQueryNscl.AppendLine(" where  TBLCDSLONMARKET.nfirmnumber = -1 ");
                        // Direct NSCCL S part: history rows with fee code 19 whose numbers have no
                        // off-market instruction in range.
                        lcQueryNsclTrn.AppendLine(" union all ");
                        lcQueryNsclTrn.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        lcQueryNsclTrn.AppendLine("  decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID, ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLCLMAST.CCLIENTNAME,TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                       ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,     ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLISIN.CISINSHORTNAME,                      ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NQUANTITY,                  ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,     ");
                        lcQueryNsclTrn.AppendLine("  to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as cCDSLTRANSACTIONNO, ");
                        lcQueryNsclTrn.AppendLine("  ' ' as csflag, ");
                        lcQueryNsclTrn.AppendLine("  ' ' as ccmid, ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,   ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID, ");
                        lcQueryNsclTrn.AppendLine("  ' ' as CCOUNTERBOID,                           ");
                        lcQueryNsclTrn.AppendLine("  ' ' as CEARLYPAYINBOID,                        ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue,     ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE, ");
                        lcQueryNsclTrn.AppendLine("  3 as nentrymethod,  ");
                        lcQueryNsclTrn.AppendLine("  'Direct' as cRflag, ");
                        lcQueryNsclTrn.AppendLine("  '0' as cmslip,        ");
                        lcQueryNsclTrn.AppendLine("  0 as NBATCHNO,      ");
                        lcQueryNsclTrn.AppendLine("  ' ' as CMAKER,      ");
                        lcQueryNsclTrn.AppendLine("  ' ' as CCHECKER,    ");
                        lcQueryNsclTrn.AppendLine("  ' ' as CRECHECKER,  ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE,               ");
                        lcQueryNsclTrn.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryNsclTrn.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryNsclTrn.AppendLine("  trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess, ");
                        lcQueryNsclTrn.AppendLine("  TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryNsclTrn.AppendLine("  ' ' as cerrordesc2,   ");
                        lcQueryNsclTrn.AppendLine("  ' ' as cerrordesc3,   ");
                        lcQueryNsclTrn.AppendLine("  ' ' as cerrordesc4,   ");
                        lcQueryNsclTrn.AppendLine("  '1' as cflag,         ");
                        lcQueryNsclTrn.AppendLine("  '5NSCCL' as csubflag, ");
                        lcQueryNsclTrn.AppendLine("  0 as NTRANSACTION,    ");
                        lcQueryNsclTrn.AppendLine("  0 as NSUBTRANSACTION, ");
                        lcQueryNsclTrn.AppendLine("  0 as NQUANTITYPASSED ,' ' as cinsttrnfremark ,Ceasirefno as Ceasirefno ");
                        lcQueryNsclTrn.AppendLine(" From TBLCDSLMARKEThistory TBLCDSLMARKET, TBLCDSLTRNHISTORYNEW,tblcdslparameter, ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLCLMAST, TBLCDSLISIN,  TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, ");
                        lcQueryNsclTrn.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcQueryNsclTrn.AppendLine("     from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcQueryNsclTrn.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryNsclTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate >=   TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=   TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Fee code 19 and a type other than '-10' define the candidate numbers for
                        // this part.
                        lcQueryNsclTrn.AppendLine("      and (NFEESCODE = 19)  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10'  ");
                        // The subtraction uses off-market instruction references, not on-market
                        // ones, and has no nfiletype test.
                        lcQueryNsclTrn.AppendLine("   minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcQueryNsclTrn.AppendLine("           from TBLCDSLOFFMARKET ");
                        lcQueryNsclTrn.AppendLine(string.Format(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryNsclTrn.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine("             and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcQueryNsclTrn.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER  ");
                        lcQueryNsclTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID   ");
                        lcQueryNsclTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE   ");
                        lcQueryNsclTrn.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // The firm filter is repeated in the outer WHERE, alongside the tbldirect
                        // join below.
                        lcQueryNsclTrn.AppendLine(string.Format(" And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryNsclTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryNsclTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.nfirmnumber = tblcdslparameter.nfirmnumber   ");
                        lcQueryNsclTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcQueryNsclTrn.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =   (TBLCDSLERRORCDAS1.cerrorcode(+))  ");
                        lcQueryNsclTrn.AppendLine("  And (NFEESCODE = 19  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' )) ");
                        lcQueryNsclTrn.AppendLine("  AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryNsclTrn.AppendLine("  and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryNsclTrn.AppendLine("  and  (TBLCDSLMARKET.cexchangeid(+)) = '11'  ");
                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryNsclTrn.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                    // P part for NSCCL: history-only rows with fee code 18, marked cflag '2'. With
                    // P alone lcQueryNscl stays empty, so this SELECT opens the text.
                    if (vOption == "P" || vOption == "B")
                    {
                        if (vOption == "B")
                        {
                            // Added only for 'B', after the firm -1 select and the S direct part.
                            lcQueryNsclTrn.AppendLine(" union all ");
                        }
                        lcQueryNsclTrn.AppendLine(" Select TBLCDSLTRNHISTORYNEW.NFIRMNUMBER as nfirmnumber,TBLCDSLTRNHISTORYNEW.Cslipno, ");
                        lcQueryNsclTrn.AppendLine(" decode(sign(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0)),-1,'Closure',to_char(nvl(TBLCDSLTRNHISTORYNEW.nserialno, 0))) as cserialno, ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CCLIENTBOID as CCLIENTBOID,  ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLCLMAST.CCLIENTNAME, TBLCDSLCLMAST.cbranchcode,TBLCDSLCLMAST.cfamilycode,TBLCDSLCLMAST.cgroupcode,                       ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CISINCODE as cisincode,      ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLISIN.CISINSHORTNAME,                       ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.NQUANTITY,                   ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CSETTLENO as CSETTLENO,      ");
                        lcQueryNsclTrn.AppendLine(" to_char(TBLCDSLTRNHISTORYNEW.NCDSLTRANSACTIONNO) as CCDSLTRANSACTIONNO, ");
                        lcQueryNsclTrn.AppendLine(" ' ' as csflag,  ");
                        lcQueryNsclTrn.AppendLine(" ' ' as ccmid,   ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERDP as CCOUNTERDPID,    ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.CCOUNTERBENID as COUNTERBENID, ");
                        lcQueryNsclTrn.AppendLine(" ' ' as CCOUNTERBOID,                            ");
                        lcQueryNsclTrn.AppendLine(" ' ' as CEARLYPAYINBOID,                         ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as ddateofissue,     ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE as DTRANSACTIONDATE, ");
                        lcQueryNsclTrn.AppendLine(" 3 as nentrymethod,   ");
                        lcQueryNsclTrn.AppendLine(" 'Direct' as cRflag,  ");
                        lcQueryNsclTrn.AppendLine(" '0' as cmslip,         ");
                        lcQueryNsclTrn.AppendLine(" 0 as NBATCHNO,       ");
                        lcQueryNsclTrn.AppendLine(" ' ' as CMAKER,       ");
                        lcQueryNsclTrn.AppendLine(" ' ' as CCHECKER,     ");
                        lcQueryNsclTrn.AppendLine(" ' ' as CRECHECKER,   ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLTRNHISTORYNEW.NFEESCODE as NFEESCODE, ");
                        lcQueryNsclTrn.AppendLine(" dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As NCDSLRATEAPPLICABLE, ");
                        lcQueryNsclTrn.AppendLine(" nvl(TBLCDSLTRNHISTORYNEW.nquantity, 0) * dpcdsl.newclosingrate(TBLCDSLTRNHISTORYNEW.cisincode, TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE, tblcdslparameter.cgetfacevalue, tblcdslparameter.cgetlastclrate).getrate() As  nclvalue, ");
                        lcQueryNsclTrn.AppendLine(" trim(TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) as cstatussucess, ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLERRORCDAS1.cerrordescription as cerrordesc1, ");
                        lcQueryNsclTrn.AppendLine(" ' ' as cerrordesc2, ");
                        lcQueryNsclTrn.AppendLine(" ' ' as cerrordesc3, ");
                        lcQueryNsclTrn.AppendLine(" ' ' as cerrordesc4, ");
                        // cflag '2' marks P rows, with the same '5NSCCL' csubflag as S rows.
                        lcQueryNsclTrn.AppendLine(" '2' as cflag,       ");
                        lcQueryNsclTrn.AppendLine(" '5NSCCL' as csubflag, ");
                        lcQueryNsclTrn.AppendLine(" 0 as NTRANSACTION,    ");
                        lcQueryNsclTrn.AppendLine(" 0 as NSUBTRANSACTION, ");
                        lcQueryNsclTrn.AppendLine(" 0 as NQUANTITYPASSED,' ' as cinsttrnfremark ,Ceasirefno as Ceasirefno  ");

                        lcQueryNsclTrn.AppendLine(" From TBLCDSLMARKEThistory TBLCDSLMARKET,  TBLCDSLTRNHISTORYNEW,  TBLCDSLCLMAST,tblcdslparameter, ");
                        lcQueryNsclTrn.AppendLine(" TBLCDSLISIN, TBLCDSLERRORCDAS TBLCDSLERRORCDAS1, ");
                        lcQueryNsclTrn.AppendLine(" ((select TBLCDSLTRNHISTORYNEW.ncdsltransactionno as cINSTRUCTIONREFERENCENO ");
                        lcQueryNsclTrn.AppendLine("     from TBLCDSLTRNHISTORYNEW TBLCDSLTRNHISTORYNEW ");
                        lcQueryNsclTrn.AppendLine(string.Format(" where TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryNsclTrn.AppendLine(string.Format("  and TBLCDSLTRNHISTORYNEW.dtransactiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine(string.Format(" and TBLCDSLTRNHISTORYNEW.dtransactiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        // Fee code 18 selects this side. The subtraction again uses off-market
                        // references in range.
                        lcQueryNsclTrn.AppendLine("      and (NFEESCODE = 18  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                        lcQueryNsclTrn.AppendLine("   minus((select to_number(CINSTRUCTIONREFERENCENO) as cINSTRUCTIONREFERENCENO ");
                        lcQueryNsclTrn.AppendLine("           from TBLCDSLOFFMARKET ");
                        lcQueryNsclTrn.AppendLine(string.Format(" where TBLCDSLOFFMARKET.nfirmnumber = {0} ", vFirmnumber));
                        lcQueryNsclTrn.AppendLine(string.Format("  and TBLCDSLOFFMARKET.dexecutiondate >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine(string.Format(" and TBLCDSLOFFMARKET.dexecutiondate <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine("            and TBLCDSLOFFMARKET.CINSTRUCTIONREFERENCENO is not null)))) tbldirect ");
                        lcQueryNsclTrn.AppendLine(" where (TBLCDSLTRNHISTORYNEW.NFIRMNUMBER = TBLCDSLCLMAST.NFIRMNUMBER ");
                        lcQueryNsclTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.CCLIENTBOID = TBLCDSLCLMAST.CCLIENTBOID   ");
                        lcQueryNsclTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.CISINCODE = TBLCDSLISIN.CISINCODE         ");
                        lcQueryNsclTrn.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE >=  TO_DATE('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.DTRANSACTIONDATE <=  TO_DATE('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                        lcQueryNsclTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.nfirmnumber=tblcdslparameter.nfirmnumber ");
                        lcQueryNsclTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cincludetransaction='Y' ");
                        lcQueryNsclTrn.AppendLine(string.Format("  And TBLCDSLTRNHISTORYNEW.nfirmnumber = {0} ", vFirmnumber));
                        // Keeps only history rows whose number remained in tbldirect.
                        lcQueryNsclTrn.AppendLine("  And TBLCDSLTRNHISTORYNEW.ncdsltransactionno =  tbldirect.cINSTRUCTIONREFERENCENO  ");
                        lcQueryNsclTrn.AppendLine("  and  (TBLCDSLTRNHISTORYNEW.ctransactionstatuscode) =     (TBLCDSLERRORCDAS1.cerrorcode(+))  ");
                        lcQueryNsclTrn.AppendLine("  And (NFEESCODE = 18)  and  (TBLCDSLTRNHISTORYNEW.ctransactiontype)<>'-10' ) ");
                        lcQueryNsclTrn.AppendLine(" AND TBLCDSLTRNHISTORYNEW.dtransactiondate = TBLCDSLMARKET.DMARKETRATEASON(+) ");
                        lcQueryNsclTrn.AppendLine(" and TBLCDSLTRNHISTORYNEW.cisincode = TBLCDSLMARKET.cisincode(+) ");
                        lcQueryNsclTrn.AppendLine(" and  (TBLCDSLMARKET.cexchangeid(+)) = '11'  ");

                        if (!string.IsNullOrWhiteSpace(vGstrn))
                        {
                            lcQueryNsclTrn.AppendLine(string.Format("{0}", vGstrn));
                        }
                    }
                }
                else
                {
                    // Shape-only select used when vFiletype is not 5. It has the same columns as
                    // the NSCCL select and reads firm number -1.
                    lcQueryNscl.AppendLine(" select 0 as nfirmnumber,' ' as Cslipno, ");
                    lcQueryNscl.AppendLine("'0' as CSERIALNO, ");
                    lcQueryNscl.AppendLine("' ' as cclientboid, ");
                    lcQueryNscl.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryNscl.AppendLine("' ' as CISINCODE, ");
                    lcQueryNscl.AppendLine("' ' as cisinshortname, ");
                    lcQueryNscl.AppendLine("0 as nquantity, ");
                    lcQueryNscl.AppendLine("' ' as CSETTLENO, ");
                    lcQueryNscl.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryNscl.AppendLine("' ' as csflag, ");
                    lcQueryNscl.AppendLine("' ' as ccmid,  ");
                    lcQueryNscl.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryNscl.AppendLine("' ' as counterbenid, ");
                    lcQueryNscl.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryNscl.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryNscl.AppendLine("null as ddateofissue,       ");
                    lcQueryNscl.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryNscl.AppendLine("0 as nentrymethod,       ");
                    lcQueryNscl.AppendLine("' ' as cRflag, ");
                    lcQueryNscl.AppendLine("' ' as cmslip,              ");
                    lcQueryNscl.AppendLine("0 as NBATCHNO,     ");
                    lcQueryNscl.AppendLine("' ' as CMAKER,         ");
                    lcQueryNscl.AppendLine("' ' as CCHECKER,     ");
                    lcQueryNscl.AppendLine("' 'as CRECHECKER, ");
                    lcQueryNscl.AppendLine("0 as nfeescode,                       ");
                    lcQueryNscl.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryNscl.AppendLine(" 0 as nclvalue, ");
                    lcQueryNscl.AppendLine("' ' as cstatussucess,           ");
                    lcQueryNscl.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryNscl.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryNscl.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryNscl.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryNscl.AppendLine("'1' as cflag,                                   ");
                    lcQueryNscl.AppendLine("'5NSCCL' as csubflag,                       ");
                    lcQueryNscl.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryNscl.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryNscl.AppendLine("0 as NQUANTITYPASSED ,' ' as cinsttrnfremark ,' ' as Ceasirefno             ");
                    lcQueryNscl.AppendLine("from  TBLCDSLONMARKET where nfirmnumber=-1          ");
                    lcQueryNsclTrn.AppendLine(" union ");
                    lcQueryNsclTrn.AppendLine("0 as nfirmnumber,' ' as Cslipno,'0' as CSERIALNO, ");
                    lcQueryNsclTrn.AppendLine("' ' as cclientboid, ");
                    lcQueryNsclTrn.AppendLine("' ' as cclientname,' ' as cbranchcode,' ' as cfamilycode,' ' as cgroupcode, ");
                    lcQueryNsclTrn.AppendLine("' ' as CISINCODE, ");
                    lcQueryNsclTrn.AppendLine("' ' as cisinshortname, ");
                    lcQueryNsclTrn.AppendLine("0 as nquantity, ");
                    lcQueryNsclTrn.AppendLine("' ' as CSETTLENO, ");
                    lcQueryNsclTrn.AppendLine("' ' as CCDSLTRANSACTIONNO, ");
                    lcQueryNsclTrn.AppendLine("' ' as csflag, ");
                    lcQueryNsclTrn.AppendLine("' ' as ccmid,  ");
                    lcQueryNsclTrn.AppendLine("' ' as CCOUNTERDPID, ");
                    lcQueryNsclTrn.AppendLine("' ' as counterbenid, ");
                    lcQueryNsclTrn.AppendLine("' ' as CCOUNTERBOID, ");
                    lcQueryNsclTrn.AppendLine("' ' as CEARLYPAYINBOID, ");
                    lcQueryNsclTrn.AppendLine("null as ddateofissue,       ");
                    lcQueryNsclTrn.AppendLine("null as DTRANSACTIONDATE, ");
                    lcQueryNsclTrn.AppendLine("0 as nentrymethod,       ");
                    lcQueryNsclTrn.AppendLine("' ' as cRflag, ");
                    lcQueryNsclTrn.AppendLine("' ' as cmslip,              ");
                    lcQueryNsclTrn.AppendLine("0 as NBATCHNO,     ");
                    lcQueryNsclTrn.AppendLine("' ' as CMAKER,         ");
                    lcQueryNsclTrn.AppendLine("' ' as CCHECKER,     ");
                    lcQueryNsclTrn.AppendLine("' 'as CRECHECKER, ");
                    lcQueryNsclTrn.AppendLine("0 as nfeescode,                       ");
                    lcQueryNsclTrn.AppendLine("0 As NCDSLRATEAPPLICABLE, ");
                    lcQueryNsclTrn.AppendLine(" 0 as nclvalue, ");
                    lcQueryNsclTrn.AppendLine("' ' as cstatussucess,           ");
                    lcQueryNsclTrn.AppendLine("' ' as cerrordesc1,      ");
                    lcQueryNsclTrn.AppendLine("' ' as cerrordesc2,                             ");
                    lcQueryNsclTrn.AppendLine("' ' as cerrordesc3,                             ");
                    lcQueryNsclTrn.AppendLine("' ' as cerrordesc4,                             ");
                    lcQueryNsclTrn.AppendLine("'1' as cflag,                                   ");
                    lcQueryNsclTrn.AppendLine("'5NSCCL' as csubflag,                       ");
                    lcQueryNsclTrn.AppendLine("0 as NTRANSACTION,       ");
                    lcQueryNsclTrn.AppendLine("0 as NSUBTRANSACTION, ");
                    lcQueryNsclTrn.AppendLine("0 as NQUANTITYPASSED   ,' ' as cinsttrnfremark ,' ' as Ceasirefno ");
                    lcQueryNsclTrn.AppendLine("from  TBLCDSLONMARKET where nfirmnumber=-1          ");
                }
                // The status is reset once all texts are built and before the queries run.
                lcErrorMessage = "OK";
                // Six query/table pairs. Their order fixes the index used when lbReturnError
                // reports the selected query.
                List<lcQueryList> lcListData = new List<lcQueryList>();
                // Each lcQueryList pairs lcQuery text with an lcTableName. One item is used per
                // instruction kind, plus lcListDataFirm.
                lcQueryList lcListData1 = new lcQueryList();
                lcQueryList lcListData2 = new lcQueryList();
                lcQueryList lcListData3 = new lcQueryList();
                lcQueryList lcListData4 = new lcQueryList();
                lcQueryList lcListData5 = new lcQueryList();
                lcQueryList lcListDataFirm = new lcQueryList();
                // Only the chosen kind gets its second builder appended. Every other kind sends
                // just the text in its first builder.
                if (vFiletype == 1)
                {
                    // With option P, lcQuery is empty and the text is the P direct block alone.
                    // With an option other than S, P or B, both builders are empty and the query
                    // text is empty.
                    lcListData1.lcQuery = lcQuery.ToString() + lcQueryOnTrn.ToString();
                }
                else
                {
                    // vFiletype is not 1 here, so lcQuery holds the shape-only select for the
                    // on-market columns.
                    lcListData1.lcQuery = lcQuery.ToString();
                }
                // Table name for the on-market result, index 0 in lcListData.
                lcListData1.lcTableName = "OnMrkTable";
                if (vFiletype == 2)
                {
                    // Off-market text for vFiletype 2: the instruction select followed by its
                    // direct parts, or only the P block when vOption is 'P'.
                    lcListData2.lcQuery = lcQueryOff.ToString() + lcQueryOffTrn.ToString();
                }
                else
                {
                    lcListData2.lcQuery = lcQueryOff.ToString();
                }
                // Table name for the off-market result, index 1 in lcListData.
                lcListData2.lcTableName = "OffMrkTable";
                if (vFiletype == 3)
                {
                    // Interdepository text for vFiletype 3, assembled the same way from its two
                    // builders.
                    lcListData3.lcQuery = lcQueryInt.ToString() + lcQueryTrnInt.ToString();
                }
                else
                {
                    lcListData3.lcQuery = lcQueryInt.ToString();
                }
                // Table name for the interdepository result, index 2 in lcListData.
                lcListData3.lcTableName = "InterdepoTable";
                if (vFiletype == 4)
                {
                    // For vFiletype 4 with an option other than 'S' or 'B', lcQueryEarTrn is empty
                    // and only the shape-only select is sent.
                    lcListData4.lcQuery = lcQueryEar.ToString() + lcQueryEarTrn.ToString();
                }
                else
                {
                    lcListData4.lcQuery = lcQueryEar.ToString();
                }
                // Table name for the early pay-in result, index 3 in lcListData.
                lcListData4.lcTableName = "EarlyPayTable";
                if (vFiletype == 5)
                {
                    // With S or B, the firm -1 select comes first and the direct parts supply the
                    // rows. With P, lcQueryNscl is empty and the text is the P direct block alone.
                    lcListData5.lcQuery = lcQueryNscl.ToString() + lcQueryNsclTrn.ToString();
                }
                else
                {
                    lcListData5.lcQuery = lcQueryNscl.ToString();
                }
                // Table name for the NSCCL result, index 4 in lcListData.
                lcListData5.lcTableName = "NscclTable";

                // The firm lookup becomes MainTable, index 5, and is sent whatever vFiletype is.
                lcListDataFirm.lcQuery = lcQueryFirm.ToString();
                lcListDataFirm.lcTableName = "MainTable";
                // The add order must stay on-market, off-market, interdepository, early pay-in,
                // NSCCL, firm, because lbReturnError reads lcListData[vFiletype - 1].
                lcListData.Add(lcListData1);
                lcListData.Add(lcListData2);
                lcListData.Add(lcListData3);
                lcListData.Add(lcListData4);
                lcListData.Add(lcListData5);
                lcListData.Add(lcListDataFirm);
                // All six pairs go to ExecuteQueryUsingThread in one call. The method then returns
                // the class member loDataSet, which it does not assign itself.
                ExecuteQueryUsingThread(lcListData);
                lcErrorMessage = "OK";

                // When lbReturnError is set, the query of the chosen kind is appended after 'OK'
                // on a new line.
                if (lbReturnError)
                {
                    // For vFiletype 1 to 5, the text of the matching list entry is used; for
                    // example, vFiletype 3 reads lcListData[2], the InterdepoTable query. Other
                    // values fall back to the two interdepository builders, which then hold
                    // shape-only text.
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + ((vFiletype >= 1 && vFiletype <= 5) ? lcListData[vFiletype - 1].lcQuery : lcQueryInt.ToString() + lcQueryTrnInt.ToString());
                }


                // The DataSet comes from the class-level loDataSet, so its content depends on what
                // ExecuteQueryUsingThread leaves there.
                return loDataSet;
            }
            catch (Exception lcErrorMsg)
            {
                // The failure text is the stack trace, not the exception message, prefixed with
                // 'Error : '. Because lcErrorMessage is a ref parameter, the caller's variable
                // already holds it when the exception arrives.
                lcErrorMessage = "Error : " + lcErrorMsg.StackTrace.ToString();
                if (lbReturnError)
                {
                    // With lbReturnError, the firm lookup text is appended here, not the report
                    // query of the chosen kind.
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcQueryFirm.ToString();
                }
                // throw; rethrows the same exception with its original stack trace, so callers
                // still have to handle it after reading lcErrorMessage.
                throw;
            }

        }



    }

}
