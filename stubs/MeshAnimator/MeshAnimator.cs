// Stand-in for the FSG MeshAnimator plug-in: remembers the clip last played and its speed.
using UnityEngine;

namespace FSG.MeshAnimator
{
    public class MeshAnimator : MonoBehaviour
    {
        public float speed = 1f;
        public bool updateWhenOffscreen;
        internal string clip;

        public void Play(string animationName) { clip = animationName; }
    }
}
