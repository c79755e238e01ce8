using System;

/// <summary>Shows what changed in this version, once, to players who last looked at an older version's notes.</summary>
public class ReleaseNotes {
	private const string NOTES = "Thanks for updating Run An Empire! This version brings fixes and improvements to the map and to runs.";

	public void ShowReleaseNotes(PlayerModel player, PopupContainer popup, Action done) {
		// Notes count as seen when the stored version is at least the current one. Stored 2.3
		// against current 2.1 counts as seen; stored 1.9 does not.
		bool seen = player.lastCheckReleaseNotesInMajor > Consts.versionMajor ||
			(player.lastCheckReleaseNotesInMajor == Consts.versionMajor && player.lastCheckReleaseNotesInMinor >= Consts.versionMinor);
		if (seen) {
			done();
			return;
		}

		// The version is recorded before the popup shows, so the notes appear once even if the
		// popup is closed another way.
		player.lastCheckReleaseNotesInMajor = Consts.versionMajor;
		player.lastCheckReleaseNotesInMinor = Consts.versionMinor;
		popup.ShowGenericPopup(GenericPopupModel.Base, "What's new in " + Consts.versionString, NOTES, "ok", done, true);
	}
}
