/*
 * Lays out a three-part element: the middle piece is scaled along x to middleWidth, and the side
 * pieces sit at half that width on either side. Layout runs in Start, on inspector edits and when
 * the width property changes, in edit mode as well as at runtime.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StretchableUIElement : MonoBehaviour
{
    public Transform left;
    public Transform mid;
    public Transform right;

    [UnityEngine.SerializeField]
    private float m_middleWidth = 1f;
    public float middleWidth
    {
        get
        {
            return m_middleWidth;
        }
        set
        {
            if (m_middleWidth != value)
            {
                m_middleWidth = value;
                UpdateLayout();
            }
        }
    }

    [HideInInspector]
    [SerializeField]
    private bool firstPassFlag = true;

    private void Start()
    {
        UpdateLayout();
    }

    private void OnValidate()
    {
        UpdateLayout();
    }

    private void UpdateLayout()
    {
        if (left != null)
        {
            // Example: width 4 puts left at x = −2 and right at x = 2, and scales mid to 4 along
            // x.
            left.localPosition = Vector3.left * middleWidth * 0.5f;
        }
        if (mid != null)
        {
            mid.localScale = new Vector3(middleWidth, 1f, 1f);
        }
        if (right != null)
        {
            right.localPosition = Vector3.right * middleWidth * 0.5f;
        }
    }
}
