/*
 * Lets the player pick a reminder day (today up to six days ahead), hour and minute, starting from
 * the current local time. Each arrow button changes one field and redraws all three texts.
 * Confirming shows an acknowledgement popup whose callback stores the reminder time in
 * PlayerPrefs, schedules a local notification and closes this popup.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

public class SetTimerPopupController : PopupController {
    private SetTimerPopupView view;

    private int dayOffset;
    private int hour;
    private int minute;

    public override void Initialize(PopupView popupView) {
        base.Initialize(popupView);

        view = popupView as SetTimerPopupView;

        view.dayDownButton.onClick.AddListener(DayDown);
        view.dayUpButton.onClick.AddListener(DayUp);
        view.hourDownButton.onClick.AddListener(HourDown);
        view.hourUpButton.onClick.AddListener(HourUp);
        view.minuteDownButton.onClick.AddListener(MinuteDown);
        view.minuteUpButton.onClick.AddListener(MinuteUp);
        view.cancelButton.onClick.AddListener(Cancel);
        view.confirmButton.onClick.AddListener(Confirm);

        dayOffset = 0;
        hour = DateTime.Now.Hour;
        minute = DateTime.Now.Minute;

        ResetUI();
    }

    private void DayDown() {
        // The day offset is clamped to 0..6 rather than wrapped, unlike hour and minute.
        dayOffset = Mathf.Clamp(dayOffset - 1, 0, 6);

        ResetUI();
    }

    private void DayUp() {
        dayOffset = Mathf.Clamp(dayOffset + 1, 0, 6);

        ResetUI();
    }

    private void HourDown() {
        // Hours wrap, so 0 down becomes 23 and 23 up becomes 0; minutes do the same over 0..59.
        if (hour == 0) {
            hour = 23;
        } else {
            hour--;
        }

        ResetUI();
    }

    private void HourUp() {
        hour = (hour + 1) % 24;

        ResetUI();
    }

    private void MinuteDown() {
        if (minute == 0) {
            minute = 59;
        } else {
            minute--;
        }

        ResetUI();
    }

    private void MinuteUp() {
        minute = (minute + 1) % 60;

        ResetUI();
    }

    private void ResetUI() {
        view.dayText.text = DayOffsetToString(dayOffset);
        view.hourText.text = hour.ToString();
        view.minuteText.text = minute.ToString();
    }

    private void Cancel() {
        End();
    }

    private void Confirm() {
        string allTogether = string.Format("{0}:{1} {2}", this.hour, this.minute, DayOffsetToString(this.dayOffset));
        uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base, "Reminder set", "We'll send you a run reminder at\n" + allTogether, "Ok, got it", new Action(delegate {
            // SetTimer runs only from the acknowledgement popup's callback, so nothing is stored
            // or scheduled until that callback fires.
            this.SetTimer();
        }), false);
    }

    private void SetTimer() {
        Analytics.Track("Run_Reminder");

        int reminderDate = GetReminderDate(clockManager.seconds, dayOffset, hour, minute);

        PlayerPrefs.SetInt("RUN_REMINDER_KEY", reminderDate);
            
        notificationManager.NotifyAtDate(reminderDate, "Run An Empire run reminder", "This is your requested reminder to run with Run An Empire. Are you ready to build your empire?");

        End();
    }

    private static string DayOffsetToString(int dayOffset) {
        switch (dayOffset) {
            case 0:
                return "TODAY";

            case 1:
                return "TOMORROW";
        }

        // DayOfWeek counts Sunday as 0, so subtracting 1 lines Monday up with days[0]. Sunday
        // gives -1, but offsets 0 and 1 have already returned, so the index is at least 1.
        // Example: Friday (4) gives 3, and adding an offset of 3 gives 6 % 7 = 6, SUNDAY.
        int currentDOW = ((int)DateTime.Now.DayOfWeek) - 1;
        int naturalDayOfWeek = (currentDOW + dayOffset) % 7;

        return days[naturalDayOfWeek];
    }

    private static string[] days = {
        "MONDAY",
        "TUESDAY",
        "WEDNESDAY",
        "THURSDAY",
        "FRIDAY",
        "SATURDAY",
        "SUNDAY"
    };

    private static int GetReminderDate(long currentSeconds, int dayOffset, int hour, int minute) {
        DateTime nowDate = DateTime.Now;

        // Subtracts the local time of day from clockManager.seconds to get the start of today on
        // the same clock, then adds the chosen offset. For example, 1,000,000 at 10:15:20 gives
        // 963,080, and tomorrow at 8:30 gives 963,080 + 86,400 + 30,600 = 1,080,080.
        int secondsToday = (int)(currentSeconds - (nowDate.Hour * 3600) - (nowDate.Minute * 60) - nowDate.Second);

        return secondsToday + dayOffset * 24 * 3600 + hour * 3600 + minute * 60;
    }
}
