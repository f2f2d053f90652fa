using System;
using System.Data;
using Calranex.Utility;
using IBM.Data.Informix;

namespace Calranex.Unity.Connection
{
    /// <summary>
    /// Outcome of a query: whether it ran, and what failed when it did not.
    /// </summary>
    public class FetchResult
    {
        public bool Successful { get; private set; }

        private readonly string _errorText;

        internal FetchResult(bool pSuccessful, string pErrorText)
        {
            Successful = pSuccessful;
            _errorText = pErrorText;
        }

        public override string ToString()
        {
            return Successful ? "Successful" : "Failed: " + _errorText;
        }
    }

    /// <summary>
    /// Runs SQL against one server's database, with the values bound to the ? markers in order. Each call opens its
    /// own connection, so calls from different threads do not share one.
    /// </summary>
    public class DatabaseFunctions
    {
        private readonly string _connectionString;

        public DatabaseFunctions(string pConnectionString)
        {
            _connectionString = pConnectionString;
        }

        private IfxCommand OpenCommand(string pSql, object[] pValues)
        {
            var oConnection = new IfxConnection(_connectionString);
            try
            {
                oConnection.Open();
            }
            catch
            {
                oConnection.Dispose();
                throw;
            }

            var oCommand = new IfxCommand(pSql, oConnection);
            foreach (var oValue in pValues)
            {
                oCommand.Parameters.Add(new IfxParameter { Value = oValue });
            }
            return oCommand;
        }

        /// <summary>
        /// When pLogErrors is true a failure is logged here; otherwise the caller logs the result it gets back.
        /// </summary>
        private FetchResult Failure(string pSql, Exception pException, bool pLogErrors)
        {
            var oResult = new FetchResult(false, string.Format("query [{0}] failed: {1}", pSql, pException.Message));
            if (pLogErrors)
            {
                Logger.Log("(error) " + oResult, true, true, false, false, false, false, false);
            }
            return oResult;
        }

        public FetchResult FillDataTableBlocking(string pSql, out DataTable pDataTable, bool pLogErrors, params object[] pValues)
        {
            pDataTable = null;
            try
            {
                using (var oCommand = OpenCommand(pSql, pValues))
                using (var oConnection = oCommand.Connection)
                {
                    var oTable = new DataTable();
                    new IfxDataAdapter(oCommand).Fill(oTable);
                    pDataTable = oTable;
                }
                return new FetchResult(true, "");
            }
            catch (Exception oEx)
            {
                return Failure(pSql, oEx, pLogErrors);
            }
        }

        /// <summary>
        /// The reader holds the connection open until it is disposed.
        /// </summary>
        public FetchResult FillDataReader(string pSql, out IfxDataReader pDataReader, bool pLogErrors, params object[] pValues)
        {
            pDataReader = null;
            IfxCommand oCommand = null;
            try
            {
                oCommand = OpenCommand(pSql, pValues);
                pDataReader = oCommand.ExecuteReader(CommandBehavior.CloseConnection);
                return new FetchResult(true, "");
            }
            catch (Exception oEx)
            {
                if (oCommand != null)
                {
                    oCommand.Connection.Dispose();
                }
                return Failure(pSql, oEx, pLogErrors);
            }
        }

        /// <summary>
        /// The first column of the first row as text, or pDefaultValue when the query fails or returns no row.
        /// </summary>
        public string GetSingleValueFromQuery(string pSql, bool pLogErrors, string pDefaultValue, params object[] pValues)
        {
            try
            {
                using (var oCommand = OpenCommand(pSql, pValues))
                using (var oConnection = oCommand.Connection)
                {
                    var oValue = oCommand.ExecuteScalar();
                    return oValue == null || oValue is DBNull ? pDefaultValue : oValue.ToString();
                }
            }
            catch (Exception oEx)
            {
                Failure(pSql, oEx, pLogErrors);
                return pDefaultValue;
            }
        }

        /// <summary>
        /// The count a SELECT COUNT(*) query returns, or -1 when it fails (the failure is logged).
        /// </summary>
        public int GetCount(string pSql, params object[] pValues)
        {
            return GetSingleValueFromQuery(pSql, true, "-1", pValues).ToInt();
        }
    }
}
