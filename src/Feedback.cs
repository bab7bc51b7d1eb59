using System.Collections;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

public enum ESFXs
{
    SFX_GUI_Feedback_BubbleIn,
    SFX_GUI_Feedback_BubbleOut,
    SFX_GUI_Feedback_PopupIn,
    SFX_GUI_Feedback_PopupOut,
    SFX_GUI_OptionMenu_Activate,
    SFX_GUI_OptionMenu_Desactivate,
    SFX_GUI_Select_PauseMenuSlideOut,
    SFX_GUI_Select_SelectArtifact
}

/// <summary>
/// The game's sounds, through the audio plug-in.
/// </summary>
public class AudioManager : MonoSingleton<AudioManager>
{
    public void PlaySound(string aSoundName, float aVolume = 1f, float aDelay = 0f, float aStartTime = 0f)
    {
        AudioController.Play(aSoundName, aVolume, aDelay, aStartTime);
    }
}

/// <summary>
/// The blur behind popups, on while any screen asks for it.
/// </summary>
public class BlurCamera : MonoSingleton<BlurCamera>
{
    readonly HashSet<Object> m_Requesters = new HashSet<Object>();

    public bool IsBlurred
    {
        get { return m_Requesters.Count > 0; }
    }

    public void BlurIn(Object aRequester)
    {
        m_Requesters.Add(aRequester);
    }

    public void BlurOut(Object aRequester)
    {
        m_Requesters.Remove(aRequester);
    }
}

/// <summary>
/// Shakes game objects about their place.
/// </summary>
public class ShakeManager : MonoSingleton<ShakeManager>
{
    /// <summary>
    /// Shakes the object by up to aAmount each frame for aDuration seconds (real time) after
    /// aDelay, then puts it back; a aFadeOut from 0 to 1 is the part of the shake that calms down,
    /// a negative one none.
    /// </summary>
    public Coroutine Shake(GameObject aTarget, Vector3 aAmount, float aDuration, float aDelay, float aFadeOut)
    {
        return StartCoroutine(DoShake(aTarget.transform, aAmount, aDuration, aDelay, aFadeOut));
    }

    IEnumerator DoShake(Transform aTarget, Vector3 aAmount, float aDuration, float aDelay, float aFadeOut)
    {
        if (aDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(aDelay);
        }
        Vector3 start = aTarget.localPosition;
        float elapsed = 0f;
        while (elapsed < aDuration && aTarget != null)
        {
            float strength = aFadeOut > 0f ? Mathf.Clamp01((aDuration - elapsed) / (aDuration * aFadeOut)) : 1f;
            aTarget.localPosition = start + Vector3.Scale(aAmount, new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f))) * strength;
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        if (aTarget != null)
        {
            aTarget.localPosition = start;
        }
    }
}

/// <summary>
/// Put beside an animator: the animation events it sends reach m_Event.
/// </summary>
public class AnimationEventReceiver : UnityBehaviour
{
    public MobsEvent<string> m_Event;

    public void OnAnimationEvent(string aEvent)
    {
        m_Event.Invoke(aEvent);
    }
}

public class UIButtonMob : UIButton
{
}
