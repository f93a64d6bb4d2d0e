/*
 * Draws small vector icons from numbered symbols by issuing shape calls on a StudyIconCanvas. Draw
 * maps a symbol number to one private routine per icon, and each routine builds its picture from a
 * few shared helpers (Box, Disc, Line, Check, Steam, Star) plus direct canvas calls. Coordinates
 * mostly lie between 0 and 64, and the drawings put tops at high y: Warning's narrow tip is at y
 * 55 and its dot at y 18. Call order matters, because later shapes are issued over earlier ones.
 * The colours are static fields parsed once from hex strings.
 */
namespace DralaRo;

using UnityEngine;

/// <summary>Illustration drawing for compact study icons.</summary>
internal static class StudyObjectIllustrations
{
    /// <summary>
    /// Default outline width for Disc, Star and most Outline calls, and the total inset Box
    /// subtracts from width and height, which is 1.3 per side.
    /// </summary>
    private const float Edge = 2.6f;
    /// <summary>
    /// The palette is parsed once when the class is first used and shared by every icon; Ink is the
    /// dark colour used for borders and strokes.
    /// </summary>
    private static readonly Color Ink = C("#4B3B32");
    private static readonly Color Paper = C("#FFF2D5");
    private static readonly Color Light = C("#FFF9E9");
    private static readonly Color Jade = C("#67988A");
    private static readonly Color JadeDark = C("#45756C");
    private static readonly Color JadeLight = C("#9EC2A5");
    private static readonly Color Rust = C("#C8755E");
    private static readonly Color RustDark = C("#A75243");
    private static readonly Color Gold = C("#E4AF58");
    private static readonly Color GoldDark = C("#BB8242");
    private static readonly Color Wood = C("#C69A67");
    private static readonly Color WoodDark = C("#A47850");
    private static readonly Color Water = C("#8ABAB8");
    private static readonly Color Slate = C("#778787");
    private static readonly Color Shadow = C("#D5C7A6");

    /// <summary>
    /// Turns an HTML-style "#RRGGBB" string into a Color through Unity's ColorUtility. The parse
    /// result flag is discarded, and the out value is returned as it stands.
    /// </summary>
    private static Color C(string hex)
    {
        ColorUtility.TryParseHtmlString(hex, out var colour);
        return colour;
    }
    /// <summary>
    /// Short constructor for points, so the long point lists in the icon routines stay readable.
    /// </summary>
    private static Vector2 V(float x, float y) => new(x, y);

    /// <summary>
    /// Draws a rounded rectangle with a dark border by issuing the full-size Ink shape first and
    /// then the fill 1.3 units inside it. For example, Box(10, 10, 44, 32, radius 2) puts the fill
    /// at 11.3, 11.3 with size 41.4 by 29.4 and radius 0.7. Radii below 1.3 clamp to 0, so the
    /// inner corners are square rather than negative.
    /// </summary>
    private static void Box(StudyIconCanvas p, float x, float y, float w, float h, Color fill, float radius = 3)
    {
        p.Round(x, y, w, h, radius, Ink);
        p.Round(x + 1.3f, y + 1.3f, w - Edge, h - Edge, Mathf.Max(0, radius - 1.3f), fill);
    }
    /// <summary>
    /// Fills an oval and then rings it with an Edge-wide Ink border; rx and ry are passed unchanged
    /// to both calls, so fill and border share one centre and size.
    /// </summary>
    private static void Disc(StudyIconCanvas p, float x, float y, float rx, float ry, Color fill) { p.Oval(x, y, rx, ry, fill); p.Ring(x, y, rx, ry, Edge, Ink); }
    /// <summary>
    /// Thin wrapper so polylines read as Line(canvas, colour, width, points) like the other
    /// helpers.
    /// </summary>
    private static void Line(StudyIconCanvas p, Color c, float width, params Vector2[] pts) => p.Stroke(c, width, pts);
    /// <summary>
    /// Three-point tick: from (x, y) down by 6*scale in y to the bottom corner, then up to
    /// x+20*scale, y+10*scale. With Checkmark's values (12, 31, scale 1.8) the points are (12, 31),
    /// (22.8, 20.2) and (48, 49).
    /// </summary>
    private static void Check(StudyIconCanvas p, float x, float y, float scale, Color colour, float width = 3.6f)
        => Line(p, colour, width, V(x, y), V(x + 6 * scale, y - 6 * scale), V(x + 20 * scale, y + 10 * scale));
    /// <summary>
    /// One wavy rising curve of height h whose control points swing 5 units left and then 5 right.
    /// Steam(21, 43, 13) gives (21, 43), (16, 47.55), (26, 51.45) and (22, 56).
    /// </summary>
    private static void Steam(StudyIconCanvas p, float x, float y, float h)
        => p.Curve(JadeDark, 2.8f, V(x, y), V(x - 5, y + h * .35f), V(x + 5, y + h * .65f), V(x + 1, y + h));
    /// <summary>
    /// Builds a five-pointed star as a closed ten-point outline centred on (x, y).
    /// </summary>
    private static void Star(StudyIconCanvas p, float x, float y, float size, Color fill, float edge = Edge)
    {
        var pts = new Vector2[10];
        for (var i = 0; i < pts.Length; i++)
        {
            // Starting at 90 degrees puts point 0 straight above the centre; each 36-degree step
            // alternates between an outer tip and an inner notch.
            var angle = (90 + 36 * i) * Mathf.Deg2Rad;
            // Even indices are tips at the full size, and odd ones are notches at 46 percent of
            // it. For Reputation's Star(32, 40, 21) the top tip is at (32, 61) and the notches sit
            // 9.66 from the centre.
            var r = i % 2 == 0 ? size : size * .46f;
            pts[i] = V(x + Mathf.Cos(angle) * r, y + Mathf.Sin(angle) * r);
        }
        p.Outline(fill, edge, pts);
    }

    /// <summary>
    /// Entry point that maps a symbol number to its icon. Symbols 0 to 29 each have a case, and any
    /// other number, negative ones included, falls through to the warning icon. The small flag lets
    /// many routines drop fine details or change proportions.
    /// </summary>
    public static void Draw(StudyIconCanvas p, int symbol, bool small)
    {
        switch (symbol)
        {
            case 0: Inn(p, small); break;
            case 1: Bath(p, small); break;
            case 2: Meal(p, small); break;
            case 3: Shopping(p, small); break;
            case 4: Play(p, small); break;
            case 5: Landscape(p, small); break;
            case 6: Ledger(p, small); break;
            case 7: Road(p, small); break;
            case 8: Open(p, small); break;
            case 9: Calendar(p, small); break;
            case 10: Coin(p, small); break;
            case 11: Results(p, small); break;
            case 12: Trophy(p, small); break;
            case 13: All(p, small); break;
            case 14: News(p, small); break;
            case 15: Policy(p, small); break;
            case 16: Warning(p, small); break;
            // Symbols 17 and 29 share one routine: 17 draws the lens alone and 29 the variant with
            // a sheet behind it. Neither passes small.
            case 17: Search(p, false); break;
            case 18: Save(p, small); break;
            case 19: Menu(p, small); break;
            // Close, Back and Checkmark take no size flag and look the same at both sizes.
            case 20: Close(p); break;
            case 21: Back(p); break;
            case 22: Rotate(p, small); break;
            case 23: Move(p, small); break;
            case 24: Checkmark(p); break;
            case 25: Tired(p, small); break;
            case 26: Staff(p, small); break;
            case 27: Reputation(p, small); break;
            case 28: Deficit(p, small); break;
            case 29: Search(p, true); break;
            default: Warning(p, small); break;
        }
    }

    /// <summary>
    /// Inn: framed paper wall with a shaded right part, a jade roof outline above it, a window and
    /// a dark door.
    /// </summary>
    private static void Inn(StudyIconCanvas p, bool small)
    {
        Box(p, 10, 10, 44, 32, Paper, 2);
        p.Fill(Shadow, V(36, 11.5f), V(52.5f, 11.5f), V(52.5f, 40), V(36, 40));
        p.Outline(JadeDark, Edge, V(5, 39), V(13, 46), V(30, 57), V(52, 44), V(59, 39));
        p.Fill(Jade, V(12, 42), V(30, 53), V(47, 43), V(30, 45));
        Line(p, Ink, 2.2f, V(12, 37), V(52, 37));
        Box(p, 17, 17, 11, 14, Water, 1);
        Line(p, Paper, 2, V(22.5f, 19), V(22.5f, 29));
        Box(p, 35, 11, 13, 24, WoodDark, 1);
        p.Outline(Rust, 1.8f, V(33, 34), V(50, 34), V(49, 23), V(42, 23), V(41, 26), V(40, 23), V(34, 23));
        Line(p, Ink, 1.6f, V(41.5f, 33), V(41.5f, 27));
        Line(p, Ink, Edge, V(9, 10), V(55, 10));
        // Only the large size adds the roof highlight and the gold oval with its ink ring at the
        // right edge.
        if (!small) { Line(p, Light, 1.5f, V(18, 40), V(29, 46)); p.Oval(55, 28, 3, 5, Gold); p.Ring(55, 28, 3, 5, 1.5f, Ink); }
    }

    private static void Bath(StudyIconCanvas p, bool small)
    {
        // The third steam curve is issued only at the large size; the small icon keeps two.
        Steam(p, 21, 43, 13); Steam(p, 33, 45, 13); if (!small) Steam(p, 45, 43, 12);
        p.Outline(Wood, Edge, V(9, 34), V(14, 10), V(49, 10), V(55, 34));
        p.Fill(WoodDark, V(36, 12), V(48, 12), V(52, 32), V(40, 32));
        Line(p, Ink, 2, V(13, 23), V(51, 23));
        Line(p, Gold, 2, V(14, 22), V(50, 22));
        // The tub rim is a Disc, and the water oval inside it is offset one unit in y and drawn
        // smaller, 19 by 4.5 against 23 by 7.
        Disc(p, 32, 34, 23, 7, Wood);
        p.Oval(32, 35, 19, 4.5f, Water);
        Line(p, Light, 1.6f, V(20, 36), V(29, 37));
        if (!small) { Line(p, Ink, 1.5f, V(23, 13), V(21, 27)); Line(p, Ink, 1.5f, V(40, 13), V(42, 27)); }
    }

    private static void Meal(StudyIconCanvas p, bool small)
    {
        Box(p, 23, 8, 18, 5, RustDark, 1.5f);
        p.Outline(Rust, Edge, V(9, 32), V(14, 19), V(25, 11), V(39, 11), V(50, 19), V(55, 32));
        p.Fill(RustDark, V(33, 12), V(39, 12), V(48, 20), V(53, 31), V(39, 30));
        Disc(p, 32, 32, 23, 8, Paper);
        p.Oval(32, 33, 18.5f, 4.3f, Gold);
        p.Curve(Paper, 2.1f, V(21, 34), V(25, 31), V(34, 37), V(42, 33));
        // Each stick is a wide Ink stroke followed by a narrower Wood stroke on the same two
        // points, so a dark edge frames the wood colour; the second stick repeats this.
        Line(p, Ink, 4.2f, V(23, 43), V(52, 57));
        Line(p, Wood, 2.2f, V(23, 43), V(52, 57));
        Line(p, Ink, 4.2f, V(26, 38), V(56, 51));
        Line(p, Wood, 2.2f, V(26, 38), V(56, 51));
        if (!small) Line(p, Light, 1.5f, V(17, 23), V(21, 18));
    }

    private static void Shopping(StudyIconCanvas p, bool small)
    {
        // The handle uses the same pattern: a 4.6-wide Ink curve, then a 2.2-wide Wood curve with
        // nearly the same points.
        p.Curve(Ink, 4.6f, V(22, 43), V(18, 63), V(45, 63), V(42, 43));
        p.Curve(Wood, 2.2f, V(22, 43), V(18, 62), V(45, 62), V(42, 43));
        p.Outline(Gold, Edge, V(13, 42), V(50, 42), V(55, 9), V(9, 9));
        p.Fill(GoldDark, V(45, 41), V(50, 41), V(54, 10), V(45, 10));
        p.Fill(Paper, V(14, 38), V(18, 38), V(15, 14), V(12, 14));
        Line(p, Ink, 2, V(22, 42), V(22, 38));
        Line(p, Ink, 2, V(42, 42), V(42, 38));
        // The small icon swaps the badge for a rust star and returns early, skipping the disc and
        // the rust arc and line below.
        if (small) { Star(p, 31, 25, 7, Rust, 1.7f); return; }
        Disc(p, 31, 25, 9, 9, Paper);
        p.Curve(Rust, 2.7f, V(25, 25), V(26, 31), V(36, 31), V(37, 25));
        Line(p, Rust, 2.7f, V(25, 25), V(37, 25));
    }

    private static void Play(StudyIconCanvas p, bool small)
    {
        p.Outline(Wood, Edge, V(9, 9), V(15, 6), V(31, 26), V(25, 31));
        // Main body is a rust Disc; the darker rust polygon and the paper curve after it are
        // issued on top as shading and highlight.
        Disc(p, 34, 37, 17, 20, Rust);
        p.Fill(RustDark, V(34, 18), V(41, 20), V(49, 30), V(50, 42), V(44, 33), V(36, 25));
        p.Curve(Paper, 2.2f, V(23, 38), V(23, 45), V(27, 50), V(32, 52));
        Disc(p, 53, 13, 6, 6, Light);
        if (!small) { p.Oval(51, 15, 1.5f, 1.5f, Paper); Line(p, Ink, 1.6f, V(14, 15), V(18, 12)); }
    }

    private static void Landscape(StudyIconCanvas p, bool small)
    {
        p.Outline(Wood, Edge, V(27, 8), V(28, 38), V(37, 38), V(39, 8));
        p.Fill(WoodDark, V(34, 9), V(38, 9), V(36, 33), V(33, 33));
        // Two dark discs at the sides are issued before the larger jade disc in the middle, so the
        // middle one overlaps both.
        Disc(p, 19, 34, 12, 13, JadeDark);
        Disc(p, 44, 35, 12, 14, JadeDark);
        Disc(p, 31, 43.5f, 17, 14.5f, Jade);
        p.Curve(JadeLight, 4, V(20, 44), V(21, 50), V(25, 53), V(31, 54));
        Line(p, Ink, 2.2f, V(32, 24), V(25, 31));
        Line(p, Ink, 2.2f, V(33, 19), V(41, 28));
        if (!small) Line(p, Gold, 2, V(16, 8), V(47, 8));
    }

    private static void Ledger(StudyIconCanvas p, bool small)
    {
        // Book cover Box with a darker spine strip down its left side and a paper label near the
        // top.
        Box(p, 8, 9, 34, 46, Jade, 3);
        p.Round(11, 11, 5, 42, 1, JadeDark);
        Box(p, 20, 36, 16, 12, Paper, 1);
        Line(p, Ink, 2, V(23, 42), V(32, 42));
        if (!small) { Line(p, Light, 1.5f, V(19, 19), V(30, 19)); Line(p, Light, 1.5f, V(19, 24), V(34, 24)); }
        // The gold shape is again an Ink polyline followed by a narrower Gold one on the same
        // points, here with a crossbar and a ring Disc below.
        Line(p, Ink, 6.4f, V(47, 26), V(47, 8), V(55, 8));
        Line(p, Gold, 3.4f, V(47, 26), V(47, 8), V(55, 8));
        Line(p, Ink, 5.5f, V(47, 16), V(53, 16));
        Line(p, Gold, 2.5f, V(47, 16), V(53, 16));
        Disc(p, 47, 33, 8.5f, 8.5f, Gold);
        p.Oval(47, 33, 3.3f, 3.3f, Paper);
    }

    private static void Road(StudyIconCanvas p, bool small)
    {
        // Road: a trapezoid that is wide at y 7 and narrows toward y 57, with shadow edge lines
        // and two paper centre dashes.
        p.Outline(Slate, Edge, V(8, 7), V(23, 57), V(41, 57), V(56, 7));
        Line(p, Shadow, 2, V(13, 9), V(26, 55));
        Line(p, Shadow, 2, V(51, 9), V(38, 55));
        Line(p, Paper, 3.4f, V(32, 13), V(32, 23));
        Line(p, Paper, 3.4f, V(32, 36), V(32, 46));
    }

    private static void Open(StudyIconCanvas p, bool small)
    {
        // The two ink curves meet at (32, 58) and form an arch above the Box, which is issued
        // after them.
        p.Curve(Ink, Edge, V(15, 42), V(22, 49), V(28, 58), V(32, 58));
        p.Curve(Ink, Edge, V(32, 58), V(36, 58), V(44, 49), V(49, 42));
        Box(p, 8, 12, 48, 32, Jade, 4);
        p.Round(11, 15, 42, 5, 1, JadeDark);
        Disc(p, 15, 38, 1.8f, 1.8f, Gold);
        Disc(p, 49, 38, 1.8f, 1.8f, Gold);
        Check(p, 20, 29, 1, Paper, 4.1f);
        if (!small) Line(p, JadeLight, 1.8f, V(13, 41), V(28, 41));
    }

    private static void Calendar(StudyIconCanvas p, bool small)
    {
        Box(p, 10, 8, 44, 46, Paper, 4);
        p.Round(12, 40, 40, 12, 2, Rust);
        p.Fill(Shadow, V(43, 10), V(52, 19), V(43, 19));
        Line(p, Ink, 4.2f, V(22, 48), V(22, 57.5f));
        Line(p, Ink, 4.2f, V(42, 48), V(42, 57.5f));
        Line(p, Light, 1.5f, V(21, 50), V(21, 56));
        Line(p, Light, 1.5f, V(41, 50), V(41, 56));
        // Small icons draw a 2-by-2 grid of cells 7 wide with x starting at 20 and spaced 16,
        // giving x 20 and 36. Large icons draw 3-by-2 cells 6 wide from 18 spaced 12, giving x 18,
        // 30 and 42.
        var columns = small ? 2 : 3;
        var start = small ? 20 : 18f;
        var spacing = small ? 16 : 12f;
        // Rows sit at y 17 and 29; only the cell in row 0, column 0 is rust, and every other cell
        // is dark jade.
        for (var row = 0; row < 2; row++)
        for (var column = 0; column < columns; column++)
            p.Round(start + column * spacing, 17 + row * 12, small ? 7 : 6, 6, 1, row == 0 && column == 0 ? Rust : JadeDark);
    }

    private static void Coin(StudyIconCanvas p, bool small)
    {
        // The dark Disc sits 5 units lower in y than the gold one issued after it, so only its
        // lower edge stays uncovered, like a coin's rim.
        Disc(p, 32, 29, 24, 23, GoldDark);
        Disc(p, 32, 34, 24, 23, Gold);
        p.Ring(32, 34, 18.3f, 17.5f, 1.8f, GoldDark);
        p.Curve(Paper, 2.8f, V(15, 38), V(17, 47), V(23, 51), V(29, 51));
        // The small size gets thicker strokes, 3.4 against 3 for the Y-shaped mark and 3 against
        // Edge for its bar, and drops the second bar.
        Line(p, Ink, small ? 3.4f : 3f, V(24, 43), V(32, 35), V(40, 43));
        Line(p, Ink, small ? 3.4f : 3f, V(32, 35), V(32, 22));
        Line(p, Ink, small ? 3f : Edge, V(25, 31), V(39, 31));
        if (!small) Line(p, Ink, 2.5f, V(25, 26), V(39, 26));
    }

    private static void Results(StudyIconCanvas p, bool small)
    {
        Box(p, 7, 9, 49, 46, Paper, 4);
        p.Round(10, 12, 43, 5, 1, Shadow);
        // Three bars of rising height (12, 22, 31) stand on the same base at y 18; each is a
        // bordered Box.
        Box(p, 15, 18, 7, 12, Wood, 1);
        Box(p, 28, 18, 7, 22, Jade, 1);
        Box(p, 41, 18, 7, 31, Rust, 1);
        Line(p, Ink, 2.5f, V(13, 17), V(49, 17));
        if (!small) { Line(p, Light, 1.3f, V(16.5f, 21), V(16.5f, 27)); Line(p, Light, 1.3f, V(29.5f, 21), V(29.5f, 37)); }
    }

    private static void Trophy(StudyIconCanvas p, bool small)
    {
        // Each handle is a 6-wide Ink curve followed by a 3-wide gold curve. The control points
        // reach x 0 and x 64, the edges of the layout.
        p.Curve(Ink, 6, V(18, 47), V(0, 51), V(3, 24), V(23, 29));
        p.Curve(Gold, 3, V(18, 47), V(2, 49), V(5, 26), V(23, 29));
        p.Curve(Ink, 6, V(46, 47), V(64, 51), V(61, 24), V(41, 29));
        p.Curve(GoldDark, 3, V(46, 47), V(62, 49), V(59, 26), V(41, 29));
        Box(p, 28, 13, 8, 15, Gold, 1);
        Box(p, 18, 7, 28, 8, GoldDark, 2);
        p.Outline(Gold, Edge, V(16, 53), V(48, 53), V(45, 33), V(38, 25), V(26, 25), V(19, 33));
        p.Fill(GoldDark, V(36, 27), V(39, 29), V(43, 35), V(46, 51), V(39, 51));
        Line(p, Paper, 2.7f, V(22, 47), V(24, 36));
        // Only the large trophy gets the small paper star on its cup.
        if (!small) Star(p, 32, 41, 6.5f, Paper, 1.4f);
    }

    private static void All(StudyIconCanvas p, bool small)
    {
        // Four 22-by-22 tiles in a 2-by-2 grid at x 7 and 35 and y 7 and 35, each with a small
        // motif drawn over it.
        Box(p, 7, 35, 22, 22, Paper, 3);
        Box(p, 35, 35, 22, 22, Water, 3);
        Box(p, 7, 7, 22, 22, Gold, 3);
        Box(p, 35, 7, 22, 22, JadeLight, 3);
        p.Fill(JadeDark, V(11, 45), V(18, 52), V(25, 45));
        p.Round(14, 39, 9, 7, 1, Wood);
        p.Curve(JadeDark, 2.2f, V(42, 40), V(37, 45), V(51, 48), V(46, 53));
        p.Oval(18, 17, 7, 4, RustDark);
        Line(p, Paper, 2, V(13, 19), V(23, 19));
        p.Fill(JadeDark, V(39, 14), V(46, 25), V(53, 14));
        Line(p, WoodDark, 2.5f, V(46, 12), V(46, 16));
    }

    private static void News(StudyIconCanvas p, bool small)
    {
        // The sheet outline's notch between y 49 and 56 on the right, matched by the curled edge
        // drawn from (45, 15), gives the page a rolled corner.
        p.Outline(Shadow, Edge, V(12, 9), V(53, 9), V(57, 14), V(57, 49), V(45, 49), V(45, 56), V(9, 56), V(9, 14));
        p.Fill(Paper, V(11, 14), V(11, 54), V(44, 54), V(44, 13), V(47, 11), V(14, 11));
        Line(p, Ink, 2, V(45, 48), V(45, 15));
        p.Curve(Ink, 2, V(45, 15), V(45, 9), V(54, 9), V(54, 15));
        p.Round(16, 44, 22, 6, 1, JadeDark);
        // The rust block is 22 wide on small icons; on large ones it narrows to 11 to make room
        // for the two text lines beside it.
        p.Round(16, 25, small ? 22 : 11, 13, 1, Rust);
        if (!small) { Line(p, Ink, 2, V(31, 36), V(39, 36)); Line(p, Ink, 2, V(31, 30), V(39, 30)); }
        Line(p, Ink, 2, V(16, 19), V(38, 19));
    }

    private static void Policy(StudyIconCanvas p, bool small)
    {
        Box(p, 11, 8, 43, 47, Paper, 4);
        Box(p, 23, 51, 20, 7, Wood, 2);
        // Three rows at y 20, 32 and 44. Each Box starts 3.5 below its row with height 7, so it is
        // centred on the line.
        for (var i = 0; i < 3; i++)
        {
            var y = 20 + i * 12;
            Line(p, Ink, 2.4f, V(19, y), V(46, y));
            // Only the middle row puts its box at x 36 and in rust; rows 0 and 2 use x 23 and
            // jade.
            Box(p, i == 1 ? 36 : 23, y - 3.5f, 7, 7, i == 1 ? Rust : Jade, 2);
        }
    }

    private static void Warning(StudyIconCanvas p, bool small)
    {
        // Triangle is narrow at y 55 and wide at y 10. The bar runs from y 40 down to 27 and the
        // dot sits at y 18 below it.
        p.Outline(Gold, Edge, V(7, 10), V(30, 55), V(34, 55), V(57, 10));
        p.Fill(GoldDark, V(34, 52), V(54, 12), V(46, 12));
        Line(p, Ink, 4.5f, V(32, 40), V(32, 27));
        p.Oval(32, 18, 2.7f, 2.7f, Ink);
    }

    /// <summary>
    /// With empty set, a paper sheet with two shadow lines is drawn first and the lens moves right
    /// and shrinks so both fit.
    /// </summary>
    private static void Search(StudyIconCanvas p, bool empty)
    {
        if (empty)
        {
            Box(p, 7, 10, 34, 43, Paper, 3);
            Line(p, Shadow, 3, V(14, 40), V(31, 40));
            Line(p, Shadow, 3, V(14, 32), V(24, 32));
        }
        // Lens is at (27, 38) with radius 18, or at (38, 33) with radius 13 when empty.
        float x = empty ? 38 : 27, y = empty ? 33 : 38, r = empty ? 13 : 18;
        // The handle starts on the lens edge at x + 0.64r, y - 0.68r: (38.52, 25.76) for the plain
        // lens and (46.32, 24.16) for the empty one. It is issued before the Disc, so the glass is
        // drawn over the handle's start.
        Line(p, Ink, 9, V(x + r * .64f, y - r * .68f), V(empty ? 55 : 53, empty ? 12 : 12));
        Line(p, Wood, 5.4f, V(x + r * .64f, y - r * .68f), V(empty ? 55 : 53, empty ? 12 : 12));
        Disc(p, x, y, r, r, Water);
        // The highlight curve is placed from r, so it scales with the lens and stays on its left
        // side.
        p.Curve(Light, 2.5f, V(x - r * .6f, y + 1), V(x - r * .6f, y + r * .5f), V(x - r * .3f, y + r * .65f), V(x + 1, y + r * .65f));
        if (empty) Line(p, Ink, 2.5f, V(x - 5, y), V(x + 5, y));
    }

    private static void Save(StudyIconCanvas p, bool small)
    {
        // Disk body outline with a corner cut off between (54, 46) and (45, 55); the two paper
        // Boxes are its label and shutter.
        p.Outline(Jade, Edge, V(10, 8), V(54, 8), V(54, 46), V(45, 55), V(10, 55));
        p.Fill(JadeDark, V(43, 10), V(52, 10), V(52, 45), V(43, 52));
        Box(p, 19, 35, 24, 19, Paper, 1.5f);
        p.Round(34, 39, 5, 11, 1, JadeDark);
        Box(p, 18, 12, 29, 16, Paper, 2);
        if (!small) Line(p, Shadow, 2, V(23, 19), V(40, 19));
    }

    private static void Menu(StudyIconCanvas p, bool small)
    {
        // Rows sit at y 15, 31 and 47. The paper stroke is shifted half a unit in y inside its
        // wider Ink stroke.
        for (var i = 0; i < 3; i++)
        {
            var y = 15 + 16 * i;
            Disc(p, 13, y, 3.4f, 3.4f, Jade);
            Line(p, Ink, 5.5f, V(25, y), V(53, y));
            Line(p, Paper, 2.5f, V(25, y + .5f), V(53, y + .5f));
        }
    }

    private static void Close(StudyIconCanvas p)
    {
        Line(p, Ink, 8, V(16, 16), V(48, 48));
        Line(p, Ink, 8, V(16, 48), V(48, 16));
        Line(p, Rust, 4.8f, V(16, 16), V(48, 48));
        Line(p, Rust, 4.8f, V(16, 48), V(48, 16));
    }

    private static void Back(StudyIconCanvas p)
    {
        p.Outline(Jade, Edge, V(8, 32), V(29, 52), V(29, 40), V(55, 40), V(55, 24), V(29, 24), V(29, 12));
        p.Fill(JadeDark, V(30, 26), V(53, 26), V(53, 31), V(30, 31));
        p.Fill(JadeDark, V(13, 32), V(27, 18), V(27, 24), V(19, 32));
    }

    private static void Rotate(StudyIconCanvas p, bool small)
    {
        // Two opposed arcs, each an 8-wide Ink curve then a 4.8-wide jade one. Control points go
        // past the 0 to 64 range, to -1 and 65.
        p.Curve(Ink, 8, V(16, 17), V(-1, 37), V(19, 65), V(43, 51));
        p.Curve(Jade, 4.8f, V(16, 17), V(-1, 37), V(19, 65), V(43, 51));
        p.Curve(Ink, 8, V(48, 47), V(65, 27), V(45, -1), V(21, 13));
        p.Curve(Jade, 4.8f, V(48, 47), V(65, 27), V(45, -1), V(21, 13));
        // Triangular arrowheads at the free end of each arc; the centre Disc is added only at the
        // large size.
        p.Outline(Jade, 2.2f, V(34, 51), V(49, 45), V(47, 58.5f));
        p.Outline(Jade, 2.2f, V(30, 13), V(15, 19), V(17, 5.5f));
        if (!small) Disc(p, 32, 32, 5, 5, Paper);
    }

    private static void Move(StudyIconCanvas p, bool small)
    {
        Line(p, Ink, 7.8f, V(10, 32), V(54, 32));
        Line(p, Ink, 7.8f, V(32, 10), V(32, 54));
        Line(p, Jade, 4.2f, V(10, 32), V(54, 32));
        Line(p, Jade, 4.2f, V(32, 10), V(32, 54));
        // Each tuple is one arrowhead: its tip point first, then the two base corners. For
        // example, (32, 58) with base 24 to 40 at y 47 is the arrow at the high-y end.
        foreach (var tip in new[] { (32, 58, 24, 47, 40, 47), (32, 6, 24, 17, 40, 17), (6, 32, 17, 24, 17, 40), (58, 32, 47, 24, 47, 40) })
            p.Outline(Jade, 2.1f, V(tip.Item1, tip.Item2), V(tip.Item3, tip.Item4), V(tip.Item5, tip.Item6));
        Disc(p, 32, 32, 5, 5, Paper);
    }

    private static void Checkmark(StudyIconCanvas p)
    {
        // Same tick drawn twice: a 10-wide Ink pass, then a 6.4-wide jade pass on identical
        // points.
        Check(p, 12, 31, 1.8f, Ink, 10);
        Check(p, 12, 31, 1.8f, Jade, 6.4f);
    }

    private static void Tired(StudyIconCanvas p, bool small)
    {
        // One closed 14-point outline whose points sweep around and then turn back inward at (49,
        // 19), giving a curved shape with a cutout.
        p.Outline(Gold, Edge, V(35, 57), V(24, 55), V(15, 48), V(10, 38), V(11, 26), V(17, 16), V(28, 11), V(40, 12),
            V(49, 19), V(38, 19), V(29, 24), V(24, 32), V(24, 41), V(28, 50));
        // Each four-point polyline runs right, back diagonally left, then right again; the large
        // size adds a second, lower one in dark jade.
        Line(p, Ink, 2.8f, V(37, 45), V(48, 45), V(38, 33), V(49, 33));
        if (!small) Line(p, JadeDark, 2.4f, V(48, 58), V(57, 58), V(49, 49), V(58, 49));
    }

    private static void Staff(StudyIconCanvas p, bool small)
    {
        // Two figures, right then left, each with a body outline, a Wood head Disc, a paper face
        // oval and an ink hair polygon. Only the large size adds eyes to the left figure.
        p.Outline(JadeDark, Edge, V(32, 10), V(33, 25), V(39, 31), V(50, 31), V(56, 25), V(58, 10));
        Disc(p, 44, 42, 10, 12, Wood);
        p.Oval(44, 40, 8, 8, Paper);
        p.Fill(Ink, V(34, 44), V(36, 52), V(45, 55), V(53, 49), V(53, 44), V(45, 48), V(39, 45));
        p.Outline(Jade, Edge, V(6, 8), V(8, 25), V(15, 32), V(29, 32), V(36, 25), V(38, 8));
        p.Fill(Paper, V(15, 30), V(22, 21), V(28, 30), V(25, 10), V(19, 10));
        Disc(p, 22, 43, 11, 12, Wood);
        p.Oval(22, 41, 9, 8.5f, Paper);
        p.Fill(Ink, V(11, 45), V(14, 53), V(23, 56), V(32, 51), V(33, 45), V(25, 49), V(21, 46), V(17, 49));
        if (!small) { p.Oval(18, 42, 1, 1.4f, Ink); p.Oval(25, 42, 1, 1.4f, Ink); }
    }

    private static void Reputation(StudyIconCanvas p, bool small)
    {
        p.Outline(Rust, Edge, V(19, 31), V(31, 27), V(26, 6), V(19, 12), V(12, 10));
        p.Outline(RustDark, Edge, V(34, 27), V(45, 31), V(52, 10), V(44, 12), V(38, 6));
        // A large gold star centred at (32, 40), tip at y 61, is issued after the two rust ribbon
        // shapes and overlaps their tops.
        Star(p, 32, 40, 21, Gold, Edge);
        if (!small) p.Curve(Paper, 2.2f, V(23, 42), V(26, 42), V(29, 46), V(30, 49));
    }

    private static void Deficit(StudyIconCanvas p, bool small)
    {
        Disc(p, 24, 35, 18, 19, GoldDark);
        Disc(p, 24, 39, 18, 19, Gold);
        Line(p, Ink, 2.7f, V(18, 46), V(24, 40), V(30, 46));
        Line(p, Ink, 2.7f, V(24, 40), V(24, 28));
        Line(p, Ink, 2.5f, V(18, 36), V(30, 36));
        // Block arrow whose shaft spans x 42 to 53 from y 40 down to 23, with shoulders from 35 to
        // 58.5 and the point at (47, 7), the low-y end.
        p.Outline(Rust, Edge, V(42, 40), V(53, 40), V(53, 23), V(58.5f, 23), V(47, 7), V(35, 23), V(42, 23));
        if (!small) p.Curve(Paper, 1.8f, V(11, 42), V(12, 48), V(16, 52), V(21, 53));
    }
}
