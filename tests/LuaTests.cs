/*
 * Runs Lua scripts against a connected Dummy radio through the Interface bridge. Each test gets a
 * radio registered with Lua, sends it script text or a script file, checks both the returned
 * values and the radio's own state, then disconnects the radio. Failures are expected as a null
 * result with the exception in the out parameter.
 */
using System;
using System.IO;
using RalsaRex.NLua;
using RalsaRex.RCF;
using Xunit;

namespace RalsaRex.Tests
{
    public class LuaTests
    {
        private readonly Radio radio;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a freshly connected
        /// radio that its scripts reach as rhRadio.
        /// </summary>
        public LuaTests()
        {
            Interface.Init();
            radio = new Radio(null, new RadioState());
            radio.LoadDriver(Radio.Drivers.Dummy);
            Exception ex;
            Assert.True(radio.Connect("", 0, out ex));
            Interface.AddRadioToLua(radio);
        }

        [Fact]
        public void DoString_ReadsAndSetsThroughTheRadio()
        {
            Exception ex;
            var r = Interface.DoString("rhRadio:SetFrequencyA('14074000') return rhRadio:RadioState():GetFrequencyA(), rhRadio:GetName()", out ex);
            Assert.Null(ex);
            Assert.Equal(new object[] { "14074000", "Dummy" }, r);
            Assert.Equal("14074000", radio.RadioState().GetFrequencyA());
            radio.Disconnect();
        }

        [Fact]
        public void DoFile_RunsAScriptAgainstTheRadio()
        {
            // A GUID in the name keeps concurrent runs from sharing the file, and finally deletes
            // it even when an assert fails.
            var file = Path.Combine(Path.GetTempPath(), "rcforb-" + Guid.NewGuid().ToString("N") + ".lua");
            File.WriteAllText(file, "rhRadio:SetButton('NB', '1')\nlocal Math = import('System').Math\nreturn rhRadio:RadioState():GetButton('NB'), Math.Max(2, 3)");
            try
            {
                Exception ex;
                var r = Interface.DoFile(file, out ex);
                Assert.Null(ex);
                Assert.Equal("1", r[0]);
                // Convert.ToInt64 accepts whichever numeric type the bridge hands back for
                // Math.Max.
                Assert.Equal(3L, Convert.ToInt64(r[1]));
                Assert.Equal("1", radio.RadioState().GetButton("NB"));
            }
            finally
            {
                File.Delete(file);
                radio.Disconnect();
            }
        }

        [Fact]
        public void Errors_ComeBackInEx()
        {
            Exception ex;
            Assert.Null(Interface.DoString("error('boom')", out ex));
            Assert.Contains("boom", ex.Message);
            Assert.Null(Interface.DoString("rhRadio:NoSuchMethod()", out ex));
            Assert.NotNull(ex);
            Assert.Null(Interface.DoFile("/nonexistent/script.lua", out ex));
            Assert.NotNull(ex);
            radio.Disconnect();
        }
    }
}
