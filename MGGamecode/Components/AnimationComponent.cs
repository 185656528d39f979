/*
 * Stores named frame lists and the playback state for one of them: the current name, the frame
 * index and a countdown timer. AnimationSystem advances this state on each update. Assigning a
 * different name to Current restarts playback from frame 0.
 */
using System.Collections.Generic;
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
	/// <summary>
	/// Animationinfo for the given entity. Only works together with a SpriteComponent, whose area is set to the
	/// rectangle of the current frame.
	/// </summary>
	public class AnimationComponent : Component<AnimationComponent>
	{
		/// <summary>
		/// AnimationSystem calls this when a one-shot animation runs past its last frame. The
		/// component has already been deactivated by then.
		/// </summary>
		public delegate void AnimationDoneCallback(Entity self, AnimationComponent animation);

		private string _current;

		public Dictionary<string, List<Rectangle>> Animations { get; set; }
		public bool Active { get; set; }
		public int Delay { get; set; }
		public string Current
		{
			get
			{
				return _current;
			}
			set
			{
				// Assigning the same name again leaves playback alone. Only a different name
				// resets Frame, Timer and Active.
				if (_current != value)
				{
					Frame = 0;
					Timer = Delay;
					Active = true;
					_current = value;
				}
			}
		}
		public bool OneShot { get; set; }
		public AnimationDoneCallback Callback { get; set; }

		public int Frame { get; set; }
		/// <summary>
		/// Counts down to the next frame advance, in the same units as the timePassed that
		/// AnimationSystem subtracts from it.
		/// </summary>
		public int Timer { get; set; }

		public AnimationComponent()
		{
			Active = true;
		}

		public AnimationComponent(Dictionary<string, List<Rectangle>> animations, bool active, int delay, string current, bool oneShot, AnimationDoneCallback callback)
		{
			Animations = animations;
			Delay = delay;
			// Delay must already be set here, because the Current setter copies it into Timer.
			// Active is assigned afterwards, so the active argument overrides the setter's Active
			// = true.
			Current = current;
			OneShot = oneShot;
			Callback = callback;
			Active = active;
		}

		public AnimationComponent(Dictionary<string, List<Rectangle>> animations, bool active, int delay, string current, int frame,
			bool oneShot, AnimationDoneCallback callback)
			: this(animations, active, delay, current, oneShot, callback)
		{
			Frame = frame;
		}

		public override AnimationComponent Clone()
		{
            // For a non-null name, the copy starts over. Current goes through the setter on a
            // fresh object, so Frame is 0 and Timer equals Delay.
            return new AnimationComponent(Animations, Active, Delay, Current, OneShot, Callback);
		}
	}
}
