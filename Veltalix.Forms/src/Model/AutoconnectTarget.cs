/*
 * Read-only struct pairing an Id with a Name.
 */
namespace Veltalix.Forms.Model
{
	public readonly struct AutoconnectTarget
	{
		public string Id { get; }

		public string Name { get; }

		public AutoconnectTarget(string id, string name)
		{
			Id = id;
			Name = name;
		}
	}
}
