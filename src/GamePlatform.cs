/// <summary>
/// The launcher a game runs from; GameProfile.platformTitles maps each to its launcher titles.
/// </summary>
public enum GamePlatform
{
    None,
    Steam,
    BattleNet
}
