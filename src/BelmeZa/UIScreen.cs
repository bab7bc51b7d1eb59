using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// The base of a screen that ScreenManager shows on the layer named by m_Layer.
    /// </summary>
    public class UIScreen : UnityBehaviour
    {
        public string m_Layer;
        public Camera[] m_ScreenCameras;

        /// <summary>
        /// Hands the screen the arguments it was shown with.
        /// </summary>
        public virtual void InitInfos(object aInfos)
        {
        }
    }
}
