namespace StarCross
{
	/// <summary>
	/// Keeps the storage device that the game saves to; every handler
	/// is handed it with each Save and Load.
	/// </summary>
	public class StorageDeviceManager
	{
	}

	/// <summary>
	/// What is sent to the device manager's callbacks: how the
	/// runtime should answer a lost or unchosen storage device.
	/// </summary>
	public class StorageDeviceEventArgs : System.EventArgs
	{
		/// <summary>
		/// A handler sets this to choose how the runtime answers the device event.
		/// </summary>
		public StorageDeviceSelectorEventResponse EventResponse;
	}
}
