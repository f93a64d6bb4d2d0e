/*
 * Runs one inn day as a fixed-step simulation in which guests walk between check-in, their room,
 * shared facilities and the exit, then turns the outcome into a DayReport. The constructor copies
 * the plan and creates staggered guests. Tick slices time for Step, which moves guests along
 * queued waypoints, holds them for limited service slots and counts down phase timers. SetPhase
 * and Advance chain the phases, and Finish scores every guest once and totals the money. Apply
 * then commits a report to a save, at most once per day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MountainInn
{
    public sealed class InnSimulation
    {
        public readonly List<Guest> guests = new List<Guest>();
        public readonly InnSave plan;
        public float elapsed;
        public bool finished;
        public DayReport result;
        public static Vector3 Entrance => new Vector3(-11.5f, 0.25f, 0);
        private static readonly string[] GuestNames = { "佐藤", "田中", "高橋", "伊藤", "小林", "渡辺", "山本", "中村", "森", "石井",
            "清水", "橋本", "山田", "岡田", "藤田", "松本", "井上", "前田", "池田", "斎藤" };

        public InnSimulation(InnSave s)
        {
            // The JSON round trip builds a separate InnSave, so later edits to s do not change the
            // running day.
            plan = JsonUtility.FromJson<InnSave>(JsonUtility.ToJson(s));
            // For example, capacity 8 and demand 0.6 give 4.8, which rounds to 5 guests; the
            // result is clamped to 0..capacity.
            var n = Mathf.Clamp(Mathf.RoundToInt(InnRules.Capacity(s) * InnRules.Demand(s)), 0, InnRules.Capacity(s));
            // Guest i takes rooms[i / 2], so two guests share each room; n must not exceed twice
            // the number of room plots.
            var rooms = Enumerable.Range(0, 10).Where(i => s.plots[i] == Facility.Room).ToList();
            for (int i = 0; i < n; i++)
            {
                // Preference cycles 0..2, shifted by day. Spawn times are 1.7 s apart, so guest 3
                // appears at 5.1 s.
                guests.Add(new Guest
                {
                    id = i,
                    room = rooms[i / 2],
                    preference = (i + s.day) % 3,
                    name = GuestNames[(i + s.day * 3) % GuestNames.Length] + "様",
                    phase = GuestPhase.Arriving,
                    position = Entrance,
                    spawn = i * 1.7f
                });
            }
            // With no guests, Step would never reach its finish test through an active guest, so
            // the report is built at once.
            if (n == 0) Finish();
        }

        public void Tick(float dt)
        {
            if (finished || dt <= 0) return;
            // Sub-steps are at most 0.04 s long; dt 0.1 gives 3 steps of about 0.033 s each.
            var steps = Mathf.CeilToInt(dt / .04f);
            var part = dt / steps;
            for (int i = 0; i < steps && !finished; i++) Step(part);
        }

        void Step(float dt)
        {
            elapsed += dt;
            foreach (var g in guests)
            {
                if (g.Done) continue;
                if (!g.active)
                {
                    // An inactive guest waits for its spawn time, then enters CheckIn, which
                    // queues the walk to the desk.
                    if (elapsed < g.spawn) continue;
                    g.active = true;
                    SetPhase(g, GuestPhase.CheckIn);
                }
                g.moving = 0;
                // While waypoints remain, the guest only moves, at 2.7 units/s. moving holds the
                // squared speed, and a waypoint is dropped within 0.025.
                if (g.path.Count > 0)
                {
                    var prev = g.position;
                    g.position = Vector3.MoveTowards(g.position, g.path.Peek(), 2.7f * dt);
                    g.moving = (g.position - prev).sqrMagnitude / Mathf.Max(.0001f, dt * dt);
                    if (Vector3.Distance(g.position, g.path.Peek()) < .025f) g.path.Dequeue();
                    continue;
                }
                // Service slots per target are plan.front at check-in, 4 at dining and 2 at a
                // bath, counted among other guests already served in the same phase and target.
                if ((g.phase == GuestPhase.CheckIn || g.phase == GuestPhase.Dining || g.phase == GuestPhase.Bath) && !g.serving)
                {
                    var capacity = g.phase == GuestPhase.CheckIn ? plan.front :
                        g.phase == GuestPhase.Dining ? 4 : 2;
                    var busy = guests.Count(v => v != g && v.active && !v.Done
                        && v.phase == g.phase && v.target == g.target && v.serving);
                    if (busy >= capacity) { g.wait += dt; continue; }
                    // Takes the lowest seat index that no served guest holds; the seat picks the
                    // standing offset below.
                    g.seat = Enumerable.Range(0, capacity).First(n =>
                        !guests.Any(v => v != g && v.active && !v.Done && v.phase == g.phase
                        && v.target == g.target && v.serving && v.seat == n));
                    g.serving = true;
                    // Waits are recorded when service starts. With front 3 check-in takes 3.6/1.4
                    // ≈ 2.57 s, and meal 1 with cooks 2 dines for 12/1.65 ≈ 7.27 s.
                    if (g.phase == GuestPhase.CheckIn) { g.checkWait = g.wait; g.timer = 3.6f / (1 + (plan.front - 1) * .2f); }
                    if (g.phase == GuestPhase.Dining) { g.dinnerWait = g.wait; g.timer = (10 + plan.meal * 2) / (1 + (plan.cooks - 1) * .65f); }
                    if (g.phase == GuestPhase.Bath) { g.bathWait = g.wait; g.timer = 10; }
                    // Check-in has target -1, so the guest stays where the CheckIn walk ended.
                    if (g.target >= 0)
                    {
                        var spot = InnRules.Position(g.target);
                        spot.y = .25f;
                        if (g.phase == GuestPhase.Dining)
                        {
                            // Even seats sit left and odd seats right. The guest first stops in
                            // front of the table on the corridor side, then seats 0–1 take the
                            // near row and 2–3 the far row.
                            var side = g.seat % 2 == 0 ? -1.12f : 1.12f;
                            var front = spot + new Vector3(side, 0, g.target < 5 ? -1.42f : 1.42f);
                            g.path.Enqueue(front);
                            spot += new Vector3(side, 0, g.seat < 2 ? -.65f : .65f);
                        }
                        else spot += new Vector3(g.seat == 0 ? -.45f : .45f, 0, .27f);
                        g.path.Enqueue(spot);
                    }
                }
                // Room, Rest, Lounge and Leaving timers are set in SetPhase. Leaving keeps 0, so
                // the guest advances as soon as its path empties.
                g.timer -= dt;
                if (g.timer <= 0) Advance(g);
            }
            // After 210 s of simulated time the day ends anyway, and Finish counts unfinished
            // guests as timeouts.
            if (guests.All(g => g.Done) || elapsed > 210) Finish();
        }

        /// <summary>
        /// Cost is the x distance plus the guest's |z| plus 4, plus 7 per other guest at a bath (3
        /// elsewhere); the lowest wins, and -1 means no plot of that kind.
        /// </summary>
        int Choose(Guest g, Facility kind)
        {
            var best = float.MaxValue;
            var pick = -1;
            for (int i = 0; i < 10; i++)
            {
                if (plan.plots[i] != kind) continue;
                var crowd = guests.Count(v => v != g && v.active && !v.Done && v.target == i);
                var cost = Mathf.Abs(InnRules.Position(i).x - g.position.x) + Mathf.Abs(g.position.z) + 4 + crowd * (kind == Facility.Bath ? 7 : 3);
                if (cost < best) { best = cost; pick = i; }
            }
            return pick;
        }

        /// <summary>
        /// Routes in three legs: out to the corridor at z 0, along it to the end's x, then in to
        /// the end.
        /// </summary>
        void Walk(Guest g, Vector3 end)
        {
            end.y = .25f;
            g.path.Enqueue(new Vector3(g.position.x, .25f, 0));
            g.path.Enqueue(new Vector3(end.x, .25f, 0));
            g.path.Enqueue(end);
        }

        void SetPhase(Guest g, GuestPhase phase)
        {
            g.phase = phase;
            g.serving = false;
            g.seat = -1;
            g.wait = 0;
            g.timer = 0;
            if (phase == GuestPhase.CheckIn)
            {
                g.target = -1;
                Walk(g, new Vector3(-9.6f, .25f, ((g.id % 3) - 1) * .32f));
            }
            else if (phase == GuestPhase.Leaving)
            {
                g.target = -1;
                Walk(g, Entrance);
            }
            else
            {
                // Room and Rest go to the guest's own room for 2 s and 4 s.
                if (phase == GuestPhase.Room || phase == GuestPhase.Rest) { g.target = g.room; g.timer = phase == GuestPhase.Rest ? 4 : 2; }
                else
                {
                    g.target = Choose(g, phase == GuestPhase.Bath ? Facility.Bath : phase == GuestPhase.Dining ? Facility.Dining : Facility.Lounge);
                    // When no plot of that kind exists, the phase is skipped at once, and Advance
                    // records it as missed because target is negative.
                    if (g.target < 0) { Advance(g); return; }
                    if (phase == GuestPhase.Lounge) g.timer = 4;
                }
                var p = InnRules.Position(g.target);
                // Plots 0–4 are approached from z −1.1 and plots 5–9 from +1.1; id % 3 spreads
                // guests by −0.3, 0 or +0.3 in x.
                var sign = g.target < 5 ? -1 : 1;
                p.z += sign * 1.1f;
                p.x += ((g.id % 3) - 1) * .3f;
                Walk(g, p);
            }
        }

        /// <summary>
        /// Preference 0 goes Room→Bath→Dining→Lounge, others go Room→Dining→Bath→Lounge, then Rest,
        /// Leaving and Done. Each facility flag is set from whether a target was found.
        /// </summary>
        void Advance(Guest g)
        {
            switch (g.phase)
            {
                case GuestPhase.CheckIn: SetPhase(g, GuestPhase.Room); break;
                case GuestPhase.Room: SetPhase(g, g.preference == 0 ? GuestPhase.Bath : GuestPhase.Dining); break;
                case GuestPhase.Dining: g.food = g.target >= 0; SetPhase(g, g.preference == 0 ? GuestPhase.Lounge : GuestPhase.Bath); break;
                case GuestPhase.Bath: g.bathed = g.target >= 0; SetPhase(g, g.preference == 0 ? GuestPhase.Dining : GuestPhase.Lounge); break;
                case GuestPhase.Lounge: g.relaxed = g.target >= 0; SetPhase(g, GuestPhase.Rest); break;
                case GuestPhase.Rest: SetPhase(g, GuestPhase.Leaving); break;
                case GuestPhase.Leaving: g.phase = GuestPhase.Done; break;
            }
        }

        void Finish()
        {
            if (finished) return;
            finished = true;
            var r = new DayReport
            {
                day = plan.day,
                guests = guests.Count,
                capacity = InnRules.Capacity(plan),
                price = plan.price,
                meal = plan.meal,
                front = plan.front,
                cooks = plan.cooks,
                wages = InnRules.Wages(plan),
                maintenance = InnRules.Maintenance(plan),
                duration = elapsed,
                weather = InnRules.Weather(plan.day)
            };
            foreach (var g in guests)
            {
                if (!g.Done) r.timeouts++;
                var comfort = InnRules.Comfort(plan, g.room);
                var wait = g.checkWait + g.dinnerWait + g.bathWait;
                // With reputation 50 and meal 1, value is 18500, and a price of 20000 costs
                // 1500/650 ≈ 2.3 points.
                var value = 14000 + plan.reputation * 60 + plan.meal * 1500;
                // Base 79. Meal adds −8, 3 or 10 when eaten and −28 when missed; a missed bath
                // costs 23 and lounging adds 7. Waits cost 0.7 per second.
                var score = 79 + (g.food ? new[] { -8, 3, 10 }[plan.meal] : -28) +
                    (g.bathed ? 3 : -23) + (g.relaxed ? 7 : 0) + comfort -
                    wait * .7f - Mathf.Max(0, plan.price - value) / 650f;
                if (g.preference == 0 && !g.bathed) score -= 8;
                if (g.preference == 1 && plan.meal == 0) score -= 7;
                score = Mathf.Clamp(score, 10, 98);
                g.score = score;
                // The first matching condition, in this order, picks the review text.
                var text = !g.food ? "夕食を食べられず、残念でした。" :
                    !g.bathed ? "温泉を楽しみにしていたのですが……。" :
                    g.dinnerWait > 7 ? $"料理はよかったけれど、食事を{g.dinnerWait:F0}秒ほど待ちました。" :
                    g.bathWait > 7 ? $"湯船の空きを{g.bathWait:F0}秒ほど待ちました。" :
                    comfort < 0 ? "客室の隣がにぎやかで、少し落ち着きませんでした。" :
                    plan.price > value ? "この料金なら、もう少し特別感が欲しいです。" :
                    plan.meal == 0 && g.preference == 1 ? "食事目当てなので、料理をもう少し楽しみたかったです。" :
                    g.relaxed ? "湯上がりのお茶と庭が、とてもよかったです。" :
                    plan.meal == 2 ? "夕食が印象に残りました。また泊まりたいです。" :
                    "ゆっくり温泉に入り、落ち着いて泊まれました。";
                r.reviews.Add(new Review
                {
                    guest = g.name,
                    preference = new[] { "温泉好き", "食事目当て", "静養の旅" }[g.preference],
                    satisfaction = Mathf.RoundToInt(score),
                    text = text,
                    wait = wait
                });
                r.food += g.food ? InnRules.FoodCosts[plan.meal] : 0;
                r.checkWait += g.checkWait; r.dinnerWait += g.dinnerWait; r.bathWait += g.bathWait;
                if (!g.food) r.dinnerMissed++;
                if (!g.bathed) r.bathMissed++;
            }
            // The floor of 1 avoids dividing by zero, and the wait totals become per-guest
            // averages.
            var count = Mathf.Max(1, guests.Count);
            r.checkWait /= count; r.dinnerWait /= count; r.bathWait /= count;
            r.satisfaction = guests.Count == 0 ? 0 : Mathf.RoundToInt((float)r.reviews.Average(v => v.satisfaction));
            r.occupancy = r.capacity == 0 ? 0 : Mathf.RoundToInt(100f * r.guests / r.capacity);
            // Casting before multiplying computes revenue in 64-bit.
            r.revenue = (long)plan.price * r.guests;
            r.profit = r.revenue - r.food - r.wages - r.maintenance;
            result = r;
        }

        public static void Apply(InnSave s, DayReport r)
        {
            // Rejects a report for another day or one already in history, so a day is settled at
            // most once.
            if (r.day != s.day || s.history.Any(h => h.day == r.day))
                throw new InvalidOperationException("この営業は精算済みです。");
            s.cash += r.profit;
            s.totalGuests += r.guests;
            s.profitStreak = r.profit > 0 ? s.profitStreak + 1 : 0;
            // Reputation moves 32% toward satisfaction: 60 and 80 give 66.4, which rounds to 66;
            // days without guests leave it unchanged.
            if (r.guests > 0) s.reputation = Mathf.RoundToInt(Mathf.Lerp(s.reputation, r.satisfaction, .32f));
            s.history.Add(r);
            if (s.history.Count > 60) s.history.RemoveAt(0);
            s.day++;
        }
    }
}
