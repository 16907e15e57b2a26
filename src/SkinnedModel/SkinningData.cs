using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    //one bone's transform, relative to its parent, from the given time on
    public class Keyframe
    {
        public int bone;
        public TimeSpan time;
        public Matrix transform;

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            this.bone = bone;
            this.time = time;
            this.transform = transform;
        }
    }

    //keyframes in time order, looping after duration
    public class AnimationClip
    {
        public TimeSpan duration;
        public List<Keyframe> keyframes;

        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            this.duration = duration;
            this.keyframes = keyframes;
        }
    }

    //what a skinned model carries in its Tag: its clips and its skeleton
    public class SkinningData
    {
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
        /// <summary>
        /// Each bone's transform relative to its parent at rest.
        /// </summary>
        public List<Matrix> bindPose;
        /// <summary>
        /// The inverse of each bone's rest transform in model space.
        /// </summary>
        public List<Matrix> inverseBindPose;
        /// <summary>
        /// Each bone's parent, -1 for the root; a parent comes before its children.
        /// </summary>
        public List<int> skeletonHierarchy;

        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            this.bindPose = bindPose;
            this.inverseBindPose = inverseBindPose;
            this.skeletonHierarchy = skeletonHierarchy;
        }
    }

    //reads SkinningData from a model's content: the bone count, then each bone's parent, bind pose
    //and inverse bind pose; the clip count, then each clip's name, seconds and keyframe count, and
    //each keyframe's bone, seconds and transform
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> hierarchy = new List<int>();
            int bones = input.ReadInt32();
            for (int i = 0; i < bones; i++)
            {
                hierarchy.Add(input.ReadInt32());
                bindPose.Add(input.ReadMatrix());
                inverseBindPose.Add(input.ReadMatrix());
            }

            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                TimeSpan duration = TimeSpan.FromSeconds(input.ReadSingle());
                List<Keyframe> keyframes = new List<Keyframe>();
                int keyframeCount = input.ReadInt32();
                for (int k = 0; k < keyframeCount; k++)
                {
                    int bone = input.ReadInt32();
                    TimeSpan time = TimeSpan.FromSeconds(input.ReadSingle());
                    keyframes.Add(new Keyframe(bone, time, input.ReadMatrix()));
                }
                clips[name] = new AnimationClip(duration, keyframes);
            }
            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy);
        }
    }
}
