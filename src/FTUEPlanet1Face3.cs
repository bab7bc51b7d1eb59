/*
 * Keeps one completion flag for an early-game step and persists it through Save and Load. Once
 * game managers exist, the step completes at once if the face level is above 3; otherwise it
 * checks again each time waves start. Completion happens at most once, saving the manager and
 * sending the event.
 */
using UnityEngine;
using DG.Tweening;
using System;

[System.Serializable] public class FTUEPlanet1Face3 : FTUEBaseStep, FTUE
{
    private bool m_IsComplete = false;

    

    #region FTUE


    public bool IsComplete
    {
        get
        {
            return m_IsComplete;
        }
    }

    public bool IsEarlyGameFtue
    {
        get
        {
            return true;
        }
    }

    public void Save( System.IO.BinaryWriter aWriter )
    {
        aWriter.Write(m_IsComplete);
    }

    public void Load( System.IO.BinaryReader aReader , int aVersion )
    {
        // Data saved before version 1 holds no flag, so the step stays incomplete.
        if(aVersion >= 1)
        {
            m_IsComplete = aReader.ReadBoolean();
        }
    }

    public void ResetGame( )
    {
        m_IsComplete = false;
    }

    public void OnGameManagersCreated()
    {
        SpawnManager.Instance.OnWavesStarted.Register(OnSpawnStarted, this);
        CheckPassedFace();
    }

    public void StartFTUE()

    {

    }

    
    public void RegisterOnFTUEOver( Action<FTUE> aCallback )
    {

    }
    public void UnregisterOnFTUEOver(Action<FTUE> aCallback )
    {
        
    }

    void CheckPassedFace()
    {
        if(EndlessDataCenter.Instance.CurrentFaceLevel > 3)
        {
            this.Complete();
        }
    }

    private void OnSpawnStarted()
    {
        int currentplanetID = WorldManager.Instance.GetCurrentWorldFace().m_Id;
        // Integer division means any face level below FACES_PER_PLANET gives 1.
        int currentfaceID = EndlessDataCenter.Instance.CurrentFaceLevel / LevelManager.FACES_PER_PLANET + 1;
        if((currentfaceID == 1) && (currentplanetID == 3))
        {
            this.Complete();
        }
    }

    private void Complete()
    {
        // Stops a second save and event when both checks fire.
        if(!this.IsComplete)
        {
            m_IsComplete = true;
            FTUEManager.Instance.Save();
            SendEvent();
        }
    }
    #endregion
}
