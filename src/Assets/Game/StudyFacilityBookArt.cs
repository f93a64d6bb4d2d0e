/*
 * Builds two procedural UI pieces for a study book. One is a graphic whose mesh is either a flat
 * catalogue cover, with pages, hairlines and a shaded gutter, or a tinted open book with a soft
 * shadow. The other is a card behaviour that eases its picture larger on hover and shows selection
 * separately through frame colour and labels. The two classes share no state.
 */
namespace DralaRo {
using System; using System.Linq; using UnityEngine.UI; using UnityEngine.EventSystems; using UnityEngine;
public sealed class StudyFacilityBookArt:MaskableGraphic {//Modeled on a paper catalogue, without font or catalogue art;
 // the cover draws its pages, hairlines and gentle inward shading in the same mesh (no stack).
 public bool cover; public Color tint=new(.78f,.85f,.70f);
 /// <summary>
 /// Every shape below is placed in fractions of the pixel-adjusted rect: P maps (0,0) to its
 /// lower-left corner and (1,1) to its upper-right corner.
 /// </summary>
 protected override void OnPopulateMesh(VertexHelper mesh){mesh.Clear();var r=GetPixelAdjustedRect();
  Vector2 P(float x,float y)=>new(r.x+x*r.width,r.y+y*r.height);
  // Fans triangles from the first vertex, offset by the current vertex count so each shape
  // appends; n points give n-2 triangles, so outlines must be convex.
  void Poly(Color k,Vector2[] ps){int s=mesh.currentVertCount;ps.ToList().ForEach(p=>mesh.AddVert(P(p.x,p.y),k,Vector2.zero));for(int i=1;i<ps.Length-1;i++)mesh.AddTriangle(s,s+i,s+i+1);}
  void Box(float x,float y,float w,float h,Color k)=>Poly(k,new[]{new Vector2(x,y),new Vector2(x+w,y),new Vector2(x+w,y+h),new Vector2(x,y+h)});
  void Oval(float x,float y,float w,float h,Color k){int s=mesh.currentVertCount;mesh.AddVert(P(x,y),k,Vector2.zero);for(int i=0;i<=48;i++){float a=i*Mathf.PI*2/48;mesh.AddVert(P(x+Mathf.Cos(a)*w,y+Mathf.Sin(a)*h),k,Vector2.zero);if(i>0)mesh.AddTriangle(s,s+i,s+i+1);}}
  if(cover){Box(.008f,.012f,.984f,.976f,new Color(.94f,.94f,.89f));Box(.017f,.02f,.686f,.852f,new Color(.98f,.977f,.949f));
   Box(.71f,.02f,.272f,.852f,new Color(.988f,.985f,.958f));for(int i=0;i<3;i++)Box(.023f,.012f+i*.003f,.95f,.0012f,new Color(.75f,.68f,.51f,.4f));
   // Ten slivers 0.0006 wide span the gutter, with alpha peaking in the middle: .025 at i=0, .073
   // at i=4 and 5, and back to .025 at i=9.
   for(int i=0;i<10;i++)Box(.704f+i*.0006f,.021f,.0006f,.848f,new Color(.48f,.39f,.25f,.025f+(i<5?i:9-i)*.012f));Box(.008f,.876f,.984f,.112f,new Color(.977f,.970f,.936f));
   Box(.027f,.87f,.946f,.002f,new Color(.45f,.55f,.46f));Box(.017f,.042f,.0012f,.801f,new Color(.58f,.48f,.31f,.15f));
   return; }
  // The darker hexagon reaches down to .075 while the lighter top face stops at .12, so the strip
  // between them reads as page thickness.
  var paper=Color.Lerp(new Color32(249,246,232,255),tint,.37f); Poly(Color.Lerp(paper,new Color32(93,110,96,255),.26f),
   new[]{new Vector2(.04f,.36f),new Vector2(.5f,.60f),new Vector2(.96f,.36f),new Vector2(.96f,.31f),new Vector2(.5f,.075f),new Vector2(.04f,.31f)});
  Poly(paper,new[]{new Vector2(.04f,.36f),new Vector2(.5f,.60f),new Vector2(.96f,.36f),new Vector2(.5f,.12f)});Oval(.5f,.27f,.26f,.055f,new Color(.2f,.31f,.22f,.12f));}
}

public sealed class StudyBookCardMotion:MonoBehaviour,IPointerEnterHandler,IPointerExitHandler{//Touch has no hover;
 // active selection is retained instead of being replaced by pointer state.
 public RectTransform picture; public Image frame; public GameObject selectedLabel,selectionUnderline;
 /// <summary>
 /// selectedLabel is required and the underline is optional; hover is not touched, so selection and
 /// hover scaling stay independent.
 /// </summary>
 bool hover; float amount; public void Select(bool selected){frame.color=selected?new Color32(221,232,219,255):new Color32(248,246,235,255);
  if(selectionUnderline)selectionUnderline.SetActive(selected);selectedLabel.SetActive(selected);}
 public void OnPointerEnter(PointerEventData data)=>hover=true; public void OnPointerExit(PointerEventData data)=>hover=false;
 /// <summary>
 /// Moves 8 units per unscaled second, so a full ease takes 0.125 s even while time is paused; it
 /// stops writing the scale once settled.
 /// </summary>
 void Update(){float target=Mathf.MoveTowards(amount,hover?1:0,Time.unscaledDeltaTime*8); if(Mathf.Approximately(target,amount)||!picture)return;
  amount=target; picture.localScale=Vector3.one*(1+amount*.035f);}
 void OnDisable(){hover=false;amount=0;if(picture)picture.localScale=Vector3.one;}
}
}
