using System.IO;
using UnityEngine;

// Takes a screenshot of the app into SCREENSHOT_PATH. The capture is written at the end
// of the frame, so callers poll the file (LoadImageUtility.LoadSprite) until it exists.
public static class ScreenCapUtility
{
    public const string SCREENSHOT_NAME = "screenshot.png";

    public static string SCREENSHOT_PATH
    {
        get { return Path.Combine(Application.persistentDataPath, SCREENSHOT_NAME); }
    }

    public static void CreateScreenCap()
    {
        // A previous screenshot would be picked up before the new one is written.
        if (File.Exists(SCREENSHOT_PATH))
        {
            File.Delete(SCREENSHOT_PATH);
        }

        // On device the capture goes to persistentDataPath by itself; in the editor it needs the full path.
        ScreenCapture.CaptureScreenshot(Application.isEditor ? SCREENSHOT_PATH : SCREENSHOT_NAME);
    }
}
