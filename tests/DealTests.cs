using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Kidnap;
using Xunit;

namespace Tests
{
    public class DealTests : GameTest
    {
        /// <summary>
        /// The deal blip must sit here to three decimals.
        /// </summary>
        static readonly Vector3 DealPoint = new Vector3(-337.7916f, -1377.072f, 31.2957f);
        // Within 5 m of the supervisor and 15 m of the deal point.
        static readonly Vector3 NearSupervisor = new Vector3(-337f, -1391f, 31f);

        /// <summary>
        /// The tests take the first unit in the list as the supervisor.
        /// </summary>
        static Ped Supervisor => PoliceDealScript.cops[0];

        /// <summary>
        /// Single fails the test unless exactly one blip has this name; deleted blips stay in
        /// World.Blips, so checks that it no longer exists can still reach it.
        /// </summary>
        static Blip DealBlip => World.Blips.Single(b => b.Name == "LSPD DEAL");

        /// <summary>
        /// A cuffed Cop, the radio taken and the call made.
        /// </summary>
        static Ped Call()
        {
            Ped cop = Cuffed(PedType.Cop);
            Press(Keys.B, Keys.Y);
            return cop;
        }

        /// <summary>
        /// The officer carried to the supervisor, the deal menu opened and the amount typed.
        /// </summary>
        static Ped AtSupervisor(string typed)
        {
            Ped cop = Call();
            Press(Keys.G);
            Player.Position = NearSupervisor;
            // The stub keyboard reads its text as the next line of Console.In.
            Console.SetIn(new StringReader(typed));
            Press(Keys.Y, Keys.Enter);
            return cop;
        }

        [Fact]
        public void RadioIsTakenFromACuffedCopWithinOneAndAHalfMetres()
        {
            // A cuffed civilian gives neither the search prompt nor a radio.
            Cuffed(PedType.CivMale);
            Press(Keys.B, Keys.Y);
            string seen = Seen();
            Assert.DoesNotContain("Press B", seen);
            Assert.DoesNotContain("police radio", seen);
            Assert.DoesNotContain("[subtitle]", seen);

            Start();
            Cuffed(PedType.Cop);
            Assert.Contains("[help] Press B to search for police devices", Seen());
            // The same search fails from 3 m along X and succeeds from the origin.
            Player.Position = new Vector3(3f, 0f, 0f);
            Press(Keys.B);
            Assert.DoesNotContain("police radio", Seen());
            Player.Position = new Vector3(0f, 0f, 0f);
            Press(Keys.B);
            string taken = Seen();
            Assert.Contains("[ticker] You stealed the police radio", taken);
            Assert.Contains("[help] Press Y to make a deal with the lspd on the officer", taken);
        }

        [Fact]
        public void CallLeavesTheFlashingDealBlipAndSpawnsArmedUnits()
        {
            Call();
            Assert.True(DealBlip.IsFlashing);
            Assert.Equal(0f, DealBlip.Position.DistanceTo(DealPoint), 3);
            Vehicle[] vehicles = World.Entities.OfType<Vehicle>().ToArray();
            Assert.Equal(6, vehicles.Length);
            Assert.All(vehicles, v => Assert.True(v.IsSirenActive));
            Assert.Equal(6, PoliceDealScript.cops.Count);
            Assert.All(PoliceDealScript.cops, c => Assert.Equal(WeaponHash.AssaultRifle, c.Weapons.Current));
        }

        [Fact]
        public void SupervisorPromptsOpensTheDealMenuAndTakesTheAmount()
        {
            Call();
            Press(Keys.G);
            // This spot is 11 m from NearSupervisor, so at least 6 m from the supervisor, and the
            // script answers with Get closer instead of the menu.
            Player.Position = new Vector3(-337f, -1380f, 31f);
            Press(Keys.Y);
            string seen = Seen();
            Assert.Contains("[help] Get closer to the supervisor", seen);
            Assert.DoesNotContain("[menu]", seen);

            Player.Position = NearSupervisor;
            // A tick is needed before the prompt shows, since help text is written only at the end
            // of a tick.
            Script.TickAll();
            Assert.Contains("[help] Press Y to speak with supervisor", Seen());
            Console.SetIn(new StringReader("50000"));
            Press(Keys.Y, Keys.Enter);
            seen = Seen();
            Assert.Contains("[menu] LSPD DEAL", seen);
            Assert.Contains("[ticker] Deal amount set to: $50000", seen);
        }

        [Fact]
        public void TakeTheOfficerAndTheMoneyEndsWhenTheOfficerIsFreed()
        {
            Ped cop = AtSupervisor("50000");
            Press(Keys.Down, Keys.Down, Keys.Enter);
            Prop bag = World.Entities.OfType<Prop>().Single(p => p.Model.Name == "prop_money_bag_01");
            Assert.Same(Supervisor, bag.AttachedTo);
            // The bag is attached to the supervisor and already deleted; deleted entities stay in
            // World.Entities, which lets Single still find it.
            Assert.False(bag.Exists());
            Assert.Contains("Alright free the officer", Seen());

            Press(Keys.G, Keys.E);
            // The freed officer is tasked to enter an FBI2 vehicle.
            Assert.Equal("FBI2", cop.HeadingFor.Model.Name);
            Assert.Contains("[ticker] Deal ended successfully", Seen());
            Assert.False(DealBlip.Exists());

            // Not freed: the officer dies, or a unit attacks before the release.
            Start();
            cop = AtSupervisor("50000");
            Press(Keys.Down, Keys.Down, Keys.Enter);
            Player.Position = DealPoint;
            cop.Kill();
            Script.TickAll();
            Script.TickAll();
            Player.Position = NearSupervisor;
            Cuffed(PedType.Cop);
            Press(Keys.E);
            string seen = Seen();
            Assert.Contains("Where is the officer?", seen);
            Assert.DoesNotContain("Deal ended successfully", seen);
            Start();
            AtSupervisor("50000");
            Press(Keys.Down, Keys.Down, Keys.Enter);
            // Putting the supervisor in combat stands for a unit attacking before the release.
            Supervisor.Task.Combat(Player);
            Press(Keys.G, Keys.E);
            seen = Seen();
            Assert.Contains("DEAL ENDED!", seen);
            Assert.DoesNotContain("Deal ended successfully", seen);
        }

        [Fact]
        public void KillingTheOfficerMakesTheUnitsAttack()
        {
            Ped cop = AtSupervisor("50000");
            cop.Kill();
            Script.TickAll();
            Assert.Contains("Supervisor: Where is the officer?", Seen());
            Assert.All(PoliceDealScript.cops, c => Assert.True(c.IsInCombatAgainst(Player)));
            Press(Keys.Y);
            // Once the units attack, pressing Y no longer gets the Here you are line.
            Assert.DoesNotContain("Here you are", Seen());

            // After the money, wherever the officer is killed.
            Start();
            cop = AtSupervisor("50000");
            Press(Keys.Down, Keys.Enter);
            Assert.Contains("Okay, the money with you, give me the officer", Seen());
            Player.Position = DealPoint;
            cop.Kill();
            Script.TickAll();
            Assert.All(PoliceDealScript.cops, c => Assert.True(c.IsInCombatAgainst(Player)));
            Assert.False(DealBlip.Exists());
        }

        [Fact]
        public void AbortDeletesTheBlipsTheVehiclesAndTheUnits()
        {
            Call();
            Script.AbortAll();
            // The call leaves exactly two blips, and the abort deletes both.
            Assert.Equal(2, World.Blips.Count);
            Assert.All(World.Blips, b => Assert.False(b.Exists()));
            Assert.All(World.Entities.OfType<Vehicle>(), v => Assert.False(v.Exists()));
            Assert.All(PoliceDealScript.cops, c => Assert.False(c.Exists()));
        }

        [Fact]
        public void AmountMustBeANumberUpToOneAndAHalfMillionBeforeEitherOption()
        {
            // The three typed lines, empty, abc and 1500001, give two invalid-number notices and
            // one refusal; the two option choices then ask for the amount.
            AtSupervisor("\nabc\n1500001\n");
            Press(Keys.Enter, Keys.Enter, Keys.Down, Keys.Enter, Keys.Down, Keys.Enter);
            string seen = Seen();
            Assert.Equal(2, Regex.Matches(seen, "Invalid number entered!").Count);
            Assert.Contains("I am not gonna offer that at all", seen);
            Assert.Equal(2, Regex.Matches(seen, "Please set deal money amount").Count);
        }

        [Fact]
        public void EitherOptionIsRefusedWithTheOfficerInTheTrunk()
        {
            AtSupervisor("50000");
            Car(3f);
            Press(Keys.K, Keys.Down, Keys.Enter, Keys.Down, Keys.Enter);
            Assert.Equal(2, Regex.Matches(Seen(), "I don't see the officer").Count);
            // No money bag is spawned while the officer is in the trunk.
            Assert.Empty(World.Entities.OfType<Prop>());
        }

        [Fact]
        public void CarryingTheOfficerAwayAfterTakeMakesTheUnitsAttack()
        {
            AtSupervisor("50000");
            Press(Keys.Down, Keys.Down, Keys.Enter);
            Assert.DoesNotContain("ATTACKED", Seen());
            // This spot is about 17 m from the deal point, past the 15 m that NearSupervisor stays
            // within.
            Player.Position = new Vector3(-337f, -1360f, 31f);
            Script.TickAll();
            Assert.Contains("[ticker] LSPD HAS ATTACKED!, DEAL ENDED!", Seen());
            Assert.All(PoliceDealScript.cops, c => Assert.True(c.IsInCombatAgainst(Player)));

            // A second deal with the same officer is not ended by the first one's units.
            Press(Keys.B, Keys.Y);
            Assert.DoesNotContain("ATTACKED", Seen());
            // The count stays at six, not twelve, after the second call.
            Assert.Equal(6, PoliceDealScript.cops.Count);
        }
    }
}
