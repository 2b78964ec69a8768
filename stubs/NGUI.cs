// Stand-in for NGUI, which no registry serves: widgets that hold the values the game sets. Nothing is
// drawn.
using UnityEngine;

public class UIDrawCall {
	public enum Clipping { None, ConstrainButDontClip }
}

public class UIPanel : MonoBehaviour {
	public float alpha = 1f;
	public UIDrawCall.Clipping clipping;
	public Vector4 baseClipRegion;
}

public class UILabel : MonoBehaviour {
	public string text = string.Empty;
}

public class UISprite : MonoBehaviour {
	public Color color = new Color(1, 1, 1, 1);
}

public class UITexture : MonoBehaviour {
	public Texture mainTexture;
}
