namespace ObriTo
{
	/// <summary>
	/// Notification Content
	/// </summary>
	public class NotificationContent
	{
		/// <summary>
		/// Title caption
		/// </summary>
		public string Title { get; set; } = "CalvaBex";
		
		/// <summary>
		///Notification
		/// </summary>
		public string Message { get; set; }
	}
}
