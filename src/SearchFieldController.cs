using UnityEngine;

namespace HammerSearch
{
    /// <summary>
    /// Carries the small pieces of per-frame work the field needs while the build menu is
    /// open: the focus hotkey and the Escape that leaves the field.
    /// </summary>
    internal sealed class SearchFieldController : MonoBehaviour
    {
        /// <summary>
        /// One controller per HUD; OnDestroy releases the slot so Attach can add a new one to the
        /// next HUD.
        /// </summary>
        private static SearchFieldController _instance;

        public static void Attach()
        {
            if (_instance != null) return;

            Hud hud = Hud.instance;
            // Without a HUD there is nothing to attach to; a later Attach call retries.
            if (hud == null) return;

            _instance = hud.gameObject.AddComponent<SearchFieldController>();
        }

        private void Update()
        {
            if (!Hud.IsPieceSelectionVisible())
            {
                // Closing the menu leaves the caret wherever it was, which then steals the
                // hotkey and the movement keys the moment the menu reopens.
                if (SearchFieldUI.IsFocused) SearchFieldUI.Blur();
                return;
            }

            // While focused the hotkey is not checked, so typing the hotkey's letter into the
            // field does not refocus it.
            if (SearchFieldUI.IsFocused)
            {
                // Escape leaves the field.
                if (Input.GetKeyDown(KeyCode.Escape)) SearchFieldUI.Blur();
                return;
            }

            if (SearchConfig.FocusKey.Value.IsDown()) SearchFieldUI.Focus();
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }
    }
}
