using System.Collections;
using UnityEngine;

public class RegularRunnerAI : EconomyAI
{
	public int runInterval;
	public int hexAffectedPerRun;

	public override IEnumerator Simulate(EconomySimulation simulation)
	{
		// A zero interval would yield a zero-hour wait, which the runner reports as an error.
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

		while (true)
		{
			// before going for a run, buy as many buildings as it can

			this.BasicStrategy(simulation);

			simulation.GoForRun(this.hexAffectedPerRun);

			// after a run

			this.BasicStrategy(simulation);

			// One cycle per runInterval days, so runInterval 2 waits 48 hours.
			yield return runInterval * DAY;
		}
	}
}
