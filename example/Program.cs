// The start: plays the game and the BepInEx loader around the plugin, on the stand-ins in stubs/.
using System;
using System.Linq;
using System.Reflection;
using Doom_Paladin;
using RoR2;
using UnityEngine;

// The game: a RobPaladinBody whose model has its own skins and the renderers meshPaladin and meshSword.
var model = new GameObject("mdlRobPaladin");
model.AddComponent<ModelSkinController>().skins = new[] { Skin("Default"), Skin("Mastery") };
model.AddComponent<CharacterModel>().baseRendererInfos = new[] { "meshPaladin", "meshSword" }
    .Select(name => new CharacterModel.RendererInfo { renderer = new GameObject(name).AddComponent<Renderer>() })
    .ToArray();
var body = new GameObject("RobPaladinBody");
body.AddComponent<ModelLocator>().modelTransform = model.transform;

// The loader: adds the plugin to a GameObject, then Unity calls its private Start.
var plugin = new GameObject("BepInEx_Manager").AddComponent<Doom_PaladinPlugin>();
typeof(Doom_PaladinPlugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

// The game's content load, then its language load.
BodyCatalog.SetBodyPrefabs(new[] { body });
var language = new Language();
language.LoadStrings();

var skins = BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)];
foreach(var skin in skins) {
    Console.WriteLine($"Skin {skin.name}: {language.GetLocalizedStringByToken(skin.nameToken)}");
}
var newSkin = skins.Last();
foreach(var info in newSkin.rendererInfos) {
    var mesh = newSkin.meshReplacements.First(replacement => replacement.renderer == info.renderer).mesh;
    Console.WriteLine($"  {info.renderer.name}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}, mesh {mesh.name}");
}

static SkinDef Skin(string name) {
    var skin = ScriptableObject.CreateInstance<SkinDef>();
    skin.name = name;
    skin.nameToken = $"PALADIN_SKIN_{name.ToUpperInvariant()}_NAME";
    return skin;
}
