/*
 * Kills each mob found on the tiles under this object's bounds and counts it. When the count
 * reaches the needed number, it runs the optional task list once and stops taking input.
 * UpdateObject scans those tiles on a timer instead of every frame.
 */
using UnityEngine;

public class BlenderSwitch : InterractiveObject 
{
	public Tasklist m_Tasklist;
	public int m_NbMobNeeded;
	[HideInInspector] public int m_CurrentNbMob;
	public TextMesh m_Text;
	private float m_ScanZoneTimer;
	public float m_ScanZoneInterval = 0.2f;
	
	private bool m_TakeInput = true;
	
	protected override void ComputeAffectedTile()
	{
		base.ComputeAffectedTile();
		
		m_AffectedTile = BelmeZa.MonoSingleton<GridManager>.Instance.GetTileByObjectBounds(gameObject);
	}
	
	public override void UpdateObject(float aDeltaTime)
    {
        base.UpdateObject(aDeltaTime);
		
		m_ScanZoneTimer += Time.deltaTime;
		if(m_ScanZoneTimer >= m_ScanZoneInterval)
		{
			// Resetting to zero drops any leftover time past the interval.
			m_ScanZoneTimer = 0;
			ProcessTile();
		}
	}
	
	private void ProcessTile()
	{
		if(m_TakeInput)
		{
			for(int j = m_AffectedTile.Count, i=0; i<j; i++)
			{
				for(int n = 0; n < m_AffectedTile[i].mMobCount; n++)
				{
					ProcessMob(m_AffectedTile[i].mCharacterList[n]);
				}
			}
		}
	}
	
	private void ProcessMob(Mob aMob)
    {
		if(!m_TakeInput) return;
		
		m_CurrentNbMob++;
		
		// The text shows the remaining count, e.g. needed 5 with 2 counted shows 3.
		m_Text.text = (m_NbMobNeeded - m_CurrentNbMob).ToString();
		aMob.Kill(EQuestRestriction.NONE, ECurveId.INVALID_ALL); //We kill everyone, no check (only of the mob is in a quest).
		
		if(m_CurrentNbMob >= m_NbMobNeeded)
		{
			if(m_Tasklist != null)
				m_Tasklist.Execute();
			
			// This also makes the rest of the current scan skip its mobs, so Execute runs only
			// once.
			m_TakeInput = false;
		}	
	}
}
