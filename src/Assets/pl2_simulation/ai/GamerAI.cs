/*
 * Models a player who runs every runInterval days and opens the app every openAppInterval days,
 * counting whole days from day 0. A run day applies BasicStrategy, runs, then applies it again. An
 * app-open day only applies BasicStrategy. It then yields the hours until whichever next day comes
 * first.
 */
using System.Collections;
using UnityEngine;

public class GamerAI : EconomyAI
{
	public int runInterval;
	public int openAppInterval;
	public int hexAffectedPerRun;

	public override IEnumerator Simulate(EconomySimulation simulation)
	{
		if (this.runInterval == 0)
		{
			Debug.LogError("runInterval can't be 0");
			yield break;
		}

		if (this.hexAffectedPerRun == 0)
		{
			Debug.LogError("hexAffectedPerRun can't be 0");
			yield break;
		}

		if (this.openAppInterval == 0)
		{
			Debug.LogError("openAppInterval can't be 0");
			yield break;
		}

		int day = 0;
		int nextOpenAppDay = 1;
		int nextRunDay = 0;

		while (true)
		{
			if (day == nextRunDay)
			{
				this.BasicStrategy(simulation);

				simulation.GoForRun(this.hexAffectedPerRun);

				this.BasicStrategy(simulation);

				nextRunDay = day + this.runInterval;
				// An app open falling on a run day is folded into the run and rescheduled.
				if (nextOpenAppDay == day)
				{
					nextOpenAppDay = day + this.openAppInterval;
				}

			} else if (day == nextOpenAppDay)
			{
				this.BasicStrategy(simulation);
				nextOpenAppDay = day + this.openAppInterval;
			}


			// Example, runInterval=3 and openAppInterval=2: day 0 runs and waits 24h to open on
			// day 1. There the next open becomes 3; on the tie it waits 48h to day 3, whose run
			// pushes the open to 5.
			if (nextOpenAppDay < nextRunDay)
			{
				int hours = (nextOpenAppDay - day) * DAY;
				yield return hours;

				day = nextOpenAppDay;
			} else
			{
				int hours = (nextRunDay - day) * DAY;
				yield return hours;

				day = nextRunDay;
			}
		}
	}
}
