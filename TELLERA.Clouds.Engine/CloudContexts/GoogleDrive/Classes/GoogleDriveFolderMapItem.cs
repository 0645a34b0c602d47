/*
 * Immutable record of one Google Drive folder's id, name, path, depth and parent path.
 */
namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes {
	internal class GoogleDriveFolderMapItem {
		public GoogleDriveFolderMapItem(string root) {
			// The root uses its id as its name, sits at path "/" with nesting 0, and leaves
			// ParentPath null.
			Name = Id = root;
			FolderPath = "/";
			Nesting = 0;
		}

		public GoogleDriveFolderMapItem(string id, string name, string folderPath, int nesting, string parentPath) {
			Id = id;
			Name = name;
			FolderPath = folderPath;
			Nesting = nesting;
			ParentPath = parentPath;
		}

		public string Id { get; }

		public string Name { get; }

		public string FolderPath { get; }

		public int Nesting { get; }

		public string ParentPath { get; }
	}
}
