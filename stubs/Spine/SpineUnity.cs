// Stand-in for the Spine Unity runtime (spine-unity): skeleton components that keep their animation state and advance it each frame.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        SkeletonData data;
        AnimationStateData stateData;
        /// <summary>
        /// quiet is ignored and an empty SkeletonData is made, where spine-unity parses the asset's
        /// skeleton file and gives null without one.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet) { if (data == null) data = new SkeletonData(); return data; }
        public AnimationStateData GetAnimationStateData() { if (stateData == null) stateData = new AnimationStateData(GetSkeletonData(true)); return stateData; }
    }

    // The state is built on first use (Unity builds it in Awake, before the scene's fields would be filled here).
    internal sealed class SkeletonCore
    {
        public Skeleton skeleton;
        public AnimationState state;
        public void Build(ref SkeletonDataAsset asset, string skin)
        {
            // A null asset is replaced by a new empty one, where spine-unity's components stay
            // uninitialized instead.
            if (asset == null) asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeleton = new Skeleton(asset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(skin) && skin != "default") skeleton.SetSkin(skin);
            state = new AnimationState(asset.GetAnimationStateData());
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public string startingAnimation = "";
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        readonly SkeletonCore core = new SkeletonCore();

        public AnimationState AnimationState { get { Initialize(false); return core.state; } }
        public Skeleton Skeleton { get { Initialize(false); return core.skeleton; } }

        public void Initialize(bool overwrite)
        {
            if (core.state != null && !overwrite) return;
            core.Build(ref skeletonDataAsset, initialSkinName);
            if (!string.IsNullOrEmpty(startingAnimation)) core.state.SetAnimation(0, startingAnimation, startingLoop);
        }

        void Update()
        {
            if (freeze) return;
            AnimationState.Update(Time.deltaTime * timeScale);
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public bool loop;
        public float timeScale = 1f;
        [SerializeField] string _animationName = "";
        readonly SkeletonCore core = new SkeletonCore();

        public AnimationState state { get { Initialize(false); return core.state; } }
        public AnimationState AnimationState { get { return state; } }
        public Skeleton Skeleton { get { Initialize(false); return core.skeleton; } }

        public string AnimationName
        {
            get { TrackEntry e = state.GetCurrent(0); return e == null ? null : e.Animation.Name; }
            set
            {
                // Setting the same name again returns here even when loop has changed; spine-unity
                // restarts the animation if the current entry's loop flag differs.
                if (_animationName == value && state.GetCurrent(0) != null) return;
                _animationName = value;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        public void Initialize(bool overwrite)
        {
            if (core.state != null && !overwrite) return;
            core.Build(ref skeletonDataAsset, initialSkinName);
            if (!string.IsNullOrEmpty(_animationName)) core.state.SetAnimation(0, _animationName, loop);
        }

        public void Reset() { Initialize(true); }

        void Update() { state.Update(Time.deltaTime * timeScale); }
    }
}
