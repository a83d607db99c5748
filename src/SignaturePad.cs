/*
 * Captures a mouse-drawn signature inside an IMGUI rect, draws it back each frame and turns it
 * into text. Draw records the current rect size, reads mouse events through HandleInput, then
 * renders every stroke with DrawLine. Points are stored in pixels relative to the rect.
 * EncodeNormalized divides them by the last drawn size to write 0..1 values, and Decode parses
 * that text back into 0..1 strokes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace KillerKontracts
{
    /// <summary>
    /// A drawn signature. Strokes are encoded normalized (0..1) so the same ink
    /// appears whether the window is 480 or 540 wide.
    /// </summary>
    public class SignaturePad
    {
        public readonly List<List<Vector2>> Strokes = new List<List<Vector2>>();
        private List<Vector2> activeStroke;
        /// <summary>
        /// Stays at this default until the first Draw, so encoding before any Draw divides by
        /// 480x130.
        /// </summary>
        private Vector2 padSize = new Vector2(480f, 130f);

        public float InkLength { get; private set; }
        /// <summary>
        /// Needs 120 pixels of ink. The first point of a stroke adds no length, so a single click
        /// never qualifies.
        /// </summary>
        public bool IsValid { get { return InkLength >= minInkLength; } }

        const float minInkLength = 120f;
        const float minPointSpacing = 2f;

        public void Clear()
        {
            Strokes.Clear();
            activeStroke = null;
            InkLength = 0f;
        }

        public void Draw(Rect rect)
        {
            // Updated on every Draw, so encoding uses the size last shown.
            padSize = new Vector2(rect.width, rect.height);
            GUI.Box(rect, GUIContent.none);
            // Inside the group, mouse positions and drawing are relative to the rect's top-left
            // corner.
            GUI.BeginGroup(rect);
            var local = new Rect(0, 0, rect.width, rect.height);

            float baselineY = local.height - 26f;
            DrawLine(new Vector2(14f, baselineY), new Vector2(local.width - 14f, baselineY), new Color(1f, 1f, 1f, 0.35f), 1f);
            GUI.Label(new Rect(14f, baselineY + 2f, 160f, 20f), "X  sign above the line");

            // Input runs before rendering, so a point added by this event is drawn in the same
            // pass.
            HandleInput(local);

            var ink = new Color(0.55f, 0.80f, 1.0f, 1f);
            foreach (var stroke in Strokes)
            {
                // A lone point is drawn as a 1-pixel tick so a tap still shows.
                if (stroke.Count == 1)
                    DrawLine(stroke[0], stroke[0] + new Vector2(1f, 0f), ink, 2.5f);
                for (int i = 1; i < stroke.Count; i++)
                    DrawLine(stroke[i - 1], stroke[i], ink, 2.5f);
            }
            GUI.EndGroup();
        }

        void HandleInput(Rect local)
        {
            Event e = Event.current;
            Vector2 p = e.mousePosition;
            switch (e.type)
            {
                case EventType.MouseDown:
                    // A stroke begins only with the left button inside the pad. Use consumes the
                    // event so other controls don't also act on it.
                    if (e.button == 0 && local.Contains(p))
                    {
                        activeStroke = new List<Vector2> { p };
                        Strokes.Add(activeStroke);
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (activeStroke != null)
                    {
                        // Once started, a stroke follows the mouse outside the pad, but its points
                        // are clamped to the pad's edge.
                        p.x = Mathf.Clamp(p.x, 0f, local.width);
                        p.y = Mathf.Clamp(p.y, 0f, local.height);
                        Vector2 last = activeStroke[activeStroke.Count - 1];
                        float d = (p - last).magnitude;
                        // Points closer than 2 pixels to the last one are dropped and add no
                        // length, which thins the stroke during slow drags.
                        if (d >= minPointSpacing)
                        {
                            activeStroke.Add(p);
                            InkLength += d;
                        }
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (activeStroke != null)
                    {
                        activeStroke = null;
                        e.Use();
                    }
                    break;
            }
        }

        /// <summary>Draws a line with Unity's white texture, tinted and rotated.</summary>
        public static void DrawLine(Vector2 a, Vector2 b, Color color, float width)
        {
            Matrix4x4 prev = GUI.matrix;
            Color prevColor = GUI.color;
            Vector2 d = b - a;
            float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            float len = d.magnitude;
            // Rotating the GUI matrix about a lays an axis-aligned rect along the line from a to
            // b. For example, a=(0,0) and b=(0,10) give 90 degrees and a length of 10. The rect is
            // at least 1 pixel long, and the matrix and colour are restored afterwards.
            GUIUtility.RotateAroundPivot(angle, a);
            GUI.color = color;
            GUI.DrawTexture(new Rect(a.x, a.y - width * 0.5f, Mathf.Max(len, 1f), width), Texture2D.whiteTexture);
            GUI.color = prevColor;
            GUI.matrix = prev;
        }

        /// <summary>Normalized so 0..1; separators '|' between strokes, ';' between points.</summary>
        public string EncodeNormalized()
        {
            var sb = new StringBuilder();
            for (int s = 0; s < Strokes.Count; s++)
            {
                if (s > 0) sb.Append('|');
                var stroke = Strokes[s];
                for (int i = 0; i < stroke.Count; i++)
                {
                    if (i > 0) sb.Append(';');
                    // Uses three decimals: the point (240,65) on a 480x130 pad becomes
                    // "0.500,0.500".
                    sb.Append((stroke[i].x / padSize.x).ToString("F3", CultureInfo.InvariantCulture));
                    sb.Append(',');
                    sb.Append((stroke[i].y / padSize.y).ToString("F3", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        /// <summary>Returns strokes in 0..1 coordinates; scale by the viewer's rect size.</summary>
        public static List<List<Vector2>> Decode(string encoded)
        {
            var result = new List<List<Vector2>>();
            if (string.IsNullOrEmpty(encoded)) return result;
            foreach (var strokeParts in encoded.Split('|'))
            {
                var stroke = new List<Vector2>();
                foreach (var pt in strokeParts.Split(';'))
                {
                    var xy = pt.Split(',');
                    float x, y;
                    // Malformed points are skipped, and strokes left with no points are dropped.
                    // Null or empty input gives an empty list.
                    if (xy.Length == 2 &&
                        float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
                        float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                        stroke.Add(new Vector2(x, y));
                }
                if (stroke.Count > 0) result.Add(stroke);
            }
            return result;
        }
    }
}
