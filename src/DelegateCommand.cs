using System;

namespace IntraoralCamera
{
    public class DelegateCommand : DelegateCommand<object>
    {
        /// <summary>
        /// A null canExecute is passed on as null, not wrapped.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null) :
        base(
            obj => execute(),
            canExecute == null ? null : new Func<object, bool>(obj => canExecute()))
        { }
    }
}
