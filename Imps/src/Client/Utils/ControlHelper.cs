/*
 * Static WinForms helpers that attach handlers to controls and forms. They cover input filters
 * that limit what a text control accepts, IME-mode locks, window flashing, image fade-in, window
 * shaking, and placing forms inside the desktop work area. Each input filter works in two stages:
 * a KeyPress handler drops disallowed keystrokes, and a TextChanged handler strips anything that
 * arrives another way, such as a paste. Each timed effect is a small helper object holding its own
 * state; it registers a tick callback with GlobalTimer or a WinForms Timer and unregisters it when
 * done. The placement methods read the work area through SystemParametersInfo and adjust a RECT in
 * place, returning whether it changed.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using Imps.Utils;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Imps.Client.Utils
{
    public static class ControlHelper
    {
        /// <summary>
        /// 只能输入手机号。支持小键盘
        /// </summary>
        public static void SetAcceptMobileNoOnly(Control ctrl)
        {
            // Mobile numbers are limited to the ten digits and '+', the set held in
            // _mobileNoChars.
            SetAcceptSpecialCharsOnly(ctrl, _mobileNoChars);
        }

        public static void SetAcceptSpecialCharsOnly(Control ctrl, char[] szSpecial)
        {
            // The new object is not stored here. It stays reachable through the handlers its
            // constructor attaches to ctrl, so the filter lives as long as those handlers stay
            // attached. Each call attaches another set of handlers.
            new SetControlAcceptSpecialChars(ctrl, szSpecial);
        }

        /// <summary>
        /// 只能输入数字。使输入法为英文。支持小键盘
        /// </summary>
        public static void SetAcceptDigitOnly(Control ctrl)
        {
            SetAcceptDigitOnly(ctrl, true);
        }

        /// <summary>
        /// With true, locks the IME off and attaches the digit filters. With false, detaches the
        /// KeyPress and TextChanged filters. Handlers are added per call, so calling with true
        /// twice attaches them twice.
        /// </summary>
        public static void SetAcceptDigitOnly(Control ctrl, bool value)
        {
            if (value)
            {
                ctrl.ImeMode = ImeMode.Disable;
                // Whenever anything changes the IME mode, ctrl_ImeModeChanged sets it back to
                // Disable, so the control never takes composed input.
                ctrl.ImeModeChanged += new EventHandler(ctrl_ImeModeChanged);
                ctrl.KeyPress += new KeyPressEventHandler(ctrlAcceptDigitOnly_KeyPress);
                ctrl.TextChanged += ctrlAcceptDigitOnly_TextChanged;
            }
            else
            {
                ctrl.KeyPress -= new KeyPressEventHandler(ctrlAcceptDigitOnly_KeyPress);
                ctrl.TextChanged -= ctrlAcceptDigitOnly_TextChanged;
            }
        }

        private static void ctrl_ImeModeChanged(object sender, EventArgs e)
        {
            ((Control)sender).ImeMode = ImeMode.Disable;
        }

        /// <summary>
        /// Characters whose code is 57 ('9') or lower pass while key 16 is up, which lets control
        /// keys such as Backspace through. Anything else is dropped unless it is a fullwidth digit,
        /// which is rewritten to its ASCII form. Punctuation below '0' that gets through here is
        /// removed later by ctrlAcceptDigitOnly_TextChanged.
        /// </summary>
        private static void ctrlAcceptDigitOnly_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                int value = e.KeyChar;
                // GetKeyState sets the high bit 0x8000 while the key is held down.
                if (value > 57 || (NativeMethods.GetKeyState(16) & 0x8000) != 0)
                {
                    // Codes 65296 to 65305 are the fullwidth digits. Subtracting 65248 maps them
                    // onto 48 to 57; for example 65301 becomes 53, the code of '5'.
                    if (value >= 65296 && value <= 65305)
                    {
                        e.KeyChar = (char)(value - 65248);
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
            }
            catch { }
        }

        private static void ctrlAcceptDigitOnly_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyValue <= (int)Keys.NumPad9 && e.KeyValue >= (int)Keys.NumPad0)
                {
                    return;
                }

                if (e.KeyValue >= (int)Keys.D0 && e.KeyValue <= (int)Keys.D9 && !e.Shift)
                {
                    return;
                }

                if (e.KeyValue < (int)Keys.D0)
                {
                    return;
                }

                if (e.Control || e.Alt)
                {
                    return;
                }

                e.SuppressKeyPress = true;
            }
            catch { }
        }


        private static void ctrlAcceptDigitOnly_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Catches text that bypasses KeyPress, such as a paste or a programmatic
                // assignment. It keeps only characters for which Char.IsDigit is true, which also
                // accepts other Unicode decimal digits.
                StringBuilder sb = new StringBuilder();
                string text = ((Control)sender).Text;
                for (int i = 0; i < text.Length; i++)
                {
                    if (Char.IsDigit(text[i]))
                    {
                        sb.Append(text[i]);
                    }
                }
                // Text is reassigned only when something was removed. The assignment raises
                // TextChanged again, and that second pass finds nothing to strip, so the recursion
                // ends after one round.
                if (sb.Length < text.Length)
                {
                    ((Control)sender).Text = sb.ToString();
                }
            }
            catch { }
        }

        /// <summary>
        /// Already in ascending order, which matters because SetControlAcceptSpecialChars sorts the
        /// array it is given in place before binary-searching it.
        /// </summary>
        private static char[] _mobileNoChars = "0123456789+".ToCharArray();

        /// <summary>
        /// Per-control filter that admits only characters from a given set. The instance holds the
        /// sorted set and is referenced by the handlers it attaches to the host.
        /// </summary>
        private class SetControlAcceptSpecialChars
        {
            private Control _host;
            private char[] _specialchars;

            internal SetControlAcceptSpecialChars(Control ctrl, char[] specialchars)
            {
                // Both arguments are required; a null in either throws ArgumentNullException
                // before any handler is attached.
                if (ctrl == null || specialchars == null) { throw new ArgumentNullException(); }
                _host = ctrl;
                _specialchars = specialchars;
                // Array.BinarySearch needs ascending order. The caller's array is sorted in place
                // rather than copied, so later changes to that array by the caller also change
                // what the filter accepts.
                Array.Sort<char>(_specialchars);
                ctrl.ImeMode = ImeMode.Disable;
                ctrl.ImeModeChanged += ctrl_ImeModeChanged;
                ctrl.KeyPress += ctrlAcceptSpecialCharsOnly_KeyPress;
                ctrl.TextChanged += ctrlAcceptSpecialCharsOnly_TextChanged;
            }


            private void ctrlAcceptSpecialCharsOnly_KeyPress(object sender, KeyPressEventArgs e)
            {
                try
                {
                    // Codes 31 and below are control characters such as Backspace, and they pass
                    // so editing keys still work. Any other character not found in the set is
                    // dropped.
                    if (e.KeyChar > 31 && Array.BinarySearch<char>(_specialchars, e.KeyChar) < 0)
                    {
                        e.Handled = true;
                    }
                }
                catch { }
            }

            private void ctrlAcceptSpecialCharsOnly_KeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    if (e.KeyValue <= (int)Keys.NumPad9 && e.KeyValue >= (int)Keys.NumPad0)
                    {
                        return;
                    }

                    if (e.KeyValue >= (int)Keys.D0 && e.KeyValue <= (int)Keys.D9 && !e.Shift)
                    {
                        return;
                    }

                    if (e.KeyValue < (int)Keys.D0)
                    {
                        return;
                    }

                    if (e.Control || e.Alt)
                    {
                        return;
                    }

                    e.SuppressKeyPress = true;
                }
                catch { }
            }

            private void ctrlAcceptSpecialCharsOnly_TextChanged(object sender, EventArgs e)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    string text = ((Control)sender).Text;
                    for (int i = 0; i < text.Length; i++)
                    {
                        // Keeps only characters found in the set, which covers pasted text. The
                        // text is reassigned only when something was dropped, which stops the
                        // TextChanged recursion after one pass.
                        if (Array.BinarySearch<char>(_specialchars, text[i]) >= 0)
                        {
                            sb.Append(text[i]);
                        }
                    }
                    if (sb.Length < text.Length)
                    {
                        ((Control)sender).Text = sb.ToString();
                    }
                }
                catch { }
            }
        }

        public static void SetAcceptPasswordChar(Control ctrl)
        {
            SetAcceptPasswordChar(ctrl, true);
        }

        /// <summary>
        /// With true, locks the IME off through ForceControlImeDisable and attaches a KeyPress
        /// filter for password characters. With false, undoes both.
        /// </summary>
        public static void SetAcceptPasswordChar(Control ctrl, bool value)
        {
            if (value)
            {
                ForceControlImeDisable(ctrl, true);
                ctrl.KeyPress += new KeyPressEventHandler(ctrlAcceptPasswordChar_KeyPress);
            }
            else
            {
                ForceControlImeDisable(ctrl, false);
                ctrl.KeyPress -= new KeyPressEventHandler(ctrlAcceptPasswordChar_KeyPress);
            }
        }


        /// <summary>
        /// Password characters are codes 33 to 126, printable ASCII without the space. So 'a' (97)
        /// passes and ' ' (32) does not.
        /// </summary>
        private static bool IsPasswordChar(char ch)
        {
            int value = ch;
            return (value >= 33 && value < 127);
        }

        /// <summary>
        /// Valid means 6 to 16 characters inclusive, each of them a password character; a 5- or
        /// 17-character string fails. A null string throws NullReferenceException at the length
        /// check.
        /// </summary>
        public static bool IsValidPassword(string pass)
        {
            if (pass.Length < 6 || pass.Length > 16)
            {
                return false;
            }
            foreach (char ch in pass)
            {
                if (!IsPasswordChar(ch))
                {
                    return false;
                }
            }

            return true;
        }

        private static void ctrlAcceptPasswordChar_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Codes 27 and below pass, so Backspace, Escape and Ctrl-letter combinations still
                // reach the control. Codes 28 to 32, including the space, and codes 127 and up are
                // dropped.
                if (!IsPasswordChar(e.KeyChar) && e.KeyChar > 27)
                {
                    e.Handled = true;
                }
            }
            catch { }
        }

        private static void ctrlAcceptPasswordChar_TextChanged(object sender, EventArgs e)
        {
            try
            {

                StringBuilder sb = new StringBuilder();
                string text = ((Control)sender).Text;
                for (int i = 0; i < text.Length; i++)
                {
                    if (IsPasswordChar(text[i]))
                    {
                        sb.Append(text[i]);
                    }
                }
                if (sb.Length < text.Length)
                {
                    ((Control)sender).Text = sb.ToString();
                }
            }
            catch { }
        }

        public static void ForceControlImeHangul(Control ctrl)
        {
            ForceControlImeHangul(ctrl, true);
        }

        /// <summary>
        /// With true, attaches a GotFocus handler that switches the control to Hangul input every
        /// time it gains focus. A Disposed handler detaches it from the control when the control is
        /// disposed. With false, only the GotFocus handler is removed.
        /// </summary>
        public static void ForceControlImeHangul(Control ctrl, bool value)
        {
            if (value)
            {
                ctrl.GotFocus += ForceControlImeHangul_GotFocus;

                ctrl.Disposed += delegate(object sender, EventArgs e)
                {
                    ((Control)sender).GotFocus -= ForceControlImeHangul_GotFocus;
                };
            }
            else
            {
                ctrl.GotFocus -= ForceControlImeHangul_GotFocus;
            }
        }

        private static void ForceControlImeHangul_GotFocus(object sender, EventArgs e)
        {
            TryForceControlImeHangul((Control)sender);
        }

        /// <summary>
        /// Sets Off and then Hangul. An exception from either assignment is swallowed, so callers
        /// never see a failure.
        /// </summary>
        public static void TryForceControlImeHangul(Control ctrl)
        {
            /* IMM (Input method manager) */
            try
            {
                ctrl.ImeMode = ImeMode.Off;
                ctrl.ImeMode = ImeMode.Hangul;
            }
            catch { }
        }


        public static void ForceControlImeDisable(Control ctrl)
        {
            ForceControlImeDisable(ctrl, true);
        }

        /// <summary>
        /// With true, sets Disable and keeps it: ForceControlImeDisable_ImeModeChanged restores
        /// Disable after every change, and a Disposed handler detaches it. With false, sets
        /// NoControl and detaches the handler.
        /// </summary>
        public static void ForceControlImeDisable(Control ctrl, bool disabled)
        {
            if (disabled)
            {
                ctrl.ImeMode = ImeMode.Disable;
                ctrl.ImeModeChanged += ForceControlImeDisable_ImeModeChanged;

                ctrl.Disposed += delegate(object sender, EventArgs e)
                {
                    ((Control)sender).ImeModeChanged -= ForceControlImeDisable_ImeModeChanged;
                };
            }
            else
            {
                ctrl.ImeMode = ImeMode.NoControl;
                ctrl.ImeModeChanged -= ForceControlImeDisable_ImeModeChanged;
            }
        }

        private static void ForceControlImeDisable_ImeModeChanged(
            object sender, EventArgs e)
        {
            ((Control)sender).ImeMode = ImeMode.Disable;
        }

        /// <summary>
        /// Calls the native FlashWindow on a form at every GlobalTimer tick. It stops when the form
        /// is activated, when totalSeconds have passed, or when a call throws.
        /// </summary>
        private class FlashWindowHelper
        {
            private DateTime _start;
            private int _interval;
            private int _totalSeconds;
            private Form _flashForm;

            public FlashWindowHelper(Form flashForm, int interval, int totalSeconds)
            {
                _flashForm = flashForm;
                // A zero or negative interval falls back to 15, the same value the shorter public
                // overloads pass.
                this._interval = interval <= 0 ? 15 : interval;
                this._totalSeconds = totalSeconds;
            }

            private void Flash(object sender, EventArgs e)
            {
                try
                {
                    NativeMethods.FlashWindow(this._flashForm.Handle.ToInt32(), 1);
                    // A totalSeconds of zero or less means no time limit, so flashing goes on
                    // until the form is activated or a call fails. Example: with 10, flashing
                    // stops at the first tick more than 10 seconds after Start.
                    if (_totalSeconds > 0)
                    {
                        if (DateTime.Now.Subtract(_start).TotalSeconds >
                            _totalSeconds)
                        {
                            FinishFlash();
                        }
                    }
                }
                catch
                {
                    // Any exception, for example from reading the handle of a disposed form, ends
                    // the flashing.
                    FinishFlash();
                }
            }

            /// <summary>
            /// Unregisters Flash only while it is still registered, so this can run again, for
            /// instance on activation after a time-out, when the entry is already gone.
            /// </summary>
            private void FinishFlash()
            {
                try
                {
                    if (GlobalTimer.IsHandlerRegistered(this.Flash))
                    {
                        GlobalTimer.Unregister(this.Flash);
                    }
                }
                catch { }
            }

            /// <summary>
            /// The start time is recorded before registering, so the time limit counts from this
            /// call. The window also flashes once at once instead of waiting a full interval.
            /// </summary>
            public void Start()
            {
                this._start = DateTime.Now;
                NativeMethods.FlashWindow(this._flashForm.Handle.ToInt32(), 1);
                GlobalTimer.Register(this.Flash, this._flashForm, this._interval);
                _flashForm.Activated += _flashForm_Activated;
            }

            void _flashForm_Activated(object sender, EventArgs e)
            {
                FinishFlash();
            }
        }



        public static void FlashWindow(Form flashForm, int interval, int totalSeconds)
        {
            new FlashWindowHelper(flashForm, interval, totalSeconds).Start();
        }

        public static void FlashWindow(Form flashForm, int totalSeconds)
        {
            new FlashWindowHelper(flashForm, 15, totalSeconds).Start();
        }

        /// <summary>
        /// Uses interval 15 and a 10-second limit.
        /// </summary>
        public static void FlashWindow(Form flashForm)
        {
            new FlashWindowHelper(flashForm, 15, 10).Start();
        }

        /// <summary>
        /// Fades an image into any object with a public Image property. On every GlobalTimer tick
        /// it raises a fraction by 0.2 and assigns the copy returned by
        /// ImageHelper.TryGetTransparentImage for that fraction.
        /// </summary>
        private class FadeinImageHelper
        {
            private object _host;
            private Image _pic;
            private PropertyInfo _piImage;
            private float _percent;

            public FadeinImageHelper(object host, Image pic)
            {
                _host = host;
                _pic = pic;
                this._percent = 0;
                // Reflection lets host be any type with a public property named Image. If there is
                // none, or it already holds pic by object.Equals, nothing is registered and the
                // image stays as it is.
                _piImage = host.GetType().GetProperty("Image");
                if (_piImage == null) { return; }
                Image nowImage = _piImage.GetValue(_host, null) as Image;
                if (object.Equals(nowImage, pic)) { return; }
                // A component host unregisters the tick when disposed, so the fade stops instead
                // of writing to a disposed object.
                if (host is System.ComponentModel.IComponent)
                {
                    ((System.ComponentModel.IComponent)host).Disposed += new EventHandler(FadeinImageHelper_Disposed);
                }
                GlobalTimer.Register(this.FadeinImage_Tick);
            }

            void FadeinImageHelper_Disposed(object sender, EventArgs e)
            {
                GlobalTimer.Unregister(this.FadeinImage_Tick);
            }

            public void FadeinImage_Tick(object sender, EventArgs e)
            {
                try
                {
                    // The fraction climbs 0.2, 0.4, 0.6, 0.8 and then to about 1.0, so the fade
                    // takes roughly five ticks.
                    this._percent += 0.2f;
                    _piImage.SetValue(_host, ImageHelper.TryGetTransparentImage(_pic, this._percent), null);
                }
                catch
                {
                    // On failure the fraction is forced to 1, so the check below unregisters the
                    // tick instead of retrying it on every tick.
                    this._percent = 1f;
                }

                if (this._percent >= 1.0f)
                {
                    GlobalTimer.Unregister(this.FadeinImage_Tick);
                }
            }
        }

        public static void FadeinImage(object host, Image pic)
        {            
            new FadeinImageHelper(host, pic);
        }

        public static void SetDoubleBuffered(Control ctrl)
        {
            // A null control is ignored.
            if (ctrl == null) { return; }
            // DoubleBuffered is protected on Control, so it is reached through non-public instance
            // reflection. If the lookup returns null, nothing happens.
            PropertyInfo pi = typeof(Control).GetProperty(
                "DoubleBuffered",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty);
            if (pi != null)
            {
                pi.SetValue(ctrl, true, null);
            }
        }

        /// <summary>
        /// Walks up the Parent chain from ctrl, ctrl itself included, and returns the first Form
        /// found. It returns null for a null control or when no ancestor is a Form. Example: a
        /// button in a panel on a form returns that form.
        /// </summary>
        public static Form LookupOwnedForm(Control ctrl)
        {
            Form ownerForm = null;

            while (ctrl != null)
            {
                if (ctrl is Form)
                {
                    ownerForm = (Form)ctrl;
                    break;
                }

                ctrl = ctrl.Parent;
            }

            return ownerForm;
        }

        /// <summary>
        /// Pumps pending messages but holds back those for other windows under the same root owner
        /// as hwnd, except windows whose parent is hwnd itself. Messages for windows under a
        /// different root owner are translated and dispatched as usual.
        /// </summary>
        public static void DoEventsExceptWnd(IntPtr hwnd)
        {
            IntPtr hOwner = NativeMethods.GetAncestor(hwnd, 3 /* GA_ROOTOWNER */ );

            MSG msg = new MSG();
            // PeekMessage with flag 0 only checks that a message is waiting, and GetMessage then
            // removes it. The loop ends once the queue is empty, so it does not wait for new
            // messages.
            while (NativeMethods.PeekMessage(ref msg,
                IntPtr.Zero, 0, 0, 0))
            {
                if (NativeMethods.GetMessage(ref msg,
                    IntPtr.Zero, 0, 0))
                {
                    IntPtr hParent = NativeMethods.GetAncestor(msg.hwnd, 2); // parent
                    IntPtr hOwner1 = NativeMethods.GetAncestor(msg.hwnd, 3); // rootowner
                    if (hwnd != hParent && hOwner == hOwner1)
                    {
                        // A skipped message has already been taken off the queue by GetMessage, so
                        // it is discarded rather than deferred.
                        continue;
                    }
                    else
                    {
                        NativeMethods.TranslateMessage(ref msg);
                        NativeMethods.DispatchMessage(ref msg);
                    }
                }
            }
        }

        /// <summary>
        /// Shows form modally, owned by the first Form above parent, and returns its result. It
        /// centres on that owner only if the owner has a handle, is visible and is not minimised;
        /// otherwise it centres on the screen. With doDispose the form is disposed in finally, even
        /// when ShowDialog throws.
        /// </summary>
        public static DialogResult ShowDialogCenterOnParent(
            Form form, IWin32Window parent, bool doDispose)
        {
            try
            {
                Control ctrl = parent as Control;

                Form ownerForm = LookupOwnedForm(ctrl);

                if (ownerForm != null &&
                    ownerForm.IsHandleCreated &&
                    ownerForm.Visible &&
                    ownerForm.WindowState != FormWindowState.Minimized)
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                }
                else
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                }

                // A topmost owner makes the dialog topmost too, so the dialog cannot end up behind
                // it.
                if (ownerForm != null && ownerForm.TopMost)
                {
                    form.TopMost = ownerForm.TopMost;
                }

                // If parent is not a Control, ownerForm is null and the dialog is shown with no
                // explicit owner.
                return form.ShowDialog(ownerForm);
            }
            finally
            {
                if (doDispose) { form.Dispose(); }
            }
        }

        /// <summary>
        /// Non-modal counterpart of ShowDialogCenterOnParent that computes the position itself. A
        /// form that is already visible is only brought to front and activated. Otherwise a RECT of
        /// the form's size is centred on parent or on the work area, and applied with StartPosition
        /// Manual before the form is shown.
        /// </summary>
        public static void ShowFormCenterOnParent(Form form, IWin32Window parent)
        {
            if (form.Visible)
            {
                form.BringToFront();
                form.Activate();
                return;
            }

            RECT rtForm = new RECT();
            // 先设置左上角。
            rtForm.Right = rtForm.Left + form.Width;
            rtForm.Bottom = rtForm.Top + form.Height;

            Form ownerForm = LookupOwnedForm(parent as Control);

            RECT rtParent;
            // The parent rectangle is read from parent.Handle, not from ownerForm, so centring is
            // on the exact window passed in. If GetWindowRect fails, the form is centred on the
            // work area instead.
            if (ownerForm != null &&
                ownerForm.IsHandleCreated &&
                ownerForm.Visible &&
                ownerForm.WindowState != FormWindowState.Minimized &&
                NativeMethods.GetWindowRect(parent.Handle, out rtParent))
            {
                MakeWindowRectCenterOnParent(ref rtForm, rtParent);
            }
            else
            {
                MakeWindowRectCenterOnScreen(ref rtForm);
            }

            form.StartPosition = FormStartPosition.Manual;

            // Only the location is applied (BoundsSpecified.Location), so the zero width and
            // height are ignored and the form keeps its size.
            form.SetBounds(
                rtForm.Left,
                rtForm.Top,
                0,
                0,
                BoundsSpecified.Location);

            if (ownerForm != null && ownerForm.TopMost)
            {
                form.TopMost = ownerForm.TopMost;
            }

            // A form with its own taskbar button is shown without an owner. Otherwise it is owned
            // by parent, which keeps it above parent.
            if (form.ShowInTaskbar)
            {
                form.Show();
            }
            else
            {
                form.Show(parent);
            }
        }

        /// <summary>
        /// Pulls form back inside the work area and returns true only if its bounds were changed.
        /// It returns false when the window rect cannot be read or anything throws.
        /// </summary>
        public static bool RepositionFormOnScreenSizeChanged(
            System.Windows.Forms.Form form)
        {
            try
            {
                IntPtr hWnd = form.Handle;

                RECT rtWnd;
                if (!NativeMethods.GetWindowRect(hWnd,
                    out rtWnd))
                {
                    return false;
                }

                bool moved = MakeWindowRectValid(ref rtWnd);
                if (moved)
                {
                    form.SetBounds(rtWnd.Left, rtWnd.Top, rtWnd.Width, rtWnd.Height);
                }

                return moved;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clamps rtWnd into the work area, one axis at a time. A window larger than the work area
        /// is set to span it; one past the far edge is shifted back with its size kept; one past
        /// the near edge is shifted forward. Example: with a work area from 0 to 1024, a window
        /// from 900 to 1200 becomes 724 to 1024. Returns false if the work area cannot be read.
        /// </summary>
        public static bool MakeWindowRectValid(ref RECT rtWnd)
        {
            bool moved = false; // 是否被移动。

            IntPtr ptr = IntPtr.Zero;
            try
            {
                // Unmanaged buffer that receives the work-area RECT. The finally block frees it on
                // every path, including the early return.
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                    System.Runtime.InteropServices.Marshal.SizeOf(typeof(RECT)));
                if (!NativeMethods.SystemParametersInfo(
                    0x0030, //SPI_GETWORKAREA 获取工作区大小。工作区是没有被任务栏覆盖的区域。 
                    0,
                    ptr,
                    0))
                {
                    return false;
                }

                RECT rectWorkArea = (RECT)(System.Runtime.InteropServices.Marshal.PtrToStructure(
                    ptr, typeof(RECT)));

                // The original size is saved first, so the second edge can be placed from the
                // first after that edge has moved.
                int wndWidth = rtWnd.Width;
                int wndHeight = rtWnd.Height;
                if (rtWnd.Width > rectWorkArea.Width)
                {
                    rtWnd.Left = rectWorkArea.Left;
                    rtWnd.Right = rectWorkArea.Right;
                    moved = true;
                }
                else if (rtWnd.Right > rectWorkArea.Right)
                {
                    rtWnd.Right = rectWorkArea.Right;
                    rtWnd.Left = rtWnd.Right - wndWidth;
                    moved = true;
                }
                else if (rtWnd.Left < rectWorkArea.Left)
                {
                    rtWnd.Left = rectWorkArea.Left;
                    rtWnd.Right = rtWnd.Left + wndWidth;
                    moved = true;
                }

                if (rtWnd.Height > rectWorkArea.Height)
                {
                    rtWnd.Top = rectWorkArea.Top;
                    rtWnd.Bottom = rectWorkArea.Bottom;
                    moved = true;
                }
                else if (rtWnd.Bottom > rectWorkArea.Bottom)
                {
                    rtWnd.Bottom = rectWorkArea.Bottom;
                    rtWnd.Top = rtWnd.Bottom - wndHeight;
                    moved = true;
                }
                else if (rtWnd.Top < rectWorkArea.Top)
                {
                    rtWnd.Top = rectWorkArea.Top;
                    rtWnd.Bottom = rtWnd.Top + wndHeight;
                    moved = true;
                }
            }
            catch { }
            finally
            {
                if (ptr != IntPtr.Zero) { System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr); }
            }

            return moved;
        }

        /// <summary>
        /// Performs the same clamping as MakeWindowRectValid, taking each shifted edge directly
        /// from the work-area edge. For the same input both methods produce the same rect and
        /// return value.
        /// </summary>
        public static bool MakeWindowRectAllVisible(ref RECT rtWnd)
        {
            bool moved = false; // 是否被移动。

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                    System.Runtime.InteropServices.Marshal.SizeOf(typeof(RECT)));
                if (!NativeMethods.SystemParametersInfo(
                    0x0030,
                    0,
                    ptr,
                    0))
                {
                    return false;
                }

                RECT rectWorkArea = (RECT)(System.Runtime.InteropServices.Marshal.PtrToStructure(
                    ptr, typeof(RECT)));

                int wndWidth = rtWnd.Width;
                int wndHeight = rtWnd.Height;
                if (rtWnd.Width > rectWorkArea.Width)
                {
                    rtWnd.Left = rectWorkArea.Left;
                    rtWnd.Right = rectWorkArea.Right;
                    moved = true;
                }
                else if (rtWnd.Right > rectWorkArea.Right)
                {
                    rtWnd.Right = rectWorkArea.Right;
                    rtWnd.Left = rectWorkArea.Right - wndWidth;
                    moved = true;
                }
                else if (rtWnd.Left < rectWorkArea.Left)
                {
                    rtWnd.Left = rectWorkArea.Left;
                    rtWnd.Right = rectWorkArea.Left + wndWidth;
                    moved = true;
                }

                if (rtWnd.Height > rectWorkArea.Height)
                {
                    rtWnd.Top = rectWorkArea.Top;
                    rtWnd.Bottom = rectWorkArea.Bottom;
                    moved = true;
                }
                else if (rtWnd.Bottom > rectWorkArea.Bottom)
                {
                    rtWnd.Bottom = rectWorkArea.Bottom;
                    rtWnd.Top = rectWorkArea.Bottom - wndHeight;
                    moved = true;
                }
                else if (rtWnd.Top < rectWorkArea.Top)
                {
                    rtWnd.Top = rectWorkArea.Top;
                    rtWnd.Bottom = rectWorkArea.Top + wndHeight;
                    moved = true;
                }
            }
            catch { }
            finally
            {
                if (ptr != IntPtr.Zero) { System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr); }
            }

            return moved;
        }

        /// <summary>
        /// Passes RECT.Empty as the parent; MakeWindowRectCenterOnParent treats a parent with zero
        /// width and height as none and centres on the work area.
        /// </summary>
        public static bool MakeWindowRectCenterOnScreen(ref RECT rtWnd)
        {
            return MakeWindowRectCenterOnParent(ref rtWnd, RECT.Empty);
        }

        /// <summary>
        /// Centres rtWnd on rtParent, then clamps it so it starts no lower than 0 and ends within
        /// the work area's width and height. With a zero-size parent it centres on the work area.
        /// Example: a parent at left 100 and 800 wide, with a 400-wide window, gives left 100 +
        /// (800 - 400) / 2 = 300. Size is kept; returns true only when the location changed.
        /// </summary>
        public static bool MakeWindowRectCenterOnParent(ref RECT rtWnd, RECT rtParent)
        {
            bool moved = false; // 是否被移动。

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                    System.Runtime.InteropServices.Marshal.SizeOf(typeof(RECT)));
                if (!NativeMethods.SystemParametersInfo(
                    0x0030,
                    0,
                    ptr,
                    0))
                {
                    return false;
                }

                RECT rectWorkArea = (RECT)(System.Runtime.InteropServices.Marshal.PtrToStructure(
                    ptr, typeof(RECT)));

                int wndWidth = rtWnd.Width;
                int wndHeight = rtWnd.Height;
                int left = 0, top = 0;
                if (rtParent.Width != 0 || rtParent.Height != 0)
                {
                    left = rtParent.Left + (rtParent.Width - wndWidth) / 2;
                    top = rtParent.Top + (rtParent.Height - wndHeight) / 2;

                    // Example: with a work area 1024 wide, a 400-wide window at a computed left of
                    // 800 would end at 1200, so left becomes 1024 - 400 = 624.
                    if (left < 0)
                    {
                        left = 0;
                    }
                    else if (left + wndWidth > rectWorkArea.Width)
                    {
                        left = rectWorkArea.Width - wndWidth;
                    }

                    if (top < 0)
                    {
                        top = 0;
                    }
                    else if (top + wndHeight > rectWorkArea.Height)
                    {
                        top = rectWorkArea.Height - wndHeight;
                    }
                }
                else
                {
                    // center on screen.
                    left = (rectWorkArea.Width - wndWidth) / 2;
                    top = (rectWorkArea.Height - wndHeight) / 2;
                }

                // Only the position is compared; when it is unchanged, rtWnd is left untouched.
                moved = left != rtWnd.Left || top != rtWnd.Top;
                if (moved)
                {
                    rtWnd.Left = left;
                    rtWnd.Right = left + wndWidth;
                    rtWnd.Top = top;
                    rtWnd.Bottom = top + wndHeight;
                }
            }
            catch { }
            finally
            {
                if (ptr != IntPtr.Zero) { System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr); }
            }

            return moved;
        }

        /// <summary>
        /// Shakes a form with a WinForms Timer. Ticks alternate between a random jump on each axis
        /// and a return to the starting location. After the total time the helper stops and
        /// disposes the timer and restores the form.
        /// </summary>
        private class NudgeWindowHelper
        {
            private Timer _timer;
            private Form _form;
            private bool _moved = false;
            private Point _initLocation;
            private int _interval = 30;
            private int _totalmillisecond = 2000;
            private int _initTickCount;
            /// <summary>
            /// rnd.Next(_range) yields 0 to 9, so each axis moves by at most 9 in either direction.
            /// </summary>
            private int _range = 10;

            public NudgeWindowHelper(Form form)
            {
                _form = form;
                // The location is captured at construction; RestoreWindow puts a non-maximised
                // form back here.
                _initLocation = form.Location;
            }

            public NudgeWindowHelper(Form form, int interval, int totalmillisecond)
                : this(form)
            {
                _interval = interval;
                _totalmillisecond = totalmillisecond;
            }

            private void timer_Tick(object sender, EventArgs e)
            {
                try
                {
                    // Elapsed time comes from Environment.TickCount. Unchecked int subtraction
                    // keeps the difference correct even if the counter wraps between ticks.
                    if (Environment.TickCount - _initTickCount >= _totalmillisecond)
                    {
                        _timer.Stop();
                        _timer.Dispose();
                        RestoreWindow();
                    }
                    else
                    {
                        // _moved flips every tick between jump and restore, so with the default 30
                        // ms ticks the form jumps every 60 ms.
                        if (_moved)
                        {
                            RestoreWindow();
                            _moved = false;
                            return;
                        }
                        else
                        {
                            Random rnd = new Random();
                            int x = _form.Location.X;
                            int y = _form.Location.Y;
                            if (rnd.Next(2) == 1)
                                x += rnd.Next(_range);
                            else
                                x -= rnd.Next(_range);
                            if (rnd.Next(2) == 1)
                                y += rnd.Next(_range);
                            else
                                y -= rnd.Next(_range);

                            NativeMethods.MoveWindow(_form.Handle, x, y, _form.Width, _form.Height, true /*repaint*/);
                            _moved = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and the timer is stopped and disposed,
                    // without moving the form back.
                    ClientLogger.WriteException(ex);
                    _timer.Stop();
                    _timer.Dispose();
                }

            }


            /// <summary>
            /// A maximised form is moved with MoveWindow to the fixed position below. Any other
            /// form is returned to _initLocation.
            /// </summary>
            private void RestoreWindow()
            {
                if (this._form.WindowState == FormWindowState.Maximized)
                {
                    // WINDOWS 最大化是 -4，-4
                    NativeMethods.MoveWindow(_form.Handle, -4, -4, _form.Width, _form.Height, true /*repaint*/);
                }
                else
                {
                    _form.Location = this._initLocation;
                }
            }

            /// <summary>
            /// Creates the timer on first use. The start tick count is taken just before Start, so
            /// the total duration counts from the moment shaking begins.
            /// </summary>
            public void NudgeWindow()
            {
                if (_timer == null)
                {
                    _timer = new Timer();
                }

                _timer.Interval = _interval;
                _timer.Tick += new EventHandler(timer_Tick);
                _initTickCount = Environment.TickCount;
                _timer.Start();
            }


        }

        /// <summary>
        /// Uses the defaults of 30 ms ticks for 2000 ms.
        /// </summary>
        public static void NudgeWindow(Form form)
        {
            new NudgeWindowHelper(form).NudgeWindow();
        }

        public static void NudgeWindow(Form form, int interval, int totalmillisecond)
        {
            new NudgeWindowHelper(form, interval, totalmillisecond).NudgeWindow();
        }
    }
}
