namespace MWLLLauncher.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;
    using Xunit;

    /// <summary>
    /// Runs the example in a process of its own each time, since the handler keeps the confirmed login
    /// for the life of the process, with the settings and the WMI stand-in's files in a fresh folder.
    /// </summary>
    public class GameSpyLoginHandlerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string Root = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        private void Write(string RelativePath, string Text)
        {
            string FilePath = Path.Combine(Root, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, Text);
        }

        private string[] RunExample()
        {
            ProcessStartInfo Start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "MWLLLauncher.Example.dll"));
            Start.RedirectStandardOutput = true;
            // On Linux, .NET takes ApplicationData from XDG_CONFIG_HOME, so the settings are read
            // from and saved to Root/MWLLLauncher/user.config.
            Start.Environment["XDG_CONFIG_HOME"] = Root;
            Start.Environment["WMI_ROOT"] = Root;
            using (Process Example = Process.Start(Start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe; the split leaves an empty last element after the final newline.
                string Output = Example.StandardOutput.ReadToEnd();
                Example.WaitForExit();
                return Output.Split('\n');
            }
        }

        [Fact]
        public void MachineHashGivesTheSameNameFromSerialMacAndInstallId()
        {
            Write("MWLLLauncher/user.config", "GSUsername=MWLLoldname\nGSPassword=tok-77\n");
            Write("sys/class/dmi/id/board_serial", "SERIAL-1\n");
            Write("etc/machine-id", "0123abcd\n");
            string Mac = string.Empty;
            foreach (NetworkInterface Interface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // The expected hash uses the last interface with a non-empty address.
                if (Interface.GetPhysicalAddress().ToString() != string.Empty) Mac = Interface.GetPhysicalAddress().ToString();
            }
            string Hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("SERIAL-1" + Mac + "0123abcd")));

            string[] Output = RunExample();

            // The name is "MWLL" plus hash characters 4 through 17, 18 characters in all.
            Assert.Equal("MWLL" + Hash.Substring(4, 14), Output[0]);
            Assert.Equal("tok-77", Output[1]);
            string[] Saved = File.ReadAllLines(Path.Combine(Root, "MWLLLauncher/user.config"));
            Assert.Contains("GSUsername=" + Output[0], Saved);
            Assert.Contains("GSPassword=tok-77", Saved);
            Assert.Equal(Output[0], RunExample()[0]);

            Write("sys/class/dmi/id/board_serial", "SERIAL-2\n");
            Assert.NotEqual(Output[0], RunExample()[0]);
        }

        [Fact]
        public void NoHashGivesTheStoredName()
        {
            Write("MWLLLauncher/user.config", "GSUsername=MWLLstoredname\n");

            Assert.Equal("MWLLstoredname", RunExample()[0]);
        }

        [Fact]
        public void NoHashAndNothingStoredSavesARandomName()
        {
            string Name = RunExample()[0];

            Assert.Matches("^MWLL[A-Za-z0-9]{14}$", Name);
            // A matching second run shows the random name was saved.
            Assert.Equal(Name, RunExample()[0]);
        }
    }
}
