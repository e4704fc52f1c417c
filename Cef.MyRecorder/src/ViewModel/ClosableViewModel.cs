using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Base for view models that can be closed. Close raises Closing, then runs InternalClose, then
    /// raises Closed.
    /// </summary>
    public abstract class ClosableViewModel : ViewModelBase
    {
        public ClosableViewModel()
        {
            CloseCommand = new RelayCommand(Close);
        }

        /// <summary> 
        /// Raised when this View Model is closing.
        /// </summary>
        public event EventHandler Closing;

        /// <summary>
        /// Raised when this View Model has been closed.
        /// </summary>
        public event EventHandler Closed;


        /// <summary>
        /// Called when this View Model is closing.
        /// </summary>
        protected virtual void InternalClose()
        {
            // To be used by concrete classes
        }

        /// <summary>
        /// Request Close of this View Model
        /// </summary>
        public virtual void Close()
        {
            // Closing handlers run before the derived cleanup in InternalClose, and Closed
            // handlers run only after it has finished.
            RaiseClosing();

            InternalClose();

            RaiseClosed();
        }      

        protected void RaiseClosing()
        {
            // The handler is copied to a local first, so a handler removed after the null check
            // does not cause a null reference.
            var handler = Closing;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected void RaiseClosed()
        {
            var handler = Closed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        

        /// <summary>
        /// Command to close this view model
        /// </summary>
        public RelayCommand CloseCommand { get; private set; }
    }
}
