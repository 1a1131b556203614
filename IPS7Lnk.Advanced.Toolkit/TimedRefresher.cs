/*
 * Device connection that owns a timer whose callback is OnTimer, with an interval that defaults to
 * one second.
 */
using System;
using System.Threading;

internal partial class TimedRefresher : DeviceConnectionBase
{
	public TimedRefresher(string name) : base(name)
	{
		// A Timer built from only a callback has infinite due time and period, so it does not fire
		// until it is changed.
		this.timer = new Timer(new TimerCallback(this.OnTimer));
		this.interval = TimedRefresher.DefaultInterval;
	}

	public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(1.0);

	private TimeSpan interval;

	private Timer timer;

	private EventHandler elapsed;

	public override string ToString()
	{
		// The interval prints in milliseconds; the default gives "..., Duration: 1000 ms".
		return string.Format("{0}, Duration: {1} ms", base.ToString(), this.interval.TotalMilliseconds);
	}
}
