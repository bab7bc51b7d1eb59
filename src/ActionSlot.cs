/*
 * Holds the labels, icon and button for one action slot, with its upgrade section, which defaults
 * to None, and its target curve.
 */
using UnityEngine;
using BelmeZa;

class ActionSlot
{
    public UpgradeScreen.UpgradeSection m_ActionSection = UpgradeScreen.UpgradeSection.None;
    public UILabel m_NextActionTitleLabel;
    public UILabel m_NextActionDescLabel;
    public UISprite m_NextActionIcon;
    public UIButtonMob m_NextActionButton;
    public ECurveId m_ActionTarget;
}
