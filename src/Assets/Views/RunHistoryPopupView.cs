/*
 * A sliding popup that lists the player's runs grouped by month and can show one run in detail
 * with per-split pace bars. Initialize builds the list once, wires the buttons and slides the
 * panel in. Run rows and the close button only raise onRunClick and onCloseClick; changing the
 * view or hiding goes through the public methods. Update applies the position animator's value
 * every frame, and once a hide slide has finished it destroys the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PRISAREN.Views.PostRun;
using TMPro;
using UniRx;

/// <summary>
/// The component on each month header row, holding its label.
/// </summary>
public class MonthRowView : MonoBehaviour {
	public TMP_Text text;
}

public class RunHistoryPopupView : PRISARENMonoBehaviour {
	public Color longestSplitColor;
	public Color shortestSplitColor;
	public Color regularSplitColor;

	public event Action<RunSummaryModel> onRunClick;
	public event Action onCloseClick;

	// Transition
	public RectTransform rectTransform;

	// Header.
	[Header("Header")]
	public GameObject headerGO;
	public GameObject hexGO;
	public TMP_Text hexCount;
	public Button closeButton;
	public Button backButton;
	public TMP_Text titleText;

	[Header("Run history")]
	public GameObject runHistoryGO;
	public Transform historyContainer;
	public GameObject monthTemplate;
	public GameObject runTemplate;
	public TMP_Text noRunLabel;

	[Header("Run inspection")]
	public GameObject runInspectionGO;
	public TMP_Text coinText;
	public TMP_Text gemText;
	public TMP_Text castleText;
	public TMP_Text hexText;
	public TMP_Text distanceText;
	public TMP_Text paceText;
	public TMP_Text durationText;
	public Transform splitContainer;
	public GameObject splitTemplate;
	public GameObject splitHeader;
	/// <summary>
	/// The split rows made for the run being inspected, kept so the next inspection can destroy
	/// them.
	/// </summary>
	private List<GameObject> _splits;

	/// <summary>
	/// Each slide takes a quarter of this (0.5 s), while the split bars are given the full
	/// duration.
	/// </summary>
	private const float ANIMATION_DURATION = 2f;

	/// <summary>
	/// Set by Hide. Once the animator stops, Update destroys the popup.
	/// </summary>
	bool _hiding;

	ValueAnimator _positionAnimator;

	public void Initialize() {
		_positionAnimator = ValueAnimator.Create(this.gameObject, 0);

		monthTemplate.SetActive(false);
		runTemplate.SetActive(false);

		hexCount.text = currentPlayer.HexCount.ToString();

		// A null run list is treated as empty, so the "no runs" label still appears.
		var runs = currentPlayer.runs ?? new List<RunSummaryModel>();

		// Sorting newest first before grouping puts the newest month first and keeps runs newest
		// first within each month. The key Year × 12 + Month gives each calendar month its own
		// number.
		var runsGroupedByMonth = from run in runs orderby run.startDate descending group run by DateToYearAndMonth(ClockManager.LocalSecondsToDateTime(run.startDate));

		foreach (var group in runsGroupedByMonth) {
			bool hasAddedMonthForGroup = false;
			foreach (var run in group) {
				// Every run in a group shares a month, so the first run's date supplies the
				// header.
				if (!hasAddedMonthForGroup) {
					this.AddMonth(ClockManager.LocalSecondsToDateTime(run.startDate));
					hasAddedMonthForGroup = true;
				}
				this.AddRun(run);
			}
		}

		this.noRunLabel.gameObject.SetActive(runs.Count == 0);

		this.closeButton.onClick.AddListener(delegate { if (onCloseClick != null) onCloseClick(); });
		this.backButton.onClick.AddListener(this.SwitchToRunHistory);


		this.runHistoryGO.SetActive(true);
		this.runInspectionGO.SetActive(false);
		this.backButton.gameObject.SetActive(false);

		// Starting fully hidden lets Show slide the panel up from below.
		SetPosition(0);

		Show();
	}

	void Update() {
		if (_positionAnimator.isAnimating)
			SetPosition (_positionAnimator.value);
		else if (_hiding)
			GameObject.Destroy(this.gameObject);
	}

	public void Show() {
		_positionAnimator.ClearQueue();
		// Clearing the queue first lets a new slide replace any pending one.
		_positionAnimator.QueueAnimation(1, ANIMATION_DURATION / 4, 0, null);
	}

	public void Hide() {
		_hiding = true;
		_positionAnimator.ClearQueue();
		_positionAnimator.QueueAnimation(0, ANIMATION_DURATION / 4, 0, null);

		if (runInspectionGO.activeSelf) {
			headerGO.SetActive(false);
		}
	}

	private void SetPosition(float t) {
		// At t = 1 the panel sits at its anchor, and at t = 0 it sits one full panel height lower.
		rectTransform.anchoredPosition = new Vector2(0, (t - 1) * rectTransform.rect.height);
	}

	public void SwitchToRunHistory() {
		this.runHistoryGO.SetActive(true);
		this.runInspectionGO.SetActive(false);
		this.backButton.gameObject.SetActive(false);
		this.hexGO.SetActive(true);

		this.titleText.text = "RUNS";
	}

	public void SwitchToRunInspector(RunSummaryModel run) {
		this.backButton.gameObject.SetActive(true);
		this.hexGO.SetActive(false);

		this.runHistoryGO.SetActive(false);
		this.runInspectionGO.SetActive(true);

		// The title becomes the run's date. SwitchToRunHistory sets it back to "RUNS".
		this.titleText.text = GetRunDate(run);

		this.coinText.text = "+" + run.coinsCollected.ToPrettyCoinString();
		this.gemText.text = "+" + run.crateCount.ToString();
		this.castleText.text = "+" + run.castlesClaimedCount;
		this.hexText.text = run.hexesAffectedCount.ToString();
		this.distanceText.text = currentPlayer.useImperial ? run.distanceInMilesText : run.distanceInKMText;
		this.paceText.text = currentPlayer.useImperial ? run.imperialPaceText : run.paceText;
		this.durationText.text = run.durationText;

		this.splitTemplate.SetActive(false);

		// Clears the rows from a previous inspection. The list itself is only created on the first
		// inspection.
		if (this._splits != null) {
			foreach (GameObject go in _splits) {
				GameObject.Destroy (go);
			}
			_splits.Clear ();
		} else {
			_splits = new List<GameObject>();
		}

		if (run.splits != null && run.splits.Count > 0) {
			this.splitHeader.SetActive (true);
			// t tracks the longest split and b the shortest. The starting values of ±10000 act as
			// bounds, so only a split inside that range can be selected.
			float t = -10000;
			float b = 10000;
			int shortestIndex = 0;
			int longestIndex = 0;

			for (var i = 0; i < run.splits.Count; ++i) {
				// Strict comparisons keep the first index on ties, so splits 300, 280, 300 give
				// longest 0 and shortest 1.
				if (run.splits[i] > t) {
					longestIndex = i;
				}
				if (run.splits[i] < b) {
					shortestIndex = i;
				}

				t = Mathf.Max (run.splits [i], t);
				b = Mathf.Min (run.splits [i], b);
			}

			for (var i = 0; i < run.splits.Count; ++i) {
				GameObject split = GameObject.Instantiate(splitTemplate);
				split.SetActive(true);
				split.transform.SetParent(splitContainer, false);

				PRISAREN.Views.PostRun.PostRunSplitView view = split.GetComponent<PostRunSplitView>();

				Color color;

				// The shortest check comes first, so with a single split, or with all splits
				// equal, index 0 gets the shortest colour.
				if (i == shortestIndex) {
					color = shortestSplitColor;
				} else if (i == longestIndex) {
					color = longestSplitColor;
				} else {
					color = regularSplitColor;
				}

				// Each bar is scaled by split ÷ longest, so the longest bar is 1 and 240 against
				// 300 is 0.8. Split numbers start at 1.
				view.Setup(i + 1, run.splits[i] / t, RunSummaryModel.TimeToPace(run.splits[i]), ANIMATION_DURATION, color);
				_splits.Add(split);
			}
		} else {
			this.splitHeader.SetActive (false);
		}
	}


	private void AddMonth(DateTime time) {
		GameObject monthGo = GameObject.Instantiate(this.monthTemplate);
		monthGo.SetActive(true);
		monthGo.transform.SetParent(this.historyContainer, false);

		var monthView = monthGo.GetComponent<MonthRowView>();
		// Shows the full month name and the four-digit year, in upper case.
		monthView.text.text = string.Format("{0:MMMM yyyy}", time).ToUpper();
	}

	private void AddRun(RunSummaryModel run) {
		GameObject runGo = GameObject.Instantiate(this.runTemplate);
		runGo.SetActive(true);
		runGo.transform.SetParent(this.historyContainer, false);

		var runView = runGo.GetComponent<RunRowView>();
		runView.dateText.text = GetRunDate(run);
		runView.hexText.text = run.hexesAffectedCount.ToString();
		runView.distanceText.text = currentPlayer.useImperial ? run.distanceInMilesText : run.distanceInKMText;
		runView.coinText.text = "+" + run.coinsCollected.ToPrettyCoinString();

		// The delegate captures this row's run, so each row reports its own run.
		runView.button.onClick.AddListener(delegate { if (onRunClick != null) onRunClick(run); });
	}

	private static long DateToYearAndMonth(DateTime time) {
		return time.Year * 12 + time.Month;
	}

	private static string GetRunDate(RunSummaryModel run) {
		// Converts the start time to local time, then formats it as weekday, day, month and
		// 12-hour time with AM/PM, in upper case.
		DateTime realTime = ClockManager.SecondsToDateTime(run.startDate);
		realTime = realTime.ToLocalTime();
		return string.Format("{0:ddd, dd MMM AT hh:mmtt}", realTime).ToUpper();
	}
}
