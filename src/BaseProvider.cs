/*
 * Declares what a database provider supplies: connections, commands, parameters, data adapters,
 * and provider-specific SQL fragments for paging, null replacement, concatenation, casts and
 * quoting. ExecFirstColumn is the one shared routine, and it is built only from the abstract
 * members, so it works for any subclass that implements them.
 */
using System.Data.Common;
using com.jalvanix.zmrunlib.appcom.common.framework;

namespace com.jalvanix.zmrunlib.appcom.common.db;

//Base of every database provider
public abstract class BaseProvider
{
    public string ConnectionString { get; set; }

    public abstract ZmConnection GetConnection();

    public abstract void AddCmdParam(DbCommand cmd, ZmSqlParam parm, object val);

    public abstract DbDataAdapter CreateDbDataAdapter(DbCommand cmd);

    public abstract DbCommand CreateCommand(ZmConnection connection);

    public abstract string SqlGetInsertIncreaseId();

    public abstract char GetParameterTag();

    public abstract string QuoteName(string Name);

    public abstract string SqlCastVarchar(string field, int len);

    public abstract string SqlConcat(params string[] fields);

    public abstract string SqlIsNull(string field, string nullValue);

    public abstract string SqlSelectTop(int top, string Tables, string wheres, string orderbys, params string[] fields);

    public abstract string SqlSelectStartLimit(int start, int count, string Tables, string wheres, string orderbys,
        params string[] fields);

    public abstract string ProcessCommandText(string sql);

    public abstract string getProviderName();

    public abstract ZmStringList GetAllTables();

    public abstract ZmStringList GetAllViews();

    //Runs the sql and returns the first column of every row
    public ZmStringList ExecFirstColumn(string sql)
    {
        var list = new ZmStringList();
        // Opens its own connection and disposes it on return, so callers pass only the SQL.
        using (var connection = this.GetConnection())
        {
            var cmd = this.CreateCommand(connection);
            // The SQL goes through ProcessCommandText like any other command text, though no
            // parameters are added here.
            cmd.CommandText = this.ProcessCommandText(sql);
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A database null stays null in the list rather than becoming empty text, and
                    // an empty result gives an empty list.
                    list.Add(reader.IsDBNull(0) ? null : reader.GetValue(0).ToString());
                }
            }
        }

        return list;
    }
}
