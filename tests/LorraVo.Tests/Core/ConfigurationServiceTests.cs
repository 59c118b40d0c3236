/*
 * Checks that configuration changes stay pending until saved, are written to LorraVo.xml in the
 * configuration directory, and come back after a discard. It also checks that a command-line
 * override changes the value read without marking the configuration dirty. The service is a
 * singleton, so the test points it at a temporary folder and restores the folder, the override and
 * the pending state in the finally block.
 */
using System.Collections.Generic;
using System.IO;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.Configuration;
using Xunit;

namespace LorraVo.Tests.Core
{
    /// <summary>
    /// Tests in this collection share the singleton services and do not run in parallel with each
    /// other.
    /// </summary>
    [Collection("ChecklistService")]
    public class ConfigurationServiceTests
    {
        [Fact]
        public void ChangesStayPendingUntilSavedAndAreReadBack()
        {
            var folder = Directory.CreateTempSubdirectory("lorravo-config-").FullName;
            var previous = DirectoryHelper.ConfigDirectory;
            DirectoryHelper.ConfigDirectory = folder;
            var service = ConfigurationService.Instance;
            var changes = new List<Setting>();
            service.ConfigurationChangedEvent += (s, e) => changes.Add(e.Setting);
            try
            {
                // Clears any pending changes the singleton may already hold, so the change list
                // below starts empty.
                service.DiscardChanges();
                service.SelectedLanguage = "de-DE";
                service.RecentVisible = false;
                Assert.True(service.IsDirty);
                // Hiding the recent list is reported as a RecentMax change, not under a setting of
                // its own.
                Assert.Equal(new[] { Setting.SelectedLanguage, Setting.RecentMax }, changes);

                service.SaveConfigFile();
                Assert.False(service.IsDirty);
                Assert.True(File.Exists(Path.Combine(folder, "LorraVo.xml")));

                service.SelectedLanguage = "en-US";
                service.DiscardChanges();
                // The discard goes back to the saved values, so the language returns to de-DE and
                // not to what it was before the save.
                Assert.Equal("de-DE", service.SelectedLanguage);
                Assert.False(service.RecentVisible);

                // A command-line override wins and is not stored.
                service.OverridePlugInElementsReadonly = true;
                Assert.True(service.PlugInElementsReadonly);
                Assert.False(service.IsDirty);
            }
            finally
            {
                // The override is cleared and pending changes are discarded before the folder is
                // deleted, so the singleton keeps none of this test's state.
                service.OverridePlugInElementsReadonly = null;
                DirectoryHelper.ConfigDirectory = previous;
                service.DiscardChanges();
                Directory.Delete(folder, true);
            }
        }
    }
}
