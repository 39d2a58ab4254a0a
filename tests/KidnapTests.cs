using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Kidnap;
using kidnap;
using Xunit;

namespace Tests
{
    public class KidnapTests : GameTest
    {
        [Fact]
        public void LoadTakesTheKeysFromTheIniAndStaysInertWithoutIt()
        {
            // The real ini is edited in place, and the finally block writes the saved text back
            // even when an assertion fails, so later tests still load the E key.
            const string ini = "scripts/kidnap.ini";
            string saved = File.ReadAllText(ini);
            try
            {
                File.WriteAllText(ini, saved.Replace("CuffKey=E", "CuffKey=J"));
                // Start has to run again after the edit, because keys are read only when the
                // scripts start.
                Start();
                Assert.Contains("CuffKey: J", Seen());
                Ped ped = PedAt(PedType.CivMale, 1f);
                Press(Keys.E);
                Assert.False(ped.IsCuffed);
                Press(Keys.J);
                Assert.True(ped.IsCuffed);

                File.Delete(ini);
                // Clears the earlier output so the DoesNotContain checks below see only what this
                // second start showed.
                Seen();
                Start();
                ped = PedAt(PedType.CivMale, 1f);
                // Without the ini, F2, E and G are all ignored: no menu, no help and no cuff.
                Press(Keys.F2, Keys.E, Keys.G);
                string seen = Seen();
                Assert.Contains("INI FILE IS NOT FOUND", seen);
                Assert.DoesNotContain("Loaded", seen);
                Assert.DoesNotContain("[menu]", seen);
                Assert.DoesNotContain("[help]", seen);
                Assert.False(ped.IsCuffed);
            }
            finally
            {
                File.WriteAllText(ini, saved);
            }
        }

        [Fact]
        public void MenuOpensAndClosesAndEnableModSwitchesCuffingOffAndOn()
        {
            Ped ped = PedAt(PedType.CivMale, 1f);
            Press(Keys.F2);
            Assert.Contains("> [x] Enable Mod", Seen());
            // F2 closes the open menu, and the Down that follows draws nothing.
            Press(Keys.F2, Keys.Down);
            Assert.DoesNotContain("[menu]", Seen());

            // Enter toggles the selected first item, Enable Mod, to off, so E no longer cuffs and
            // no help is shown.
            Press(Keys.F2, Keys.Enter, Keys.E);
            string seen = Seen();
            Assert.Contains("> [ ] Enable Mod", seen);
            Assert.DoesNotContain("[help]", seen);
            Assert.False(ped.IsCuffed);

            // The menu is still open, so a second Enter turns the mod back on and the cuff help
            // returns.
            Press(Keys.Enter);
            Assert.Contains("[help] Press E to cuff person", Seen());
            Press(Keys.E);
            Assert.True(ped.IsCuffed);
        }

        [Fact]
        public void ResetScriptDropsTheCaptiveItsBlipAndTheSack()
        {
            Ped ped = Cuffed(PedType.CivMale);
            Press(Keys.H);
            Prop sack = World.Entities.OfType<Prop>().Single();
            Car(3f);
            // Builds the fullest capture before the reset: cuffed, sacked, carried and in the
            // trunk.
            Press(Keys.G, Keys.K);
            // Down then Enter picks the menu's second item, which restarts the script.
            Press(Keys.F2, Keys.Down, Keys.Enter);
            Assert.Contains("Script Restarted!", Seen());
            Assert.Null(KidnappingMod.targetNpc);
            Assert.Null(ped.AttachedBlip);
            Assert.Null(ped.AttachedTo);
            Assert.False(sack.Exists());

            // Cuffing and carrying a new ped afterwards shows that the reset left no stale capture
            // behind.
            Ped next = PedAt(PedType.CivMale, 0.5f);
            Press(Keys.E);
            Assert.True(next.IsCuffed);
            Assert.Same(next, KidnappingMod.targetNpc);
            Press(Keys.G);
            Assert.Same(Player, next.AttachedTo);
        }

        [Fact]
        public void CuffTakesTheNearestHumanWithinTwoMetresButNoDealUnit()
        {
            // At 2.5 m the ped is past the two-metre limit.
            Ped far = PedAt(PedType.CivMale, 2.5f);
            Press(Keys.E);
            Assert.False(far.IsCuffed);
            var unit = new Ped(PedType.Swat, Player.Position + new Vector3(1f, 0f, 0f));
            // The Swat ped stands at 1 m, but a ped listed in PoliceDealScript.cops is skipped
            // even inside range.
            PoliceDealScript.cops.Add(unit);
            Press(Keys.E);
            Assert.DoesNotContain("[help]", Seen());
            Assert.False(unit.IsCuffed);

            unit.Delete();
            Ped ped = PedAt(PedType.CivMale, 1.5f);
            ped.Weapons.Give(WeaponHash.AssaultRifle, 10, true, true);
            Assert.Contains("[help] Press E to cuff person (nearest)", Seen());
            Press(Keys.E);
            Assert.True(ped.IsCuffed);
            // The captive stays unarmed, so the earlier Give has no effect after cuffing.
            ped.Weapons.Select(WeaponHash.AssaultRifle);
            Assert.Equal(WeaponHash.Unarmed, ped.Weapons.Current);
            Assert.True(ped.IsPersistent);
            Assert.Equal("Kidnapped", ped.AttachedBlip.Name);
            Assert.Equal(BlipColor.Red, ped.AttachedBlip.Color);
            Assert.Contains("[ticker] Person Cuffed", Seen());
        }

        [Fact]
        public void ReleaseFreesTheCaptiveButNotWhileCarriedOrInTheTrunk()
        {
            Ped civilian = Cuffed(PedType.CivMale);
            // A second E on a cuffed civilian releases them, and cuffed_cop stays null because
            // only a cop is recorded.
            Press(Keys.E);
            Assert.False(civilian.IsCuffed);
            Assert.Null(PoliceDealScript.cuffed_cop);
            civilian.Delete();

            Ped cop = Cuffed(PedType.Cop);
            Car(3f);
            Press(Keys.G, Keys.E);
            Assert.True(cop.IsCuffed);
            // E is refused while the captive is carried (G) or in the trunk (K); K takes them back
            // out onto the shoulder and G sets them down before E can release.
            Press(Keys.K, Keys.E);
            Assert.True(cop.IsCuffed);
            Press(Keys.K, Keys.G, Keys.E);
            Assert.False(cop.IsCuffed);
            Assert.Same(Player, cop.FleeingFrom);
            Assert.Null(cop.AttachedBlip);
            Assert.False(cop.IsPersistent);
            Assert.Null(KidnappingMod.targetNpc);
            Assert.Same(cop, PoliceDealScript.cuffed_cop);
        }

        [Fact]
        public void CarryPutsTheCaptiveOnTheShoulderAndBackDownCuffed()
        {
            Ped ped = Cuffed(PedType.CivMale);
            // At 3 m the grab fails, and the captive keeps the cuffed idle clip.
            Player.Position = new Vector3(3f, 0f, 0f);
            Press(Keys.G);
            Assert.False(KidnappingMod.grabbed);
            Assert.Equal("mp_arresting/idle", ped.Clip);

            Player.Position = new Vector3(0f, 0f, 0f);
            Press(Keys.G);
            Assert.Same(Player, ped.AttachedTo);
            Assert.Equal("nm/firemans_carry", ped.Clip);
            Press(Keys.G);
            Assert.Null(ped.AttachedTo);
            Assert.True(ped.IsCuffed);
            Assert.Equal("mp_arresting/idle", ped.Clip);
        }

        [Fact]
        public void TrunkTakesTheCarriedCaptiveNearTheLastVehicle()
        {
            Ped ped = Cuffed(PedType.CivMale);
            Press(Keys.K);
            Assert.Contains("You must grab the person first!", Seen());
            // At 5 m the car is too far; moving it to 3 m at the next step lets K work.
            Vehicle car = Car(5f);
            Press(Keys.G, Keys.K);
            Assert.Contains("You are away from vehicle", Seen());
            Assert.Same(Player, ped.AttachedTo);

            car.Position = Player.Position + new Vector3(0f, 3f, 0f);
            Press(Keys.K);
            Assert.True(KidnappingMod.npcin);
            Assert.Same(car, ped.AttachedTo);
            // The offsets place the captive behind the car's centre and slightly raised.
            Assert.Equal(-1.8f, ped.AttachOffset.Y, 3);
            Assert.Equal(0.3f, ped.AttachOffset.Z, 3);
            // A second K takes the captive out and back onto the player's shoulder.
            Press(Keys.K);
            Assert.False(KidnappingMod.npcin);
            Assert.Same(Player, ped.AttachedTo);
        }

        [Fact]
        public void HeadSackGoesOnAndOffWithinTwoMetres()
        {
            Ped ped = Cuffed(PedType.CivMale);
            Player.Position = new Vector3(4f, 0f, 0f);
            Press(Keys.H);
            Assert.Contains("You are away from person", Seen());
            Assert.Empty(World.Entities.OfType<Prop>());

            Player.Position = new Vector3(0f, 0f, 0f);
            Press(Keys.H);
            Prop sack = World.Entities.OfType<Prop>().Single();
            Assert.Equal("prop_food_bag2", sack.Model.Name);
            Assert.Same(ped, sack.AttachedTo);
            Press(Keys.H);
            Assert.False(sack.Exists());
        }

        [Fact]
        public void DeathOfTheCaptiveOrThePlayerClearsTheCapture()
        {
            Ped ped = Cuffed(PedType.CivMale);
            Car(3f);
            Press(Keys.G, Keys.K);
            // One tick after the captive dies, every capture flag and the blip are cleared, even
            // from the trunk.
            ped.Kill();
            Script.TickAll();
            Assert.Null(KidnappingMod.targetNpc);
            Assert.False(KidnappingMod.cuffed);
            Assert.False(KidnappingMod.npcin);
            Assert.False(KidnappingMod.grabbed);
            Assert.Null(ped.AttachedBlip);

            Ped next = PedAt(PedType.CivMale, 0.5f);
            Press(Keys.E, Keys.G);
            Assert.Same(Player, next.AttachedTo);
            Press(Keys.K);
            // The car made above is still 3 m away, so the new captive goes into the trunk before
            // the player dies, and one tick later the captive is detached and no longer
            // persistent.
            Player.Kill();
            Script.TickAll();
            Assert.Null(KidnappingMod.targetNpc);
            Assert.False(KidnappingMod.cuffed);
            Assert.False(KidnappingMod.grabbed || KidnappingMod.npcin);
            Assert.Null(next.AttachedTo);
            Assert.False(next.IsPersistent);
            Assert.Null(next.AttachedBlip);
        }
    }
}
