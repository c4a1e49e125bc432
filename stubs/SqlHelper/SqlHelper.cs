// Stand-in for SqlHelper of the data access block (SQL Server), which no package serves and
// whose server can't run here. Hands on to MariaDB through MySqlConnector. Host names ending in
// ".db.example", which the code fixes, are pointed at the host that the DB_HOST environment
// variable names (default: 127.0.0.1, this machine).
using System;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

public class SqlHelper
{
    private static MySqlConnection Open(string connectionString)
    {
        MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(connectionString);
        if (builder.Server.EndsWith(".db.example", StringComparison.OrdinalIgnoreCase))
            builder.Server = Environment.GetEnvironmentVariable("DB_HOST") ?? "127.0.0.1";
        MySqlConnection connection = new MySqlConnection(builder.ConnectionString);
        connection.Open();
        return connection;
    }

    public static DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
    {
        using (MySqlConnection connection = Open(connectionString))
        using (MySqlCommand command = new MySqlCommand(spName, connection))
        {
            command.CommandType = CommandType.StoredProcedure;
            MySqlCommandBuilder.DeriveParameters(command);
            for (int i = 0; i < parameterValues.Length; i++)
                command.Parameters[i].Value = parameterValues[i];
            DataSet dataSet = new DataSet();
            new MySqlDataAdapter(command).Fill(dataSet);
            return dataSet;
        }
    }

    public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
    {
        // T-SQL's "IF NOT EXISTS (...) INSERT ...;" becomes MariaDB's "IF ... THEN ...; END IF;".
        commandText = Regex.Replace(commandText, @"(IF NOT EXISTS \(.*?\)\s*)(INSERT [^;]*;)", "$1THEN $2 END IF;");
        using (MySqlConnection connection = Open(connectionString))
        using (MySqlCommand command = new MySqlCommand(commandText, connection))
        {
            command.CommandType = commandType;
            return command.ExecuteNonQuery();
        }
    }
}
