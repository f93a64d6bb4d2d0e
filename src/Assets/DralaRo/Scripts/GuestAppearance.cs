/*
 * Gives each guest model a look derived from its profile, and picks a small, varied set of town
 * trips to show. GuestAppearance.Apply recolours and resizes named children of a prebuilt model
 * using gender, age and a serial taken from the profile's variation. It then adds hair, haori and
 * glasses parts and attaches GuestVisualStyle, whose presence makes later calls return early.
 * GuestDisplaySampler.Select greedily prefers trips reaching stops not yet in the caller's covered
 * set, then fills by even sampling. SelectParties wraps Select so travel groups are kept or
 * dropped whole, and both add picked stops to the covered set passed in.
 */
using System;
using System.Linq;
using UnityEngine;
using MountainInn;
namespace DralaRo
{
    public static class GuestAppearance
    {
        /// <summary>
        /// Robe palette indexed by robeIndex; the haori colour takes the entry two places further
        /// on, wrapping around.
        /// </summary>
        static readonly Color[] Robes = {
            new(.27f,.48f,.57f), new(.65f,.39f,.34f), new(.43f,.54f,.34f), new(.49f,.43f,.61f),
            new(.69f,.53f,.31f), new(.31f,.53f,.49f)};
        /// <summary>
        /// Non-senior guests draw hair from this palette and seniors from Silver, each indexed by
        /// serial modulo its own length.
        /// </summary>
        static readonly Color[] Hair = {new(.18f,.15f,.13f), new(.33f,.23f,.17f), new(.17f,.20f,.23f), new(.40f,.31f,.23f)};
        static readonly Color[] Silver = {new(.70f,.69f,.63f), new(.52f,.55f,.53f), new(.80f,.77f,.68f)};

        public static void Apply(GameObject model, GuestProfile guest)
        {
            // GuestVisualStyle is added at the end, so its presence marks a model as already
            // styled and a second call changes nothing.
            if (guest == null || model.GetComponent<GuestVisualStyle>() != null) return;
            var root = model.transform;
            bool female = guest.gender == GuestGender.Female;
            bool young = guest.age == GuestAge.Young;
            bool senior = guest.age == GuestAge.Senior;
            // Casting to uint first keeps serial in 0..996 even when variation is negative.
            int serial = (int)((uint)guest.variation % 997u);
            // Segment shifts the robe by two palette steps per segment, e.g. serial 5, Segment 1
            // gives (5 + 2) % 6 = 1.
            int robeIndex = (serial + guest.Segment * 2) % Robes.Length;
            Material robe = InnArt.Mat("GuestRobe" + robeIndex, Robes[robeIndex]);
            // serial % 3 adds -.012, 0 or +.012; e.g. a young male with serial 5 gets .335 + .012
            // - .015 = .332.
            float width = (female ? .305f : .335f) + (serial % 3 - 1) * .012f;
            if (young) width -= .015f;
            if (senior) width += .007f;
            // Transform.Find returns null for a missing child, so the model must have every named
            // child used below or this method throws.
            var kimono = root.Find("浴衣");
            kimono.localScale = new Vector3(width, .32f, .27f);
            kimono.GetComponent<Renderer>().sharedMaterial = robe;
            // Only direct children of root are enumerated, so parts nested deeper are not
            // recoloured.
            foreach (var part in root.Cast<Transform>().Where(t => t.name == "袖" || t.name == "LeftLeg" || t.name == "RightLeg"))
                part.GetComponent<Renderer>().sharedMaterial = robe;
            foreach (var sleeve in root.Cast<Transform>().Where(t => t.name == "袖"))
            {
                var p = sleeve.localPosition;
                // Mathf.Sign keeps each sleeve on its original side while moving it to just
                // outside the new body width.
                p.x = Mathf.Sign(p.x) * (width * .5f + .055f);
                sleeve.localPosition = p;
                sleeve.localScale = new Vector3(young ? .15f : .165f, .21f, senior ? .20f : .18f);
            }
            var sash = root.Find("帯");
            sash.localScale = new Vector3(width + .025f, .10f, .285f);
            Color sashColor = senior ? new Color(.48f,.43f,.32f) : new Color(.94f,.87f,.66f);
            sash.GetComponent<Renderer>().sharedMaterial = InnArt.Mat(senior ? "GuestMutedSash" : "GuestIvorySash", sashColor);
            root.Find("帯結び").GetComponent<Renderer>().sharedMaterial = sash.GetComponent<Renderer>().sharedMaterial;
            // The collar is scaled relative to a .33 body width, so a width of exactly .33 leaves
            // it at scale 1.
            root.Find("浴衣の合わせ襟").localScale = new Vector3(width / .33f, 1, 1);
            // Young guests never get a haori; seniors always do, and others only when serial is a
            // multiple of 3.
            if (!young && (senior || serial % 3 == 0))
            {
                // Unity's Color times float also scales alpha, so alpha is reset to 1 on the next
                // line.
                Color haoriColor = Robes[(robeIndex + 2) % Robes.Length] * .73f;
                haoriColor.a = 1;
                // side takes only -1 and 1, building mirrored left and right front panels tilted 5
                // degrees outward.
                for (int side = -1; side <= 1; side += 2)
                {
                    var haori = InnArt.Box(root, "羽織の前身頃",
                        new Vector3(side * (width * .32f), .646f, .105f), new Vector3(width * .23f, .30f, .042f),
                        "GuestHaori" + robeIndex, haoriColor);
                    haori.transform.localRotation = Quaternion.Euler(0, 0, side * 5);
                }
            }
            // Seniors pick from the three silver tones and others from the four dark ones; the
            // index is also part of the material key.
            int hairIndex = serial % (senior ? Silver.Length : Hair.Length);
            Color haircolor = senior ? Silver[hairIndex] : Hair[hairIndex];
            string hairKey = (senior ? "GuestSilverHair" : "GuestDarkHair") + hairIndex;
            var hairMat = InnArt.Mat(hairKey, haircolor);
            var hairTransform = root.Find("髪");
            hairTransform.GetComponent<Renderer>().sharedMaterial = hairMat;
            // Local helper that adds an extra hair piece under root using the hair material key
            // and colour chosen above.
            void Part(Vector3 at, Vector3 size, PrimitiveType type = PrimitiveType.Sphere) =>
                InnArt.Part(root, "髪", type, at, size, hairKey, haircolor);
            root.Find("頭").localScale = young ? new Vector3(.315f,.33f,.305f) : senior ? new Vector3(.290f,.31f,.290f) : new Vector3(.290f,.32f,.290f);
            if (female)
            {
                if (young)
                {
                    hairTransform.localScale = new Vector3(.340f,.220f,.320f);
                    InnPersonArt.Part(root, "髪", InnPersonArt.Bob, new Vector3(0,1.005f,-.074f), new Vector3(.313f,.250f,.192f), hairKey, haircolor);
                }
                else
                {
                    hairTransform.localScale = new Vector3(.320f,.215f,.305f);
                    float height = senior ? 1.130f : 1.035f;
                    // The bun sits .043 behind the cord point at the same height, and seniors and
                    // even serials get the rounder shape.
                    Part(new Vector3(.016f,height,-.148f) + new Vector3(0,0,-.043f), senior || serial % 2 == 0 ? new Vector3(.160f,.150f,.140f) : new Vector3(.120f,.190f,.120f));
                    InnPersonArt.Part(root, "髪", InnPersonArt.Belt, new Vector3(.016f,height,-.148f), new Vector3(.095f,.063f,.095f), "GuestHairCord", new Color(.57f,.29f,.26f));
                }
            }
            else if (senior)
            {
                hairTransform.localPosition = new Vector3(0, 1.108f, -.023f);
                hairTransform.localScale = new Vector3(.305f,.164f,.284f);
            }
            else
            {
                hairTransform.localScale = young ? new Vector3(.330f,.225f,.315f) : new Vector3(.312f,.205f,.299f);
                var bangs = InnPersonArt.Part(root, "髪", InnPersonArt.Bob, new Vector3(.041f,1.095f,.108f), new Vector3(.181f,.064f,.072f), hairKey, haircolor);
                // Serial parity decides which way the bangs tilt.
                bangs.transform.localRotation = Quaternion.Euler(0,12,serial%2==0?-13:13);
            }
            // Seniors always wear glasses; adults get them when serial is a multiple of 4, and
            // young guests never do.
            if (senior || (!young && serial % 4 == 0))
                InnPersonArt.Part(root, "目", InnPersonArt.Glasses, Vector3.zero, Vector3.one, "GuestGlasses", new Color(.27f,.23f,.2f));
            root.localScale = Vector3.one * (young ? .92f : senior ? .96f : 1);
            var visual = model.AddComponent<GuestVisualStyle>();
            visual.stride = young ? 1.06f : senior ? .83f : 1;
            visual.armSwing = young ? 1.08f : senior ? .72f : 1;
            visual.headTilt = senior ? 5 : 0;
        }
    }

    public static class GuestDisplaySampler
    {
        /// <summary>
        /// Solo trips get a key built from fallback, so with distinct fallbacks they never merge;
        /// grouped trips share a key only when night, group, transport, bus flag and arrival node
        /// all match.
        /// </summary>
        public static string PartyKey(TownTrip t, int fallback = 0)
        {
            var g = t.guest;
            if (g == null || g.preferenceVersion <= 0 || g.travelGroupSize <= 1)
                return "solo:" + fallback;
            return $"{t.overnight}:{g.travelGroupId}:{t.transportBuildingId}:{t.byBus}:{t.arrivalNode}";
        }

        public static System.Collections.Generic.List<TownTrip> SelectParties(
            System.Collections.Generic.IEnumerable<TownTrip> source,
            int maximum,
            System.Collections.Generic.HashSet<int> covered = null)
        {
            var candidates = source.Distinct().ToList();
            var result = new System.Collections.Generic.List<TownTrip>();
            if (maximum <= 0 || candidates.Count == 0) return result;
            covered ??= new System.Collections.Generic.HashSet<int>();
            // Each unit is one party, ordered by memberIndex; SelectParties passes the candidate
            // index as fallback so every solo trip forms its own unit.
            var units = candidates.Select((t, i) => (trip: t, key: PartyKey(t, i)))
                .GroupBy(x => x.key).Select(g => g.Select(x => x.trip)
                    .OrderBy(t => t.guest?.memberIndex ?? 0).ToList()).ToList();
            int[] Stops(TownTrip t) => (t.itinerary.Count > 0 ? t.itinerary : t.stops).Distinct().ToArray();
            var byTrip = units.SelectMany(unit => unit.Select(trip => (trip, unit)))
                .ToDictionary(x => x.trip, x => x.unit);
            // Select's picks are tried first, then every candidate in input order; Select gets a
            // copy of covered so its marks don't leak before a unit is really kept.
            foreach (var trip in Select(candidates, Mathf.Min(maximum, candidates.Count), new System.Collections.Generic.HashSet<int>(covered))
                .Concat(candidates))
            {
                if (result.Contains(trip)) continue;
                var unit = byTrip[trip];
                // A party that does not fit in the remaining slots is skipped whole rather than
                // split.
                if (unit.Count > maximum - result.Count) continue;
                result.AddRange(unit);
                foreach (int id in unit.SelectMany(Stops)) covered.Add(id);
                if (result.Count == maximum) break;
            }
            // Only reached when every party is larger than maximum; the smallest party is then cut
            // to maximum members.
            if (result.Count == 0)
                result.AddRange(units.OrderBy(u => u.Count).First().Take(maximum));
            // Repeats the marking so stops from the truncated fallback party are also recorded in
            // covered.
            foreach (int id in result.SelectMany(Stops)) covered.Add(id);
            return result;
        }

        public static System.Collections.Generic.List<TownTrip> Select(
            System.Collections.Generic.IEnumerable<TownTrip> source,
            int maximum,
            System.Collections.Generic.HashSet<int> covered = null)
        {
            // Trips sharing a segment and the same stop list fall into one group and count as one
            // candidate.
            string segmentKey(TownTrip t) => (t.guest?.Segment ?? 0) + ":" + string.Join(",", TripStops(t));
            var visitors = source.ToList();
            var result = new System.Collections.Generic.List<TownTrip>();
            if (maximum <= 0 || visitors.Count == 0) return result;
            covered ??= new System.Collections.Generic.HashSet<int>();
            var groups = visitors.GroupBy(segmentKey).OrderByDescending(g => g.Count())
                .ThenBy(g => g.Key, System.StringComparer.Ordinal).ToArray();
            var candidates = groups.Select(g => (trip: g.First(), stops: TripStops(g.First()), key: g.Key)).ToArray();
            // Counts how many visitors reach each stop; rarer stops score higher in the tie-break
            // below.
            var frequencies = visitors.SelectMany(TripStops).GroupBy(id => id)
                .ToDictionary(g => g.Key, g => g.Count());
            int uniqueCount = visitors.Distinct().Count();
            var segments = new System.Collections.Generic.HashSet<int>();
            // About two thirds of the slots go to coverage picks, e.g. maximum 6 gives 4 and
            // maximum 1 gives 1.
            int divergence = Mathf.Max(1, maximum * 2 / 3);
            for (int pick = 0; pick < divergence; pick++)
            {
                // Ranks by uncovered stop count, then rarity weight, then an unseen segment, then
                // group key for a stable order.
                var chosen = candidates.Where(c => !result.Contains(c.trip) && c.stops.Any(id => !covered.Contains(id)))
                    .OrderByDescending(c => c.stops.Count(id => !covered.Contains(id)))
                    .ThenByDescending(c => c.stops.Where(id => !covered.Contains(id)).Sum(id => 1d / frequencies[id]))
                    .ThenByDescending(c => !segments.Contains(c.trip.guest?.Segment ?? 0))
                    .ThenBy(c => c.key, System.StringComparer.Ordinal).FirstOrDefault();
                // A default tuple has a null trip, meaning no candidate adds any uncovered stop.
                if (chosen.trip == null) break;
                result.Add(chosen.trip);
                foreach (int id in chosen.stops) covered.Add(id);
                segments.Add(chosen.trip.guest?.Segment ?? 0);
            }
            // All visitors, largest groups first, so even sampling below favours common trip
            // patterns.
            var representatives = groups.SelectMany(g => g).ToList();
            int remaining = maximum - result.Count;
            for (int i = 0; i < remaining; i++)
            {
                // Samples slot midpoints, e.g. 10 representatives and 2 remaining slots give
                // indices 2 and 7.
                int index = Mathf.Min(representatives.Count - 1, (int)((i + .5f) * representatives.Count / remaining));
                var representative = representatives[index];
                // Duplicates are only avoided when there are at least maximum distinct visitors;
                // otherwise a trip may repeat to fill every slot.
                if (uniqueCount >= maximum && result.Contains(representative))
                    representative = representatives.Skip(index).Concat(representatives.Take(index))
                        .First(t => !result.Contains(t));
                result.Add(representative);
                foreach (int id in TripStops(representative)) covered.Add(id);
            }
            return result;
        }
        /// <summary>
        /// Uses the itinerary when it has entries and the raw stop list otherwise, with repeated
        /// stop ids removed.
        /// </summary>
        internal static int[] TripStops(TownTrip trip) =>
            (trip.itinerary.Count > 0 ? trip.itinerary : trip.stops).Distinct().ToArray();
    }
}
