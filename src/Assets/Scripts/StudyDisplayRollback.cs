/*
 * Runs the stored rollback once when the component is disabled, clearing it first.
 */
namespace DralaRo {
    using System; using UnityEngine;
    public sealed class StudyDisplayRollback : MonoBehaviour { public Action rollback; private void OnDisable() { Action action = rollback; rollback = null; action?.Invoke(); } }
}
