using System;
using System.Diagnostics;
using System.Windows.Threading;
using VelviBex.CommonData;
using VelviBex.Mediator;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// Provides the base for all view models.
    /// </summary>
    public abstract class ViewModelBase : NotificationObject, IDisposable, IColleague
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        protected ViewModelBase()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        /// <param name="guiDispatcher">The GUI dispatcher.</param>
        protected ViewModelBase(Dispatcher guiDispatcher)
        {
            // Only this constructor requires a dispatcher; the parameterless one leaves
            // GUIDispatcher null.
            if (guiDispatcher == null)
                throw new ArgumentNullException("guiDispatcher");

            GUIDispatcher = guiDispatcher;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Finalizes an instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        ~ViewModelBase()
        {
            // Debug trace only, to show when view models are collected; the finalizer releases
            // nothing.
            string msg = String.Format("{0} ({1}) ({2}) Finalized", this.GetType().Name, this.DisplayName, this.GetHashCode());
            Debug.WriteLine(msg);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Performs dispose operation of the given view model.It is used by the callbacks which dispose view model 
        /// instances as soon as they are removed from the view, where they were displayed.
        /// </summary>
        public void Dispose()
        {
            // Subclasses clean up in OnDispose; Dispose does not suppress finalization.
            OnDispose();
        }

        /// <summary>
        /// Performs dispose operation of the given view model.It is used by the callbacks which dispose view model 
        /// instances as soon as they are removed from the view, where they were displayed.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
        #endregion

        /// <summary>
        /// Returns the name being displayed in the view.
        /// </summary>
        /// <value>The name of as used in the view.</value>
        public virtual String DisplayName { get; protected set; }

        /// <summary>
        /// Provides link from child view model to his parent.
        /// </summary>
        /// <value>The Parent View Model.</value>
        public ViewModelBase ParentViewModel { get; set; }

        #region Protected attributes

        /// <summary>
        /// Gets or sets the GUI dispatcher. There exist a few cases when data workload should be executed in
        /// background though. So a background dispatcher needs to be stored.
        /// </summary>
        /// <value>The GUI dispatcher.</value>
        protected Dispatcher GUIDispatcher
        {
            get;
            set;
        }

        #endregion

        #region IColleague Members

        /// <summary>
        /// Receives notifications and dispatches notifications (if required) appropriately.
        /// </summary>
        /// <param name="message">The notification message.</param>
        /// <param name="args">The argument.</param>
        public virtual void MessageNotification(String message, Object args)
        {
        }
        
        #endregion
    }
}
