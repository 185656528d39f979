/*
 * Contract for components that write themselves to a stream and read themselves back.
 */
using System.IO;

namespace MGGamecode.Core
{
	public interface IComponent
	{
		void Serialize(Stream stream);
		bool Deserialize(Stream stream);
	}
}
