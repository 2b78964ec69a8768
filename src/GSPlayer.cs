using UnityEngine;

public class GSPlayer : MonoBehaviour {

	// The camera object: parent of the VR camera "OVRCameraController" and the plain "Camera".
	public GameObject m_camera;

	public GameObject getCamera(){
		return m_camera;
	}

	/// <summary>
	/// The cursor lock is let go while paused, so that the menu can be used, and taken again when
	/// play resumes.
	/// </summary>
	public void onPause(bool paused){
		Screen.lockCursor = !paused;
	}

	/// <summary>
	/// Reached from screens that stop time; a loaded level keeps the time scale, so it runs again
	/// here.
	/// </summary>
	public void restartLevel(){
		Time.timeScale = 1f;
		Application.LoadLevel(Application.loadedLevel);
	}

	/// <summary>
	/// Stored "UseOculus": 1 uses the headset, 0 does not, 2 or missing uses it when one is present.
	/// </summary>
	public void checkForOculus(){
		int vrSetting = PlayerPrefs.GetInt("UseOculus", 2);
		bool useVR = vrSetting == 1 || (vrSetting == 2 && OVRDevice.IsHMDPresent());
		m_camera.transform.FindChild("OVRCameraController").gameObject.SetActive(useVR);
		m_camera.transform.FindChild("Camera").gameObject.SetActive(!useVR);
	}
}
