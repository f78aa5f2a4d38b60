using System.IO;

namespace ImportExportMainUnitGui.SubUnitsCommunication
{
    /// <summary>
    /// Answers the choices that a running sub-unit asks for.
    /// </summary>
    public interface GenericUserInterractionHandler
    {
        /// <summary>
        /// Returns the index of the chosen device, or -1 when the run was stopped instead.
        /// </summary>
        int DeviceSelectionRequired(string[] devicesNames);

        /// <summary>
        /// Returns the chosen text. When forceOther is true the last item is "Other", and the
        /// handler may write its index to Commander, the sub-unit's input, before returning a new
        /// name.
        /// </summary>
        string GenericSelectionRequired(string[] itemsNames, string description, string title, bool forceOther, StreamWriter Commander);
    }
}
