using System;
using System.IO;
using UnityEngine;
using BelmeZa;
using Snowstorm;

[Serializable]
public class FTUEWaitForFace6 : FTUEBaseStep, FTUE
{
	/// <summary>
	/// Written by Save and read back by Load; once set it stays true until ResetGame clears it.
	/// </summary>
	private bool m_IsComplete;

	public bool IsComplete
	{
		get { return m_IsComplete; }
	}

	public bool IsEarlyGameFtue
	{
		get { return true; }
	}

	public void Save( BinaryWriter aWriter )
	{
		aWriter.Write( m_IsComplete );
	}

	public void Load( BinaryReader aReader, int aVersion )
	{
		// Data older than version 1 holds no flag, so the step stays incomplete.
		if ( aVersion >= 1 )
		{
			m_IsComplete = aReader.ReadBoolean();
		}
	}

	public void ResetGame()
	{
		m_IsComplete = false;
	}

	public void OnGameManagersCreated()
	{
		CheckPassedFace();
		// Any planet change completes the step, whatever the face level.
		MonoSingleton<MainManager>.Instance.m_OnStartPlanetChange += OnPlanetChange;
	}

	public void StartFTUE()
	{
	}

	public void RegisterOnFTUEOver( Action<FTUE> aCallback ) {}
	public void UnregisterOnFTUEOver( Action<FTUE> aCallback ) {}

	private void CheckPassedFace()
	{
		// Strictly greater, so at face level 6 the step stays open.
		if (MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel > 6) {
			Complete();
		}
	}

	private void OnPlanetChange()
	{
		Complete();
	}

	private void Complete()
	{
		// The guard makes SendEvent and the manager save run once per completion.
		if ( !IsComplete )
		{
			SendEvent();
			m_IsComplete = true;
			MonoSingleton<FTUEManager>.Instance.Save();
		}
	}
}
