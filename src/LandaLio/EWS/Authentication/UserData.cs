/*
 * Holds one process-wide set of Exchange login details in a static field, filled by LoadUserData
 * and read through GetUserData. Each load replaces the previous instance, and GetUserData returns
 * null until the first load.
 */
using System;
using System.Security;

namespace LandaLio.Authentication
{
    public class UserData : IUserData
    {
        public string EmailAddress { get; set; }
        public SecureString Password { get; set; }
        public System.Uri AutodiscoverUrl { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string RawPassword { get; set; }
        public bool UseDefault { get; set; }

        public static UserData userData = null;
        public static IUserData GetUserData()
        {
            if (userData == null)
                return null;

            return userData;
        }

        public static bool LoadUserData(String email, String username, String password, String domain)
        {
            userData = new UserData();
            userData.UserName = username;
            userData.EmailAddress = email;
            userData.Domain = domain;
            // Copies the password into a SecureString one char at a time, then locks it; a null
            // password throws in the loop.
            userData.Password = new System.Security.SecureString();
            userData.RawPassword = password;
             foreach (char ch in password)
                userData.Password.AppendChar(ch);
            userData.Password.MakeReadOnly();

            // Defaults apply only when all three are exactly empty; a user name with a blank
            // domain keeps explicit credentials.
            if (username == "" && password == "" && domain == "")
                userData.UseDefault = true;
            else
                userData.UseDefault = false;

            return true;
        }
    }
}
