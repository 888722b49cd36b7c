/*
 * Prints the provider's connection test, builds a provider from a name-value config, then on one
 * connection makes sure a words table exists, inserts each command-line argument as a
 * parameterised row and prints the newest five rows. The tables and views are listed only after
 * that connection is disposed.
 */
using System;
using System.Data;
using com.jalvanix.zmrunlib.appcom.common.db;
using com.jalvanix.zmrunlib.appcom.common.framework;

//Stores the words given on the command line in the local PostgreSQL and reads the newest back
Console.WriteLine(PgSqlProvider.Test("localhost", "backendtest", 5432, "postgres", "postgres").Msg);

var config = new ZmHash();
config.Add("hostname", "localhost");
config.Add("database", "backendtest");
config.Add("port", 5432);
config.Add("username", "postgres");
config.Add("password", "postgres");
var provider = PgSqlProvider.CreateByConfig(config);

using (var connection = provider.GetConnection())
{
    var cmd = provider.CreateCommand(connection);
    cmd.CommandText = "create table if not exists example_words (id serial, word varchar(50), note varchar(50))";
    cmd.ExecuteNonQuery();
    foreach (var word in args)
    {
        // A fresh command for each word, so every insert holds only its own two parameters.
        cmd = provider.CreateCommand(connection);
        cmd.CommandText = provider.ProcessCommandText("insert into example_words (word, note) values (?word, ?note)");
        provider.AddCmdParam(cmd, new ZmSqlParam { ParamName = "word", LenSize = 50 }, word);
        provider.AddCmdParam(cmd, new ZmSqlParam { ParamName = "note", LenSize = 50 }, null);
        cmd.ExecuteNonQuery();
    }

    cmd = provider.CreateCommand(connection);
    // Start 0, count 5, ordered by id descending gives the five newest rows, and a null note comes
    // back as the text (null).
    cmd.CommandText = provider.SqlSelectStartLimit(0, 5, "example_words", null, "id desc", "id", "word", provider.SqlIsNull("note", "'(null)'"));
    var table = new DataTable();
    provider.CreateDbDataAdapter(cmd).Fill(table);
    foreach (DataRow row in table.Rows)
    {
        Console.WriteLine(string.Join(" ", row.ItemArray));
    }
}

Console.WriteLine("tables: " + provider.GetAllTables().Join(","));
Console.WriteLine("views: " + provider.GetAllViews().Join(","));
