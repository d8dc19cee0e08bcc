/*
 * Raises its own Click and DoubleClick events from mouse presses. Without DoubleClick handlers,
 * each press raises Click at once. Otherwise the first press starts a timer, a second press within
 * the system double-click time marks a double click, and the timer raises one event when that time
 * ends.
 */
namespace AppTestConsole
{
    using System;
    using System.Windows.Forms;
    public class ToolButton : Button
    {
        private Timer doubleClickTimer = new Timer();
        private bool isFirstClick = true;
        private const int clickCheckInterval = 50;
        private bool isDoubleClick;
        private int milliseconds;
        public new event EventHandler Click;
        public new event EventHandler DoubleClick;
        /// <summary>
        /// Arguments of the latest press, passed to whichever event fires.
        /// </summary>
        private EventArgs clickEvent;
        
        public ToolButton()
        {
            this.doubleClickTimer.Interval = ToolButton.clickCheckInterval;
            this.doubleClickTimer.Tick += new EventHandler(this.doubleClickTimer_Tick);
        }
        
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.DoubleClick == null)
            {
                if (this.Click != null)
                {
                    this.Click(this, e);
                }
                return;
            }
            this.clickEvent = e;
            if (this.isFirstClick)
            {
                this.doubleClickTimer.Start();
                this.isFirstClick = false;
                return;
            }
            // With a 500 ms double-click time, a press after 8 ticks (400 ms) counts as a double
            // click.
            if (this.milliseconds < SystemInformation.DoubleClickTime)
            {
                this.isDoubleClick = true;
            }
        }
        
        private void doubleClickTimer_Tick(object sender, EventArgs e)
        {
            // Elapsed time is counted in ticks, so with 500 ms the window closes on the tenth
            // tick.
            this.milliseconds += ToolButton.clickCheckInterval;
            if (this.milliseconds >= SystemInformation.DoubleClickTime)
            {
                this.doubleClickTimer.Stop();
                if (this.isDoubleClick)
                {
                    this.DoubleClick(this, this.clickEvent);
                }
                else if (this.Click != null)
                {
                    this.Click(this, this.clickEvent);
                }
                // Resets so the next press opens a new window.
                this.isFirstClick = true;
                this.isDoubleClick = false;
                this.milliseconds = 0;
            }
        }
    }
}
