/*
 * Slide-in panel that counts up three hex figures for a run: claimed, reinforced and total
 * affected. Setup starts one ValueAnimator per figure plus one for vertical position. Each frame,
 * Update copies every animating value to its text or to the panel's anchored position. Destroy
 * either removes the object at once or slides it back off screen and removes it after that slide
 * stops.
 */
using System.Linq;
using static Easing;
using RAE.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PRISAREN.Views.PostRun {
 public class PostRunEmpireStatsView : RAEMonoBehaviour {
  public Button closeButton;
  public TMP_Text hexesClaimedText, hexesReinforcedText, hexesAffectedText;
  public GameObject hexAffectedContainer, hexAffectedTemplate;
  public GameObject resourceSectionGO;
  public TMP_Text coinText, wheatText, woodText, rockText;

  RectTransform rect;
  ValueAnimator stat1Animator, stat2Animator, stat3Animator, positionAnimator;

  /// <summary>
  /// Set by an animated Destroy, so Update removes the object only once the slide-out has finished.
  /// </summary>
  bool dead = false;

  public void Setup(System.Action onDone, RunSummaryModel run) {
   closeButton.onClick.AddListener(() => {
    onDone();
   });

   stat1Animator = ValueAnimator.Create(gameObject, 0);
   stat2Animator = ValueAnimator.Create(gameObject, 0);
   stat3Animator = ValueAnimator.Create(gameObject, 0);
   positionAnimator = ValueAnimator.Create(gameObject, 0);

   // claimed: the run's hexes that were not the player's yet; reinforced: those that were
   int hexesClaimed = run.runHexPath.Select(h => h.point).Concat(run.hexSurrounded).Count(p => stateManager.worldState.GetHex(p.x, p.y)?.playerHex?.ownerId != currentPlayer.userId);
   stat1Animator.QueueAnimation(hexesClaimed, 1, 0, Exponential.InOut);
   // Reinforced is total minus claimed; for example, 20 affected with 12 claimed shows 8.
   stat2Animator.QueueAnimation(run.hexesAffectedCount - hexesClaimed, 1, 0, Exponential.InOut);
   stat3Animator.QueueAnimation(run.hexesAffectedCount, 1, 0, Exponential.InOut);
   hexAffectedTemplate.SetActive(false);
   resourceSectionGO.SetActive(false);

   rect = transform.GetComponent<RectTransform>();
   // Starts one viewport height below its anchor and slides up to 0 over 0.4 s.
   rect.anchoredPosition = new Vector3(0, -uiManager.viewportPixelHeight);
   positionAnimator.SetValue(-uiManager.viewportPixelHeight);
   positionAnimator.QueueAnimation(0, .4f);
  }

  void Update() {
   if (stat1Animator.isAnimating) {
    hexesClaimedText.text = ((int)stat1Animator.value).ToString();
   }

   if (stat2Animator.isAnimating) {
    hexesReinforcedText.text = ((int)stat2Animator.value).ToString();
   }

   if (stat3Animator.isAnimating) {
    hexesAffectedText.text = ((int)stat3Animator.value).ToString();
   }

   if (positionAnimator.isAnimating) {
    rect.anchoredPosition = new Vector3(0, positionAnimator.value);
   } else if (dead) {
    GameObject.Destroy(gameObject);
   }
  }

  public void Destroy(bool animate) {
   if (animate) {
    dead = true;
    // Clearing the queue makes the slide-out to one viewport height below start at once instead of
    // after pending moves.
    positionAnimator.ClearQueue();
    positionAnimator.QueueAnimation(-uiManager.viewportPixelHeight, .4f);
   } else {
    GameObject.Destroy(gameObject);
   }
  }
 }
}
