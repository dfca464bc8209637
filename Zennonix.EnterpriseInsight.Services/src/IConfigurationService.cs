using Zennonix.EnterpriseInsight.Services.ConfigurationClient;

namespace Zennonix.EnterpriseInsight.Services
{
	public interface IConfigurationService
	{
		Element[] GetElements(ElementQuery query);
		Element[] LoadElementsChunk(int chunkSize, int chunkIndex);
		AttachedData[] GetAllAttachedData();
		AttachedData GetAttachedData(AttachedDataQuery query);
		/// <summary>
		/// A new element (Id 0) gets the Id the server gives it.
		/// </summary>
		void SaveElement(Element element);
		void DeleteElement(Element element);
		void SaveAttachedData(AttachedData data);
	}

	public interface IConfigurationServiceFactory
	{
		IConfigurationService Create(string url);
	}
}
