using BelmeZa;

/// <summary>
/// The player's totals that analytics reports.
/// </summary>
public class AnalyticsManager : MonoSingleton<AnalyticsManager>
{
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

    public void AddTotalJuice(MobUnit a_Juice)
    {
        TotalJuice += a_Juice;
    }
}
