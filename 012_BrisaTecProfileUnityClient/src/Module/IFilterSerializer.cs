/*
 * Declares loading FilterData from a file and saving it back.
 */
namespace BrisaTec.ProfileUnity.Client.Module
{
	internal interface IFilterSerializer
	{
		FilterData Load(string file);
		void Save(FilterData filterData, string file);
	}
}
