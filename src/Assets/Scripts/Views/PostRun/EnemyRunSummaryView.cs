/*
 * Raises onMainClick when the OK button is pressed, once Initialize has added the listener.
 */
using System;
using UnityEngine.UI;

public class EnemyRunSummaryView : RAEMonoBehaviour {
    public event Action onMainClick;

    public Button okButton;
    public Text hexesReinforcedText;
    public Text hexesConqueredText;
    public Text hexesSkirmishedText;

    public void Initialize() {
        okButton.onClick.AddListener(() => {
            if (onMainClick != null) {
                onMainClick();
            }
        });
    }

    public void Setup(RunSummaryModel run) {
    }
}
