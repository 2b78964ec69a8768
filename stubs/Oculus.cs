// Stand-in for the Oculus camera fade and headset query, which no registry serves. No headset is
// attached here.
using UnityEngine;

public class CameraFade : MonoBehaviour {
	/// <summary>
	/// The fade it was last asked for.
	/// </summary>
	public bool fadedOut;

	public void FadeIn(float time){
		fadedOut = false;
	}

	public void FadeOut(float time){
		fadedOut = true;
	}
}

public static class OVRDevice {
	public static bool IsHMDPresent(){
		return false;
	}
}
