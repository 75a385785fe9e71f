/*
 * Runs the plugin on a model with two skins and both named renderers, then checks the skin that is
 * added and the string for its name token. The asset paths asserted here are the names that the
 * stub bundle and Addressables give each object.
 */
using System.Linq;
using RoR2;
using Xunit;

namespace Tests {
    public class PluginTests {
        [Fact]
        public void SkinNameReadsSlayerOnceStringsLoad() {
            Game.Run(Game.Body(Game.Model(true, "meshPaladin", "meshSword")));

            var language = new Language();
            language.LoadStrings();

            // Slayer can only come from a detour on LoadStrings, since the stub's own LoadStrings
            // just empties the table.
            Assert.Equal("Slayer", language.GetLocalizedStringByToken("SYDELIN_SKIN_PALLYDOOM_NAME"));
        }

        [Fact]
        public void BodyGetsPallyDoomSkinLast() {
            var model = Game.Model(true, "meshPaladin", "meshSword");
            var body = Game.Body(model);
            var log = Game.Run(body);

            var skins = model.GetComponent<ModelSkinController>().skins;
            var skin = skins.Last();
            Assert.Equal("", log);
            // Three is the model's two skins plus the added one, which has to come last.
            Assert.Equal(3, skins.Length);
            Assert.Equal("PallyDoom", skin.name);
            Assert.Equal("SYDELIN_SKIN_PALLYDOOM_NAME", skin.nameToken);
            Assert.Same(model, skin.rootObject);
            Assert.NotNull(skin.icon);
            Assert.Equal(new[] {
                "meshPaladin Assets/Skins/Modded/Paladin/ProviDoom/PallyDoombodyMat.mat RoR2/Base/Shaders/HGStandard.shader",
                "meshSword Assets/Skins/Modded/Paladin/ProviDoom/PallyDoomSwordmat.mat RoR2/Base/Shaders/HGStandard.shader"
            }, skin.rendererInfos.Select(info => $"{info.renderer.name} {info.defaultMaterial.name} {info.defaultMaterial.shader.name}"));
            Assert.Equal(new[] {
                @"meshPaladin Assets\SkinMods\Doom_Paladin\Meshes\Slayer_mesh.mesh",
                @"meshSword Assets\SkinMods\Doom_Paladin\Meshes\Slayer_Sword.mesh"
            }, skin.meshReplacements.Select(replacement => $"{replacement.renderer.name} {replacement.mesh.name}"));
            // The callback runs after the catalog has read the controller's array, so this holds
            // only if the catalog entry ends up as that same three-skin array.
            Assert.Same(skins, BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)]);
        }
    }
}
