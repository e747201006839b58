/*
 * Supplies PlayerData for injection by casting whatever SaveLoad.Load returns.
 */
using Zenject;

public class PlayerDataFactory : IFactory, IFactory<PlayerData>
{
    [Inject]
    private SaveLoad saveLoad;
    public PlayerData Create()
    {
        return (PlayerData)this.saveLoad.Load();
    }
}
