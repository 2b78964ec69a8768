/*
 * Tests GSGUI on the level that Example.buildLevel builds. xUnit makes a new class instance for
 * each test, so the constructor boots a fresh level every time. The path helpers start from root
 * objects that Resources lists, and then go through Transform.Find, so they reach hidden objects
 * that GameObject.Find would skip. After a call that starts a fade, a test runs 60 frames, one
 * simulated second, before it asserts on visibility, labels, alpha, time scale, cursor lock or
 * stored prefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is global, as Unity's is: the tests share one class, so they run one at a time.
public class GSGUITests {

	/// <summary>
	/// Points at the GSGUI from the constructor's level, so it goes stale once reloadLevel rebuilds
	/// the objects.
	/// </summary>
	private GSGUI m_gui;

	/// <summary>
	/// Boot clears stored prefs, the quit flag and the time scale. The single frame then runs every
	/// Start, so the HUD counts are set before a test acts.
	/// </summary>
	public GSGUITests(){
		Engine.boot(Example.buildLevel);
		Engine.runFrames(1);
		m_gui = gui();
	}

	/// <summary>
	/// Looked up fresh on each call, because a reload replaces the GUI object.
	/// </summary>
	private static GSGUI gui(){
		return GameObject.Find("GUI").GetComponent<GSGUI>();
	}

	// A path from a root object, active or not, such as "GameOverPanel/ScoreLabel".
	private static GameObject obj(string path){
		// "GameOverPanel/ScoreLabel" takes the root named GameOverPanel and then its direct child
		// ScoreLabel. The path is what tells the two ExitButtons apart.
		string[] names = path.Split('/');
		Transform transform = Resources.FindObjectsOfTypeAll<GameObject>()
			.First(o => o.name == names[0] && o.transform.parent == null).transform;
		foreach(string name in names.Skip(1)){
			transform = transform.Find(name);
		}
		return transform.gameObject;
	}

	private static string text(string path){
		return obj(path).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Uses activeInHierarchy, so a child counts as off whenever any ancestor is off.
	/// </summary>
	private static bool on(string path){
		return obj(path).activeInHierarchy;
	}

	private static float alpha(string path){
		return obj(path).GetComponent<UIPanel>().alpha;
	}

	/// <summary>
	/// Counts as faded only when both eyes report a fade-out.
	/// </summary>
	private static bool vrFadedOut(){
		return obj("Player/PlayerCamera/OVRCameraController/CameraLeft").GetComponent<CameraFade>().fadedOut
			&& obj("Player/PlayerCamera/OVRCameraController/CameraRight").GetComponent<CameraFade>().fadedOut;
	}

	[Fact]
	public void startHidesPanelsAndShowsCounts(){
		// Three objects are tagged "Objective" in buildLevel, so the label reads 3 after the first
		// frame.
		Assert.Equal("3", text("HudPanel/ObjectiveCountLabel"));
		foreach(string panel in new[] { "MainPanel", "BlackoutPanel", "OptionsPanel", "GameOverPanel", "ConfirmPanel", "LoadingPanel" }){
			Assert.False(on(panel), panel);
		}
		Assert.True(on("HudPanel"));
		Assert.Equal(string.Empty, text("HudPanel/MessageBox"));
		Assert.False(on("MousePanel/Cursor"));
		Assert.False(obj("GameOverPanel/ButtonContainer/BallroomButton").activeSelf);
		Assert.False(obj("MainPanel/Widget/ExtrasButton").activeSelf);
		Assert.False(obj("OptionsPanel/OculusButton").activeSelf);
		Assert.Equal("VR: Auto", text("OptionsPanel/OculusButton/OculusLabel"));

		// Reboots and clears m_showHud before any frame runs, so Start sees false and the HUD
		// stays hidden.
		Engine.boot(Example.buildLevel);
		gui().m_showHud = false;
		Engine.runFrames(1);
		Assert.False(on("HudPanel"));
	}

	[Fact]
	public void setObjectiveCountShowsCount(){
		m_gui.setObjectiveCount(5);
		Assert.Equal("5", text("HudPanel/ObjectiveCountLabel"));
	}

	[Fact]
	public void setLifeCountShowsThatManyIcons(){
		m_gui.setLifeCount(2);
		Assert.True(on("HudPanel/LifeContainer/Life1"));
		Assert.True(on("HudPanel/LifeContainer/Life2"));
		Assert.False(on("HudPanel/LifeContainer/Life3"));
	}

	[Fact]
	public void messageBoxShowsAndHides(){
		m_gui.showMessage("Find the key");
		Assert.Equal("Find the key", text("HudPanel/MessageBox"));
		m_gui.hideMessage();
		Assert.Equal(string.Empty, text("HudPanel/MessageBox"));
	}

	[Fact]
	public void toggleMenuPausesAndResumes(){
		// With the menu open, time stops and the cursor is freed. Toggling again restores time
		// scale 1 and locks the cursor.
		m_gui.toggleMenu();
		Engine.runFrames(60);
		Assert.True(on("MainPanel"));
		Assert.Equal(1f, alpha("MainPanel"));
		Assert.Equal(0f, Time.timeScale);
		Assert.True(on("MousePanel/Cursor"));
		Assert.False(Screen.lockCursor);

		m_gui.toggleMenu();
		Engine.runFrames(60);
		Assert.False(on("MainPanel"));
		Assert.Equal(1f, Time.timeScale);
		Assert.False(on("MousePanel/Cursor"));
		Assert.True(Screen.lockCursor);
	}

	[Fact]
	public void exitAppAsksThenYesQuits(){
		m_gui.exitApp();
		Engine.runFrames(60);
		Assert.True(on("ConfirmPanel"));
		Assert.Equal("Are you sure you want to quit?", text("ConfirmPanel/ConfirmSection/ConfirmLabel"));
		Assert.False(Engine.quit);
		// Yes sets Engine.quit at once, with no frames in between.
		m_gui.onYesClicked();
		Assert.True(Engine.quit);
	}

	[Fact]
	public void noClosesTheQuestionAndYesWithoutOneDoesNothing(){
		// With no question open, Yes neither quits nor opens the menu.
		m_gui.onYesClicked();
		Assert.False(Engine.quit);
		Assert.False(on("MainPanel"));

		m_gui.exitApp();
		Engine.runFrames(60);
		m_gui.onNoClicked();
		Engine.runFrames(60);
		Assert.False(Engine.quit);
		Assert.False(on("ConfirmPanel"));
		Assert.Equal(1f, Time.timeScale);

		// A second No, with nothing left to close, leaves the main panel hidden.
		m_gui.onNoClicked();
		Assert.False(on("MainPanel"));
	}

	[Fact]
	public void showGameOverPausesAndShowsLossAndTime(){
		m_gui.showGameOver();
		Engine.runFrames(60);
		Assert.True(on("GameOverPanel"));
		Assert.Equal(0f, Time.timeScale);
		// The setup frame lasts 1/60 s, about 0.0167 s, which the label shows as 00:00.016.
		Assert.Equal("Game over.\nTime: 00:00.016", text("GameOverPanel/ScoreLabel"));
	}

	[Fact]
	public void showWinBlacksOutAndShowsWinAndTime(){
		m_gui.showWin();
		Engine.runFrames(60);
		Assert.True(on("BlackoutPanel"));
		Assert.False(on("HudPanel/BloodSplatter"));
		Assert.True(on("GameOverPanel"));
		Assert.Equal("You made it out!\nTime: 00:00.016", text("GameOverPanel/ScoreLabel"));
	}

	[Fact]
	public void gameOverAndWinActOnce(){
		// After the first game over, a win or a second game over must change neither the label,
		// the blackout nor the blood splatter.
		m_gui.showGameOver();
		Engine.runFrames(60);
		m_gui.showWin();
		m_gui.showGameOver();
		Assert.StartsWith("Game over.", text("GameOverPanel/ScoreLabel"));
		Assert.False(on("BlackoutPanel"));
		Assert.True(on("HudPanel/BloodSplatter"));
	}

	[Fact]
	public void playTimerCountsGameTimeFromStartPlay(){
		// The 60 frames before startPlay are not counted. Only the 30 + 30 running frames count,
		// while the 120 paused frames run at time scale 0.
		Engine.runFrames(60);
		m_gui.startPlay();
		Engine.runFrames(30);
		m_gui.toggleMenu();
		Engine.runFrames(120);
		m_gui.toggleMenu();
		Engine.runFrames(30);
		m_gui.showGameOver();
		// One second of play, give or take the float sum of its frames.
		Assert.Matches(@"^Game over.\nTime: 00:(00\.99\d|01\.00\d)$", text("GameOverPanel/ScoreLabel"));
	}

	[Fact]
	public void fadesStartedWhilePausedFinish(){
		// The panels are expected to reach alpha 1 over 60 frames even though the time scale is 0
		// the whole time.
		m_gui.showGameOver();
		Engine.runFrames(60);
		m_gui.toggleMenu();
		Engine.runFrames(60);
		Assert.False(on("GameOverPanel"));
		Assert.Equal(1f, alpha("MainPanel"));

		// Quitting hides the main panel. No then brings back the game-over panel that was up
		// before, not the menu.
		m_gui.exitApp();
		Engine.runFrames(60);
		Assert.False(on("MainPanel"));
		m_gui.onNoClicked();
		Engine.runFrames(60);
		Assert.False(on("ConfirmPanel"));
		Assert.True(on("GameOverPanel"));
		Assert.Equal(1f, alpha("GameOverPanel"));
	}

	[Fact]
	public void blackoutFadesOutAndBackOrToRed(){
		// The eye fades are checked through paths, because OVRCameraController itself is inactive.
		m_gui.showBlackout(true);
		Engine.runFrames(60);
		Assert.True(vrFadedOut());
		Assert.True(on("BlackoutPanel"));
		Assert.Equal(Color.black, obj("BlackoutPanel/Background").GetComponent<UISprite>().color);

		m_gui.showBlackout(false);
		Engine.runFrames(60);
		Assert.False(vrFadedOut());
		Assert.False(on("BlackoutPanel"));

		// The second argument picks red. It is checked without running a frame, so the colour is
		// set during the call.
		m_gui.showBlackout(true, true);
		Assert.Equal(Color.red, obj("BlackoutPanel/Background").GetComponent<UISprite>().color);
	}

	[Fact]
	public void showLoadingShowsTextAndTexture(){
		// Assert.Same requires the very texture object that was passed in, not a copy.
		Texture texture = new Texture();
		m_gui.showLoading("Loading the cellar", texture);
		Engine.runFrames(60);
		Assert.True(on("LoadingPanel"));
		Assert.Equal("Loading the cellar", text("LoadingPanel/LoadingLabel"));
		Assert.Same(texture, obj("LoadingPanel/Background").GetComponent<UITexture>().mainTexture);
		Assert.True(vrFadedOut());

		// A panel still wanted stays shown when the GUI state changes again.
		m_gui.toggleMenu();
		// The loading panel keeps alpha 1 and stays up next to the opened menu.
		Engine.runFrames(60);
		Assert.True(on("LoadingPanel"));
		Assert.Equal(1f, alpha("LoadingPanel"));
		Assert.True(on("MainPanel"));
	}

	[Fact]
	public void reloadLevelFromGameOverRunsAFreshLevel(){
		// The old object is kept so its bool conversion can be checked: load marks every old
		// object destroyed. Load keeps the time scale, so the 1 checked below must come from the
		// reload call itself.
		GameObject oldGui = m_gui.gameObject;
		m_gui.showGameOver();
		m_gui.reloadLevel();
		Engine.runFrames(60);
		Assert.False(oldGui);
		Assert.NotSame(m_gui, gui());
		Assert.Equal(1f, Time.timeScale);
		Assert.False(on("GameOverPanel"));
		Assert.Equal("3", text("HudPanel/ObjectiveCountLabel"));
	}

	[Fact]
	public void toggleOculusCyclesAutoOffOnAndSwitchesCamera(){
		// The setting cycles from auto (2) to off (0), to on (1), and back to auto (2). With no
		// headset present, auto picks the plain camera.
		string label = "OptionsPanel/OculusButton/OculusLabel";
		string vrCamera = "Player/PlayerCamera/OVRCameraController";
		string plainCamera = "Player/PlayerCamera/Camera";
		m_gui.toggleOculus();
		Assert.Equal(0, PlayerPrefs.GetInt("UseOculus", 2));
		Assert.Equal("VR: Off", text(label));
		Assert.True(on(plainCamera));
		Assert.False(on(vrCamera));

		m_gui.toggleOculus();
		Assert.Equal(1, PlayerPrefs.GetInt("UseOculus", 2));
		Assert.Equal("VR: On", text(label));
		Assert.True(on(vrCamera));
		Assert.False(on(plainCamera));

		m_gui.toggleOculus();
		Assert.Equal(2, PlayerPrefs.GetInt("UseOculus", 2));
		Assert.Equal("VR: Auto", text(label));
		Assert.True(on(plainCamera));
		Assert.False(on(vrCamera));
	}

	[Fact]
	public void setManualSizeConstrainsOrUnclipsEveryPanel(){
		// Includes MousePanel, so every panel in the level is covered.
		string[] panels = { "HudPanel", "MainPanel", "BlackoutPanel", "OptionsPanel", "GameOverPanel", "ConfirmPanel", "LoadingPanel", "MousePanel" };
		m_gui.setManualSize(1280, 720);
		foreach(string panel in panels){
			Assert.Equal(UIDrawCall.Clipping.ConstrainButDontClip, obj(panel).GetComponent<UIPanel>().clipping);
			Assert.Equal(new Vector4(0, 0, 1280, 720), obj(panel).GetComponent<UIPanel>().baseClipRegion);
		}
		// A negative width turns clipping off. Only -1 is tried.
		m_gui.setManualSize(-1, 720);
		foreach(string panel in panels){
			Assert.Equal(UIDrawCall.Clipping.None, obj(panel).GetComponent<UIPanel>().clipping);
		}
	}

	[Fact]
	public void getTimeStringPutsWholeHoursInFront(){
		// 65.25 s is 1 min 5.250 s. 3903 s is 3600 + 180 + 3, so "1:05:03.000". Under an hour
		// there is no hour field.
		Assert.Equal("01:05.250", GSGUI.getTimeString(65.25f));
		Assert.Equal("1:00:00.000", GSGUI.getTimeString(3600f));
		Assert.Equal("1:05:03.000", GSGUI.getTimeString(3903f));
	}
}
