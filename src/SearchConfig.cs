/*
 * Holds the mod's settings as static ConfigEntry fields, all filled in by Bind from the plugin's
 * ConfigFile. Bind runs first in the plugin's Awake, and every other reader of these fields
 * depends on that order, because each field is null until Bind has run. The entries fall into
 * General, Search, Input and Layout sections, and each one carries a default and a description
 * that BepInEx writes to the config file.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace HammerSearch
{
    internal static class SearchConfig
    {
        /// <summary>
        /// The plugin's Awake checks this before any Harmony patch is applied. When it is false
        /// nothing is patched, so none of the other settings have any effect.
        /// </summary>
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<bool> MatchMaterials;
        /// <summary>
        /// PieceIndex compares this with the value it cached, so changing it throws away the cached
        /// search keys the next time InvalidateIfStale runs.
        /// </summary>
        public static ConfigEntry<bool> MatchDescriptions;
        public static ConfigEntry<bool> AutoSwitchCategory;
        /// <summary>
        /// Read when the build menu closes, where false clears the search, and written by the
        /// hammersearch_persist console command.
        /// </summary>
        public static ConfigEntry<bool> KeepFilterOnClose;
        /// <summary>
        /// The default is F as the main key with LeftControl as a modifier, so Ctrl+F. It is
        /// checked every frame while the menu is open and the field does not have focus.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> FocusKey;
        public static ConfigEntry<bool> FocusOnOpen;
        /// <summary>
        /// The layout values are read when the field is built, so a change shows only once the
        /// field is created again.
        /// </summary>
        public static ConfigEntry<float> FieldWidth;
        /// <summary>
        /// Besides the field's height, this sets the clear button size (height minus 8) and the
        /// viewport's right inset. With the default of 32 the button is 24 pixels square.
        /// </summary>
        public static ConfigEntry<float> FieldHeight;
        public static ConfigEntry<float> OffsetX;
        public static ConfigEntry<float> OffsetY;

        public static void Bind(ConfigFile cfg)
        {
            Enabled = cfg.Bind(
                "General", "Enabled", true,
                "Master switch. When false the mod applies no patches at all.");

            MatchMaterials = cfg.Bind(
                "Search", "MatchMaterials", true,
                "Also match a piece when the typed text matches one of its build materials, " +
                    "so typing 'stone' lists everything built from stone. Name matches always rank first.");

            MatchDescriptions = cfg.Bind(
                "Search", "MatchDescriptions", false,
                "Also match against the piece description. Widens results considerably; off by default.");

            AutoSwitchCategory = cfg.Bind(
                "Search", "AutoSwitchCategory", true,
                "When the current build category has no matches, jump to the first category " +
                    "that does. Without this you have to click through the tabs to find where " +
                    "your matches landed.");

            KeepFilterOnClose = cfg.Bind(
                "Search", "KeepFilterOnClose", true,
                "Keep the filter after the build menu closes, so reopening shows the same " +
                    "filtered list and piece cycling stays within the matches. Turn it off to " +
                    "have the search reset every time the menu closes. Toggle in-game from " +
                    "the F5 console with: hammersearch_persist");

            FocusKey = cfg.Bind(
                "Input", "FocusKey", new KeyboardShortcut(KeyCode.F, KeyCode.LeftControl),
                "Pressed while the build menu is open, puts the caret in the search field. " +
                    "Press Escape to leave the field.");

            FocusOnOpen = cfg.Bind(
                "Input", "FocusOnOpen", false,
                "Focus the search field automatically whenever the build menu opens. " +
                    "Convenient for typing, but it swallows movement keys until you press Escape.");

            FieldWidth = cfg.Bind(
                "Layout", "FieldWidth", 280f,
                "Width of the search field, in pixels.");

            FieldHeight = cfg.Bind(
                "Layout", "FieldHeight", 32f,
                "Height of the search field, in pixels.");

            OffsetX = cfg.Bind(
                "Layout", "OffsetX", 0f,
                "Horizontal nudge from the default position (top of the build menu). " +
                    "Use this if another UI mod overlaps the field.");

            OffsetY = cfg.Bind(
                "Layout", "OffsetY", 0f,
                "Vertical nudge from the default position.");
        }
    }
}
