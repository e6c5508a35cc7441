/*
 * Checks that logging in from Title fills gv from the example server state. After login it should
 * hold the owned cats, released stages, gifts and events, and a session id that is also saved in
 * PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Zalriro.Tests
{
	public class StartTests
	{
		[Fact]
		public void titleLogsInAndFillsGv()
		{
			using var game = new TestGame().start();
			var g = gv.Instance;
			Assert.Equal(new[] { "CT0010001", "CT0010002", "CT0010004" }, g.UserCats.Keys.OrderBy(x => x));
			Assert.Equal(3, g.ReleasedStages.Count);
			Assert.NotEmpty(g.UserGiftList);
			Assert.NotEmpty(g.EventInfoList);
			Assert.Equal(g.SessionId, PlayerPrefs.GetString("SessionId"));
			Assert.False(string.IsNullOrEmpty(g.SessionId));
			// The rate table is ordered by type, then bait amount.
			Assert.Equal(g.RateTables.OrderBy(x => x.Type).ThenBy(x => x.Bait).Select(x => x.RateId), g.RateTables.Select(x => x.RateId));
		}
	}
}
