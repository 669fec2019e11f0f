/*
 * Runs one Oracle stored procedure that returns a client finance summary and the SMS provider
 * settings, and loads both into a new DataSet. The command is built through OraConnection, with
 * the firm, date, branch, family, option and flag inputs bound first and the two output cursors
 * after them. The ref message reports the outcome to the caller: "OK" on success, or an error text
 * just before the exception is rethrown.
 */
using System;
using System.Text;
using System.Data;
using System.Globalization;

namespace TelraVio
{
    /// <summary>
    /// (IDL) MainReport.
    /// </summary>
    public partial class MainReport : TelraVio.ValidateConnection
    {
        /// <summary>
        /// Gets the data for CDSL.
        /// </summary>
        /// <param name="vFirmnumber">The v firmnumber.</param>
        /// <param name="vFromDate">From date.</param>
        /// <param name="vToDate">To date.</param>
        /// <param name="vHoldingDate">Holding date.</param>
        /// <param name="vMarketDate">Market date.</param>
        /// <param name="vFinStartDate">Fin start date.</param>
        /// <param name="vBranch">The v branch.</param>
        /// <param name="vFamily">The v family.</param>
        /// <param name="vOption">The v option.</param>
        /// <param name="vFinancialyear">The v financialyear.</param>
        /// <param name="vIsExcludeNillBalance">if set to <c>true</c> [v is exclude nill balance].</param>
        /// <param name="vIsBranchLogIn">The v is branch log in.</param>
        /// <param name="lcErrorMessage">The lc error message.</param>
        /// <param name="lbReturnError">if set to <c>true</c> [lb return error].</param>
        /// <returns>(IDL)GetData.</returns>
        public DataSet GetData(long vFirmnumber, DateTime vFromDate, DateTime vToDate, DateTime vHoldingDate, DateTime vMarketDate,
            DateTime vFinStartDate, string vBranch, string vFamily, int vOption, string vFinancialyear, bool vIsExcludeNillBalance, string vIsBranchLogIn, ref string lcErrorMessage, bool lbReturnError = false)
        {

            /* Variable declaration */

            StringBuilder lcSb = new StringBuilder();

            // Names given to the DataSet tables, matched to the output cursors in the order those
            // cursors are added.
            string[] lsTableName = null;
            DataSet lds = null;
            System.Data.Common.DbCommand ldbcCommand = null;

            try
            {
                // A fresh DataSet per call, so results never mix between calls.
                lds = new DataSet();
                ldbcCommand = (System.Data.Common.DbCommand)OraConnection.GetStoredProcCommand("dpcdsl.pk_data.sp_getdataforclfinsummary");

                /* Adding the value to the parameter */
                OraConnection.AddInParameter(ldbcCommand, "infirmnumber", DbType.Int64, vFirmnumber);
                // Dates go to the procedure as day/month/year text, not as date values; the
                // invariant culture keeps the separator a slash.
                OraConnection.AddInParameter(ldbcCommand, "icfromdate", DbType.String, vFromDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                OraConnection.AddInParameter(ldbcCommand, "ictodate", DbType.String, vToDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                OraConnection.AddInParameter(ldbcCommand, "icholddate", DbType.String, vHoldingDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                OraConnection.AddInParameter(ldbcCommand, "icmarketdate", DbType.String, vMarketDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                OraConnection.AddInParameter(ldbcCommand, "icfinstartdate ", DbType.String, vFinStartDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));

                // A null, empty or whitespace branch or family is sent as a single space, so the
                // procedure always receives a non-empty string.
                OraConnection.AddInParameter(ldbcCommand, "icbranch", DbType.String, String.IsNullOrWhiteSpace(vBranch) ? " " : vBranch);
                OraConnection.AddInParameter(ldbcCommand, "icfamily", DbType.String, String.IsNullOrWhiteSpace(vFamily) ? " " : vFamily);
                OraConnection.AddInParameter(ldbcCommand, "inoption", DbType.Int16, vOption);

                OraConnection.AddInParameter(ldbcCommand, "icfinancialyear", DbType.String, vFinancialyear);
                // The flag is sent as the text "Y" or "N".
                OraConnection.AddInParameter(ldbcCommand, "icisexcludenillbalance", DbType.String, vIsExcludeNillBalance ? "Y" : "N");
                OraConnection.AddInParameter(ldbcCommand, "icbranchlogin", DbType.String, vIsBranchLogIn);

                // Cursor order matters: the first cursor fills TblClFinance and the second fills
                // TBLCDSLSMSPROVIDER, following the order of lsTableName.
                DALDatabase.AddCursor(ldbcCommand, "cur_out_first_table");
                DALDatabase.AddCursor(ldbcCommand, "cur_out_sms_provider");

                /* Update the table name to Dataset reference */
                lsTableName = new string[] { "TblClFinance", "TBLCDSLSMSPROVIDER" };
                OraConnection.LoadDataSet(ldbcCommand, lds, lsTableName);

                // Set only once LoadDataSet has returned without throwing.
                lcErrorMessage = "OK";
                /* Return the Message to  */
                if (lbReturnError)
                {
                    // With lbReturnError, the text held in lcSb is appended after "OK ".
                    lcErrorMessage = "OK " + lcSb.ToString();
                }

                return lds;
            }
            catch (Exception ex)
            {
                // The stack trace, not the exception message, is stored before the rethrow, so the
                // caller sees this text only if it catches the exception.
                lcErrorMessage = "Error : " + ex.StackTrace.ToString();
                if (lbReturnError)
                {
                    lcErrorMessage = lcErrorMessage + Environment.NewLine + "Query : " + lcSb.ToString();
                }

                // A bare throw keeps the original stack trace, and no DataSet is returned.
                throw;
            }

        }

    
    }

}
