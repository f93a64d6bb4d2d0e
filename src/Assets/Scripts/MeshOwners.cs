/*
 * Components that destroy the meshes they reference when their own GameObject is destroyed, tying
 * those meshes' lifetime to their owner.
 */
using UnityEngine;

namespace DralaRo
{
    public sealed class InnMeshOwner : MonoBehaviour
    {
        public Mesh mesh;

        void OnDestroy()
        {
            if (mesh != null) Destroy(mesh);
        }
    }

    public sealed class InnCombinedOwner : MonoBehaviour
    {
        public Mesh[] meshes;

        void OnDestroy()
        {
            if (meshes == null) return;
            foreach (Mesh mesh in meshes) if (mesh != null) Destroy(mesh);
        }
    }
}
