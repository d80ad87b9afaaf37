using UnityEngine;

/// <summary>
/// The game's own logger; it hands messages to Unity's console.
/// </summary>
public class CatDebugger
{
	public static void LogWarning(string message){
		Debug.LogWarning(message);
	}
}
