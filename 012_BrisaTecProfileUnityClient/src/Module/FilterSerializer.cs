using System.IO;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Module
{
	/// <summary>
	/// Keeps the filter facts of one configuration file as JSON in its .filter file. A missing
	/// file loads as null; a malformed one throws.
	/// </summary>
	internal class FilterSerializer : IFilterSerializer
	{
		public FilterData Load(string file)
		{
			if (!File.Exists(file))
			{
				return null;
			}

			return JsonConvert.DeserializeObject<FilterData>(File.ReadAllText(file));
		}

		public void Save(FilterData filterData, string file)
		{
			var folder = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			File.WriteAllText(file, JsonConvert.SerializeObject(filterData, Formatting.Indented));
		}
	}
}
