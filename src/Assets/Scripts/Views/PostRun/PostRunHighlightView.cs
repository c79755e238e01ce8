/*
 * Full-screen highlight overlay that plays a fixed five-step sequence. A victory banner grows and
 * rises while the background darkens, then three stats in turn count up at the center before
 * shrinking into their rows. Finally the stat colors brighten and a button appears. Each step
 * queues ValueAnimator animations and schedules the next step with DoAfterDelay, and Update writes
 * every animating value to positions, scales, texts and colors each frame. While stats animate,
 * any tap reveals the button; pressing it runs the remaining steps at once, and in END state it
 * calls onDone.
 */
using RAE.Models;
using RAE.Models.World;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Easing;

namespace PRISAREN.Views.PostRun {
 public class PostRunHighlightView : RAEMonoBehaviour {
  public Image backgroundImage;
  public GameObject topGO, centerGO, row1GO, row2GO, row3GO, victoryGO, statTemplate;
  public Button globalButton, button;

  /// <summary>
  /// Moves from ANIMATING_VICTORY to ANIMATING_STAT when the victory delay ends, and to END when
  /// the sequence runs past its last step or Finish is called.
  /// </summary>
  HighlightState state;
  ValueAnimator fadeAnimator, victoryMoveAnimator, victorySizeAnimator;
  ValueAnimator stat1MoveAnimator, stat2MoveAnimator, stat3MoveAnimator;
  ValueAnimator size1Animator, size2Animator, size3Animator;
  ValueAnimator count1Animator, count2Animator, count3Animator;
  ValueAnimator fontColor1Animator, fontColor2Animator, fontColor3Animator;

  PostRunHighlightStatView statView1, statView2, statView3;

  /// <summary>
  /// Kept so Update can format the count animators' values each frame.
  /// </summary>
  System.Func<float, string> statValueToString1, statValueToString2, statValueToString3;

  /// <summary>
  /// Instantiates the prefab without a parent and runs Setup on it, returning the view to the
  /// caller.
  /// </summary>
  public static PostRunHighlightView Create(Action onDone, string stat1, Sprite sprite1, float start1, float value1, float speed1, System.Func<float, string> statValueToString1,
                                                        string stat2, Sprite sprite2, float start2, float value2, float speed2, System.Func<float, string> statValueToString2,
                                                        string stat3, Sprite sprite3, float start3, float value3, float speed3, System.Func<float, string> statValueToString3) {
   var go = GameObject.Instantiate(PrefabStore.store.postRunHighlight);
   var view = go.GetComponent<PostRunHighlightView>();
   view.Setup(onDone, stat1, sprite1, start1, value1, speed1, statValueToString1, stat2, sprite2, start2, value2, speed2, statValueToString2, stat3, sprite3, start3, value3, speed3, statValueToString3);
   return view;
  }

  public void Setup(Action onDone, string stat1, Sprite sprite1, float start1, float value1, float speed1, System.Func<float, string> statValueToString1,
                                   string stat2, Sprite sprite2, float start2, float value2, float speed2, System.Func<float, string> statValueToString2,
                                   string stat3, Sprite sprite3, float start3, float value3, float speed3, System.Func<float, string> statValueToString3) {
   state = HighlightState.ANIMATING_VICTORY;
   // Every animator is created before anything else, because Update reads all of them each frame,
   // even before their step runs.
   fadeAnimator = ValueAnimator.Create(gameObject, 0);
   victoryMoveAnimator = ValueAnimator.Create(gameObject, 0);
   victorySizeAnimator = ValueAnimator.Create(gameObject, 0);
   stat1MoveAnimator = ValueAnimator.Create(gameObject, 0);
   stat2MoveAnimator = ValueAnimator.Create(gameObject, 0);
   stat3MoveAnimator = ValueAnimator.Create(gameObject, 0);
   size1Animator = ValueAnimator.Create(gameObject, 0);
   size2Animator = ValueAnimator.Create(gameObject, 0);
   size3Animator = ValueAnimator.Create(gameObject, 0);
   count1Animator = ValueAnimator.Create(gameObject, 0);
   count2Animator = ValueAnimator.Create(gameObject, 0);
   count3Animator = ValueAnimator.Create(gameObject, 0);
   fontColor1Animator = ValueAnimator.Create(gameObject, 0);
   fontColor2Animator = ValueAnimator.Create(gameObject, 0);
   fontColor3Animator = ValueAnimator.Create(gameObject, 0);

   // Fade starts at 0, so the background begins fully transparent.
   backgroundImage.color = new Color(0, 0, 0, fadeAnimator.value);
   victoryGO.SetActive(false);
   statTemplate.SetActive(false);
   button.gameObject.SetActive(false);
   // During stats the button skips to the end, at END it calls onDone, and during the victory step
   // it does nothing.
   button.onClick.AddListener(() => {
    if (state == HighlightState.ANIMATING_STAT) {
     Finish();
    } else if (onDone != null && state == HighlightState.END) {
     onDone();
    }
   });
   // A tap anywhere only reveals the skip button, and only while stats are animating.
   globalButton.onClick.AddListener(() => {
    if (state == HighlightState.ANIMATING_STAT) {
     button.gameObject.SetActive(true);
    }
   });

   this.statValueToString1 = statValueToString1;
   this.statValueToString2 = statValueToString2;
   this.statValueToString3 = statValueToString3;

   // Stat two animates into row3GO and stat three into row2GO, so their display rows are swapped
   // relative to their order.
   sequence = new System.Action[] {
    ShowVictory,    //1
    () => {
     ShowStat(stat1, sprite1, start1, value1, speed1, row1GO, stat1MoveAnimator, size1Animator, count1Animator, fontColor1Animator, ref statView1, statValueToString1);
                },  //2
    () => {
     ShowStat(stat2, sprite2, start2, value2, speed2, row3GO, stat2MoveAnimator, size2Animator, count2Animator, fontColor2Animator, ref statView2, statValueToString2);
                },  //3
    () => {
     ShowStat(stat3, sprite3, start3, value3, speed3, row2GO, stat3MoveAnimator, size3Animator, count3Animator, fontColor3Animator, ref statView3, statValueToString3);
                }, //4
    ShowButton      //5
   };
   StartSequence();
  }

  /// <summary>
  /// END is set first, so Next and NextAfterDelay calls made by the steps run here, and any delayed
  /// Next still pending, stop advancing. The remaining steps then run immediately and every
  /// animator is told to finish.
  /// </summary>
  void Finish() {
   state = HighlightState.END;
   for (int i = currentAnimation + 1; i < sequence.Length; ++i) {
    sequence[i]();
   }
   fadeAnimator.Finish();
   victoryMoveAnimator.Finish();
   victorySizeAnimator.Finish();
   stat1MoveAnimator.Finish();
   stat2MoveAnimator.Finish();
   stat3MoveAnimator.Finish();
   size1Animator.Finish();
   size2Animator.Finish();
   size3Animator.Finish();
   count1Animator.Finish();
   count2Animator.Finish();
   count3Animator.Finish();
   fontColor1Animator.Finish();
   fontColor2Animator.Finish();
   fontColor3Animator.Finish();
  }

  void Update() {
   if (fadeAnimator.isAnimating) {
    backgroundImage.color = new Color(0, 0, 0, fadeAnimator.value);
   }
   if (victoryMoveAnimator.isAnimating) {
    // Only the y position is animated; the current x is kept.
    victoryGO.transform.position = new Vector2(victoryGO.transform.position.x, victoryMoveAnimator.value);
   }
   if (victorySizeAnimator.isAnimating) {
    victoryGO.transform.localScale = Vector3.one * victorySizeAnimator.value;
   }
   if (stat1MoveAnimator.isAnimating) {
    statView1.transform.position = new Vector2(statView1.transform.position.x, stat1MoveAnimator.value);
   }
   if (stat2MoveAnimator.isAnimating) {
    statView2.transform.position = new Vector2(statView2.transform.position.x, stat2MoveAnimator.value);
   }
   if (stat3MoveAnimator.isAnimating) {
    statView3.transform.position = new Vector2(statView3.transform.position.x, stat3MoveAnimator.value);
   }
   if (size1Animator.isAnimating) {
    statView1.transform.localScale = Vector3.one * size1Animator.value;
   }
   if (size2Animator.isAnimating) {
    statView2.transform.localScale = Vector3.one * size2Animator.value;
   }
   if (size3Animator.isAnimating) {
    statView3.transform.localScale = Vector3.one * size3Animator.value;
   }
   if (count1Animator.isAnimating) {
    // Stats with an icon show their number in text2 beside the icon, and others use text, matching
    // the choice made in ShowStat.
    var text = statView1.icon.sprite == null ? statView1.text : statView1.text2;
    text.text = statValueToString1(count1Animator.value);
   }
   if (count2Animator.isAnimating) {
    var text = statView2.icon.sprite == null ? statView2.text : statView2.text2;
    text.text = statValueToString2(count2Animator.value);
   }
   if (count3Animator.isAnimating) {
    var text = statView3.icon.sprite == null ? statView3.text : statView3.text2;
    text.text = statValueToString3(count3Animator.value);
   }
   if (fontColor1Animator.isAnimating) {
    // The value is a gray level applied to all three channels: 1 is white, and 0.6 is the dimmed
    // color a stat settles to after moving to its row.
    statView1.label.color = new Color(fontColor1Animator.value, fontColor1Animator.value, fontColor1Animator.value);
    statView1.text.color = new Color(fontColor1Animator.value, fontColor1Animator.value, fontColor1Animator.value);
   }
   if (fontColor2Animator.isAnimating) {
    statView2.label.color = new Color(fontColor2Animator.value, fontColor2Animator.value, fontColor2Animator.value);
    statView2.text.color = new Color(fontColor2Animator.value, fontColor2Animator.value, fontColor2Animator.value);
   }
   if (fontColor3Animator.isAnimating) {
    statView3.label.color = new Color(fontColor3Animator.value, fontColor3Animator.value, fontColor3Animator.value);
    statView3.text.color = new Color(fontColor3Animator.value, fontColor3Animator.value, fontColor3Animator.value);
   }
  }

  #region Animation Sequence
  System.Action[] sequence;
  /// <summary>
  /// Index of the step now running; it starts at 0, so StartSequence runs ShowVictory.
  /// </summary>
  int currentAnimation;

  void StartSequence() {
   sequence[currentAnimation]();
  }

  /// <summary>
  /// END is checked both when the delay is scheduled and again inside Next when it fires.
  /// </summary>
  void NextAfterDelay(float sec) {
   if (state == HighlightState.END) {
    return;
   }
   DoAfterDelay(sec, Next);
  }

  void Next() {
   if (state == HighlightState.END) {
    return;
   }
   ++currentAnimation;
   if (currentAnimation < sequence.Length) {
    sequence[currentAnimation]();
   } else {
    state = HighlightState.END;
   }
  }

  #endregion

  /// <summary>
  /// The banner grows from 0 to full size in 1 s, holds for 1 s, then rises to topGO's height in 1
  /// s while the background fades to 0.4 alpha. After that 3 s total the state becomes
  /// ANIMATING_STAT and the first stat starts.
  /// </summary>
  void ShowVictory() {
   var growTime = 1f;
   var growDelay = 1f;
   var moveTime = 1f;
   var delay = growTime + growDelay + moveTime;
   victoryGO.SetActive(true);
   victoryGO.transform.localScale = Vector3.zero;
   victoryMoveAnimator.SetValue(victoryGO.transform.position.y);
   victoryMoveAnimator.QueueAnimation(topGO.transform.position.y, moveTime, growTime + growDelay, Exponential.Out);
   victorySizeAnimator.SetValue(0);
   victorySizeAnimator.QueueAnimation(1, growTime, 0, Exponential.Out);
   fadeAnimator.SetValue(0);
   fadeAnimator.QueueAnimation(.4f, moveTime, growTime + growDelay);
   DoAfterDelay(delay, () => {
    state = HighlightState.ANIMATING_STAT;
    Next();
   });
  }

  void ShowStat(string stat, Sprite icon, float start, float value, float speed, GameObject targetGO, ValueAnimator moveAnimator, ValueAnimator sizeAnimator, ValueAnimator countAnimator, ValueAnimator fontAnimator, ref PostRunHighlightStatView statView, System.Func<float, string> statValueToString) {
   // Count time comes from GetDurationForSpeed over start to value at the given speed, with
   // minDuration passed as 2 s. After a further 0.8 s the stat shrinks to 0.7, moves to its row
   // and dims to 0.6 over 0.6 s. The next step begins after time plus 1.4 s, e.g. 3.4 s for a 2 s
   // count.
   const float minDuration = 2f;
   var time = ValueAnimator.GetDurationForSpeed(start, value, speed, minDuration);
   var shrinkTime = .6f;
   var shrinkDelay = .8f;
   var delay = time + shrinkDelay + shrinkTime;

   // Each stat is a fresh clone of the hidden template, placed at centerGO's position.
   var statGO = Instantiate(statTemplate);
   statGO.SetActive(true);
   statGO.transform.SetParent(transform, false);
   statGO.transform.position = centerGO.transform.position;
   // Assigned through ref, so the caller's field is set before Update starts moving this view.
   statView = statGO.GetComponent<PostRunHighlightStatView>();
   statView.label.text = stat;
   statView.icon.sprite = icon;
   if (icon == null) {
    statView.text.text = statValueToString(start);
    statView.text.gameObject.SetActive(true);
    statView.iconGO.gameObject.SetActive(false);
   } else {
    statView.text2.text = statValueToString(start);
    statView.text.gameObject.SetActive(false);
    statView.iconGO.gameObject.SetActive(true);
   }
   countAnimator.SetValue(start);
   countAnimator.QueueAnimationWithSpeed(value, speed, 0, time, Exponential.Out);
   sizeAnimator.SetValue(1);
   sizeAnimator.QueueAnimation(.7f, shrinkTime, time + shrinkDelay);
   moveAnimator.SetValue(centerGO.transform.position.y);
   moveAnimator.QueueAnimation(targetGO.transform.position.y, shrinkTime, time + shrinkDelay);
   fontAnimator.SetValue(1);
   fontAnimator.QueueAnimation(.6f, shrinkTime, time + shrinkDelay);

   NextAfterDelay(delay);
  }

  void ShowButton() {
   // All three stats brighten back to white over 0.5 s before the button is shown.
   const float time = .5f;
   fontColor1Animator.QueueAnimation(1, time, 0);
   fontColor2Animator.QueueAnimation(1, time, 0);
   fontColor3Animator.QueueAnimation(1, time, 0);
   DoAfterDelay(time, () => {
    // The check uses Unity's destroyed-object test, in case the view was removed during the delay.
    if (button) {
     button.gameObject.SetActive(true);
    }
    // As the last step, this Next sets END, which lets the button call onDone.
    Next();
   });
  }

  public void Destroy() {
   Destroy(gameObject);
  }
 }
}
