/*
 * Checks PlayerRecord's counts on two bare GameObjects: takedowns and the streak rise together, a
 * takedown of oneself is ignored, a defeat by oneself takes one takedown back, and Reset clears
 * the streak but keeps the takedowns.
 */
using UnityEngine;
using Xunit;

public class PlayerRecordTests
{
	[Fact]
	public void TakeDownsBuildAStreakThatADefeatKeepsAndResetClears()
	{
		var me = new GameObject("me");
		var enemy = new GameObject("enemy");
		var record = new PlayerRecord(me);

		record.TakeDown(enemy);
		record.TakeDown(enemy);
		record.TakeDown(me); // taking oneself down does not count
		Assert.Equal(2, record.getTakeDown());
		Assert.Equal(2, record.getStreak());
		Assert.Equal("2 2 0", record.ToStringNet());

		record.DefeatedBy(me); // a self-inflicted defeat takes one takedown back
		Assert.Equal(1, record.getTakeDown());
		Assert.Equal(1, record.getDefeated());

		record.Reset();
		Assert.Equal(0, record.getStreak());
		Assert.Equal(1, record.getTakeDown());
	}
}
