/// <summary>
/// The console a game profile routes for, told by the profile's id prefix; None for a PC game.
/// </summary>
public enum GameConsole
{
    None,
    Switch,
    Ps,
    Xbox
}
