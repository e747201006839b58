/*
 * Turns a raw token of a type name and a number joined by "X" into a Booster. For example,
 * "boostIncomeX2" splits into boostIncome and a multiplier of 2. Bad fields are handed to
 * TSVExtracting.toError.
 */
using UnityEngine;

public class Booster 
{
   public BoosterType Type;
   public float Multiplier;

   public static Booster parseBooster(string raw){
      var t = raw.Split("X".ToCharArray());
      BoosterType type = TSVExtracting.asCustom(t,0,toBoosterType,TSVExtracting.toError<BoosterType>(t));
      float multi = TSVExtracting.asFloat(t,1,TSVExtracting.toError<float>(t));
      return new Booster{Type= type,Multiplier=multi};
   }

   public static BoosterType toBoosterType (string raw)
   {
      // Enum.Parse is case-sensitive here and throws on a name that is not a BoosterType member.
      return (BoosterType)System.Enum.Parse(typeof(BoosterType), raw);
   }
}
