/// <summary>
/// How SaveLoad makes, reads and writes the scene's BaseData: the Init scene binds
/// BaseDataConverterImpl, the Main scene PlayerDataLoader.
/// </summary>
public interface BaseDataConverter
{
	BaseData Create();
	void fillBaseData(JSONObject json, BaseData baseData);
	void fillJson(JSONObject json, BaseData baseData);
}
