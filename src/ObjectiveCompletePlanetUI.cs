/*
 * Shows one objective planet entry: a label, three state visuals (incomplete, next, completed)
 * that share one planet icon, and success or fail checkmarks. Init must run first, because it
 * stores the focus, boss and win flags that DoFocusAnimation reads later. A focused entry is drawn
 * as completed. If Init is asked to animate, its checkmarks stay hidden until DoFocusAnimation
 * runs. That method shakes the object, reveals the completed visuals, shows the matching checkmark
 * with a sound and a star burst, enables the scale tween and calls back. Boss and mega boss
 * entries show localized titles instead of a planet-face number and keep their icons.
 */
using UnityEngine;
using System.Collections;
using BelmeZa;

public class ObjectiveCompletePlanetUI : UnityBehaviour
{
    public UILabel m_TextLabel;
    public GameObject m_Incomplete;
    public GameObject m_Next;
    public GameObject m_Completed;
    public GameObject m_Checkmark;
    public GameObject m_FailCheckmark;

    private bool m_HasFocus = false;
    private bool m_IsBoss = false;
    private bool m_HasWin = false;

    public bool HasFocus()
    {
        return m_HasFocus;
    }

    /// <summary>
    /// The label is "planet-face": if ToPlanetNumber gives 3 and ToFaceNumber gives 2, the text is
    /// "3-2". aHasWin only changes the outcome for boss entries in the animation.
    /// </summary>
    public void Init(int aFaceLevel, bool aIsCompleted, bool aHasFocus, bool aIsBoss, bool aIsMegaBoss, bool aDoAnim, bool aHasWin = true)
    {
        m_HasFocus = aHasFocus;
        m_IsBoss = aIsBoss;
        m_HasWin = aHasWin;
        // The focused entry is forced to completed, so its incomplete visual is hidden even when
        // the caller passes false.
        if (m_HasFocus)
            aIsCompleted = true;
        m_Incomplete.SetActive(!aIsCompleted);
        m_Completed.SetActive(aIsCompleted);
        m_Next.SetActive(aHasFocus);

        if (m_HasFocus)
        {
            // The checkmarks stay hidden so DoCompletedAnimation can reveal them; the fail
            // checkmark is optional, hence the null check.
            if (aDoAnim)
            {
                m_Checkmark.SetActive(false);
                if (m_FailCheckmark != null)
                    m_FailCheckmark.SetActive(false);
            }
            else
            {
                GetComponent<TweenScale>().enabled = true;
                m_Checkmark.SetActive(true);
            }
        }
        else
            m_Checkmark.SetActive(aIsCompleted);
        GetComponent<TweenScale>().enabled = false;
        if (aIsBoss || aIsMegaBoss)
        {
            // A regular boss hides the fail mark here, while a mega boss leaves it as it was.
            if(aIsBoss)
            {
                m_TextLabel.text = LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_BOSS_TITLE");
                m_FailCheckmark.SetActive(false);
            }
            else
            {
                m_TextLabel.text = LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_MEGABOSS_TITLE");
            }
            
        }
        else
        {
            m_TextLabel.text = LevelManager.Instance.ToPlanetNumber(aFaceLevel) + "-" + LevelManager.Instance.ToFaceNumber(aFaceLevel);

            // The same icon goes on all three state objects, so toggling between them never
            // changes the planet picture; SetDirty marks each sprite for redraw.
            string lPlanetIcon = LevelManager.Instance.GetPlanetIconByFaceLevel(aFaceLevel);
            UISprite lCurSprite = m_Incomplete.GetComponent<UISprite>();
            lCurSprite.spriteName = lPlanetIcon;
            lCurSprite.SetDirty();
            lCurSprite = m_Next.GetComponent<UISprite>();
            lCurSprite.spriteName = lPlanetIcon;
            lCurSprite.SetDirty();
            lCurSprite = m_Completed.GetComponent<UISprite>();
            lCurSprite.spriteName = lPlanetIcon;
            lCurSprite.SetDirty();
        }
    }

    /// <summary>
    /// An entry without focus starts nothing and never calls aAnimationDone, so callers that wait
    /// on it must check HasFocus first.
    /// </summary>
    public void DoFocusAnimation(System.Action aAnimationDone)
    {
        if(m_HasFocus)
            StartCoroutine(DoCompletedAnimation(aAnimationDone));
    }
    
    private IEnumerator DoCompletedAnimation(System.Action aCompleteCallback)
    {
        // 0.2 × 5 = 1 second of shake; the coroutine waits exactly that long before it swaps
        // visuals.
        float shakeDuration = .2f * 5f;

        ShakeManager.Instance.Shake(gameObject, new Vector3(0.05f, 0.05f, 0.05f), shakeDuration, 0f, -1f);
        yield return new WaitForSeconds(shakeDuration);

        m_Next.SetActive(true);
        m_Completed.SetActive(true);
        m_Incomplete.SetActive(false);

        // Non-boss entries get the success mark whatever m_HasWin is; only a boss with no win gets
        // the fail mark and the other sound.
        if (!m_IsBoss || m_HasWin)
        {
            m_Checkmark.SetActive(true);
            AudioManager.Instance.PlaySound(ESFXs.SFX_GUI_Select_SelectArtifact.ToString(), 1f, 0f, 0f);
        }
        else if (m_IsBoss && !m_HasWin)
        {
            m_FailCheckmark.SetActive(true);
            AudioManager.Instance.PlaySound(ESFXs.SFX_GUI_Select_PauseMenuSlideOut.ToString(), 1f, 0f, 0f);
        }
        FXManager.Instance.SpawnFX(EFX.UI_STAR_BURST, gameObject.transform.position, null);

        // The callback runs in the same frame the tween is enabled, not when the tween finishes.
        GetComponent<TweenScale>().enabled = true;
        if (aCompleteCallback != null)
            aCompleteCallback();
    }
}
