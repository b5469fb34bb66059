using System;
using System.IO;
using ADEditor;
using ADModel;
using GalvaTec;
using LandeVo;
using Opc.Ua;
using OPCUAViewModel;
using UFUAModel;
using Xunit;

namespace Engineering.Tests
{
    public class AlarmDispatcherTests : IDisposable
    {
        readonly Project project = new Project();

        public void Dispose() => project.Dispose();

        static OPCUAEntityReference Tag => new OPCUAEntityReference("localhost", "Server", "opc.tcp://127.0.0.1:4840", "Tags/Temp", new NodeId("Tags.Temp", 2), "Temp", null, "Tags/Temp", true);

        [Fact]
        public void PluginsNotificationsAndFoldersAreSavedWithTheProjectAndReadBack()
        {
            UFUser user = new UFUser(null) { Name = "operator" };
            Guid pluginId;
            using (AlarmDispatcher dispatcher = new AlarmDispatcher(project.Document))
            {
                Assert.Equal(ADReturnCode.Ok, dispatcher.AddPlugin("Mail", "MailPlugin.dll", "Sends mails"));
                Assert.Equal(ADReturnCode.Exist, dispatcher.AddPlugin("Mail", "MailPlugin.dll"));
                ADFolder folder = dispatcher.AddFolder("Line1");
                Assert.Same(folder, dispatcher.AddFolder("Line1"));

                ADNotification notification = dispatcher.AddNotification("HighTemp", NotificationTypes.Tag, "Mail", user, Tag, null, folder);

                Assert.Equal("operator", notification.Recipient);
                Assert.Equal(ADReturnCode.ObjectUsed, dispatcher.RemovePlugin("Mail"));
                pluginId = notification.PluginID;
                dispatcher.Save();
            }

            Assert.True(File.Exists(Path.Combine(project.Folder, "AlarmDispatcher", "AlarmDispatcher.ADServer")));
            using (AlarmDispatcher dispatcher = new AlarmDispatcher(project.Document))
            {
                ADNotification notification = dispatcher.GetNotification("HighTemp", dispatcher.GetFolder("Line1"));
                Assert.Equal("Mail", notification.PluginName);
                Assert.Equal(pluginId, notification.PluginID);
                Assert.Contains(user.NodeId.ToString(), notification.RecipientID.ToString());
                Assert.Null(dispatcher.GetNotification("HighTemp"));
                Assert.Single(dispatcher.GetServerConfiguration().ADPlugins);

                Assert.True(dispatcher.DeleteNotification("HighTemp", dispatcher.GetFolder("Line1")));
                Assert.Equal(ADReturnCode.Ok, dispatcher.RemovePlugin("Mail"));
                Assert.Equal(ADReturnCode.NoObject, dispatcher.RemovePlugin("Mail"));
            }
        }

        [Fact]
        public void AUserNotificationTakesTheCompleteNameOfItsAreaAndARoleIsARecipientToo()
        {
            using (AlarmDispatcher dispatcher = new AlarmDispatcher(project.Document))
            {
                UFUAArea plant = new UFUAArea(null) { Name = "Plant" };
                UFUAArea line = new UFUAArea(null) { Name = "Line1", Parent = plant };
                UFRole role = new UFRole(null) { Name = "Maintenance" };

                ADNotification notification = dispatcher.AddNotification("LineAlarms", NotificationTypes.User, "Mail", role, Tag, line);

                Assert.Equal("Plant.Line1", notification.AlarmName);
                Assert.Equal("Maintenance", notification.Recipient);
            }
        }

        public static TheoryData<string, NotificationTypes, string, object, bool> Refused => new TheoryData<string, NotificationTypes, string, object, bool>
        {
            { "no plug-in name", NotificationTypes.Tag, null, new UFUser(null), false },
            { "no recipient", NotificationTypes.Tag, "Mail", null, false },
            { "a recipient that is no user or role", NotificationTypes.Tag, "Mail", "operator", false },
            { "a user notification without an area", NotificationTypes.User, "Mail", new UFUser(null), false },
        };

        [Theory]
        [MemberData(nameof(Refused))]
        public void ANotificationIsRefusedFor(string reason, NotificationTypes type, string plugin, object recipient, bool withArea)
        {
            using (AlarmDispatcher dispatcher = new AlarmDispatcher(project.Document))
                Assert.Null(dispatcher.AddNotification(reason, type, plugin, recipient, Tag, withArea ? new UFUAArea(null) : null));
        }

        [Fact]
        public void SaveWritesNothingWithoutChangesAndAClosedDispatcherAnswersNoDocument()
        {
            AlarmDispatcher dispatcher = new AlarmDispatcher(project.Document);
            dispatcher.Save();
            Assert.False(File.Exists(Path.Combine(project.Folder, "AlarmDispatcher", "AlarmDispatcher.ADServer")));

            dispatcher.Dispose();

            Assert.Equal(ADReturnCode.NoDocument, dispatcher.AddPlugin("Mail", "MailPlugin.dll"));
            Assert.Null(dispatcher.GetServerConfiguration());
        }
    }
}
