using HarmonyLib;

namespace HammerSearch
{
    /// <summary>
    /// Runs after Valheim has built the current category's piece list and before it is drawn.
    /// This is the chokepoint: the category tab, the buildables-only toggle, and the
    /// build-menu quick-select keys all go through <see cref="PieceTable.UpdateAvailable"/>,
    /// so filtering here covers every way of bringing pieces on screen at once.
    /// </summary>
    [HarmonyPatch(typeof(PieceTable), nameof(PieceTable.UpdateAvailable))]
    internal static class PieceTableUpdateAvailablePatch
    {
        /// <summary>
        /// Runs after the game has filled the available list, so the filter narrows the list the
        /// game just built.
        /// </summary>
        private static void Postfix(PieceTable __instance) => SearchState.ApplyFilter(__instance);
    }

    /// <summary>
    /// Stops WASD from steering the character while the caret is in the search field.
    /// </summary>
    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class PlayerTakeInputPatch
    {
        /// <summary>
        /// Only ever turns input off; the game's own false result is never changed to true.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (SearchFieldUI.IsFocused) __result = false;
        }
    }

    /// <summary>
    /// Registers the console commands once the terminal initializes.
    /// </summary>
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    internal static class TerminalInitTerminalPatch
    {
        private static void Postfix() => ConsoleCommands.Register();
    }

    /// <summary>
    /// Builds the search field once the HUD object exists.
    /// </summary>
    [HarmonyPatch(typeof(Hud), "Awake")]
    internal static class HudAwakePatch
    {
        /// <summary>
        /// The index is cleared before the field is built so a new HUD never reads search keys
        /// cached against the previous one.
        /// </summary>
        private static void Postfix(Hud __instance)
        {
            PieceIndex.Clear();
            SearchFieldUI.Create(__instance);
            SearchFieldController.Attach();
        }
    }

    /// <summary>Removes the field and drops the index when the HUD goes away.</summary>
    [HarmonyPatch(typeof(Hud), "OnDestroy")]
    internal static class HudOnDestroyPatch
    {
        private static void Postfix()
        {
            SearchFieldUI.Destroy();
            PieceIndex.Clear();
        }
    }

    /// <summary>
    /// Shows or hides the field with the build menu.
    /// </summary>
    [HarmonyPatch(typeof(Hud), nameof(Hud.TogglePieceSelection))]
    internal static class HudTogglePieceSelectionPatch
    {
        /// <summary>
        /// The field and controller are created here too, in case they did not exist when the HUD
        /// woke up.
        /// </summary>
        private static void Postfix(Hud __instance)
        {
            if (!SearchFieldUI.Exists) SearchFieldUI.Create(__instance);

            SearchFieldController.Attach();

            if (Hud.IsPieceSelectionVisible())
            {
                if (SearchConfig.FocusOnOpen.Value) SearchFieldUI.Focus();
            }
            else
            {
                SearchFieldUI.Blur();
                // The filter is cleared only on close and only when persistence is off; opening
                // the menu never clears it.
                if (!SearchConfig.KeepFilterOnClose.Value) SearchState.ClearEverywhere();
            }
        }
    }
}
