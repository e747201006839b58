/*
 * A request to grant experience: its source, plus a position and fly type for the flying effect.
 * Only the three-argument constructor sets Particle.
 */
using UnityEngine;

public class PlayerXpCollect
{
  public Vector3 Pos;
  public PlayerXpSource Source;
  public FlyType Fly;
  public bool Particle;

  public PlayerXpCollect()
  {
  }

  public PlayerXpCollect(PlayerXpSource s)
  {
    Source = s;
    Particle = false;
  }

  public PlayerXpCollect(Vector3 p, PlayerXpSource s, FlyType f )
  {
    Pos = p;
    Source = s;
    Fly = f;
    Particle = true;
  }
}
