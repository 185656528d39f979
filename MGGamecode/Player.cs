/*
 * Builds the player from components on one entity, with a weapon entity and a backpack entity
 * attached as children, and drives it each frame. Update turns jump input and the contact flags
 * into a vertical jump velocity on a second MovementComponent. It also picks the body, weapon and
 * backpack animation names. OnCollideWithTile fills onGround, hitLeft and hitRight from tile
 * contacts. Update reads those flags and clears onGround, so a fresh contact is needed on every
 * frame to stay grounded. UpdateAim must run first in Update, because the body, suck and jump
 * choices all read the VisualAimDirection it derives from the AimComponent.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MGGamecode.Components;
using MGGamecode.Core;

namespace MGGamecode
{
	/// <summary>
	/// Represents the player in the game world, including position management.
	/// </summary>
	public class Player
	{
		/// <summary>
		/// Gets the player entity.
		/// </summary>
		public Entity Entity { get; private set; }

		private TransformComponent position;
		private CollisionComponent mainCollider;
		private InputReceiverComponent inputReceiver;
		private MovementComponent movement;
		/// <summary>
		/// A second MovementComponent on the same entity, holding only the jump velocity, while
		/// movement carries walking.
		/// </summary>
		private MovementComponent jumping;
		private GravityComponent gravity;
		/// <summary>
		/// Set by OnCollideWithTile on a contact with a tile's Top side. Update copies it into
		/// wasInAir and then clears it.
		/// </summary>
		private bool onGround = false;
		/// <summary>
		/// Wall-contact flags. They are set by OnCollideWithTile and stay set until the player
		/// walks away from that wall: moving right clears hitLeft, moving left clears hitRight.
		/// </summary>
		private bool hitLeft = false;
		private bool hitRight = false;
		/// <summary>
		/// Wall the last wall jump pushed off, so the same wall can't be used twice in a row.
		/// Landing on a Top side or a ground jump resets it to None.
		/// </summary>
		private Side lastJumpSide = Side.None;
		private Direction VisualAimDirection; // more like the walking direction
		/// <summary>
		/// Transform of the weapon child, used as a recoil offset. A zero value means no kick is in
		/// progress.
		/// </summary>
		private TransformComponent weaponOffset;

		public Entity Weapon { get; private set; }
		public Entity Backpack { get; private set; }

		/// <summary>
		/// Falls back to Vector2.Zero, and ignores writes, when the transform component is null.
		/// </summary>
		public Vector2 Position
		{
			get { return position == null ? Vector2.Zero : position.Position; }
			set { if (position != null) position.Position = value; }
		}

		private AnimationComponent animation;
		private AnimationComponent weaponAnimation;
		private AnimationComponent backpackAnimation;
		private SoundEffect jumpSfx;

		/// <summary>
		/// Wires every component before the first Update. Update and UpdateAim look up the
		/// SpriteComponent, WeaponComponent and AimComponent added here, and UpdateAim reads aim
		/// without a null check.
		/// </summary>
		public Player(Texture2D playerTexture, Texture2D weaponTexture, Texture2D backpackTexture, Vector2 position, SoundEffect jumpSfx)
		{
			this.jumpSfx = jumpSfx;
			Entity = new Entity();

			this.position = Entity.AddComponent<TransformComponent>();
			this.position.Position = position;

			SpriteComponent spriteComponent = Entity.AddComponent<SpriteComponent>();
			spriteComponent.Sprite = playerTexture;
			spriteComponent.Area = new Rectangle(0, 0, 48, 48);

			// Collider areas are offsets inside the 48x48 frame. The center of this one is what
			// GetCenterPosition adds to Position.
			mainCollider = Entity.AddComponent<CollisionComponent>();
			// only for walls
			mainCollider.Area = new Rectangle(15, 15, 17, 25);

			EntityCollisionComponent entityCollision = Entity.AddComponent<EntityCollisionComponent>();
			// for enemies
			entityCollision.Area = new Rectangle(17, 16, 13, 22);
			entityCollision.Callback = OnCollideWithEntity;

			PlayerReferenceComponent playerReference = Entity.AddComponent<PlayerReferenceComponent>();
			// Back-reference from the entity to this Player.
			playerReference.Reference = this;

			movement = Entity.AddComponent<MovementComponent>();
			gravity = Entity.AddComponent<GravityComponent>();
			inputReceiver = Entity.AddComponent<InputReceiverComponent>();

			jumping = Entity.AddComponent<MovementComponent>();

			// Passes the static table as a template for this entity's animation.
			animation = Entity.AddComponent<AnimationComponent>(PlayerAnimations);
			WeaponComponent weaponComponent = Entity.AddComponent<WeaponComponent>();
			weaponComponent.Range = 80;
			Entity.AddComponent<AimComponent>();

			Weapon = new Entity();
			// Starts at zero so the first shot or suck in Update takes the branch that sets a
			// fresh kick offset.
			weaponOffset = Weapon.AddComponent<TransformComponent>();
			weaponOffset.Position = new Vector2(0, 0);
			SpriteComponent weaponSprite = Weapon.AddComponent<SpriteComponent>();
			weaponSprite.Sprite = weaponTexture;
			weaponSprite.Area = new Rectangle(0, 0, 48, 48);
			weaponAnimation = Weapon.AddComponent<AnimationComponent>(WeaponAnimations);
			Weapon.AddComponent<ParentRelativeComponent>();
			Entity.AddChild(Weapon);

			Backpack = new Entity();
			var backpackTransform = Backpack.AddComponent<TransformComponent>();
			backpackTransform.Position = new Vector2(0, 0);
			var backpackSprite = Backpack.AddComponent<SpriteComponent>();
			backpackSprite.Sprite = backpackTexture;
			backpackSprite.Area = new Rectangle(0, 0, 48, 48);
			backpackAnimation = Backpack.AddComponent<AnimationComponent>(BackpackAnimations);
			// Replaces the backpack's one-shot animation with a resting state; see
			// OnBackpackAnimationFinished.
			backpackAnimation.Callback = OnBackpackAnimationFinished;
			Backpack.AddComponent<ParentRelativeComponent>();
			Entity.AddPriorityChild(Backpack);
		}

		/// <summary>
		/// Frames are 48x48 cells of the sprite sheet, with Y selecting the row. For example, walk
		/// is 8 cells across row Y=96 and suck is 4 cells on row Y=144.
		/// </summary>
		public static readonly AnimationComponent PlayerAnimations = new AnimationComponent()
		{
			Animations = new Dictionary<string, List<Rectangle>>
			{
				{ "idle", new List<Rectangle> { new Rectangle(0, 0, 48, 48) } },
				{ "idleup", new List<Rectangle> { new Rectangle(48, 0, 48, 48) } },
				{ "walk", new List<Rectangle> { new Rectangle(0, 48, 48, 48), new Rectangle(48, 48, 48, 48), new Rectangle(96, 48, 48, 48), new Rectangle(144, 48, 48, 48), new Rectangle(192, 48, 48, 48), new Rectangle(240, 48, 48, 48), new Rectangle(288, 48, 48, 48), new Rectangle(336, 48, 48, 48) } },
				{ "walkup", new List<Rectangle> { new Rectangle(0, 96, 48, 48), new Rectangle(48, 96, 48, 48), new Rectangle(96, 96, 48, 48), new Rectangle(144, 96, 48, 48), new Rectangle(192, 96, 48, 48), new Rectangle(240, 96, 48, 48), new Rectangle(288, 96, 48, 48), new Rectangle(336, 96, 48, 48) } },
				{ "suck", new List<Rectangle> { new Rectangle(0, 144, 48, 48), new Rectangle(48, 144, 48, 48), new Rectangle(96, 144, 48, 48), new Rectangle(144, 144, 48, 48) } },
				{ "suckup", new List<Rectangle> { new Rectangle(192, 144, 48, 48), new Rectangle(240, 144, 48, 48), new Rectangle(288, 144, 48, 48), new Rectangle(336, 144, 48, 48) } },
				{ "jump", new List<Rectangle> { new Rectangle(0, 192, 48, 48) } },
				{ "jumpup", new List<Rectangle> { new Rectangle(48, 192, 48, 48) } },
				{ "jumpdown", new List<Rectangle> { new Rectangle(96, 192, 48, 48) } },
			},
			Current = "walk",
			Delay	= 100
		};

		/// <summary>
		/// Only right, up and down frames exist. Left-facing aims reuse the right-facing names, and
		/// UpdateAim mirrors the weapon sprite for them.
		/// </summary>
		public static readonly AnimationComponent WeaponAnimations = new AnimationComponent()
		{
			Animations = new Dictionary<string, List<Rectangle>>
			{
				{ "idleright", new List<Rectangle> { new Rectangle(0, 0, 48, 48) } },
				{ "idleupright", new List<Rectangle> { new Rectangle(48, 0, 48, 48) } },
				{ "idleup", new List<Rectangle> { new Rectangle(96, 0, 48, 48) } },
				{ "idledownright", new List<Rectangle> { new Rectangle(144, 0, 48, 48) } },
				{ "idledown", new List<Rectangle> { new Rectangle(192, 0, 48, 48) } },

				{ "walkright", new List<Rectangle> { new Rectangle(0, 48, 48, 48), new Rectangle(48, 48, 48, 48), new Rectangle(96, 48, 48, 48), new Rectangle(144, 48, 48, 48) } },
				{ "walkupright", new List<Rectangle> { new Rectangle(192, 48, 48, 48), new Rectangle(240, 48, 48, 48), new Rectangle(288, 48, 48, 48), new Rectangle(336, 48, 48, 48) } },
				{ "walkup", new List<Rectangle> { new Rectangle(0, 96, 48, 48), new Rectangle(48, 96, 48, 48), new Rectangle(96, 96, 48, 48), new Rectangle(144, 96, 48, 48) } },

				{ "suckright", new List<Rectangle> { new Rectangle(192, 96, 48, 48), new Rectangle(240, 96, 48, 48), new Rectangle(288, 96, 48, 48), new Rectangle(336, 96, 48, 48) } },
				{ "suckupright", new List<Rectangle> { new Rectangle(0, 144, 48, 48), new Rectangle(48, 144, 48, 48), new Rectangle(96, 144, 48, 48), new Rectangle(144, 144, 48, 48) } },
				{ "suckup", new List<Rectangle> { new Rectangle(192, 144, 48, 48), new Rectangle(240, 144, 48, 48), new Rectangle(288, 144, 48, 48), new Rectangle(336, 144, 48, 48) } },
				{ "suckdownright", new List<Rectangle> { new Rectangle(0, 192, 48, 48), new Rectangle(48, 192, 48, 48), new Rectangle(96, 192, 48, 48), new Rectangle(144, 192, 48, 48) } },
				{ "suckdown", new List<Rectangle> { new Rectangle(192, 192, 48, 48), new Rectangle(240, 192, 48, 48), new Rectangle(288, 192, 48, 48), new Rectangle(336, 192, 48, 48) } }
			},
			Current = "idleright",
			Delay	= 50
		};

		/// <summary>
		/// OneShot is set, and the constructor attaches OnBackpackAnimationFinished, which swaps in
		/// full or empty afterwards.
		/// </summary>
		public static readonly AnimationComponent BackpackAnimations = new AnimationComponent()
		{
			Animations = new Dictionary<string, List<Rectangle>>
			{
				{ "empty", new List<Rectangle> { new Rectangle(0, 0, 48, 48) } },
				{ "suck", new List<Rectangle> { new Rectangle(48, 0, 48, 48), new Rectangle(96, 0, 48, 48) } },
				{ "full", new List<Rectangle> { new Rectangle(144, 0, 48, 48) } },
				{ "shoot", new List<Rectangle> { new Rectangle(192, 0, 48, 48), new Rectangle(240, 0, 48, 48) } },
			},
			Current = "empty",
			Delay = 50,
			OneShot = true
		};

		/// <summary>
		/// timePassed is in milliseconds, as the division by 1000 shows. The order is fixed: jump
		/// velocity, then aim, then the walk or idle pick, then weapon and backpack state, then the
		/// jump pose, and finally all three animation names are written at once.
		/// </summary>
		public void Update(int timePassed)
		{
			float jumpSpeedPerSecond = 5;
			Vector2 started = jumping.Direction;
			// The jump impulse points up, as negative Y, with a magnitude of 5.
			Vector2 jumped = inputReceiver.JumpPressed ? new Vector2(0, -jumpSpeedPerSecond) : Vector2.Zero;
			float passed = timePassed / 1000.0f;
			// The decay is 10 per second. A 16 ms frame removes 0.16, so an impulse of -5 runs
			// down to 0 in about half a second.
			float jumpDecreaseSpeedPerSecond = passed * 10;

			// A jump can only start when the jump velocity has run out, which blocks jumping again
			// mid-jump.
			if (started.Length() < 0.01f && jumped != Vector2.Zero)
			{
				// A ground jump takes priority. Otherwise a wall jump is allowed off a touched
				// wall, unless the previous wall jump already used that same wall.
				if (onGround)
				{
					started = jumped;
					lastJumpSide = Side.None;
					jumpSfx.Play();
				}
				else if (hitLeft && lastJumpSide != Side.Left)
				{
					started = jumped;
					lastJumpSide = Side.Left;
					jumpSfx.Play();
				}
				else if (hitRight && lastJumpSide != Side.Right)
				{
					started = jumped;
					lastJumpSide = Side.Right;
					jumpSfx.Play();
				}
			}
			else if (started.Y < 0)
			{
				// Rising phase: move toward 0 and clamp, so the decay never flips to a downward
				// velocity.
				started.Y += jumpDecreaseSpeedPerSecond;
				if (started.Y > 0)
				{
					started.Y = 0;
				}
			}
			else
			{
				// Covers Y >= 0, including a near-zero velocity with no jump pressed. Positive
				// values shrink toward 0 and are clamped there.
				started.Y -= jumpDecreaseSpeedPerSecond;
				if (started.Y < 0)
				{
					started.Y = 0;
				}
			}

			jumping.Direction = started;
			// Captures last frame's ground state before clearing. Tile contacts during this
			// frame's collision pass set it again.
			bool wasInAir = !onGround;
			onGround = false;

			SpriteComponent playerSprite = Entity.GetFirstComponent<SpriteComponent>();
			SpriteComponent backpackSprite = Backpack.GetFirstComponent<SpriteComponent>();
			// Must come first: it sets VisualAimDirection, which every branch below reads, and
			// returns the default weapon animation.
			var weaponAnim = UpdateAim(timePassed, playerSprite);
			string playerAnim = animation.Current;
			string backpackAnim = backpackAnimation.Current;

			// Walking decides the facing. Moving right shows the unmirrored sprite and moving left
			// mirrors it, with the backpack following.
			if (movement.Direction.X > 0)
			{
				hitLeft = false;
				if (playerSprite != null)
				{
					playerSprite.MirrorX = false;
				}
				if (backpackSprite != null)
				{
					backpackSprite.MirrorX = false;
				}
				if (VisualAimDirection == Direction.Up)
				{
					playerAnim = "walkup";
				}
				else
				{
					playerAnim = "walk";
				}
			}
			else if (movement.Direction.X < 0)
			{
				hitRight = false;
				if (playerSprite != null)
				{
					playerSprite.MirrorX = true;
				}
				if (backpackSprite != null)
				{
					backpackSprite.MirrorX = true;
				}
				if (VisualAimDirection == Direction.Up)
				{
					playerAnim = "walkup";
				}
				else
				{
					playerAnim = "walk";
				}
			}
			else if (VisualAimDirection == Direction.Up)
			{
				playerAnim = "idleup";
			}
			else
			{
				playerAnim = "idle";
			}


			WeaponComponent weaponComponent = Entity.GetFirstComponent<WeaponComponent>();
			if (weaponComponent != null)
			{
				// A shot or suck plays a recoil kick first. HasSuckedIn wins over HasBeenShot when
				// choosing the backpack animation.
				if (weaponComponent.HasBeenShot || weaponComponent.HasSuckedIn)
				{
					if (weaponComponent.HasSuckedIn)
					{
						backpackAnim = "suck";
					}
					else
					{
						if (weaponComponent.HasBeenShot)
						{
							backpackAnim = "shoot";
						}
					}
					Vector2 offset = weaponOffset.Position;
					// Starts the kick only when the offset is zero. With aim None no case matches,
					// so the offset stays zero and this branch repeats on each frame until an aim
					// direction appears.
					if (offset.LengthSquared() < 0.0001f)
					{
						// The offset points opposite the aim. For example, aiming Right gives (-4,
						// 0), pushing the weapon back.
						int gunLength = 4;
						switch (VisualAimDirection)
						{
							case Direction.Up:
								{
									offset = new Vector2(0, gunLength);
								} break;
							case Direction.UpRight:
								{
									offset = new Vector2(-gunLength, gunLength);
								} break;
							case Direction.Right:
								{
									offset = new Vector2(-gunLength, 0);
								} break;
							case Direction.DownRight:
								{
									offset = new Vector2(-gunLength, -gunLength);
								} break;
							case Direction.Down:
								{
									offset = new Vector2(0, -gunLength);
								} break;
							case Direction.DownLeft:
								{
									offset = new Vector2(gunLength, -gunLength);
								} break;
							case Direction.Left:
								{
									offset = new Vector2(gunLength, 0);
								} break;
							case Direction.UpLeft:
								{
									offset = new Vector2(gunLength, gunLength);
								} break;
						}

						weaponOffset.Position = offset;
					}
					else
					{
						// The kick shrinks by a quarter each frame: 4, 3, 2.25, 1.69, 1.27, then
						// 0.95, which falls under 1. At that point the offset snaps to zero, the
						// shot flags clear and SwitchingMode is raised.
						offset = offset * 0.75f;
						if (offset.Length() < 1)
						{
							offset = Vector2.Zero;
							weaponComponent.HasBeenShot = false;
							weaponComponent.HasSuckedIn = false;
							weaponComponent.SwitchingMode = true;
						}
						weaponOffset.Position = offset;
					}
				}
				else
				{
					// A suck only starts with an empty weapon that is not mid-shot or switching
					// mode. The suck name replaces the idle weapon animation from UpdateAim.
					if (inputReceiver.FirePressed
						&& !weaponComponent.IsLoaded
						&& !weaponComponent.HasBeenShot
						&& !weaponComponent.SwitchingMode)
					{
						// start suck in animation
						switch (VisualAimDirection)
						{
							case Direction.None:
								break;
							case Direction.Up:
								{
									playerAnim = "suckup";
									weaponAnim = "suckup";
								} break;
							case Direction.UpRight:
								{
									playerAnim = "suck";
									weaponAnim = "suckupright";
								} break;
							case Direction.Right:
								{
									playerAnim = "suck";
									weaponAnim = "suckright";
								} break;
							case Direction.DownRight:
								{
									playerAnim = "suck";
									weaponAnim = "suckdownright";
								} break;
							case Direction.Down:
								{
									playerAnim = "suck";
									weaponAnim = "suckdown";
								} break;
							// Left-side aims reuse the right-facing weapon frames, and UpdateAim
							// has already mirrored the weapon sprite for them.
							case Direction.DownLeft:
								{
									playerAnim = "suck";
									weaponAnim = "suckdownright";
								} break;
							case Direction.Left:
								{
									playerAnim = "suck";
									weaponAnim = "suckright";
								} break;
							case Direction.UpLeft:
								{
									playerAnim = "suck";
									weaponAnim = "suckupright";
								} break;
						}
					}
				}

				// While firing, the body and backpack face the aim side and override the walking
				// facing. Straight up or down keeps the current facing.
				if (inputReceiver.FirePressed)
				{
					switch (VisualAimDirection)
					{
						case Direction.None:
							break;
						case Direction.Up:
							break;
						case Direction.UpRight:
							{
								if (playerSprite != null)
								{
									playerSprite.MirrorX = false;
								}
								if (backpackSprite != null)
								{
									backpackSprite.MirrorX = false;
								}
							} break;
						case Direction.Right:
							{
								if (playerSprite != null)
								{
									playerSprite.MirrorX = false;
								}
								if (backpackSprite != null)
								{
									backpackSprite.MirrorX = false;
								}
							} break;
						case Direction.DownRight:
							{
								if (playerSprite != null)
								{
									playerSprite.MirrorX = false;
								}
								if (backpackSprite != null)
								{
									backpackSprite.MirrorX = false;
								}
							} break;
						case Direction.Down:
							break;
						case Direction.DownLeft:
							{
								if (playerSprite != null)
								{
									playerSprite.MirrorX = true;
								}
								if (backpackSprite != null)
								{
									backpackSprite.MirrorX = true;
								}
							} break;
						case Direction.Left:
							{
								if (playerSprite != null)
								{
									playerSprite.MirrorX = true;
								}
								if (backpackSprite != null)
								{
									backpackSprite.MirrorX = true;
								}
							} break;
						case Direction.UpLeft:
							{
								if (playerSprite != null)
								{
									playerSprite.MirrorX = true;
								}
								if (backpackSprite != null)
								{
									backpackSprite.MirrorX = true;
								}
							} break;
					}
				}
			}
			// In the air, the jump pose overrides walk, idle and suck, chosen by vertical aim.
			// With aim None the earlier choice stays.
			if (wasInAir)
			{
				switch (VisualAimDirection)
				{
					case Direction.None:
						break;
					case Direction.Up:
						playerAnim = "jumpup";
						break;
					case Direction.UpRight:
					case Direction.Right:
					case Direction.Left:
					case Direction.UpLeft:
						playerAnim = "jump";
						break;
					case Direction.DownRight:
					case Direction.Down:
					case Direction.DownLeft:
						playerAnim = "jumpdown";
						break;
				}
			}
			// All three names are written together, so the later branches above decide the final
			// values.
			animation.Current = playerAnim;
			weaponAnimation.Current = weaponAnim;
			backpackAnimation.Current = backpackAnim;
		}

		/// <summary>
		/// Runs through the Callback set in the constructor. After suck the backpack shows full,
		/// and after anything else it shows empty. Update re-reads Current on each frame, so this
		/// change carries over.
		/// </summary>
		private void OnBackpackAnimationFinished(Entity self, AnimationComponent animation)
		{
			if (animation.Current == "suck")
			{
				animation.Current = "full";
			}
			else
			{
				animation.Current = "empty";
			}
		}

		/// <summary>
		/// Converts the aim vector to a Direction, then picks the weapon's idle frame, the gun
		/// muzzle offset and the weapon mirroring. With aim None, the current animation and
		/// GunOffset are kept.
		/// </summary>
		private string UpdateAim(int timePassed, SpriteComponent playerSprite)
		{
			SpriteComponent weaponSprite = Weapon.GetFirstComponent<SpriteComponent>();
			AimComponent aim = Entity.GetFirstComponent<AimComponent>();
			VisualAimDirection = GetDirection(aim.VisualDirection);

			string animation = weaponAnimation.Current;
			switch (VisualAimDirection)
			{
				case Direction.Up:
					{
						animation = "idleup";
						// Up and Down copy the body's mirror as it stood before this frame's
						// walking update. playerSprite must be non-null for these two cases.
						weaponSprite.MirrorX = playerSprite.MirrorX;
						aim.GunOffset = new Vector2(25, 15);
						break;
					}
				case Direction.UpRight:
					{
						animation = "idleupright";
						// Left-side offsets mirror right-side ones across the 48-pixel frame: 34
						// and 14, 36 and 12, 35 and 13 each sum to 48.
						aim.GunOffset = new Vector2(34, 20);
						weaponSprite.MirrorX = false;
						break;
					}
				case Direction.Right:
					{
						animation = "idleright";
						aim.GunOffset = new Vector2(36, 31);
						weaponSprite.MirrorX = false;
						break;
					}
				case Direction.DownRight:
					{
						animation = "idledownright";
						aim.GunOffset = new Vector2(35, 40);
						weaponSprite.MirrorX = false;
						break;
					}
				case Direction.Down:
					{
						animation = "idledown";
						aim.GunOffset = new Vector2(25, 42);
						weaponSprite.MirrorX = playerSprite.MirrorX;
						break;
					}
				case Direction.DownLeft:
					{
						animation = "idledownright";
						aim.GunOffset = new Vector2(13, 40);
						weaponSprite.MirrorX = true;
						break;
					}
				case Direction.Left:
					{
						animation = "idleright";
						aim.GunOffset = new Vector2(12, 31);
						weaponSprite.MirrorX = true;
						break;
					}
				case Direction.UpLeft:
					{
						animation = "idleupright";
						aim.GunOffset = new Vector2(14, 20);
						weaponSprite.MirrorX = true;
						break;
					}
				case Direction.None:
					{
						break;
					}
			}
			return animation;
		}

		/// <summary>
		/// Buckets each axis at ±0.5 without normalizing, and negative Y means up.
		/// </summary>
		public static Direction GetDirection(Vector2 vector2)
		{
			float x = vector2.X;
			float y = vector2.Y;
			Direction direction;
			// Examples: (0.7, -0.7) gives UpRight, (0.5, 0) gives Right because the bounds are
			// inclusive, and (3, 0.4) gives Right.
			if (x <= -0.5f)
			{
				// west
				if (y <= -0.5f)
				{
					direction = Direction.UpLeft;
				}
				else if (y >= 0.5f)
				{
					direction = Direction.DownLeft;
				}
				else
				{
					direction = Direction.Left;
				}
			}
			else if (x >= 0.5f)
			{
				// east
				if (y <= -0.5f)
				{
					direction = Direction.UpRight;
				}
				else if (y >= 0.5f)
				{
					direction = Direction.DownRight;
				}
				else
				{
					direction = Direction.Right;
				}
			}
			else
			{
				if (y <= -0.5f)
				{
					direction = Direction.Up;
				}
				else if (y >= 0.5f)
				{
					direction = Direction.Down;
				}
				else
				{
					// Both axes inside (-0.5, 0.5) form a dead zone, which yields None.
					direction = Direction.None;
				}
			}
			return direction;
		}

		/// <summary>
		/// Rectangle.Center uses integer halves. The collider (15, 15, 17, 25) gives (23, 27),
		/// which is added to Position.
		/// </summary>
		public Vector2 GetCenterPosition()
		{
			var center = mainCollider.Area.Center;
			return new Vector2(center.X, center.Y) + Position;
		}

		private void OnCollideWithEntity(EntityCollisionComponent.CollisionInfo self, EntityCollisionComponent.CollisionInfo other)
		{
		}

		/// <summary>
		/// Ignores contacts for other entities. Several sides can arrive in one frame, and each one
		/// sets its own flag.
		/// </summary>
		internal void OnCollideWithTile(CollisionComponent.CollisionInfo self, TileCollisionComponent.CollisionInfo other)
		{
			if (self.Entity != Entity)
			{
				return;
			}
			// Touching a tile's Top side counts as standing on ground and re-enables both walls
			// for jumping.
			if (other.Side == Side.Top)
			{
				onGround = true;
				lastJumpSide = Side.None;
			}
			if (other.Side == Side.Bottom)
			{
				// A Bottom contact cancels any remaining jump velocity.
				if (jumping.Direction.LengthSquared() > 0.01f)
				{
					jumping.Direction = Vector2.Zero;
				}
			}
			if (other.Side == Side.Left)
			{
				hitLeft = true;
			}
			if (other.Side == Side.Right)
			{
				hitRight = true;
			}

			// Any side other than Bottom, None included, resets gravity.
			if (other.Side != Side.Bottom)
			{
				gravity.Reset();
			}
		}
	}
}
