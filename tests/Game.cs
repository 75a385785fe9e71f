using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Doom_Paladin;
using RoR2;
using UnityEngine;
using Xunit;

// The plugin's state and the catalog are static, and the warnings are read from the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    // Plays the game and the loader around the plugin, as the example does.
    internal static class Game {
        public static GameObject Model(bool characterModel, params string[] rendererNames) {
            var model = new GameObject("mdlRobPaladin");
            model.AddComponent<ModelSkinController>().skins = new[] {
                ScriptableObject.CreateInstance<SkinDef>(), ScriptableObject.CreateInstance<SkinDef>()
            };
            if(characterModel) {
                model.AddComponent<CharacterModel>().baseRendererInfos = rendererNames
                    .Select(name => new CharacterModel.RendererInfo { renderer = new GameObject(name).AddComponent<Renderer>() })
                    .ToArray();
            }
            return model;
        }

        public static GameObject Body(GameObject model) {
            var body = new GameObject("RobPaladinBody");
            body.AddComponent<ModelLocator>().modelTransform = model?.transform;
            return body;
        }

        // Starts the plugin as the loader does, then loads the game's content; returns what was logged.
        public static string Run(GameObject body) {
            var console = new StringWriter();
            Console.SetOut(console);
            BodyCatalog.availability = new ResourceAvailability();
            var plugin = new GameObject("BepInEx_Manager").AddComponent<Doom_PaladinPlugin>();
            typeof(Doom_PaladinPlugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            BodyCatalog.SetBodyPrefabs(new[] { body });
            return console.ToString();
        }
    }
}
