/*
 * MovementComponent holds a Direction vector. ChasingMovementComponent adds a Player, and
 * EnemyAiSystem uses that player's position to recompute Direction.
 */
using MGGamecode.Core;
using Microsoft.Xna.Framework;
using TiledSharp;

namespace MGGamecode.Components
{
    public class MovementComponent : Component<MovementComponent>
	{
        public Microsoft.Xna.Framework.Vector2 Direction { get; set; }

        public MovementComponent()
        {
        }
        
        public MovementComponent(Microsoft.Xna.Framework.Vector2 direction)
        {
            Direction = direction;
        }

        public override MovementComponent Clone()
        {
            return new MovementComponent(Direction);
        }
	}

    public class ChasingMovementComponent : MovementComponent
    {
        /// <summary>
        /// EnemyAiSystem reads this Player's Position at each think step and stores a speed-scaled
        /// vector toward it in Direction.
        /// </summary>
        public Player Player { get; set; }

        public ChasingMovementComponent()
        {
        }

        public override MovementComponent Clone()
        {
            // The copy chases the same Player and keeps the current Direction.
            return new ChasingMovementComponent { Direction = Direction, Player = Player };
        }
    }
}
