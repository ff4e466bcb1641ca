// World.ObjectPrefabs is indexed by this order; Puzzle1..3 must stay consecutive; RandomBonus has no prefab.
public enum ObjectType
{
    Bee,
    Bug,
    Jellyfish,
    Salamander,
    Spider,
    Swarm,
    HpBoost,
    Shield,
    SpeedBonus,
    LandBonus,
    ReviveBonus,
    Puzzle1,
    Puzzle2,
    Puzzle3,
    RandomBonus
}
