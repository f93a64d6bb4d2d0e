/*
 * Declares a MonoBehaviour component that has no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DralaRo
{
 public sealed class StudySettingsJournalScope : MonoBehaviour{}
}
