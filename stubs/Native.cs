// Stand-in for GTA.Native of the game's .NET script host API (ScriptHookVDotNet v3): the natives the
// scripts call, applied to the stand-in world of GTA.cs.
using System;
using System.Linq;
using GTA.Math;
using GTA.UI;

namespace GTA.Native
{
    /// <summary>
    /// These members take the values 0, 1, 2 and onward, where the library's carry the natives'
    /// hashes.
    /// </summary>
    public enum Hash : ulong
    {
        ATTACH_ENTITY_TO_ENTITY, DISPLAY_ONSCREEN_KEYBOARD, GET_ENTITY_BONE_INDEX_BY_NAME, GET_ONSCREEN_KEYBOARD_RESULT,
        GET_PED_BONE_INDEX, HAS_ANIM_DICT_LOADED, REQUEST_ANIM_DICT, SET_BLIP_FLASHES, SET_CURRENT_PED_WEAPON,
        SET_ENABLE_HANDCUFFS, SET_VEHICLE_SIREN, UPDATE_ONSCREEN_KEYBOARD
    }

    public static class Function
    {
        /// <summary>
        /// The on-screen keyboard's text: the host's next input line, null once input has ended.
        /// </summary>
        static string keyboardText;

        public static void Call(Hash hash, params object[] arguments) => Invoke(hash, arguments);

        public static T Call<T>(Hash hash, params object[] arguments) => (T)Invoke(hash, arguments);

        static object Invoke(Hash hash, object[] arguments)
        {
            switch (hash)
            {
                case Hash.SET_ENABLE_HANDCUFFS:
                    ((Ped)World.EntityOf(arguments[0])).IsCuffed = (bool)arguments[1];
                    break;
                case Hash.SET_CURRENT_PED_WEAPON:
                    ((Ped)World.EntityOf(arguments[0])).Weapons.Current = (WeaponHash)Convert.ToUInt32(arguments[1]);
                    break;
                case Hash.ATTACH_ENTITY_TO_ENTITY:
                    World.EntityOf(arguments[0]).AttachTo(World.EntityOf(arguments[1]), new Vector3((float)arguments[3], (float)arguments[4], (float)arguments[5]));
                    break;
                case Hash.REQUEST_ANIM_DICT:
                    World.AnimDicts.Add((string)arguments[0]);
                    break;
                case Hash.HAS_ANIM_DICT_LOADED:
                    return World.AnimDicts.Contains((string)arguments[0]);
                case Hash.GET_PED_BONE_INDEX:
                case Hash.GET_ENTITY_BONE_INDEX_BY_NAME:
                    return new PedBoneCollection()[Bone.SkelRoot].Index;
                case Hash.SET_BLIP_FLASHES:
                    World.Blips.First(b => b.Handle == (int)arguments[0]).IsFlashing = (bool)arguments[1];
                    break;
                case Hash.SET_VEHICLE_SIREN:
                    ((Vehicle)World.EntityOf(arguments[0])).IsSirenActive = (bool)arguments[1];
                    break;
                case Hash.DISPLAY_ONSCREEN_KEYBOARD:
                    Screen.Write("keyboard", (string)arguments[1]);
                    // Here the typed text is the host's next input line, read at once, so the
                    // keyboard is never still being edited, as in the game while the player types.
                    keyboardText = Console.In.ReadLine();
                    int maxLength = (int)arguments[7];
                    if (keyboardText?.Length > maxLength) keyboardText = keyboardText.Substring(0, maxLength);
                    break;
                case Hash.UPDATE_ONSCREEN_KEYBOARD:
                    return keyboardText != null ? 1 : 2;
                case Hash.GET_ONSCREEN_KEYBOARD_RESULT:
                    return keyboardText;
            }
            return null;
        }
    }
}
