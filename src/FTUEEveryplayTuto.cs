/*
 * Runs a one-time in-game tutorial for recording and sharing gameplay with Everyplay, driven by
 * Update checking two condition properties each frame. The first stage offers the tutorial in a
 * yes/no popup. It then points a finger at the options button and the record-and-share option
 * until the player opens settings, or leaves through cloud or home. The second stage explains the
 * record button and starts recording; once fewer than 10 mobs remain, Update stops the recording
 * if it is still running and shows how to stop and share. The boolean fields are shared progress
 * flags persisted by Save and Load, and Complete sets them so neither stage runs again until
 * ResetGame clears them.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;
using FrimaTools;
using BelmeZa;

public class FTUEEveryplayTuto : FTUEBaseStep, FTUE
{
	protected bool m_RecordOptionShown 		= false;
	protected bool m_RecordEnabled 			= false;
	protected bool m_RecordAnalysed 		= false;
	protected bool m_OptionsOpenedAndClosed = false;
	
	protected bool m_RecStarted 			= false;
	protected bool m_ShareStarted 			= false; 
	
	protected bool m_IsCompleted 			= false;	    		   
	
	/// <summary>
	/// When true, the tutorial presses buttons itself: OnWantToLearn opens the options and
	/// TeachToUseRecord presses the record button once their bubbles close.
	/// </summary>
	private bool m_AutomaticClickin = true;	
	/// <summary>
	/// Set only when the record bubble closes, and cleared by Update or StopTeachToRecord; while
	/// set, Update waits for the mob count to drop before calling ShowLastStep. It is not saved, so
	/// a reload drops a pending last step.
	/// </summary>
	private bool m_TryShowLastStep 			= false;	   
	
	protected int m_RotationFinger = 45;
	protected TextBubblePosition m_PositionText = TextBubblePosition.Bottom;
	
	
	protected ECurveId m_PowerUpID;
	
	public bool m_ShownText;
	/// <summary>
	/// Set once the player has been pointed toward the options; it turns ShouldOfferToTeach off and
	/// is required by ShouldTeachToUseRecord.
	/// </summary>
	protected bool m_OpenMenuPointed;
    protected UpgradeScreen.UpgradeSection m_PanelToOpen;
	
	public bool IsComplete 
	{ 
		get
		{
			return (m_IsCompleted); 
		}
	}
	
	public bool IsEarlyGameFtue
	{
		get
		{
			return false;
		}
	}
	
	/// <summary>
	/// Writes seven booleans in a fixed order that Load relies on. m_OpenMenuPointed and
	/// m_TryShowLastStep are not persisted: Load sets m_OpenMenuPointed back from
	/// m_OptionsOpenedAndClosed, and m_TryShowLastStep starts false.
	/// </summary>
	public void Save(BinaryWriter aWriter)
	{
		aWriter.Write(m_RecordOptionShown);
		aWriter.Write(m_RecordEnabled);
		aWriter.Write(m_RecordAnalysed);

		aWriter.Write(m_RecStarted);
		aWriter.Write(m_ShareStarted);
		
		aWriter.Write(m_IsCompleted);
		aWriter.Write(m_OptionsOpenedAndClosed);
	}
    
	public void Load(BinaryReader aReader, int aVersion)
	{
		// Saves older than version 6 hold no data for this step, so nothing is read and the fields
		// keep their current values.
		if (aVersion >= 6)
		{
			m_RecordOptionShown = aReader.ReadBoolean();
			m_RecordEnabled = aReader.ReadBoolean();
			m_RecordAnalysed = aReader.ReadBoolean();
			m_RecStarted = aReader.ReadBoolean();
			m_ShareStarted = aReader.ReadBoolean();
			m_IsCompleted = aReader.ReadBoolean();			
			m_OptionsOpenedAndClosed =  aReader.ReadBoolean();
			// The menu was pointed at before the options could be opened and closed.
			m_OpenMenuPointed = m_OptionsOpenedAndClosed;
		}
	}
	
	/// <summary>
	/// Clears the progress flags so the offer can appear again; m_TryShowLastStep and m_ShownText
	/// are left as they are, and the finger rotation becomes -45 rather than the initial 45.
	/// </summary>
	public virtual void ResetGame()
	{					
		m_RotationFinger = -45;
		m_PositionText = TextBubblePosition.Bottom;
		
		m_RecordOptionShown 		= false;
		m_RecordEnabled 			= false;
		m_RecordAnalysed			= false;
		m_RecStarted 				= false;
		m_ShareStarted 				= false;
		m_IsCompleted 				= false;
		m_OptionsOpenedAndClosed 	= false;
        m_OpenMenuPointed = false;
	}
        
	public void OnGameManagersCreated() 
	{
		if (IsComplete == false) 
		{

		}
	}
	
	public void StartFTUE()
	{
		
	}

	#region FTUE Observable Pattern

	public void RegisterOnFTUEOver(Action<FTUE> aCallback)
	{
		
	}

	public void UnregisterOnFTUEOver(Action<FTUE> aCallback)
	{
		
	}

	#endregion
	
	#region Public function for children

	/// <summary>
	/// Points the finger screen at aTarget through aCam, or through the first game UI screen camera
	/// when aCam is null, on the named layer. The finger screen is hidden before it is shown, so a
	/// new target replaces the previous finger. Does nothing when AdditionalCheclShowFTUE returns
	/// false.
	/// </summary>
	public void ShowFingerOnSomeButton(GameObject aTarget, int aRotation, Camera aCam = null, string aLayerName = "MenuTutorial")
	{
		if (AdditionalCheclShowFTUE())
		{
            Camera lCamToUse = BelmeZa.MonoSingleton<GameManager>.Instance.m_GameUI.m_ScreenCameras[0];
			if(aCam != null)
			{
				lCamToUse = aCam;
			}
			
			GameObject lPointedObj = aTarget;

			FingerScreenInfo lFingerInfo = new FingerScreenInfo(		EFingerType.PointingFinger,
																	lCamToUse,
                                                                    lPointedObj.transform,
																	aRotation,
																	aShowdestination : false);	
												
			BelmeZa.ScreenManager.Layer lLayer = ScreenManager.Instance.GetLayerByName(aLayerName);
			ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));							
            ScreenManagerMobs.Instance.ShowScreen(			ScreenEnumMapper.GetValue(EScreen.FingerScreen),
															lFingerInfo,
															lLayer);
			
			// Any pointed finger counts as having pointed at the menu, which keeps
			// ShouldOfferToTeach false from here on.
			m_OpenMenuPointed = true;

            // Hides the finger when SpawnManager raises OnStateDestroyObjects, so it does not stay
            // on screen past that point.
            SpawnManager.Instance.OnStateDestroyObjects.Register(this.Spawnmanager_OnDestroy, this);		
		}
	}
	
	/// <summary>
	/// Coroutine used by ShowLastStep to hide the share finger after aSec seconds, for example 5.
	/// </summary>
	public IEnumerator WaitAndHideFinger(float aSec)
	{
		yield return new WaitForSeconds(aSec);
		ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
	}
	
	protected void Spawnmanager_OnDestroy()
    {
		ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
	}
		
	#endregion
	
	#region Virtual functions for children
		
	protected virtual void CheckSkipStep()
	{

	}
	
	#endregion
	
	#region Teach to record

	/// <summary>
	/// The offer takes priority, and the teach stage is considered only when the offer conditions
	/// fail. Each stage sets a flag as it starts (m_OpenMenuPointed, m_RecordAnalysed) so that it
	/// fires once.
	/// </summary>
	public void Update()
	{							
		if (ShouldOfferToTeach)
		{
			OfferToTeach();
		}
		else if (ShouldTeachToUseRecord)
		{
			TeachToUseRecord();
		}
		
		if (m_TryShowLastStep)
		{
			// Waits until fewer than 10 mobs remain: 9 passes, 10 keeps waiting. The flag is
			// cleared before the recording check, so if recording has already stopped, the last
			// step is dropped rather than retried.
			if (ObjectiveManager.Instance.GetRemainingMobCount() < 10)
			{
				m_TryShowLastStep = false;
				if (Everyplay.IsRecording())
				{
					Everyplay.StopRecording();
					ShowLastStep();
				}
			}			
		}
	}

	public bool ShouldOfferToTeach
	{
		get
		{
			// True only for a fresh tutorial with none of its flags set, on a supported device,
			// with at least 15 mobs, a face level above 12, and no quit button or transition
			// active. Example: face level 12 with 20 mobs returns false.
			return (EveryplayManager.IsInstantiated &&
					MonoSingleton<EveryplayManager>.Instance.IsDeviceSupported &&
					m_IsCompleted == false &&
                    m_OpenMenuPointed == false &&
					m_RecordAnalysed == false &&
					m_RecordEnabled == false &&
					m_OptionsOpenedAndClosed == false &&
					m_RecStarted == false &&
					m_ShareStarted == false &&
					MobManager.IsInstantiated &&
					MobManager.Instance.Initialized &&
					MobManager.Instance.GetMobCount() >= 15 &&                
					EndlessDataCenter.Instance.CurrentFaceLevel > 12 &&
					GameManager.Instance.AnyQuitButton == false &&
					GameManager.Instance.m_IsDoingTransition == false
			);
		}
	}
	
	public void OfferToTeach()
	{
		// Yes leads to OnWantToLearn and no leads to OnNoThxBye, which completes the step.
		PopupManagerMobs.Instance.ShowYesNoPopup( 	/*aTitle:  			*/LocManager.Instance.GetString("TUTORIAL_POPUP", "TUTORIAL_EVERYPLAY_FTUE_TITLE"),
													/*aMessage:			*/LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_EVERYPLAY_FTUE_PART1", PlayerProfile.Instance.PlayerName),
													/*aSecondaryMessage:*/ string.Empty,
													/*aYesText:			*/LocManager.Instance.GetString(LocData.SECTION_POPUP,"POPUP_FUGLY_VIDEO_AD_POWERUP_BUTTON_YES"),
													/*aNoText:			*/LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_BUTTON_NO"),
													/*aYesCallback:		*/this.OnWantToLearn,
													/*aNoCallback:		*/this.OnNoThxBye,
													null,
													/*aImmediate:		*/false);
		
		// Set right after showing the popup so ShouldOfferToTeach is false on the next frame and
		// the popup is not shown again while it waits for an answer.
		m_OpenMenuPointed = true;
	}
	
	public void OnWantToLearn()
	{
		BubbleScreenManager.TextBubbleCreationInfo lInfo = new BubbleScreenManager.TextBubbleCreationInfo();		
        lInfo.m_Texts = new string[] { LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_EVERYPLAY_FTUE_OPTIONS_PART2") };		
		lInfo.m_Position = TextBubblePosition.Bottom;
		// Runs when the player dismisses the bubble: it saves progress under the FTUE manager id,
		// then moves on to pointing at the record-and-share option.
		lInfo.m_OnClose = delegate (BubbleScreenManager.TextBubbleInfo bubbleInfo) 
		{
			ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));

			if (m_AutomaticClickin)
			{
				GameManager.Instance.m_GameUI.ShowOptions();
			}
			
			SaveManager.Instance.Save(ApplicationConfig.ManagerId.FTUEManager.ToString());
			
			ShowToogleStep();
		};
		BubbleScreenManager.Instance.ShowTextBubble(lInfo);
		
		ShowFingerOnSomeButton(GameManager.Instance.m_GameUI.GetOptionMenuButton().gameObject, -45);
		
		m_OpenMenuPointed = true;
	}
	
	public void OnNoThxBye()
	{
		Complete();
	}
	
	public void ShowToogleStep()
	{
		ShowFingerOnSomeButton(ScreenManagerMobs.Instance.GetOptionScreen().m_RecordAndShare, -45, aCam: ScreenManagerMobs.Instance.GetOptionScreen().m_ScreenCameras[0]);
		
		// OnShouldHideFinger stays registered until the player opens settings or leaves through
		// cloud or home.
		ScreenManagerMobs.Instance.GetOptionScreen().m_OnOpenOrCloseAScreen.Register(OnShouldHideFinger, this);		
		
		m_RecordOptionShown = true;		
	}
	
	private void OnShouldHideFinger(OptionButton aOptionsButton)
	{
		ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
		
		// Cloud or home means the player left the options without reaching settings, so the
		// tutorial ends. Any other button only hides the finger and keeps listening.
		if (aOptionsButton == OptionButton.CLOUD || aOptionsButton == OptionButton.HOME)
		{
			ScreenManagerMobs.Instance.GetOptionScreen().m_OnOpenOrCloseAScreen.Unregister(OnShouldHideFinger);
			Complete();
		}
		else if (aOptionsButton == OptionButton.SETTING)
		{
			// Opening settings is what ShouldTeachToUseRecord waits for, together with
			// record-and-share being enabled in the player profile.
			m_OptionsOpenedAndClosed = true;
			ScreenManagerMobs.Instance.GetOptionScreen().m_OnOpenOrCloseAScreen.Unregister(OnShouldHideFinger);
		}
	}

	private bool ShouldTeachToUseRecord
	{
		get
		{
			// Second stage: needs the options step finished, record-and-share enabled in the
			// profile, something doomable in the spawn manager, and an unpaused game that is not
			// leaving, quitting or transitioning.
			return (EveryplayManager.IsInstantiated &&
					MonoSingleton<EveryplayManager>.Instance.IsDeviceSupported &&
					m_IsCompleted == false &&
					m_OpenMenuPointed == true &&
					m_OptionsOpenedAndClosed == true &&
					m_RecordAnalysed == false &&
					PlayerProfile.Instance.RecordAndShare &&
					m_RecStarted == false &&
					m_ShareStarted == false &&
					SpawnManager.Instance.IsAnythingDoomable &&
					GameManager.Instance.IsGamePaused == false &&
					GameManager.Instance.HasStartedToLeave == false &&
					GameManager.Instance.AnyQuitButton == false &&
					GameManager.Instance.m_IsDoingTransition == false
			);
		}
	}
	
	public void TeachToUseRecord()
	{
		BubbleScreenManager.TextBubbleCreationInfo lInfo = new BubbleScreenManager.TextBubbleCreationInfo();
        lInfo.m_Texts = new string[] { LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_EVERYPLAY_FTUE_CAMERA_PART3"), LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_EVERYPLAY_FTUE_RECORD_PART4") };
		lInfo.m_Position = TextBubblePosition.Top;
		// On close, the flags mark recording as started and the last step as pending.
		// StopTeachToRecord is then hooked to recording stopping, player quit and pre-prestige
		// reset, so each of those completes the step and stops the recording.
		lInfo.m_OnClose = delegate (BubbleScreenManager.TextBubbleInfo bubbleInfo) 
		{
			ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
			
			RecordAndShareHUD lRecordHud = GameManager.Instance.m_GameUI.m_RecordAndShareHUD;
			if (m_AutomaticClickin)
			{
				lRecordHud.OnRecordButton();
			}
			m_RecordAnalysed = true;
			m_RecordEnabled = true;
			m_RecordOptionShown = true;
			m_RecStarted = true;			
			m_TryShowLastStep = true;
			SaveManager.Instance.Save(ApplicationConfig.ManagerId.FTUEManager.ToString());

			Everyplay.RecordingStopped += StopTeachToRecord;

            GameManager.Instance.m_PlayerQuitEvent.Register(this.StopTeachToRecord, this);
            PrestigeManager.PrePrestigeResetEvent.Register(this.StopTeachToRecord, this);

			// Complete leaves m_TryShowLastStep set, so Update can still show the last step later.
			Complete();
		};
		
		// When slide 1 displays, the finger moves from the HUD to the record button, and the
		// record panel is opened first if it is closed.
		lInfo.m_OnSlideDisplay = delegate (int aSlide) 
		{
			if (aSlide == 1)
			{
				ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
				
				if (GameManager.Instance.m_GameUI.m_RecordAndShareHUD.IsPanelOpen == false)
				{
					GameManager.Instance.m_GameUI.m_RecordAndShareHUD.OnPanelButton();
				}
				
				ShowFingerOnSomeButton(GameManager.Instance.m_GameUI.m_RecordAndShareHUD.m_RecordButton.gameObject, 135);
			}
		};
		
		// Set immediately, before the bubble closes, so ShouldTeachToUseRecord turns false and
		// this bubble is shown only once.
		m_RecordAnalysed = true;
		
		BubbleScreenManager.Instance.ShowTextBubble(lInfo);
		
		ShowFingerOnSomeButton(GameManager.Instance.m_GameUI.m_RecordAndShareHUD.gameObject, 135);
	}
	
	/// <summary>
	/// Complete runs first so the step counts as done. The handlers are removed before the recording
	/// stops, so stopping it does not come back here, and later recordings are left alone.
	/// </summary>
	private void StopTeachToRecord()
	{
		Complete();		
		Everyplay.RecordingStopped -= StopTeachToRecord;
		GameManager.Instance.m_PlayerQuitEvent.Unregister(this.StopTeachToRecord);
		PrestigeManager.PrePrestigeResetEvent.Unregister(this.StopTeachToRecord);
		m_TryShowLastStep = false;
		Everyplay.StopRecording();	
	}
	
	private void ShowLastStep()
	{		
		BubbleScreenManager.TextBubbleCreationInfo lInfo = new BubbleScreenManager.TextBubbleCreationInfo();
        lInfo.m_Texts = new string[] { LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_EVERYPLAY_FTUE_STOP_PART5"), LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_EVERYPLAY_FTUE_SHARE_PART6") };
		lInfo.m_Position = TextBubblePosition.Top;
		// The game stays paused from the closing of this bubble until the record HUD closes, when
		// OnSharedOrClosed unpauses with the same reason string.
		lInfo.m_OnClose = delegate (BubbleScreenManager.TextBubbleInfo bubbleInfo) 
		{
			GameManager.Instance.Paused(true, "FTUE_RECORDING");
			GameManager.Instance.m_GameUI.m_RecordAndShareHUD.m_OnCloseHud.Register(OnSharedOrClosed, this);
		};
		
		// Slide 1 presses stop on the player's behalf, then points at the share button on the
		// MainMenu layer for 5 seconds and clears m_DisableFallthrough again.
		lInfo.m_OnSlideDisplay = delegate (int aSlide) 
		{
			if (aSlide == 1)
			{
				ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
				
				GameManager.Instance.m_GameUI.m_RecordAndShareHUD.OnStopButton();
				
				ShowFingerOnSomeButton(GameManager.Instance.m_GameUI.m_RecordAndShareHUD.m_ShareButton.gameObject, 135, aLayerName: "MainMenu");
				
				StartCoroutine(WaitAndHideFinger(5));
				
				GameManager.Instance.m_GameUI.m_RecordAndShareHUD.m_DisableFallthrough = false;
			}
		};
		
		BubbleScreenManager.Instance.ShowTextBubble(lInfo);
		
		Complete();
		
		// The record panel is opened so the stop button can be pointed at, and
		// m_DisableFallthrough stays set until slide 1 clears it.
		if (GameManager.Instance.m_GameUI.m_RecordAndShareHUD.IsPanelOpen == false)
		{
			GameManager.Instance.m_GameUI.m_RecordAndShareHUD.OnPanelButton();
		}
		
		GameManager.Instance.m_GameUI.m_RecordAndShareHUD.m_DisableFallthrough = true;
		
		ShowFingerOnSomeButton(GameManager.Instance.m_GameUI.m_RecordAndShareHUD.m_StopButton.gameObject, 135);
	}
	
	private void OnSharedOrClosed()
	{
		GameManager.Instance.Paused(false, "FTUE_RECORDING");
		GameManager.Instance.m_GameUI.m_RecordAndShareHUD.m_OnCloseHud.Unregister(OnSharedOrClosed);
	}
	
	#endregion

	/// <summary>
	/// Hook for subclasses to block any finger; returning false makes ShowFingerOnSomeButton do
	/// nothing.
	/// </summary>
	protected virtual bool AdditionalCheclShowFTUE()
	{
		return (true);
	}

	/// <summary>
	/// Acts once: sets the progress flags true, saves through FTUEManager and sends the event.
	/// m_OptionsOpenedAndClosed is not set, but m_IsCompleted alone makes both stage conditions
	/// false.
	/// </summary>
	protected virtual void Complete()
	{
		if (IsComplete == false)
		{			
			m_ShownText = true;
			m_IsCompleted = true;
			m_OpenMenuPointed = true;
			m_RecordAnalysed = true;
			m_RecordEnabled = true;
			m_RecordOptionShown = true;
			m_RecStarted = true;
			m_IsCompleted = true;
			m_ShareStarted = true;
			
			MonoSingleton<FTUEManager>.Instance.Save();
			SendEvent();
		}		
	}
}
