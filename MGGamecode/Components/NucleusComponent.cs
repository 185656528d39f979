/*
 * Tracks a health pool that starts at InitialHealth, plus a Position. IsDestroyed turns true once
 * Health drops to zero or below.
 */
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
    public class NucleusComponent : Component<NucleusComponent>
    {
        public int InitialHealth { get; set; }

        public int Health { get; set; }

        public bool IsDestroyed
        {
            get
            {
                // Zero counts as destroyed, as does negative health; for example, 10 health taking
                // 25 damage gives -15.
                return Health <= 0;
            }
        }

        public Vector2 Position { get; set; }

        public NucleusComponent()
        {
            InitialHealth = 100;
            Health = InitialHealth;
        }

        public NucleusComponent(int initialHealth)
        {
            InitialHealth = initialHealth;
            Health = InitialHealth;
        }

        public override NucleusComponent Clone()
        {
            // Clone restores full health and leaves Position at zero.
            return new NucleusComponent(InitialHealth);
        }
    }
}
