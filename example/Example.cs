// The start: does the engine's part for GSGUI. It builds the scene, runs the frames, passes each typed
// line on as a button or the game's scripts would ("setLifeCount 2", "showMessage Find the key") and
// prints what is on screen.
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the object tree that the game's scripts look up by name and drives frames through Engine.
/// Each console line becomes a call to a public GSGUI method through reflection.
/// </summary>
public static class Example {

	/// <summary>
	/// The level: every object that GSGUI and GSPlayer look up, under the names they use.
	/// </summary>
	public static void buildLevel(){
		// GSPlayer.checkForOculus looks for "OVRCameraController" and "Camera" as direct children
		// of m_camera, so these names and this nesting must stay.
		GameObject player = child("Player", null);
		GameObject camera = child("PlayerCamera", player);
		player.AddComponent<GSPlayer>().m_camera = camera;
		GameObject vrCamera = child("OVRCameraController", camera);
		child("CameraLeft", vrCamera).AddComponent<CameraFade>();
		child("CameraRight", vrCamera).AddComponent<CameraFade>();
		// Starts with the plain camera in use; checkForOculus can switch it. The eye cameras below
		// this inactive object are invisible to GameObject.Find.
		vrCamera.SetActive(false);
		child("Camera", camera);

		GameObject hud = panel("HudPanel");
		child("ObjectiveCountLabel", hud).AddComponent<UILabel>();
		GameObject lives = child("LifeContainer", hud);
		child("Life1", lives);
		child("Life2", lives);
		child("Life3", lives);
		child("MessageBox", hud).AddComponent<UILabel>();
		child("BloodSplatter", hud);

		GameObject widget = child("Widget", panel("MainPanel"));
		child("ExitButton", widget);
		child("ExtrasButton", widget);

		// Starts black; the blackout test compares against Color.black.
		child("Background", panel("BlackoutPanel")).AddComponent<UISprite>().color = Color.black;
		child("OculusLabel", child("OculusButton", panel("OptionsPanel"))).AddComponent<UILabel>();

		GameObject gameOver = panel("GameOverPanel");
		// updateGameOverText finds "ScoreLabel" as a direct child of its own object, so the label
		// must sit right under this panel.
		gameOver.AddComponent<ScoreController>();
		child("ScoreLabel", gameOver).AddComponent<UILabel>();
		GameObject buttons = child("ButtonContainer", gameOver);
		child("BallroomButton", buttons);
		child("ExitButton", buttons);

		child("ConfirmLabel", child("ConfirmSection", panel("ConfirmPanel"))).AddComponent<UILabel>();
		GameObject loading = panel("LoadingPanel");
		child("Background", loading).AddComponent<UITexture>();
		child("LoadingLabel", loading).AddComponent<UILabel>();
		child("Cursor", panel("MousePanel"));

		// The tests expect an objective count of 3 after the first frame, matching these three
		// tagged objects.
		for(int i = 1; i <= 3; i++){
			new GameObject("Objective" + i).tag = "Objective";
		}
		// Main and the tests find the GUI by the name "GUI", so the name must stay, and the object
		// must stay active.
		new GameObject("GUI").AddComponent<GSGUI>().m_showHud = true;
	}

	/// <summary>
	/// Setting parent also adds the object to the parent's child list. A null parent leaves a root,
	/// and only roots start a walk in printScreen.
	/// </summary>
	private static GameObject child(string name, GameObject parent){
		GameObject obj = new GameObject(name);
		if(parent != null){
			obj.transform.parent = parent.transform;
		}
		return obj;
	}

	private static GameObject panel(string name){
		GameObject obj = child(name, null);
		obj.AddComponent<UIPanel>();
		return obj;
	}

	public static void Main(){
		Engine.boot(buildLevel);
		// One frame runs every Start before the first print.
		Engine.runFrames(1);
		printScreen();
		string line;
		// Stops at the end of input or once Application.Quit has set Engine.quit.
		while(!Engine.quit && (line = Console.ReadLine()) != null){
			// "showMessage Find the key" splits into the command and "Find the key".
			string[] words = line.Trim().Split(' ', 2);
			// DeclaredOnly limits commands to methods GSGUI declares itself, leaving out inherited
			// members such as StartCoroutine.
			MethodInfo method = typeof(GSGUI).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if(method == null){
				Console.WriteLine("unknown command: " + words[0]);
				continue;
			}
			// A text argument runs to the end of the line; other arguments are one word each.
			ParameterInfo[] parameters = method.GetParameters();
			string rest = words.Length > 1 ? words[1] : string.Empty;
			// For "setLifeCount 2" the parameter is an int, so "2" is converted to 2. Missing
			// arguments become Type.Missing, so Invoke uses the parameter's default; "showBlackout
			// true" leaves the second argument at its default.
			string[] values = parameters.Length > 0 && parameters[0].ParameterType == typeof(string)
				? new string[] { rest } : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			object[] args = new object[parameters.Length];
			for(int i = 0; i < args.Length; i++){
				args[i] = i < values.Length ? Convert.ChangeType(values[i], parameters[i].ParameterType) : Type.Missing;
			}
			// Looked up anew on each command, because reloadLevel destroys and rebuilds every
			// object.
			method.Invoke(GameObject.Find("GUI").GetComponent<GSGUI>(), args);
			// Sixty frames are one simulated second at 1/60 s a frame.
			Engine.runFrames(60);
			printScreen();
		}
		if(Engine.quit){
			Console.WriteLine("Application.Quit");
		}
	}

	/// <summary>
	/// Lists inactive objects too, so hidden panels print marked [off] under their roots.
	/// </summary>
	private static void printScreen(){
		Console.WriteLine("----");
		foreach(GameObject obj in Resources.FindObjectsOfTypeAll<GameObject>()){
			if(obj.transform.parent == null){
				print(obj.transform, string.Empty);
			}
		}
		Console.WriteLine("timeScale " + Time.timeScale + ", cursor locked " + Screen.lockCursor
			+ ", UseOculus " + PlayerPrefs.GetInt("UseOculus", 2));
	}

	private static void print(Transform transform, string indent){
		GameObject obj = transform.gameObject;
		// Uses activeSelf, so a child of a hidden parent is not marked [off] itself.
		string line = indent + obj.name + (obj.activeSelf ? string.Empty : " [off]");
		foreach(Component component in obj.GetComponents<Component>()){
			switch(component){
				case UIPanel panel:
					line += " alpha " + panel.alpha.ToString("0.##") + ", clipping " + panel.clipping + " " + panel.baseClipRegion;
					break;
				case UILabel label:
					// Escapes newlines so that a two-line score label prints on one line.
					line += " \"" + label.text.Replace("\n", "\\n") + "\"";
					break;
				case UISprite sprite:
					line += " " + sprite.color;
					break;
				case UITexture texture:
					line += texture.mainTexture != null ? " texture set" : " no texture";
					break;
				case CameraFade fade:
					line += fade.fadedOut ? " faded out" : " faded in";
					break;
			}
		}
		Console.WriteLine(line);
		foreach(Transform child in transform){
			print(child, indent + "  ");
		}
	}
}
