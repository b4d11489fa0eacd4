// Stand-in for TextMesh Pro's TMP_Text and TextMeshPro: not TextMesh Pro's code. A text field; nothing is drawn.
using UnityEngine;

namespace TMPro {
	public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic {
		public string text = "";
	}

	public class TextMeshPro : TMP_Text { }
}
