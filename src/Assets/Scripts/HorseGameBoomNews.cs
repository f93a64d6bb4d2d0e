/*
 * Builds the inn's monthly town news article about the game-driven racecourse boom from saved
 * month records. Article looks up a month's record, falling back to the month before when asked
 * for the current month and its record does not exist yet. It compares that record with the
 * nearest earlier one to decide whether anything is newsworthy. It then picks the phase story,
 * swaps in closed-racecourse text when the course is not connected, and cuts it to a short notice
 * when only the connection changed. LatestVisitorCaption reads the previous month's record for a
 * one-line visitor figure; nothing here writes to the save.
 */
using System;
using System.Linq;
using UnityEngine;
using TMPro;

namespace DralaRo
{
    /// <summary>温泉街の月報・号外用の居住地ローカル表現。</summary>
    public static class HorseGameBoomNews
    {
        /// <summary>
        /// Interpolated into the titles, leads and bodies below, so changing it changes every
        /// generated article.
        /// </summary>
        public const string GameTitle = "蹄の先のステラ";

        /// <summary>
        /// True only for these two exact ids; any other string, including null, gives false.
        /// </summary>
        public static bool IsEvent(string id) => id is "horse-game-arrival" or "horse-game-regulars";

        public static bool IsMilestone(StudySave save, MonthReport report)
        {
            var current = report?.horseGameBoom;
            // A record with no valid boom data, or one still in phase None, is never a milestone.
            if (current?.Valid != true || current.phase == HorseGameBoomPhase.None) return false;
            // The previous record is the latest one strictly before this month, not necessarily
            // month - 1, so gaps in history are skipped over.
            var previous = save.history
                .Where(r => r.month < report.month)
                .OrderByDescending(r => r.month)
                .FirstOrDefault()?.horseGameBoom;
            // A milestone is the first valid boom record or a phase change: previous Peak and
            // current Cooling gives true, while Peak followed by Peak gives false.
            return previous?.Valid != true || previous.phase != current.phase;
        }

        public static InnArticle Article(StudySave save, int month, bool carryLatest = true)
        {
            var report = save.history.FirstOrDefault(r => r.month == month);
            // When the current month is asked for before its record exists, the previous month's
            // record stands in, and the article then carries that record's month.
            if (report == null && carryLatest && month == save.month)
                report = save.history.FirstOrDefault(r => r.month == month - 1);
            var boom = report?.horseGameBoom;
            if (boom?.Valid != true || boom.phase == HorseGameBoomPhase.None) return null;
            bool milestone = IsMilestone(save, report);
            var previous = save.history
                .Where(r => r.month < report.month)
                .OrderByDescending(r => r.month)
                .FirstOrDefault()?.horseGameBoom;
            // A connection change needs a valid earlier record, so the first record can only ever
            // be a milestone.
            bool connectionChanged = previous?.Valid == true && previous.connected != boom.connected;
            // Returns null when the phase is unchanged and the racecourse stayed open or stayed
            // closed, so quiet months produce no article.
            if (!milestone && !connectionChanged) return null;
            string title, lead, body, type;
            // The default branch covers Regulars, because None was already rejected above.
            switch (boom.phase)
            {
                case HorseGameBoomPhase.Rising:
                    title = "謎の競走少女ゲーム、温泉街まで話題に";
                    lead = $"『{GameTitle}』が急浮上。ゲームから本物の競馬に興味を持つ人も。";
                    body = $"競走少女ゲーム『{GameTitle}』をきっかけに、本物の馬を見たいという声が広がっている。画面の中の勝負を追っていた人が、競馬の歴史を調べ、観戦旅行の予定を立てる。温泉街にも、その新しい客足が届き始めた。\n\n【馬券だけが目当てではない】\n全国のファンの間では、走る姿を写真に収めたい人、競走を終えた馬の暮らしを知りたい人など、関心が分かれている。ゲームが入口でも、その先の楽しみは同じではない。\n\n夏希は「今日の競馬場、初めて見る顔が多くない？　……今、このゲームが流行ってるんだって」と話す。客層の変化は始まったばかり。街での利用実績は、今月の営業記録に残る。";
                    break;
                case HorseGameBoomPhase.Peak:
                    title = "推しから本物の馬へ、観戦旅行に大きな波";
                    lead = $"『{GameTitle}』の話題が最高潮。競馬場と温泉を組み合わせる旅も人気。";
                    body = $"競走少女ゲーム『{GameTitle}』の話題が最高潮を迎えた。作中世界の各地では、競馬場の催しを目当てに旅行するファンや、観戦の前後に飲食店を巡る人の姿が見られる。当地にもゲームをきっかけとする来訪が重なった。\n\n【「推し」の話から、馬の暮らしへ】\nファン向けの情報欄では、引退した馬への支援や、見学先の案内を先に確かめる話題も増えた。好きな作品に出会ったことが、競技の外側を知るきっかけにもなっている。\n\n琴音は「来た人数だけじゃなく、そのあとどこへ寄ったかも知りたいわね」と話す。熱気がそのまま街中の売上になるとは限らない。観戦客を迎えた月の数字を、帳場で確かめる時間も必要だ。";
                    break;
                case HorseGameBoomPhase.Cooling:
                    title = "ブームはひと息、今度は温泉を目当てに";
                    lead = "観戦旅行の勢いは落ち着き始めた。初めての一泊から、次の予約へ。";
                    body = $"『{GameTitle}』をめぐる、この世界の観戦旅行ブームが落ち着き始めた。急な人出の波は弱まりつつあるが、ゲームから競馬を知った人まで一斉に関心を失ったわけではない。\n\n【初回と二度目は、目的が違う】\n全国の旅の投稿には、競馬だけを急いで見る行程から、周辺の食事や温泉を楽しむ行程へ変わったという話も出ている。一度目に通り過ぎた店を、次は行き先にする人もいる。\n\n夏希は「毎回あの大混雑じゃ大変だけど、静かになったら誰も来ない、ってのも寂しいよね」と話す。大きな波の後にどんな客が残るのか。今月の客足と、ピークの記憶は分けて見たい。";
                    break;
                default:
                    title = "流行のあとに残った、いつもと違う顔ぶれ";
                    lead = "大ブームは収束。ゲームから来た人の一部が、温泉街の常連に。";
                    body = $"『{GameTitle}』による、この世界の大きな観戦旅行ブームは収束した。それでも、ゲームをきっかけに競馬を知った層の一部は、この温泉街への来訪を続けている。以前とまったく同じ顔ぶれに戻ったわけではない。\n\n【流行が終わっても、旅は残る】\n全国のファンの交流では、次の観戦予定とともに、お風呂や食事の話も交わされる。話題の催しを一度見る旅行から、自分の好きな過ごし方を繰り返す旅行へ。派手な数字の陰で、小さな習慣ができている。\n\n琴音は「作品を好きになったことと、この場所を好きになること。その両方が残ったら嬉しいわね」と話す。新しく来るようになった客も、これからは普段の営業で迎えることになる。";
                    break;
            }
            // Shared visitor paragraph used by every variant below; a missing town record shows 0
            // town-wide day visitors.
            var dayText = $"【{StudyRules.Date(report.month)}の営業記録】\nゲームをきっかけにした日帰り来訪 {boom.dayFans:N0}人。" +
                $"街全体の日帰り来訪は {report.town?.dayVisitors ?? 0:N0}人。実際の施設利用と収支は、営業結果で確認できる。";
            // An unreachable course replaces the phase story with a closed-course headline and a
            // national-trend body that opens with the visitor paragraph.
            if (!boom.connected)
            {
                title = boom.phase switch
                {
                    HorseGameBoomPhase.Rising => "ゲームから観戦へ関心、当地の競馬場は受入停止",
                    HorseGameBoomPhase.Peak => $"全国でゲームが大流行、当地の競馬場は受入停止",
                    HorseGameBoomPhase.Cooling => "流行は落ち着きへ、当地の競馬場は受入停止",
                    _ => "ブームは収束、観戦旅行への関心は残る"
                };
                lead = $"今月のゲームきっかけ来訪は {boom.dayFans:N0}人。競馬場の営業・アクセス条件が整わず。";
                string national = boom.phase switch
                {
                    HorseGameBoomPhase.Rising => $"全国では『{GameTitle}』が話題となり、本物の競馬へ興味を持つ人が増え始めている。",
                    HorseGameBoomPhase.Peak => $"全国では『{GameTitle}』が大きな話題となり、本物の馬を見に行く観戦旅行も盛り上がっている。",
                    HorseGameBoomPhase.Cooling => $"全国では『{GameTitle}』をめぐる熱狂が少しずつ落ち着き、観戦旅行への急な人出も収まりつつある。",
                    _ => $"全国で巻き起こった『{GameTitle}』の大ブームは収束した。一方、ゲームをきっかけに競馬や観戦旅行を好きになった人たちの関心は残っている。"
                };
                body = $"{dayText}\n\n{national}\n\nこの温泉街では、今月は競馬場の営業・アクセス条件が整わず、そうした客を受け入れられなかった。新しい層の観戦旅行への関心が残っていても、利用できる施設と道がなければ来訪にはつながらない。\n\n受入が止まっている間も、流行の時間は進む。営業を再開しても、ブームが最初から始まるわけではない。琴音は『まずは、来た人をちゃんと迎えられる状態に戻しましょうか』と話す。";
            }
            else body += "\n\n" + dayText;
            // A change of connection alone discards the story and keeps only the visitor paragraph
            // under a reopened or closed heading.
            if (!milestone)
            {
                title = boom.connected ? "競馬場の受入再開、今月の客足を記録" : "競馬場の受入停止、ゲームからの来訪も止まる";
                lead = boom.connected ? "営業・アクセス条件が回復。流行の段階は引き継がれます。" : "営業・アクセス条件を確認。街全体の来訪とは別の集計です。";
                body = dayText;
            }
            // A Peak milestone gives the type horse-game-milestone-peak; the id adds the era
            // number and report month, so each month and kind gets its own id.
            type = "horse-game-" + (milestone ? "milestone-" : "update-") + boom.phase.ToString().ToLowerInvariant();
            return new InnArticle
            {
                id = $"news1/{(int)save.era}/{report.month}/{type}",
                key = type,
                month = report.month,
                category = InnCategory.Town,
                picture = InnPicture.Fantasy,
                historical = false,
                title = title,
                lead = lead,
                body = body,
                label = milestone ? "温泉街の出来事・創作" : "温泉街の短報"
            };
        }

        public static string LatestVisitorCaption(StudySave save)
        {
            // Looks only at save.month - 1 and returns an empty string when that record is
            // missing, invalid or in phase None.
            var previous = save.history.FirstOrDefault(r => r.month == save.month - 1)?.horseGameBoom;
            return previous?.Valid == true && previous.phase != HorseGameBoomPhase.None
                ? $"前月ゲーム客 {previous.dayFans:N0}人" : "";
        }
    }
}
