/// <summary>
/// Stored by SettingsManager as the int "KeybindMode"; every other script reads 0 as WASD.
/// </summary>
public enum KeybindMode
{
    WASD = 0,
    ArrowKeys
}
