// The game's scenes as the code implies them: the boot scene and the nine levels, each level
// with its Main Camera (music and the uniSWF overlay that owns the stage) and its LevelController, whose
// prefab fields point at one template GameObject per screen component.
using System;
using System.Reflection;
using pumpkin.display;
using UnityEngine;

namespace Host
{
    static class Scenes
    {
        [Scene(GameHost.BootScene)]
        static void Boot()
        {
            // The boot object's prefab fields hold no screens: IntroScreen's clone of mainMenu is an empty object,
            // as nothing in the boot scene runs a screen before lvl_mainMenu loads.
            Main main = new GameObject("Main").AddComponent<Main>();
            main.mainMenu = Engine.Prefab("mainMenu");
            new GameObject("IntroScreen").AddComponent<IntroScreen>();
        }

        [Scene("lvl_mainMenu"), Scene("lvl_buildTrain"), Scene("lvl_loadCargo"), Scene("lvl_tipper"), Scene("lvl_passengers"),
         Scene("lvl_buildBridge"), Scene("lvl_obstacle"), Scene("lvl_topDown"), Scene("lvl_endStation")]
        static void Level()
        {
            GameObject camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            for (int i = 1; i <= 3; i++)
            {
                AudioSource music = camera.AddComponent<AudioSource>();
                music.clip = new AudioClip { name = "music" + i };
                music.loop = true;
            }
            camera.GetComponent<AudioSource>().Play();
            camera.AddComponent<MovieClipOverlayCameraBehaviour>();

            GameObject controller = new GameObject("LevelController");
            controller.AddComponent<AudioSource>();
            FillPrefabs(controller.AddComponent<LevelController>());
        }

        /// <summary>Points each GameObject field (mainMenu, buildTrain, ...) at a template holding that screen's component.</summary>
        static void FillPrefabs(MonoBehaviour owner)
        {
            foreach (FieldInfo f in owner.GetType().GetFields())
            {
                if (f.FieldType != typeof(GameObject)) continue;
                string name = ComponentFor(f.Name);
                Type component = typeof(Main).Assembly.GetType(name) ?? typeof(crossPromotionController).Assembly.GetType(name);
                if (component != null) f.SetValue(owner, Template(f.Name, component));
            }
        }

        static string ComponentFor(string field)
        {
            switch (field)
            {
                case "obstacles": return "Obstacle";
                case "crossPromotion": return "crossPromotionController";
                default: return char.ToUpper(field[0]) + field.Substring(1);
            }
        }

        /// <summary>A prefab: outside the scene, with an AudioSource and every public AudioClip field filled.</summary>
        static GameObject Template(string name, Type component)
        {
            GameObject go = Engine.Prefab(name);
            go.AddComponent<AudioSource>();
            Component c = go.AddComponent(component);
            foreach (FieldInfo f in component.GetFields())
                if (f.FieldType == typeof(AudioClip)) f.SetValue(c, new AudioClip { name = f.Name });
            return go;
        }
    }
}
