/*
 * Implements the CLRSharp logger interface by forwarding each message to DebugX at the matching
 * level (log, error or warning), and drops null or empty strings.
 */
using CLRSharp;
using Studio;

public class CLRLogger : ICLRSharp_Logger
{
    public void Log(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return;
        }
        DebugX.Log(str);
    }

    public void Log_Error(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return;
        }        
        DebugX.LogError(str);
    }

    public void Log_Warning(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return;
        }        
        DebugX.LogWarning(str);
    }
}
