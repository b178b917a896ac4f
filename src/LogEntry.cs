/*
 * Holds one timestamped log message.
 */
using System;

namespace LightningNexGen
{
	public class LogEntry
	{
		/// <summary>
		/// System is spelled out because the property name hides the DateTime type.
		/// </summary>
		public DateTime? DateTime { get; set; } = System.DateTime.Now;
		public string Message { get; set; } = "";
	}
}
