/*
 * Holds the exception, if any, raised during an install step.
 */
using System;

namespace ObleBex.Screens.InstallUpdates
{
	public class InstallResult
	{
		public Exception Error { get; set; }
	}
}
