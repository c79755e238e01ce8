/*
 * Source of a run's duration, distance and connectivity stream for the header.
 */
using System;

public interface RunHeaderDelegate {
	TimeSpan GetDuration();
	float GetDistance();
	IObservable<bool> GetConnectivity();
}
