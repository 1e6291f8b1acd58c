/*
 * Supplies static paths and names: the folder of the running assembly, plus machine-wide and
 * per-user data folders nested under ApplicationName and then ApplicationVersion.
 */
using System;
using System.IO;

namespace CALVINEX.Export.Lib
{
	public partial class Const
	{
		public static string ApplicationInstallationPath
			=> System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

		/// <summary>
		/// Recomputed on each read, giving
		/// CommonApplicationData\ApplicationName\ApplicationVersion.
		/// </summary>
		public static string CommonApplicationDataPath
			=> Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				ApplicationName), ApplicationVersion);

		public static string ExportImportFileExtension => "metrxmx";

		public static string LocalApplicationDataPath
			=> Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				ApplicationName), ApplicationVersion);

		public static string Log4NetRepositoryName = "MetrologyExportRepository";
	}
}
