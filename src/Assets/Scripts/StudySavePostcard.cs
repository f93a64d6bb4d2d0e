/*
 * Draws a flat postcard picture from filled polygons in the UI mesh, in coordinates from 0 to 1
 * scaled to the graphic's pixel-adjusted rect. Shapes are added from back to front, so later ones
 * cover earlier ones: paper, sky, hills, ground strip, a long building with windows, a door and a
 * roof, then trees and light shapes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
 [RequireComponent(typeof(CanvasRenderer))]
 public sealed class StudySavePostcard : MaskableGraphic
 {
	protected override void OnPopulateMesh(VertexHelper m)
	{
	 m.Clear();
	 Rect r=GetPixelAdjustedRect();
	 // Each shape is triangulated as a fan from its first vertex. For example, four points give
	 // triangles (b,b+1,b+2) and (b,b+2,b+3), so the points must be in order around a shape that
	 // the first point can see whole.
	 void Poly(Color color,Vector2[] pts)
	 {
	  int b=m.currentVertCount;
	  foreach(Vector2 q in pts){m.AddVert(new Vector2(r.xMin+q.x*r.width,r.yMin+q.y*r.height),color,Vector2.zero);}
	  for(int i=1;i<pts.Length-1;i++){m.AddTriangle(b,b+i,b+i+1);}
	 }
	 // x and y are the lower-left corner, and w and h are fractions of the rect.
	 void Box(float x,float y,float w,float h,Color color){Poly(color,new[]{new Vector2(x,y),new Vector2(x+w,y),new Vector2(x+w,y+h),new Vector2(x,y+h)});}
	 Color sky=new Color(.88f,.91f,.83f),mt=new Color(.67f,.76f,.66f),wd=new Color(.32f,.46f,.39f),win=new Color(.96f,.88f,.69f),roof=new Color(.43f,.52f,.43f),paper=new Color(.98f,.96f,.86f);
	 Box(0,0,1,1,paper);Poly(sky,new[]{new Vector2(0,.20f),new Vector2(0,.6f),new Vector2(.16f,.83f),new Vector2(.31f,.55f),new Vector2(.49f,.89f),new Vector2(.7f,.54f),new Vector2(.9f,.73f),new Vector2(1,.55f),new Vector2(1,.20f)});
	 Poly(mt,new[]{new Vector2(0,.10f),new Vector2(0,.32f),new Vector2(.2f,.57f),new Vector2(.38f,.35f),new Vector2(.72f,.61f),new Vector2(1,.28f),new Vector2(1,.1f)});
	 Box(0,0,1,.12f,sky);Box(.22f,.15f,.57f,.34f,wd);Box(.23f,.16f,.55f,.32f,win);
	 Poly(roof,new[]{new Vector2(.17f,.45f),new Vector2(.28f,.63f),new Vector2(.72f,.63f),new Vector2(.84f,.45f)});
	 Box(.25f,.31f,.5f,.018f,wd);
	 // Six window frames 0.08 apart, each with an inset paper pane; for example, the frame for i=5
	 // starts at x=0.665.
	 for(int i=0;i<6;i++){Box(.265f+i*.08f,.35f,.055f,.075f,wd);Box(.273f+i*.08f,.36f,.038f,.052f,paper);}
	 for(int i=0;i<3;i++){Box(.26f+i*.075f,.19f,.05f,.09f,wd);}
	 Box(.6f,.15f,.11f,.15f,wd);Box(.6f,.22f,.11f,.07f,new Color(.63f,.28f,.22f));
	 Box(.64f,.22f,.006f,.07f,win);Box(.67f,.22f,.006f,.07f,win);
	 // Three half-transparent six-point shapes, at x values 0.57, 0.612 and 0.654.
	 for(int i=0;i<3;i++){float x=.57f+i*.042f;Poly(new Color(.98f,.96f,.86f,.8f),new[]{new Vector2(x,.69f),new Vector2(x-.015f,.75f),new Vector2(x+.012f,.83f),new Vector2(x+.025f,.83f),new Vector2(x-.002f,.75f),new Vector2(x+.014f,.69f)});}

	 Box(.12f,.12f,.012f,.19f,wd);
	 Poly(wd,new[]{new Vector2(.06f,.24f),new Vector2(.126f,.47f),new Vector2(.19f,.24f)});
	 Box(.87f,.10f,.012f,.17f,wd);Poly(roof,new[]{new Vector2(.81f,.21f),new Vector2(.877f,.41f),new Vector2(.94f,.21f)});
	 // A light wedge that widens toward the bottom edge.
	 Poly(win,new[]{new Vector2(.56f,0),new Vector2(.61f,.15f),new Vector2(.71f,.15f),new Vector2(.81f,0)});
	}
 }
}
