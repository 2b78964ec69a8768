/*
 * Drives the game's overlay UI: the HUD, main menu, options, game-over, confirmation, loading,
 * blackout and cursor panels, all looked up by scene name in Start. Public calls from the game set
 * one of four state flags and then call updateGuiState. That method fades every overlay out, fades
 * back in the ones the flags call for, sets Time.timeScale to pause or resume, and tells the
 * player about the pause. Fades run as coroutines on real time, and m_fadeOuts tracks them so a
 * panel shown again mid-fade cancels its fade-out. A confirmation dialog holds a callback until
 * Yes or No is clicked, and a VR mode setting is cycled through PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GSGUI : MonoBehaviour {

	/// <summary>
	/// Read only in Start; when false the HUD panel is switched off there and nothing here turns it
	/// back on.
	/// </summary>
	public bool m_showHud;

	private GameObject m_playerObject;
	private GSPlayer m_player;

	private GameObject m_hudPanel;
	private GameObject m_mainPanel;
	private GameObject m_blackoutPanel;
	private GameObject m_optionsPanel;
	private GameObject m_gameOverPanel;
	private GameObject m_confirmationPanel;
	private GameObject m_loadingPanel;
	private GameObject m_mousePanel;
	private GameObject m_cursor;

	private UIPanel m_hudPanelComp;
	private UIPanel m_mainPanelComp;
	private UIPanel m_blackoutPanelComp;
	private UIPanel m_optionsPanelComp;
	private UIPanel m_gameOverPanelComp;
	private UIPanel m_confirmationPanelComp;
	private UIPanel m_loadingPanelComp;
	private UIPanel m_mousePanelComp;


	private GameObject m_life1;
	private GameObject m_life2;
	private GameObject m_life3;

	private UILabel m_objectiveCountLabel;

	private UILabel m_messageBox;

	private GameObject m_blackoutBackground;
	
	private UILabel m_confirmLabel;

	private GameObject m_bloodSplatter;
	private UILabel m_oculusLabel;

	/// <summary>
	/// These flags are the whole input to updateGuiState; every public state change sets one and
	/// then rebuilds the panels from all four.
	/// </summary>
	private bool m_showingMenu = false;
	private bool m_showingGameOver = false;
	private bool m_showingConfirm = false;
	private bool m_loading = false;

	/// <summary>
	/// Counts scaled time, so it does not advance while timeScale is 0 (menu or game over); it is
	/// handed to ScoreController as the run time.
	/// </summary>
	private float m_timeElapsed = 0f;

	/// <summary>
	/// Pending confirmation handler; the Yes and No handlers act only while it is non-null, and
	/// toggleMenu drops it without calling it.
	/// </summary>
	private ConfirmationDelegate m_callback;

	/// <summary>
	/// An entry marks a panel as fading out; entries stay after the fade finishes and are removed
	/// only when activatePanel shows that panel again.
	/// </summary>
	private Dictionary<GameObject, Coroutine> m_fadeOuts = new Dictionary<GameObject, Coroutine>();

	public delegate void ConfirmationDelegate(bool confirmed);

	/// <summary>
	/// Every other method uses fields set here, so none of them may run before Start.
	/// </summary>
	void Start(){
		m_playerObject = GameObject.Find("Player");
		m_player = m_playerObject.GetComponent<GSPlayer>();
		if(m_player == null){
			Debug.Log("object named 'Player' needs a GSPlayer component");
		}

		m_hudPanel = GameObject.Find("HudPanel");
		m_mainPanel = GameObject.Find("MainPanel");
		m_blackoutPanel = GameObject.Find("BlackoutPanel");
		m_optionsPanel = GameObject.Find("OptionsPanel");
		m_gameOverPanel = GameObject.Find("GameOverPanel");
		m_confirmationPanel = GameObject.Find("ConfirmPanel");
		m_loadingPanel = GameObject.Find("LoadingPanel");
		m_mousePanel = GameObject.Find("MousePanel");

		m_hudPanelComp = m_hudPanel.GetComponent<UIPanel>();
		m_mainPanelComp = m_mainPanel.GetComponent<UIPanel>();
		m_blackoutPanelComp = m_blackoutPanel.GetComponent<UIPanel>();
		m_optionsPanelComp = m_optionsPanel.GetComponent<UIPanel>();
		m_gameOverPanelComp = m_gameOverPanel.GetComponent<UIPanel>();
		m_confirmationPanelComp = m_confirmationPanel.GetComponent<UIPanel>();
		m_loadingPanelComp = m_loadingPanel.GetComponent<UIPanel>();
		m_mousePanelComp = m_mousePanel.GetComponent<UIPanel>();


		m_objectiveCountLabel = GameObject.Find("ObjectiveCountLabel").GetComponent<UILabel>();
		m_blackoutBackground = m_blackoutPanel.transform.FindChild("Background").gameObject;
		m_bloodSplatter = GameObject.Find("BloodSplatter");

		// The starting count is the number of objects tagged "Objective" in the scene when Start
		// runs.
		setObjectiveCount(GameObject.FindGameObjectsWithTag("Objective").Length);

		Transform confirmSection = m_confirmationPanel.transform.Find("ConfirmSection");
		m_confirmLabel = confirmSection.Find("ConfirmLabel").gameObject.GetComponent<UILabel>();
		m_messageBox = GameObject.Find("MessageBox").GetComponent<UILabel>();

		// GameObject.Find returns only active objects, so the lookups above and in
		// updateOculusButton come before the panels below are switched off.
		hideMessage();
		updateOculusButton();

		// Switched off directly, with no fade; the HUD and mouse panels stay as they are.
		m_mainPanel.SetActive(false);
		m_blackoutPanel.SetActive(false);
		m_optionsPanel.SetActive(false);
		m_gameOverPanel.SetActive(false);
		m_confirmationPanel.SetActive(false);
		m_loadingPanel.SetActive(false);

		Transform lifeContainer = GameObject.Find("LifeContainer").transform;

		m_life1 = lifeContainer.Find("Life1").gameObject;
		m_life2 = lifeContainer.Find("Life2").gameObject;
		m_life3 = lifeContainer.Find("Life3").gameObject;

		if(!m_showHud){
			m_hudPanel.SetActive(false);
		}

		m_cursor = GameObject.Find("Cursor");
		m_cursor.SetActive(false);

		// These buttons are hidden at startup, and nothing in this component shows them again.
		Transform container = m_gameOverPanel.transform.FindChild("ButtonContainer");
		container.FindChild("BallroomButton").gameObject.SetActive(false);
		container.FindChild("ExitButton").gameObject.SetActive(false);

		container = m_mainPanel.transform.FindChild("Widget");
		container.FindChild("ExitButton").gameObject.SetActive(false);
		container.FindChild("ExtrasButton").gameObject.SetActive(false);

		m_optionsPanel.transform.FindChild("OculusButton").gameObject.SetActive(false);
	}

	/// <summary>
	/// A width of -1 turns clipping off on all eight panels and ignores height; any other width
	/// gives each panel ConstrainButDontClip with region (0, 0, width, height), e.g. 1280 by 720
	/// gives (0, 0, 1280, 720).
	/// </summary>
	public void setManualSize(int width, int height){
		if(width == -1){
			m_hudPanelComp.clipping = UIDrawCall.Clipping.None;
			m_mainPanelComp.clipping = UIDrawCall.Clipping.None;
			m_blackoutPanelComp.clipping = UIDrawCall.Clipping.None;
			m_optionsPanelComp.clipping = UIDrawCall.Clipping.None;
			m_gameOverPanelComp.clipping = UIDrawCall.Clipping.None;
			m_confirmationPanelComp.clipping = UIDrawCall.Clipping.None;
			m_loadingPanelComp.clipping = UIDrawCall.Clipping.None;
			m_mousePanelComp.clipping = UIDrawCall.Clipping.None;
			return;
		}
		Vector4 region = new Vector4(0, 0, width, height);
		m_hudPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		m_mainPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		m_blackoutPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		m_optionsPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		m_gameOverPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		m_confirmationPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		m_loadingPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
		m_mousePanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;

		m_hudPanelComp.baseClipRegion = region;
		m_mainPanelComp.baseClipRegion = region;
		m_blackoutPanelComp.baseClipRegion = region;
		m_optionsPanelComp.baseClipRegion = region;
		m_gameOverPanelComp.baseClipRegion = region;
		m_confirmationPanelComp.baseClipRegion = region;
		m_loadingPanelComp.baseClipRegion = region;
		m_mousePanelComp.baseClipRegion = region;
	}

	public void setObjectiveCount(int numLeft){
		m_objectiveCountLabel.text = numLeft.ToString();
	}

	/// <summary>
	/// Icons show cumulatively: 2 shows Life1 and Life2 and hides Life3, 0 or less hides all three,
	/// and anything above 3 shows all three.
	/// </summary>
	public void setLifeCount(int numLives){
		m_life1.SetActive(numLives >= 1);
		m_life2.SetActive(numLives >= 2);
		m_life3.SetActive(numLives >= 3);
	}

	/// <summary>
	/// Starts a fade-out on each overlay except the HUD, blackout and mouse panels; updateGuiState
	/// then reactivates the ones it needs, which cancels those fade-outs at full alpha.
	/// </summary>
	private void disableAll(){
		deactivatePanel(m_mainPanel, m_mainPanelComp, 0.5f);
		deactivatePanel(m_optionsPanel, m_optionsPanelComp, 0.5f);
		deactivatePanel(m_gameOverPanel, m_gameOverPanelComp, 0.5f);
		deactivatePanel(m_confirmationPanel, m_confirmationPanelComp, 0.5f);
		deactivatePanel(m_loadingPanel, m_loadingPanelComp, 0.5f);
	}

	private void updateGuiState(){
		bool showCursor = false;

		// The confirmation dialog also sets m_showingMenu, so it pauses too; the fades still run
		// because they use real time.
		bool paused = m_showingMenu || m_showingGameOver;
		m_player.onPause(paused);

		disableAll();

		if(m_loading){
			Debug.Log("blah");
			activatePanel(m_loadingPanel, m_loadingPanelComp, 0.1f);
		}

		if(paused){
			Time.timeScale = 0f;
		} else {
			Time.timeScale = 1f;
		}

		// Confirmation takes priority over the menu. For example, showConfirmation with the menu
		// closed pauses the game, fades in the confirm panel, lets the main panel fade out and
		// turns the cursor on.
		if(m_showingConfirm){
			activatePanel(m_confirmationPanel, m_confirmationPanelComp, 0.5f);
			showCursor = true;
		} else if(m_showingMenu) {
			activatePanel(m_mainPanel, m_mainPanelComp, 0.5f);
			showCursor = true;
		}

		// With the menu open over a game over, the menu wins; closing it through toggleMenu brings
		// the game-over panel back.
		if(m_showingGameOver && !m_showingMenu){
			activatePanel(m_gameOverPanel, m_gameOverPanelComp, 0.5f);
			showCursor = true;
		}

		m_cursor.SetActive(showCursor);
	}

	/// <summary>
	/// Starts a fade only when the object is inactive in the hierarchy. A panel still fading out
	/// stays: its fade-out stops and it shows in full.
	/// </summary>
	protected void activatePanel(GameObject obj, UIPanel panel, float time){
		Coroutine fading;
		if(m_fadeOuts.TryGetValue(obj, out fading)){
			StopCoroutine(fading);
			m_fadeOuts.Remove(obj);
			panel.alpha = 1;
		}
		if(!obj.activeInHierarchy){
			obj.SetActive(true);
			StartCoroutine(fadeIn(panel, time));
		}
	}

	/// <summary>
	/// Checks activeSelf, so a panel that is already hidden is left alone, and so is one already
	/// fading out. The panel stays active until fadeOut finishes.
	/// </summary>
	protected void deactivatePanel(GameObject obj, UIPanel panel, float time){
		if(obj.activeSelf && !m_fadeOuts.ContainsKey(obj)){
			m_fadeOuts[obj] = StartCoroutine(fadeOut(obj, panel, time));
		}
	}

	/// <summary>
	/// Expects the player's camera object to have an OVRCameraController child holding CameraLeft
	/// and CameraRight, each with a CameraFade, and fades both eyes together.
	/// </summary>
	protected void fadeVRIn(float time){
		GameObject cameraParent = m_player.getCamera();
		Transform vrCamera = cameraParent.transform.FindChild("OVRCameraController");

		CameraFade cameraFadeLeft = vrCamera.FindChild("CameraLeft").gameObject.GetComponent<CameraFade>();
		CameraFade cameraFadeRight = vrCamera.FindChild("CameraRight").gameObject.GetComponent<CameraFade>();

		cameraFadeLeft.FadeIn(time);
		cameraFadeRight.FadeIn(time);
	}

	protected void fadeVROut(float time, bool fadeToRed = false){
		GameObject cameraParent = m_player.getCamera();
		Transform vrCamera = cameraParent.transform.FindChild("OVRCameraController");

		CameraFade cameraFadeLeft = vrCamera.FindChild("CameraLeft").gameObject.GetComponent<CameraFade>();
		CameraFade cameraFadeRight = vrCamera.FindChild("CameraRight").gameObject.GetComponent<CameraFade>();

		cameraFadeLeft.FadeOut(time);
		cameraFadeRight.FadeOut(time);
	}

	/// <summary>
	/// Each frame adds real elapsed time divided by time, so it runs while paused. With time 0.5
	/// and frames 0.016 s apart, each step adds 0.032, and full alpha comes after about 32 frames;
	/// Min ends the loop at exactly 1.
	/// </summary>
	protected IEnumerator fadeIn(UIPanel panel, float time){
		panel.alpha = 0;
		float lastTime = 0f;
		while(panel.alpha < 1){
			lastTime = Time.realtimeSinceStartup;
			yield return 0;
			panel.alpha = Mathf.Min(1, (panel.alpha + (Time.realtimeSinceStartup - lastTime) / time));
		}
	}

	/// <summary>
	/// Fades out on real time, as fadeIn does, so that it also finishes while paused. The object is
	/// switched off only after alpha reaches 0, and only if it has not been destroyed in the meantime.
	/// </summary>
	protected IEnumerator fadeOut(GameObject obj, UIPanel panel, float time){
		// Starting from 1 means a panel that is still fading in jumps to full alpha before it
		// fades out.
		panel.alpha = 1;
		float lastTime = 0f;
		while(panel.alpha > 0){
			lastTime = Time.realtimeSinceStartup;
			yield return 0;
			panel.alpha = Mathf.Max(0, (panel.alpha - (Time.realtimeSinceStartup - lastTime)/time));
		}
		if(obj){
			obj.SetActive(false);
		}
	}

	/// <summary>
	/// Resets the run timer that showGameOver and showWin report.
	/// </summary>
	public void startPlay(){
		m_timeElapsed = 0f;
	}

	void Update(){
		m_timeElapsed += Time.deltaTime;
	}

	public void exitApp(){
		showConfirmation("Are you sure you want to quit?", onConfirmExitApp);
	}

	/// <summary>
	/// Application.Quit has no effect in the Unity editor, only in a built player.
	/// </summary>
	private void onConfirmExitApp(bool confirmed){
		if(confirmed){
			Application.Quit();
		}
	}

	/// <summary>
	/// Closing the menu also dismisses an open confirmation, and the pending callback is dropped
	/// without being called. Opening it sets the options panel alpha back to 1.
	/// </summary>
	public void toggleMenu(){
		m_showingMenu = !m_showingMenu;
		m_showingConfirm = false;
		if(m_showingMenu){
			m_optionsPanelComp.alpha = 1f;
		}
		m_callback = null;
		updateGuiState();
	}

	/// <summary>
	/// Whichever of showGameOver or showWin runs first wins; the guard ignores any later call.
	/// </summary>
	public void showGameOver(){
		if(!m_showingGameOver){
			m_showingGameOver = true;
			updateGameOverText(false);
			updateGuiState();
		}
	}

	/// <summary>
	/// Unlike a loss, a win also fades in the blackout panel and hides the blood splatter before
	/// the result panel shows.
	/// </summary>
	public void showWin(){
		if(!m_showingGameOver){
			activatePanel(m_blackoutPanel, m_blackoutPanelComp, 0.25f);
			m_bloodSplatter.SetActive(false);
			m_showingGameOver = true;
			updateGameOverText(true);
			updateGuiState();
		}
	}

	private void updateGameOverText(bool isWin){
		ScoreController controller = m_gameOverPanel.GetComponent<ScoreController>();
		controller.updateGameOverText(m_player, isWin, m_timeElapsed);
	}

	public void showBlackout(bool show, bool fadeToRed = false){
		if(show){
			fadeVROut(0.25f, fadeToRed);
			activatePanel(m_blackoutPanel, m_blackoutPanelComp, 0.25f);
			if(fadeToRed){
				m_blackoutBackground.GetComponent<UISprite>().color = Color.red;
			}
		} else {
			fadeVRIn(0.25f);
			deactivatePanel(m_blackoutPanel, m_blackoutPanelComp, 0.25f);
		}
	}

	/// <summary>
	/// A null texture keeps whatever background the loading panel already had. The VR cameras fade
	/// over 0.5 s, and updateGuiState then shows the loading panel with a 0.1 s fade.
	/// </summary>
	public void showLoading(string text, Texture loadingTexture = null){
		m_loading = true;
		m_loadingPanel.transform.FindChild("LoadingLabel").GetComponent<UILabel>().text = text;
		if(loadingTexture != null){
			GameObject background = m_loadingPanel.transform.FindChild("Background").gameObject;
			background.GetComponent<UITexture>().mainTexture = loadingTexture;
		}
		fadeVROut(0.5f);
		updateGuiState();
	}

	/// <summary>
	/// Sets the menu flag as well, so the answer's toggleMenu closes everything. If the menu was
	/// already open, answering closes it too rather than going back to it.
	/// </summary>
	public void showConfirmation(string text, ConfirmationDelegate callback){
		m_showingConfirm = true;
		m_showingMenu = true;
		m_confirmLabel.text = text;
		m_callback = callback;
		updateGuiState();
	}

	/// <summary>
	/// The callback runs before the menu closes, so onConfirmExitApp quits before any UI change;
	/// once it is cleared, repeated clicks do nothing.
	/// </summary>
	public void onYesClicked(){
		if(m_callback != null){
			m_callback(true);
			m_callback = null;
			toggleMenu();
		}
	}

	public void onNoClicked(){
		if(m_callback != null){
			m_callback(false);
			m_callback = null;
			toggleMenu();
		}
	}

	public void reloadLevel(){
		m_player.restartLevel();
	}

	/// <summary>
	/// Example: 3725.5 s gives "02:05.500" with 1 total hour in front, so "1:02:05.500", while
	/// 65.25 s gives "01:05.250". Days are folded into the hour count, so 25 hours shows as 25.
	/// </summary>
	public static string getTimeString(float seconds){
		string timeStr;

		System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);
		
		timeStr = string.Format("{0:00}:{1:00}.{2:000}", time.Minutes, time.Seconds, time.Milliseconds);

		if(time.TotalHours >= 1)
			timeStr = System.Math.Floor(time.TotalHours) + ":" + timeStr;
		return timeStr;
	}

	public void showMessage(string text){
		m_messageBox.text = text;
	}

	/// <summary>
	/// Clears the text and leaves the label object active.
	/// </summary>
	public void hideMessage(){
		m_messageBox.text = string.Empty;
	}

	/// <summary>
	/// Cycles Auto (2) to Off (0) to On (1) and back to Auto. A missing key counts as 2, so the
	/// first click gives Off, and a stored value outside 0–2 is left unchanged.
	/// </summary>
	public void toggleOculus(){
		int vrSetting = PlayerPrefs.GetInt("UseOculus", 2);
		switch(vrSetting){
			case 2:
				PlayerPrefs.SetInt("UseOculus", 0);
				break;
			case 0:
				PlayerPrefs.SetInt("UseOculus", 1);
				break;
			case 1:
				PlayerPrefs.SetInt("UseOculus", 2);
				break;
		}
		updateOculusButton();
		m_player.checkForOculus();
	}

	/// <summary>
	/// The label is found the first time this runs, from Start while it is still active, and then
	/// cached; a value outside 0–2 leaves its text as it was.
	/// </summary>
	protected void updateOculusButton(){
		int vrSetting = PlayerPrefs.GetInt("UseOculus", 2);
		if(m_oculusLabel == null){
			m_oculusLabel = GameObject.Find("OculusLabel").GetComponent<UILabel>();
		}
		switch(vrSetting){
			case 2:
				m_oculusLabel.text = "VR: Auto";
				break;
			case 1:
				m_oculusLabel.text = "VR: On";
				break;
			case 0:
				m_oculusLabel.text = "VR: Off";
				break;
		}
	}
}
