using System.Collections.Generic;
using System.Windows;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// Builds the context menu of a home drawing for the point that was right-clicked.
    /// </summary>
    public interface IContextMenuViewModel
    {
        /// <summary>
        /// Menu entries by section, filled by <see cref="InitializeCommands"/>.
        /// </summary>
        IDictionary<ContextMenuCommandType, IList<ViewModelBase>> Commands { get; set; }

        /// <summary>
        /// Collects the entries for the elements at the given drawing point; true when there is any.
        /// </summary>
        bool InitializeCommands(Point point);

        /// <summary>
        /// Uses the given entries as the menu.
        /// </summary>
        void Initialize(IDictionary<ContextMenuCommandType, IList<ViewModelBase>> commands);

        /// <summary>
        /// Sets the drawing the menu works on.
        /// </summary>
        void AttachHomeDrawingViewModel(HomeDrawingViewModel hdvl);
    }
}
