namespace LorraVo.Properties
{
    /// <summary>
    /// The one text of the program's resources that the linked remote server logs (the program generates the class
    /// from src/Properties/Resources.resx).
    /// </summary>
    internal static class Resources
    {
        internal static string QC_PACKAGE_CREATE_ProcessingMessageFromRemoteCallerFailedError => "Processing a message from the remote caller failed.";
    }
}
