namespace TEA
{
    /// <summary>
    /// The base of the game's screens (Transition).
    /// </summary>
    public abstract class GameScreen
    {
    }
}
