/*
 * Asset holding layer descriptions, which Unity serializes as a concrete list while code reads
 * them through an interface list; the serialization callbacks copy entries between the two lists.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using BelmeZa.CommonInterface.ScreenService;

namespace BelmeZa
{
    public class LayerSettings : ScriptableObject, ISerializationCallbackReceiver
    {
        public List<LayerInfos> m_Layers = new List<LayerInfos>();
        public List<ILayerInfos> Layers { get; set; }

        public override string ToString()
        {
            StringBuilder eOutput = new StringBuilder();
            eOutput.AppendLine("LayerSettings:");

            if (m_Layers != null)
            {
                eOutput.AppendLine("\tLayers:");
                foreach (var eLayer in m_Layers)
                {
                    eOutput.AppendLine("\t\t" + eLayer); 
                }
            }
            return eOutput.ToString();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            if (Layers != null)
            {
                // Rebuilt before each save so the serialized list mirrors Layers; an entry that is
                // not a LayerInfos becomes null through the as-cast; null Layers keeps the old
                // list.
                m_Layers = new List<LayerInfos>();
                for (int i=0;i<Layers.Count;i++)
                {
                    m_Layers.Add(Layers[i] as LayerInfos);
                }
            }
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            if (m_Layers != null)
            {
                // Rebuilt after loading so Layers reflects the deserialized entries.
                Layers = new List<ILayerInfos>();
                for (int i=0;i<m_Layers.Count;i++)
                {
                    Layers.Add(m_Layers[i]);
                }
            }
        }
    }
}
