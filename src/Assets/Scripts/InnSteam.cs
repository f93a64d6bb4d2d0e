/*
 * Sways an object around its starting local position on sine waves offset by seed; InnPlot only
 * tags an object with an index.
 */
using UnityEngine;

namespace MountainInn
{
    public sealed class InnSteam : MonoBehaviour
    {
        public float seed;
        private Vector3 origin;
        void Start() => origin = transform.localPosition;
        void Update()
        {
            var t = Time.time * .7f + seed * 2;
            transform.localPosition = origin + new Vector3(Mathf.Sin(t) * .09f, Mathf.Sin(t * 1.3f) * .1f, 0);
        }
    }
    public sealed class InnPlot : MonoBehaviour { public int index; }
}
