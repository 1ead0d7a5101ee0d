// Stand-in for the Unity engine: UnityEngine.UI (Graphic, Image, Button, Slider, ScrollRect). Nothing
// is drawn; the components keep their state and do the value arithmetic.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    // The host's click or submit on the button's object reaches onClick through the handlers.
    [RequireComponent(typeof(RectTransform))]
    public class Button : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        public UnityEvent onClick = new UnityEvent();

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => onClick.Invoke();
        void ISubmitHandler.OnSubmit(BaseEventData eventData) => onClick.Invoke();
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : MonoBehaviour
    {
        public RectTransform fillRect;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        [SerializeField] private float minimum;
        [SerializeField] private float maximum = 1f;
        [SerializeField] private float current;

        // A new range clamps the value again, notifying when that changes it.
        public float minValue { get => minimum; set { minimum = value; Set(current, true); } }
        public float maxValue { get => maximum; set { maximum = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, minimum, maximum);
            if (clamped == current) return;
            current = clamped;
            if (notify) onValueChanged.Invoke(clamped);
        }
    }

    // Vertical position: content.anchoredPosition.y runs from 0 (top, normalized 1) to the content
    // height minus the viewport height (bottom, normalized 0).
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;

        public float verticalNormalizedPosition
        {
            get
            {
                float range = Range();
                return range > 0f ? 1f - content.anchoredPosition.y / range : 1f;
            }
            set
            {
                if (content == null) return;
                Vector2 position = content.anchoredPosition;
                position.y = (1f - value) * Mathf.Max(0f, Range());
                content.anchoredPosition = position;
            }
        }

        private float Range()
        {
            if (content == null) return 0f;
            RectTransform view = viewport != null ? viewport : (RectTransform)transform;
            return content.rect.height - view.rect.height;
        }
    }
}
