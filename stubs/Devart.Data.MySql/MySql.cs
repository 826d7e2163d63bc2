// Stand-in for Devart dotConnect for MySQL (Devart.Data.MySql), which no registry here serves.
// It holds only the members that src/Soap.cs calls and hands the work on to MySqlConnector.
// dotConnect names parameters ":name" in the SQL; MySqlConnector reads "@name".
using System.Data;
using System.Text.RegularExpressions;
using Connector = MySqlConnector;

namespace Devart.Data.MySql
{
    public enum MySqlType
    {
        LongBlob = Connector.MySqlDbType.LongBlob
    }

    /// <summary>
    /// Differs from dotConnect, whose classes derive from the ADO.NET base types; here each one
    /// only wraps a MySqlConnector object.
    /// </summary>
    public class MySqlConnection
    {
        internal readonly Connector.MySqlConnection Inner;

        public MySqlConnection(string connectionString)
        {
            Inner = new Connector.MySqlConnection(connectionString);
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public MySqlCommand CreateCommand()
        {
            return new MySqlCommand(this);
        }
    }

    public class MySqlCommand
    {
        private readonly Connector.MySqlCommand inner;

        internal MySqlCommand(MySqlConnection connection)
        {
            inner = new Connector.MySqlCommand("", connection.Inner);
            Parameters = new MySqlParameterCollection(inner.Parameters);
        }

        public string CommandText { get; set; }

        public MySqlParameterCollection Parameters { get; private set; }

        /// <summary>
        /// Returns a MySqlConnector parameter, where dotConnect returns its own Devart
        /// MySqlParameter type.
        /// </summary>
        public Connector.MySqlParameter CreateParameter()
        {
            return inner.CreateParameter();
        }

        public int ExecuteNonQuery()
        {
            return Prepared().ExecuteNonQuery();
        }

        // Turns ":name" into "@name" for each parameter that the command holds.
        internal Connector.MySqlCommand Prepared()
        {
            string text = CommandText;
            foreach (Connector.MySqlParameter parameter in inner.Parameters)
                text = Regex.Replace(text, ":" + Regex.Escape(parameter.ParameterName) + @"\b", "@" + parameter.ParameterName);
            inner.CommandText = text;
            return inner;
        }
    }

    public class MySqlParameterCollection
    {
        private readonly Connector.MySqlParameterCollection inner;

        internal MySqlParameterCollection(Connector.MySqlParameterCollection inner)
        {
            this.inner = inner;
        }

        public Connector.MySqlParameter Add(Connector.MySqlParameter parameter)
        {
            return inner.Add(parameter);
        }

        public Connector.MySqlParameter Add(string parameterName, MySqlType type, int size)
        {
            return inner.Add(parameterName, (Connector.MySqlDbType)type, size);
        }
    }

    public class MySqlDataAdapter
    {
        public MySqlDataAdapter(string selectCommandText, MySqlConnection connection)
        {
            SelectCommand = connection.CreateCommand();
            SelectCommand.CommandText = selectCommandText;
        }

        public MySqlCommand SelectCommand { get; private set; }

        public int Fill(DataSet dataSet)
        {
            return new Connector.MySqlDataAdapter(SelectCommand.Prepared()).Fill(dataSet);
        }
    }
}
