// Stand-in for the game engine (UnityEngine): animators and particle systems. Nothing is drawn or
// animated: an animator keeps the state it was told to play and its triggers until a transition
// (the host's) consumes them; a particle system keeps whether it plays and emits.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly HashSet<int> m_Triggers = new HashSet<int>();

        /// <summary>The last state Play was asked for.</summary>
        public string playingState { get; private set; }

        public static int StringToHash(string aName) { return aName.GetHashCode(); }

        public void Play(string aStateName) { playingState = aStateName; }
        public void SetTrigger(int aId) { m_Triggers.Add(aId); }
        public void ResetTrigger(int aId) { m_Triggers.Remove(aId); }
        public bool GetBool(int aId) { return m_Triggers.Contains(aId); }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        public bool enableEmission { get; set; } = true;

        public void Play(bool aWithChildren = true) { isPlaying = true; }
        public void Stop(bool aWithChildren = true) { isPlaying = false; }

        public void Emit(Vector3 aPosition, Vector3 aVelocity, float aSize, float aLifetime, Color aColor)
        {
            if (enableEmission) particleCount++;
        }
    }
}
