using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests {
    public class PluginTests {
        [Fact]
        public void SkinNameReadsSlayerOnceStringsLoad() {
            Game.Run(Game.Body(Game.Model(true, "meshPaladin", "meshSword")));

            var language = new Language();
            language.LoadStrings();

            Assert.Equal("Slayer", language.GetLocalizedStringByToken("SYDELIN_SKIN_PALLYDOOM_NAME"));
        }
    }
}
