// Stands in for Unity's ScriptableObject and the Post Processing package (UnityEngine.Rendering.PostProcessing), for running the game's scripts without the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    // A volume's profile holds a ColorGrading and a Bloom unless the host gives it another.
    public sealed class PostProcessVolume : MonoBehaviour
    {
        private PostProcessProfile profileValue;

        public PostProcessProfile profile
        {
            get
            {
                // The package copies the volume's sharedProfile on the first read. Here the first
                // read builds a fresh profile and copies nothing.
                if (profileValue == null)
                {
                    profileValue = new PostProcessProfile();
                    profileValue.settings.Add(new ColorGrading());
                    profileValue.settings.Add(new Bloom());
                }
                return profileValue;
            }
            internal set
            {
                profileValue = value;
            }
        }
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        internal readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings setting in settings)
            {
                if (setting is T found)
                {
                    outSetting = found;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public ColorParameter colorFilter = new ColorParameter { value = Color.white };
        public FloatParameter contrast = new FloatParameter();
        public FloatParameter postExposure = new FloatParameter();
        public FloatParameter saturation = new FloatParameter();
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
    }

    public abstract class ParameterOverride
    {
    }

    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
    }

    public sealed class ColorParameter : ParameterOverride<Color>
    {
    }

    public sealed class FloatParameter : ParameterOverride<float>
    {
    }
}
