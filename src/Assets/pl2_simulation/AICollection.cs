/*
 * Defines the fixed simulated player profiles: three GamerAI profiles that also set an app-open
 * interval, and four RegularRunnerAI profiles that vary only run interval and hexes affected per
 * run. Reading all builds a new list each time, in the order listed, over the same shared static
 * instances, so state changed on one profile is seen by every caller.
 */
using System.Collections.Generic;

public static class AICollection
{
	public static IEnumerable<EconomyAI> all => new List<EconomyAI>
	{
		gamer1,
		gamer2,
		gamer3,

		runner1,
		runner2,
		runner3,
		heavyRunner
	};

	public static EconomyAI gamer1 = new GamerAI
	{
		name = "gamer1",
		hexAffectedPerRun = 10,
		openAppInterval = 2,
		runInterval = 14,
	};

	public static EconomyAI gamer2 = new GamerAI
	{
		name = "gamer2",
		hexAffectedPerRun = 15,
		openAppInterval = 2,
		runInterval = 7
	};

	public static EconomyAI gamer3 = new GamerAI
	{
		name = "gamer3",
		hexAffectedPerRun = 15,
		openAppInterval = 2,
		runInterval = 3
	};

	public static EconomyAI runner1 = new RegularRunnerAI
	{
		name = "runner1",
		hexAffectedPerRun = 10,
		runInterval = 14
	};

	public static EconomyAI runner2 = new RegularRunnerAI
	{
		name = "runner2",
		hexAffectedPerRun = 15,
		runInterval = 7
	};

	public static EconomyAI runner3 = new RegularRunnerAI
	{
		name = "runner3",
		hexAffectedPerRun = 25,
		runInterval = 3
	};

	public static EconomyAI heavyRunner = new RegularRunnerAI
	{
		name = "heavy runner",
		hexAffectedPerRun = 40,
		runInterval = 2
	};
}
