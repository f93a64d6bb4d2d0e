/*
 * Decides which town episodes a save has earned by testing a fixed table of gates against the
 * save's finished monthly reports and its currently connected buildings. Available drops gates
 * whose present-day conditions fail, then keeps a gate once any qualifying report passes its test.
 * AutoCandidate narrows that to last month and picks one unlocked, unseen, undeferred episode;
 * nothing here writes to the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRo
{
    // いまの接続で起きることを構築規則から導く、純粋な規則である。
    public static class TownEpisodeRules
    {
        /// <summary>
        /// One episode's unlock test. Which field is set chooses the test Available applies, tried
        /// in the order facility, calendar month, senior, party kind, and otherwise plain overnight
        /// stays.
        /// </summary>
        private sealed class EpisodeGate
        {
            public readonly string id;
            public readonly string requirement;
            public readonly BuildingKind? facility;
            public readonly TravelPartyKind? party;
            public readonly int calendar, minMonths;
            public readonly bool senior, office, staff;
            /// <summary>
            /// Positional callers depend on this parameter order, so senior-map passes null, 0,
            /// null, 1, true to set only senior.
            /// </summary>
            public EpisodeGate(string id, string requirement, BuildingKind? facility = null, int calendar = 0, TravelPartyKind? party = null, int minMonths = 1, bool senior = false, bool office = false, bool staff = false)
            {
                this.id = id; this.requirement = requirement; this.facility = facility; this.calendar = calendar;
                this.party = party; this.minMonths = minMonths; this.senior = senior; this.office = office; this.staff = staff;
            }
        }

        private static readonly EpisodeGate[] Gates =
        {
            new EpisodeGate("rally-towel", "温泉卓球室が接続され、営業実績に利用客がいる。", BuildingKind.TableTennis),
            new EpisodeGate("karaoke-next-song", "カラオケルームが接続され、営業実績に利用客がいる。", BuildingKind.Karaoke),
            new EpisodeGate("small-director", "キッズルームが接続され、営業実績に利用客がいる。", BuildingKind.KidsRoom),
            new EpisodeGate("wagashi-example", "和菓子づくり工房が接続され、営業実績に利用客がいる。", BuildingKind.WagashiWorkshop),
            new EpisodeGate("manga-bookmark", "漫画図書室が接続され、営業実績に利用客がいる。", BuildingKind.MangaLibrary),
            new EpisodeGate("tea-knees", "茶室・抹茶体験が接続され、営業実績に利用客がいる。", BuildingKind.TeaCeremony),
            new EpisodeGate("photo-timer", "記念写真館が接続され、営業実績に利用客がいる。", BuildingKind.PhotoStudio),
            new EpisodeGate("dog-favorite", "ドッグランが接続され、営業実績に利用客がいる。", BuildingKind.DogRun),
            new EpisodeGate("fishing-big-catch", "釣り堀が接続され、営業実績に利用客がいる。", BuildingKind.FishingPond),
            new EpisodeGate("may-lost-box", "5月の営業を終え、宿泊客を迎えた記録がある。", null, 5),
            new EpisodeGate("june-umbrella", "6月の営業を終え、宿泊客を迎えた記録がある。", null, 6),
            new EpisodeGate("august-fan", "8月の営業を終え、宿泊客を迎えた記録がある。", null, 8),
            new EpisodeGate("october-tasting", "10月の営業を終え、宿泊客を迎えた記録がある。", null, 10),
            new EpisodeGate("december-tidy", "12月の営業を終え、宿泊客を迎えた記録がある。", null, 12),
            new EpisodeGate("february-box", "2月の営業を終え、宿泊客を迎えた記録がある。", null, 2),
            new EpisodeGate("senior-map", "営業実績に高齢のお客様の来訪が記録される。", null, 0, null, 1, true),
            new EpisodeGate("solo-quiet", "営業実績に一人旅のお客様の宿泊が記録される。", party: TravelPartyKind.Solo),
            new EpisodeGate("family-suitcase", "営業実績に家族旅行のお客様の来訪が記録される。", party: TravelPartyKind.Family),
            new EpisodeGate("friends-clock", "営業実績に友人同士の旅行客の来訪が記録される。", party: TravelPartyKind.Friends),
            new EpisodeGate("natsuki-guest", "事務室が接続され、従業員のいる旅館で2か月以上営業する。", null, 0, null, 2, false, true, true)
        };
        /// <summary>
        /// Ids keeps table order, which is also the tie order among candidates in AutoCandidate.
        /// </summary>
        public static readonly string[] Ids = Gates.Select(g => g.id).ToArray();

        public static bool Contains(string id)
        {
            return Gates.Any(g => g.id == id);
        }

        public static string Requirement(string id)
        {
            var gate = Gates.FirstOrDefault(g => g.id == id);
            // An unknown id yields an empty string, whereas Context returns null for one.
            return gate?.requirement ?? "";
        }

        public static string Context(string id)
        {
            var gate = Gates.FirstOrDefault(g => g.id == id);
            if (gate == null) return null;
            // Calendar 6 gives 6月の小話; every gate without a calendar month shares one fixed label.
            return gate.calendar > 0 ? gate.calendar + "月の小話" : "営業の合間のひとこま";
        }

        public static HashSet<string> Available(StudySave save, bool current = false)
        {
            var eligible = new HashSet<string>();
            if (save == null) return eligible;
            // Only finished months count: with save.month 3, reports for months 0, 1 and 2
            // qualify, or just month 2 when current is set.
            var history = (save.history ?? new List<MonthReport>())
                .Where(r => r != null && r.month >= 0 && r.month < save.month && (!current || r.month == save.month - 1))
                .ToArray();
            if (history.Length == 0) return eligible;
            // Fire-damaged buildings are left out, so a damaged facility blocks its gate even when
            // older reports show visitors.
            var connected = StudyRules.Connected(save).Where(b => !b.fireDamaged).ToArray();
            foreach (var gate in Gates)
            {
                // Any non-empty history already implies month 1 or later, so only natsuki-guest's
                // minimum of 2 can reject here.
                if (save.month < gate.minMonths) continue;
                if (gate.office && !AdministrationRules.Available(save)) continue;
                if (gate.staff && (save.staff?.Count ?? 0) == 0) continue;
                // Report visits count only from buildings in this set, so visits to a building
                // that is no longer connected do not help.
                var facilityIds = gate.facility == null ? null : connected.Where(b => b.kind == gate.facility.Value)
                    .Select(b => b.id).ToHashSet();
                if (gate.facility != null && facilityIds.Count == 0) continue;
                bool ropeway = gate.facility == BuildingKind.RopewayStation;
                if (ropeway)
                {
                    var openIds = connected.Select(b => b.id).ToHashSet();
                    if (!RopewayRules.Links(save, null).Any(link => openIds.Contains(link.a.id) && openIds.Contains(link.b.id))) continue;
                }
                else if (gate.facility != null && !TownEconomy.IsTownFacility(gate.facility.Value))
                {
                    // Facility gates whose kind TownEconomy does not class as a town facility are
                    // never granted.
                    continue;
                }
                // A facility gate needs positive visits at a connected, undamaged matching entry;
                // a calendar gate needs nights in a report of that calendar month; a senior gate
                // needs senior visitors; a party gate needs groups and visitors of that kind, plus
                // overnight stays for Solo; natsuki-guest needs only nights.
                bool satisfied = history.Any(r =>
                    ropeway
                        ? r.infrastructure?.Valid == true && r.infrastructure.month == r.month
                            && r.infrastructure.ropewayPairs > 0 && r.infrastructure.ropewayRides > 0
                    : facilityIds != null
                        ? r.town?.facilities?.Any(f => f != null && f.connected && !f.fireDamaged && f.visits > 0 && facilityIds.Contains(f.buildingId)) == true
                    : gate.calendar > 0
                        ? StudyRules.CalendarMonth(r.month) == gate.calendar && r.nights > 0
                    : gate.senior
                        ? r.town?.cohorts?.Any(c => c != null && c.age == GuestAge.Senior && c.visitors > 0) == true
                    : gate.party != null
                        ? r.town?.groups?.Any(g => g != null && g.kind == gate.party.Value && g.groups > 0 && g.visitors > 0
                            && (gate.party != TravelPartyKind.Solo || g.overnight > 0)) == true
                    : r.nights > 0);
                if (satisfied) eligible.Add(gate.id);
            }
            return eligible;
        }

        // 登場条件と解放記録が重なった未読の小話を、暦の小話を優先して一つ返す。
        // 保存は行わない。
        public static string AutoCandidate(StudySave save, System.Collections.Generic.ISet<string> deferred)
        {
            // Sandbox saves, saves at or past the last month, and saves without story-event state
            // get no candidate; deferred must be non-null because it is queried directly.
            if (save?.storyEvents == null || save.sandbox || save.month >= StudyRules.LastMonth) return null;
            // True restricts eligibility to the month just finished.
            var eligible = Available(save, true);
            // OrderBy is stable, so calendar episodes come first in table order, then the rest in
            // table order.
            return Gates.OrderBy(g => g.calendar > 0 ? 0 : 1).Select(g => g.id)
                .FirstOrDefault(id => eligible.Contains(id) && save.storyEvents.unlocked.Contains(id)
                    && !save.storyEvents.seen.Contains(id) && !deferred.Contains(id));
        }
    }
}
