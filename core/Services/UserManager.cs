/*
 * Keeps users, salted password hashes and the idle logout time in a Store that is read from the
 * file once, when the single instance is first used. Every change edits that Store under the _sync
 * lock and then rewrites the whole file through Save. Login checks the password under the lock,
 * then swaps LoginUser and raises its events outside it. HasPermission answers from the type of
 * whichever user is logged in at the moment of the call. DefaultAdmin adds the built-in
 * administrator at the front of the list only when no user of that name exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The users, their passwords (salted PBKDF2 hashes) and the idle logout time, kept in one
    /// JSON file; the logged-in user and what each user type may do.
    /// </summary>
    public class UserManager
    {
        public const string DefaultAdminName = "admin";
        public const string DefaultAdminPassword = "admin";
        /// <summary>
        /// The PBKDF2 round count used by Hash. It is not stored per user, so changing it makes
        /// every stored hash fail Verify.
        /// </summary>
        private const int Iterations = 10000;

        /// <summary>
        /// Built on the first access to Instance, which reads users.json once. The file is never
        /// read again after that.
        /// </summary>
        private static readonly Lazy<UserManager> _instance = new Lazy<UserManager>(() => new UserManager(AppDataPaths.Get("users.json")));

        /// <summary>
        /// The full right list for any user type other than Administrator and Engineer; the default
        /// branch of HasPermission checks membership here.
        /// </summary>
        private static readonly PermissionItems[] OperatorPermissions =
        {
            PermissionItems.User_Edit, PermissionItems.EditSample, PermissionItems.StartRun, PermissionItems.Export
        };

        private readonly string _file;
        /// <summary>
        /// Guards the user list and the logout time together with the file write in Save.
        /// </summary>
        private readonly object _sync = new object();
        private readonly Store _store;

        internal UserManager(string file)
        {
            _file = file;
            // A missing file, or JSON that deserializes to null, gives an empty Store with no
            // users and a logout time of 0. Malformed JSON makes the constructor throw.
            _store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
        }

        public static UserManager Instance
        {
            get { return _instance.Value; }
        }

        public event EventHandler<CustomEventArgs<AppUser>> UserLoginChanged;

        public event EventHandler<CustomEventArgs<AppUser>> UserLogoutChanged;

        /// <summary>Raised with the new idle logout time in minutes.</summary>
        public event EventHandler<CustomEventArgs<int>> UserLogoutTimeChanged;

        public AppUser LoginUser { get; private set; }

        public bool IsLogin
        {
            get { return LoginUser != null; }
        }

        /// <summary>Creates the built-in administrator when it is missing.</summary>
        public void DefaultAdmin()
        {
            lock (_sync)
            {
                // Find trims the name and ignores case, so an existing "Admin" counts as the
                // built-in administrator and nothing is added.
                if (Find(DefaultAdminName) == null)
                {
                    var admin = new AppUser { UserName = DefaultAdminName, UserType = AppUser.Administrator };
                    SetPassword(admin, DefaultAdminPassword);
                    // Inserting at index 0 keeps the administrator first in the order GetUsers
                    // returns.
                    _store.Users.Insert(0, admin);
                    Save();
                }
            }
        }

        public List<AppUser> GetUsers()
        {
            lock (_sync)
            {
                // Returns a copy of the list so callers can enumerate it while users are added or
                // removed. The AppUser objects themselves are shared with the Store.
                return _store.Users.ToList();
            }
        }

        /// <summary>Logs the user in when the password matches; a user already logged in is logged out first.</summary>
        public bool Login(string userName, string password)
        {
            AppUser user;
            lock (_sync)
            {
                user = Find(userName);
                // An unknown user and a wrong password both give false, so the caller cannot tell
                // them apart.
                if (user == null || !Verify(user, password))
                {
                    return false;
                }
            }
            // Logout runs before LoginUser is replaced, so switching users raises
            // UserLogoutChanged for the old user before UserLoginChanged for the new one.
            Logout();
            LoginUser = user;
            UserLoginChanged?.Invoke(this, new CustomEventArgs<AppUser>(user));
            return true;
        }

        public void Logout()
        {
            // Reading LoginUser into a local first lets the event carry the user who was logged in
            // even after the property is cleared.
            AppUser user = LoginUser;
            if (user == null)
            {
                return;
            }
            LoginUser = null;
            UserLogoutChanged?.Invoke(this, new CustomEventArgs<AppUser>(user));
        }

        /// <summary>Administrators may do everything, engineers all but query the operator log, operators no tools either.</summary>
        public bool HasPermission(PermissionItems item)
        {
            AppUser user = LoginUser;
            if (user == null)
            {
                return false;
            }
            // The switch uses the integer types accepted by CheckType. Any value other than
            // Administrator or Engineer falls through to the operator list.
            switch (user.UserType)
            {
                case AppUser.Administrator:
                    return true;
                case AppUser.Engineer:
                    return item != PermissionItems.UserLogQuery;
                default:
                    return OperatorPermissions.Contains(item);
            }
        }

        /// <summary>The idle time in minutes after which the user is logged out; 0 is never.</summary>
        public int LogoutTime()
        {
            return _store.LogoutTime;
        }

        public void SetLogoutTime(int minutes)
        {
            // 0 is accepted and means no idle logout. A negative value is rejected before anything
            // changes.
            if (minutes < 0)
            {
                throw new ArgumentOutOfRangeException("minutes");
            }
            lock (_sync)
            {
                _store.LogoutTime = minutes;
                Save();
            }
            UserLogoutTimeChanged?.Invoke(this, new CustomEventArgs<int>(minutes));
        }

        public void AddUser(string userName, string password, int userType)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentException("The user name is empty.");
            }
            lock (_sync)
            {
                // The duplicate check ignores case and surrounding blanks, and the name is stored
                // trimmed. For example, " Admin " collides with "admin".
                if (Find(userName) != null)
                {
                    throw new InvalidOperationException("The user " + userName + " exists already.");
                }
                var user = new AppUser { UserName = userName.Trim(), UserType = CheckType(userType) };
                // A null password is hashed as the empty string (see Hash).
                SetPassword(user, password);
                _store.Users.Add(user);
                Save();
            }
        }

        /// <summary>Sets the user's type and, unless password is null, a new password.</summary>
        public void UpdateUser(string userName, int userType, string password)
        {
            lock (_sync)
            {
                AppUser user = Get(userName);
                // Get throws for an unknown name. The built-in administrator is matched by name,
                // ignoring case; its type cannot change, but its password can.
                if (IsDefaultAdmin(user) && userType != AppUser.Administrator)
                {
                    throw new InvalidOperationException("The built-in administrator stays an administrator.");
                }
                // CheckType throws before any assignment, so an out-of-range type leaves the user
                // untouched.
                user.UserType = CheckType(userType);
                if (password != null)
                {
                    SetPassword(user, password);
                }
                Save();
            }
        }

        /// <summary>Sets a new password when the old one matches.</summary>
        public bool ChangePassword(string userName, string oldPassword, string newPassword)
        {
            lock (_sync)
            {
                AppUser user = Get(userName);
                // Verify is false for a user whose salt or hash is empty, so such a user can only
                // get a password through UpdateUser.
                if (!Verify(user, oldPassword))
                {
                    return false;
                }
                SetPassword(user, newPassword);
                Save();
                return true;
            }
        }

        public void RemoveUser(string userName)
        {
            lock (_sync)
            {
                AppUser user = Get(userName);
                // This is a reference comparison. It works because Login stores the same AppUser
                // object that sits in the list.
                if (IsDefaultAdmin(user) || user == LoginUser)
                {
                    throw new InvalidOperationException("The built-in administrator and the logged-in user cannot be removed.");
                }
                _store.Users.Remove(user);
                Save();
            }
        }

        private static bool IsDefaultAdmin(AppUser user)
        {
            return string.Equals(user.UserName, DefaultAdminName, StringComparison.OrdinalIgnoreCase);
        }

        private static int CheckType(int userType)
        {
            // Accepts values from AppUser.Administrator through AppUser.Operator, both included.
            if (userType < AppUser.Administrator || userType > AppUser.Operator)
            {
                throw new ArgumentOutOfRangeException("userType");
            }
            return userType;
        }

        private AppUser Find(string userName)
        {
            // A null name becomes empty. Names are compared trimmed and ignoring case.
            string name = (userName ?? "").Trim();
            return _store.Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));
        }

        private AppUser Get(string userName)
        {
            AppUser user = Find(userName);
            if (user == null)
            {
                throw new InvalidOperationException("There is no user " + userName + ".");
            }
            return user;
        }

        private static void SetPassword(AppUser user, string password)
        {
            // Each call draws a fresh 16-byte random salt, so setting the same password twice
            // gives different stored hashes.
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            user.Salt = Convert.ToBase64String(salt);
            user.PasswordHash = Convert.ToBase64String(Hash(password, salt));
        }

        private static bool Verify(AppUser user, string password)
        {
            if (string.IsNullOrEmpty(user.Salt) || string.IsNullOrEmpty(user.PasswordHash))
            {
                return false;
            }
            // Stored values that are not valid Base64 make FromBase64String throw FormatException
            // here.
            byte[] expected = Convert.FromBase64String(user.PasswordHash);
            byte[] actual = Hash(password, Convert.FromBase64String(user.Salt));
            // diff starts as the XOR of the two lengths, and each byte pair ORs in its own XOR. It
            // stays 0 only when the lengths and every compared byte match, and the loop never
            // stops early. For example, bytes 0x0F and 0x0B add 0x04, so the result is false.
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < Math.Min(expected.Length, actual.Length); i++)
            {
                diff |= expected[i] ^ actual[i];
            }
            return diff == 0;
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            // PBKDF2 with HMAC-SHA256, Iterations rounds and a 32-byte output. A null password is
            // treated as empty.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? "", salt, Iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(32);
            }
        }

        private void Save()
        {
            // The folder is created first, so the first save succeeds when it does not exist yet.
            // The whole Store is rewritten on every call.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
            File.WriteAllText(_file, JsonConvert.SerializeObject(_store, Formatting.Indented));
        }

        private class Store
        {
            public int LogoutTime { get; set; }

            public List<AppUser> Users { get; set; } = new List<AppUser>();
        }
    }
}
