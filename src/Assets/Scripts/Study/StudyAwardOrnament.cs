/*
 * Draws certificate ornaments as UI mesh geometry, rebuilt whenever the graphic repopulates its
 * mesh. OnPopulateMesh measures the rect, derives a stroke width and pixel scale into an
 * OrnamentState, and runs the drawing recipe chosen by kind. Each recipe is built from a few
 * primitives: straight segments, quads, cubic curve ribbons and leaf fans, all appending vertices
 * and triangles to the same VertexHelper passed by ref. One coordinate helper places points
 * relative to the full rect, another relative to a centred square whose side is the rect's shorter
 * edge. Every vertex is clamped into the rect.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    /// <summary>
    /// Vector ornaments for awarded certificates: ruled frames with corner marks, laurel branches,
    /// seals and crests.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class StudyAwardOrnament : MaskableGraphic
    {
        public AwardOrnamentKind kind;
        /// <summary>
        /// Second colour, used for inner rules, corner marks and the crest ring; when drawn, its
        /// alpha is scaled by the graphic colour's alpha.
        /// </summary>
        public Color accent = new Color(.66f, .53f, .30f, 1f);

        protected override void OnEnable()
        {
            base.OnEnable();
            // Kept out of raycasts so pointer events reach the controls beneath the ornament.
            raycastTarget = false;
        }

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            var state = new OrnamentState { mesh = mesh };
            mesh.Clear();
            state.rect = GetPixelAdjustedRect();
            // unit is the shorter side, and nothing is drawn below 1. Stroke is 0.4% of unit held
            // within 0.65..2, but never above 5% of unit: unit 400 gives 1.6, and unit 10 gives
            // 0.5.
            state.unit = Mathf.Min(state.rect.width, state.rect.height); if (state.unit < 1) return;
            state.stroke = Mathf.Min(state.unit * .050f, Mathf.Clamp(state.unit * .004f, .65f, 2f));
            state.pixelScale = 1f;
            if (canvas != null)
            {
                var right = canvas.transform.InverseTransformVector(rectTransform.TransformVector(Vector3.right));
                var up = canvas.transform.InverseTransformVector(rectTransform.TransformVector(Vector3.up));
                // pixelScale approximates screen pixels per local unit: the canvas scale times the
                // shorter of the rect's local axis lengths measured in canvas space. It is floored
                // at 0.1 so Px never divides by a value near zero.
                state.pixelScale = Mathf.Max(.1f, canvas.scaleFactor * Mathf.Min(right.magnitude, up.magnitude));
            }
            state.ink = color;
            var rect = state.rect; float unit = state.unit, stroke = state.stroke;
            Color ink = state.ink, highlight = accent; highlight.a *= ink.a;
            switch (kind)
            {
                case AwardOrnamentKind.CertificateFrame:
                    // The outer rule is inset 2.5% of unit (at least 0.75, capped at 10%). The
                    // inner rule sits a further max(3 strokes, 1.6% of unit), capped at 12%. For
                    // unit 400 and stroke 1.6: inset 10, gap 10 + 6.4 = 16.4.
                    float inset = Mathf.Min(unit*.10f,Mathf.Max(unit*.025f,.75f)),
                        gap=inset+Mathf.Min(unit*.12f,Mathf.Max(stroke*3f,unit*.016f));
                    Rule(new Rect(rect.xMin+inset,rect.yMin+inset,rect.width-inset*2,rect.height-inset*2),stroke,ink,ref state);
                    Rule(new Rect(rect.xMin+gap,rect.yMin+gap,rect.width-gap*2,rect.height-gap*2),stroke*.6f,highlight,ref state);
                    for(int sx=0;sx<2;sx++)for(int sy=0;sy<2;sy++)
                    {
                        // s and w flip the signs of the offsets so that each corner's marks point
                        // inward from the inner rule's corner.
                        float s=sx==0?1:-1,w=sy==0?1:-1;var corner=new Vector2(sx==0?rect.xMin+gap:rect.xMax-gap,sy==0?rect.yMin+gap:rect.yMax-gap);
                        Seg(P(.019f,.058f,ref state,s,w,corner),P(.019f,.019f,ref state,s,w,corner),stroke*.7f,highlight,ref state);
                        Seg(P(.019f,.019f,ref state,s,w,corner),P(.058f,.019f,ref state,s,w,corner),stroke*.7f,highlight,ref state);
                        Seg(P(.035f,.077f,ref state,s,w,corner),P(.035f,.048f,ref state,s,w,corner),stroke*.6f,ink,ref state);
                        Seg(P(.048f,.035f,ref state,s,w,corner),P(.077f,.035f,ref state,s,w,corner),stroke*.6f,ink,ref state);
                        Diamond(P(.045f,.056f,ref state,s,w,corner),P(.056f,.045f,ref state,s,w,corner),P(.067f,.056f,ref state,s,w,corner),P(.056f,.067f,ref state,s,w,corner),highlight,ref state);
                    }
                    break;
                case AwardOrnamentKind.Laurel:
                    float leaf=Px(1.25f,ref state); Color leafColor=Color.Lerp(highlight,ink,.45f);
                    for(int side=0;side<2;side++)
                    {
                        // These points are fractions of the rect, with side 1 mirrored across the
                        // vertical centre line, so the two branches stretch with the rect instead
                        // of keeping the square's proportions.
                        Vector2 centre=Pt(.43f,.07f,ref state,side),top=Pt(.07f,.20f,ref state,side),middle=Pt(.08f,.67f,ref state,side),bottom=Pt(.27f,.93f,ref state,side);
                        Branch(centre,top,middle,bottom,16,leaf,ink,ref state);
                        for(int leafIndex=0;leafIndex<8;leafIndex++)
                        {
                            // Eight leaves sit at curve parameters 0.15 to 0.85. Their base
                            // direction is a central difference along the curve, and alternate
                            // leaves lean 0.95 to one side of it or 0.35 to the other.
                            float time=.15f+leafIndex*.10f;Vector2 attach=Eval(centre,top,middle,bottom,time);
                            Vector2 outward=(Eval(centre,top,middle,bottom,Mathf.Min(1,time+.012f))-Eval(centre,top,middle,bottom,time-.012f)).normalized;
                            Vector2 spread=new Vector2(-outward.y,outward.x)*(side==0?1f:-1f),direction=outward*.55f+spread*(leafIndex%2==0?.95f:-.35f);
                            Leaf(attach,direction,unit*.095f,leafColor,ref state);
                        }
                    }
                    Seg(Pt(.43f,.07f,ref state),Pt(.55f,.035f,ref state),leaf,ink,ref state);Seg(Pt(.57f,.07f,ref state),Pt(.45f,.035f,ref state),leaf,ink,ref state);
                    break;
                case AwardOrnamentKind.Seal:
                    float diameter=unit*.84f;Rect seal=new Rect(rect.center-Vector2.one*diameter*.5f,Vector2.one*diameter);
                    Rule(seal,Mathf.Max(stroke*1.45f,Px(1.5f,ref state)),ink,ref state);
                    float innerInset=unit*.052f;Rule(new Rect(seal.xMin+innerInset,seal.yMin+innerInset,diameter-innerInset*2,diameter-innerInset*2),
                        Mathf.Max(stroke*.72f,Px(1.1f,ref state)),highlight,ref state);
                    break;
                case AwardOrnamentKind.Crest:
                    float ruleWidth = Px(1.45f,ref state); Color cobalt = Color.Lerp(highlight,ink,.22f);
                    // ribbon marks where the ring's vertices begin. 29 pairs give 28 quads,
                    // because the last angle repeats the first and closes the ring, which starts
                    // at the top on a radius of 45% of unit and is 0.9 rule widths thick.
                    const int Ribbons=28; int ribbon=mesh.currentVertCount;
                    for(int i=0;i<=Ribbons;i++){float angle=Mathf.PI*.5f+i*Mathf.PI*2f/Ribbons;Vector2 u=new Vector2(Mathf.Cos(angle),Mathf.Sin(angle));Vector2 at=rect.center+u*(unit*.45f),drop=u*(ruleWidth*.45f);
                        Vert(at-drop,cobalt,ref state);Vert(at+drop,cobalt,ref state);if(i!=0){int b=ribbon+(i-1)*2;mesh.AddTriangle(b,b+1,b+3);mesh.AddTriangle(b,b+3,b+2);}}
                    Seg(P(.18f,.36f,ref state),P(.40f,.67f,ref state),ruleWidth,ink,ref state);Seg(P(.40f,.67f,ref state),P(.54f,.48f,ref state),ruleWidth,ink,ref state);
                    Seg(P(.54f,.48f,ref state),P(.69f,.59f,ref state),ruleWidth,ink,ref state);Seg(P(.69f,.59f,ref state),P(.84f,.36f,ref state),ruleWidth,ink,ref state);
                    Branch(P(.23f,.31f,ref state),P(.37f,.25f,ref state),P(.64f,.25f,ref state),P(.78f,.31f,ref state),10,ruleWidth*.9f,ink,ref state);
                    Branch(P(.31f,.23f,ref state),P(.43f,.18f,ref state),P(.58f,.18f,ref state),P(.70f,.23f,ref state),8,ruleWidth*.9f,cobalt,ref state);
                    for(int i=0;i<3;i++){float x=.43f+i*.105f,top=i==0?.74f:.69f,bottom=i==0?.88f:.86f;
                        Branch(P(x,top,ref state),P(x-.045f,top+(bottom-top)*.38f,ref state),P(x+.035f,bottom-(bottom-top)*.26f,ref state),P(x,bottom,ref state),8,ruleWidth*.9f,ink,ref state);}
                    break;
            }
        }
        /// <summary>
        /// Converts a width in screen pixels to local units, no thinner than stroke and no wider
        /// than 4.5% of unit. With pixelScale 2, 1.25 px becomes 0.625, which is then raised to a
        /// stroke of 1.6.
        /// </summary>
        static float Px(float pixels,ref OrnamentState a)=>Mathf.Min(a.unit*.045f,Mathf.Max(a.stroke,pixels/a.pixelScale));
        static Vector2 Pt(float x, float y, ref OrnamentState a) => new Vector2(a.rect.xMin + a.rect.width * x, a.rect.yMin + a.rect.height * y);
        /// <summary>
        /// Centred-square coordinates: (0.5, 0.5) is the rect centre and a step of 1 spans unit, so
        /// on a wide rect the side margins are never reached.
        /// </summary>
        static Vector2 P(float x,float y,ref OrnamentState a)=>a.rect.center+new Vector2(x-.5f,y-.5f)*a.unit;
        /// <summary>
        /// Clamping keeps all geometry inside the rect; any part of a shape beyond the edge is
        /// flattened against it.
        /// </summary>
        static void Vert(Vector2 p,Color c,ref OrnamentState a)
        { p.x = Mathf.Clamp(p.x, a.rect.xMin, a.rect.xMax); p.y = Mathf.Clamp(p.y, a.rect.yMin, a.rect.yMax); a.mesh.AddVert(p, c, Vector2.zero); }
        static void Seg(Vector2 a,Vector2 b,float width,Color c,ref OrnamentState m)
        {
            // Segments shorter than 0.001 or with no width are skipped. Otherwise a quad is built
            // from both ends, offset by half the width along the normal.
            var d=b-a;if(d.sqrMagnitude<1e-6f||width<=0)return;Vector2 n=new Vector2(-d.y,d.x).normalized*(width*.5f);int i=m.mesh.currentVertCount;
            Vert(a-n,c,ref m);Vert(a+n,c,ref m);Vert(b+n,c,ref m);Vert(b-n,c,ref m);
            m.mesh.AddTriangle(i,i+1,i+2);m.mesh.AddTriangle(i,i+2,i+3);
        }
        static void Diamond(Vector2 a,Vector2 b,Vector2 c,Vector2 d,Color tint,ref OrnamentState m)
        { int i=m.mesh.currentVertCount;Vert(a,tint,ref m);Vert(b,tint,ref m);Vert(c,tint,ref m);Vert(d,tint,ref m);
          m.mesh.AddTriangle(i,i+1,i+2);m.mesh.AddTriangle(i,i+2,i+3); }
        static void Rule(Rect r,float width,Color tint,ref OrnamentState a)
        {
            Seg(new Vector2(r.xMin,r.yMin),new Vector2(r.xMax,r.yMin),width,tint,ref a);
            Seg(new Vector2(r.xMax,r.yMin),new Vector2(r.xMax,r.yMax),width,tint,ref a);
            Seg(new Vector2(r.xMax,r.yMax),new Vector2(r.xMin,r.yMax),width,tint,ref a);
            Seg(new Vector2(r.xMin,r.yMax),new Vector2(r.xMin,r.yMin),width,tint,ref a);
        }
        internal static Vector2 Eval(Vector2 a,Vector2 b,Vector2 c,Vector2 d,float t)
        { float omt=1-t; return omt*omt*omt*a+3*omt*omt*t*b+3*omt*t*t*c+t*t*t*d; }
        static void Leaf(Vector2 at,Vector2 direction,float length,Color tint,ref OrnamentState m)
        {
            // Six-vertex fan from the base: its half width is 0.21 of length at 30% along and 0.17
            // at 63%, closing to the tip. A stem in ink at 55% alpha runs 78% of the way to the
            // tip.
            Vector2 tip=at+direction.normalized*length;Vector2 across=new Vector2(-direction.y,direction.x).normalized*(length*.27f);int i=m.mesh.currentVertCount;
            Vert(at,tint,ref m);
            Vert(Vector2.Lerp(at,tip,.30f)+across*.78f,tint,ref m);
            Vert(Vector2.Lerp(at,tip,.63f)+across*.62f,tint,ref m);
            Vert(tip,tint,ref m);
            Vert(Vector2.Lerp(at,tip,.63f)-across*.62f,tint,ref m);
            Vert(Vector2.Lerp(at,tip,.30f)-across*.78f,tint,ref m);
            for(int j=1;j<5;j++)m.mesh.AddTriangle(i,i+j,i+j+1);
            Color stem=m.ink;stem.a*=.55f;Seg(at,Vector2.Lerp(at,tip,.78f),m.stroke*.55f,stem,ref m);
        }
        /// <summary>
        /// Ribbon along a cubic curve: segments+1 vertex pairs, each offset by half the width along
        /// the normal of the curve's derivative, joined pair to pair into quads.
        /// </summary>
        static void Branch(Vector2 a,Vector2 b,Vector2 c,Vector2 d,int segments,float width,Color tint,ref OrnamentState m)
        {
            int start=m.mesh.currentVertCount;
            for(int i=0;i<=segments;i++)
            {
                float t=(float)i/segments,omt=1-t;
                Vector2 p=Eval(a,b,c,d,t);
                Vector2 tangent=3*omt*omt*(b-a)+6*omt*t*(c-b)+3*t*t*(d-c);
                Vector2 normal=new Vector2(-tangent.y,tangent.x).normalized*(width*.5f);
                Vert(p-normal,tint,ref m);Vert(p+normal,tint,ref m);
                if(i!=0){int s=start+(i-1)*2;m.mesh.AddTriangle(s,s+1,s+3);m.mesh.AddTriangle(s,s+3,s+2);}
            }
        }
        static Vector2 P(float a,float b,ref OrnamentState r,float sx,float sy,Vector2 corner)
        {
            return corner + new Vector2(sx * a, sy * b) * r.unit;
        }
        static Vector2 Pt(float x, float y, ref OrnamentState a, float side)
        {
            return Pt(side == 0 ? x : 1f - x, y, ref a);
        }
        /// <summary>
        /// Per-rebuild drawing state, passed by ref so every helper appends to the same mesh using
        /// the same unit, stroke, scale and ink.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        struct OrnamentState { public float unit,stroke,pixelScale; public Rect rect; public VertexHelper mesh; public Color ink; }
    }
}
