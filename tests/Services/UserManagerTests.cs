/*
 * Tests user storage, login, permissions and the built-in administrator, using a UserManager
 * backed by a temporary JSON file. A second UserManager on the same file shows that added users
 * are stored.
 */
using System;
using System.IO;
using PellaRa.BridaRa.Services;
using Xunit;

namespace Program.Tests.Services
{
    public class UserManagerTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void AStoredUserLogsInOnlyWithTheRightPassword()
        {
            new UserManager(_file).AddUser("ann", "s3cret", AppUser.Operator);
            var users = new UserManager(_file);
            AppUser loggedIn = null;
            // UserLoginChanged passes the user who just logged in as e.Arg.
            users.UserLoginChanged += (s, e) => loggedIn = e.Arg;

            // A wrong password returns false and leaves nobody logged in.
            Assert.False(users.Login("ann", "wrong"));
            Assert.False(users.IsLogin);
            Assert.True(users.Login("ann", "s3cret"));
            Assert.Equal("ann", loggedIn.UserName);
            // The password as typed must not appear anywhere in the stored file.
            Assert.DoesNotContain("s3cret", File.ReadAllText(_file));
        }

        [Fact]
        public void AnOperatorLacksToolsThatAnEngineerHas()
        {
            var users = new UserManager(_file);
            users.AddUser("op", "1", AppUser.Operator);
            users.AddUser("eng", "1", AppUser.Engineer);

            users.Login("op", "1");
            Assert.False(users.HasPermission(PermissionItems.Tool));
            Assert.True(users.HasPermission(PermissionItems.StartRun));
            // Logging in as another user without logging out first switches the current user and
            // its permissions.
            users.Login("eng", "1");
            Assert.True(users.HasPermission(PermissionItems.Tool));
            users.Logout();
            // With nobody logged in, even StartRun is denied.
            Assert.False(users.HasPermission(PermissionItems.StartRun));
        }

        [Fact]
        public void TheBuiltInAdministratorCannotBeRemoved()
        {
            var users = new UserManager(_file);
            users.DefaultAdmin();

            // Once DefaultAdmin has created the built-in administrator, it can't be removed and
            // can log in with the default name and password.
            Assert.Throws<InvalidOperationException>(() => users.RemoveUser(UserManager.DefaultAdminName));
            Assert.True(users.Login(UserManager.DefaultAdminName, UserManager.DefaultAdminPassword));
        }
    }
}
