using System;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Kidnap;
using kidnap;
using Xunit;

// The stand-in world and the scripts' state are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts the scripts afresh, as the host does, with the player at the origin, and reads
    /// what the screen showed from the console.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter screen = new StringWriter();

        protected GameTest()
        {
            Console.SetOut(screen);
            Start();
        }

        protected static Ped Player => Game.Player.Character;

        protected static void Start()
        {
            KidnappingMod.targetNpc = null;
            KidnappingMod.DealBlip = null;
            KidnappingMod.cuffed = KidnappingMod.grabbed = KidnappingMod.npcin = false;
            PoliceDealScript.cuffed_cop = null;
            PoliceDealScript.cops.Clear();
            Script.StartAll(typeof(KidnappingMod).Assembly, new Vector3(0f, 0f, 0f));
        }

        /// <summary>
        /// Each key as the host presses it: KeyDown in every script, then a tick.
        /// </summary>
        protected static void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Script.PressKey(key);
                Script.TickAll();
            }
        }

        protected static Ped PedAt(PedType type, float metres)
        {
            var ped = new Ped(type, Player.Position + new Vector3(metres, 0f, 0f));
            Script.TickAll();
            return ped;
        }

        protected static Ped Cuffed(PedType type)
        {
            Ped ped = PedAt(type, 1f);
            Press(Keys.E);
            return ped;
        }

        /// <summary>
        /// A vehicle that many metres from the player, as the player's last vehicle.
        /// </summary>
        protected static Vehicle Car(float metres)
        {
            Player.LastVehicle = World.CreateVehicle(new Model("car"), Player.Position + new Vector3(0f, metres, 0f), 0f);
            return Player.LastVehicle;
        }

        /// <summary>
        /// What the screen has shown since the last call.
        /// </summary>
        protected string Seen()
        {
            string text = screen.ToString();
            screen.GetStringBuilder().Clear();
            return text;
        }

        public void Dispose() => Console.SetOut(console);
    }
}
