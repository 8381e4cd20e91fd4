// Stand-in for EB Sparx's User: the local user's id and chosen name.
namespace EB.Sparx
{
	public class User
	{
		public readonly Id Id;
		public string Name;
		public User(Id id, string name) { Id = id; Name = name; }
	}
}
