/*
 * A named file payload: Name becomes the file name, and Content holds its bytes.
 */
namespace Selector.Entity
{
	public class Response
	{
		public string Name { get; set; }
		public byte[] Content { get; set; }
	}
}
