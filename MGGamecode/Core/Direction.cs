/*
 * Eight compass directions plus None, and the four sides of a box plus None.
 */
using Microsoft.Xna.Framework;

namespace MGGamecode.Core
{
	public enum Direction
	{
		None,
		Up,
		UpRight,
		Right,
		DownRight,
		Down,
		DownLeft,
		Left,
		UpLeft
	}

	public enum Side
	{
		None,
		Top,
		Bottom,
		Left,
		Right
	}
}
