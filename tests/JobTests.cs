/*
 * Drives the plug-in end to end. Each test loads it through World.Start, optionally with config
 * lines written first, then feeds Host.Run scripted steps: opening the build menu, pressing keys,
 * typing, clicking clear, console commands and language switches. The assertions read back the
 * field, each hammer tab's piece names, the selected category, movement, the config file and
 * captured console output.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;
using static Piece.PieceCategory;

namespace HammerSearch.Tests
{
    /// <summary>One test a job, through the plug-in as the example's host joins it.</summary>
    public class JobTests : World
    {
        /// <summary>
        /// Every Building piece in hammer order; a tab equal to this shows the filter has been
        /// lifted.
        /// </summary>
        private static readonly string[] AllBuilding = { "Wood wall", "Stone wall", "Stone floor", "Wood stair" };

        [Fact]
        public void Load_WritesTheConfigPatchesTheGameAndUnpatchesOnUnload()
        {
            Start();

            // Multiline makes ^ match at each line start, so this counts setting lines and skips
            // section headers: eleven settings are written on first load.
            Assert.Equal(11, Regex.Matches(ConfigText, "^\\w+ = ", RegexOptions.Multiline).Count);
            Assert.Contains("FocusKey = F + LeftControl", ConfigText);
            // Counts only methods whose Harmony patches are owned by the plug-in's GUID; unloading
            // must remove all six.
            Assert.Equal(6, PatchedMethods());

            Host.Unload();
            Assert.Equal(0, PatchedMethods());
        }

        [Fact]
        public void Load_DisabledInTheConfig_PatchesNothing()
        {
            // Written before Load, so the plug-in starts with Enabled = false and must build no
            // field and log a warning.
            Start("[General]", "Enabled = false");

            Assert.Equal(0, PatchedMethods());
            Assert.Null(Host.Field);
            Assert.Contains("[Warning: HammerSearch] HammerSearch is disabled", Output.ToString());
        }

        [Fact]
        public void Field_IsBuiltOnTheWindowWithTheHudFontAndConfigLayout_AndShowsWithTheMenu()
        {
            Start("[Layout]", "FieldWidth = 300", "OffsetY = 5");

            var rect = (RectTransform)Host.Field.transform;
            Assert.Same(Host.Hud.m_pieceSelectionWindow.transform, rect.parent);
            Assert.Equal(300f, rect.sizeDelta.x);
            Assert.Equal(17f, rect.anchoredPosition.y);
            Assert.Same(Host.Hud.m_buildSelection.font, Host.Field.textComponent.font);
            Assert.Equal("Search pieces or materials", ((TMP_Text)Host.Field.placeholder).text);
            Assert.False(Host.Field.gameObject.activeInHierarchy);

            Run("menu");
            Assert.True(Host.Field.gameObject.activeInHierarchy);
        }

        [Fact]
        public void Search_NarrowsEveryTabBestFirst()
        {
            Start();
            // Typing reaches the field only after the focus key; the default FocusKey is F +
            // LeftControl, as the config test asserts.
            Run("menu", "key F+LeftControl", "type stone");

            // Exact sequences are compared, so each tab must hold only its matches, in this order,
            // and Furniture, with no match, must be empty.
            Assert.Equal(new[] { "Campfire" }, Host.TabNames(Misc));
            Assert.Equal(new[] { "Stonecutter", "Forge" }, Host.TabNames(Crafting));
            Assert.Equal(new[] { "Stone wall", "Stone floor" }, Host.TabNames(Building));
            Assert.Empty(Host.TabNames(Furniture));
        }

        [Fact]
        public void AutoSwitch_SelectsTheFirstTabWithAMatch()
        {
            Start();
            Run("menu", "key F+LeftControl", "type bed");

            // Furniture is expected to be the first tab with a match for bed, so the hammer's
            // selection moves to it.
            Assert.Equal(Furniture, Host.Hammer.m_selectedCategory);
        }

        [Fact]
        public void ClearButton_ShowsWithTextAndEmptiesFieldAndFilter()
        {
            Start();
            Run("menu", "key F+LeftControl", "type stone");
            Assert.Contains("clear button: shown", Host.Describe());

            Run("click clear");
            // Clicking clear must empty the text, drop the caret and restore every Building piece.
            Assert.Equal("", Host.Field.text);
            Assert.False(Host.Field.isFocused);
            Assert.Equal(AllBuilding, Host.TabNames(Building));
            Assert.Contains("clear button: hidden", Host.Describe());
        }

        [Fact]
        public void Keys_FocusKeyTypesEscapeLeavesAndClosingBlurs()
        {
            Start();
            // The focus key before the menu opens does nothing, so the typed w never lands in the
            // field.
            Run("key F+LeftControl", "menu", "type w");
            Assert.False(Host.Field.isFocused);
            Assert.Equal("", Host.Field.text);

            // F alone is not the focus key; only the F + LeftControl chord gives the caret.
            Run("key F", "key F+LeftControl");
            Assert.True(Host.Field.isFocused);
            Run("key Escape");
            Assert.False(Host.Field.isFocused);

            Run("key F+LeftControl", "menu");
            Assert.False(Host.Field.isFocused);
        }

        [Fact]
        public void Keys_FocusOnOpenPutsTheCaretInTheField()
        {
            Start("[Input]", "FocusOnOpen = true");
            Run("menu");

            Assert.True(Host.Field.isFocused);
        }

        [Fact]
        public void Movement_IsOffOnlyWhileTheFieldHasTheCaret()
        {
            Start();
            Run("menu");
            // Movement stays on with the menu open; the caret in the field, not the open menu,
            // turns it off.
            Assert.True(Host.Movement);

            Run("key F+LeftControl");
            Assert.False(Host.Movement);

            Run("key Escape");
            Assert.True(Host.Movement);
        }

        [Fact]
        public void KeepFilterOnClose_KeepsTheFilterThroughCloseAndReopen()
        {
            Start();
            // The two extra menu steps close and reopen the window; persistence is on by default,
            // so the text and the narrowed tab survive.
            Run("menu", "key F+LeftControl", "type stone", "menu", "menu");

            Assert.Equal("stone", Host.Field.text);
            Assert.Equal(new[] { "Stone wall", "Stone floor" }, Host.TabNames(Building));
        }

        [Fact]
        public void KeepFilterOnClose_Off_ClosingClearsFieldAndTabs()
        {
            Start("[Search]", "KeepFilterOnClose = false");
            Run("menu", "key F+LeftControl", "type stone", "menu");

            Assert.Equal("", Host.Field.text);
            Assert.Equal(AllBuilding, Host.TabNames(Building));
        }

        [Fact]
        public void Console_PersistTogglesSetsSavesAndRejectsOtherWords()
        {
            Start();
            // With no argument the command flips the setting, from its default on to off, and
            // saves the file.
            Run("console hammersearch_persist");
            Assert.False(SearchConfig.KeepFilterOnClose.Value);
            Assert.Contains("KeepFilterOnClose = false", ConfigText);

            // Each word is the opposite of the one before, so every accepted spelling must really
            // change the value; case is ignored.
            var words = new Dictionary<string, bool> { ["on"] = true, ["0"] = false, ["YES"] = true, ["False"] = false, ["1"] = true, ["no"] = false, ["TRUE"] = true, ["Off"] = false };
            foreach (var (word, value) in words)
            {
                Run("console hammersearch_persist " + word);
                Assert.Equal(value, SearchConfig.KeepFilterOnClose.Value);
            }

            // An unknown word leaves the last value, false from Off, and prints the usage line.
            Run("console hammersearch_persist maybe");
            Assert.False(SearchConfig.KeepFilterOnClose.Value);
            Assert.Contains("Usage: hammersearch_persist [on|off]", Output.ToString());
        }

        [Fact]
        public void Console_PersistOffWithTheMenuClosedClearsALingeringFilter()
        {
            Start();
            // Closing the menu with persistence on leaves the filter lingering; turning
            // persistence off must then clear it at once.
            Run("menu", "key F+LeftControl", "type stone", "menu", "console hammersearch_persist off");

            Assert.Contains("Hammer Search: filter cleared.", Output.ToString());
            Assert.Equal("", Host.Field.text);
            Assert.Equal(AllBuilding, Host.TabNames(Building));
        }

        [Fact]
        public void Console_CommandIsRegisteredOnceWithItsOptions()
        {
            Start();
            Terminal.ConsoleCommand command = Terminal.commands["hammersearch_persist"];

            // Waking a second Terminal must not register the command anew; the same instance stays
            // in the table.
            new GameObject("SecondTerminal").AddComponent<Terminal>();

            Assert.Same(command, Terminal.commands["hammersearch_persist"]);
            Assert.Equal(new[] { "on", "off" }, command.OptionsFetcher());
        }

        [Fact]
        public void Language_SwitchMakesTheNewWordsSearchable()
        {
            Start();
            // The English search and clear run first, so the German query comes after the plug-in
            // has already searched once under English.
            Run("menu", "key F+LeftControl", "type bett", "click clear");
            Run("language German", "key F+LeftControl", "type bett");

            Assert.Equal(new[] { "Bett" }, Host.TabNames(Furniture));
        }

        [Fact]
        public void Hud_GoingAwayTakesTheFieldAndANewHudGetsOne()
        {
            Start();
            GameObject window = Host.Hud.m_pieceSelectionWindow;
            Object.Destroy(Host.Hud.gameObject);
            Assert.False(SearchFieldUI.Exists);

            Host.WakeHud();
            Assert.NotNull(Host.Field);
            Assert.NotSame(window, Host.Field.transform.parent.gameObject);
        }
    }
}
