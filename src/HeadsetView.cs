using UnityEngine;

namespace CoilHead;

internal static class HeadsetView
{
	private const int UiLayer = 5;

	// The camera that renders the headset view, or null when there is none.
	internal static Camera? Camera() => UnityEngine.Camera.main;

	// The UI layer where the mask holds it, else the lowest layer it holds, and -1 for none.
	internal static int VisibleLayer(int cullingMask)
	{
		if ((cullingMask & 1 << UiLayer) != 0) return UiLayer;
		for (int layer = 0; layer < 32; layer++)
		{
			if ((cullingMask & 1 << layer) != 0) return layer;
		}
		return -1;
	}
}
