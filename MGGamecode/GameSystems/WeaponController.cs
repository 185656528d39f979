/*
 * Gives entities a two-state gun driven by the fire input. In the unloaded state, holding fire
 * pulls enemies inside a wide cone toward the gun, and absorbing one reloads it. In the loaded
 * state, pressing fire spawns a bullet entity steered toward the nearest enemy in a narrow cone.
 * Bullets and explosions are appended to the shared entity list, which is also the list searched
 * for targets. SwitchingMode forces a release of fire between actions, and OnBulletHitEntity is
 * the bullet's collision callback that destroys enemies and spawns explosions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using MGGamecode.Core;
using MGGamecode.Components;

namespace MGGamecode.GameSystems
{
	public class WeaponController : GameSystem
	{
		/// <summary>
		/// Seven 64x64 frames laid out left to right starting at x=64, shown 50 units apart and
		/// played once, so the animation callback fires when the explosion ends.
		/// </summary>
		static readonly public AnimationComponent ExplosionAnimation = new AnimationComponent
		{
			Animations = new Dictionary<string, List<Rectangle>>
			{
				{
					"boom",
					new List<Rectangle>
					{
						new Rectangle(64, 0, 64, 64),
						new Rectangle(128, 0, 64, 64),
						new Rectangle(192, 0, 64, 64),
						new Rectangle(256, 0, 64, 64),
						new Rectangle(320, 0, 64, 64),
						new Rectangle(384, 0, 64, 64),
						new Rectangle(448, 0, 64, 64)
					}
				},
			},
			Current = "boom",
			Delay = 50,
			OneShot = true
		};

		/// <summary>
		/// Only four directions are stored, two frames each. Update covers the other four by
		/// reusing one of these strips and mirroring the sprite.
		/// </summary>
		static readonly public AnimationComponent BulletAnimation = new AnimationComponent
		{
			Animations = new Dictionary<string, List<Rectangle>>
			{
				{
					"right",
					new List<Rectangle>
					{
						new Rectangle(5, 5, 22, 22),
						new Rectangle(37, 5, 22, 22)
					}
				},
				{
					"upright",
					new List<Rectangle>
					{
						new Rectangle(69, 5, 22, 22),
						new Rectangle(101, 5, 22, 22)
					}
				},
				{
					"up",
					new List<Rectangle>
					{
						new Rectangle(133, 5, 22, 22),
						new Rectangle(165, 5, 22, 22)
					}
				},
				{
					"downright",
					new List<Rectangle>
					{
						new Rectangle(197, 5, 22, 22),
						new Rectangle(229, 5, 22, 22)
					}
				},		
			},
			Current = "right",
			Delay = 20
		};

		/// <summary>
		/// The same list is searched by FindTarget and receives every spawned bullet and explosion.
		/// </summary>
		List<Entity> entityList;
		Texture2D bulletSprites;
		Texture2D explosionSprites;
		SoundEffect absorbSfx;
		SoundEffect explosionSfx;
		SoundEffect shootSfx;
		/// <summary>
		/// A single instance, so the looping vacuum sound can be checked through State and stopped
		/// later.
		/// </summary>
		SoundEffectInstance vacuumSfx;

		public WeaponController(List<Entity> entityList, Texture2D bulletSprites, Texture2D explosionSprites, SoundEffect absorbSfx, SoundEffect explosionSfx, SoundEffect shootSfx, SoundEffect vacuumSfx)
		{
			this.entityList = entityList;
			this.bulletSprites = bulletSprites;
			this.explosionSprites = explosionSprites;
			this.absorbSfx = absorbSfx;
			this.explosionSfx = explosionSfx;
			this.shootSfx = shootSfx;
			this.vacuumSfx = vacuumSfx.CreateInstance();
		}

		/// <summary>
		/// Reports true only when the input, movement, aim and transform components are all
		/// present.
		/// </summary>
		public override bool CanProcess(Entity entity)
		{
			bool foundInput = false;
			bool foundWeapon = false;
			bool foundAim = false;
			bool foundPos = false;

			entity.Components.ForEach(component =>
			{
				if (component is InputReceiverComponent)
					foundInput = true;

				if (component is MovementComponent)
					foundWeapon = true;

				if (component is AimComponent)
					foundAim = true;

				if (component is TransformComponent)
					foundPos = true;
			}
			);

			return foundInput && foundWeapon && foundAim && foundPos;
		}

		public override void  Update(Entity entity, int timePassed)
		{
			var input = entity.GetFirstComponent<InputReceiverComponent>();
			var weaponry = entity.GetFirstComponent<WeaponComponent>();
			var aim = entity.GetFirstComponent<AimComponent>();
			var transform = entity.GetFirstComponent<TransformComponent>();

			aim.VisualDirection = aim.Direction;

			// After a shot or an absorb, fire must be released before anything else happens.
			// Without this, one held press would shoot and then immediately start sucking again.
			if (weaponry.SwitchingMode)
			{
				if (!input.FirePressed)
				{
					weaponry.SwitchingMode = false;
				}
				return;
			}

			if (weaponry.IsLoaded)
			{
				// Shooting
				if (input.FirePressed)
				{
					weaponry.SwitchingMode = true;
					weaponry.IsLoaded = false;
					weaponry.IsAiming = false;
					weaponry.HasBeenShot = true;
					var bullet = new Entity();
					bullet.AddComponent<BulletComponent>();
					var bulletTransform = bullet.AddComponent<TransformComponent>();
					// Moving back by (10,10), about half of the 22-pixel bullet frame, places the
					// sprite around the gun point.
					bulletTransform.Position = transform.Position + aim.GunOffset - new Vector2(10, 10);
					var bulletSprite = bullet.AddComponent<SpriteComponent>();
					bulletSprite.Sprite = bulletSprites;
					bulletSprite.Area = new Rectangle(5, 5, 22, 22);
					var bulletMove = bullet.AddComponent<MovementComponent>();
					// Aim assist picks the nearest enemy within four times the suck range whose
					// direction is within about 26 degrees of the aim (dot of at least 0.9).
					var target = FindTarget(bulletTransform.Position, aim.Direction, weaponry.Range * 4, 0.9f).FirstOrDefault();
					var shotDir = aim.Direction;
					if (target != null)
					{
						var targetTransformComponent = target.GetFirstComponent<TransformComponent>();
						if (targetTransformComponent != null)
						{
							// Points from the bullet's corner to the target's centre, taken as its
							// position plus (16,16), then reduces the vector to unit length.
							shotDir = targetTransformComponent.Position + new Vector2(16, 16) - bulletTransform.Position;
							shotDir.Normalize();
						}
					}
					// MovementSystem multiplies this by elapsed seconds and 50, so a BulletSpeed
					// of 1 moves the bullet 50 pixels per second.
					bulletMove.Direction = shotDir * weaponry.BulletSpeed;
					var bulletCollider = bullet.AddComponent<EntityCollisionComponent>();
					bulletCollider.Area = new Rectangle(3, 3, 16, 16);
					bulletCollider.Callback = OnBulletHitEntity;
					var bulletLifetime = bullet.AddComponent<LifeTimeComponent>();
					bulletLifetime.Lifetime = 1500;
					var bulletAnimations = bullet.AddComponent<AnimationComponent>(BulletAnimation);
					// The sprite follows the aim direction rather than the assisted shot
					// direction. Down reuses "up" flipped vertically, and the left-facing cases
					// reuse right-facing strips flipped horizontally.
					var gunDir = Player.GetDirection(aim.Direction);
					switch (gunDir)
					{
						case Direction.Up:
							bulletAnimations.Current = "up";
							break;
						case Direction.UpRight:
							bulletAnimations.Current = "upright";
							break;
						case Direction.Right:
							bulletAnimations.Current = "right";
							break;
						case Direction.DownRight:
							bulletAnimations.Current = "downright";
							break;
						case Direction.Down:
							bulletAnimations.Current = "up";
							bulletSprite.MirrorY = true;
							break;
						case Direction.DownLeft:
							bulletAnimations.Current = "downright";
							bulletSprite.MirrorX = true;
							break;
						case Direction.Left:
							bulletAnimations.Current = "right";
							bulletSprite.MirrorX = true;
							break;
						case Direction.UpLeft:
							bulletAnimations.Current = "upright";
							bulletSprite.MirrorX = true;
							break;
					}
					entityList.Add(bullet);

					shootSfx.Play();
				}
			}
			else
			{
				// If was sucking, stop it
				if (weaponry.SuckTarget != null)
				{
					// Zeroing the previous targets' movement each update means the pull lasts only
					// while it is recomputed below.
					foreach (var target in weaponry.SuckTarget)
					{
						var moveComp = target.GetFirstComponent<MovementComponent>();
						if (moveComp != null)
						{
							moveComp.Direction = Vector2.Zero;
						}
					}
				}

				// Sucking in
				if (input.FirePressed)
				{
					// The wide cone uses a dot of 0.707, about 45 degrees either side. The list
					// comes back nearest first.
					var list = FindTarget(transform.Position + aim.GunOffset, aim.Direction, weaponry.Range, 0.707f);
					weaponry.IsSucking = list != null && list.Count > 0;
					weaponry.SuckTarget = list;

					// Play is issued only when the sound is not already playing, so the loop is
					// not restarted every update.
					if (vacuumSfx.State != SoundState.Playing)
					{
						vacuumSfx.IsLooped = true;
						vacuumSfx.Play();
					}
				}
				else
				{
					if (vacuumSfx.State == SoundState.Playing)
						vacuumSfx.Stop();
				}
			}

			// The first pass checks for absorption, and the second pass sets the pull or cancels
			// it.
			if (weaponry.IsSucking && weaponry.SuckTarget != null)
			{
				var suckTargets = weaponry.SuckTarget;

				// Check
				foreach (var target in suckTargets)
				{
					var targetTransform = target.GetFirstComponent<TransformComponent>();
					var targetMove = target.GetFirstComponent<MovementComponent>();
					if (targetTransform != null && targetMove != null)
					{
						if (input.FirePressed && !target.IsDestroyed)
						{
							// Check if close enough
							var diffDir = transform.Position + new Vector2(24, 24) - (targetTransform.Position + new Vector2(16, 16));
							float length = diffDir.Length();
							if (length < 8)
							{
								target.Destroy();
								weaponry.SwitchingMode = true;
								weaponry.IsLoaded = true;
								weaponry.HasSuckedIn = true;
								targetMove.Direction = Vector2.Zero;
								weaponry.IsSucking = false;
								weaponry.SuckTarget = null;
								if (vacuumSfx.State == SoundState.Playing)
									vacuumSfx.Stop();

								absorbSfx.Play();
								// After the absorb, IsSucking is false, so the second pass stops
								// every remaining target.
								break;
							}
						}
						else
						{
							// Fire was released or the target was already destroyed, so the whole
							// suck is cancelled.
							weaponry.IsSucking = false;
							weaponry.SuckTarget = null;
							if (vacuumSfx.State == SoundState.Playing)
								vacuumSfx.Stop();
						}
					}
				}

				foreach (var target in suckTargets)
				{
					var targetTransform = target.GetFirstComponent<TransformComponent>();
					var targetMove = target.GetFirstComponent<MovementComponent>();
					if (targetTransform != null && targetMove != null)
					{
						if (!target.IsDestroyed && weaponry.IsSucking)
						{
							var gunPoint = transform.Position + new Vector2(24, 24);
							var targetEnd = targetTransform.Position + new Vector2(16, 16);
							Vector2 diffVec = gunPoint - targetEnd;
							Vector2 diffVecNormalized = diffVec * -1;
							diffVecNormalized.Normalize();

							float dotAim = Vector2.Dot(aim.Direction, diffVecNormalized);
							dotAim = Math.Max(0, dotAim);

							float currentLength = diffVec.Length();
							diffVec.Normalize();
							float ratio = (weaponry.Range - currentLength) / weaponry.Range;
							// The pull strength is ((Range - distance)/Range) squared, with a
							// floor of 0.2, times 6, scaled by how closely the target lies along
							// the aim. For example, with Range 100, distance 50 gives 0.25 times
							// 6, which is 1.5, and distance 80 hits the 0.2 floor, giving 1.2. A
							// target behind the aim gets a dot of 0 and does not move.
							targetMove.Direction = diffVec * Math.Max(ratio * ratio, 0.2f) * 6.0f * dotAim;
						}
						else
						{
							targetMove.Direction = Vector2.Zero;
							weaponry.IsSucking = false;
							weaponry.SuckTarget = null;
							if (vacuumSfx.State == SoundState.Playing)
								vacuumSfx.Stop();
						}
					}
				}
			}
		}

		private void OnBulletHitEntity(EntityCollisionComponent.CollisionInfo self, EntityCollisionComponent.CollisionInfo other)
		{
			// The guard stops a bullet that has already exploded from destroying a second enemy or
			// spawning another explosion. Hits on non-enemies are ignored.
			if (self.Entity.IsDestroyed)
				return;

			// Missiles destroys enemies
			if (other.Entity.GetFirstComponent<EnemyComponent>() != null)
			{
				// Destroy both
				self.Entity.Destroy();
				other.Entity.Destroy();

				// Play explosion
				// Create Explosion
				var explosion = new Entity();
				var position = explosion.AddComponent<TransformComponent>();
				// The 64-pixel frame is shifted by 16 so that its centre (position minus 16, plus
				// 32) matches the enemy centre at position plus 16.
				position.Position = other.Transform.Position + new Vector2(-16, -16);
				var sprite = explosion.AddComponent<SpriteComponent>();
				sprite.Sprite = explosionSprites;
				sprite.Area = new Rectangle(0, 0, 64, 64);
				var animation = explosion.AddComponent<AnimationComponent>(ExplosionAnimation);
				animation.Callback = (Entity entity, AnimationComponent sender) =>
				{
					// Destroy after the animation has finished
					entity.Destroy();
				};
				entityList.Add(explosion);

				explosionSfx.Play();
			}
		}

		/// <summary>
		/// Accepts enemies with a transform that are within 12 pixels of the given position,
		/// whatever the aim. Otherwise an enemy must be no farther than range and have a
		/// direction-to-aim dot of at least coneDot. The result comes from FindAll, so it is a list
		/// even when nothing matches. Aim and direction are local copies, so normalizing them does
		/// not affect the caller.
		/// </summary>
		private List<Entity> FindTarget(Vector2 position, Vector2 aimDirection, int range, float coneDot)
		{
			// Find candidates
			var candidates = entityList.FindAll(entity =>
			{
				// Is target?
				var enemy = entity.GetFirstComponent<EnemyComponent>();
				if (enemy == null)
					return false;
				var transform = entity.GetFirstComponent<TransformComponent>();
				if (transform == null)
					return false;

				// Is in range (use center point)
				var direction = transform.Position + new Vector2(16, 16) - position;
				float distance = direction.Length();

				// Always absorb when close enough
				if (distance < 12)
					return true;

				if (distance > range)
					return false;

				// Is in cone of vision
				aimDirection.Normalize();
				direction.Normalize();
				var dot = Vector2.Dot(aimDirection, direction);
				if (dot < coneDot)
					return false;

				return true;
			});

			// Sort them by distance
			if (candidates.Count > 1)
				return candidates.OrderBy(entity =>
				{
					var transform = entity.GetFirstComponent<TransformComponent>();

					var direction = transform.Position + new Vector2(16, 16) - position;
					float distance = direction.Length();

					return distance;
				}).ToList();

			return candidates;
		}

		public override void Render(Entity entity, int timePassed, Vector2 offset)
		{
		}
	}
}
