/*
 * Declares reading, writing and deleting keys and sections of a file, with the section defaulting
 * to null for key operations and for DeleteSection.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Ini
{
	internal interface IIniParser
	{
		string Read(string filePath, string Key, string section = null);
		string[] ReadSection(string filePath, string section);
		void Write(string filePath, string key, string value, string section = null);
		void DeleteKey(string filePath, string key, string section = null);
		void DeleteSection(string filePath, string section = null);
		bool KeyExists(string filePath, string key, string section = null);
	}
}
