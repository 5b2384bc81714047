// Stand-in for UnityEngine.UI.Graphic: a UI element that keeps its colour; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }
}
