/*
 * Describes one SQL parameter by name, type text, length and direction, which defaults to Input.
 */
using System.Data;

namespace com.jalvanix.zmrunlib.appcom.common.db;

//A declared sql parameter
public class ZmSqlParam
{
    public string ParamName { get; set; }

    public string DataType { get; set; }

    public int LenSize { get; set; }

    public ParameterDirection InOutType { get; set; } = ParameterDirection.Input;

    public bool isInOutTypeOut()
    {
        // True for Output and InputOutput; ReturnValue counts as false.
        return this.InOutType == ParameterDirection.Output || this.InOutType == ParameterDirection.InputOutput;
    }

    public ParameterDirection getParameterDirection()
    {
        return this.InOutType;
    }
}
