/*
 * Builds coin and love upgrade cycles from TSV resources. parseCycledUpgrades reads boosters from
 * column 0 and multipliers from column 1, and pairs them with an initial cost and cost multiplier
 * taken from settings. The two public methods differ only in the resource name and the settings
 * they pass.
 */
using System.Linq;
using Zenject;

public class UpgradeParser
{
    [Inject]
    private GameSettings gameSettings;

    private CycledUpgrade parseCycledUpgrades(string name, Big.BigDouble initialCost, float costUpgradeMultiplier)
    {
        var lines = TSVParser.parser
                             .parseResource(name)
                             .Skip(2);

        // One booster per data row after the two skipped lines.
        var boosters = lines.Select(r => r.asCustom(0, Booster.parseBooster, r.toError<Booster>())).ToArray();
        // Only rows with column 1 filled give a multiplier, so this array can be shorter than
        // boosters; a value that can't be read becomes 1.
        var multipliers = lines.Where(r => r.nonEmpty(1))
                                    .Select(r => r.asFloat(1, _ => 1)).ToArray();

        return new CycledUpgrade()
        {
            initialCost = initialCost,
            masterMultiplier = costUpgradeMultiplier,
            boosters = boosters,
            multipliers = multipliers
        };
    }

    public CycledUpgrade parseCoinUpgrades()
    {
        return parseCycledUpgrades("coin_priced_upgrades", gameSettings.CoinUpgradeInitialCost, gameSettings.CoinUpgradeCostMultiplier);
    }

    public CycledUpgrade parseLoveUpgrades()
    {
        return parseCycledUpgrades("love_priced_upgrades", gameSettings.LoveUpgradeInitialCost, gameSettings.LoveUpgradeCostMultiplier);
    }

}
