using BelmeZa;

/// <summary>
/// The player's place in the game: the face level reached.
/// </summary>
public class LevelManager : MonoSingleton<LevelManager>
{
    public int FaceLevel = 1;
}

/// <summary>
/// The game's formulas; it has nothing to load, so it is ready once made.
/// </summary>
public class FormulaManager : MonoSingleton<FormulaManager>
{
    public bool Initialized { get; private set; }

    protected override void Init()
    {
        Initialized = true;
    }
}

/// <summary>
/// What a currency objective feedback shows.
/// </summary>
public class ObjectiveFeedbackData
{
}
