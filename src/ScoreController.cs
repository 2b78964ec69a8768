using UnityEngine;

public class ScoreController : MonoBehaviour {

	/// <summary>
	/// Writes the win or loss line and the time played on the game-over panel's label.
	/// </summary>
	public void updateGameOverText(GSPlayer player, bool isWin, float timeElapsed){
		UILabel label = transform.FindChild("ScoreLabel").GetComponent<UILabel>();
		label.text = (isWin ? "You made it out!" : "Game over.") + "\nTime: " + GSGUI.getTimeString(timeElapsed);
	}
}
