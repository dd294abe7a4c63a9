using System;
using System.Runtime.CompilerServices;

namespace ObleBex.Screens.InstallUpdates
{
	public class InstallResult
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InstallResult()
		{
		}

		public Exception Error
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
	}
}
