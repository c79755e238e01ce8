// The player's touches, as the host passes them on: a click on a button, text typed into a field.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class HostInput
{
    public static void Click(GameObject go)
    {
        var button = go.GetComponent<Button>();
        if (button != null)
        {
            if (!button.interactable) { Console.WriteLine("! not interactable: " + Scene.PathOf(go)); return; }
            button.onClick.Invoke();
            return;
        }
        var data = new PointerEventData(EventSystem.current);
        foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
        foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
    }

    // A finger pressed down on (or lifted from) the object, for the buttons one holds.
    public static void Press(GameObject go, bool down)
    {
        var data = new PointerEventData(EventSystem.current);
        if (down) foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        else foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
        // a finger on a hex is also the mouse the map reads, at the hex's place on the screen
        var hex = go.GetComponent<HexView>();
        if (hex != null)
        {
            HexGridMath.XYToLatLon(hex.hexModel.x, hex.hexModel.y, out float lat, out float lon);
            EngineLoop.SetMouse(hex.GetComponentInParent<HexMapView>().ScreenCoordForLatLon(new Vector2(lon, lat)), down);
        }
    }

    public static void Type(GameObject go, string text)
    {
        var tmp = go.GetComponent<TMP_InputField>();
        if (tmp != null)
        {
            tmp.text = text;
            tmp.onValueChanged.Invoke(text);
            tmp.onEndEdit.Invoke(text);
            return;
        }
        var field = go.GetComponent<InputField>();
        if (field == null) throw new Exception("no input field at " + Scene.PathOf(go));
        field.text = text;
        field.onValueChanged.Invoke(text);
        field.onEndEdit.Invoke(text);
    }
}
