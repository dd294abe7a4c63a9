using ObleBex.Screens.DownloadUpdates;
using System;
using System.Runtime.CompilerServices;

namespace ObleBex.Screens.Installation
{
	public class InstallationData
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InstallationData()
		{
		}

		public DownloadResult DownloadResult
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string DownloadFileName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public int Version
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}


		public string Group
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
	}
}
