using Bradaza.Physics2;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Spring-bone physics: a JointChain over a chain of bones (nodes and springs as the
    // editor binds and saves them) makes the bones follow a moved parent with a lag over frames,
    // and gravity pulls them below their rest pose.
    [Collection("Unity engine")]
    public class SpringBoneTests
    {
        [Fact]
        public void JointChain_BonesFollowAMovedParent_OverFrames()
        {
            try
            {
                var parent = new GameObject("hair root");
                var go = new GameObject("chain");
                go.SetActive(false);
                go.transform.SetParent(parent.transform, false);
                var chain = go.AddComponent<JointChain>();
                Transform up = parent.transform;
                for (int i = 0; i < 3; i++)
                {
                    var bone = new GameObject("bone" + i).transform;
                    bone.SetParent(up, false);
                    bone.localPosition = new Vector3(0, -0.1f, 0);
                    chain.nodes.Add(new Node { index = i, indexParent = i - 1, mass = 0.1f, positionPrev = bone.position, positionCur = bone.position });
                    chain.nodeTransforms.Add(bone);
                    if (i > 0) chain.linksSpring.Add(new SpringLink { start = i - 1, end = i, distanceRest = 0.1f, distanceMin = -1, distanceMax = -1 });
                    up = bone;
                }
                Transform tip = up;
                chain.root = chain.nodeTransforms[0];
                chain.ancestorTransform = parent.transform;
                go.SetActive(true);
                Engine.RunFrames(2);
                Assert.Equal(0f, tip.position.x, 2);

                parent.transform.position = new Vector3(1f, 0, 0);
                Engine.RunFrames(1);
                // The bones lag behind their parent: the further down the chain, the further behind.
                float middle = chain.nodeTransforms[1].position.x;
                Assert.InRange(middle, 0.01f, 0.99f);
                Assert.True(tip.position.x < middle);
                Engine.RunFrames(60);
                Assert.Equal(1f, tip.position.x, 1);
                Assert.True(tip.position.y < -0.35f, "gravity has no effect: " + tip.position.y);
            }
            finally
            {
                Engine.Reset();
            }
        }
    }
}
