/*
 * Holds spawner settings: a cooldown, an on/off flag, caps on chasing and parasite enemies, and a
 * SpawnTimer. No spawning logic is defined here.
 */
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class EnemySpawnerComponent : Component<EnemySpawnerComponent>
    {
        public int CoolDown { get; set; }

        public bool Active { get; set; }

        public int MaxChasingEnemies { get; set; }

        public int MaxParasiteEnemies { get; set; }

        public int SpawnTimer { get; set; }

        public EnemySpawnerComponent()
        {
            // The parameterless constructor gives caps of 3 chasing and 5 parasite enemies.
            Active = true;
            MaxChasingEnemies = 3;
            MaxParasiteEnemies = 5;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this leaves both enemy caps at 0 unless they are
        /// set afterwards.
        /// </summary>
        public EnemySpawnerComponent(int coolDown, bool active)
        {
            CoolDown = coolDown;
            Active = active;
        }

        public override EnemySpawnerComponent Clone()
        {
            // Clone copies the caps but not SpawnTimer, which starts at 0 in the copy.
            return new EnemySpawnerComponent(CoolDown, Active) { MaxChasingEnemies = MaxChasingEnemies, MaxParasiteEnemies = MaxParasiteEnemies };
        }
    }
}
