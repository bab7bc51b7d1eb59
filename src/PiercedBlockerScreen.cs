/*
 * Keeps m_Hole over a world object every frame by projecting the target through the game UI's
 * first camera into screen space, then back into world space through this screen's first camera.
 * Update reads m_Info unchecked, so InitInfos must be given a PiercedBlockerInfo before the screen
 * updates; any other type makes the cast throw.
 */
using UnityEngine;
using BelmeZa;

public class PiercedBlockerInfo
{
    public Transform m_Transform;
}

public class PiercedBlockerScreen : UIScreen
{
    public Transform m_Hole;

    PiercedBlockerInfo m_Info;

    public override void InitInfos(object a_Infos)
    {
        m_Info = (PiercedBlockerInfo)a_Infos;
        base.InitInfos(a_Infos);
    }

    void Update()
    {
        Vector3 piercedPos = GameManager.Instance.m_GameUI.m_ScreenCameras[0].WorldToScreenPoint(m_Info.m_Transform.position);
        Vector3 finalPos = m_ScreenCameras[0].ScreenToWorldPoint(piercedPos);
        m_Hole.position = finalPos;
    }
}
