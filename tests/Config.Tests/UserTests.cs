using System;
using System.Diagnostics;
using System.Linq;
using UFUserEditor.ComponentService;
using Xunit;

namespace Config.Tests
{
    public class UserTests : IDisposable
    {
        readonly UFUserEditorManagerComponent users = new UFUserEditorManagerComponent();
        readonly SampleProject sample;

        public UserTests()
        {
            sample = new SampleProject(users);
        }

        public void Dispose()
        {
            ((IDisposable)users).Dispose();
            sample.Dispose();
        }

        [Theory]
        [InlineData("admin", "admin123", 1)]
        [InlineData("ADMIN", "admin123", 1)]
        [InlineData("admin", "Admin123", 0)]
        [InlineData("nobody", "admin123", 0)]
        [InlineData("expired", "expired1", -1)]
        [InlineData("newuser", "first123", -1)]
        public void UserIsVerifiedByNameAndPassword(string user, string password, int expected)
        {
            Assert.Equal(expected, users.VerifyUser(sample.Project, user, password));
        }

        [Fact]
        public void UserGetsItsRoleAndRights()
        {
            Assert.Equal("Administrators", users.GetUserRole(sample.Project, "admin"));
            Assert.Equal(9, users.GetUserAccessLevel(sample.Project, "admin"));
            Assert.Equal(255, users.GetUserAccessMask(sample.Project, "admin"));
            Assert.Equal("Administrator", users.GetUserElectronicSignature(sample.Project, "admin"));
            Assert.Equal(string.Empty, users.GetUserRole(sample.Project, "nobody"));
        }

        [Fact]
        public void AutoLogoutFallsBackToTheRole()
        {
            Assert.Equal(300, users.GetAutoLogoutSeconds(sample.Project, "operator"));
            Assert.Equal(0, users.GetAutoLogoutSeconds(sample.Project, "admin"));
        }

        [Fact]
        public void ChangedPasswordReplacesTheOldOneAndIsKept()
        {
            Assert.False(users.UpdateUser(sample.Project, "operator", "oper123", "short"));
            Assert.True(users.UpdateUser(sample.Project, "operator", "oper123", "newpass1"));
            ((IDisposable)users).Dispose();
            Assert.Equal(0, users.VerifyUser(sample.Project, "operator", "oper123"));
            Assert.Equal(1, users.VerifyUser(sample.Project, "operator", "newpass1"));
        }

        [Fact]
        public void RepeatedWrongPasswordsAreSlowedDown()
        {
            for (int i = 0; i < 3; i++)
                Assert.False(users.UpdateUser(sample.Project, "admin", "wrong", "newpass1"));
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False(users.UpdateUser(sample.Project, "admin", "wrong", "newpass1"));
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(4));
            Assert.True(users.UpdateUser(sample.Project, "admin", "admin123", "newpass1"));
        }

        [Fact]
        public void MailSettingsAndRecipientsOfARole()
        {
            Assert.Equal(new[] { "hmi@localhost", "localhost", "25", "False", "False", "hmi", "mailpass" }, users.GetSMTPSettings(sample.Project));
            Assert.Equal(new[] { "expired", "newuser", "operator" }, users.GetUsersEmail(sample.Project, "a0000000-0000-0000-0000-000000000002").Keys.OrderBy(n => n));
            Assert.True(users.GetEnableUserManager(sample.Project));
            Assert.Equal(6, users.GetMinRequiredPasswordLength(sample.Project));
        }
    }
}
