/*
 * Pools particle effects per effect value and hands out tracked instances. InitManager builds a
 * cycling pool in the FX pool group for each mapped effect, then loads the group. OnPoolReady, the
 * load callback, adds FXHelper components to the pooled instances, sets each pool's cap from the
 * player's quality, marks the manager initialized and raises the ready event. SpawnFX takes an
 * instance from the group and records it in mAllFXs. PoolFx releases an instance and drops it from
 * mAllFXs, and scene cleanup does this for every tracked instance.
 */
using BelmeZa;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FXManager : MonoSingleton<FXManager>, IManager
{
	public delegate void OnManagerReady();

	/// <summary>
	/// Handle returned by SpawnFX; destroyed turns true once the instance is released or handed out
	/// again, so a stale handle can tell it no longer owns the object.
	/// </summary>
	public class FXData
	{
		public GameObject fx;

		public FXHelper helper;

		public bool destroyed;
	}

	/// <summary>
	/// Spawned instances still in use, keyed by their GameObject; SpawnFX adds entries and PoolFx
	/// removes them.
	/// </summary>
	private Dictionary<GameObject, FXData> mAllFXs;

	private bool m_Initialized;

	private PoolGroup m_PoolGroup;

	/// <summary>
	/// Only effects whose pool was added by InitManager get an entry, so helper setup and cap
	/// changes touch only those pools.
	/// </summary>
	private Dictionary<FXInfo, DynamicCyclingPool> m_CyclingPoolByFXInfo;

	[SerializeField]
	private ParticleSystem m_FireBurstFX;

	public bool Initialized => m_Initialized;

	public event OnManagerReady OnManagerReadyEvent;

	protected override void Init()
	{
	}

	public void InitManager()
	{
		mAllFXs = new Dictionary<GameObject, FXData>();
		
		m_PoolGroup = MonoSingleton<PoolManager>.Instance.GetPoolGroup(EPoolGroup.FX.ToString());
		// The pool group outlives the level, and so do its pools: a later InitManager keeps them here.
		if (m_CyclingPoolByFXInfo == null) m_CyclingPoolByFXInfo = new Dictionary<FXInfo, DynamicCyclingPool>();
		EFX[] array = Enum.GetValues(typeof(EFX)) as EFX[];
		for (int i = 0; i < array.Length; i++)
		{
			// The enum's zero value gets no pool.
			if (array[i] != 0)
			{
				FXInfo fXInfo = FXEnumMapper.Value[array[i]];
				// A pool needs mapped resource data with a non-empty name and path, and is skipped
				// if the group already has one, so a repeated InitManager adds no duplicate pool.
				if (fXInfo != null && fXInfo.m_FXRData != null && fXInfo.m_FXRData.name != string.Empty && fXInfo.m_FXRData.path != string.Empty && !m_PoolGroup.HasPool(fXInfo.m_FXRData))
				{
					IPool pool = m_PoolGroup.AddPool(fXInfo.m_FXRData, fXInfo.m_MaxCount, new DynamicCyclingPoolOption(typeof(DynamicCyclingPool), aAutoLoad: true, 25, new Vector3(3000f, 3000f, 3000f)));
					m_CyclingPoolByFXInfo[fXInfo] = pool as DynamicCyclingPool;
				}
			}
		}
		// Initialized stays false until the group calls OnPoolReady.
		m_PoolGroup.Load(OnPoolReady);
	}

	private void OnPoolReady(PoolGroup aPoolGroup)
	{
		// Subscribed only once the pools exist, so a quality change cannot touch pools before they
		// are loaded; taken off first, as each InitManager comes back here.
		MonoSingleton<PlayerProfile>.Instance.QualityChangedEvent -= PlayerProfile_OnQualityChangedEvent;
		MonoSingleton<PlayerProfile>.Instance.QualityChangedEvent += PlayerProfile_OnQualityChangedEvent;
		// Helpers and caps are set before Initialized and the ready event, so listeners see
		// prepared pools.
		AddFXHelper();
		RefreshDynamicPoolCap();
		m_Initialized = true;
		if (this.OnManagerReadyEvent != null)
		{
			this.OnManagerReadyEvent();
		}
	}

	public void BurstFireAtPos(Vector3 aWorldPos)
	{
		m_FireBurstFX.transform.position = aWorldPos;
		// Uses one serialized particle system rather than a pool: it emits a single particle at
		// the point with zero velocity, size 15 and a 0.1 s lifetime.
		m_FireBurstFX.Emit(aWorldPos, Vector2.zero, 15f, 0.1f, Color.white);
	}

	private void AddFXHelper()
	{
		foreach (KeyValuePair<FXInfo, DynamicCyclingPool> item in m_CyclingPoolByFXInfo)
		{
			// Only instances currently available in the pool get a helper; SpawnFX reads it with
			// GetComponent, so an instance without one gives a null helper.
			List<GameObject> allAvailableInstance = m_CyclingPoolByFXInfo[item.Key].GetAllAvailableInstance();
			for (int i = 0; i < allAvailableInstance.Count; i++)
			{
				if (allAvailableInstance[i].GetComponent<FXHelper>() == null)
				{
					allAvailableInstance[i].AddComponent<FXHelper>();
				}
			}
		}
	}

	private void PlayerProfile_OnQualityChangedEvent(bool aHQ)
	{
		RefreshDynamicPoolCap();
	}

	private void RefreshDynamicPoolCap()
	{
		bool isHighQuality = MonoSingleton<PlayerProfile>.Instance.Quality == PlayerProfile.MobQuality.HIGH;
		foreach (KeyValuePair<FXInfo, DynamicCyclingPool> item in m_CyclingPoolByFXInfo)
		{
			// High quality uses m_MaxCount, any other quality m_MinCount; with max 10 and min 4,
			// the cap is 4 below HIGH.
			m_CyclingPoolByFXInfo[item.Key].CurrentCap = isHighQuality ? item.Key.m_MaxCount : item.Key.m_MinCount;
		}
	}

	public void CleanupBeforeSceneClosure()
	{
		if (MonoSingleton<PlayerProfile>.IsInstantiated)
		{
			MonoSingleton<PlayerProfile>.Instance.QualityChangedEvent -= PlayerProfile_OnQualityChangedEvent;
		}
		// The keys are copied to a list first, because PoolFx removes entries from mAllFXs during
		// the loop.
		mAllFXs.Keys.ToList().ForEach(delegate(GameObject x)
		{
			PoolFx(x);
		});
	}

	protected override void OnDestroy()
	{
		if (MonoSingleton<PlayerProfile>.IsInstantiated)
		{
			MonoSingleton<PlayerProfile>.Instance.QualityChangedEvent -= PlayerProfile_OnQualityChangedEvent;
		}
		CleanupBeforeSceneClosure();
		this.OnManagerReadyEvent = null;
		base.OnDestroy();
	}

	public void PoolFx(GameObject aFX)
	{
		if (aFX != null && mAllFXs.ContainsKey(aFX))
		{
			FXData fXData = mAllFXs[aFX];
			fXData.destroyed = true;
			// Without a PoolManager the instance is only untracked, not released.
			if (MonoSingleton<PoolManager>.IsInstantiated)
			{
				m_PoolGroup.ReleaseInstance(aFX);
			}
			mAllFXs.Remove(aFX);
		}
	}

	public FXData SpawnFX(EFX aFX, Vector3 aPosition, Transform aParent = null)
	{
		// Callers get null here and when the pool yields no instance, so they must check.
		if (!MonoSingleton<PoolManager>.IsInstantiated || aFX == EFX.None)
		{
			return null;
		}
		GameObject instance = m_PoolGroup.GetInstance(FXEnumMapper.Value[aFX].m_FXRData, null);
		if (instance == null)
		{
			return null;
		}
		UnityEngine.Object.DontDestroyOnLoad(instance);
		// A cycling pool can hand back an instance still tracked from an earlier spawn; the old
		// handle is marked destroyed and replaced.
		if (mAllFXs.ContainsKey(instance))
		{
			mAllFXs[instance].destroyed = true;
			mAllFXs.Remove(instance);
		}
		FXData fXData = new FXData
		{
			fx = instance,
			helper = instance.GetComponent<FXHelper>()
		};
		instance.transform.position = aPosition;
		instance.transform.rotation = (FXEnumMapper.Value[aFX].m_FXRData.target as GameObject).transform.rotation;
		// With no parent given, the instance hangs under the manager.
		instance.transform.parent = ((aParent == null) ? base.transform : aParent);
		mAllFXs[instance] = fXData;
		return fXData;
	}

	public void UpdateManager(float aDeltaTime)
	{
	}

	public void EnableEmission(GameObject aRoot, bool aEnable)
	{
		ParticleSystem[] componentsInChildren = aRoot.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].enableEmission = aEnable;
		}
	}

	public void PlayAtComponent(EFX aEfx, Component aComponent, PlayerProfile.MobQuality aQualityTreshold = PlayerProfile.MobQuality.NOONE, bool aIsOptional = false)
	{
		if (aComponent == null)
		{
			return;
		}
		// The comparison uses enum order: the effect plays only when the current quality is at or
		// above the threshold.
		if (MonoSingleton<PlayerProfile>.Instance.Quality >= aQualityTreshold)
		{
			FXData fXData = SpawnFX(aEfx, aComponent.transform.position);
			if (fXData != null)
			{
				fXData.helper.PlayParticleSystem(false);
			}
		}
	}
}
