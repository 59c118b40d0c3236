/*
 * Loads a new checklist into the shared ChecklistService singleton and adds a checkpoint to its
 * first group. It then removes that checkpoint and expects exactly one event: an ElementReset that
 * names the group and carries no element. The Collection attribute keeps this test from running in
 * parallel with others in the same collection. The finally block detaches the handler and discards
 * the checklist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data.Definition.Element;
using Xunit;
using ListOperation = LorraVo.Core.Services.ChecklistManagement.ChecklistChangedEventArgs.ListOperation;

namespace LorraVo.Tests.Viewer
{
    [Collection("ChecklistService")]
    public class GroupMirrorTests
    {
        [Fact]
        public void RemovingAGroupsLastElementStillNamesTheGroupForTheScreens()
        {
            var folder = Directory.CreateTempSubdirectory("lorravo-viewer-").FullName;
            var service = ChecklistService.Instance;
            var events = new List<ChecklistChangedEventArgs>();
            EventHandler<ChecklistChangedEventArgs> handler = (s, e) => events.Add(e);
            try
            {
                var path = Path.Combine(folder, "Audit.rqct");
                ChecklistFactory.Instance.CreateNewChecklist(path);
                service.Load(path);
                var group = service.CurrentChecklist.Groups[0];
                var element = service.CreateElementInCurrentChecklist(group, ElementType.Checkpoint);
                // Subscribing only after the element exists keeps its creation event out of the
                // list, so Single sees just the removal.
                service.CurrentChecklistChangedEvent += handler;

                service.RemoveElement(element);

                var last = events.Single();
                Assert.Equal(ListOperation.ElementReset, last.Operation);
                Assert.Same(group, last.Group);
                Assert.Null(last.Element);
            }
            finally
            {
                service.CurrentChecklistChangedEvent -= handler;
                service.DiscardCurrentChecklist();
                DirectoryHelper.CleanUpTempFiles();
                Directory.Delete(folder, true);
            }
        }
    }
}
