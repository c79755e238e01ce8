/*
 * Keeps world events that watch for game conditions, moving each from a tracked list to an
 * occurred list once it fires, and converts them to and from JSON. WorldEventState takes events
 * through Track, which stamps a creation time and either fires the event at once or keeps it
 * tracked. Callers run _BeforeAction before an action and _AfterAction with the resulting changes
 * afterwards, and each event whose check passes is moved and announced through onEvent. Save joins
 * both lists for ListToJSON, and Load splits restored events back by their _hasOccured flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public abstract class WorldEvent {
    /// <summary>
    /// NonSerialized keeps JsonUtility from writing it, so an event rebuilt by FromJSON has no
    /// state until SetState runs, which Track and Load both do.
    /// </summary>
    [NonSerialized]
    protected WorldState state;
    /// <summary>
    /// Public so JsonUtility stores it; Load relies on it to put a restored event back in the right
    /// list.
    /// </summary>
    public bool _hasOccured;
    /// <summary>
    /// Both dates hold clockManager.seconds, taken in Track and in EventOccurred.
    /// </summary>
    public long creationDate;
    public long occurenceDate;

    public abstract bool isCondition { get; }
    public abstract string description { get; }

    // This needs to be serialiable by Json Utility so we can't have a tag
    // that inherits this generic class.
    public string _tag;
    // Events with the same id or tags will override each other
    public string _eventId;


    public WorldEvent(string eventId, string tag) {
        _tag = tag;
        _eventId = eventId;
    }

    public abstract void beforeAction();
    public abstract bool afterActionHasOccured(List<StateChange> changes);
    public abstract bool hasOccured();



    public string tag {
        get { return _tag; }
    }

    public string eventId {
        get { return _eventId; }
    }

    public void SetState(WorldState state) {
        this.state = state;
    }


    [Serializable]
    public class WorldEventStringList {
        public List<WorldEventStringInfo> info;
    }

    [Serializable]
    public class WorldEventStringInfo {
        public string type;
        public string json;
    }

    /// <summary>
    /// Each entry pairs the runtime class name with that object's own JSON, so FromJSON can later
    /// pick the matching subclass.
    /// </summary>
    public static string ListToJSON(List<WorldEvent> events) {
        WorldEventStringList tmp = new WorldEventStringList();
        tmp.info = new List<WorldEventStringInfo>();

        foreach (WorldEvent we in events) {
            string type;
            string json = we.ToJSON(out type);
            WorldEventStringInfo info = new WorldEventStringInfo();
            info.type = type;
            info.json = json;
            tmp.info.Add(info);
        }

        return JsonUtility.ToJson(tmp);
    }

    public static List<WorldEvent> JSONToList(string json) {
        WorldEventStringList tmp = JsonUtility.FromJson<WorldEventStringList>(json);
        // Any entry whose type FromJSON does not know becomes null and is removed on the next
        // line, so that event is dropped instead of failing the whole load.
        List<WorldEvent> events = tmp.info.ConvertAll(e => FromJSON(e.type, e.json));
        events.RemoveAll(e => e == null);
        return events;
    }

    public string ToJSON(out string type) {
        type = GetType().Name;
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// The type string must equal the name of one of the five subclasses listed here; any other
    /// subclass saved by ListToJSON comes back as null.
    /// </summary>
    public static WorldEvent FromJSON(string type, string json) {
        switch (type) {
            case nameof(OwnHexesCondition):
                return JsonUtility.FromJson<OwnHexesCondition>(json);

            case nameof(OwnHexCondition):
                return JsonUtility.FromJson<OwnHexCondition>(json);

            case nameof(CaptureTerrainEvent):
                return JsonUtility.FromJson<CaptureTerrainEvent>(json);

            case nameof(GoForRunEvent):
                return JsonUtility.FromJson<GoForRunEvent>(json);

            case nameof(GoForRaidEvent):
                return JsonUtility.FromJson<GoForRaidEvent>(json);

            default:
                Debug.LogError("[WorldEventState.FromJSON] Missing type");
                return null;
        }
    }
}


public class WorldEventState : RAEObject {
    WorldState state;


    // Called whenever an event occurs
    public event Action<WorldEvent> onEvent;


    // Events are only tracked if they haven't occured already
    List<WorldEvent> trackedEvents;
    // And are stored here when they occur
    List<WorldEvent> occuredEvents;


    public WorldEventState(WorldState state) {
        this.state = state;

        trackedEvents = new List<WorldEvent>();
        occuredEvents = new List<WorldEvent>();
    }


    public int totalCount { get => trackedEvents.Count + occuredEvents.Count; }

    // Tells state to track an event, the event will know when it's completed.
    public void Track(List<WorldEvent> events) {
        foreach (WorldEvent e in events) {
            Track(e);
        }
    }

    public void Track(WorldEvent e) {
        // Don't add it if there's already an event with this eventId
        if (trackedEvents.Find(ev => ev.eventId == e.eventId) != null
            || occuredEvents.Find(ev => ev.eventId == e.eventId) != null) {
            return;
        }

        e.SetState(state);
        // Set before the hasOccured check, so an event that fires at once gets matching creation
        // and occurrence times.
        e.creationDate = clockManager.seconds;
        // An event that already holds when tracked skips trackedEvents, goes straight to
        // occuredEvents and raises onEvent during this call.
        if (e.hasOccured()) {
            EventOccurred(e);
        } else {
            e._hasOccured = false;
            trackedEvents.Add(e);
        }
    }

    // Sometimes we don't want to track anymore.
    public void UnTrack(string eventId) {
        // Only pending events are searched, so an id that has already occurred stays in
        // occuredEvents.
        WorldEvent e = trackedEvents.Find(ev => ev.eventId == eventId);
        if (e != null) {
            trackedEvents.Remove(e);
        }
    }

    public void UnTrackByTag(string tag) {
        List<WorldEvent> toRemove = trackedEvents.FindAll(e => e.tag == tag);

        foreach (WorldEvent e in toRemove) {
            trackedEvents.Remove(e);
        }
    }



    public List<WorldEvent> GetAllOccured() => occuredEvents;
    public List<WorldEvent> GetAllTracked() => trackedEvents;

    // Events that occured since a later date than startingDate, useful for views
    // that want to show changes from yesterday.
    public List<WorldEvent> GetOccuredByTag(string tag, int sinceDate = 0) {
        // A sinceDate of 0 turns the date filter off; otherwise the check is strict, e.g.
        // sinceDate 100 skips an event at 100 and keeps one at 101.
        return occuredEvents.FindAll(e => e.tag == tag && (sinceDate == 0 || e.occurenceDate > sinceDate));
    }

    // Events that are being tracked right now
    public List<WorldEvent> GetTrackedByTag(string tag) {
        return trackedEvents.FindAll(e => e.tag == tag);
    }


    public bool HasOccured(string id) {
        return occuredEvents.Find(w => w.eventId == id) != null;
    }


    // Checks if an events occured or is being tracked. Sets occured to true
    // if it occured, and sets tracked to true if it's being tracked.
    // returns the event.. but uhhh you don't need it
    public WorldEvent Get(string id, out bool occured, out bool tracked) {
        WorldEvent e = occuredEvents.Find(e2 => e2.eventId == id);
        if (e != null) {
            occured = true;
            // tracked is also true for occurred events, so tracked alone does not mean the event
            // is still pending.
            tracked = true;
            return e;
        }

        e = trackedEvents.Find(e2 => e2.eventId == id);
        if (e != null) {
            occured = false;
            tracked = true;
            return e;
        }

        occured = false;
        tracked = false;
        return null;
    }

    public void _BeforeAction() {
        foreach(WorldEvent e in trackedEvents) {
            e.beforeAction();
        }
    }

    public void _AfterAction(List<StateChange> changes) {
        // Left null unless something fires, so an action with no completed events allocates no
        // list.
        List<WorldEvent> occured = null;

        foreach (WorldEvent e in trackedEvents) {
            if (e.afterActionHasOccured(changes)) {
                if (occured == null)
                    occured = new List<WorldEvent>();
                occured.Add(e);
            }
        }

        // Removal and firing wait until the loop ends, because removing from trackedEvents inside
        // its own foreach would throw, and every check sees the same list.
        if (occured != null) {
            foreach(WorldEvent e in occured) {
                trackedEvents.Remove(e);
                EventOccurred(e);
            }
        }
    }

    private void EventOccurred(WorldEvent e) {
        e.occurenceDate = clockManager.seconds;
        e._hasOccured = true;
        occuredEvents.Add(e);
        // The event is already in occuredEvents here, so HasOccured for its id returns true inside
        // an onEvent handler.
        onEvent?.Invoke(e);
    }

    public void Reset() {
        trackedEvents.Clear();
        occuredEvents.Clear();
    }

    /// <summary>
    /// A null list leaves current events untouched; otherwise both lists are replaced, without
    /// firing onEvent or checking for repeated ids.
    /// </summary>
    public void Load(List<WorldEvent> events) {
        if (events != null) {
            trackedEvents = new List<WorldEvent>();
            occuredEvents = new List<WorldEvent>();
            foreach (WorldEvent e in events) {
                e.SetState(state);
                if (e._hasOccured) {
                    occuredEvents.Add(e);
                } else {
                    trackedEvents.Add(e);
                }
            }
        }
    }

    /// <summary>
    /// Returns a new list, tracked events first, holding the same event objects rather than copies.
    /// </summary>
    public List<WorldEvent> Save() {
        List<WorldEvent> allEvents = new List<WorldEvent>();
        allEvents.AddRange(trackedEvents);
        allEvents.AddRange(occuredEvents);

        return allEvents;
    }
}
