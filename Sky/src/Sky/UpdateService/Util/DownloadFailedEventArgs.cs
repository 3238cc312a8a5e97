/*
 * Carries a failed download's error to DownloadFailedEventHandler subscribers. The exception
 * constructor copies Message and keeps the exception, and a null exception throws
 * NullReferenceException. The parameterless constructor leaves Message empty and Ex null.
 */
using System;
namespace Sky.UpdateService.Util
{
	public delegate void DownloadFailedEventHandler(object sender, DownloadFailedEventArgs e);

	/// <summary>
	/// 说明  - DownloadFailedEventArgs
	/// </summary>
	public class DownloadFailedEventArgs : EventArgs
	{
		public DownloadFailedEventArgs()
		{ }
		public DownloadFailedEventArgs(Exception ex)
		{
			this.Message = ex.Message;
			this.Ex = ex;
		}
		private string message = string.Empty;
		public string Message
		{
			get { return message; }
			set { message = value; }
		}
		private Exception ex = null;
		public Exception Ex
		{
			get { return ex; }
			set { ex = value; }
		}
	}
}
