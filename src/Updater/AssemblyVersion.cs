using System;
namespace Updater
{
	/// <summary>
	/// Версия Updater - формат 4-е числа через точку Major.Minor.Build.Revision
	/// </summary>
	public static class AssemblyVersion
	{
		/// <summary>
		/// Версия Updater - формат 4-е числа через точку Major.Minor.Build.Revision
		/// </summary>
		public static Version TargetVersion;
    }
}
