/*
 * Declares converting a folder type to a path or a name, and a folder name back to a folder type.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
	internal interface IFolderPathTranslator
	{
	    string ToPath(FilesystemFolderType filesystemFolderType);
	    string ToName(FilesystemFolderType filesystemFolderType);
	    FilesystemFolderType ToFolder(string folderName);
	}
}
