using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;


namespace VelviBex.View
{
    /// <summary>
    /// Drives one ToolTip for the wrapped element by polling. A 100 ms timer runs from construction
    /// and counts down either the wait before showing or the time left to show.
    /// </summary>
    public class VETooltipHelper
    {
        #region Constructor

        private readonly DispatcherTimer iTimer;

        public VETooltipHelper(UIElement wrappedUI)
        {
            if (wrappedUI == null) throw new ArgumentNullException("wrappedUI");
            WrappedUIElement = wrappedUI;
            Tooltip = new ToolTip()
            {
                PlacementTarget = WrappedUIElement,
                Placement = PlacementMode.Mouse
            };
            // Default Delay: 1 sec
            InitialDelay = DefaultInitialDelay;
            // Default Show Time: 5 secs.
            ShowDelay = DefaultShowDelay;

            // Init Timer
            iTimer = new DispatcherTimer();
            // Both counters drop by 100 per tick, so delays act in 100 ms steps: an InitialDelay
            // of 1050 reaches zero after 11 ticks, about 1100 ms.
            iTimer.Interval = TimeSpan.FromMilliseconds(100);
            iTimer.Tick += iTimer_Tick;
            iTimer.Start();
        }

        #endregion  // Constructor

        #region Public Properties (int) Initialelay, (int) ShowDelay

        /// <summary>
        /// Initial delay when showing Tooltip
        /// </summary>
        public int InitialDelay { get; set; }
        private const int DefaultInitialDelay = 1000;
        private int iCurrentInitialDelayCounter;

        /// <summary>
        /// Show time when showing Tooltip
        /// </summary>
        public int ShowDelay { get; set; }
        private const int DefaultShowDelay = 5000;
        private int iCurrentDefaultShowDelayCounter;

        #endregion

        #region Public Function UpdateTooltip(string text)

        /// <summary>
        /// Null or empty text closes the tooltip and resets both counters. While waiting, only the
        /// pending text is replaced. While showing, a new text reopens the tooltip and restarts the
        /// show time. When idle, the wait starts only if the text differs from the last one, so the
        /// same text is not shown again after a timeout until an empty text clears it.
        /// </summary>
        public void UpdateTooltip(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                // Reset the counters as we are not showing a tooltip.
                iCurrentInitialDelayCounter = 0;
                iCurrentDefaultShowDelayCounter = 0;
                // Close the tooltip.
                Tooltip.IsOpen = false;
                Tooltip.Content = null;
                CurrentText = null;
            }
            else if (iCurrentInitialDelayCounter > 0)
            {
                // We are already wating for the tooltip to appear, so.
                // set the new texb till it shows up.
                CurrentText = text;
            }
            else if (iCurrentDefaultShowDelayCounter > 0)
            {
                if (CurrentText != text)
                {
                    CurrentText = text;
                    // A tooltip is already showing and the text has changed.
                    Tooltip.IsOpen = false;
                    Tooltip.Content = CurrentText;
                    Tooltip.IsOpen = true;
                    // Show a tooltip for a default period.
                    iCurrentDefaultShowDelayCounter = ShowDelay;
                }
            }
            else
            {
                if (CurrentText != text)
                {
                    // We are waiting for the tooltip to appear.
                    // Set the timer so we can measure how long to show the tooltip.
                    iCurrentInitialDelayCounter = InitialDelay;
                    CurrentText = text;
                }
            }
        }

        #endregion  // UpdateTooltip

        #region Private Members (UIElement) WrappedUIElement, (ToolTip) Tooltip, (string) CurrentText

        // The UIElement wrapped by this tooltip class
        private UIElement WrappedUIElement { get; set; }
        private ToolTip Tooltip { get; set; }
        private string CurrentText { get; set; }

        #endregion

        #region Private Event iTimer_Tick(object sender, EventArgs e)

        private void iTimer_Tick(object sender, EventArgs e)
        {
            // If the tooltip has been shown, then measure for how long we want to
            // show it. 
            if (iCurrentDefaultShowDelayCounter > 0)
            {
                // Clamping at zero keeps the counter from going negative when ShowDelay is not a
                // multiple of 100.
                iCurrentDefaultShowDelayCounter -= 100;

                // If we have reached 0, then close the tooltip.
                if (iCurrentDefaultShowDelayCounter < 0) iCurrentDefaultShowDelayCounter = 0;
                if (iCurrentDefaultShowDelayCounter == 0)
                {
                    // We have reached the timeout so close the tootip.
                    Tooltip.IsOpen = false;
                  }
            }
            
            // If we are waiting for the tooltip to appear, measure how long we have waited
            // so far and show the tooltip when the time has come.
            if (iCurrentInitialDelayCounter > 0)
            {
                iCurrentInitialDelayCounter -= 100;
                // When we have reached 0, set the text and show the tooltip 
                // for a certain period.
                if (iCurrentInitialDelayCounter < 0) iCurrentInitialDelayCounter = 0;
                // The text shown is whatever CurrentText holds when the wait ends, so the latest
                // text passed during the wait wins.
                if (iCurrentInitialDelayCounter == 0)
                {
                    Tooltip.Content = CurrentText;
                    Tooltip.IsOpen = true;
                    iCurrentDefaultShowDelayCounter = ShowDelay;
                }
            }

        }

        #endregion
    }
}
