/*
 * Translates an entity's name by ignoring the locale and returning the entity's own name.
 */
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
namespace TalvoTia.Service
{
    public class EntityTranslatorEcho : EntityTranslator
    {
        public string TranslateEntityName(LocalizableEntity entity, string locale)
        {
            return entity.Name;
        }
    }
}
