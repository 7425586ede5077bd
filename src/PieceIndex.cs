using System.Collections.Generic;
using System.Text;

namespace HammerSearch
{
    /// <summary>
    /// The normalized, cached search keys for pieces.
    /// </summary>
    internal sealed class PieceEntry
    {
        /// <summary>Display name, stripped token and prefab name.</summary>
        public string[] Names;

        /// <summary>Names of every build material, for the material search.</summary>
        public string[] Materials;

        /// <summary>Empty when match-against-descriptions is off.</summary>
        public string Description;
    }

    internal static class PieceIndex
    {
        /// <summary>
        /// Keyed by the Piece object, so the same prefab in another table shares its entry.
        /// </summary>
        private static readonly Dictionary<Piece, PieceEntry> Cache = new Dictionary<Piece, PieceEntry>();

        // Scratch space reused across rebuilds so a long search session does not churn the
        // GC for every piece.
        private static readonly List<string> ScratchNames = new List<string>(4);
        private static readonly List<string> ScratchMaterials = new List<string>(12);
        private static readonly StringBuilder Scratch = new StringBuilder(64);

        private static string _cachedLanguage;
        private static bool _cachedDescriptions;

        private const char TokenMarker = '$';

        /// <summary>
        /// Drops everything the index computed against the previous language or setting, so
        /// a change never leaves stale search keys in place.
        /// </summary>
        public static void InvalidateIfStale()
        {
            string language = null;
            Localization loc = Localization.instance;
            if (loc != null) language = loc.GetSelectedLanguage();

            // A null language, with no Localization instance, counts as a language of its own and
            // is compared like any other.
            if (language == _cachedLanguage && SearchConfig.MatchDescriptions.Value == _cachedDescriptions)
                return;

            // Clearing the whole cache is required because entries hold translated text and a
            // description that depends on the setting.
            Cache.Clear();
            _cachedLanguage = language;
            _cachedDescriptions = SearchConfig.MatchDescriptions.Value;
        }

        /// <summary>
        /// Unlike InvalidateIfStale this keeps the remembered language and setting, so the next
        /// stale check still compares against them.
        /// </summary>
        public static void Clear() => Cache.Clear();

        public static PieceEntry Get(Piece piece)
        {
            if (piece == null) return null;
            if (Cache.TryGetValue(piece, out PieceEntry cached)) return cached;

            // The entry is cached even when every list is empty, so a piece with no searchable
            // text is not rebuilt on each lookup.
            PieceEntry entry = Build(piece);
            Cache[piece] = entry;
            return entry;
        }

        /// <summary>
        /// The scratch lists are shared, so Build must not be reentered; ToArray copies them out
        /// before the next rebuild.
        /// </summary>
        private static PieceEntry Build(Piece piece)
        {
            ScratchNames.Clear();
            ScratchMaterials.Clear();

            // The stripped token and the prefab name are searchable too, so a piece with no
            // localization row still answers to a readable term.
            AddTerm(ScratchNames, Localize(piece.m_name));
            AddTerm(ScratchNames, StripToken(piece.m_name));
            AddTerm(ScratchNames, CleanPrefabName(piece.gameObject != null ? piece.gameObject.name : null));

            Piece.Requirement[] resources = piece.m_resources;
            if (resources != null)
            {
                foreach (Piece.Requirement req in resources)
                {
                    // Requirements without an item are skipped rather than failing the whole
                    // piece.
                    if (req == null || req.m_resItem == null) continue;

                    ItemDrop.ItemData data = req.m_resItem.m_itemData;
                    if (data != null && data.m_shared != null)
                    {
                        AddTerm(ScratchMaterials, Localize(data.m_shared.m_name));
                        AddTerm(ScratchMaterials, StripToken(data.m_shared.m_name));
                    }

                    if (req.m_resItem.gameObject != null)
                        AddTerm(ScratchMaterials, CleanPrefabName(req.m_resItem.gameObject.name));
                }
            }

            string description = string.Empty;
            // Descriptions are indexed only when the setting is on; otherwise Description is the
            // empty string, never null.
            if (SearchConfig.MatchDescriptions.Value)
            {
                string d = Normalize(Localize(piece.m_description));
                if (d != null) description = d;
            }

            return new PieceEntry
            {
                Names = ScratchNames.ToArray(),
                Materials = ScratchMaterials.ToArray(),
                Description = description
            };
        }

        private static void AddTerm(List<string> into, string raw)
        {
            string term = Normalize(raw);
            if (term == null) return;
            // Duplicates are dropped, e.g. a translation equal to the stripped token is kept once.
            if (into.Contains(term)) return;
            into.Add(term);
        }

        /// <summary>
        /// Translates a token, or returns null when there is no usable translation.
        /// </summary>
        private static string Localize(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            Localization loc = Localization.instance;
            if (loc == null) return null;

            string text = loc.Localize(token);
            if (string.IsNullOrEmpty(text)) return null;
            // A translation that still contains '$' is treated as missing, so the marker never
            // becomes a search term.
            if (text.IndexOf(TokenMarker) >= 0) return null;

            return text;
        }

        private static string StripToken(string token)
        {
            // Only a string starting with '$' is a token; e.g. "$piece_stonewall" gives "piece
            // stonewall".
            if (string.IsNullOrEmpty(token) || token[0] != TokenMarker) return null;
            return token.Substring(1).Replace('_', ' ');
        }

        /// <summary>
        /// Strips the clone suffix and turns underscores and dashes into spaces.
        /// </summary>
        private static string CleanPrefabName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            // E.g. "stone_wall(Clone)" becomes "stone wall"; anything after the suffix is dropped
            // too.
            int clone = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
            if (clone >= 0) name = name.Substring(0, clone);

            return name.Replace('_', ' ').Replace('-', ' ');
        }

        /// <summary>
        /// Lower-cases and strips markup tags so matching is case-insensitive and a
        /// translated string can actually be typed.
        /// </summary>
        private static string Normalize(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;

            // Uses the shared builder, so Normalize is not reentrant.
            Scratch.Length = 0;
            bool inTag = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Anything between '<' and '>' is dropped, e.g. "<b>Wood</b> Wall" gives "wood
                // wall"; a lone '<' drops the rest of the string.
                if (c == '<') { inTag = true; continue; }
                if (c == '>') { inTag = false; continue; }
                if (inTag) continue;
                Scratch.Append(char.ToLowerInvariant(c));
            }

            string result = Scratch.ToString().Trim();
            // Text that is all markup or whitespace yields null, so it is never added as a term.
            return result.Length == 0 ? null : result;
        }
    }
}
