using System;

namespace TELLERA.Clouds.Engine.Core.Classes {
	/// <summary>
	/// Информация о файле в клауде
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{CloudFileName}")]
	public class CloudFileInfo {
		public CloudFileInfo(string cloudFileName, long fileSize, DateTime lastWriteDateUtc, string localFullFileName = "") 
		{
			CloudFileName = cloudFileName;
			FileSize = fileSize;
			LastWriteDateUtc = lastWriteDateUtc;
			// An empty or null local name falls back to the cloud name, so LocalFullFileName is
			// never empty unless the cloud name is.
			LocalFullFileName = string.IsNullOrEmpty(localFullFileName) ? CloudFileName : localFullFileName;
		}

		/// <summary>
		/// Cloud file name
		/// </summary>
		public string CloudFileName { get; }
		/// <summary>
		/// Local File Full name
		/// </summary>
		public string LocalFullFileName { get; private set; }

		/// <summary>
		/// File size
		/// </summary>
		public long FileSize { get; private set; }
		/// <summary>
		/// Last write DateTime (UTC)
		/// </summary>
		public DateTime LastWriteDateUtc { get; }

		/// <summary>
		/// Size stays mutable after construction, so callers can correct it once the real stored
		/// length is known.
		/// </summary>
		public void ChangeFileSize(long size) {
			FileSize = size;
		}

		public void ChangeLocalFileName(string newFileName) {
			LocalFullFileName = newFileName;
		}
	}
}
