/*
 * One named screen layer as serialized in a settings asset. ILayerInfos exposes only the name,
 * which ScreenManager uses to create and look up its layer roots.
 */
using System;

namespace BelmeZa.CommonInterface.ScreenService
{
    public interface ILayerInfos
    {
        string Name { get; }
    }

    /// <summary>
    /// One screen layer of the LayerSettings asset.
    /// </summary>
    [Serializable]
    public class LayerInfos : ILayerInfos
    {
        public string m_Name;

        public string Name
        {
            get { return m_Name; }
        }

        public override string ToString()
        {
            return "Layer " + m_Name;
        }
    }
}
