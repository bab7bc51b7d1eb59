/*
 * Runs a portal monster that pulls nearby mobs toward itself and sends mobs standing on its tiles
 * to a paired exit object. While idle it marks the teleport tiles as walls on the grid. A press
 * switches the state machine to ATTACK, which lifts the walls, pulls mobs inside m_EffectRange
 * every frame and teleports on a fixed interval. After release, m_CurrentStrenght fades out, and
 * when it reaches zero the monster returns to IDLE, teleports once more and raises the walls
 * again. OnEnterActive must find the exit (FindTail) before entering IDLE, because Teleport reads
 * the exit's position.
 */
using System.Collections.Generic;
using UnityEngine;
using BelmeZa;

public class TeleportMonster : InterractiveObject
{
	private const float m_EaseOutTime		= 5.0f;
	
	private const string ANIM_IDLE			= "Monster_Portal_Idle";
	private const string ANIM_ATTACK		= "Monster_Portal_SuckingAttack";
	private const string ANIM_BACK_TO_IDLE	= "Monster_Portal_BacktoIdle";
	
	/// <summary>
	/// Back-to-idle plays much slower than the other clips; OnEnterInitializing sets this speed,
	/// and OnGamePaused restores it on resume.
	/// </summary>
	private const float ANIM_BACK_TO_IDLE_SPEED = 0.04f;
	
	private TeleportMonsterExit m_ExitPosition;
	
	//public
	public GameObject		m_Visual;
	public ParticleSystem	m_PS;
	
	//private
	private LegacyAnimation	m_FrimaAnim;
	private StateMachine	m_SM;

	private Vector3			m_Position;
	
	private bool			m_DoBackToIdleAnim		= false;
	/// <summary>
	/// Built only once, in ComputeAffectedTile while still null, and reused until Clean clears it;
	/// ToggleWall and Teleport both walk this list.
	/// </summary>
	private List<GridTile>	m_TeleportTile			= null;
	/// <summary>
	/// Time since the last teleport scan during ATTACK; it carries leftover time from one scan to
	/// the next.
	/// </summary>
	private float			m_ScanZoneTimer			= 0.0f;
	/// <summary>
	/// Mirrors whether the grid walls are currently set, so ToggleWall changes them only on a real
	/// switch.
	/// </summary>
	private bool			m_WallEnabled			= false;
	
	public float	m_EffectRange			= 0.0f;
		
	public float m_MagnetForce		= 5.0f;
	public float m_ScanZoneInterval	= 0.2f;
	
	/// <summary>
	/// 1 while pressed; after release it decays toward 0, and reaching 0 ends the attack.
	/// </summary>
	private float m_CurrentStrenght	= 0.0f;
	
	private Vector3	m_ModifierTemp			= Vector3.zero;
	private Vector3	m_OrientationTemp		= Vector3.zero;
	
	private MobUnit m_JuiceForce			= 0;
	private MobUnit m_ActualJuicePerMob		= 0;
	
	private float m_PowerRatio				= 1.0f;
	
	public float m_TeleportRadius			= 6.0f;
	
	public	float	m_MaxMagnetForce		= 24;
	
	public override void SetLevel(int aLevel)
	{
		base.SetLevel(aLevel);
		
		m_JuiceForce		= MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.TELEPORT_MONSTER, ECurveProperty.FORCE, m_Level);
		m_ActualJuicePerMob	= MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel);
		
		// The force is divided by the juice of one mob at the current face level, clamped to 0..1,
		// then offset; for example, a force half the per-mob juice gives 0.1 + 0.5/0.9 ≈ 0.66.
		m_PowerRatio		= 0.1f + Mathf.Clamp01((float)(m_JuiceForce / m_ActualJuicePerMob))/0.9f;
	}
		
	protected override void Clean()
	{
		if (m_TeleportTile != null)
		{
			m_TeleportTile.Clear();
			m_TeleportTile = null;
		}
		
		m_SM = null;
		
		m_PS.Stop();
		m_PS.Clear();
		
		base.Clean();
	}
	
	public override void OnExitPool()
	{
		m_PS.enableEmission = false;
		m_PS.Play();
		
		base.OnExitPool();
		
		// OnEnterPool unregisters this handler, so each pool exit/enter pair keeps the
		// subscription balanced.
		MonoSingleton<GameManager>.Instance.OnGamePausedEvent.Register(OnGamePaused, this);
	}
	
	public override void OnEnterPool()
	{
		base.OnEnterPool();
		
		MonoSingleton<GameManager>.Instance.OnGamePausedEvent.Unregister(OnGamePaused);
	}
	
	private void OnGamePaused(bool aIsPaused)
	{
		if (aIsPaused)
		{
			m_FrimaAnim.animation[ANIM_ATTACK].speed		= 0.0f;
			m_FrimaAnim.animation[ANIM_BACK_TO_IDLE].speed	= 0.0f;
			m_FrimaAnim.animation[ANIM_IDLE].speed			= 0.0f;	
		}
		else
		{
			m_FrimaAnim.animation[ANIM_ATTACK].speed = 1.0f;
			// Resuming sets back-to-idle to its slow speed rather than 1.
			m_FrimaAnim.animation[ANIM_BACK_TO_IDLE].speed	= ANIM_BACK_TO_IDLE_SPEED;
			m_FrimaAnim.animation[ANIM_IDLE].speed			= 1.0f;
		}
	}
	
	protected override void ComputeAffectedTile()
	{
		base.ComputeAffectedTile();
		
		// Pull distances and both tile lists are measured from the safe position when one is set.
		m_Position		= (m_SafePosition != null ? m_SafePosition.transform.position : transform.position);
		m_AffectedTile	= m_GridManager.GetTilesInRadiusLoS(m_Position, m_EffectRange);
		
		// The teleport tiles are computed only on the first call, while the affected tiles are
		// recomputed every time.
		if (m_TeleportTile == null)
		{
			m_TeleportTile	= m_GridManager.GetTilesInRadiusLoS(m_Position, m_TeleportRadius);
		}
	}
	
	protected override void OnButtonDown(TouchInfo aInfo)
	{
	    base.OnButtonDown(aInfo);
		
		AudioController.Play(ESFXs.SFX_Monster_Portal_Activate.ToString());
		
		m_SM.SetState(State.ATTACK);
		
		m_Telegraph.GetComponent<Telegraph>().Activate();
		// Dividing by the monster's own x scale makes the telegraph cover m_EffectRange in world
		// units; for example, a range of 6 at scale 2 gives a telegraph scale of 3.
		float vLossyScale = transform.localScale.x;
		m_Telegraph.transform.localScale = new Vector3((m_EffectRange / vLossyScale), 1.0f, (m_EffectRange / vLossyScale));
		m_Telegraph.transform.rotation = Quaternion.Euler(0.0f, -180.0f, 0.0f);
	}
	
	protected override void OnButtonRelease(TouchInfo aInfo)
	{
	    base.OnButtonRelease(aInfo);
		m_Telegraph.GetComponent<Telegraph>().Deactivate();	
	}
	
	private enum Emotion
	{
		NORMAL,
		EYE_CLOSED,
		RESERVED_1,
		RESERVED_2,		
	}
	
	private void FindTail()
	{
	List<InterractiveObject> vExitList = MonoSingleton<InterractiveObjectManager>.Instance.GetInterractiveObjectByType(EInterractiveObject.TELEPORT_MONSTER_EXIT);
			for (int i = 0; i < vExitList.Count; ++i)
			{
				// The exit is paired by sharing the same m_Id, and the first match wins.
				if (vExitList[i].m_Id == m_Id)
				{
					m_ExitPosition = vExitList[i].GetComponentInChildren<TeleportMonsterExit>();
					break;
				}
			}
	}
	
	private enum State
	{
		IDLE,
		ATTACK,
	}
	
	protected override void OnEnterInitializing()
	{
		base.OnEnterInitializing();
		
		m_FrimaAnim = GetComponentInChildren<LegacyAnimation>();
		
		m_WallEnabled = false;
		
		m_PS.enableEmission = false;
		m_PS.Clear();
		
		m_SM = new StateMachine();
			m_SM.AddState(State.IDLE,			StateMachine.TypeActionState.OnEnter,		OnEnterIdle);
			
			m_SM.AddState(State.ATTACK,			StateMachine.TypeActionState.OnEnter, 		OnEnterAttack);
			m_SM.AddState(State.ATTACK,			StateMachine.TypeActionState.Update,		OnUpdateAttack);
			m_SM.AddState(State.ATTACK,			StateMachine.TypeActionState.OnExit,		OnExitAttack);
		
		m_FrimaAnim.GoToRandomFrame(ANIM_IDLE);
		m_FrimaAnim.animation[ANIM_BACK_TO_IDLE].speed = ANIM_BACK_TO_IDLE_SPEED;
		
		m_CurrentStrenght = 0.0f;
	}
	
	protected override void OnEnterActive()
	{
		base.OnEnterActive();
		
		// Must run before SetState(IDLE), because OnEnterIdle teleports mobs to m_ExitPosition.
		FindTail();
		
		m_SM.SetState(State.IDLE);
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
		
		ToggleWall(false);
	}
	
	private void ToggleWall(bool aEnable)
	{
		// Does nothing while the grid or the tile list is missing, or when the walls are already
		// in the requested state.
		if (m_GridManager != null && m_TeleportTile != null && m_WallEnabled != aEnable)
		{
			m_WallEnabled = aEnable;
			int vTeleportTileCount = m_TeleportTile.Count;
			for (int i = 0; i < vTeleportTileCount; ++i)
			{
				m_GridManager.SetWallAt(m_TeleportTile[i].mX, m_TeleportTile[i].mY, aEnable);
			}
		}
	}
	
	private void OnEnterIdle()
	{
		m_PS.enableEmission = false;
		
		m_EmotionChanger.SetIdle();
		
		if (m_ExitPosition)
		{
			m_ExitPosition.StopFarting();
		}
		
		// Entering idle teleports once before the walls go up, so mobs still on those tiles are
		// moved out first.
		Teleport();
		
		ToggleWall(true);
	}
	
	private void OnEnterAttack()
	{
		ToggleWall(false);
		
		AudioController.Play(ESFXs.SFX_Monster_Portal_Lp.ToString());
		
		m_PS.enableEmission	= true;
		
		m_DoBackToIdleAnim = true;
		
		// The exit shows its ejection effect for the whole attack, and OnEnterIdle stops it.
		m_ExitPosition.StartFarting();
	}
	
	private void OnUpdateAttack()
	{
		List<GridTile> vAffectedTiles = GetAffectedTile();
		
		if (vAffectedTiles != null)
		{
			for (int i = 0; i < vAffectedTiles.Count; ++i)
			{
				if (vAffectedTiles[i].mMobCount > 0)
				{
					for (int j = 0; j < vAffectedTiles[i].mCharacterList.Count; ++j)
					{
						ApplyMovementModifier(vAffectedTiles[i].mCharacterList[j]);	
					}
				}
			}
		}
		
		// While pressed, the attack animation starts only on the frame where the strength first
		// becomes 1.
		if (m_IsDown)
		{
			if (m_CurrentStrenght != 1.0f)
			{
				m_CurrentStrenght = 1.0f;
				
				PlayAttackAnim();
			}
		}
		else
		{
			if (m_CurrentStrenght == 1.0f)
			{
				PlayBackToIdleAnim();
			}
			
			// The strength reaches 0 about m_EaseOutTime seconds after release; the state then
			// goes to IDLE, which runs OnEnterIdle.
			if (m_CurrentStrenght <= 0.0f && m_SM.CurrentState == (int)State.ATTACK)
			{
				m_SM.SetState(State.IDLE);
				
				PlayIdleAnim();
			}
			
			// The strength drops by deltaTime/5 each frame, so going from 1 to 0 takes 5 seconds;
			// the back-to-idle check above fires only on the first released frame, because
			// afterwards the value is below 1.
			m_CurrentStrenght -= Time.deltaTime / m_EaseOutTime;
			m_CurrentStrenght = Mathf.Clamp(m_CurrentStrenght, 0.0f, m_EaseOutTime);
		}
		
		UpdateTeleport();
	}
	
	private void PlayAttackAnim()
	{
		if (m_FrimaAnim.animation.IsPlaying(ANIM_ATTACK))
			m_FrimaAnim.animation.Stop(ANIM_ATTACK);
	
		m_FrimaAnim.animation.CrossFade(ANIM_ATTACK, 0.15f);
	}
	
	private void PlayBackToIdleAnim()
	{
		if (m_FrimaAnim.animation.IsPlaying(ANIM_BACK_TO_IDLE))
			m_FrimaAnim.animation.Stop(ANIM_BACK_TO_IDLE);
	
		m_FrimaAnim.animation.CrossFade(ANIM_BACK_TO_IDLE, 0.15f);
	}
	
	private void PlayIdleAnim()
	{
		if (m_FrimaAnim.animation.IsPlaying(ANIM_IDLE))
			m_FrimaAnim.animation.Stop(ANIM_IDLE);
	
		m_FrimaAnim.animation.CrossFade(ANIM_IDLE, 0.15f);
	}	
	
	private void OnExitAttack()
	{
		AudioController.Stop(ESFXs.SFX_Monster_Portal_Lp.ToString(), 0.5f);
	}
	
	private void ApplyMovementModifier(Mob aMob)
	{
		float vDistance		= Vector3.Distance(aMob.m_Position, m_Position);
		float vEffectRange	= m_EffectRange;
		if (vDistance <= vEffectRange)
		{
			m_OrientationTemp = aMob.m_Position;
			m_OrientationTemp -= m_Position;
			m_OrientationTemp.Normalize();
			
			// The pull points back toward the center and falls off linearly; with range 4,
			// distance 1 and force 5, it has magnitude 5 × 0.75 = 3.75 before the power ratio is
			// applied.
			m_ModifierTemp.x	= -m_OrientationTemp.x * (1.0f - (vDistance / vEffectRange)) * m_MagnetForce;
			// Y is zeroed, so the pull stays on the ground plane.
			m_ModifierTemp.y	= 0.0f;
			m_ModifierTemp.z	= -m_OrientationTemp.z * (1.0f - (vDistance / vEffectRange)) * m_MagnetForce;
			
			// Added to the mob's movement modifier, so several sources can stack on one mob.
			aMob.m_MovementModifier += m_ModifierTemp * m_PowerRatio;
		}
	}
	
	private void UpdateTeleport()
	{
		m_ScanZoneTimer += Time.deltaTime;
		
		if (m_ScanZoneTimer >= m_ScanZoneInterval)
		{
			// Subtracting the interval keeps the remainder; with an interval of 0.2 and a timer of
			// 0.23, one teleport happens and 0.03 carries over.
			m_ScanZoneTimer -= m_ScanZoneInterval;
			Teleport();
		}
	}
	
	private void Teleport()
	{
		Mob vMob;
		bool vIsTeleport = false;
		for (int i = 0; i < m_TeleportTile.Count; ++i)
		{
			for (int j = 0; j < m_TeleportTile[i].mCharacterList.Count; ++j)
			{
				vMob = m_TeleportTile[i].mCharacterList[j];
				
				// Dying mobs are left where they are.
				if (vMob.Dying == false)
				{
					vMob.OnTeleport(m_ExitPosition.transform.position);
					vIsTeleport = true;
				}
			}
		}
		
		// The sound plays at most once per scan, however many mobs were moved.
		if (vIsTeleport)
		{
			AudioController.Play(ESFXs.SFX_Monster_Portal_Aspire.ToString());
			AudioController.Play(ESFXs.SFX_Monster_Portal_Spit.ToString(), 1.0f, 0.15f);
		}
		
	}
}
