using System;
using System.Collections.Generic;

namespace HammerSearch
{
    /// <summary>
    /// One parsed search string. "stone wall" becomes two terms that must all match; a
    /// piece with "Stone" in the name outranks one with "Stone" buried in its description.
    /// </summary>
    internal sealed class SearchQuery
    {
        /// <summary>
        /// Shared by every parse that yields no terms, so IsEmpty callers never see a null query.
        /// </summary>
        public static readonly SearchQuery Empty = new SearchQuery(new string[0], false, false);

        private static readonly char[] Separators = { ' ', '\t' };
        /// <summary>
        /// Characters that count as the start of a new word when they sit just before a hit in a
        /// field.
        /// </summary>
        private static readonly char[] WordBreaks = { ' ', '_', '-', ',', '.', '(', ')', '/' };

        // Rank per kind of hit. Lower is better, and the gaps leave room between kinds so
        // a name scores above a material even when it matched at the very end of the name.
        private const int NameExact = 0;
        private const int NamePrefix = 1;
        private const int NameWord = 2;
        private const int NameContains = 3;
        private const int DescriptionContains = 4;
        /// <summary>
        /// Material ranks start at 10, so a name or description hit (0 to 4) always beats any
        /// material hit for the same term.
        /// </summary>
        private const int MaterialExact = 10;
        private const int MaterialPrefix = 11;
        private const int MaterialWord = 12;
        private const int MaterialContains = 13;
        /// <summary>
        /// Ranks summed in Score stay small (at most 13 per term), so only this sentinel is ever
        /// near overflow, and it is returned rather than added.
        /// </summary>
        private const int NoMatch = int.MaxValue;

        private readonly string[] _terms;
        private readonly bool _namesOnly;
        private readonly bool _materialsOnly;

        public bool IsEmpty => _terms.Length == 0;

        private SearchQuery(string[] terms, bool namesOnly, bool materialsOnly)
        {
            _terms = terms;
            _namesOnly = namesOnly;
            _materialsOnly = materialsOnly;
        }

        public static SearchQuery Parse(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return Empty;
            }

            // Terms are lowered here, and every later comparison is ordinal, so fields must arrive
            // already in the same case to match.
            string text = raw.Trim().ToLowerInvariant();
            if (text.Length == 0)
            {
                return Empty;
            }

            bool namesOnly = false;
            bool materialsOnly = false;

            // The prefix narrows where terms may match; the terms themselves stay shared.
            if (TryTakePrefix(ref text, "m:") || TryTakePrefix(ref text, "mat:"))
            {
                materialsOnly = true;
            }
            else if (TryTakePrefix(ref text, "n:") || TryTakePrefix(ref text, "name:"))
            {
                namesOnly = true;
            }

            // A prefix with nothing after it, such as "n:", leaves no terms and falls through to
            // Empty.
            string[] terms = text.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (terms.Length == 0)
            {
                return Empty;
            }

            return new SearchQuery(terms, namesOnly, materialsOnly);
        }

        private static bool TryTakePrefix(ref string text, string prefix)
        {
            if (!text.StartsWith(prefix, StringComparison.Ordinal))
            {
                return false;
            }

            // Trimming after the prefix lets "m: iron" and "m:iron" parse the same.
            text = text.Substring(prefix.Length).Trim();
            return true;
        }

        /// <summary>Returns the piece's rank, or NoMatch when any one term misses.</summary>
        public int Score(PieceEntry entry)
        {
            if (entry == null)
            {
                return NoMatch;
            }

            // Each term adds its best rank, so "stone wall" matching both names exactly scores 0,
            // while a prefix hit plus a material hit scores 1 + 11 = 12.
            int total = 0;
            for (int i = 0; i < _terms.Length; i++)
            {
                int rank = ScoreTerm(entry, _terms[i]);
                if (rank == NoMatch)
                {
                    // AND semantics: every term has to match somewhere.
                    return NoMatch;
                }

                total += rank;
            }

            return total;
        }

        private int ScoreTerm(PieceEntry entry, string term)
        {
            int best = NoMatch;

            if (!_materialsOnly)
            {
                foreach (string name in entry.Names)
                {
                    int rank = ScoreField(name, term, NameExact, NamePrefix, NameWord, NameContains);
                    if (rank < best)
                    {
                        best = rank;
                    }
                }

                // The description is checked only when no name matched, and it only ever gives the
                // single rank DescriptionContains.
                if (best == NoMatch && entry.Description.Length > 0
                    && entry.Description.IndexOf(term, StringComparison.Ordinal) >= 0)
                {
                    best = DescriptionContains;
                }
            }

            // When a name was exact (0) the best is already below MaterialExact, so the material
            // walk is skipped.
            if (!_namesOnly && SearchConfig.MatchMaterials.Value
                && (best == NoMatch || best > MaterialExact))
            {
                // Only look for a better material rank than the name already found, so a
                // real name hit never pays for the material walk.
                foreach (string material in entry.Materials)
                {
                    int rankInMaterials = ScoreField(material, term,
                        MaterialExact, MaterialPrefix, MaterialWord, MaterialContains);
                    if (rankInMaterials < best)
                    {
                        best = rankInMaterials;
                    }
                }
            }

            return best;
        }

        private static int ScoreField(string field, string term, int exact, int prefix, int word, int contains)
        {
            if (string.IsNullOrEmpty(field))
            {
                return NoMatch;
            }

            // The length check skips the ordinal compare for fields that cannot be equal.
            if (field.Length == term.Length && string.CompareOrdinal(field, term) == 0)
            {
                return exact;
            }

            if (field.StartsWith(term, StringComparison.Ordinal))
            {
                return prefix;
            }

            // A hit at index 0 was already returned as a prefix, so hit is at least 1 here and
            // field[hit - 1] stays in range.
            int hit = field.IndexOf(term, StringComparison.Ordinal);
            if (hit < 0)
            {
                return NoMatch;
            }

            // "wall" inside "StoneWall" is a hit but worse than one starting a word.
            return Array.IndexOf(WordBreaks, field[hit - 1]) >= 0 ? word : contains;
        }

        /// <summary>
        /// Narrows one build tab to the pieces matching this query, best first.
        /// </summary>
        public void Apply(List<Piece> pieces, List<ScoredPiece> scratch)
        {
            // The scratch list is shared across tabs and calls, so it must be cleared before each
            // use.
            scratch.Clear();

            // Each hit keeps its original position, so sorting gives rank order with the
            // stock build order kept inside a rank.
            for (int i = 0; i < pieces.Count; i++)
            {
                Piece piece = pieces[i];
                if (piece == null)
                {
                    continue;
                }

                int rank = Score(PieceIndex.Get(piece));
                if (rank == NoMatch)
                {
                    continue;
                }

                // Order is the index in the unfiltered tab, used to break ties between equal
                // ranks.
                scratch.Add(new ScoredPiece(piece, rank, i));
            }

            // List.Sort is not stable; the Order tie-break is what keeps stock order within a
            // rank.
            scratch.Sort(ScoredPiece.Compare);

            // The tab is rewritten in place, so callers holding this list see only the matches
            // afterwards.
            pieces.Clear();
            foreach (ScoredPiece hit in scratch)
            {
                pieces.Add(hit.Piece);
            }
        }
    }

    internal struct ScoredPiece
    {
        public readonly Piece Piece;
        public readonly int Score;
        public readonly int Order;

        public ScoredPiece(Piece piece, int score, int order)
        {
            Piece = piece;
            Score = score;
            Order = order;
        }

        /// <summary>
        /// Ascending by Score, then by Order; with unique Order values no two entries compare
        /// equal.
        /// </summary>
        public static int Compare(ScoredPiece a, ScoredPiece b)
        {
            return a.Score != b.Score ? a.Score.CompareTo(b.Score) : a.Order.CompareTo(b.Order);
        }
    }
}
