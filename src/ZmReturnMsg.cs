namespace com.jalvanix.zmrunlib.appcom.common.framework;

//The outcome of a call: whether it succeeded, and its message
public class ZmReturnMsg
{
    public bool IsOk { get; private set; }

    public string Msg { get; private set; }

    public static ZmReturnMsg OkMsg(string msg)
    {
        return new ZmReturnMsg { IsOk = true, Msg = msg };
    }

    public static ZmReturnMsg ErrorMsg(string msg)
    {
        return new ZmReturnMsg { IsOk = false, Msg = msg };
    }
}
