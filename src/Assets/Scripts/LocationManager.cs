/*
 * Tracks the device position and a facing direction by wrapping an ILocationDelegate created in
 * Init. Init must run before Update or any forwarding method other than the two pause handlers,
 * because those methods use the delegate without a null check. Each Update polls the delegate and
 * derives a heading from the move between the previous fix and the current one. A recent nonzero
 * compass reading then overrides that heading. Pause and unpause times feed isStable, and
 * background position batches come in as JSON and are parsed here for the delegate.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using PRISAREN.API;
using RAE.Data;
using RAE.Location;
using RAEditor.SceneTool;

[Serializable]
public class BackgroundLatLonArray
{
	public BackgroundLatLon[] text;
}

[Serializable]
public class BackgroundLatLon
{
	public double latitude;
	public double longitude;
	public double time;
	public double accuracy;
}

public class LocationManager : BaseManager
{
	private ILocationDelegate location;

	public float lat { get { return lastLat; } }
	public float lon { get { return lastLon; } }
	public float heading { get { return lastHeading; } }

	public float horizontalAccuracy { get { return location.horizontalAccuracy; } }

	public bool querying { get { return location.querying; } }
	public bool isLocationEnabled { get { return location.isLocationEnabled; } }

	private float lastLat;
	private float lastLon;
	private float lastHeading;
	private float lastNonZeroHeadingDate;

	private float lastPauseTime;
	/// <summary>
	/// False for 3 seconds after each pause or unpause. Before either has happened lastPauseTime is
	/// 0, so this turns true once game time passes 3 s.
	/// </summary>
	public bool isStable { get { return Time.time - lastPauseTime > 3; } }

	public BackgroundLatLon[] JSONToBackgroundLatLon(string json)
	{
		if (json.Trim().Length == 0)
		{
			return new BackgroundLatLon[0];
		}
		// JsonUtility cannot parse a bare top-level array, so the array is wrapped as the text
		// field of BackgroundLatLonArray.
		var c = JsonUtility.FromJson<BackgroundLatLonArray>("{ \"text\":" + json + "}");
		return c.text;
	}

	public override void Init(Action onInit)
	{
		location = new MobileLocationDelegate();
		// Backdating by 5 s keeps the compass window in Update closed until a nonzero heading is
		// actually seen.
		lastNonZeroHeadingDate = Time.time - 5f;

		location.Init(delegate ()
		{
			lastLat = location.lat;
			lastLon = location.lon;

			onInit();
		});
	}

	public override void Update()
	{
		location.Update();

		var lat = location.lat;
		var lon = location.lon;
		var heading = location.heading;
		var t = Time.time;

		if (lat != lastLat || lon != lastLon)
		{
			// This must use the stored fix before it is overwritten below. The first move after
			// Init is measured from the fix captured in the Init callback.
			lastHeading = GetHeading(lastLat, lastLon, lat, lon);
			lastLat = lat;
			lastLon = lon;
		}

		// A nonzero compass heading wins, and keeps winning for 5 s after the last nonzero one, so
		// a zero reading inside that window gives 45 rather than the movement heading. Outside the
		// window the movement heading from above stays.
		if (heading != 0f || t - lastNonZeroHeadingDate < 5f)
		{
			if (heading != 0f)
			{
				lastNonZeroHeadingDate = t;
			}
			lastHeading = heading + 45f;
		}
	}

	public BackgroundLatLon[] GetBackgroundLatLon(long since = 0)
	{
		return location.GetBackgroundLatLon(since);
	}

	public void ClearBackgroundLatLon()
	{
		location.ClearBackgroundLatLon();
	}

	public bool HasBackgroundLatLon()
	{
		return location.HasBackgroundLatLon();
	}
	
	public void StartQuerying() {
		location.StartQuerying();
	}
	
	public void StopQuerying() {
		location.StopQuerying();
	}

	public void HandlePause()
	{
		if (location != null)
		{
			location.HandlePause();
		}
		lastPauseTime = Time.time;
	}

	public void HandleUnpause()
	{
		if (location != null)
		{
			location.HandleUnpause();
		}
		lastPauseTime = Time.time;
	}

	public void StartBackgroundQuery()
	{
		location.StartBackgroundQuery();
	}

	public void StopBackgroundQuery()
	{
		location.StopBackgroundQuery();
	}
	
	
	
	private static float GetHeading(float lat1, float lon1, float lat2, float lon2)
	{
		// Returns degrees from north, with x as the longitude delta and y as the latitude delta.
		// Vector2.Angle gives 0 to 180, and the result is negated when moving east. Example: due
		// east v=(1,0) gives -90, due west gives 90, due north gives 0.
		Vector2 v = new Vector2(lon2 - lon1, lat2 - lat1);
		float a = Vector2.Angle(Vector2.up, v);
		bool left = v.x > 0;
		return left ? -a : a;
	}
}
