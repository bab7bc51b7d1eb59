/*
 * Drives the exit side of the portal pair: a two-state machine that switches between an idle
 * animation and an ejection animation with its particles turned on. The portal monster calls
 * StartFarting and StopFarting, and each call acts only when the machine is in the other state.
 * Particle emission is switched on every child system collected in OnExitPool.
 */
using UnityEngine;

public class TeleportMonsterExit : InterractiveObject
{
	private const string ANIM_IDLE		= "Monster_Portal_ExitIdle";
	private const string ANIM_FARTING	= "Monster_Portal_FartingEject";
	
	//public
	public ParticleSystem			m_PS;
	
	/// <summary>
	/// Filled in OnExitPool from m_PS and its children; EnableEmission walks this array.
	/// </summary>
	private ParticleSystem[]		m_PSList;
	
	//private
	private LegacyAnimation	m_FrimaAnim;
	private StateMachine	m_SM;
	
	private enum State
		{
			IDLE,
			FARTING,
		}
		
	/// <summary>
	/// ChangeEmotion receives these as integer indices, so IDLE and FARTING map to 2 and 3 behind
	/// the two reserved slots.
	/// </summary>
	private enum Emotion
		{
			RESERVED_1,
			RESERVED_2,
			IDLE,
			FARTING,
		}
	
	public override void OnExitPool()
	{
		m_PSList = m_PS.GetComponentsInChildren<ParticleSystem>();
		
		m_PS.Play(true);
		
		EnableEmission(false);
		
		base.OnExitPool();
	}
	
	protected override void Clean()
	{
		m_PS.Stop(true);
		m_PS.Clear();
		
		m_SM = null;
		
		base.Clean();
	}
	
	protected override void OnEnterInitializing()
	{
		base.OnEnterInitializing();
		
		m_FrimaAnim = GetComponentInChildren<LegacyAnimation>();
		
		m_SM = new StateMachine();
			m_SM.AddState(State.IDLE,		StateMachine.TypeActionState.OnEnter,		OnEnterIdle);
			
			m_SM.AddState(State.FARTING,	StateMachine.TypeActionState.OnEnter, 		OnEnterFarting);
		
		m_SM.SetState(State.IDLE);
		
		m_FrimaAnim.GoToRandomFrame(ANIM_IDLE);
		
		EnableEmission(false);
		m_PS.Clear();
	}
	
	protected override void OnEnterActive()
	{
		base.OnEnterActive();

	}
	
	protected override void OnUpdateActive()
	{
		base.OnUpdateActive();
		
		if (m_SM != null)
		{
			m_SM.SMUpdate();
		}
	}
	
	protected override void OnExitActive()
	{
		base.OnExitActive();
		
		if (m_SM != null)
		{
			m_SM.SetState(State.IDLE);
		}
	}
	
	/// <summary>
	/// Switches emission on every collected system without stopping them, so particles already
	/// emitted keep playing out.
	/// </summary>
	private void EnableEmission(bool aEnabled)
	{
		int vPSListCount = m_PSList.Length;
		for (int i = 0; i < vPSListCount; ++i)
		{
			m_PSList[i].enableEmission = aEnabled;
		}
	}
	
	public void StartFarting()
	{
		// Calls made while already in FARTING are ignored, so the ejection animation is not
		// restarted.
		if (m_SM.CurrentState == (int)State.IDLE)
		{
			m_SM.SetState(State.FARTING);
		}
	}
	
	public void StopFarting()
	{
		if (m_SM.CurrentState == (int)State.FARTING)
		{
			m_SM.SetState(State.IDLE);
		}
	}
	
	private void OnEnterIdle()
	{
		EnableEmission(false);
		
		m_EmotionChanger.ChangeEmotion((int)Emotion.IDLE);
		
		m_FrimaAnim.PlayAnim(ANIM_IDLE, null, null);
	}
	
	private void OnEnterFarting()
	{
		m_EmotionChanger.ChangeEmotion((int)Emotion.FARTING);
		
		EnableEmission(true);
		
		
		m_FrimaAnim.PlayAnim(ANIM_FARTING, null, null);
	}
}
