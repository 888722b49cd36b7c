/*
 * Dictionary of named values; GetStringValue gives null for a missing name or a null value.
 */
using System.Collections.Generic;

namespace com.jalvanix.zmrunlib.appcom.common.framework;

//Values by name
public class ZmHash : Dictionary<string, object>
{
    public string GetStringValue(string name)
    {
        return this.TryGetValue(name, out var value) ? value?.ToString() : null;
    }
}
