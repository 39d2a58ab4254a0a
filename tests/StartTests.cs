using System.Windows.Forms;
using GTA;
using Xunit;

namespace Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void BothScriptsAreCreatedAndTick()
        {
            Assert.Contains("KidnappedMod V3.10 Loaded", Seen());
            Ped cop = PedAt(PedType.Cop, 1f);
            Assert.Contains("[help] Press E to cuff person", Seen());
            Press(Keys.E);
            Assert.True(cop.IsCuffed);
            Assert.Contains("[help] Press B to search for police devices", Seen());
        }
    }
}
