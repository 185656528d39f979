using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MGGamecode.Core;
using MGGamecode.Components;

namespace MGGamecode.GameSystems
{
	/// <summary>
	/// Moves entities that have both a transform and a movement component, and stops them at solid
	/// level tiles when they carry a collision component.
	/// </summary>
	public class MovementSystem : GameSystem
	{
		private Level level;
		float speedMultiplier = 50.0f;

		public MovementSystem(Level level)
		{
			this.level = level;
		}

		public override bool CanProcess(Entity entity)
		{
			bool foundPosition = false;
			bool foundMovement = false;

			entity.Components.ForEach(component =>
			{
				if (component is TransformComponent)
					foundPosition = true;

				if (component is MovementComponent)
					foundMovement = true;
			}
			);

			return foundPosition && foundMovement;
		}

		public override void  Update(Entity entity, int timePassed)
		{
			// Handle movement 
			var transform = entity.GetFirstComponent<TransformComponent>();
			// Every movement component is added together, so several sources can each contribute
			// to one entity's motion.
			var movementComponents = entity.GetComponents<MovementComponent>();
			var player = entity.GetFirstComponent<PlayerReferenceComponent>();

			Vector2 totDirection = new Vector2();
			foreach (var movementComponent in movementComponents)
			{
				totDirection += movementComponent.Direction;
			}

			// Speed = pix/sec 
			float timeElapsed = timePassed / 1000.0f; // Time elapsed
			// Direction is scaled to pixels per second by speedMultiplier. For example, direction
			// (2,0) over 16 ms gives 2 * 0.016 * 50 = 1.6 px.
			totDirection *= timeElapsed * this.speedMultiplier; // Multiply with speed

			var colliderComponents = entity.GetComponents<CollisionComponent>();
			// An entity with no collision component takes the whole step with no tile checks.
			if (!colliderComponents.Any())
			{ // No collision box
				transform.Position += totDirection;
				return;
			}

			// Compute collider 
			Rectangle localArea = new Rectangle();
			foreach (var collider in colliderComponents)
			{ // Merge the areas
				// An empty rectangle means nothing has been merged yet, so the first collider is
				// taken as it is and the rest are unioned into it.
				if (localArea.Width == 0 && localArea.Height == 0)
					localArea = collider.Area;
				else
					localArea = Rectangle.Union(localArea, collider.Area);
			}
			
			// Loop while we have a movement left
			Vector2 tryMovementAmount = totDirection;
			// The step is halved until the box fits or the step drops below 0.1 px (0.01 squared).
			// If nothing fits, the position is left as it was.
			while (tryMovementAmount.LengthSquared() >= 0.01f)
			{
				Rectangle newArea = localArea;
				// Translate the new area 
				newArea.Offset(transform.Position + tryMovementAmount);

				// Ask level for tiles
				var tileEntities = GetTileEntitiesInArea(newArea);

				// Try to move there 
				if (!Collides(newArea, tileEntities, player, Side.None))
				{
					transform.Position += tryMovementAmount;
					break;
				}

				// Either another entity or solid tile at the location - cut the movement amount in half and try again
				tryMovementAmount *= 0.5f;
			}


			// Precice movement
			if (tryMovementAmount != totDirection)
			{
				// This is the part of the frame's movement that the halving search did not cover.
				// It is spent below in steps of at most one pixel.
				float remX = totDirection.X - tryMovementAmount.X;
				float remY = totDirection.Y - tryMovementAmount.Y;

				// Alternate x and y
				while (remX != 0 || remY != 0)
				{
					// Each pass moves at most one pixel on X, then at most one on Y. The loop ends
					// once both remainders reach zero.
					Side collisionSide = Side.None;

					var movementArea = localArea;
					movementArea.Offset(transform.Position);

					// Horizontal movement
					int prevX = movementArea.X;
					if (remX < 0)
					{
						movementArea.X -= 1;
						// The side passed on is the face of the tile that would be hit, which is
						// opposite to the direction of travel.
						collisionSide = Side.Right;
					}
					else if (remX > 0)
					{
						movementArea.X += 1;
						collisionSide = Side.Left;
					}

					// Fetch the appropriate tiles
					var tileEntities = GetTileEntitiesInArea(movementArea);

					// If a collision occurs, stop moving in this direction (the collider might cause something to happen, like jumping up a block)
					if (Collides(movementArea, tileEntities, player, collisionSide, true))
					{
						// A blocked axis has its remainder zeroed for this frame. Unlike the
						// halving probes, this probe fires the collision callback.
						movementArea.X = prevX;
						remX = 0;
					}

					if (remX < 0) // Going left
					{
						// If we got over one pixel to the left, move to the left and cap remainder
						if (remX <= -1)
						{
							transform.Position += new Vector2(-1, 0);
						}
						else
						{
							// Otherwise, just move the remainder of the movement
							transform.Position += new Vector2(remX, 0);
						}

						// Remainder becomes "left-over"
						remX += 1f;

						// Cap to zero movement left
						if (remX > 0)
							remX = 0f;
					}
					else if (remX > 0) // Going right
					{
						// If we got over one pixel to the right, move to the right and cup remainder
						if (remX >= 1)
						{
							transform.Position += new Vector2(1, 0);
						}
						else
						{
							// Otherwise, just move the remainder of the movement
							transform.Position += new Vector2(remX, 0);
						}

						// Remainder becomes "left-over"
						remX -= 1f;

						// Cap to zero movement left
						if (remX < 0)
							remX = 0f;
					}


					// Vertial movement
					int prevY = movementArea.Y;
					if (remY < 0)
					{
						movementArea.Y -= 1;
						collisionSide = Side.Bottom;
					}
					else if (remY > 0)
					{
						movementArea.Y += 1;
						collisionSide = Side.Top;
					}

					// Fetch the appropriate tiles
					tileEntities = GetTileEntitiesInArea(movementArea);

					// If a collision occurs, stop moving in this direction (the collider might cause something to happen, like jumping up a block)
					if (Collides(movementArea, tileEntities, player, collisionSide, true))
					{
						movementArea.Y = prevY;
						remY = 0;
					}

					// Negative Y is up, because screen Y grows downward.
					if (remY < 0) // Going Up
					{
						// If we got over one pixel up, move up and cap remainder
						if (remY <= -1)
						{
							transform.Position += new Vector2(0, -1);
						}
						else
						{
							// Otherwise, just move the remainder of the movement
							transform.Position += new Vector2(0, remY);
						}

						// Remainder becomes "left-over"
						remY += 1f;

						// Cap to zero movement left
						if (remY > 0)
							remY = 0f;
					}
					else if (remY > 0) // Going Down
					{
						// If we got over one pixel down, move down and cup remainder
						if (remY >= 1)
						{
							transform.Position += new Vector2(0, 1);
						}
						else
						{
							// Otherwise, just move the remainder of the movement
							transform.Position += new Vector2(0, remY);
						}

						// Remainder becomes "left-over"
						remY -= 1f;

						// Cap to zero movement left
						if (remY < 0)
							remY = 0f;
					}
				}
			}
		}

		private IEnumerable<Entity> GetTileEntitiesInArea(Rectangle newArea)
		{
			return level.GetTilesInArea(newArea);
		}

		/// <summary>
		/// Returns on the first intersecting tile collider, so the callback runs at most once per
		/// call. It runs only when enableCallback is set and a player reference exists. The halving
		/// probes leave it off, so tentative positions trigger nothing.
		/// </summary>
		private bool Collides(Rectangle area, IEnumerable<Entity> tileEntities, PlayerReferenceComponent player, Side side, bool enableCallback = false)
		{
			// Iterate through the tiles and see if any collider intersects
			foreach (var tileEntity in tileEntities)
			{
				var tileColliders = tileEntity.GetComponents<TileCollisionComponent>();
				foreach (var tileCollider in tileColliders)
				{
					if (area.Intersects(tileCollider.Area))
					{
						// Call callback
						if (enableCallback && player != null && player.Reference != null)
						{
							var entity = player.Reference.Entity;
							var entityCollisionInfo = new CollisionComponent.CollisionInfo(
								entity,
								entity.GetFirstComponent<TransformComponent>(),
								entity.GetFirstComponent<CollisionComponent>()
							);
							var tileCollisionInfo = new TileCollisionComponent.CollisionInfo(tileEntity, tileCollider, side);
							player.Reference.OnCollideWithTile(entityCollisionInfo, tileCollisionInfo);
						}
						

						// We hit a tile collider - return true
						return true;
					}
				}
			}

			// Did not hit anything - return false
			return false;
		}

		public override void Render(Entity entity, int timePassed, Vector2 offset)
		{
		}
	}
}
