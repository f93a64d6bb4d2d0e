/*
 * Fades a full-screen shade to near black, runs a callback once while fully dark, holds, then
 * fades back out, timed with unscaled time so it runs while the game is paused. It also forwards
 * right clicks to RightClick and does nothing while StudyLoading.Active is set.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace DralaRo
{
    [RequireComponent(typeof(Image))]
    public sealed class StudyStoryCurtain : MonoBehaviour
    {
        Image shade; Action reveal; float elapsed, darken, hold, lighten, initialAlpha;
        public bool Playing { get; private set; }
        public Action RightClick;
        void Awake() { shade = GetComponent<Image>(); shade.raycastTarget = false; SetOpacity(0); }
        public void ChangeScene(Action atBlack, float darkenSeconds, float holdSeconds, float lightenSeconds)
        { reveal = atBlack; elapsed = 0; darken = darkenSeconds; hold = holdSeconds; lighten = lightenSeconds; initialAlpha = shade.color.a; Playing = true; if (darken == 0f) SetOpacity(1f); }
        public void Clear() { reveal = null; Playing = false; SetOpacity(0f); }
        void Update()
        {
            if (StudyLoading.Active) return;
            if (Mouse.current?.rightButton.wasPressedThisFrame == true)
            {
                RightClick?.Invoke();
                // The handler may disable this object or start loading, so the fade stops for this
                // frame.
                if (!isActiveAndEnabled || StudyLoading.Active) return;
            }
            if (!Playing) return;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed < darken) SetOpacity(Mathf.SmoothStep(initialAlpha, 1f, elapsed / darken));
            else { Action pending = reveal; reveal = null; pending?.Invoke(); float r = elapsed - darken - hold; if (r >= lighten) Clear(); else SetOpacity(1f - Mathf.SmoothStep(0f, 1f, lighten > 0f ? Mathf.Max(0f, r) / lighten : 0f)); }
        }
        /// <summary>
        /// The image is disabled at zero opacity.
        /// </summary>
        void SetOpacity(float value) { shade.color = new Color(0.028f, 0.037f, 0.041f, value); shade.enabled = value > 0f; }
    }
}
