// Stand-in for the NativeShare plug-in (a component that opens the phone's share sheet): records what it was given to share.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare : MonoBehaviour
{
    public class SharedItem
    {
        public string text;
        public string imagePath;
        public string url;
        public string subject;
    }

    public readonly List<SharedItem> shared = new List<SharedItem>();

    public void Share(string body, string filePath = null, string url = null, string subject = "")
    {
        shared.Add(new SharedItem { text = body, imagePath = filePath, url = url, subject = subject });
        Debug.Log("[NativeShare] share sheet: " + body + " " + filePath + " " + url + " " + subject);
    }
}
