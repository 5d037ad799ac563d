using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.ClientLibrary
{
    public static class Entity
    {
        /// <summary>
        /// The name of an entity type in the current language.
        /// </summary>
        public static string GetCurrentEntityName(EntityType entityType, bool ifLowerCase, bool ifPlural)
        {
            string name = LanguageService.GetString("Common.EntityType." + entityType + (ifPlural ? ".Plural" : ""));
            return ifLowerCase ? name.ToLower() : name;
        }
    }
}
