/*
 * Keeps a pool of inactive, kinematic BoxCollider objects under a singleton manager and hands them
 * out as oriented, scaled boxes. AddBox runs a local box through a matrix to get one corner and
 * three edge endpoints. It takes scale and rotation from those edges and moves the first pooled
 * child under the caller's parent. ReleaseBox hides a box and puts it back under the manager. The
 * pool refills in batches whenever it runs empty, and the two counters track boxes created and
 * boxes handed out.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[ExcludeFromCodeCoverage]
public class BoxManager : MonoBehaviour {
    private static BoxManager _Instance;
    public int boxesCreated = 0;

    public int boxesInUse = 0;

    /// <summary>
    /// The first access with no live instance creates a new GameObject carrying this component.
    /// </summary>
    public static BoxManager Instance {
        get {
            if (_Instance == null) {
                var go = new GameObject("BoxManager", typeof(BoxManager));
                _Instance = go.GetComponent<BoxManager>();
            }

            return _Instance;
        }
    }

    public Transform AddBox(Transform parent, int layer, string _tag, Matrix4x4 mtx, Vector3 center, Vector3 size, float maxXPos = 0) {
        var detSign = Mathf.Sign(mtx.determinant);

        // `center` acts as the box's corner and `size` as its edge lengths. For example, with an
        // identity mtx and size (2,1,1), the scale comes out as (2,1,1). Scale uses edge
        // magnitudes, so a mirrored matrix still gives positive scale.
        var backBL  = mtx.MultiplyPoint(center);
        var backBR  = mtx.MultiplyPoint(center + (Vector3.right * size.x));
        var backTL  = mtx.MultiplyPoint(center + (Vector3.up * size.y));
        var backFL  = mtx.MultiplyPoint(center + (Vector3.forward * size.z));
        var scale   = new Vector3( 
            (backBR - backBL).magnitude, 
            (backTL - backBL).magnitude, 
            (backFL - backBL).magnitude
        );

        // A box with any zero-length edge gets no collider, and the method returns null.
        if (scale.x > 0 && scale.y > 0 && scale.z > 0) {
            // A maxXPos of zero or less turns off the sideways cutoff.
            if (maxXPos <= 0 || Utils.Abs(backBL.x) < maxXPos) {
                if (transform.childCount == 0) {
                    // The first fill creates 350 boxes and each later refill creates 16.
                    for (var i = boxesCreated == 0 ? 350 : 16; i > 0; i--) {
                        var box = new GameObject("Box", typeof(BoxCollider)).GetComponent<BoxCollider>();
                        box.gameObject.SetActive(false);
                        box.gameObject.GetOrCreateComponent<Rigidbody>().isKinematic = true;
                        box.size   = Vector3.one;
                        box.center = Vector3.zero;
                        box.transform.SetParent(transform, false);
                        boxesCreated += 1;
                    }
                }

                var rootTransform = transform.GetChild(0);
                rootTransform.localPosition = backBL;
                rootTransform.localScale = scale;
                rootTransform.localRotation = Quaternion.LookRotation(backFL - backBL, backTL - backBL);
                // Passing false keeps the values as local, so mtx must map into the parent's local
                // space.
                rootTransform.SetParent(parent, false);
                rootTransform.gameObject.layer = layer;
                rootTransform.gameObject.SetActive(true);
                rootTransform.gameObject.tag = _tag;

                boxesInUse += 1;

                return rootTransform;
            }
        }

        return null;
    }

    public void ReleaseBox(Transform box) {
        if (box != null) {
            // The released box is added after the pooled children that remain, and a null box
            // changes nothing.
            box.gameObject.SetActive(false);
            box.SetParent(transform, false);
            boxesInUse -= 1;
        }
    }
}
