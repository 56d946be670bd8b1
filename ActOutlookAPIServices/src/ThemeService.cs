/*
 * Tracks the Office UI theme by reading the current user's registry every five seconds. When the
 * stored number changes, it raises ThemeChanged with the old and new theme names. Polling uses a
 * Windows Forms timer, whose ticks arrive through the creating thread's message loop, so
 * GetActiveTheme runs on that thread. Dispose stops polling.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace Act.Outlook.API.Services
{
    public class ThemeService : IThemeService, IDisposable
    {
        private Timer _timer;
        private const int POLL_INTERVAL = 5000;
        /// <summary>
        /// Starts at 0, which maps to "White". The first nonzero value read counts as a change from
        /// "White".
        /// </summary>
        private int currentTheme = 0;

        public string CurrentTheme { get { return GetThemeName(currentTheme); } }
        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        public ThemeService ()
        {
            _timer = new Timer { Interval = POLL_INTERVAL };
            _timer.Tick += _timer_Tick;
            _timer.Start();
            // This first read happens inside the constructor, before anyone can subscribe, so a
            // change it detects raises no event for outside handlers.
            GetActiveTheme();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            GetActiveTheme();
        }

        private void GetActiveTheme()
        {
            var regkey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\16.0\Common");
            if(regkey == null)
                regkey = Registry.CurrentUser.OpenSubKey($@"SOFTWARE\Microsoft\Office\16.0\Common");
            if (regkey == null)
                return;
            object value = regkey.GetValue("UI Theme");
            regkey.Close();
            if (value != null)
            {
                // The value is unboxed as int, which matches a DWORD registry value; a value of
                // another type would throw here.
                var lastTheme = (int)value;
                if (lastTheme != currentTheme)
                {
                    var oldTheme = currentTheme;
                    currentTheme = lastTheme;
                    //report theme change event
                    ThemeChanged?.Invoke(this, new ThemeChangedEventArgs(GetThemeName(oldTheme), GetThemeName(currentTheme)));
                }
            }
        }

        /// <summary>
        /// Maps 3 to "DarkGray", 4 to "Black" and 7 to "Colorful". Any other number, 0 and 5
        /// included, gives "White".
        /// </summary>
        private string GetThemeName(int themeId)
        {
            switch (themeId)
            {
                case 5: return "White";
                case 3: return "DarkGray";
                case 4: return "Black";
                case 7: return "Colorful";
                default: return "White";
            }
        }

        /// <summary>
        /// Detaches the handler before disposing the timer. A second call finds _timer null and
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Tick -= _timer_Tick;
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    public class ThemeChangedEventArgs
    {
        public string PriorTheme { get; set; }
        public string CurrentTheme { get; set; }

        public ThemeChangedEventArgs(string priorTheme, string currentTheme)
        {
            PriorTheme = priorTheme;
            CurrentTheme = currentTheme;
        }
    }
}
