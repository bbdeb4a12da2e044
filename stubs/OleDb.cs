// Stand-in for the OLE DB classes, which Mono does not implement. It holds only the members
// DataFunction calls and hands the work on to MariaDB through MySqlConnector.
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;

namespace System.Data.OleDb
{
    internal class OleDbConnection : IDisposable
    {
        internal MySqlConnection Connection;
        public OleDbConnection(string connectionString)
        {
            Connection = new MySqlConnection(connectionString);
        }
        public ConnectionState State
        {
            get { return Connection.State; }
        }
        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand { Connection = this };
        }
        public void Open()
        {
            Connection.Open();
        }
        public void Close()
        {
            Connection.Close();
        }
        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    internal class OleDbCommand : IDisposable
    {
        public OleDbConnection Connection;
        public CommandType CommandType;
        public string CommandText;
        public int CommandTimeout;
        public List<OleDbParameter> Parameters = new List<OleDbParameter>();
        public void Dispose()
        {
        }
    }

    internal class OleDbParameter
    {
        public object Value;
        /// <summary>
        /// The name is dropped in this stub, unlike OleDbParameter, which keeps it as
        /// ParameterName.
        /// </summary>
        public OleDbParameter(string name, object value)
        {
            Value = value;
        }
    }

    internal class OleDbDataAdapter : IDisposable
    {
        public OleDbCommand SelectCommand;
        /// <summary>
        /// Calls the stored procedure with the parameters bound by position, as OLE DB binds them.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            // Always runs CommandText as a CALL, whatever CommandType holds, whereas the OLE DB
            // adapter runs a Text command as written.
            string placeholders = string.Join(", ", SelectCommand.Parameters.Select(p => "?"));
            MySqlCommand cmd = new MySqlCommand("CALL " + SelectCommand.CommandText + "(" + placeholders + ")", SelectCommand.Connection.Connection);
            cmd.CommandTimeout = SelectCommand.CommandTimeout;
            foreach (OleDbParameter prm in SelectCommand.Parameters)
            {
                cmd.Parameters.Add(new MySqlParameter { Value = prm.Value });
            }
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
            {
                return adapter.Fill(dataSet);
            }
        }
        public void Dispose()
        {
        }
    }
}
