/*
 * Builds travel parties and the traits of their guests, then scores rooms and town facilities for
 * those guests. For overnight bookings, PrepareBooking sets the party kind and group interest, and
 * BookingProfiles then reads them, so PrepareBooking must run first. DayProfiles splits a
 * day-visitor count into parties itself. Both paths hand each member to Configure, which sets age,
 * personal interest, walking, price and quiet traits. Wants, Preference, RoomPreference and
 * CapacityFit read those fields later. Per-party-kind cohort rows are labelled by CommonPurpose
 * and PopularServices, and ValidateReport checks that a loaded report's tallies agree with each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace DralaRo
{
    public static class GuestPreferenceRules
    {
        /// <summary>
        /// A save counts as using these rules only when its guestPreferenceVersion is exactly 1. A
        /// null save and any other version both give false.
        /// </summary>
        public static bool Active(
            StudySave s) =>
            s != null &&
            s.guestPreferenceVersion == 1;

        /// <summary>
        /// Every random choice in this class passes through here. Each call site gives its own
        /// constant as the salt argument, so two decisions about the same id and month do not share
        /// one draw. The results are compared with cutoffs measured against count.
        /// </summary>
        static int Draw(
            int id,
            int month,
            int salt,
            int count) =>
            GuestSegments.Draw(
                id,
                month,
                salt,
                count);

        /// <summary>
        /// The three explicit PartyTarget values map one to one. Every other target is split by
        /// head count: one person gives Solo and any other count gives Pair.
        /// </summary>
        public static TravelPartyKind Kind(
            PartyTarget party,
            int people) =>
            party switch
            {
                PartyTarget.Family =>
                    TravelPartyKind.Family,
                PartyTarget.Friends =>
                    TravelPartyKind.Friends,
                PartyTarget.Group =>
                    TravelPartyKind.Group,
                _ =>
                    people == 1
                        ? TravelPartyKind.Solo
                        : TravelPartyKind.Pair
            };

        /// <summary>
        /// Folds the finer interest into the older three-way purpose. Food and Shopping both become
        /// Food, Play stays Play, and Bath, Quiet, Walking, Work and any other interest fall to
        /// Quiet.
        /// </summary>
        public static GuestPurpose LegacyPurpose(
            TravelInterest interest) =>
            interest switch
            {
                TravelInterest.Play =>
                    GuestPurpose.Play,
                TravelInterest.Food or
                TravelInterest.Shopping =>
                    GuestPurpose.Food,
                _ =>
                    GuestPurpose.Quiet
            };

        /// <summary>
        /// Picks an interest in two stages. First an optional Work roll, then a weighted draw over
        /// six slots whose index is cast straight to TravelInterest. target doubles-plus one slot,
        /// and workAvailable enables the Work roll.
        /// </summary>
        public static TravelInterest Interest(
            GuestAge age,
            TravelPartyKind party,
            int id,
            int month,
            ServicePurposeTarget target =
                ServicePurposeTarget.Any,
            bool workAvailable =
                false)
        {
            // Work cutoff out of 100: 0 for families, 26 for adult groups, 18 for other adult
            // parties and 5 for non-adults. Because families get 0, they can never roll Work, even
            // when the target is Work.
            int workWeight =
                party ==
                    TravelPartyKind.Family
                    ? 0
                    : age ==
                        GuestAge.Adult
                        ? party ==
                            TravelPartyKind.Group
                            ? 26
                            : 18
                        : 5;
            // When the target is Work, the cutoff is tripled but capped at 85. For example, an
            // adult group goes from 26 to 78, and a non-adult from 5 to 15.
            if (workAvailable &&
                Draw(
                    id,
                    month,
                    717,
                    100) <
                (target ==
                    ServicePurposeTarget.Work
                    ? Math.Min(85, workWeight * 3)
                    : workWeight))
            {
                return TravelInterest.Work;
            }
            // Each slot's weight is its age weight times its party weight. For the first age row
            // and first party row this gives 14, 22, 24, 12.5, 15.6, 17, which sum to 105.1.
            var w =
                AgeWeights[(int)age]
                    .Select((v, i) =>
                        v *
                        PartyWeights[
                            (int)party][i])
                    .ToArray();
            // Translates the service target into the slot it boosts. Any and Work give -1, which
            // leaves all weights as they are.
            int targetIndex =
                target switch
                {
                    ServicePurposeTarget.HotSpring => 0,
                    ServicePurposeTarget.Food => 1,
                    ServicePurposeTarget.Play => 2,
                    ServicePurposeTarget.Quiet => 3,
                    ServicePurposeTarget.Walking => 4,
                    _ => -1
                };
            if (targetIndex >= 0)
            {
                // The targeted slot is multiplied by 2.2, not set outright, so the other interests
                // can still be drawn.
                w[targetIndex] *= 2.2f;
            }
            // Scales a draw out of 10000 onto the total weight. With the 105.1 example and a draw
            // of 3000, pick is 31.53.
            float pick =
                Draw(
                    id,
                    month,
                    701,
                    10000) /
                10000f *
                w.Sum();
            for (int i = 0; i < w.Length; i++)
            {
                // Subtracts weights in slot order until pick goes negative. Continuing the
                // example: 31.53 − 14 = 17.53, then 17.53 − 22 = −4.47, so slot 1 is returned.
                pick -= w[i];
                if (pick < 0)
                {
                    return (TravelInterest)i;
                }
            }
            // Reached only when pick never goes negative, for instance through float rounding at
            // the very top of the range.
            return TravelInterest.Shopping;
        }

        /// <summary>
        /// Fills one party member's traits in place. The order matters: age is settled before
        /// personal interest, walk limit, pace, price sensitivity and quiet preference are derived,
        /// because each of these reads p.age. p.variation must already be set by the profile's
        /// creator, since it keys every later draw.
        /// </summary>
        static void Configure(
            GuestProfile p,
            TravelPartyKind kind,
            TravelInterest interest,
            int group,
            int size,
            int index,
            int children,
            int month,
            GuestAge leaderAge)
        {
            // These six assignments are the same for every member. They let other code, such as
            // CapacityFit and Wants, tell a member's party and shared interest apart from their
            // own.
            p.preferenceVersion = 1;
            p.travelGroupId = group;
            p.travelGroupSize = size;
            p.memberIndex = index;
            p.partyKind = kind;
            p.groupInterest = interest;
            p.childrenInParty = children > 0;
            // In a family, the first `children` indices become Young and the rest Adult. For
            // example, a family of 4 with 2 children gives Young, Young, Adult, Adult.
            if (kind == TravelPartyKind.Family)
            {
                p.age =
                    index < children
                        ? GuestAge.Young
                        : GuestAge.Adult;
            }
            else if (
                Draw(
                    group + index,
                    month,
                    702,
                    100) <
                78)
            {
                p.age = leaderAge;
            }
            // Below a cutoff of 38 out of 100, the member draws an interest of their own as if
            // travelling solo. Otherwise they share the group interest. The solo draw uses
            // Interest's defaults, so it never yields Work.
            p.personalInterest =
                Draw(
                    p.variation,
                    month,
                    703,
                    100) <
                38
                    ? Interest(
                        p.age,
                        TravelPartyKind.Solo,
                        p.variation,
                        month)
                    : interest;
            p.purpose =
                LegacyPurpose(
                    p.personalInterest);
            // The base walk limit comes from age, indexed by (int)p.age, times a factor of 0.88
            // plus a draw out of 25 divided by 100. With a base of 34 and a draw of 12, 34 × 1.0
            // rounds to 34.
            p.walkLimit =
                Mathf.RoundToInt(
                    new[] { 42, 34, 18 }
                        [(int)p.age] *
                    (0.88f +
                        Draw(
                            p.variation,
                            month,
                            704,
                            25) /
                        100f));
            // Any party carrying children caps every member's walk limit at 30, not only the
            // children's.
            if (children > 0)
            {
                p.walkLimit =
                    Math.Min(
                        p.walkLimit,
                        30);
            }
            p.walkPace =
                new[] { .9f, 1f, 1.35f }
                    [(int)p.age];
            // The age-based multiplier is scaled by 0.7 plus a draw out of 61 divided by 100. For
            // example, a base of 0.75 with a draw of 30 gives 0.75 × 1.0 = 0.75.
            p.priceSensitivity =
                new[] { 1.4f, .75f, 1.05f }
                    [(int)p.age] *
                (.7f +
                    Draw(
                        p.variation,
                        month,
                        705,
                        61) /
                    100f);
            // Starts at 0.2 and adds amounts for a Senior age, a Quiet or Walking group interest
            // and a Quiet personal interest. Every added amount is non-negative, so the result
            // lies between 0.2 and 0.2 + 0.18 + 0.72 + 0.35 = 1.45, inside the clamp.
            p.quietPreference =
                Mathf.Clamp(
                    .2f +
                    (p.age ==
                        GuestAge.Senior
                        ? .18f
                        : 0) +
                    (interest ==
                        TravelInterest.Quiet
                        ? .72f
                        : interest ==
                            TravelInterest.Walking
                            ? .25f
                            : 0) +
                    (p.personalInterest ==
                            TravelInterest.Quiet
                        ? .35f
                        : 0),
                    .2f,
                    1.5f);
        }

        /// <summary>
        /// Writes the booking's party kind, group interest and legacy purpose. BookingProfiles
        /// reads these later. The interest draw is keyed on bookingId and the save month, and age
        /// stands in for the leader's age.
        /// </summary>
        public static void PrepareBooking(
            StudySave save,
            RoomReservation booking,
            GuestAge age,
            ServicePurposeTarget target =
                ServicePurposeTarget.Any,
            bool workAvailable =
                false)
        {
            booking.preferenceVersion = 1;
            booking.partyKind =
                Kind(
                    booking.party,
                    booking.people);
            booking.groupInterest =
                Interest(
                    age,
                    booking.partyKind,
                    booking.bookingId,
                    save.month,
                    target,
                    workAvailable);
            booking.purpose =
                LegacyPurpose(
                    booking.groupInterest);
        }

        /// <summary>
        /// Creates one profile per booked person, with ids start through start + people − 1. Each
        /// is then configured against the booking's kind and interest, with bookingId used as the
        /// group id. The booking must already have been through PrepareBooking.
        /// </summary>
        public static GuestProfile[] BookingProfiles(
            StudySave save,
            RoomReservation booking,
            float[] mix,
            int start)
        {
            var profiles =
                Enumerable.Range(
                        0,
                        booking.people)
                    .Select(i =>
                        GuestSegments.Create(
                            start + i,
                            save.month,
                            mix))
                    .ToArray();
            // This extra profile is built from bookingId only so that its age can serve as the
            // leader age. It is not returned.
            var leader =
                GuestSegments.Create(
                    booking.bookingId,
                    save.month,
                    mix);
            for (int i = 0; i < profiles.Length; i++)
            {
                Configure(
                    profiles[i],
                    booking.partyKind,
                    booking.groupInterest,
                    booking.bookingId,
                    booking.people,
                    i,
                    booking.children,
                    save.month,
                    leader.age);
            }
            // Pets mark the whole party, so every member gets petInParty.
            if (booking.pets > 0)
            {
                foreach (var p in profiles)
                {
                    p.petInParty = true;
                }
            }
            return profiles;
        }

        /// <summary>
        /// Splits count day visitors into parties until exactly count profiles exist. Each party
        /// gets a kind, a size, an interest and configured members. special 1 and 2 swap the
        /// profile factory and force a Play interest, and bathOnly forces a Bath interest.
        /// </summary>
        public static GuestProfile[] DayProfiles(
            StudySave save,
            int count,
            float[] mix,
            int idBase,
            int special = 0,
            bool bathOnly = false)
        {
            if (count == 0)
            {
                return Array.Empty<GuestProfile>();
            }
            // The connected facilities are looked up once. They only decide whether Work can be
            // rolled and whether dogs can join a party.
            var facilities =
                StudyRules.Connected(save);
            var result =
                new List<GuestProfile>(count);
            int group = 0;
            bool business =
                MoreGuestFacilities.HasBusiness(
                    facilities);
            bool dogs =
                MoreGuestFacilities.HasDogs(
                    facilities);
            while (result.Count < count)
            {
                // Party ids are idBase + 1, idBase + 2 and so on, one per loop pass. Member
                // profile ids are counted separately, from idBase plus the number of profiles
                // already made.
                int id =
                    idBase + ++group;
                int selector =
                    Draw(
                        id,
                        save.month,
                        706,
                        100);
                // Cutoffs out of 100 give bands of 25 Solo, 28 Pair, 19 Family, 19 Friends and 9
                // Group. For example, a selector of 60 falls in the Family band (53 to 71).
                TravelPartyKind kind =
                    selector < 25
                        ? TravelPartyKind.Solo
                        : selector < 53
                            ? TravelPartyKind.Pair
                            : selector < 72
                                ? TravelPartyKind.Family
                                : selector < 91
                                    ? TravelPartyKind.Friends
                                    : TravelPartyKind.Group;
                // Special parties never bring families, so the Family band is treated as Friends.
                if (special > 0 &&
                    kind ==
                        TravelPartyKind.Family)
                {
                    kind =
                        TravelPartyKind.Friends;
                }
                // Desired sizes are 5 plus a draw out of 2 for groups, 3 plus the same draw for
                // families and friends, 2 for pairs and 1 for solo travellers. Both draws use salt
                // 707, so they are the same roll.
                int desired =
                    kind ==
                        TravelPartyKind.Group
                        ? 5 +
                            Draw(
                                id,
                                save.month,
                                707,
                                2)
                        : kind ==
                                TravelPartyKind.Family ||
                            kind ==
                                TravelPartyKind.Friends
                            ? 3 +
                                Draw(
                                    id,
                                    save.month,
                                    707,
                                    2)
                            : kind ==
                                TravelPartyKind.Pair
                                ? 2
                                : 1;
                // Clips the party to the visitors still unassigned. With count 7 and a first party
                // of 6, the next party gets size 1, whatever kind it rolled.
                int size =
                    Math.Min(
                        desired,
                        count - result.Count);
                // A Group clipped below 5 becomes Friends before the next check. A Friends party
                // clipped below 3 is then reduced further.
                if (kind ==
                        TravelPartyKind.Group &&
                    size < 5)
                {
                    kind =
                        TravelPartyKind.Friends;
                }
                // Multi-person kinds that end up with 1 or 2 members become Solo or Pair. So a
                // Family always has at least 3 members and at least 1 child below.
                if (size < 3 &&
                    (kind ==
                        TravelPartyKind.Family ||
                        kind ==
                            TravelPartyKind.Friends ||
                        kind ==
                            TravelPartyKind.Group))
                {
                    kind =
                        size == 1
                            ? TravelPartyKind.Solo
                            : TravelPartyKind.Pair;
                }
                // Every family has exactly two adults. For example, a size of 4 gives 2 children.
                int children =
                    kind ==
                        TravelPartyKind.Family
                        ? size - 2
                        : 0;
                // Index 0 is created first and its age is read before Configure runs, so it acts
                // as the leader for both the interest draw and the leader age.
                var profiles =
                    Enumerable.Range(0, size)
                        .Select(i =>
                            special == 1
                                ? GuestSegments.CreateRaceVisitor(
                                    idBase +
                                        result.Count +
                                        i,
                                    save.month)
                                : special == 2
                                    ? GuestSegments.CreateHorseGameFan(
                                        idBase +
                                            result.Count +
                                            i,
                                        save.month)
                                    : GuestSegments.Create(
                                        idBase +
                                            result.Count +
                                            i,
                                        save.month,
                                        mix))
                        .ToArray();
                // bathOnly wins over special, and special wins over the drawn interest. Work is
                // only possible when a business facility is connected.
                TravelInterest interest =
                    bathOnly
                        ? TravelInterest.Bath
                        : special > 0
                            ? TravelInterest.Play
                            : Interest(
                                profiles[0].age,
                                kind,
                                id,
                                save.month,
                                workAvailable:
                                    business);
                for (int i = 0; i < size; i++)
                {
                    Configure(
                        profiles[i],
                        kind,
                        interest,
                        id,
                        size,
                        i,
                        children,
                        save.month,
                        profiles[0].age);
                    // Race visitors are overridden after Configure. Walk limit, pace and price
                    // sensitivity therefore keep the values Configure derived from the age the
                    // profile had then.
                    if (special == 1)
                    {
                        profiles[i].age =
                            GuestAge.Adult;
                        profiles[i].gender =
                            GuestGender.Male;
                        profiles[i].quietPreference =
                            .25f;
                    }
                    // The draw is keyed on the party id, so all members of a party share one pet
                    // outcome. A cutoff of 9 out of 100 applies only when dogs are allowed and the
                    // party is not special.
                    profiles[i].petInParty =
                        dogs &&
                        special == 0 &&
                        Draw(
                            id,
                            save.month,
                            718,
                            100) <
                            9;
                    result.Add(
                        profiles[i]);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Starts at 1 and adds independent bonuses. For example, a Senior solo traveller in a
        /// SingleRoom scores 1 + 0.3 + 0.25 = 1.55, and adding a Quiet interest in a detached room
        /// would add 0.55.
        /// </summary>
        public static float RoomPreference(
            TravelPartyKind party,
            TravelInterest interest,
            GuestAge age,
            BuildingKind kind)
        {
            float score = 1;
            if (interest ==
                    TravelInterest.Bath &&
                GuestRoomRules
                        .PrivateBathShare(
                            kind) >
                    0)
            {
                score += .65f;
            }
            if (interest ==
                    TravelInterest.Quiet &&
                GuestRoomRules
                    .IsDetached(kind))
            {
                score += .55f;
            }
            if (party ==
                    TravelPartyKind.Solo &&
                kind ==
                    BuildingKind.SingleRoom)
            {
                score += .3f;
            }
            if (party ==
                    TravelPartyKind.Friends &&
                kind ==
                    BuildingKind
                        .JapaneseWesternRoom)
            {
                score += .35f;
            }
            if (party ==
                    TravelPartyKind.Family &&
                kind ==
                    BuildingKind.FamilyRoom)
            {
                score += .25f;
            }
            if (age ==
                    GuestAge.Senior &&
                (kind ==
                    BuildingKind.SingleRoom ||
                    kind ==
                        BuildingKind
                            .JapaneseWesternRoom))
            {
                score += .25f;
            }
            return score;
        }

        /// <summary>
        /// Gives three distinct building kinds in priority order for each interest. Shopping, and
        /// any interest not listed, use the fallback set.
        /// </summary>
        static BuildingKind[] Goals(
            TravelInterest interest) =>
            interest switch
            {
                TravelInterest.Work =>
                    new[]
                    {
                        BuildingKind.ViewDeck,
                        BuildingKind
                            .ShootingGallery,
                        BuildingKind.TeaHouse
                    },
                TravelInterest.Bath =>
                    new[]
                    {
                        BuildingKind.PublicBath,
                        BuildingKind.Footbath,
                        BuildingKind.TeaHouse
                    },
                TravelInterest.Food =>
                    new[]
                    {
                        BuildingKind.TeaHouse,
                        BuildingKind.Souvenir,
                        BuildingKind.PublicBath
                    },
                TravelInterest.Play =>
                    new[]
                    {
                        BuildingKind
                            .ShootingGallery,
                        BuildingKind.TeaHouse,
                        BuildingKind.Souvenir
                    },
                TravelInterest.Quiet =>
                    new[]
                    {
                        BuildingKind.PublicBath,
                        BuildingKind.ViewDeck,
                        BuildingKind.TeaHouse
                    },
                TravelInterest.Walking =>
                    new[]
                    {
                        BuildingKind.ViewDeck,
                        BuildingKind.TeaHouse,
                        BuildingKind.Souvenir
                    },
                _ =>
                    new[]
                    {
                        BuildingKind.Souvenir,
                        BuildingKind.TeaHouse,
                        BuildingKind
                            .ShootingGallery
                    }
            };

        /// <summary>
        /// Returns exactly three distinct goal kinds. The first two come from the group goals. The
        /// third is the personal top goal below a cutoff of 40 out of 100, and the group's third
        /// otherwise. Duplicates are backfilled from the group goals and then the personal goals.
        /// </summary>
        public static BuildingKind[] Wants(
            GuestProfile p,
            int month)
        {
            var g = Goals(p.groupInterest);
            var a =
                Goals(p.personalInterest);
            // Work groups swap to a leisure ordering. The pet check below runs after it, so pets
            // override this as well.
            if (p.groupInterest ==
                    TravelInterest.Work &&
                p.partyKind ==
                    TravelPartyKind.Group)
            {
                g = new[]
                {
                    BuildingKind
                        .ShootingGallery,
                    BuildingKind.TeaHouse,
                    BuildingKind.ViewDeck
                };
            }
            if (p.petInParty)
            {
                g = new[]
                {
                    BuildingKind
                        .ShootingGallery,
                    BuildingKind.TeaHouse,
                    BuildingKind.Souvenir
                };
            }
            var result =
                new List<BuildingKind>
                {
                    g[0],
                    g[1],
                    Draw(
                        p.variation,
                        month,
                        708,
                        100) <
                    40
                        ? a[0]
                        : g[2]
                };
            // Backfill is needed when the third slot repeats one of the first two. For example,
            // with Food group goals and a TeaHouse personal goal, the list is TeaHouse, Souvenir,
            // TeaHouse, so PublicBath is appended.
            foreach (var candidate in
                g.Concat(a))
            {
                if (result
                        .Distinct()
                        .Count() <
                        3 &&
                    !result.Contains(
                        candidate))
                {
                    result.Add(candidate);
                }
            }
            // Every goal set above holds three distinct kinds, so three distinct kinds always
            // remain after Distinct.
            return result
                .Distinct()
                .Take(3)
                .ToArray();
        }

        /// <summary>
        /// Five labels indexed by (int)TravelPartyKind, in the order given by the comment on
        /// PartyWeights.
        /// </summary>
        public static readonly string[]
            PartyNames = {
                "一人旅",
                "二人旅",
                "子連れ家族",
                "友人グループ",
                "団体旅行"
            };
        /// <summary>
        /// Seven interest labels. CommonPurpose indexes them by the position of the largest count
        /// in a cohort's interests.
        /// </summary>
        public static readonly string[]
            InterestNames = {
                "温泉",
                "料理",
                "遊び",
                "静養",
                "街歩き",
                "買物",
                "仕事・研修"
            };
        /// <summary>
        /// Five labels, the same count as the codes 0 to 4 returned by Service.
        /// </summary>
        public static readonly string[]
            ServiceNames = {
                "入浴",
                "飲食",
                "遊び",
                "買物",
                "散策・休憩"
            };

        /// <summary>
        /// Rows are indexed by (int)GuestAge, and columns by the six interest slots cast in
        /// Interest.
        /// </summary>
        static readonly float[][]
            AgeWeights = {
                new[]
                {
                    14f,22f,24,10,13,17
                },
                new[]
                {
                    22f,26,13,14,12,13
                },
                new[]
                {
                    28f,20,10,20,14,8
                }
            };
        // 一人,二人,家族,友人,団体
        static readonly float[][]
            PartyWeights = {
                new[]
                {
                    1f,1,1,1.25f,1.2f,1
                },
                new[]
                {
                    1.35f,1.25f,.8f,
                    1.2f,1.1f,1
                },
                new[]
                {
                    1.2f,1.05f,1.4f,
                    .8f,1,1
                },
                new[]
                {
                    .9f,1.1f,1.6f,
                    .65f,1.1f,1.35f
                },
                new[]
                {
                    1f,1.6f,1.1f,
                    .65f,.8f,1
                }
            };

        /// <summary>
        /// Maps a building to a service code through its catalogue group. PublicBath-group kinds
        /// and Footbath give 0, TeaHouse 1, ShootingGallery 2 and Souvenir 3. Kinds with no offer
        /// (a null group) and every other group give 4.
        /// </summary>
        public static int Service(
            BuildingKind kind)
        {
            var group =
                FacilityCatalogue
                    .Offer(kind)?
                    .group;
            return group ==
                    BuildingKind.PublicBath ||
                kind ==
                    BuildingKind.Footbath
                    ? 0
                    : group ==
                        BuildingKind.TeaHouse
                        ? 1
                        : group ==
                            BuildingKind
                                .ShootingGallery
                            ? 2
                            : group ==
                                BuildingKind.Souvenir
                                ? 3
                                : 4;
        }

        /// <summary>
        /// Gives a multiplier of 1 or more for how well a building suits an interest. A matching
        /// service code gets 1.4 to 1.7. Work instead matches two specific kinds at 2, and anything
        /// else gets 1.
        /// </summary>
        static float InterestWeight(
            TravelInterest interest,
            BuildingKind kind)
        {
            int service =
                Service(kind);
            return interest switch
            {
                TravelInterest.Work =>
                    kind ==
                            BuildingKind
                                .ConferenceRoom ||
                        kind ==
                            BuildingKind
                                .WorkLounge
                        ? 2
                        : 1,
                TravelInterest.Bath =>
                    service == 0
                        ? 1.65f
                        : 1,
                TravelInterest.Food =>
                    service == 1
                        ? 1.6f
                        : 1,
                TravelInterest.Play =>
                    service == 2
                        ? 1.6f
                        : 1,
                TravelInterest.Quiet =>
                    service is 0 or 4
                        ? 1.4f
                        : 1,
                TravelInterest.Walking =>
                    service == 4
                        ? 1.7f
                        : 1,
                TravelInterest.Shopping =>
                    service == 3
                        ? 1.6f
                        : 1,
                _ =>
                    1
            };
        }

        public static float Preference(
            GuestProfile p,
            BuildingKind kind)
        {
            // Starts from age affinity squeezed into 0.55 to 1.0, given that Affinity returns 0 to
            // 1.
            float v =
                .55f +
                .45f *
                    GuestSegments.Affinity(
                        kind,
                        p.age);
            // The group interest weight applies in full, while the personal one is damped to 0.55
            // + 0.45w. For example, a Food group and a Food personal interest at a TeaHouse-group
            // kind give 1.6 × 1.27 = 2.032.
            v *=
                InterestWeight(
                    p.groupInterest,
                    kind) *
                (.55f +
                    .45f *
                        InterestWeight(
                            p.personalInterest,
                            kind));
            // Party kind and gender multipliers stack on top. For example, an adult Group at an
            // Izakaya gets 1.6, times 1.05 more if the guest is male.
            if (p.partyKind ==
                TravelPartyKind.Family)
            {
                if (kind ==
                        BuildingKind
                            .PrivateBathhouse ||
                    kind ==
                        BuildingKind
                            .DinosaurMuseum)
                {
                    v *= 1.65f;
                }
                if (kind ==
                        BuildingKind
                            .ManjuShop ||
                    kind ==
                        BuildingKind
                            .MangaLibrary)
                {
                    v *= 1.25f;
                }
                if (kind ==
                        BuildingKind
                            .Racecourse ||
                    kind ==
                        BuildingKind
                            .Izakaya)
                {
                    v *= .55f;
                }
            }
            if (p.partyKind ==
                    TravelPartyKind.Pair &&
                (kind ==
                        BuildingKind
                            .PrivateBathhouse ||
                    kind ==
                        BuildingKind
                            .CoffeeShop ||
                    kind ==
                        BuildingKind
                            .YukataRental))
            {
                v *= 1.4f;
            }
            if (p.partyKind ==
                    TravelPartyKind.Friends &&
                (kind ==
                        BuildingKind
                            .ShootingGallery ||
                    kind ==
                        BuildingKind
                            .SmartballHall ||
                    kind ==
                        BuildingKind.ManjuShop ||
                    kind ==
                        BuildingKind
                            .YukataRental))
            {
                v *= 1.4f;
            }
            if (p.partyKind ==
                    TravelPartyKind.Group &&
                p.age ==
                    GuestAge.Adult &&
                (kind ==
                        BuildingKind.Izakaya ||
                    kind ==
                        BuildingKind
                            .SteamRestaurant))
            {
                v *= 1.6f;
            }
            if (p.gender ==
                    GuestGender.Female &&
                (kind ==
                        BuildingKind
                            .YukataRental ||
                    kind ==
                        BuildingKind
                            .CraftShop))
            {
                v *= 1.07f;
            }
            if (p.gender ==
                    GuestGender.Male &&
                kind ==
                    BuildingKind.Izakaya)
            {
                v *= 1.05f;
            }
            // The external preference multipliers are applied last, before the noise factor.
            v *=
                GuestFacilities
                    .Preference(
                        p,
                        kind) *
                InnExpansion.Preference(
                    p,
                    kind);
            // Noise is 0.68 plus a draw out of 65 divided by 100. It passes month 0, so one guest
            // variation keeps the same factor for a kind across months. The result is floored at
            // 0.15, so no facility is ever scored as worthless.
            return Mathf.Max(
                .15f,
                v *
                    (.68f +
                        Draw(
                            p.variation,
                            0,
                            (int)kind + 709,
                            65) /
                        100f));
        }

        /// <summary>
        /// Gives the share of the party that still fits. For a party of 4 with 2 places left the
        /// result is 0.5, and with 0 places left it is 0. Profiles not on version 1 always fit, and
        /// Math.Max stops a group size of 0 from dividing by zero.
        /// </summary>
        public static float CapacityFit(
            GuestProfile p,
            int remaining) =>
            p.preferenceVersion != 1
                ? 1
                : Mathf.Clamp01(
                    remaining /
                        (float)Math.Max(
                            1,
                            p.travelGroupSize));

        /// <summary>
        /// Creates one blank cohort per party kind 0 to 4, which is the shape ValidateReport
        /// requires.
        /// </summary>
        public static TownGroupCohort[]
            EmptyGroups() =>
            Enumerable
                .Range(0, 5)
                .Select(i =>
                    new TownGroupCohort
                    {
                        kind =
                            (TravelPartyKind)i
                    })
                .ToArray();

        /// <summary>
        /// Empty cohorts show a dash. Otherwise the label of the most counted interest is shown,
        /// and Array.IndexOf resolves ties to the lowest index.
        /// </summary>
        public static string CommonPurpose(
            TownGroupCohort row) =>
            row.groups == 0
                ? "―"
                : InterestNames[
                    Array.IndexOf(
                        row.interests,
                        row.interests.Max())];

        /// <summary>
        /// Lists the two most visited facilities, with ties broken by kind order. Each entry is
        /// shown as a name followed by its count.
        /// </summary>
        public static string PopularServices(
            TownGroupCohort row) =>
            row.visits == 0
                ? "施設利用なし"
                : string.Join(
                    "・",
                    row.facilities
                        .OrderByDescending(
                            f =>
                                f.visits)
                        .ThenBy(f =>
                            f.kind)
                        .Take(2)
                        .Select(f =>
                            StudyRules.Def(
                                    f.kind)
                                .name +
                            " " +
                            f.visits +
                            "回"));

        /// <summary>
        /// Shared by every check in ValidateReport, so any inconsistency raises the same error.
        /// </summary>
        internal static InvalidDataException
            Bad() =>
            new InvalidDataException(
                "保存内の旅行グループ別の" +
                "利用記録が不正です。");

        /// <summary>
        /// Checks that a loaded report's per-party-kind tallies are well formed and sum to the
        /// report's own totals. Any violation throws the shared InvalidDataException.
        /// </summary>
        public static void ValidateReport(
            TownReport report)
        {
            // A missing report or version 0 is accepted without checks, as a report with no group
            // breakdown.
            if (report == null ||
                report.preferenceVersion ==
                    0)
            {
                return;
            }
            // Exactly five non-null cohorts with five distinct kinds are required, matching
            // EmptyGroups.
            if (report
                    .preferenceVersion !=
                    1 ||
                report.groups == null ||
                report.groups.Length != 5 ||
                report.groups.Any(g =>
                    g == null) ||
                report.groups
                    .Select(g => g.kind)
                    .Distinct()
                    .Count() != 5)
            {
                throw Bad();
            }
            // Per cohort, every count must be non-negative, and overnight plus day must equal
            // visitors. Visits must equal the sum of facility visits and also the sum of service
            // counts, and groups must equal the sum of interest counts. Interests may hold 6 or 7
            // entries.
            foreach (var g in report.groups)
            {
                if (!Enum.IsDefined(
                        typeof(
                            TravelPartyKind),
                        g.kind) ||
                    new[]
                    {
                        g.groups,g.visitors,
                        g.overnight,g.day,
                        g.visits,g.buyers,
                        g.lostBudget,
                        g.lostTime,
                        g.lostCapacity,
                        g.lostNoise
                    }.Any(n => n < 0) ||
                    g.groups >
                        g.visitors ||
                    (g.visitors > 0 &&
                        g.groups == 0) ||
                    g.overnight + g.day !=
                        g.visitors ||
                    g.buyers > g.visitors ||
                    g.spent < 0 ||
                    g.spent >
                        1000000000000L ||
                    g.services == null ||
                    g.services.Length != 5 ||
                    g.interests == null ||
                    (g.interests.Length !=
                            6 &&
                        g.interests.Length !=
                            7) ||
                    g.services.Any(v =>
                        v < 0) ||
                    g.interests.Any(v =>
                        v < 0) ||
                    g.facilities == null ||
                    g.facilities.Count >
                        StudyRules.Definitions
                            .Length ||
                    g.facilities.Any(f =>
                        f == null ||
                        !Enum.IsDefined(
                            typeof(
                                BuildingKind),
                            f.kind) ||
                        !TownEconomy
                            .IsTownFacility(
                                f
                                    .kind) ||
                        f.visits <= 0 ||
                        f.spent < 0 ||
                        f.spent >
                            1000000000000L) ||
                    g.facilities.Select(f =>
                        f.kind).Distinct()
                        .Count() !=
                        g.facilities.Count ||
                    g.facilities.Sum(f =>
                        (long)f.visits) !=
                        g.visits ||
                    g.facilities.Sum(f =>
                        (decimal)f.spent) !=
                        g.spent ||
                    g.services.Sum(v =>
                        (long)v) !=
                        g.visits ||
                    g.interests.Sum(v =>
                        (long)v) !=
                        g.groups)
                {
                    throw Bad();
                }
            }
            // Cohort sums must match the report fields. Since each cohort's overnight plus day
            // already equals its visitors, matching the overnight total and the combined total
            // also fixes the day total.
            if (report.groups.Sum(g =>
                    (long)g.visitors) !=
                    (long)report
                        .overnightVisitors +
                 (long)report
                    .dayVisitors ||
                (report.groups.Sum(g =>
                        (long)g.overnight) !=
                    report
                        .overnightVisitors ||
                report.groups.Sum(g =>
                        (long)g.visits) !=
                    report.totalVisits ||
                report.groups.Sum(g =>
                    (decimal)g.spent) !=
                    report.revenue ||
                report.groups.Sum(g =>
                    (long)g.buyers) !=
                    report.buyers ||
                report.groups.Sum(g =>
                    (long)g.lostBudget) !=
                    report.lostBudget ||
                report.groups.Sum(g =>
                    (long)g.lostTime) !=
                    report.lostTime ||
                report.groups.Sum(g =>
                    (long)g.lostCapacity) !=
                    report.lostCapacity ||
                report.groups.Sum(g =>
                    (long)g.lostNoise) !=
                    report.lostNoise))
            {
                throw Bad();
            }
        }
    }
}
