/*
 * Does the caller's part for the query classes: attaches handlers to the query objects of a few
 * replays and prints which replays match some queries. QueryExample.exe [player name]
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Query;

namespace QueryExample
{
    /// <summary>
    /// Holds one replay's data only inside the handlers the constructor attaches, so a replay
    /// answers query operators but exposes no fields beyond Title.
    /// </summary>
    class Replay
    {
        public readonly String Title;
        public readonly Player player = new Player();
        public readonly Map map = new Map();
        public readonly Query.Version version = new Query.Version();
        public readonly Length length = new Length();
        public readonly Team team = new Team();
        public readonly Faction faction = new Faction();

        // players: name, team id, faction id
        public Replay(String title, String mapName, String gameVersion, String duration, params Tuple<String, int, int>[] players)
        {
            Title = title;
            // Names are matched case-sensitively, while map names below ignore case. Only IsEqual
            // and GTECount are attached, so `r.player != name` or `r.player < 3` would be false
            // for every replay.
            player.IsEqual += (p, s) => players.Any(x => x.Item1 == s);
            player.GTECount += (p, c) => players.Length >= c;
            map.IsEqual += (m, s) => String.Equals(mapName, s, StringComparison.OrdinalIgnoreCase);
            map.IsUnequal += (m, s) => !String.Equals(mapName, s, StringComparison.OrdinalIgnoreCase);
            // Both strings are parsed on every comparison, so a malformed version string throws
            // only when a query reaches this handler.
            version.IsGTE += (v, s) => System.Version.Parse(gameVersion) >= System.Version.Parse(s);
            version.IsLT += (v, s) => System.Version.Parse(gameVersion) < System.Version.Parse(s);
            // For example, "00:41:05" > "00:20:00" is true, and "00:12:30" > "00:20:00" is false.
            length.IsGT += (l, s) => TimeSpan.Parse(duration) > TimeSpan.Parse(s);
            team.IsEqual += (t, id) => players.Any(x => x.Item2 == id);
            // A name that is not in the replay yields FirstOrDefault's 0, which no team id here
            // uses.
            team.GetTeamIdByPlayerName += name => players.Where(x => x.Item1 == name).Select(x => x.Item2).FirstOrDefault();
            faction.IsEqual += (f, id) => players.Any(x => x.Item3 == id);
            faction.GetFactionByPlayerName += name => players.Where(x => x.Item1 == name).Select(x => x.Item3).FirstOrDefault();
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            // Ann is the default name because she is in the first two replays, so the name queries
            // print results without arguments.
            String name = args.Length > 0 ? args[0] : "Ann";
            List<Replay> replays = new List<Replay>
            {
                new Replay("duel", "Twin Rivers", "1.5.3599", "00:12:30",
                    Tuple.Create("Ann", 1, 2), Tuple.Create("Bob", 2, 1)),
                new Replay("team game", "Twin Rivers", "1.5.3603", "00:41:05",
                    Tuple.Create("Ann", 1, 3), Tuple.Create("Cid", 1, 1), Tuple.Create("Dan", 2, 4), Tuple.Create("Eve", 2, 2)),
                new Replay("old patch", "Dry Plateau", "1.1.3280", "00:25:00",
                    Tuple.Create("Bob", 1, 1), Tuple.Create("Eve", 3, 2)),
            };

            Print("player == \"" + name + "\"", replays, r => r.player == name);
            // With four players, only "team game" passes `>= 4`; "duel" has just two.
            Print("map == \"Twin Rivers\" && player >= 4", replays, r => r.map == "Twin Rivers" && r.player >= 4);
            // `&&` short-circuits, so the version handler runs only for "old patch", where
            // 1.1.3280 < 1.5 holds.
            Print("map != \"Twin Rivers\" && version < \"1.5\"", replays, r => r.map != "Twin Rivers" && r.version < "1.5");
            Print("version >= \"1.5.3599\" && length > \"00:20:00\"", replays, r => r.version >= "1.5.3599" && r.length > "00:20:00");
            // Eve's team 3 selects "old patch" and Dan's faction 4 selects "team game", so the OR
            // prints both.
            Print("team == 3 || faction == 4", replays, r => r.team == 3 || r.faction == 4);
            // For Ann, only "duel" matches (team 1, faction 2). In "team game" her faction is 3,
            // and in "old patch" both lookups give 0.
            Print("team[\"" + name + "\"] == 1 && faction[\"" + name + "\"] == 2", replays, r => r.team[name] == 1 && r.faction[name] == 2);
        }

        static void Print(String query, List<Replay> replays, Func<Replay, bool> matches)
        {
            Console.WriteLine(query + ": " + String.Join(", ", replays.Where(matches).Select(r => r.Title)));
        }
    }
}
