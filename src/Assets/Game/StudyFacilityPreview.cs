/*
 * Renders building models into RenderTextures: one cached 384x288 texture per buildable kind, plus
 * a single reused 640x480 portrait. Cards call Bind, which either assigns a cached texture or
 * hides the card and queues it in pending. Start fills the cache one kind per frame, favouring
 * visible queued cards and waiting while loading is active. Get renders a miss and then hands it
 * to every waiting card. OnDestroy releases everything the cache and portrait own.
 */
namespace DralaRo {
using System; using System.Collections; using System.Collections.Generic; using System.Linq; using MountainInn;
using UnityEngine; using UnityEngine.UI;
public sealed class StudyFacilityPreview:MonoBehaviour {
 // The staged pose is a non-gameplay still rendered away from the world on its own layer.
 readonly Dictionary<BuildingKind,RenderTexture> cache=new(); readonly List<(RawImage,BuildingKind)> pending=new();
 IEnumerator Start(){var kinds=StudyRules.Definitions.Select(d=>d.kind).Where(StudyDemo.CanBuild).ToArray();
  while(kinds.Any(kind=>!cache.ContainsKey(kind))){
   while(StudyLoading.Active)yield return null;
   // Destroyed images are dropped first; the nullable cast lets FirstOrDefault yield null when
   // nothing visible is waiting, instead of the enum default, which would be a real kind.
   pending.RemoveAll(entry=>!entry.Item1);var visible=pending.Where(entry=>entry.Item1.gameObject.activeInHierarchy&&!cache.ContainsKey(entry.Item2)).Select(entry=>(BuildingKind?)entry.Item2).FirstOrDefault();
   Get(visible??kinds.First(kind=>!cache.ContainsKey(kind)));
   yield return null;}}//Visible cards are resolved first;
 // misses are filled only one card per frame, preventing frame spikes.
 public Texture Get(BuildingKind kind){if(!StudyDemo.CanBuild(kind))return null;
  if(cache.TryGetValue(kind,out RenderTexture found))return found;
  // A texture is cached only after Render succeeds; on failure it is released, destroyed and the
  // exception rethrown, so a later Get can retry.
  var created=CreateTexture(384,288,"施設見本 "+kind); try{Render(kind,created);cache.Add(kind,created);ResolveBindings(kind,created);return created;}catch{created.Release();Destroy(created);throw;}}
 /// <summary>
 /// Removing this image's earlier entries makes a rebind to another kind replace its request rather
 /// than add a second one.
 /// </summary>
 public void Bind(RawImage image,BuildingKind kind){pending.RemoveAll(entry=>!entry.Item1||entry.Item1==image);
  if(!StudyDemo.CanBuild(kind)){image.texture=null;image.enabled=false;return;}
  if(cache.TryGetValue(kind,out RenderTexture texture)){image.texture=texture;image.enabled=true;return;}
  image.texture=null;image.enabled=false;pending.Add((image,kind));}
 /// <summary>
 /// Walks backwards so RemoveAt does not skip the entry that slides into index i.
 /// </summary>
 void ResolveBindings(BuildingKind kind,Texture texture){for(int i=pending.Count-1;i>=0;i--)
   if(!pending[i].Item1)pending.RemoveAt(i);else if(pending[i].Item2==kind){pending[i].Item1.texture=texture;pending[i].Item1.enabled=true;pending.RemoveAt(i);}}
 // This generator may render every unlocked specimen, yielding a frame whenever the time slice is used up.
 public IEnumerator Prepare(IEnumerable<BuildingKind> kinds,Action<string> report){var choices=kinds.Where(StudyDemo.CanBuild).Distinct().ToArray();
  // Progress is reported before rendering, e.g. "3 / 10" while the third distinct kind renders;
  // already cached kinds pass straight through Get.
  float sliceStart=Time.realtimeSinceStartup;for(int i=0;i<choices.Length;i++){report?.Invoke("施設の見本を準備しています… "+(i+1)+" / "+choices.Length);Get(choices[i]);
   // At least one render happens per slice; a frame is yielded once 8 ms of real time has passed.
   if(Time.realtimeSinceStartup-sliceStart>=.008f){yield return null;sliceStart=Time.realtimeSinceStartup;}}}
 RenderTexture portrait; BuildingKind? portraitKind;
 // The book preview requests one dedicated texture for a chosen facility; the small catalogue cache is left unchanged.
 public Texture GetPortrait(BuildingKind kind){if(!StudyDemo.CanBuild(kind))return null;if(!portrait)portrait=CreateTexture(640,480,"施設図鑑の大きな見本");
  if(portraitKind!=kind){Render(kind,portrait);portraitKind=kind;}return portrait;}
 static RenderTexture CreateTexture(int w,int h,string title){var texture=new RenderTexture(w,h,16,RenderTextureFormat.ARGB32){name=title,antiAliasing=2,filterMode=FilterMode.Bilinear};
  texture.Create();return texture;}
 void Render(BuildingKind kind,RenderTexture texture){var game=GetComponent<StudyGame>(); var b=new Building{kind=kind}; var def=StudyRules.Def(kind);
  GameObject model;
  if(kind==BuildingKind.MotorRoad)model=MotorRoadArt.Create(game.Save,b);else if(kind==BuildingKind.Street)model=TownArt.Street(game.Save,b);else if(kind==BuildingKind.Bridge)model=TownArt.Bridge(0f);
  else if(kind==BuildingKind.Path){model=new GameObject("通路の見本");InnArt.Box(model.transform,"通路",Vector3.zero,new Vector3(2.28f,.16f,2.28f),"RyokanDeck",new Color(.58f,.40f,.24f));}
  else model=TownEconomy.IsTownFacility(kind)? TownArt.Create(b,Vector3.back*def.h*1.15f,game.Font) :InnArchitecture.Create(b);
  model.transform.position=new Vector3(1200,0,1200);
  // Children, inactive ones included, move to layer 30, which is the only layer this camera culls.
  foreach(var t in model.GetComponentsInChildren<Transform>(true))t.gameObject.layer=30;
  // Bounds start as a unit cube at the model, so a model without renderers still gets a usable
  // frame.
  var renderers=model.GetComponentsInChildren<Renderer>(); var bounds=new Bounds(model.transform.position,Vector3.one);
  foreach(var r in renderers)bounds.Encapsulate(r.bounds);
  var camObj=new GameObject("施設見本の撮影"); var cam=camObj.AddComponent<Camera>(); cam.enabled=false; cam.cullingMask=1<<30;
  cam.clearFlags=CameraClearFlags.SolidColor; cam.backgroundColor=new(0,0,0,0); cam.orthographic=true; cam.nearClipPlane=.1f; cam.farClipPlane=100;
  float extent=0; cam.transform.position=bounds.center+new Vector3(10,9,-12); cam.transform.LookAt(bounds.center);
  // Projects the eight bounding-box corners into camera space and divides horizontal reach by the
  // aspect (384/288 = 1.33): a corner at x=4, y=2 needs max(2, 3) = 3.
  foreach(int sx in new[]{-1,1})foreach(int sy in new[]{-1,1})foreach(int sz in new[]{-1,1}){
   var p=cam.transform.InverseTransformPoint(bounds.center+Vector3.Scale(bounds.extents,new(sx,sy,sz)));
   extent=Mathf.Max(extent,Mathf.Abs(p.y),Mathf.Abs(p.x)/((float)texture.width/texture.height));}
  // Adds a 9% margin and keeps at least 1.3.
  cam.orthographicSize=Mathf.Max(1.3f,extent*1.09f); cam.targetTexture=texture;
  // The model is hidden at once because Destroy only takes effect at the end of the frame.
  try{cam.Render();}finally{cam.targetTexture=null;model.SetActive(false);Destroy(model);Destroy(camObj);}}
 void OnDestroy(){pending.Clear();foreach(var t in cache.Values){t.Release();Destroy(t);}cache.Clear();
  if(portrait){portrait.Release();Destroy(portrait);}}
}
}
