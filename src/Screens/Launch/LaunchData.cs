using System.Runtime.CompilerServices;

namespace ObleBex.Screens.Launch
{
	public class LaunchData
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LaunchData()
		{
		}

		public string AppVerificationToken
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string AppExePath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
	}
}
