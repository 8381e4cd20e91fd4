// Stand-in for EB Sparx's FacebookUser: a user's Facebook identity and picture address.
namespace EB.Sparx
{
	public class FacebookUser
	{
		public enum ImageType { Small, SQUARE }

		public readonly Id UserId;
		public string FacebookId, FirstName, LastName;

		public FacebookUser(Id userId) { UserId = userId; }

		public static string GetImageUrlForUser(string facebookId, ImageType type) { return "https://graph.facebook.com/" + facebookId + "/picture?type=" + type.ToString().ToLowerInvariant(); }
		public static string GetImageUrlForUser(string facebookId, int width, int height) { return "https://graph.facebook.com/" + facebookId + "/picture?width=" + width + "&height=" + height; }
	}
}
