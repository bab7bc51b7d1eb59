using System;
using BelmeZa;
using UnityEngine;

public enum EFX
{
    None = 0,
    UI_STAR_BURST
}

public enum EPoolGroup
{
    FX
}

/// <summary>
/// An effect of the effect table: its prefab, and how many instances it may show at most, at
/// high quality and below.
/// </summary>
[Serializable]
public class FXInfo
{
    public RData m_FXRData;
    public int m_MaxCount;
    public int m_MinCount;
}

/// <summary>
/// The effect table, an asset of the game.
/// </summary>
public class FXEnumMapper : EnumMapperAsset<FXEnumMapper, EFX, FXInfo>
{
}

/// <summary>
/// Put on each pooled effect: plays its particle systems.
/// </summary>
public class FXHelper : UnityBehaviour
{
    public void PlayParticleSystem(bool aWithChildren)
    {
        ParticleSystem[] systems = aWithChildren ? GetComponentsInChildren<ParticleSystem>() : GetComponents<ParticleSystem>();
        foreach (ParticleSystem system in systems)
        {
            system.Play();
        }
    }
}
