/*
 * Stores an integer Lifetime for an entity; nothing in this class counts it down.
 */
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class LifeTimeComponent : Component<LifeTimeComponent>
    {
        public int Lifetime { get; set; }

        public LifeTimeComponent()
        {
        }

        public LifeTimeComponent(int lifetime)
        {
            Lifetime = lifetime;
        }

        public override LifeTimeComponent Clone()
        {
            // The copy carries the current Lifetime value.
            return new LifeTimeComponent(Lifetime);
        }
    }
}
