/// <summary>
/// Phases of GameManager.GameState; Scene.RunUntilPlaying waits for Playing.
/// </summary>
public enum GameState
{
    Prepare,
    Playing,
    PassLevel,
    GameOver
}
