// Stand-in for Unity's API (ui), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    // The UI driver of the stand-in player: clicks, typing, the screen as text, and the graphic raycast everything shares.
    internal static partial class Ui
    {
        // Root canvases, topmost first.
        static List<Canvas> Topmost() { var r = UiRuntime.Roots(); r.Reverse(); return r; }

        static void Walk(Transform t, Func<Transform, bool> visit)
        {
            if (t == null || !t.gameObject.activeSelf || !visit(t)) return;
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), visit);
        }

        // Graphics under a screen point, as Unity's GraphicRaycaster + EventSystem order them: higher canvas, then later drawn, first.
        internal static List<RaycastResult> Raycast(Vector2 screen)
        {
            var hits = new List<RaycastResult>();
            foreach (var canvas in Topmost())
            {
                var raycaster = canvas.GetComponent<GraphicRaycaster>();
                if (raycaster == null || !raycaster.isActiveAndEnabled) continue;
                var drawn = canvas.GetComponentsInChildren<Graphic>();
                for (int i = drawn.Length - 1; i >= 0; i--)
                {
                    var g = drawn[i];
                    if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
                    if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screen, null)) continue;
                    bool valid; try { valid = g.Raycast(screen, null); } catch (Exception e) { Debug.LogException(e); valid = false; }
                    if (!valid) continue;
                    // In Unity, GraphicRaycaster takes depth from the canvas renderer and the
                    // world position from the camera ray, and EventSystem then sorts hits by
                    // sorting layer, order and depth. In this stub, depth is the graphic's index
                    // among the canvas's Graphic components, the world position is the screen
                    // point with z 0, and no sort follows: hits come in canvas order, then reverse
                    // component order.
                    hits.Add(new RaycastResult { gameObject = g.gameObject, module = raycaster, depth = i, sortingOrder = canvas.sortingOrder, index = hits.Count, screenPosition = screen, worldPosition = new Vector3(screen.x, screen.y, 0) });
                }
            }
            return hits;
        }

        internal static bool PointerOverUi(Vector2 screen) => Raycast(screen).Count > 0;

        static string TextOf(Component c) => c switch
        {
            TMP_Text t => t.Visible.Trim(),
            Text t => t.Visible.Trim(),
            _ => ""
        };
        static List<string> Texts(GameObject root)
        {
            var list = new List<string>();
            Walk(root.transform, t =>
            {
                if (Hidden(t)) return false;
                foreach (var g in t.gameObject.GetComponents<Graphic>())
                    if ((g is TMP_Text || g is Text) && g.isActiveAndEnabled) { var s = TextOf(g); if (s.Length > 0) list.Add(s); }
                return true;
            });
            return list;
        }
        static string Label(Selectable s) => string.Join(" ", Texts(s.gameObject));
        static bool Hidden(Transform t) { var g = t.GetComponent<CanvasGroup>(); return g != null && g.enabled && g.alpha <= 0; }
        static bool Reachable(Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && (g.alpha <= 0 || !g.blocksRaycasts)) return false;
            }
            return true;
        }

        internal static bool Click(string name)
        {
            name = (name ?? "").Trim();
            var target = Find(name, true) ?? Find(name, false);
            if (target == null) return false;
            var go = target.gameObject;
            var es = EventSystem.current;
            var rt = go.transform as RectTransform;
            var screen = rt != null ? RectTransformUtility.WorldToScreenPoint(null, rt.TransformPoint(rt.rect.center)) : Vector2.zero;
            // Unlike Unity's input module, which raycasts from the pointer and sends events to the
            // topmost hit, this sends enter, down, up and click straight to the object Find chose.
            // Nothing lying over that object stops the click.
            var data = new PointerEventData(es) { button = PointerEventData.InputButton.Left, position = screen, pressPosition = screen, clickCount = 1, eligibleForClick = true, pointerEnter = go };
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? go;
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
            if (es != null && go != null && target is Selectable && es.currentSelectedGameObject != go && !es.alreadySelecting) es.SetSelectedGameObject(go, data);
            return true;
        }

        // First in hierarchy order, topmost canvas first: an interactable Selectable named so or labelled so; else any click handler named so.
        static Component Find(string name, bool reachableOnly)
        {
            foreach (var canvas in Topmost())
            {
                Component found = null;
                Walk(canvas.transform, t =>
                {
                    if (found != null) return false;
                    var s = t.GetComponent<Selectable>();
                    if (s != null && s.isActiveAndEnabled && s.IsInteractable() && (!reachableOnly || Reachable(s)))
                    {
                        if (t.gameObject.name == name) { found = s; return false; }
                        var texts = Texts(t.gameObject);
                        if (string.Join(" ", texts) == name || texts.Contains(name)) { found = s; return false; }
                    }
                    return true;
                });
                if (found != null) return found;
            }
            foreach (var canvas in Topmost())
            {
                Component found = null;
                Walk(canvas.transform, t =>
                {
                    if (found != null) return false;
                    if (t.gameObject.name == name && (!reachableOnly || Reachable(t)))
                        found = (Component)ExecuteEvents.Handlers<IPointerClickHandler>(t.gameObject).FirstOrDefault();
                    return found == null;
                });
                if (found != null) return found;
            }
            return null;
        }

        internal static bool Type(string text)
        {
            var es = EventSystem.current;
            var selected = es != null ? es.currentSelectedGameObject : null;
            TMP_InputField tmp = null; InputField legacy = null;
            foreach (var canvas in Topmost())
                Walk(canvas.transform, t =>
                {
                    if (tmp != null || legacy != null) return false;
                    var a = t.GetComponent<TMP_InputField>(); if (a != null && a.isActiveAndEnabled && a.isFocused) tmp = a;
                    var b = t.GetComponent<InputField>(); if (b != null && b.isActiveAndEnabled && b.isFocused) legacy = b;
                    return true;
                });
            if (tmp == null && legacy == null && selected != null)
            {
                tmp = selected.GetComponentInParent<TMP_InputField>();
                if (tmp == null) legacy = selected.GetComponentInParent<InputField>();
            }
            if (tmp != null && tmp.isActiveAndEnabled && tmp.IsInteractable())
            {
                tmp.Type(text ?? "");
                if (!tmp.isFocused) return false;
                tmp.DeactivateInputField();
                return true;
            }
            if (legacy != null && legacy.isActiveAndEnabled && legacy.IsInteractable())
            {
                legacy.Append(text ?? "");
                legacy.DeactivateInputField();
                return true;
            }
            return false;
        }

        internal static string Show()
        {
            var sb = new StringBuilder();
            foreach (var canvas in Topmost())
                Walk(canvas.transform, t =>
                {
                    if (Hidden(t)) return false;
                    var s = t.GetComponent<Selectable>();
                    if (s != null && s.isActiveAndEnabled) { ShowControls(t, sb); return false; }
                    foreach (var g in t.gameObject.GetComponents<Graphic>())
                    {
                        if (!(g is TMP_Text || g is Text) || !g.isActiveAndEnabled || g.color.a <= 0) continue;
                        var text = TextOf(g);
                        if (g is TMP_Text tt && tt.maxVisibleCharacters < text.Length) text = text.Substring(0, Math.Max(0, tt.maxVisibleCharacters)).Trim();
                        if (text.Length > 0) sb.Append(Flat(text)).Append('\n');
                    }
                    return true;
                });
            return sb.ToString();
        }
        // A control, and the controls nested inside it too; their texts are the outer control's label.
        static void ShowControls(Transform control, StringBuilder sb)
        {
            Walk(control, t =>
            {
                if (Hidden(t)) return false;
                var s = t.GetComponent<Selectable>();
                if (s != null && s.isActiveAndEnabled)
                {
                    var label = Flat(Label(s));
                    sb.Append('[').Append(t.gameObject.name).Append(']').Append(label.Length > 0 ? " " + label : "").Append('\n');
                }
                return true;
            });
        }
        static string Flat(string s) => s.Replace("\r", "").Replace("\n", " / ");
    }
}
