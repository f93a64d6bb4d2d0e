/*
 * Starts the town through the player and checks the Unity objects StudyWorld builds from the save.
 * Buildings are found by object name, and a building counts as built when its model is active and
 * has a non-empty mesh with a renderer. A ray through the centre of the screen checks what the
 * camera is framing, both after a new town and behind the title when a saved town is chosen as the
 * backdrop.
 */
using System;
using System.IO;
using System.Linq;
using DralaRo;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    // The town as StudyWorld builds it from the save: at a new town, after a placement, and behind the title.
    public sealed class StudyWorldTests
    {
        /// <summary>
        /// Depends on each model being named with its definition's name, " #" and the building id;
        /// returns null when no such object exists.
        /// </summary>
        static GameObject Model(Building b) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .FirstOrDefault(t => t.name == StudyRules.Def(b.kind).name + " #" + b.id)?.gameObject;
        /// <summary>
        /// A null or inactive model fails, and so does one whose meshes have no vertices or no
        /// MeshRenderer.
        /// </summary>
        static bool HasMesh(GameObject g) => g != null && g.activeInHierarchy &&
            g.GetComponentsInChildren<MeshFilter>().Any(f => f.sharedMesh != null && f.sharedMesh.vertexCount > 0 && f.GetComponent<MeshRenderer>() != null);
        static RaycastHit CentreHit()
        {
            // The ray is cast up to 1000 units, and a miss fails the test with its own message.
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f));
            Assert.True(Physics.Raycast(ray, out RaycastHit hit, 1000f), "the camera's centre ray hits nothing");
            return hit;
        }

        [Fact]
        public void NewTownBuildsTheStarterInnAndPlacingARoomRebuildsIt()
        {
            Player p = NewTown(false);
            Building[] inn = Game.Save.buildings.Where(b => b.kind is BuildingKind.Room or BuildingKind.Kitchen or BuildingKind.Dining or BuildingKind.Bath).ToArray();
            // The new town's starter inn has nine buildings of these four kinds.
            Assert.Equal(9, inn.Length);
            Assert.All(inn, b => Assert.True(HasMesh(Model(b)), StudyRules.Def(b.kind).name + " #" + b.id + " has no mesh"));
            // ResetView looks at the inn from the front: the ray lands on the basin's ground by the starter inn.
            RaycastHit hit = CentreHit();
            Assert.NotNull(hit.collider.GetComponentInParent<InnLandscape>());
            // The hit must land within 8 units of x = 0 and within 12 units of z = -4.
            Assert.True(Mathf.Abs(hit.point.x) < 8 && Mathf.Abs(hit.point.z + 4) < 12, "centre ray lands at " + hit.point);

            Choose(p, "CatalogueItem" + (int)BuildingKind.Room); PickCell(p, 11, 4);
            Building room = Game.Save.buildings.Last();
            Assert.Equal((BuildingKind.Room, 11, 4), (room.kind, room.x, room.z));
            Assert.Contains("1階に和室を建設しました。", p.Show());
            Assert.True(HasMesh(Model(room)));
            // After the rebuild, the first starter room still has exactly one model, so rebuilding
            // does not leave a second copy behind.
            Assert.Single(UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "和室 #" + inn[0].id);

            // A room on the 2nd floor over the first starter room has no stairs: the footer traces its missing connection.
            p.Key("Escape"); Click(p, "Floor1"); Choose(p, "CatalogueItem" + (int)BuildingKind.Room); PickCell(p, inn[0].x, inn[0].z, 1);
            Assert.Equal((1, inn[0].x, inn[0].z), (Game.Save.buildings.Last().floor, Game.Save.buildings.Last().x, Game.Save.buildings.Last().z));
            p.Key("Escape"); Click(p, "上階の未接続　1件");
            Assert.Contains("2階　和室　｜　この階に届く階段・昇降口を確認", p.Show());
            Assert.True(HasMesh(GameObject.Find("上階の接続診断")));

            // A soba shop's interior: its guests eat at the table chairs.
            Click(p, "Floor0"); Vector2Int soba = Site(BuildingKind.SobaShop);
            // The soba shop is chosen from the Town area of the catalogue and placed on the free
            // site Site returns.
            p.Key("B"); p.Seconds(.25f); Click(p, "CatalogueAreaTown"); Click(p, "CatalogueItem" + (int)BuildingKind.SobaShop); Click(p, "PlaceFacility");
            PickCell(p, soba.x, soba.y);
            Assert.Equal(BuildingKind.SobaShop, Game.Save.buildings.Last().kind);
            Assert.Contains(Model(Game.Save.buildings.Last()).GetComponentsInChildren<InnActivityPoint>(), a => a.pose == GuestPose.Eat);
        }

        [Fact]
        public void TheTitleShowsTheSavedTownAsItsBackdrop()
        {
            string data = UseData();
            StudySave saved = StudySave.New(7);
            Assert.True(StudyRules.Place(saved, BuildingKind.Room, 11, 4, false, out string reason), reason);
            StudyStorage.Save(saved);
            // Sets the backdrop preference to 1 before the game starts, so the title reads it on
            // boot.
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"int\":{\"" + StudyTitleSequence.BackdropKey + "\":1},\"float\":{},\"string\":{}}");

            Player p = Boot(data);
            Assert.True(UnityEngine.Object.FindAnyObjectByType<StudyTitleSequence>().town);
            Assert.Equal(saved.townId, Game.Save.townId);
            // With the town as the backdrop, the title's landscape image is turned off.
            Assert.False(UnityEngine.Object.FindObjectsByType<RawImage>(FindObjectsSortMode.None).Single(r => r.name == "TitleLandscape").enabled);
            Assert.True(HasMesh(Model(saved.buildings.Last())));
            RaycastHit hit = CentreHit();
            Assert.NotNull(hit.collider.GetComponentInParent<InnLandscape>());
            Assert.Contains("つづきから", p.Show());
            // Framed on the saved town: the camera looks into the box its buildings stand in.
            Vector3 min = StudyWorld.Position(saved.buildings.Min(b => b.x), saved.buildings.Min(b => b.z)), max = StudyWorld.Position(saved.buildings.Max(b => b.x + b.W), saved.buildings.Max(b => b.z + b.H));
            Assert.True(hit.point.x > min.x && hit.point.x < max.x && hit.point.z > min.z && hit.point.z < max.z, "centre ray lands at " + hit.point);
        }
    }
}
