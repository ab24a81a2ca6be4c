/*
 * Hosts one shared NLua interpreter and lets Lua scripts reach device interfaces through it. Init
 * must run first. If it fails, pLuaVM stays null, the Add methods do nothing, and DoString and
 * DoFile return null. Each Add method publishes a device as a fixed Lua global for later scripts.
 * Script errors are caught and returned through an out parameter instead of being thrown.
 */
using System;
using System.Collections;
using System.Timers;
using RalsaRex.RCF;

namespace RalsaRex.NLua
{
    public class Interface
    {
        /// <summary>
        /// Null means no usable interpreter. Because the field is public, code outside this class
        /// can reach or replace it.
        /// </summary>
        public static global::NLua.Lua pLuaVM = null;

        private static Hashtable events = new Hashtable();

        /// <summary>
        /// A second call keeps the existing interpreter and any globals already set on it.
        /// </summary>
        public static void Init()

        {
            try
            {
                if (pLuaVM == null)
                {   pLuaVM = new global::NLua.Lua(true);
                    // Lets scripts use import to reach .NET assemblies and types.
                    pLuaVM.LoadCLRPackage();
                }

            }
            catch (System.Exception)
            {   pLuaVM = null;
            }
        }

        public static void AddRadioToLua(IRadio radio)
        {
            // Each call overwrites the global, so scripts see only the device passed most
            // recently.
            if (pLuaVM != null)
            {   pLuaVM["rhRadio"] = radio;
            }
        }

        public static void AddAmpToLua(IAmp amp)
        {
            if (pLuaVM != null)
            {
                pLuaVM["rhAmp"] = amp;
            }
        }

        public static void AddRotatorToLua(IRotator rot)
        {
            if (pLuaVM != null)
            {
                pLuaVM["rhRotator"] = rot;
            }
        }

        public static void AddRelayToLua(IRelay rly)
        {
            if (pLuaVM != null)
            {
                pLuaVM["rhRelay"] = rly;
            }
        }

        public static void AddTunerToLua(ITuner tnr)
        {
            if (pLuaVM != null)
            {
                pLuaVM["rhTuner"] = tnr;
            }
        }

        public static void AddMeterToLua(IMeter mtr)
        {
            if (pLuaVM != null)
            {
                pLuaVM["rhMeter"] = mtr;
            }
        }




        public static object[] DoString(string s, out Exception ex)
        {
            object[] rtnVal = null;
            ex = null;

            if (pLuaVM != null)
            {   try
                {
                    // "chunk" is the name Lua shows for this code in error messages.
                    rtnVal = pLuaVM.DoString(s, "chunk");
                    
                }
                catch (System.Exception e1)
                {
                    // Callers detect failure by a non-null ex, because rtnVal is also null when no
                    // interpreter exists.
                    ex = e1;
                    rtnVal = null;
                }
            }

            return rtnVal;
        }

        public static object[] DoFile(string s, out Exception ex)
        {   object[] rtnVal = null;
            ex = null;

            if (pLuaVM != null)
            {
                try
                {
                    rtnVal = pLuaVM.DoFile(s);
                }
                catch (System.Exception e1)
                {
                    ex = e1;
                    rtnVal = null;
                }
            }

            return rtnVal;

        }
    }
}
