using System.Runtime.CompilerServices;

namespace ObleBex.Screens.InstallUpdates
{
	public class InstallInfo
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InstallInfo()
		{
		}

		public string SourceFilePath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string TargetDir
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public bool IsExtraction
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public bool IsSoftwareVersion
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set;
		}
	}
}
