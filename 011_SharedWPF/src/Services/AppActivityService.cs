using System.Reflection;
using System.Runtime.InteropServices;
using NLog;
using Shared.WPF.Services.Interfaces;

namespace Shared.WPF.Services
{
    /// <summary>
    /// Raises Shutdown(true) once the user has given no keyboard or mouse input for the idle
    /// timeout. The timer is set for the time still left and looks again when it fires, so input in
    /// between pushes the shutdown back. Shutdown is raised on the thread that called Init when it
    /// has a synchronization context (the UI thread), else on the timer's thread.
    /// </summary>
    public class AppActivityService : IAppActivityService
    {
        private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);
        private readonly object _lock = new object();
        private Timer _timer;
        private TimeSpan _idleTimeout;
        private SynchronizationContext _context;

        public Action<bool> Shutdown { get; set; }

        /// <summary>
        /// How long the user has been idle; by default the time since the last input to the
        /// Windows session.
        /// </summary>
        public Func<TimeSpan> IdleTime { get; set; } = GetSystemIdleTime;

        /// <summary>
        /// A timeout of 0 or less (the server sent none) leaves the service off.
        /// </summary>
        public void Init(int idleTimeoutMinutes)
        {
            Stop();
            if (idleTimeoutMinutes <= 0)
            {
                _logger.Info("No idle timeout set; inactivity logout is off.");
                return;
            }

            _logger.Info("Idle timeout set to {minutes} minutes.", idleTimeoutMinutes);
            _idleTimeout = TimeSpan.FromMinutes(idleTimeoutMinutes);
            _context = SynchronizationContext.Current;
            lock (_lock)
            {
                _timer = new Timer(OnTimer);
                Schedule(_idleTimeout - IdleTime());
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void OnTimer(object state)
        {
            var idle = IdleTime();
            lock (_lock)
            {
                if (_timer == null)
                {
                    return;
                }

                if (idle < _idleTimeout)
                {
                    Schedule(_idleTimeout - idle);
                    return;
                }

                _timer.Dispose();
                _timer = null;
            }

            _logger.Info("User idle for {idle}; shutting down.", idle);
            if (_context != null)
            {
                _context.Post(_ => Shutdown?.Invoke(true), null);
            }
            else
            {
                Shutdown?.Invoke(true);
            }
        }

        private void Schedule(TimeSpan dueTime)
        {
            _timer.Change(dueTime < TimeSpan.Zero ? TimeSpan.Zero : dueTime, Timeout.InfiniteTimeSpan);
        }

        private static TimeSpan GetSystemIdleTime()
        {
            var lastInput = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
            if (!GetLastInputInfo(ref lastInput))
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - lastInput.dwTime));
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}
