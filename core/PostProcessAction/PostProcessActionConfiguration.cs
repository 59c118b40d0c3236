using System.Collections.Generic;
using System.Linq;

namespace LorraVo.Core.Services.PostProcessAction
{
    /// <summary>
    /// What happens after a checklist run: for which outcomes, the report upload to a RayFlow package, and the
    /// RayFlow data fields (four key/value slots) to send.
    /// </summary>
    public class PostProcessActionConfiguration
    {
        public bool Enabled { get; set; }

        public bool ExecuteOnSuccess { get; set; }

        public bool ExecuteOnFail { get; set; }

        /// <summary>For a checklist with open entries.</summary>
        public bool ExecuteOnUnfinished { get; set; }

        public bool UploadReportToRayFlow { get; set; }

        public string RayFlowPackageId { get; set; }

        public List<RayFlowField> RayFlowFields { get; } = Enumerable.Range(0, 4).Select(i => new RayFlowField()).ToList();
    }

    /// <summary>
    /// A RayFlow data field (by name) and the value to send; an empty key is unused.
    /// </summary>
    public class RayFlowField
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
