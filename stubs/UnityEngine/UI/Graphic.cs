// Stand-in for UnityEngine.UI (Unity UI): Graphic, Image, RawImage, GraphicRaycaster.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;

        /// <summary>
        /// Only stores the color; Unity also marks it for redraw.
        /// </summary>
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Image : Graphic
    {
        private float m_FillAmount = 1f;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
