/*
 * Declares lcQueryList, the pair of SQL text and result table name that query builders hand to
 * ExecuteQueryUsingThread.
 */
using System.Security.Cryptography.X509Certificates;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Ionic.Zip;
using System.Net.Http;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.IO.Compression;

namespace TelraVio
{
    public partial class MainReport : ValidateConnection
    {
        /// <summary>
        /// A value type, so each list entry holds its own copy of both fields.
        /// </summary>
        struct lcQueryList
        {
            public string lcQuery;
            public string lcTableName;
        }

        
    }
}
