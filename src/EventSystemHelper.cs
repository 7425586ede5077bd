using UnityEngine;
using UnityEngine.EventSystems;

namespace HammerSearch
{
    /// <summary>
    /// Small utilities shared by the search field.
    /// </summary>
    internal static class EventSystemHelper
    {
        /// <summary>
        /// Drops the selection only when it is still the given object, or unconditionally
        /// when no owner is given.
        /// </summary>
        public static void ClearSelection(GameObject owner)
        {
            EventSystem es = EventSystem.current;
            if (es == null) return;

            if (owner == null || es.currentSelectedGameObject == owner)
                es.SetSelectedGameObject(null);
        }
    }
}
