// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem with its selection, event
// data, the handler interfaces) and the dispatch of an event to an object's handler components.
using System;
using System.Collections.Generic;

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

        // The enabled event systems in the order they were enabled: the first is current, so a second
        // one (a duplicate in a reloaded scene) coming and going leaves the first in charge.
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;
        public GameObject currentSelectedGameObject => selected;

        private void OnEnable() => enabledSystems.Add(this);
        private void OnDisable() => enabledSystems.Remove(this);

        // Selecting the object already selected sends nothing.
        public void SetSelectedGameObject(GameObject selection)
        {
            if (selected == selection) return;
            var data = new BaseEventData();
            Execute<IDeselectHandler>(selected, h => h.OnDeselect(data));
            selected = selection;
            Execute<ISelectHandler>(selection, h => h.OnSelect(data));
        }

        // Gathers the enabled components on the object that implement T, then calls them all in
        // component order, so a handler that hides the object does not stop the others.
        internal static void Execute<T>(GameObject target, Action<T> call)
        {
            if (target == null) return;
            var handlers = new List<T>();
            foreach (Component c in target.components)
                if (c != null && c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(handler);
            handlers.ForEach(call);
        }
    }
}
