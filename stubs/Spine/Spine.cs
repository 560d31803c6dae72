// Stand-in for the Spine runtime (spine-csharp): animation data and an animation state that records what is set and reports completion.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public readonly string name;
        public float duration;
        public Animation(string name, float duration) { this.name = name; this.duration = duration; }
        public string Name { get { return name; } }
        public float Duration { get { return duration; } }
    }

    // The skeleton art is not shipped: an animation that the data does not list is taken to last DefaultDuration seconds.
    public class SkeletonData
    {
        public const float DefaultDuration = 1f;
        public readonly List<Animation> animations = new List<Animation>();
        /// <summary>
        /// For a name not in the list this adds and returns a new entry, where spine-csharp returns
        /// null; so AnimationState.SetAnimation throws only for a null or empty name.
        /// </summary>
        public Animation FindAnimation(string animationName)
        {
            if (string.IsNullOrEmpty(animationName)) return null;
            foreach (Animation a in animations) if (a.name == animationName) return a;
            Animation made = new Animation(animationName, DefaultDuration);
            animations.Add(made);
            return made;
        }
    }

    public class AnimationStateData
    {
        public readonly SkeletonData skeletonData;
        public AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData; }
        public SkeletonData SkeletonData { get { return skeletonData; } }
    }

    public class Skin
    {
        public readonly string Name;
        public Skin(string name) { Name = name; }
    }

    public class Skeleton
    {
        public readonly SkeletonData Data;
        public Skeleton(SkeletonData data) { Data = data; }
        public Skin Skin { get; private set; }
        /// <summary>
        /// Any name is accepted and wrapped in a new Skin, where spine-csharp looks the skin up in
        /// the skeleton data and throws ArgumentException when it is not found.
        /// </summary>
        public void SetSkin(string skinName) { Skin = new Skin(skinName); }
        // No bones or slots are held, so the setup pose is the only pose there is.
        public void SetToSetupPose() { }
    }

    public class TrackEntry
    {
        public readonly int TrackIndex;
        public readonly Animation Animation;
        public bool Loop;
        public float Time, timeScale = 1f;
        internal int loopsReported;
        public TrackEntry(int trackIndex, Animation animation, bool loop) { TrackIndex = trackIndex; Animation = animation; Loop = loop; }
        public float EndTime { get { return Animation.duration; } }
        public bool IsComplete { get { return Time >= EndTime; } }
        public event AnimationState.TrackEntryDelegate Complete;
        internal void OnComplete() { if (Complete != null) Complete(this); }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Start, End, Complete;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        public AnimationState(AnimationStateData data) { Data = data; }
        public AnimationStateData Data { get; private set; }
        public float TimeScale = 1f;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation a = Data.skeletonData.FindAnimation(animationName);
            if (a == null) throw new System.ArgumentException("Animation not found: " + animationName, "animationName");
            return SetAnimation(trackIndex, a, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            ClearTrack(trackIndex);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            TrackEntry e = new TrackEntry(trackIndex, animation, loop);
            tracks[trackIndex] = e;
            if (Start != null) Start(e);
            return e;
        }

        public TrackEntry GetCurrent(int trackIndex) { return trackIndex < tracks.Count ? tracks[trackIndex] : null; }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry e = GetCurrent(trackIndex);
            if (e == null) return;
            tracks[trackIndex] = null;
            if (End != null) End(e);
        }

        public void ClearTracks() { for (int i = 0; i < tracks.Count; i++) ClearTrack(i); }

        // Advances every track; Complete fires when a track reaches its end, once per loop for a looping one.
        public void Update(float delta)
        {
            delta *= TimeScale;
            foreach (TrackEntry e in tracks.ToArray())
            {
                if (e == null) continue;
                e.Time += delta * e.timeScale;
                int reached = e.EndTime <= 0 ? 1 : (int)(e.Time / e.EndTime);
                if (!e.Loop) reached = System.Math.Min(reached, 1);
                while (e.loopsReported < reached)
                {
                    e.loopsReported++;
                    e.OnComplete();
                    if (Complete != null) Complete(e);
                }
            }
        }
    }
}
