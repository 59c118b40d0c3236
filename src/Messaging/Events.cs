/*
 * Event types for the event aggregator, each a PubSubEvent typed on the payload class it carries,
 * plus those payload classes. Most payloads take their data in the constructor and expose it
 * through private setters. UpdateSupportingFileArg and ResourcesUpdatePayLoad.Resources have
 * public setters, so receivers can change them.
 */
using System.Collections.Generic;

using Calsafen.RaySuite.Common.Practises.EventAggregator;

using LorraVo.Presentation.Checklist.ViewModel;

namespace LorraVo.Messaging {
  public class RayFlowLoginEvent : PubSubEvent<RayFlowLoginPayLoad> {
    public RayFlowLoginEvent() {
    }
  }

  public class ShowViewerElementEvent : PubSubEvent<ShowViewerElementPayLoad> {
    public ShowViewerElementEvent() {
    }
  }

  public class ShowEditorElementEvent : PubSubEvent<ShowEditorElementPayLoad> {
    public ShowEditorElementEvent() {
    }
  }

  public class UpdateSupportingFileEvent : PubSubEvent<UpdateSupportingFileArg> {
    public UpdateSupportingFileEvent() {
    }
  }

  public class GoToSettingsEvent : PubSubEvent<GoToSettingsPayLoad> {
    public GoToSettingsEvent() {
    }
  }

  public class RayFlowConfigurationEvent : PubSubEvent<RayFlowConfigurationPayLoad> {
    public RayFlowConfigurationEvent() {
    }
  }

  public class ResourcesUpdateEvent : PubSubEvent<ResourcesUpdatePayLoad> {
    public ResourcesUpdateEvent() {
    }
  }

  public class RayFlowLoginPayLoad {
    public RayFlowLoginPayLoad(Calsafen.RaySuite.Common.RayFlow.RayFlowInfo info,
      Calsafen.RaySuite.Common.RayFlow.RayFlowProjectInfo selectedProject) {
      this.Info = info;
      this.SelectedProject = selectedProject;
    }

    public Calsafen.RaySuite.Common.RayFlow.RayFlowInfo Info { get; private set; }

    public Calsafen.RaySuite.Common.RayFlow.RayFlowProjectInfo SelectedProject { get; private set; }
  }

  public class ShowViewerElementPayLoad {
    public ShowViewerElementPayLoad(SelectableItem item) {
      this.Item = item;
    }

    public SelectableItem Item { get; private set; }
  }

  public class ShowEditorElementPayLoad {
    public ShowEditorElementPayLoad(SelectableItem item) {
      this.Item = item;
    }

    public SelectableItem Item { get; private set; }
  }

  public class RayFlowConfigurationPayLoad {
    public RayFlowConfigurationPayLoad(string rayFlowUrl) {
      this.RayFlowUrl = rayFlowUrl;
    }

    public string RayFlowUrl { get; private set; }
  }

  public class UpdateSupportingFileArg {
    public SupportingFileType FileType { get; set; }

    /// <summary>
    /// Set together with OldFileName, so a receiver can match the old supporting file to its new
    /// name.
    /// </summary>
    public string UpdtatedFileName { get; set; }

    public string OldFileName { get; set; }
  }

  public class GoToSettingsPayLoad {
    public GoToSettingsPayLoad(SettingsTab tab) {
      // The index is the enum's declaration position, so Signing gives 2 and RayFlow gives 5.
      this.SettingsTabIndex = (byte) tab;
    }

    public enum SettingsTab {
      /// <summary>
      /// Reordering or inserting members shifts the indexes that GoToSettingsPayLoad hands out.
      /// </summary>
      Interface, Behavior, Signing, Plugins, ReportProfiles, RayFlow
    };

    public byte SettingsTabIndex { get; private set; }
  }

  public class ResourcesUpdatePayLoad {
    public ResourcesUpdatePayLoad(List<string> resources) {
      // Only the list reference is stored, so later changes the caller makes to the list are
      // visible to receivers.
      this.Resources = resources;
    }

    public List<string> Resources { get; set; }
  }
}
