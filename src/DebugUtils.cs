using UnityEngine;

public static class DebugUtils
{
    /// <summary>Logs the message in the given colour (rich text).</summary>
    public static void LogColored(string message, Color color)
    {
        Debug.Log($"<color=#{ToHex(color.r)}{ToHex(color.g)}{ToHex(color.b)}>{message}</color>");
    }

    /// <summary>Logs the message as a warning, in yellow.</summary>
    public static void LogColoredWarning(string message)
    {
        Debug.LogWarning($"<color=yellow>{message}</color>");
    }

    private static string ToHex(float channel)
    {
        return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
    }
}
