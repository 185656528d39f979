/*
 * Per-enemy tuning that EnemyAiSystem reads. Speed scales the movement vector, and ThinkDelay sets
 * how long the enemy waits between direction recalculations.
 */
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class EnemyComponent : Component<EnemyComponent>
    {
        public float Speed { get; set; }

        public float ThinkDelay { get; set; }

        /// <summary>
        /// Counts down between think steps. It starts at 0, so the first update recalculates
        /// direction immediately.
        /// </summary>
        public float ThinkCooldown { get; set; }

        public EnemyComponent()
        {
            Speed = 0.75f;
            ThinkDelay = 0.5f;
        }

        public EnemyComponent(float speed, float thinkDelay)
        {
            Speed = speed;
            ThinkDelay = thinkDelay;
        }

        public override EnemyComponent Clone()
        {
            // The copy's ThinkCooldown restarts at 0.
            return new EnemyComponent(Speed, ThinkDelay);
        }
    }
}
