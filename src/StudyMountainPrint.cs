using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
 // 帳面の見出し帯：深い緑の地に、重なる山並みと湯けむりを版画のように刷る。
 [RequireComponent(typeof(CanvasRenderer))]
 public sealed class StudyMountainPrint : MaskableGraphic
 {
	protected override void OnPopulateMesh(VertexHelper m)
	{
	 m.Clear();
	 Rect r=GetPixelAdjustedRect();
	 void Poly(Color c,params Vector2[] pts)
	 {
	  int b=m.currentVertCount;
	  foreach(Vector2 q in pts)m.AddVert(new Vector2(r.xMin+q.x*r.width,r.yMin+q.y*r.height),c*color,Vector2.zero);
	  for(int i=1;i<pts.Length-1;i++)m.AddTriangle(b,b+i,b+i+1);
	 }
	 void Ridge(Color c,float baseY,float phase,float height,int peaks)
	 {
	  for(int i=0;i<peaks;i++){float x0=(i-.5f+phase)/peaks,x1=(i+.5f+phase)/peaks,top=(i+phase)/peaks;
	   Poly(c,new Vector2(x0-.08f,0),new Vector2(x1+.08f,0),new Vector2(x1+.08f,baseY),new Vector2(top,baseY+height*(.75f+.25f*Mathf.Sin(i*2.3f+phase*5))),new Vector2(x0-.08f,baseY));}
	 }
	 Poly(new Color(.16f,.30f,.26f),new Vector2(0,0),new Vector2(1,0),new Vector2(1,1),new Vector2(0,1));
	 Poly(new Color(.20f,.36f,.31f),new Vector2(0,.55f),new Vector2(1,.55f),new Vector2(1,1),new Vector2(0,1));
	 Ridge(new Color(.25f,.42f,.36f),.28f,.35f,.5f,5);
	 Ridge(new Color(.21f,.37f,.32f),.12f,.05f,.42f,7);
	 Ridge(new Color(.13f,.25f,.22f),0,.6f,.3f,9);
	 for(int i=0;i<3;i++){float x=.78f+i*.035f;Poly(new Color(1,.98f,.9f,.16f),new Vector2(x,.18f),new Vector2(x-.012f,.45f),new Vector2(x+.01f,.78f),new Vector2(x+.02f,.78f),new Vector2(x,.45f),new Vector2(x+.012f,.18f));}
	 Poly(new Color(.94f,.82f,.60f,.9f),new Vector2(0,.035f),new Vector2(1,.035f),new Vector2(1,.06f),new Vector2(0,.06f));
	}
 }
}
