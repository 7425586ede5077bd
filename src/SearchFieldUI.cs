/*
 * Manages the one build-menu search field through static state that starts out empty. Create
 * builds the field once under the build-menu window, and Destroy removes it and nulls every
 * reference so a later Create can build it again. Text the user types goes from the input field's
 * onValueChanged into SearchState.SetText and also updates the clear button. Focus and Blur move
 * the caret in and out of the field, and IsFocused is what the Player.TakeInput postfix reads to
 * block movement while the user types.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GUIFramework;
using TMPro;

namespace HammerSearch
{
    /// <summary>
    /// The text field drawn above the piece grid while the build menu is open.
    ///
    /// Built as a GUI Framework <see cref="GuiInputField"/> and parented to the build-menu
    /// window. It is kept inactive while it is being assembled and activated at the end.
    /// </summary>
    internal static class SearchFieldUI
    {
        /// <summary>
        /// The background is black at 65% opacity. The placeholder uses the same warm tint as the
        /// text, but at 40% alpha.
        /// </summary>
        private static readonly Color FieldBackground = new Color(0f, 0f, 0f, 0.65f);
        private static readonly Color FieldText = new Color(1f, 0.95f, 0.85f, 1f);
        private static readonly Color PlaceholderText = new Color(1f, 0.95f, 0.85f, 0.4f);

        /// <summary>
        /// A non-null root means the field exists. Both Exists and Create's early return depend on
        /// this.
        /// </summary>
        private static GameObject _root;
        private static GuiInputField _input;
        private static GameObject _clearButton;

        /// <summary>
        /// True while the caret is in the field; movement input is suppressed while it is.
        /// </summary>
        public static bool IsFocused => _input != null && _root != null && _root.activeInHierarchy && _input.isFocused;

        public static bool Exists => _root != null;

        public static void Create(Hud hud)
        {
            if (hud == null || hud.m_pieceSelectionWindow == null) return;
            // Create is called from both Hud.Awake and TogglePieceSelection, and this check stops
            // the second call from building a second field.
            if (_root != null) return;

            try
            {
                Build(hud);
            }
            catch (Exception e)
            {
                HammerSearchPlugin.Log.LogError("Failed to build the search field: " + e);
                // Removes a half-built root and clears the references, so Exists becomes false and
                // the next menu toggle tries to build the field again.
                Destroy();
            }
        }

        public static void Destroy()
        {
            // Destroying the root also destroys its children: the viewport, the labels and the
            // clear button. Unity carries out the destroy at the end of the frame, so the
            // references are nulled here to make Exists false right away.
            if (_root != null) UnityEngine.Object.Destroy(_root);
            _root = null;
            _input = null;
            _clearButton = null;
        }

        /// <summary>Puts the caret in the field, if it is on screen.</summary>
        public static void Focus()
        {
            // Does nothing while the build window is hidden, so focus cannot go to a field that is
            // not on screen.
            if (_input == null || _root == null || !_root.activeInHierarchy) return;

            _input.Select(); // SetSelectedGameObject(_input) for the EventSystem
            _input.ActivateInputField();
        }

        /// <summary>
        /// Leaves the field and drops the event-system selection if it is still the field.
        /// </summary>
        public static void Blur()
        {
            if (_input == null) return;

            _input.DeactivateInputField(false);
            // The selection is cleared only if the EventSystem still has the field selected, so a
            // selection that has already moved to another object is left alone.
            EventSystemHelper.ClearSelection(_input.gameObject);
        }

        /// <summary>
        /// Replaces the field's text.
        /// </summary>
        public static void SetText(string text)
        {
            if (_input == null) return;
            // Null is stored as an empty string, so SyncClearButton can read text.Length directly.
            _input.text = text ?? string.Empty;
        }

        public static void SyncClearButton()
        {
            if (_clearButton == null || _input == null) return;
            // Any non-empty text shows the button, so "a" shows it and "" hides it. SetActive is
            // called only when the state actually changes.
            bool any = _input.text.Length > 0;
            if (_clearButton.activeSelf != any) _clearButton.SetActive(any);
        }

        private static void Build(Hud hud)
        {
            RectTransform parent = hud.m_pieceSelectionWindow.transform as RectTransform;
            // If the window has no RectTransform, nothing is built and _root stays null.
            if (parent == null) return;

            TMP_FontAsset font = ResolveFont(hud);

            _root = new GameObject("HammerSearchField", typeof(RectTransform));
            // The root stays inactive while components are added, so the input field's Awake and
            // OnEnable are delayed until its viewport, text and placeholder have been assigned.
            _root.SetActive(false);
            var rootRect = (RectTransform)_root.transform;
            rootRect.SetParent(parent, false);
            rootRect.anchorMin = new Vector2(0.5f, 1f);
            rootRect.anchorMax = new Vector2(0.5f, 1f);
            // The anchor is the window's top centre and the pivot is the field's bottom centre, so
            // the field sits above the window. With the defaults, the field spans 280 pixels wide
            // and runs from 12 to 44 pixels above the window's top edge.
            rootRect.pivot = new Vector2(0.5f, 0f);
            rootRect.sizeDelta = new Vector2(SearchConfig.FieldWidth.Value, SearchConfig.FieldHeight.Value);
            // 12 above the window top edge.
            rootRect.anchoredPosition = new Vector2(SearchConfig.OffsetX.Value, 12f + SearchConfig.OffsetY.Value);

            var image = _root.AddComponent<Image>();
            image.color = FieldBackground;
            image.raycastTarget = true;

            // RectMask2D clips text that overruns a narrow field.
            var viewport = new GameObject("Viewport", typeof(RectTransform));
            var viewportRect = (RectTransform)viewport.transform;
            viewportRect.SetParent(rootRect, false);
            viewport.AddComponent<RectMask2D>();
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = new Vector2(10f, 4f);
            // The right inset equals the field height, which leaves room for the clear button. At
            // a height of 32 the button takes 4 to 28 pixels from the right edge, and the text
            // stops 32 pixels from that edge.
            viewportRect.offsetMax = new Vector2(-SearchConfig.FieldHeight.Value, -4f);

            TextMeshProUGUI text = CreateLabel("Text", viewportRect, font, FieldText);
            TextMeshProUGUI placeholder = CreateLabel("Placeholder", viewportRect, font, PlaceholderText);
            placeholder.text = "Search pieces or materials";

            _input = _root.AddComponent<GuiInputField>();
            _input.VirtualKeyboardTitle = "Search pieces";
            _input.textViewport = viewportRect;
            _input.textComponent = text;
            _input.placeholder = placeholder;
            _input.fontAsset = font;
            _input.pointSize = 16f;
            _input.lineType = TMP_InputField.LineType.SingleLine;
            // Rich text is off so that any angle brackets the user types are kept as literal
            // characters.
            _input.richText = false;
            // Escape leaves the field without restoring the pre-edit text.
            _input.restoreOriginalTextOnEscape = false;
            _input.caretColor = FieldText;
            _input.customCaretColor = true;
            _input.selectionColor = new Color(0.6f, 0.5f, 0.3f, 0.5f);
            // Makes the input field's colour transitions act on the dark background image.
            _input.targetGraphic = image;

            // The restored search text is set before the listener is attached, so rebuilding the
            // field does not send the same text to SearchState again.
            _input.text = SearchState.Text;
            _input.onValueChanged.AddListener(OnValueChanged);

            _clearButton = CreateClearButton(rootRect, font);
            // Called once after building, so a restored non-empty search shows the clear button at
            // once.
            SyncClearButton();

            _root.SetActive(true);

            HammerSearchPlugin.Log.LogInfo("Search field added to the build menu.");
        }

        private static void OnValueChanged(string value)
        {
            // Any exception from filtering is logged here and does not propagate into the input
            // field's value-changed event.
            try
            {
                SearchState.SetText(value);
                SyncClearButton();
            }
            catch (Exception e)
            {
                HammerSearchPlugin.Log.LogError("Search update failed: " + e);
            }
        }

        private static GameObject CreateClearButton(RectTransform parent, TMP_FontAsset font)
        {
            // The button is square and 8 pixels shorter than the field, so it has 4 pixels of
            // margin above and below.
            float size = SearchConfig.FieldHeight.Value - 8f;

            var go = new GameObject("Clear", typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(1f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(1f, 0.5f);
            rect.sizeDelta = new Vector2(size, size);
            // Vertically centred, with a 4 pixel gap from the field's right edge.
            rect.anchoredPosition = new Vector2(-4f, 0f);

            Image image = go.AddComponent<Image>();
            image.color = new Color(1f, 1f, 1f, 0.08f);
            image.raycastTarget = true;

            TextMeshProUGUI label = CreateLabel("X", rect, font, FieldText);
            label.text = "×";
            label.fontSize = 22f;
            label.alignment = TextAlignmentOptions.Center;
            // Only the button's image receives the pointer; the glyph label is ignored by
            // raycasts.
            label.raycastTarget = false;

            Button button = go.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(OnClearClicked);

            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1f, 0.85f, 0.6f, 1f);
            colors.pressedColor = new Color(0.8f, 0.65f, 0.4f, 1f);
            button.colors = colors;

            return go;
        }

        private static void OnClearClicked()
        {
            try
            {
                SetText(string.Empty);
                // Focus is dropped after the text is cleared, so the movement keys work again
                // straight away.
                Blur();
                SyncClearButton();
            }
            catch (Exception e)
            {
                HammerSearchPlugin.Log.LogError("Clearing the search failed: " + e);
            }
        }

        private static TextMeshProUGUI CreateLabel(string name, RectTransform parent, TMP_FontAsset font, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            // The label fills its parent with zero offsets, and the clipping comes from the
            // parent's RectMask2D.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            if (font != null) tmp.font = font;
            tmp.color = color;
            tmp.fontSize = 16f;
            tmp.alignment = TextAlignmentOptions.Left;
            // With no wrapping and overflow allowed, a long query stays on one line and the
            // viewport mask cuts off the part that does not fit.
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.richText = false;

            return tmp;
        }

        /// <summary>
        /// Reuses a font from the build HUD so the field matches it; returns null, leaving the
        /// TMP default, when none is found.
        /// </summary>
        private static TMP_FontAsset ResolveFont(Hud hud)
        {
            // Fonts are tried in order: the build-selection label, then the piece description,
            // then any TMP_Text under the HUD, including inactive ones.
            if (hud.m_buildSelection != null && hud.m_buildSelection.font != null)
                return hud.m_buildSelection.font;

            if (hud.m_pieceDescription != null && hud.m_pieceDescription.font != null)
                return hud.m_pieceDescription.font;

            TMP_Text any = hud.GetComponentInChildren<TMP_Text>(true);
            if (any != null && any.font != null) return any.font;

            HammerSearchPlugin.Log.LogWarning(
                "Could not find a font on the build HUD; the search field will use the TMP default.");
            return null;
        }
    }
}
