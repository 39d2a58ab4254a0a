/*
 * Runs a ransom exchange for a police, SWAT or army ped held through KidnappingMod. Pressing B
 * next to that ped takes a radio. Pressing Y then plays a scripted radio call, marks a fixed deal
 * point with a flashing blip and spawns six armed SWAT units in six vehicles near it. Within 5 m
 * of the supervisor, Y opens a LemonUI menu where a price is typed and one of two hand-over
 * choices is made. The key handler and menu callbacks set the dealon, dealon2, LSPD_DEAL,
 * gives_money and uncuff_trg flags, and OnTick reads them each frame to show prompts, finish the
 * deal or turn the units on the player.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows.Forms;
using Screen = GTA.UI.Screen;
using LemonUI;
using LemonUI.Menus;
using kidnap;

namespace Kidnap
{
    public class PoliceDealScript : Script
    {

        /// <summary>
        /// Public and static, so it can be read and set outside this class. The take choice sets it
        /// to null, and nothing in this class assigns it again, yet OnTick finishes a taken deal
        /// only once it is non-null.
        /// </summary>
        public static Ped cuffed_cop = null;
        /// <summary>
        /// The path is relative to the process's current directory. The sound plays once when the Y
        /// call starts and twice more during conv.
        /// </summary>
        SoundPlayer radio = new SoundPlayer(@"scripts/sounds/radio.wav");
        /// <summary>
        /// dealon is set when the radio is taken with B. dealon2 is false only between that pickup
        /// and the radio call, so !dealon2 &amp;&amp; dealon means a call is ready. Every ending
        /// resets them to false and true, which is the starting state.
        /// </summary>
        bool dealon; bool dealon2 = true; Vehicle veh;
        Vehicle veh2;
        /// <summary>
        /// veh4 is the FBI2 that carries the supervisor; a freed cop is sent to its right rear
        /// seat.
        /// </summary>
        Vehicle veh3, veh4, veh5, veh6;
        /// <summary>
        /// True from the end of conv until the deal ends. While it is set, OnTick watches the units
        /// and shows the supervisor prompts.
        /// </summary>
        private bool LSPD_DEAL;
        /// <summary>
        /// The supervisor ped, created by spawn_cops. Reads of fbi.Position are guarded by
        /// LSPD_DEAL, which conv sets just before spawning.
        /// </summary>
        Ped fbi;
        /// <summary>
        /// Filled by spawn_cops in the order veh, veh2, veh3, veh4, veh5, veh6; OnTick pairs it
        /// with cops by index.
        /// </summary>
        List<Vehicle> vehs = new List<Vehicle>();
        /// <summary>
        /// Static and shared. It holds the supervisor first, then the five other units; OnAborted
        /// deletes whatever is still listed.
        /// </summary>
        public static List<Ped> cops = new List<Ped>();
        /// <summary>
        /// Set after the kill-choice hand-off. While it is set, OnTick turns every unit on the
        /// player once targetNpc is null or dead.
        /// </summary>
        private bool gives_money;
        /// <summary>
        /// Set by the take choice. OnTick polls it each frame until the captive is released or the
        /// player strays.
        /// </summary>
        private bool uncuff_trg;

        /// <summary>
        /// Registers the three handlers and builds the menu inside an ObjectPool; the menu is drawn
        /// and handles input only through pool.Process in OnTick.
        /// </summary>
        public PoliceDealScript()
        {
            Tick += OnTick;
            KeyDown += OnKeyDown;
            Aborted += OnAborted;
            pool = new ObjectPool();
            mainMenu = new NativeMenu("~r~LSPD DEAL", "Your Deal Your Way");
            pool.Add(mainMenu);
            AddItems();
        }
        /// <summary>
        /// Opens the on-screen keyboard and yields one frame at a time with Wait(0) until
        /// UPDATE_ONSCREEN_KEYBOARD reports a nonzero status, then returns the keyboard's result
        /// text. maxLength limits how many characters can be typed.
        /// </summary>
        public string GetUserInput(string windowTitle, string defaultText, int maxLength)
        {
            Function.Call(Hash.DISPLAY_ONSCREEN_KEYBOARD, 6, windowTitle, "", defaultText, "", "", "", maxLength);

            while (Function.Call<int>(Hash.UPDATE_ONSCREEN_KEYBOARD) == 0)
            {
                Wait(0);
            }
            return Function.Call<string>(Hash.GET_ONSCREEN_KEYBOARD_RESULT);
        }
        /// <summary>
        /// Zero means no amount is set, and both hand-over choices refuse while it stays zero.
        /// </summary>
        private int price = 0;
        private NativeMenu mainMenu;
        private ObjectPool pool;

        private void AddItems()
        {
            var put_money = new NativeItem("Set Deal Money Amount", "How much money for the officer?");
            var kill = new NativeItem("~r~Kill the officer and get the money", "~r~Selecting this option means you will kill the officer you kidnapped and take the offer from the lspd and flee\n\n(YOU CAN DO SOMETHING ELSE MAYBE?!)");
            var take = new NativeItem("~g~Take the officer and the money", "~g~Selecting this option means you will take the officer and the money and flee\n\n(YOU CAN DO SOMETHING ELSE MAYBE?!)");


            mainMenu.Add(put_money);
            mainMenu.Add(kill);
            mainMenu.Add(take);

            put_money.Activated += (sender, e) =>
            {
                // Non-numeric or empty input fails TryParse. So does a ten-digit entry such as
                // 9999999999, which is above int.MaxValue (2147483647). Any parsed value other
                // than zero, negative ones included, counts as set.
                if (int.TryParse(GetUserInput("Enter Amount", "1000", 10), out int result))
                {
                    Notification.PostTicker($"Deal amount set to: ~g~${result}", true, true);
                    price = result;
                    Screen.ShowSubtitle($"~b~You:~w~ The deal money will be ~g~${price}~w~, any problem you got?", 8000);
                    // For example, 2000000 first shows the "set" ticker, then the supervisor line
                    // replaces your subtitle and price returns to 0, so both choices refuse until
                    // a new amount is entered. Exactly 1500000 is kept.
                    if (price > 1500000)
                    {
                        Screen.ShowSubtitle("~y~Supervisor:~w~ I am not gonna offer that at all, change the price please", 8000);
                        price = 0;
                    }
                }
                else
                {
                    Notification.PostTicker("~r~Invalid number entered!", true, true);
                }
            };
            kill.Activated += (sender, e) => {
                if (price == 0)
                {
                    Notification.PostTicker("~r~Please set deal money amount", true, true);
                }
                else
                {
                    // While KidnappingMod.npcin is true, the supervisor refuses and no state
                    // changes.
                    if (kidnap.KidnappingMod.npcin)
                    {
                        Screen.ShowSubtitle("~y~Supervisor:~w~ I don't see the officer, i need to see the officer", 8000);
                    }
                    else
                    {
                         Screen.ShowSubtitle("~b~You: ~w~I will give you the officer, but first hand me the money", 8000);
                         // These waits run inside a menu callback raised from pool.Process in
                         // OnTick. The rest of this script's tick checks are therefore held for
                         // the 16 s of dialogue and the 2.5 s hand-off that follows.
                         Wait(8000);
                         Screen.ShowSubtitle("~y~Supervisor: ~w~Alright i will agree on this, but any move or any wrong action the deal will be fucked, understood?", 8000);
                         Wait(8000);
                         Screen.ShowSubtitle("~b~You: ~w~OKAY PIGGY HAND THE MONEY!", 8000);

                         string dict = "mp_common";
                         string animName = "givetake1_b";

                         Model model = new Model("prop_money_bag_01");
                         // Request gives the load a 1000 ms timeout, but the loop below keeps
                         // waiting in 10 ms steps with no limit until the model is loaded.
                         model.Request(1000);

                         while (!model.IsLoaded)
                         {
                             Wait(10);
                         }

                         Function.Call(Hash.REQUEST_ANIM_DICT, dict);
                         // Polls at most 100 times at 10 ms, about 1 s, and then continues whether
                         // or not the dictionary has loaded.
                         for (int i = 0; !Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, dict) && i < 100; i++)
                         {
                             Wait(10);
                         }

                        
                        
                      // The bag is created at the player's position and then attached to the
                      // supervisor on the bone looked up from 57005, with the offset and rotation
                      // given.
                      var prop = World.CreateProp(model, Game.Player.Character.Position, true, false);
                         
                      int boneIndex = Function.Call<int>(Hash.GET_PED_BONE_INDEX, fbi.Handle, 57005);
                      Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, prop.Handle, fbi.Handle, boneIndex,
                            0.12f, 0.05f, 0.03f,
                            -60f, 0f, 0f,
                            false, false, false,
                            false, 2, true);

                      // Both peds play the same 2500 ms clip, and the bag is deleted right after
                      // the matching wait, so it exists only during the exchange.
                      fbi.Task.PlayAnimation(dict, animName, 8.0f, -8.0f, 2500, AnimationFlags.None, 0f);
                      Game.Player.Character.Task.PlayAnimation(dict, animName, 8.0f, -8.0f, 2500, AnimationFlags.None, 0f);
                      Wait(2500);
                      prop.Delete();
                         
                       
                      
                      // The kill choice changes no captive state; from here OnTick starts combat
                      // if targetNpc becomes null or dead while gives_money is set.
                      Screen.ShowSubtitle("~y~Supervisor:~w~ Okay, the money with you, give me the officer", 8000); gives_money = true;
                    }
                    
                    
                }
            };
            take.Activated += (sender, e) => {
                // The same price and npcin checks as the kill choice, followed by the same bag
                // hand-off.
                if (price == 0)
                {
                    Notification.PostTicker("~r~Please set deal money amount", true, true);
                }
                else
                {
                   if(kidnap.KidnappingMod.npcin)
                   {
                                 Screen.ShowSubtitle("~y~Supervisor:~w~ I don't see the officer, i need to see the officer", 8000);
                   }
                   else
                   {
                           Screen.ShowSubtitle("~y~Supervisor:~w~ Alright Take", 8000);


                        string dict = "mp_common";
                        string animName = "givetake1_b";

                        Model model = new Model("prop_money_bag_01");
                        model.Request(1000);

                        while (!model.IsLoaded)
                        {
                            Wait(10);
                        }

                        Function.Call(Hash.REQUEST_ANIM_DICT, dict);
                        for (int i = 0; !Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, dict) && i < 100; i++)
                        {
                            Wait(10);
                        }



                        var prop = World.CreateProp(model, Game.Player.Character.Position, true, false);

                        int boneIndex = Function.Call<int>(Hash.GET_PED_BONE_INDEX, fbi.Handle, 57005);
                        Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, prop.Handle, fbi.Handle, boneIndex,
                              0.12f, 0.05f, 0.03f,
                              -60f, 0f, 0f,
                              false, false, false,
                              false, 2, true);

                        fbi.Task.PlayAnimation(dict, animName, 8.0f, -8.0f, 2500, AnimationFlags.None, 0f);
                        Game.Player.Character.Task.PlayAnimation(dict, animName, 8.0f, -8.0f, 2500, AnimationFlags.None, 0f);
                        Wait(2500);
                        prop.Delete();



                        Screen.ShowSubtitle("~y~Supervisor:~w~ Alright free the officer", 8000);
                        // Clearing it makes OnTick's completing branch wait until a cop is
                        // assigned here again while the captive is not cuffed.
                        cuffed_cop = null;
                        uncuff_trg = true;
                   }
                    
                }
            };
        }


      



        /// <summary>
        /// Deletes every vehicle and unit still listed when the script is aborted. The lists are
        /// emptied after a successful deal, so only units from an unfinished deal are removed.
        /// </summary>
        private void OnAborted(object sender, EventArgs e)
        {
            if (vehs.Count > 0)
            {
                foreach (var iveh in vehs)
                {
                    iveh.Delete();
                }
            }
            if (cops.Count > 0)
            {
                foreach (var ipeds in cops)
                {
                    ipeds.Delete();
                }
            }
        }
          
        private void OnTick(object sender, EventArgs e)
        {
            // Runs first each tick so the menu draws and its Activated callbacks fire before the
            // deal checks.
            pool.Process();
            if(LSPD_DEAL)
            {
                // Any listed unit that is fighting the player ends the deal: the blip is deleted
                // and every flag returns to its starting value. The ticker is posted once for each
                // unit found fighting.
                foreach(var d in cops)
                {
                    if(d.IsInCombatAgainst(Game.Player.Character))
                    {
                             
                        KidnappingMod.DealBlip.Delete(); Notification.PostTicker("~r~LSPD HAS ATTACKED!, ~y~DEAL ENDED!", true, true); dealon = false; dealon2 = true;
                            LSPD_DEAL = false;
                            uncuff_trg = false; gives_money = false;
                     }
                }
            }
            if(uncuff_trg)
            {
                   // While the captive is still held (grabbed) or npcin is true, the player has to
                   // stay within 15 m of the deal point. Once released (cuffed_cop set), the else
                   // branch completes the deal.
                   if(kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.grabbed || kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.npcin)
                   {
                    // The same coordinates as the blip set in conv.
                    Vector3 Position_deal = new Vector3(-337.7916f, -1377.072f, 31.2957f);
                    Ped player = Game.Player.Character;
                    // Straying more than 15 m from the deal point while the captive is still held
                    // sends every unit into combat and ends the deal.
                    if (player.Position.DistanceTo(Position_deal) > 15f)
                    {
                        Notification.PostTicker("~r~LSPD HAS ATTACKED!, ~y~DEAL ENDED!", true, true);
                        foreach (var d in cops)
                        {
                            d.Task.Combat(player);
                            KidnappingMod.DealBlip.Delete();
                            LSPD_DEAL = false; dealon = false; dealon2 = true;
                            uncuff_trg = false;
                        }

                    }
                   }
                   else if(!kidnap.KidnappingMod.cuffed && cuffed_cop != null)
                   {
                    // Clears the freed cop's tasks so the walk to veh4's right rear seat takes
                    // effect.
                    cuffed_cop.Task.ClearAll();
                    cuffed_cop.Task.EnterVehicle(veh4,VehicleSeat.RightRear,-1,1f,0);

                     KidnappingMod.DealBlip.Delete();
                     LSPD_DEAL = false; dealon = false; dealon2 =true;
                     Notification.PostTicker("~g~Deal ended successfully", true, true);
                    // Units lose persistence, which leaves their removal to the game once they are
                    // no longer needed.
                    uncuff_trg = false; foreach(var b in cops) { b.IsPersistent = false;b.MarkAsNoLongerNeeded();}

                    // Each unit is sent to drive the vehicle at the same index. The supervisor, at
                    // index 0, goes to veh (the first Riot) rather than veh4, and cop01 goes to
                    // veh2.
                    for (int i = 0; i < cops.Count; i++)
                    {
                        Ped ped = cops[i];
                        if (i < vehs.Count)
                        {
                            Vehicle vehicle = vehs[i];
                            if (ped != null && vehicle != null)
                            {
                                ped.Task.ClearAll();
                                ped.Task.EnterVehicle(vehicle, VehicleSeat.Driver);
                            }
                            // As soon as any listed unit is seated in a vehicle, both lists are
                            // emptied. The outer loop then stops because cops.Count becomes 0, and
                            // OnAborted and spawn_cops no longer see these units.
                            foreach (var cop in cops)
                            {
                                if(cop.IsInVehicle())
                                {
                                    cops.Clear();
                                    vehs.Clear();
                                    break;
                                }
                            }
                        }
                    }
                   }
                    
                        
                     
                   
                   
            }
             // && binds tighter than ||. When targetNpc is null the first half is true, and when
             // gives_money is false both halves fail before IsDead is read.
             if(gives_money && kidnap.KidnappingMod.targetNpc == null || gives_money && kidnap.KidnappingMod.targetNpc.IsDead)
             {

                foreach(var h in cops)
                {
                    h.Task.Combat(Game.Player.Character);
                    KidnappingMod.DealBlip.Delete();
                    gives_money = false;
                    LSPD_DEAL = false; dealon = false; dealon2 = true;
                }
             }
            // The same ped-type test as the B key. The search prompt shows only within 1.5 m of
            // the captive and before the radio is taken.
            if(kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.COP || kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.SWAT
                || kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.ARMY)
            {
                if(!dealon)
                {
                    if(Game.Player.Character.Position.DistanceTo(kidnap.KidnappingMod.targetNpc.Position) < 1.5f)
                    {
                        Screen.ShowHelpText("Press ~b~B~w~ to search for police devices");
        
                    }
                }
            }
            // The call prompt shows only in the window after the radio is taken and before the
            // call is made.
            if(kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.COP || kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.SWAT
                || kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.ARMY)
            {
                if(!dealon2 && dealon)
                {
                    if(Game.Player.Character.Position.DistanceTo(kidnap.KidnappingMod.targetNpc.Position) < 1.5f)
                    {
                        Screen.ShowHelpText("Press ~y~Y~w~ to make a deal with the lspd on the officer");
                        



                    }
                }
            }
            // With no living captive, coming within 5 m of the supervisor arms every unit, orders
            // it to aim and then fight, and ends the deal.
            if(LSPD_DEAL && kidnap.KidnappingMod.targetNpc == null || LSPD_DEAL && kidnap.KidnappingMod.targetNpc.IsDead)
            {
                     var player = Game.Player.Character;
                       if(player.Position.DistanceTo(fbi.Position) < 5f)
                       {
                          Screen.ShowSubtitle("~y~Supervisor:~w~ Where is the officer?",8000);
                                                    foreach (var m in cops)
                           {
                                     m.Weapons.Select(WeaponHash.AssaultRifle);
                             m.Task.AimGunAtEntity(Game.Player.Character, -1, false);
                                     m.Task.Combat(player);
                            }
                            dealon = false; dealon2 = true; LSPD_DEAL = false;
                            uncuff_trg = false;
                       }
                    
                
            }
            // With a living captive, the prompts guide the player to the supervisor. The
            // supervisor's van spawns about 18 m south of the deal point, so standing on the point
            // shows "get closer" until the player is within 5 m of him.
            if(LSPD_DEAL && kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.IsAlive)
            {
                 Vector3 Position_deal = new Vector3(-337.7916f, -1377.072f, 31.2957f);
                var player = Game.Player.Character;
                  var supervisor_dist = player.Position.DistanceTo(fbi.Position);
                 var deal_dist = player.Position.DistanceTo(Position_deal);
                       if(supervisor_dist < 5f)
                       {
                           Screen.ShowHelpText("Press ~y~Y~w~ to speak with supervisor");
                           
                       }
                       else if(deal_dist < 10f)
                   {
                       Screen.ShowHelpText("~r~Get closer to the supervisor");
                   }
                   
                
            }
        }
        /// <summary>
        /// Creates three Riot vans, one FBI2 and two FBI cars with headings in degrees, puts a SWAT
        /// ped in each, and lists them all in cops and vehs. The supervisor rides as the FBI2's
        /// passenger and the others as drivers.
        /// </summary>
        void spawn_cops()
        {
            Vector3 cop1 = new Vector3(-338.0234f,-1405.143f,30.3263f);
            Vector3 cop2 = new Vector3(-326.7516f, -1402.002f, 31.7673f);
            Vector3 cop3 = new Vector3(-350.5757f, -1406.742f, 29.8128f);
            Vector3 fbi1 = new Vector3(-336.7224f, -1395.288f, 30.7478f);
            Vector3 cop4 = new Vector3(-331.4951f, -1407.083f, 30.3550f);
            Vector3 cop5 = new Vector3(-344.7716f, -1410.578f, 29.6960f);

            // A deal that ended in an attack leaves its units listed; they are let go here, or
            // their fight would end this deal at once.
            foreach (var c in cops) c.MarkAsNoLongerNeeded();
            foreach (var v in vehs) v.MarkAsNoLongerNeeded();
            cops.Clear(); vehs.Clear();
            veh = World.CreateVehicle(VehicleHash.Riot, cop1, 108.2526f);
            veh2 = World.CreateVehicle(VehicleHash.Riot, cop2, 285.9788f);
            veh3 = World.CreateVehicle(VehicleHash.Riot, cop3, 91.4521f);
            veh4 = World.CreateVehicle(VehicleHash.FBI2,fbi1,91.2990f);
            veh5 = World.CreateVehicle(VehicleHash.FBI, cop4, 101.2848f);
            veh6 = World.CreateVehicle(VehicleHash.FBI, cop5, 95.3102f);
            vehs.Add(veh);
            vehs.Add(veh2);
            vehs.Add(veh3);
            vehs.Add(veh4);
            vehs.Add(veh5);
            vehs.Add(veh6);
            fbi = veh4.CreatePedOnSeat(VehicleSeat.Passenger, PedHash.Swat01SMY);
            cops.Add(fbi);
            var cop01 = veh5.CreatePedOnSeat(VehicleSeat.Driver,PedHash.Swat01SMY);
            cops.Add(cop01);
            var cop02 = veh6.CreatePedOnSeat(VehicleSeat.Driver, PedHash.Swat01SMY);
            cops.Add(cop02);
            var cop03 = veh.CreatePedOnSeat(VehicleSeat.Driver, PedHash.Swat01SMY);
            cops.Add(cop03);
            var cop04 = veh2.CreatePedOnSeat(VehicleSeat.Driver, PedHash.Swat01SMY);
            cops.Add(cop04);
            var cop05 = veh3.CreatePedOnSeat(VehicleSeat.Driver, PedHash.Swat01SMY);
            cops.Add(cop05);

            foreach (var v in vehs)
            {
                // Sirens are set through both the property and the native, and engines are left
                // running.
                v.IsSirenActive = true;
                Function.Call(Hash.SET_VEHICLE_SIREN, v, true);
                v.IsEngineRunning = true;

            }
            // Each unit is told to leave its vehicle and is given an equipped assault rifle with
            // 400 rounds. The 700 ms wait per unit makes the loop take about 4.2 s for six units.
            foreach (var ped in cops)
            {
                ped.Task.LeaveVehicle();

                ped.Weapons.Give(WeaponHash.AssaultRifle, 400, true, true);
                // Reassigned on each pass, so the supervisor ends up in the relationship group of
                // the last listed unit, cop05.
                fbi.RelationshipGroup = ped.RelationshipGroup;
                Wait(700);
                // Restarted on every pass; the last start loops on the upper body until another
                // task replaces it.
                fbi.Task.PlayAnimation("anim@amb@casino@hangout@ped_male@stand@02b@idles", "idle_a", 8.0f, -8.0f, -1, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly, 0f);
            }
        }
        /// <summary>
        /// Plays five subtitle lines with 8 s waits between them, about 40 s in all, with two radio
        /// plays. It then clears the player's tasks, places the flashing deal blip, marks the deal
        /// active and spawns the units.
        /// </summary>
        void conv()
        {
             string dict = "random@arrests";
            string animName = "generic_radio_chatter";
            
           
             
            
              Screen.ShowSubtitle("~b~You:~w~ Yo ~r~LSPD bi###~w~, i have kidnapped an officer, the deal will be at ******, if no one gonna be in there the officer will be gone",8000);
              Wait(8000);
              Screen.ShowSubtitle("~y~LSPD Supervisor:~w~ HEY! wait wait, who are you AND HOW DO YOU SPEAK IN THE CHANNEL?",8000);
              Wait(8000);
              Screen.ShowSubtitle("~b~You:~w~ IT DOESNT MATTER, YOUR OFFICER IS IMPORTANT, I DONT SPEAK MORE, HURRY OR THE OFFICER WILL DIE!",8000);
                radio.Play();
                Game.Player.Character.Task.PlayAnimation(dict, animName, 8.0f, -1, AnimationFlags.UpperBodyOnly);

                Wait(8000);
              Screen.ShowSubtitle("~y~LSPD Supervisor:~w~ Alright alright we will be at the deal area as soon as possbile, just dont hurt the officer",8000);
              Wait(8000);
              Screen.ShowSubtitle("~b~You:~w~ NO TIME!, GET YOUR PIGS THERE NOW!",8000);
                radio.Play();
                Game.Player.Character.Task.PlayAnimation(dict, animName, 8.0f, -1, AnimationFlags.UpperBodyOnly);

                Wait(8000);
               
                Game.Player.Character.Task.ClearAll();

         
                
            
                // Stored on KidnappingMod so every ending in OnTick can delete it.
                KidnappingMod.DealBlip = World.CreateBlip(new Vector3(-337.7916f, -1377.072f, 31.2957f));
                KidnappingMod.DealBlip.Sprite = BlipSprite.Standard;
                KidnappingMod.DealBlip.Color = BlipColor.Blue;
                KidnappingMod.DealBlip.Name = "LSPD DEAL";
                Function.Call(Hash.SET_BLIP_FLASHES, KidnappingMod.DealBlip.Handle, true);
                // dealon2 and LSPD_DEAL are set before the units spawn; together with dealon they
                // form the state the supervisor prompts and the menu key require.
                dealon2 = true;
                LSPD_DEAL = true;
                Screen.ShowHelpText("go to the deal location (FLASHING BLIP)",8000);
                
                spawn_cops();

        }
        /// <summary>
        /// B takes the radio; Y either makes the call or, once the deal is active, opens the menu
        /// near the supervisor.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            
            if (e.KeyCode == Keys.B)
            {
                // Once the radio is taken, B is ignored until an ending resets dealon.
                if (dealon)
                {
                    return;
                }
                if (kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.COP || kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.SWAT
                || kidnap.KidnappingMod.targetNpc != null && kidnap.KidnappingMod.targetNpc.PedType == PedType.ARMY)
                {
                    var player = Game.Player.Character;
                    if(player.Position.DistanceTo(kidnap.KidnappingMod.targetNpc.Position) < 1.5f)
                    {
                         player.Task.PlayAnimation("missheist_agency2aig_13", "pickup_briefcase", 8.0f, -8.0f, 2000, AnimationFlags.UpperBodyOnly, 0f);
                         Notification.PostTicker("~b~You stealed the police radio", true, true);
                         dealon = true;
                         // For these 300 ms, dealon and dealon2 are both true and LSPD_DEAL is
                         // false, so neither Y branch matches.
                         Wait(300);
                         dealon2 = false;
                        
                        
                        
                    }
                }
            }
            // Matches only in the ready state left by the B pickup; conv then runs to completion
            // inside this handler.
            if (e.KeyCode == Keys.Y && !dealon2 && dealon)
            {
                    string dict = "random@arrests";
            string animName = "generic_radio_chatter";
                var plyr = Game.Player.Character;
                 // Loaded here, before the call's three plays: Mono's Play loads on the thread pool, and loads at once clash.
                 radio.Load();
                 radio.Play();
                plyr.Task.PlayAnimation(dict, animName, 8.0f, -1, AnimationFlags.UpperBodyOnly);
                

                conv();

            }
            // conv has just set all three flags, so the same Y press reaches this test. It opens
            // the menu only if the player is already within 5 m of the supervisor; otherwise a
            // later press near him does.
            if(e.KeyCode == Keys.Y && dealon2 && dealon && LSPD_DEAL)
            {
                if(Game.Player.Character.Position.DistanceTo(fbi.Position) < 5f)
                {
                    Screen.ShowSubtitle("~y~Supervisor:~w~ Here you are, what we can offer?, fucking rat", 5000);
                    mainMenu.Visible = true;
                }
            }
              
           
        }
    }
}
