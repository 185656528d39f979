/*
 * A data-free tag component; Clone returns a new empty instance.
 */
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class ParentRelativeComponent : Component<ParentRelativeComponent>
    {
        public ParentRelativeComponent()
        {
        }

        public override ParentRelativeComponent Clone()
        {
            return new ParentRelativeComponent();
        }
    }
}
