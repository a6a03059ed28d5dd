/// <summary>
/// Stores one shared static reference to the currently selected game profile.
/// </summary>
public class GameState
{
	private static GameProfile currentGame;
	public static GameProfile CurrentGame
	{
		get
		{
			return  GameState.currentGame;
		}
		set
		{
			 GameState.currentGame = value;
		}
	}
}
