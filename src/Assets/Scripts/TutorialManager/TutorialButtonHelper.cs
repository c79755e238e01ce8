using System.Collections.Generic;
using UnityEngine.UI;

namespace PRISAREN.Tutorial {
	// Buttons a tutorial step switched off while it points the player at one of them.
	public static class TutorialButtonHelper {
		static readonly List<Button> lockedButtons = new List<Button>();

		/// <summary>
		/// Buttons destroyed since they were locked compare equal to null in Unity and are skipped.
		/// The list is always emptied afterwards.
		/// </summary>
		public static void EnableAllButton() {
			foreach (Button button in lockedButtons) {
				if (button != null) {
					button.interactable = true;
				}
			}
			lockedButtons.Clear();
		}
	}
}
