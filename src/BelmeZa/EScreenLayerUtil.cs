/*
 * Maps an enum value to a screen layer by reading a layer name from an attribute on the value and
 * looking it up in the screen manager.
 */
using System;
using BelmeZa.Extension.Dotnet;

namespace BelmeZa
{
    public class EScreenLayerAttribute : Attribute
    {
        public string m_Layer;

        public EScreenLayerAttribute(string aLayerName)
        {
            m_Layer = aLayerName;
        }
    }

    public static class EScreenLayerUtil
    {
        public static ScreenManager.Layer ToScreenLayer(this Enum aEnumeration)
        {
            EScreenLayerAttribute eLayer = aEnumeration.GetAttributeExt<EScreenLayerAttribute>();
            if (ScreenManager.IsInstantiated && eLayer != null)
            {
                return ScreenManager.Instance.GetLayerByName(eLayer.m_Layer);
            }

            // No layer attribute or no manager instance yields null.
            return null;
        }
    }
}
