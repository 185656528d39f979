/*
 * Carries no data; its presence alone tags an entity. Clone returns a new empty tag.
 */
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class BulletComponent : Component<BulletComponent>
    {
        public BulletComponent()
        {
        }

        public override BulletComponent Clone()
        {
            return new BulletComponent();
        }
    }
}
