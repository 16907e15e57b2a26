/*
 * Builds a two-bone skeleton by hand, plays a one-second clip through AnimationPlayer, and checks
 * the world and skin transforms after two updates, comparing each point by Near within a distance
 * of 1e-4.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class AnimationTests
    {
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.InRange((expected - actual).Length(), 0, 1e-4f);
        }

        [Fact]
        public void PlayerPosesTheChildThroughItsParentLoopsAndSkinsFromTheInverseBindPose()
        {
            // the root turns a quarter turn about Z half way through a one-second clip; the child sits one up
            List<Keyframe> keyframes = new List<Keyframe>
            {
                new Keyframe(0, TimeSpan.Zero, Matrix.Identity),
                new Keyframe(1, TimeSpan.Zero, Matrix.CreateTranslation(0, 1, 0)),
                new Keyframe(0, TimeSpan.FromSeconds(0.5), Matrix.CreateRotationZ(MathHelper.PiOver2))
            };
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            clips["turn"] = new AnimationClip(TimeSpan.FromSeconds(1), keyframes);
            SkinningData data = new SkinningData(clips, new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, 1, 0) },
                new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, -1, 0) }, new List<int> { -1, 0 });
            AnimationPlayer player = new AnimationPlayer(data);
            player.StartClip(clips["turn"]);
            Matrix root = Matrix.CreateTranslation(5, 0, 0);

            // At 0.5 s bone 0 has made its quarter turn, so the child's origin goes to (0,1,0),
            // turns to (-1,0,0) and shifts by the root's 5 to (4,0,0); the skin matrix first
            // undoes the bind offset, taking (0,1,0) to the origin, so that point lands there too.
            player.Update(TimeSpan.FromSeconds(0.5), true, root);
            Near(new Vector3(4, 0, 0), player.GetWorldTransforms()[1].Translation);
            Near(new Vector3(4, 0, 0), Vector3.Transform(new Vector3(0, 1, 0), player.GetSkinTransforms()[1]));

            // The expected values need this 0.75 s added to the 0.5 s already played: 1.25 s
            // passes the clip's end, the clip loops to before the 0.5 s key, and bone 0 is back in
            // its identity pose.
            player.Update(TimeSpan.FromSeconds(0.75), true, root);
            Near(new Vector3(5, 1, 0), player.GetWorldTransforms()[1].Translation);
            Near(new Vector3(5, 0, 0), player.GetWorldTransforms()[0].Translation);
        }
    }
}
