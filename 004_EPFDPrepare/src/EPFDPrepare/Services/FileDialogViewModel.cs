namespace EPFDPrepare.Services
{
    /// <summary>
    /// The same dialog as Services.FileDialogViewModel, for the code that names it in this
    /// namespace.
    /// </summary>
    public class FileDialogViewModel : global::Services.FileDialogViewModel
    {
    }
}
