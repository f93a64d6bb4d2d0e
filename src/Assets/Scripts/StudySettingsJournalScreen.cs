using UnityEngine;
using UnityEngine.UI;
using TMPro;
using StudyButton=DralaRo.StudyRoundMenuButton;

namespace DralaRo
{
 public sealed class StudySettingsJournalScope : MonoBehaviour{}
}
