namespace ImportExportMainUnitGui.SubUnitsCommunication
{
    /// <summary>
    /// Receives what a running sub-unit reports, as SubUnitController reads it from its output.
    /// </summary>
    public interface GenericSubUnitMessageHandler
    {
        /// <summary>
        /// A step (ST:) of the sub-unit.
        /// </summary>
        void NewSubUnitInternalState(string state);

        /// <summary>
        /// The sub-unit reported Job_Done.
        /// </summary>
        void SubUnitJobDone();

        /// <summary>
        /// The path of the export, or of the project that an import went into.
        /// </summary>
        void ProjectAvailable(string path);

        void InformationnalMessageReceived(string message);

        void MainProcessfailed(string message);

        /// <summary>
        /// A percent of 255 means that there is no new percentage.
        /// </summary>
        void NewProcessProgressionIndication(string indication = null, byte percent = 255);
    }
}
