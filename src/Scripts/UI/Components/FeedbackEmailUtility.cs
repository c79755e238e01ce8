/*
 * Builds a mailto link whose body starts with blank lines for the player's own text and then lists
 * player, era, app version and device details. Subject and body are percent-encoded with
 * Uri.EscapeDataString, so their spaces and newlines survive inside the URL.
 */
using System;
using UnityEngine;

// Opens the device's mail app with a support e-mail pre-filled with what support needs to know.
public static class FeedbackEmailUtility
{
    public const string FEEDBACK_EMAIL = "support@game-site.example";

    public static void RequestFeedbackEmail(PlayerModel player, Economy economy)
    {
        string subject = "Run An Empire feedback";
        string body = "\n\n\n----\n" +
            "Username: " + player.name + "\n" +
            "Player id: " + player.userId + "\n" +
            "Era: " + economy.GetEra().name + "\n" +
            "Version: " + Application.version + "\n" +
            "Device: " + SystemInfo.deviceModel + " (" + SystemInfo.operatingSystem + ")\n" +
            "Device id: " + SystemInfo.deviceUniqueIdentifier + "\n";

        Application.OpenURL("mailto:" + FEEDBACK_EMAIL +
            "?subject=" + Uri.EscapeDataString(subject) +
            "&body=" + Uri.EscapeDataString(body));
    }
}
