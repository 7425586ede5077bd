/*
 * Checks the ranking rules directly on a hand-built entry through SearchQuery.Parse and Score,
 * where a lower score is better. It then checks how the match settings affect a live search and
 * how PieceIndex turns a piece into lowercase names and materials.
 */
using UnityEngine;
using Xunit;

namespace HammerSearch.Tests
{
    /// <summary>The rules the search rests on: ranks, prefixes, settings and the index's keys.</summary>
    public class RuleTests : World
    {
        /// <summary>
        /// Score returns int.MaxValue when any term of the query fails to match.
        /// </summary>
        private const int NoMatch = int.MaxValue;

        private static readonly PieceEntry StoneWall = new PieceEntry
        {
            Names = new[] { "stone wall", "piece stonewall", "stonewall" },
            Materials = new[] { "wood", "iron nails" },
            Description = "a wall of quarried rock"
        };

        private static int Score(string query) => SearchQuery.Parse(query).Score(StoneWall);

        [Fact]
        public void Ranks_NameBeforeDescriptionBeforeMaterial_AndEveryWordMustMatch()
        {
            Start();

            // Name ranks run 0 to 3 (stonewall equals a name, stone starts one, wall is a later
            // word, tone sits inside a word), description 4, materials from 10. STONE wall scores
            // 3, so case is ignored and both terms count.
            Assert.Equal(0, Score("stonewall"));
            Assert.Equal(1, Score("stone"));
            Assert.Equal(2, Score("wall"));
            Assert.Equal(3, Score("tone"));
            Assert.Equal(3, Score("STONE wall"));
            Assert.Equal(4, Score("quarried"));
            Assert.Equal(10, Score("wood"));
            Assert.Equal(11, Score("iron"));
            Assert.Equal(12, Score("nails"));
            Assert.Equal(13, Score("ood"));
            // glass matches nothing, so the whole query fails although stone alone scores 1.
            Assert.Equal(NoMatch, Score("stone glass"));
            Assert.True(SearchQuery.Parse("  ").IsEmpty);
        }

        [Fact]
        public void Prefixes_LimitWhereTermsMatch()
        {
            Start();

            // m: limits a term to materials, where stone is absent; a space after the colon, as in
            // mat: wood, still applies the prefix.
            Assert.Equal(NoMatch, Score("m:stone"));
            Assert.Equal(10, Score("mat: wood"));
            Assert.Equal(NoMatch, Score("n:wood"));
            Assert.Equal(1, Score("name:stone"));
            Assert.True(SearchQuery.Parse("n:").IsEmpty);
        }

        [Fact]
        public void Settings_MatchMaterialsAndMatchDescriptionsAreObeyed()
        {
            Start();
            Piece campfire = Host.Hammer.m_pieces[0];
            Assert.Equal("", PieceIndex.Get(campfire).Description);

            SearchConfig.MatchDescriptions.Value = true;
            SearchConfig.MatchMaterials.Value = false;
            Run("menu", "key F+LeftControl", "type meat");
            Assert.Equal(new[] { "Campfire" }, Host.TabNames(Piece.PieceCategory.Misc));

            Run("click clear", "key F+LeftControl", "type resin");
            Assert.Empty(Host.TabNames(Piece.PieceCategory.Misc));
        }

        [Fact]
        public void Index_StripsMarkupTokensAndCloneSuffix_AndSkipsUnknownTokens()
        {
            Start();
            Localization.instance.AddWord("English", "piece_gate", "<b>Iron</b> Gate");
            var item = new GameObject("Mystery_Ore").AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = "$item_unknown";
            var gate = new GameObject("iron_gate(Clone)").AddComponent<Piece>();
            gate.m_name = "$piece_gate";
            gate.m_resources = new[] { new Piece.Requirement { m_resItem = item } };

            PieceEntry entry = PieceIndex.Get(gate);

            // The bold tags are stripped and the (Clone) suffix dropped, so the localized name and
            // the object name both give iron gate, listed once.
            Assert.Equal(new[] { "iron gate", "piece gate" }, entry.Names);
            Assert.Equal(new[] { "item unknown", "mystery ore" }, entry.Materials);
        }
    }
}
