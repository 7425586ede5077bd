/*
 * Keeps the player's search text and its parsed query as shared static state, and turns a change
 * of text into a rebuild of the local player's build tabs. SetText parses the text and calls
 * Refresh. Refresh resets the piece cursor, runs the game's own piece-list rebuild through a
 * reflected delegate, and can then jump to a tab that still has hits. ApplyFilter narrows each
 * available-piece tab of a table in place with the current query, reusing one scratch list for
 * every tab.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace HammerSearch
{
    /// <summary>
    /// The live search: what the player typed, what it means, and how to push a fresh
    /// filter through the hammer's piece list.
    /// </summary>
    internal static class SearchState
    {
        public static bool IsActive => !Query.IsEmpty;

        /// <summary>
        /// These reflected accessors reach private game members by their name strings, so each
        /// string must match the game's member name exactly.
        /// </summary>
        private static readonly AccessTools.FieldRef<PieceTable, List<List<Piece>>> AvailablePieces =
            AccessTools.FieldRefAccess<PieceTable, List<List<Piece>>>("m_availablePieces");

        private static readonly AccessTools.FieldRef<Player, PieceTable> BuildPieces =
            AccessTools.FieldRefAccess<Player, PieceTable>("m_buildPieces");

        private static readonly Action<Player> UpdateAvailablePiecesList =
            AccessTools.MethodDelegate<Action<Player>>(
                AccessTools.Method(typeof(Player), "UpdateAvailablePiecesList"));

        /// <summary>
        /// Shared by every tab and every call; Apply clears it first, so nothing carries over from
        /// one tab to the next.
        /// </summary>
        private static readonly List<ScoredPiece> Scratch = new List<ScoredPiece>(128);

        public static string Text { get; private set; } = string.Empty;
        public static SearchQuery Query { get; private set; } = SearchQuery.Empty;

        private static bool _refreshing;

        public static void SetText(string text)
        {
            text = text ?? string.Empty;
            // Null counts as empty, so clearing an already empty search returns here without
            // parsing or rebuilding.
            if (text == Text)
            {
                return;
            }

            Text = text;
            Query = SearchQuery.Parse(text);
            Refresh();
        }

        /// <summary>
        /// Recomputes the player's build tabs from the current query.
        /// </summary>
        public static void Refresh()
        {
            // A call that arrives while a refresh is already running does nothing; the finally
            // block resets the flag, so an exception cannot leave refreshes blocked.
            if (_refreshing)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            PieceTable table = BuildPieces(player);
            if (table == null)
            {
                return;
            }

            _refreshing = true;
            try
            {
                PieceIndex.InvalidateIfStale();

                // Move the cursor back to the first slot before the list changes under it.
                try
                {
                    table.SetSelected(Vector2Int.zero);
                }
                catch (Exception ex)
                {
                    HammerSearchPlugin.Log.LogWarning("Could not reset the piece cursor: " + ex.Message);
                }

                // Rebuilds the game's available-piece lists for the player's current table.
                UpdateAvailablePiecesList(player);

                // With an empty query nothing is filtered, so there is no reason to leave the
                // current tab.
                if (SearchConfig.AutoSwitchCategory.Value && IsActive)
                {
                    SwitchToCategoryWithMatches(player, table);
                }
            }
            catch (Exception ex)
            {
                HammerSearchPlugin.Log.LogError("Failed to refresh the piece list: " + ex);
            }
            finally
            {
                _refreshing = false;
            }
        }

        /// <summary>
        /// Narrows every tab of the table's available pieces to the current query.
        /// </summary>
        public static void ApplyFilter(PieceTable table)
        {
            // An empty query leaves every tab in the game's stock order.
            if (table == null || Query.IsEmpty)
            {
                return;
            }

            List<List<Piece>> tabs = AvailablePieces(table);
            if (tabs == null)
            {
                return;
            }

            PieceIndex.InvalidateIfStale();

            foreach (List<Piece> tab in tabs)
            {
                if (tab == null || tab.Count == 0)
                {
                    continue;
                }

                // Filters and reorders the tab in place: a tab of five pieces with two hits ends
                // up holding just those two, best rank first.
                Query.Apply(tab, Scratch);
            }
        }

        private static void SwitchToCategoryWithMatches(Player player, PieceTable table)
        {
            List<Piece.PieceCategory> categories = table.m_categories;
            if (categories == null || categories.Count == 0)
            {
                return;
            }

            // Staying put is the polite default when the current tab still has hits.
            if (table.GetAvailablePiecesInSelectedCategory() > 0)
            {
                return;
            }

            for (int i = 0; i < categories.Count; i++)
            {
                // Takes the first category in list order that has hits, and passes its list index
                // to SetCategory.
                if (table.GetAvailablePiecesInCategory(categories[i]) <= 0)
                {
                    continue;
                }

                table.SetCategory(i);
                // The tab has changed, so the cursor is reset and the list rebuilt for the new
                // category.
                table.SetSelected(Vector2Int.zero);
                UpdateAvailablePiecesList(player);
                return;
            }
        }

        /// <summary>
        /// Clears the search and repaints.
        /// </summary>
        public static void ClearEverywhere()
        {
            SetText(string.Empty);
            // Clears the on-screen field as well, so the displayed text matches the empty query.
            SearchFieldUI.SetText(string.Empty);
        }
    }
}
