/*
 * A self-referencing generic base, so each component's Clone returns its own concrete type.
 * Serialize writes nothing, and Deserialize returns true without reading.
 */
using System.IO;

namespace MGGamecode.Core
{
	public abstract class Component<T> : IComponent where T : Component<T>
	{
		public abstract T Clone();

		#region IComponent Members

		public void Serialize(System.IO.Stream stream)
		{
		}

		public bool Deserialize(System.IO.Stream stream)
		{
			return true;
		}


		#endregion


	}
}
