/*
 * Builds the study HUD's widgets at runtime and refreshes them every frame. Button stacks a clear
 * click-catching root, a fixed shadow, a moving face and a label, with an optional icon. Scroll
 * builds a vertical scroll view and returns its content rect, which Row entries fill. Create must
 * run first: it stores the game, builds the canvas and event system, and sets header. Tick returns
 * early until header is set, then updates the date, cash and reputation texts only when their
 * cached values change. The report helpers read month reports from the save history.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace DralaRo
{
public sealed partial class StudyHud : MonoBehaviour
{
    public Button Button(string name,Transform parent,string label,Vector2 min,Vector2 max,Vector2 a,Vector2 b,Action action,bool enabled=true,Color? color=null,bool primary=false)
    {
        // These names always get primary styling, even when the caller passes false; a primary
        // button takes Vermilion unless an explicit color is given.
        primary|=name=="StartMonth"||name=="PlaceFacility"||name=="NewGame"||name=="ConfirmNew"||name=="NextMonth"||name=="EndingStory";
        var fill=color??(primary?Vermilion:ButtonRest);
        var r = Rect(name,parent,min,max,a,b);
        // The transparent root image is the only raycast target, so the whole rect takes clicks
        // while the shadow and face below ignore them.
        r.gameObject.AddComponent<Image>().color=Color.clear;
        // The shadow is created before the face, so it draws underneath and shows as a 3-unit
        // strip below it.
        var shadow=Panel("FixedShadow",r,Vector2.zero,Vector2.one,new(0,-3),new(0,-3),new Color(.32f,.26f,.18f,.4f));
        shadow.GetComponent<Image>().raycastTarget=false;
        var visual=Panel("MovingFace",r,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,fill);
        var faceImage=visual.GetComponent<Image>();
        faceImage.raycastTarget=false;
        var button=r.gameObject.AddComponent<Button>();
        button.targetGraphic=faceImage; button.interactable=enabled; r.gameObject.AddComponent<StudyUiLift>().face=visual;
        // These tints multiply the face image: highlight values above 1 brighten it slightly, and
        // disabled alpha .32 fades it.
        var c=button.colors;c.normalColor=Color.white;c.highlightedColor=new Color(1.06f,1.06f,1.04f);
        c.pressedColor=new Color(.77f,.83f,.79f);c.selectedColor=Color.white;c.disabledColor=new Color(1,1,1,.32f);
        c.fadeDuration=.1f;button.colors=c;
        button.onClick.AddListener(()=>action());
        // The label is inset 8 units horizontally and 4 vertically, and its color follows the
        // fill: a luminance below .42 counts as dark and gets Paper, otherwise Ink.
        var text=Text("Label",r,label,Vector2.zero,Vector2.one,new Vector2(8,4),new Vector2(-8,-4),18,
            Luminance(fill)<.42f?Paper:Ink,TextAlignmentOptions.Center);
        text.fontStyle=FontStyles.Bold; text.enableAutoSizing=true; text.fontSizeMin=15f; text.fontSizeMax=18f;
        // A "×" label is replaced by a centered 20x20 close icon, and the text is emptied.
        if(label=="×")
        {
            text.text="";
            var glyph=Rect("ActionIcon",r,new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-10,-10),new Vector2(10,10));
            glyph.gameObject.AddComponent<CanvasRenderer>();
            var icon=glyph.gameObject.AddComponent<StudyUiIcon>();
            icon.symbol=StudyUiIcon.Close;icon.monochrome=true;
            icon.color=Luminance(fill)<.42f?Paper:Ink;icon.raycastTarget=false;
        }
        else if((label.Contains("戻る")&&b.x-a.x>120)||name=="News"||name=="Market"||name=="PlaceFacility")
        {
            // The icon sits 7 to 27 units from the left edge, so the label's left offset moves to
            // 30 to clear it.
            var glyph=Rect("ActionIcon",r,new Vector2(0,.5f),new Vector2(0,.5f),new Vector2(7,-10),new Vector2(27,10));
            glyph.gameObject.AddComponent<CanvasRenderer>();
            var icon=glyph.gameObject.AddComponent<StudyUiIcon>();
            // A "戻る" label only gets an icon when the horizontal offset span exceeds 120, and that
            // case falls through to Back.
            icon.symbol=name=="News"?StudyUiIcon.Paper:name=="Market"?StudyUiIcon.Coin:name=="PlaceFacility"?StudyUiIcon.Hammer:StudyUiIcon.Back;
            icon.raycastTarget=false;
            text.rectTransform.offsetMin=new Vector2(30,4);
        }
        r.gameObject.AddComponent<StudyUiButtonState>().Bind(button,text);
        return button;
    }
    RectTransform Scroll(string name,Transform parent,Vector2 a,Vector2 b)
    {
        // The returned rect is Content, not the scroll root, so callers add rows inside the
        // viewport.
        var r=Rect(name,parent,Vector2.zero,Vector2.one,a,b); var s=r.gameObject.AddComponent<ScrollRect>();
        s.horizontal=false;s.movementType=ScrollRect.MovementType.Clamped;s.scrollSensitivity=28;
        // The panel is almost transparent and its mask graphic is hidden; together with RectMask2D
        // it clips the content without drawing the panel.
        var viewport=Panel("Viewport",r,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,new Color(1,1,1,.01f));
        viewport.gameObject.AddComponent<Mask>().showMaskGraphic=false;
        viewport.gameObject.AddComponent<RectMask2D>();
        // The 12-unit right inset leaves room for the 8-unit scrollbar along the right edge.
        viewport.offsetMax=new Vector2(-12,0);
        // Content is anchored and pivoted at the top, so it grows downward as rows are added.
        var cont=Rect("Content",viewport,new Vector2(0,1),Vector2.one,Vector2.zero,Vector2.zero);cont.pivot=new Vector2(.5f,1);
        var l=cont.gameObject.AddComponent<VerticalLayoutGroup>();l.spacing=10;l.padding=new RectOffset(0,3,0,8);l.childControlWidth=true;l.childControlHeight=true;l.childForceExpandWidth=true;l.childForceExpandHeight=false;
        // The fitter sets the content height to the sum of its children's preferred heights, which
        // gives the ScrollRect its clamped range.
        cont.gameObject.AddComponent<ContentSizeFitter>().verticalFit=ContentSizeFitter.FitMode.PreferredSize;
        s.viewport=viewport;s.content=cont;
        var scrollbar=Panel("Scrollbar",r,new Vector2(1,0),Vector2.one,new Vector2(-8,0),Vector2.zero,new Color(.81f,.83f,.74f));
        var handle=Panel("Handle",scrollbar,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,Green);
        var sb=scrollbar.gameObject.AddComponent<Scrollbar>();
        sb.handleRect=handle;sb.targetGraphic=handle.GetComponent<Image>();
        sb.direction=Scrollbar.Direction.BottomToTop;
        s.verticalScrollbar=sb;
        s.verticalScrollbarVisibility=ScrollRect.ScrollbarVisibility.AutoHide;
        return cont;
    }
    RectTransform Row(Transform parent,string name,int height,Color? color=null)
    {
        var r=Panel(name,parent,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,color??Pale);
        r.GetComponent<Image>().raycastTarget=false;
        // A vertical layout reads this preferred height, while the disabled raycast keeps the row
        // background from intercepting pointer events.
        r.gameObject.AddComponent<LayoutElement>().preferredHeight=height;return r;
    }
    /// <summary>
    /// Destroy only happens at the end of the frame, so children are deactivated first; layout
    /// groups then ignore them and they stop rendering at once.
    /// </summary>
    void Clear(Transform p){foreach(Transform c in p){c.gameObject.SetActive(false);Destroy(c.gameObject);}}
    public void Create(StudyGame g)
    {
        game=g;
        StudyUiSkin.Retain();
        // The second font is used only when the first cannot be loaded.
        uiFont = Resources.Load<TMP_FontAsset>("InnMaruUiFont") ?? Resources.Load<TMP_FontAsset>("InnUiFont");
        previews = g.gameObject.AddComponent<StudyFacilityPreview>();
        var canvasGo=new GameObject("StudyCanvas",typeof(RectTransform),typeof(Canvas),typeof(CanvasScaler),typeof(GraphicRaycaster));
        Canvas=canvasGo.GetComponent<Canvas>();Canvas.renderMode=RenderMode.ScreenSpaceOverlay;Canvas.sortingOrder=20;
        root=(RectTransform)canvasGo.transform;
        var scaler=canvasGo.GetComponent<CanvasScaler>();
        // The reference size shrinks as UiScale grows: a UiScale of 1.25 gives 1152x720, so every
        // element appears 25% larger. Expand keeps the whole reference area visible.
        scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;scaler.referenceResolution=new Vector2(1440,900)/StudyPreferences.UiScale;
        scaler.screenMatchMode=CanvasScaler.ScreenMatchMode.Expand;
        // An EventSystem is created only when none exists, so the scene keeps a single one.
        if(FindAnyObjectByType<EventSystem>()==null)
        {
            var es=new GameObject("EventSystem",typeof(EventSystem),typeof(InputSystemUIInputModule));
            es.GetComponent<InputSystemUIInputModule>().AssignDefaultActions();
        }
        CreateReceptionShell();
        // Setting header enables Tick, so it must follow CreateReceptionShell, which provides
        // dateText.
        header=dateText;
        // Forcing a canvas update gives rect sizes real values before the first TickLayout and
        // Refresh.
        Canvas.ForceUpdateCanvases();
        TickLayout();
        Refresh();
    }
    public void Tick()
    {
        if(header==null)return;
        // Unscaled time lets the town view end even while game time is paused or scaled.
        if(restoreTownView!=null && Time.unscaledTime>=townViewUntil) FinishChampionTown();
        var s=game.Save;
        TickLayout();
        TickSettingsDisplay();
        TickRacing();
        if(lastMonth!=s.month){
            // The label month is clamped below the limit: with a limit of 12, month 12 shows as
            // 11.
            int labelledMonth=Mathf.Min(s.month,StudyRules.MonthLimit(s)-1);
            dateText.text=TownCalendar.Label(labelledMonth);
            game.World.Landscape?.SetSeason(labelledMonth,false);lastMonth=s.month;
        }
        if(lastCash!=s.cash){cashText.text=StudyRules.Money(s.cash);cashText.color=s.cash<0?Red:Ink;lastCash=s.cash;}
        if(lastRep!=s.reputation||lastNights!=s.totalNights){reputationText.text=
            $"評判 <size=27>{s.reputation}</size><size=15> / 100</size>";
            reputationNights.text=$"累計 {s.totalNights:#,0} 人泊";
            lastRep=s.reputation;lastNights=s.totalNights;}
        TickGuidance();
        // A floor button is selected only in the interior view, and only for the current floor.
        for(int i=0;i<floorButtons.Count;i++) SetButtonSelected(floorButtons[i],game.World.Interior && game.World.CurrentFloor==i);
        phaseText.text=game.Phase==StudyPhase.Operating?(game.Paused?"営業を一時停止":"ただいま営業中"):
            game.Phase==StudyPhase.Results?"今月の営業を終えました":"開店準備";
        // Later assignments to phaseText override earlier ones, so the unsaved-changes message
        // wins over the demo-complete message.
        phaseText.color=game.SaveError==null?TravelCream:(Color)new Color32(255,195,174,255);
        RefreshFinalAssessmentBanner();
        if(StudyDemo.Complete(s))phaseText.text="体験版の営業期間終了";
        if(game.SaveError!=null)phaseText.text="未保存の変更があります";
        if(monthFill!=null)monthFill.fillAmount=game.Progress;
        // The day is 1 + floor(Progress × days), clamped to 1..days. With 30 days, a Progress of
        // 0.5 gives 16, and 1.0 gives 31, which is clamped to 30.
        time.text=game.Phase==StudyPhase.Operating?
            $"{Mathf.Clamp(1+Mathf.FloorToInt(game.Progress*StudyRules.Days(s.month)),1,StudyRules.Days(s.month))}日 / {StudyRules.Days(s.month)}日　・　"
                +$"{game.Speed}倍速　{(game.Paused?"停止中":"代表客の街歩きを表示")}":
            game.Tool.HasValue?
            "建設中："+StudyRules.Def(game.Tool.Value).name+$"　 {StudyKeyBindings.Name(StudyCommand.RotateBuilding)} 回転 / Esc 解除":
            (game.World.Interior?$"{game.World.CurrentFloor+1}階の室内":"街の外観")+"　・　ホイール 拡縮 / 右ドラッグ 移動";
        if(game.Phase==StudyPhase.Operating && game.World.ApproachUnderConstruction) time.text+="　・　入口道を舗装中";
        // When vehicles are present, the whole status line is replaced, which drops the paving
        // note.
        if(game.Phase==StudyPhase.Operating && game.World.TransportVehicleCount>0)
            time.text=$"{Mathf.Clamp(1+Mathf.FloorToInt(game.Progress*StudyRules.Days(s.month)),1,StudyRules.Days(s.month))}日 / {StudyRules.Days(s.month)}日 ・ {game.Speed}倍速 ・ 代表バス{game.World.TransportBusCount}台／車{game.World.TransportCarCount}台";
        if(game.World.ConnectionTraceVisible)time.text=game.World.ConnectionLegend;
        // The status bar stays hidden while a modal is open.
        worldStatus.gameObject.SetActive(!ModalOpen && (game.World.ConnectionTraceVisible||game.Phase==StudyPhase.Operating||game.Tool.HasValue));
        TickWorldTag();
        TickReception();
        // The finance quick view and the world status bar take turns, so only one is shown at a
        // time.
        if(financeQuick!=null) financeQuick.gameObject.SetActive(!worldStatus.gameObject.activeSelf);
        TickNews();
        RefreshSandboxHud();
        RefreshTutorialHud();
        TickBusinessSubtitle();
        TickAchievementNotice();
        TickConstructionReaction();
    }
    MonthReport LatestOperatingReport=>game.Last;
    MonthReport RecordedReport(MonthReport candidate=null)
    {
        // Returns the saved history entry for the candidate's month, or null when none is
        // recorded.
        if(candidate!=null) return game.Save.history.FirstOrDefault(r=>r.month==candidate.month);
        return game.Last;
    }
    /// <summary>
    /// Picks the newest history entry with a valid assessment, or null when none exists.
    /// </summary>
    MonthReport RecordedAssessmentReport=>game.Save.history.LastOrDefault(r=>r.assessment?.Valid==true);
    static string RecordedResultText(string value)=>
        (value??"").Replace("営業見通し","営業結果").Replace("固定費が売上を上回っています。空室・人件費・宣伝費を見直しましょう。","赤字です。帳簿で費用の内訳を確認しましょう。");
}
}
