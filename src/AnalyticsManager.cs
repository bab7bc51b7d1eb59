/*
 * Keeps the player's running totals for analytics and derives labels from them. The totals cover
 * currency received by source, hard currency bought, earned and spent, sessions, prestiges and
 * waves. Other code sets most counters directly. TotalJuice only grows through AddTotalJuice. The
 * current level is read live from LevelManager rather than stored, and the ID properties return
 * constant key strings.
 */
using BelmeZa;

/// <summary>
/// The player's totals that analytics reports.
/// </summary>
public class AnalyticsManager : MonoSingleton<AnalyticsManager>
{
    /// <summary>
    /// The private setter means this total changes only through AddTotalJuice.
    /// </summary>
    public MobUnit TotalJuice { get; private set; }
    public int TotalPCReceivedAllSource { get; set; }
    public int TotalPCReceivedBoss { get; set; }
    public int TotalPCReceivedMegaBoss { get; set; }
    public int TotalPCReceivedQuest { get; set; }
    public int TotalPCReceivedPrestige { get; set; }
    public int TotalPCReceivedPerfectWave { get; set; }
    public int TotalHardCurrencyBought { get; set; }
    public int TotalHardCurrencyEarned { get; set; }
    public int TotalHardCurrencyBoughtSpent { get; set; }
    public int TotalHardCurrencyEarnedSpent { get; set; }

    public string PlayerPersonaID { get { return "Player_Persona"; } }
    public string SpenderPersonaID { get { return "Spender_Persona"; } }
    public string GameAgeID { get { return "Game_Age"; } }
    public string SessionPlayedID { get { return "Session_Played"; } }
    public string NumberOfPrestigeID { get { return "Number_Of_Prestige"; } }
    public string CurrentLevelID { get { return "Current_Level"; } }
    public string PerfectWaveRatioID { get { return "Perfect_Wave_Ratio"; } }

    public int SessionPlayed { get; set; }
    public int GameAge { get; set; }
    public int NumberOfPrestige { get; set; }
    public int WavesPlayed { get; set; }
    public int PerfectWaves { get; set; }

    public int CurrentLevel
    {
        // Not stored; every read goes to the LevelManager singleton, so that instance must exist.
        get { return LevelManager.Instance.FaceLevel; }
    }

    /// <summary>
    /// The player by how much they play: New for under 5 sessions, Regular under 30, else Veteran.
    /// </summary>
    public string PlayerPersona
    {
        // Boundaries as coded: 4 sessions gives New, 5 and 29 give Regular, 30 gives Veteran.
        get { return SessionPlayed < 5 ? "New" : SessionPlayed < 30 ? "Regular" : "Veteran"; }
    }

    /// <summary>
    /// The player by what they bought: NonSpender, Minnow under 500 hard currency, else Whale.
    /// </summary>
    public string SpenderPersona
    {
        // Boundaries as coded: 0 gives NonSpender, 499 gives Minnow, 500 gives Whale.
        get { return TotalHardCurrencyBought == 0 ? "NonSpender" : TotalHardCurrencyBought < 500 ? "Minnow" : "Whale"; }
    }

    public float GetPerfectWaveRatio()
    {
        // With no wave played the ratio is 0 instead of a division by zero. The cast comes before
        // the division so it is not integer division: 3 perfect of 4 played gives 0.75.
        return WavesPlayed == 0 ? 0f : (float)PerfectWaves / WavesPlayed;
    }

    public void AddTotalJuice(MobUnit a_Juice)
    {
        // Accumulates through MobUnit's + operator and stores the result back.
        TotalJuice += a_Juice;
    }
}
