// Stand-in for the host IDE's online manager (PELTELOR.ElreVia.Core.Online): the event after a
// logout from a device. The host raises it with RaiseAfterDeviceLogout.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
	public class OnlineEventArgs : EventArgs
	{
	}

	public delegate void AfterDeviceLogoutEventHandler(object sender, OnlineEventArgs e);

	public interface IOnlineManager
	{
		event AfterDeviceLogoutEventHandler AfterDeviceLogout;
	}

	public class OnlineManager : IOnlineManager
	{
		public event AfterDeviceLogoutEventHandler AfterDeviceLogout;

		public void RaiseAfterDeviceLogout()
		{
			this.AfterDeviceLogout?.Invoke(this, new OnlineEventArgs());
		}
	}
}
