namespace MWLLLauncher
{
    using System;
    using System.Management;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Handles the retrieval of the machine-generated GameSpy username.
    /// This is only used if the user has NOT logged in using their own username.
    /// </summary>
    public static class GameSpyLoginHandler
    {
        /// <summary>
        /// This will be the same for each individual machine
        /// </summary>
        private static string ConfirmedUserLogin = string.Empty;

        /// <summary>
        /// Stores the old stored value in the config file, which is always a machine-based generated username
        /// </summary>
        private static string StoredGSLoginUsername { get { return AppUserSettings.GSUsername; } }

        /// <summary>
        /// Access Token is the GameSpy password stored in the settings
        /// </summary>
        public static string AccessToken { get { return AppUserSettings.GSPassword; } }

        /// <summary>
        /// Returns the MD5 hash of the machine or an empty string, depending if we can capture the machine's identifiers or not.
        /// Kept this way so that if MD5 hash is unobtainable the old username isn't automatically overwritten.
        /// </summary>
        private static string MachineMD5Hash { get { return GetMachineMD5Hash(); } }

        /// <summary>
        /// Handles the generation and retrieval of the GameSpy username, guests only.
        /// </summary>
        /// <returns>string</returns>
        public static string GetGSLoginUsername()
        {
            // If the user has already confirmed their login, then there is nothing to do
            if (!ConfirmedUserLogin.Equals(string.Empty)) return ConfirmedUserLogin;

            // Retrieve the MD5 hash for the machine running the launcher
            // since this is a one-time run, this will replace the old last login from the config file.
            string MD5Hash = MachineMD5Hash;

            // Generate one with a MD5 (relatively static) when it is available.
            // Otherwise whatever value already stored will be used.
            // This is done so that each time the user logs in, each machine will use the same username every time
            if (!MD5Hash.Equals(string.Empty))
            {
                // Generate a username based on the MD5 string
                string GeneratedLogin = GenerateUserLogin(MD5Hash);

                // If the stored value in the config doesn't match, then we have an upgraded launcher
                // Overwrite the old username with the new one
                if (!GeneratedLogin.Equals(StoredGSLoginUsername))
                {
                    // User login is confirmed, store it now
                    StoreUserLogin(GeneratedLogin);
                }
            }

            // Cannot retrieve the MD5 hash for this machine, use the stored value
            // Unless there isn't one. Then create it anyway.
            else
            {
                // This returns the stored name without setting ConfirmedUserLogin, so every later
                // call queries WMI again until a hash succeeds.
                if (StoredGSLoginUsername != string.Empty) return StoredGSLoginUsername;

                // Nothing stored, generate a silly one and store it
                StoreUserLogin(GenerateUserLogin(MD5Hash));
            }

            // Force the stored value for any checks
            return StoredGSLoginUsername;
        }

        /// <summary>
        /// Generates the new login to disguise the machine's hash.
        /// </summary>
        /// <param name="MachineMD5">Machine's MD5 (or empty string)</param>
        /// <returns>Generated Username</returns>
        private static string GenerateUserLogin(string MachineMD5)
        {
            // Generate a silly username to be used
            string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            // The name is 18 characters: the four-letter prefix plus 14 more, which keeps it
            // within the 20-character limit.
            char[] Login = new char[18];
            // Random is seeded from the clock on each call, so it only matters in the no-hash
            // branch. Names made there differ from run to run, which is why they are saved.
            Random Rand = new Random();

            // Machine hash was produced, use that as the last 14 characters
            // to ensure the odd match will be a silly username (string must be no more than 20 characters)
            Login[0] = 'M';
            // Keeping the fixed prefix makes generated names recognisable and unlikely to collide
            // with names chosen by users.
            Login[1] = 'W';
            Login[2] = 'L';
            Login[3] = 'L';

            // With a hash, the result depends only on the hash, so the same machine yields the
            // same name on every call.
            if (!MachineMD5.Equals(string.Empty))
            {
                var MD5Chars = MachineMD5.ToCharArray();

                for (int i = 4; i < Login.Length; i++)
                {
                    // The same index is used on both sides, so hash characters 4 to 17 fill slots
                    // 4 to 17, and hash characters 0 to 3 are never used. The hash must be at
                    // least 18 characters long; a 32-character MD5 hex string is.
                    Login[i] = MD5Chars[i];
                }
            }
            else
            {
                // MD5 generation failed, fill the rest with only alphanumerals
                for (int i = 4; i < Login.Length; i++) Login[i] = Chars[Rand.Next(Chars.Length)];
            }

            return new string(Login);
        }

        /// <summary>
        /// Confirms the given GameSpy login and stores it in the settings.
        /// </summary>
        /// <param name="UserLoginString">GS Login</param>
        private static void StoreUserLogin(string UserLoginString)
        {
            // Set and store the login for this confirmed user
            ConfirmedUserLogin = UserLoginString;

            // Store the new GameSpy login username
            AppUserSettings.GSUsername = UserLoginString;

            // Saves the settings
            AppUserSettings.Save();
        }

        /// <summary>
        /// Gets the machine's MD5 hash, which should be relatively static.
        /// However, this will be less static if the user re-installs their entire OS.
        /// In that case, it'll reset the user's identity.
        /// </summary>
        /// <returns>MD5 String of a Machine or String.Empty</returns>
        private static string GetMachineMD5Hash()
        {
            // Any WMI or network failure ends in the catch below, which gives an empty hash and
            // makes the caller fall back to the stored or random name.
            try
            {
                // As most components offer disadvantages in being static, they are combined to make one unique value
                // and then hashed with a lowercase name to use the 'static-ness' of each unit in the PC

                // Motherboard serial number
                using ManagementObjectSearcher BoardSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_baseboard");
                using ManagementObjectCollection Boards = BoardSearcher.Get();

                // Using OfflineInstallationId from SoftwareLicensingProduct WMI Class
                // This complies to the OS install ID, so if you re-install the OS, this ID will change
                ManagementScope Scope = new ManagementScope("\\\\.\\ROOT\\cimv2");
                // Connect throws if WMI is unavailable, which leads to the empty-hash path.
                Scope.Connect();
                ObjectQuery LicenseQuery = new ObjectQuery("SELECT OfflineInstallationId FROM SoftwareLicensingProduct");
                using ManagementObjectSearcher LicenseSearcher = new ManagementObjectSearcher(Scope, LicenseQuery);

                string Board = string.Empty;
                string NetCard = string.Empty;
                string OS = string.Empty;

                // If several boards are reported, the last one wins. A null SerialNumber throws
                // here and empties the whole hash, not just this part.
                foreach (ManagementBaseObject BoardObject in Boards)
                {
                    Board = BoardObject["SerialNumber"].ToString();
                }

                // Physical (MAC) address of the last network interface that has one
                foreach (NetworkInterface Interface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // PhysicalAddress.ToString gives an empty string for interfaces without an
                    // address, such as loopback, so those are skipped. Which address is last
                    // depends on the order the adapters are listed in, so adding or removing an
                    // adapter can change the name.
                    if (Interface.GetPhysicalAddress().ToString() != string.Empty)
                    {
                        NetCard = Interface.GetPhysicalAddress().ToString();
                    }
                }

                // Many licensing products have no OfflineInstallationId. The last non-null value
                // found is the one kept.
                using ManagementObjectCollection Licenses = LicenseSearcher.Get();
                foreach (ManagementObject License in Licenses)
                {
                    if (License["OfflineInstallationId"] != null)
                    {
                        OS = License["OfflineInstallationId"].ToString();
                    }
                }

                // Concat the string
                string HashString = string.Format("{0}{1}{2}", Board, NetCard, OS);
                // The combined string is empty only when all three parts are empty. If any one
                // part is present, a hash is still produced, so losing one part changes the name.
                if (!HashString.Equals(string.Empty))
                {
                    // Proper lowercase MD5
                    return MD5Processor.GetStringMD5Hash(HashString).ToLower();
                }

                return string.Empty;
            }

            // When the machine MD5 isn't generated, just return an empty string and doesn't concern us
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
