/// <summary>
/// Where the player stands at one moment.
/// </summary>
public class PlayerProgression
{
}

/// <summary>
/// The kinds of wave of a face.
/// </summary>
public enum WaveType
{
    Mob,
    Boss,
    MegaBoss
}
