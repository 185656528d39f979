/*
 * Links a NucleusComponent to an owning enemy Entity and keeps a cooldown that starts at Delay. No
 * logic is defined here.
 */
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class GobbleComponent : Component<GobbleComponent>
    {
        public NucleusComponent Nucleus { get; set; }

        public float Cooldown { get; set; }

        public float Delay { get; set; }

        public Entity OwningEnemy { get; set; }

        public GobbleComponent()
        {
            Delay = 1f;
            // The cooldown starts full, equal to Delay, in both constructors.
            Cooldown = Delay;
        }

        public GobbleComponent(NucleusComponent nucleus, Entity owningEnemy, float delay)
        {
            Nucleus = nucleus;
            Delay = delay;
            Cooldown = Delay;
            OwningEnemy = owningEnemy;
        }

        public override GobbleComponent Clone()
        {
            // The copy references the same nucleus and enemy and restarts its cooldown at Delay.
            return new GobbleComponent(Nucleus, OwningEnemy, Delay);
        }
    }
}
