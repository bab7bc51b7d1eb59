/*
 * Builds and runs the pause popup shown when a face level ends. Show pauses the game, hides the
 * HUD and upgrade screen, blurs the background, and lays out the zone's planet markers plus a boss
 * marker and an optional mega boss marker, choosing one as the focus. It then fills the single
 * action slot with one tip: a boss-fail tip when the focused marker is the boss during grinding,
 * or otherwise a randomly drawn normal tip, redrawn until one applies. Animator events relayed
 * through an AnimationEventReceiver drive the rest. The in-done event starts the focus animation,
 * whose completion reveals the continue button, and the out-done event runs the close callback and
 * deactivates the object. OnDisable undoes the pause and drops the callbacks and the event
 * registration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BelmeZa;

public class ObjectiveCompleteScreen : UIScreen
{
	private const int NUMBER_OF_TIPS = 1;
	/// <summary>
	/// Tip kinds for the normal path. ShowNormalTip collects all of them through Enum.GetValues,
	/// and ExecuteTip maps each one to its Display or Promote method, so a new value without a
	/// matching case there just returns false.
	/// </summary>
	private enum ObjectiveScreenTips
	{
		SHOW_UNLOCKABLE_POWERUP = 0,
		SHOW_UPGRADABLE_POWERUP = 1,					
		SHOW_UPGRADABLE_MONSTER = 2,							
		SHOW_UPGRADABLE_FINGER = 3,						
		SHOW_FRENZY_AVAILABLE = 4,						
		SHOW_POWERUP_AVAILABLE = 5,						
		SHOW_SHOP = 6,									
		SHOW_FUTURE_MONSTER = 7,						
	};


	private const string ATLAS_ICON		= "Icon_UIAtlas";
	private const string ATLAS_MAIN		= "Main_UIAtlas";

	/// <summary>
	/// Event names compared in OnAnimationEvent; any other name the receiver sends is ignored.
	/// </summary>
	private const string ANIM_IN_DONE	= "ResultInDone";
	private const string ANIM_OUT_DONE	= "ResultOutDone";

	/// <summary>
	/// Both callbacks are set in Show and cleared in OnDisable, so a later Show never inherits
	/// stale ones.
	/// </summary>
	private System.Action m_CloseCallback;
	private Action<UpgradeScreen.UpgradeSection,ECurveId> m_ActionCallback;

	public Camera m_ScreenCamera;

	public Animator m_ScreenAnimator;
	private AnimationEventReceiver m_AnimEventReceiver;

	public UIButtonMob m_ContinueButton;
	

	/// <summary>
	/// Marker whose focus animation runs after the intro. The checks in Show assign it in turn, so
	/// a later match wins: the mega boss replaces the boss, which replaces a regular planet.
	/// </summary>
	private ObjectiveCompletePlanetUI m_FocusPlanetUI;
	private bool m_DoAnim;

	/// <summary>
	/// Face level the popup reports. It stays -1 until Show computes it and is also read by
	/// PromoteNextUnlockableMonster.
	/// </summary>
	private int m_FaceLevelCompleted = -1;

	/// <summary>
	/// Navigation line widths; the wider one is used when the mega boss marker is shown, so the
	/// line reaches it.
	/// </summary>
	private const int m_PlanetNavigationLineWidthMegaboss = 1060;
	private const int m_PlanetNavigationLineWidthNoMegaboss = 980;
	public UISprite m_PlanetNavigationLine;

	public UILabel m_TitleLabel;

	public UILabel m_NextAction1TitleLabel;  
	public UILabel m_NextAction1DescLabel;
	public UISprite m_NextAction1Icon;
	public UIButtonMob m_NextAction1Button;

	/// <summary>
	/// Built lazily in Show from the four inspector fields above; GetActionSlot hands it out for
	/// every slot index.
	/// </summary>
	private ActionSlot m_Slot1;

	public List<ObjectiveCompletePlanetUI> m_PlanetList;

	public ObjectiveCompletePlanetUI m_Boss;
	public ObjectiveCompletePlanetUI m_MegaBoss;


	#region Unity Message Handling

	/// <summary>
	/// Runs whenever the object is deactivated, both after the out-done event and from Close
	/// without animation. It unpauses using the same key string as the Paused(true) call in Show,
	/// and touches the HUD only if the game UI still exists.
	/// </summary>
	private void OnDisable()
	{
		if(MonoSingleton<GameManager>.IsInstantiated)
		{
			if(MonoSingleton<GameManager>.Instance.m_GameUI!=null)
			{
				MonoSingleton<GameManager>.Instance.m_GameUI.m_FairyHud.ShowPowerupFeedback();
			}

			MonoSingleton<GameManager>.Instance.Paused(false, "ObjectiveCompleteScreen");
		}

		m_CloseCallback = null;
		m_ActionCallback = null;

		if(m_AnimEventReceiver!=null)
		{
			// Undoes the registration made in Show.
			m_AnimEventReceiver.m_Event.Unregister(OnAnimationEvent);
		}
	}


	protected void Update()
	{
		gameObject.AntiUpdateDownwards();
	}

	#endregion

	// callback for evernt from anim receiver
	private void OnAnimationEvent(string aEvent)
	{
		// The in-done event starts the focus animation only when Show asked for animation and a
		// focus marker was assigned. The animation's completion then shows the continue button.
		if(aEvent==ANIM_IN_DONE)
		{
			if(m_FocusPlanetUI!=null && m_DoAnim)
			{
				m_FocusPlanetUI.DoFocusAnimation(OnFocusAnimationDone);
			}
		}
		else if( aEvent==ANIM_OUT_DONE )
		{
			// The callback is nulled after it runs, so a repeated out-done event cannot fire it
			// twice. Deactivating afterwards triggers OnDisable.
			if(m_CloseCallback!=null)
			{
				m_CloseCallback();
				m_CloseCallback = null;
			}

			gameObject.SetActive(false);
		}
		else
		{
			// not our event
		}
	}

	private void OnFocusAnimationDone()
	{
		m_ContinueButton.gameObject.SetActive(true);
	}


	/// <summary>
	/// aDoAnim chooses between two paths: the animated intro, with the continue button hidden until
	/// the focus animation ends, or an immediate layout with the button visible at once.
	/// aCloseCallback runs when the out-animation finishes.
	/// </summary>
	public void Show(bool aDoAnim, System.Action aCloseCallback, Action<UpgradeScreen.UpgradeSection,ECurveId> aActionCallback)
	{
		const bool PAUSE = true;
		const bool COMPLETED = true;

		MonoSingleton<GameManager>.Instance.Paused(PAUSE, "ObjectiveCompleteScreen");
		MonoSingleton<GameManager>.Instance.m_GameUI.m_FairyHud.HidePowerupFeedback();

		MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_GUI_Feedback_PopupIn.ToString());

		if(m_AnimEventReceiver==null)
		{
			m_AnimEventReceiver = m_ScreenAnimator.GetComponent<AnimationEventReceiver>();			
		}

		// Registration comes before the intro animation is played further down, so the in-done
		// event reaches OnAnimationEvent. m_DoAnim, set next, is read by that handler.
		m_AnimEventReceiver.m_Event.Register(OnAnimationEvent, this);

		m_DoAnim = aDoAnim;

		// The slot is wired only on the first Show and reused afterwards.
		if(m_Slot1==null)
		{ 
			m_Slot1 = new ActionSlot();
			m_Slot1.m_NextActionTitleLabel = m_NextAction1TitleLabel;
			m_Slot1.m_NextActionDescLabel = m_NextAction1DescLabel;
			m_Slot1.m_NextActionIcon = m_NextAction1Icon;
			m_Slot1.m_NextActionButton = m_NextAction1Button;
		}

		m_CloseCallback = aCloseCallback;
		m_ActionCallback = aActionCallback;

		m_ScreenCamera.depth = 51;

		// activate blur first
		MonoSingleton<BlurCamera>.Instance.BlurIn(this);

		gameObject.SetActive(true);

		// The HUD is hidden by a coroutine, and the upgrade screen has its panels closed and its
		// Out called, so neither shows over the popup.
		StartCoroutine(MonoSingleton<GameManager>.Instance.m_GameUI.SetHud(EHudState.Hidden));
		MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetPanelOpenState(false, UpgradeScreen.UpgradeSection.None, -1, false, false);
		MonoSingleton<GameManager>.Instance.m_UpgradeScreen.Out();


		if(m_DoAnim)
		{
			m_ScreenAnimator.Play("UI_Anim_Face_Result");
			m_ContinueButton.gameObject.SetActive(false);
		}
		else
		{
			m_ContinueButton.gameObject.SetActive(true);
		}

		// The face just finished is the current face level minus one; for example,
		// CurrentFaceLevel 13 gives 12.
		m_FaceLevelCompleted = MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel - 1;

		// special case if we just beated the boss in the last zone AND the boss doesnt give a level up
		if(MonoSingleton<SpawnManager>.Instance.IsInBossWave && !MonoSingleton<SpawnManager>.Instance.BossBeaten)
		{
			// This undoes the minus one for an unbeaten boss wave. With CurrentFaceLevel 13, the
			// value stays 13.
			m_FaceLevelCompleted++;
		}

		// Grinding swaps the success title for the fail title.
		if(MonoSingleton<SpawnManager>.Instance.IsGrinding==false)
		{
			m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_SCREEN_TITLE");
		}
		else
		{
			m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_FAIL_SCREEN_TITLE");
		}
			
		// First face level of the zone that contains the completed face; planet marker i stands
		// for level zoneStartLevel + i.
		int zoneStartLevel = MonoSingleton<LevelManager>.Instance.GetStartingPlanetLevelByLevel(m_FaceLevelCompleted);

		bool hasFocus = false;
		bool isComplete = false;

		// Indices 0 to 4 are regular faces. For example, with zoneStartLevel 10 and completed
		// level 12, markers 0 and 1 are complete and marker 2 gets focus. Any marker at index 5 or
		// above counts as complete during any boss or mega boss wave or once the boss is beaten.
		// It gets focus only in an unbeaten boss wave outside grinding.
		for (int i =0; i< m_PlanetList.Count; i++)
		{
			if (i < 5 )
			{
				isComplete = zoneStartLevel + i < m_FaceLevelCompleted;
				hasFocus  = zoneStartLevel + i == m_FaceLevelCompleted; 
			}
			else
			{
				isComplete = MonoSingleton<SpawnManager>.Instance.IsInBossWave || MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave || MonoSingleton<SpawnManager>.Instance.BossBeaten == COMPLETED;
				hasFocus  = (zoneStartLevel + i == m_FaceLevelCompleted && MonoSingleton<SpawnManager>.Instance.IsInBossWave && !MonoSingleton<SpawnManager>.Instance.BossBeaten && !MonoSingleton<SpawnManager>.Instance.IsGrinding);
			}

			if(hasFocus)
			{
				m_FocusPlanetUI = m_PlanetList[i];
			}

			m_PlanetList[i].Init(zoneStartLevel + i, isComplete, hasFocus, false, false, aDoAnim);
		}


		// The boss marker takes focus under three conditions: the completed level is the zone's
		// last face (zoneStartLevel + FACES_PER_PLANET - 1), the boss was beaten or is being
		// ground, and no mega boss wave is running.
		hasFocus = zoneStartLevel+LevelManager.FACES_PER_PLANET-1 == m_FaceLevelCompleted && (MonoSingleton<SpawnManager>.Instance.BossBeaten || MonoSingleton<SpawnManager>.Instance.IsGrinding) && !MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave;

		if(hasFocus)
		{
			m_FocusPlanetUI = m_Boss;
		}

		// The boss marker counts as completed only while the mega boss wave is running.
		m_Boss.Init(m_FaceLevelCompleted, MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave, hasFocus, true, false, aDoAnim, !MonoSingleton<SpawnManager>.Instance.IsGrinding);

		// The mega boss marker appears only when IsMegaBossAfterThisPlanet reports it for this
		// zone, and it takes focus during its own wave.
		if(MonoSingleton<LevelManager>.Instance.IsMegaBossAfterThisPlanet(zoneStartLevel))
		{
			m_MegaBoss.gameObject.SetActive(true);

			if(MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave)
			{
				m_FocusPlanetUI = m_MegaBoss;
			}

			m_MegaBoss.Init(m_FaceLevelCompleted, MonoSingleton<SpawnManager>.Instance.MegaBossBeaten, MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave, false, true, aDoAnim);
			m_PlanetNavigationLine.width = m_PlanetNavigationLineWidthMegaboss;
			m_PlanetNavigationLine.gameObject.AntiUpdateDownwards();
		}
		else
		{
			m_PlanetNavigationLine.width = m_PlanetNavigationLineWidthNoMegaboss;
			m_PlanetNavigationLine.gameObject.AntiUpdateDownwards();
			m_MegaBoss.gameObject.SetActive(false);
		}

		// Boss-fail tips are shown only when the boss marker holds focus while grinding; every
		// other case draws a normal tip.
		if(m_FocusPlanetUI == m_Boss && MonoSingleton<SpawnManager>.Instance.IsGrinding)
		{
			ShowBossFailTip();
		}
		else
			ShowNormalTip();
	}


	/// <summary>
	/// One roll splits into thirds. Up to 0.33 tries the finger powerup, which must be unlocked and
	/// ready. Above 0.33 up to 0.66 tries armageddon, which must be ready. Anything else, including
	/// a roll whose option is unavailable, falls back to the finger upgrade tip; for example, 0.5
	/// with armageddon not ready shows the finger upgrade tip.
	/// </summary>
	private void ShowBossFailTip()
	{
		float value = UnityEngine.Random.Range(0.0f,1.0f);

		if(value <= 0.33f && MonoSingleton<PowerUpsManager>.Instance.IsPowerUpUnlocked(EPowerUp.FINGER) && MonoSingleton<PowerUpsManager>.Instance.IsPowerUpReadyToUse(EPowerUp.FINGER))
		{
			ShowFailBossTipsUseFingerPowerup(1);
		}
		else
		if(value > 0.33f && value <= 0.66f && MonoSingleton<PowerUpsManager>.Instance.IsPowerUpReadyToUse(EPowerUp.ARMAGEDDON))
		{
			ShowFailBossTipsUseArmageddon(1);
		}
		else
			ShowFailBossTipsImproveFinger(1);
	}

	/// <summary>
	/// Draws a random tip into slot 1, removing each tip that fails from the pool before the next
	/// draw.
	/// </summary>
	private void ShowNormalTip()
    {
		int focusPlanet = -1;
		ObjectiveScreenTips tip;

		int slot = 1;

		for (int i =0; i< m_PlanetList.Count; i++)
		{
			if(m_PlanetList[i].HasFocus())
			{
				focusPlanet = i;
				break;
			}
		}
		
		// fill the list with all the tips
		ObjectiveScreenTips[] tipsArray = (ObjectiveScreenTips[])Enum.GetValues(typeof(ObjectiveScreenTips));
		List<ObjectiveScreenTips> availableTips = new List<ObjectiveScreenTips>(tipsArray.Length);

		for(int j = 0; j < tipsArray.Length; j++)
		{
			availableTips.Add(tipsArray[j]);
		}
		
		// remove POWERUP_AVAILABLE tip if we don't have any powerup unlocked
		if (!MonoSingleton<PowerUpsManager>.Instance.IsAnyPowerupUnlocked())
		{
			availableTips.Remove(ObjectiveScreenTips.SHOW_POWERUP_AVAILABLE);
		}
			
		bool success = false;
			
        // The loop ends at the latest when SHOW_SHOP is drawn, because PromoteTheShop always
        // returns true. Failed tips are removed, so each is tried at most once, and the int
        // overload of Random.Range keeps the index inside the shrinking list.
        while (!success)
        {	
			int randomIndex = UnityEngine.Random.Range(0, availableTips.Count);
			tip = availableTips[randomIndex];
			success = ExecuteTip(tip, slot);
				
			if (!success)
			{
				availableTips.RemoveAt(randomIndex);
			}
        }	
    }


	/// <summary>
	/// Each target method returns false before touching the slot when its condition fails, so a
	/// rejected tip leaves the labels as they were.
	/// </summary>
	private bool ExecuteTip(ObjectiveScreenTips aTip, int aSlot)
	{
		switch (aTip)
		{
			case ObjectiveScreenTips.SHOW_UNLOCKABLE_POWERUP:
				return DisplayUnlockablePowerup(aSlot);

			case ObjectiveScreenTips.SHOW_UPGRADABLE_POWERUP:
				return DisplayUpgradablePowerup(aSlot);

			case ObjectiveScreenTips.SHOW_UPGRADABLE_MONSTER:
				return DisplayBestUpgradableMonster(aSlot);

			case ObjectiveScreenTips.SHOW_UPGRADABLE_FINGER:
				return DisplayUpgradeFinger(aSlot);

			case ObjectiveScreenTips.SHOW_FRENZY_AVAILABLE:
				return DisplayFrenzy(aSlot);

			case ObjectiveScreenTips.SHOW_POWERUP_AVAILABLE:
				return PromotePowerupsUsage(aSlot);

			case ObjectiveScreenTips.SHOW_SHOP:
				return PromoteTheShop(aSlot);

			case ObjectiveScreenTips.SHOW_FUTURE_MONSTER:
				return PromoteNextUnlockableMonster(aSlot);
		}
			
		return false;
    }


	/// <summary>
	/// Picks the cheapest powerup that can currently be unlocked. Powerup icons come from the icon
	/// atlas, while the monster, finger and frenzy tips use the main atlas.
	/// </summary>
	private bool DisplayUnlockablePowerup(int aSlot)
	{
		// return false if there's no unlockable powerup
		ECurveId bestPowerup = GetBestUnlockablePowerup();

		if(bestPowerup == ECurveId.INVALID_ALL)
		{
			return false;
		}

		// setup a tip
		UpgradableConfig uConfig = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(bestPowerup);

		ActionSlot slot = GetActionSlot(aSlot);
		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_CAN_UNLOCK_POWERUP");
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(uConfig.m_LocSection.ToString(), uConfig.m_NameId);
		string atlas = ATLAS_ICON;
		string sprite = uConfig.m_UIIconName;
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

		// The section and target are stored on the slot for its action button.
		slot.m_ActionSection = UpgradeScreen.UpgradeSection.PowerUps;
		slot.m_ActionTarget = bestPowerup;

		return true;
	}


	private bool DisplayBestUpgradableMonster(int aSlot)
	{
		// return false is there's no upgradable monster (never happen : monster are always upgradable)
		ECurveId bestMonster = GetBestUpgradableMonster();

		if(bestMonster == ECurveId.INVALID_ALL)
		{
			return false;
		}

		// setup a tip
		UpgradableConfig uConfig = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(bestMonster);

		ActionSlot slot = GetActionSlot(aSlot);
		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_BEST_UPGRADABLE_MONSTER");
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(uConfig.m_LocSection.ToString(), uConfig.m_NameId);
		string atlas = ATLAS_MAIN;
		string sprite = uConfig.m_UIIconName;
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

		slot.m_ActionSection = UpgradeScreen.UpgradeSection.Monster;
		slot.m_ActionTarget = bestMonster;

		return true;
	}


	/// <summary>
	/// Applies only while the finger itself can still be upgraded; the target is the FINGER curve,
	/// not the finger powerup.
	/// </summary>
	private bool DisplayUpgradeFinger(int aSlot)
	{
		// return false if we can't upgrade the finger speed
		if(CanUpgradeFinger())
		{
			// setup a tip
			ActionSlot slot = GetActionSlot(aSlot);
			slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_CAN_UPGRADE_FINGER");
			slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_FINGER_TITLE");
			string atlas = ATLAS_MAIN;
			string sprite = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(ECurveId.FINGER).m_UIIconName;
			StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

			slot.m_ActionSection = UpgradeScreen.UpgradeSection.PowerUps;
			slot.m_ActionTarget = ECurveId.FINGER;

			return true;
		}
		else
			return false;
	}


	/// <summary>
	/// Passing false keeps MONSTER_POWERUP among the candidates.
	/// </summary>
	private bool DisplayUpgradablePowerup(int aSlot)
	{
		// return false if there's no upgradable powerup
		ECurveId bestPowerup = GetBestUpgradablePowerup(false);

		if(bestPowerup == ECurveId.INVALID_ALL)
		{
			return false;
		}

		// setup a tip
		UpgradableConfig uConfig = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(bestPowerup);

		ActionSlot slot = GetActionSlot(aSlot);
		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_CAN_UPGRADE_POWERUP");
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(uConfig.m_LocSection.ToString(), uConfig.m_NameId);
		string atlas = ATLAS_ICON;
		string sprite = uConfig.m_UIIconName;
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

		slot.m_ActionSection = UpgradeScreen.UpgradeSection.PowerUps;
		slot.m_ActionTarget = bestPowerup;

		return true;
	}


	/// <summary>
	/// The frenzy tip has no upgrade section and uses INVALID_ALL as its target.
	/// </summary>
	private bool DisplayFrenzy(int aSlot)
	{
		// return false if we can't frenzy
		if(MonoSingleton<FrenzyManager>.Instance.CanActivateFrenzy())
		{
			// setup a tip
			ActionSlot slot = GetActionSlot(aSlot);
			slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_CAN_USE_FRENZY_TITLE");
			slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_CAN_USE_FRENZY_DESC");
			string atlas = ATLAS_MAIN;
			string sprite = "ico_powerup_03_UI";
			StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

			slot.m_ActionSection = UpgradeScreen.UpgradeSection.None;
			slot.m_ActionTarget = ECurveId.INVALID_ALL;

			return true;
		}
		else
			return false;
	}


	/// <summary>
	/// The title shows the planet number derived from the monster's unlock level.
	/// </summary>
	private bool PromoteNextUnlockableMonster(int aSlot)
	{
		// return false if all the monsters are already unlocked
		ECurveId nextMonster = GetNextUnlockableMonster(m_FaceLevelCompleted);

		if(nextMonster == ECurveId.INVALID_ALL)
		{
			return false;
		}

		// setup a tip
		UpgradableConfig uConfig = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(nextMonster);
		int planet = MonoSingleton<LevelManager>.Instance.ToPlanetNumber(uConfig.UnlockLevel);

		ActionSlot slot = GetActionSlot(aSlot);
		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_NEXT_UNLOCKABLE_MONSTER", planet.ToString());
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(uConfig.m_LocSection.ToString(), uConfig.m_NameId);
		string atlas = ATLAS_MAIN;
		string sprite = uConfig.m_UIIconName;
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

		slot.m_ActionSection = UpgradeScreen.UpgradeSection.Monster;
		slot.m_ActionTarget = nextMonster;

		return true;
	}


	/// <summary>
	/// Succeeds only while no powerup is active. The target is INVALID_ALL, so only the PowerUps
	/// section is named.
	/// </summary>
	private bool PromotePowerupsUsage(int aSlot)
	{
		// return false if we poowerup are already active
		if(!MonoSingleton<PowerUpsManager>.Instance.IsAnyPowerUpActive())
		{
			// setup a tip
			ActionSlot slot = GetActionSlot(aSlot);
			slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_PROMOTE_POWERUP_TITLE");
			slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_PROMOTE_POWERUP_DESC");
			string atlas = ATLAS_ICON;
			string sprite = "ico_achievement_14_UI";
			StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

			slot.m_ActionSection = UpgradeScreen.UpgradeSection.PowerUps;
			slot.m_ActionTarget = ECurveId.INVALID_ALL;

			return true;
		}
		else
			return false;
	}


	/// <summary>
	/// Always succeeds, which is what guarantees ShowNormalTip terminates.
	/// </summary>
	private bool PromoteTheShop(int aSlot)
	{
		// setup a tip
		ActionSlot slot = GetActionSlot(aSlot);
		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_PROMOTE_SHOP_TITLE");
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_PROMOTE_SHOP_DESC");
		string atlas = ATLAS_ICON;
		string sprite = "ico_bundle_01_UI";
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));

		slot.m_ActionSection = UpgradeScreen.UpgradeSection.Shop;
		slot.m_ActionTarget = ECurveId.INVALID_ALL;

		return true;
	}

	/// <summary>
	/// This and the next two fail tips write the slot unconditionally; ShowBossFailTip makes the
	/// availability checks before calling them.
	/// </summary>
	private void ShowFailBossTipsImproveFinger(int aSlot)
	{
		ActionSlot slot = GetActionSlot(aSlot);
		float value = UnityEngine.Random.Range(0.0f,1.0f);

		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_FAIL_BOSS_PROMOTE_FINGER");
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_FINGER_TITLE");
		string atlas = ATLAS_ICON;
		string sprite = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(ECurveId.FINGER).m_UIIconName;
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));
		
		slot.m_ActionSection = UpgradeScreen.UpgradeSection.PowerUps;
		slot.m_ActionTarget = ECurveId.FINGER;
	}

	private void ShowFailBossTipsUseArmageddon(int aSlot)
	{
		UpgradableConfig uConfig = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(ECurveId.ARMAGEDDON_POWERUP);
		
		ActionSlot slot = GetActionSlot(aSlot);
		
		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_FAIL_BOSS_PROMOTE_ARMAGEDDON");
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(uConfig.m_LocSection.ToString(), uConfig.m_NameId);
		string atlas = ATLAS_ICON;
		string sprite = uConfig.m_UIIconName;
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));
		
		slot.m_ActionSection = UpgradeScreen.UpgradeSection.PowerUps;
		slot.m_ActionTarget = ECurveId.ARMAGEDDON_POWERUP;
	}

	private void ShowFailBossTipsUseFingerPowerup(int aSlot)
	{
		UpgradableConfig uConfig = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(ECurveId.FINGER_POWERUP);
		
		ActionSlot slot = GetActionSlot(aSlot);
		
		slot.m_NextActionTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_FAIL_BOSS_PROMOTE_FINGER_POWERUP");
		slot.m_NextActionDescLabel.text = MonoSingleton<LocManager>.Instance.GetString(uConfig.m_LocSection.ToString(), uConfig.m_NameId);
		string atlas = ATLAS_ICON;
		string sprite = uConfig.m_UIIconName;
		StartCoroutine(slot.m_NextActionIcon.ChangeAtlasAndSprite(atlas, sprite));
		
		slot.m_ActionSection = UpgradeScreen.UpgradeSection.PowerUps;
		slot.m_ActionTarget = ECurveId.FINGER_POWERUP;
		
	}



	/// <summary>
	/// Returns the one built slot for any index, so every caller gets the same labels.
	/// </summary>
	private ActionSlot GetActionSlot(int aSlot)
	{
		return m_Slot1;
	}


	// Callback for button
	public void OnClickAction1()
	{

	}

	
	/// <summary>
	/// Blur is released in both cases. With animation, the close callback and deactivation wait for
	/// the out-done event. Without it, the object is deactivated at once, and OnDisable clears the
	/// close callback without calling it.
	/// </summary>
	public void Close(bool aPlayAnim)
	{
		MonoSingleton<BlurCamera>.Instance.BlurOut(this);

		if(aPlayAnim)
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_GUI_Feedback_PopupOut.ToString());
			m_ScreenAnimator.Play("UI_Anim_Face_ResultOut");
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	

	public void OnClickContinue()
	{
		Close(true);
	}



	// global methods
	private ECurveId GetBestUnlockablePowerup()
	{
		// INVALID_ALL is the no-result value that every tip method checks for.
		ECurveId bestPowerup = ECurveId.INVALID_ALL;

		// get all powerups which are not unlocked
		List<ECurveId> lockedPowerUpList = MonoSingleton<PowerUpsManager>.Instance.GetLockedPowerUps();

		// remove the one can't be unlocked 
		if(lockedPowerUpList!=null && lockedPowerUpList.Count>0)
		{
			// Removing at i and stepping i back keeps the following entry from being skipped.
			for(int i=0; i<lockedPowerUpList.Count; i++ )
			{
				if(!MonoSingleton<UpgradeManager>.Instance.CanUnlockUpgrade(lockedPowerUpList[i]))
				{
					lockedPowerUpList.RemoveAt(i);
					i--;
				}
			}

			// get the cheapest one
			if(lockedPowerUpList.Count>=2)
			{
				bestPowerup = GetCheapestUnlockFromList(lockedPowerUpList);
			}
			else if( lockedPowerUpList.Count==1)
			{
				bestPowerup = lockedPowerUpList[0];
			}
			else
			{
				// list is empty : nothing to do
			}
		}

		return bestPowerup;
	}


	private ECurveId GetBestUpgradablePowerup(bool aBossSpecific)
	{
		// aBossSpecific true drops MONSTER_POWERUP from the candidates; the caller in this class
		// passes false.
		ECurveId bestPowerup = ECurveId.INVALID_ALL;
		
		// get all powerups which are unlocked
		List<ECurveId> upgradablePowerupList = MonoSingleton<PowerUpsManager>.Instance.GetUnlockedPowerUps();

		if(aBossSpecific)
		{
			upgradablePowerupList.Remove(ECurveId.MONSTER_POWERUP);
		}

		// remove the one can't be upgraded 
		if(upgradablePowerupList!=null && upgradablePowerupList.Count>0)
		{	
			// Same removal pattern as in GetBestUnlockablePowerup, here keeping only powerups that
			// CanUpgradeObject accepts.
			for(int i=0; i<upgradablePowerupList.Count; i++ )
			{
				if(!MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(upgradablePowerupList[i]))
				{
					upgradablePowerupList.RemoveAt(i);
					i--;
				}
			}
			
			// get the cheapest one
			if(upgradablePowerupList.Count>=2)
			{
				bestPowerup = GetCheapestUpgradeFromList(upgradablePowerupList);
			}
			else if( upgradablePowerupList.Count==1)
			{
				bestPowerup = upgradablePowerupList[0];
			}
			else
			{
				// list is empty : nothing to do
			}
		}

		return bestPowerup;
	}


	private ECurveId GetBestUpgradableMonster()
	{
		// Unlike the powerup search, this one builds a fresh list of curve ids from the monster
		// configs that CanUpgradeObject accepts.
		ECurveId bestMonster = ECurveId.INVALID_ALL;
		
		// get all monsters that can be upgraded
		List<UpgradableConfig> upgradableMonsterList = MonoSingleton<UpgradeManager>.Instance.GetMonsterConfigs();

		List<ECurveId> upgradableMonsterCurveList = new List<ECurveId>();
		
		if(upgradableMonsterList!=null && upgradableMonsterList.Count>0)
		{
			for(int i=0; i< upgradableMonsterList.Count; i++ )
			{
				if(MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(upgradableMonsterList[i].m_CurveId))
				{
					upgradableMonsterCurveList.Add(upgradableMonsterList[i].m_CurveId);
				}
			}
			
			// get the cheapest one
			if(upgradableMonsterCurveList.Count>=2)
			{
				bestMonster = GetCheapestUpgradeFromList(upgradableMonsterCurveList);
			}
			else if( upgradableMonsterCurveList.Count==1)
			{
				bestMonster = upgradableMonsterCurveList[0];
			}
			else
			{
				// list is empty : nothing to do
			}
			
		}	

		return bestMonster;
	}


	private ECurveId GetCheapestUpgradeFromList(List<ECurveId> aList)
	{
		ECurveId cheapestObject = ECurveId.INVALID_ALL;
		// Starting ceiling for the search: only a price that compares lower replaces it, so if
		// none does, the result stays INVALID_ALL. Because the test is strict, the first of
		// equally priced entries wins.
		MobUnit cheapestPrice = new MobUnit(1000, 18277);
		
		for(int i=0; i<aList.Count; i++)
		{
			MobUnit priceFromList = MonoSingleton<UpgradeManager>.Instance.GetObjectUpgradePrice(aList[i]);
			
			if(priceFromList < cheapestPrice)
			{
				cheapestPrice = priceFromList;
				cheapestObject = aList[i];
			}
		}
		
		return cheapestObject;
	}
	


	private ECurveId GetCheapestUnlockFromList(List<ECurveId> aList)
	{
		ECurveId cheapestObject = ECurveId.INVALID_ALL;
		// Same search as GetCheapestUpgradeFromList, but it compares each config's m_UnlockPrice
		// instead of the current upgrade price.
		MobUnit cheapestPrice = new MobUnit(1000, 18277);
		
		for(int i=0; i<aList.Count; i++)
		{
			MobUnit priceFromList = MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(aList[i]).m_UnlockPrice;
			
			if(priceFromList < cheapestPrice)
			{
				cheapestPrice = priceFromList;
				cheapestObject = aList[i];
			}
		}
		
		return cheapestObject;
	}


	private bool CanUpgradeFinger()
	{
		return MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(ECurveId.FINGER);
	}


	/// <summary>
	/// Finds the monster with the smallest UnlockLevel strictly above aFaceLevel. For example,
	/// unlock levels 5, 15 and 20 with aFaceLevel 12 give the level-15 monster. With aFaceLevel 20
	/// none qualifies, so INVALID_ALL is returned.
	/// </summary>
	private ECurveId GetNextUnlockableMonster(int aFaceLevel)
	{
		ECurveId nextMonster = ECurveId.INVALID_ALL;	
		int unlockFaceLevel = int.MaxValue;
		
		// get all monster configs
		List<UpgradableConfig> upgradableMonsterList = MonoSingleton<UpgradeManager>.Instance.GetMonsterConfigs();
		
		if(upgradableMonsterList!=null && upgradableMonsterList.Count>0)
		{
			for(int i=0; i< upgradableMonsterList.Count; i++ )
			{
				if(upgradableMonsterList[i].UnlockLevel < unlockFaceLevel && upgradableMonsterList[i].UnlockLevel > aFaceLevel)
				{
					unlockFaceLevel = upgradableMonsterList[i].UnlockLevel;
					nextMonster = upgradableMonsterList[i].m_CurveId;
				}
			}
		}

		return nextMonster;
	}

}
