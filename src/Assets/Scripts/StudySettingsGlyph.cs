/*
 * Draws a menu icon from rounded boxes and strokes through StudyIconCanvas, using the graphic's
 * rect and colour. kind chooses the picture, and fixed colours are set here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
 /// <summary>メニューの用途を、線と角丸の図形として直接描くアイコン。</summary>
 [RequireComponent(typeof(CanvasRenderer))]
 public sealed class StudySettingsGlyph : MaskableGraphic
 {
  public int kind;
  protected override void OnPopulateMesh(VertexHelper vh)
  {
   vh.Clear();
   StudyIconCanvas c=new StudyIconCanvas(vh,GetPixelAdjustedRect(),color,48,false);
   Color ink=new Color(.30f,.43f,.37f),paper=new Color(.99f,.96f,.84f),coral=new Color(.68f,.32f,.24f),gold=new Color(.84f,.71f,.45f);
   // Only 0, 1 and 3 have their own branches; 2 and any other value use the last picture.
   if(kind==0)
   {
    c.Round(4,18,56,40,4,ink);c.Round(8,23,48,30,2,paper);
    c.Stroke(ink,5,new Vector2(32,18),new Vector2(32,8));c.Stroke(ink,4,new Vector2(20,7),new Vector2(44,7));
    c.Stroke(gold,3,new Vector2(14,30),new Vector2(29,44));c.Stroke(gold,3,new Vector2(25,30),new Vector2(40,44));
   }
   else if(kind==1)
   {
    c.Round(2,12,60,38,4,ink);c.Round(5,15,54,32,2,paper);
    // Draws two rows of six small squares, 8 units apart.
    for(int r=0;r<2;r++)for(int i=0;i<6;i++)c.Round(9+i*8,31+r*8,5,5,1,ink);
    c.Round(18,20,28,5,1,coral);
   }
   else if(kind==3)
   {
    c.Round(12,9,18,12,5,ink);c.Round(38,15,18,12,5,ink);
    c.Stroke(ink,4,new Vector2(28,16),new Vector2(28,52),new Vector2(54,57),new Vector2(54,22));
    c.Stroke(gold,3,new Vector2(30,43),new Vector2(51,48));
   }
   else
   {
    c.Round(7,5,48,55,3,ink);c.Round(12,9,39,47,1,paper);
    c.Stroke(gold,2,new Vector2(17,45),new Vector2(44,45));c.Stroke(gold,2,new Vector2(17,39),new Vector2(44,39));
    c.Round(22,16,21,15,2,coral);
    c.Stroke(paper,2,new Vector2(27,24),new Vector2(38,24));c.Stroke(paper,2,new Vector2(33,19),new Vector2(33,29));
   }
  }
 }
}
