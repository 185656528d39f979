/*
 * Turns keyboard and first-gamepad state into movement, fire, jump and aim for entities with both
 * an input receiver and a movement component. Horizontal and vertical input are each snapped to
 * -1, 0 or 1 from the arrow keys or the left stick. The horizontal value becomes a target velocity
 * of up to 2, which SmoothMovement ramps toward from the previous value stored on the input
 * component. The result goes to the movement component unless firing halts it, and the snapped
 * pair also sets the aim direction whenever it is not zero.
 */
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MGGamecode.GameSystems
{
    //The game-system that processes any events in entities with an InputComponent
    public class PlayerInputSystem : GameSystem
    {
        public override bool CanProcess(Entity entity)
        {
            bool foundInput = false;
            bool foundMovement = false;
            entity.Components.ForEach(component =>
            {
                if (component is InputReceiverComponent)
                {
                    foundInput = true;
                }
                if (component is MovementComponent)
                {
                    foundMovement = true;
                }
            });
            return foundInput && foundMovement;
        }

        public override void Update(Entity entity, int timePassed)
        {
            MovementComponent move = entity.GetFirstComponent<MovementComponent>();
            InputReceiverComponent inputComponent = entity.GetFirstComponent<InputReceiverComponent>();
            Vector2 direction = new Vector2();

            float analogThreshold = 0.25f;
            float entitySpeed = 2.0f;

            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            KeyboardState keyboardState = Keyboard.GetState();

            // A stick push beyond 0.5 either way counts as a full press, as do the arrow keys;
            // anything weaker snaps to 0, so the value leaving this block is exactly -1, 0 or 1.
            float leftAnalogX = gamePadState.ThumbSticks.Left.X;
            
            //Keyboard
            if (keyboardState.IsKeyDown(Keys.Left) || leftAnalogX <= -analogThreshold*2)
            {
                //Left
                leftAnalogX = -1.0f;
            }
            else if (keyboardState.IsKeyDown(Keys.Right) || leftAnalogX >= analogThreshold*2)
            {
                //Right
                leftAnalogX = 1.0f;
            }
            else
            {
                leftAnalogX = 0.0f;
            }
            //Gamepad
            if (leftAnalogX < -analogThreshold)
            {
                direction = new Vector2(leftAnalogX, direction.Y);
            }
            else if (leftAnalogX > analogThreshold)
            {
                direction = new Vector2(leftAnalogX, direction.Y);
            }

            //normalize movement
            if (direction.LengthSquared() >= 0.01)
            {
                // The guard keeps Normalize away from the zero vector when no direction was
                // chosen.
                direction.Normalize();
            }

            // The target velocity is therefore -2, 0 or 2 along X.
            direction *= entitySpeed;

            // At 15 units per second a 16 ms update moves 0.24 toward the target, so going from 0
            // to 2 takes 9 updates.
            direction = SmoothMovement(inputComponent, direction, timePassed);

            inputComponent.FirePressed = keyboardState.IsKeyDown(Keys.LeftControl) ||
                                         keyboardState.IsKeyDown(Keys.RightControl) ||
                                         gamePadState.IsButtonDown(Buttons.RightTrigger) ||
                                         gamePadState.IsButtonDown(Buttons.X);

            if (inputComponent.FirePressed)
            {
                WeaponComponent weapon = entity.GetFirstComponent<WeaponComponent>();
                if (weapon != null && weapon.IsLoaded == weapon.SwitchingMode)
                {
                    // Halts movement for this update only; the smoothed value already stored on
                    // the input component is kept, so the ramp resumes from it once this condition
                    // ends.
                    direction *= 0;
                }
            }

            move.Direction = direction;

            // Read on every update, so it is true only while Space or the A button is held.
            inputComponent.JumpPressed = keyboardState.IsKeyDown(Keys.Space) || gamePadState.IsButtonDown(Buttons.A);

            //update aim direction
            float leftAnalogY = -gamePadState.ThumbSticks.Left.Y;
            // The stick's Y was negated so pushing up gives a negative value, matching the Up
            // key's -1.
            if (keyboardState.IsKeyDown(Keys.Up) || leftAnalogY <= -analogThreshold * 2)
            {
                //Up
                leftAnalogY = -1.0f;
            }
            else if (keyboardState.IsKeyDown(Keys.Down) || leftAnalogY >= analogThreshold * 2)
            {
                //Down
                leftAnalogY = 1.0f;
            }
            else
            {
                leftAnalogY = 0.0f;
            }

            AimComponent aimComponent = entity.GetFirstComponent<AimComponent>();
            if (aimComponent != null)
            {
                // Built from the snapped values, so a diagonal such as (1, -1) normalizes to about
                // (0.707, -0.707); with no input the previous aim is kept.
                Vector2 dir = new Vector2(leftAnalogX, leftAnalogY);
                if (dir.LengthSquared() > 0)
                {
                    dir.Normalize();
                    aimComponent.Direction = dir;
                }
            }
        }

        private Vector2 SmoothMovement(InputReceiverComponent input, Vector2 dir, int timePassed)
        {
            // Each axis steps toward dir independently at 15 units per second and is clamped so it
            // never passes dir. The result is stored back on the input component as the next
            // update's starting point.
            float delta = timePassed / 1000.0f;
            float inputFactor = delta*15;

            Vector2 currentInput = input.Direction;
            if (dir.X > currentInput.X)
            {
                currentInput.X += inputFactor;
                if (currentInput.X > dir.X)
                {
                    currentInput.X = dir.X;
                }
            }
            else if (dir.X < currentInput.X)
            {
                currentInput.X -= inputFactor;
                if (currentInput.X < dir.X)
                {
                    currentInput.X = dir.X;
                }
            }
            if (dir.Y > currentInput.Y)
            {
                currentInput.Y += inputFactor;
                if (currentInput.Y > dir.Y)
                {
                    currentInput.Y = dir.Y;
                }
            }
            else if (dir.Y < currentInput.Y)
            {
                currentInput.Y -= inputFactor;
                if (currentInput.Y < dir.Y)
                {
                    currentInput.Y = dir.Y;
                }
            }

            input.Direction = currentInput;
            return currentInput;
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            //no-op
        }
    }
}
