/*
 * Base for tutorial funnel steps. SendEvent gathers session, progression and persona values from
 * the analytics and level managers into one dictionary. It then reports that dictionary under an
 * event name built from the concrete subclass's type.
 */
using UnityEngine;
using System.Collections.Generic;
using BelmeZa;

[System.Serializable]
public abstract class FTUEBaseStep : UnityBehaviour
{

    protected FTUEBaseStep(){
    }
	/*---------------------------------------------------------------------------------------------------------
	 ｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘ METHODS
	 *-------------------------------------------------------------------------------------------------------*/
    /// <summary>
    /// Sends the event to the funnel that was called in AnalyticsManager.
    /// </summary>
    protected void SendEvent()
    {
        // Dictionary.Add throws if two of the ID properties below return the same key.
        Dictionary<string, object> tBaseParams = new Dictionary<string, object>();
        tBaseParams.Add(AnalyticsManager.Instance.GameAgeID, AnalyticsManager.Instance.GameAge);
        tBaseParams.Add(AnalyticsManager.Instance.SessionPlayedID, AnalyticsManager.Instance.SessionPlayed);
        tBaseParams.Add(EndlessDataCenter.Instance.CurrentFaceLevelID, LevelManager.Instance.PlayerProgression.ToFaceLevel() );
        tBaseParams.Add(AnalyticsManager.Instance.GameTimeID, AnalyticsManager.Instance.UnpreciseGameTimeStr);
        tBaseParams.Add(AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona);
        tBaseParams.Add(AnalyticsManager.Instance.SpenderPersonaID, AnalyticsManager.Instance.SpenderPersona);
        // The name comes from the runtime type, so a subclass named FTUEStepA reports as
        // Funnel_FTUEStepA, and renaming a subclass changes its funnel event name.
        ReportingUtil.SendEvent("Funnel_" + this.GetType().Name, tBaseParams);
    }
}
