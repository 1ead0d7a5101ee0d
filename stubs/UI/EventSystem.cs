// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem with its selection, event
// data, the handler interfaces) and the dispatch of an event to an object's handler components.
using System;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        [NonSerialized] private GameObject selected;

        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject => selected;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        // Selecting the object already selected sends nothing.
        public void SetSelectedGameObject(GameObject selection)
        {
            if (selected == selection) return;
            var data = new BaseEventData();
            Execute<IDeselectHandler>(selected, h => h.OnDeselect(data));
            selected = selection;
            Execute<ISelectHandler>(selection, h => h.OnSelect(data));
        }

        // Calls every enabled component on the object that implements T, in component order.
        internal static void Execute<T>(GameObject target, Action<T> call)
        {
            if (target == null) return;
            foreach (Component c in target.components.ToArray())
                if (c != null && c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) call(handler);
        }
    }
}
