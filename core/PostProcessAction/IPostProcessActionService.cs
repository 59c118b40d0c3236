using LorraVo.Data.Definition;

namespace LorraVo.Core.Services.PostProcessAction
{
    /// <summary>
    /// Runs the post-process actions of the current checklist: the report upload to RayFlow and the data field updates.
    /// </summary>
    public interface IPostProcessActionService
    {
        PostProcessActionConfiguration Configuration { get; }

        /// <summary>A checklist is open, so the configuration applies to it.</summary>
        bool HasConfiguration { get; }

        /// <summary>The actions are enabled for the outcome.</summary>
        bool CanExecute(ChecklistStatus status);

        /// <summary>
        /// If the current checklist's outcome allows, writes its report with the active profile and uploads it to
        /// the configured package.
        /// </summary>
        void Execute();

        /// <summary>Sends the configured data fields to the configured package.</summary>
        void ExecuteDatafieldUpdates();
    }
}
