// UILevelGoal and UILevelSelect call Log without importing Altitude.
global using Log = Altitude.Log;
using System;
using System.Runtime.CompilerServices;

namespace Altitude {
public static class Log
{
    public static void Debug(string fmt, params object[] args)
    {
        UnityEngine.Debug.Log(Format(fmt, args));
    }

    public static void Warning(string fmt, params object[] args)
    {
        UnityEngine.Debug.LogWarning(Format(fmt, args));
    }

    public static void Error(string fmt, params object[] args)
    {
        UnityEngine.Debug.LogError(Format(fmt, args));
    }

    /// <summary>
    /// Name of the calling method, e.g. "Load".
    /// </summary>
    public static string Func([CallerMemberName] string caller = "")
    {
        return caller;
    }

    // The message may be user data, so a bad format falls back to the raw text.
    static string Format(string fmt, object[] args)
    {
        if (args == null || args.Length == 0)
            return fmt;
        try
        {
            return string.Format(fmt, args);
        }
        catch (FormatException)
        {
            return fmt + " " + string.Join(", ", args);
        }
    }
}
}
