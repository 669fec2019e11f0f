// Stand-in for the Oracle Database server, which is not on these machines and is not rebuilt here.
// It is a plain ADO.NET provider (factory, connection, command, parameters, data adapter) that a caller
// registers under its own invariant name, "OracleStandIn", and that a connectionStrings entry selects by
// providerName in place of Oracle.ManagedDataAccess.Client. It runs no SQL. It keeps every command it
// receives, in order and safely across threads, and answers:
// - a query text with a copy of the table that its caller set for a fragment the text contains
//   (the first such fragment, in the order they were set; case is ignored), else with an empty result;
// - a stored procedure with one empty result per output parameter (output cursor);
// - and any command whose text contains a fragment that its caller set to fail, with a StandInException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace OracleStandIn
{
    /// <summary>One command as it reached the stand-in.</summary>
    public sealed class ReceivedCommand
    {
        public CommandType CommandType { get; init; }
        public string CommandText { get; init; }
        public IReadOnlyList<KeyValuePair<string, object>> Parameters { get; init; }
    }

    /// <summary>The error the stand-in raises for a fragment set to fail, as a database error would be.</summary>
    public sealed class StandInException : DbException
    {
        public StandInException(string message) : base(message)
        {
        }
    }

    /// <summary>The stand-in's answers and the log of the commands it received.</summary>
    public static class StandInServer
    {
        public const string InvariantName = "OracleStandIn";

        private static readonly object Gate = new object();
        private static readonly List<KeyValuePair<string, DataTable>> Answers = new List<KeyValuePair<string, DataTable>>();
        private static readonly List<KeyValuePair<string, string>> Failures = new List<KeyValuePair<string, string>>();
        private static readonly List<ReceivedCommand> Received = new List<ReceivedCommand>();

        /// <summary>Registers the provider with ADO.NET under <see cref="InvariantName"/>.</summary>
        public static void Register()
        {
            DbProviderFactories.RegisterFactory(InvariantName, StandInFactory.Instance);
        }

        /// <summary>Answers every query text that contains the fragment with a copy of the table.</summary>
        public static void Answer(string fragment, DataTable table)
        {
            lock (Gate) Answers.Add(new KeyValuePair<string, DataTable>(fragment, table.Copy()));
        }

        /// <summary>Fails every command whose text contains the fragment, with the message given.</summary>
        public static void Fail(string fragment, string message)
        {
            lock (Gate) Failures.Add(new KeyValuePair<string, string>(fragment, message));
        }

        /// <summary>The commands received so far, in order.</summary>
        public static IReadOnlyList<ReceivedCommand> Commands
        {
            get { lock (Gate) return Received.ToList(); }
        }

        /// <summary>Forgets every answer, failure and received command.</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                Answers.Clear();
                Failures.Clear();
                Received.Clear();
            }
        }

        internal static DataSet Run(StandInCommand command)
        {
            string text = command.CommandText ?? string.Empty;
            DataSet result = new DataSet();
            lock (Gate)
            {
                Received.Add(new ReceivedCommand
                {
                    CommandType = command.CommandType,
                    CommandText = text,
                    Parameters = command.Parameters.Cast<DbParameter>()
                        .Select(p => new KeyValuePair<string, object>(p.ParameterName, p.Value)).ToList(),
                });
                foreach (KeyValuePair<string, string> failure in Failures)
                {
                    if (text.Contains(failure.Key, StringComparison.OrdinalIgnoreCase)) throw new StandInException(failure.Value);
                }
                if (command.CommandType == CommandType.StoredProcedure)
                {
                    foreach (DbParameter parameter in command.Parameters)
                    {
                        if (parameter.Direction != ParameterDirection.Input)
                        {
                            DataTable cursor = new DataTable(parameter.ParameterName);
                            cursor.Columns.Add(parameter.ParameterName);
                            result.Tables.Add(cursor);
                        }
                    }
                    return result;
                }
                foreach (KeyValuePair<string, DataTable> answer in Answers)
                {
                    if (text.Contains(answer.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Tables.Add(answer.Value.Copy());
                        return result;
                    }
                }
            }
            result.Tables.Add(new DataTable("Table"));
            return result;
        }
    }

    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() => new StandInConnection();
        public override DbCommand CreateCommand() => new StandInCommand();
        public override DbParameter CreateParameter() => new StandInParameter();
        public override DbDataAdapter CreateDataAdapter() => new StandInDataAdapter();
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    public sealed class StandInConnection : DbConnection
    {
        private ConnectionState state = ConnectionState.Closed;

        public override string ConnectionString { get; set; } = string.Empty;
        public override string Database => "standin";
        public override string DataSource => "standin";
        public override string ServerVersion => "0";
        public override ConnectionState State => state;

        public override void Open() => state = ConnectionState.Open;
        public override void Close() => state = ConnectionState.Closed;
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };
    }

    public sealed class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new StandInParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            if (DbConnection == null || DbConnection.State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            return StandInServer.Run(this).CreateDataReader();
        }

        public override int ExecuteNonQuery()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default)) return 0;
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }
    }

    public sealed class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType() => DbType = DbType.String;
    }

    public sealed class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => items;

        public override int Add(object value)
        {
            items.Add((DbParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }
}
