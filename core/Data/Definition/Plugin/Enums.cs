namespace LorraVo.Data.Definition.Plugin
{
    /// <summary>
    /// Expected duration class of a plug-in function.
    /// </summary>
    public enum ExpectedRuntime
    {
        Short,
        Long,
        Indefinite,
        RemoteBlockingAll,
        Interactive,
        AfterInputHasBeenChecked
    }

    /// <summary>
    /// How a parameter's input is read: as fixed text or as the id of a checklist element whose answer is passed.
    /// </summary>
    public enum ParameterType
    {
        Text,
        ChecklistItem
    }

    /// <summary>
    /// Kind of plug-in a function comes from.
    /// </summary>
    public enum PluginType
    {
        PowerShell,
        Controller,
        Workflow,
        Global
    }
}
