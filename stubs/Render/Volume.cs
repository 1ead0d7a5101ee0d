// Stand-in for the Unity engine: the render pipeline's Volume, VolumeProfile, VolumeComponent and
// VolumeParameter, and DepthOfField. They keep the overrides set on them; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t)
                {
                    component = t;
                    return true;
                }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeParameter
    {
        public bool overrideState;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class DepthOfField : VolumeComponent
    {
        public VolumeParameter mode = new VolumeParameter();
        public VolumeParameter focusDistance = new VolumeParameter();
    }
}
