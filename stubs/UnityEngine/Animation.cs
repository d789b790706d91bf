// Stand-in for Unity's animation API: Animation, AnimationState, AnimationClip, AnimationEvent, Animator, AnimatorStateInfo,
// RuntimeAnimatorController, AnimatorOverrideController, StateMachineBehaviour, AnimatorUtility. Nothing is animated;
// a played state lasts a short fixed time of game time so that code polling for its end goes on. A controller's states
// (given by the host, as the asset holds them) are entered on their bool parameters and run their behaviours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }
    public enum AvatarTarget { Root, Body, LeftFoot, RightFoot, LeftHand, RightHand }

    public struct MatchTargetWeightMask
    {
    }

    public class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
    }

    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get => _events.ToArray(); set { _events.Clear(); if (value != null) _events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { if (evt != null) _events.Add(evt); }
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip != null ? clip.length : 0f;
        public float time { get; set; }
    }

    /// <summary>Legacy animation component: keeps its states, plays nothing (never reports playing).</summary>
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public AnimationCullingType cullingType { get; set; }
        /// <summary>
        /// Always false, unlike Unity, which reports true while any animation plays.
        /// </summary>
        public bool isPlaying => false;

        public AnimationState this[string name]
        {
            get
            {
                if (name == null) return null;
                // Any name gets a new state here, unlike Unity, which returns null for an
                // animation the component lacks.
                if (!_states.TryGetValue(name, out var s))
                    _states[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : null };
                return s;
            }
        }

        public bool Play() => Play(clip != null ? clip.name : null);
        /// <summary>
        /// True for any non-null name, unlike Unity, which returns false when no such animation
        /// exists.
        /// </summary>
        public bool Play(string animation) => animation != null;
        public AnimationState PlayQueued(string animation) => this[animation];
        public bool IsPlaying(string name) => false;
        public void Stop() { }
        public void Stop(string name) { }
        public void Sample() { }
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;
        internal AnimatorStateInfo(string name, float normalizedTime, float length) { _name = name; this.normalizedTime = normalizedTime; this.length = length; }
        public float normalizedTime { get; }
        public float length { get; }
        public bool IsName(string name) => _name != null && (_name == name || (name != null && name.EndsWith("." + _name)));
    }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        /// <summary>Stand-in own: the controller asset's states that run behaviours (empty: the animator plays no graph).</summary>
        public List<AnimatorControllerState> states { get; } = new List<AnimatorControllerState>();
    }

    /// <summary>Stand-in own: a state of a controller asset, entered when all its bool parameters hold; its behaviours get
    /// OnStateEnter, and OnStateExit once it has played for <see cref="Animator.StateLength"/> seconds.</summary>
    public class AnimatorControllerState
    {
        public string name;
        public string[] conditions = new string[0];
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
    }

    public class AnimationClipPair
    {
        public AnimationClip originalClip;
        public AnimationClip overrideClip;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        private AnimationClip[] Originals => runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];

        public override AnimationClip[] animationClips
        {
            get => Originals.Select(c => c != null && _overrides.TryGetValue(c.name, out var o) && o != null ? o : c).ToArray();
            set { }
        }

        public AnimationClip this[string name]
        {
            get => _overrides.TryGetValue(name, out var c) ? c : Originals.FirstOrDefault(o => o != null && o.name == name);
            set => _overrides[name] = value;
        }

        public AnimationClipPair[] clips
        {
            get => Originals.Select(c => new AnimationClipPair { originalClip = c, overrideClip = c != null && _overrides.TryGetValue(c.name, out var o) ? o : c }).ToArray();
            set { if (value != null) foreach (var p in value) if (p?.originalClip != null) _overrides[p.originalClip.name] = p.overrideClip; }
        }
    }

    /// <summary>Keeps parameters; Play(state) or SetTrigger(name) makes that state current for <see cref="StateLength"/> seconds of game time.</summary>
    public class Animator : Behaviour
    {
        public const float StateLength = 0.5f;
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly HashSet<string> _triggers = new HashSet<string>();
        private string _state;
        private float _stateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public Vector3 deltaPosition => Vector3.zero;
        public bool isMatchingTarget => false;


        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
            if (value && Graph != null && !s_Playing.Contains(this)) s_Playing.Add(this);
        }
        public bool GetBool(string name) => _bools.TryGetValue(name, out var v) && v;
        public void SetFloat(string name, float value) => _floats[name] = value;
        /// <summary>
        /// Also makes the trigger's name the current state, unlike Unity, where a trigger only sets
        /// a parameter for transitions to consume.
        /// </summary>
        public void SetTrigger(string name) { _triggers.Add(name); Enter(name); }
        public void ResetTrigger(string name) => _triggers.Remove(name);
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { Enter(stateName); _stateStart -= normalizedTime * StateLength; }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public void Rebind() { _state = null; _triggers.Clear(); }
        /// <summary>
        /// Empty body, unlike Unity, where Update evaluates the animator by the given time step.
        /// </summary>
        public void Update(float deltaTime) { }
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime) { }

        private void Enter(string state) { _state = state; _stateStart = Time.time; }

        private static readonly List<Animator> s_Playing = new List<Animator>();
        private AnimatorControllerState _graphState;

        private RuntimeAnimatorController Graph
        {
            get
            {
                var c = runtimeAnimatorController;
                while (c is AnimatorOverrideController o) c = o.runtimeAnimatorController;
                return c != null && c.states.Count > 0 ? c : null;
            }
        }

        /// <summary>Stand-in own: the player loop's animation step, after Update: each animator with a graph leaves its state once
        /// played and enters the first state whose conditions hold.</summary>
        internal static void UpdateStates()
        {
            foreach (var a in s_Playing.ToArray())
            {
                if (IsAlive(a) && a.Graph != null && a.Step()) continue;
                s_Playing.Remove(a);
            }
        }

        private bool Step()
        {
            if (_graphState != null)
            {
                if (_state == _graphState.name && Elapsed < 1f) return true;
                var left = _graphState;
                _graphState = null;
                foreach (var b in left.behaviours) b.OnStateExit(this, new AnimatorStateInfo(left.name, 1f, StateLength), 0);
            }
            _graphState = Graph.states.FirstOrDefault(s => s.conditions.All(GetBool));
            if (_graphState == null) return false;
            Enter(_graphState.name);
            foreach (var b in _graphState.behaviours) b.OnStateEnter(this, new AnimatorStateInfo(_graphState.name, 0f, StateLength), 0);
            return true;
        }
        private float Elapsed => (Time.time - _stateStart) * speed / StateLength;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Once Elapsed reaches 1, which is 0.5 s of game time at speed 1, the state clears and
            // an empty info is returned, unlike Unity, which stays in a state until a transition
            // leaves it.
            if (_state == null || Elapsed >= 1f) { _state = null; return new AnimatorStateInfo(null, 0f, 0f); }
            return new AnimatorStateInfo(_state, Elapsed, StateLength);
        }

        /// <summary>
        /// Always an empty info, unlike Unity, which describes the state being transitioned into.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(null, 0f, 0f);
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public static class AnimatorUtility
    {
        public static void OptimizeTransformHierarchy(GameObject go, string[] exposedTransforms) { }
    }
}
