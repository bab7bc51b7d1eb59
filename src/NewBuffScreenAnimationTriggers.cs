/*
 * Drives the Animator on the same GameObject through hashed trigger parameters for in/out, roll
 * and active states. PlayIn and PlayOut first cancel any pending delayed transition in either
 * direction, so only the latest request fires. They then set the trigger at once or after
 * m_InDelay or m_OutDelay. The static InstantIn and InstantOut let other code drive any animator
 * that has the same parameters. m_Animator is fetched in Awake; the guarded members do nothing
 * without one, while ResetAllTriggers, IsTriggerSet and SetTrigger use it unchecked.
 */
using UnityEngine;
using System.Collections;
using BelmeZa;

public class NewBuffScreenAnimationTriggers : UnityBehaviour 
{
    private Animator m_Animator;

    /// <summary>
    /// Hashed once when the class loads, so each call passes an int; the names must match
    /// parameters in the Animator controller.
    /// </summary>
    public static readonly int InTriggerName = Animator.StringToHash("In");
	public static readonly int OutTriggerName = Animator.StringToHash("Out");
    public static readonly int RollOut = Animator.StringToHash("RollOut");
    public static readonly int ActiveOff = Animator.StringToHash("ActiveOff");
    public static readonly int Active = Animator.StringToHash("Active");
    public static readonly int RollIn = Animator.StringToHash("RollIn");

    /// <summary>
    /// The delayed path sets the trigger only when the coroutine resumes after WaitForSeconds,
    /// never inside the PlayIn or PlayOut call itself.
    /// </summary>
    public float m_InDelay = 0f;
    public float m_OutDelay = 0f;

    private Coroutine m_InCoroutine = null;
    private Coroutine m_OutCoroutine = null;

    public void PlayIn(bool delay = true)
    {
        // Stopping both handles keeps an earlier delayed Out from firing after this In.
        CoroutineExtensions.SafeStop(m_InCoroutine, this);
        CoroutineExtensions.SafeStop(m_OutCoroutine, this);
        if (delay)
        {
            m_InCoroutine = StartCoroutine(DelayedIn());
        }
        else
        {
            InstantIn(m_Animator);
        }
    }

    private IEnumerator DelayedIn() 
    {
        yield return new WaitForSeconds(m_InDelay);
        InstantIn(m_Animator);
    }

    public void InstantIn()
    {
        InstantIn(m_Animator);
    }

    /// <summary>
    /// Clearing the unconsumed Out trigger before setting In stops the controller from taking Out
    /// right after In; a null or destroyed animator makes this a no-op.
    /// </summary>
    public static void InstantIn(Animator animator)
    {
        if(animator)
        {
            animator.ResetTrigger(OutTriggerName);
            animator.SetTrigger(InTriggerName);
        }
    }

    public void PlayOut(bool delay = true)
    {
        CoroutineExtensions.SafeStop(m_InCoroutine, this);
        CoroutineExtensions.SafeStop(m_OutCoroutine, this);
        if (delay)
        {
            m_OutCoroutine = StartCoroutine(DelayedOut());
        }
        else
        {
            InstantOut(m_Animator);
        }
    }

    private IEnumerator DelayedOut() 
    {
        yield return new WaitForSeconds(m_OutDelay);
        InstantOut(m_Animator);
    }

    public void InstantOut()
    {
        InstantOut(m_Animator);
    }

    public static void InstantOut(Animator animator)
    {
        if(animator)
        {
            animator.ResetTrigger(InTriggerName);
            animator.SetTrigger(OutTriggerName);
        }
    }

    /// <summary>
    /// Unlike In and Out, the roll and active triggers clear no opposite trigger.
    /// </summary>
    public void PlayRollIn()
    {
        if(m_Animator)
        {
            m_Animator.SetTrigger(RollIn);
        }
    }

    public void PlayRollOut()
    {
        if(m_Animator)
        {
            m_Animator.SetTrigger(RollOut);
        }
    }

    public void PlayActiveOff()
    {
        if (m_Animator)
        {
            m_Animator.SetTrigger(ActiveOff);
        }
    }

    public void PlayActive()
    {
        if (m_Animator)
        {
            m_Animator.SetTrigger(Active);
        }
    }

    public void ResetAllTriggers()
    {
        m_Animator.ResetTrigger(InTriggerName);
		m_Animator.ResetTrigger(OutTriggerName);
        m_Animator.ResetTrigger(RollOut);
        m_Animator.ResetTrigger(ActiveOff);
        m_Animator.ResetTrigger(ActiveOff);
        m_Animator.ResetTrigger(Active);
		m_Animator.ResetTrigger(OutTriggerName);
        m_Animator.ResetTrigger(RollIn);
    }

    public bool IsTriggerSet(int aName)
    {
        return m_Animator.GetBool(aName);
    }

    public void SetTrigger(int aName)
    {
        m_Animator.SetTrigger(aName);
    }

    /// <summary>
    /// GetComponent gives null when no Animator is present, which turns the guarded methods into
    /// no-ops.
    /// </summary>
    void Awake()
    {
        m_Animator = GetComponent<Animator>();
    }
}
