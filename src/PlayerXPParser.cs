/*
 * Reads two tab-separated resources and skips each header row. "player_xp" becomes an ordered list
 * of level and title-key pairs. "xp_sources" becomes a map from XP source to its reward.
 */
using System.Linq;
using System.Collections.Generic;
public class PlayerXpLevel
{
    public long level;
    public string titleKey;

    public PlayerXpLevel(long level, string titleKey)
    {
        this.level = level;
        this.titleKey = titleKey;
    }
}

public static class PlayerXPParser
{
    public static List<PlayerXpLevel> parseLevels()
    {

        IEnumerable<string[]> levelRows = TSVParser.parser.parseResource("player_xp").Skip(1);
        
        IEnumerable<PlayerXpLevel> playerXp = levelRows.Select(xp =>

            { 
                // Column 0 goes through long.Parse, so a non-numeric level throws FormatException.
                return new PlayerXpLevel(long.Parse(xp[0]), xp[1]);
            });

        return playerXp.ToList();
    }

    public static Dictionary<PlayerXpSource, int> ParseXPSources(){
        IEnumerable<string[]> xpSources = TSVParser.parser.parseResource("xp_sources").Skip(1);

        Dictionary<PlayerXpSource,int> returnSet = new Dictionary<PlayerXpSource, int>();

        foreach(string[] row in xpSources){
          PlayerXpSource levelSource = TSVExtracting.asEnum<PlayerXpSource>(row, 0, TSVExtracting.toError<PlayerXpSource>(row));
          // The reward cell is split on 'X' and the second piece is read as the int; "X50" gives
          // ["", "50"] and so 50.
          string[] rewardFields = row[1].Split("X".ToCharArray());
          int xpReward = TSVExtracting.asInt(rewardFields, 1, TSVExtracting.toError<int>(rewardFields));

          // Dictionary.Add throws ArgumentException if a source appears twice.
          returnSet.Add(levelSource,xpReward);
        }

        return returnSet;
    }
}
