/*
 * Selects a connected office for a save and decides availability from it; sandbox saves count as
 * available, and Requirement picks a hint by whether any office exists.
 */
using System.Linq;

namespace DralaRo
{
    public static class AdministrationRules
    {
        public static Building Office(StudySave save, int preferred = -1)
        {
            var connectedOffices = StudyRules.Connected(save).Where(b => b.kind == BuildingKind.Office).ToArray();
            var choice = connectedOffices.FirstOrDefault(b => b.id == preferred);
            // Without a connected match for preferred, take the lowest floor then the lowest id;
            // the result is null when no office is connected.
            if (choice == null) choice = connectedOffices.OrderBy(b => b.floor).ThenBy(b => b.id).FirstOrDefault();
            return choice;
        }
        public static bool Available(StudySave save) { return (save != null && save.sandbox) || Office(save) != null; }
        public static bool CanOpenComputer(BuildingKind kind) => kind == BuildingKind.Office;
        public static string Requirement(StudySave save)
        {
            return save.buildings.Any(b => b.kind == BuildingKind.Office) ? "事務室が未接続です。玄関から通路をつなぎ、上階なら階段も接続してください。" : "事務室を建て、玄関から道や通路をつなぐと使えます。";
        }
    }
}
