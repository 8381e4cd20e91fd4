// Stand-in for EB Sparx's FacebookManager: Facebook is not signed in, so there is no token and no friends.
using System.Collections.Generic;

namespace EB.Sparx
{
	public class FacebookManager
	{
		public bool HasAccessToken { get { return false; } }
		public FacebookUser LocalUser { get { return new FacebookUser(Hub.Instance.LoginManager.LocalUser.Id); } }
		public FacebookUser[] AppFriends { get { return new FacebookUser[0]; } }

		// No user is linked to Facebook: none of them is found.
		public void FetchSparxUsers(List<long> ids, EB.Action<string, List<FacebookUser>> cb) { cb(null, new List<FacebookUser>()); }
	}
}
