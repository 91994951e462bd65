// The scene of the FlashAnimationManager component, as its code implies it: a manager (mesh, material with the atlas
// texture, sound event handler playing "step" and "land") that creates two clips of the sample's "walker" (one with
// its own mesh) and a free "hat" sprite; and a second manager with the same objects reading the binary form of the
// same animation (made here from the XML, as the exporter would; it has no sound handler).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class FlashAnimationScene
    {
        static string Data(string file) { return Path.Combine(AppContext.BaseDirectory, "data", "flashAnimation", file); }
        static TextAsset Asset(string file) { return new TextAsset(File.ReadAllBytes(Data(file))) { name = Path.GetFileNameWithoutExtension(file) }; }

        [Scene("flashAnimation")]
        static void Build()
        {
            FlashAnimationManager xml = Manager("flashAnimation", Vector3.zero, true);
            xml.animationxml = Asset("sample_anim.xml");
            xml.gameObject.SetActive(true);
            Populate(xml);

            FlashAnimationManager binary = Manager("flashAnimationBinary", new Vector3(0, -200, 0), false);
            binary.animationxml = Asset("sample_anim.xml");
            binary.ReadXMLAnimation(false);
            binary.animationcomp = new TextAsset(BinaryForm(binary.sequences)) { name = "sample_anim_binary" };
            binary.animationxml = null;
            binary.gameObject.SetActive(true);
            Populate(binary);
        }

        /// <summary>The manager's object, inactive so that its fields are set before OnEnable reads them.</summary>
        static FlashAnimationManager Manager(string name, Vector3 position, bool sound)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<MeshFilter>();
            Material material = new Material { name = "sample" };
            material.mainTexture = new Texture2D(64, 64) { name = "sampletexture" };
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            if (sound)
            {
                go.AddComponent<AudioSource>();
                go.AddComponent<FlashSoundEventHandler>().sounds = new[] { new AudioClip { name = "step" }, new AudioClip { name = "land" } };
            }
            FlashAnimationManager manager = go.AddComponent<FlashAnimationManager>();
            manager.atlasData = Asset("sample_atlas.xml");
            return manager;
        }

        /// <summary>What the manager creates at run time: two walkers (the second with its own mesh) and a hat.</summary>
        static void Populate(FlashAnimationManager manager)
        {
            FlashMovieClip walker = manager.createMovieClip("walker");
            walker.transform.localPosition = Vector3.zero;
            walker.curFrame = 2;
            FlashMovieClip own = manager.createMovieClip("walker");
            own.name = "mc_walker_ownMesh";
            own.meshGeneration = FlashMovieClip.eMeshGenerationType.ownMesh;
            own.transform.localPosition = new Vector3(100, 0, 0);
            own.curFrame = 6;
            FlashSprite hat = manager.createSprite("hat");
            hat.transform.localPosition = new Vector3(-40, 40, 0);
        }

        /// <summary>The binary form of parsed sequences (frames as listed, spans not spread), as ReadCompressedAnimation reads it.</summary>
        public static byte[] BinaryForm(List<FlashAnimationManager.FlashAnimationSequence> sequences)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(2);
            w.Write(sequences.Count);
            foreach (FlashAnimationManager.FlashAnimationSequence seq in sequences)
            {
                w.Write(seq.name);
                w.Write(seq.frames.Length);
                foreach (FlashAnimationManager.FlashAnimationFrame frame in seq.frames)
                {
                    w.Write(frame.label ?? "");
                    w.Write(frame.flashframenum);
                    w.Write(frame.sprites.Length);
                    foreach (TPSpriteManager.TPSprite s in frame.sprites)
                    {
                        w.Write((int)s.spriteType);
                        w.Write(s.infoName ?? "");
                        w.Write(s.instanceName ?? "");
                        w.Write(s.position.x); w.Write(s.position.y);
                        w.Write(s.rotation);
                        w.Write(s.scale.x); w.Write(s.scale.y);
                        w.Write(s.skew.x); w.Write(s.skew.y);
                        w.Write(s.z);
                        w.Write(s.framespan);
                        w.Write(s.alpha);
                    }
                }
            }
            w.Flush();
            return stream.ToArray();
        }
    }
}
