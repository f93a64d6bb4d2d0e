/*
 * Assembles a monthly in-game newspaper from a save and reports which articles the player has
 * read. Each edition starts with a market article built from the saved snapshot for that month, or
 * a computed one. It then adds matching historical summaries in historical eras, up to three
 * fictional stories from a cached month-by-month schedule, a rival feature, outside articles, and
 * reports drawn from the player's latest finished month. Article ids follow the form
 * "news1/<era>/<month>/<key>", and read tracking folds the month out of fictional-story ids, so
 * reading a story in one issue also marks its reprints as read. Timeline gives a newest-first
 * index of past issues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace DralaRo {
/// <summary>Built-in monthly news for this study version. No network or external feed is used.</summary>
public static class InnNews {
 /// <summary>Fictional stories, loaded from a resource when first used.</summary>
 public static NewsStory[] Stories {
  // The story catalogue is parsed from the JSON text asset on first access and cached in
  // catalogue, so later reads reuse the same array.
  get { return catalogue ?? (catalogue = JsonUtility.FromJson<NewsCatalogue>(Resources.Load<TextAsset>("InnNewsStories").text).stories); }
 }
 static NewsStory[] catalogue;
 public static readonly string[] Categories = { "総合", "世界・経済", "観光", "ライバル", "こぼれ話", "年表" };
 /// <summary>
 /// The date field holds year*100+month. Edition and Timeline match events by computing the same
 /// value from the month's snapshot.
 /// </summary>
 sealed class HistoricalEvent {
  public int date; public string key, title, lead, body, source, url;
  public HistoricalEvent(int d, string k, string t, string l, string b, string s, string u) { date=d; key=k; title=t; lead=l; body=b; source=s; url=u; }
 }
 /// <summary>
 /// Two month values appear twice in this table, so an issue can carry more than one historical
 /// article. Each match becomes its own article in table order.
 /// </summary>
 static readonly HistoricalEvent[] events = { new HistoricalEvent(201904, "holiday", "大型連休は10日間、旅の計画に広がり", "4月27日から5月6日までの連休。交通・医療なども対応を準備。", "2019年4月27日から5月6日は10日間連続の休日となります。内閣府は関係省庁の対応をまとめています。\n\n休みの長さは旅の行き先や過ごし方を考えるきっかけになります。ただし、全国の休日がそのまま一軒の旅館の満室を保証するわけではありません。受入能力と季節の需要を見ながら準備したいところです。", "内閣府・10連休対応", "https://www8.cao.go.jp/chosei/shukujitsu/about/gaiyou/syouchoukaigi.html"), new HistoricalEvent(201910, "tax", "消費税の標準税率が10%に", "飲食料品には軽減税率。価格の見せ方も話題に。", "2019年10月から消費税の標準税率が10%になりました。酒類・外食を除く飲食料品などには8%の軽減税率が適用されます。\n\n宿泊、外食、持ち帰りの商品では扱いが異なり、店頭でも表示の確認が必要になります。本作ではこの出来事を時代背景として掲載し、税率や税額を別途徴収する計算は追加していません。", "財務省・消費税率引上げ", "https://www.mof.go.jp/tax_policy/summary/consumption/consumption_tax/index.html"), new HistoricalEvent(202004, "emergency", "緊急事態宣言、旅行・外出に大きな変化", "4月7日からの宣言などを受け、観光業にも深刻な影響。", "2020年4月7日からの緊急事態宣言や外出自粛要請を受け、人の移動が大きく変化しました。国土交通白書では交通・観光分野の厳しい状況が記録されています。\n\n旅行を見送る客が増えると、客室や店が空いても固定費は残ります。値段や接客だけでは動かせない外部の需要が、旅館の資金繰りを左右する局面です。", "国土交通白書・感染症の影響", "https://www.mlit.go.jp/hakusyo/mlit/r02/hakusho/r03/html/n1111000.html"), new HistoricalEvent(202005, "lift", "緊急事態宣言が全国で解除", "5月25日に全国で解除。海外からの往来は別の状況。", "2020年5月25日に、国内の緊急事態宣言が全国で解除されました。翌日の国土交通大臣会見では、観光の段階的な再開と、海外からの入国措置を区別して説明しています。\n\n国内の動きが戻り始めても、訪日旅行まで同時に戻るとは限りません。ひとまとめの『観光回復』という言葉だけで判断せず、どこから客が来るかを見たい時期です。", "国土交通省・2020年5月26日会見", "https://www.mlit.go.jp/report/interview/daijin200526.html"), new HistoricalEvent(202007, "goto", "Go To トラベル、7月22日から開始", "国内旅行の回復を支える事業が動き出す。", "Go To トラベル事業は2020年7月22日から始まりました。国土交通省は、感染対策と旅行需要の回復を両立する取組として説明しています。\n\n宿にとっては国内客を迎え直す機会ですが、海外の客足とは別の動きです。再び予約が入っても、繁忙期を前提とした設備投資をどこまで進めるかは慎重に考える必要があります。", "国土交通省・Go To開始の説明", "https://www.mlit.go.jp/report/interview/daijin208025.html"), new HistoricalEvent(202012, "goto-stop", "Go To、年末から全国一時停止へ", "12月28日からの停止を発表。旅行の先行きが再び不透明に。", "2020年12月、政府はGo To トラベルを12月28日から全国一律で一時停止する方針を示しました。国土交通省の12月15日の会見でも説明されています。\n\n戻りかけていた予約の先行きが変わり、年明けへの備えが重要になります。本作は月単位の簡易モデルのため、日割りの取消料や地域ごとの制度差まで再現しているわけではありません。", "国土交通省・2020年12月15日会見", "https://www.mlit.go.jp/report/interview/daijin201215.html"), new HistoricalEvent(202210, "travel-aid", "全国旅行支援、10月11日から", "国内旅行を後押し。観光地では受入準備が課題に。", "観光庁は全国旅行支援を2022年10月11日から実施すると発表しました。国内旅行の需要を喚起する施策です。\n\n旅行のきっかけが増える一方、宿泊・飲食・交通の受入能力は急には増えません。旅館では客室だけでなく、料理や清掃の体制も含めた準備が問われます。制度の具体的な割引額は本作の計算へそのまま転記していません。", "観光庁・全国旅行支援", "https://www.mlit.go.jp/kankocho/news06_000570.html"), new HistoricalEvent(202210, "borders", "ビザ免除再開、海外からの旅に変化", "10月11日から水際措置を見直し。訪日旅行の回復へ。", "外務省の案内では、2022年10月11日から、一時停止されていたビザ免除措置などが再開されています。\n\n国内旅行だけでなく、海外からの訪問も回復へ向かう節目です。ただし、往来の制度が変わっても、移動や旅の計画には時間がかかります。本作でも訪日需要は一度に元へ戻さず、段階的に回復する形にしています。", "外務省・国際的な往来再開", "https://www.mofa.go.jp/mofaj/ca/fna/page22_003381.html"), new HistoricalEvent(202305, "class-five", "新型コロナ、5月8日に5類へ", "感染症法上の位置づけが変更。日常と旅行の転換点。", "新型コロナウイルス感染症は、2023年5月8日から感染症法上の5類感染症になりました。厚生労働省は変更後の対応を案内しています。\n\n旅行や事業活動も次の段階へ向かいますが、感染症がなくなったという意味ではありません。宿の受入体制や利用客への配慮と、営業の回復を両立することが続く課題になります。", "厚生労働省・5類移行後の対応", "https://www.mhlw.go.jp/stf/corona5rui.html"), new HistoricalEvent(202501, "visitor-record", "2024年の訪日客、過去最多を更新", "JNTOの1月15日発表。年間は約3,687万人。", "日本政府観光局（JNTO）が2025年1月15日に公表した推計では、2024年の年間訪日外客数は36,869,900人でした。2019年を15.6%上回っています。\n\nこの数字は全国の訪問者数で、地方の一軒一軒の稼働率を示すものではありません。旅行市場が大きくなる時にも、宿の受入能力と地域を巡る魅力を整えることが必要になります。", "JNTO・2025年1月15日発表", "https://www.jnto.go.jp/news/press/20250115_monthly.html"), new HistoricalEvent(202501, "prices", "2024年の消費者物価、前年比2.7%上昇", "総務省統計局の年平均結果。回復の裏で家計と事業費に負担。", "総務省統計局の公表によると、2024年平均の消費者物価指数の総合は前年比2.7%上昇しました。2022年、2023年に続く上昇です。\n\n全国の総合指数と、旅館の食材や光熱費の上がり方は同じではありません。客が戻っても、収入だけでなく費用の内訳を見たいところです。本作の費目別指数は、統計値をそのまま使ったものではなく独自の調整値です。", "総務省統計局・2024年CPI概要", "https://www.stat.go.jp/info/t-news/pdf/2503.pdf") };
 /// <summary>
 /// Historical articles appear only when the economy is enabled and the save's era is a historical
 /// one.
 /// </summary>
 static bool RealEra(StudySave s) { return JapanEconomy.Enabled(s) && JapanEconomy.Historical(s.era); }
 static string Prefix(StudySave s, int month) { return "news1/" + ((int)s.era) + "/" + month + "/"; }
 /// <summary>
 /// The snapshot stored in the played month's report wins when it is valid. Months without a valid
 /// saved snapshot fall back to the live computation, so the news matches what the player actually
 /// saw.
 /// </summary>
 static EconomySnapshot Market(StudySave s, int month) {
  MonthReport saved = s.history.FirstOrDefault(r => r.month == month);
  return saved?.market?.Valid == true ? s.history.First(r => r.month == month).market : JapanEconomy.Current(s, month);
 }
 /// <summary>
 /// Reduces "news1/&lt;era&gt;/&lt;month&gt;/&lt;storyId&gt;" to
 /// "news1/&lt;era&gt;/story/&lt;storyId&gt;" only when the last part names a non-rival catalogue
 /// story. Any other id, including one with a different number of parts, comes back unchanged, and
 /// Read uses that to pick exact matching.
 /// </summary>
 static string ReadIdentity(string id) {
  if (string.IsNullOrEmpty(id)) return id;
  string[] p = id.Split('/');
  if (p.Length != 4 || p[0] != "news1" || !Stories.Any(a => a.category != 3 && a.id == p[3])) return id;
  return p[0] + '/' + p[1] + "/story/" + p[3];
 }
 /// <summary>
 /// For fictional stories, any stored id that has the same "news1/&lt;era&gt;/" start and the same
 /// "/&lt;storyId&gt;" end counts as read, whatever its month. For example, reading a reprint filed
 /// under month 3 makes the month-9 copy read. Any other id needs an exact match.
 /// </summary>
 public static bool Read(StudySave s, string id) {
  if (s.readNews == null || string.IsNullOrEmpty(id)) return false;
  if (ReadIdentity(id) == id) return s.readNews.Contains(id);
  string[] parts = id.Split('/'); string space = parts[0] + '/' + parts[1] + '/', story = '/' + parts[3];
  return s.readNews.Any(x => x != null && x.StartsWith(space, StringComparison.Ordinal) && x.EndsWith(story, StringComparison.Ordinal));
 }
 /// <summary>
 /// Returns true only when a new id was stored. An empty id, or one already read under the
 /// month-folding rule, adds nothing.
 /// </summary>
 public static bool MarkRead(StudySave s, string id) {
  if (s.readNews == null) s.readNews = new List<string>();
  if (string.IsNullOrEmpty(id) || Read(s, id)) return false;
  s.readNews.Add(id); return true;
 }
 /// <summary>
 /// The id is the month prefix plus key, so the same key in two months gives two distinct articles
 /// unless the month argument is the same.
 /// </summary>
 static InnArticle Article(StudySave s,int month,string key,int cat,string title,string lead,string body,string label,int picture=14) {
  return new InnArticle{id=Prefix(s,month)+key,key=key,month=month,category=cat,title=title,lead=lead,body=body,label=label,picture=picture};
 }
 /// <summary>
 /// firstMonth is the issue where the story first ran. Reprints keep that month, so their article
 /// id and read state match the first printing.
 /// </summary>
 sealed class Publication { public NewsStory story; public int firstMonth; public bool reprint; }
 /// <summary>
 /// issues[i] holds the picks for month index i. first and last map a story id to the months of its
 /// first and latest appearance.
 /// </summary>
 sealed class Schedule {
  public List<List<Publication>> issues=new List<List<Publication>>();
  public Dictionary<string,int> first=new Dictionary<string,int>(), last=new Dictionary<string,int>();
 }
 /// <summary>
 /// Schedules are shared by every save with the same economy version, era, difficulty and month
 /// limit. They depend only on computed snapshots, not on a save's history.
 /// </summary>
 static readonly Dictionary<string,Schedule> schedules=new Dictionary<string,Schedule>();
 static bool Eligible(NewsStory story, EconomySnapshot m) {
  // Snapshot years before 2010 are compared as 2024. A story whose earliestYear is 2024 or lower
  // can therefore appear in such years.
  if (story.earliestYear > (m.year < 2010 ? 2024 : m.year)) return false;
  switch (story.condition) {
   case "downturn": return Downturn(m);
   // Recovery needs no downturn and an inbound index above 0.5, and the year must be 2022 or
   // later, or before 2010.
   case "recovery": return !Downturn(m) && m.inbound > .5f && (m.year >= 2022 || m.year < 2010);
   case "costs": return m.food > 1.05f || m.energy > 1.1f;
   case "spring": return m.month >= 3 && m.month <= 5;
   case "summer": return m.month >= 6 && m.month <= 8;
   case "autumn": return m.month >= 9 && m.month <= 11;
   case "winter": return m.month == 12 || m.month <= 2;
  }
  // An empty or unrecognised condition makes the story eligible.
  return true;
 }
 /// <summary>
 /// A 32-bit FNV-1a hash over UTF-16 characters, masked to a non-negative int. It gives a stable,
 /// seeded-looking order that stays the same between runs.
 /// </summary>
 static int Hash(string s) { unchecked { uint h=2166136261; foreach (char c in s) h = (h^c)*16777619; return (int)h & int.MaxValue; } }
 /// <summary>
 /// Historical eras use fixed calendar ranges. Other non-Contemporary eras use domestic demand
 /// below 0.75. Contemporary uses a fixed six-month cycle.
 /// </summary>
 static bool Downturn(EconomySnapshot m) {
  if (JapanEconomy.Historical(m.era)) return m.year==2020&&m.month>=2 || m.year==2021 || m.year==2022&&m.month<=3;
  // The month count is offset so that month 4 starts a phase. For example, year 1 month 4 gives i
  // = 12 and phase 2, a downturn, which lasts until i reaches 18.
  int i = m.year*12+m.month-4, phase = Math.Max(0,i)/6;
  return m.era != EconomyEra.Contemporary ? m.domestic < .75f : phase==2 || phase==4;
 }
 /// <summary>
 /// Months are filled in order from the first missing one. Each pick depends on the first and last
 /// appearance data from earlier months, so no later month can be computed without those before it.
 /// </summary>
 static List<Publication> Pick(StudySave s,int month) {
  string key = $"{s.economyVersion}/{s.era}/{s.difficulty}/{StudyRules.MonthLimit(s)}";
  if (!schedules.TryGetValue(key,out var schedule)) schedules[key] = schedule = new Schedule();
  // The snapshot comes from JapanEconomy.Current rather than Market, which keeps the schedule
  // identical for every save that shares the key.
  while (schedule.issues.Count <= month) {
   int index = schedule.issues.Count; EconomySnapshot m = JapanEconomy.Current(s,index);
   var issue = new List<Publication>();
   foreach (int cat in new[]{1,2,4}) {
    // A story that has already run may return only if it is not once-only and has been out of
    // print for at least 12 months. A story with an after field waits until that story first ran
    // in an earlier month. Among the candidates, unseen stories come first, then the longest
    // unprinted, then the hash order, and finally the id as a tiebreak.
    var eligible = Stories.Where(a => a.category==cat && Eligible(a,m))
     .Where(a => !schedule.last.TryGetValue(a.id,out int last) || !a.once && index-last>=12)
     .Where(a => string.IsNullOrEmpty(a.after) || schedule.first.TryGetValue(a.after,out int after) && after<index)
     .OrderBy(a => schedule.first.ContainsKey(a.id)?1:0).ThenBy(a => schedule.last.TryGetValue(a.id,out int last)?last:-1)
     .ThenBy(a => Hash(a.id+'/'+(int)s.era)).ThenBy(a => a.id, StringComparer.Ordinal);
    // At most one story per category 1, 2 and 4 is taken, so an issue has zero to three picks.
    foreach (NewsStory pick in eligible.Take(1)) issue.Add(new Publication{story=pick,firstMonth=schedule.first.TryGetValue(pick.id,out int first)?first:index,reprint=schedule.first.ContainsKey(pick.id)});
   }
   // first and last are updated only after all three categories are picked. TryAdd keeps the
   // earliest first month when a story repeats.
   foreach (Publication p in issue) { schedule.first.TryAdd(p.story.id,index); schedule.last[p.story.id]=index; }
   schedule.issues.Add(issue);
  }
  return schedule.issues[month];
 }
 static InnArticle MarketArticle(StudySave s,int month,EconomySnapshot m) {
  // Gives the percent change with one decimal place. For example, 1.10 against 1.00 gives 10.0%
  // up. A change under 0.05% in size reads as flat, and a non-positive previous value counts as no
  // change.
  string Change(float now,float before) { float v = before>0?(now/before-1)*100:0; return Math.Abs(v)<0.05f?"ほぼ横ばい":v>0?$"{v:F1}%上昇":$"{-v:F1}%低下"; }
  EconomySnapshot prev = month>0?Market(s,month-1):null;
  // The long news and advice text appear only in the first month or when the phase title changes.
  // Otherwise the headline gets the short-report prefix.
  bool phaseChanged = prev==null || prev.title!=m.title;
  string shortLead = prev==null?"今月の旅行市場。需要と費用は別々に確認を。":$"前月比：国内需要 {Change(m.domestic,prev.domestic)}、食材費 {Change(m.food,prev.food)}。";
  string text = $"【{m.Date}の市場便り】\n" + (phaseChanged ? m.news + "\n\n" : $"市場の局面は前月と同じ「{m.title}」。\n\n")
   + $"国内需要 {m.domestic*100:F1} ／ 訪日需要 {m.inbound*100:F1}\n食材費 {m.food*100:F1} ／ 光熱費 {m.energy*100:F1}\n本作の基準を100とした指数。町の実際の客数や売上ではありません。";
  if (prev != null) text += $"\n\n前月と比べ、国内需要は{Change(m.domestic,prev.domestic)}、訪日需要は{Change(m.inbound,prev.inbound)}。食材費は{Change(m.food,prev.food)}、光熱費は{Change(m.energy,prev.energy)}でした。";
  if (phaseChanged) text += "\n\n" + m.advice;
  return Article(s,month,"market",2,(phaseChanged?"":"市況短報：") + m.title,shortLead,text,"市場連動の架空記事",Downturn(m)?6:11);
 }
 public static List<InnLeagueEntry> Rivals(StudySave s,int month) {
  // A month that already has a report looks one month ahead. The result is then rounded down to a
  // quarter, for example month 4 with a report gives horizon 5 and quarter 3.
  int horizon = month + (s.history.Any(r => r.month == month) ? 1 : 0), quarter = horizon / 3 * 3;
  // Standings are computed against a blank six-zero player assessment, and the player's entry is
  // removed, leaving only rivals.
  var entries = InnCompetition.Standings(new InnAssessment { schema = 1, points = new int[6] }, quarter);
  return entries.Where(r => !r.player).ToList();
 }
 /// <summary>
 /// A horse-game milestone comes first. Otherwise a historical article is chosen, or else any
 /// article not from the player's own records, and the month modulo the count rotates the choice
 /// between issues.
 /// </summary>
 public static InnArticle Featured(InnNewsEdition edition) {
  var record = edition.articles.FirstOrDefault(a => a.key.StartsWith("horse-game-milestone-", StringComparison.Ordinal));
  if (record != null) return record;
  var published = edition.articles.Where(a => a.historical).ToArray(); if (published.Length > 0) return published[edition.month % published.Length];
  var ordinary = edition.articles.Where(a => a.label != "自分の営業記録").ToArray(); return ordinary[edition.month % ordinary.Length];
 }
 public static InnNewsEdition Edition(StudySave s,int month) {
  // Accepts months 0 through the current month, capped one below the study's month limit.
  if (month<0 || month>Math.Min(s.month,StudyRules.MonthLimit(s)-1)) throw new ArgumentOutOfRangeException(nameof(month));
  EconomySnapshot m = Market(s,month);
  var e=new InnNewsEdition{month=month,date=m.Date}; e.articles.Add(MarketArticle(s,month,m));
  if (RealEra(s)) foreach (var h in events.Where(ev => ev.date==m.year*100+m.month)) {
   var article=Article(s,month,h.key,2,h.title,h.lead,h.body,"史実・独自要約",9); article.historical=true; article.source=h.source; article.sourceUrl=h.url; e.articles.Add(article);
  }
  foreach (Publication p in Pick(s,month)) {
   // A reprint's lead is prefixed with the date of its first month, taken from the computed
   // snapshot, and its label marks it as a reprint.
   NewsStory n = p.story; int cat=n.category; string label=p.reprint?"再掲・他地域の創作":"他地域の話題・創作"; string lead=(p.reprint?JapanEconomy.Current(s,p.firstMonth).Date+"初出。":"")+n.lead;
   // The article is filed under firstMonth, so a reprint shares the id of its first printing. The
   // picture depends on the category: 4 gives 1, 1 gives 10, and any other gives 5.
   e.articles.Add(Article(s,p.firstMonth,n.id,cat,n.title,lead,n.body,label,cat==4?1:cat==1?10:5));
  }
  var rivals=Rivals(s,month);
  // Rivals are shuffled by the hash of their names, then chosen by (month + era) modulo the count,
  // so the featured inn rotates each month.
  var f=rivals.OrderBy(r=>Hash(r.name)).ElementAt((month+(int)s.era)%rivals.Count);
  NewsStory[] rival=Stories.Where(a=>a.category==3&&a.rival==f.name).OrderBy(a=>a.id,StringComparer.Ordinal).ToArray();
  // The rival's story changes every five months. For example, month 12 with three stories gives
  // 12/5 = 2, which picks index 2.
  NewsStory rivalStory=rival[month/5%rival.Length];
  string Bind(string text)=>text.Replace("{inn}",f.name).Replace("{specialty}",f.style);
  // The leading category is the first index holding the highest points. The sandbox changes only
  // the wording of the score line.
  int dominant=Array.IndexOf(f.points,f.points.Max()); string rivalBody=Bind(rivalStory.body)+$"\n\n{(s.sandbox?"検証用の参考成績は":"公表されている対戦成績は")}総合{f.Total}点。最も高い部門は{InnCompetition.Categories[dominant]}の{f.points[dominant]}点です。";
  // The total score is part of the key, so a changed score gives a new id that counts as unread.
  e.articles.Add(Article(s,month,rivalStory.id+'-'+f.Total,3,Bind(rivalStory.title),Bind(rivalStory.lead),rivalBody,s.sandbox?"参考採点＋架空取材":"対戦成績＋架空取材",0));
  e.articles.Add(NationalInnGuide.MonthlyArticle(s,month));
  var gameStory = HorseGameBoomNews.Article(s,month,true); if(gameStory!=null) e.articles.Add(gameStory);
  // Only finished months count: the report must be no later than the requested month and earlier
  // than the save's current month.
  MonthReport latest=s.history.Where(r=>r.month<=month&&r.month<s.month).OrderBy(r=>r.month).LastOrDefault();
  if(latest!=null){
   string lead=latest.profit<0?"帳場だより：にぎわいと利益、同じではなく":"帳場だより：今月の営業を次の一手へ";
   string body=$"手元の営業記録では、収支は{StudyRules.Money(latest.profit)}。"+$"{(latest.assessment?.Valid==true?$"{(s.sandbox?"検証用の参考採点は":"品評会に向けた月の採点は")}{latest.assessment.Total}点でした。":"採点導入前の記録です。")}\n\n{latest.diagnosis}\n\n記事を読んで得られるのは、次を考える手掛かりです。建設や料金の変更は、いつもの経営画面で決められます。";
   e.articles.Add(Article(s,latest.month,"ledger-"+latest.month,2,lead,$"{StudyRules.Date(latest.month)}の記録。宿泊{latest.nights}人泊、街の利用{latest.town?.totalVisits??0}回。",body,"自分の営業記録",6));
   AddSettlementStories(s,latest,e);
  }
  e.articles.AddRange(ContentPacks.Articles(s,month));
  return e;
 }
 /// <summary>Puts two explicitly different settlement measures beside the operational ledger.</summary>
 static void AddSettlementStories(StudySave s,MonthReport report,InnNewsEdition edition){
  ServicePolicyReport v=report.servicePolicy;
  if(v?.Valid==true){
   string[] names={"一人旅","二人旅","家族","団体","長期滞在","友人同士"};
   int[] totals={v.soloParties,v.coupleParties,v.familyParties,v.groupParties,v.longStayParties,v.friendParties};
   // Every party type tied for the highest count is listed, joined with the separator.
   int highest=totals.Max(); string leaders=string.Join("・",names.Where((_,i)=>totals[i]==highest));
   string lead=highest==0?"宿泊の受入はゼロ組、帳場から今月を振り返る":$"今月の宿泊、組数で多かったのは{leaders}";
   string body=$"【宿泊の受入記録】\n受入は {v.acceptedParties:N0}組・{v.arrivalPeople:N0}人。"+
    $"宿泊の延べ数は {v.personNights:N0}人泊だった。人数と人泊は、連泊すると同じ数字にはならない。\n\n"+
    string.Join("\n",names.Select((name,i)=>$"{name}　{totals[i]:N0}組"))+
    "\n\n【この数字が伝えること】\nこれは実際に受け入れた予約の内訳。来たかった全員の希望や、宣伝だけの効果を表すものではない。料金や受入方針を変えた後は、同じ単位の営業記録で比べられる。";
   edition.articles.Add(Article(s,report.month,"guest-mix-"+report.month,2,lead,$"{StudyRules.Date(report.month)}の確定記録。受入 {v.acceptedParties:N0}組を、旅行の形で振り返る。",body,"自分の営業記録",0));
  }
  TownReport town=report.town; if(town!=null){
   string lead=town.totalVisits==0?"今月の街の利用はゼロ回、行き先を確かめる":"街の寄り道、今月は延べ"+town.totalVisits.ToString("N0")+"回";
   string body=$"【来訪と施設利用は別の数字】\n日帰りの来訪は {town.dayVisitors:N0}人、施設利用は延べ {town.totalVisits:N0}回。複数の施設を使った客は {town.multiStopVisitors:N0}人だった。利用回数には、同じ客の別施設への立ち寄りも含まれる。\n\n"+
    $"【街で生まれた売上】\n街の施設売上は {StudyRules.Money(town.revenue)}。これは利益ではなく、旅館の宿泊売上とも別の集計になる。維持費などを含む全体の採算は月次帳簿で確認できる。\n\n"+
    "客の人数と利用回数を同じものとして数えると、にぎわいを大きく見積もってしまう。今月の記録を残し、次の配置変更と見比べたい。";
   // The horse-game day fans are added only when that report is valid and in an active phase. The
   // text states that they are already counted among day visitors.
   if(report.horseGameBoom?.Valid==true && report.horseGameBoom.phase!=HorseGameBoomPhase.None) body += $"\n\n【競走少女ゲームからの客足】\nゲームをきっかけにした日帰り来訪は {report.horseGameBoom.dayFans:N0}人。上記の日帰り来訪に含まれる人数です。";
   edition.articles.Add(Article(s,report.month,"town-walk-"+report.month,2,lead,StudyRules.Date(report.month)+"の確定記録。施設売上 "+StudyRules.Money(town.revenue)+"。",body,"自分の営業記録",5));
  }
 }
 public static List<InnArticle> Timeline(StudySave s,int through) {
  // Uses the same month range as Edition.
  if (through<0 || through>Math.Min(s.month,StudyRules.MonthLimit(s)-1)) throw new ArgumentOutOfRangeException(nameof(through));
  var list = new List<InnArticle>();
  for (int i=0;i<=through;i++) {
   EconomySnapshot m = Market(s,i); var matching = RealEra(s)?events.Where(e => e.date==m.year*100+m.month).ToArray():Array.Empty<HistoricalEvent>();
   // Only milestone horse-game articles enter the timeline. They are added before the month's
   // other entries.
   var gameStory = HorseGameBoomNews.Article(s,i,false); if(gameStory!=null && gameStory.key.StartsWith("horse-game-milestone-",StringComparison.Ordinal)) list.Add(gameStory);
   if (matching.Length==0) list.Add(Article(s,i,"edition",2,m.title,"今号の記事を読む","","月刊・配信済み",9));
   else foreach (var h in matching) { var a=Article(s,i,h.key,2,h.title,h.lead,h.body,"史実・配信済み",9); a.historical=true; a.source=h.source; a.sourceUrl=h.url; list.Add(a); }
  }
  // OrderByDescending is stable, so entries within the same month keep their insertion order:
  // milestone first, then the historical entries or the placeholder entry for that issue.
  return list.OrderByDescending(a=>a.month).ToList();
 }
}
}
