namespace SolleRel.TalraTor
{
    /// <summary>
    /// The contact import/export of the host window (see TalraTor.ImportExportManager).
    /// </summary>
    public interface IImportExportManager
    {
    }
}
