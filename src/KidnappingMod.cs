/*
 * Lets the player cuff a nearby ped, carry it on the shoulder, load it into the trunk of the last
 * vehicle used, and put a sack over its head, all from key presses. The constructor checks for the
 * required files, reads the key bindings from the ini, subscribes to Tick, KeyDown and Aborted,
 * and builds a LemonUI menu. OnKeyDown moves the captive between states, and OnTick keeps a cuffed
 * ped in its cuffed pose and clears everything when the player or the captive dies. The flags
 * targetNpc, cuffed, grabbed and npcin carry that state, and the key order matters: cuff first,
 * then grab, then trunk.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime;
using System.IO;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Windows.Forms;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;

namespace kidnap
{
    public class KidnappingMod : Script
    {
		//Keys
		Keys grab_key = Keys.G;                    // Grab key you can change
        Keys cuff_key = Keys.E;                    // Cuff key you can change
        Keys trunk_key = Keys.K;                   // trunk key you can change
        Keys menu_key = Keys.F2;                   // menu key you can change
        Keys headbox_key = Keys.H;                 // headbox key you can change
        /// <summary>
        /// Only one captive is held at a time, and null means none; the uncuff, grab and trunk
        /// handlers depend on this being set.
        /// </summary>
        public static Ped targetNpc;
        /// <summary>
        /// Marker added in CuffNpc; the reset button and OnAborted delete it if it still exists.
        /// </summary>
        Blip blip;
        public static Blip DealBlip;
		/// <summary>
		/// Set by CuffNpc and cleared on release, reset or death; while false, OnTick shows the
		/// cuff prompt.
		/// </summary>
		public static bool cuffed;
		/// <summary>
		/// True while the captive is carried or in the trunk; it blocks uncuffing and the head
		/// sack.
		/// </summary>
		public static bool grabbed;
		public static bool npcin;   //check if target is in trunk
        Prop headprop;
        bool headbox_on;
        /// <summary>
        /// Cleared when a required file is missing or the menu checkbox is unticked; OnTick stops
        /// after menu processing and CuffNpc returns while it is false.
        /// </summary>
        bool mod = true;
        /// <summary>
        /// Animation dictionary for the cuff, uncuff and idle clips; the trunk branch declares a
        /// local of the same name that hides it there.
        /// </summary>
        string dict = "mp_arresting";
        NativeMenu mainMenu;
        ObjectPool pool;


        public KidnappingMod()
        {
            // Each check runs even after an earlier one fails, so several notices can appear
            // together.
            if (!File.Exists("scripts/kidnap.ini"))
            {
                Notification.PostTicker("~b~KidnappedMod:~r~\n\nINI FILE IS NOT FOUND, PLEASE REINSTALL THE MOD!", true, true);
                mod = false;
            }
            if (!File.Exists("scripts/sounds/radio.wav"))
            {
                Notification.PostTicker("~b~KidnappedMod:~r~\n\nSOUND FILE IS NOT FOUND, PLEASE REINSTALL THE MOD!", true, true);
                mod = false;
            }
            if (!Directory.Exists("scripts/sounds"))
            {
                Notification.PostTicker("~b~KidnappedMod:~r~\n\nSOUNDS FOLDER IS NOT FOUND, PLEASE REINSTALL THE MOD!", true, true);
                mod = false;
            }
            // Returning here leaves no handlers attached and no menu built, so the script does
            // nothing for the rest of the session.
            if (mod == false) return;
			// Each key falls back to the default shown when the ini has no such entry.
			ScriptSettings config = ScriptSettings.Load(@"scripts/kidnap.ini");
            menu_key = config.GetValue<Keys>("Config", "MenuKey", Keys.F2);
            grab_key = config.GetValue<Keys>("Config", "GrabKey", Keys.G);
            cuff_key = config.GetValue<Keys>("Config", "CuffKey", Keys.E);
            trunk_key = config.GetValue<Keys>("Config", "TrunkKey", Keys.K);
            headbox_key = config.GetValue<Keys>("Config", "HeadBoxKey", Keys.H);
            config.SetValue<Keys>("Config", "MenuKey", menu_key);
            config.SetValue<Keys>("Config", "GrabKey", grab_key);
            config.SetValue<Keys>("Config", "CuffKey", cuff_key);
            config.SetValue<Keys>("Config", "TrunkKey", trunk_key);
            config.SetValue<Keys>("Config", "HeadBoxKey", headbox_key);

            GTA.UI.Notification.PostTicker($"~b~KidnappedMod V3.10~w~ Loaded By ~y~Jordan\n\n~w~Menu Key: ~b~{menu_key}~w~\n\nGrab Key: ~b~{grab_key}~w~\nTrunk Key: ~b~{trunk_key}~w~\nHeadBoxKey: ~b~{headbox_key}~w~\nCuffKey: ~b~{cuff_key}", true, true);
			Tick += OnTick;
            KeyDown += OnKeyDown;
            Aborted += OnAborted;

           
            // The pool is processed on every tick in OnTick, which is what draws the menu and lets
            // it respond.
            pool = new ObjectPool();
            mainMenu = new NativeMenu("~r~Kidnapped Mod V3.10", "Choice you're option");
            pool.Add(mainMenu);
            AddItems();
            
        }

       
		/// <summary>
		/// Removes both markers so none stays on the map after the script is unloaded.
		/// </summary>
		private void OnAborted(object sender, EventArgs e)
		{ 
            if (blip != null && blip.Exists()) blip.Delete();
            if (DealBlip != null && DealBlip.Exists()) DealBlip.Delete();
        }
		private void AddItems()
        {
            NativeItem resetButton = new NativeItem("Reset Script",   "~r~if targetnpc has glitched or disappeared or any thing happens unexpected\n\nthen use this ~r~option");
            // Starts ticked, matching the initial value of mod.
            NativeCheckboxItem checkmod = new NativeCheckboxItem("Enable Mod", "Enable mod or disable", true);
            mainMenu.Add(checkmod);
            mainMenu.Add(resetButton);

            // Drops the captive reference and its marker, and takes them off the shoulder or out of
            // the trunk, so the cuff prompt and the cuff, grab and trunk keys work again on a new ped.
            resetButton.Activated += (sender, e) =>
            {
                targetNpc?.Detach();
                targetNpc = null;
                cuffed = false;
                grabbed = false;
                npcin = false;
                mainMenu.Visible = false;
                Notification.PostTicker("~g~Script Restarted!", true, true);
                if (blip != null && blip.Exists()) blip.Delete();
                if (headprop != null && headprop.Exists()) headprop.Delete();
                headbox_on = false;
            };
            checkmod.CheckboxChanged += (sender, e) =>
            {
                if (checkmod.Checked) { mod = true; } else { mod = false; }
            };
            
        }
        void OnTick(object sender, EventArgs e)
        {
            // Processed before the mod check, so the menu still works while the mod is off and the
            // checkbox can turn it back on.
            pool.Process();
            if (mod == false) return;
            // If the player dies, the captive state is cleared, the captive is let go and the bag is
            // removed, so nothing stays attached after respawn.
            if (targetNpc != null && Game.Player.Character.IsDead)
            {
                targetNpc.AttachedBlip?.Delete();
                targetNpc.Detach();
                targetNpc.IsPersistent = false;
                cuffed = false;
                grabbed = false;
                npcin = false;
                targetNpc = null;
                if (headprop != null && headprop.Exists()) headprop.Delete();
                headbox_on = false;
            }
            // A dead captive also clears npcin and grabbed, so the trunk and grab keys do not stay
            // locked.
            if (targetNpc != null && targetNpc.IsDead && targetNpc.Exists())
			{
                npcin = false;
                grabbed = false;
                targetNpc.AttachedBlip?.Delete();
				cuffed = false;
				targetNpc = null;
            }
            // Each tick reapplies the handcuffs and the looping idle clip so the cuffed pose
            // holds. While the ped is carried it returns at once, which also skips the prompt
            // below.
            if (targetNpc != null && cuffed == true)
			{
				if (grabbed == true) return;
				Function.Call(Hash.SET_ENABLE_HANDCUFFS, targetNpc, true);
                targetNpc.Task.PlayAnimation(dict, "idle", 8f, -1, AnimationFlags.Loop);

            }
			// Scans peds within 2 m of the player who is on foot. The same help text is shown for
			// any living human that is not in a vehicle and not in the cops list.
			if (!cuffed)
			{
                if (Game.Player.Character.IsInVehicle()) return;
				Ped[] NearestPeds = World.GetNearbyPeds(Game.Player.Character, 2f);
				foreach (Ped p in NearestPeds)
				{
                    if (p.IsInVehicle()) continue;
                    if (p != Game.Player.Character && p.IsHuman && p.IsAlive && !Kidnap.PoliceDealScript.cops.Contains(p))
					{
						GTA.UI.Screen.ShowHelpText($"Press ~b~{cuff_key} ~w~to cuff person (nearest)");
					}
                }

			}

        }
		/// <summary>
		/// Clears the ped's tasks and blocks its reactions, strips its weapons and makes it
		/// persistent so it is kept. It then plays the player's 2000 ms uncuff clip and waits 1500
		/// ms, which pauses this script, before applying handcuffs, the idle loop, the cuffed flag
		/// and a red marker.
		/// </summary>
		void CuffNpc(Ped p)
		{
            if(mod == false) return;
			if (Kidnap.PoliceDealScript.cops.Contains(p)) return;
            targetNpc = p;
			targetNpc.Task.ClearAllImmediately();
			targetNpc.BlockPermanentEvents = true;
			targetNpc.Weapons.RemoveAll();
			targetNpc.IsPersistent = true;
			Function.Call(Hash.SET_CURRENT_PED_WEAPON, targetNpc, 2725352035, true);
			Game.Player.Character.Task.PlayAnimation(dict, "a_uncuff", 8f, 2000, AnimationFlags.None);

			Wait(1500);
			Function.Call(Hash.SET_ENABLE_HANDCUFFS, targetNpc, true);
			targetNpc.Task.PlayAnimation(dict, "idle", 8f, -1, AnimationFlags.Loop);
			cuffed = true;
			Notification.PostTicker("~b~Person Cuffed", true, true);
			blip = targetNpc.AddBlip();
			blip.Sprite = BlipSprite.Friend;
			blip.Color = BlipColor.Red;
            blip.Name = "Kidnapped";
        }
		/// <summary>
		/// Loads both dictionaries, plays a looping upper-body clip on the player and a carry clip
		/// on the ped, then attaches the ped to the player's SkelRoot bone. The ped sits at offset
		/// (0.27, 0.15, 0.63) with rotation (0.5, 0.5, 0).
		/// </summary>
		void GrabNPC(Ped npc)
		{
            if (npc.IsInVehicle()) return;
            Wait(250);
			RequestDict("missfinale_c2mcs_1");
			Game.Player.Character.Task.PlayAnimation("missfinale_c2mcs_1", "lh_arrival_source_stop", 8f, -1, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly);
			RequestDict("nm");
			npc.Task.PlayAnimation("nm", "firemans_carry", 8f, -1, AnimationFlags.Loop);
			var boneidx = Game.Player.Character.Bones[Bone.SkelRoot].Index;
			Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, npc, Game.Player.Character, boneidx, 0.27f, 0.15f, 0.63f, 0.5f, 0.5f, 0f, false, false, false, false, 2, true);
		}
		/// <summary>
		/// Requests the dictionary and yields 1 ms at a time, so this script is held until
		/// HAS_ANIM_DICT_LOADED reports true.
		/// </summary>
		void RequestDict(string dict)
		{
			while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, dict))
			{
				Function.Call(Hash.REQUEST_ANIM_DICT, dict);
				Wait(1);
			}
		}
		void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == menu_key)    //MenuKey
            {
                mainMenu.Visible = !mainMenu.Visible;
            }
			// When no one is cuffed, cuffs the first qualifying ped in the order GetNearbyPeds
			// returns them; the break keeps it to one. Otherwise it releases the captive, but only
			// when the captive is on foot, within 2 m, and neither carried nor in the trunk.
			if (e.KeyCode == cuff_key) //CuffKey
			{
				if (!cuffed)
				{
                    if (Game.Player.Character.IsInVehicle()) return;
                    Ped[] NearestPeds = World.GetNearbyPeds(Game.Player.Character, 2f);    
					foreach (Ped p in NearestPeds)
					{
                        if (p.IsInVehicle()) continue;
                        if (p != Game.Player.Character && p.IsHuman && p.IsAlive && !Kidnap.PoliceDealScript.cops.Contains(p))
						{
							CuffNpc(p);
							break;
						}
                    }
				}
                else
                {
                    if (npcin == true) return;
                    if (grabbed == true) return;
                    if (targetNpc == null) return;
                    if (!targetNpc.Exists()) return;
                    float dist = Game.Player.Character.Position.DistanceTo(targetNpc.Position);
                    if (dist < 2f)
                    {
                        Game.Player.Character.Task.PlayAnimation(dict, "a_uncuff", 8f, 2000, AnimationFlags.None);
                        Wait(1500);
                        targetNpc.CanRagdoll = true;
                        Function.Call(Hash.SET_ENABLE_HANDCUFFS, targetNpc, false);
                        targetNpc.Task.FleeFrom(Game.Player.Character);
                        targetNpc.BlockPermanentEvents = false;
                        if (targetNpc.AttachedBlip != null) targetNpc.AttachedBlip.Delete();
                        if (headprop != null && headprop.Exists()) headprop.Delete();
                        headbox_on = false;
                        cuffed = false;
						// A released ped of cop, swat or army type is handed to
						// PoliceDealScript.cuffed_cop before the reference is dropped.
						if (targetNpc.PedType == PedType.Cop || targetNpc.PedType == PedType.Swat || targetNpc.PedType == PedType.Army) Kidnap.PoliceDealScript.cuffed_cop = targetNpc;
                        targetNpc.IsPersistent = false;
                        targetNpc = null;
                    }
                }               
            }
            // Pressing grab flips grabbed. Going to true starts the carry; going to false detaches
            // the ped, waits 100 ms, then puts back the cuffs and idle clip. It does nothing while
            // the captive is in the trunk.
            if (e.KeyCode == grab_key)
            {
                if (npcin) return;
                if (cuffed == true && targetNpc.IsAlive)
                {
					float dist = Game.Player.Character.Position.DistanceTo(targetNpc.Position);
					grabbed = !grabbed;
					if (grabbed == true)
                    {
                        // grabbed stays set only when the carry starts: in range and on foot.
                        if (dist < 2f && !Game.Player.Character.IsInVehicle())
                        {
                            GrabNPC(targetNpc);
						}
                        else grabbed = false;
					}
                    else
                    {
                        if (Game.Player.Character.IsInVehicle()) return;
                        targetNpc.Task.ClearAllImmediately();
                        targetNpc.BlockPermanentEvents = true;
                        targetNpc.Detach();
                        Script.Wait(100);
						Function.Call(Hash.SET_ENABLE_HANDCUFFS, targetNpc, true);
                        targetNpc.Task.PlayAnimation(dict, "idle", 8f, -1, AnimationFlags.Loop | AnimationFlags.StayInEndFrame | AnimationFlags.ReorientWhenFinished);               
                    }
				}
            }
            // Filled by GetDimensions with the two corners of the vehicle model's bounding box.
            Vector3 min, max;
            // Requires a living, carried captive and a player on foot within 4 m of LastVehicle.
            // Each press flips npcin, loading the ped into the vehicle or taking it back onto the
            // shoulder.
            if (e.KeyCode == trunk_key)
            {
                if (targetNpc == null) return;
                
				bool nearveh = false;
				if (grabbed == true && targetNpc.IsAlive == true)
				{
                    if (Game.Player.Character.IsInVehicle()) return;
                    Vehicle veh = Game.Player.Character.LastVehicle;
					if (veh != null && veh.Exists())
					{
						float dist = Game.Player.Character.Position.DistanceTo(veh.Position);
						if (dist < 4f)
						{
							nearveh = true;
						}
						else
						{
							Notification.PostTicker("~r~You are away from vehicle", true, true);
							nearveh = false;
							return;
						}
						npcin = !npcin;
						if (npcin == true && nearveh == true)
						{
							var boneidx = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, veh, "chassis");
							veh.Model.GetDimensions(out min, out max);
							// The offsets count up from the box's low corner. For example, min.Y =
							// -2.4 and min.Z = -0.6 give y = -1.7 and z = 0.3 on the chassis bone.
							var offset_y = min.Y + 0.7f;
							var offset_z = min.Z + 0.9f;

							// Attached to the chassis bone with a 90 degree turn on Z and a
							// looping sleep clip, so the ped moves with the vehicle.
							Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, targetNpc, veh, boneidx, 0.00f, offset_y, offset_z, 0.00f, 0.00f, 90f, false, false, false, false, 2, true);
							string dict = "savebighouse@";
							string clip = "f_sleep_l_loop_bighouse";
							targetNpc.Task.PlayAnimation(dict, clip, 8f, -1, AnimationFlags.Loop);
							targetNpc.PlayAmbientSpeech("GENERIC_FRIGHTENED_HIGH");
						}
						else
						{
							// npcin has just become false, and grabbed stayed true throughout, so
							// the ped goes straight back to the shoulder carry.
							targetNpc.Detach();
							GrabNPC(targetNpc);
						}
					}
				}
				else
				{
					// Shown when the captive is not being carried or is dead.
					Notification.PostTicker("~r~You must grab the person first!", true, true);
				}
            }
            if (e.KeyCode == headbox_key)
            {
                bool nearnpc = false;
                // Works only on a captive that is not carried, which also rules out one in the
                // trunk, since grabbed stays true there.
                if (targetNpc != null && grabbed == false)
                {
                    if (Game.Player.Character.IsInVehicle()) return;
                    float dist = Game.Player.Character.Position.DistanceTo(targetNpc.Position);
                    if (dist < 2f)
                    {
                        nearnpc = true;
                    }
                    else
                    {
                        Notification.PostTicker("~r~You are away from person", true, true);
                        nearnpc = false;
                        return;
                    }
                    // Each press in range flips headbox_on, putting the sack on or taking it off.
                    headbox_on = !headbox_on;
                    if (headbox_on == true && nearnpc == true)
                    {
                        Model sack = new Model("prop_food_bag2");     // head sack
                        // Request waits up to 1000 ms; the loop then keeps waiting in 10 ms steps
                        // until the model is loaded.
                        sack.Request(1000);
                        while (!sack.IsLoaded) Wait(10);
                        int HeadBone = Function.Call<int>(Hash.GET_PED_BONE_INDEX, targetNpc, 31086);
                        // The prop is created at the player's position times two and attached to
                        // the head bone right away, so only the attach offset (0.2, 0.05, 0.05)
                        // decides where it ends up.
                        headprop = World.CreateProp(sack, Game.Player.Character.Position * 2f, true, false);
                        Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, headprop, targetNpc, HeadBone, 0.2f, 0.05f, 0.05f, -0.0f, 100f, 190f, false, false, false, false, 2, true);
                    }
                    else
                    {
                        // Reached when the flip set headbox_on back to false, removing the sack
                        // created on the previous press.
                        headprop.Delete();
                    }
                }
            }

        }
        
    }
}
