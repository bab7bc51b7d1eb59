/// <summary>
/// Holds three progression snapshots, wave and boss outcome flags, a backing flag, stars gained and
/// the wave type.
/// </summary>
public class FaceSelectorInfos
{
	public PlayerProgression m_LastProgression;

	public PlayerProgression m_CurrentProgression;

	public PlayerProgression m_RetryProgression;

	public bool m_BeatMobWaveFirstTime;

	public bool m_FailedMobWave;

	public bool m_FailedBoss;

	public bool m_AllowBacking;

	public int m_StarsGainedFace;

	public WaveType m_WaveType;
}
