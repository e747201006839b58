using System;

/// <summary>
/// Base of the game's settings (GameSettings).
/// </summary>
[Serializable]
public class BaseSettings
{
}
