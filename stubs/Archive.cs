// Stand-in for the archive server: one in-memory file store, public and temporary, and the copies
// made from it to other locations.
namespace NextWay.Archive.Client
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// A file kept in the archive.
	/// </summary>
	public class ArchivedFile
	{
		public string FileName { get; set; }
		public string KeyLocation { get; set; }
		public byte[] Data { get; set; }
	}

	/// <summary>
	/// Stores files in the archive and reads public files back.
	/// </summary>
	public class ClientArchive
	{
		public const string PublicLocation = "Public";

		/// <summary>
		/// The archived files, by file id.
		/// </summary>
		public static readonly Dictionary<string, ArchivedFile> Files = new Dictionary<string, ArchivedFile>();

		public string StorePublicFileFromByteArr(string fileName, byte[] data) => Store(fileName, PublicLocation, data);

		/// <summary>
		/// Stores the file in the temporary area of the user and company.
		/// </summary>
		public string StoreTempFileFromByteArr(string fileName, byte[] data, string userCode, string companyCode) => Store(fileName, $"Temp/{companyCode}/{userCode}", data);

		public byte[] RetrievePublicFileData(string fileId) => Find(fileId, PublicLocation).Data;

		internal static ArchivedFile Find(string fileId, string keyLocation)
		{
			if (!Exists(fileId, keyLocation))
			{
				throw new FileNotFoundException($"No file {fileId} in {keyLocation}.");
			}

			return Files[fileId];
		}

		internal static bool Exists(string fileId, string keyLocation)
		{
			return fileId != null && Files.TryGetValue(fileId, out ArchivedFile file) && file.KeyLocation == keyLocation;
		}

		private static string Store(string fileName, string keyLocation, byte[] data)
		{
			string fileId = Guid.NewGuid().ToString("N");
			Files[fileId] = new ArchivedFile() { FileName = fileName, KeyLocation = keyLocation, Data = data };
			return fileId;
		}
	}

	/// <summary>
	/// Checks archived files and copies them to other locations.
	/// </summary>
	public class ArchiveServiceClient : IDisposable
	{
		/// <summary>
		/// The copies made, by path.
		/// </summary>
		public static readonly Dictionary<string, byte[]> Copies = new Dictionary<string, byte[]>();

		public bool FileExists(string fileId, string keyLocation)
		{
			return ClientArchive.Exists(fileId, keyLocation);
		}

		/// <summary>
		/// Copies the archived file to the area of the location, under the file data id, and gives
		/// the copy's path.
		/// </summary>
		public void CopyToLocation(ref string physicalPath, long fileDataId, string fileId, string keyLocation, string area, string location, bool overwrite)
		{
			byte[] data = ClientArchive.Find(fileId, keyLocation).Data;
			physicalPath = $"{location.TrimEnd('/')}/{area}/{fileDataId}";
			if (!overwrite && Copies.ContainsKey(physicalPath))
			{
				throw new IOException($"{physicalPath} exists.");
			}

			Copies[physicalPath] = data;
		}

		public void Dispose()
		{
		}
	}
}
