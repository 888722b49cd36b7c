using System;
using System.Data;
using System.Data.Common;

namespace com.jalvanix.zmrunlib.appcom.common.db;

//A database connection that is opened by the first command and closed by its caller
public class ZmConnection : IDisposable
{
    private readonly DbConnection connection;

    public ZmConnection(DbConnection connection)
    {
        this.connection = connection;
    }

    public void InitCommand(DbCommand cmd)
    {
        if (this.connection.State != ConnectionState.Open)
        {
            this.connection.Open();
        }

        cmd.Connection = this.connection;
    }

    public void Dispose()
    {
        this.connection.Dispose();
    }
}
