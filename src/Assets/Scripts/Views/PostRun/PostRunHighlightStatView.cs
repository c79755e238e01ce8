/*
 * Holds references for a highlight statistic: a label, two texts and an icon. It has no behaviour
 * of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PRISAREN.Views.PostRun {

    public class PostRunHighlightStatView : MonoBehaviour {
        public TMP_Text label;
        public TMP_Text text;
        public GameObject iconGO;
        public TMP_Text text2;
        public Image icon;
    }
}
