/*
 * Captures screenshots of guest figures and verifies their rig. Camera pose, HUD visibility, pause
 * and interior state are saved first, and restore puts them back in finally. The flow is an
 * operation shot, then an optional close-up of a visible guest, then a staged gallery of eight
 * figures 200 units up. Each staged figure's robe, face, sandals, gait and poses are then checked,
 * and any failure throws. The pass report is written only if every check passes.
 */
namespace DralaRo {
using System; using System.Collections; using System.IO; using System.Linq; using MountainInn; using UnityEngine; using Object = UnityEngine.Object;
internal static class StudyFigureChecks {
 public static IEnumerator Capture(StudyGame game, string output){//This inspection composes a deterministic stage and restores camera, HUD, interior view and pause state afterwards.
  var camera=game.World.Camera; var old=(camera.transform.position,camera.transform.rotation,camera.orthographicSize);
  var stage=new GameObject("人物検品用の舞台").transform; stage.position=Vector3.up*200; var canvas=game.Hud.Canvas;
  var hudVisible=canvas.enabled; var paused=game.Paused; var interior=game.World.Interior;
  // Waits a frame and then the end of the frame so that earlier changes appear before capture; the
  // texture is destroyed after encoding.
  IEnumerator snap(string name){yield return null; yield return new WaitForEndOfFrame();
   var image=ScreenCapture.CaptureScreenshotAsTexture(); File.WriteAllBytes(Path.Combine(output,name+".png"),image.EncodeToPNG()); Object.Destroy(image);}
  // ToggleInterior flips the state, so it is called only when the current state differs from the
  // saved one.
  void restore(){if(game.World.Interior!=interior)game.World.ToggleInterior(); Object.Destroy(stage.gameObject); camera.transform.SetPositionAndRotation(old.Item1,old.Item2); camera.orthographicSize=old.Item3;
   canvas.enabled=hudVisible; game.Paused=paused;}
  try{
  // Realtime wait, so it still elapses while the game is paused.
  yield return new WaitForSecondsRealtime(.8f);
  game.Paused=true; if(!game.World.Interior)game.World.ToggleInterior();
  yield return snap("people-operation");
  canvas.enabled=false;
  // Runs before the stage is built, so it picks an existing guest with an enabled renderer seen by
  // a camera; with none, the close-up is skipped.
  var runtime=UnityEngine.Object.FindObjectsByType<InnGuestMotion>().FirstOrDefault(a=>a.GetComponentsInChildren<Renderer>().Any(r=>r.enabled&&r.isVisible));
  if(runtime!=null){camera.orthographicSize=3.1f; camera.transform.position=runtime.transform.position+Vector3.up*.5f-camera.transform.forward*12; yield return snap("people-operation-detail");}
  // i/2 gives ages 0,0,1,1,2,2, and i%2 alternates gender; figures 6 and 7 get the true flag and
  // no appearance.
  for(int i=0;i<8;i++){var p=InnArt.Person(i,i>=6); p.transform.SetParent(stage,false); if(i<6)GuestAppearance.Apply(p,new GuestProfile{age=(GuestAge)(i/2),gender=(GuestGender)(i%2),variation=i+1});
   // Columns fall at x = -1.83, -0.61, 0.61 and 1.83; the first four stand at z -1.24 and the rest
   // at +1.24.
   p.transform.localPosition=new Vector3((i%4-1.5f)*1.22f,0,i<4?-1.24f:1.24f);
   p.transform.localRotation=Quaternion.Euler(0,i==5?28:(i==2?158:-18),0); var motion=p.AddComponent<InnGuestMotion>(); motion.Initialize(i);
   // Figure 4 sits on a seat to drink; the height is divided by lossyScale.y to turn it into local
   // units.
   if(i==4){InnArt.Box(stage,"腰掛",p.transform.localPosition+new Vector3(0,.28f,-.06f),new Vector3(.74f,.10f,.44f),"Cedar",InnArt.Cedar); motion.Tick(0,1,GuestPose.Drink,.33f/p.transform.lossyScale.y,1);}
   else motion.Tick(i is 0 or 2 ? .17f : 0,1,i==7?GuestPose.Eat:GuestPose.Idle,-1,1);}
  InnArt.Box(stage,"床",Vector3.down*.045f,new Vector3(100,.09f,100),"FigureInspectionFloor",new Color(.7f,.7f,.61f));
  var focus=stage.position+new Vector3(0,.65f,0); camera.transform.position=focus+new Vector3(0,5.7f,8); camera.transform.LookAt(focus); camera.orthographicSize=1.94f;
  yield return snap("people-gallery");
  // Keeps the gallery framing but returns to the player's zoom.
  camera.orthographicSize=old.Item3;
  yield return snap("people-at-play-zoom");
  var specimen=stage.GetComponentsInChildren<InnGuestMotion>(); if(specimen.Length!=8)throw new Exception("Missing figure review cohort.");
  foreach(var wearer in specimen){
   if(wearer.transform.Find("浴衣").GetComponent<MeshFilter>().sharedMesh!=InnPersonArt.Robe) throw new Exception("Figure missing shared robe.");
   // Casting the transform enumerates direct children only, so soles nested deeper are not
   // counted.
   var feet=Enumerable.Cast<Transform>(wearer.transform).Where(t=>t.name=="草履").ToArray(); var swing=wearer.transform.Find("顔を向ける動作軸");
   if(feet.Length!=2||feet.Any(t=>t.Find("鼻緒")==null)||swing.Find("眉と口元")==null)throw new Exception("Face or footwear detached from its motion pivot.");
   //Replay the gait cycle and bound the wearer's wooden soles above the floor.
   float maxLift=0; for(int cadence=0;cadence<120;cadence++){wearer.Tick(.007f,.016f,GuestPose.Idle,-1,1); foreach(var t in feet){if(t.localPosition.y<.030f)throw new Exception("Sandal penetrated ground.");maxLift=Mathf.Max(maxLift,t.localPosition.y-.035f);}}
   // A sole must rise to at least local y .085 at some point.
   if(maxLift<.05f)throw new Exception("Missing swing phase.");
   foreach(var pose in Enum.GetValues(typeof(GuestPose)).Cast<GuestPose>()){
     wearer.Tick(0,.2f,pose,pose==GuestPose.Drink?.33f:-1,1);
     // The cup must be active for Drink and Eat only.
     if(wearer.Pose!=pose||wearer.transform.Find("手に持つ湯呑み").gameObject.activeSelf!=(pose==GuestPose.Drink||pose==GuestPose.Eat))throw new Exception("Invalid pose or prop: "+pose);
   }
  }
  File.WriteAllText(Path.Combine(output,"people-rig.txt"),"PASS: six guest cohorts and two attendants share the robe mesh with attached face and sandals, grounded gait and swing lift, all eight poses and cup visibility.");
  }finally{restore();}
 }
}
}
