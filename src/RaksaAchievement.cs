/*
 * Achievement records. Each id is paired with parsed data: a type, a BigDouble criterion and a
 * step count.
 */
using System;
using Big;

public class RaksaAchievement
{

    public string id;
    public AchievementData Data;

    public RaksaAchievement(string s, AchievementData d)
    {
        this.id = s;
        this.Data = d;
    }
}
public class AchievementData
{

    /// <summary>
    /// A raw value such as "NameX250" splits on 'X'. The first part is parsed into an
    /// AchievementType, the second into the criterion 250, and any further parts are ignored.
    /// </summary>
    public static AchievementData parseAchievement(string raw)
    {
        //extract the raw string, seperated by 'X'

        var splitted = raw.Split("X".ToCharArray());

        var type = toAchievementType(splitted[0]);

        var criteria = BigDouble.Parse(splitted[1]);        

        return new AchievementData(type, criteria);
    }

    public AchievementType AchiType;

    public BigDouble Criteria;
    
    public int Steps;
    
    /// <summary>
    /// Steps defaults to 1 when not given, as in parseAchievement.
    /// </summary>
    public AchievementData(AchievementType t, BigDouble d, int s = 1)
    {
        this.AchiType = t;
        this.Criteria = d;
        this.Steps = s;
    }

    public static AchievementType toAchievementType(string raw)
    {
        // Enum.Parse is case-sensitive here and throws on a name that is not an AchievementType
        // member.
        return (AchievementType)Enum.Parse(typeof(AchievementType), raw);
    } 
}
