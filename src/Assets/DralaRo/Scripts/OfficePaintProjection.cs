/*
 * Gives a room a painted look taken from the current camera. Enter saves every mesh renderer's
 * materials under the room and swaps in one material that projects the loaded artwork from that
 * view. It also hides the scene's dynamic labels and shows a backing plate just in front of the
 * camera. Exit restores the saved materials and the label state; a non-empty originals map is what
 * marks the projection as active. ArtworkUV reuses the same projection, and OnDestroy exits and
 * then frees the created material and mesh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRo
{
    public sealed class OfficePaintProjection : MonoBehaviour
    {
        public bool Active => originals.Count > 0;
        public Texture2D Artwork { get; private set; }
        private const float PaintingFov = 70f;
        private Material painted;
        private readonly Dictionary<MeshRenderer, Material[]> originals = new();
        private Transform labels;
        private bool labelsWereActive;
        private GameObject plate;
        private Mesh plateMesh;
        private Matrix4x4 projection;

        public bool Enter(Camera camera, OfficeRoomScene scene, Transform room)
        {
            // Repeating Enter returns at once, so originals are never overwritten with the painted
            // material.
            if (Active) return true;
            Artwork = Resources.Load<Texture2D>("Office/AnimeOffice");
            var shader = Resources.Load<Shader>("Office/OfficePaintProjection");
            // Fails without changing any renderer when the texture or shader is missing or
            // unsupported.
            if (Artwork == null || shader == null || !shader.isSupported) return false;
            if (painted == null)
                painted = new Material(shader)
                {
                    name = "事務室・描いた光と色",
                    hideFlags = HideFlags.DontSave
                };
            // The view-projection is frozen at entry, so later camera moves do not change it. The
            // aspect ratio comes from the artwork, not the camera.
            projection = Matrix4x4.Perspective(PaintingFov,
                             (float)Artwork.width / Artwork.height, 0.035f, 35f)
                         * camera.worldToCameraMatrix;
            painted.SetTexture("_BaseMap", Artwork);
            painted.SetMatrix("_ProjectorVP", projection);
            // 説明ラベルは絵の表示中は隠し、抜けるときに元の状態へ戻す。
            labels = scene.DynamicRoot;
            if (labels != null)
            {
                labelsWereActive = labels.gameObject.activeSelf;
                labels.gameObject.SetActive(false);
            }
            // Includes inactive renderers, and skips the plate and anything under the labels root.
            foreach (var target in room.GetComponentsInChildren<MeshRenderer>(true))
                if (target.gameObject != plate
                    && (labels == null || !target.transform.IsChildOf(labels)))
                {
                    originals.Add(target, target.sharedMaterials);
                    // At least one slot is used, so renderers with no materials are painted too.
                    target.sharedMaterials = Enumerable.Repeat(painted,
                        Mathf.Max(1, target.sharedMaterials.Length)).ToArray();
                }
            if (plate == null)
            {
                plate = new GameObject("室内画の連続した下地", typeof(MeshFilter), typeof(MeshRenderer));
                plate.transform.SetParent(transform, false);
                plateMesh = new Mesh { name = "室内画の下地面" };
                // XY平面上の一辺1の四角形。
                plateMesh.vertices = new[]
                {
                    new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0),
                    new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0),
                };
                // With this winding, the quad faces -Z.
                plateMesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
                plateMesh.RecalculateBounds();
                plate.GetComponent<MeshFilter>().sharedMesh = plateMesh;
                var plateRenderer = plate.GetComponent<MeshRenderer>();
                plateRenderer.sharedMaterial = painted;
                plateRenderer.shadowCastingMode = ShadowCastingMode.Off;
                plateRenderer.receiveShadows = false;
            }
            // 下地はカメラのすぐ前に、絵の縦横比で置く。
            float halfHeight = 0.16f * Mathf.Tan(Mathf.Deg2Rad * PaintingFov * 0.5f);
            plate.transform.SetPositionAndRotation(
                camera.transform.position + camera.transform.forward * 0.08f, camera.transform.rotation);
            plate.transform.localScale = new Vector3(
                halfHeight * Artwork.width / Artwork.height, halfHeight, 1f);
            plate.SetActive(true);
            // This is still false if the room had no mesh renderers to replace.
            return Active;
        }

        public Vector2 ArtworkUV(Vector3 point)
        {
            var clip = projection * new Vector4(point.x, point.y, point.z, 1f);
            // Clip space is divided by w and mapped from [-1,1] to [0,1]; a point on the view axis
            // gives (0.5, 0.5).
            return new Vector2(clip.x / clip.w, clip.y / clip.w) * 0.5f + Vector2.one * 0.5f;
        }

        public void Exit()
        {
            foreach (var entry in originals)
                if (entry.Key != null) entry.Key.sharedMaterials = entry.Value;
            originals.Clear();
            if (plate != null) plate.SetActive(false);
            if (labels != null) labels.gameObject.SetActive(labelsWereActive);
            labels = null;
        }

        private void OnDestroy()
        {
            Exit();
            if (painted != null) Destroy(painted);
            if (plateMesh != null) Destroy(plateMesh);
        }
    }
}
