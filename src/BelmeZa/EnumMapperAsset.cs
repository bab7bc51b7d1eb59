using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// An enum mapper that is an asset of the game, under its class name: Value loads it once.
    /// </summary>
    public abstract class EnumMapperAsset<TSelf, T, U> : EnumMapper<T, U> where TSelf : EnumMapperAsset<TSelf, T, U>
    {
        private static TSelf m_Value;

        public static TSelf Value
        {
            get
            {
                if (m_Value == null)
                {
                    m_Value = Resources.Load<TSelf>(typeof(TSelf).Name);
                }
                return m_Value;
            }
        }
    }
}
