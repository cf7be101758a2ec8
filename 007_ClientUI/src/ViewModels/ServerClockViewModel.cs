/*
 * Shows a clock that runs from the last fetched server time plus a stopwatch, falling back to
 * local time while no server time has ever been received. The constructor creates a 100 ms timer,
 * fetches once and starts the stopwatch. Each tick may refetch and then formats the time, the
 * AM/PM marker and the long date into bound strings. TimeState and ColorState show whether the
 * clock is running from server time, from a stale server time or from local time.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using DevExpress.Mvvm.DataAnnotations;
using NLog;
using Client.UI.Data;
using Client.UI.Managers;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class ServerClockViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// The default value means no fetch has succeeded yet, which selects local time for
        /// display.
        /// </summary>
        private DateTime ServerTime;
        /// <summary>
        /// Reset on each successful fetch, so its elapsed time added to ServerTime gives the
        /// current server time.
        /// </summary>
        private System.Diagnostics.Stopwatch stopWatch;
        private System.Timers.Timer timer;
        private int interval;
        private bool isFetched;
        private int counter;
        /// <summary>
        /// Measured on the stopwatch, which a successful fetch resets, so after a success this is
        /// close to zero.
        /// </summary>
        private TimeSpan lastAttemptTime;
        public virtual string CurrentTime { get; set; }
        public virtual string CurrentDate { get; set; }
        public virtual string CurrentT { get; set; }
        // To Display Clock Type : "Server", "Out of Sync", "Local", "Clock"
        public virtual string TimeState { get; set; } = "Clock";
        public virtual string ColorState { get; set; }
        public ServerClockViewModel()
        {
            interval = 100;
            _logger.Info("{Class} : {Method}, Timer Interval set to {interval}.", nameof(ServerClockViewModel), nameof(ServerClockViewModel), interval);
            _logger.Info("{Class} : {Method}, Initializing StopWatch.", nameof(ServerClockViewModel), nameof(ServerClockViewModel));
            stopWatch = new System.Diagnostics.Stopwatch();
            _logger.Info("{Class} : {Method}, Initializing Timer.", nameof(ServerClockViewModel), nameof(ServerClockViewModel));
            InitializeTimer();
            GetTimeFromServer();
            stopWatch.Start();
        }
        public void GetTimeFromServer()
        {
            var info = new CommandInfo
            {
                Command = "GetServerTime",
                Args = null
            };
            ActionManager.Instance.PerformAction(info);
            // The result is read back from the same CommandInfo; Args still null means no time
            // came back, and an earlier server time turns the state to Out of Sync, otherwise
            // Local.
            if (info.Args == null)
            {
                if (ServerTime != default(DateTime))
                {
                    TimeState = "Out of Sync";
                    ColorState = "Red";
                }
                else
                {
                    TimeState = "Local";
                    ColorState = "Red";
                }
                isFetched = false;
            }
            else if (info.Args.Length != 0)
            {
                // Stop, reset and restart make the elapsed time count from the moment this server
                // time arrived.
                stopWatch.Stop();
                stopWatch.Reset();
                ServerTime = (DateTime)info.Args[0];
                isFetched = true;
                counter = 0;
                TimeState = "Server";
                ColorState = "#50C878";
                stopWatch.Start();
            }
            _logger.Info("{Class} : {Method}, Loaded time from Server.", nameof(ServerClockViewModel), nameof(GetTimeFromServer));
            _logger.Info("{Class} : {Method}, Starting Stopwatch.", nameof(ServerClockViewModel), nameof(GetTimeFromServer));
            _logger.Info("{Class} : {Method}, Enabling Timer.", nameof(ServerClockViewModel), nameof(GetTimeFromServer));
            // Enabled after every attempt, which undoes the disable done by Closing before a
            // refetch.
            timer.Enabled = true;
        }
        private void InitializeTimer()
        {
            timer = new Timer(interval);
            timer.Elapsed += Timer_Elapsed;
        }
        private void Closing()
        {
            _logger.Info("{Class} : {Method}, Loaded time from Server.", nameof(ServerClockViewModel), nameof(Closing));
            _logger.Info("{Class} : {Method}, Stopping Stop Watch.", nameof(ServerClockViewModel), nameof(Closing));
            _logger.Info("{Class} : {Method}, Disabling Timer.", nameof(ServerClockViewModel), nameof(Closing));
            // Stops ticks while a refetch runs, so another refetch cannot start during it.
            timer.Enabled = false;
        }
        public void OnWindowClose()
        {
            timer.Dispose();
        }
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so these property updates
        /// come from that thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Refetches 30 minutes after the last attempt. After a failure it retries at most 5
            // times, at least 1 second apart; the counter goes back to zero only after a fetch
            // succeeds.
            if (stopWatch.Elapsed - lastAttemptTime > TimeSpan.FromMinutes(30) || (!isFetched && counter < 5 && stopWatch.Elapsed - lastAttemptTime > TimeSpan.FromSeconds(1)))
            {
                Closing();
                GetTimeFromServer();
                lastAttemptTime = stopWatch.Elapsed;
                counter++;
            }
            DateTime currentTime;
            // A server time of 09:00:00 with 2.5 s on the stopwatch displays 09:00:02.
            if (ServerTime != default(DateTime))
                currentTime = ServerTime.Add(stopWatch.Elapsed);
            else
                currentTime = DateTime.Now;
            // "hh" is the 12-hour clock, so the AM/PM designator goes into CurrentT; "D" is the
            // current culture's long date.
            CurrentTime = currentTime.ToString("hh:mm:ss");
            CurrentT = currentTime.ToString("tt");
            CurrentDate = currentTime.ToString("D");
        }
    }
}
