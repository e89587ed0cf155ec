// Stands in for Unity's Animator and animation assets (UnityEngine), for running the game's scripts without the engine.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text;

namespace UnityEngine
{
    // Nothing is animated: the Animator remembers the state it was told to play and its bool parameters.
    // As in Unity, a Play takes effect at the frame's animation step (after Update): until then
    // GetCurrentAnimatorStateInfo still reports the state shown before.
    public class Animator : Behaviour
    {
        internal string currentState;
        private string shownState;
        private ImmutableDictionary<string, bool> bools = ImmutableDictionary<string, bool>.Empty;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public bool applyRootMotion { get; set; }

        public float speed { get; set; } = 1f;

        // The bools set so far, then those the controller declares.
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<string> names = new List<string>(bools.Keys);
                names.Sort(StringComparer.Ordinal);
                if (runtimeAnimatorController != null)
                {
                    foreach (string name in runtimeAnimatorController.parameterNames)
                    {
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }
                }
                return names.ConvertAll(n => new AnimatorControllerParameter(n)).ToArray();
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(shownState);
        }

        public bool GetBool(string name)
        {
            return name != null && bools.TryGetValue(name, out bool value) && value;
        }

        public void SetBool(string name, bool value)
        {
            if (name != null)
            {
                bools = bools.SetItem(name, value);
            }
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer)
        {
            Play(stateName, layer, 0f);
        }

        public void Update(float deltaTime)
        {
        }

        // The frame's animation step: enabled animators on active objects show what they were told to play.
        internal static void StepInternal()
        {
            foreach (Animator animator in FindObjectsOfType<Animator>())
            {
                if (animator.enabled)
                {
                    animator.shownState = animator.currentState;
                }
            }
        }

        // Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state;
        }

        public int shortNameHash
        {
            get { return state == null ? 0 : Animator.StringToHash(state); }
        }

        // True for the played state's name, alone or after its layer ("Base Layer.Idle").
        public bool IsName(string name)
        {
            return state != null && (name == state || name == "Base Layer." + state);
        }
    }

    public sealed class AnimatorControllerParameter
    {
        internal AnimatorControllerParameter(string name)
        {
            this.name = name;
        }

        public string name { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] clips;
        internal string[] parameterNames;

        internal RuntimeAnimatorController(string name, string[] clipNames, string[] parameterNames = null)
        {
            this.name = name;
            clips = Array.ConvertAll(clipNames ?? new string[0], n => new AnimationClip(n));
            this.parameterNames = parameterNames ?? new string[0];
        }

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])clips.Clone(); }
        }
    }

    public sealed class AnimationClip : Object
    {
        internal AnimationClip(string name)
        {
            this.name = name;
        }
    }
}
