// Stand-in for IBM's Informix provider: a command runs its SQL on the host's SQLite file, values bound to the ? markers
// in the order they were added.
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace IBM.Data.Informix
{
    /// <summary>
    /// This stub's IfxParameter carries only a value, bound by position, whereas IBM's IfxParameter
    /// also has a name, a type and a direction.
    /// </summary>
    public class IfxParameter
    {
        public object Value { get; set; }
    }

    public class IfxCommand : IDisposable
    {
        internal readonly SqliteCommand SqliteCommand;

        public IfxConnection Connection { get; private set; }

        public List<IfxParameter> Parameters { get; private set; }

        public IfxCommand(string pCommandText, IfxConnection pConnection)
        {
            SqliteCommand = new SqliteCommand(pCommandText, pConnection.SqliteConnection);
            Connection = pConnection;
            Parameters = new List<IfxParameter>();
        }

        internal SqliteCommand Bound()
        {
            SqliteCommand.Parameters.Clear();
            foreach (var oParameter in Parameters)
            {
                SqliteCommand.Parameters.Add(new SqliteParameter { Value = oParameter.Value });
            }
            return SqliteCommand;
        }

        public object ExecuteScalar()
        {
            return Bound().ExecuteScalar();
        }

        public IfxDataReader ExecuteReader(CommandBehavior pBehavior)
        {
            return new IfxDataReader(Bound().ExecuteReader(pBehavior));
        }

        public void Dispose()
        {
            SqliteCommand.Dispose();
        }
    }

    public class IfxDataAdapter
    {
        private readonly IfxCommand _command;

        public IfxDataAdapter(IfxCommand pSelectCommand)
        {
            _command = pSelectCommand;
        }

        public int Fill(DataTable pTable)
        {
            using (var oAdapter = new SqliteDataAdapter(_command.Bound()))
            {
                return oAdapter.Fill(pTable);
            }
        }
    }

    public class IfxDataReader : IDisposable
    {
        private readonly SqliteDataReader _reader;

        internal IfxDataReader(SqliteDataReader pReader)
        {
            _reader = pReader;
        }

        public object this[string pColumnName]
        {
            get { return _reader[pColumnName]; }
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
