using System;

namespace Zalriro.Network
{
	/// <summary>
	/// Answer of starting a mission: stamina and baits after paying for it.
	/// </summary>
	public class ChallengeMissionResponse
	{
		public MyDataParam MyData { get; set; }
		public UserBaitParam[] UserBaites { get; set; }

		/// <summary>
		/// The user's stamina afterwards.
		/// </summary>
		public class MyDataParam
		{
			public int Stamina { get; set; }
			public DateTime LastRecoverTime { get; set; }
		}
	}
}
