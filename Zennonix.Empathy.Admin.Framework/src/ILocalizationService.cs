/*
 * Looks up localized texts by key and localized names for enum values.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    public interface ILocalizationService
    {
        string GetText(string key);

        string[] CreateNames(string enumType, int count);
    }
}
