/*
 * Checks that the operator log stamps each entry with the user logged in when it was written, and
 * that queries filter by a time window and, when a user name is given, by that user.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.OperationLogSystem;
using Xunit;

namespace Program.Tests.Services
{
    public class OperatorLogManagerTests
    {
        [Fact]
        public void AnEntryIsFoundByTimeAndUser()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var users = new UserManager(Path.Combine(dir, "users.json"));
            users.AddUser("ann", "1", AppUser.Engineer);
            var log = new OperatorLogManager(Path.Combine(dir, "log.db"), users);
            // Starts the window one second early so the entries written next surely fall inside
            // it.
            DateTime before = DateTime.Now.AddSeconds(-1);

            users.Login("ann", "1");
            log.AddPrcSaveLog("Run 7");
            users.Logout();
            // Written after logout, so this entry belongs to no user: the user-filtered query
            // skips it, but the query with a null user counts it.
            log.AddSystemLog("Clear run time");

            var found = log.Query(before, DateTime.Now.AddSeconds(1), "ann").Single();
            Assert.Equal(OperatorLogKind.SaveExperiment, found.Kind);
            Assert.Equal("Run 7", found.Text);
            Assert.Equal(2, log.Query(before, DateTime.Now.AddSeconds(1), null).Count);
            Assert.Empty(log.Query(before.AddDays(-2), before.AddDays(-1), null));
        }
    }
}
