/*
 * Data for a notification: its text and a sprite to show.
 */
using UnityEngine;

public class NotificationModel
{
    public string text;
    public Sprite sprite;
}
