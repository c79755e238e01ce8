/*
 * Locates the NativeShare component on the main manager's object during Init and forwards share
 * requests to it.
 */
using System;
using UnityEngine;

public class ShareManager : BaseManager {

  private NativeShare share;

  public ShareManager() {
    
  }

  public override void Init(Action onInit) {
    share = mainManager.GetComponent<NativeShare>();
    // A missing component only logs a warning; onInit still runs so startup continues.
    if (share == null) {
      Debug.LogWarning("[ShareManager] MainGo doesn't have a NativeShare component");
    }
    onInit();
  }

  public override void Update() {
  }
  
  public void Share(string shareText, string imagePath, string url, string subject = "") {
    share.Share(shareText, imagePath, url, subject);
  }
}
