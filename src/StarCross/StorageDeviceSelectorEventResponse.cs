namespace StarCross
{
	/// <summary>
	/// An enumeration used with
	/// StorageDeviceSelectorEventArgs to communicate to
	/// runtime whether prompt should be made to the user to
	/// change the storage device, or change it without a
	/// prompt.
	/// </summary>
	public enum StorageDeviceSelectorEventResponse
	{
		/// <summary>
		/// Listed first, so zero and the default for unset fields.
		/// </summary>
		None,
		Prompt,
		Force
	}
}
