/*
 * Button bar for the post-run hub: Initialize wires the replay, next and run stats buttons to
 * their events, each raised only with subscribers, so it should run once. Setup moves the next
 * button down 70 units for raids.
 */
using RAE.Models;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PRISAREN.Views.PostRun {
 public class PostRunHubView : MonoBehaviour {
  public Button replayButton, nextButton, runStatsButton;

  public event System.Action onClickReplay, onClickNext, onClickRunStats;

  public void Initialize() {
   replayButton.onClick.AddListener(() => {
    if (onClickReplay != null) {
     onClickReplay();
    }
   });
   nextButton.onClick.AddListener(() => {
    if (onClickNext != null) {
     onClickNext();
    }
   });
   runStatsButton.onClick.AddListener(() => {
    if (onClickRunStats != null) {
     onClickRunStats();
    }
   });
  }

  public void Setup(bool isRaid) {
   if (isRaid) {
    nextButton.GetComponent<RectTransform>().anchoredPosition -= new Vector2(0, 70);
   }
  }
 }
}
