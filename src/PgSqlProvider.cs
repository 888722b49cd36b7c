/*
 * Adapts the generic provider base to PostgreSQL through Npgsql. It builds connection strings from
 * a config hash, creates connections, commands and data adapters, and maps the framework's
 * data-type names to NpgsqlDbType when adding parameters. It also emits PostgreSQL-flavoured SQL
 * fragments: double-quoted names, CONCAT, coalesce, LIMIT/OFFSET and lastval. ProcessCommandText
 * rewrites "?" to "@", the same tag GetParameterTag supplies for parameter names in AddCmdParam,
 * so the two must stay in step.
 */
using System;
using System.Data.Common;
using com.jalvanix.zmrunlib.appcom.common.framework;
using com.jalvanix.zmrunlib.appcom.common.util;
using Npgsql;
using NpgsqlTypes;

namespace com.jalvanix.zmrunlib.appcom.common.db;

//PgSql Provider
public class PgSqlProvider : BaseProvider
{

    public   PgSqlProvider()
    {
    }

    public   PgSqlProvider(string constr)
    {
	    // Kept as given; GetConnection hands this exact string to every new NpgsqlConnection.
	    this.ConnectionString = constr;
    }

    public override ZmConnection GetConnection()
    {
        // Each call wraps a fresh NpgsqlConnection, which is not opened here.
        return new ZmConnection(new NpgsqlConnection(this.ConnectionString));
    }


    public static BaseProvider CreateProvider()
    {
        return new PgSqlProvider();
    }

    public static BaseProvider CreateByConfig(ZmHash connectionConfig)
    {
        var host = connectionConfig.GetStringValue("hostname");
        var database = connectionConfig.GetStringValue("database");
        var userName = connectionConfig.GetStringValue("username");
        var password = connectionConfig.GetStringValue("password");
        // Values are inserted verbatim, so host "db1" and port "5432" give
        // "Host=db1;Port=5432;Database=...", and the keys read here must match the ones Test
        // writes.
        var constr = "Host=" + host + ";Port=" + connectionConfig.GetStringValue("port") + ";Database=" + database + ";Username=" + userName + ";Password=" + password;
        return new PgSqlProvider(constr);
    }

    public static ZmReturnMsg Test(string hostname, string database, int port, string userName, string password)
    {
        var connectionConfig = new ZmHash();
        connectionConfig.Add("hostname", hostname);
        connectionConfig.Add("database", database);
        // Stored as an int but read back by CreateByConfig through GetStringValue.
        connectionConfig.Add("port", port);
        connectionConfig.Add("username", userName);
        connectionConfig.Add("password", password);
        var provider = CreateByConfig(connectionConfig);

        try
        {
            // The table query doubles as the connectivity check, and any exception it raises is
            // returned as an error message instead of propagating.
            var tables = provider.GetAllTables().Join(",");
            return ZmReturnMsg.OkMsg("测试成功！获取到所有表为：" + tables);
        }
        catch (Exception e)
        {
            return ZmReturnMsg.ErrorMsg(e.Message);
        }
    }

    public override void AddCmdParam(DbCommand cmd, ZmSqlParam parm, object val)
    {
        var sqlcmd = cmd as NpgsqlCommand;
        var pgtype = this.GetSqlType(parm.DataType);
        // A Varchar parameter with LenSize 8000 or more is added with size -1, while 7999 or any
        // other type is added with no size.
        if (pgtype == NpgsqlDbType.Varchar && parm.LenSize >= 8000)
        {
            sqlcmd.Parameters.Add(this.GetParameterTag() + parm.ParamName, pgtype, -1);
        }
        else
        {
            sqlcmd.Parameters.Add(this.GetParameterTag() + parm.ParamName, pgtype);
        }

        // ADO.NET sends SQL NULL only for DBNull.Value, so a C# null is converted first.
        sqlcmd.Parameters[this.GetParameterTag() + parm.ParamName].Value = val == null ? DBNull.Value : val;

        //输出型处理
        if (parm.isInOutTypeOut())
        {
            // Only output-type parameters get a direction set; all others keep the default Input.
            sqlcmd.Parameters[this.GetParameterTag() + parm.ParamName].Direction =
                parm.getParameterDirection();
        }
    }

    /// <summary>
    /// Any name not listed, null included, falls to Varchar; note that NUMERIC maps to Double while
    /// DECIMAL maps to Numeric.
    /// </summary>
    private NpgsqlDbType GetSqlType(string datatype)
    {
        switch (datatype)
        {
            case "LOB":
                return NpgsqlDbType.Bytea;
            case "DATETIME":
                return NpgsqlDbType.Timestamp;
            case "DATE":
                return NpgsqlDbType.Date;
            case "NUMERIC":
                return NpgsqlDbType.Double;
            case "INT":
                return NpgsqlDbType.Integer;
            case "LONG":
            case "BIGINT":
                return NpgsqlDbType.Bigint;
            case "DECIMAL":
                return NpgsqlDbType.Numeric;
            case "BOOL":
            case "BOOLEAN":
                return NpgsqlDbType.Boolean;
            default:
                return NpgsqlDbType.Varchar;
        }
    }

    public override DbDataAdapter CreateDbDataAdapter(DbCommand cmd)
    {
        return new NpgsqlDataAdapter(cmd as NpgsqlCommand);
    }

    public override DbCommand CreateCommand(ZmConnection connection)
    {
        var cmd = new NpgsqlCommand();
        connection.InitCommand(cmd);
        return cmd;
    }

    public override string SqlGetInsertIncreaseId()
    {
        // Meant to be appended after an INSERT; lastval() returns the last sequence value produced
        // in this session.
        return ";select lastval();";
    }

    public override char GetParameterTag()
    {
        return '@';
    }

    public override string QuoteName(string Name)
    {
        // Double quotes make the name case-sensitive in PostgreSQL.
        return "\"" + Name + "\"";
    }

    public override string SqlCastVarchar(string field, int len)
    {
        return "  cast(" + field + " as varchar(" + len + "))  ";
    }

    public override string SqlConcat(params string[] fields)
    {
        return " CONCAT(" + string.Join(",", fields) + ") ";
    }

    public override string SqlIsNull(string field, string nullValue)
    {
        return " coalesce(" + field + "," + nullValue + ") ";
    }

    public override string SqlSelectTop(int top, string Tables, string wheres, string orderbys, params string[] fields)
    {
        // A top value becomes a LIMIT with start 0, so no OFFSET is emitted.
        return this.SqlSelectStartLimit(0, top, Tables, wheres, orderbys, fields);
    }

    public override string SqlSelectStartLimit(int start, int count, string Tables, string wheres, string orderbys,
        params string[] fields)
    {
        // For start 20 and count 10 this ends "... LIMIT 10 OFFSET 20"; a count of 0 or less omits
        // LIMIT, and a start of 0 or less omits OFFSET.
        var sb = "select " ;
        sb += string.Join(",", fields);
        sb += " from " + Tables;
        if (!string.IsNullOrEmpty(wheres))
            sb += " where " + wheres;
        if (!string.IsNullOrEmpty(orderbys))
            sb += " order by  " + orderbys;
        if (count > 0)
        {
            sb += " LIMIT " + count;
        }

        if (start > 0)
        {
            sb += " OFFSET " + start;
        }

        return sb;
    }


    public override string ProcessCommandText(string sql)
    {
        if (!StringUtil.IsNullOrEmpty(sql)
            && StringUtil.Contains(sql, "?"))
        {
            // Every "?" in the text becomes "@", wherever it appears.
            return StringUtil.Replace(sql, "?", "@");
        }
        else
        {
            return sql;
        }
    }

    public override string getProviderName()
    {
        return "PgSql";
    }

    public override ZmStringList GetAllTables()
    {
        // In LIKE the underscore is a single-character wildcard, so 'sql_%' excludes any name of
        // "sql" plus at least one more character, in every schema.
        return this.ExecFirstColumn(" SELECT tablename FROM pg_tables WHERE tablename NOT LIKE 'pg%' AND tablename NOT LIKE 'sql_%' ");
    }

    public override ZmStringList GetAllViews()
    {
        // Unlike GetAllTables, this filters by schema, returning only views in public.
        return this.ExecFirstColumn(" SELECT  viewname  FROM  pg_views  WHERE   schemaname ='public' ");
    }
}
