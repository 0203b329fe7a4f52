/*
 * Checks the built serial-port init program end to end. socat creates a linked pseudo-terminal
 * pair under a temp path, stty reads its speed, and the program is run through dotnet against it.
 * socat, stty and dotnet must be on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the serial-port init program as it is built, on a pseudo-terminal pair made by socat.
    /// </summary>
    public class VirtualComInitTests
    {
        /// <summary>Runs a program and returns its exit code and standard output.</summary>
        private static (int, string) Run(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output.Trim());
            }
        }

        private static int RunProgram(string arguments)
        {
            string program = Path.Combine(AppContext.BaseDirectory, "virtualcominitforMitsubishiAseri.dll");
            // Only the exit code is used.
            return Run("dotnet", "\"" + program + "\" " + arguments).Item1;
        }

        [Fact]
        public void OpensThePortAtItsDefaultsOrFailsOnAMissingOne()
        {
            string port = Path.Combine(Path.GetTempPath(), "vcom-test-" + Guid.NewGuid().ToString("N"));
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + port + "-peer");
            try
            {
                // Waits up to 50 × 100 ms = 5 s for socat to create the link.
                for (int i = 0; i < 50 && !File.Exists(port); i++) Thread.Sleep(100);
                Assert.Equal("38400", Run("stty", "-F " + port + " speed").Item2);

                // Given just a port, the program exits 0 and leaves the speed at 9600.
                Assert.Equal(0, RunProgram(port));
                Assert.Equal("9600", Run("stty", "-F " + port + " speed").Item2);
                // A path that does not exist gives a nonzero exit code, while an empty argument
                // still exits 0.
                Assert.NotEqual(0, RunProgram(port + "-missing"));
                Assert.Equal(0, RunProgram(""));
            }
            finally
            {
                // socat is stopped whether or not the assertions passed.
                socat.Kill();
            }
        }
    }
}
