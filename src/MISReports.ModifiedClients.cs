/*
 * Builds one Oracle query as text, runs it and returns the rows, which list recorded column
 * changes for the clients of one firm. Optional filters cover branch, family range, client range,
 * batch, status, the operator's permitted branches, a from/to date range and upload age. The
 * clientrecord subquery gathers change entries with client, branch and family details. The
 * tablecolumns subquery reads column comments from the data dictionary for use as captions. Two
 * selects join these to produce caption, value (from a database function) and old value, and a
 * third select adds matching rows from TBLCDSLCLMODIFYREPORT; the same filter text is appended to
 * both clientrecord and the third select. The finished text is written to the ref message and
 * passed to ExecuteDataTable; on failure the message gets the stack trace and the exception is
 * rethrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Mime;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {

        /// <summary>
        /// Returns the result of one UNION query as a DataTable. Empty or whitespace strings, a
        /// null or non-positive batch, and false flags add no condition; vFirmnumber always
        /// applies. vOption chooses which timestamp the from/to range uses, and only when
        /// vIsEnterdate is true. vPeriodDate and vPeriodno matter only when vIsPeriod is true.
        /// lcErrorMessage is overwritten on success and on failure. lbReturnError only adds the SQL
        /// text to the failure message; the exception still propagates.
        /// </summary>
        public System.Data.DataTable GetDataForModifyClient(long vFirmnumber, bool vIsEnterdate, System.DateTime vFromdate, System.DateTime vTodate, bool vIsPeriod, System.DateTime vPeriodDate, Nullable<int> vPeriodno, string vcBranchcode, string vcFamilyFrom, string vcFamilyTo, string vcClientCodeFrom, string vcClientCodeTo, Nullable<int> vnBatch, string vcStatus, bool vIsbranchlogin, string vUsername, string vFinancialyear, string vOption, ref string lcErrorMessage, bool lbReturnError = false)
        {

            // Declared outside the try so the catch block can still read the SQL built so far when
            // lbReturnError asks for it.
            StringBuilder lcSqlStatement = null;
            // lcCondition collects filter fragments that each begin with "And" or "and", so they
            // can follow an existing WHERE clause in any order. It is built once and appended
            // unchanged to two separate selects further down.
            string lcCondition = string.Empty, lcAlreadyBalance = string.Empty;
            try
            {
                // Each AppendLine ends its fragment with a line break, which also keeps the last
                // token of one fragment apart from the first token of the next.
                lcSqlStatement = new StringBuilder();

                // IsNullOrWhiteSpace treats null, "" and blanks alike, so none of them restricts
                // the branch.
                if (!string.IsNullOrWhiteSpace(vcBranchcode))
                {
                    // Doubling each single quote keeps the value inside the quoted SQL literal: a
                    // code O'B is written as 'O''B', which Oracle reads back as O'B.
                    lcCondition += string.Format(" And TBLCDSLCLMAST.Cbranchcode = '{0}' ", vcBranchcode.Replace("'", "''"));
                }

                // The non-short-circuit & evaluates both checks, which is harmless because
                // IsNullOrWhiteSpace accepts null. Both ends are required: giving only
                // vcFamilyFrom or only vcFamilyTo adds no family condition at all, not an
                // open-ended range.
                if (!string.IsNullOrWhiteSpace(vcFamilyFrom) & !string.IsNullOrWhiteSpace(vcFamilyTo))
                {
                    // The range is inclusive and compares text, not numbers. With from "A10" and
                    // to "A20", "A15" qualifies, and so does "A100", because it sorts between them
                    // as a string. The opening parenthesis here is closed in the next fragment, so
                    // the two must stay paired.
                    lcCondition += string.Format(" And (TBLCDSLCLMAST.Cfamilycode >= '{0}' ", vcFamilyFrom.Replace("'", "''"));
                    lcCondition += string.Format(" And TBLCDSLCLMAST.Cfamilycode <= '{0}' )", vcFamilyTo.Replace("'", "''"));
                }

                // Same both-ends rule as the family range, applied to cclientboid. The two
                // fragments again open and close one parenthesised group.
                if (!string.IsNullOrWhiteSpace(vcClientCodeFrom) & !string.IsNullOrWhiteSpace(vcClientCodeTo))
                {
                    lcCondition += string.Format(" And (TBLCDSLCLMAST.Cclientboid >= '{0}' ", vcClientCodeFrom.Replace("'", "''"));
                    lcCondition += string.Format(" And TBLCDSLCLMAST.Cclientboid <= '{0}' )", vcClientCodeTo.Replace("'", "''"));
                }

                // vnBatch is a Nullable<int>, so the lifted comparison null > 0 is false. Null,
                // zero and negative values all leave the batch unfiltered; only a positive number
                // adds the condition.
                if (vnBatch > 0)
                {
                    // The batch is written as a bare number without quotes, so a value of 5 yields
                    // "And TBLCDSLCLUPDATED.nbatchno = 5".
                    lcCondition += string.Format(" And TBLCDSLCLUPDATED.nbatchno =  {0}  ", vnBatch);
                }


                // Filters on the status flag of the joined TBLCDSLCLUPDATED row. Oracle compares
                // the quoted text exactly, including letter case.
                if (!string.IsNullOrWhiteSpace(vcStatus))
                {
                    lcCondition += string.Format(" and TBLCDSLCLUPDATED.cstatusflag = '{0}' ", vcStatus.Replace("'", "''"));
                }


                // When set, clients are kept only if their branch is in the operator's permitted
                // list. This applies on top of any explicit vcBranchcode.
                if (vIsbranchlogin)
                {
                    // Opens "cbranchcode in (" with a subquery keyed on financial year, firm and
                    // operator. A null financial year or username becomes an empty string before
                    // quote doubling, so Replace is never called on null. The closing parenthesis
                    // is in the next fragment, so these two appends must stay together.
                    lcCondition += string.Format(" and TBLCDSLCLMAST.cbranchcode in  (select cbranchcode from tblCdslInetuser where tblCdslInetuser.cfinancialyear='{0}' and tblCdslInetuser.nfirmnumber={1} and tblCdslInetuser.cOperator='{2}'    ", (vFinancialyear ?? string.Empty).Replace("'", "''"), vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                    // The UNION adds branches listed in TBLCDSLIESUBBRANCH for the same firm and
                    // operator with Callowdplogin = 'Y', and removes duplicate branch codes.
                    // Unlike the first subquery, this part has no financial-year condition. It
                    // closes the IN list opened above.
                    lcCondition += string.Format(" union  select cbranchcode from TBLCDSLIESUBBRANCH where TBLCDSLIESUBBRANCH.nfirmnumber={0}  and TBLCDSLIESUBBRANCH.cOperator='{1}' and TBLCDSLIESUBBRANCH.Callowdplogin='Y'  ) ", vFirmnumber, (vUsername ?? string.Empty).Replace("'", "''"));
                }

                // The statement starts with two named subqueries, clientrecord and tablecolumns,
                // defined with WITH. The final selects read from them as if they were tables.
                lcSqlStatement.AppendLine("  with clientrecord as ");
                // clientrecord holds one row per changed-column entry: firm and client, branch and
                // family names, change header details, and the changed table and column. DISTINCT
                // drops identical rows that the multi-table join can produce.
                lcSqlStatement.AppendLine(" (select distinct TBLCDSLCLUPDATECOLS.nfirmnumber, TBLCDSLCLUPDATECOLS.cclientboid,TBLCDSLCLMAST.cbranchcode,tblcdslbrmast.cbranchname,TBLCDSLCLMAST.cfamilycode,TBLCDSLFAMILY.cfamilyname, ");
                // Oracle's decode treats two nulls as equal. ddob is therefore the date of birth
                // when the incorporation date is null, and the incorporation date otherwise.
                lcSqlStatement.AppendLine("  TBLCDSLCLMAST.cclientname, decode(TBLCDSLCLDETAILS.ddateofincorporation,null,TBLCDSLCLDETAILS.ddateofbirth, TBLCDSLCLDETAILS.ddateofincorporation) as ddob,            ");
                lcSqlStatement.AppendLine("  TBLCDSLCLUPDATECOLS.cuploadstatus, TBLCDSLCLUPDATED.cstatusflag as cstatusflag,TBLCDSLCLUPDATED.nbatchno, TBLCDSLCLUPDATED.cmaker, TBLCDSLCLUPDATED.dupdatedon,TBLCDSLCLUPDATED.duploadedon,TBLCDSLCLUPDATED.cchecker, ");
                // The column name is uppercased, and the table name trimmed and uppercased, so
                // both can be compared with data dictionary names. Oracle stores unquoted
                // identifiers in upper case there, and the final joins rely on this.
                lcSqlStatement.AppendLine("  upper(TBLCDSLCLUPDATECOLS.ccolumnname) as ccolumnname, upper(trim(TBLCDSLCLUPDATECOLS.ctablename)) as ctablename,TBLCDSLCLUPDATECOLS.nedittrannumber,TBLCDSLCLUPDATECOLS.coldvalue,TBLCDSLCLMAST.CLDCLIENTCODE,TBLCDSLCLDETAILS.citpannumber,TBLCDSLCLDETAILS.daccountopeningdate, ");
                // nflag is computed for every row but is passed on only by the CREASONCODE branch
                // of ccolumnvalue. Rows for any other table get 0.
                lcSqlStatement.AppendLine("    case                                                                         ");
                lcSqlStatement.AppendLine("                      when ctablename = 'TBLCDSLBOPOAHOLDERCDAS' then                ");
                // The 34th character of the stored column name is mapped F to 1, S to 2 and T to
                // 3. Any other character goes to to_number unchanged, so a digit there yields that
                // digit. A name shorter than 34 characters gives a null substr and so a null
                // nflag.
                lcSqlStatement.AppendLine("                       to_number(decode(substr(TBLCDSLCLUPDATECOLS.ccolumnname, 34, 1),'F','1','S','2','T','3',substr(TBLCDSLCLUPDATECOLS.ccolumnname, 34, 1)))     ");
                lcSqlStatement.AppendLine("                      else                                                       ");
                lcSqlStatement.AppendLine("                       0                                                         ");
                lcSqlStatement.AppendLine("                  end as nflag                                                   ");
                // The FROM list is comma-separated, so every join is expressed by a WHERE
                // condition below. A dropped condition would pair rows without any restriction.
                lcSqlStatement.AppendLine("  from TBLCDSLCLUPDATECOLS, TBLCDSLCLMAST, TBLCDSLCLDETAILS, TBLCDSLCLUPDATED,tblcdslbrmast,TBLCDSLFAMILY   ");

                // AppendFormat adds no line break, so the trailing spaces keep the firm number
                // apart from the "and" that starts the next fragment. vFirmnumber is a long and is
                // written unquoted.
                lcSqlStatement.AppendFormat(" where TBLCDSLCLUPDATECOLS.nfirmnumber = {0}  ", vFirmnumber);

                // Ties each change entry to its client master row by firm and cclientboid. The
                // pairs that follow bring in the branch name and the family name.
                lcSqlStatement.AppendLine("   and TBLCDSLCLUPDATECOLS.nfirmnumber = TBLCDSLCLMAST.nfirmnumber      ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLUPDATECOLS.cclientboid = TBLCDSLCLMAST.cclientboid      ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber      ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode      ");
                // The family is matched on firm, family code and branch code together. A client
                // whose family code exists only under another branch code therefore drops out of
                // the report.
                lcSqlStatement.AppendLine("   and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber      ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode      ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode      ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLUPDATECOLS.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber   ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLUPDATECOLS.cclientboid = TBLCDSLCLDETAILS.cclientboid   ");
                // The header is joined on firm, client and nedittrannumber. Each changed column
                // thus takes the status, batch, maker, checker and dates of the edit it belongs
                // to.
                lcSqlStatement.AppendLine("   and TBLCDSLCLUPDATECOLS.nfirmnumber = TBLCDSLCLUPDATED.nfirmnumber   ");
                lcSqlStatement.AppendLine("   and TBLCDSLCLUPDATECOLS.cclientboid = TBLCDSLCLUPDATED.cclientboid   ");
                lcSqlStatement.AppendLine("    and TBLCDSLCLUPDATECOLS.nedittrannumber = TBLCDSLCLUPDATED.nedittrannumber ");
                
             

                // lcCondition refers only to TBLCDSLCLMAST and TBLCDSLCLUPDATED, both of which are
                // in this FROM list. Because each fragment starts with "And", it extends the join
                // conditions directly.
                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    lcSqlStatement.AppendLine(lcCondition);
                }

                // The from/to range applies only when vIsEnterdate is true; vOption "E" uses
                // dupdatedon and "P" uses duploadedon. The comparison is ordinal and
                // case-sensitive, so "e" or any other value adds no date condition even with the
                // flag set.
                if (vIsEnterdate)
                {

                    if( vOption == "E")
                    {
                        // trunc strips the time of day, so both bounds are inclusive whole days:
                        // an update late in the evening of vTodate still passes the upper bound.
                        // The .NET pattern dd/MM/yyyy pairs with Oracle's dd/mm/yyyy mask, where
                        // mm means month; both must keep the same day-month-year order.
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.dupdatedon)  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.dupdatedon) <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    }

                    // Same inclusive whole-day range, applied to the upload timestamp. Under
                    // Oracle null rules, rows with no upload date fail both comparisons and are
                    // excluded.
                    if( vOption == "P")
                    {
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.duploadedon)  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.duploadedon) <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    }
                }

                // This age filter is independent of the date range above. It keeps rows whose
                // upload day is more than vPeriodno days before vPeriodDate.
                if (vIsPeriod)
                {
                    // Subtracting two Oracle dates gives a number of days. If vPeriodDate is ten
                    // days after the upload day, vPeriodno 7 keeps the row (10 > 7) and vPeriodno
                    // 10 drops it under the strict >. A null upload date makes the difference
                    // null, so such rows are never kept.
                    lcSqlStatement.AppendLine(string.Format("and (to_date('{0}', 'dd/MM/yyyy') - trunc(TBLCDSLCLUPDATED.duploadedon) > {1})  ", vPeriodDate.ToString("dd/MM/yyyy"), vPeriodno));
                }


                // Closes clientrecord; the trailing comma introduces the second WITH subquery.
                // This ORDER BY orders only the subquery's rows; the report's order comes from the
                // final ORDER BY.
                lcSqlStatement.AppendLine(" order by TBLCDSLCLUPDATECOLS.cclientboid),              ");

                ///Below code is to get caption value from respective Table
                lcSqlStatement.AppendLine(" tablecolumns as                                        ");
                // tablecolumns pairs each column comment from Oracle's all_col_comments with the
                // synonyms of its table. A change recorded under a synonym name can then be
                // matched back to its comment, which becomes the caption.
                lcSqlStatement.AppendLine("  (select all_col_comments.comments as comments,        ");
                lcSqlStatement.AppendLine("          all_col_comments.table_name as table_name,    ");
                lcSqlStatement.AppendLine("          all_col_comments.column_name as column_name, all_synonyms.synonym_name  ");
                lcSqlStatement.AppendLine("     from all_col_comments, all_synonyms                ");
                // Comments consisting of a single space are skipped. A null comment also fails !=
                // under Oracle null rules, so only columns with a real comment can reach the
                // report.
                lcSqlStatement.AppendLine("    where all_col_comments.comments != ' '              ");
                // The join gives one row per synonym of each table. A table with no synonym
                // contributes no columns, and a table with two synonyms contributes each column
                // once per synonym.
                lcSqlStatement.AppendLine("      and all_synonyms.table_name = all_col_comments.table_name ");
                // AND binds tighter than OR, so the parenthesis holds two alternatives. The first
                // is a listed table with its key columns excluded; the second is
                // TBLCDSLBOPOAHOLDERMASTERCDAS with only CFILENAME excluded.
                lcSqlStatement.AppendLine("      and (all_col_comments.table_name in                ");
                lcSqlStatement.AppendLine("          ('TBLCDSLCLIENTMASTER', 'TBLCDSLCLIENTDETAILSCDAS', 'TBLCDSLCUSTOMERNOMINEECDAS',    ");
                lcSqlStatement.AppendLine("            'TBLCDSLCUSTOMERSTHOLDERCDAS', 'TBLCDSLCLIENTBACKOFFICECDAS',  ");
                // upper() on these literals yields the same uppercase text the dictionary stores,
                // in line with the plain uppercase literals in the same list.
                lcSqlStatement.AppendLine("            'TBLCDSLCLIENTFLAGDETAILSCDAS', upper('TBLCDSLCUSTOMERFOREIGNDETAILS'),        ");
                lcSqlStatement.AppendLine("            upper('TBLCDSLCUSTOMERNMGUARDIANCDAS'), upper('TBLCDSLCUSTOMERSIGNATURECDAS')) and ");
                lcSqlStatement.AppendLine("          all_col_comments.column_name not in                           ");
                // For the listed tables, NFIRMNUMBER, CCLIENTBOID and CDPINTERNALREFERENCENO never
                // produce caption rows, even when a change entry names them.
                lcSqlStatement.AppendLine("          ('NFIRMNUMBER', 'CCLIENTBOID', 'CDPINTERNALREFERENCENO') or   ");
                // TBLCDSLBOPOAHOLDERMASTERCDAS has its own alternative. Its columns are kept
                // except CFILENAME, and its rows are matched by the second select rather than the
                // first.
                lcSqlStatement.AppendLine("          (all_col_comments.table_name = 'TBLCDSLBOPOAHOLDERMASTERCDAS' and ");
                lcSqlStatement.AppendLine("          all_col_comments.column_name not in 'CFILENAME')))    ");



                ///Below Code is to get Column Value from respective table   
                lcSqlStatement.AppendLine(" select clientrecord.nedittrannumber,clientrecord.cclientboid as cclientboid,clientrecord.cclientname,clientrecord.cbranchcode,clientrecord.cfamilycode,clientrecord.ddob,clientrecord.dupdatedon,clientrecord.duploadedon,clientrecord.cstatusflag, clientrecord.nbatchno,clientrecord.cmaker, clientrecord.cchecker,clientrecord.cbranchname,clientrecord.cfamilyname,  case         ");

                // ccaption is a searched CASE in which the first true WHEN wins. The
                // table-specific prefixes below are therefore applied before the plain-comment
                // fallback.
                lcSqlStatement.AppendLine("                     when tablecolumns.table_name in                                       ");
                lcSqlStatement.AppendLine("                          ('TBLCDSLCUSTOMERNOMINEECDAS', 'TBLCDSLCUSTOMERNMGUARDIANCDAS') and      ");
                // For TBLCDSLCUSTOMERNOMINEECDAS and TBLCDSLCUSTOMERNMGUARDIANCDAS, a stored
                // column name may start with 1, 2 or 3. That digit is prefixed to the comment, so
                // stored "2X" with comment "Name" gives caption "2Name".
                lcSqlStatement.AppendLine("                          substr(clientrecord.ccolumnname, 1, 1) in ('1', '2', '3') then   ");
                lcSqlStatement.AppendLine("                      substr(clientrecord.ccolumnname, 1, 1) || tablecolumns.comments      ");
                // When a stored name for these two tables has no leading 1, 2 or 3, the caption is
                // prefixed with "1". Unnumbered entries thus read the same as entry 1.
                lcSqlStatement.AppendLine("                     when tablecolumns.table_name in                                       ");
                lcSqlStatement.AppendLine("                          ('TBLCDSLCUSTOMERNOMINEECDAS', 'TBLCDSLCUSTOMERNMGUARDIANCDAS') and      ");
                lcSqlStatement.AppendLine("                          substr(clientrecord.ccolumnname, 1, 1) not in                    ");
                lcSqlStatement.AppendLine("                          ('1', '2', '3') then                                             ");
                lcSqlStatement.AppendLine("                      '1' || tablecolumns.comments                                         ");
                lcSqlStatement.AppendLine("                       when tablecolumns.table_name in                                     ");
                lcSqlStatement.AppendLine("                          ('TBLCDSLBOPOAHOLDERMASTERCDAS' ) then                               ");
                // The caption is built from the stored name in this order: the second character,
                // two spaces, then "Modify" if the first character is M or "New" otherwise, then a
                // space and the comment. "New" is decode's default and also covers null. Stored
                // "M2..." gives "BOPOAHOLDER - 2  Modify " followed by the comment.
                lcSqlStatement.AppendLine("                    'BOPOAHOLDER - '|| substr(clientrecord.ccolumnname, 2, 1)||'  '||decode(substr(clientrecord.ccolumnname, 1, 1),'M','Modify','New')|| ");
                lcSqlStatement.AppendLine("                           ' '||  tablecolumns.comments   ");
                lcSqlStatement.AppendLine("                     else                                 ");
                lcSqlStatement.AppendLine("                      tablecolumns.comments               ");
                lcSqlStatement.AppendLine("                 end as ccaption,                         ");
                // Every branch of ccolumnvalue calls
                // dpcdsl.pk_executequeryverify.fn_getcolumnvalue with firm, client, table and a
                // column name. The branches differ only in which column name is passed and in the
                // last four arguments.
                lcSqlStatement.AppendLine("    case -- tablecolumns.column_name                                       ");
                // Column-specific branches pass three uppercase literals naming a table and two of
                // its columns, plus 0 as the last argument. The same shape repeats for each column
                // listed below.
                lcSqlStatement.AppendLine("       when tablecolumns.column_name='CCUSTOMEROCCUPATION' then                                                                    ");
                lcSqlStatement.AppendLine("        dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                   ");
                lcSqlStatement.AppendLine("                                                       clientrecord.cclientboid,                                                   ");
                lcSqlStatement.AppendLine("                                                       tablecolumns.table_name,                                                    ");
                lcSqlStatement.AppendLine("                                                       tablecolumns.column_name,                                                   ");
                lcSqlStatement.AppendLine("                                                       upper('TBLCDSLCUSTOCCUPATION'),                                             ");
                lcSqlStatement.AppendLine("                                                       'CCDSLOCCUPATION',                                                      ");
                lcSqlStatement.AppendLine("                                                       upper('CCUSTOMEROCCUPATIONTYPE'),                                           ");
                lcSqlStatement.AppendLine("                                                       0)                                                                          ");
                // An IN list with one value behaves like equality. Adding a column to this list
                // would give it the same three literals.
                lcSqlStatement.AppendLine("        when tablecolumns.column_name in                                                                                           ");
                lcSqlStatement.AppendLine("                                       ('CDIVIDENDBANKACTYPE') then      ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLBANKACCOUNTTYPE'),                     ");
                lcSqlStatement.AppendLine("                                                                                  'CBANKACCOUNTTYPE',                              ");
                lcSqlStatement.AppendLine("                                                                                  upper('CBANKACCOUNTTYPEDESC'),                   ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name in 'CCUSTOMEROCCUPATION' then                                      ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCUSTOCCUPATION'),                  ");
                lcSqlStatement.AppendLine("                                                                                  'CCDSLOCCUPATION'  ,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('CCUSTOMEROCCUPATIONTYPE'),                ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                // Each WHEN here matches one dictionary column name exactly. Literals written in
                // lower case are wrapped in upper(), so every branch passes uppercase names to the
                // function.
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CCUSTOMERCATEGORYCODE' then                                     ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('tblcdslcustomercategorylookup'),              ");
                lcSqlStatement.AppendLine("                                                                                  'CCUSTOMERCATEGORYCODE',                         ");
                lcSqlStatement.AppendLine("                                                                                  upper('ccustomercategory'),                      ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CAICODE' then                                                   ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLAILOOKUP'),                  ");
                lcSqlStatement.AppendLine("                                                                                  'CAICODE',                                       ");
                lcSqlStatement.AppendLine("                                                                                  upper('caidescription'),                         ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'NLANGUAGECODE' then                                             ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLLANGUAGE'),                      ");
                lcSqlStatement.AppendLine("                                                                                  'NLANGUAGECODE',                                 ");
                lcSqlStatement.AppendLine("                                                                                  upper('clanguagedescription'),                   ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CNATIONALITY' then                                              ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCUSTNATIONALITYLOOKUP'),           ");
                lcSqlStatement.AppendLine("                                                                                  'CNATIONALITYCODE',                              ");
                lcSqlStatement.AppendLine("                                                                                  upper('cnationdescription'),                     ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CSTATEMENTFREQUENCY' then                                       ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLSTMTFREQUENCYlookup'),            ");
                lcSqlStatement.AppendLine("                                                                                  'CSTATEMENTFREQUENCY',                           ");
                lcSqlStatement.AppendLine("                                                                                  upper('cstatementdescription'),                  ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CCUSTOMEREDUCATIONCODE' then                                    ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCUSTOMEREDUCATIONlookup'),             ");
                lcSqlStatement.AppendLine("                                                                                  'CCUSTOMEREDUCATIONCODE',                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('CCUSTOMEREDUCATION'),                     ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'NCUSTOMERSTATUSCODE' then                                       ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('tblcdslcustomerstatuslookup'),                ");
                lcSqlStatement.AppendLine("                                                                                  'NCUSTOMERSTATUSCODE',                           ");
                lcSqlStatement.AppendLine("                                                                                  upper('ccustomerstatus'),                        ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CCUSTOMERSUBSTATUSCODE' then                                              ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('tblcdslcustomersubstatuslookup'),             ");
                lcSqlStatement.AppendLine("                                                                                  'CCUSTOMERSUBSTATUSCODE',                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('ccustomerstatus'),                        ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                // This branch tests both the table and a LIKE pattern, so any column of
                // TBLCDSLCLIENTFLAGDETAILSCDAS whose name contains CREASONCODE takes it. It is the
                // only branch that passes clientrecord.nflag instead of 0.
                lcSqlStatement.AppendLine("                                  when tablecolumns.table_name = 'TBLCDSLCLIENTFLAGDETAILSCDAS'                                            ");
                lcSqlStatement.AppendLine("                                       and tablecolumns.column_name like '%CREASONCODE%' then                                      ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCHANGENAMEREASON'),                    ");
                lcSqlStatement.AppendLine("                                                                                  'CREASONCODE',                                   ");
                lcSqlStatement.AppendLine("                                                                                  upper('cdescription'),                           ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.nflag)                              ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                // CFILENAME and the nominee and guardian tables pass clientrecord.ccolumnname, the
                // stored name, instead of the dictionary name. For those two tables the stored
                // name can carry a leading character before the dictionary name, as the join below
                // shows. Blanks replace the three literal names.
                lcSqlStatement.AppendLine("       when tablecolumns.column_name='CFILENAME' then                                                                              ");
                lcSqlStatement.AppendLine("        dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                   ");
                lcSqlStatement.AppendLine("                                                       clientrecord.cclientboid,                                                   ");
                lcSqlStatement.AppendLine("                                                       tablecolumns.table_name,                                                    ");
                lcSqlStatement.AppendLine("                                                       clientrecord.ccolumnname,                                                   ");
                lcSqlStatement.AppendLine("                                                       ' ',                                                                        ");
                lcSqlStatement.AppendLine("                                                       ' ',                                                                        ");
                lcSqlStatement.AppendLine("                                                       ' ',                                                                        ");
                lcSqlStatement.AppendLine("                                                       0)                                                                          ");
                lcSqlStatement.AppendLine("       else                                                                                                                        ");
                // A simple CASE on the table name, reached only when no column-specific WHEN above
                // matched.
                lcSqlStatement.AppendLine("        case tablecolumns.table_name                                                                                               ");
                lcSqlStatement.AppendLine("          when 'TBLCDSLCUSTOMERNOMINEECDAS' then                                                                                       ");
                lcSqlStatement.AppendLine("           dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                ");
                lcSqlStatement.AppendLine("                                                          clientrecord.cclientboid,                                                ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.table_name,                                                 ");
                lcSqlStatement.AppendLine("                                                          clientrecord.ccolumnname,                                                ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          0)                                                                       ");
                lcSqlStatement.AppendLine("          when 'TBLCDSLCUSTOMERNMGUARDIANCDAS' then                                                                                    ");
                lcSqlStatement.AppendLine("           dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                ");
                lcSqlStatement.AppendLine("                                                          clientrecord.cclientboid,                                                ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.table_name,                                                 ");
                lcSqlStatement.AppendLine("                                                          clientrecord.ccolumnname,                                                ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          0)                                                                       ");
                // Every other table passes the dictionary column name, blank literals and 0.
                lcSqlStatement.AppendLine("          else                                                                                                                     ");
                lcSqlStatement.AppendLine("           dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                ");
                lcSqlStatement.AppendLine("                                                          clientrecord.cclientboid,                                                ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.table_name,                                                 ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.column_name,                                                ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          0)                                                                       ");
                lcSqlStatement.AppendLine("        end                                                                                                                        ");
                // Both CASE expressions close here. ccolumnvalue stays the sixteenth column,
                // matching its position in the other two selects of the UNION.
                lcSqlStatement.AppendLine("     end as ccolumnvalue,    ");
                // coldvalue is the value stored with the change entry; it does not go through the
                // function.
                lcSqlStatement.AppendLine(" clientrecord.coldvalue ,  ");
                lcSqlStatement.AppendLine("                clientrecord.CLDCLIENTCODE,clientrecord.citpannumber,clientrecord.daccountopeningdate           ");
                // The two subqueries are joined by the WHERE clause below. Without it, every
                // change entry would pair with every dictionary column.
                lcSqlStatement.AppendLine("   from clientrecord, tablecolumns                                                                              ");
                // First alternative: exact column name, matching synonym, and any table except
                // TBLCDSLBOPOAHOLDERMASTERCDAS. Rows of that table come only from the next select.
                lcSqlStatement.AppendLine("  where (clientrecord.ccolumnname = tablecolumns.column_name and  tablecolumns.synonym_name = clientrecord.ctablename  and tablecolumns.table_name <> 'TBLCDSLBOPOAHOLDERMASTERCDAS' )  ");
                lcSqlStatement.AppendLine("     or (tablecolumns.table_name in                                                                             ");
                lcSqlStatement.AppendLine("        ('TBLCDSLCUSTOMERNOMINEECDAS', 'TBLCDSLCUSTOMERNMGUARDIANCDAS') and                                             ");
                // Second alternative, for the nominee and guardian tables: the stored name's first
                // character followed by the dictionary column must equal the stored name, so
                // stored "2X" matches dictionary "X". Unprefixed names of these tables already
                // match through the first alternative.
                lcSqlStatement.AppendLine("        substr(clientrecord.ccolumnname, 1, 1) || tablecolumns.column_name =                                    ");
                lcSqlStatement.AppendLine("        clientrecord.ccolumnname and                                                                            ");
                lcSqlStatement.AppendLine("        tablecolumns.synonym_name = clientrecord.ctablename)                                                   ");

                // UNION, not UNION ALL, removes identical rows within and across the three
                // selects. All three must list the same number of columns in the same order with
                // compatible types.
                lcSqlStatement.AppendLine("                             union                  ");



                
                ///boposa first select

                lcSqlStatement.AppendLine(" select clientrecord.nedittrannumber,clientrecord.cclientboid as cclientboid,clientrecord.cclientname,clientrecord.cbranchcode,clientrecord.cfamilycode,clientrecord.ddob,clientrecord.dupdatedon,clientrecord.duploadedon,clientrecord.cstatusflag, clientrecord.nbatchno,clientrecord.cmaker, clientrecord.cchecker,clientrecord.cbranchname,clientrecord.cfamilyname,  case         ");

                // This select repeats the caption and value expressions of the first select
                // unchanged; only its join differs. A change to either CASE must be made in both
                // places.
                lcSqlStatement.AppendLine("                     when tablecolumns.table_name in                                       ");
                lcSqlStatement.AppendLine("                          ('TBLCDSLCUSTOMERNOMINEECDAS', 'TBLCDSLCUSTOMERNMGUARDIANCDAS') and      ");
                lcSqlStatement.AppendLine("                          substr(clientrecord.ccolumnname, 1, 1) in ('1', '2', '3') then   ");
                lcSqlStatement.AppendLine("                      substr(clientrecord.ccolumnname, 1, 1) || tablecolumns.comments      ");
                lcSqlStatement.AppendLine("                     when tablecolumns.table_name in                                       ");
                lcSqlStatement.AppendLine("                          ('TBLCDSLCUSTOMERNOMINEECDAS', 'TBLCDSLCUSTOMERNMGUARDIANCDAS') and      ");
                lcSqlStatement.AppendLine("                          substr(clientrecord.ccolumnname, 1, 1) not in                    ");
                lcSqlStatement.AppendLine("                          ('1', '2', '3') then                                             ");
                lcSqlStatement.AppendLine("                      '1' || tablecolumns.comments                                         ");
                lcSqlStatement.AppendLine("                       when tablecolumns.table_name in                                     ");
                lcSqlStatement.AppendLine("                          ('TBLCDSLBOPOAHOLDERMASTERCDAS' ) then                               ");
                lcSqlStatement.AppendLine("                    'BOPOAHOLDER - '|| substr(clientrecord.ccolumnname, 2, 1)||'  '||decode(substr(clientrecord.ccolumnname, 1, 1),'M','Modify','New')|| ");
                lcSqlStatement.AppendLine("                           ' '||  tablecolumns.comments   ");
                lcSqlStatement.AppendLine("                     else                                 ");
                lcSqlStatement.AppendLine("                      tablecolumns.comments               ");
                lcSqlStatement.AppendLine("                 end as ccaption,                         ");
                lcSqlStatement.AppendLine("    case -- tablecolumns.column_name                                       ");
                lcSqlStatement.AppendLine("       when tablecolumns.column_name='CCUSTOMEROCCUPATION' then                                                                    ");
                lcSqlStatement.AppendLine("        dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                   ");
                lcSqlStatement.AppendLine("                                                       clientrecord.cclientboid,                                                   ");
                lcSqlStatement.AppendLine("                                                       tablecolumns.table_name,                                                    ");
                lcSqlStatement.AppendLine("                                                       tablecolumns.column_name,                                                   ");
                lcSqlStatement.AppendLine("                                                       upper('TBLCDSLCUSTOCCUPATION'),                                             ");
                lcSqlStatement.AppendLine("                                                       'CCDSLOCCUPATION',                                                      ");
                lcSqlStatement.AppendLine("                                                       upper('CCUSTOMEROCCUPATIONTYPE'),                                           ");
                lcSqlStatement.AppendLine("                                                       0)                                                                          ");
                lcSqlStatement.AppendLine("        when tablecolumns.column_name in                                                                                           ");
                lcSqlStatement.AppendLine("                                       ('CDIVIDENDBANKACTYPE') then                         ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLBANKACCOUNTTYPE'),                     ");
                lcSqlStatement.AppendLine("                                                                                  'CBANKACCOUNTTYPE',                              ");
                lcSqlStatement.AppendLine("                                                                                  upper('CBANKACCOUNTTYPEDESC'),                   ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name in 'CCUSTOMEROCCUPATION' then                                      ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCUSTOCCUPATION'),                  ");
                lcSqlStatement.AppendLine("                                                                                  'CCDSLOCCUPATION',                           ");
                lcSqlStatement.AppendLine("                                                                                  upper('CCUSTOMEROCCUPATIONTYPE'),                ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CCUSTOMERCATEGORYCODE' then                                     ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('tblcdslcustomercategorylookup'),              ");
                lcSqlStatement.AppendLine("                                                                                  'CCUSTOMERCATEGORYCODE',                         ");
                lcSqlStatement.AppendLine("                                                                                  upper('ccustomercategory'),                      ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CAICODE' then                                                   ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLAILOOKUP'),                  ");
                lcSqlStatement.AppendLine("                                                                                  'CAICODE',                                       ");
                lcSqlStatement.AppendLine("                                                                                  upper('caidescription'),                         ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'NLANGUAGECODE' then                                             ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLLANGUAGE'),                      ");
                lcSqlStatement.AppendLine("                                                                                  'NLANGUAGECODE',                                 ");
                lcSqlStatement.AppendLine("                                                                                  upper('clanguagedescription'),                   ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CNATIONALITY' then                                              ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCUSTNATIONALITYLOOKUP'),           ");
                lcSqlStatement.AppendLine("                                                                                  'CNATIONALITYCODE',                              ");
                lcSqlStatement.AppendLine("                                                                                  upper('cnationdescription'),                     ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CSTATEMENTFREQUENCY' then                                       ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLSTMTFREQUENCYlookup'),            ");
                lcSqlStatement.AppendLine("                                                                                  'CSTATEMENTFREQUENCY',                           ");
                lcSqlStatement.AppendLine("                                                                                  upper('cstatementdescription'),                  ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CCUSTOMEREDUCATIONCODE' then                                    ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCUSTOMEREDUCATIONlookup'),             ");
                lcSqlStatement.AppendLine("                                                                                  'CCUSTOMEREDUCATIONCODE',                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('CCUSTOMEREDUCATION'),                     ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'NCUSTOMERSTATUSCODE' then                                       ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('tblcdslcustomerstatuslookup'),                ");
                lcSqlStatement.AppendLine("                                                                                  'NCUSTOMERSTATUSCODE',                           ");
                lcSqlStatement.AppendLine("                                                                                  upper('ccustomerstatus'),                        ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.column_name = 'CCUSTOMERSUBSTATUSCODE' then                                              ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('tblcdslcustomersubstatuslookup'),             ");
                lcSqlStatement.AppendLine("                                                                                  'CCUSTOMERSUBSTATUSCODE',                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('ccustomerstatus'),                        ");
                lcSqlStatement.AppendLine("                                                                                  0)                                               ");
                lcSqlStatement.AppendLine("                                  when tablecolumns.table_name = 'TBLCDSLCLIENTFLAGDETAILSCDAS'                                            ");
                lcSqlStatement.AppendLine("                                       and tablecolumns.column_name like '%CREASONCODE%' then                                      ");
                lcSqlStatement.AppendLine("                                   dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                        ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.cclientboid,                        ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.table_name,                         ");
                lcSqlStatement.AppendLine("                                                                                  tablecolumns.column_name,                        ");
                lcSqlStatement.AppendLine("                                                                                  upper('TBLCDSLCHANGENAMEREASON'),                    ");
                lcSqlStatement.AppendLine("                                                                                  'CREASONCODE',                                   ");
                lcSqlStatement.AppendLine("                                                                                  upper('cdescription'),                           ");
                lcSqlStatement.AppendLine("                                                                                  clientrecord.nflag)                              ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("                                                                                                                                   ");
                lcSqlStatement.AppendLine("       when tablecolumns.column_name='CFILENAME' then                                                                              ");
                lcSqlStatement.AppendLine("        dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                   ");
                lcSqlStatement.AppendLine("                                                       clientrecord.cclientboid,                                                   ");
                lcSqlStatement.AppendLine("                                                       tablecolumns.table_name,                                                    ");
                lcSqlStatement.AppendLine("                                                       clientrecord.ccolumnname,                                                   ");
                lcSqlStatement.AppendLine("                                                       ' ',                                                                        ");
                lcSqlStatement.AppendLine("                                                       ' ',                                                                        ");
                lcSqlStatement.AppendLine("                                                       ' ',                                                                        ");
                lcSqlStatement.AppendLine("                                                       0)                                                                          ");
                lcSqlStatement.AppendLine("       else                                                                                                                        ");
                lcSqlStatement.AppendLine("        case tablecolumns.table_name                                                                                               ");
                lcSqlStatement.AppendLine("          when 'TBLCDSLCUSTOMERNOMINEECDAS' then                                                                                       ");
                lcSqlStatement.AppendLine("           dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                ");
                lcSqlStatement.AppendLine("                                                          clientrecord.cclientboid,                                                ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.table_name,                                                 ");
                lcSqlStatement.AppendLine("                                                          clientrecord.ccolumnname,                                                ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          0)                                                                       ");
                lcSqlStatement.AppendLine("          when 'TBLCDSLCUSTOMERNMGUARDIANCDAS' then                                                                                    ");
                lcSqlStatement.AppendLine("           dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                ");
                lcSqlStatement.AppendLine("                                                          clientrecord.cclientboid,                                                ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.table_name,                                                 ");
                lcSqlStatement.AppendLine("                                                          clientrecord.ccolumnname,                                                ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          0)                                                                       ");
                lcSqlStatement.AppendLine("          else                                                                                                                     ");
                lcSqlStatement.AppendLine("           dpcdsl.pk_executequeryverify.fn_getcolumnvalue(clientrecord.nfirmnumber,                                                ");
                lcSqlStatement.AppendLine("                                                          clientrecord.cclientboid,                                                ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.table_name,                                                 ");
                lcSqlStatement.AppendLine("                                                          tablecolumns.column_name,                                                ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          ' ',                                                                     ");
                lcSqlStatement.AppendLine("                                                          0)                                                                       ");
                lcSqlStatement.AppendLine("        end                                                                                                                        ");
                lcSqlStatement.AppendLine("     end as ccolumnvalue,    ");
                lcSqlStatement.AppendLine(" clientrecord.coldvalue ,  ");
                lcSqlStatement.AppendLine("                clientrecord.CLDCLIENTCODE,clientrecord.citpannumber,clientrecord.daccountopeningdate           ");
                lcSqlStatement.AppendLine("   from clientrecord, tablecolumns                                                                              ");
                // Rows of TBLCDSLBOPOAHOLDERMASTERCDAS match when the dictionary column name
                // occurs anywhere inside the stored name; instr returns its position, or 0 when
                // absent. Stored "M2X" therefore matches dictionary "X". Unlike the first select,
                // this join does not compare synonym_name with ctablename.
                lcSqlStatement.AppendLine("  where (instr(clientrecord.ccolumnname, tablecolumns.column_name) > 0 and                                      ");
                lcSqlStatement.AppendLine("        tablecolumns.table_name = 'TBLCDSLBOPOAHOLDERMASTERCDAS')                                                   ");

                // Second UNION. The third select reads TBLCDSLCLMODIFYREPORT and must produce the
                // same twenty columns in the same order.
                lcSqlStatement.AppendLine("                             union                  ");


                ///bopsona first select end



                ///Modify Report query Starts

                lcSqlStatement.AppendLine("       select min(TBLCDSLCLUPDATED.nedittrannumber) as nedittrannumber,                                 ");

                // These rows take their caption, value and old value directly from
                // TBLCDSLCLMODIFYREPORT's description, new value and old value. No dictionary
                // lookup or function call is involved.
                lcSqlStatement.AppendLine("        TBLCDSLCLMODIFYREPORT.cclientboid,                                                              ");
                lcSqlStatement.AppendLine("          TBLCDSLCLMAST.cclientname,                                                                    ");
                lcSqlStatement.AppendLine("          TBLCDSLCLMAST.cbranchcode,                                                                    ");
                lcSqlStatement.AppendLine("           TBLCDSLCLMAST.cfamilycode,                                                                   ");
                // Same decode as in clientrecord. Both of its input dates are in the GROUP BY,
                // which lets the expression appear next to the aggregates.
                lcSqlStatement.AppendLine("      decode(TBLCDSLCLDETAILS.ddateofincorporation,                                                     ");
                lcSqlStatement.AppendLine("                               null,                                                                ");
                lcSqlStatement.AppendLine("                               TBLCDSLCLDETAILS.ddateofbirth,                                           ");
                lcSqlStatement.AppendLine("                               TBLCDSLCLDETAILS.ddateofincorporation) as ddob,                          ");
                // Several header rows can share a client and batch, and grouping collapses them
                // into one output row. Each min() is taken on its own, so the smallest edit
                // number, earliest update and smallest maker may come from different header rows.
                lcSqlStatement.AppendLine("         min(TBLCDSLCLUPDATED.dupdatedon) as   dupdatedon,                                              ");
                lcSqlStatement.AppendLine("         min(TBLCDSLCLUPDATED.duploadedon ) as    duploadedon,                                          ");
                lcSqlStatement.AppendLine("         min(TBLCDSLCLUPDATED.cstatusflag) as cstatusflag,                                              ");
                lcSqlStatement.AppendLine("         min(TBLCDSLCLUPDATED.nbatchno) as nbatchno,                                                    ");
                lcSqlStatement.AppendLine("         min(TBLCDSLCLUPDATED.cmaker) as cmaker,                                                        ");
                lcSqlStatement.AppendLine("          min(TBLCDSLCLUPDATED.cchecker) as cchecker,                                                   ");
                lcSqlStatement.AppendLine("                                 tblcdslbrmast.cbranchname,                                             ");
                lcSqlStatement.AppendLine("                        TBLCDSLFAMILY.cfamilyname,                                                      ");
                // These aliases line the columns up with ccaption, ccolumnvalue and coldvalue in
                // the first two selects.
                lcSqlStatement.AppendLine("         TBLCDSLCLMODIFYREPORT.cdescription as ccaption,                                                ");
                lcSqlStatement.AppendLine("         TBLCDSLCLMODIFYREPORT.cnewvalue as ccolumnvalue,                                               ");
                lcSqlStatement.AppendLine("         TBLCDSLCLMODIFYREPORT.coldvalue as coldvalue   ,                                               ");
                lcSqlStatement.AppendLine("         TBLCDSLCLMAST.cldclientcode ,                                                                  ");
                lcSqlStatement.AppendLine("         TBLCDSLCLDETAILS.citpannumber,                                                                 ");
                lcSqlStatement.AppendLine("         TBLCDSLCLDETAILS.daccountopeningdate                                                           ");
                lcSqlStatement.AppendLine("         from TBLCDSLCLMODIFYREPORT,                                                                    ");
                lcSqlStatement.AppendLine("               TBLCDSLCLMAST,                                                                           ");
                lcSqlStatement.AppendLine("               TBLCDSLCLDETAILS,                                                                        ");
                lcSqlStatement.AppendLine("               TBLCDSLCLUPDATED,                                                                        ");
                lcSqlStatement.AppendLine("               tblcdslbrmast,                                                                           ");
                lcSqlStatement.AppendLine("               TBLCDSLFAMILY                                                                            ");

                // The firm filter is applied again, this time to the change table. As before,
                // AppendFormat adds no line break, so the trailing spaces separate it from the
                // next "and".
                lcSqlStatement.AppendFormat("         where TBLCDSLCLMODIFYREPORT.nfirmnumber =  {0}  ", vFirmnumber);




                lcSqlStatement.AppendLine("           and TBLCDSLCLMODIFYREPORT.nfirmnumber = TBLCDSLCLMAST.nfirmnumber                                ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMODIFYREPORT.cclientboid = TBLCDSLCLMAST.cclientboid                                ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMAST.nfirmnumber = tblcdslbrmast.nfirmnumber                                        ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMAST.cbranchcode = tblcdslbrmast.cbranchcode                                        ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMAST.nfirmnumber = TBLCDSLFAMILY.nfirmnumber                                        ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMAST.cfamilycode = TBLCDSLFAMILY.cfamilycode                                        ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMAST.cbranchcode = TBLCDSLFAMILY.cbranchcode                                        ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMODIFYREPORT.nfirmnumber = TBLCDSLCLDETAILS.nfirmnumber                             ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMODIFYREPORT.cclientboid = TBLCDSLCLDETAILS.cclientboid                             ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMODIFYREPORT.nfirmnumber = TBLCDSLCLUPDATED.nfirmnumber                             ");
                lcSqlStatement.AppendLine("           and TBLCDSLCLMODIFYREPORT.cclientboid = TBLCDSLCLUPDATED.cclientboid                             ");
                // Headers are tied to the change table by firm, client and batch, not by edit
                // number. One change row can therefore meet several header rows of the same batch;
                // the GROUP BY below reduces them to one row.
                lcSqlStatement.AppendLine("           and TBLCDSLCLMODIFYREPORT.nbatchno = TBLCDSLCLUPDATED.nbatchno                                   ");

                // Keeps only change rows whose description contains BANK followed later by NAME,
                // in any letter case. "Bank Name" matches; "Name of Bank" does not.
                lcSqlStatement.AppendLine("           and upper(TBLCDSLCLMODIFYREPORT.cdescription) like upper('%BANK%NAME%')                      ");

                // Same filter text as in clientrecord. It fits because this FROM list also has
                // TBLCDSLCLMAST and TBLCDSLCLUPDATED, and it must keep referring only to tables
                // present in both selects.
                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    lcSqlStatement.AppendLine(lcCondition);
                }

                // Repeats the clientrecord date rules on the joined header rows. WHERE runs before
                // GROUP BY, so the min() values above are taken only over headers inside the
                // range.
                if (vIsEnterdate)
                {
                    if( vOption == "E")
                    {
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.dupdatedon)  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.dupdatedon) <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    }

                    if( vOption == "P")
                    {
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.duploadedon)  >= to_date('{0}','dd/mm/yyyy') ", vFromdate.ToString("dd/MM/yyyy")));
                        lcSqlStatement.AppendLine(string.Format(" and trunc(TBLCDSLCLUPDATED.duploadedon) <= to_date('{0}','dd/mm/yyyy') ", vTodate.ToString("dd/MM/yyyy")));
                    }
                }

                // Same age filter as in clientrecord, again applied before grouping.
                if (vIsPeriod)
                {
                    lcSqlStatement.AppendLine(string.Format("and (to_date('{0}', 'dd/MM/yyyy') - trunc(TBLCDSLCLUPDATED.duploadedon) > {1})  ", vPeriodDate.ToString("dd/MM/yyyy"), vPeriodno));
                }

                // Lists every non-aggregated column of the select, including both input dates of
                // the ddob decode. Adding a plain column to the select needs a matching entry
                // here.
                lcSqlStatement.AppendLine("      group by                                                                                      ");
                lcSqlStatement.AppendLine("       TBLCDSLCLMODIFYREPORT.cclientboid,                                                               ");
                lcSqlStatement.AppendLine("       TBLCDSLCLMAST.cclientname,                                                                       ");
                lcSqlStatement.AppendLine("       TBLCDSLCLMAST.cbranchcode,                                                                       ");
                lcSqlStatement.AppendLine("       TBLCDSLCLMAST.cfamilycode,                                                                       ");
                lcSqlStatement.AppendLine("       TBLCDSLCLDETAILS.ddateofincorporation,                                                           ");
                lcSqlStatement.AppendLine("       TBLCDSLCLDETAILS.ddateofbirth,                                                                   ");
                lcSqlStatement.AppendLine("       tblcdslbrmast.cbranchname,                                                                       ");
                lcSqlStatement.AppendLine("       TBLCDSLFAMILY.cfamilyname,                                                                       ");
               lcSqlStatement.AppendLine("         TBLCDSLCLMODIFYREPORT.cdescription  ,                                                          ");
                lcSqlStatement.AppendLine("         TBLCDSLCLMODIFYREPORT.cnewvalue  ,                                                             ");
                lcSqlStatement.AppendLine("         TBLCDSLCLMODIFYREPORT.coldvalue  ,                                                             ");
                lcSqlStatement.AppendLine("         TBLCDSLCLMAST.cldclientcode ,                                                                  ");
               lcSqlStatement.AppendLine("         TBLCDSLCLDETAILS.citpannumber,                                                                 ");
               lcSqlStatement.AppendLine("         TBLCDSLCLDETAILS.daccountopeningdate                                                           ");


                // Sorts the whole UNION result by position: column 1 is nedittrannumber and column
                // 8 is duploadedon. The positions count along the shared select list, so
                // reordering columns there changes the sort.
                lcSqlStatement.AppendLine("  order by 1,8 ");



                // On the success path, the ref message is set before execution to "OK" followed by
                // the full SQL text. A caller can check the prefix and still read the statement;
                // the catch block replaces this text if execution fails.
                lcErrorMessage = "OK" + lcSqlStatement.ToString();

                // The built text is passed to ExecuteDataTable, and its DataTable is returned as
                // is.
                return ExecuteDataTable(lcSqlStatement.ToString()); 
            }
            catch (Exception ex)
            {
                // The message starts with "Error : " and carries the stack trace, not the
                // exception message. Because lcErrorMessage is a ref parameter, the caller sees
                // this text even though the exception is rethrown.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                
                // With lbReturnError, the SQL built so far is added after a line break; without
                // it, the SQL is left out.
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + System.Environment.NewLine + "Query : " + lcSqlStatement.ToString();
                }

                // A bare throw rethrows the same exception with its original stack trace, so
                // callers must still handle it. The ref message is extra detail, not a
                // replacement.
                throw ;
            }
        }

    }
}
