/*
 * Draws the game's immediate-mode HUD: the intro menu, the in-game display, the game-over screens,
 * and popups for help, full-version info and email signup. Start sets a letterbox on the cameras
 * and builds a GUI space 1280 units wide, and OnGUI draws inside that region, choosing a screen
 * from GameState's current state. Coroutines animate shared offset fields (menu slide, objectives,
 * abilities, stats panel) that the draw methods read every frame, and the end-of-game sequence
 * waits until the level-up popup's Next button clears its data. DoButton accepts a press only
 * after a short debounce and only when the layer being drawn is the topmost active one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// The component also runs in the editor, so Start returns before doing any setup unless the
/// application is playing.
/// </summary>
[ExecuteInEditMode]
public class RaceTheSunHUD : MonoBehaviour
{
  public GUISkin mHUDGuiSKin;
  public Texture mPowerupContainerTex;
  public Texture mJumpPowerupTex;
  public Texture mObjectivesBG;
  public Texture mAbilitiesBG;
  public Texture mAbilityIconPlaceholder;
  public Texture mLeftArrow;
  public Texture mPauseTex;
  public Texture mHelpScreenTex;
  
  /// <summary>
  /// Taken from this GameObject in Start, and read by almost every draw method for stats, score and
  /// ability data.
  /// </summary>
  Player mPlayer;
  GameState mGameState;
  Rect mSafeRegion;

	// post-game 
	Vector2 PostGameStatsPos;
	bool postGameDrawStats = false;
  bool flashCompletedObjectives = false;
  PlayerLevelDefinition postGameLevelupInfo = null;
  
  // main menu animating
  Vector2 MainMenuOffset;
  /// <summary>
  /// Horizontal slide of the objectives panel in GUI units. The lerp coroutines move it to -1000
  /// (off screen) and back to 0.
  /// </summary>
  float ObjectiveXOffset = 0.0f;
  /// <summary>
  /// Horizontal slide of the ability panels. DoEndGameSequence sets it to 1000 and then eases it
  /// back to 0.
  /// </summary>
  float AbilitiesXOffset = 0.0f;
	
  bool bPaused;
  bool showingEmailPopup = false;
  bool showingFullVersionPopup = false;
  bool showingStatsSlideout = false;
  bool showingHelpScreen = false;
  
  
  string emailString = string.Empty;
  enum EmailSignupState { WaitingForUserAction, WaitingForServer, Success, Fail };
  EmailSignupState mEmailState = EmailSignupState.WaitingForUserAction;
  
  /// <summary>
  /// Time.time of the last SetState call. DoButton ignores presses within 0.1 s of it, so a press
  /// that changed the state does not also trigger a button on the next screen.
  /// </summary>
  float stateDebounce = 0.0f;
  bool bStatsScreenAllowRestart = false;
  /// <summary>
  /// Screen width divided by the 1280 reference width. GUI.matrix is scaled by this, and guiW/guiH
  /// hold the screen size in those reference units.
  /// </summary>
  float guiScaleFactor;
  float guiW;
  float guiH;
  
  // Need to do the math once to compensate for the camera letterbox (which isn't so nice in GUI.GetState), and then give that to all our GUIs
  Rect safeRegionRect;
  
  
  /// <summary>
  /// Short-lived labels added through AddFloatingText; UpdateFloatingText ages them and removes
  /// expired ones.
  /// </summary>
  List<FloatingHudText> mFloatingText = new List<FloatingHudText>(10);
  
  /// <summary>
  /// Rebuilt on every DrawAllAbilities call: it is reset to null, then filled by whichever ability
  /// icon the mouse is over.
  /// </summary>
  string mGuiTooltip = null;
  
  /// <summary>
  /// These window ids also serve as layer numbers for masterWindowLayer and drawingWindowLayer.
  /// </summary>
  const int WINDOW_ID_DEFAULT = 0;
  const int WINDOW_ID_EMAILPOPUP = 1;
  const int WINDOW_ID_FULLVERSION_POPUP = 2;
  const int WINDOW_ID_HELP = 3;
  
  int masterWindowLayer = WINDOW_ID_DEFAULT;  // a window that is active can consume buttons at its layer, but somewhere "higher" like a popup, can consume at a higher level
  int drawingWindowLayer = WINDOW_ID_DEFAULT;  // which window are we currently drawing? should match up with master window...
  
  
  void Start ()
  {
    if (! Application.isPlaying)
      return;
    
    // Player must be on the same GameObject as this HUD.
    mPlayer = gameObject.GetComponent<Player>();
    mGameState = GameState.Instance (); // note: using instance to guarantee singleton is initialized before we try to get data
    
    // ensure our camera rect accounts for top-level letterboxing/scaling...
    Camera[] cams = Camera.main.GetComponentsInChildren<Camera> ();
    foreach (Camera cam in cams)
      SetupLetterbox (cam);
    
    
    guiW = Screen.width;
    guiH = Screen.height;
    
    // Example: a 1920x1080 screen gives a scale of 1.5, so guiW becomes 1280 and guiH becomes 720.
    guiScaleFactor = guiW / 1280.0f;
    guiW /= guiScaleFactor;
    guiH /= guiScaleFactor;
    
    
    Camera mainCam = Camera.main;
    // Turns the letterboxed camera's normalized rect into reference GUI units. At 1920x1080, with
    // a camera rect of x 0.05 and width 0.9, this gives x 64, width 1152 and height 720.
    safeRegionRect = new Rect (mainCam.rect.x * guiW, mainCam.rect.y * guiH, mainCam.rect.width * guiW, mainCam.rect.height * guiH);
    
    float screenW = Screen.width;
    // Kept in screen pixels: full width, and the letterboxed height centred vertically. At
    // 1024x768 with camera height 0.833, the height is 640 and y is 64.
    float screenH = Screen.height * Camera.main.rect.height;
    float x = (Screen.width - screenW) / 2.0f;
    float y = (Screen.height - screenH) / 2.0f;
    
    mSafeRegion.x = x;
    mSafeRegion.width = screenW;
    mSafeRegion.y = y;
    mSafeRegion.height = screenH;
	}
  
  /// <summary>
  /// Fits the camera viewport to a 16:10 area centred on screen. Narrower screens get bars at the
  /// top and bottom, wider ones get bars at the sides.
  /// </summary>
  void SetupLetterbox(Camera camera)
  {
    float desiredRatio = 1600.0f / 1000.0f;
    float screenRatio = (float)Screen.width / (float)Screen.height;
    
    // Example: on a 1024x768 screen the ratio is 1.333, so heightScale is 0.833. The rect height
    // becomes 0.833 with y at 0.083, leaving bars at the top and bottom.
    float heightScale = screenRatio / desiredRatio;
    
    if (heightScale < 1.0f)
    {
      Rect r = camera.rect;
      
      r.width = 1.0f;
      r.height = heightScale;
      r.x = 0;
      r.y = (1.0f - heightScale) / 2.0f;
      
      camera.rect = r;
    }
    else
    {
      // Example: on a 1920x1080 screen the ratio is 1.778, so heightScale is 1.111 and widthScale
      // is 0.9. The rect x becomes 0.05, leaving bars at the sides.
      float widthScale = 1.0f / heightScale;
      
      Rect r = camera.rect;
      r.width = widthScale;
      r.height = 1.0f;
      r.x = (1.0f - widthScale) / 2.0f;
      r.y = 0;
      
      camera.rect = r;
    }
  }
  
  /// <summary>
  /// GameState calls this on each state change. It stamps the debounce time and starts the matching
  /// transition.
  /// </summary>
  public void SetState(CurrentGameState state)
  {
    stateDebounce = Time.time;
    
    if (state == CurrentGameState.GS_IntroScreen)
      MainMenuOffset = new Vector2 (0.0f, 0.0f);

    if (state == CurrentGameState.GS_GameOver)
      StartCoroutine (DoEndGameSequence ());
  }
  
  
  /// <summary>
  /// Runs in order: stats panel parked two screen heights above its place and abilities pushed off
  /// screen, then the level-up step, then a 1 s wait, then a 0.5 s linear slide of the stats panel
  /// into place. Restart becomes allowed at that point. After another second, the objectives and
  /// abilities slide back in together.
  /// </summary>
  IEnumerator DoEndGameSequence()
  {
    PostGameStatsPos = new Vector2 (0.0f, -Screen.height * 2f);
    AbilitiesXOffset = 1000.0f;
    bStatsScreenAllowRestart = false;
    postGameDrawStats = false;
    flashCompletedObjectives = true;
    
    // Waits for the whole level-up step, which includes the player closing the level-up popup with
    // Next.
    yield return StartCoroutine (DoLevelupSequence());
    
    yield return new WaitForSeconds (1.0f);
    
    postGameDrawStats = true;
    Vector2 startPos = PostGameStatsPos;
    Vector2 endPos = Vector2.zero;
    float lerpInTime = 0.5f;
    float timeLeft = lerpInTime;
    while (timeLeft > 0.0f)
    {
      timeLeft = Mathf.Max (timeLeft - Time.deltaTime, 0.0f);
      PostGameStatsPos = Vector2.Lerp (startPos, endPos, (lerpInTime - timeLeft) / lerpInTime);
      
      yield return new WaitForEndOfFrame ();
    }
    
    bStatsScreenAllowRestart = true;
    
    yield return new WaitForSeconds (1.0f);
    
    flashCompletedObjectives = false;
    
    // These two slides are started but not awaited, so they run at the same time as each other.
    StartCoroutine (LerpObjectiveOffset (0.0f, 1.0f));
    StartCoroutine (LerpAbilitiesOffset (0.0f, 1.0f));
  }

  
  /// <summary>
  /// With a pending level-up, it waits 2 s, slides the objectives off to the left, applies and
  /// saves the level-up, then publishes the level definition for DrawLevelupInfo. Otherwise it only
  /// saves the stats.
  /// </summary>
  IEnumerator DoLevelupSequence()
  {
     if (mPlayer.Stats ().mPendingLevelup)
    {
      yield return new WaitForSeconds (2.0f);

      yield return StartCoroutine (LerpObjectiveOffset (-1000.0f, 1.0f));
      
      // Pending level up, so let's do the transition
      mPlayer.mStatsTemplate.DoLevelup (mPlayer.Stats());
      mPlayer.mStatsTemplate.SaveToDisk (mPlayer.Stats());
      
      flashCompletedObjectives = false;
      // The definition is looked up at index Level - 2, read after DoLevelup has run.
      postGameLevelupInfo = mPlayer.mStatsTemplate.GetLevelDef (mPlayer.Stats(), mPlayer.Stats().Level - 2);
      
      // DrawLevelupInfo's Next button sets this field to null, which ends the wait.
      while (postGameLevelupInfo != null)
        yield return new WaitForEndOfFrame ();
    }
    else
    {
      // Save data after every game, even if no levelup happened
      mPlayer.mStatsTemplate.SaveToDisk (mPlayer.Stats());
    }
    
    yield return null;
  }
  
  /// <summary>
  /// Eases ObjectiveXOffset from its current value to endVal with SmoothStep over the given number
  /// of seconds. With time at 0 or below, the loop never runs and the offset stays unchanged.
  /// </summary>
  IEnumerator LerpObjectiveOffset(float endVal, float time)
  {
    float startX = ObjectiveXOffset;
    
    float timeLeft = time;
    while (timeLeft > 0.0f)
    {
      timeLeft = Mathf.Max (0.0f, timeLeft - Time.deltaTime);
      // Example: with time 1.0, after 0.5 s pct is 0.5, which SmoothStep maps to the midpoint
      // between start and end.
      float pct = (time - timeLeft) / time;
      ObjectiveXOffset = Mathf.SmoothStep (startX, endVal, pct);
      
      yield return new WaitForEndOfFrame ();
    }
  }
  
  /// <summary>
  /// Same easing as LerpObjectiveOffset, but applied to AbilitiesXOffset.
  /// </summary>
  IEnumerator LerpAbilitiesOffset(float endVal, float time)
  {
    float startX = AbilitiesXOffset;
    
    float timeLeft = time;
    while (timeLeft > 0.0f)
    {
      timeLeft = Mathf.Max (0.0f, timeLeft - Time.deltaTime);
      float pct = (time - timeLeft) / time;
      AbilitiesXOffset = Mathf.SmoothStep (startX, endVal, pct);
      
      yield return new WaitForEndOfFrame ();
    }
  }
	
  
  public void NotifyPlayerHitStart()
  {
    StartCoroutine (StartGameSequence());
  }
  
  /// <summary>
  /// The first request may open the email popup and return without restarting. If the popup is
  /// already showing, the request goes straight to GameState's restart.
  /// </summary>
  public void NotifyPlayerWantsRestart()
  {
    // first let's see if we should prompt for email...
    if (! showingEmailPopup && GameState.Instance().ShouldShowEmailSubscriptionPopup())
    {
      showingEmailPopup = true;
      return;
    }
    
    GameState.Instance().NotifyPlayerRestart();
  }
  
  // Main HUD
  public void OnGUI()
  {
    // Every control below is positioned relative to the letterboxed region's top-left corner.
    GUI.BeginGroup (safeRegionRect);
    
    GUI.depth = WINDOW_ID_DEFAULT + 1;
    
    // Chooses which layer may accept presses, in priority order: email popup, then full-version
    // popup, then help screen, then the main layer.
    if (showingEmailPopup)
      masterWindowLayer = WINDOW_ID_EMAILPOPUP;
    else if (showingFullVersionPopup)
      masterWindowLayer = WINDOW_ID_FULLVERSION_POPUP;
    else if (showingHelpScreen)
      masterWindowLayer = WINDOW_ID_HELP;
    else
      masterWindowLayer = WINDOW_ID_DEFAULT;
    
    float screenW = safeRegionRect.width;
    float screenH = safeRegionRect.height;
    
    GUI.skin = mHUDGuiSKin;
    
    CurrentGameState gameState = CurrentGameState.GS_IntroScreen;
    // mGameState is unset when Start has not run, such as in edit mode, so the intro screen is
    // used then.
    if (mGameState)
      gameState = mGameState.mCurrentState;
    
    // Each popup draw method sets its own layer while it draws and then restores this default.
    drawingWindowLayer = WINDOW_ID_DEFAULT;
    
    switch (gameState)
    {
      case CurrentGameState.GS_IntroScreen:
        DrawMainMenu (screenW, screenH);
        break;
        
      case CurrentGameState.GS_GameOver:
        // Scales the reference-unit layout up to the real screen size.
        GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3 (guiScaleFactor, guiScaleFactor, 1.0f));
        DrawObjectives(screenW, screenH); 
        DrawAllAbilities (screenW, screenH, guiScaleFactor, true);
        
		if (postGameDrawStats)
          DrawGameOverScreen (screenW, screenH);
        if (postGameLevelupInfo != null)
          DrawLevelupInfo (screenW, screenH);
        break;
        
      case CurrentGameState.GS_Playing:
        GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3 (guiScaleFactor, guiScaleFactor, 1.0f));
        DrawInGameHUD (screenW, screenH);
        break;
    }
    
    // Drawn after the state's screen so that it appears on top of it.
    if (showingEmailPopup)
      DrawEmailPopup (screenW, screenH);
    
    DrawFloatingText (guiW, guiH);
    
    GUI.EndGroup ();
  }
  
  /// <summary>
  /// Draws the tilted menu buttons, the objectives and ability panels, and any open full-version or
  /// help overlay. It restores the caller's GUI.matrix at the end.
  /// </summary>
  void DrawMainMenu(float screenW, float screenH)
  {
    Matrix4x4 oldGuiMatrix = GUI.matrix;
    
    // We rotate a little here to align with the main menu HUD.
    GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.AngleAxis (-9.5f, Vector3.forward), new Vector3 (guiScaleFactor, guiScaleFactor, 1.0f));
    
    if (DoButton (new Rect (MainMenuOffset.x + 704f, MainMenuOffset.y + 360f, 384f, 80f), "PLAY", "MenuButton", "MainMenu_Play"))
    {
      StartCoroutine (StartGameSequence ());
    }
    
    if (DoButton (new Rect (MainMenuOffset.x + 740f, MainMenuOffset.y + 450f, 250f, 50f), "Help", "MenuButtonSmall", "MainMenu_Help"))
		{
		  showingHelpScreen = true;
		  Analytics.TrackPageView("HelpScreen");
		}
    
    if (DoButton (new Rect (MainMenuOffset.x + 675f, MainMenuOffset.y + 510f, 250f, 50f), "Full Version", "MenuButtonSmall", "MainMenu_FullVersion"))
    {
      showingFullVersionPopup = true;
      Analytics.TrackPageView("FullVersionInfoButton");
    }
    
    // The panels below are drawn with scale only, without the menu tilt.
    GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3 (guiScaleFactor, guiScaleFactor, 1.0f));
    
    DrawObjectives (screenW, screenH);
    DrawAllAbilities (screenW, screenH, guiScaleFactor, true);
    
    if (Event.current.type == EventType.KeyDown)
    {
      // Up and Down switch keyboard focus between Play and Full Version; any other focused control
      // sends focus to Play.
      if (Input.GetKeyDown (KeyCode.DownArrow) || Input.GetKeyDown (KeyCode.UpArrow))
      {
        if (GUI.GetNameOfFocusedControl () == "MainMenu_Play")
          GUI.FocusControl ("MainMenu_FullVersion");
        else
          GUI.FocusControl ("MainMenu_Play");
      }
    }
    
    if (showingFullVersionPopup)
    {
      // The popup window uses id 0. Its callback sets its own drawing layer, so its content is
      // separate from the menu's layer.
      GUI.Window (WINDOW_ID_DEFAULT, new Rect (0, 0, guiW, guiH), DrawFullVersionInfo, string.Empty);
      GUI.FocusWindow (WINDOW_ID_DEFAULT);
      GUI.BringWindowToFront (WINDOW_ID_DEFAULT);
    }
    
    if (showingHelpScreen)
		  DrawHelpScreen();
    
    GUI.matrix = oldGuiMatrix;
  }
	
	/// <summary>
	/// Covers the safe region with the help texture and keeps keyboard focus on its OK button, so
	/// Return or Space closes it.
	/// </summary>
	void DrawHelpScreen()
	{
	  drawingWindowLayer = WINDOW_ID_HELP;
	  
	  GUI.DrawTexture (new Rect (0, 0, safeRegionRect.width, safeRegionRect.height), mHelpScreenTex);
	  GUI.FocusControl ("Help_OK");
		if (DoButton (new Rect (safeRegionRect.width - 250, safeRegionRect.height - 60, 200, 50), "OK", "MenuButtonSmall", "Help_OK"))
		  showingHelpScreen = false;
	  
	  drawingWindowLayer = WINDOW_ID_DEFAULT;
	}
  
  /// <summary>
  /// GUI.Window callback. It draws a full-screen blocking box, a centred panel and two buttons;
  /// either button closes the popup.
  /// </summary>
  void DrawFullVersionInfo(int windowID)
  {
    drawingWindowLayer = WINDOW_ID_FULLVERSION_POPUP;
    
    GUI.depth = 0;
    float w = guiW;
    float h = guiH;
    
    GUI.Box (new Rect (0, 0, w, h), string.Empty);
    
    float bgW = 600f;
    float bgW2 = bgW / 2.0f;
    float bgH = 500f;
    float bgH2 = bgH / 2.0f;
    GUI.Box (new Rect (w / 2.0f - bgW2, h / 2.0f - bgH2, bgW, bgH), string.Empty, "PopupBG");
    
    string s = StringManager.GetString ("fullversioninfo");
    GUI.Label (new Rect (w / 2.0f - 250.0f, h / 2.0f - 200.0f, 500.0f, 50.0f), "Get The Full Version!", "PlayerMessage");
    GUI.Label (new Rect (w / 2.0f - 200.0f, h / 2.0f - 135.0f, 400.0f, 500.0f), s, "objective");
    
    if (GUI.Button (new Rect (w / 2.0f - 120.0f - 100f, h / 2.0f + 125f, 220f, 60f), "Check it out!", "MenuButtonSmall"))
    {
      // In a web player build the page opens through browser JavaScript; other builds use
      // Application.OpenURL.
      if (Application.isWebPlayer)
        Application.ExternalEval ("window.open('http://www.studio.example/RaceTheSun/','Window title')");
      else
        Application.OpenURL ("http://www.studio.example/RaceTheSun/");
      
      showingFullVersionPopup = false;
    }
    
    if (GUI.Button (new Rect (w / 2.0f + 120.0f - 100f, h / 2.0f + 125f, 220f, 60f), "No Thanks", "MenuButtonSmall"))
    {
      showingFullVersionPopup = false;
    }
    
    GUI.depth = 1;
    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }
  
  /// <summary>
  /// Draws the objectives panel at the bottom, offset by ObjectiveXOffset. Below it sits the MORE
  /// STATS toggle, or the stats slideout when that is open.
  /// </summary>
  void DrawObjectives (float w, float h)
  {
    PlayerLevelDefinition playerObj = mPlayer.mStatsTemplate.GetObjectiveInfoForCurrentLevel (mPlayer.Stats ());
    
    GUI.Box (new Rect (ObjectiveXOffset - 250.0f, h - 170.0f, 1020.0f, 150.0f), string.Empty, "objectivesBG");
    
    float y = h - 165.0f;
    GUI.Label (new Rect (ObjectiveXOffset + 10f, y, 300f, 45f), "Player Level: " + mPlayer.Stats ().Level, "GuiMedium");
    
    // When no next-level definition exists, the heading switches to the daily-objectives wording.
    if (playerObj == null)
    {
      y += 50.0f;
      GUI.Label (new Rect (ObjectiveXOffset + 10.0f, y, 500f, 40f), "Today's objectives (complete each for a 5% point multiplier):", "objective");
    }
    else
    {
      y += 50.0f;
      GUI.Label (new Rect (ObjectiveXOffset + 10.0f, y, 300f, 40f), "Next Level Objectives:", "objective");
    }
      
    y += 25.0f;
    DrawObjectivesInternal (h - 90f);
    
    GUIContent c = new GUIContent ("MORE STATS", mLeftArrow);
    // The button is hidden while the slideout is open; the slideout draws its own LESS STATS
    // button in the same place.
    if (! showingStatsSlideout && DoButton (new Rect (ObjectiveXOffset - 100.0f, 565.0f, 400.0f, 50.0f), c, "MenuButtonSmall", "MoreStats"))
    {
      showingStatsSlideout = true;
    }
		
		if (showingStatsSlideout)
		  DrawStatsOverlay(w, h);
  }
  
  /// <summary>
  /// Lists each objective with a checkbox prefix and, where it applies, a progress count, one row
  /// every 20 units from yStart.
  /// </summary>
  void DrawObjectivesInternal(float yStart)
  {
    PlayerObjective[] objs = mPlayer.mStatsTemplate.GetCurrentObjectives (mPlayer.Stats());
    if (objs == null) // first run...
      return;
    
    float y = yStart;
    
    // Indexed with the same i as objs, so this array must have at least as many entries as objs.
    bool[] objectivesCompleted = mPlayer.Stats().mThisRoundCompletedObjectives;
    
    bool show = true;
    if (flashCompletedObjectives)
    {
      // Toggles every half second. For example, Time.time 1.2 gives 2 (shown) and 1.7 gives 3
      // (hidden).
      show = ((((int) (Time.time * 2)) % 2) == 0);
    }
    
    for (int i = 0; i < objs.Length; ++i)
    {
      PlayerObjective obj = objs[i];
      // A null entry is skipped, but i still advances, so the progress and completion indices stay
      // aligned with objs.
      if (obj == null)
        continue;
      
      int progress = 0;
      bool bComplete = false;
      mPlayer.mStatsTemplate.GetObjectiveProgress (mPlayer.Stats (), obj, i, out progress, out bComplete);
      
      string prefix = (bComplete ? "[X] " : "[  ] ");
      string progressString = string.Empty;
      
      if (! bComplete)
      {
        // Counts appear only for lifetime objectives, or during play. "n0" adds group separators,
        // so 12345 prints as 12,345 in an en-US culture.
        if (obj.mIsLifetimeTotal || mGameState.mCurrentState == CurrentGameState.GS_Playing)
          progressString = " (" + progress.ToString ("n0") + "/" + obj.mValue.ToString ("n0") + ")";
      }
      
      // Objectives completed this round blink while flashing; all others stay visible.
      if (! objectivesCompleted[i] || show)
        GUI.Label (new Rect (ObjectiveXOffset + 10.0f, y, 600.0f, 30.0f), prefix + PlayerStats.GetObjectiveTypeDescr (obj) + progressString, "objective");
      
      y += 20.0f;
    }
  }
  
  /// <summary>
  /// Accepts a mouse click, or Return/Space on the focused control. The result is true only if more
  /// than 0.1 s has passed since SetState and the layer being drawn is the master layer.
  /// </summary>
  bool DoButton(Rect r, GUIContent content, GUIStyle style, string controlName)
  {
    GUI.SetNextControlName (controlName);
    bool buttonPressed = GUI.Button (r, content, style);
    
    return (buttonPressed || KeyboardSelected (controlName)) && (Time.time - stateDebounce > 0.1f) && (masterWindowLayer == drawingWindowLayer);
  }
  
  bool DoButton(Rect r, string label, GUIStyle style, string controlName)
  {
    GUI.SetNextControlName (controlName);
    bool buttonPressed = GUI.Button (r, label, style);
    return (buttonPressed || KeyboardSelected (controlName)) && (Time.time - stateDebounce > 0.1f) && (masterWindowLayer == drawingWindowLayer);
  }
  
  /// <summary>
  /// True only on the frame that Return or Space goes down while this named control has keyboard
  /// focus.
  /// </summary>
  bool KeyboardSelected(string controlName)
  {
    bool selected = GUI.GetNameOfFocusedControl () == controlName;
    return selected && (Input.GetKeyDown (KeyCode.Return) || Input.GetKeyDown (KeyCode.Space));
  }
  
  /// <summary>
  /// Closes the stats slideout, then slides the menu buttons 500 units right over 0.75 s before
  /// starting the round.
  /// </summary>
  IEnumerator StartGameSequence()
  {
    showingStatsSlideout = false;
    
    float lerpTime = 0.75f;
    float timeLeft = lerpTime;
    while (timeLeft > 0.0f)
    {
      timeLeft = Mathf.Max (0.0f, timeLeft - Time.deltaTime);
      
      float pct = (lerpTime - timeLeft) / lerpTime;
      // Squaring the progress gives an ease-in. Halfway through (0.375 s), pct is 0.25, so the
      // offset is 125.
      pct *= pct; // ease in
      
      MainMenuOffset = Vector2.Lerp (Vector2.zero, new Vector2 (500.0f, 0.0f), pct);
      
      yield return new WaitForEndOfFrame ();
    }
    
    mGameState.NotifyPlayerRoundStart ();
  }
  
  /// <summary>
  /// Draws the in-play HUD: optional mobile pause button, player message, score, jump count and
  /// assigned abilities. When paused it also shows objectives and a Resume button.
  /// </summary>
  void DrawInGameHUD (float w, float h)
  {
    int curScore = mPlayer.Score ();
    float curDist = mPlayer.Distance ();
    
    
    if (Application.platform == RuntimePlatform.IPhonePlayer)
    {
      // mobile pause button
      if (GUI.Button (new Rect (10, h - 100, 100, 50), "||"))
      {
        // pause / unpause...
        SetPaused(! mPlayer.Paused());
      }
    }
    
    string playerMessage = mPlayer.GetPlayerMessage ();
    if (playerMessage != null)
      GUI.Label (new Rect (w * 0.5f - 300.0f, h - 200.0f, 600.0f, 200.0f), playerMessage, "playermessage");

    // The score label appears only after the distance passes 500.
    if (curDist > 5 * 100)
      GUI.Label (new Rect (w - 300, 10, 300, 75), "Score:" + curScore.ToString ("n0"), "Score");

    // A texture-coordinate width of -1 mirrors the container texture horizontally.
    GUI.DrawTextureWithTexCoords (new Rect (-20, h - 300, 128, 32), mPowerupContainerTex, new Rect (0, 0, -1, 1));
    
    int curJump = mPlayer.NumJumpPowerups;
    if (curJump > 0)
    {
      GUI.DrawTextureWithTexCoords (new Rect (0.0f, h - 380.0f, 100.0f, 100.0f), mJumpPowerupTex, new Rect (0, 0, 1, 1));
      GUI.Label (new Rect (0.0f, h - 380.0f, 100.0f, 100.0f), curJump.ToString (), "playermessage");
    }
    
    DrawAllAbilities (w, h, guiScaleFactor, false);
    
    
    if (mPlayer.Paused ())
    {
      // draw paused
      DrawObjectives (w, h);
      GUI.Label (new Rect (w / 2.0f - 200.0f, h / 2.0f - 25.0f, 400.0f, 50.0f), "Paused", "GuiLarge");
      if (GUI.Button (new Rect (-40f, 10f, 175, 70), "Resume", "MenuButtonSmall"))
      {
        SetPaused (false);
      }
    }
    else
    {
      GUIContent pauseContent = new GUIContent (string.Empty, mPauseTex);
      if (GUI.Button (new Rect (-25f, 10, 100, 70), pauseContent, "pausebutton"))
      {
        SetPaused (true);
      }
      
      if (flashCompletedObjectives)
      {
        DrawObjectivesInternal (h - 90f);
      }
    }
  }
  
  
  public void NotifyCompletedObjective()
  {
    // Started by name, so it can also be stopped by name.
    StartCoroutine ("DoObjectiveFlash");
  }
  
  /// <summary>
  /// Flashes completed objectives for 5 s. The flag is cleared only if play is still in progress,
  /// so after a state change the flag is left for the end-game sequence to clear.
  /// </summary>
  IEnumerator DoObjectiveFlash()
  {
    flashCompletedObjectives = true;
    yield return new WaitForSeconds (5.0f);
    
    if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
    {
      flashCompletedObjectives = false;
    }
  }
  
  /// <summary>
  /// Converts the mouse position into this HUD's GUI space, then draws the assigned abilities and,
  /// when doSelection is true, the selection row. The tooltip label shows whichever icon is under
  /// the mouse.
  /// </summary>
  void DrawAllAbilities(float w, float h, float guiScale, bool doSelection)
  {
    Vector3 guiMousePos = Input.mousePosition;
    // Input.mousePosition is in screen pixels with its origin at the bottom-left. Dividing by the
    // scale, subtracting the region offset and flipping y gives top-left GUI units. At scale 1.5,
    // (960, 540) becomes (576, 360) when h is 720.
    guiMousePos.x /= guiScale;
    guiMousePos.y /= guiScale;
    
    guiMousePos.x -= safeRegionRect.x;
    guiMousePos.y -= safeRegionRect.y;
    
    guiMousePos.y = h - guiMousePos.y;
    

    
    
    // the "reference design" for most GUI stuff is 1280x800 (16:10 aspect ratio)
    // any screen that is 4:3 or 5:4 should have the web letterboxing thing going on
    
    mGuiTooltip = null;
    
    // then stuff to the right
    bool hasAbilities = DrawAbilities(w, h, guiScale, guiMousePos, doSelection);
    
    // first stuff on the bottom right
    bool abilitySelectionShown = false;
    if (doSelection)
    {
      abilitySelectionShown = DrawAbilitySelection (w, h, guiMousePos);
      // The prompt appears only when no slot is assigned, the selection row is shown, and no icon
      // is under the mouse.
      if (! hasAbilities && abilitySelectionShown && mGuiTooltip == null)
          mGuiTooltip = "Select an ability to activate it.";
    }

    GUI.Label (new Rect (AbilitiesXOffset + 800f, h - 160f, 800f, 30f), mGuiTooltip, "powertooltip");
  }
  
  /// <summary>
  /// Draws the icons in the assigned slots. With doSelection, clicking a hovered icon deactivates
  /// that ability. Returns true if any slot is not -1, even when its icon is missing.
  /// </summary>
  bool DrawAbilities(float w, float h, float guiScale, Vector3 guiMousePos, bool doSelection)
  {
    GUI.DrawTextureWithTexCoords (new Rect (AbilitiesXOffset + w - 128 + 20, h - 300, 128, 32), mPowerupContainerTex, new Rect (0, 0, 1, 1));

    // draw slots for available abilities
    float abilityX = AbilitiesXOffset + w - 96f;
    float abilityY = h - 378f;
    
    Color oldColor = GUI.color;
    int activeAbilityCount = 0;
    for (int i = 0; i < mPlayer.Stats ().mAssignedAbilities.Length; ++i)
    {
      int curAbility = mPlayer.Stats ().mAssignedAbilities [i];
      // -1 marks an empty slot.
      if (curAbility == -1)
        continue;
      
      ++activeAbilityCount;
      Texture t = mPlayer.mStatsTemplate.mAbilityDefs [curAbility].Icon;
      if (t)
      {
        Rect abilityRect = new Rect (abilityX, abilityY, 96f, 96f);
        if (doSelection && abilityRect.Contains (guiMousePos))
        {
          // I am active, do click processing
          GUI.color = Color.gray;
          if (Input.GetMouseButtonDown (0))
            SelectAbility (curAbility, 0, false);
          
          ItemUnlock unlock = mPlayer.mStatsTemplate.GetItemUnlock (mPlayer.mStatsTemplate.mAbilityDefs [curAbility].Item);
          if (unlock != null)
            mGuiTooltip = unlock.mItemName + ": " + mPlayer.mStatsTemplate.mAbilityDefs [curAbility].Description;
        }
        
        GUI.DrawTexture (abilityRect, t); // just handle all rect stuff inside the button drawing function here...
        GUI.color = Color.white;
      }
    }
    // The hover tint is reset to white after each icon; the caller's color is restored at the end.
    GUI.color = oldColor;
    
    return (activeAbilityCount > 0);
  }
  
  /// <summary>
  /// Shown only above level 3. Draws one 75-unit icon per ability definition that is owned or free
  /// and not yet active. Returns true if any ability is owned or free.
  /// </summary>
  bool DrawAbilitySelection (float w, float h, Vector3 guiMousePos)
  {
    float x = AbilitiesXOffset + 750f;
    float y = h - 130f;
    
    PlayerStats stats = mPlayer.mStatsTemplate;
    
    bool foundAbility = false;
    if (mPlayer.Stats ().Level > 3)
    {
      GUI.Box (new Rect (AbilitiesXOffset + 550, h - 170f, 1020, 150), string.Empty, "abilityselectionBG");
      
      for (int i = 0; i < stats.mAbilityDefs.Length; ++i)
      {
        Texture t = null;
        
        string tooltip = "Only available in full version";
        
        Rect abilityRect = new Rect (x, y, 75f, 75f);
        
        bool bFreeAbility = (stats.mAbilityDefs [i].Item == ItemID.Undefined);
        bool bOwnsAbility = stats.IsItemUnlocked (mPlayer.Stats (), stats.mAbilityDefs [i].Item);
        // Free abilities (no item) are drawn, but they cannot be clicked and keep the default
        // tooltip text.
        bool bParentEnabled = ! bFreeAbility;
        
        if (bOwnsAbility || bFreeAbility)
        {
          foundAbility = true;
          if (! mPlayer.mStatsTemplate.IsAbilityActive (mPlayer.Stats (), stats.mAbilityDefs[i].Item))
          {
            t = mPlayer.mStatsTemplate.mAbilityDefs[i].Icon;
            
            if (bParentEnabled)
            {
              ItemUnlock unlock = stats.GetItemUnlock (stats.mAbilityDefs [i].Item);
              if (unlock != null)
              {
                tooltip = unlock.mItemName + ": " + stats.mAbilityDefs [i].Description;
              }
            }
          }
        }
        
        if (t)
        {
          if (abilityRect.Contains (guiMousePos))
          {
            GUI.color = Color.gray;
            
            if (bParentEnabled && Input.GetMouseButtonDown (0))
              SelectAbility (i, 0, true);
            
            mGuiTooltip = tooltip;
          }
          
          GUI.DrawTexture (abilityRect, t);
          GUI.color = Color.white;
        }

        // x advances for every definition, drawn or not, so each ability keeps a fixed position.
        x += 85f;
      }
    }
    
    return foundAbility;
  }
  
  /// <summary>
  /// Records an analytics event, then sets the ability's active state in slot 0.
  /// </summary>
  void SelectAbility(int abilityIndex, int slotIndex, bool active)
  {
    Analytics.TrackEvent ("Gameplay", "Selected_Ability_" + abilityIndex, string.Empty, -1);
    mPlayer.mStatsTemplate.SetAbilityActive (mPlayer.Stats (), abilityIndex, slotIndex, active);
  }

  /// <summary>
  /// Draws the death summary panel, which slides with PostGameStatsPos.y. Under it is the PLAY
  /// AGAIN button, which only works once restart is allowed, and a Main Menu button.
  /// </summary>
  void DrawGameOverScreen(float screenW, float screenH)
  {
      int curScore = mPlayer.Score ();
      int curDist = (int)mPlayer.Distance ();
      int extraPoints = mPlayer.ExtraPoints();
      // Converts the multiplier to a rounded-up percentage: 1.15 gives 15, and 1.051 gives 6.
      int extraPointsPercent = Mathf.CeilToInt((mPlayer.mStatsTemplate.GetScoreMultiplier(mPlayer.Stats ()) - 1.0f) * 100.0f);
      
      float gameoverH = 550.0f;
      float gameoverW = 550.0f; 
      
      int top = 70;
      float hw = gameoverW * 0.5f;
      float cx = screenW / 2.0f;
      float x0 = cx - hw;
      float y = top + PostGameStatsPos.y;
      GUI.Label (new Rect (x0, y, gameoverW, gameoverH), string.Empty, "GameOverBG");
  
  
      GUI.Label (new Rect (cx - 200.0f, y + 15.0f, 400.0f, 50.0f), "DEATH", "GuiVeryLarge");
      
      string reason = "Inevitable, yet unexpected";
      GUI.Label (new Rect (cx - 200.0f, y + 60f, 400f, 50f), reason, "GuiMedium_Centered");
      
      int compareScore = mPlayer.BestScore();
      // The high-score notice appears when this round's score equals the stored best.
      if (curScore == compareScore)
        GUI.Label (new Rect (cx - 200f, y + 95f, 400f, 50f), "New High Score!", "GuiVerySmall");
      
      x0 = cx - 250.0f;
      float labelY = y + 135f;
      GUI.Label (new Rect (cx - 250.0f, labelY, 500.0f, 50.0f), "Score: " + curScore.ToString ("n0"), "GuiLarge");
        labelY += 60.0f;
      
      GUI.Label (new Rect (x0, labelY, 500.0f, 50.0f), "Total Distance: " + curDist.ToString ("n0"), "GuiMedium_Centered");
      labelY += 50.0f;
      
      GUI.Label (new Rect (x0, labelY, 500.0f, 50.0f), "Regions Cleared: " + mPlayer.Stage(), "GuiMedium_Centered");
      labelY += 50.0f;
      
      GUI.Label (new Rect (x0, labelY, 500.0f, 50.0f), "Bonus Points: " + extraPoints.ToString ("n0"), "GuiMedium_Centered");
      labelY += 50.0f;
      
      GUI.Label (new Rect (x0, labelY, 500.0f, 50.0f), "Bonus Multiplier: " + extraPointsPercent.ToString ("n0") + "%", "GuiMedium_Centered");
      
      string restartText = string.Empty;
      if (bStatsScreenAllowRestart)
        restartText = "PLAY AGAIN";
      
      // Keeps focus on PLAY AGAIN so Return or Space restarts, but only while no popup owns the
      // top layer.
      if (drawingWindowLayer == masterWindowLayer)
        GUI.FocusControl ("StatsScreen_PlayAgain");
      
      if (DoButton (new Rect (x0, y + 415, 500, 125), restartText, "MenuButtonLarge", "StatsScreen_PlayAgain"))
      {
        // DoButton can return true before restart is allowed; this check makes such presses do
        // nothing.
        if (bStatsScreenAllowRestart)
          NotifyPlayerWantsRestart();
      }
      
      if (GUI.Button(new Rect(-60f, 10f, 250, 70), "Main Menu", "MenuButtonSmall"))
      {
        GameState.Instance().NotifyPlayerMainMenu();
      }
  }
  
  /// <summary>
  /// Draws lifetime stats in a panel at fixed reference coordinates, partly past the left edge (x
  /// -150, text centred at 125). LESS STATS closes it.
  /// </summary>
  void DrawStatsOverlay (float screenW, float screenH)
  {
    float x = -150;
    float y = 70;
    
    int bestScore = mPlayer.BestScore ();
    int totalCoins = mPlayer.mStatsTemplate.GetStat (mPlayer.Stats(), PlayerStatType.CoinsCollected, true);
    int totalRounds = mPlayer.mStatsTemplate.GetStat (mPlayer.Stats(), PlayerStatType.RoundsPlayed, true);
    int totalSuns = mPlayer.mStatsTemplate.GetStat (mPlayer.Stats(), PlayerStatType.SunsetsReached, true);
    int totalStages = mPlayer.mStatsTemplate.GetStat (mPlayer.Stats(), PlayerStatType.RegionsCleared, true);
    
        
    float statsH = 550.0f;
    float statsW = 550.0f; 
    
    float hw = statsW * 0.5f;
    
    float x0 = x + hw;
    
    float x1 = x;
    float y1 = y;
    
    GUI.Label (new Rect (x1, y1, statsW, statsH), string.Empty, "StatsScreenBG");
    GUI.Label (new Rect (x0 - 200f, y1 + 15.0f, 400.0f, 50.0f), "STATS", "GuiLarge");

    y = y1 + 100;
    GUI.Label (new Rect (x0 - 100f, y, 500.0f, 50.0f), "Best Score: " + bestScore.ToString ("n0"), "GuiMedium");
    y += 50.0f;
    
    GUI.Label (new Rect (x0 - 100f, y, 500.0f, 50.0f), "Tris Collected: " + totalCoins.ToString ("n0"), "GuiMedium");
    y += 50.0f;
    
    GUI.Label (new Rect (x0 - 100f, y, 500.0f, 50.0f), "Rounds Played: " + totalRounds.ToString ("n0"), "GuiMedium");
    y += 50.0f;
    
    GUI.Label (new Rect (x0 - 100f, y, 500.0f, 50.0f), "Sunsets Reached: " + totalSuns.ToString ("n0"), "GuiMedium");
    y += 50.0f;
    
    GUI.Label (new Rect (x0 - 100f, y, 500.0f, 50.0f), "Regions Cleared: " + totalStages.ToString ("n0"), "GuiMedium");
    
    GUIContent c = new GUIContent ("LESS STATS", mLeftArrow);
    if (DoButton (new Rect (-100.0f, 565.0f, 400.0f, 50.0f), c, "MenuButtonSmall", "StatsScreen_Hide"))
    {
      showingStatsSlideout = false;
    }
  }
  
  /// <summary>
  /// Popup centred on screen that shows the new level and the unlocked item. Next clears
  /// postGameLevelupInfo, which resumes DoLevelupSequence.
  /// </summary>
  void DrawLevelupInfo(float w, float h)
  {
    float x = w / 2.0f;
    float y = h / 2.0f;
    
    float bgW = 600f;
    float bgW2 = bgW / 2.0f;
    float bgH = 600.0f;
    float bgH2 = bgH / 2.0f;
    GUI.Box (new Rect (x - bgW2, y - bgH2, bgW, bgH), string.Empty, "PopupBG");
    
    GUI.Label (new Rect (x - 200, y - bgH2 + 75.0f, 400.0f, 50.0f), "NEW LEVEL: " + mPlayer.Stats ().Level, "GuiVeryLarge");
    
    ItemUnlock unlock = mPlayer.mStatsTemplate.GetItemUnlock (postGameLevelupInfo.mItemUnlock);
    if (unlock != null)
    {
      GUI.Label (new Rect (x - 200f, y - bgH2 + 130.0f, 400.0f, 50.0f), "Unlocked: " + unlock.mItemName, "levelheader");
      
      if (unlock.mItemTexture)
        GUI.DrawTexture (new Rect (x - 128, y - 130.0f, 256f, 256.0f), unlock.mItemTexture);
      
      GUI.Label (new Rect (x - 225f, y + 125, 450.0f, 300.0f), unlock.mItemDesc, "levelinfo");
    }
    
    // Forcing focus means Return or Space also works as Next.
    GUI.FocusControl ("LevelUp_Next");
    if (DoButton (new Rect (x - 75f, y + 180.0f, 150f, 50f), "Next", "MenuButtonSmall", "LevelUp_Next"))
    {
      postGameLevelupInfo = null;
    }
  }
  
  /// <summary>
  /// Draws the email signup popup for the current signup state. The text field and
  /// Submit/Later/Never buttons appear while waiting for input or after a failure; Ok appears after
  /// success.
  /// </summary>
  void DrawEmailPopup(float w, float h)
  {
    drawingWindowLayer = WINDOW_ID_EMAILPOPUP;
    
    float bgW = 600f;
    float bgW2 = bgW / 2.0f;
    float bgH = 300.0f;
    float bgH2 = bgH / 2.0f;
    GUI.Box (new Rect (w / 2.0f - bgW2, h / 2.0f - bgH2, bgW, bgH), string.Empty, "PopupBG");
    
    string msg = null;
    switch (mEmailState)
    {
      case EmailSignupState.WaitingForUserAction:
        msg = "Register your email for Race The Sun news!";
        break;
        
      case EmailSignupState.WaitingForServer:
        msg = "Just a moment...";
        break;
        
      case EmailSignupState.Success:
        msg = "Success! Check your email for a confirmation message";
        break;
        
      case EmailSignupState.Fail:
        msg = "Sorry, there was a server issue or something... Maybe try again?";
        break;
    }
    
    GUI.Label (new Rect (w / 2.0f - 250.0f, h / 2.0f - 110.0f, 500.0f, 60.0f), msg);
    
    if (mEmailState == EmailSignupState.WaitingForUserAction || mEmailState == EmailSignupState.Fail)
    {
      // Focus is forced to the text field, so typed keys go into emailString.
      GUI.FocusControl ("Email_Input");
      
      GUI.SetNextControlName ("Email_Input");
      emailString = GUI.TextField (new Rect (w / 2.0f - 200, h / 2.0f - 50, 400, 50), emailString);
      
      if (GUI.Button (new Rect (w / 2.0f - 230.0f, h / 2.0f + 20.0f, 150, 50), "Submit", "MenuButtonSmall"))
      {
        StartCoroutine (DoEmailSubscribe());
      }
      
      if (GUI.Button (new Rect (w / 2.0f - 75.0f, h / 2.0f + 20.0f, 150, 50), "Later", "MenuButtonSmall"))
      {
        showingEmailPopup = false;
        // Later passes false and Never passes true to DismissEmailDialog; both close the popup.
        GameState.Instance().DismissEmailDialog(false);
      }
      
      if (GUI.Button (new Rect (w / 2.0f + 80.0f, h / 2.0f + 20.0f, 150, 50), "Never", "MenuButtonSmall"))
      {
        showingEmailPopup = false;
        GameState.Instance().DismissEmailDialog(true);
      }
    }
    
    if (mEmailState == EmailSignupState.Success)
    {
      if (GUI.Button (new Rect (w / 2.0f - 75.0f, h / 2.0f + 20.0f, 150, 50), "Ok", "MenuButtonSmall"))
      {
        showingEmailPopup = false;
      }
    }
    
    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }
  
  /// <summary>
  /// Posts the email form and waits for the reply. The reply counts as a success only if its text
  /// contains "successful".
  /// </summary>
  IEnumerator DoEmailSubscribe()
  {
    mEmailState = EmailSignupState.WaitingForServer;

    // The fields go in the posted form, not in the URL.
    WWWForm form = new WWWForm ();
    form.AddField ("password", "YOUR_PASSWORD");
    form.AddField ("email", emailString);
    form.AddField ("list_ids", "2");
    
    WWW www = new WWW ("http://studio.example/mail/subscribe_service.php", form);
    yield return www;
    
    if (www.error == null)
    {
      Debug.Log ("WWW Ok!: " + www.text);
      
      bool success = www.text.Contains ("successful");
      if (success)
      {
        mEmailState = EmailSignupState.Success;
      }
      else
      {
        mEmailState = EmailSignupState.Fail;
      }
      
      // Any reply without a transport error, success or not, dismisses the dialog with true. A
      // transport error only sets Fail, so the user can retry.
      GameState.Instance().DismissEmailDialog(true);
      
    }
    else
    {
      mEmailState = EmailSignupState.Fail;
      Debug.Log ("WWW Error from email signup: " + www.error);
    }
  }
  
	/// <summary>
	/// Also closes the stats slideout and passes the pause state on to the player.
	/// </summary>
	public void SetPaused(bool paused)
	{
		bPaused = paused;
	  showingStatsSlideout = false;
		mPlayer.SetPaused(paused);
	}
	
	void Update()
	{
	  // update the floating HUD text...
	  UpdateFloatingText();
	  
	  // Escape toggles pause only during play, using this HUD's own bPaused flag.
	  if (Input.GetKeyDown (KeyCode.Escape))
	  {
	    CurrentGameState state = GameState.Instance().mCurrentState;
	    if (state == CurrentGameState.GS_Playing)
	    {
	      SetPaused(! bPaused);
	    }
	  }
	}
	

  /// <summary>
  /// Position is a fraction of GUI width and height, not units. Each entry lives 0.75 s.
  /// </summary>
  public class FloatingHudText
  {
    public Vector2 mPos;
    public string mText;
    public float mLifeLeft;
    public float mScale;
    
    private static float lifeTimeTotal = 0.75f;
    
    public FloatingHudText(Vector2 pos, string text, float scale)
    {
      mPos = pos;
      mText = text;
      mLifeLeft = lifeTimeTotal;
      mScale = scale;
    }
  }

  void UpdateFloatingText()
  {
    float deltaTime = Time.deltaTime;
    // Iterating backwards lets RemoveAt run without skipping the next entry.
    for (int i = mFloatingText.Count - 1; i >= 0; --i)
    {
      mFloatingText[i].mLifeLeft -= deltaTime;
      if (mFloatingText[i].mLifeLeft <= 0.0f)
      {
        mFloatingText.RemoveAt(i);
      }
      else
      {
        float riseSpeed = 0.3f;
        // Moves up 0.3 of the screen height per second, so an entry rises about 0.225 of the
        // height over its lifetime (about 162 units at a height of 720).
        mFloatingText[i].mPos -= ( ( Vector2.up * deltaTime ) * riseSpeed);
      }
    }
  }
  
  void DrawFloatingText(float w, float h)
  {
    foreach (FloatingHudText t in mFloatingText)
    {
      // Converts the fractional position to GUI units with the width and height passed in from
      // OnGUI.
      float x = w * t.mPos.x;
      float y = h * t.mPos.y;
      
      GUI.Label (new Rect (x, y, 100f, 50f), t.mText, "playermessage");
    }
  }
  
  public void AddFloatingText(Vector2 screenPos, string text)
  {
    FloatingHudText t = new FloatingHudText(screenPos, text, 1.0f);
    mFloatingText.Add (t);
  }
}
