using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
namespace DralaRo {
  public sealed class StudyTitleSequence: MonoBehaviour {
    public const string ReducedMotionKey = "OnsenInn.Title.ReducedMotion";
    public const string BackdropKey = "OnsenInn.Title.Backdrop";
    public const float IntroDuration = 2.02f;
    public RawImage background;public RawImage childhood;public RawImage daughter;
    public RectTransform logo;public RectTransform menu;public RectTransform footer;public bool town;
    public TextMeshProUGUI mainTitle;public TextMeshProUGUI subtitle;
    public Button[] buttons;public Button firstChoice;
    float elapsed;public bool Complete{get;private set;}bool initialized;bool selectPending;
    public float Elapsed=>Complete?IntroDuration:elapsed;int createdFrame,presentedFrame=-1,neutralFrame=-1;
    CanvasGroup menuGroup,natsukiGroup,kotoneGroup;TextMeshProUGUI[] labels;
    Camera townCamera;Vector3 townCenter;Vector3 initialOffset;Quaternion initialRotation;float cameraTime;
    Vector2 lastSize;bool settled;Button skip;
    /// <summary>
    /// A press that is still held when the title appears cannot skip it. Skipping needs 0.35 s
    /// elapsed and a frame with all skip inputs released, plus one more frame.
    /// </summary>
    public bool CanSkip=>!Complete&&elapsed>=.35f&&neutralFrame>=0&&Time.frameCount>neutralFrame+1;
    public string FinishReason{get;private set;}
    public void SetTownCamera(Camera camera){
      townCamera=camera;initialRotation=camera.transform.rotation;
      // The orbit centre lies 65√2 ahead of the camera. The camera swings ±14° about the vertical,
      // with a period of about 84 s.
      townCenter=camera.transform.position+camera.transform.forward*(65f*Mathf.Sqrt(2f));
      initialOffset=camera.transform.position-townCenter;
    }
    public void Begin(bool animate){
      menuGroup=menu.gameObject.AddComponent<CanvasGroup>();
      if(childhood!=null)natsukiGroup=childhood.GetComponent<CanvasGroup>();
      if(daughter!=null)kotoneGroup=daughter.GetComponent<CanvasGroup>();
      labels=System.Array.ConvertAll(buttons,b=>b.GetComponentInChildren<TextMeshProUGUI>());
      // An invisible full-size button added last, so it sits above the other children and catches
      // clicks for skipping.
      var target=new GameObject("SkipTitleIntro",typeof(RectTransform),typeof(Image),typeof(Button));
      var rect=(RectTransform)target.transform;rect.SetParent(transform,false);
      rect.anchorMin=Vector2.zero;rect.anchorMax=Vector2.one;rect.offsetMin=rect.offsetMax=Vector2.zero;
      target.GetComponent<Image>().color=Color.clear;skip=target.GetComponent<Button>();
      skip.onClick.AddListener(RequestSkip);skip.interactable=false;
      initialized=true;createdFrame=Time.frameCount;Canvas.willRenderCanvases+=MarkPresented;
      // Clears selection so no menu button looks selected during the intro.
      if(EventSystem.current!=null)EventSystem.current.SetSelectedGameObject(null);
      if(!animate){CompleteSequence("navigation-or-setting");return;}
      Apply();
    }
    /// <summary>
    /// Records the first canvas render after creation. Elapsed time only starts the frame after, so
    /// the intro does not advance before it is visible.
    /// </summary>
    void MarkPresented(){if(Time.frameCount>createdFrame&&presentedFrame<0)presentedFrame=Time.frameCount;}
    void OnDisable(){Canvas.willRenderCanvases-=MarkPresented;}
    public void Finish(){CompleteSequence("explicit");}
    public void RequestSkip(){if(CanSkip)CompleteSequence("input");}
    void CompleteSequence(string reason){
      // Defers selecting the first choice to LateUpdate, which also waits out loading.
      Complete=true;FinishReason=reason;selectPending=true;Canvas.willRenderCanvases-=MarkPresented;
      if(skip!=null)skip.gameObject.SetActive(false);Apply();
    }
    void Update(){if(!initialized||StudyLoading.Active)return;
      if(!Complete&&presentedFrame>=0&&Time.frameCount>presentedFrame){
        if(Application.isEditor||Application.isFocused){
          // Capped so a frame hitch cannot jump the intro forward. Time pauses while the window is
          // unfocused, except in the editor.
          var keys=Keyboard.current;elapsed+=Mathf.Min(Time.unscaledDeltaTime,.05f);
          bool released=(Mouse.current==null||!Mouse.current.leftButton.isPressed)&&(keys==null||(!keys.enterKey.isPressed&&!keys.spaceKey.isPressed&&!keys.escapeKey.isPressed));
          if(neutralFrame<0&&released)neutralFrame=Time.frameCount;
          skip.interactable=CanSkip;
          if(elapsed>=IntroDuration)CompleteSequence("elapsed");
          else if(keys!=null&&(keys.enterKey.wasPressedThisFrame||keys.spaceKey.wasPressedThisFrame||keys.escapeKey.wasPressedThisFrame))RequestSkip();
        };
      }
      if(townCamera!=null&&!StudyPreferences.ReduceUiMotion){
        cameraTime+=Mathf.Min(Time.unscaledDeltaTime,.1f);
        var orbit=Quaternion.AngleAxis(14f*Mathf.Sin(cameraTime*.075f),Vector3.up);
        townCamera.transform.SetPositionAndRotation(townCenter+orbit*initialOffset,orbit*initialRotation);
      }
      Apply();
    }
    void LateUpdate(){if(!selectPending||StudyLoading.Active)return;selectPending=false;
      if(EventSystem.current!=null&&firstChoice!=null)EventSystem.current.SetSelectedGameObject(firstChoice.gameObject);
    }
    static float Fade(float t,float delay,float duration)=>Mathf.Clamp01((t-delay)/duration);
    static float Ease(float t)=>1-Mathf.Pow(1-t,3);
    static void Place(RectTransform r,float x,float y,float width,float height){
      r.anchorMin=r.anchorMax=r.pivot=new Vector2(0,1);r.anchoredPosition=new Vector2(x,-y);r.sizeDelta=new Vector2(width,height);
    }
    void Portrait(RawImage image,CanvasGroup group,bool second,float w,float h,float unit){
      if(image==null||image.texture==null)return;
      var reveal=Complete?1:Ease(Fade(elapsed,second?.66f:.55f,.5f));
      // Height follows the smaller of h and .76w, and width keeps the texture's aspect ratio.
      var maxHeight=(second?1.63f:1.76f)*Mathf.Min(h,w*.76f);var widthAtMax=maxHeight*image.texture.width/image.texture.height;
      float x=(second?.52f:.14f)*w-widthAtMax*.23f,y=-maxHeight*(second?.028f:.04f)+(1-reveal)*unit*.006f;
      Place(image.rectTransform,x,y,widthAtMax,maxHeight);group.alpha=reveal;
    }
    void Apply(){
      if(!initialized)return;var size=((RectTransform)transform).rect.size;float w=size.x,h=size.y;
      if(w<1||h<1)return;
      // Once complete, layout reruns only when the rect size changes.
      if(Complete&&settled&&lastSize==size)return;
      lastSize=size;settled=Complete;
      // Width capped at 16:9 of height, so 2560x1080 and 1920x1080 both give 1920.
      float unit=Mathf.Min(w,h*16f/9f);Portrait(childhood,natsukiGroup,false,w,h,unit);Portrait(daughter,kotoneGroup,true,w,h,unit);
      float generic=.017f*unit,control=.008f*unit,choiceHeight=.039f*unit,rawTotal=0;
      for(int i=0;i<labels.Length;i++)rawTotal+=ChoiceWidth(labels[i],generic,unit)+(i==0?0:control);
      // Shrinks the row to fit 91% of the width and never enlarges it. With no labels, rawTotal is
      // 0 and the ratio is infinite, so the scale stays 1.
      float available=.91f*w,choiceScale=Mathf.Min(1,available/rawTotal);
      float footerHeight=(town?.19f:.169f)*unit+(town?0:w*.054f);float footerY=Complete?1:Ease(Fade(elapsed,1.35f,.67f));
      Place(footer,0,h-footerHeight*footerY,w,footerHeight);
      float titleSize=(town?.039f:.053f)*unit;float titleY=town?.041f*unit:w*.054f+.005f*unit;
      Place(logo,w*.05f,titleY,w*.78f,1.18f*titleSize);logo.localRotation=Quaternion.Euler(0,0,town?0:3.1f);
      Place(mainTitle.rectTransform,0,0,w*.78f,1.18f*titleSize);mainTitle.fontSize=titleSize;
      Place(subtitle.rectTransform,w*.051f,titleY+titleSize*1.21f,w*.68f,.023f*unit);
      subtitle.fontSize=.0125f*unit;subtitle.characterSpacing=10;
      float rowWidth=rawTotal*choiceScale;Place(menu,town?w*.05f:w*.95f-rowWidth,footerHeight-.057f*unit,rowWidth,choiceHeight);
      float x=0;for(int i=0;i<buttons.Length;i++){
        float width=ChoiceWidth(labels[i],generic,unit)*choiceScale;
        Place((RectTransform)buttons[i].transform,x,0,width,choiceHeight);
        labels[i].fontSize=generic*choiceScale;x+=width+control*choiceScale;
      }
      // The menu takes input only after the intro completes.
      menuGroup.interactable=menuGroup.blocksRaycasts=Complete;
    }
    /// <summary>
    /// Character count times font size plus padding, with a minimum of .052 unit.
    /// </summary>
    static float ChoiceWidth(TextMeshProUGUI label,float font,float unit)=>Mathf.Max(.052f*unit,label.text.Length*font+.02f*unit);
  }
  static class TownCalendar{
    /// <summary>
    /// month%12/3 maps 3-5 to 1, 6-8 to 2, 9-11 to 3 and 12,1,2 to 0. These become indices 0-3 into
    /// Names.
    /// </summary>
    internal static int Season(int index)=>(StudyRules.CalendarMonth(index)%12/3) switch{1=>0,2=>1,3=>2,_=>3};
    /// <summary>
    /// Indices 0-11 are year 1, and 12-23 are year 2.
    /// </summary>
    internal static string Label(int index)=>$"<size=65%>{index/12+1}年目</size> {StudyRules.CalendarMonth(index)}月 <size=65%>{Names[Season(index)]}</size>";
    static readonly string[] Names={"春","夏","秋","冬"};
  }
  static class TownLoan{
    internal const int SafetyPenalty=15;
    /// Open when an undamaged town loan desk exists and is connected to the street.
    internal static bool Open(StudySave s)=>s.buildings.Any(b=>b.kind==BuildingKind.TownLender&&!b.fireDamaged)
      &&StudyRules.Connected(s).Any(b=>b.kind==BuildingKind.TownLender&&!b.fireDamaged);
    /// <summary>
    /// Twice the sales, saturating at long.MaxValue instead of overflowing. Zero or negative sales
    /// give no limit.
    /// </summary>
    internal static long Limit(long sales)=>sales<=0?0:sales<=long.MaxValue/2?sales*2:long.MaxValue;
    /// <summary>
    /// Splits the principal into six payments, with the first principal%6 payments one larger. For
    /// example, 100 gives 17,17,17,17,16,16, which sums to 100.
    /// </summary>
    internal static long Payment(long principal,int index)=>principal/6+(index<principal%6?1:0);
    /// <summary>
    /// Replays the schedule from the full principal until it reaches the balance. A balance that
    /// never lands on the schedule yields 6. For example, principal 100 and balance 66 gives 2.
    /// </summary>
    internal static int PaymentsMade(long principal,long balance){
      var owed=principal;
      for(var i=0;i<6;i++){if(owed==balance)return i;owed-=Payment(principal,i);}
      return 6;
    }
    internal static long Installment(StudySave s)=>Payment(s.loanPrincipal,PaymentsMade(s.loanPrincipal,s.loanBalance));
    /// <summary>
    /// A zero balance needs no principal and no monthBorrowed. A positive balance must sit on the
    /// schedule with fewer than six payments made. A nonzero monthBorrowed is allowed only while
    /// nothing has been repaid and it equals the principal.
    /// </summary>
    internal static bool Valid(StudySave s)=>s.loanBalance==0
      ?s.loanPrincipal==0&&s.monthBorrowed==0
      :s.loanBalance>0&&s.loanBalance<=s.loanPrincipal&&PaymentsMade(s.loanPrincipal,s.loanBalance)<6
        &&(s.monthBorrowed==0||s.monthBorrowed==s.loanPrincipal&&s.loanBalance==s.loanPrincipal);
    /// <summary>
    /// An empty string means a contract can be made. An active balance is reported first, then
    /// fewer than six months left for the six payments, then a missing or unconnected desk.
    /// </summary>
    internal static string Unavailable(StudySave s)=>
      s.loanBalance>0?"返済中の契約があります。":StudyRules.MonthLimit(s)-s.month<6?"営業終了まで6か月以上あると契約できます。"
      :Open(s)?"":"街路に接続した「湯まちローン」が必要です。";
    internal static readonly BuildingDef Definition=new(BuildingKind.TownLender,"湯まちローン",2,1,280000,4500,0,3,
      "街路に接続すると観光客の街歩き予算が20%増え、治安が15下がります。営業前に当月売上見込の2倍まで借入できます。");
  }
  [RequireComponent(typeof(CanvasRenderer))]
  public sealed class StudyTutorialOutline:MaskableGraphic {
    protected override void OnPopulateMesh(VertexHelper mesh){
      void Quad(float left,float bottom,float right,float top){var i=mesh.currentVertCount;mesh.AddVert(new Vector3(left,bottom),color,Vector2.zero);mesh.AddVert(new Vector3(left,top),color,Vector2.zero);mesh.AddVert(new Vector3(right,top),color,Vector2.zero);mesh.AddVert(new Vector3(right,bottom),color,Vector2.zero);mesh.AddTriangle(i,i+1,i+2);mesh.AddTriangle(i,i+2,i+3);}
      // Border thickness is capped at 3 and at 20% of the shorter side, so opposite borders cannot
      // meet on small rects.
      mesh.Clear();var r=GetPixelAdjustedRect();float t=Mathf.Min(3,Mathf.Min(r.width,r.height)*.2f);
      // Top and bottom bars run between the side bars, so corners are not drawn twice.
      Quad(r.xMin,r.yMin,r.xMin+t,r.yMax);Quad(r.xMax-t,r.yMin,r.xMax,r.yMax);Quad(r.xMin+t,r.yMin,r.xMax-t,r.yMin+t);Quad(r.xMin+t,r.yMax-t,r.xMax-t,r.yMax);
    }
  }
  public sealed class StudyTutorialShade:MaskableGraphic {
    const int Limit=8;readonly Rect[] windows=new Rect[Limit],hitRects=new Rect[Limit];int count,hits;
    int previousCount;bool hasTile,dirty,previousTile;
    readonly System.Collections.Generic.List<float> xs=new System.Collections.Generic.List<float>(20),ys=new System.Collections.Generic.List<float>(20);
    readonly Vector2[] tile=new Vector2[4];
    public void BeginFrame(){previousCount=count;previousTile=hasTile;count=hits=0;hasTile=false;}
    /// <summary>
    /// Empty rects and any past the eighth are ignored. A changed rect in an occupied slot forces a
    /// rebuild.
    /// </summary>
    public void Window(Rect r,bool clickable){if(r.width<=0||r.height<=0||count==Limit)return;if(clickable)hitRects[hits++]=r;if(windows[count]!=r)dirty=true;windows[count++]=r;}
    public void Tile(Vector2[] corners){hasTile=true;
      for(int i=0;i<4;i++){if(tile[i]!=corners[i])dirty=true;tile[i]=corners[i];}}
    /// <summary>
    /// The mesh is rebuilt only when windows, their count or the tile changed since the previous
    /// frame.
    /// </summary>
    public void EndFrame(){if(dirty||previousCount!=count||previousTile!=hasTile)SetVerticesDirty();dirty=false;}
    /// <summary>
    /// Returning false lets the click pass through. That happens inside a clickable window or
    /// inside the tile; everything else is blocked.
    /// </summary>
    public override bool Raycast(Vector2 screen,Camera camera){
      if(!base.Raycast(screen,camera)||!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,screen,camera,out var point))return false;
      for(int i=0;i<hits;i++)if(hitRects[i].Contains(point))return false;
      if(hasTile){bool left=false,right=false;
        // Cross product sign per edge. A point inside a convex quad is on one side of every edge,
        // whichever way it winds. Points within .001 of an edge count for neither side.
        for(int i=0;i<4;i++){var a=tile[i];var b=tile[(i+1)%4]-a;float side=b.x*(point.y-a.y)-b.y*(point.x-a.x);left|=side>.001f;right|=side<-.001f;}
        if(!(left&&right))return false;}
      return true;
    }
    void Quad(VertexHelper mesh,float x0,float x1,float lo0,float lo1,float hi0,float hi1){
      // Zero-width or zero-height quads add no vertices.
      if(x1<=x0||(hi0<=lo0&&hi1<=lo1))return;
      var i=mesh.currentVertCount;
      mesh.AddVert(new Vector2(x0,lo0),color,Vector2.zero);mesh.AddVert(new Vector2(x0,hi0),color,Vector2.zero);
      mesh.AddVert(new Vector2(x1,hi1),color,Vector2.zero);mesh.AddVert(new Vector2(x1,lo1),color,Vector2.zero);
      mesh.AddTriangle(i,i+1,i+2);mesh.AddTriangle(i,i+2,i+3);
    }
    /// <summary>
    /// Cuts the rect into vertical strips at every window and tile x. Strips crossing the tile are
    /// shaded above and below the tile's edges; other strips are split into cells.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper mesh){mesh.Clear();
      var root=rectTransform.rect;xs.Clear();ys.Clear();
      xs.Add(root.xMin);xs.Add(root.xMax);ys.Add(root.yMin);ys.Add(root.yMax);
      if(hasTile)foreach(var c in tile)xs.Add(Mathf.Clamp(c.x,root.xMin,root.xMax));
      for(int i=0;i<count;i++){var r=windows[i];xs.Add(Mathf.Clamp(r.xMin,root.xMin,root.xMax));xs.Add(Mathf.Clamp(r.xMax,root.xMin,root.xMax));ys.Add(Mathf.Clamp(r.yMin,root.yMin,root.yMax));ys.Add(Mathf.Clamp(r.yMax,root.yMin,root.yMax));}
      xs.Sort();ys.Sort();
      bool InWindow(Rect r,Vector2 point){for(int i=0;i<count;i++)if(windows[i].Contains(point))return true;return false;}
      for(int i=1;i<xs.Count;i++){
        float x0=xs[i-1],x1=xs[i];if(x1<=x0)continue;
        float mid=(x0+x1)*.5f;if(hasTile){
          float tl=float.PositiveInfinity,tr=tl,bl=float.NegativeInfinity,br=bl;
          for(int c=0;c<4;c++){var a=tile[c];var b=tile[(c+1)%4];
            // Skips edges the strip centre does not cross. This includes vertical edges, so the
            // slope below never divides by zero.
            if(mid<=Mathf.Min(a.x,b.x)||mid>=Mathf.Max(a.x,b.x))continue;
            float slope=(b.y-a.y)/(b.x-a.x);
            float y0=a.y+(x0-a.x)*slope,y1=a.y+(x1-a.x)*slope;
            tl=Mathf.Min(tl,y0);tr=Mathf.Min(tr,y1);bl=Mathf.Max(bl,y0);br=Mathf.Max(br,y1);}
          // No crossed edge means the tile is absent from this strip, so the cell grid handles it.
          if(!float.IsInfinity(tl)){
            Quad(mesh,x0,x1,root.yMin,root.yMin,tl,tr);Quad(mesh,x0,x1,bl,br,root.yMax,root.yMax);
            continue;}}
        for(int j=1;j<ys.Count;j++){
          // Grid lines include every window edge, so each cell is wholly inside or outside a
          // window. Cells whose centre lies in any window stay unshaded.
          float y0=ys[j-1],y1=ys[j];if(!InWindow(root,new Vector2(mid,(y0+y1)*.5f)))Quad(mesh,x0,x1,y0,y0,y1,y1);}
      }
    }
  }
  public sealed class StudyUiButtonState:MonoBehaviour {
    Button button;TextMeshProUGUI label;bool ready,last;
    public void Bind(Button b,TextMeshProUGUI t){button=b;label=t;}
    void LateUpdate(){
      if(button==null||label==null)return;
      // Colours are reapplied only when interactability changes.
      var active=button.interactable;if(ready&&last==active)return;ready=true;last=active;
      // Rec. 709 luminance weights choose a light or dark label for the button colour.
      var c=button.targetGraphic.color;bool dark=c.r*.2126f+c.g*.7152f+c.b*.0722f<.42f;
      label.color=active?dark?new(.98f,.97f,.92f):new(.13f,.23f,.2f):new(.37f,.43f,.38f);
      foreach(var g in GetComponentsInChildren<Graphic>(true))if(g is StudyUiIcon||g is StudyUiPortrait){
        // The first colour seen is kept as the base tint, so repeated dimming does not compound.
        if(!illustrationTints.TryGetValue(g,out var tint)){tint=g.color;illustrationTints.Add(g,tint);}
        g.color=new Color(tint.r,tint.g,tint.b,tint.a*(active?1:.42f));
      }
    }
    readonly System.Collections.Generic.Dictionary<Graphic,Color> illustrationTints=new System.Collections.Generic.Dictionary<Graphic,Color>();
  }
  [RequireComponent(typeof(CanvasRenderer))]
  public sealed class StudyUiIcon:MaskableGraphic {
    public const int SymbolCount=30;
    public const int Close=20,Paper=14,Coin=10,Hammer=0,Back=21;
    public int symbol;public bool monochrome;
    protected override void OnPopulateMesh(VertexHelper mesh){mesh.Clear();
      var r=GetPixelAdjustedRect();float side=Mathf.Min(r.width,r.height);
      r=new Rect(r.center-Vector2.one*side/2f,Vector2.one*side);
      // On-screen size in pixels. Below 34, the drawing call is told the icon is small.
      float pixels=side*Mathf.Abs(rectTransform.lossyScale.x);
      StudyObjectIllustrations.Draw(new StudyIconCanvas(mesh,r,color,pixels,monochrome),symbol,pixels<34f);
    }
  }
}
