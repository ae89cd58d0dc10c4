/*
 * Holds a server address constant and a static string-keyed table of network players' id and name
 * pairs.
 */
using System.Collections.Generic;

namespace Assets.BL
{
	public static class UserInfo
	{
		public const string ServerUrl = "https://www.game-server.example/trimos/";

		public static readonly Dictionary<string,playeridname> networkPlayers = new Dictionary<string,playeridname>();

		public struct playeridname {
			public string id;
			public string name;
		}
    }
}
