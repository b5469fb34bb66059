using System.Linq;
using WebNExTHMI.Hubs;
using Xunit;

namespace Web.Tests
{
    /// <summary>The hub's calls that need no open screen, on the sample project.</summary>
    [Collection("Hmi")]
    public class HubTests
    {
        readonly HmiFixture hmi;

        public HubTests(HmiFixture hmi)
        {
            this.hmi = hmi;
        }

        [Theory]
        [InlineData("admin", "admin123", 1, "Administrators")]
        [InlineData("admin", "wrong", 0, "Administrators")]
        [InlineData("nobody", "admin123", 0, "")]
        public void UserIsValidatedAndGetsItsRole(string user, string password, int valid, string role)
        {
            var hub = new CoreHub();

            Assert.Equal(valid, hub.ValidateUser(user, password));
            Assert.Equal(role, hub.GetUserRole(user).role);
        }

        [Fact]
        public void ConfigurationIsTheOpenedProjects()
        {
            Configuration configuration = new CoreHub().GetConfiguration();

            Assert.Equal("SampleProject", configuration.projectTitle);
            Assert.EndsWith("Screens/Main.xaml", configuration.startupScreen.Replace('\\', '/'));
            Assert.Equal(new[] { "en-US", "de-DE" }, configuration.availableLanguages.ToArray());
        }

        /// <summary>The project's texts, from its server document's database; none in a culture it has no texts in.</summary>
        [Theory]
        [InlineData("de-DE", "Pump=Pumpe, Temperature=Temperatur")]
        [InlineData("fr-FR", "")]
        public void TextsOfACultureComeFromTheServerDocument(string culture, string texts)
        {
            var strings = new CoreHub().GetListStringForCulture(culture);

            Assert.Equal(texts, string.Join(", ", strings.OrderBy(s => s.Key).Select(s => s.Key + "=" + s.Value)));
        }

        /// <summary>
        /// Opening the project reads its scheduler document: on .NET its type's initializer, which
        /// reads a hidden log name, waits for a static field that the read does not touch (under
        /// Mono it runs first and stops there: Config.Tests).
        /// </summary>
        [Fact]
        public void OpeningTheProjectReadsItsSchedulerDocument()
        {
            Assert.EndsWith("SchedulerServer/SchedulerServer.MSServer", WebNExTHMI.PlatformComponents.PlatformComponents.schedulersettings["SampleProject"].Replace('\\', '/'));
        }

        [Fact]
        public void LicenceGrantsNoWebSession()
        {
            Assert.Equal(0, CoreHub.MaxSessions);
        }
    }
}
