/*
 * Builds Oracle SQL text for three reports on a firm's import/export file activity and scanned
 * instruction forms, runs each through ExecuteDataTable and returns the resulting DataTable.
 * GetDataForImportExport lists file runs in a date range or, in its "NOT" mode, the days on which
 * a known file had no run. GetDataForImportExportErrorDet fetches the log rows for one file on one
 * day. GetInstscanImageData lists instruction forms joined to client and transaction data. Each
 * method writes its values straight into the SQL string and reports through the ref
 * lcErrorMessage, optionally adding the query text. On failure it records the stack trace and
 * rethrows.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text;

namespace TelraVio
{
    public partial class MISReports : ValidateConnection
    {
        /// <summary>
        /// Returns either the runs recorded in TBLCDSLIMPEXP for the firm between vFromdate and
        /// vTodate, or, when coption is "NOT", one synthetic row per file and day that has no run.
        /// Both shapes share the same column names, so a caller can bind either result the same
        /// way.
        /// </summary>
        public DataTable GetDataForImportExport(long lnFirmnumber, DateTime vFromdate, DateTime vTodate, string lcImpExpCond, int lnSuccessflag, string coption, ref string lcErrorMessage, bool lbReturnError = false)
        {

           StringBuilder odbSelect = null;
            string sqlCmd = String.Empty;
            object sParam = String.Empty;
            try
            {
             odbSelect = new StringBuilder();
                // The check is an exact, case-sensitive string compare. Any other value, null
                // included, selects the plain listing.
                if (coption != "NOT")
                   {
                   // decode turns file type 'I' into 'Import' and every other type into 'Export'.
                   // It turns status 'S' and 'W' into labels and every other status into 'Fail'.
                   // nvl falls back to DFILEDATE when no start date is stored.
                   odbSelect.AppendLine("select coption as coption,cfilecode, decode(CFILETYPE, 'I', 'Import', 'Export') as ctype, CFILENAME, CUSERNAME, nvl(DFILEDATEFROM, DFILEDATE) as dFileFrom, ");
                   odbSelect.AppendLine("DFILEDATE, CIMPEXPDATE as dIMPEXPDATE, to_char(CIMPEXPDATE,'DAY') as cday, CIMPEXPTIME, NNOOFRECORDS, decode(CIMPEXPSTATUS, 'S', 'Sucessful', 'W', 'Warning', 'Fail') as cstatus ");
                   odbSelect.AppendLine("from TBLCDSLIMPEXP ");
                   odbSelect.AppendFormat(" where nfirmnumber = {0} ", lnFirmnumber);
                   // The fragment is inserted verbatim between the firm filter and the later
                   // filters, so the caller must begin it with a connector such as "and". A null
                   // or blank value adds nothing.
                   if (!String.IsNullOrWhiteSpace(lcImpExpCond))
                   {
                       odbSelect.AppendFormat(" {0} ", lcImpExpCond);
                   }
                   // lnSuccessflag 1 keeps only successful runs and 2 keeps only non-successful
                   // ones. Any other value, such as 0, applies no status filter.
                   if (lnSuccessflag == 1)
                   {
                      odbSelect.AppendLine(" and cimpexpstatus = 'S' ");
                   }
                   if (lnSuccessflag == 2)
                   {
                       odbSelect.AppendLine(" and cimpexpstatus <> 'S' ");
                   }
                   // Dates are formatted dd/MM/yyyy to match the Oracle mask, which drops any time
                   // of day. to_date without a time yields midnight, so the upper bound admits
                   // only rows stamped at or before the start of the vTodate day.
                   odbSelect.AppendFormat(" and (cimpexpdate >= to_date('{0}','dd/mm/yyyy') and cimpexpdate <=to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy"));
                   // Rows are grouped by option, then status, then date. Because the status codes
                   // sort alphabetically, 'S' sorts before 'W' and any code that sorts before 'S'
                   // comes first.
                   odbSelect.AppendLine("order by coption, CIMPEXPSTATUS, cimpexpdate ");
                }
                else
                {
                    // tempdaterange lists every day from vFromdate to vTodate inclusive. For a
                    // 5-day gap, CONNECT BY ROWNUM < 5 gives ROWNUM 1 to 4, that is To-1 down to
                    // To-4, all later than From. The two unions then add From and To, making 6
                    // days.
                    odbSelect.AppendLine(" with tempdaterange as  ");
                    odbSelect.AppendFormat(" (SELECT  x.dateval   ");
                    odbSelect.AppendFormat("     FROM  (          ");
                    odbSelect.AppendFormat("           SELECT  (TRUNC(TO_DATE('{0}', 'YYYYMMDD')) - ROWNUM)  dateval ", vTodate.ToString("yyyyMMdd"));
                    odbSelect.AppendFormat("           FROM  dual CONNECT BY ROWNUM  < (TRUNC(TO_DATE('{0}', 'YYYYMMDD'))-TRUNC(TO_DATE('{1}', 'YYYYMMDD'))) ",vTodate.ToString("yyyyMMdd"),vFromdate.ToString("yyyyMMdd"));
                    odbSelect.AppendFormat("         ) x  where x.dateval > TRUNC(TO_DATE('{0}', 'YYYYMMDD'))   ", vFromdate.ToString("yyyyMMdd"));
                    odbSelect.AppendFormat("   union all                                                          ");
                    odbSelect.AppendFormat("   select TRUNC(TO_DATE('{0}', 'YYYYMMDD')) as dateval from dual ", vFromdate.ToString("yyyyMMdd"));
                    // This plain union removes duplicates from the whole set. When From equals To,
                    // the generator's only row (To-1) fails the "> From" test and From and To
                    // collapse into one day.
                    odbSelect.AppendFormat("    union                                                             ");
                    odbSelect.AppendFormat("   select TRUNC(TO_DATE('{0}', 'YYYYMMDD')) as dateval from dual ", vTodate.ToString("yyyyMMdd"));
                    odbSelect.AppendFormat("    order by 1                                                        ");
                    odbSelect.AppendFormat("         ),                                                           ");
                    // tblmain collects each distinct option, file code and type that had at least
                    // one run in the range, using the same caller fragment. These are the files
                    // expected on every day.
                    odbSelect.AppendFormat(" tblmain as (                                                         ");
                    odbSelect.AppendFormat("        select distinct coption as coption, cfilecode as cfilecode,decode(cFILETYPE, 'I', 'Import', 'Export') as ctype, ");
                    odbSelect.AppendFormat("        cfiletype               ");
                    odbSelect.AppendFormat("        from TBLCDSLIMPEXP          ");
                    odbSelect.AppendFormat("        where nfirmnumber = {0} ", lnFirmnumber);
                   if (!String.IsNullOrWhiteSpace(lcImpExpCond))
                        {
                            odbSelect.AppendFormat(" {0} ", lcImpExpCond);
                        }
                    odbSelect.AppendFormat(" and (cimpexpdate >= to_date('{0}','dd/mm/yyyy') and cimpexpdate <=to_date('{1}','dd/mm/yyyy') ) ", vFromdate.ToString("dd/MM/yyyy"), vTodate.ToString("dd/MM/yyyy"));
                    odbSelect.AppendFormat("                 order by coption, ctype )                                               ");
                   // Every file in tblmain is paired with every day in tblmain's range, and a pair
                   // is kept only when no run exists for it. Columns the listing branch fills from
                   // data are given blanks, nulls or 0 so both branches return the same layout.
                   odbSelect.AppendFormat("    select tblmain.coption,tblmain.cfilecode, tblmain.ctype, ' ' as cfilename,           ");
                    odbSelect.AppendFormat("        ' ' as cusername, null as dfilefrom, null as dfiledate, tempdaterange.dateval as dimpexpdate, to_char(tempdaterange.dateval,'DAY') as cday, ");
                    odbSelect.AppendFormat("        null as cimpexptime, 0 as nnoofrecords,                    ");
                    odbSelect.AppendFormat("        'Not Imported' as cstatus                                  ");
                    odbSelect.AppendFormat("   from tempdaterange,tblmain                                      ");
                    odbSelect.AppendFormat("  where                                                            ");
                    odbSelect.AppendFormat("   not exists (select 'x' from TBLCDSLIMPEXP where                     ");
                    odbSelect.AppendFormat("      trunc(TBLCDSLIMPEXP.cimpexpdate) =tempdaterange.dateval          ");
                    odbSelect.AppendFormat("    and  nfirmnumber = {0} ", lnFirmnumber);
                    odbSelect.AppendFormat("    and tblmain.coption=TBLCDSLIMPEXP.coption                          ");
                    odbSelect.AppendFormat("    and tblmain.cfilecode=TBLCDSLIMPEXP.cfilecode                      ");
                    // The first letter of the 'Import'/'Export' label is compared with the stored
                    // cfiletype. An 'I' row therefore matches Import, and an Export file counts as
                    // run only where its cfiletype begins with 'E'.
                    odbSelect.AppendFormat("    and substr(tblmain.ctype,1,1)=substr(TBLCDSLIMPEXP.cfiletype,1,1)  ");
                    // Both bounds are midnight values, so the existence check covers runs from the
                    // start of vFromdate up to the start of vTodate.
                    odbSelect.AppendFormat("    and cimpexpdate   between   TRUNC(TO_DATE('{0}', 'YYYYMMDD')) and   ", vFromdate.ToString("yyyyMMdd"));
                    odbSelect.AppendFormat("         TRUNC(TO_DATE('{0}', 'YYYYMMDD'))) ",vTodate.ToString("yyyyMMdd"));
                    odbSelect.AppendFormat(" order by  ctype,coption,cfilecode, dimpexpdate  ");
                }
                // The message is set before the query runs. The catch block overwrites it if
                // execution fails.
                lcErrorMessage = "OK";

                // With lbReturnError the full SQL text is appended to the message so a caller can
                // show or log the exact statement.
                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + odbSelect.ToString();
                }
                return ExecuteDataTable( odbSelect.ToString());
            }
            catch (Exception ex)
            {
                // lcErrorMessage is a ref parameter, so the caller still sees this text after the
                // exception is rethrown. The bare throw keeps the original stack trace.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + odbSelect.ToString();
                }

                throw;
            }

        }

        /// <summary>
        /// Returns the log rows (date, user, error text) in tblcdslimplog for one firm, one file
        /// code and one file name on the calendar day of vFromdate.
        /// </summary>
        public DataTable GetDataForImportExportErrorDet(long lnFirmnumber, DateTime vFromdate,  string lcImpExpFile, string vCfilecode, ref string lcErrorMessage, bool lbReturnError = false)
        {

            StringBuilder odbSelect = null;
            string sqlCmd = String.Empty;
            object sParam = String.Empty;
            try
            {
                odbSelect = new StringBuilder();
                odbSelect.AppendLine("  select tblcdslimplog.dimpexpdate, tblcdslimplog.cusername, tblcdslimplog.cerrorlog ");
                odbSelect.AppendLine(" from tblcdslimplog ");
                odbSelect.AppendFormat(" where nfirmnumber = {0} ", lnFirmnumber);
                // trunc strips the time from dimpexpdate, so every log row from that whole day
                // matches.
                odbSelect.AppendFormat(" and  trunc(dimpexpdate)  = to_date('{0}','dd/mm/yyyy')", vFromdate.ToString("dd/MM/yyyy"));
                // Single quotes are doubled so the value stays inside its SQL literal. A null file
                // code becomes an empty literal.
                odbSelect.AppendFormat(" and  tblcdslimplog.cfilecode ='{0}' ", (vCfilecode ?? String.Empty).Replace("'", "''"));
                // The file name is trimmed before comparing. A null lcImpExpFile throws here,
                // inside the try, and so goes through the catch path.
                odbSelect.AppendFormat(" and  (tblcdslimplog.cfilename) ='{0}' ", lcImpExpFile.Trim().Replace("'", "''"));
               
                lcErrorMessage = "OK";

                if (lbReturnError)
                {
                    lcErrorMessage = "OK" + Environment.NewLine + "Query : " + odbSelect.ToString();
                }
                return ExecuteDataTable(odbSelect.ToString());
            }
            catch (Exception ex)
            {
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + odbSelect.ToString();
                }

                throw;
            }

        }

        /// <summary>
        /// Lists scanned instruction forms for a firm, with client, date, scan and upload details,
        /// restricted by issue or execution date and by file type. vFiletype 0 means all four
        /// types.
        /// </summary>
        public DataTable GetInstscanImageData(long vfirmnumber, DateTime vdFromDate, DateTime vdToDate, bool vIsissue, int vFiletype, ref string lcErrorMessage, bool lbReturnError = false)
        {
            StringBuilder lcCmdTxt = new StringBuilder();
          
            string lcPttemp = string.Empty; 
            string lcOfftemp = string.Empty;
            string lcIDtemp = string.Empty;
            string lcEptemp = string.Empty;
            string sqlCmd = String.Empty;
            try
            {
                // vIsissue true filters on ddateofissue, and false filters on dexecutiondate. The
                // rest of the query is the same either way.
                if (vIsissue == true)
                {
                    // Each of the four filter strings is filled only for its own code (3, 5, 4 or
                    // 10) or for 0. Any other vFiletype fills none of them, so no select is
                    // written inside clmast.
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        lcPttemp = lcPttemp + string.Format(" and TBLCDSLONMARKET.ddateofissue >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcPttemp = lcPttemp + string.Format(" and TBLCDSLONMARKET.ddateofissue <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcPttemp = lcPttemp + string.Format(" and TBLCDSLONMARKET.nfiletype = 3 ");
                    }

                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        lcOfftemp = lcOfftemp + string.Format(" and TBLCDSLOFFMARKET.ddateofissue >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcOfftemp = lcOfftemp + string.Format(" and TBLCDSLOFFMARKET.ddateofissue <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcOfftemp = lcOfftemp + string.Format(" and TBLCDSLOFFMARKET.nfiletype = 5 ");
                    }

                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        lcIDtemp = lcIDtemp + string.Format(" and TBLCDSLINTERDEPOSITORY.ddateofissue >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcIDtemp = lcIDtemp + string.Format(" and TBLCDSLINTERDEPOSITORY.ddateofissue <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcIDtemp = lcIDtemp + string.Format(" and TBLCDSLINTERDEPOSITORY.nfiletype = 4 ");
                    }

                    // Code 10 reads the same TBLCDSLONMARKET table as code 3. The nfiletype = 10
                    // condition is what keeps the two sets apart.
                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        lcEptemp = lcEptemp + string.Format(" and TBLCDSLONMARKET.ddateofissue >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcEptemp = lcEptemp + string.Format(" and TBLCDSLONMARKET.ddateofissue <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcEptemp = lcEptemp + string.Format(" and TBLCDSLONMARKET.nfiletype = 10 ");
                    }
                }
                else
                {
                    if (vFiletype == 3 || vFiletype == 0)
                    {
                        lcPttemp = lcPttemp + string.Format(" and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcPttemp = lcPttemp + string.Format(" and TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcPttemp = lcPttemp + string.Format(" and TBLCDSLONMARKET.nfiletype = 3 ");
                    }

                    if (vFiletype == 5 || vFiletype == 0)
                    {
                        lcOfftemp = lcOfftemp + string.Format(" and TBLCDSLOFFMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcOfftemp = lcOfftemp + string.Format(" and TBLCDSLOFFMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcOfftemp = lcOfftemp + string.Format(" and TBLCDSLOFFMARKET.nfiletype = 5 ");
                    }

                    if (vFiletype == 4 || vFiletype == 0)
                    {
                        lcIDtemp = lcIDtemp + string.Format(" and TBLCDSLINTERDEPOSITORY.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcIDtemp = lcIDtemp + string.Format(" and TBLCDSLINTERDEPOSITORY.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcIDtemp = lcIDtemp + string.Format(" and TBLCDSLINTERDEPOSITORY.nfiletype = 4 ");
                    }

                    if (vFiletype == 10 || vFiletype == 0)
                    {
                        lcEptemp = lcEptemp + string.Format(" and TBLCDSLONMARKET.dexecutiondate >= TO_DATE('{0}','dd/mm/yyyy') ", vdFromDate.ToString("dd/MM/yyyy"));
                        lcEptemp = lcEptemp + string.Format(" and TBLCDSLONMARKET.dexecutiondate <= TO_DATE('{0}','dd/mm/yyyy') ", vdToDate.ToString("dd/MM/yyyy"));
                        lcEptemp = lcEptemp + string.Format(" and TBLCDSLONMARKET.nfiletype = 10 ");
                    }
                   }

                
                // clmast gathers distinct client, serial and slip rows with the transaction dates
                // from whichever source tables were chosen. Only these slips reach the final
                // select.
                lcCmdTxt.AppendLine(" with clmast as ");
                lcCmdTxt.AppendLine("  ( ");
                if (!string.IsNullOrWhiteSpace(lcPttemp))
                    {
                    lcCmdTxt.AppendLine(" select distinct TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,tblcdslinstform.nserialno,tblcdslinstform.cslipno,TBLCDSLONMARKET.ddateofissue as ddateofissue,TBLCDSLONMARKET.dexecutiondate as dexecutiondate from TBLCDSLCLMAST ,tblcdslinstform ,TBLCDSLONMARKET   ");
                    lcCmdTxt.AppendFormat("  where tblcdslinstform.nfirmnumber= {0} ", vfirmnumber);
                    lcCmdTxt.AppendLine("  and tblcdslinstform.nserialno=TBLCDSLONMARKET.nserialno                       ");
                    lcCmdTxt.AppendLine("  and tblcdslinstform.cslipno=TBLCDSLONMARKET.cslipno                           ");
                    lcCmdTxt.AppendLine("  and TBLCDSLONMARKET.cclientboid=TBLCDSLCLMAST.cclientboid                     ");
                    lcCmdTxt.AppendLine("  and TBLCDSLONMARKET.nfirmnumber=TBLCDSLCLMAST.nfirmnumber                     ");
                    lcCmdTxt.AppendFormat(" {0} ", lcPttemp);
                    }

                if (!string.IsNullOrWhiteSpace(lcEptemp))
                    {
                    // A union is written only when vFiletype is 0, the only case in which more
                    // than one block is emitted. The first block is never preceded by one, and
                    // union also removes rows repeated across blocks.
                    if (vFiletype == 0)
                        {
                            lcCmdTxt.AppendLine("  union                                                                 ");
                        }
                    lcCmdTxt.AppendLine("   select distinct TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,tblcdslinstform.nserialno,tblcdslinstform.cslipno,TBLCDSLONMARKET.ddateofissue as ddateofissue,TBLCDSLONMARKET.dexecutiondate as dexecutiondate from TBLCDSLCLMAST ,tblcdslinstform ,TBLCDSLONMARKET   ");
                    lcCmdTxt.AppendFormat("  where tblcdslinstform.nfirmnumber= {0} ", vfirmnumber);
                    lcCmdTxt.AppendLine("  and tblcdslinstform.nserialno=TBLCDSLONMARKET.nserialno                       ");
                    lcCmdTxt.AppendLine("  and tblcdslinstform.cslipno=TBLCDSLONMARKET.cslipno                           ");
                    lcCmdTxt.AppendLine("  and TBLCDSLONMARKET.cclientboid=TBLCDSLCLMAST.cclientboid                     ");
                    lcCmdTxt.AppendLine("  and TBLCDSLONMARKET.nfirmnumber=TBLCDSLCLMAST.nfirmnumber                     ");
                    lcCmdTxt.AppendFormat(" {0} ", lcEptemp);
                    }

                if (!string.IsNullOrWhiteSpace(lcOfftemp))
                    {
                    if (vFiletype == 0)
                        {
                        lcCmdTxt.AppendLine("  union                                                                 ");
                        }
                    lcCmdTxt.AppendLine("  select distinct TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,tblcdslinstform.nserialno,tblcdslinstform.cslipno,TBLCDSLOFFMARKET.ddateofissue as ddateofissue,TBLCDSLOFFMARKET.dexecutiondate as dexecutiondate from TBLCDSLCLMAST ,tblcdslinstform ,TBLCDSLOFFMARKET  ");
                    lcCmdTxt.AppendFormat("  where tblcdslinstform.nfirmnumber= {0} ", vfirmnumber);
                    lcCmdTxt.AppendLine("  and tblcdslinstform.nserialno=TBLCDSLOFFMARKET.nserialno                       ");
                    lcCmdTxt.AppendLine("  and tblcdslinstform.cslipno=TBLCDSLOFFMARKET.cslipno                           ");
                    lcCmdTxt.AppendLine("  and TBLCDSLOFFMARKET.cclientboid=TBLCDSLCLMAST.cclientboid                     ");
                    lcCmdTxt.AppendLine("  and TBLCDSLOFFMARKET.nfirmnumber=TBLCDSLCLMAST.nfirmnumber                     ");
                    lcCmdTxt.AppendFormat(" {0} ", lcOfftemp);
                    }

                if (!string.IsNullOrWhiteSpace(lcIDtemp))
                    {
                    if (vFiletype == 0)
                        {
                        lcCmdTxt.AppendLine("  union                                                                  ");
                        }
                    lcCmdTxt.AppendLine("  select distinct  TBLCDSLCLMAST.cclientboid,TBLCDSLCLMAST.cclientname,tblcdslinstform.nserialno,tblcdslinstform.cslipno,TBLCDSLINTERDEPOSITORY.ddateofissue as ddateofissue,TBLCDSLINTERDEPOSITORY.dexecutiondate as dexecutiondate from TBLCDSLCLMAST ,tblcdslinstform ,TBLCDSLINTERDEPOSITORY ");
                    lcCmdTxt.AppendFormat("  where tblcdslinstform.nfirmnumber={0} ", vfirmnumber);
                    lcCmdTxt.AppendLine("  and tblcdslinstform.nserialno=TBLCDSLINTERDEPOSITORY.nserialno                 ");
                    lcCmdTxt.AppendLine("  and tblcdslinstform.cslipno=TBLCDSLINTERDEPOSITORY.cslipno                     ");
                    lcCmdTxt.AppendLine("  and TBLCDSLINTERDEPOSITORY.cclientboid=TBLCDSLCLMAST.cclientboid               ");
                    lcCmdTxt.AppendLine("  and TBLCDSLINTERDEPOSITORY.nfirmnumber=TBLCDSLCLMAST.nfirmnumber               ");
                    lcCmdTxt.AppendFormat(" {0} ", lcIDtemp);
                    }
                lcCmdTxt.AppendLine("  )                                                                      ");
                // The final select maps stored codes to labels. Scan type O, F or R becomes a
                // label and any other code is returned as stored; status and upload flags become Y
                // or not-Y labels.
                lcCmdTxt.AppendLine("  Select   tblcdslinstform.nfirmnumber,tblcdslinstform.nserialno,tblcdslinstform.cslipno,clmast.cclientboid,clmast.cclientname,tblcdslinstform.pscannedimage,  ");
                lcCmdTxt.AppendLine("  case when tblcdslinstform.cstatusflag='Y' then 'Scanned'  else 'Not Scanned' end as cstatusflag,               ");
                lcCmdTxt.AppendLine("  tblcdslinstform.cfilename ,tblcdslinstform.npageno,case when tblcdslinstform.cscantype ='O' then 'Original'            ");
                lcCmdTxt.AppendLine("  when tblcdslinstform.cscantype ='F' then 'Fax Instruction' when tblcdslinstform.cscantype ='R' then 'Rescanned DIS'   else tblcdslinstform.cscantype end as cscantype, ");
                lcCmdTxt.AppendLine("  case when tblcdslinstform.ccdsluploadstatus ='Y' then 'Uploaded' else 'Not Uploaded' end as ccdsluploadstatus,  ");
                // File types 3, 5, 4 and 10 get labels. Any other nfiletype yields null because
                // the case has no else branch.
                lcCmdTxt.AppendLine("  case when tblcdslinstform.nfiletype=3 then 'On Market' when tblcdslinstform.nfiletype=5 then 'Off Market'           ");
                lcCmdTxt.AppendLine("    when tblcdslinstform.nfiletype=4 then 'Interdepository' when tblcdslinstform.nfiletype=10 then 'Early Pay-In' end as cfiletype,  ");
                lcCmdTxt.AppendLine("      tblcdslinstform.nfilesize,                  ");
                // Forms are joined to clmast on serial and slip number. A form matching several
                // clmast rows, for instance with different dates, appears once per match.
                lcCmdTxt.AppendFormat("  clmast.ddateofissue as ddateofissue,clmast.dexecutiondate From tblcdslinstform ,clmast   where tblcdslinstform.nfirmnumber={0} ", vfirmnumber);
                lcCmdTxt.AppendLine("  and tblcdslinstform.nserialno=clmast.nserialno  ");
                lcCmdTxt.AppendLine("  and tblcdslinstform.cslipno=clmast.cslipno      ");
                // On success lcErrorMessage keeps whatever value the caller passed in, and
                // lbReturnError adds nothing.
                return ExecuteDataTable(lcCmdTxt.ToString());
            }
            catch (Exception ex)
            {
                // As in the other methods, the ref message carries the stack trace, and optionally
                // the query text, out to the caller before the exception is rethrown unchanged.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();

                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcCmdTxt.ToString();
                }

                throw;
            }
        }
    
    }
}
