// Stand-in for the SqliteDatabase plug-in (SqliteDatabase, DataTable, DataRow): runs the SQL
// through Mono.Data.Sqlite on one connection that stays open.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

public class SqliteDatabase
{
    SqliteConnection connection;

    public SqliteDatabase(string path)
    {
        connection = new SqliteConnection("Data Source=" + path);
        connection.Open();
    }

    /// <summary>
    /// Runs any statement; rows it returns, if any, come back in the table.
    /// </summary>
    public DataTable ExecuteQuery(string query)
    {
        return ExecuteQuery(query, new object[0]);
    }

    /// <summary>
    /// The values are bound to the <c>?</c> placeholders in order.
    /// </summary>
    public DataTable ExecuteQuery(string query, params object[] parameters)
    {
        var table = new DataTable();
        using (var command = CreateCommand(query, parameters))
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var row = new DataRow();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    row[reader.GetName(i)] = ToValue(reader.GetValue(i));
                }
                table.Rows.Add(row);
            }
        }
        return table;
    }

    public void ExecuteNonQuery(string query)
    {
        ExecuteNonQuery(query, new object[0]);
    }

    public void ExecuteNonQuery(string query, params object[] parameters)
    {
        using (var command = CreateCommand(query, parameters))
        {
            command.ExecuteNonQuery();
        }
    }

    SqliteCommand CreateCommand(string query, object[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = query;
        foreach (var value in parameters)
        {
            command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
        }
        return command;
    }

    // INTEGER as int, REAL as double, TEXT as string, NULL as null.
    static object ToValue(object value)
    {
        if (value == DBNull.Value) return null;
        if (value is long || value is int || value is short || value is byte) return Convert.ToInt32(value);
        if (value is double || value is float || value is decimal) return Convert.ToDouble(value);
        return value;
    }
}

public class DataTable
{
    public List<DataRow> Rows = new List<DataRow>();

    public DataRow this[int index]
    {
        get { return Rows[index]; }
    }
}

/// <summary>
/// One row: column name to value.
/// </summary>
public class DataRow : Dictionary<string, object>
{
}
