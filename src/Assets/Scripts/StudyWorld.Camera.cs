/*
 * Drives the StudyWorld camera and what the view shows. It frames a building or tutorial site,
 * switches between the exterior view and a per-floor interior view, and keeps grid guides, name
 * labels and the selection outline matched to that state. It also turns keyboard, wheel and
 * right-drag input into camera moves. The shared fields pan, zoom and yaw are read only by
 * CameraPose, so view changes set them and then call it. Update runs every frame: it checks
 * loading, office view, the tutorial spotlight and UI hover, then casts the mouse ray onto a grid
 * cell to show the construction preview or pick a building. Walking routes are built from graph
 * nodes by NodePoint.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MountainInn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DralaRo {
  public sealed partial class StudyWorld : MonoBehaviour {
    // 体験中の視点だけを動かし、配置の座標や保存データには混ぜない。
    public void CenterTutorialPlot(int x, int z) {
      // Only the pivot moves; floor, interior mode, zoom and yaw keep their current values.
      pan = Position(x, z); CameraPose();
    }
    /// <summary>
    /// Centres on the middle of the footprint and always opens the interior view, with the floor
    /// clamped to 0–2.
    /// </summary>
    public void FrameTutorialSite(int x, int z, int width = 2, int height = 2, int floor = 0) {
      HideConstructionPreview(); LeaveOffice();
      CurrentFloor = Mathf.Clamp(floor, 0, 2); Complex = exteriors[CurrentFloor]; Interior = true;
      // The centre is offset by half the extra cells: x=3 with width=2 gives 3.5, and width=1
      // gives x itself.
      var c = Position(x + (width - 1) * 0.5f, z + (height - 1) * 0.5f);
      pan = new Vector3(c.x, 0, c.z); zoom = 11; ApplyInterior(); Select(game.Selected); CameraPose(); game.Hud?.Refresh();
    }
    public void Focus(int id) {
      // An unknown id leaves the view unchanged.
      var b = game.Save.buildings.Find(v => v.id == id); if (b == null) return;
      // Clearing the tool means RefreshGuides hides the grid and most labels in this exterior
      // view.
      CurrentFloor = b.floor; Complex = exteriors[CurrentFloor]; Interior = false; game.Tool = null; game.Selected = id;
      var c = Position(b.x+(b.W-1)*0.5f,b.z+(b.H-1)*0.5f);
      // 道と橋の台帳高さは盛土より下になり得る。表示中に道へ入ったら足場から始める。
      float y = (b.kind == BuildingKind.Street || b.kind == BuildingKind.Bridge || b.kind == BuildingKind.MotorRoad) ?
        RoadSurface.WalkHeight(Landscape,c.x,c.z,b.kind==BuildingKind.Bridge||RoadSurface.WaterSpan(game.Save,b.x,b.z))-0.33f:0f;
      // Non-road buildings keep the pivot at height 0; roads and bridges start 0.33 below their
      // walk surface.
      pan=new Vector3(c.x,y,c.z); zoom=11; ApplyInterior(); Select(id); CameraPose();
    }
    private void ApplyInterior() {
      // A running connection trace ends when leaving the interior or moving to another floor than
      // the traced building.
      if(tracedBuilding!=null && (!Interior || CurrentFloor!=tracedBuilding.floor)) EndConnectionTrace();
      foreach(var t in models.GetComponentsInChildren<Transform>(true))   // 内見中は外観の箱と壁を隠す。
        if(t.name=="外観表示" || t.name=="外観の壁") t.gameObject.SetActive(!Interior);
      // Exterior mode shows every storey; interior mode hides storeys above CurrentFloor and opens
      // only the current one.
      for(int i=0;i<storeys.Count;i++) {  // 内見中は見ている階までと同じ高さの構造体だけ残す。
        storeys[i].gameObject.SetActive(!Interior||i<=CurrentFloor);
        exteriors[i].ShowInterior(Interior&&i==CurrentFloor);
      }
      RefreshGuides();
      RefreshLiftVisibility();
    }
    public void RefreshConstructionGuides() { RefreshGuides(); }
    public bool PlotGridVisible => plotGuides != null && plotGuides.gameObject.activeInHierarchy;
    private void RefreshGuides() {
      // Tool is nullable, so the grid appears only while a building kind is chosen and the game is
      // not locked, and also needs the ShowGrid preference.
      bool show=game.Tool.HasValue && !game.Locked;  // 建設ツールを持っているときだけ格子を出す。
      if(plotGuides!=null) {
        // The guide root is raised by the floor height, so upper floors get the upper guide set at
        // their own level.
        plotGuides.gameObject.SetActive(show&&StudyPreferences.ShowGrid); plotGuides.localPosition=Vector3.up*(CurrentFloor*StudyRules.FloorHeight);
        groundGuides.gameObject.SetActive(CurrentFloor==0); upperGuides.gameObject.SetActive(CurrentFloor>0);
      }
      // A label shows only on the current floor, in interior view or while building, and only when
      // that building has no active plaque.
      foreach(var (t,b,floor) in labels)   // 内見中か建設中だけ出し、事業看板が出ている間は重ねない。
        t.gameObject.SetActive(floor==CurrentFloor&&
          (Interior||show)&&!(operationPlaques.TryGetValue(b.id,out var foundPlaque)&&
          foundPlaque.root.gameObject.activeSelf));
      PositionLabels();
      foreach(var a in actors) ApplyActorVisibility(a);
    }
    private void PositionLabels() {
      foreach(var (t,b,floor) in labels) {
        Vector3 c=centers[b.id];
        // 施設の看板は棚の上ではなく、小屋・広場・橋の名札として置く。
        float roof = TownEconomy.IsTownFacility(b.kind)?
          (b.kind==BuildingKind.PublicBath?4.3f:b.kind==BuildingKind.Footbath||b.kind==BuildingKind.ViewDeck?2.3f:3.3f):
          exteriors[floor].RoofHeight(c)+0.5f;
        float y = floor*StudyRules.FloorHeight+(Interior?0.85f:roof);
        var tmp = t.GetComponent<TMP_Text>();   // 外観で文字が部屋の箱に埋もれず、内見中はわずかに確認できるようにする
        tmp.fontSizeMin = Interior ? 4 : 9; tmp.fontSizeMax = Interior ? 6.5f : 15; tmp.fontSize = tmp.fontSizeMax;
        Vector3 inward = Vector3.zero;
        // Finds where a ray from the centre toward the camera leaves the footprint plus 0.1. With
        // toward=(1,0), ez is huge through the 0.001 floor, so min picks ex and the label sits at
        // the east edge.
        if(Interior) {   // 内見中は名札をカメラ側の部屋の端へ出す。
          Vector2 toward=new Vector2(cam.transform.position.x-c.x,cam.transform.position.z-c.z).normalized;
          float ex=(b.W*StudyRules.CellSize*0.5f+0.1f)/Mathf.Max(0.001f,Mathf.Abs(toward.x));
          float ez=(b.H*StudyRules.CellSize*0.5f+0.1f)/Mathf.Max(0.001f,Mathf.Abs(toward.y));
          inward=new Vector3(toward.x,0,toward.y)*Mathf.Min(ex,ez);
        }
        t.position = new Vector3(c.x, y, c.z)+inward;
        t.rotation = cam.transform.rotation;
      }
    }
    /// <summary>
    /// Every call rebuilds the outline. Old children are deactivated before Destroy because Destroy
    /// only takes effect at the end of the frame.
    /// </summary>
    private void Outline(Transform parent, float x, float z, float w, float h, Color color, string name,
                         bool groundPreview=false) {
      foreach(Transform child in parent) {
        child.gameObject.SetActive(false);
        Destroy(child.gameObject);
      }
      float y=0.3f+CurrentFloor*StudyRules.FloorHeight;   // 選択枠はすでに見ている階へ置く
      // A ground-floor preview is lifted to the highest of its four corner terrain heights plus
      // 0.15, so it never sinks into a slope.
      if(groundPreview&&CurrentFloor==0) {
        // 1階の建設プレビューは四隅の地形より上へ上げる。
        foreach(float xx in new[]{x-0.5f,x+w-0.5f}) foreach(float zz in new[]{z-0.5f,z+h-0.5f}) {
          Vector3 g=Position(xx,zz);
          y=Mathf.Max(y,Landscape.Height(g.x,g.z)+0.28f-0.13f);
        }
      }
      // s=-1 and s=1 place the two rods along each axis on opposite sides of the centre, giving
      // four rods in all.
      foreach(float s in new[]{-1f,1f}) {
        InnArt.Box(parent,"枠",Position(x+(w-1)*0.5f,z+(h-1)*0.5f)+new Vector3(s*w*1.15f,y,0),
          new Vector3(0.07f,0.05f,h*StudyRules.CellSize),name,color);
        InnArt.Box(parent,"枠",Position(x+(w-1)*0.5f,z+(h-1)*0.5f)+new Vector3(0,y,s*h*1.15f),
          new Vector3(w*StudyRules.CellSize,0.05f,0.07f),name,color);
      }
    }
    /// <summary>
    /// Draws the outline at floor level, then in exterior view moves it up by kind; later branches
    /// override earlier assignments. An unknown id clears the outline.
    /// </summary>
    public void Select(int id) {
      var b = game.Save.buildings.FirstOrDefault(v => v.id == id);
      if (b != null) {
        Outline(marker, b.x, b.z, b.W, b.H, new Color(1, 0.75f, 0.2f), "StudySelect");
        if(!Interior && Complex!=null) {   // 外観選択枠は、その建物の最上階の屋根より少し上だけに置く
          int top=b.floor+b.Storeys-1; float y=top*StudyRules.FloorHeight+exteriors[top].RoofHeight(centers[b.id])+0.2f;
          if(b.kind==BuildingKind.Street||b.kind==BuildingKind.Bridge||b.kind==BuildingKind.Footbath||b.kind==BuildingKind.ViewDeck) y=0.36f;
          if(b.kind==BuildingKind.Street||b.kind==BuildingKind.Bridge)
            y=RoadSurface.WalkHeight(Landscape,centers[b.id].x,centers[b.id].z,
              b.kind==BuildingKind.Bridge||RoadSurface.WaterSpan(game.Save,b.x,b.z))+0.14f;
          else if(TownEconomy.IsTownFacility(b.kind))
            y=GuestFacilities.IsNew(b.kind)?4.15f:b.kind==BuildingKind.PublicBath?3.95f:3.35f;
          else if(TownAmenities.IsLandscape(b.kind))
            y=TownAmenities.NaturalGround(b.kind)?Landscape.Height(centers[b.id].x,centers[b.id].z)+0.22f:0.28f;
          else if(TownAmenities.IsUtility(b.kind)) y=2.95f;
          // Only y changes; x and z stay as Outline placed them.
          foreach(Transform child in marker) { var p=child.position; p.y=y; child.position=p; }
        }
      } else { foreach(Transform child in marker) Destroy(child.gameObject); }
      RefreshGuides();
    }
    /// <summary>
    /// yaw steps by 45 degrees and is never wrapped.
    /// </summary>
    public void Rotate(int dir) { yaw += dir * 45; CameraPose(); }
    /// <summary>
    /// zoom is the orthographic half-height and is held between 9 and 120.
    /// </summary>
    public void Zoom(float delta) { zoom = Mathf.Clamp(zoom + delta, 9, 120); CameraPose(); }
    /// <summary>
    /// Keyboard camera input is skipped entirely while the guided spotlight is active (see Update).
    /// </summary>
    private void KeyboardCamera() {
      // モーダル・文字入力中・準備中・キー操作の抑止中はカメラを動かさない。
      if(game.Hud.ModalOpen || game.Hud.TextInputFocused || game.Phase==StudyPhase.Title ||
         StudyKeyBindings.Suppressed) return;
      if(StudyKeyBindings.Pressed(StudyCommand.TurnLeft)) Rotate(-1);
      if(StudyKeyBindings.Pressed(StudyCommand.TurnRight)) Rotate(1);
      // Each axis is -1, 0 or 1. ClampMagnitude turns a diagonal (1,1) into length 1, so diagonal
      // moves are not faster.
      Vector2 axis=new Vector2((StudyKeyBindings.Held(StudyCommand.PanRight)?1:0)-
        (StudyKeyBindings.Held(StudyCommand.PanLeft)?1:0),
        (StudyKeyBindings.Held(StudyCommand.PanUp)?1:0)-(StudyKeyBindings.Held(StudyCommand.PanDown)?1:0));
      if(axis.sqrMagnitude>0) {   // 視点の移動量はズームに比例させる。
        axis=Vector2.ClampMagnitude(axis,1); Vector3 right=cam.transform.right;
        // Crossing the camera's right with world up gives the horizontal direction that appears as
        // screen-up.
        Vector3 up=Vector3.Cross(right,Vector3.up);
        // Speed scales with zoom, so one second covers the same share of the screen at any zoom.
        // Unscaled time keeps it working when timeScale is zero.
        pan+=(right*axis.x+up*axis.y)*(zoom*Time.unscaledDeltaTime*StudyPreferences.Pan);
        // The pivot is clamped to the basin's half-extents on x and z.
        pan.x=Mathf.Clamp(pan.x,-StudyRules.BasinHalfWidth,StudyRules.BasinHalfWidth); pan.z=Mathf.Clamp(pan.z,-StudyRules.BasinHalfDepth,StudyRules.BasinHalfDepth);
        CameraPose();
      }
      int zoomDirection=(StudyKeyBindings.Held(StudyCommand.ZoomOut)?1:0)-(StudyKeyBindings.Held(StudyCommand.ZoomIn)?1:0);
      // The step is proportional to the current zoom, so holding the key changes it by a steady
      // ratio.
      if(zoomDirection!=0) Zoom(zoomDirection*zoom*Time.unscaledDeltaTime*StudyPreferences.Zoom);   // 注視点は変えず、ズームだけなめらかに増減する
    }
    // Windowsで機種ごとの範囲を保つ設定では1段が120になるため、段数へ揃えてから指数でズームする。
    public static float WheelNotch=>(Application.platform==RuntimePlatform.WindowsEditor||Application.platform==RuntimePlatform.WindowsPlayer)&&
      InputSystem.settings.scrollDeltaBehavior==InputSettings.ScrollDeltaBehavior.KeepPlatformSpecificInputRange?120f:1f;
    /// <summary>
    /// Each wheel notch multiplies zoom by exp(-0.15·pref), at most 6 notches per call. With pref 1
    /// and a Windows delta of 120, zoom 20 becomes about 17.2. InvertZoom flips the sign.
    /// </summary>
    public void WheelZoom(float delta) {
      zoom=Mathf.Clamp(zoom*Mathf.Exp(-Mathf.Clamp(delta/WheelNotch,-6,6)*0.15f*StudyPreferences.Zoom*
        (StudyPreferences.InvertZoom?-1:1)),9,120);
      CameraPose();
    }
    /// <summary>
    /// The camera sits 65 up and 65 back, rotated by yaw, looking at a point 0.8 above the pivot.
    /// In interior view that point is raised to the floor height.
    /// </summary>
    private void CameraPose() {
      cam.orthographicSize = zoom;
      Vector3 p = pan + new Vector3(0, 0.8f + (Interior ? CurrentFloor*StudyRules.FloorHeight : 0), 0);
      cam.transform.position = p + Quaternion.Euler(0,yaw,0) * new Vector3(0,65,-65);
      cam.transform.LookAt(p);
      PositionLabels();
      PositionOperationPlaques();
    }

    /// <summary>
    /// A preview is shown only when the spotlight is on, no modal is open, the Room tool is held
    /// and the plan is valid and accepted.
    /// </summary>
    private void ShowGuidedRoomOrHide() {   // 案内中は提案した部屋の枠だけを出し、それ以外は隠す。
      var plan=game.TutorialGuide?.Plan; bool guided=game.Hud.TutorialSpotlightActive&&!game.Hud.ModalOpen&&
        game.Tool==BuildingKind.Room&&plan!=null&&plan.valid&&game.Hud.TutorialAcceptsPlot(plan.roomX,plan.roomZ);
      if(!guided) HideConstructionPreview(); else if(ConstructionPreviewChanged(plan.roomX,plan.roomZ)) ShowConstructionPreview(plan.roomX,plan.roomZ);
    }
    /// <summary>
    /// The order of checks matters: each early return stops every later step, including picking.
    /// </summary>
    private void Update() {
      // 読み込み中やプロローグ中は世界の操作を受けない。
      if(game == null || game.Hud == null || StudyLoading.Active ||
         StudyPrologue.GameplayBlocked) { HideConstructionPreview(); return; }
      if(OfficeViewActive) { HideConstructionPreview(); TickOfficeView(); return; }  // 事務所表示中はその操作だけを進める。
      if(game.Phase==StudyPhase.Title) return;  // 準備中は何もしない。
      RefreshFacilityStates(false); RefreshGuides();
      bool guided=game.Hud.TutorialSpotlightActive;
      // While rotation is taught, the preview stays on the planned plot and mouse input is not
      // processed at all.
      if(game.Hud.TeachingRotation) {   // 回転を習う間は案内した位置にだけプレビューを出す。
        var p=game.TutorialGuide.Plan; if(ConstructionPreviewChanged(p.roomX,p.roomZ))
          ShowConstructionPreview(p.roomX,p.roomZ);return;
      }
      if(!guided) KeyboardCamera();
      var mouse = Mouse.current;
      if(mouse == null || !mouse.added) { HideConstructionPreview(); return; }
      if(game.Hud.ModalOpen || game.Phase==StudyPhase.Title || (EventSystem.current != null &&
         EventSystem.current.IsPointerOverGameObject())) { worldDrag=false; ShowGuidedRoomOrHide(); return; }  // UI上では足元のマスを想像させない
      Vector2 pos = mouse.position.ReadValue();
      // Positions in the letterbox outside the camera's pixel rect are ignored.
      if(!cam.pixelRect.Contains(pos)) { worldDrag=false; HideConstructionPreview(); return; }  // 黒い帯をHUD領域に重ねて数えない
      float scroll=mouse.scroll.ReadValue().y;
      if(!guided&&Mathf.Abs(scroll)>0.01f) WheelZoom(scroll);
      if(!mouse.rightButton.isPressed) worldDrag=false;
      // The drag anchor is set on press, so the first drag frame moves by zero.
      if(mouse.rightButton.wasPressedThisFrame) { worldDrag=true; dragLast=pos; }
      if(!guided&&worldDrag&&mouse.rightButton.isPressed) {
        HideConstructionPreview();
        // Because zoom is the half-height, one pixel is zoom*2/pixelHeight world units; at zoom 20
        // and 1000 pixels that is 0.04. Subtracting keeps the ground under the cursor.
        Vector2 d=pos-dragLast; dragLast=pos;
        Vector3 right=cam.transform.right, up=Vector3.Cross(right,Vector3.up);
        // 画面のドラッグ量をズームと画面の高さで世界の移動量へ換算する。
        pan -= (right*d.x+up*d.y)*(zoom*2/cam.pixelHeight*StudyPreferences.Pan); pan.x=Mathf.Clamp(pan.x,-StudyRules.BasinHalfWidth,StudyRules.BasinHalfWidth); pan.z=Mathf.Clamp(pan.z,-StudyRules.BasinHalfDepth,StudyRules.BasinHalfDepth);
        // Returning here means a drag frame never previews or picks a cell.
        CameraPose(); return;
      }   // 右ドラッグ中はカメラ操作で、足元の非表示マスを掴んだように数えない
      Ray ray = cam.ScreenPointToRay(pos);
      int gx, gz;
      if(CurrentFloor==0) {   // 1階では地形と歩行面へレイを当てる。
        var land = Landscape;
        // 歩行面が地形より手前で当たればそちらを使う。
        bool landHit = land.Raycast(ray,out var p);
        // The nearest hit wins: a walk surface within 600 units that is closer than the terrain
        // replaces the terrain point.
        float best = landHit ? Vector3.Distance(ray.origin,p) : float.PositiveInfinity;
        foreach(var corridor in walkSurfaces) if(corridor.Raycast(ray,out var roadHit,600)
          && roadHit.distance<best) { best=roadHit.distance; p=roadHit.point; landHit=true; }
        if(!landHit) { HideConstructionPreview(); return; }
        // Cell indices come from rounding the scaled world coordinates, so a point snaps to the
        // nearest cell.
        gx = Mathf.RoundToInt(p.x / StudyRules.CellSize + 5.5f); gz = Mathf.RoundToInt(p.z / StudyRules.CellSize + 4.5f);
      } else {
        // Upper floors have no terrain; the ray hits a flat plane 0.13 above that floor.
        var plane = new Plane(Vector3.up, new Vector3(0, 0.13f+CurrentFloor*StudyRules.FloorHeight, 0));
        if(!plane.Raycast(ray, out var d)) { HideConstructionPreview(); return; }
        var p = ray.GetPoint(d);
        gx = Mathf.RoundToInt(p.x / StudyRules.CellSize + 5.5f); gz = Mathf.RoundToInt(p.z / StudyRules.CellSize + 4.5f);
      }
      if(guided&&!game.Hud.TutorialAcceptsPlot(gx,gz)) { ShowGuidedRoomOrHide(); return; }  // 案内中は指示したマス以外を受け付けない
      // When the line tool handles the cell, it takes over the rest of the frame.
      if(!guided&&TickConstructionLine(mouse,gx,gz)) return;
      if(game.Tool.HasValue && !game.Locked) {
        if(ConstructionPreviewChanged(gx,gz)) ShowConstructionPreview(gx,gz);
      } else HideConstructionPreview();
      // A pick happens only on the frame the left button goes down and only for cells inside the
      // grid.
      if (mouse.leftButton.wasPressedThisFrame && StudyRules.Inside(gx, gz)) { game.Pick(gx, gz); lastX = -99; }
    }

    /// <summary>
    /// Stops every running display first, then destroys actor models and clears the occupancy and
    /// assignment tables.
    /// </summary>
    public void ClearActors() {
      EndConnectionTrace(); EndApproachWorks(); ClearRopewayRides(); ClearRobotPatrols(); ClearLiftCars();
      facilitySessions.Clear(); stateMonth=-1; ClearTransportDisplay();
      foreach (var a in actors) if (a.model != null) { a.model.SetActive(false); Destroy(a.model); }
      actors.Clear(); occupied.Clear(); assigned.Clear();
    }
    private Vector3 NodePoint(Vector3Int node) {
      foreach(var s in game.Save.buildings.Where(b=>b.kind==BuildingKind.Stairs)) {
        // s0 is -1 at a stair's first end, 1 at its second and 0 otherwise; the first stair
        // matching the node is used.
        var ends=FloorRules.StairEnds(s); int s0=node==ends[0]?-1:node==ends[1]?1:0;
        if(s0!=0) {   // 階段の両端は段の先へずらした位置に置く。
          var c=Position(s.x+(s.W-1)*0.5f,s.z+(s.H-1)*0.5f); var dir=FloorRules.StairDirection(s);
          return c+new Vector3(dir.x*s0*1.9f,node.y*StudyRules.FloorHeight+0.09f,dir.z*s0*1.9f);
        }
      }
      // Ground roads, bridges and reserved cells get their walk height; every other node uses the
      // floor point plus 0.09.
      var v=FloorRules.Point(node)+Vector3.up*0.09f;
      var kind=StudyRules.At(game.Save,node.x,node.z,0)?.kind;
      // 1階の道・橋・車道と予約地では路面の歩行高さを使う。
      if(node.y==0 && (kind==BuildingKind.Street || kind==BuildingKind.Bridge ||
         kind==BuildingKind.MotorRoad || TownAccess.Reserved(game.Save,node.x,node.z)))
        v.y=RoadSurface.WalkHeight(Landscape,v.x,v.z,
          kind==BuildingKind.Bridge || RoadSurface.WaterSpan(game.Save,node.x,node.z));
      return MotorShoulder(node,v);
    }
    /// <summary>
    /// The route is evaluated lazily, so NodePoint runs only as points are enumerated.
    /// </summary>
    private IEnumerable<Vector3> Path(Vector3Int from, Vector3Int to) {
      return FloorRules.Route(walkGraph,from,to).Select(NodePoint);
    }
    private IEnumerable<Vector3> Travel(Actor a,Vector3Int from,Vector3Int to) {
      foreach(var p in WalkingNodes(a,FloorRules.Route(walkGraph,from,to),from)) yield return p;
    }
    /// <summary>
    /// The entrance cell's x and y become the node's x and z, and the floor becomes y.
    /// </summary>
    private Vector3Int DoorNode(Building b) { var pos=EntranceCell(b); return new Vector3Int(pos.x,b.floor,pos.y); }
    private void AddIndoor(Actor actor,IEnumerable<Vector3> points,int floor) {
      // The key is the index the point is about to take in route, so each indoor point records its
      // floor.
      foreach(var p in points) { actor.indoorSteps[actor.route.Count]=floor; actor.route.Add(p); }
    }
  }
}
