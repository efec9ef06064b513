using System;

namespace Query
{
    /// <summary>
    /// Provides query tools that are based around a player object
    /// </summary>
    public class Player
    {

        /// <summary>
        /// Set the compare event
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="s">The search string</param>
        public delegate bool CompareDelegate(Player p, string s);

        /// <summary>
        /// Will fire on p == (string)
        /// </summary>
        public event CompareDelegate IsEqual;

        /// <summary>
        /// Will fire on p != (string)
        /// </summary>
        public event CompareDelegate IsUnequal;

        /// <summary>
        /// Compare the player to a <see cref="System.String"/>
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="s">The search string</param>
        public static bool operator ==(Player p, string s)
        {
            return (p.IsEqual != null && p.IsEqual(p, s));
        }

        /// <summary>
        /// Compare the player to a <see cref="System.String"/>
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="s">The search string</param>
        public static bool operator !=(Player p, string s)
        {
            return (p.IsUnequal != null && p.IsUnequal(p, s));
        }

        /// <summary>
        /// Set the integer compare event
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="c">The search integer</param>
        public delegate bool CompareDelegateInt(Player p, int c);

        /// <summary>
        /// Will fire on p == (int)
        /// </summary>
        public event CompareDelegateInt EqCount;

        /// <summary>
        /// Will fire on p != (int)
        /// </summary>
        public event CompareDelegateInt NeCount;

        /// <summary>
        /// Will fire on p &lt; (int)
        /// </summary>
        public event CompareDelegateInt LTCount;

        /// <summary>
        /// Will fire on p &lt;= (int)
        /// </summary>
        public event CompareDelegateInt LTECount;

        /// <summary>
        /// Will fire on p &gt; (int)
        /// </summary>
        public event CompareDelegateInt GTCount;

        /// <summary>
        /// Will fire on p &gt;= (int)
        /// </summary>
        public event CompareDelegateInt GTECount;

        /// <summary>
        /// Compare the integer count of a player
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="c">The search integer</param>
        public static bool operator ==(Player p, int c)
        {
            return (p.EqCount != null && p.EqCount(p, c));
        }

        /// <summary>
        /// Compare the integer count of a player
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="c">The search integer</param>
        public static bool operator !=(Player p, int c)
        {
            return (p.NeCount != null && p.NeCount(p, c));
        }

        /// <summary>
        /// Compare the integer count of a player
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="c">The search integer</param>
        public static bool operator <(Player p, int c)
        {
            return (p.LTCount != null && p.LTCount(p, c));
        }

        /// <summary>
        /// Compare the integer count of a player
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="c">The search integer</param>
        public static bool operator <=(Player p, int c)
        {
            return (p.LTECount != null && p.LTECount(p, c));
        }

        /// <summary>
        /// Compare the integer count of a player
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="c">The search integer</param>
        public static bool operator >(Player p, int c)
        {
            return (p.GTCount != null && p.GTCount(p, c));
        }

        /// <summary>
        /// Compare the integer count of a player
        /// </summary>
        /// <param name="p">The current player</param>
        /// <param name="c">The search integer</param>
        public static bool operator >=(Player p, int c)
        {
            return (p.GTECount != null && p.GTECount(p, c));
        }
    }

    /// <summary>
    /// Provides query tools that are based around a map object
    /// </summary>
    public class Map
    {
        /// <summary>
        /// Set the compare event
        /// </summary>
        /// <param name="m">The current map</param>
        /// <param name="s">The search string</param>
        public delegate bool CompareMapDelegate(Map m, string s);

        /// <summary>
        /// Will fire on m == (string)
        /// </summary>
        public event CompareMapDelegate IsEqual;

        /// <summary>
        /// Will fire on m != (string)
        /// </summary>
        public event CompareMapDelegate IsUnequal;

        /// <summary>
        /// Will compare the map with a string
        /// </summary>
        /// <param name="m">The current map</param>
        /// <param name="s">The search string</param>
        public static bool operator ==(Map m, string s)
        {
            return (m.IsEqual != null && m.IsEqual(m, s));
        }

        /// <summary>
        /// Will compare the map with a string
        /// </summary>
        /// <param name="m">The current map</param>
        /// <param name="s">The search string</param>
        public static bool operator !=(Map m, string s)
        {
            return (m.IsUnequal != null && m.IsUnequal(m, s));
        }
    }

    /// <summary>
    /// Provides query tools that are based around a version object
    /// </summary>
    public class Version
    {
        /// <summary>
        /// Set the compare event
        /// </summary>
        /// <param name="v">The current version</param>
        /// <param name="s">The search string</param>
        public delegate bool CompareVersionDelegate(Version v, string s);

        /// <summary>
        /// Will fire on v == (string)
        /// </summary>
        public event CompareVersionDelegate IsEqual;

        /// <summary>
        /// Will fire on v != (string)
        /// </summary>
        public event CompareVersionDelegate IsUnequal;

        /// <summary>
        /// Will fire on v &lt; (string)
        /// </summary>
        public event CompareVersionDelegate IsLT;

        /// <summary>
        /// Will fire on v &lt;= (string)
        /// </summary>
        public event CompareVersionDelegate IsLTE;

        /// <summary>
        /// Will fire on v &gt; (string)
        /// </summary>
        public event CompareVersionDelegate IsGT;

        /// <summary>
        /// Will fire on v &gt;= (string)
        /// </summary>
        public event CompareVersionDelegate IsGTE;

        /// <summary>
        /// Will compare the version with a string
        /// </summary>
        /// <param name="v">The current version</param>
        /// <param name="s">The search string</param>
        public static bool operator ==(Version v, string s)
        {
            return (v.IsEqual != null && v.IsEqual(v, s));
        }

        /// <summary>
        /// Will compare the version with a string
        /// </summary>
        /// <param name="v">The current version</param>
        /// <param name="s">The search string</param>
        public static bool operator !=(Version v, string s)
        {
            return (v.IsUnequal != null && v.IsUnequal(v, s));
        }

        /// <summary>
        /// Will compare the version with a string
        /// </summary>
        /// <param name="v">The current version</param>
        /// <param name="s">The search string</param>
        public static bool operator <(Version v, string s)
        {
            return (v.IsLT != null && v.IsLT(v, s));
        }

        /// <summary>
        /// Will compare the version with a string
        /// </summary>
        /// <param name="v">The current version</param>
        /// <param name="s">The search string</param>
        public static bool operator <=(Version v, string s)
        {
            return (v.IsLTE != null && v.IsLTE(v, s));
        }

        /// <summary>
        /// Will compare the version with a string
        /// </summary>
        /// <param name="v">The current version</param>
        /// <param name="s">The search string</param>
        public static bool operator >(Version v, string s)
        {
            return (v.IsGT != null && v.IsGT(v, s));
        }

        /// <summary>
        /// Will compare the version with a string
        /// </summary>
        /// <param name="v">The current version</param>
        /// <param name="s">The search string</param>
        public static bool operator >=(Version v, string s)
        {
            return (v.IsGTE != null && v.IsGTE(v, s));
        }
    }

    /// <summary>
    /// Provides query tools that are based around a length object
    /// </summary>
    public class Length
    {
        /// <summary>
        /// Set the compare event
        /// </summary>
        /// <param name="l">The current length</param>
        /// <param name="s">The search string</param>
        public delegate bool CompareLengthDelegate(Length l, string s);
                
        /// <summary>
        /// Will fire on l == (string)
        /// </summary>
        public event CompareLengthDelegate IsEqual;

        /// <summary>
        /// Will fire on l != (string)
        /// </summary>
        public event CompareLengthDelegate IsUnequal;

        /// <summary>
        /// Will fire on l &lt; (string)
        /// </summary>
        public event CompareLengthDelegate IsLT;

        /// <summary>
        /// Will fire on l &lt;= (string)
        /// </summary>
        public event CompareLengthDelegate IsLTE;

        /// <summary>
        /// Will fire on l &gt; (string)
        /// </summary>
        public event CompareLengthDelegate IsGT;

        /// <summary>
        /// Will fire on l &gt;= (string)
        /// </summary>
        public event CompareLengthDelegate IsGTE;

        /// <summary>
        /// Will compare the length with a string
        /// </summary>
        /// <param name="l">The current length</param>
        /// <param name="s">The search string</param>
        public static bool operator ==(Length l, string s)
        {
            return (l.IsEqual != null && l.IsEqual(l, s));
        }

        /// <summary>
        /// Will compare the length with a string
        /// </summary>
        /// <param name="l">The current length</param>
        /// <param name="s">The search string</param>
        public static bool operator !=(Length l, string s)
        {
            return (l.IsUnequal != null && l.IsUnequal(l, s));
        }

        /// <summary>
        /// Will compare the length with a string
        /// </summary>
        /// <param name="l">The current length</param>
        /// <param name="s">The search string</param>
        public static bool operator <(Length l, string s)
        {
            return (l.IsLT != null && l.IsLT(l, s));
        }

        /// <summary>
        /// Will compare the length with a string
        /// </summary>
        /// <param name="l">The current length</param>
        /// <param name="s">The search string</param>
        public static bool operator <=(Length l, string s)
        {
            return (l.IsLTE != null && l.IsLTE(l, s));
        }

        /// <summary>
        /// Will compare the length with a string
        /// </summary>
        /// <param name="l">The current length</param>
        /// <param name="s">The search string</param>
        public static bool operator >(Length l, string s)
        {
            return (l.IsGT != null && l.IsGT(l, s));
        }

        /// <summary>
        /// Will compare the length with a string
        /// </summary>
        /// <param name="l">The current length</param>
        /// <param name="s">The search string</param>
        public static bool operator >=(Length l, string s)
        {
            return (l.IsGTE != null && l.IsGTE(l, s));
        }
    }

    /// <summary>
    /// Provides query tools that are based around a team object
    /// </summary>
    public class Team
    {
        /// <summary>
        /// Set the compare event
        /// </summary>
        /// <param name="t">The current team</param>
        /// <param name="id">The compare ID</param>
        public delegate bool CompareTeamIdDelegate(Team t, int id);

        /// <summary>
        /// This will handle the fires on t == (int)
        /// </summary>
        public event CompareTeamIdDelegate IsEqual;

        /// <summary>
        /// This will handle the fires on t != (int)
        /// </summary>
        public event CompareTeamIdDelegate IsUnequal;

        /// <summary>
        /// This will handle the fires on t &lt; (int)
        /// </summary>
        public event CompareTeamIdDelegate IsLT;

        /// <summary>
        /// This will handle the fires on t &lt;= (int)
        /// </summary>
        public event CompareTeamIdDelegate IsLTE;

        /// <summary>
        /// This will handle the fires on t &gt; (int)
        /// </summary>
        public event CompareTeamIdDelegate IsGT;

        /// <summary>
        /// This will handle the fires on t &gt;= (int)
        /// </summary>
        public event CompareTeamIdDelegate IsGTE;

        /// <summary>
        /// Team this[] fires when trying to query by Player
        /// </summary>
        /// <param name="name">The name of the player</param>
        public delegate int GetTeamIdByPlayerNameDelegate(string name);

        /// <summary>
        /// Team this[] fires when trying to query by Player
        /// </summary>
        public event GetTeamIdByPlayerNameDelegate GetTeamIdByPlayerName;

        /// <summary>
        /// Compares a ID to a Team object
        /// </summary>
        /// <param name="t">Current Team object</param>
        /// <param name="id">Id to compare to</param>
        public static bool operator ==(Team t, int id)
        {
            return (t.IsEqual != null && t.IsEqual(t, id));
        }

        /// <summary>
        /// Compares a ID to a Team object
        /// </summary>
        /// <param name="t">Current Team object</param>
        /// <param name="id">Id to compare to</param>
        public static bool operator !=(Team t, int id)
        {
            return (t.IsUnequal != null && t.IsUnequal(t, id));
        }

        /// <summary>
        /// Compares a ID to a Team object
        /// </summary>
        /// <param name="t">Current Team object</param>
        /// <param name="id">Id to compare to</param>
        public static bool operator <(Team t, int id)
        {
            return (t.IsLT != null && t.IsLT(t, id));
        }

        /// <summary>
        /// Compares a ID to a Team object
        /// </summary>
        /// <param name="t">Current Team object</param>
        /// <param name="id">Id to compare to</param>
        public static bool operator <=(Team t, int id)
        {
            return (t.IsLTE != null && t.IsLTE(t, id));
        }

        /// <summary>
        /// Compares a ID to a Team object
        /// </summary>
        /// <param name="t">Current Team object</param>
        /// <param name="id">Id to compare to</param>
        public static bool operator >(Team t, int id)
        {
            return (t.IsGT != null && t.IsGT(t, id));
        }

        /// <summary>
        /// Compares a ID to a Team object
        /// </summary>
        /// <param name="t">Current Team object</param>
        /// <param name="id">Id to compare to</param>
        public static bool operator >=(Team t, int id)
        {
            return (t.IsGTE != null && t.IsGTE(t, id));
        }

        /// <summary>
        /// Allows a Team to be quiered by Player
        /// </summary>
        /// <param name="playerName">The name of the player to query</param>
        public int this[string playerName]
        {
            get
            {
                if(GetTeamIdByPlayerName  != null)
                    return GetTeamIdByPlayerName(playerName);
                return 0;
            }
        }
    }

    /// <summary>
    /// Provides query tools that are based around a faction object
    /// </summary>
    public class Faction
    {
        /// <summary>
        /// Set the faction lookup delegate
        /// </summary>
        /// <param name="name">The name of the player</param>
        public delegate int GetFactionIdByPlayerDelegate(string name);

        /// <summary>
        /// This will fire on faction[playerName]
        /// </summary>
        public event GetFactionIdByPlayerDelegate GetFactionByPlayerName;

        /// <summary>
        /// Set the compare faction delegate
        /// </summary>
        /// <param name="f">The current faction</param>
        /// <param name="id">The search faction</param>
        public delegate bool CompareFactionDelegate(Faction f, int id);

        /// <summary>
        /// Will fire on f == (int)
        /// </summary>
        public event CompareFactionDelegate IsEqual;
        
        /// <summary>
        /// Will fire on f != (int)
        /// </summary>
        public event CompareFactionDelegate IsUnequal;

        /// <summary>
        /// Will compare the faction with a int
        /// </summary>
        /// <param name="f">The current faction</param>
        /// <param name="id">The search faction</param>
        public static bool operator ==(Faction f, int id)
        {
            return (f.IsEqual != null && f.IsEqual(f, id));
        }

        /// <summary>
        /// Will compare the faction with a int
        /// </summary>
        /// <param name="f">The current faction</param>
        /// <param name="id">The search faction</param>
        public static bool operator !=(Faction f, int id)
        {
            return (f.IsUnequal != null && f.IsUnequal(f, id));
        }

        /// <summary>
        /// Allows a Faction to be queried by Player
        /// </summary>
        /// <param name="playerName">The name of the player to query</param>
        public int this[string playerName]
        {
            get
            {
                if (GetFactionByPlayerName != null)
                    return GetFactionByPlayerName(playerName);
                return 0;
            }
        }
    }
}
