/*
 * Adds small builders to the HUD that layer styling on top of the class's Rect, Text, Button,
 * Panel, Row, Scroll and Modal helpers. The journal-style buttons are created white and then
 * coloured by SetSettingsButtonChoice, which can be called again later to move the selection.
 * OpenModal keeps the modal's scroll area in content, and MakeInput, MakeText and MakeButton each
 * add one fixed-height row to a given parent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DralaRo
{
public sealed partial class StudyHud : MonoBehaviour
{
    RectTransform content;
    /// <summary>
    /// Weights the channels with the Rec. 709 luma coefficients, so pure green gives .7152 and
    /// white gives 1.
    /// </summary>
    static float Luminance(Color c)=>c.r*.2126f+c.g*.7152f+c.b*.0722f;
    string Money(long value)=>StudyRules.Money(value);
    RectTransform FlatPaper(string name,Transform parent,Vector2 min,Vector2 max,Vector2 a,Vector2 b,Color color)
    {
        var rt=Rect(name,parent,min,max,a,b);
        // The image catches raycasts only when it has no Button above it; inside a button it stays
        // decorative.
        var img=rt.gameObject.AddComponent<Image>();img.color=color;img.raycastTarget=rt.GetComponentInParent<Button>()==null;
        return rt;
    }
    void ReceptionHeading(TextMeshProUGUI text)
    {
        // When a header font is set, its own look replaces bold. Without one, the current font is
        // bolded instead.
        if(headerFont!=null){text.font=headerFont;text.fontStyle=FontStyles.Normal;}else text.fontStyle=FontStyles.Bold;
        // Recomputes the mesh padding after the font or style change.
        text.UpdateMeshPadding();
    }
    TextMeshProUGUI BookLabel(string name,Transform parent,string text,Vector2 min,Vector2 max,Vector2 a,Vector2 b,int size,Color color,TextAlignmentOptions align=TextAlignmentOptions.TopLeft)
    {
        var t=Text(name,parent,text,min,max,a,b,size,color,align);t.lineSpacing=0;return t;
    }
    Graphic BookArt(string name,Transform parent,Vector2 min,Vector2 max,Vector2 a,Vector2 b,bool raycast=false,Color? tint=null)
    {
        // The art component is returned as a Graphic, so it gets a CanvasRenderer to draw into. A
        // tint is applied only when one is passed; otherwise the component's own tint stays.
        var r=Rect(name,parent,min,max,a,b);r.gameObject.AddComponent<CanvasRenderer>();
        var art=r.gameObject.AddComponent<StudyFacilityBookArt>();art.raycastTarget=raycast;
        if(tint.HasValue)art.tint=tint.Value;
        return art;
    }
    // 手帳風の頁で使うボタン。chosen は選択中の頁、accent は朱の印。
    Button SettingsButton(string name,Transform parent,string label,Vector2 min,Vector2 max,Vector2 a,Vector2 b,Action action,bool chosen=false,bool enabled=true,bool accent=false)
    {
        // The button is built on white with its label turned green, and then
        // SetSettingsButtonChoice overwrites both.
        var button=Button(name,parent,label,min,max,a,b,action,enabled,Color.white);
        button.GetComponentInChildren<TextMeshProUGUI>().color=Green;
        SetSettingsButtonChoice(button,chosen,accent);
        return button;
    }
    void SetSettingsButtonChoice(Button button,bool chosen,bool accent)
    {
        var colors=button.colors;
        colors.normalColor=chosen?new Color(1,.94f,.78f):new Color(.94f,.94f,.88f);colors.selectedColor=new Color(.94f,.86f,.68f);
        colors.highlightedColor=new Color(1,.96f,.84f);colors.pressedColor=new Color(.87f,.8f,.65f);colors.disabledColor=new Color(.89f,.89f,.84f,.55f);
        // Snaps the target graphic to the normal or disabled colour with zero duration, matching
        // the button's current interactable state.
        button.colors=colors;button.targetGraphic.CrossFadeColor(button.interactable?colors.normalColor:colors.disabledColor,0,true,true);
        // The label turns red when the button is chosen or accented; otherwise it is green.
        button.GetComponentInChildren<TextMeshProUGUI>().color=chosen||accent?JournalRed:Green;
        var stripe=ButtonContent(button.transform).Find("SelectedStripe");
        // The stripe, if the content has one, shows only while chosen. It is red for accent and
        // gold otherwise.
        if(stripe!=null){stripe.gameObject.SetActive(chosen);stripe.GetComponent<Image>().color=accent?JournalRed:Gold;}
    }
    // 入力欄・説明・ボタンを縦に並べる簡易な画面（content に積む）。
    void OpenModal(string title,int width,int height)
    {
        var card=Modal(title,width,height);
        // The insets leave 80 px at the top for the modal title and about 30 px at the other
        // edges.
        content=Scroll("ModalContent",card,new Vector2(30,28),new Vector2(-30,-80));
    }
    TMP_InputField MakeInput(RectTransform parent)
    {
        var row=Panel("ModalInput",parent,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,Color.white);
        // Gives the row a fixed 52 px height in the stacking layout.
        row.gameObject.AddComponent<LayoutElement>().preferredHeight=52;
        var input=row.gameObject.AddComponent<TMP_InputField>();
        var viewport=Rect("TextViewport",row,Vector2.zero,Vector2.one,new Vector2(12,4),new Vector2(-12,-4));
        // The viewport is inset 12 px by 4 px, and RectMask2D clips text that runs past it.
        viewport.gameObject.AddComponent<RectMask2D>();
        input.textViewport=viewport;
        input.textComponent=Text("InputText",viewport,"",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,23,Ink,TextAlignmentOptions.MidlineLeft);
        // Falls back to game.Font when no UI font is set. The field accepts only a single line of
        // integer digits.
        input.fontAsset=uiFont!=null?uiFont:game.Font;input.contentType=TMP_InputField.ContentType.IntegerNumber;
        input.lineType=TMP_InputField.LineType.SingleLine;input.targetGraphic=row.GetComponent<Image>();
        return input;
    }
    TextMeshProUGUI MakeText(RectTransform parent,string text)
    {
        var row=Row(parent,"ModalText",132,Paper);
        return Text("ModalTextBody",row,text,Vector2.zero,Vector2.one,new Vector2(14,10),new Vector2(-14,-10),19);
    }
    Button MakeButton(RectTransform parent,string label,Action action,int width=240,int height=46)
    {
        var row=Row(parent,"ModalAction",height+6,Color.clear);
        // The row is 6 px taller than the button. With the defaults, a 52 px row holds a 46 px
        // button from y 3 to -3, pinned to the left edge and 240 px wide.
        return Button(label,row,label,Vector2.zero,new Vector2(0,1),new Vector2(0,3),new Vector2(width,-3),action);
    }
}
}
