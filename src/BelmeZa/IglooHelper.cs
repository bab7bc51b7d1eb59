/*
 * Exchanges the values of two int or two ushort variables in place through ref parameters.
 */
using UnityEngine;
namespace BelmeZa
{
    public static class IglooHelper
    {
        public static void Swap(ref int aA, ref int aB)
        {
            // Holding the first value keeps it from being lost when it is overwritten.
            var lTemp = aA;
            aA = aB;
            aB = lTemp;
        }
        public static void Swap(ref ushort aA, ref ushort aB)
        {
            var lTemp = aA;
            aA = aB;
            aB = lTemp;
        }
    }
}
