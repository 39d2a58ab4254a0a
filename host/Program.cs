// Stand-in for the game: a console host that plays the game's part for the scripts. It creates
// every script as the game's script host does, reads one command a line, runs a tick of every
// script after each, and prints what the screen shows.
using System;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;

static class Program
{
    const string Commands = "commands: ped TYPE | car | goto X Y Z | key NAME | tick N | kill HANDLE | look | quit";

    static void Main()
    {
        Script.StartAll(typeof(kidnap.KidnappingMod).Assembly, new Vector3(-300f, -1300f, 30f));
        Console.WriteLine(Commands);
        Ped player = Game.Player.Character;
        string line;
        // The loop ends on quit or at the end of input, where ReadLine gives null; both lead to
        // AbortAll below.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // RemoveEmptyEntries drops repeated spaces, so a blank line gives no words and
            // FirstOrDefault gives null, which falls to the default case.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Every line, even a failed or unknown one, runs at least one tick; tick N adds N, so
            // tick 5 runs six ticks.
            int ticks = 1;
            try
            {
                switch (words.FirstOrDefault())
                {
                    case "ped":
                        // The type name is matched ignoring case, so cop gives PedType.Cop; the
                        // ped appears 1 m along X from the player.
                        var ped = new Ped((PedType)Enum.Parse(typeof(PedType), words[1], true), player.Position + new Vector3(1f, 0f, 0f));
                        Console.WriteLine($"ped #{ped.Handle} at {ped.Position}");
                        break;
                    case "car":
                        // Setting LastVehicle directly makes the new car count as the player's
                        // last vehicle without entering it; it is placed 3 m along Y.
                        player.LastVehicle = World.CreateVehicle(new Model("sultan"), player.Position + new Vector3(0f, 3f, 0f), 0f);
                        Console.WriteLine($"car #{player.LastVehicle.Handle} at {player.LastVehicle.Position}");
                        break;
                    case "goto":
                        player.Position = new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
                        break;
                    case "key":
                        // The key reaches every script's KeyDown now and stays in Game.PressedKey
                        // for the tick that runs after the switch.
                        Script.PressKey((Keys)Enum.Parse(typeof(Keys), words[1], true));
                        break;
                    case "tick":
                        ticks += int.Parse(words[1]);
                        break;
                    case "kill":
                        // Only peds match; an unknown handle makes First throw
                        // InvalidOperationException, caught below. Deleted peds still match, since
                        // deletion leaves them in World.Entities.
                        World.Entities.OfType<Ped>().First(p => p.Handle == int.Parse(words[1])).Kill();
                        break;
                    case "look":
                        Look();
                        break;
                    default:
                        Console.WriteLine(Commands);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                // Bad numbers, enum names, missing words and unknown handles end here, and the
                // ticks still follow.
                Console.WriteLine(Commands);
            }
            for (int i = 0; i < ticks; i++) Script.TickAll();
        }
        Script.AbortAll();
    }

    static void Look()
    {
        foreach (Entity entity in World.Entities.Where(e => e.Exists()))
        {
            var ped = entity as Ped;
            Console.WriteLine($"#{entity.Handle} {entity.GetType().Name} {(ped != null ? ped.PedType.ToString() : entity.Model.Name)} at {entity.Position}"
                + (entity.AttachedTo != null ? $" attached to #{entity.AttachedTo.Handle}" : "")
                + (ped?.Clip != null ? " clip " + ped.Clip : "")
                + (ped == null ? "" : ped.IsCuffed ? " cuffed" : " not cuffed")
                + (ped?.IsDead == true ? " dead" : "")
                + (entity.AttachedBlip != null ? " blip " + entity.AttachedBlip.Name : ""));
        }
        // Blips tied to an entity are printed on that entity's line, so only free-standing blips
        // are listed here.
        foreach (Blip blip in World.Blips.Where(b => b.Exists() && b.Entity == null))
        {
            Console.WriteLine($"blip {blip.Name} at {blip.Position}");
        }
    }
}
