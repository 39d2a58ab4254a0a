// Stand-in for the game's .NET script host API (ScriptHookVDotNet v3, namespace GTA). The game can't
// run here: this keeps a small in-memory world with only the members the scripts call, and lets a
// host (host/ or the tests) create the scripts, tick them and hand them key presses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        static readonly List<Script> running = new List<Script>();

        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        protected Script()
        {
            running.Add(this);
        }

        /// <summary>
        /// In the game the script yields for ms; here the game clock moves on and it returns at once.
        /// </summary>
        public static void Wait(int ms)
        {
            Game.GameTime += ms;
        }

        /// <summary>
        /// The host's part: a new world with the player at playerSpot, then every Script subclass of
        /// the scripts' assembly created, as the game's script host does.
        /// </summary>
        public static void StartAll(Assembly scripts, Vector3 playerSpot)
        {
            running.Clear();
            World.Entities.Clear();
            World.Blips.Clear();
            World.AnimDicts.Clear();
            UI.Screen.Clear();
            Game.Player = new Player(new Ped(PedType.Player, playerSpot));
            foreach (Type type in scripts.GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
            {
                Activator.CreateInstance(type);
            }
        }

        public static void TickAll()
        {
            // Each call raises Tick once per script, in creation order, on the caller's thread; in
            // the game the host raises it every frame without being asked.
            foreach (Script script in running) script.Tick?.Invoke(script, EventArgs.Empty);
            Game.PressedKey = Keys.None;
            UI.Screen.EndFrame();
        }

        /// <summary>
        /// KeyDown in every script; the key stays pressed until the next tick, where the menus take it.
        /// </summary>
        public static void PressKey(Keys key)
        {
            Game.PressedKey = key;
            foreach (Script script in running) script.KeyDown?.Invoke(script, new KeyEventArgs(key));
        }

        public static void AbortAll()
        {
            foreach (Script script in running) script.Aborted?.Invoke(script, EventArgs.Empty);
        }
    }

    public static class Game
    {
        public static Player Player { get; internal set; }
        /// <summary>
        /// Only Script.Wait moves this clock here, where in the game it advances with every frame.
        /// </summary>
        public static int GameTime { get; internal set; }
        internal static Keys PressedKey;
    }

    public sealed class Player
    {
        internal Player(Ped character)
        {
            Character = character;
        }

        public Ped Character { get; }
    }

    public static class World
    {
        static int lastHandle;
        public static readonly List<Entity> Entities = new List<Entity>();
        public static readonly List<Blip> Blips = new List<Blip>();
        internal static readonly HashSet<string> AnimDicts = new HashSet<string>();

        internal static int NextHandle() => ++lastHandle;

        internal static Entity EntityOf(object entityOrHandle) => entityOrHandle as Entity ?? Entities.First(e => e.Handle == (int)entityOrHandle);

        /// <summary>
        /// The other peds within radius of ped, nearest first.
        /// </summary>
        public static Ped[] GetNearbyPeds(Ped ped, float radius)
        {
            return Entities.OfType<Ped>()
                .Where(p => p != ped && p.Exists() && p.Position.DistanceTo(ped.Position) <= radius)
                .OrderBy(p => p.Position.DistanceTo(ped.Position)).ToArray();
        }

        /// <summary>
        /// The heading is ignored and any model name gives a vehicle, while the game turns the
        /// vehicle to heading and gives null for a model that is not a vehicle.
        /// </summary>
        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading) => new Vehicle(model, position);

        /// <summary>
        /// dynamic and placeOnGround are ignored, so the prop stays exactly at position instead of
        /// being put on the ground as the game can.
        /// </summary>
        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround) => new Prop(model, position);

        public static Blip CreateBlip(Vector3 position) => new Blip(null, position);
    }

    public abstract class Entity
    {
        Vector3 position;
        bool deleted;

        protected Entity(Model model, Vector3 position)
        {
            Handle = World.NextHandle();
            Model = model;
            this.position = position;
            World.Entities.Add(this);
        }

        public int Handle { get; }
        public Model Model { get; }
        public bool IsPersistent { get; set; }
        public Entity AttachedTo { get; private set; }
        public Vector3 AttachOffset { get; private set; }

        /// <summary>
        /// An attached entity follows its parent, at the offset it was attached with.
        /// </summary>
        public Vector3 Position
        {
            get => AttachedTo != null ? AttachedTo.Position + AttachOffset : position;
            set => position = value;
        }

        public Blip AttachedBlip => World.Blips.FirstOrDefault(b => b.Entity == this && b.Exists());

        public Blip AddBlip() => new Blip(this, Position);

        public bool Exists() => !deleted;

        /// <summary>
        /// The entity is only flagged and stays in World.Entities, so lookups by handle still find
        /// it; in the game a deleted entity is gone from the world.
        /// </summary>
        public void Delete()
        {
            deleted = true;
        }

        public void MarkAsNoLongerNeeded()
        {
            IsPersistent = false;
        }

        internal void AttachTo(Entity parent, Vector3 offset)
        {
            AttachedTo = parent;
            AttachOffset = offset;
        }

        /// <summary>
        /// Leaves the entity where it is at that moment.
        /// </summary>
        public void Detach()
        {
            position = Position;
            AttachedTo = null;
        }
    }

    public sealed class Ped : Entity
    {
        public Ped(PedType type, Vector3 position) : base(null, position)
        {
            PedType = type;
            Task = new TaskInvoker(this);
        }

        public PedType PedType { get; }
        public bool IsDead { get; private set; }
        public bool IsAlive => !IsDead;
        public bool IsHuman => PedType != PedType.Animal;
        public bool IsCuffed { get; internal set; }
        public bool CanRagdoll { get; set; } = true;
        public bool BlockPermanentEvents { get; set; }
        public int RelationshipGroup { get; set; }
        public Vehicle CurrentVehicle { get; internal set; }
        public Vehicle LastVehicle { get; set; }
        public PedBoneCollection Bones { get; } = new PedBoneCollection();
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public TaskInvoker Task { get; }
        public string Speech { get; private set; }

        // What the ped's tasks have it do.
        public string Clip { get; internal set; }
        public Ped CombatTarget { get; internal set; }
        public Ped FleeingFrom { get; internal set; }
        public Entity AimTarget { get; internal set; }
        public Vehicle HeadingFor { get; internal set; }

        public bool IsInVehicle() => CurrentVehicle != null;

        public bool IsInCombatAgainst(Ped target) => CombatTarget == target;

        public void PlayAmbientSpeech(string speechName)
        {
            Speech = speechName;
        }

        public void Kill()
        {
            IsDead = true;
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position) : base(model, position)
        {
        }

        public bool IsSirenActive { get; set; }
        public bool IsEngineRunning { get; set; }

        /// <summary>
        /// The ped's type comes with its model; the one ped model the scripts spawn is a SWAT unit.
        /// </summary>
        public Ped CreatePedOnSeat(VehicleSeat seat, Model model)
        {
            // The seat is ignored: the ped stands at the vehicle's position with CurrentVehicle
            // set, where the game puts it in that seat.
            return new Ped(PedType.Swat, Position) { CurrentVehicle = this };
        }
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position)
        {
        }
    }

    public sealed class Model
    {
        public Model(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// The timeout is ignored and the model is loaded at once, while the game streams it in and
        /// can time out.
        /// </summary>
        public void Request(int timeout)
        {
            IsLoaded = true;
        }

        /// <summary>
        /// Every model is a plain car-sized box.
        /// </summary>
        public void GetDimensions(out Vector3 minimum, out Vector3 maximum)
        {
            minimum = new Vector3(-1f, -2.5f, -0.6f);
            maximum = new Vector3(1f, 2.5f, 1.2f);
        }

        public static implicit operator Model(VehicleHash hash) => new Model(hash.ToString());

        public static implicit operator Model(PedHash hash) => new Model(hash.ToString());
    }

    public sealed class Blip
    {
        readonly Vector3 position;
        bool deleted;

        internal Blip(Entity entity, Vector3 position)
        {
            Handle = World.NextHandle();
            Entity = entity;
            this.position = position;
            World.Blips.Add(this);
        }

        public int Handle { get; }
        public Entity Entity { get; }
        public Vector3 Position => Entity?.Position ?? position;
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; }
        public bool IsFlashing { get; internal set; }

        public bool Exists() => !deleted;

        public void Delete()
        {
            deleted = true;
        }
    }

    public sealed class TaskInvoker
    {
        readonly Ped ped;

        internal TaskInvoker(Ped ped)
        {
            this.ped = ped;
        }

        public void PlayAnimation(string animDict, string animName, float blendInSpeed, int duration, AnimationFlags flags)
        {
            // Only the clip name is kept; blend speeds, duration and flags have no effect here,
            // unlike in the game.
            ped.Clip = animDict + "/" + animName;
        }

        public void PlayAnimation(string animDict, string animName, float blendInSpeed, float blendOutSpeed, int duration, AnimationFlags flags, float playbackRate)
        {
            PlayAnimation(animDict, animName, blendInSpeed, duration, flags);
        }

        public void ClearAll()
        {
            ped.Clip = null;
            ped.CombatTarget = ped.FleeingFrom = null;
            ped.AimTarget = ped.HeadingFor = null;
        }

        public void ClearAllImmediately() => ClearAll();

        // Each of these tasks replaces what the ped was doing.
        public void FleeFrom(Ped ped)
        {
            ClearAll();
            this.ped.FleeingFrom = ped;
        }

        public void Combat(Ped target)
        {
            ClearAll();
            ped.CombatTarget = target;
        }

        public void AimGunAtEntity(Entity target, int duration, bool instantBlendToAim)
        {
            ClearAll();
            ped.AimTarget = target;
        }

        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat, int timeout = -1, float speed = 1f, int flag = 0)
        {
            ClearAll();
            ped.HeadingFor = vehicle;
        }

        /// <summary>
        /// The ped is out of the vehicle at once, where the game has it climb out over time.
        /// </summary>
        public void LeaveVehicle() => ped.CurrentVehicle = null;
    }

    public sealed class WeaponCollection
    {
        readonly HashSet<WeaponHash> owned = new HashSet<WeaponHash>();

        public WeaponHash Current { get; internal set; } = WeaponHash.Unarmed;

        public void RemoveAll()
        {
            owned.Clear();
            Current = WeaponHash.Unarmed;
        }

        public void Give(WeaponHash weapon, int ammoCount, bool equipNow, bool isAmmoLoaded)
        {
            // ammoCount and isAmmoLoaded are ignored; the game gives the weapon that much
            // ammunition.
            owned.Add(weapon);
            if (equipNow) Current = weapon;
        }

        public void Select(WeaponHash weapon)
        {
            if (owned.Contains(weapon)) Current = weapon;
        }
    }

    /// <summary>
    /// The stand-in's entities have one bone, their root, at index 0.
    /// </summary>
    public sealed class PedBoneCollection
    {
        public PedBone this[Bone bone] => new PedBone();
    }

    public sealed class PedBone
    {
        public int Index => 0;
    }

    public sealed class ScriptSettings
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads an INI file; a missing file gives empty settings.
        /// </summary>
        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings();
            string section = "";
            foreach (string line in File.Exists(filename) ? File.ReadAllLines(filename) : new string[0])
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]")) section = text.Substring(1, text.Length - 2);
                else if (equals > 0) settings.values[section + "]" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            if (!values.TryGetValue(section + "]" + name, out string text)) return defaultValue;
            try
            {
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            values[section + "]" + name] = value.ToString();
        }
    }

    public enum PedType
    {
        Player, CivMale, CivFemale, Cop, Swat, Army, Animal,
        COP = Cop, SWAT = Swat, ARMY = Army
    }

    public enum VehicleHash { FBI, FBI2, Riot }

    public enum PedHash { Swat01SMY }

    public enum WeaponHash : uint { Unarmed = 2725352035, AssaultRifle = 3220176749 }

    public enum VehicleSeat { Driver = -1, Passenger = 0, RightRear = 2 }

    public enum Bone { SkelRoot }

    public enum BlipSprite { Standard, Friend }

    public enum BlipColor { White, Red, Blue }

    [Flags]
    public enum AnimationFlags { None = 0, Loop = 1, StayInEndFrame = 2, UpperBodyOnly = 16, ReorientWhenFinished = 128 }
}
