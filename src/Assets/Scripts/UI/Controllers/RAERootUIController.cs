/*
 * Base class for mode controllers, plus a queue that runs their screens one at a time. A subclass
 * queues named screens, the queue hands each to ExecuteScreen, and the subclass must call
 * FinishScreen to release the lock and start the next one. _Inject must supply main, rootUI and
 * mapContainer before they are used. OnEnd cancels the queued and current screens.
 */
using System.Collections.Generic;

public abstract class RootUIController : RAEObject, ScreenExecutor {
  protected MainController main { get; private set; }
  protected RootUIContainer rootUI { get; private set; }
  protected HexMapContainer mapContainer { get; private set; }
  public abstract DisplayMode mode { get; }
  /// <summary>
  /// True while a screen is executing and has not yet been finished.
  /// </summary>
  public bool screenLock { get { return screens.ScreenLock(); } }

  private ScreenQueue screens;

  public RootUIController() {
    screens = new ScreenQueue(this);
  }

  public void _Inject(MainController main, RootUIContainer rootUI, HexMapContainer mapContainer) {
    this.main = main;
    this.rootUI = rootUI;
    this.mapContainer = mapContainer;
  }

  #region OVERRIDABLE METHODS

  public virtual void OnStart() {}
  public virtual void OnEnd() {
    screens.ClearScreens();
  }

  #endregion

  #region QUEUE SCREENS

  protected void QueueScreen(string name, object data = null) {
      screens.QueueScreen(name, data);
  }

  public abstract void ExecuteScreen(Screen screen);

  public abstract void CancelScreen(Screen screen);

  protected void FinishScreen(Screen screen) {
    screens.FinishScreen(screen);
  }

  #endregion
}

public class Screen {
  public string name;
  public object data;
}

public class ScreenQueue {
  private ScreenExecutor executor;
  private Queue<Screen> screens;
  private Screen currentScreen;
  private List<Screen> clearedScreens;

  public ScreenQueue(ScreenExecutor executor) {
    this.executor = executor;
    screens = new Queue<Screen>();
    clearedScreens = new List<Screen>();
  }

  public bool ScreenLock() {
    return !(currentScreen == null);
  }

  public void QueueScreen(string name, object data = null) {
    QueueScreen(new Screen { name = name, data = data });
  }

  public void ClearScreens() {
    // Cancels the queued screens in order, then the current one. clearedScreens is left unchanged.
    foreach (Screen screen in screens) {
      executor.CancelScreen(screen);
    }
    if (currentScreen != null) {
      executor.CancelScreen(currentScreen);
    }

    screens.Clear();
    currentScreen = null;
  }

  /// <summary>
  /// When nothing is running, the screen executes at once, inside the caller's QueueScreen call.
  /// </summary>
  private void QueueScreen(Screen screen) {
    if (currentScreen != null) {
      screens.Enqueue(screen);
    } else {
      ShowScreen(screen);
    }
  }

  public void FinishScreen(Screen screen) {
    if (screen == null) {
      return;
    }

    if (currentScreen == screen) {
      currentScreen = null;

      if (screens.Count > 0) {
        ShowScreen(screens.Dequeue());
      }
    } else {
      // Finishing a screen that is not current records it, so ShowScreen skips it when it is
      // dequeued. Example: queue A (running), B and C; FinishScreen(B) records B; FinishScreen(A)
      // dequeues B, skips it, and runs C.
      clearedScreens.Add(screen);
    }
  }

  private void ShowScreen(Screen screen) {
    // A skipped screen's record is removed, and the next queued screen is tried recursively.
    if (clearedScreens.Contains(screen)) {
      clearedScreens.Remove(screen);
      if (screens.Count > 0) {
        ShowScreen(screens.Dequeue());
      }
      return;
    }

    // currentScreen is set before execution, so a FinishScreen call made inside ExecuteScreen
    // matches it and advances the queue.
    currentScreen = screen;
    executor.ExecuteScreen(currentScreen);
  }
}
