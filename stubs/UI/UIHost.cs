// Stand-in for the Unity engine: host-facing UI input (pointer enter/exit, click, submit sent to an
// object's handler components) and RectTransform sizing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static void PointerEnter(GameObject target) =>
            EventSystem.Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(new PointerEventData()));
        public static void PointerExit(GameObject target) =>
            EventSystem.Execute<IPointerExitHandler>(target, h => h.OnPointerExit(new PointerEventData()));
        public static void Click(GameObject target) =>
            EventSystem.Execute<IPointerClickHandler>(target, h => h.OnPointerClick(new PointerEventData()));
        public static void Submit(GameObject target) =>
            EventSystem.Execute<ISubmitHandler>(target, h => h.OnSubmit(new BaseEventData()));
        public static void SetRectSize(RectTransform rect, Vector2 size) => rect.Size = size;
    }
}
