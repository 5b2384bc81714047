/*
 * Sizes a RectTransform every frame, and on screen changes through the receiver, so its shorter
 * side is baseSize and its longer side stretches with the aspect ratio.
 */
using UnityEngine;

public class SizeCanvasToAspectRatio : MonoBehaviour
{
    public float baseSize;
    public float scale = 0.1f;
    private RectTransform rt;

    public ScreenChangeReciever reciever = new ScreenChangeReciever();

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        reciever.Register(Update);
    }

    private void OnDestroy()
    {
        reciever.UnRegister();
    }

    private void Update()
    {
        var screenRatio = Game.aspectRatio;
        Vector2 size = Vector2.one * baseSize;

        if (Game.isTablet)
        {
            size *= GlobalReferences.Instance.tabletUIScale;
        }

        // Example: baseSize 10 gives 20 × 10 at aspect 2 and 10 × 20 at aspect 0.5, before the
        // tablet factor.
        if (screenRatio > 1f)
        {
            size.x *= screenRatio;
        }
        else
        {
            size.y /= screenRatio;
        }

        rt.localScale = Vector3.one * scale;
        rt.sizeDelta = size;
    }
}
