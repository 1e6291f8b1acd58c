/*
 * Names one implant system and where its meshes live. Implant loads the archive at "Assets/" plus
 * MeshArchivePath, taking the analogue from entry BasePath and the abutment from entry
 * AbutmentPath.
 */
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> Versing / System </summary>
	public class ImplantSystem : NamedBase
	{
		private string _MeshArchivePath;
		private string _BasePath;
		private string _AbutmentPath;

		public string MeshArchivePath
		{
			get => _MeshArchivePath;
			set => SetProperty(ref _MeshArchivePath, value);
		}

		public string BasePath
		{
			get => _BasePath;
			set => SetProperty(ref _BasePath, value);
		}

		public string AbutmentPath
		{
			get => _AbutmentPath;
			set => SetProperty(ref _AbutmentPath, value);
		}
	}
}
