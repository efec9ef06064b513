/*
 * Checks each query type's operator overloads. Each comparison is answered by calling the handler
 * attached to the matching event, with the query object and the right-hand operand. Every test
 * attaches handlers that compare a fixed value with the operand. It then asserts one chain that
 * must be true and one that must be false, so a wrong handler or swapped operands would show up.
 * The last test covers objects with no handlers: every comparison is false and every lookup is 0.
 */
using Query;
using Xunit;

namespace Tests
{
    public class QueryTests
    {
        [Fact]
        public void PlayerOperatorsFireTheirHandlers()
        {
            Player player = new Player();
            // ReferenceEquals checks that the first handler argument is the player object itself
            // and not a copy or null.
            player.IsEqual += (p, s) => ReferenceEquals(p, player) && s == "Ann";
            player.IsUnequal += (p, s) => s != "Ann";
            player.EqCount += (p, c) => 2 == c;
            player.NeCount += (p, c) => 2 != c;
            // The handler reads as "2 < c", so `player < 3` calls it with c = 3 and is true, while
            // `player < 2` is false.
            player.LTCount += (p, c) => 2 < c;
            player.LTECount += (p, c) => 2 <= c;
            player.GTCount += (p, c) => 2 > c;
            player.GTECount += (p, c) => 2 >= c;

            Assert.True(player == "Ann" && player != "Bob");
            // Every term here must be false for the assertion to hold, so each handler is also
            // checked on an operand where it should fail.
            Assert.False(player == "Bob" || player != "Ann");
            Assert.True(player == 2 && player != 3 && player < 3 && player <= 2 && player > 1 && player >= 2);
            Assert.False(player == 3 || player != 2 || player < 2 || player <= 1 || player > 2 || player >= 3);
        }

        [Fact]
        public void MapOperatorsFireTheirHandlers()
        {
            Map map = new Map();
            map.IsEqual += (m, s) => ReferenceEquals(m, map) && s == "Twin Rivers";
            map.IsUnequal += (m, s) => s != "Twin Rivers";

            Assert.True(map == "Twin Rivers" && map != "Dry Plateau");
            Assert.False(map == "Dry Plateau" || map != "Twin Rivers");
        }

        [Fact]
        public void VersionOperatorsFireTheirHandlers()
        {
            Version version = new Version();
            // Handlers compare parsed versions rather than strings, so "1.5" and "1.6" are ordered
            // by number.
            System.Version current = new System.Version(1, 5);
            version.IsEqual += (v, s) => ReferenceEquals(v, version) && current == System.Version.Parse(s);
            version.IsUnequal += (v, s) => current != System.Version.Parse(s);
            version.IsLT += (v, s) => current < System.Version.Parse(s);
            version.IsLTE += (v, s) => current <= System.Version.Parse(s);
            version.IsGT += (v, s) => current > System.Version.Parse(s);
            version.IsGTE += (v, s) => current >= System.Version.Parse(s);

            Assert.True(version == "1.5" && version != "1.6" && version < "1.6" && version <= "1.5" && version > "1.4" && version >= "1.5");
            Assert.False(version == "1.6" || version != "1.5" || version < "1.5" || version <= "1.4" || version > "1.5" || version >= "1.6");
        }

        [Fact]
        public void LengthOperatorsFireTheirHandlers()
        {
            Length length = new Length();
            int minutes = 20;
            // The string operand is left for the handler to interpret; this one reads it as whole
            // minutes with int.Parse.
            length.IsEqual += (l, s) => ReferenceEquals(l, length) && minutes == int.Parse(s);
            length.IsUnequal += (l, s) => minutes != int.Parse(s);
            length.IsLT += (l, s) => minutes < int.Parse(s);
            length.IsLTE += (l, s) => minutes <= int.Parse(s);
            length.IsGT += (l, s) => minutes > int.Parse(s);
            length.IsGTE += (l, s) => minutes >= int.Parse(s);

            Assert.True(length == "20" && length != "21" && length < "21" && length <= "20" && length > "19" && length >= "20");
            Assert.False(length == "21" || length != "20" || length < "20" || length <= "19" || length > "20" || length >= "21");
        }

        [Fact]
        public void TeamOperatorsAndLookupFireTheirHandlers()
        {
            Team team = new Team();
            team.IsEqual += (t, id) => ReferenceEquals(t, team) && 2 == id;
            team.IsUnequal += (t, id) => 2 != id;
            team.IsLT += (t, id) => 2 < id;
            team.IsLTE += (t, id) => 2 <= id;
            team.IsGT += (t, id) => 2 > id;
            team.IsGTE += (t, id) => 2 >= id;
            // The indexer passes the player name to this handler and returns its result: "Ann"
            // gives 2, and any other name gives 1.
            team.GetTeamIdByPlayerName += name => name == "Ann" ? 2 : 1;

            Assert.True(team == 2 && team != 3 && team < 3 && team <= 2 && team > 1 && team >= 2);
            Assert.False(team == 3 || team != 2 || team < 2 || team <= 1 || team > 2 || team >= 3);
            Assert.Equal(2, team["Ann"]);
            Assert.Equal(1, team["Bob"]);
        }

        [Fact]
        public void FactionOperatorsAndLookupFireTheirHandlers()
        {
            Faction faction = new Faction();
            faction.IsEqual += (f, id) => ReferenceEquals(f, faction) && 4 == id;
            faction.IsUnequal += (f, id) => 4 != id;
            // Only equality handlers are attached, since these tests use just `==`, `!=` and the
            // indexer on Faction.
            faction.GetFactionByPlayerName += name => name == "Ann" ? 4 : 1;

            Assert.True(faction == 4 && faction != 1);
            Assert.False(faction == 1 || faction != 4);
            Assert.Equal(4, faction["Ann"]);
            Assert.Equal(1, faction["Bob"]);
        }

        [Fact]
        public void WithoutHandlersComparisonsAreFalseAndLookupsZero()
        {
            Player player = new Player();
            Map map = new Map();
            Version version = new Version();
            Length length = new Length();
            Team team = new Team();
            Faction faction = new Faction();

            // With no handler, `==` and `!=` are both false for the same operand, so `!=` cannot
            // be used as the negation of `==`.
            Assert.False(player == "Ann" || player != "Ann" || player == 1 || player != 1 || player < 1 || player <= 1 || player > 1 || player >= 1);
            Assert.False(map == "Twin Rivers" || map != "Twin Rivers");
            Assert.False(version == "1.5" || version != "1.5" || version < "1.5" || version <= "1.5" || version > "1.5" || version >= "1.5");
            Assert.False(length == "20" || length != "20" || length < "20" || length <= "20" || length > "20" || length >= "20");
            Assert.False(team == 1 || team != 1 || team < 1 || team <= 1 || team > 1 || team >= 1);
            Assert.False(faction == 1 || faction != 1);
            // A lookup with no handler gives 0, the same value the example's FirstOrDefault
            // returns for an unknown name.
            Assert.Equal(0, team["Ann"]);
            Assert.Equal(0, faction["Ann"]);
        }
    }
}
