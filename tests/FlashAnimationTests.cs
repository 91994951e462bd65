using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The FlashAnimationManager component, through the host's flashAnimation scene.</summary>
    public class FlashAnimationTests
    {
        static string Quads(string output, string name, int listing)
        {
            return Regex.Matches(output, "^" + name + " active .* quads (\\d+)$", RegexOptions.Multiline)[listing].Groups[1].Value;
        }

        static FlashAnimationManager Manager(string name) { return GameObject.Find(name).GetComponent<FlashAnimationManager>(); }

        static Mesh MeshOf(string name) { return GameObject.Find(name).GetComponent<MeshFilter>().sharedMesh; }

        [Fact]
        public void SceneMeshesFollowTheClipsFramesAndTheirSoundsPlay()
        {
            string output = HostRun.Run("objects; wait 0.1; objects", "flashAnimation");
            string[] parts = output.Split("[sound]", 2);

            // walker at frame 3 (body, arm of 2 sprites) plus the free hat; the own-mesh walker at frame 7 (body, hat)
            Assert.Equal("4", Quads(output, "flashAnimation", 0));
            Assert.Equal("2", Quads(output, "mc_walker_ownMesh", 0));
            // 0.1 s at 24 fps later: frame 5 adds the hat, the own-mesh walker is back at frame 1 (body, arm)
            Assert.Equal("5", Quads(output, "flashAnimation", 1));
            Assert.Equal("3", Quads(output, "mc_walker_ownMesh", 2));
            Assert.Contains("[sound] land", output);
            Assert.Contains("[sound] step", output);
            Assert.Equal(2, Regex.Matches(parts[0], "^spr_hat ", RegexOptions.Multiline).Count);   // no sound before the first listing

            // the binary form gives the same meshes
            Assert.Equal("2", Quads(output, "mc_walker_ownMesh", 1));
            Assert.Equal("5", Quads(output, "flashAnimationBinary", 1));
            Assert.Equal("3", Quads(output, "mc_walker_ownMesh", 3));
            Mesh fromXml = MeshOf("flashAnimation"), fromBinary = MeshOf("flashAnimationBinary");
            Assert.Equal(fromXml.vertices, fromBinary.vertices);
            Assert.Equal(fromXml.uv, fromBinary.uv);
            Assert.Equal(fromXml.triangles, fromBinary.triangles);
        }

        static string Describe(FlashAnimationManager.FlashAnimationSequence seq)
        {
            return string.Join(" | ", seq.frames.Select(f => f.label + ":" + string.Join(" ", f.sprites.Select(s =>
                s.instanceName + (s.subsequence != null ? "->" + s.subsequence.name : "") + "@" + s.position + "/" + s.rotation))));
        }

        [Fact]
        public void SpansFillTheFollowingFramesInZOrderAndTheBinaryFormReadsTheSame()
        {
            HostRun.Run("", "flashAnimation");
            FlashAnimationManager xml = Manager("flashAnimation"), binary = Manager("flashAnimationBinary");

            Assert.Equal(new[] { "walker", "arm" }, xml.getMovieclipNameList());
            Assert.Equal(new[] { "step", "land" }, xml.getListOfSoundEvents());
            string[] walker = xml.getSequence("walker").frames.Select(f => string.Join(" ", f.sprites.Select(s => s.instanceName))).ToArray();
            Assert.Equal(new[] { "body arm grip", "body arm", "body arm", "body arm", "body arm hat", "body arm hat", "body hat", "body hat" }, walker);
            // a span carries the same sprite, with the subsequence link and the y axis turned up
            Assert.Same(xml.getSequence("walker").frames[0].sprites[0], xml.getSequence("walker").frames[7].sprites[0]);
            Assert.Same(xml.getSequence("arm"), xml.getSequence("walker").frames[3].sprites[1].subsequence);
            Assert.Equal(new Vector2(10, -8), xml.getSequence("walker").frames[3].sprites[1].position);

            Assert.Equal(xml.sequences.Select(Describe), binary.sequences.Select(Describe));
        }

        [Fact]
        public void SubsequenceSpritesGoThroughTheirParentsMatrixIntoTheMesh()
        {
            // the matrix of a child (move 10 right) then its parent (90 degrees clockwise) takes (0,0) to (0,-10)
            float[] m = TPSpriteManager.matrixMult(TPSpriteManager.createTransformMatrix(new Vector2(10, 0), 0, Vector2.one),
                TPSpriteManager.createTransformMatrix(Vector2.zero, 90, Vector2.one));
            Assert.Equal(0, m[4], 4);
            Assert.Equal(-10, m[5], 4);

            Mesh own = null;
            HostRun.Play(new[] { "flashAnimation" }, (Action)(() => own = MeshOf("mc_walker_ownMesh")));
            Assert.Null(MeshOf("mc_walker_ownMesh"));   // the end of input quits, and the quit frees the clips' meshes
            Mesh mesh = MeshOf("flashAnimation");
            // quads in queue order: body, upper arm, hand (the arm at (10,8) turned 90 degrees, the hand 24 px down it), the free hat at (-40,40)
            Vector3[] hand = mesh.vertices.Skip(8).Take(4).ToArray();
            Assert.Equal(new[] { -14f, -14f, -22f, -22f }, hand.Select(v => (float)System.Math.Round(v.x, 3)));
            Assert.Equal(new[] { -8f, -16f, -16f, -8f }, hand.Select(v => (float)System.Math.Round(v.y, 3)));
            Assert.Equal(new Vector2(0.625f, 1), mesh.uv[8]);
            Assert.Equal(new Vector2(0.75f, 0.875f), mesh.uv[10]);
            Assert.Equal(new Vector3(-40, 40, 0), mesh.vertices[12]);
            Assert.Equal(new Vector3(-16, 24, 0), mesh.vertices[14]);

            // the own-mesh walker at frame 7: body and the half-transparent hat in its own space
            Assert.Equal(new Vector3(4, 16, 0), own.vertices[4]);
            Assert.Equal(0.5f, own.colors[4].a);
        }

        [Fact]
        public void AMeshThatShrinksIsReusedWithItsSpareQuadsCollapsed()
        {
            Mesh mesh = null;
            int allocated = 0;
            HostRun.Play(new[] { "flashAnimation" }, "wait 0.1", (Action)(() =>
            {
                mesh = MeshOf("flashAnimation");
                Assert.Equal(5 * 6, mesh.triangles.Length);
                allocated = mesh.vertices.Length;
            }), "wait 0.1", (Action)(() => Assert.Same(mesh, MeshOf("flashAnimation"))));   // the walker passes to frame 7: body and hat, plus the free hat

            Assert.Equal(3 * 6, mesh.triangles.Length);
            Assert.Equal(allocated, mesh.vertices.Length);
            Assert.All(mesh.vertices.Skip(3 * 4), v => Assert.Equal(Vector3.zero, v));
        }

        [Fact]
        public void ANestedClipFreedFromTheRotationLockTurnsByItsOwnAngleAndAClipWithNoSequenceIsSkipped()
        {
            float[] handDistances = null;
            HostRun.Play(new[] { "flashAnimation" }, (Action)(() =>
            {
                FlashAnimationManager manager = Manager("flashAnimation");
                FlashMovieClip walker = manager.movieClips[0];
                walker.playing = false;
                // the arm as a scene-tree child of a turned walker, at the frames' own angle (90 clockwise)
                FlashMovieClip arm = manager.createMovieClip("arm");
                arm.instanceName = "arm";
                arm.lockRotation = false;
                arm.transform.parent = walker.transform;
                arm.enabled = false;
                arm.enabled = true;
                walker.transform.localRotation = Quaternion.Euler(0, 0, 30);
                arm.transform.localRotation = Quaternion.Euler(0, 0, -90);
                manager.createMovieClip("nosuch");
            }), "wait 0.1", (Action)(() =>
            {
                Mesh mesh = MeshOf("flashAnimation");
                Assert.Equal(4 * 6, mesh.triangles.Length);   // body, upper arm, hand and the free hat: drawing goes on
                handDistances = mesh.vertices.Skip(8).Take(4).Select(v => (float)System.Math.Round(v.magnitude, 2)).ToArray();
            }));
            // the hand lies where the frames put it in the walker, only turned with the walker
            Assert.Equal(new[] { new Vector2(-14, -8), new Vector2(-14, -16), new Vector2(-22, -16), new Vector2(-22, -8) }
                .Select(v => (float)System.Math.Round(v.magnitude, 2)), handDistances);
        }

        [Fact]
        public void AnimationDataReadsTheSameWhereTheDecimalSeparatorIsAComma()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { HostRun.Run("", "flashAnimation"); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            Assert.Equal(0.5f, Manager("flashAnimation").getSequence("walker").frames[4].sprites.Single(s => s.instanceName == "hat").alpha);
        }
    }
}
