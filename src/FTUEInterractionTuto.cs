/*
 * Tracks one "touch this object" tutorial step. StepStart either completes at once if the object
 * was already touched, or shows a finger hint screen and waits for a button release or a
 * SpawnManager object-destroy signal. Complete removes those hooks when the hint was shown, then
 * fires m_OnComplete no more than once.
 */
using BelmeZa;
using UnityEngine;

public class FTUEInterractionTuto
{
    public bool m_Completed;
    public AllalorEvent m_OnComplete;
    public InterractiveObject m_TargetingObj;
    bool m_FingerScreenShown;

    public void StepStart( InterractiveObject aInterractiveObject )
    {
        m_TargetingObj = aInterractiveObject;
        // Reset for each new target so that Complete only removes hooks this call actually added.
        m_FingerScreenShown = false;
        // An object that was already touched skips the hint entirely and completes immediately.
        if ( aInterractiveObject.WasTouchedOnce )
        {
            Complete();
        }
        else
        {
            m_TargetingObj.m_OnBtnRelease += Complete;
            // Completing on object destruction keeps the hint from outliving its target.
            SpawnManager.Instance.OnStateDestroyObjects.Register( Complete );
            FingerScreenInfo tInfo = new FingerScreenInfo( m_TargetingObj.m_InterractionType, Camera.main, aInterractiveObject.transform, -45 );
            ScreenManagerMobs.Instance.ShowScreen( ScreenEnumMapper.GetValue( EScreen.FingerScreen ), tInfo );
            m_FingerScreenShown = true;
        }
    }

    public void Complete()
    {
        if ( m_FingerScreenShown )
        {
            m_TargetingObj.m_OnBtnRelease -= Complete;
            SpawnManager.Instance.OnStateDestroyObjects.Unregister( Complete );
            ScreenManagerMobs.Instance.HideScreen( ScreenEnumMapper.GetValue( EScreen.FingerScreen ) );
        }

        // m_Completed is never reset, including by StepStart, so m_OnComplete fires at most once
        // per instance.
        if ( m_Completed )
        {
            return;
        }

        SaveCompleted();
    }

    void SaveCompleted()
    {
        m_Completed = true;
        m_OnComplete.Invoke();
    }

    public void StepUpdate()
    {
        if ( m_Completed || m_TargetingObj == null || !m_TargetingObj.IsActive() )
        {
            return;
        }
    }
}
