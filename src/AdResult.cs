/// <summary>
/// The network that showed an ad (None when no network was ready) and how the ad ended.
/// </summary>
public class AdResult
{
	public AdNetwork network;
	public AdService.V2PShowResult result;
}
