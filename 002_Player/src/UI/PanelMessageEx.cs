/*
 * Scrolls a single line of text right to left across a panel. Each tick of a Windows Forms timer
 * moves the text left by a fixed step, redraws background and text into an offscreen bitmap and
 * copies that bitmap onto the control. Callers set Message, Speed, StayTime, font and colors and
 * then call Start. After StayTime seconds Tick calls Stop, which hides the panel and any parent
 * form and restores defaults, and IsOvered reports whether no timer is running.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Player.Common;

namespace Player.UI
{
    internal class PanelMessageEx : Panel
    {
        private SolidBrush fBackGroundBrush;
        private Bitmap fBufferBitmap;
        private string fMessage;
        private Font fMessageFont;
        private SolidBrush fMessageFontBrush;
        private int fMessageRectWidth;
        private Point fMessageTopLeft;
        private Graphics fRendGraphics;
        private string fSpeed;
        /// <summary>
        /// Seconds; Tick compares it with elapsed steps times fStepTime in milliseconds.
        /// </summary>
        private int fStayTime;
        private int fStepLength;
        private int fSteps;
        private int fStepTime;
        private Timer fTimer;
        /// <summary>
        /// Where the text jumps to once it has fully left the left edge: one panel width plus the
        /// text width to the right of the current position.
        /// </summary>
        private Point MessageTopLeft2;


        public PanelMessageEx()
        {
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.fStepTime = 100;
            this.fStepLength = 2;
            this.fBufferBitmap = new Bitmap(1400, 900);
            this.fRendGraphics = null;
            this.fTimer = null;
            this.fStayTime = 120;
            this.fSteps = 0;
            this.fSpeed = "Normal";
            this.fMessage = "";
            this.fMessageFont = new Font("新宋体", 18f, FontStyle.Bold);
            this.fMessageRectWidth = 0;
                this.fMessageFontBrush = new SolidBrush(Color.White);
            this.fMessageTopLeft = new Point();
            this.fBackGroundBrush = new SolidBrush(Color.DarkBlue);
            // The colors are reassigned after the brushes are made, so the panel starts with black
            // text on white.
            this.fBackGroundBrush.Color = Color.White  ;
            this.fMessageFontBrush.Color = Color.Black;
        }

        private void Render()
        {
            try
            {
                
                // The panel is grown to at least the font's line height so the text is not cut off
                // vertically.
                if (this.Height < MessageFont.Height)
                {
                    this.Height = MessageFont.Height;
                }
                this.RendGraphics.FillRectangle(this.BackGroundBrush, 0, 0, this.Width, this.Height);
                this.RendGraphics.DrawString(this.Message, this.MessageFont, this.MessageFontBrush, this.MessageTopLeft);
                // Drawing goes straight to the screen through CreateGraphics, and any exception
                // during rendering is swallowed.
                Graphics g = this.CreateGraphics();
                try
                {
                    g.DrawImage(this.fBufferBitmap, 0, 0);
                }
                finally
                {
                    if (g != null) g.Dispose();
                }
            }
            catch
            {
            }
        }

        private void Tick(object sender, EventArgs e)
        {
            // Stops after StayTime seconds of steps: with StayTime 120 and 100 ms steps, 1201
            // moves run and the tick after them stops, since 1201 * 100 > 120000.
            if (this.fSteps * fStepTime > StayTime * 1000 )
            {
                this.Stop();
            }
            else
            {
                this.fSteps++;

                this.MessageTopLeft = new Point(this.MessageTopLeft.X - this.fStepLength, this.MessageTopLeft.Y);
                // Wraps the text once it is fully off the left edge. Example: Width 800, text
                // width 300, step 4; the previous tick left X at -296 and the second point at 804;
                // this tick X becomes -300, -300 + 300 <= 0 and 804 <= 820, so X jumps to 804,
                // just past the right edge.
                if ((this.MessageTopLeft2.X <= this.Width + 20) && ((this.MessageRectWidth + this.MessageTopLeft.X) <= 0))
                {
                    this.MessageTopLeft = this.MessageTopLeft2;
                }
                this.MessageTopLeft2 = new Point((this.MessageTopLeft.X + this.Width) + this.MessageRectWidth, this.MessageTopLeft.Y);
                this.Render();
            }
        }


        private int MessageRectWidth
        {
            get
            {
                if (this.fMessageRectWidth < 1)
                {
                    // Estimated width, not measured: character count times font size times 1.3,
                    // e.g. 10 characters at 18 pt give 234 px; kept until Message resets it to 0.
                    this.fMessageRectWidth = (int)((this.Message.Length * this.MessageFont.Size) * 1.3);
                    
                }
                return this.fMessageRectWidth;
            }
            set
            {
                this.fMessageRectWidth = value;
            }
        }

        private Point MessageTopLeft
        {
            get
            {
                return this.fMessageTopLeft;
            }
            set
            {
                this.fMessageTopLeft = value;
            }
        }

        private Graphics RendGraphics
        {
            get
            {
                if (this.fRendGraphics == null)
                {
                    this.fRendGraphics = Graphics.FromImage(this.fBufferBitmap);
                }
                return this.fRendGraphics;
            }
        }


        public void Stop()
        {
            // If the panel sits directly in a form, that form is hidden too.
            if (this.Parent is Form) this.Parent.Visible = false  ;
            this.Visible = false;
            if (this.fTimer != null)
            {
                this.fTimer.Enabled = false;
                this.fTimer.Dispose();
            }
            this.fTimer = null;

             
            // Resets step, stay time, speed text and message to the constructor's values, and
            // swaps in a fresh placeholder bitmap.
            this.fStepLength = 2;
            // The old buffer and its Graphics are released before they are replaced.
            if (this.fRendGraphics != null) this.fRendGraphics.Dispose();
            this.fBufferBitmap.Dispose();
            this.fBufferBitmap = new Bitmap(1400, 900);
            this.fRendGraphics = null;
            this.fTimer = null;
            this.fStayTime = 120;
            this.fSteps = 0;
            this.fSpeed = "Normal";
            this.fMessage = "";
        }

        public bool IsOvered
        {
            get
            {
                // True before the first Start and after every Stop, since both leave fTimer null.
                if (this.fTimer == null)
                    return true;
                else
                    return false;
            }
        }

        public void Start()
        {
            this.Visible = true;
            int bitmapWidth = Screen.PrimaryScreen.Bounds.Width;
            
            // The buffer is as wide as the primary screen and 900 px high; text drawn past that
            // size is clipped. The placeholder and its Graphics are released first.
            if (this.fRendGraphics != null) this.fRendGraphics.Dispose();
            this.fRendGraphics = null;
            this.fBufferBitmap.Dispose();
            this.fBufferBitmap = new Bitmap(bitmapWidth, 900);
            this.fSteps = 0;
            // The text starts at the panel's right edge, one pixel from the top.
            this.MessageTopLeft = new Point(this.Width, 1);
            if (this.fTimer == null)//如果首次启动,则初始化Timer
            {
                // Stop disposes and nulls the timer, so each Start after a Stop creates and wires
                // a new one.
                this.fTimer = new Timer();
                this.fTimer.Tick +=new EventHandler(Tick);
            }
            this.fTimer.Interval = this.fStepTime;
            this.fTimer.Enabled = true;
        }


        public string Speed
        {
            get
            {
                return this.fSpeed;
            }
            set
            {
                // Matching is case-sensitive; each step runs every 100 ms, so slowest, slow,
                // normal and fastest move 10, 20, 40 and 60 px per second, and any other string,
                // such as "Normal", gives 4 px.
                if (value == "slowest")
                {
                    this.fStepLength = 1;
                }
                else if (value == "slow")
                {
                    this.fStepLength = 2;
                }
                else if (value == "normal")
                {
                    this.fStepLength = 4;
                }
                else if (value == "fastest")
                {
                    this.fStepLength = 6;
                }
                else
                {
                    this.fStepLength = 4;
                }
                this.fSpeed = value;
            }
        }

        public int StayTime
        {
            get
            {
                return this.fStayTime;
            }
            set
            {
                this.fStayTime = value;
            }
        }

        public SolidBrush BackGroundBrush
        {
            get
            {
                return this.fBackGroundBrush;
            }
            set
            {
                this.fBackGroundBrush = value;
            }
        }

        public Color BackGroundColor
        {
            get
            {
                return this.fBackGroundBrush.Color;
            }
            set
            {
                // Changes the existing brush's color in place rather than replacing the brush.
                this.fBackGroundBrush.Color = value;
            }
        }

        public Color FontColor
        {
            get
            {
                return this.fMessageFontBrush.Color;
            }
            set
            {
                this.fMessageFontBrush.Color = value;
            }
        }

        public string Message
        {
            get
            {
                return this.fMessage;
            }
            set
            {
                if (value != null)
                {
                    // Line breaks are removed so the text draws on one line; resetting the width
                    // makes the next read recompute it, and null is ignored.
                    this.fMessage = value.Replace("\r", "").Replace("\n", "");
                    this.MessageRectWidth = 0;
                }
            }
        }

        public Font MessageFont
        {
            get
            {
                return this.fMessageFont;
            }
            set
            {
                this.fMessageFont = value;
            }
        }

        public SolidBrush MessageFontBrush
        {
            get
            {
                return this.fMessageFontBrush;
            }
            set
            {
                this.fMessageFontBrush = value;
            }
        }
    }
}
