/*
 * Integration tests that build a provider from a config and run what it produces against a live
 * PostgreSQL database. Each test creates or recreates its own tables, then checks the connection
 * test, parameter binding in both directions, paged selects, table and view listing, and generated
 * SQL fragments.
 */
using System;
using System.Data;
using System.Linq;
using com.jalvanix.zmrunlib.appcom.common.framework;
using Xunit;

namespace com.jalvanix.zmrunlib.appcom.common.db.tests;

//Runs against the local PostgreSQL that .ci/run prepares
public class PgSqlProviderTests
{
    /// <summary>
    /// No port is set here, so these tests rely on the provider connecting without one.
    /// </summary>
    private static BaseProvider Provider()
    {
        var config = new ZmHash();
        config.Add("hostname", "localhost");
        config.Add("database", "backendtest");
        config.Add("username", "postgres");
        config.Add("password", "postgres");
        return PgSqlProvider.CreateByConfig(config);
    }

    /// <summary>
    /// Runs raw SQL without ProcessCommandText, so it must not use ?name markers; the connection is
    /// disposed after the scalar is read.
    /// </summary>
    private static object Scalar(BaseProvider provider, string sql)
    {
        using var connection = provider.GetConnection();
        var cmd = provider.CreateCommand(connection);
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }

    private static int[] Fill(BaseProvider provider, string sql)
    {
        using var connection = provider.GetConnection();
        var cmd = provider.CreateCommand(connection);
        cmd.CommandText = sql;
        var table = new DataTable();
        provider.CreateDbDataAdapter(cmd).Fill(table);
        // The cast to int requires the first column to be a 32-bit integer, as generate_series(1,
        // 10) yields.
        return table.Rows.Cast<DataRow>().Select(row => (int)row[0]).ToArray();
    }

    [Fact]
    public void TestListsTablesOrReturnsError()
    {
        Scalar(Provider(), "create table if not exists test_probe (id int)");
        var ok = PgSqlProvider.Test("localhost", "backendtest", 5432, "postgres", "postgres");
        Assert.True(ok.IsOk, ok.Msg);
        Assert.StartsWith("测试成功！获取到所有表为：", ok.Msg);
        Assert.Contains("test_probe", ok.Msg);
        // A wrong password and an unreachable port both come back as IsOk false rather than as an
        // exception.
        Assert.False(PgSqlProvider.Test("localhost", "backendtest", 5432, "postgres", "wrong").IsOk);
        Assert.False(PgSqlProvider.Test("localhost", "backendtest", 1, "postgres", "postgres").IsOk);
    }

    [Fact]
    public void ParametersInsertSelectAndOutput()
    {
        var p = Provider();
        Scalar(p, "drop table if exists test_params; create table test_params (id serial, i int, b bigint, s varchar, n float8, d timestamp, l bytea, m numeric, e varchar, o boolean)");
        using var connection = p.GetConnection();
        var cmd = p.CreateCommand(connection);
        cmd.CommandText = p.ProcessCommandText("insert into test_params (i, b, s, n, d, l, m, e, o) values (?i, ?b, ?s, ?n, ?d, ?l, ?m, ?e, ?o)" + p.SqlGetInsertIncreaseId());
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "i", DataType = "INT" }, 7);
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "b", DataType = "BIGINT" }, 9000000000L);
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "s", DataType = "VARCHAR", LenSize = 8000 }, "text");
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "n", DataType = "NUMERIC" }, 1.5);
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "d", DataType = "DATETIME" }, new DateTime(2026, 12, 13, 10, 30, 0));
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "l", DataType = "LOB" }, new byte[] { 1, 2 });
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "m", DataType = "DECIMAL" }, 3.125m);
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "o", DataType = "BOOL" }, true);
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "e", DataType = "VARCHAR", LenSize = 10 }, null);
        // Parameters are found under @ plus the name; LenSize 8000 must give size -1, and the null
        // value with LenSize 10 a size of 0.
        Assert.Equal(-1, cmd.Parameters["@s"].Size);
        Assert.Equal(0, cmd.Parameters["@e"].Size);
        // Appending SqlGetInsertIncreaseId makes ExecuteScalar return the new id, and the table
        // was just recreated, so it is 1.
        Assert.Equal(1L, cmd.ExecuteScalar());

        cmd = p.CreateCommand(connection);
        cmd.CommandText = p.ProcessCommandText("select i, b, s, n, d, l, m, e, o from test_params where id = ?id");
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "id", DataType = "LONG" }, 1L);
        using (var reader = cmd.ExecuteReader())
        {
            Assert.True(reader.Read());
            // Each column must round-trip to its .NET type, and the null e reads back as
            // DBNull.Value.
            Assert.Equal(new object[] { 7, 9000000000L, "text", 1.5, new DateTime(2026, 12, 13, 10, 30, 0), new byte[] { 1, 2 }, 3.125m, DBNull.Value, true },
                Enumerable.Range(0, 9).Select(reader.GetValue).ToArray());
        }

        cmd = p.CreateCommand(connection);
        cmd.CommandText = p.ProcessCommandText("select ?i * 2 as r");
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "i", DataType = "INT" }, 21);
        // The output parameter takes its value from the result column named r, so with 21 it must
        // hold 42.
        p.AddCmdParam(cmd, new ZmSqlParam { ParamName = "r", DataType = "INT", InOutType = ParameterDirection.Output }, null);
        cmd.ExecuteNonQuery();
        Assert.Equal(42, cmd.Parameters["@r"].Value);
    }

    [Fact]
    public void SelectPagesFillDataTable()
    {
        var p = Provider();
        Scalar(p, "drop table if exists test_pages; create table test_pages as select generate_series(1, 10) as n");
        // Rows 2 to 10 pass n > 1, and skipping 3 leaves 5, 6 and 7 for a count of 3.
        Assert.Equal(new[] { 5, 6, 7 }, Fill(p, p.SqlSelectStartLimit(3, 3, "test_pages", "n > 1", "n", "n")));
        // Count 0 means no limit: skipping 8 of 1 to 10 leaves 9 and 10.
        Assert.Equal(new[] { 9, 10 }, Fill(p, p.SqlSelectStartLimit(8, 0, "test_pages", null, "n", "n")));
        // An empty where string is accepted, and top 2 by n descending gives 10 and 9.
        Assert.Equal(new[] { 10, 9 }, Fill(p, p.SqlSelectTop(2, "test_pages", "", "n desc", "n")));
    }

    [Fact]
    public void ListsOwnTablesAndViewsOnly()
    {
        var p = Provider();
        Scalar(p, "create table if not exists test_listed (id int); create or replace view test_listed_view as select id from test_listed");
        var tables = p.GetAllTables();
        Assert.Contains("test_listed", tables);
        Assert.DoesNotContain("test_listed_view", tables);
        // Views and names starting with pg or sql_ must be absent from the table list.
        Assert.DoesNotContain(tables, name => name.StartsWith("pg") || name.StartsWith("sql_"));
        Assert.Contains("test_listed_view", p.GetAllViews());
    }

    [Fact]
    public void SqlTextRunsOnServer()
    {
        var p = Provider();
        Assert.Equal("ab", Scalar(p, "select" + p.SqlConcat("'a'", "'b'")));
        Assert.Equal("x", Scalar(p, "select" + p.SqlIsNull("null", "'x'")));
        Assert.Equal("he", Scalar(p, "select" + p.SqlCastVarchar("'hello'", 2)));
        // Quoting keeps the space and the upper case, so the quoted name matches the aliased
        // column.
        Assert.Equal(1, Scalar(p, "select " + p.QuoteName("Mixed Name") + " from (select 1 as " + p.QuoteName("Mixed Name") + ") t"));
    }
}
