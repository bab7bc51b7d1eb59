/*
 * Bundles a screen reference, its arguments and a callback taking a UIScreen, so one request
 * travels as a single object.
 */
using System;
using BelmeZa.CommonInterface.ScreenService;
using UnityEngine;

namespace BelmeZa
{
    internal class LoadingBreakData
    {
        public RData m_Screen;
        public object m_Args;
        public Action<UIScreen> m_Callback;

        public LoadingBreakData(RData aScreen, object aArgs, Action<UIScreen> aCallback)
        {
            m_Screen = aScreen;
            m_Args = aArgs;
            m_Callback = aCallback;
        }
    }
}
