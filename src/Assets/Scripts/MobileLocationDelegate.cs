/*
 * Defines the location contract that LocationManager relies on, and its mobile implementation
 * built on Unity's Input.location and Input.compass. Foreground fixes and compass heading are read
 * from Unity on every property access. Positions logged while paused come as JSON from a
 * background service obtained in Init, and LocationManager.JSONToBackgroundLatLon parses them.
 * HandlePause records a timestamp and HandleUnpause fetches everything logged since then. The next
 * GetBackgroundLatLon(0) hands that snapshot over and clears it.
 */
using System.Collections;
using UnityEngine;
using RAE.Location;
using DigitalOpus.MB.Core;
using PRISAREN.API;
using RAE.Data;
using System.Collections.Generic;
using System;

public abstract class ILocationDelegate : RAEObject
{
	public abstract float lat { get; }
	public abstract float lon { get; }
	public abstract float heading { get; }
	public abstract bool hasHeading { get; }
	public abstract float horizontalAccuracy { get; }
	public abstract bool querying { get; }
	public abstract bool isLocationEnabled { get; }

	public abstract void Init(Action onInit);
	public abstract void Update();

	public abstract BackgroundLatLon[] GetBackgroundLatLon(long since);
	public abstract void ClearBackgroundLatLon();
	public abstract bool HasBackgroundLatLon();

	public abstract void StartQuerying();
	public abstract void StopQuerying();

	public abstract void HandlePause();
	public abstract void HandleUnpause();

	public abstract void StartBackgroundQuery();
	public abstract void StopBackgroundQuery();
}

public class MobileLocationDelegate : ILocationDelegate 
{
	public override float lat { get { return Input.location.lastData.latitude; } }
	public override float lon { get { return Input.location.lastData.longitude; } }

	/// <summary>
	/// Negated so it matches the sign of movement headings in LocationManager, where east is
	/// negative.
	/// </summary>
	public override float heading { get { return -Input.compass.trueHeading; } }

	public override bool hasHeading { get { return hasCompass; } }

	public override float horizontalAccuracy 
	{
		get { return Input.location.lastData.horizontalAccuracy; }
	}

	public override bool querying 
	{
		get { return Input.location.status == LocationServiceStatus.Running; }
	}

	public override bool isLocationEnabled {
		get {
			// Requires bgLocationService, so Init must assign it before anything reads this
			// property.
			return Input.location.isEnabledByUser && bgLocationService.isLocationEnabled();
		}
	}
	
	RAE.Location.BgLocationService bgLocationService;
	private long pauseStart;
	private BackgroundLatLon[] backgroundLatLons;
	private bool hasCompass;
	
	public override void Init(Action onInit)
	{
		bgLocationService = LocationServiceFactory.GetService();
		
		StartCoroutine(Initialize(onInit));
	}

	public override void Update()
	{

	}
	
	BackgroundLatLon[] _GetBackgroundLatLon(long time) {
		return locationManager.JSONToBackgroundLatLon(bgLocationService.getLocations(time));
	}
	
	public override BackgroundLatLon[] GetBackgroundLatLon(long since)
	{
		// With since 0, the snapshot taken at unpause is returned once and then dropped. It is
		// null if no snapshot was taken.
		if (since == 0) {
			var b = backgroundLatLons;
			backgroundLatLons = null;
			
			return b;
		}

		// since is scaled by 1000, as pauseStart is, before being passed to the service. The
		// unpause snapshot is dropped here too.
		var a = locationManager.JSONToBackgroundLatLon(bgLocationService.getLocations(since * 1000));
		backgroundLatLons = null;

		return a;
	}

	public override void ClearBackgroundLatLon()
	{
		bgLocationService.deleteOld(seconds * 1000);
		backgroundLatLons = null;
	}

	public override bool HasBackgroundLatLon()
	{
		return backgroundLatLons != null;
	}
	
	

	IEnumerator Initialize(Action onInit)
	{
		if (!isLocationEnabled)
		{
			hasCompass = false;
			onInit();
			yield break;
		}
		Input.location.Start();

		// Wait until service initializes
		int maxWait = 10;
		// Waits at most 10 one-second steps. onInit runs afterwards whether or not the service
		// reached Running.
		while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
		{
			yield return new WaitForSeconds(1);
			maxWait--;
		}

		Input.compass.enabled = true;
		// hasCompass is read back from Unity instead of being assumed true.
		hasCompass = Input.compass.enabled;

		onInit();
	}

	public override void StartQuerying()
	{
		// Starts the service only when it is not already running or initializing, so a live
		// service is not restarted.
		if (Input.location.status != LocationServiceStatus.Running && Input.location.status != LocationServiceStatus.Initializing)
		{
			Input.location.Start();
		}
	}

	public override void StopQuerying()
	{
		Input.location.Stop();
	}

	public override void HandlePause()
	{
		// Scaled by 1000 to the same units that GetBackgroundLatLon passes to the service.
		pauseStart = seconds * 1000;
	}

	public override void HandleUnpause()
	{
		backgroundLatLons = _GetBackgroundLatLon(pauseStart);
	}

	public override void StartBackgroundQuery()
	{
		bgLocationService.start();
	}

	public override void StopBackgroundQuery()
	{
		bgLocationService.stop();
	}
}
