/*
 * Attaches a Player reference to an entity. Clone passes the same Reference to the new component.
 */
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class PlayerReferenceComponent : Component<PlayerReferenceComponent>
    {
        public Player Reference { get; set; }

        public PlayerReferenceComponent()
        {
        }

        public PlayerReferenceComponent(Player player)
        {
            Reference = player;
        }

        public override PlayerReferenceComponent Clone()
        {
            return new PlayerReferenceComponent(Reference);
        }
    }
}
