/*
 * StartClip must come before Update, which reads currentClip. Each Update moves the clip time,
 * applies every keyframe reached into boneTransforms, then walks the bones in index order to build
 * the world and skin matrices. The getters return the player's own arrays, which each Update
 * refills.
 */
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    //plays a clip on a skeleton: poses each bone from its keyframes, then finds its world transform
    //through its parents and its skin transform from the inverse bind pose
    public class AnimationPlayer
    {
        SkinningData skinningData;
        AnimationClip currentClip;
        TimeSpan currentTime;
        int nextKeyframe;

        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;

        public AnimationPlayer(SkinningData data)
        {
            skinningData = data;
            int bones = data.bindPose.Count;
            boneTransforms = new Matrix[bones];
            worldTransforms = new Matrix[bones];
            skinTransforms = new Matrix[bones];
        }

        public void StartClip(AnimationClip clip)
        {
            currentClip = clip;
            currentTime = TimeSpan.Zero;
            nextKeyframe = 0;
            skinningData.bindPose.CopyTo(boneTransforms);
        }

        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (relativeToCurrentTime)
            {
                time += currentTime;
            }
            // A zero duration would make the wrap loop below run forever, so such a clip is not
            // wrapped.
            if (currentClip.duration > TimeSpan.Zero)
            {
                // Example: with a 2 s clip, a time of 5.5 s becomes 1.5 s.
                while (time >= currentClip.duration)
                {
                    time -= currentClip.duration;
                }
            }
            // Keyframes are only ever applied forward, so going back in time restarts from the
            // bind pose and replays them from the first.
            if (time < currentTime)
            {
                nextKeyframe = 0;
                skinningData.bindPose.CopyTo(boneTransforms);
            }
            currentTime = time;

            // Keyframes must be in time order. No blending is done: the latest keyframe at or
            // before currentTime sets each bone's whole local transform.
            while (nextKeyframe < currentClip.keyframes.Count && currentClip.keyframes[nextKeyframe].time <= currentTime)
            {
                Keyframe keyframe = currentClip.keyframes[nextKeyframe];
                boneTransforms[keyframe.bone] = keyframe.transform;
                nextKeyframe++;
            }

            for (int bone = 0; bone < boneTransforms.Length; bone++)
            {
                int parent = skinningData.skeletonHierarchy[bone];
                // Local times parent, in XNA's row-vector order. A parent has a lower index, so
                // its world matrix is already this frame's.
                worldTransforms[bone] = boneTransforms[bone] * (parent < 0 ? rootTransform : worldTransforms[parent]);
                // The inverse bind pose first takes a vertex from model space into the bone's rest
                // space.
                skinTransforms[bone] = skinningData.inverseBindPose[bone] * worldTransforms[bone];
            }
        }

        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
