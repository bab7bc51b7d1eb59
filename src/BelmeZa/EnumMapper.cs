/*
 * Maps each value of enum type T to a U inside a ScriptableObject asset, keeping keys and values
 * in two index-parallel serialized lists. After Unity deserializes the asset, the lists are
 * matched to T's current values and copied into a dictionary that the indexer reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
   [Serializable]
   public abstract class EnumMapper<T, U> : ScriptableObject, ISerializationCallbackReceiver
   {
      /// <summary>
      /// These lists, not the dictionary, are what Unity saves and restores.
      /// </summary>
      [SerializeField]
      protected List<T> m_SerializedT = new List<T>();

      [SerializeField]
      protected List<U> m_SerializedU = new List<U>();

      private Dictionary<T, U> m_Mapping = new Dictionary<T, U>();

      protected EnumMapper()
      {
      }

      /// <summary>
      /// A key missing from the rebuilt dictionary throws KeyNotFoundException.
      /// </summary>
      public U this[T aKey]
      {
         get { return m_Mapping[aKey]; }
      }

      public void OnAfterDeserialize()
      {
         UpdateFromEnum();
         m_Mapping = new Dictionary<T, U>(m_SerializedT.Count);
         for (int i = 0; i < m_SerializedT.Count; ++i)
         {
            m_Mapping.Add(m_SerializedT[i], m_SerializedU[i]);
         }
      }

      private void UpdateFromEnum()
      {
         var arrayValues = Enum.GetValues(typeof(T));
         // The loop walks a copy because entries are removed from m_SerializedT inside it.
         var existingValues = new List<T>(m_SerializedT);
         foreach (var val in existingValues)
         {
            bool found = false;
            foreach (var ar in arrayValues)
            {
               if (ar.Equals(val))
               {
                  found = true;
                  break;
               }
            }
            if (!found)
            {
               var index = m_SerializedT.IndexOf(val);
               m_SerializedT.RemoveAt(index);
               m_SerializedU.RemoveAt(index);
            }
         }

         // counter is the value's position in enum order, so a missing value is inserted there
         // with default(U); with values A, B, C and keys [C], the keys become [A, B, C].
         int counter = 0;
         foreach (var val in arrayValues)
         {
            if (!m_SerializedT.Contains((T) val))
            {
               m_SerializedT.Insert(counter, (T) val);
               m_SerializedU.Insert(counter, default(U));
            }
            counter++;
         }
      }

      public void OnBeforeSerialize()
      {}
   }
}
