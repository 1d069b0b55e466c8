using System;

namespace EPFDPrepare.Services
{
    /// <summary>
    /// The same command as Services.RelayCommand, for the code that names it in this namespace.
    /// </summary>
    public class RelayCommand : global::Services.RelayCommand
    {
        public RelayCommand(Action<object> execute) : base(execute)
        {
        }
    }
}
