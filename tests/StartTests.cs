using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// The host as a user starts it: both scripts are created and tick, and the call to the police
        /// goes on after the radio, which plays on a thread-pool thread.
        /// </summary>
        [Fact]
        public void HostStartsBothScriptsAndGoesOnAfterTheRadioCall()
        {
            var start = new ProcessStartInfo("mono", "Host.exe")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write("ped Cop\nkey E\nkey B\nkey Y\n");
                host.StandardInput.Flush();
                Thread.Sleep(1000);
                host.StandardInput.Write("look\nquit\n");
                host.StandardInput.Close();
                string shown = host.StandardOutput.ReadToEnd();
                host.StandardError.ReadToEnd();
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
                Assert.Contains("[ticker] KidnappedMod V3.10 Loaded", shown);
                Assert.Contains("[help] Press B to search for police devices", shown);
                Assert.Contains("blip LSPD DEAL at (-337.79, -1377.07, 31.3)", shown);
            }
        }
    }
}
