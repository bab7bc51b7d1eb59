/// <summary>
/// Where the player stands at one moment: the face level reached.
/// </summary>
public class PlayerProgression
{
    public int m_FaceLevel;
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
