/*
 * Builds the stepper rows of the recruitment terms panel and the task that commits the edited
 * terms. Option wires the minus and plus buttons to a callback that receives the current draft
 * value ±1. RecruitmentTask clamps the wage, yields a frame, saves the draft, and reloads it from
 * the save.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
    // Rows of the recruitment terms panel: 0 salary, 1 hours, 2 days off, 3 role.
    RectTransform StepField(string name,string label,int row){
        // Rows are 86 units apart from top -50, each 84 tall; row 2 spans -306 to -222.
        Transform terms=modal.Find("Card/RecruitmentTerms");float top=-50-row*86;
        RectTransform field=Rect(name,terms,new Vector2(0,1),Vector2.one,new Vector2(12,top-84),new Vector2(-12,top));
        Text("FieldLabel",field,label,new Vector2(0,1),Vector2.one,new Vector2(2,-30),new Vector2(-2,0),17,Muted,TextAlignmentOptions.MidlineLeft);
        return field;
    }
    /// <summary>
    /// Rows 1 and 2 read hours and days off; every other row reads targetRole.
    /// </summary>
    int RecruitmentOption(int row)=>row==1?recruitmentDraft.dailyHours:row==2?recruitmentDraft.weeklyDaysOff:recruitmentDraft.targetRole;
    void Option(string name,string label,int row,Action<int> changed,out TextMeshProUGUI valueText){
        RectTransform field=StepField(name,label,row);
        // The callback receives the unclamped ±1 value; both buttons are disabled while
        // game.Locked.
        Button(name+"Minus",field,"－",Vector2.zero,Vector2.zero,new Vector2(2,6),new Vector2(49,50),()=>changed(RecruitmentOption(row)-1),!game.Locked);
        valueText=Text(name+"Value",field,"",Vector2.zero,new Vector2(1,0),new Vector2(59,6),new Vector2(-59,50),20,Ink,TextAlignmentOptions.Center);
        Button(name+"Plus",field,"＋",new Vector2(1,0),new Vector2(1,0),new Vector2(-49,6),new Vector2(-2,50),()=>changed(RecruitmentOption(row)+1),!game.Locked);
    }
    IEnumerator RecruitmentTask(){
        ReadRecruitmentSalary();
        recruitmentDraft.monthlyWage=RecruitmentRules.ClampWage(game.Save,recruitmentDraft.monthlyWage);
        yield return null;
        // A failed save throws with SaveError or a fallback message, for the task's caller to
        // handle.
        if(!game.SetRecruitmentTerms(recruitmentDraft))throw new InvalidOperationException(game.SaveError??"営業前に事務室で更新できます。");
        // The draft is replaced with the stored terms, so the panel shows what was actually saved.
        recruitmentDraft=RecruitmentRules.Current(game.Save);
    }
}}
