using UnityEngine;

/// <summary>
/// Logger with helper functions you can use to print to the Unity console
/// </summary>
public class Logger
{
	public static void Log(string message)
	{
		// Every message carries the same prefix so game output can be filtered in the console.
		Debug.Log("GAME: " + message);
	}

    public static void Warning(string message)
    {
        Debug.LogWarning("GAME: " + message);
    }

    public static void Error(string message)
	{
		Debug.LogError("GAME: " + message);
	}

    /// <summary>
    /// Only logs on failure; execution continues.
    /// </summary>
    public static void Assert(bool expression)
    {
        if (!expression)
        {
            Debug.LogError("ASSERT failed");
        }
    }
}
